using PDFiumSharp;
using PDFiumSharp.Types;
using PdfEditor.Engine;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UglyToad.PdfPig.Rendering.Skia;
using SkiaSharp;

namespace PdfEditor.AI
{
    /// <summary>
    /// High-quality page rasterization for Find & Redact.
    ///
    /// v5.1: Uses PdfPig's Skia renderer (PdfPigExtensions.GetPageAsSKBitmap)
    /// as the primary rendering path. PDFium is used as a fallback when
    /// PdfPig fails or the Skia renderer is disabled.
    ///
    /// This dual-renderer approach gives us:
    /// - Accurate 2D vector rendering (shapes, fills, strokes) from PdfPig
    /// - Reliable fallback if PdfPig fails on a particular PDF
    /// </summary>
    public sealed class PdfRasterService : IDisposable
    {
        private PDFiumSharp.PdfDocument? _pdfiumDoc;
        private UglyToad.PdfPig.PdfDocument? _pdfpigDoc;
        private string? _currentPath;
        private string? _tempCopyPath; // set when we copied out of a non-ASCII path
        public int PageCount
        {
            get
            {
                if (UseSkiaRenderer && _pdfpigDoc != null)
                    return _pdfpigDoc.NumberOfPages;
                return _pdfiumDoc?.Pages?.Count ?? 0;
            }
        }

        /// <summary>
        /// True if the path contains non-ASCII characters. Such files are
        /// copied to a temp ASCII path before opening.
        /// </summary>
        private static bool HasNonAsciiChars(string path)
        {
            foreach (char c in path)
                if (c > 127) return true;
            return false;
        }

        public void Open(string path)
        {
            string openPath = path;
            string? tempCopyPath = null;

            if (HasNonAsciiChars(path))
            {
                var ext = Path.GetExtension(path);
                tempCopyPath = Path.Combine(Path.GetTempPath(),
                    $"Eagle_tmp_{Guid.NewGuid():N}{ext}");
                File.Copy(path, tempCopyPath, overwrite: true);
                openPath = tempCopyPath;
            }

            // The new document opens before the current one closes, so a file that cannot be
            // read leaves the current one open.
            var pdfiumDoc = new PDFiumSharp.PdfDocument(openPath);
            Close();
            _currentPath = path;
            _tempCopyPath = tempCopyPath;
            _pdfiumDoc = pdfiumDoc;

            // Also open with PdfPig for Skia rendering
            try
            {
                _pdfpigDoc = UglyToad.PdfPig.PdfDocument.Open(
                    openPath,
                    SkiaRenderingParsingOptions.Instance);
                _pdfpigDoc.AddSkiaPageFactory();
            }
            catch
            {
                _pdfpigDoc?.Dispose();
                _pdfpigDoc = null;
            }
        }

        public (double w, double h) GetPageSizePoints(int pageIndex0)
        {
            if (_pdfiumDoc is null) throw new InvalidOperationException("PDF not open.");
            var page = _pdfiumDoc.Pages[pageIndex0];
            return (page.Width, page.Height);
        }

        /// <summary>
        /// Renders a page into a WPF BitmapImage (cached: OnLoad, no stream dependency).
        /// targetWidthPx = output width in pixels (not DPI).
        /// </summary>
        public BitmapImage RenderPageBitmap(int pageIndex0, int targetWidthPx = 1200)
        {
            var source = RenderPageBitmapSource(pageIndex0, targetWidthPx, 1.0);
            if (source is BitmapImage bi) return bi;
            // Fallback: convert other BitmapSource to BitmapImage
            using var ms = new System.IO.MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(ms);
            ms.Position = 0;
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = ms;
            img.EndInit();
            img.Freeze();
            return img;
        }

