using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using PdfEditor.Engine;
using SkiaSharp;
using PdfRectangle = UglyToad.PdfPig.Core.PdfRectangle;

namespace PdfEditor.AI
{
    /// <summary>
    /// The on-device <see cref="IOcrService"/> (<see cref="OcrProvider.Local"/>). Text, words and
    /// lines come from the PDF's own text layer with PdfPig; a page without text is rendered and
    /// recognised by <see cref="PaddleOcrService"/>. Nothing leaves the machine.
    /// Boxes in page units are measured from the page's top-left corner, like the 0..1 boxes.
    /// </summary>
    public class LocalTextExtractor : IOcrService
    {
        private readonly PaddleOcrService? _ocr;

        // Pages are rendered for OCR at 300 dpi.
        private const float OcrDpi = 300f;

        public LocalTextExtractor(PaddleOcrService? ocr = null)
        {
            _ocr = ocr ?? new PaddleOcrService();
        }

        public string ProviderName => "Local";

        public bool IsConfigured => true;

        public bool RequiresNetwork => false;

        /// <summary>
        /// Text lines per page. With pageIndexes null every page is returned, so Pages[i] is page i.
        /// </summary>
        public Task<LocalExtractionResult> ExtractAsync(byte[] pdfBytes, int[]? pageIndexes = null, CancellationToken ct = default)
        {
            return Extract(pdfBytes, pageIndexes, false, ct);
        }

        /// <summary>
        /// Handwriting is read as words per page. With pageIndexes null every page is read.
        /// </summary>
        public Task<LocalExtractionResult> ExtractHandwritingAsync(byte[] pdfBytes, int[]? pageIndexes = null, CancellationToken ct = default)
        {
            return Extract(pdfBytes, pageIndexes, true, ct);
        }

