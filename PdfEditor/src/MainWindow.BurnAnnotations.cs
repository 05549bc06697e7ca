/*
 * Flattens the window's annotation list into a PdfSharpCore document by drawing each annotation
 * onto its page, after first handing the list to CommentService and appending a summary to a log
 * file in the temp folder. Annotations are grouped by page index, and those outside the document's
 * page range are counted in the log but not drawn. On each page, highlights are filled in one
 * XGraphics pass and all other annotations go through a second pass, so highlights end up beneath
 * the rest. Positions are fractions of the page's width and height in points. They come from
 * PageX/PageY/PageW/PageH when HasPageCoords is set, and from the normalized start and end points
 * otherwise. For box-like types the code first rereads the live canvas element's position and size
 * through GetPageRectInCanvas, directly or via SetPageRelativeCoords, so AnnotationCanvas layout
 * feeds the burned result.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using PdfEditor.Dialogs;
using PdfEditor.Engine;
using PdfEditor.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System.Net.Http;
using System.Text.Json;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Rendering.Skia;
using SkiaSharp;
using PDFiumSharp;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
    /// <summary>
    /// The scale a zoom gave an element as a ScaleTransform (RepositionAnnotationsAfterZoom),
    /// which ActualWidth and ActualHeight leave out; 1 when it has none.
    /// </summary>
    private static double ZoomScaleOf(System.Windows.FrameworkElement fe) =>
        fe.RenderTransform is ScaleTransform st ? st.ScaleX : 1;

    /// <summary>
    /// Burn annotations into the document by drawing them directly onto PDF pages.
    /// This approach ensures accurate positioning and rotation handling.
    /// </summary>
    private void BurnAnnotationsIntoDocument(PdfSharpCore.Pdf.PdfDocument doc)
    {
        // Write comment annotations to the PDF comments stream for persistence
        try
        {
            // This runs before the empty-list check, so comments are handed over even when there
            // is nothing to burn. Any exception is swallowed so that a comment-store failure never
            // stops the visual burn below.
            new PdfEditor.Engine.CommentService().WriteComments(doc, _annotations);
        }
        catch (Exception) { /* ignore comment write errors */ }

        // Burn visual annotations into page graphics
        if (_annotations.Count == 0)
            return;

        // ALWAYS force canvas layout before iterating — guarantees positions are current.
        // Critically important for datestamp/checkbox/text FormattedText positioning.
        try { AnnotationCanvas?.UpdateLayout(); } catch { }

        // ── DIAGNOSTIC LOG: always proves whether burn was reached ──
        string auditPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eagle_pdf_burn_audit.log");
        // UTF-8 with the byte-order-mark flag set, shared by every append to the audit log below.
        var auditEncoding = new UTF8Encoding(true);
        try
        {
            // Writes a timestamped header with the annotation count, the page count and a per-type
            // tally. For example, two rectangles and one annotation with a null Type give
            // "rectangle=2, (null)=1". A failed write is ignored so logging can never abort the
            // burn.
            File.AppendAllText(auditPath,
                $"\n=== BURN STARTED {DateTime.Now:yyyy-MM-dd HH:mm:ss} ===\n" +
                $"Total annotations: {_annotations.Count}, doc pages: {doc.Pages.Count}\n" +
                $"Type breakdown: {string.Join(", ", _annotations.GroupBy(a => a.Type ?? "(null)").Select(g => $"{g.Key}={g.Count()}"))}\n",
                auditEncoding);
        }
        catch { }

        // These annotations are dropped by the page filter in the loop below and never drawn. They
        // are only reported in the log.
        int outOfRange = _annotations.Count(a => a.PageIndex < 0 || a.PageIndex >= doc.Pages.Count);
        if (outOfRange > 0)
        {
            try { File.AppendAllText(auditPath, $"WARNING: {outOfRange} annotation(s) had PageIndex outside [0, {doc.Pages.Count})\n", auditEncoding); } catch {}
        }

        // Grouping by page lets each page open at most two XGraphics contexts, one for highlights
        // and one for everything else, instead of one per annotation.
        foreach (var byPage in _annotations.Where(a => a.PageIndex >= 0 && a.PageIndex < doc.Pages.Count).GroupBy(a => a.PageIndex))
        {
            // Every normalized or page-relative fraction below is multiplied by this page's size
            // in points. XGraphics measures from the top-left corner with y growing downward,
            // matching the canvas fractions.
            var pdfPage = doc.Pages[byPage.Key];
            double pdfPageW = pdfPage.Width.Point;
            double pdfPageH = pdfPage.Height.Point;

            // Handle highlights first by drawing a filled rect on the page.
            // When HasPageCoords, use page-relative coords only — no canvas/rotation math.
            var highlights = byPage.Where(a => a.Type == "highlight").ToList();
            // The highlight pass runs first and its graphics context is disposed before the second
            // pass opens its own, so filled highlights come earlier in the page content and later
            // strokes draw over them.
            if (highlights.Count > 0)
            {
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    foreach (var annotation in highlights)
                    {
                        // Yellow is used whenever the annotation's Color is not a SolidColorBrush,
                        // for example a gradient or null.
                        byte hr = 255, hg = 255, hb = 0;
                        if (annotation.Color is System.Windows.Media.SolidColorBrush hBrush)
                        {
                            hr = hBrush.Color.R; hg = hBrush.Color.G; hb = hBrush.Color.B;
                        }

                        double clampedLeft, clampedTop, clampedW, clampedH;
                        // Page-relative coords are already a top-left corner plus a size, so they
                        // only need scaling. For example, PageX 0.1 on a 612-point-wide page gives
                        // a left edge of 61.2.
                        if (annotation.HasPageCoords)
                        {
                            clampedLeft = annotation.PageX * pdfPageW;
                            clampedTop = annotation.PageY * pdfPageH;
                            clampedW = annotation.PageW * pdfPageW;
                            clampedH = annotation.PageH * pdfPageH;
                        }
                        else
                        {
                            // Start and end may have been dragged in any direction, so Min and Abs
                            // turn them into a box. Example on a 600x800 page: start (0.5, 0.2)
                            // and end (0.3, 0.4) give sX 300, eX 180, sY 160 and eY 320, which
                            // yields left 180, top 160, width 120 and height 160.
                            var sX = annotation.NormalizedStartPoint.X * pdfPageW;
                            var sY = annotation.NormalizedStartPoint.Y * pdfPageH;
                            var eX = annotation.NormalizedEndPoint.X * pdfPageW;
                            var eY = annotation.NormalizedEndPoint.Y * pdfPageH;
                            clampedLeft = Math.Min(sX, eX);
                            clampedTop = Math.Min(sY, eY);
                            clampedW = Math.Abs(eX - sX);
                            clampedH = Math.Abs(eY - sY);
                        }
                        // Alpha is fixed at 110 of 255 so the text underneath stays readable. Any
                        // alpha in the brush's own color is ignored.
                        var brush = new XSolidBrush(XColor.FromArgb(110, hr, hg, hb));
                        gfx.DrawRectangle(brush, clampedLeft, clampedTop, clampedW, clampedH);
                    }
                }
            }

            // Non-highlight annotations: stroke them into the PDF graphics.
            var nonHighlights = byPage.Where(a => a.Type != "highlight").ToList();
            
            if (nonHighlights.Count != 0)
            {
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
            {
                // Determine scale factors from canvas/canvas-like coordinates (normalized -> PDF points)
                var canvasPageRect = this.GetPageRectInCanvas(byPage.Key);
                // This ratio of PDF points to the page's on-screen width converts canvas-unit
                // sizes such as stroke thickness into points. A page 612 points wide shown 816
                // units wide gives 0.75. When no page rect is available its width is not positive
                // (Rect.Empty has negative-infinite width), and 0.75 is used instead.
                double scaleXforStroke = canvasPageRect.Width > 0 ? (pdfPageW / canvasPageRect.Width) : 0.75;

                foreach (var annotation in nonHighlights)
                {
                    // Create XPen with proper color and stroke thickness
                    XColor strokeColor = XColors.Red;
                    // Unlike highlights, strokes keep the brush's alpha. Red is used when the
                    // color is not a solid brush.
                    if (annotation.Color is System.Windows.Media.SolidColorBrush sb)
                    {
                        strokeColor = XColor.FromArgb(sb.Color.A, sb.Color.R, sb.Color.G, sb.Color.B);
                    }
                    
                    // The pen is created fresh for each annotation, so the dash style set for
                    // strikethroughs cannot carry over to the next shape. Its width is floored at
                    // 0.1 points. For example, thickness 2 at scale 0.75 gives 1.5.
                    var pen = new XPen(strokeColor, Math.Max(0.1, annotation.StrokeThickness * scaleXforStroke));

                    // Draw based on annotation type using page-relative coords when available
                    var annType = annotation.Type?.ToLower();
                    // Rectangles use the same corner-and-size mapping as highlights but are
                    // stroked with the pen rather than filled.
                    if (annType == "rectangle")
                    {
                        double left, top, rw, rh;
                        if (annotation.HasPageCoords)
                        {
                            left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH;
                            rw = annotation.PageW * pdfPageW; rh = annotation.PageH * pdfPageH;
                        }
                        else
                        {
                            double sx = annotation.NormalizedStartPoint.X * pdfPageW;
                            double sy = annotation.NormalizedStartPoint.Y * pdfPageH;
                            double ex = annotation.NormalizedEndPoint.X * pdfPageW;
                            double ey = annotation.NormalizedEndPoint.Y * pdfPageH;
                            left = Math.Min(sx, ex); top = Math.Min(sy, ey);
                            rw = Math.Abs(ex - sx); rh = Math.Abs(ey - sy);
                        }
                        gfx.DrawRectangle(pen, left, top, rw, rh);
                    }
                    else if (annType == "ellipse")
                    {
                        double left, top, ew, eh;
                        if (annotation.HasPageCoords)
                        {
                            left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH;
                            ew = annotation.PageW * pdfPageW; eh = annotation.PageH * pdfPageH;
                        }
                        else
                        {
                            double sx = annotation.NormalizedStartPoint.X * pdfPageW;
                            double sy = annotation.NormalizedStartPoint.Y * pdfPageH;
                            double ex = annotation.NormalizedEndPoint.X * pdfPageW;
                            double ey = annotation.NormalizedEndPoint.Y * pdfPageH;
                            left = Math.Min(sx, ex); top = Math.Min(sy, ey);
                            ew = Math.Abs(ex - sx); eh = Math.Abs(ey - sy);
                        }
                        // The ellipse is inscribed in the computed bounding box.
                        gfx.DrawEllipse(pen, left, top, ew, eh);
                    }
                    else if (annType == "freehand")
                    {
                                // Freehand strokes use their own pen with a 0.5-point minimum and
                                // round caps and joins. Each segment is drawn as a separate line,
                                // and the rounding hides gaps and spikes where consecutive
                                // segments meet.
                                var freePen = new XPen(strokeColor, Math.Max(0.5, annotation.StrokeThickness * scaleXforStroke));
                                freePen.LineCap = XLineCap.Round;
                                freePen.LineJoin = XLineJoin.Round;
                                // This branch needs at least two raw points and a positive page
                                // box. Otherwise the normalized point list is used, and if neither
                                // qualifies nothing is drawn for this stroke.
                                if (annotation.HasPageCoords && annotation.FreehandPoints != null && annotation.FreehandPoints.Count > 1 && annotation.PageW > 0 && annotation.PageH > 0)
                                {
                                    // Map canvas points into PDF-space using transform computed from page-relative coords
                                    double fMinX = annotation.FreehandPoints.Min(p => p.X);
                                    double fMinY = annotation.FreehandPoints.Min(p => p.Y);
                                    double fMaxX = annotation.FreehandPoints.Max(p => p.X);
                                    double fMaxY = annotation.FreehandPoints.Max(p => p.Y);
                                    double fW = Math.Max(fMaxX - fMinX, 1.0);
                                    double fH = Math.Max(fMaxY - fMinY, 1.0);
                                    double pdfBBx = annotation.PageX * pdfPageW;
                                    double pdfBBy = annotation.PageY * pdfPageH;
                                    double pdfBBw = annotation.PageW * pdfPageW;
                                    double pdfBBh = annotation.PageH * pdfPageH;
                                    // Example: raw x from 100 to 300 (fW 200), PageX 0.2 and PageW
                                    // 0.1 on a 600-point page give pdfBBx 120 and pdfBBw 60. A
                                    // point at x 200 then maps to 120 + 100 / 200 * 60 = 150.
                                    var mapped = annotation.FreehandPoints.Select(p => new XPoint(
                                        pdfBBx + (p.X - fMinX) / fW * pdfBBw,
                                        pdfBBy + (p.Y - fMinY) / fH * pdfBBh)).ToArray();
                                    for (int i = 1; i < mapped.Length; i++)
                                        gfx.DrawLine(freePen, mapped[i - 1], mapped[i]);
                                }
                                else if (annotation.NormalizedFreehandPoints != null && annotation.NormalizedFreehandPoints.Count > 1)
                                {
                                    // Normalized points are already fractions of the page, so they
                                    // only need scaling by the page size.
                                    var freehandPoints = annotation.NormalizedFreehandPoints
                                        .Select(p => new XPoint(p.X * pdfPageW, p.Y * pdfPageH))
                                        .ToArray();
                                    for (int i = 1; i < freehandPoints.Length; i++)
                                        gfx.DrawLine(freePen, freehandPoints[i - 1], freehandPoints[i]);
                                }
                            }
                    else if (annType == "line" || annType == "strikethrough")
                    {
                        // Lines and strikethroughs ignore page-relative coords and use only the
                        // normalized endpoints, keeping their direction.
                        double sx = annotation.NormalizedStartPoint.X * pdfPageW;
                        double sy = annotation.NormalizedStartPoint.Y * pdfPageH;
                        double ex = annotation.NormalizedEndPoint.X * pdfPageW;
                        double ey = annotation.NormalizedEndPoint.Y * pdfPageH;

                        // Strikethrough uses dashed stroke
                        if (annotation.Type == "strikethrough")
                        {
                            pen.DashStyle = XDashStyle.Dash;
                        }

                        gfx.DrawLine(pen, sx, sy, ex, ey);
                    }
                    else if (annType == "arrow")
                    {
                        double sx = annotation.NormalizedStartPoint.X * pdfPageW;
                        double sy = annotation.NormalizedStartPoint.Y * pdfPageH;
                        double ex = annotation.NormalizedEndPoint.X * pdfPageW;
                        double ey = annotation.NormalizedEndPoint.Y * pdfPageH;

                        // Draw the shaft
                        gfx.DrawLine(pen, sx, sy, ex, ey);

                        // Draw the arrowhead
                        double dx = ex - sx;
                        double dy = ey - sy;
                        double len = Math.Sqrt(dx * dx + dy * dy);
                        // Shafts of 1 point or less get no head, which also avoids dividing by a
                        // zero length when start and end coincide.
                        if (len > 1)
                        {
                            // Example: thickness 2 at scale 0.75 gives head max(12, 10) * 0.75 = 9
                            // and width max(8, 6) * 0.75 = 6. A shaft from (0,0) to (100,0) then
                            // gets the triangle (100,0), (91,6), (91,-6).
                            double head = Math.Max(12.0, annotation.StrokeThickness * 5.0) * scaleXforStroke;
                            double width = Math.Max(8.0, annotation.StrokeThickness * 3.0) * scaleXforStroke;
                            double ux = dx / len;
                            double uy = dy / len;
                            double nx = -uy;
                            double ny = ux;

                            var brush = new XSolidBrush(strokeColor);
                            var arrow = new XPoint[]
                            {
                                new XPoint(ex, ey),
                                new XPoint(ex - ux * head + nx * width, ey - uy * head + ny * width),
                                new XPoint(ex - ux * head - nx * width, ey - uy * head - ny * width)
                            };
                            // The head is filled in the stroke color rather than outlined, so it
                            // looks solid at any pen width.
                            gfx.DrawPolygon(brush, arrow, XFillMode.Winding);
                        }
                    }
                    else if (annType == "datestamp" || annType == "checkbox" || annType == "text")
                    {
                        // These types are drawn from their canvas element, so an annotation
                        // without a FrameworkElement is skipped entirely.
                        if (annotation.UIElement is not System.Windows.FrameworkElement visElemInner) continue;
                        double cleft = System.Windows.Controls.Canvas.GetLeft(visElemInner);
                        double ctop = System.Windows.Controls.Canvas.GetTop(visElemInner);
                        // Canvas.GetLeft and GetTop return NaN when the position was never set. In
                        // that case the stored page-relative coords are kept unchanged.
                        if (!double.IsNaN(cleft) && !double.IsNaN(ctop))
                        {
                            // The element's canvas position is only converted when the page rect
                            // is non-empty and has a positive size, which also guards the
                            // divisions below.
                            var pr = GetPageRectInCanvas(annotation.PageIndex);
                            if (pr != System.Windows.Rect.Empty && pr.Width > 0 && pr.Height > 0)
                            {
                                // These assignments overwrite the stored page-relative coords with
                                // the element's current canvas position, so a moved box saves
                                // where it now sits. Example: left 250, page rect X 50 and width
                                // 800 gives PageX 0.25. Size is only refreshed once the element
                                // has a measured size, times the scale a zoom gave it.
                                annotation.PageX = (cleft - pr.X) / pr.Width;
                                annotation.PageY = (ctop - pr.Y) / pr.Height;
                                if (visElemInner.ActualWidth > 0 && visElemInner.ActualHeight > 0)
                                {
                                    double zs = ZoomScaleOf(visElemInner);
                                    annotation.PageW = visElemInner.ActualWidth * zs / pr.Width;
                                    annotation.PageH = visElemInner.ActualHeight * zs / pr.Height;
                                }
                            }
                        }

                        // Try to snapshot the canvas element into the page preserving visuals.
                        // Pass actual pdfPageW/pdfPageH so the transform is written in PDF point space.
                        try { SnapshotElementToPdf(gfx, visElemInner, annotation, pdfPageW, pdfPageH); }
                        catch (Exception)
                        {
                            // As a last resort, skip this complex element rather than drawing wrong visuals
                            continue;
                        }
                    }
                    else if (annType == "emoji")
                    {
                        // Emoji text glyphs aren't reliably captured by XGraphics.DrawString (complex OpenType fallback).
                        // Snapshot the live UI element as a bitmap instead.
                        try
                        {
                            // For emoji the Comment field holds the emoji text itself. An empty
                            // one draws nothing.
                            var emojiText = annotation.Comment ?? "";
                            if (string.IsNullOrEmpty(emojiText)) continue;
                            
                            // A new, detached Emoji.Wpf TextBlock is built here rather than
                            // reusing the canvas element, so placement comes only from the stored
                            // coords below. The font size falls back to 40 when none is set.
                            var emojiEl = new Emoji.Wpf.TextBlock
                            {
                                Text = emojiText,
                                FontSize = annotation.FontSize > 0 ? annotation.FontSize : 40
                            };
                            // Measure within 200x200 and arrange at the desired size, so the
                            // rendered bitmap tracks the text's own extent instead of a fixed box.
                            emojiEl.Measure(new System.Windows.Size(200, 200));
                            emojiEl.Arrange(new System.Windows.Rect(0, 0, emojiEl.DesiredSize.Width, emojiEl.DesiredSize.Height));
                            emojiEl.UpdateLayout();

                            // Each side is at least 1 pixel, so a zero-sized measure still yields
                            // a valid bitmap.
                            int rw = Math.Max((int)Math.Ceiling(emojiEl.ActualWidth), 1);
                            int rh = Math.Max((int)Math.Ceiling(emojiEl.ActualHeight), 1);
                            const double scale = 4.0; // 4x oversample for crisp burn
                            // The pixel count and the DPI are both multiplied by 4, so the bitmap
                            // keeps the same logical size with four times the detail. For example,
                            // a 50x48 element becomes a 200x192-pixel image at 384 DPI.
                            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
                                (int)(rw * scale), (int)(rh * scale),
                                96 * scale, 96 * scale, System.Windows.Media.PixelFormats.Pbgra32);
                            rtb.Render(emojiEl);
                            
                            var pngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            pngEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
                            byte[] pngData;
                            using (var ms = new System.IO.MemoryStream())
                            {
                                pngEncoder.Save(ms);
                                pngData = ms.ToArray();
                            }
                            
                            // The factory builds a new stream over the same PNG bytes each time
                            // PdfSharpCore asks for one, so no stream has to outlive this block.
                            var pdfImg = PdfSharpCore.Drawing.XImage.FromStream(() => new System.IO.MemoryStream(pngData));
                            
                            double left, top, w, h;
                            if (annotation.HasPageCoords)
                            {
                                left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH;
                                w = annotation.PageW * pdfPageW; h = annotation.PageH * pdfPageH;
                            }
                            else
                            {
                                // The width and height are taken before left and top are replaced
                                // by the minimums. Reversing the order would measure from the
                                // already-swapped corner.
                                left = annotation.NormalizedStartPoint.X * pdfPageW;
                                top = annotation.NormalizedStartPoint.Y * pdfPageH;
                                double ex = annotation.NormalizedEndPoint.X * pdfPageW;
                                double ey = annotation.NormalizedEndPoint.Y * pdfPageH;
                                w = Math.Abs(ex - left); h = Math.Abs(ey - top);
                                left = Math.Min(left, ex); top = Math.Min(top, ey);
                            }
                            // A degenerate box falls back to 30 points on that side, so the emoji
                            // still appears.
                            if (w < 1) w = 30;
                            if (h < 1) h = 30;
                            gfx.DrawImage(pdfImg, left, top, w, h);
                        }
                        catch (Exception) { }
                    }
                    else if (annType == "note")
                    {
                        // Like text boxes, notes refresh their page-relative position from the
                        // live element, and their size too once the element has been measured.
                        // Without an element, the stored coords are used as they are.
                        if (annotation.UIElement is System.Windows.FrameworkElement noteElem)
                        {
                            double nL = System.Windows.Controls.Canvas.GetLeft(noteElem);
                            double nT = System.Windows.Controls.Canvas.GetTop(noteElem);
                            if (!double.IsNaN(nL) && !double.IsNaN(nT))
                            {
                                var pr = GetPageRectInCanvas(annotation.PageIndex);
                                if (pr != System.Windows.Rect.Empty && pr.Width > 0 && pr.Height > 0)
                                {
                                    annotation.PageX = (nL - pr.X) / pr.Width;
                                    annotation.PageY = (nT - pr.Y) / pr.Height;
                                    if (noteElem.ActualWidth > 0 && noteElem.ActualHeight > 0)
                                    {
                                        double zs = ZoomScaleOf(noteElem);
                                        annotation.PageW = noteElem.ActualWidth * zs / pr.Width;
                                        annotation.PageH = noteElem.ActualHeight * zs / pr.Height;
                                    }
                                }
                            }
                        }

                                    // For note annotations: always render in PDF-space using page-relative coords.
                                    double left = annotation.PageX * pdfPageW;
                                    double top = annotation.PageY * pdfPageH;
                                    double noteW = annotation.PageW * pdfPageW;
                                    double noteH = annotation.PageH * pdfPageH;

                                    // Notes smaller than 5 points on either side are skipped,
                                    // since the header and text would be unreadable.
                                    if (noteW < 5 || noteH < 5) continue;

                                    // Header renders a small colored square with a pencil glyph
                                    double headerH = noteH * 0.22;
                                    double padding = noteH * 0.03;
                                    double bodyPad = noteH * 0.03;
                                    double sideMargin = noteW * 0.02;
                                    double contentPad = noteW * 0.04;
                                    double headerLabelSize = Math.Max(4, headerH * 0.55);
                                    double bodyFontSize = Math.Max(4, noteH * 0.12);

                                    // Header background
                                    var headerBrush = new XSolidBrush(XColor.FromArgb(255, 0xF5, 0x9E, 0x0B));
                                    // The header is a headerH-by-headerH filled square at the
                                    // note's top-left corner, drawn with no pen, rather than a
                                    // full-width bar.
                                    DrawRoundedRect(gfx, null, headerBrush, left, top, headerH, headerH, sideMargin);

                                    // Header icon: pencil glyph
                                    try
                                    {
                                        var emojiFont = new XFont("Segoe UI", headerH * 0.5, XFontStyle.Bold);
                                        // The glyph is drawn inside its own try, so a font that
                                        // cannot produce it leaves the square blank instead of
                                        // aborting the note.
                                        gfx.DrawString("✎", emojiFont, XBrushes.White, new XRect(left, top, headerH, headerH), XStringFormats.Center);
                                    }
                                    catch { }

                                    // Header label
                                    var labelFont = new XFont("Segoe UI", headerLabelSize, XFontStyle.Bold);
                                    // The label starts to the right of the square, with its
                                    // baseline at 72% of the header height.
                                    gfx.DrawString("Note", labelFont, new XSolidBrush(XColor.FromArgb(255, 0x37, 0x37, 0x37)), left + headerH + contentPad, top + headerH * 0.72);

                                    // Body section (flows in comment with gold tint & scaled padding)
                                    double bodyTop = top + headerH + padding + bodyPad;
                                    double bodyH = noteH - headerH - padding - bodyPad;
                                    if (bodyH < 3) bodyH = 3;

                                    var bodyBrush = new XSolidBrush(XColor.FromArgb(255, 255, 251, 235));
                                    var bodyPen = new XPen(XColor.FromArgb(255, 0xFD, 0xE0, 0x47), 0.5);
                                    DrawRoundedRect(gfx, bodyPen, bodyBrush, left, bodyTop, noteW, bodyH, sideMargin * 2);

                                    // Body text
                                    var rawNoteText = SanitizeForPdf(annotation.Comment) ?? "";
                                    if (string.IsNullOrEmpty(rawNoteText)) continue;

                                    var textFont = new XFont("Segoe UI", bodyFontSize);
                                    var textBrush = new XSolidBrush(XColor.FromArgb(255, 0x3C, 0x3C, 0x3C));
                                    // The text area is inset by contentPad on every side, using
                                    // the width-based pad vertically as well.
                                    var textRect = new XRect(left + contentPad, bodyTop + contentPad, noteW - contentPad * 2, bodyH - contentPad * 2);
                                    gfx.DrawString(rawNoteText, textFont, textBrush, textRect, XStringFormats.TopLeft);
                    }
                    else if (annType == "stamp")
                    {
                        // Update page-relative coords from the live canvas element so the snapshot is accurate.
                        if (annotation.UIElement is System.Windows.FrameworkElement stampElem)
                        {
                            // When the element has not been measured yet, 120 by 40 canvas units
                            // is used, times the scale a zoom gave the stamp.
                            double stl = System.Windows.Controls.Canvas.GetLeft(stampElem),
                                   stt = System.Windows.Controls.Canvas.GetTop(stampElem);
                            // The zoom scale is applied to the measured size, or to the fallback
                            // size, before conversion, because ActualWidth and ActualHeight leave
                            // the zoom's ScaleTransform out.
                            double zs = ZoomScaleOf(stampElem);
                            if (!double.IsNaN(stl) && !double.IsNaN(stt))
                                SetPageRelativeCoords(annotation, stl, stt,
                                    (stampElem.ActualWidth > 0 ? stampElem.ActualWidth : 120) * zs,
                                    (stampElem.ActualHeight > 0 ? stampElem.ActualHeight : 40) * zs,
                                    annotation.PageIndex);
                        }

                        double left, top, bw2, bh2;
                        if (annotation.HasPageCoords) { left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH; bw2 = annotation.PageW * pdfPageW; bh2 = annotation.PageH * pdfPageH; }
                        else { double sx=annotation.NormalizedStartPoint.X*pdfPageW,sy=annotation.NormalizedStartPoint.Y*pdfPageH,ex=annotation.NormalizedEndPoint.X*pdfPageW,ey=annotation.NormalizedEndPoint.Y*pdfPageH; bw2=Math.Abs(ex-sx);bh2=Math.Abs(ey-sy);left=Math.Min(sx,ex);top=Math.Min(sy,ey); }

                        // Stamps smaller than 5 points on either side are skipped.
                        if (bw2 < 5 || bh2 < 5)
                            continue;

                        var centerX = left + bw2 / 2.0;
                        var centerY = top  + bh2 / 2.0;

                        // "STAMP" is used only when SanitizeForPdf returns null.
                        var stampText = SanitizeForPdf(annotation.Comment) ?? "STAMP";

                        XColor stampColor = strokeColor; // same color as the annotation stroke
                        // Unlike the shared pen, this stroke width has no minimum, so a zero
                        // thickness gives a zero-width pen.
                        var stampPen = new XPen(stampColor, annotation.StrokeThickness * scaleXforStroke);

                        // Margins scale with the canvas-to-PDF ratio. Example at scale 0.75 with a
                        // 150x50 box: fontMargin 7.5, textPadV 3.75, innerW 135 and innerH 42.5.
                        // The starting font size is then min(38.25, 21) = 21.
                        double fontMargin = 10 * scaleXforStroke;
                        double textPadV   = 5  * scaleXforStroke;
                        double innerW = bw2 - fontMargin * 2;
                        double innerH = bh2 - textPadV   * 2;

                        // Auto-shrink font until string fits
                        double fontSize = Math.Min(innerH * 0.9, 28 * scaleXforStroke);

                        // Each try measures at the current size and stops as soon as the text
                        // fits. Otherwise the size shrinks by 15%, for at most 10 tries, which
                        // leaves about 20% of the starting size if nothing fits. The 6-point floor
                        // is then applied.
                        for (int attempt = 0; attempt < 10; attempt++)
                        {
                            var tf = new XFont("Consolas", Math.Max(fontSize, 6), XFontStyle.Bold);
                            var sz = gfx.MeasureString(stampText, tf);
                            if (sz.Width <= innerW && sz.Height <= innerH)
                                break;
                            fontSize *= 0.85;
                        }
                        fontSize = Math.Max(fontSize, 6);

                        var stampFont  = new XFont("Consolas", fontSize, XFontStyle.Bold);
                        var stampBrush = new XSolidBrush(stampColor);

                        // Draw at -12° rotation (counterclockwise)
                        var saved = gfx.Save();
                        gfx.RotateAtTransform(-12.0, new XPoint(centerX, centerY));
                        DrawRoundedRect(gfx, stampPen, null, left, top, bw2, bh2, 4 * scaleXforStroke);
                        gfx.DrawString(stampText, stampFont, stampBrush,
                            new XRect(left, top, bw2, bh2), XStringFormats.Center);
                        gfx.Restore(saved);
                    }
                    else if (annType == "image")
                    {
                        // When the image element is not measured, the stored fraction times the
                        // page rect's canvas size is passed, so SetPageRelativeCoords receives
                        // canvas units either way. For example, PageW 0.25 on an 800-unit-wide
                        // page gives 200.
                        if (annotation.UIElement is System.Windows.FrameworkElement imgVis)
                        {
                            double lft = System.Windows.Controls.Canvas.GetLeft(imgVis);
                            double tp = System.Windows.Controls.Canvas.GetTop(imgVis);
                            if (!double.IsNaN(lft) && !double.IsNaN(tp))
                                SetPageRelativeCoords(annotation, lft, tp,
                                    imgVis.ActualWidth > 0 ? imgVis.ActualWidth : (annotation.PageW * GetPageRectInCanvas(annotation.PageIndex).Width),
                                    imgVis.ActualHeight > 0 ? imgVis.ActualHeight : (annotation.PageH * GetPageRectInCanvas(annotation.PageIndex).Height),
                                    annotation.PageIndex);
                        }

                        // For images the Comment field holds a file path. A missing or empty path
                        // skips the image silently.
                        string imgPath = annotation.Comment ?? "";
                        if (string.IsNullOrEmpty(imgPath) || !File.Exists(imgPath)) continue;

                        try
                        {
                            // OnLoad caching reads the whole file during EndInit, so the file is
                            // not held open. Freeze makes the bitmap read-only before it is
                            // encoded.
                            var bmpImg = new System.Windows.Media.Imaging.BitmapImage();
                            bmpImg.BeginInit();
                            bmpImg.UriSource = new Uri(imgPath, UriKind.Absolute);
                            bmpImg.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmpImg.EndInit();
                            bmpImg.Freeze();

                            // The image is re-encoded to PNG whatever its source format, so
                            // PdfSharpCore always receives a single known format.
                            var pngEnc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            pngEnc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmpImg));
                            byte[] pngBytes;
                            using (var ms = new MemoryStream())
                            {
                                pngEnc.Save(ms);
                                pngBytes = ms.ToArray();
                            }

                            var pdfImg = PdfSharpCore.Drawing.XImage.FromStream(() => new MemoryStream(pngBytes));

                            double left, top, w, h;
                            if (annotation.HasPageCoords) { left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH; w = annotation.PageW * pdfPageW; h = annotation.PageH * pdfPageH; }
                            else { double sx=annotation.NormalizedStartPoint.X*pdfPageW,sy=annotation.NormalizedStartPoint.Y*pdfPageH,ex=annotation.NormalizedEndPoint.X*pdfPageW,ey=annotation.NormalizedEndPoint.Y*pdfPageH; w=Math.Abs(ex-sx);h=Math.Abs(ey-sy);left=Math.Min(sx,ex);top=Math.Min(sy,ey); }
                            // A degenerate box falls back to 100 points on that side.
                            if (w < 1) w = 100; if (h < 1) h = 100;
                            gfx.DrawImage(pdfImg, left, top, w, h);
                        }
                        catch (Exception ex2)
                        {
                            // A failing image shows a warning dialog, and the loop then carries on
                            // with the page's remaining annotations.
                            DarkMessageBox.Show("Failed to save image: " + SanitizeErrorMessage(ex2.Message),
                                "Eagle PDF — Image Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else if (annType == "signature")
                    {
                        if (annotation.UIElement is System.Windows.FrameworkElement sigVis)
                        {
                            double lft = System.Windows.Controls.Canvas.GetLeft(sigVis);
                            double tp = System.Windows.Controls.Canvas.GetTop(sigVis);
                            if (!double.IsNaN(lft) && !double.IsNaN(tp))
                                SetPageRelativeCoords(annotation, lft, tp,
                                    sigVis.ActualWidth > 0 ? sigVis.ActualWidth : (annotation.PageW * GetPageRectInCanvas(annotation.PageIndex).Width),
                                    sigVis.ActualHeight > 0 ? sigVis.ActualHeight : (annotation.PageH * GetPageRectInCanvas(annotation.PageIndex).Height),
                                    annotation.PageIndex);
                        }

                        // For signatures the Comment field holds encoded strokes, not a path. An
                        // empty value draws nothing.
                        string sigPath = annotation.Comment ?? "";
                        if (string.IsNullOrEmpty(sigPath)) continue;

                        double left, top, w, h;
                        if (annotation.HasPageCoords) { left = annotation.PageX * pdfPageW; top = annotation.PageY * pdfPageH; w = annotation.PageW * pdfPageW; h = annotation.PageH * pdfPageH; }
                        else { double sx=annotation.NormalizedStartPoint.X*pdfPageW,sy=annotation.NormalizedStartPoint.Y*pdfPageH,ex=annotation.NormalizedEndPoint.X*pdfPageW,ey=annotation.NormalizedEndPoint.Y*pdfPageH; w=Math.Abs(ex-sx);h=Math.Abs(ey-sy);left=Math.Min(sx,ex);top=Math.Min(sy,ey); }

                        // Render vector signature using XGraphics
                        var points = sigPath.Split("||", StringSplitOptions.RemoveEmptyEntries);
                        foreach (var pStr in points)
                        {
                            var parts = pStr.Split('|');
                            // A stroke missing any of the three fields, or whose color does not
                            // parse as three bytes, is skipped whole.
                            if (parts.Length >= 3)
                            {
                                var cParts = parts[0].Split(',');
                                if (cParts.Length >= 3)
                                {
                                    byte r = 0, g = 0, b = 0;
                                    if (byte.TryParse(cParts[0], out r) && byte.TryParse(cParts[1], out g) && byte.TryParse(cParts[2], out b))
                                    {
                                        double thick = 2.0;
                                        double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out thick);

                                        var sigPen = new XPen(XColor.FromArgb(255, r, g, b), thick * scaleXforStroke);
                                        sigPen.LineJoin = XLineJoin.Round;
                                        sigPen.LineCap = XLineCap.Round;

                                        var segments = parts[2].Split(';', StringSplitOptions.RemoveEmptyEntries);
                                        // Consecutive points are joined pairwise. A point that
                                        // fails to parse drops only the two segments that touch
                                        // it.
                                        for (int k = 1; k < segments.Length; k++)
                                        {
                                            var v1 = segments[k-1].Split(',');
                                            var v2 = segments[k].Split(',');
                                            if (v1.Length >= 2 && v2.Length >= 2)
                                            {
                                                if (double.TryParse(v1[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x1) &&
                                                    double.TryParse(v1[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y1) &&
                                                    double.TryParse(v2[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x2) &&
                                                    double.TryParse(v2[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y2))
                                                {
                                                    // Example: box left 100, top 200, w 80, h 40, with
                                                    // points "0,0;0.5,0.5" gives a line from (100,200)
                                                    // to (140,220).
                                                    gfx.DrawLine(sigPen, left + x1 * w, top + y1 * h, left + x2 * w, top + y2 * h);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        }
    }
    }
}
