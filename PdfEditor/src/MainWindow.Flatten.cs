/*
 * Handles several editor tasks on the main window: sampling the page background behind a selected
 * text block, detecting right-to-left text, rewriting engine error messages, rasterizing WPF
 * annotation elements into PDF images, and saving or exporting annotations. Flattening opens the
 * current PDF with OpenPdfForBurn and passes it to BurnAnnotationsIntoDocument. It then saves the
 * result to a temporary file and copies that over _currentPdfPath. Finally it clears _annotations
 * and AnnotationCanvas and re-rasterizes the file. The two element-rasterizing methods share one
 * approach: render the element at three times its pixel density to PNG bytes, then draw that image
 * into a box worked out from the annotation's normalized coordinates.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.TextFormatting;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using PdfEditor.Dialogs;
using PdfEditor.Engine.Models;
using PdfEditor.Models;
using PdfEditor.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf;
using SkiaSharp;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;

using Path = System.IO.Path;
using SkiaSharp.Views.Desktop;
using System.Drawing;
using XColor = PdfSharpCore.Drawing.XColor;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Samples each selected block at most once: Add returning false means the block is already
        /// in _bgSampledBlocks, so the method returns before sampling. The canvas is then repainted
        /// so the new color shows. Any exception is swallowed and the block keeps its old color.
        /// </summary>
        private void SampleSelectedBlockBackground()
        {
            try
            {
                var block = _editorController?.Overlay?.SelectedBlock;
                if (block == null) return;
                // The block is recorded before sampling, so a block whose sampling returns early
                // or throws is still never sampled again.
                if (!_bgSampledBlocks.Add(block)) return;

                SampleBackgroundColorForBlock(block);

                try { EditCanvas.InvalidateVisual(); } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Reads the rendered bitmap for the block's page and passes the block's bounding box, in
        /// page points, to the sampler along with the page size. It returns without touching the
        /// block when the page index is out of range, the bitmap is missing or has zero size, or
        /// the page size is not positive.
        /// </summary>
        private void SampleBackgroundColorForBlock(PdfEditor.Engine.Models.PdfTextBlock block)
        {
            try
            {
                int pi = block.PageIndex;
                if (pi < 0 || pi >= _pageImages.Count) return;
                var bmpSource = _pageImages[pi]?.Source as System.Windows.Media.Imaging.BitmapSource;
                if (bmpSource == null || bmpSource.PixelWidth <= 0 || bmpSource.PixelHeight <= 0) return;

                // The page size comes from _enginePageContent, not from the block's page. When
                // that content is null the size is 0 and the method ends.
                float pageWPts = _enginePageContent?.PageWidthPts ?? 0;
                float pageHPts = _enginePageContent?.PageHeightPts ?? 0;
                if (pageWPts <= 0 || pageHPts <= 0) return;

                var bbox = block.BoundingBox;
                var bboxRect = new System.Windows.Rect(bbox.X, bbox.Y, bbox.Width, bbox.Height);

                var sampled = PdfEditor.Engine.PdfBackgroundSampler.SampleBackgroundFromPagePoints(
                    bmpSource, pageWPts, pageHPts, bboxRect);

                // In night mode each color channel is inverted and alpha is kept, so a sample of
                // (250, 240, 230) is stored as (5, 15, 25).
                if (_nightMode)
                {
                    sampled = new SKColor(
                        (byte)(255 - sampled.Red),
                        (byte)(255 - sampled.Green),
                        (byte)(255 - sampled.Blue),
                        sampled.Alpha);
                }

                block.BackgroundColor = sampled;
            }
            catch { }
        }

        /// <summary>
        /// Scans UTF-16 code units and returns true at the first one in U+0590–U+08FF (Hebrew,
        /// Arabic and neighbouring right-to-left blocks) or in the two Arabic presentation-form
        /// ranges. For example, "abc ש" returns true. Null or empty text returns false.
        /// </summary>
        private static bool ContainsRtlText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char c in text)
                if ((c >= 0x0590 && c <= 0x08FF) ||
                    (c >= 0xFB50 && c <= 0xFDFF) ||
                    (c >= 0xFE70 && c <= 0xFEFF)) return true;
            return false;
        }

        /// <summary>
        /// One right-to-left character anywhere in the text switches the whole element to
        /// RightToLeft.
        /// </summary>
        private static void ApplyRtlIfNeeded(System.Windows.FrameworkElement element, string text)
            => element.FlowDirection = ContainsRtlText(text) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

        /// <summary>
        /// Replaces engine names in a message and removes two sentence patterns, each matched
        /// lazily up to the next period, then trims the result. Null or empty input yields a
        /// generic message instead.
        /// </summary>
        private static string SanitizeErrorMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return "An unexpected error occurred.";
            msg = msg.Replace("PDFsharp", "Eagle PDF engine");
            msg = msg.Replace("PdfSharp", "Eagle PDF engine");
            msg = msg.Replace("PdfSharpCore", "Eagle PDF engine");
            msg = msg.Replace("PDFium", "Eagle PDF engine");
            msg = Regex.Replace(msg, "If you think this is.*?bug.*?please.*?\\.", "", RegexOptions.IgnoreCase);
            msg = Regex.Replace(msg, "please send us your PDF.*?\\.", "", RegexOptions.IgnoreCase);
            return msg.Trim();
        }

        /// <summary>
        /// Matches keywords case-insensitively and returns user-facing text, or null when nothing
        /// matches. Security words are tested first, so a message containing both "encrypted" and
        /// "corrupted" gets the security text.
        /// </summary>
        private static string DetectPdfRestriction(string errorMessage)
        {
            if (string.IsNullOrEmpty(errorMessage)) return null;
            string lower = errorMessage.ToLowerInvariant();
            if (lower.Contains("password") || lower.Contains("encrypted") ||
                lower.Contains("protected") || lower.Contains("permission") ||
                lower.Contains("owner password") || lower.Contains("security"))
            {
                return "This PDF has security restrictions that prevent modification.\n\n" +
                       "The document owner has set permissions that may block:\n" +
                       "  • Editing or modifying content\n" +
                       "  • Copying text\n" +
                       "  • Printing\n" +
                       "  • Adding annotations\n\n" +
                       "To edit this file, you need the owner password or an unrestricted copy.";
            }
            if (lower.Contains("unexpected character") || lower.Contains("0x001") ||
                lower.Contains("corrupted") || lower.Contains("invalid pdf") ||
                lower.Contains("pdf stream") || lower.Contains("cross-reference"))
            {
                return "This PDF file appears to be restricted or corrupted.\n\n" +
                       "Possible causes:\n" +
                       "  • Document has assembly/modification restrictions\n" +
                       "  • File was not fully downloaded\n" +
                       "  • PDF structure is damaged\n\n" +
                       "Try opening the file in another PDF reader and re-saving it as a new PDF.";
            }
            return null;
        }

        /// <summary>
        /// Sizes the element from its ActualWidth and ActualHeight. When either is under 1, the
        /// method forces a layout pass with unbounded space inside a swallowed try. If the element
        /// is still empty, it falls back to PageW·pw by PageH·ph, clamped to at least 30 by 16.
        /// With no PageW or PageH it draws nothing.
        /// </summary>
        private void SnapshotElementToPdf(PdfSharpCore.Drawing.XGraphics gfx, System.Windows.FrameworkElement element,
                                          Annotation annot, double pw, double ph)
        {
            double elemW = element.ActualWidth;
            double elemH = element.ActualHeight;
            if (elemW < 1 || elemH < 1)
            {
                try
                {
                    element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    element.Arrange(new System.Windows.Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));
                    element.UpdateLayout();
                    elemW = element.ActualWidth;
                    elemH = element.ActualHeight;
                }
                catch { }
            }
            if (elemW < 1 || elemH < 1)
            {
                if (annot.PageW > 0 && annot.PageH > 0)
                {
                    // Example: PageW 0.02 with pw 600 gives 12, which the clamp raises to 30.
                    elemW = Math.Max(annot.PageW * pw, 30);
                    elemH = Math.Max(annot.PageH * ph, 16);
                }
                else return;
            }

            // A scale of 3 with 288 DPI keeps the bitmap's logical size equal to the element's.
            // For example, a 100×40 element becomes 300×120 pixels that still measure 100×40 DIPs.
            double scale = 3.0;
            int pxW = (int)Math.Ceiling(elemW * scale);
            int pxH = (int)Math.Ceiling(elemH * scale);

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // Stretch.None paints the element at its natural size in the top-left corner. The
                // bitmap covers only the first elemW×elemH DIPs of the visual, which is exactly
                // the element, rendered at three times the pixel density.
                var vb = new VisualBrush(element) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
                dc.DrawRectangle(vb, null, new Rect(0, 0, elemW * scale, elemH * scale));
            }

            var bmp = new RenderTargetBitmap(pxW, pxH, 96 * scale, 96 * scale, PixelFormats.Pbgra32);
            bmp.Render(visual);

            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            byte[] pngBytes;
            using (var ms = new MemoryStream())
            {
                enc.Save(ms);
                pngBytes = ms.ToArray();
            }

            double x, y;
            // Page coordinates take priority over the normalized start point. The drawn size
            // comes from PageW and PageH when set, so the bitmap is stretched to that box.
            if (annot.HasPageCoords)
            {
                x = annot.PageX * pw;
                y = annot.PageY * ph;
            }
            else
            {
                x = annot.NormalizedStartPoint.X * pw;
                y = annot.NormalizedStartPoint.Y * ph;
            }

            // When PageW or PageH is not positive, the on-screen size is converted using the
            // page's canvas rectangle. Example: elemW 120, pw 612 and a rect width of 816 give w
            // 90. Without a usable rect, the method assumes 96 DIPs per 72 units, so 120 becomes
            // 90.
            double w = annot.PageW * pw;
            double h = annot.PageH * ph;
            if (w <= 0 || h <= 0)
            {
                var rect = GetPageRectInCanvas(annot.PageIndex);
                bool ok = rect != System.Windows.Rect.Empty && rect.Width > 0 && rect.Height > 0;
                w = ok ? elemW * pw / rect.Width : elemW * 72.0 / 96.0;
                h = ok ? elemH * ph / rect.Height : elemH * 72.0 / 96.0;
            }

            // FromStream takes a factory, so every read gets a fresh stream over the same PNG
            // bytes.
            var xImg = PdfSharpCore.Drawing.XImage.FromStream(() => new MemoryStream(pngBytes));
            gfx.DrawImage(xImg, x, y, w, h);
        }

        /// <summary>
        /// Rasterizes the element the same way as SnapshotElementToPdf but places it by the
        /// annotation's start and end points. Here the layout pass uses a 1000×1000 constraint and
        /// is not wrapped in try, so layout exceptions reach the caller. An element that is still
        /// empty after layout draws nothing.
        /// </summary>
        private void BurnElementAsBitmap(PdfSharpCore.Drawing.XGraphics gfx, System.Windows.FrameworkElement element,
                                         Annotation annot, double pw, double ph)
        {
            double elemW = element.ActualWidth;
            double elemH = element.ActualHeight;
            if (elemW < 1 || elemH < 1)
            {
                element.Measure(new System.Windows.Size(1000, 1000));
                element.Arrange(new System.Windows.Rect(0, 0, element.DesiredSize.Width, element.DesiredSize.Height));
                element.UpdateLayout();
                elemW = element.ActualWidth;
                elemH = element.ActualHeight;
                if (elemW < 1 || elemH < 1) return;
            }

            double scale = 3.0;
            int pxW = (int)Math.Ceiling(elemW * scale);
            int pxH = (int)Math.Ceiling(elemH * scale);

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                var vb = new VisualBrush(element) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
                dc.DrawRectangle(vb, null, new Rect(0, 0, elemW * scale, elemH * scale));
            }

            var bmp = new RenderTargetBitmap(pxW, pxH, 96 * scale, 96 * scale, PixelFormats.Pbgra32);
            bmp.Render(visual);

            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            byte[] pngBytes;
            using (var ms = new MemoryStream())
            {
                enc.Save(ms);
                pngBytes = ms.ToArray();
            }

            double x = annot.NormalizedStartPoint.X * pw;
            double y = annot.NormalizedStartPoint.Y * ph;

            double endX = annot.NormalizedEndPoint.X * pw;
            double endY = annot.NormalizedEndPoint.Y * ph;
            // Absolute differences let the box be dragged in either direction, and the image is
            // drawn from the smaller corner. Example: start (0.5, 0.2), end (0.3, 0.4), pw 600 and
            // ph 800 give w 120 and h 160, drawn at (180, 160).
            double w = Math.Abs(endX - x);
            double h = Math.Abs(endY - y);

            // A box under 2 units on either axis, such as a click without a drag, is replaced by
            // the element's own size converted through the page rect.
            if (w < 2 || h < 2)
            {
                var rect = GetPageRectInCanvas(annot.PageIndex);
                if (rect != System.Windows.Rect.Empty && rect.Width > 0)
                {
                    double s2 = pw / rect.Width;
                    w = elemW * s2;
                    h = elemH * ((ph) / rect.Height);
                }
                else
                {
                    // Fallback: assume 96 DPI baseline
                    w = elemW * 72.0 / 96.0;
                    h = elemH * 72.0 / 96.0;
                }
            }

            var xImg = PdfSharpCore.Drawing.XImage.FromStream(() => new MemoryStream(pngBytes));
            gfx.DrawImage(xImg, Math.Min(x, endX), Math.Min(y, endY), w, h);
        }

        /// <summary>
        /// Builds one closed figure, going clockwise from the top-left corner, with a quarter arc
        /// at each corner joined by the straight edges. The radius is clamped to half the shorter
        /// side, so w 40, h 10 and radius 8 use 5.
        /// </summary>
        private static void DrawRoundedRect(XGraphics gfx, XPen pen, XBrush brush,
                                            double x, double y, double w, double h, double radius)
        {
            radius = Math.Min(radius, Math.Min(w / 2, h / 2));
            var path = new XGraphicsPath();
            // Each arc ends where the following line begins, so the start angles 180, 270, 0 and
            // 90, each sweeping 90 degrees, must stay in this order for the outline to be
            // continuous.
            path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
            path.AddLine(x + radius, y, x + w - radius, y);
            path.AddArc(x + w - radius * 2, y, radius * 2, radius * 2, 270, 90);
            path.AddLine(x + w, y + radius, x + w, y + h - radius);
            path.AddArc(x + w - radius * 2, y + h - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddLine(x + w - radius, y + h, x + radius, y + h);
            path.AddArc(x, y + h - radius * 2, radius * 2, radius * 2, 90, 90);
            path.AddLine(x, y + h - radius, x, y + radius);
            path.CloseFigure();

            // Stroke and fill, stroke only, or fill only are chosen by which argument is non-null.
            // With both null, the path is built but nothing is drawn.
            if (pen != null && brush != null)
                gfx.DrawPath(pen, brush, path);
            else if (pen != null)
                gfx.DrawPath(pen, path);
            else if (brush != null)
                gfx.DrawPath(brush, path);
        }

        /// <summary>
        /// Keeps tab, CR, LF, characters 0x20–0xD7FF and 0xE000–0xFFFD, and drops everything else.
        /// That includes other control characters and both halves of any surrogate pair, so a
        /// character outside the BMP vanishes entirely. Null or empty input is returned unchanged.
        /// </summary>
        private static string SanitizeForPdf(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var sb = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\n' || c == '\r' || c == '\t')
                {
                    sb.Append(c);
                }
                else if (c >= 0x20 && c < 0xD800)
                {
                    sb.Append(c);
                }
                else if (c >= 0xE000 && c <= 0xFFFD)
                {
                    sb.Append(c);
                }
            }

            var result = sb.ToString().Trim();

            // Text that sanitizes and trims to nothing returns null rather than an empty string.
            return result.Length > 0 ? result : null;
        }

        /// <summary>
        /// Does nothing without an existing current file or without annotations. Annotations and
        /// the canvas are cleared only after the file has been replaced, so after any exception
        /// they stay as they were. A restriction-like error shows the explanatory text; any other
        /// error shows the sanitized message.
        /// </summary>
        private void FlattenAnnotationsToPdf()
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath)) return;
            if (_annotations.Count == 0) return;

            try
            {
                var doc = OpenPdfForBurn(_currentPdfPath);
                BurnAnnotationsIntoDocument(doc);

                string tempPath = Path.Combine(Path.GetTempPath(), $"flat_{Guid.NewGuid()}.pdf");
                // The document is saved and closed before its bytes are copied over the original
                // path.
                doc.Save(tempPath);
                doc.Close();

                File.Copy(tempPath, _currentPdfPath, true);
                File.Delete(tempPath);

                _annotations.Clear();

                AnnotationCanvas.Children.Clear();

                // Reloading from the rewritten file shows the burned annotations as part of the
                // page image, now that the overlay elements are gone.
                LoadPdfToRaster(_currentPdfPath);
            }
            catch (Exception ex)
            {
                string restriction = DetectPdfRestriction(ex.Message);
                if (restriction != null)
                {
                    DarkMessageBox.Show(restriction, "Eagle PDF — Document Restricted",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    string clean = SanitizeErrorMessage(ex.Message);
                    DarkMessageBox.Show("Failed to flatten annotations: " + clean, "Eagle PDF — Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>Writes the annotations as XFDF; returns how many were written.</summary>
        private int ExportAnnotationsAsXfdf(string outputPath) =>
            PdfEditor.Engine.XfdfExporter.Export(outputPath, _annotations, _pageBaseSizes.Select(p => (p.Width, p.Height)).ToList(),
                a => a.Color is SolidColorBrush s ? $"{s.Color.R:X2}{s.Color.G:X2}{s.Color.B:X2}" : "FF0000");

        /// <summary>
        /// Without an existing PDF, shows a warning and stops. With annotations, the user chooses
        /// Yes to flatten in place, No to copy the unchanged file elsewhere, or Cancel to do
        /// nothing. With no annotations, the handler goes to Save As.
        /// </summary>
        private void SaveWithAnnotations_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_annotations.Count > 0)
            {
                var r = DarkMessageBox.Show(
                    $"You have {_annotations.Count} annotation(s). Flatten them into the PDF?\n\n" +
                    "Yes = Burn annotations into PDF (permanent)\n" +
                    "No = Save PDF without annotations",
                    "Save Annotations?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (r == MessageBoxResult.Cancel) return;
                if (r == MessageBoxResult.Yes) { FlattenAnnotationsToPdf(); return; }
                // No writes a copy of the file as it stands; the annotations stay on the canvas.
                var dlg = new SaveFileDialog { Filter = "PDF files (*.pdf)|*.pdf", Title = "Save PDF As", FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_copy.pdf" };
                // The copy is of the file on disk, so unflattened annotations are not in it, and
                // overwrite: true replaces an existing file at the chosen path.
                if (dlg.ShowDialog() == true) File.Copy(_currentPdfPath, dlg.FileName, overwrite: true);
                return;
            }
            // Having no annotations goes to Save As.
            SaveAs_Click(sender, e);
        }

        /// <summary>
        /// Exports annotations to XFDF, defaulting the file name to the current PDF's name, or
        /// "annotations" when no PDF is open. An empty list only shows a notice. Colors go to the
        /// exporter as RRGGBB hex from solid brushes, and any other brush is sent as "FF0000".
        /// </summary>
        private void ExportAnnotationsXfdf_Click(object sender, RoutedEventArgs e)
        {
            if (_annotations.Count == 0)
            {
                DarkMessageBox.Show("No annotations to export.", "Export",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var dlg = new SaveFileDialog
            {
                Filter = "XFDF Files|*.xfdf|XML Files|*.xml",
                FileName = Path.GetFileNameWithoutExtension(_currentPdfPath ?? "annotations") + ".xfdf"
            };
            if (dlg.ShowDialog() == true)
            {
                // The message reports the count the exporter returns, not _annotations.Count.
                int written = ExportAnnotationsAsXfdf(dlg.FileName);
                DarkMessageBox.Show($"Exported {written} annotations to:\n{dlg.FileName}", "Export Complete",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
