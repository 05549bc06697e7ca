/*
 * Rewrites text on PDF pages by painting over a region and drawing replacement text, and wraps
 * PdfSharpCore for page operations such as merging, splitting, extracting, rotating, deleting and
 * reordering pages, watermarking and stamping images. Edits arrive as TextEdit records whose
 * position and size are fractions of the page. ApplyEdits groups them by page, converts them to
 * points, builds a font, and hands each one to one of three painters chosen by Quality. Saving
 * over the source goes through an in-memory pass and a temp file, while a different output path is
 * written directly. Page-copying methods open the source in Import mode and add pages to a fresh
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.AI
{
    public class PdfEditService
    {
        /// <summary>
        /// ApplyEdits reads this for every edit; any value other than High or Standard, including
        /// Fast, goes to ApplyFastEdit.
        /// </summary>
        public RenderQuality Quality { get; set; } = RenderQuality.High;

        public void ApplyEditsAndSave(string sourcePdfPath, string outputPdfPath, IEnumerable<TextEdit> edits)
        {
            // Full paths are compared ignoring case, so two spellings of the same file take the
            // temp-file route below.
            bool sameFile = string.Equals(
                Path.GetFullPath(sourcePdfPath),
                Path.GetFullPath(outputPdfPath),
                StringComparison.OrdinalIgnoreCase);

            if (sameFile)
            {
                // PDFSharp CANNOT save over the file it opened (needs exclusive access).
                // Edit in memory, save to a temp file in the same folder, then atomically
                // replace the original.
                byte[] edited = ApplyEditsToBytes(File.ReadAllBytes(sourcePdfPath), edits);
                // The temp file sits beside the output so the replace stays within one folder, and
                // the GUID in its name keeps concurrent saves from colliding.
                string temp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(outputPdfPath)),
                    $"~eagle_aiedit_{Guid.NewGuid():N}.tmp");
                try
                {
                    File.WriteAllBytes(temp, edited);
                    try
                    {
                        // Null backup path and ignoreMetadataErrors true; if this throws
                        // PlatformNotSupportedException or an IOException, the catch below takes
                        // over.
                        File.Replace(temp, outputPdfPath, null, true);
                    }
                    catch (Exception ex) when (ex is PlatformNotSupportedException || ex is IOException)
                    {
                        // Fallback: overwrite the output with the temp file's content instead of
                        // swapping it in.
                        File.Copy(temp, outputPdfPath, true);
                    }
                }
                finally
                {
                    // Runs on success or failure; after a successful Replace the temp file is
                    // already gone, and a failed delete is swallowed so it cannot hide the
                    // original exception.
                    try { if (File.Exists(temp)) File.Delete(temp); } catch { }
                }
                return;
            }

            // Different output path: the source is opened for modification, edited and written
            // straight to the output.
            using (var document = PdfReader.Open(sourcePdfPath, PdfDocumentOpenMode.Modify))
            {
                ApplyEdits(document, edits);
                document.Save(outputPdfPath);
            }
        }

        /// <summary>
        /// Passes the same path twice, so ApplyEditsAndSave always takes its temp-file branch.
        /// </summary>
        public void ApplyEditsInPlace(string pdfPath, IEnumerable<TextEdit> edits)
        {
            ApplyEditsAndSave(pdfPath, pdfPath, edits);
        }

        /// <summary>
        /// Works entirely in memory: parses the bytes, applies the edits and returns the saved
        /// document as a new array.
        /// </summary>
        public byte[] ApplyEditsToBytes(byte[] pdfBytes, IEnumerable<TextEdit> edits)
        {
            using (var srcStream = new MemoryStream(pdfBytes))
            using (var document = PdfReader.Open(srcStream, PdfDocumentOpenMode.Modify))
            {
                ApplyEdits(document, edits);
                using (var ms = new MemoryStream())
                {
                    document.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Grouping gives each page a single XGraphics; groups whose index falls outside
        /// 0..PageCount-1 are dropped without error. Within a page, edits are painted in input
        /// order, so a later overlapping edit covers an earlier one.
        /// </summary>
        private void ApplyEdits(PdfDocument document, IEnumerable<TextEdit> edits)
        {
            var groups = edits.GroupBy(e => e.PageIndex);

            foreach (var group in groups)
            {
                int pageIndex = group.Key;
                if (pageIndex < 0 || pageIndex >= document.PageCount)
                    continue;

                var page = document.Pages[pageIndex];
                using (var gfx = XGraphics.FromPdfPage(page))
                {
                    double pageWidth = page.Width.Point;
                    double pageHeight = page.Height.Point;

                    foreach (var edit in group)
                    {
                        // An edit whose text is unchanged (ordinal string comparison) is skipped,
                        // leaving that area of the page untouched.
                        if (edit.OriginalText == edit.NewText)
                            continue;

                        // Fractions become points: on a 600×800 page, Nx 0.1 and Ny 0.25 give x 60
                        // and y 200, and Nw 0.5 gives a box 300 wide; y counts down from the top,
                        // as XGraphics does.
                        double x = edit.Nx * pageWidth;
                        double y = edit.Ny * pageHeight;
                        double w = edit.Nw * pageWidth;
                        double h = edit.Nh * pageHeight;

                        var font = CreateFont(edit);

                        switch (Quality)
                        {
                            case RenderQuality.High:
                                ApplyHighQualityEdit(gfx, edit, font, x, y, w, h);
                                break;
                            case RenderQuality.Standard:
                                ApplyStandardEdit(gfx, edit, font, x, y, w, h);
                                break;
                            default:
                                ApplyFastEdit(gfx, edit, font, x, y, w, h);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers the old text with a box big enough for the old string, the new string and the
        /// edit box, then draws the new text on one line if it fits, or passes it to DrawTextInRect
        /// with the enlarged area.
        /// </summary>
        private void ApplyHighQualityEdit(XGraphics gfx, TextEdit edit, XFont font, double x, double y, double width, double height)
        {
            // Draw background (cover old text)
            var bgBrush = new XSolidBrush(edit.BackgroundColor ?? XColors.White);
            var textSize = gfx.MeasureString(edit.OriginalText, font);
            var newTextSize = gfx.MeasureString(edit.NewText, font);
            // Example: old text 50 wide, new text 70 and box 60 give maxWidth 72; the rectangle
            // then starts one point left and is 74 wide, so no edge of the old glyphs shows.
            var maxWidth = Math.Max(Math.Max(textSize.Width, newTextSize.Width), width) + 2;
            var maxHeight = Math.Max(textSize.Height, height) + 2;
            var bgRect = new XRect(x - 1, y - 1, maxWidth + 2, maxHeight + 2);
            gfx.DrawRectangle(bgBrush, bgRect);

            // Draw new text
            var textBrush = new XSolidBrush(edit.TextColor ?? XColors.Black);
            // The line height is centred in the box and the baseline placed 82% of the way down
            // it: y 100, box height 20 and line height 14 give 100 + 3 + 11.48 = 114.48.
            double baseline = font.GetHeight();
            double textY = y + (height - baseline) / 2 + baseline * 0.82;

            // Two points of slack keep text that is slightly wider than the box on one line; any
            // newline forces the wrapping path.
            if (newTextSize.Width <= width + 2 && !edit.NewText.Contains('\n'))
            {
                gfx.DrawString(edit.NewText, font, textBrush, x, textY);

                // Draw underline/strikethrough if needed
                if (edit.IsUnderline)
                {
                    // Thickness scales with font size but never drops below 0.5; at 12 pt the
                    // underline is about 0.86 thick and sits 1.8 below the baseline.
                    var ulPen = new XPen(edit.TextColor ?? XColors.Black, Math.Max(0.5, font.Size / 14));
                    double ulY = textY + font.Size * 0.15;
                    gfx.DrawLine(ulPen, x, ulY, x + newTextSize.Width, ulY);
                }
                if (edit.IsStrikethrough)
                {
                    // At 12 pt the strikethrough is 0.75 thick and 3 above the baseline. Both
                    // lines span only the measured width of the new text, and neither is drawn on
                    // the wrapped path.
                    var stPen = new XPen(edit.TextColor ?? XColors.Black, Math.Max(0.5, font.Size / 16));
                    double stY = textY - font.Size * 0.25;
                    gfx.DrawLine(stPen, x, stY, x + newTextSize.Width, stY);
                }
            }
            else
            {
                DrawTextInRect(gfx, edit.NewText, font, x, y, maxWidth, maxHeight, edit.TextColor);
            }
        }

        /// <summary>
        /// Pads the box by one point on each side and fills it white whatever BackgroundColor
        /// holds, then draws through DrawTextInRect, which wraps when needed.
        /// </summary>
        private void ApplyStandardEdit(XGraphics gfx, TextEdit edit, XFont font, double x, double y, double width, double height)
        {
            double pad = 1.0;
            var bgRect = new XRect(x - pad, y - pad, width + pad * 2, height + pad * 2);
            gfx.DrawRectangle(XBrushes.White, bgRect);
            DrawTextInRect(gfx, edit.NewText, font, x, y, width, height, edit.TextColor);
        }

        /// <summary>
        /// Fills exactly the edit box in white and draws one unwrapped line with its baseline 75%
        /// of the line height below the top; long text can run past the box.
        /// </summary>
        private void ApplyFastEdit(XGraphics gfx, TextEdit edit, XFont font, double x, double y, double width, double height)
        {
            var bgRect = new XRect(x, y, width, height);
            gfx.DrawRectangle(XBrushes.White, bgRect);
            var textBrush = edit.TextColor.HasValue
                ? new XSolidBrush(edit.TextColor.Value)
                : XBrushes.Black;
            gfx.DrawString(edit.NewText, font, textBrush, x, y + font.GetHeight() * 0.75);
        }

        /// <summary>
        /// A null family becomes Arial before mapping, and a size of zero or below becomes 12. If
        /// the mapped font cannot be built, Arial with the same style is tried, then regular
        /// Helvetica.
        /// </summary>
        private XFont CreateFont(TextEdit edit)
        {
            string fontName = MapFontName(edit.FontFamily ?? "Arial");
            double size = edit.FontSize > 0 ? edit.FontSize : 12;

            XFontStyle style = XFontStyle.Regular;
            if (edit.IsBold && edit.IsItalic)
                style = XFontStyle.BoldItalic;
            else if (edit.IsBold)
                style = XFontStyle.Bold;
            else if (edit.IsItalic)
                style = XFontStyle.Italic;

            try
            {
                return new XFont(fontName, size, style);
            }
            catch
            {
                try { return new XFont("Arial", size, style); }
                catch { return new XFont("Helvetica", size, XFontStyle.Regular); }
            }
        }

        private string MapFontName(string fontName)
        {
            return FontMapper.Map(fontName);
        }

        /// <summary>
        /// Draws a single line when the text fits the width and has no newline, and wraps
        /// otherwise; a null colour means black.
        /// </summary>
        private void DrawTextInRect(XGraphics gfx, string text, XFont font, double x, double y, double width, double height, XColor? textColor = null)
        {
            var brush = textColor.HasValue ? new XSolidBrush(textColor.Value) : XBrushes.Black;
            var size = gfx.MeasureString(text, font);

            if (size.Width <= width && !text.Contains('\n'))
            {
                // The string height is centred in the box, and the drawing point is placed one
                // line height below that top, less a fifth of a line height.
                double textY = y + (height - size.Height) / 2 + font.GetHeight();
                gfx.DrawString(text, font, brush, x, textY - font.GetHeight() * 0.2);
                return;
            }

            // Word wrap
            var lines = WrapText(text, font, width, gfx);
            // Lines are spaced at 1.15 times the font height. Example: three lines at height 10
            // take 34.5, so in a box 50 high the block starts 7.75 below y; a block taller than
            // the box starts at y.
            double lineHeight = font.GetHeight() * 1.15;
            double totalHeight = lines.Count * lineHeight;
            double startY = totalHeight < height
                ? y + (height - totalHeight) / 2
                : y;

            foreach (var line in lines)
            {
                // Drawing stops once a line would start below the box, though the last drawn line
                // can still extend past its bottom edge.
                if (startY > y + height) break;
                gfx.DrawString(line, font, brush, x, startY + font.GetHeight() * 0.8);
                startY += lineHeight;
            }
        }

        /// <summary>
        /// Splits on CRLF, LF or CR into paragraphs first; an empty paragraph yields an empty line,
        /// so blank lines keep their space.
        /// </summary>
        private List<string> WrapText(string text, XFont font, double maxWidth, XGraphics gfx)
        {
            var lines = new List<string>();
            var words = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

            foreach (var paragraph in words)
            {
                if (string.IsNullOrEmpty(paragraph))
                {
                    lines.Add("");
                    continue;
                }

                var wordsList = paragraph.Split(' ');
                string currentLine = "";

                foreach (var word in wordsList)
                {
                    string testLine = string.IsNullOrEmpty(currentLine) ? word : currentLine + " " + word;
                    var measure = gfx.MeasureString(testLine, font);

                    // Greedy fill: words are added while the line fits; otherwise the current line
                    // is emitted and the word starts the next one. A single word wider than
                    // maxWidth gets a line of its own and is not broken.
                    if (measure.Width <= maxWidth)
                    {
                        currentLine = testLine;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(currentLine))
                            lines.Add(currentLine);
                        currentLine = word;
                    }
                }

                if (!string.IsNullOrEmpty(currentLine))
                    lines.Add(currentLine);
            }

            return lines;
        }

        /// <summary>
        /// Takes the smaller of two limits: height divided by 1.2, and width over 0.55 em per
        /// character. Example: "Hello" in a 100×24 box gives min(20, 36.4) = 20. The result is
        /// clamped to 6..72, and empty text uses only the height limit.
        /// </summary>
        public double CalculateFontSize(string text, double width, double height)
        {
            double estimatedSize = height / 1.2;
            if (text.Length > 0)
            {
                double sizeByWidth = width / (text.Length * 0.55);
                estimatedSize = Math.Min(estimatedSize, sizeByWidth);
            }
            return Math.Max(6, Math.Min(72, estimatedSize));
        }

        public enum RenderQuality
        {
            Fast,
            Standard,
            High
        }

        /// <summary>
        /// Draws a 16-point yellow square with an orange outline and a centred "N" at the scaled
        /// position; an out-of-range page index returns without drawing.
        /// </summary>
        public void AddTextAnnotation(PdfDocument document, int pageIndex, double nx, double ny, string text, string author = null)
        {
            if (pageIndex < 0 || pageIndex >= document.PageCount) return;
            var page = document.Pages[pageIndex];
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                double x = nx * pageWidth;
                double y = ny * pageHeight;
                int size = 16;
                XRect rect = new XRect(x, y, size, size);
                gfx.DrawRectangle(XPens.Orange, XBrushes.Yellow, rect);
                XFont font = new XFont("Arial", 8, XFontStyle.Regular);
                gfx.DrawString("N", font, XBrushes.Black, rect, XStringFormats.Center);
            }
        }

        /// <summary>
        /// Scales the fractional box to points as ApplyEdits does, then stretches the image to fill
        /// it; out-of-range pages are ignored.
        /// </summary>
        public void AddImage(PdfDocument document, int pageIndex, double nx, double ny, double nw, double nh, byte[] imageBytes)
        {
            if (pageIndex < 0 || pageIndex >= document.PageCount) return;
            var page = document.Pages[pageIndex];
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                double pageWidth = page.Width.Point;
                double pageHeight = page.Height.Point;
                double x = nx * pageWidth;
                double y = ny * pageHeight;
                double w = nw * pageWidth;
                double h = nh * pageHeight;
                using (var stream = new MemoryStream(imageBytes))
                {
                    // The image is drawn inside the using block, while the stream that the factory
                    // lambda returns is still open.
                    var image = XImage.FromStream(() => stream);
                    gfx.DrawImage(image, x, y, w, h);
                }
            }
        }

        /// <summary>
        /// Opens the source, stamps the image through AddImage and saves to the output; with an
        /// out-of-range page the output is an unchanged copy.
        /// </summary>
        public void AddSignature(string sourcePdfPath, string outputPdfPath, int pageIndex, double nx, double ny, double nw, double nh, byte[] signatureImageBytes)
        {
            using (var document = PdfReader.Open(sourcePdfPath, PdfDocumentOpenMode.Modify))
            {
                AddImage(document, pageIndex, nx, ny, nw, nh, signatureImageBytes);
                document.Save(outputPdfPath);
            }
        }

        public void AddWatermark(string sourcePdfPath, string outputPdfPath, string watermarkText, double opacity = 0.3, double rotationDegrees = -45)
        {
            using (var document = PdfReader.Open(sourcePdfPath, PdfDocumentOpenMode.Modify))
            {
                foreach (var page in document.Pages)
                {
                    // Append mode draws over the existing page content rather than beneath it.
                    using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                    {
                        double pageWidth = page.Width.Point;
                        double pageHeight = page.Height.Point;
                        // Size is the page diagonal divided by the character count, times 0.8,
                        // clamped to 24..144. A 600×800 page has a diagonal of 1000, so
                        // "CONFIDENTIAL" gets 1000 / 12 × 0.8 ≈ 66.7; empty text makes the
                        // quotient infinite, and the clamp gives 144.
                        double fontSize = Math.Sqrt(pageWidth * pageWidth + pageHeight * pageHeight) / watermarkText.Length * 0.8;
                        fontSize = Math.Max(24, Math.Min(144, fontSize));

                        XFont font = new XFont("Arial", fontSize, XFontStyle.Bold);
                        // The origin moves to the page centre and rotates there, so the centred
                        // string turns about the middle of the page; the saved state is restored
                        // afterwards.
                        var state = gfx.Save();
                        gfx.TranslateTransform(pageWidth / 2, pageHeight / 2);
                        gfx.RotateTransform(rotationDegrees);

                        // Opacity becomes the alpha byte over mid-grey: 0.3 gives (int)76.5 = 76.
                        var brush = new XSolidBrush(XColor.FromArgb((int)(opacity * 255), 128, 128, 128));
                        gfx.DrawString(watermarkText, font, brush, 0, 0, XStringFormats.Center);
                        gfx.Restore(state);
                    }
                }
                document.Save(outputPdfPath);
            }
        }

        /// <summary>
        /// Appends every page of each input, in the order given, to one new document; inputs are
        /// opened in Import mode so their pages can be added to another document.
        /// </summary>
        public void MergePdfs(IEnumerable<string> inputPaths, string outputPath)
        {
            using (var outputDocument = new PdfDocument())
            {
                foreach (var inputPath in inputPaths)
                {
                    using (var inputDocument = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
                    {
                        foreach (var page in inputDocument.Pages)
                            outputDocument.AddPage(page, AnnotationCopyingType.ShallowCopy);
                    }
                }
                outputDocument.Save(outputPath);
            }
        }

        /// <summary>
        /// Writes one file per page named prefix_N.pdf, with N starting at 1 (page_1.pdf,
        /// page_2.pdf); the folder is created first if absent.
        /// </summary>
        public void SplitPdf(string inputPath, string outputDirectory, string fileNamePrefix = "page")
        {
            Directory.CreateDirectory(outputDirectory);
            using (var inputDocument = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            {
                for (int i = 0; i < inputDocument.PageCount; i++)
                {
                    using (var outputDocument = new PdfDocument())
                    {
                        outputDocument.AddPage(inputDocument.Pages[i], AnnotationCopyingType.ShallowCopy);
                        string outputPath = Path.Combine(outputDirectory, $"{fileNamePrefix}_{i + 1}.pdf");
                        outputDocument.Save(outputPath);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the listed pages in the order given; indexes outside the document are dropped
        /// without error, and a repeated index copies the page again. Example: [2, 0, 9] on a
        /// three-page file yields pages 3 and 1.
        /// </summary>
        public void ExtractPages(string inputPath, string outputPath, int[] pageIndexes)
        {
            using (var inputDocument = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            using (var outputDocument = new PdfDocument())
            {
                foreach (var index in pageIndexes.Where(i => i >= 0 && i < inputDocument.PageCount))
                    outputDocument.AddPage(inputDocument.Pages[index], AnnotationCopyingType.ShallowCopy);
                outputDocument.Save(outputPath);
            }
        }

        public void RotatePage(string inputPath, string outputPath, int pageIndex, int degrees)
        {
            using (var document = PdfReader.Open(inputPath, PdfDocumentOpenMode.Modify))
            {
                if (pageIndex >= 0 && pageIndex < document.PageCount)
                {
                    var page = document.Pages[pageIndex];
                    // The new angle is the sum modulo 360: 270 + 180 gives 90. C#'s % keeps the
                    // sign of the dividend, so 0 + -90 stays -90. The document is saved even when
                    // the index is out of range.
                    page.Rotate = (page.Rotate + degrees) % 360;
                }
                document.Save(outputPath);
            }
        }

        /// <summary>
        /// Rebuilds the document from every page except pageIndex; an index outside the document
        /// copies all pages.
        /// </summary>
        public void DeletePage(string inputPath, string outputPath, int pageIndex)
        {
            using (var inputDocument = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            using (var outputDocument = new PdfDocument())
            {
                for (int i = 0; i < inputDocument.PageCount; i++)
                {
                    if (i != pageIndex)
                        outputDocument.AddPage(inputDocument.Pages[i], AnnotationCopyingType.ShallowCopy);
                }
                outputDocument.Save(outputPath);
            }
        }

        /// <summary>
        /// Filters like ExtractPages: the output holds exactly the valid indexes in newOrder, so
        /// pages left out are dropped and repeated ones duplicated.
        /// </summary>
        public void ReorderPages(string inputPath, string outputPath, int[] newOrder)
        {
            using (var inputDocument = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            using (var outputDocument = new PdfDocument())
            {
                foreach (var index in newOrder.Where(i => i >= 0 && i < inputDocument.PageCount))
                    outputDocument.AddPage(inputDocument.Pages[index], AnnotationCopyingType.ShallowCopy);
                outputDocument.Save(outputPath);
            }
        }
    }

    /// <summary>
    /// One text replacement: PageIndex picks the page, and ApplyEdits multiplies Nx and Nw by the
    /// page width and Ny and Nh by the page height. A null TextColor draws black, and a null
    /// BackgroundColor fills white in the High painter.
    /// </summary>
    public class TextEdit
    {
        public int PageIndex { get; set; }
        public string OriginalText { get; set; } = "";
        public string NewText { get; set; } = "";
        public string FontFamily { get; set; } = "Arial";
        public double FontSize { get; set; } = 12;
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsUnderline { get; set; }
        public bool IsStrikethrough { get; set; }
        public XColor? TextColor { get; set; }
        public XColor? BackgroundColor { get; set; }
        public double Nx { get; set; }
        public double Ny { get; set; }
        public double Nw { get; set; }
        public double Nh { get; set; }

        /// <summary>
        /// Black text maps to a null colour, which the painters also draw as black; any other
        /// colour keeps its alpha. Bold and italic are set only for exactly FontWeights.Bold and
        /// FontStyles.Italic, so SemiBold or Oblique come through as regular.
        /// </summary>
        public static TextEdit FromInlineElement(InlineEditableText element)
        {
            XColor? textColor = null;
            if (element.TextColor != System.Windows.Media.Colors.Black)
            {
                textColor = XColor.FromArgb(element.TextColor.A, element.TextColor.R, element.TextColor.G, element.TextColor.B);
            }

            return new TextEdit
            {
                PageIndex = element.PageIndex,
                OriginalText = element.OriginalText,
                NewText = element.CurrentText,
                FontFamily = element.FontFamily,
                FontSize = element.FontSize,
                IsBold = element.FontWeight == System.Windows.FontWeights.Bold,
                IsItalic = element.FontStyle == System.Windows.FontStyles.Italic,
                IsUnderline = element.IsUnderline,
                IsStrikethrough = element.IsStrikethrough,
                TextColor = textColor,
                Nx = element.NormalizedX,
                Ny = element.NormalizedY,
                Nw = element.NormalizedWidth,
                Nh = element.NormalizedHeight
            };
        }

        /// <summary>
        /// Same conversion as FromInlineElement, except that IsUnderline and IsStrikethrough stay
        /// false.
        /// </summary>
        public static TextEdit FromEditableBlock(EditableTextBlock block)
        {
            XColor? textColor = null;
            if (block.TextColor != System.Windows.Media.Colors.Black)
            {
                textColor = XColor.FromArgb(block.TextColor.A, block.TextColor.R, block.TextColor.G, block.TextColor.B);
            }

            return new TextEdit
            {
                PageIndex = block.PageIndex,
                OriginalText = block.OriginalText,
                NewText = block.CurrentText,
                FontFamily = block.FontFamily,
                FontSize = block.FontSize,
                IsBold = block.FontWeight == System.Windows.FontWeights.Bold,
                IsItalic = block.FontStyle == System.Windows.FontStyles.Italic,
                TextColor = textColor,
                Nx = block.NormalizedX,
                Ny = block.NormalizedY,
                Nw = block.NormalizedWidth,
                Nh = block.NormalizedHeight
            };
        }
    }
}
