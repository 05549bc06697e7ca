/*
 * Adds a PDF-to-Word export, Help and About windows, and mouse and formatting handlers to the main
 * window. The Word export reads every page with PdfPig on a background thread. It groups the words
 * into visual lines by their vertical position and writes each line as one paragraph, with
 * spacing, font size and right-to-left direction taken from the source. The Help and About windows
 * are built entirely in code from theme brush resources and are given a custom draggable header.
 * Annotation elements get a Delete menu and drag handlers that move the visual, its helper shapes
 * and the model's coordinates together; normalized positions are recomputed when a drag ends. The
 * inline text editor's font, size, bold, italic and colour controls are wired to a given text box,
 * with a one-time switch to an Arabic-capable font when right-to-left text appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using PdfEditor.Models;
using DocumentFormat.OpenXml.Packaging;
using Path = System.IO.Path;
using TextBlock = System.Windows.Controls.TextBlock;
using Point = System.Windows.Point;
using Button = System.Windows.Controls.Button;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using Break = DocumentFormat.OpenXml.Wordprocessing.Break;
using BreakValues = DocumentFormat.OpenXml.Wordprocessing.BreakValues;
using Word = UglyToad.PdfPig.Content.Word;

namespace PdfEditor
{
    /// <summary>
    /// Main Window Code-Behind - Integrated with all AI features and rendering system + Edit Object Mode
    /// </summary>
    public partial class MainWindow : Window
    {
        #region FORMAT CONVERSION OVERRIDES

        /// <summary>
        /// Convert current PDF to Word (.docx) - WITH LAYOUT PRESERVATION
        /// </summary>
        private async void ConvertPdfToWordWithLayout()
        {
            // The status text is set before the save dialog opens, so it stays on screen if the
            // user cancels; cancelling returns before any file is read or written.
            StatusText.Text = "📄 Converting PDF to Word with layout...";
            // The suggested name comes from the open PDF; when _currentPdfPath is null,
            // GetFileNameWithoutExtension returns null and "Document.docx" is offered instead.
            var dlg = new SaveFileDialog
            {
                Filter = "Word Files|*.docx",
                FileName = (Path.GetFileNameWithoutExtension(_currentPdfPath) ?? "Document") + ".docx"
            };
            if (dlg.ShowDialog() != true) return;
            string outputPath = dlg.FileName;

            try
            {
                // All PdfPig reading and OpenXML writing run on a pool thread so the window keeps
                // responding. Because this is an async void method resumed on the UI context, the
                // status updates after the await run on the UI thread. Any exception thrown inside
                // the task is rethrown at the await and reaches the catch below.
                await Task.Run(() =>
                {
                    // Using declarations dispose in reverse order when the lambda ends, so the
                    // Word package is closed and written to outputPath before the PDF document is
                    // released.
                    using var doc = UglyToad.PdfPig.PdfDocument.Open(_currentPdfPath);
                    using var wordDoc = WordprocessingDocument.Create(outputPath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
                    // A single body is created once and every page appends to it; pages are kept
                    // apart in the output only by the explicit page-break paragraphs added at the
                    // end of each iteration.
                    var mainPart = wordDoc.AddMainDocumentPart();
                    mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document();
                    var docBody = mainPart.Document.AppendChild(new Body());

                    // PdfPig page numbers are 1-based, so the loop runs from 1 to NumberOfPages
                    // inclusive; a PDF with no pages produces a saved document with an empty body.
                    for (int p = 1; p <= doc.NumberOfPages; p++)
                    {
                        var page = doc.GetPage(p);
                        // The words are materialized once, because the list is counted and then
                        // sorted.
                        var words = page.GetWords().ToList();
                        
                        // If no text found (image-only page), add placeholder
                        if (words.Count == 0)
                        {
                            // A page with no extractable words still gets one placeholder
                            // paragraph, so each source page keeps a visible counterpart in the
                            // Word output.
                            docBody.AppendChild(new Paragraph(new Run(
                                new DocumentFormat.OpenXml.Wordprocessing.Text($"[Page {p} - scanned content, requires OCR]")
                            )));
                        }
                        else
                        {
                            // Group words into lines by Y position (within 0.6% of page height)
                            double lineTol = page.Height * 0.006;
                            // PDF coordinates grow upward, so sorting by Bottom descending visits
                            // the top line of the page first. ThenBy(Left) only orders words whose
                            // bottoms are exactly equal, which is why FlushLine sorts by Left
                            // again. As an example, on a 792-point page lineTol is 792 × 0.006 =
                            // 4.752 points.
                            var lines = words.OrderByDescending(w => w.BoundingBox.Bottom)
                                             .ThenBy(w => w.BoundingBox.Left)
                                             .ToList();
                            
                            // Build paragraphs per visual line
                            var buf = new List<Word>();
                            // Null means no line is open yet, so the first word always starts a
                            // new line.
                            double? lastBottom = null;
                            
                            foreach (var w in lines)
                            {
                                double bottom = w.BoundingBox.Bottom;
                                // Each word is compared with the previous word's bottom, not the
                                // first word's. A line whose baseline drifts in small steps
                                // therefore stays together: with a tolerance of 4.75, bottoms of
                                // 700, 697 and 694 form one line even though 700 and 694 differ by
                                // 6.
                                if (lastBottom == null || Math.Abs(bottom - lastBottom.Value) <= lineTol)
                                {
                                    // Updating lastBottom on every added word is what lets the
                                    // comparison above follow a drifting baseline.
                                    buf.Add(w);
                                    lastBottom = bottom;
                                }
                                else
                                {
                                    // Flush current line
                                    FlushLine();
                                    // After the open line is flushed, the word that broke the run
                                    // becomes the first word of the next line.
                                    buf.Add(w);
                                    lastBottom = bottom;
                                }
                            }
                            // The loop only flushes when a new line begins, so this final call
                            // emits the last line on the page.
                            FlushLine();

                            // Add one visual line as a DOCX paragraph
                            void FlushLine()
                            {
                                // Returns without writing anything when nothing is buffered, so an
                                // empty paragraph is never emitted.
                                if (buf.Count == 0) return;
                                
                                // Sort left-to-right
                                var sorted = buf.OrderBy(w => w.BoundingBox.Left).ToList();
                                // Each visual line becomes one DOCX paragraph, and each word
                                // becomes its own run so it can carry its own font size.
                                var para = new Paragraph();

                                // Words are visited left to right in the sorted copy; spacing is
                                // worked out between each word and its left neighbour.
                                for (int i = 0; i < sorted.Count; i++)
                                {
                                    var w = sorted[i];
                                    var run = new Run();

                                    // Estimate gap by comparing right-edge of previous to left-edge of this
                                    if (i > 0)
                                    {
                                        // The gap is measured from the previous word's right edge
                                        // to this word's left edge in PDF points; overlapping
                                        // boxes give a negative gap.
                                        double prevRight = sorted[i-1].BoundingBox.Right;
                                        double curLeft = w.BoundingBox.Left;
                                        double gap = curLeft - prevRight;
                                        // The average glyph width of the current word serves as
                                        // the width of one space; a word with no letters falls
                                        // back to 4.0 points.
                                        double charW = w.Letters.Count > 0
                                            ? w.Letters.Average(l => l.GlyphRectangle.Width)
                                            : 4.0;
                                        // Example: prevRight 100, curLeft 112 and an average glyph
                                        // width of 5 give a gap of 12, and 12 / 5 = 2.4 rounds to
                                        // 2 spaces. Small or negative gaps still give at least 1
                                        // through Math.Max. A zero or negative glyph width uses 1
                                        // space to avoid dividing by it.
                                        int gapSpaces = charW > 0 ? (int)Math.Max(1, Math.Round(gap / charW)) : 1;
                                        // Widely separated columns are limited to 20 spaces; a gap
                                        // of 300 with a glyph width of 5 would otherwise give 60.
                                        gapSpaces = Math.Min(gapSpaces, 20); // cap extremely large gaps
                                        // The text is one required space plus gapSpaces − 1 extra
                                        // spaces before the word. Preserve marks the text with
                                        // xml:space="preserve" so Word keeps the leading and
                                        // repeated spaces instead of collapsing them.
                                        run.Append(new DocumentFormat.OpenXml.Wordprocessing.Text(
                                            " " + new string(' ', gapSpaces - 1) + w.Text
                                            ) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
                                    }
                                    else
                                    {
                                        // The first word of a line has no leading space, so the
                                        // line starts flush.
                                        run.Append(new DocumentFormat.OpenXml.Wordprocessing.Text(w.Text));
                                    }

                                    // Font size from letters
                                    if (w.Letters.Count > 0)
                                    {
                                        // The size is read from the word's first letter only.
                                        // OpenXML FontSize is in half-points, so 11.5 pt becomes
                                        // (int)23 and is written as "23". Sizes outside the open
                                        // range 4–200 add no run properties, and the run keeps the
                                        // document default.
                                        double pt = w.Letters[0].PointSize;
                                        if (pt > 4 && pt < 200)
                                        {
                                            var rp = new DocumentFormat.OpenXml.Wordprocessing.RunProperties();
                                            rp.FontSize = new DocumentFormat.OpenXml.Wordprocessing.FontSize
                                            {
                                                Val = ((int)(pt * 2)).ToString()
                                            };
                                            // PrependChild puts the run properties before the text
                                            // element, because the WordprocessingML schema
                                            // requires rPr to be the first child of a run.
                                            run.PrependChild(rp);
                                        }
                                    }

                                    // RTL detection
                                    bool isRtl = w.Text.Any(c => c >= 0x0600 && c <= 0x06FF || c >= 0x0590 && c <= 0x05FF);
                                    // The ranges are the Unicode Arabic block U+0600–06FF and the
                                    // Hebrew block U+0590–05FF; && binds tighter than ||, so each
                                    // range test is complete. One right-to-left word marks the
                                    // whole paragraph RTL. Later RTL words replace the paragraph
                                    // properties with identical content.
                                    if (isRtl)
                                    {
                                        var rtl = new DocumentFormat.OpenXml.Wordprocessing.RightToLeftText();
                                        para.ParagraphProperties = new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(rtl);
                                    }

                                    // Runs are appended in sorted order, so the paragraph reads
                                    // left to right as laid out on the page.
                                    para.AppendChild(run);
                                }

                                // The paragraph goes into the shared body at the current position,
                                // which keeps lines in top-to-bottom order.
                                docBody.AppendChild(para);
                                // buf is a local captured by both the loop and this function, so
                                // clearing it here starts the next line empty.
                                buf.Clear();
                            }
                        }

                        // Page break between pages
                        if (p < doc.NumberOfPages)
                        {
                            // A page break is added only between pages, so no blank page follows
                            // the last one.
                            docBody.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
                        }
                    }
                    // Save writes the main document part before the using declarations close the
                    // package.
                    mainPart.Document.Save();
                });
                // Success is reported only after the whole background task has completed without
                // throwing.
                StatusText.Text = "✅ PDF converted to Word with layout preserved.";
            }
            catch (Exception ex)
            {
                // Any failure, from opening the PDF through saving, is reported in the status bar
                // and not rethrown.
                StatusText.Text = "❌ Word conversion failed: " + ex.Message;
            }
        }

        #endregion

        #region Help and About

        /// <summary>
        /// Help window with professional icons (no emojis)
        /// Accepts a mode parameter: "shortcuts" or "aboutignore"
        /// </summary>
        private void ShowHelp(string mode = "shortcuts")
        {
            // The theme flag is read once when the window is built; it chooses the heading
            // palette, the title-bar attributes and the dark-only notes near the end.
            bool lightTheme = LightThemeButton.IsChecked == true;

            // Theme-aware color helper
            Func<string, SolidColorBrush> C = key =>
                (SolidColorBrush)this.FindResource(key);

            // The standard window chrome is removed (WindowStyle.None), so the header built below
            // acts as the title bar. Title and height depend on mode, and Owner keeps the window
            // above the main window and closes it along with the main window.
            var helpWin = new Window
            {
                Title        = mode == "aboutignore" ? "About" : "Help & Shortcuts",
                Width        = 560,
                Height       = mode == "aboutignore" ? 520 : 700,
                MinWidth     = 480,
                MinHeight    = 300,
                Owner        = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle  = WindowStyle.None,
                ResizeMode   = ResizeMode.CanResize,
                Background   = C("BackgroundSurfaceBrush")
            };
            // SourceInitialized is the first point at which the native handle exists, so the DWM
            // attributes are set here. Attribute 20 gets 1 in the dark theme and 0 in the light
            // theme, and attribute 35 is set only in the dark theme. Failures are swallowed so the
            // window still opens.
            helpWin.SourceInitialized += (s, ev) =>
            {
                try
                {
                    var hwnd = new WindowInteropHelper(helpWin).Handle;
                    int dark2 = lightTheme ? 0 : 1;
                    DwmSetWindowAttribute(hwnd, 20, ref dark2, sizeof(int));
                    if (!lightTheme)
                    {
                        int cap2 = 1775640;
                        DwmSetWindowAttribute(hwnd, 35, ref cap2, sizeof(int));
                    }
                }
                catch { }
            };

            // The root DockPanel holds the header docked at the top and then the scroll viewer,
            // which, added last, fills the remaining space.
            var rootDock = new DockPanel { Background = C("BackgroundSurfaceBrush") };

            // ── Header ────────────────────────────────────────────────────────
            var hdr = new Border
            {
                Background = C("BackgroundToolbarBrush"),
                Padding    = new Thickness(16,10,16,10),
                BorderBrush = C("BorderDefaultBrush"),
                BorderThickness = new Thickness(0,0,0,1)
            };
            // Docking the header at the top here is enough; it must also be added to rootDock
            // before the scroll viewer so that the viewer takes the fill slot.
            DockPanel.SetDock(hdr, Dock.Top);

            // The inner DockPanel holds the close button on the right and the title filling the
            // rest.
            var hdrDock = new DockPanel();
            // The close glyph comes from the Segoe MDL2 Assets icon font, and its style is looked
            // up by resource key; FindResource throws if the key is missing.
            var closeHelp = new Button
            {
                Content = new TextBlock { Text="\U0000E711", FontSize=11,
                    FontFamily=new FontFamily("Segoe MDL2 Assets"), Foreground=C("IconDefaultBrush")},
                Style = (Style)this.FindResource("ToolbarButtonStyle")
            };
            closeHelp.Click += (s,ev) => helpWin.Close();
            // The close button is docked right and is added before the title, so the title stack,
            // added last, takes the leftover width.
            DockPanel.SetDock(closeHelp, Dock.Right);

            var titleStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment=VerticalAlignment.Center };
            // The header icon follows the mode, and MakePathIcon builds it from a named resource
            // with the accent brush and an 18-unit size.
            if (mode == "aboutignore")
                titleStack.Children.Add(MakePathIcon("InfoCircleIcon", C("AccentBlueBrush"), 18, new Thickness(0,0,8,0)));
            else
                titleStack.Children.Add(MakePathIcon("HelpIcon", C("AccentBlueBrush"), 18, new Thickness(0,0,8,0)));
            // The header text reuses the window Title, so the caption and header always agree for
            // either mode.
            titleStack.Children.Add(new TextBlock { Text = helpWin.Title, FontSize=14, FontWeight=FontWeights.SemiBold,
                Foreground=C("TextPrimaryBrush"), VerticalAlignment=VerticalAlignment.Center});

            hdrDock.Children.Add(closeHelp);
            hdrDock.Children.Add(titleStack);
            hdr.Child = hdrDock;

            // ── Content ───────────────────────────────────────────────────────
            var sv = new ScrollViewer {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Background = C("BackgroundSurfaceBrush"),
                Padding    = new Thickness(16),
                Style      = (Style)this.FindResource("ModernScrollViewerStyle")
            };

            // Every heading, card and shortcut row is appended to this one stack in order; the
            // Heading and Card local functions write into it through their closures.
            var stack = new StackPanel();

            // The counter is captured by Heading, so each call advances it and the colours rotate
            // across all sections.
            int headingIndex = 0;   // for cycling heading colors
            // Two palettes of six colours each, chosen by theme, give every section heading a
            // distinct accent.
            System.Windows.Media.Color[] headingColors = lightTheme
                ? new[] {
                    System.Windows.Media.Color.FromRgb(50,  50,  212),
                    System.Windows.Media.Color.FromRgb(22, ROTATION_RAD,  50),
                    System.Windows.Media.Color.FromRgb(180,  83,   9),
                    System.Windows.Media.Color.FromRgb(194,  65,  12),
                    System.Windows.Media.Color.FromRgb(50, 150,   0),
                    System.Windows.Media.Color.FromRgb(15, 50, 177),
                }
                : new[] {
                    System.Windows.Media.Color.FromRgb(96, 165, 250),
                    System.Windows.Media.Color.FromRgb(134, 239, 172),
                    System.Windows.Media.Color.FromRgb(196, 181, 253),
                    System.Windows.Media.Color.FromRgb(249, 115, 22),
                    System.Windows.Media.Color.FromRgb(253, 186,  76),
                    System.Windows.Media.Color.FromRgb(45, 212, 191),
                };

            // Section heading — colored left dot + text + full-width accent line below
            void Heading(string text)
            {
                // The modulo wraps the index: with six colours the seventh heading (index 6)
                // reuses the first colour, and index 7 uses the second.
                var col = headingColors[headingIndex % headingColors.Length];
                headingIndex++;

                // The top margin of 28 separates sections visually from the cards above them.
                var wrapper = new StackPanel { Margin = new Thickness(0, 28, 0, 8) };

                // Dot + heading text in a horizontal row
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                // An 8×8 dot in the heading colour sits to the left of the text, with 10 units of
                // spacing.
                row.Children.Add(new System.Windows.Shapes.Ellipse
                {
                    Width = 8, Height = 8,
                    Fill = new System.Windows.Media.SolidColorBrush(col),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                });
                // Heading text is upper-cased when shown, so callers pass ordinary case.
                row.Children.Add(new TextBlock
                {
                    Text       = text.ToUpper(),
                    FontSize   = 12,
                    FontWeight = FontWeights.Bold,
                    Foreground = new System.Windows.Media.SolidColorBrush(col),
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI")
                });
                // The row goes into the wrapper first, and the accent line is stacked beneath it.
                wrapper.Children.Add(row);

                // Full-width accent line below
                wrapper.Children.Add(new System.Windows.Controls.Border
                {
                    Height = 1,
                    Margin = new Thickness(18, 6, 0, 0),
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(40, col.R, col.G, col.B))
                });

                // Headings are added in call order, so the sections appear in the sequence the
                // branches below call them.
                stack.Children.Add(wrapper);
            }

            // Info card with theme-aware colors
            void Card(string title, string content)
            {
                // The card's left margin of 18 matches the indent of the heading accent line, so
                // cards line up under their heading.
                var b = new Border {
                    Background      = C("BackgroundBaseBrush"),
                    CornerRadius    = new CornerRadius(8),
                    Padding         = new Thickness(14,10,14,10),
                    Margin          = new Thickness(18,4,4,4),
                    BorderBrush     = C("BorderSubtleBrush"),
                    BorderThickness = new Thickness(1)
                };
                var s = new StackPanel();
                // An empty or null title leaves out the title block entirely; the "aboutignore"
                // cards use this to show body text only.
                if (!string.IsNullOrEmpty(title))
                    s.Children.Add(new TextBlock { Text = title, FontSize = 13, FontWeight = FontWeights.SemiBold,
                        Foreground = C("TextPrimaryBrush"), Margin = new Thickness(0,0,0,4),
                        FontFamily = new FontFamily("Segoe UI Semibold") });
                // The body text wraps to the card width with a fixed 19-unit line height.
                s.Children.Add(new TextBlock { Text = content, FontSize = 12, TextWrapping = TextWrapping.Wrap,
                    Foreground = C("TextSecondaryBrush"), LineHeight = 19, FontFamily = new FontFamily("Segoe UI") });
                // Each call creates a fresh Border and StackPanel, because a WPF element can have
                // only one parent.
                b.Child = s;
                stack.Children.Add(b);
            }

            // ARRANGED PDF MODE
            if (mode == "aboutignore")
            {
                // Mode "aboutignore" shows only these three untitled cards, with no headings and
                // none of the later sections.
                Card("", "Arranged PDF is a file format designed to store professionally arranged pages for safe storage and archiving. When converted back into an editable PDF, every page retains its exact position without manual adjustments.");
                Card("", "• Sort pages in custom order\n• Select desired pages from scanned PDFs or other documents\n• Final document is compact and free of unnecessary padding");
                Card("", "You can arrange PDF pages in a logical sequence, delete unwanted pages, extract pages from a single PDF or multiple documents, and save the result as a new Arranged PDF file.");
            }
            else
            {
                // Any other mode value, including the default "shortcuts", builds the full help
                // content.
                Heading("Keyboard Shortcuts");
                // Each entry pairs a key label with a description; they are rendered in array
                // order, one bordered row per entry.
                var shortcuts = new[] {
                    ("Ctrl+S","Save PDF"), ("Ctrl+B","Bold"), ("Ctrl+I","Italic"), ("Ctrl + U / Alt+U","Underline"),
                    ("Ctrl+N","New PDF from images"), ("Ctrl+Shift+I","Import images"),
                    ("Ctrl+F","Find text"), ("Ctrl+H","Find & replace"), ("Ctrl+P","Print"),
                    ("Ctrl+Z","Undo annotation"), ("Ctrl+Y","Redo annotation"), 
                    ("Ctrl + F10","Rotate left"), ("Ctrl + F11","Rotate right"), ("Ctrl + Alt + F10","Flip horizontal"), ("Ctrl + Alt + F11","Flip vertical"),
                    ("Delete","Delete selected annotation"),
                    ("Escape","Deselect tool / cancel"), ("Enter ","Select all tool objects"),
                    ("Ctrl+Shift+Scroll","Rotate PDF page"),
                    ("Alt+Scroll","Resize selected annotation"),
                    ("F2","Edit Overlay - resize/reposition text tools without cover objects"),
                    ("Delete ","Clear signature SavePositions"),
                };
                // Tuple deconstruction gives key and desc for each row.
                foreach (var (key, desc) in shortcuts)
                {
                    var row = new Border {
                        Padding         = new Thickness(18,6,6,6),
                        CornerRadius    = new CornerRadius(6),
                        Margin          = new Thickness(18,2,4,2),
                        Background      = C("BackgroundOverlayBrush"),
                        BorderBrush     = C("BorderSubtleBrush"),
                        BorderThickness = new Thickness(1)
                    };
                    // Inside each row's DockPanel the key badge is docked left, and the
                    // description, added last, fills the rest.
                    var rowDock = new DockPanel();
                    // Key badge on LEFT
                    var badge = new Border {
                        Background   = C("BackgroundToolbarBrush"),
                        BorderBrush  = C("BorderDefaultBrush"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(4),
                        Padding      = new Thickness(7,2,7,2),
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin       = new Thickness(0,0,12,0),
                        MinWidth     = 80
                    };
                    // A Consolas font and the badge's MinWidth of 80 make the short key labels
                    // form an aligned column.
                    badge.Child = new TextBlock { Text=key, FontSize=11, FontWeight=FontWeights.SemiBold,
                        Foreground=C("AccentBlueBrush"), HorizontalAlignment=HorizontalAlignment.Center,
                        FontFamily=new FontFamily("Consolas") };
                    // Docking the badge left has to happen before it is added, so that the
                    // description becomes the filling child.
                    DockPanel.SetDock(badge, Dock.Left);
                    // Description in MIDDLE
                    var descTb = new TextBlock { Text=desc, FontSize=12, Foreground=C("TextPrimaryBrush"),
                        VerticalAlignment=VerticalAlignment.Center, FontFamily=new FontFamily("Segoe UI") };
                    // Adding the badge before the description is what puts the description in the
                    // fill position.
                    rowDock.Children.Add(badge);
                    rowDock.Children.Add(descTb);
                    row.Child = rowDock;
                    // Each finished row is appended straight after the previous one under the
                    // shortcuts heading.
                    stack.Children.Add(row);
                }

                // From here on each Heading starts a section, and the Card calls after it fill
                // that section until the next Heading.
                Heading("Basic Tools");
                Card("Text", "Click to place text with font, size, bold, italic, underline options.");
                Card("Pen", "Draw a highlight/cover rectangle.");
                Card("Highlighter", "Transparent overlay for highlighting text areas like a real highlighter marker.");
                Card("Square", "Rectangle / square shape.");
                Card("Circle", "Ellipse / circle shape.");
                Card("Triangle", "Triangle shape.");
                Card("Arrow", "Draw a line with arrow head.");
                Card("Freehand", "Draw by holding left mouse button and dragging freely across the canvas. Squiggle stays while button is held; releasing the button ends/finalises the stroke.");
                Card("Rotate", "Right-click for 90° left / 90° right options. Hold Shift while clicking right-arrow to rotate right immediately.");
                Card("Undo / Redo", "↩ / ↪ buttons or Ctrl+Z / Ctrl+Y.");

                Heading("Editing");
                Card("Edit/Select","Click any annotation to select it. Drag to move, Delete to remove.");
                Card("Text Edit/Select","Click once on returned text if you selected it already in text tools, to finish edit/select of text (You may need to click twice, if main toolbar in edit mode). To Select a PDF original text, click on F5(Text Select/Pick text), You can select returned text by double click if you have selected it already in edit/select or text tools.");
                Card("Box Edit/Select","Click once on returned cover if you selected it already for cover editing, to finish edit/select of cover object. To Select a PDF original boxes, click on F3 (EditSelect) or F5(Text Select/Pick text), Returned text of the F5 can also be selected only in medit mode.");
                Card("Overlay Edit / Reposition", "Press F2 to toggle Edit Overlay mode — only text placed with text tools (TAT prefix) are movable. Drag to reposition, or rotate/flip to turn it into a cover annotation. To move returned PDF text, switch to F5 text selector and double-click the text first.");
                Card("Drag", "Hold Middle mouse button for drag only if there was no other tool to drag with. To Move selected objects, use Text Edit/Select or EditSelect and use arrow keys.");
                Card("Move Left / Right", "Use arrow keys to move selected objects left and right, or mouse clicks and dragging with Drag & Drop tool.");

                Heading("PDF Pages");
                Card("Delete Page","Ctrl+W or 🗑 — removes current page.");
                Card("Delete from List", "Select one or more pages in the Pages list and press the Delete button or the Delete key — they will be removed from the PDF immediately.");
                Card("Insert Page","[+] insert blank A4 page before current/selected page.");
                Card("Rotate Page", "Ctrl+Shift+Scroll on any thumbnail in the Pages list to rotate that page left/right.");
                Card("Rotate All Pages","Right-click 🔄 → ↶ Rotate All Left / ↷ Rotate All Right.");
                Card("Go to Page","Type in the page box and press Enter.");
                Card("Find","Ctrl+F — find text in PDF (Match Case / Whole Word).");
                Card("Find & Replace","Ctrl+H — replace text across PDF.");
                Card("Zoom","Ctrl+Scroll or - / + buttons. Ctrl+0 / Fit button to fit.");
                Card("Thumbnail Zoom","Alt+Scroll on any thumbnail to resize all page thumbnails at once.");
                Card("Move Page UP/DOWN","Drag-n-drop the thumbnail of the page or use shortcut ctrl + up/down arrow key or Use Alt + scroll over the thumbnail if you have selected that page to move.");

                Heading("Export");
                Card("Convert All Images","Creates PDF from selected images based on how they were added.");
                Card("Conver selected Images", "Only selected pages will be converted to PDF. If no page are selected, it will convert the current page (hit the Cancel if it is selected False).");
                Card("Conver PDF Elements", "You can export selected PDF elements into Word, Excel sheet, Text, (selected/SelectAll is recommended).");
                Card("PDF to Images","File tab to export PDF pages as JPG/PNG images.");
                Card("Print","Ctrl+P — send to default or selected printer.");

                Heading("Controls");
                Card("Find Text", "Once you enter search text and press the \"Enter\",you can use Ctrl+F and other shortcut based on the tool you selected to navigate through result in the Find option.");
            }

            // Navigation and clipboard sections at bottom
            if (mode != "aboutignore")
            {
                // This block repeats the mode test, so its sections always come after the Controls
                // section and never appear in "aboutignore" mode.
                Heading("Find Navigation & Clickability Differences");
                Card("GoTo Text:", "In the Find pane, click on a found text (button style).");
                Card("Select Text:", "Press arrow style 'Select' buttons for to go next found text (arrow style). To navigate through results: Use Ctrl+F11 / Ctrl+F10 or same keys with tool (select text, text tools and pen)");
                Card("Select Object:", "Move between tool objects using the PgUp/PgDn keys or with tools like Select Text, Text Tools and Pan ( Ctrl + F10 / Ctrl + F11 ).");

                Heading("Modifies to original content if selected for any edit operation");
                Card("Removed Object:", "Ctrl + X / Ctrl + A +Ctrl +X.");
                Card("Remove Text:", "Select text (use right-click and then select low-contrast with color of the page on click), wait, and press Delete (The deleted area will be automatically filled to look similar to the original page area).");
                Card("Resize Objects:", "When resize dialog box opens, Ctrl + D / Ctrl + A + Ctrl +D.");
                Card("Rotate Objects:", "Ctrl + F10 / Ctrl + F11.");
                Card("Flip Objects:", "Ctrl + Alt + F10 / Ctrl + Alt + F11.");

                Heading("Clipboard & Text Box );");
                Card("Cut Entire Text:", "Ctrl + X.");
                Card("Cut Text:", "Ctrl + Z.");
                Card("Copy Entire Text:", "Ctrl + C.");
                Card("Paste Copy Entire Text:", "Ctrl + V.");
                Card("Paste Cut Text:Paste", "Ctrl + Y.");
                Card("Find & Replace Text:", "Ctrl+H — replace text across PDF (Match Case / Whole Word).");
                // These two notes are added only when the light theme is off, so light-theme users
                // do not see them.
                if (! lightTheme )                
                    Card("❕Expectancy:", "Some object positions or selection may be wrong after using Text Tools after Returned a PDF text.");                
                if (!lightTheme )           
                    Card("❕Expectancy:", "Since PDFsharpcore extensions library is under development, most text on the right side might disappear if you edit the text, but not in the final.");
            }

            // The scroll viewer holds the content stack, so long help text scrolls inside the
            // fixed-height window.
            sv.Content = stack;
            DockPanel.SetDock(hdr, Dock.Top);
            // The header is added first and the scroll viewer last, so the viewer fills everything
            // below the header.
            rootDock.Children.Add(hdr);
            rootDock.Children.Add(sv);
            // The dock panel becomes the window's whole content; there is no system title bar
            // around it.
            helpWin.Content = rootDock;

            // Allow window dragging from header
            // (WindowStyle=None, but we can't drag without DragMove — attach it)
            hdr.MouseLeftButtonDown += (s, ev) => {
                // DragMove throws unless the left button is down, and the try/catch ignores that
                // case.
                try { helpWin.DragMove(); } catch { }
            };

            // Escape closes the window, which stands in for the missing system close button.
            helpWin.KeyDown += (s, ke) => { if (ke.Key == Key.Escape) helpWin.Close(); };
            // Show is non-modal, so the main window stays usable while help is open.
            helpWin.Show();
        }

        /// <summary>About dialog - theme aware, no WindowStyle=None issues</summary>
        private void ShowAbout()
        {
            // The theme flag is read once and picks the title-bar setting and the version badge
            // colours.
            bool lightTheme = LightThemeButton.IsChecked == true;
            // A local function performs the same brush lookup as in ShowHelp; a missing key or a
            // non-SolidColorBrush resource makes it throw.
            SolidColorBrush C(string key) => (SolidColorBrush)this.FindResource(key);

            // The window has a fixed size with no system chrome, and a one-unit border outlines
            // its edge.
            var aboutWin = new Window
            {
                Title                 = "About pdf.cs",
                Width                 = 540,
                Height                = 420,
                Owner                 = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle           = WindowStyle.None,
                ResizeMode            = ResizeMode.CanResize,
                Background            = C("BackgroundOverlayBrush"),
                BorderBrush           = C("BorderDefaultBrush"),
                BorderThickness       = new Thickness(1),
                FontFamily            = new FontFamily("Segoe UI")
            };

            // Match DWM caption color to theme
            aboutWin.SourceInitialized += (s, ev) =>
            {
                try
                {
                    // Only attribute 20 is set here: 1 for the dark theme and 0 for the light one.
                    // Errors are ignored so the window still opens.
                    var hwnd = new WindowInteropHelper(aboutWin).Handle;
                    int dark = lightTheme ? 0 : 1;
                    DwmSetWindowAttribute(hwnd, 20, ref dark, sizeof(int));
                }
                catch { }
            };

            // All About content stacks vertically inside a uniform 28-unit margin.
            var root = new StackPanel { Margin = new Thickness(28) };

            // ── Drag bar (top strip, draggable) ──────────────────────
            var dragBar = new Border
            {
                Background  = C("BackgroundToolbarBrush"),
                CornerRadius = new CornerRadius(11, 11, 0, 0),
                Height      = 40,
                Margin      = new Thickness(-28, -28, -28, 0),
                Padding     = new Thickness(14, 0, 14, 0)
            };
            // The drag bar's margins of −28 cancel the root's 28-unit margin on the left, top and
            // right, so the bar spans the top of the window edge to edge.
            var dragDock = new DockPanel();
            // The close glyph uses the same icon font and toolbar style as the Help window's close
            // button.
            var closeAboutBtn = new Button
            {
                Content = new TextBlock
                {
                    Text       = "\uE711",
                    FontSize   = 11,
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    Foreground = C("IconDefaultBrush")
                },
                Style = (Style)this.FindResource("ToolbarButtonStyle")
            };
            // Clicking the close button closes only this window.
            closeAboutBtn.Click += (s, ev) => aboutWin.Close();
            var titleLabel = new TextBlock
            {
                Text              = "About PDF.css",
                FontSize          = 13,
                Foreground        = C("TextPrimaryBrush"),
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight        = FontWeights.SemiBold
            };
            // The close button is docked right and added first, so the title label, added last,
            // fills the rest of the bar.
            DockPanel.SetDock(closeAboutBtn, Dock.Right);
            dragDock.Children.Add(closeAboutBtn);
            dragDock.Children.Add(titleLabel);
            dragBar.Child = dragDock;

            // The window has no system title bar, so pressing on the bar drags the window; the
            // exception DragMove throws when the button isn't down is ignored.
            dragBar.MouseLeftButtonDown += (s, ev) =>
            {
                try { aboutWin.DragMove(); } catch { }
            };
            // The drag bar is the first child, so it stays at the top of the stack.
            root.Children.Add(dragBar);

            // ── Logo ──────────────────────────────────────────────────
            var logoText = new TextBlock
            {
                Text       = "\U0001F4C4",
                FontSize   = 48,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin     = new Thickness(0, 28, 0, 12)
            };
            // The logo glyph is centered above the title with a 28-unit gap below the drag bar.
            root.Children.Add(logoText);

            var titleText = new TextBlock
            {
                Text                = "PDF.css",
                FontSize            = 24,
                FontWeight          = FontWeights.Bold,
                Foreground          = C("AccentBlueBrush"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin              = new Thickness(0, 0, 0, 5)
            };
            // The title uses the accent brush and is centered under the logo.
            root.Children.Add(titleText);

            var subText = new TextBlock
            {
                Text                = "Professional PDF Editor",
                FontSize            = 12,
                Foreground          = C("TextMutedBrush"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin              = new Thickness(0, 0, 0, 18)
            };
            // The subtitle uses the muted text brush.
            root.Children.Add(subText);

            // Version badge
            var verBadge = new Border
            {
                Background      = lightTheme
                    ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(219, 234, 254))
                    : new SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 58, 212)),
                BorderBrush     = C("BorderAccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(20),
                Padding         = new Thickness(16, 6, 16, 6),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin          = new Thickness(0, 0, 0, 18)
            };
            // The badge text brush is chosen by theme to contrast with the badge background picked
            // just above.
            var verText = new TextBlock
            {
                Text = "Alpha 1.5.1",
                FontSize = 13, FontWeight = FontWeights.SemiBold,
                Foreground = lightTheme ? C("AccentBlueDarkBrush") : C("AccentBlueLightBrush"),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // The text sits inside the rounded badge, which is then centered in the stack.
            verBadge.Child = verText;
            root.Children.Add(verBadge);

            // Separator
            root.Children.Add(new Border { Height = 1, Background = C("BorderDefaultBrush"), Margin = new Thickness(0,0,0,18) });

            // Feature rows helper
            Func<string,string,Border> featureRow = (emoji, text) =>
            {
                // Each call builds a new bordered row, because a WPF element can belong to only
                // one parent.
                var row = new Border
                {
                    Background      = C("BackgroundSurfaceBrush"),
                    BorderBrush     = C("BorderSubtleBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius    = new CornerRadius(8),
                    Padding         = new Thickness(12, 8, 12, 8),
                    Margin          = new Thickness(0, 0, 0, 6)
                };
                // The icon and the text sit side by side in a horizontal stack.
                var rowSp = new StackPanel { Orientation = Orientation.Horizontal };
                rowSp.Children.Add(new TextBlock
                {
                    Text       = emoji,
                    FontSize   = 17,
                    Margin     = new Thickness(0,0,12,0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                rowSp.Children.Add(new TextBlock
                {
                    Text       = text,
                    FontSize   = 12,
                    Foreground = C("TextSecondaryBrush"),
                    VerticalAlignment = VerticalAlignment.Center
                });
                row.Child = rowSp;
                // The caller adds the returned row to root.
                return row;
            };

            // Feature rows appear in the order they are added here.
            root.Children.Add(featureRow("✏️", "Pegify annotation with rotation & flip — C# WPF"));
            root.Children.Add(featureRow("🔴", "Pen · Pegify Square · Circle · Arrow · Highlight"));
            root.Children.Add(featureRow("📝", "Add text with font, size, bold, italic, underline controls"));
            root.Children.Add(featureRow("🔍", "Find & Replace text in PDF (Match Case / Whole Word)"));
            root.Children.Add(featureRow("📊", "Export to Excel or Word"));
            root.Children.Add(featureRow("🖼️", "Export images from PDF"));
            root.Children.Add(featureRow("🖨️", "Print PDF"));

            // AI Features subsection
            root.Children.Add(new TextBlock
            {
                Text = "AI Features:",
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = C("AccentBlueBrush"),
                Margin = new Thickness(0,8,0,6)
            });
            // These rows follow the "AI Features:" label added just above.
            root.Children.Add(featureRow("💊", "Live Find & Replace text in PDF results (Match Case / Whole Word / live find)"));
            root.Children.Add(featureRow("📈", "Downloadable AI based PDF to Excel Sheet Converter"));
            root.Children.Add(featureRow("📄", "Downloadable AI based PDF to Word Converter"));

            // The separator sets the list apart from the Close button.
            root.Children.Add(new Border { Height = 1, Background = C("BorderDefaultBrush"), Margin = new Thickness(0,12,0,16) });

            // The Close button takes its style from the DialogButtonStyleDefault resource.
            var closeBtn = new Button
            {
                Content = "Close",
                Style   = (Style)this.FindResource("DialogButtonStyleDefault"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Width   = 110,
                Height  = 36
            };
            // Clicking the button closes only this window.
            closeBtn.Click += (s, ev) => aboutWin.Close();
            root.Children.Add(closeBtn);

            // Escape closes the window as well, matching the Help window.
            aboutWin.KeyDown += (s, ke) => { if (ke.Key == Key.Escape) aboutWin.Close(); };

            // Wrapping root in a scroll viewer lets the content scroll when it is taller than the
            // fixed 420-unit height.
            aboutWin.Content = new ScrollViewer
            {
                Content = root,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // Show is non-modal; Owner keeps the window above the main window.
            aboutWin.Show();
        }

        #endregion

        #region Annotation interaction

        /// <summary>
        /// Make an annotation element selectable, draggable and deletable on the annotation canvas.
        /// </summary>
        private void AttachAnnotationInteraction(Annotation annotation, UIElement el, bool skipDrag = false)
        {
            // Only a FrameworkElement can carry a ContextMenu, so any other element returns here
            // with no menu and no handlers.
            var fe = el as FrameworkElement;
            if (fe == null) return;

            // Delete entry: removes the annotation and all its helper elements
            var deleteItem = new MenuItem { Header = "Delete" };
            // The Delete entry removes the main UI element, a shadow line stored in that line's
            // Tag, the arrow head, any extra parts stored in annotation.Tag, and el itself, which
            // may be a different element. It then drops the annotation from _annotations and
            // clears the selection.
            deleteItem.Click += (s, ev) =>
            {
                if (annotation.UIElement != null)
                    AnnotationCanvas.Children.Remove(annotation.UIElement);
                if (annotation.UIElement is Line mainLine && mainLine.Tag is Line shadowLine)
                    AnnotationCanvas.Children.Remove(shadowLine);
                if (annotation.ArrowHeadElement != null)
                    AnnotationCanvas.Children.Remove(annotation.ArrowHeadElement);
                if (annotation.Tag is UIElement[] extraParts)
                {
                    foreach (var part in extraParts)
                        AnnotationCanvas.Children.Remove(part);
                }
                AnnotationCanvas.Children.Remove(el);
                _annotations.Remove(annotation);
                DeselectAnnotation();
            };
            // A new ContextMenu is assigned, replacing any menu the element already had.
            fe.ContextMenu = new ContextMenu();
            fe.ContextMenu.Items.Add(deleteItem);

            {
                // isDragging and lastMousePos are captured separately by each call, so every
                // attached element tracks its own drag; the bare braces only limit their scope.
                bool isDragging = false;
                Point lastMousePos = default;

                fe.MouseLeftButtonDown += (s, e) =>
                {
                    // Marking the event handled stops it from bubbling to the canvas beneath, so
                    // canvas tools do not also react to this click.
                    e.Handled = true;
                    SelectAnnotation(annotation);
                    // With skipDrag the click only selects the annotation, and no drag state or
                    // capture is set up.
                    if (skipDrag) return;
                    isDragging = true;
                    // Positions are taken relative to AnnotationCanvas, so the deltas match
                    // Canvas.Left/Top and the line endpoint coordinates.
                    lastMousePos = e.GetPosition(AnnotationCanvas);
                    // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving even when
                    // the pointer leaves the element during a fast drag.
                    fe.CaptureMouse();
                };

                fe.MouseMove += (s, e) =>
                {
                    // Moves are ignored unless this element started a drag and still holds the
                    // capture.
                    if (!isDragging || !fe.IsMouseCaptured) return;

                    var pos = e.GetPosition(AnnotationCanvas);
                    double dx = pos.X - lastMousePos.X;
                    double dy = pos.Y - lastMousePos.Y;
                    // lastMousePos is updated before the threshold test, so a movement under half
                    // a pixel on both axes is discarded rather than accumulated.
                    lastMousePos = pos;
                    if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5) return;

                    // annotation.UIElement is tested first, so a line annotation moves its line
                    // even when the handler is attached to a different element el.
                    if (annotation.UIElement is Line line)
                    {
                        // Both endpoints shift by the same delta, which keeps the line's length
                        // and angle; StartPoint and EndPoint are then copied from the line.
                        line.X1 += dx; line.Y1 += dy;
                        line.X2 += dx; line.Y2 += dy;
                        annotation.StartPoint = new Point(line.X1, line.Y1);
                        annotation.EndPoint   = new Point(line.X2, line.Y2);

                        // A companion line kept in the line's Tag moves by the same delta; the
                        // Delete entry removes that same Tag line.
                        if (line.Tag is Line companion)
                        {
                            companion.X1 += dx; companion.Y1 += dy;
                            companion.X2 += dx; companion.Y2 += dy;
                        }

                        // Extra parts move only when annotation.Tag holds at least two elements. A
                        // part without Left or Top set (NaN) is left alone on that axis.
                        if (annotation.Tag is UIElement[] parts && parts.Length >= 2)
                        {
                            foreach (var part in parts)
                            {
                                double partLeft = Canvas.GetLeft(part);
                                double partTop  = Canvas.GetTop(part);
                                if (!double.IsNaN(partLeft)) Canvas.SetLeft(part, partLeft + dx);
                                if (!double.IsNaN(partTop))  Canvas.SetTop(part, partTop + dy);
                            }
                        }

                        // The arrow head is recomputed from the new endpoints and stroke thickness
                        // instead of being shifted.
                        if (annotation.ArrowHeadElement is Polygon head)
                            UpdateArrowHead(head, annotation.StartPoint, annotation.EndPoint, annotation.StrokeThickness);
                    }
                    else if (el is Line elLine)
                    {
                        // When el itself is the line, its endpoints are moved directly and the
                        // arrow head is redrawn the same way.
                        elLine.X1 += dx; elLine.Y1 += dy;
                        elLine.X2 += dx; elLine.Y2 += dy;
                        annotation.StartPoint = new Point(elLine.X1, elLine.Y1);
                        annotation.EndPoint   = new Point(elLine.X2, elLine.Y2);

                        if (annotation.ArrowHeadElement is Polygon elHead)
                            UpdateArrowHead(elHead, annotation.StartPoint, annotation.EndPoint, annotation.StrokeThickness);
                    }
                    else if (el is Polyline polyline)
                    {
                        // Every stroke point is shifted by (dx, dy) into a new collection, which
                        // is then assigned back to Points.
                        var moved = new PointCollection();
                        foreach (Point pt in polyline.Points)
                            moved.Add(new Point(pt.X + dx, pt.Y + dy));
                        polyline.Points = moved;

                        // The model's freehand points are shifted in place by the same delta so
                        // they match the drawn stroke.
                        if (annotation.FreehandPoints != null && annotation.FreehandPoints.Count > 0)
                        {
                            for (int i = 0; i < annotation.FreehandPoints.Count; i++)
                                annotation.FreehandPoints[i] = new Point(annotation.FreehandPoints[i].X + dx, annotation.FreehandPoints[i].Y + dy);
                        }

                        // StartPoint and EndPoint shift by the same delta as the points, keeping
                        // the stroke's bounds consistent.
                        annotation.StartPoint = new Point(annotation.StartPoint.X + dx, annotation.StartPoint.Y + dy);
                        annotation.EndPoint   = new Point(annotation.EndPoint.X + dx, annotation.EndPoint.Y + dy);
                    }
                    else
                    {
                        // Canvas.GetLeft and GetTop return NaN when never set; the annotation's
                        // StartPoint then serves as the current position.
                        double left = Canvas.GetLeft(el);
                        double top  = Canvas.GetTop(el);
                        if (double.IsNaN(left)) left = annotation.StartPoint.X;
                        if (double.IsNaN(top))  top  = annotation.StartPoint.Y;
                        Canvas.SetLeft(el, left + dx);
                        Canvas.SetTop(el, top + dy);
                        // StartPoint becomes the new top-left corner and EndPoint shifts by the
                        // same delta, so the size does not change.
                        annotation.StartPoint = new Point(left + dx, top + dy);
                        annotation.EndPoint   = new Point(annotation.EndPoint.X + dx, annotation.EndPoint.Y + dy);
                    }

                    // Keep the page-relative position in step with the move
                    var pageRect = GetPageRectInCanvas(annotation.PageIndex);
                    // PageX and PageY are fractions of the page size: a dx of 6 on a 600-wide page
                    // adds 0.01. The update is skipped for an empty or zero-sized page rectangle,
                    // which avoids dividing by zero.
                    if (pageRect != Rect.Empty && pageRect.Width > 0 && pageRect.Height > 0)
                    {
                        annotation.PageX += dx / pageRect.Width;
                        annotation.PageY += dy / pageRect.Height;
                    }

                    // Move selection visuals along with the annotation
                    if (_selectionBorder != null)
                    {
                        // The selection border moves by the same delta, so it follows the
                        // annotation without being recomputed; an unset position counts as 0.
                        double selLeft = Canvas.GetLeft(_selectionBorder);
                        double selTop  = Canvas.GetTop(_selectionBorder);
                        if (double.IsNaN(selLeft)) selLeft = 0;
                        if (double.IsNaN(selTop))  selTop  = 0;
                        Canvas.SetLeft(_selectionBorder, selLeft + dx);
                        Canvas.SetTop(_selectionBorder, selTop + dy);
                    }
                    if (_resizeHandle != null)
                    {
                        // The resize handle is shifted the same way, so it stays at its place on
                        // the selection.
                        double handleLeft = Canvas.GetLeft(_resizeHandle);
                        double handleTop  = Canvas.GetTop(_resizeHandle);
                        if (double.IsNaN(handleLeft)) handleLeft = 0;
                        if (double.IsNaN(handleTop))  handleTop  = 0;
                        Canvas.SetLeft(_resizeHandle, handleLeft + dx);
                        Canvas.SetTop(_resizeHandle, handleTop + dy);
                    }
                };

                fe.MouseLeftButtonUp += (s, e) =>
                {
                    // A button release with no drag in progress, such as after a skipDrag click,
                    // does nothing.
                    if (!isDragging) return;
                    isDragging = false;
                    // Releasing the capture returns mouse input to the normal hit-tested routing.
                    fe.ReleaseMouseCapture();

                    // Normalized page coordinates are recomputed once at the end of the drag
                    // instead of on every move; the freehand list is replaced only when the
                    // annotation has points.
                    annotation.NormalizedStartPoint = NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                    annotation.NormalizedEndPoint   = NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                    if (annotation.FreehandPoints != null && annotation.FreehandPoints.Count > 0)
                    {
                        annotation.NormalizedFreehandPoints = annotation.FreehandPoints
                            .Select(p => NormalizePointToPage(p, annotation.PageIndex))
                            .ToList();
                    }
                };
            }
        }

        #endregion

        #region Inline text editor

        /// <summary>
        /// Hook up the inline text editor's colour, font, size and style controls.
        /// </summary>
        private void AttachTextEditorFormatting(TextBox textBox, ComboBox fontCombo, ComboBox sizeCombo,
            ToggleButton boldBtn, ToggleButton italicBtn,
            TextBox hexInput, Border hexPreview, ButtonBase colorButton, Popup colorPopup)
        {
            // Both flags are locals captured by the handlers, so each call, and each editor it
            // wires, keeps its own state.
            bool _focusInsideWidget = false;
            // This flag turns the automatic Arabic font switch into a one-time action for this
            // editor.
            bool _autoSwitchedToArabicFont = false;

            // Live hex colour preview
            hexInput.TextChanged += (s, e) =>
            {
                try
                {
                    // The input works with or without '#': "#3B82F6" becomes "3B82F6". Only
                    // exactly six characters update the preview; three- or eight-digit input
                    // leaves it as it was. Non-hex characters make ConvertFromString throw, and
                    // the catch keeps the previous preview.
                    string hex = hexInput.Text.Trim().Replace("#", "");
                    if (hex.Length == 6)
                        hexPreview.Background = (Brush)new BrushConverter().ConvertFromString("#" + hex);
                }
                catch { }
            };

            // The button toggles the popup open or closed and sets the focus flag.
            colorButton.Click += (s, e) =>
            {
                colorPopup.IsOpen = !colorPopup.IsOpen;
                _focusInsideWidget = true;
            };

            // The focus flag is set again whenever the popup opens.
            colorPopup.Opened += (s, e) =>
            {
                _focusInsideWidget = true;
            };

            // RTL direction + automatic switch to an Arabic-capable font
            textBox.TextChanged += (s, e) =>
            {
                // Direction is applied on every text change, before the one-time font check below
                // returns early.
                ApplyRtlIfNeeded(textBox, textBox.Text);
                // The font is checked only when no switch has happened yet and the text contains
                // right-to-left characters.
                if (_autoSwitchedToArabicFont || !ContainsRtlText(textBox.Text)) return;

                // The current font name is the selected item's content; it is empty when nothing
                // is selected.
                string currentFont = (fontCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                // A font already listed in _embeddedArabicFonts is kept, and the flag stays false,
                // so later edits check again.
                if (_embeddedArabicFonts.Contains(currentFont)) return;

                // The flag is set before the search, so the editor makes no further attempt even
                // when no "Noto Sans Arabic" item exists.
                _autoSwitchedToArabicFont = true;
                for (int i = 0; i < fontCombo.Items.Count; i++)
                {
                    if (fontCombo.Items[i] is ComboBoxItem item && item.Content is string name && name == "Noto Sans Arabic")
                    {
                        // Setting SelectedIndex raises the SelectionChanged handler below, which
                        // applies the chosen font to the text box.
                        fontCombo.SelectedIndex = i;
                        return;
                    }
                }
            };

            fontCombo.SelectionChanged += (s, e) =>
            {
                // Only items whose content is a string change the font; GetFontFamily turns that
                // name into the family applied to the text box.
                if (fontCombo.SelectedItem is ComboBoxItem item && item.Content is string name)
                    textBox.FontFamily = GetFontFamily(name);
            };

            sizeCombo.SelectionChanged += (s, e) =>
            {
                // The size is parsed from the item text with the current culture; an item that
                // doesn't parse leaves the size unchanged.
                if (sizeCombo.SelectedItem is ComboBoxItem item && double.TryParse(item.Content?.ToString(), out double size))
                    textBox.FontSize = size;
            };

            boldBtn.Checked += (s, e) =>
            {
                // When checked, the text becomes bold and the button is shown blue with white
                // text.
                textBox.FontWeight = FontWeights.Bold;
                boldBtn.Background = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                boldBtn.Foreground = Brushes.White;
            };

            boldBtn.Unchecked += (s, e) =>
            {
                // When unchecked, the weight returns to normal and the button goes back to light
                // grey with dark text.
                textBox.FontWeight = FontWeights.Normal;
                boldBtn.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                boldBtn.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            };

            italicBtn.Checked += (s, e) =>
            {
                // Italic follows the same pattern as bold: italic text and a blue button while
                // checked.
                textBox.FontStyle = FontStyles.Italic;
                italicBtn.Background = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                italicBtn.Foreground = Brushes.White;
            };

            italicBtn.Unchecked += (s, e) =>
            {
                // When unchecked, the text is upright again and the button is restored to the
                // light grey look.
                textBox.FontStyle = FontStyles.Normal;
                italicBtn.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                italicBtn.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            };
        }

        #endregion
    }
}