        /// <summary>
        /// Renders a page into a BitmapSource.
        /// Uses PdfPig's Skia renderer when available (primary path),
        /// falls back to PDFium for the rendering if that fails.
        /// </summary>
        public BitmapSource RenderPageBitmapSource(int pageIndex0, int targetWidthPx = 1200, double dpiScale = 1.0)
        {
            if (_pdfiumDoc is null) throw new InvalidOperationException("PDF not open.");

            // Per-bitmap size cap: limit a single render to 16 million pixels.
            // Silently clamps quality (lower res) rather than refusing —
            // partial quality is better than a fatal out-of-memory crash.
            const long MaxBitmapPixels = 16_000_000L;
            int renderW = targetWidthPx;
            try
            {
                var (origW, origH) = GetPageSizePoints(pageIndex0);
                if (origW > 0 && origH > 0)
                {
                    double aspect = origH / origW;
                    long pixels = (long)((double)targetWidthPx * dpiScale * (targetWidthPx * dpiScale * aspect));
                    if (pixels > MaxBitmapPixels)
                    {
                        int clampedW = (int)(Math.Sqrt((double)MaxBitmapPixels / aspect) / dpiScale);
                        if (clampedW > 0 && clampedW < renderW)
                        {
                            PdfRenderEngine.LogToFile($"[render-cap] page {pageIndex0}: clamped width {targetWidthPx} → {clampedW} px " +
                                                     $"(would have allocated {pixels:N0} px ≈ {pixels * 4 / 1024 / 1024} MB Bgra32)");
                            renderW = clampedW;
                        }
                    }
                }
            }
            catch { /* fall through with original renderW */ }

            // Use PdfPig's Skia renderer when enabled and available
            if (UseSkiaRenderer && _pdfpigDoc != null)
            {
                try
                {
                    return RenderViaSkia(pageIndex0, renderW, dpiScale);
                }
                catch (Exception skiaEx)
                {
                    // Log the failure and fall back to PDFium
                    PdfEditor.Engine.PdfRenderEngine.LogToFile($"[Skia render] page {pageIndex0} fell back to PDFium: {skiaEx.GetType().Name}: {skiaEx.Message}");
                }
            }

            // Fallback: PDFium
            return RenderViaPdfium(pageIndex0, renderW, dpiScale);
        }

        /// <summary>
        /// Render a page using PdfPig's Skia renderer.
        /// Produces an SKBitmap, converts to WPF BitmapSource.
        /// </summary>
        private BitmapSource RenderViaSkia(int pageIndex0, int targetWidthPx, double dpiScale)
        {
            int pageNumber = pageIndex0 + 1; // PdfPig uses 1-based
            var (w, h) = GetPageSizePoints(pageIndex0);
            if (w <= 0 || h <= 0)
                throw new InvalidOperationException("Invalid page dimensions.");

            float scale = (float)(targetWidthPx * dpiScale / w);
            if (scale <= 0) scale = 2.0f;

            using var skBitmap = _pdfpigDoc!.GetPageAsSKBitmap(pageNumber, scale, SKColors.White);
            return SkBitmapToBitmapSource(skBitmap, dpiScale);
        }

        /// <summary>
        /// Render using PDFium's software renderer.
        /// Fallback when Skia fails or is disabled.
        /// </summary>
        private BitmapSource RenderViaPdfium(int pageIndex0, int targetWidthPx, double dpiScale)
        {
            var page = _pdfiumDoc!.Pages[pageIndex0];

            int outW = Math.Max(200, (int)(targetWidthPx * dpiScale));
            double aspect = page.Height / page.Width;
            int outH = Math.Max(200, (int)(outW * aspect));

            using var bmp = new PDFiumBitmap(outW, outH, true);
            bmp.FillRectangle(0, 0, outW, outH, (PDFiumColor)0xFFFFFFFF); // white bg

            var rect = new RectangleInt32(0, 0, outW, outH);
            page.Render(bmp, rect, PageOrientations.Normal, RenderingFlags.Annotations | RenderingFlags.LcdText);

            int stride = outW * 4;
            int bytes = stride * outH;
            var data = new byte[bytes];
            Marshal.Copy(bmp.Scan0, data, 0, bytes);

            double dpi = 96d * dpiScale;
            var src = BitmapSource.Create(
                outW, outH,
                dpi, dpi,
                PixelFormats.Bgra32,
                null,
                data,
                stride
            );
            src.Freeze();
            return src;
        }

