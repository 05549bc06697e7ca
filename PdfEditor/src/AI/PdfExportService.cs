using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace PdfEditor.AI
{
    /// <summary>
    /// Exports a PDF as an editable document (Word, HTML, RTF or plain text). The text comes
    /// from the local extractor line by line, in reading order, with a font size taken from each
    /// line's height; the page's images go in at their place in the reading order when asked for.
    /// </summary>
    public class PdfExportService
    {
        private readonly LocalTextExtractor _extractor;

        // Word's printable width on a Letter page with 1" margins; wider images are scaled down.
        private const double MaxImageWidthPt = 468;
        /// <summary>
        /// Open XML lengths are in EMUs: 914400 per inch over 72 points per inch gives 12700 per
        /// point, so the 468 pt maximum width is 5,943,600 EMU.
        /// </summary>
        private const long EmuPerPoint = 12700;

        public PdfExportService(LocalTextExtractor? extractor)
        {
            // A null extractor is replaced, so _extractor is never null.
            _extractor = extractor ?? new LocalTextExtractor(null);
        }

        public static string GetFileFilter(ExportFormat format) => format switch
        {
            ExportFormat.Docx => "Word Document (*.docx)|*.docx",
            ExportFormat.Html => "HTML Document (*.html)|*.html",
            ExportFormat.Rtf => "Rich Text Format (*.rtf)|*.rtf",
            _ => "Text File (*.txt)|*.txt"
        };

        public static string GetFileExtension(ExportFormat format) => format switch
        {
            ExportFormat.Docx => ".docx",
            ExportFormat.Html => ".html",
            ExportFormat.Rtf => ".rtf",
            _ => ".txt"
        };

        /// <summary>
        /// Writes <paramref name="outputPath"/>. Progress, when given, gets the percentage of pages
        /// read so far.
        /// </summary>
        public async Task ExportAsync(string inputPath, string outputPath, ExportFormat format,
            bool includeImages, IProgress<int>? progress)
        {
            var bytes = await File.ReadAllBytesAsync(inputPath);
            // Extraction cannot be cancelled from here; it always gets CancellationToken.None.
            var extracted = await _extractor.ExtractAsync(bytes, null, CancellationToken.None);

            // Plain text has no place for images.
            var pages = await Task.Run(() => BuildPages(bytes, extracted.Pages, includeImages && format != ExportFormat.Text, progress));

            switch (format)
            {
                case ExportFormat.Docx:
                    await Task.Run(() => WriteDocx(outputPath, pages));
                    break;
                case ExportFormat.Html:
                    // UTF-8 without a byte-order mark, matching the meta charset written into the
                    // head.
                    await File.WriteAllTextAsync(outputPath, BuildHtml(pages, Path.GetFileNameWithoutExtension(inputPath)), new UTF8Encoding(false));
                    break;
                case ExportFormat.Rtf:
                    await File.WriteAllTextAsync(outputPath, BuildRtf(pages), Encoding.ASCII);
                    break;
                default:
                    await File.WriteAllTextAsync(outputPath, BuildText(pages), new UTF8Encoding(false));
                    break;
            }
        }

        // ── Reading order ─────────────────────────────────────────────────────

        private sealed class ExportItem
        {
            public double Top;            // 0..1 from the top of the page
            public string? Text;
            public double FontSize;
            public byte[]? Png;
            /// <summary>
            /// Set only for images, and never below 1 pt, so FitWidth always gets a positive size.
            /// </summary>
            public double WidthPt, HeightPt;
        }

        /// <summary>
        /// Returns one list per PDF page, with the page count taken from PdfPig rather than from
        /// the extractor. OrderBy is stable, so text lines keep the extractor's order among
        /// themselves and come before an image with the same Top.
        /// </summary>
        private static List<List<ExportItem>> BuildPages(byte[] pdfBytes, IList<LocalPageResult> textPages,
            bool includeImages, IProgress<int>? progress)
        {
            var pages = new List<List<ExportItem>>();
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(pdfBytes);
            int count = pdf.NumberOfPages;

            for (int i = 0; i < count; i++)
            {
                var items = new List<ExportItem>();
                // The extractor may return fewer pages than the PDF has; extra pages get images
                // only.
                if (i < textPages.Count)
                {
                    foreach (var line in textPages[i].Lines)
                    {
                        // Blank lines are dropped here, so every text item has a non-empty Text,
                        // which WriteDocx and BuildRtf rely on when they use Text!.
                        if (string.IsNullOrWhiteSpace(line.Text)) continue;
                        // The height is clamped to 6..72 and then rounded to the nearest half
                        // point, e.g. 11.3 → 22.6 → 23 → 11.5. Math.Round rounds halves to even,
                        // so 11.25 → 22.5 → 22 → 11.
                        items.Add(new ExportItem
                        {
                            Top = line.Ny,
                            Text = line.Text,
                            FontSize = Math.Round(Math.Clamp(line.Height, 6, 72) * 2) / 2
                        });
                    }
                }

                if (includeImages)
                {
                    // PdfPig page numbers are 1-based.
                    var page = pdf.GetPage(i + 1);
                    foreach (var image in page.GetImages())
                    {
                        // Images that cannot be turned into PNG are left out without notice.
                        if (!image.TryGetPng(out var png)) continue;
                        // Bounds use PDF coordinates with y going up from the bottom, so 1 - Top /
                        // Height gives the fraction from the top. For example, a top of 700 on a
                        // 792 pt page gives about 0.116. A page with zero height puts its images
                        // first.
                        var b = image.Bounds;
                        items.Add(new ExportItem
                        {
                            Top = page.Height > 0 ? 1 - b.Top / page.Height : 0,
                            Png = png,
                            WidthPt = Math.Max(1, b.Width),
                            HeightPt = Math.Max(1, b.Height)
                        });
                    }
                }

                pages.Add(items.OrderBy(it => it.Top).ToList());
                // Integer percentage; the last page always reports 100. With zero pages the loop
                // never runs, so there is no division by zero.
                progress?.Report((i + 1) * 100 / count);
            }
            return pages;
        }

        /// <summary>
        /// Only scales down. For example, 936 × 300 pt becomes 468 × 150, while narrower images
        /// keep their size. Both sides use one factor, so the aspect ratio is kept.
        /// </summary>
        private static (double w, double h) FitWidth(ExportItem image)
        {
            double scale = image.WidthPt > MaxImageWidthPt ? MaxImageWidthPt / image.WidthPt : 1;
            return (image.WidthPt * scale, image.HeightPt * scale);
        }

        // ── Word ──────────────────────────────────────────────────────────────

        private static void WriteDocx(string outputPath, List<List<ExportItem>> pages)
        {
            using var doc = WordprocessingDocument.Create(outputPath, WordprocessingDocumentType.Document);
            var main = doc.AddMainDocumentPart();
            var body = new Body();
            main.Document = new Document(body);
            // Drawing ids start at 1 and go up by one per image, so each picture in the document
            // gets its own id.
            uint pictureId = 1;

            for (int p = 0; p < pages.Count; p++)
            {
                // The break goes before every page but the first, so the document does not end
                // with an empty page.
                if (p > 0)
                    body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));

                foreach (var item in pages[p])
                {
                    if (item.Png != null)
                    {
                        // Each image gets its own part, even when the same bytes come up again.
                        var part = main.AddImagePart(ImagePartType.Png);
                        using (var ms = new MemoryStream(item.Png))
                            part.FeedData(ms);
                        body.AppendChild(new Paragraph(new Run(BuildDrawing(main.GetIdOfPart(part), item, pictureId++))));
                    }
                    else
                    {
                        // Word sizes are in half-points, so 11.5 pt is written as "23".
                        var props = new RunProperties(new FontSize { Val = ((int)Math.Round(item.FontSize * 2)).ToString() });
                        // Preserve keeps leading and trailing spaces, which Word would otherwise
                        // drop.
                        body.AppendChild(new Paragraph(new Run(props, new Text(item.Text!) { Space = SpaceProcessingModeValues.Preserve })));
                    }
                }
            }

            main.Document.Save();
        }

        private static Drawing BuildDrawing(string relationshipId, ExportItem image, uint id)
        {
            var (w, h) = FitWidth(image);
            // Truncated to whole EMUs; the same cx and cy go into both Extent and Extents below.
            long cx = (long)(w * EmuPerPoint), cy = (long)(h * EmuPerPoint);
            string name = "Picture " + id;

            // An inline drawing flows with the paragraphs like text and keeps its place in the
            // reading order.
            return new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                    new DW.DocProperties { Id = id, Name = name },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = 0U, Name = name + ".png" },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = relationshipId },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U
                });
        }

        // ── HTML ──────────────────────────────────────────────────────────────

        private static string BuildHtml(List<List<ExportItem>> pages, string title)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html><head><meta charset=\"utf-8\">");
            sb.AppendLine("<title>" + WebUtility.HtmlEncode(title) + "</title>");
            // A width of 612pt is a Letter page. page-break-after starts each PDF page on a new
            // printed page.
            sb.AppendLine("<style>body{font-family:Calibri,Arial,sans-serif} .page{max-width:612pt;margin:0 auto 2em;page-break-after:always} p{margin:0 0 .3em}</style>");
            sb.AppendLine("</head><body>");

            foreach (var page in pages)
            {
                sb.AppendLine("<div class=\"page\">");
                foreach (var item in page)
                {
                    if (item.Png != null)
                    {
                        var (w, h) = FitWidth(item);
                        // Invariant formatting keeps '.' as the decimal separator in any culture.
                        // The PNG is embedded as a data URI, so the HTML file stands alone.
                        sb.AppendLine(FormattableString.Invariant(
                            $"<p><img src=\"data:image/png;base64,{Convert.ToBase64String(item.Png)}\" style=\"width:{w:0.#}pt;height:{h:0.#}pt\" alt=\"\"></p>"));
                    }
                    else
                    {
                        sb.AppendLine(FormattableString.Invariant($"<p style=\"font-size:{item.FontSize:0.#}pt\">") +
                                      WebUtility.HtmlEncode(item.Text) + "</p>");
                    }
                }
                sb.AppendLine("</div>");
            }

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        // ── RTF ───────────────────────────────────────────────────────────────

        private static string BuildRtf(List<List<ExportItem>> pages)
        {
            var sb = new StringBuilder();
            // One font, f0, is declared, and every paragraph below selects it.
            sb.Append(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Calibri;}}").Append("\r\n");

            for (int p = 0; p < pages.Count; p++)
            {
                if (p > 0) sb.Append(@"\page").Append("\r\n");
                foreach (var item in pages[p])
                {
                    if (item.Png != null)
                    {
                        var (w, h) = FitWidth(item);
                        // Picture sizes are in twips (1/20 pt).
                        sb.Append(@"{\pict\pngblip\picwgoal").Append((int)(w * 20)).Append(@"\pichgoal").Append((int)(h * 20)).Append("\r\n");
                        // ToHexString gives two hex digits per byte with no separators, which is
                        // the form \pict data takes.
                        sb.Append(Convert.ToHexString(item.Png)).Append("}\\par\r\n");
                    }
                    else
                    {
                        // \fs is in half-points. The space after the number ends the control word
                        // and is not printed, so text that starts with a digit is not read as part
                        // of the size.
                        sb.Append(@"\pard\f0\fs").Append((int)Math.Round(item.FontSize * 2)).Append(' ')
                          .Append(RtfEscape(item.Text!)).Append("\\par\r\n");
                    }
                }
            }

            sb.Append('}');
            return sb.ToString();
        }

        private static string RtfEscape(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c < 128) sb.Append(c);
                // \uN takes a signed 16-bit number; '?' is the fallback for readers without Unicode.
                else sb.Append(@"\u").Append((short)c).Append('?');
            }
            return sb.ToString();
        }

        // ── Plain text ────────────────────────────────────────────────────────

        private static string BuildText(List<List<ExportItem>> pages)
        {
            var sb = new StringBuilder();
            for (int p = 0; p < pages.Count; p++)
            {
                // A blank line separates pages; image items carry no Text and are skipped.
                if (p > 0) sb.AppendLine();
                foreach (var item in pages[p])
                    if (item.Text != null) sb.AppendLine(item.Text);
            }
            return sb.ToString();
        }
    }
}
