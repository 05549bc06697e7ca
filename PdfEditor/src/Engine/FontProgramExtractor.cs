/*
 * Walks every page's /Resources/Font dictionary, following Type0 fonts into their descendant CID
 * fonts, and from each font descriptor takes one embedded program. A HashSet of stream object
 * numbers, shared across the whole document walk, keeps shared streams from being listed twice.
 * Each result holds the live stream dictionary, so WriteBack can swap in new bytes and fix the
 * length entries on that in-memory document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Pulls embedded font programs (FontFile, FontFile2, FontFile3) out of a PDF
    /// for analysis and replacement. Built on PdfSharpCore so a program's stream
    /// can be rewritten in place.
    /// </summary>
    public class FontProgramExtractor
    {
        /// <summary>
        /// Enumerate every embedded font program reachable from any page's /Resources/Font.
        /// A font stream shared by several fonts or pages is returned only once.
        /// </summary>
        public List<EmbeddedFontProgram> ExtractAll(string srcPath)
        {
            var results = new List<EmbeddedFontProgram>();
            // A missing file returns an empty list without trying to open anything.
            if (!File.Exists(srcPath)) return results;

            // Open or parse failures are swallowed; because CollectFromDocument appends straight
            // into results, whatever was gathered before the failure is still returned.
            try
            {
                using var doc = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify);
                CollectFromDocument(doc, results);
            }
            catch
            {
            }
            return results;
        }

        public void CollectFromDocument(PdfDocument doc, List<EmbeddedFontProgram> into)
        {
            // The set lives for one call, so deduplication spans all pages of this document but
            // not separate calls.
            var visitedStreams = new HashSet<int>();
            for (int pi = 0; pi < doc.PageCount; pi++)
            {
                var page = doc.Pages[pi];
                var resources = page.Elements.GetDictionary("/Resources");
                var fontDict = resources?.Elements.GetDictionary("/Font");
                if (fontDict == null) continue;

                // Iterates a copied key list rather than the dictionary's live key collection.
                foreach (var key in new List<string>(fontDict.Elements.Keys))
                {
                    // Font entries are usually indirect references; anything that does not resolve
                    // to a dictionary is skipped.
                    var fontRef = ResolveDict(fontDict.Elements[key]);
                    if (fontRef == null) continue;
                    CollectFromFontDict(fontRef, into, visitedStreams);
                }
            }
        }

        private void CollectFromFontDict(PdfDictionary fontDict, List<EmbeddedFontProgram> into, HashSet<int> seen)
        {
            // A malformed font dictionary is dropped here so the remaining fonts on the page are
            // still visited.
            try
            {
                var subtype = fontDict.Elements.GetName("/Subtype");
                // The leading slash is trimmed, so "/Helvetica" becomes "Helvetica"; a missing
                // /BaseFont gives an empty string.
                var baseFontName = fontDict.Elements.ContainsKey("/BaseFont")
                    ? fontDict.Elements.GetName("/BaseFont").TrimStart('/')
                    : "";

                if (subtype == "/Type0")
                {
                    var descendants = ResolveArray(fontDict.Elements.ContainsKey("/DescendantFonts")
                        ? fontDict.Elements["/DescendantFonts"]
                        : null);
                    if (descendants != null)
                    {
                        foreach (var item in descendants.Elements)
                        {
                            var cid = ResolveDict(item);
                            if (cid == null) continue;
                            var fd = ResolveDict(cid.Elements.ContainsKey("/FontDescriptor")
                                ? cid.Elements["/FontDescriptor"]
                                : null);
                            // Descendant programs are recorded under the Type0 parent's base font
                            // name, not the CID font's own name.
                            AddFromDescriptor(fd, baseFontName, into, seen);
                        }
                    }
                }
                else
                {
                    var fd = ResolveDict(fontDict.Elements.ContainsKey("/FontDescriptor")
                        ? fontDict.Elements["/FontDescriptor"]
                        : null);
                    AddFromDescriptor(fd, baseFontName, into, seen);
                }
            }
            catch
            {
            }
        }

        private void AddFromDescriptor(
            PdfDictionary? fd,
            string baseFont,
            List<EmbeddedFontProgram> into,
            HashSet<int> seen)
        {
            // Probe order decides which program wins when a descriptor carries several keys:
            // /FontFile2 is taken first, then /FontFile3, then /FontFile, and the return below
            // stops after the first one added.
            if (fd == null) return;
            (string key, FontProgramKind kind)[] probes = new[]
            {
                ("/FontFile2", FontProgramKind.TrueType),
                ("/FontFile3", FontProgramKind.Cff),
                ("/FontFile", FontProgramKind.Type1),
            };
            foreach (var (key, kind) in probes)
            {
                if (!fd.Elements.ContainsKey(key)) continue;
                var stream = ResolveDict(fd.Elements[key]);
                if (stream?.Stream == null) continue;

                // The number comes from the descriptor's indirect reference, else the stream's own
                // reference, else -1; a -1 stream is never deduplicated.
                int objNo = (fd.Elements[key] as PdfReference)?.ObjectID.ObjectNumber
                            ?? stream.Reference?.ObjectID.ObjectNumber
                            ?? -1;
                // PDFs can share the same font stream across pages; visiting it twice
                // would emit a duplicate program and trip on re-writes. Skip repeats.
                if (objNo >= 0 && !seen.Add(objNo)) continue;

                byte[] data;
                // UnfilteredValue gives the decoded bytes; a decode failure skips this key and
                // moves on to the next probe.
                try { data = stream.Stream.UnfilteredValue; }
                catch { continue; }
                if (data == null || data.Length == 0) continue;

                into.Add(new EmbeddedFontProgram
                {
                    BaseFont      = baseFont,
                    Kind          = kind,
                    Data          = data,
                    FontFileKey   = key,
                    StreamDict    = stream,
                    ObjectNumber  = objNo,
                });
                return;
            }
        }

        public static void WriteBack(EmbeddedFontProgram program, byte[] newBytes)
        {
            // Null programs, streams or bytes make this a no-op.
            if (program?.StreamDict?.Stream == null || newBytes == null) return;
            var dict = program.StreamDict;
            // The new bytes are stored uncompressed, so the old /Filter and /DecodeParms are
            // removed to keep readers from decoding them again.
            dict.Stream.Value = newBytes;
            dict.Elements.Remove("/Filter");
            dict.Elements.Remove("/DecodeParms");
            dict.Elements.SetInteger("/Length", newBytes.Length);
            // TrueType needs /Length1 equal to the whole program length; Cff programs get only
            // /Length.
            if (program.Kind == FontProgramKind.TrueType)
                dict.Elements.SetInteger("/Length1", newBytes.Length);
            else if (program.Kind == FontProgramKind.Type1)
                SetType1Lengths(dict, newBytes);
        }

        private static void SetType1Lengths(PdfDictionary dict, byte[] data)
        {
            // Each byte maps to one char with the same code (0–255), so string indices equal byte
            // offsets.
            var text = new string(Array.ConvertAll(data, b => (char)b));
            int e = text.IndexOf("eexec", StringComparison.Ordinal);
            // Without "eexec" the Type1 length entries are left untouched.
            if (e < 0) return;
            // Length1 runs through "eexec" plus trailing white space; "eexec" at 1000 followed by
            // "\r\n" gives 1007.
            int len1 = e + 5;
            while (len1 < text.Length && " \r\n\t".IndexOf(text[len1]) >= 0) len1++;
            // If no "cleartomark" follows the clear part, Length3 is 0 and Length2 runs to the
            // end.
            int start3 = text.Length;
            int c = text.LastIndexOf("cleartomark", StringComparison.Ordinal);
            if (c >= len1)
            {
                // The trailer is 512 zeros, with line breaks, before cleartomark. The walk stops at
                // the 512th zero, so an encrypted byte that happens to be '0' or white space stays
                // in Length2.
                start3 = c;
                int zeros = 0;
                // Walks back from "cleartomark" over zeros and white space, never past the end of
                // the clear part.
                while (start3 > len1 && zeros < 512
                       && (text[start3 - 1] == '0' || " \r\n\t".IndexOf(text[start3 - 1]) >= 0))
                {
                    if (text[start3 - 1] == '0') zeros++;
                    start3--;
                }
            }
            // The three lengths always sum to the data length; 5000 bytes with len1 1007 and
            // start3 4400 give 1007, 3393 and 600.
            dict.Elements.SetInteger("/Length1", len1);
            dict.Elements.SetInteger("/Length2", start3 - len1);
            dict.Elements.SetInteger("/Length3", text.Length - start3);
        }

        /// <summary>
        /// Follows one level of indirect reference; stream objects are dictionaries here, so
        /// callers can read .Stream from the result.
        /// </summary>
        private static PdfDictionary? ResolveDict(PdfItem? item)
        {
            return item switch
            {
                PdfDictionary dict => dict,
                PdfReference r => r.Value as PdfDictionary,
                _ => null
            };
        }

        private static PdfArray? ResolveArray(PdfItem? item)
        {
            return item switch
            {
                PdfArray arr => arr,
                PdfReference r => r.Value as PdfArray,
                _ => null
            };
        }

        /// <summary>
        /// Cff is used for every /FontFile3 stream; Unknown is only the default of a new
        /// EmbeddedFontProgram.
        /// </summary>
        public enum FontProgramKind
        {
            Type1,
            TrueType,
            Cff,
            Unknown
        }

        public sealed class EmbeddedFontProgram
        {
            public string BaseFont { get; set; } = "";
            public FontProgramKind Kind { get; set; } = FontProgramKind.Unknown;
            public byte[] Data { get; set; } = Array.Empty<byte>();
            public string FontFileKey { get; set; } = "";
            /// <summary>
            /// The stream dictionary inside the opened document that WriteBack modifies.
            /// </summary>
            public PdfDictionary? StreamDict { get; set; }
            public int ObjectNumber { get; set; }
        }
    }
}
