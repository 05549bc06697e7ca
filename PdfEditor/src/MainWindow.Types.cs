/*
 * Holds the main window's shared static settings and small data types, along with a helper that
 * converts documents through an installed Word. Session state and the night-mode flag are stored
 * under the same local application data folder. The night-mode matrix and the font lists are fixed
 * tables. The nested classes only carry values for OCR results, word hit boxes, in-place text
 * edits and page thumbnails. The conversion helper reports any failure as false rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;   // JsonPropertyName
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DocumentFormat.OpenXml;
using Path = System.IO.Path;
using Word = DocumentFormat.OpenXml.Wordprocessing;
using Rect = System.Windows.Rect;
using TextBox = System.Windows.Controls.TextBox;
using Border = System.Windows.Controls.Border;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One client for the whole process, shared by every window instance, so connections are
        /// reused instead of being opened per request.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        // ══════════════════════════════════════════════════════════════════════════
        //  Session persistence — saves last open file + page + zoom across restarts
        // ══════════════════════════════════════════════════════════════════════════
        private static readonly string SessionStorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "session.json");

        /// <summary>
        /// Static, so entries persist across windows for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, string> _fontMapCache = new Dictionary<string, string>();

        private static readonly string NightModeStorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "ui-nightmode.txt");

        /// <summary>
        /// Read as four rows, each with R, G, B and A weights followed by an offset, it maps each
        /// colour channel c to 1 − c and leaves alpha unchanged, so red 0.2 becomes 0.8.
        /// </summary>
        private static readonly float[] NightModeInvertMatrix =
        {
            -1f, 0f, 0f, 0f, 1f,
            0f, -1f, 0f, 0f, 1f,
            0f, 0f, -1f, 0f, 1f,
            0f, 0f, 0f, 1f, 0f
        };

        /// <summary>
        /// Choices offered for text annotations, grouped as sans, serif, monospace, decorative and
        /// script families, followed by the Arabic faces.
        /// </summary>
        private static readonly string[] _textAnnotFonts =
        {
            "Segoe UI", "Arial", "Calibri", "Verdana", "Tahoma", "Trebuchet MS", "Helvetica",
            "Century Gothic", "Candara", "Corbel", "Franklin Gothic Medium", "Gill Sans MT",
            "Lucida Sans Unicode", "Segoe UI Light", "Segoe UI Semibold",
            "Times New Roman", "Georgia", "Cambria", "Palatino Linotype", "Garamond",
            "Book Antiqua", "Bookman Old Style", "Century Schoolbook", "Constantia",
            "Goudy Old Style", "Rockwell",
            "Consolas", "Courier New", "Lucida Console", "Cascadia Code", "Cascadia Mono",
            "Impact", "Comic Sans MS", "Copperplate Gothic Bold", "Stencil", "Algerian",
            "Bauhaus 93", "Broadway", "Brush Script MT", "Curlz MT", "Elephant", "Forte",
            "Freestyle Script", "Harlow Solid Italic", "Jokerman", "Juice ITC", "Magneto",
            "Matura MT Script Capitals", "Mistral", "Niagara Engraved", "Old English Text MT",
            "Onyx", "Parchment", "Playbill", "Ravie", "Showcard Gothic", "Snap ITC",
            "Viner Hand ITC", "Lucida Handwriting", "Monotype Corsiva", "Palace Script MT",
            "Script MT Bold", "Segoe Print", "Segoe Script",
            "Noto Sans Arabic", "Noto Naskh Arabic", "Noto Kufi Arabic", "Amiri", "Cairo",
            "Tajawal", "El Messiri", "Scheherazade New", "Lateef", "Harmattan", "Reem Kufi", "Mada"
        };

        /// <summary>
        /// Matches the Arabic tail of the font list, but compares names without regard to case, so
        /// "amiri" is also found.
        /// </summary>
        private static readonly HashSet<string> _embeddedArabicFonts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Noto Sans Arabic", "Noto Naskh Arabic", "Noto Kufi Arabic", "Amiri", "Cairo",
            "Tajawal", "El Messiri", "Scheherazade New", "Lateef", "Harmattan", "Reem Kufi", "Mada"
        };

        private sealed class SessionState
        {
            /// <summary>
            /// The JSON names are fixed by these attributes, so renaming a property keeps saved
            /// sessions readable.
            /// </summary>
            [JsonPropertyName("path")] public string Path { get; set; }
            [JsonPropertyName("page")] public int Page { get; set; }
            [JsonPropertyName("zoom")] public double Zoom { get; set; }
        }

        private sealed class OcrRegion
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double W { get; set; }
            public double H { get; set; }
            public string Text { get; set; } = "";
        }

        private class WordBox
        {
            public int PageIndex;
            /// <summary>
            /// The rectangle is stored relative to the page size rather than in pixels.
            /// </summary>
            public Rect NormalizedRect;
            public string Text = "";
        }

        /// <summary>
        /// Holds one text replacement: where it sits on the page, its style, and the overlay
        /// controls created for it.
        /// </summary>
        private sealed class EditRegion
        {
            public int PageIndex;
            public Rect NormalizedRect;
            public bool IsBold;
            public bool IsItalic;
            public Border MaskUI { get; set; }
            public TextBox TextUI { get; set; }
            /// <summary>
            /// Keeps the text as first found, next to NewText, so the two can be compared.
            /// </summary>
            public string _originalText = "";
            public string NewText = "";
            public string FontFamily = "Arial";
            public double FontSize = 12d;
            public Brush Color = Brushes.Black;
        }

        private class ThumbnailItem
        {
            public BitmapSource Thumbnail { get; set; }
            public int PageIndex { get; set; }
            public string PageLabel { get; set; } = "";
        }

        /// <summary>Converts a document with an installed Microsoft Word through COM automation.</summary>
        private static bool TryConvertViaWordInterop(string inputPath, string outputPath)
        {
            try
            {
                Type wordType = Type.GetTypeFromProgID("Word.Application");
                // GetTypeFromProgID returns null when no application is registered under that
                // ProgID, meaning Word isn't installed.
                if (wordType == null) return false;

                dynamic word = Activator.CreateInstance(wordType);
                word.Visible = false;
                // A value of 0 turns off Word's alert dialogs, so a hidden instance can't stall
                // waiting for input.
                word.DisplayAlerts = 0;
                try
                {
                    dynamic doc = word.Documents.Open(inputPath, ConfirmConversions: false, ReadOnly: true);
                    // 12 = Word XML document (.docx)
                    doc.SaveAs2(Path.GetFullPath(outputPath), FileFormat: 12);
                    doc.Close(SaveChanges: false);
                    return true;
                }
                finally
                {
                    // This runs even when Open or SaveAs2 throws, so the hidden Word process is
                    // still shut down and released before the outer catch returns false.
                    word.Quit(SaveChanges: false);
                    Marshal.ReleaseComObject(word);
                }
            }
            catch
            {
                // Any failure, whether COM activation, opening or saving, is reported only as
                // false, so callers can try another conversion route.
                return false;
            }
        }
    }
}