        /// <summary>
        /// Convert an SKBitmap to a WPF BitmapSource.
        /// SKColorType.Bgra8888 matches WPF's PixelFormats.Bgra32.
        /// </summary>
        private static BitmapSource SkBitmapToBitmapSource(SKBitmap bmp, double dpiScale)
        {
            int outW = bmp.Width;
            int outH = bmp.Height;
            int stride = outW * 4;
            int bytes = stride * outH;
            byte[] data = new byte[bytes];
            Marshal.Copy(bmp.GetPixels(), data, 0, bytes);

            double dpi = 96d * dpiScale;
            var src = BitmapSource.Create(
                outW, outH,
                dpi, dpi,
                PixelFormats.Bgra32,
                null,
                data,
                stride
            );
            src.Freeze();
            return src;
        }

        /// <summary>
        /// S5.5: UNCAPPED render path. Bypasses RenderPageBitmapSource's
        /// pixel cap and renders the page at the full requested DPI.
        /// </summary>
        public BitmapSource RenderPageAtDpi(int pageIndex0, int dpi = 300)
        {
            if (_pdfiumDoc is null) throw new InvalidOperationException("PDF not open.");

            // v5.1: Use Skia when available. Falls back to PDFium.
            if (UseSkiaRenderer && _pdfpigDoc != null)
            {
                try
                {
                    var (origW, origH) = GetPageSizePoints(pageIndex0);
                    float scale = (float)(dpi / 72.0); // PdfPig scale is relative to 72 dpi
                    using var skBitmap = _pdfpigDoc.GetPageAsSKBitmap(
                        pageIndex0 + 1, scale, SKColors.White);

                    int skW = skBitmap.Width;
                    int skH = skBitmap.Height;
                    int stride = skW * 4;
                    byte[] data = new byte[stride * skH];
                    Marshal.Copy(skBitmap.GetPixels(), data, 0, data.Length);

                    var src = BitmapSource.Create(skW, skH, dpi, dpi,
                        PixelFormats.Bgra32, null, data, stride);
                    src.Freeze();
                    return src;
                }
                catch
                {
                    // Fall through to PDFium
                }
            }

            // PDFium fallback
            var page = _pdfiumDoc.Pages[pageIndex0];

            int outW = (int)(page.Width  * dpi / 72.0);
            int outH = (int)(page.Height * dpi / 72.0);
            outW = Math.Max(1, outW);
            outH = Math.Max(1, outH);

            var bmp = new PDFiumBitmap(outW, outH, true);
            try
            {
                bmp.FillRectangle(0, 0, outW, outH, (PDFiumColor)0xFFFFFFFF); // white bg
                var rect = new RectangleInt32(0, 0, outW, outH);
                page.Render(bmp, rect, PageOrientations.Normal,
                            RenderingFlags.Annotations | RenderingFlags.LcdText);

                int stride = outW * 4;
                int bytes = stride * outH;
                var data = new byte[bytes];
                Marshal.Copy(bmp.Scan0, data, 0, bytes);

                var src = BitmapSource.Create(
                    outW, outH,
                    dpi, dpi,
                    PixelFormats.Bgra32,
                    null,
                    data,
                    stride
                );
                src.Freeze();
                return src;
            }
            finally
            {
                bmp?.Dispose();
            }
        }

        /// <summary>
        /// Path of the currently loaded PDF, or null if none is loaded.
        /// </summary>
        public string? CurrentPath => _currentPath;

        /// <summary>
        /// Close the document. Must be called when a new file is opened
        /// or when this service is no longer needed.
        /// </summary>
        public void Close()
        {
            _pdfpigDoc?.Dispose();
            _pdfpigDoc = null;
            _pdfiumDoc?.Dispose();
            _pdfiumDoc = null;
            _currentPath = null;
            if (_tempCopyPath != null)
            {
                try { File.Delete(_tempCopyPath); } catch { }
                _tempCopyPath = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Whether to use PdfPig's Skia renderer as the primary page rendering path.
        /// When true (default), PdfPig renders pages and PDFium is used as a fallback.
        /// </summary>
        public bool UseSkiaRenderer { get; set; } = true;
    }
}
