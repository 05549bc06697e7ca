using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfEditor.AI;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Renders two PDFs page-by-page and produces, for each page:
    ///   - the rendered original
    ///   - the rendered modified version
    ///   - an overlay image where unchanged pixels are kept as they are and CHANGED
    ///     pixels are tinted with the highlight color (the visual core of the
    ///     test-comparison workflow: an automated analog to a manual side-by-side viewer).
    /// </summary>
    public class PdfVisualDiffService
    {
        public sealed class Options
        {
            /// <summary>Pixel width of the rendered preview (height scales to keep aspect).</summary>
            public int RenderWidthPx { get; set; } = 900;

            /// <summary>Per-channel sum-of-abs-diff above which a pixel counts as "changed" (× 3).</summary>
            public int PixelThreshold { get; set; } = 24;

            /// <summary>Color used to highlight changed pixels in the overlay.</summary>
            public Color HighlightColor { get; set; } = Color.FromArgb(120, 220, 30, 30);
        }

        public sealed class PageDiff
        {
            public int PageIndex { get; set; }
            public BitmapSource? Original { get; set; }
            public BitmapSource? Modified { get; set; }
            public BitmapSource? Overlay { get; set; }
            public int ChangedPixelCount { get; set; }
            public int TotalPixelCount { get; set; }
            public bool OnlyInOriginal { get; set; }
            public bool OnlyInModified { get; set; }

            public double ChangedPercent => TotalPixelCount > 0
                ? ChangedPixelCount * 100.0 / TotalPixelCount : 0;
            public bool HasChanges => OnlyInOriginal || OnlyInModified || ChangedPixelCount > 0;
        }

        public sealed class Result
        {
            public List<PageDiff> Pages { get; } = new();
            public int OriginalPageCount { get; set; }
            public int ModifiedPageCount { get; set; }
            public string? Error { get; set; }
            /// <summary>
            /// A null or empty Error means success. An exception whose message is empty would
            /// therefore also read as success.
            /// </summary>
            public bool Success => string.IsNullOrEmpty(Error);
            public int ChangedPageCount => Pages.Count(p => p.HasChanges);
        }

        /// <summary>Render + compare the two PDFs at every page.</summary>
        public async Task<Result> CompareAsync(string origPath, string modPath,
            Options? options = null, IProgress<(int Done, int Total)>? progress = null,
            CancellationToken ct = default)
        {
            options ??= new Options();
            var result = new Result();

            // Missing files return an Error result instead of throwing, and Success is false in
            // that case.
            if (!File.Exists(origPath))
            {
                result.Error = "Original PDF not found: " + origPath;
                return result;
            }
            if (!File.Exists(modPath))
            {
                result.Error = "Modified PDF not found: " + modPath;
                return result;
            }

            try
            {
                using var origSvc = new PdfRasterService();
                using var modSvc  = new PdfRasterService();
                origSvc.Open(origPath);
                modSvc.Open(modPath);

                int n1 = origSvc.PageCount;
                int n2 = modSvc.PageCount;
                // The loop runs to the longer page count, so pages added or removed at the end
                // appear as one-sided entries.
                int total = Math.Max(n1, n2);
                result.OriginalPageCount = n1;
                result.ModifiedPageCount = n2;

                for (int i = 0; i < total; i++)
                {
                    // Cancellation is checked once per page. The resulting exception is caught
                    // below and becomes the "Cancelled." error, and the pages compared so far are
                    // kept.
                    ct.ThrowIfCancellationRequested();
                    // Progress is reported as one-based before the page is processed, so the last
                    // report equals the total.
                    progress?.Report((i + 1, total));

                    var diff = new PageDiff { PageIndex = i };
                    // Pages beyond the shorter document are rendered from one side only and never
                    // get an overlay. HasChanges still counts them through the Only flags.
                    if (i >= n1) { diff.OnlyInModified = true; diff.Modified = Render(modSvc, i, options.RenderWidthPx); }
                    else if (i >= n2) { diff.OnlyInOriginal = true; diff.Original = Render(origSvc, i, options.RenderWidthPx); }
                    else
                    {
                        diff.Original = Render(origSvc, i, options.RenderWidthPx);
                        diff.Modified = Render(modSvc, i, options.RenderWidthPx);
                        // If either page fails to render, Overlay stays null and the changed count
                        // stays 0. Such a page is then reported as unchanged.
                        if (diff.Original != null && diff.Modified != null)
                        {
                            var overlay = ComputeOverlay(diff.Original, diff.Modified, options);
                            diff.Overlay = overlay.Image;
                            diff.ChangedPixelCount = overlay.Changed;
                            diff.TotalPixelCount = overlay.Total;
                        }
                    }

                    result.Pages.Add(diff);
                }

                await Task.CompletedTask;
            }
            catch (OperationCanceledException) { result.Error = "Cancelled."; }
            catch (Exception ex)              { result.Error = ex.Message; }

            return result;
        }

        /// <summary>Render one page, packaged as a WPF BitmapSource; null when rendering fails.</summary>
        private static BitmapSource? Render(PdfRasterService svc, int pageIndex, int widthPx)
        {
            // Any rendering exception is swallowed here, so a single bad page does not abort the
            // whole comparison.
            try { return svc.RenderPageBitmapSource(pageIndex, widthPx, 1d); }
            catch { return null; }
        }

        /// <summary>
        /// Pixel-diff the two images: equal pixels are copied from the original,
        /// changed pixels are blended with the highlight color. Also counts how many pixels changed.
        /// </summary>
        private static (BitmapSource Image, int Changed, int Total) ComputeOverlay(
            BitmapSource a, BitmapSource b, Options opts)
        {
            // Match sizes — if the pages rendered at different widths, scale to the smaller.
            int targetW = Math.Min(a.PixelWidth, b.PixelWidth);
            // Both images are first scaled to the narrower width and then converted, so the loop
            // can assume Bgra32 with 4 bytes per pixel.
            var aScaled = ToBgra32(ScaleToWidth(a, targetW));
            var bScaled = ToBgra32(ScaleToWidth(b, targetW));

            // After ToBgra32, both should share the same dimension (the target width).
            // Use the smaller common height to avoid out-of-bounds reads on edge cases.
            int width  = Math.Min(aScaled.PixelWidth, bScaled.PixelWidth);
            // TransformedBitmap rounds the scaled size, and pages with different aspect ratios
            // yield different heights. Using the common minimum keeps every read inside both
            // buffers. Rows past the shorter page are not compared or counted.
            int height = Math.Min(aScaled.PixelHeight, bScaled.PixelHeight);
            // With an empty intersection the original is returned with zero counts, so
            // ChangedPercent reports 0 instead of dividing by zero.
            if (width <= 0 || height <= 0) return (a, 0, 0);

            int aStride = aScaled.PixelWidth * 4;
            int bStride = bScaled.PixelWidth * 4;
            var aBuf = new byte[aStride * aScaled.PixelHeight];
            var bBuf = new byte[bStride * bScaled.PixelHeight];
            aScaled.CopyPixels(aBuf, aStride, 0);
            bScaled.CopyPixels(bBuf, bStride, 0);

            int changed = 0;
            // Highlight color channels; alpha is used as the blend factor.
            byte hR = opts.HighlightColor.R;
            byte hG = opts.HighlightColor.G;
            byte hB = opts.HighlightColor.B;
            byte hA = opts.HighlightColor.A;

            int outStride = width * 4;
            var outBuf = new byte[outStride * height];

            for (int y = 0; y < height; y++)
            {
                // Each source buffer is indexed with its own stride, because the two scaled images
                // can differ in width by a rounding pixel.
                int rowA = y * aStride;
                int rowB = y * bStride;
                int rowO = y * outStride;
                for (int x = 0; x < width; x++)
                {
                    int pa = rowA + x * 4, pb = rowB + x * 4, po = rowO + x * 4;
                    // BGRA layout
                    byte ba = aBuf[pa], ga = aBuf[pa + 1], ra = aBuf[pa + 2];
                    byte bb = bBuf[pb], gb = bBuf[pb + 1], rb = bBuf[pb + 2];

                    int d = Math.Abs(ra - rb) + Math.Abs(ga - gb) + Math.Abs(ba - bb);
                    // Sum of absolute R, G and B differences, so the per-channel threshold is
                    // multiplied by 3. With the default 24 a pixel counts as changed only when the
                    // sum exceeds 72, for example 25+25+23. Alpha is ignored.
                    if (d > opts.PixelThreshold * 3)
                    {
                        // Changed: tint with the highlight color over the original.
                        double t = hA / 255.0;
                        // Linear blend using the highlight alpha as the weight. The default alpha
                        // of 120 gives t of about 0.47, so a white original channel of 255 blended
                        // with a highlight value of 30 becomes about 149. The cast truncates and
                        // cannot exceed 255.
                        outBuf[po]     = (byte)(ba * (1 - t) + hB * t);
                        outBuf[po + 1] = (byte)(ga * (1 - t) + hG * t);
                        outBuf[po + 2] = (byte)(ra * (1 - t) + hR * t);
                        // The output is always fully opaque, whatever the source or highlight
                        // alpha, so the tint stays visible on any background.
                        outBuf[po + 3] = 255;
                        changed++;
                    }
                    else
                    {
                        outBuf[po]     = ba;
                        outBuf[po + 1] = ga;
                        outBuf[po + 2] = ra;
                        outBuf[po + 3] = 255;
                    }
                }
            }

            var outImg = BitmapSource.Create(width, height, 96, 96,
                PixelFormats.Bgra32, null, outBuf, outStride);
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            outImg.Freeze();
            return (outImg, changed, width * height);
        }

        private static BitmapSource ScaleToWidth(BitmapSource src, int targetWidth)
        {
            if (src.PixelWidth == targetWidth) return src;
            double scale = (double)targetWidth / src.PixelWidth;
            // The transform scales uniformly, so the height follows the aspect ratio. For example,
            // 1200 by 1600 scaled to 900 becomes 900 by 1200.
            var tb = new TransformedBitmap(src, new ScaleTransform(scale, scale));
            tb.Freeze();
            return tb;
        }

        /// <summary>Convert any pixel-format source to Bgra32 so the diff loop is uniform.</summary>
        private static BitmapSource ToBgra32(BitmapSource src)
        {
            if (src.Format == PixelFormats.Bgra32) return src;
            var conv = new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0);
            conv.Freeze();
            return conv;
        }
    }
}