        private Task<LocalExtractionResult> Extract(byte[] pdfBytes, int[]? pageIndexes, bool handwriting, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var result = new LocalExtractionResult();
                foreach (var page in ReadPages(pdfBytes, pageIndexes, ct, handwriting))
                {
                    result.Pages.Add(new LocalPageResult
                    {
                        PageIndex = page.Index,
                        Lines = page.Lines.Select(l => ToLocalLine(l.Text, l.BoundingBox, page))
                            .Concat(page.OcrLines.Select(l => ToLocalLine(l.Text, l.Box, page))).ToList(),
                        Words = page.Words.Select(w => ToLocalLine(w.Text, w.BoundingBox, page))
                            .Concat(page.OcrLines.SelectMany(SplitWords).Select(w => ToLocalLine(w.Text, w.Box, page))).ToList()
                    });
                }
                return result;
            }, ct);
        }

        public Task<AzureOcrResult> ReadPdfAsync(byte[] pdfBytes, string? locale = null, int[]? pageIndexes = null, CancellationToken ct = default)
        {
            return Task.Run(() =>
            {
                var result = new AzureOcrResult();
                foreach (var page in ReadPages(pdfBytes, pageIndexes, ct))
                {
                    result.Pages.Add(new AzureOcrPage
                    {
                        Width = page.Width,
                        Height = page.Height,
                        Words = page.Words.Select(w => new AzureOcrWord { Content = w.Text, Polygon = Polygon(w.BoundingBox, page.Height) })
                            .Concat(page.OcrLines.SelectMany(SplitWords).Select(w => new AzureOcrWord { Content = w.Text, Polygon = Polygon(w.Box, page.Height) })).ToList(),
                        Lines = page.Lines.Select(l => new AzureOcrLine { Content = l.Text, Polygon = Polygon(l.BoundingBox, page.Height) })
                            .Concat(page.OcrLines.Select(l => new AzureOcrLine { Content = l.Text, Polygon = Polygon(l.Box, page.Height) })).ToList()
                    });
                }
                return result;
            }, ct);
        }

        /// <summary>
        /// Paragraph blocks per page, each line split into spans of one font, size and colour.
        /// </summary>
        public Task<LayoutResponse> GetLayoutAsync(byte[] pdfBytes, string? locale = null, CancellationToken ct = default)
        {
            return Task.Run(() =>
            {
                var layout = new LayoutResponse();
                foreach (var page in ReadPages(pdfBytes, null, ct))
                {
                    var pageDto = new LayoutPageDto { PageIndex = page.Index, Width = page.Width, Height = page.Height };
                    foreach (var block in page.Blocks)
                    {
                        var blockDto = new BlockDto { Kind = "paragraph" };
                        SetBox(block.BoundingBox, page, (x, y, w, h) => { blockDto.Nx = x; blockDto.Ny = y; blockDto.Nw = w; blockDto.Nh = h; });
                        foreach (var line in block.TextLines)
                        {
                            foreach (var run in SplitRuns(line.Words))
                                blockDto.Spans.Add(ToSpan(run, page));
                        }
                        pageDto.Blocks.Add(blockDto);
                    }
                    layout.Pages.Add(pageDto);
                }
                return layout;
            }, ct);
        }

        /// <summary>
        /// Labelled and blank entry lines found by <see cref="FormBuilderService"/>, as form fields.
        /// </summary>
        public async Task<FormFieldResult> DetectFormFieldsAsync(byte[] pdfBytes, CancellationToken ct = default)
        {
            var found = await new FormBuilderService(this).DetectFormFieldsAsync(pdfBytes, ct);
            var result = new FormFieldResult();
            foreach (var f in found)
            {
                result.Fields.Add(new DetectedFormField
                {
                    Label = f.Label,
                    FieldType = f.SuggestedType switch
                    {
                        FormBuilderFieldType.Checkbox => FormFieldType.Checkbox,
                        FormBuilderFieldType.Date => FormFieldType.Date,
                        FormBuilderFieldType.Signature => FormFieldType.Signature,
                        _ => FormFieldType.Text
                    },
                    Confidence = f.Confidence,
                    PageIndex = f.PageIndex,
                    Nx = f.BoundingBox.NormalizedX,
                    Ny = f.BoundingBox.NormalizedY,
                    Nw = f.BoundingBox.NormalizedWidth,
                    Nh = f.BoundingBox.NormalizedHeight
                });
            }
            return result;
        }

        // ── PdfPig reading ────────────────────────────────────────────────

        private sealed class PageText
        {
            public int Index;
            public double Width;
            public double Height;
            public IReadOnlyList<Word> Words = Array.Empty<Word>();
            public List<TextBlock> Blocks = new();
            public List<TextLine> Lines = new();
            // Lines recognised by OCR on a page without text, in PDF coordinates like PdfPig's.
            public List<(string Text, PdfRectangle Box)> OcrLines = new();
        }

        private List<PageText> ReadPages(byte[] pdfBytes, int[]? pageIndexes, CancellationToken ct, bool handwriting = false)
        {
            var pages = new List<PageText>();
            using var document = PdfDocument.Open(pdfBytes);
            using var renderer = new PageRenderer(pdfBytes);
            var indexes = pageIndexes ?? Enumerable.Range(0, document.NumberOfPages).ToArray();
            foreach (var index in indexes)
            {
                ct.ThrowIfCancellationRequested();
                if (index < 0 || index >= document.NumberOfPages) continue;

                var page = document.GetPage(index + 1);
                var text = new PageText { Index = index, Width = page.Width, Height = page.Height };
                text.Words = page.GetWords().Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
                if (text.Words.Count > 0)
                {
                    // Blocks are read top to bottom, then left to right; PdfPig's y grows upward.
                    text.Blocks = DocstrumBoundingBoxes.Instance.GetBlocks(text.Words)
                        .OrderByDescending(b => Math.Round(b.BoundingBox.Top))
                        .ThenBy(b => b.BoundingBox.Left)
                        .ToList();
                    text.Lines = text.Blocks.SelectMany(b => b.TextLines).ToList();
                }
                else
                    text.OcrLines = Recognize(renderer, text, handwriting);
                pages.Add(text);
            }
            return pages;
        }

        /// <summary>
        /// Renders pages with PDFium. The engine reads a file, so the PDF is written to a temp file
        /// on the first page rendered, and removed on Dispose.
        /// </summary>
        private sealed class PageRenderer : IDisposable
        {
            private readonly byte[] _pdfBytes;
            private string? _path;
            private PdfRenderEngine? _engine;

            public PageRenderer(byte[] pdfBytes) => _pdfBytes = pdfBytes;

            /// <summary>The engine keeps the bitmap in its cache and disposes it.</summary>
            public SKBitmap Render(int pageIndex, float dpi)
            {
                if (_engine == null)
                {
                    _path = Path.Combine(Path.GetTempPath(), "ocr_" + Guid.NewGuid().ToString("N") + ".pdf");
                    File.WriteAllBytes(_path, _pdfBytes);
                    _engine = new PdfRenderEngine();
                    _engine.LoadDocument(_path);
                }
                return _engine.RenderPage(pageIndex, dpi);
            }

            public void Dispose()
            {
                _engine?.Dispose();
                if (_path != null) File.Delete(_path);
            }
        }

        /// <summary>
        /// Renders the page and reads it with the OCR engine (its handwriting engine when asked).
        /// No engine, or a failed recognition, gives no lines.
        /// </summary>
        private List<(string Text, PdfRectangle Box)> Recognize(PageRenderer renderer, PageText page, bool handwriting)
        {
            var lines = new List<(string Text, PdfRectangle Box)>();
            if (_ocr == null) return lines;

            byte[] png;
            using (var data = renderer.Render(page.Index, OcrDpi).Encode(SKEncodedImageFormat.Png, 100))
                png = data.ToArray();

            PaddleOcrResult? result;
            if (handwriting)
            {
                using var ms = new MemoryStream(png);
                using var bitmap = new System.Drawing.Bitmap(ms);
                result = _ocr.RecognizeBitmap(bitmap, handwriting: true);
            }
            else
                result = _ocr.RecognizeBytes(png);
            if (result == null) return lines;

            // The blocks' 0..1 boxes are measured from the image's top-left corner.
            foreach (var block in result.TextBlocks)
            {
                double left = block.Nx * page.Width, top = page.Height - block.Ny * page.Height;
                lines.Add((block.Text, new PdfRectangle(left, top - block.Nh * page.Height, left + block.Nw * page.Width, top)));
            }
            return lines;
        }

        /// <summary>Splits an OCR line into words, each given its share of the line's width by length.</summary>
        private static IEnumerable<(string Text, PdfRectangle Box)> SplitWords((string Text, PdfRectangle Box) line)
        {
            double perChar = line.Box.Width / Math.Max(1, line.Text.Length);
            int pos = 0;
            foreach (var word in line.Text.Split(' '))
            {
                if (word.Length > 0)
                    yield return (word, new PdfRectangle(line.Box.Left + pos * perChar, line.Box.Bottom,
                        line.Box.Left + (pos + word.Length) * perChar, line.Box.Top));
                pos += word.Length + 1;
            }
        }

        private static LocalLine ToLocalLine(string text, UglyToad.PdfPig.Core.PdfRectangle box, PageText page)
        {
            var line = new LocalLine
            {
                Text = text,
                X = box.Left,
                Y = page.Height - box.Top,
                Width = box.Width,
                Height = box.Height
            };
            SetBox(box, page, (x, y, w, h) => { line.Nx = x; line.Ny = y; line.Nw = w; line.Nh = h; });
            return line;
        }

        /// <summary>Gives the box as 0..1 fractions of the page from its top-left corner.</summary>
        private static void SetBox(UglyToad.PdfPig.Core.PdfRectangle box, PageText page, Action<double, double, double, double> set)
        {
            if (page.Width <= 0 || page.Height <= 0) { set(0, 0, 0, 0); return; }
            set(box.Left / page.Width, (page.Height - box.Top) / page.Height, box.Width / page.Width, box.Height / page.Height);
        }

        /// <summary>Corners clockwise from top-left, as x,y pairs in page units from the top-left corner.</summary>
        private static List<double> Polygon(UglyToad.PdfPig.Core.PdfRectangle box, double pageHeight)
        {
            double top = pageHeight - box.Top, bottom = pageHeight - box.Bottom;
            return new List<double> { box.Left, top, box.Right, top, box.Right, bottom, box.Left, bottom };
        }

        /// <summary>Splits a line's words into runs that share font, size and colour.</summary>
        private static IEnumerable<List<Word>> SplitRuns(IEnumerable<Word> words)
        {
            List<Word>? run = null;
            foreach (var word in words)
            {
                if (run != null && StyleOf(run[0]) == StyleOf(word))
                {
                    run.Add(word);
                    continue;
                }
                if (run != null) yield return run;
                run = new List<Word> { word };
            }
            if (run != null) yield return run;
        }

        private static (string?, double, byte, byte, byte) StyleOf(Word word)
        {
            var letter = word.Letters.FirstOrDefault();
            if (letter == null) return (null, 0, 0, 0, 0);
            var (r, g, b) = Rgb(letter);
            return (letter.FontName, Math.Round(letter.PointSize, 1), r, g, b);
        }

        private static (byte, byte, byte) Rgb(Letter letter)
        {
            if (letter.Color == null) return (0, 0, 0);
            var (r, g, b) = letter.Color.ToRGBValues();
            return ((byte)Math.Round(r * 255), (byte)Math.Round(g * 255), (byte)Math.Round(b * 255));
        }

        private static SpanDto ToSpan(List<Word> run, PageText page)
        {
            var letter = run[0].Letters.FirstOrDefault();
            var fontName = letter?.FontName;
            var (r, g, b) = letter != null ? Rgb(letter) : ((byte)0, (byte)0, (byte)0);
            var box = new UglyToad.PdfPig.Core.PdfRectangle(
                run.Min(w => w.BoundingBox.Left), run.Min(w => w.BoundingBox.Bottom),
                run.Max(w => w.BoundingBox.Right), run.Max(w => w.BoundingBox.Top));
            var span = new SpanDto
            {
                Text = string.Join(" ", run.Select(w => w.Text)),
                FontName = fontName,
                FontSize = letter?.PointSize ?? 0,
                IsBold = letter?.FontDetails?.IsBold == true || (fontName?.Contains("Bold", StringComparison.OrdinalIgnoreCase) ?? false),
                IsItalic = letter?.FontDetails?.IsItalic == true
                    || (fontName?.Contains("Italic", StringComparison.OrdinalIgnoreCase) ?? false)
                    || (fontName?.Contains("Oblique", StringComparison.OrdinalIgnoreCase) ?? false),
                ColorR = r,
                ColorG = g,
                ColorB = b
            };
            SetBox(box, page, (x, y, w, h) => { span.Nx = x; span.Ny = y; span.Nw = w; span.Nh = h; });
            return span;
        }
    }

    /// <summary>
    /// Result of <see cref="LocalTextExtractor.ExtractAsync"/>: one entry per page read.
    /// </summary>
    public class LocalExtractionResult
    {
        public List<LocalPageResult> Pages { get; set; } = new();
    }

    /// <summary>
    /// The text of one page: its lines, and its words as one-word lines.
    /// </summary>
    public class LocalPageResult
    {
        public int PageIndex { get; set; }
        public List<LocalLine> Lines { get; set; } = new();
        public List<LocalLine> Words { get; set; } = new();
    }

    /// <summary>
    /// A line (or word) of text. X, Y, Width and Height are in page units and Nx, Ny, Nw and Nh
    /// are 0..1 fractions of the page; both are measured from the page's top-left corner.
    /// </summary>
    public class LocalLine
    {
        public string Text { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Nx { get; set; }
        public double Ny { get; set; }
        public double Nw { get; set; }
        public double Nh { get; set; }
    }
}
