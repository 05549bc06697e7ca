/*
 * Selects one placed annotation on AnnotationCanvas: it draws an outline and, for some types, a
 * bottom-right resize handle, and hooks keys for Delete, Backspace, Ctrl+C and Ctrl+V.
 * SelectAnnotation measures the element's box and builds the overlay. It also wires the handle's
 * drag through closures that call ResizeAnnotationElement and, on release, write the new end
 * point, page-normalized points and page-size ratios back to the Annotation. DeselectAnnotation
 * clears the overlay, the flags and the key hook; SelectAnnotation calls it first, so the fields
 * describe only the latest selection. PasteCopiedAnnotation recreates some types 20px away, and
 * PointNearLine is a segment-distance test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Web.WebView2.Core;
using UglyToad.PdfPig;
using PdfEditor.Models;
using PdfEditor.Dialogs;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace PdfEditor;

public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
{
    // ═══════════════════════════════════════════════════════════════
    //  SELECTION & RESIZE OF ANNOTATIONS
    // ═══════════════════════════════════════════════════════════════

    /// <summary>Single-click an annotation to select it (show blue outline + resize handle).</summary>
    private void SelectAnnotation(Annotation annot)
    {
        // Clearing first removes the old outline and handle from the canvas; otherwise overwriting
        // the fields would leave them behind with nothing able to remove them.
        DeselectAnnotation();
        _selectedAnnotation = annot;
        // The annotation stays recorded as selected, but this return comes before the key handler
        // is hooked, so an element-less selection gets no outline and no shortcuts.
        if (annot.UIElement == null) return;

        // Measure the annotation
        double w, h, left, top;
        var el = annot.UIElement;

        // Lines carry no Canvas position and are measured from their end points; X1=50, X2=10
        // gives left 10 and width 40.
        if (el is System.Windows.Shapes.Line ln)
        {
            left = Math.Min(ln.X1, ln.X2);
            top = Math.Min(ln.Y1, ln.Y2);
            w = Math.Abs(ln.X2 - ln.X1);
            h = Math.Abs(ln.Y2 - ln.Y1);
        }
        else if (el is System.Windows.Shapes.Polyline pl && pl.Points.Count > 0)
        {
            // The Count > 0 check guarantees these extremes are replaced by real point values.
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in pl.Points) { if (p.X < minX) minX = p.X; if (p.Y < minY) minY = p.Y; if (p.X > maxX) maxX = p.X; if (p.Y > maxY) maxY = p.Y; }
            left = minX; top = minY; w = maxX - minX; h = maxY - minY;
        }
        else
        {
            // Canvas.Left/Top read NaN when never set, so they fall back to 0; RenderSize is zero
            // until the element has been laid out.
            left = Canvas.GetLeft(el); top = Canvas.GetTop(el);
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;
            w = el.RenderSize.Width; h = el.RenderSize.Height;
        }

        // Selection border
        _selectionBorder = new Border
        {
            Width = Math.Max(w, 10) + 6,
            Height = Math.Max(h, 10) + 6,
            BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
            BorderThickness = new Thickness(2),
            Background = new SolidColorBrush(Color.FromArgb(20, 59, 130, 246)),
            CornerRadius = new CornerRadius(2),
            IsHitTestVisible = false
        };
        Canvas.SetLeft(_selectionBorder, left - 3);
        Canvas.SetTop(_selectionBorder, top - 3);
        // 9998 keeps the outline above annotations such as the 4000 datestamp and just below the
        // handle at 9999. Its IsHitTestVisible false lets clicks reach the annotation under it.
        Panel.SetZIndex(_selectionBorder, 9998);
        AnnotationCanvas.Children.Add(_selectionBorder);

        // Resize handle at bottom-right. Lines, arrows and strikethroughs are placed by their end
        // points and get none.
        bool canResize = !(annot.Type == "line" || annot.Type == "arrow" || annot.Type == "strikethrough" ||
                         annot.Type == "image" || annot.Type == "signature" ||
                         annot.Type == "text" || annot.Type == "note" || annot.Type == "datestamp");
        // Only types missing from the list get a handle. The comparison is case-sensitive, unlike
        // the lowercased switch in PasteCopiedAnnotation.
        if (canResize)
        {
            double handleSize = 12;
            _resizeHandle = new Border
            {
                Width = handleSize, Height = handleSize,
                Background = new SolidColorBrush(Color.FromRgb(59,130,246)),
                BorderBrush = Brushes.White, BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(2),
                Cursor = Cursors.SizeNWSE,
                IsHitTestVisible = true
            };
            // The handle is centred on the bottom-right corner: left 100 and width 80 put it at
            // 174, half of its 12px past the edge.
            Canvas.SetLeft(_resizeHandle, left + w - handleSize / 2);
            Canvas.SetTop(_resizeHandle, top + h - handleSize / 2);
            Panel.SetZIndex(_resizeHandle, 9999);
            AnnotationCanvas.Children.Add(_resizeHandle);

            // These locals are shared by the three handler closures. The captured w and h are also
            // rewritten on every move, so a later drag starts from the resized size.
            Point resizeDragStart = default;
            double origW = w, origH = h;

            _resizeHandle.PreviewMouseLeftButtonDown += (s, ev) =>
            {
                // Marking the press handled keeps later handlers from treating it as a click on
                // the canvas or the annotation.
                ev.Handled = true;
                _isResizingAnnotation = true;
                resizeDragStart = ev.GetPosition(AnnotationCanvas);
                // Each drag measures from the size the annotation had when the drag began.
                origW = w; origH = h;
                // Capture keeps move and up events coming to the small handle after the pointer
                // leaves it.
                _resizeHandle.CaptureMouse();
            };
            _resizeHandle.PreviewMouseMove += (s, ev) =>
            {
                if (!_isResizingAnnotation || !_resizeHandle.IsMouseCaptured) return;
                ev.Handled = true;
                var cur = ev.GetPosition(AnnotationCanvas);
                double dx = cur.X - resizeDragStart.X;
                double dy = cur.Y - resizeDragStart.Y;
                // The 3px dead zone is measured from the drag start, so tiny jitter right after
                // the press does not resize anything.
                if (Math.Abs(dx) < 3 && Math.Abs(dy) < 3) return;
                // The size is floored at 20 by 10: origW 80 with dx -70 gives 20, not 10.
                double newW = Math.Max(20, origW + dx);
                double newH = Math.Max(10, origH + dy);
                ResizeAnnotationElement(annot, newW, newH);
                w = newW; h = newH;
                if (_selectionBorder != null) { _selectionBorder.Width = newW + 6; _selectionBorder.Height = newH + 6; }
                // Lines and polylines have no Canvas position, so the selection-time left and top
                // are used to keep the handle on the new corner.
                double curLeft = Canvas.GetLeft(annot.UIElement); double curTop = Canvas.GetTop(annot.UIElement);
                if (double.IsNaN(curLeft)) curLeft = left; if (double.IsNaN(curTop)) curTop = top;
                Canvas.SetLeft(_resizeHandle, curLeft + newW - handleSize / 2);
                Canvas.SetTop(_resizeHandle, curTop + newH - handleSize / 2);
            };
            _resizeHandle.PreviewMouseLeftButtonUp += (s, ev) =>
            {
                if (_isResizingAnnotation)
                {
                    _isResizingAnnotation = false;
                    // The end of a resize is the only point at which the model is updated; moves
                    // change just the visuals.
                    _resizeHandle.ReleaseMouseCapture();
                    // Update EndPoint and re-normalize to page-relative coords so the
                    // resized size is correctly preserved when the user switches pages.
                    if (annot.UIElement is FrameworkElement fe)
                    {
                        // The box falls back to StartPoint when the element has no Canvas
                        // position.
                        double resL = Canvas.GetLeft(fe), resT = Canvas.GetTop(fe);
                        if (double.IsNaN(resL)) resL = annot.StartPoint.X;
                        if (double.IsNaN(resT)) resT = annot.StartPoint.Y;
                        // The laid-out size is preferred, and the explicit Width or Height is used
                        // only when RenderSize is still zero.
                        double resW = fe.RenderSize.Width > 0 ? fe.RenderSize.Width : fe.Width;
                        double resH = fe.RenderSize.Height > 0 ? fe.RenderSize.Height : fe.Height;
                        // A freehand stroke has no Canvas position, and its RenderSize runs from
                        // the canvas origin, so its box is measured from its own points.
                        if (fe is System.Windows.Shapes.Polyline resPl && resPl.Points.Count > 0)
                        {
                            resL = resPl.Points.Min(p => p.X); resT = resPl.Points.Min(p => p.Y);
                            resW = resPl.Points.Max(p => p.X) - resL; resH = resPl.Points.Max(p => p.Y) - resT;
                        }
                        // StartPoint is left unchanged because resizing keeps the top-left fixed;
                        // only the far corner moves.
                        annot.EndPoint = new Point(resL + resW, resT + resH);
                        // Normalized copies are recomputed from the pixel points so the
                        // page-relative record matches the new size.
                        annot.NormalizedStartPoint = NormalizePointToPage(annot.StartPoint, annot.PageIndex);
                        annot.NormalizedEndPoint   = NormalizePointToPage(annot.EndPoint,   annot.PageIndex);
                        if (annot.FreehandPoints != null)
                            annot.NormalizedFreehandPoints = annot.FreehandPoints.Select(p => NormalizePointToPage(p, annot.PageIndex)).ToList();
                        // Store new size ratio so re-render uses new dimensions
                        var resCR = GetPageRectInCanvas(annot.PageIndex);
                        // This guard avoids dividing by a zero or empty page rect. PageW and PageH
                        // are fractions of the page, so a 120px width on a 600px page stores 0.2.
                        if (resCR != Rect.Empty && resCR.Width > 0 && resCR.Height > 0)
                        {
                            annot.PageW = resW / resCR.Width;
                            annot.PageH = resH / resCR.Height;
                        }
                    }
                }
            };
        }

        // Keyboard: Delete to remove, Ctrl+C to copy, Ctrl+V to paste
        PreviewKeyDown -= SelectAnnot_KeyDown;
        // Removing before adding keeps repeated selections from stacking duplicate handlers;
        // removing a handler that is not attached does nothing.
        PreviewKeyDown += SelectAnnot_KeyDown;
    }

    /// <summary>
    /// Resets every piece of selection state, including the drag flag, so a later click does not
    /// resume a half-finished drag or resize.
    /// </summary>
    private void DeselectAnnotation()
    {
        if (_selectionBorder != null) { AnnotationCanvas.Children.Remove(_selectionBorder); _selectionBorder = null; }
        if (_resizeHandle != null) { AnnotationCanvas.Children.Remove(_resizeHandle); _resizeHandle = null; }
        _isResizingAnnotation = false;
        _selectedAnnotation = null;
        _isDraggingAnnotation = false;
        // Without the selection, the shortcut handler is detached, so Delete and the copy keys
        // only act while something is selected.
        PreviewKeyDown -= SelectAnnot_KeyDown;
    }

    /// <summary>Resize the visual element of an annotation.</summary>
    private void ResizeAnnotationElement(Annotation annot, double newW, double newH)
    {
        // Dispatches on the element's concrete type. Shapes get exact sizes, while text-bearing
        // elements turn the requested height into a font size.
        if (annot.UIElement == null) return;
        var el = annot.UIElement;

        // Rectangles and ellipses take the size directly, with no extra minimum beyond the
        // caller's 20 by 10 floor.
        if (el is Rectangle rect) { rect.Width = newW; rect.Height = newH; }
        else if (el is Ellipse ellipse) { ellipse.Width = newW; ellipse.Height = newH; }
        else if (el is System.Windows.Shapes.Polyline pl)
        {
            // For cross/tick: scale all points proportionally
            if (pl.Points.Count >= 2)
            {
                // Compute bounding box of current points
                double minX = double.MaxValue, minY = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue;
                foreach (var p in pl.Points) { if (p.X < minX) minX = p.X; if (p.Y < minY) minY = p.Y; if (p.X > maxX) maxX = p.X; if (p.Y > maxY) maxY = p.Y; }
                // Points are scaled about the box's min corner, which keeps the top-left in place.
                // For (10,10) and (30,50), curW is 20, and newW 40 gives scaleX 2, moving 30 to
                // 50.
                double curW = maxX - minX, curH = maxY - minY;
                // A box under 1px in either direction, such as a flat horizontal stroke, is
                // skipped, since its scale factor would blow up.
                if (curW >= 1 && curH >= 1)
                {
                    double scaleX = newW / curW, scaleY = newH / curH;
                    var newPts = new System.Windows.Media.PointCollection();
                    foreach (var p in pl.Points)
                        newPts.Add(new Point(minX + (p.X - minX) * scaleX, minY + (p.Y - minY) * scaleY));
                    pl.Points = newPts;
                    // Also update annot.FreehandPoints so re-render after page switch keeps new size
                    if (annot.FreehandPoints != null)
                    {
                        // FreehandPoints are scaled with the same origin and factors so a
                        // re-render rebuilds the resized shape.
                        for (int i = 0; i < annot.FreehandPoints.Count; i++)
                        {
                            var pt = annot.FreehandPoints[i];
                            annot.FreehandPoints[i] = new Point(minX + (pt.X - minX) * scaleX, minY + (pt.Y - minY) * scaleY);
                        }
                    }
                }
            }
        }
        else if (el is TextBlock tb) { tb.MaxWidth = Math.Max(newW, 20); tb.FontSize = Math.Max(newH * 0.7, 8); annot.FontSize = tb.FontSize; }
        else if (el is Border border)
        {
            // Boxed text uses 0.55 of the new height as its font size, at least 8, so a 40px-tall
            // box gets 22pt text.
            border.Width = Math.Max(newW, 20); border.Height = Math.Max(newH, 10);
            if (border.Child is TextBlock btb) { double fs = Math.Max(newH * 0.55, 8); btb.FontSize = fs; annot.FontSize = fs; }
            else if (border.Child is StackPanel ctbSp)
            {
                // ComboTextBlock: scale all text in the stack
                double fs = Math.Max(newH * 0.5, 8);
                // Estimate number of chars for width-based FS
                double fsW = newW / 8.0;
                // The font takes the smaller of the height-based and width-based sizes, never
                // under 8. newW 160 and newH 60 give min(30, 20) = 20.
                fs = Math.Max(Math.Min(fs, fsW), 8);
                foreach (var child in ctbSp.Children)
                {
                    if (child is TextBlock ctb) ctb.FontSize = fs;
                    else if (child is StackPanel ulSp)
                        foreach (var ul in ulSp.Children)
                            if (ul is TextBlock ultb) ultb.FontSize = fs;
                }
                annot.FontSize = fs;
            }
        }
        else if (el is StackPanel sp)
        {
            // Checkbox StackPanel or ComboTextBlock StackPanel
            double fs = Math.Max(newH * 0.6, 8);
            // Font is 0.6 of the height; a TextBox child is also widened to the new width minus
            // 20, but never under 30.
            foreach (var child in sp.Children)
            {
                if (child is TextBlock tb2) tb2.FontSize = fs;
                else if (child is TextBox famTb) { famTb.FontSize = fs; famTb.Width = Math.Max(newW - 20, 30); }
            }
            annot.FontSize = fs;
        }
    }

    /// <summary>
    /// Bound only while something is selected, though the paste branch also works after the copied
    /// annotation was deselected.
    /// </summary>
    private void SelectAnnot_KeyDown(object sender, KeyEventArgs e)
    {
        // Keys typed into a text box (a note's text, the search box, the AI box) stay with it.
        if (Keyboard.FocusedElement is System.Windows.Controls.Primitives.TextBoxBase) return;
        // Ctrl+C = copy selected annotation
        if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && _selectedAnnotation != null)
        {
            // The reference is stored, not a snapshot, so paste reads the annotation's fields as
            // they are at paste time.
            _copiedAnnotation = _selectedAnnotation;
            e.Handled = true;
            return;
        }
        // Ctrl+V = paste copied annotation with slight offset
        if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && _copiedAnnotation != null)
        {
            PasteCopiedAnnotation();
            e.Handled = true;
            return;
        }

        // Deletion needs a live selection; the copy and paste branches above have already returned
        // when they apply.
        if (_selectedAnnotation == null) return;
        if (e.Key == Key.Delete || e.Key == Key.Back)
        {
            // Companion visuals are taken off the canvas before the main element, so no arrow
            // heads or polygon sides are left behind.
            if (_selectedAnnotation.UIElement != null)
            {
                // Remove the Line sub-element from AnnotationCanvas (before removing UIElement)
                if (_selectedAnnotation.UIElement is System.Windows.Shapes.Line ln)
                {
                    // A companion line may be stored in the Tag
                    if (ln.Tag is System.Windows.Shapes.Line tagIsLine)
                        AnnotationCanvas.Children.Remove(tagIsLine);
                }
                if (_selectedAnnotation.ArrowHeadElement != null)
                    AnnotationCanvas.Children.Remove(_selectedAnnotation.ArrowHeadElement);
                // Remove extra child elements stored as array in Tag (arrow head, polygon sides)
                if (_selectedAnnotation.Tag is UIElement[] extras)
                    foreach (var child in extras) AnnotationCanvas.Children.Remove(child);
                AnnotationCanvas.Children.Remove(_selectedAnnotation.UIElement);
            }
            // The model is updated and marked dirty before DeselectAnnotation clears the selection
            // and unhooks this handler.
            _annotations.Remove(_selectedAnnotation);
            MarkDirty();
            DeselectAnnotation();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Paste a copied annotation with a 20px offset from its original position.
    /// </summary>
    private void PasteCopiedAnnotation()
    {
        if (_copiedAnnotation == null) return;

        var src = _copiedAnnotation;
        // Each paste offsets from the source's own StartPoint, so pasting twice stacks both copies
        // at the same spot.
        double offsetX = 20, offsetY = 20;

        // Type is lowercased, so the case does not matter here; a null Type falls through to the
        // default message.
        switch (src.Type?.ToLower())
        {
            case "text":
                {
                    var txt = src.Comment ?? "";
                    var color = src.Color ?? Brushes.Red;
                    // A font size of 0 or below falls back to 14, and a missing colour falls back
                    // to red.
                    double fs = src.FontSize > 0 ? src.FontSize : 14;
                    string fontFam = src.FontFamilyName ?? "Segoe UI";
                    CreateInteractiveTextAnnotation(txt, new Point(src.StartPoint.X + offsetX, src.StartPoint.Y + offsetY),
                        color, fs, fontFam, src.IsBold, src.IsItalic);
                    break;
                }
            case "datestamp":
                {
                    var dateText = src.Comment ?? "";
                    var color = src.Color ?? Brushes.Red;
                    double fs = src.FontSize > 0 ? src.FontSize : 14;
                    var pt = new Point(src.StartPoint.X + offsetX, src.StartPoint.Y + offsetY);
                    // A SolidColorBrush colour is copied into a new brush; any other brush kind
                    // becomes blue text.
                    var datePill = new TextBlock { Text = dateText, FontSize = fs, FontWeight = FontWeights.Medium,
                        Foreground = color is System.Windows.Media.SolidColorBrush scb ? new System.Windows.Media.SolidColorBrush(scb.Color) : Brushes.Blue,
                        FontFamily = new FontFamily("Segoe UI") };
                    var dateBorder = new Border
                    {
                        Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(15, 37, 99, 235)),
                        BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(37, 99, 235)),
                        BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(10, 4, 10, 4), Child = datePill
                    };
                    Canvas.SetLeft(dateBorder, pt.X); Canvas.SetTop(dateBorder, pt.Y);
                    Panel.SetZIndex(dateBorder, 4000);
                    AnnotationCanvas.Children.Add(dateBorder);
                    // Pasted datestamps get a fixed 160 by 26 box no matter how large the source
                    // was.
                    var newAnnot = new Annotation
                    {
                        Type = "datestamp", StartPoint = pt,
                        EndPoint = new Point(pt.X + 160, pt.Y + 26),
                        NormalizedStartPoint = NormalizePointToPage(pt, _currentPageIndex),
                        NormalizedEndPoint = NormalizePointToPage(new Point(pt.X + 160, pt.Y + 26), _currentPageIndex),
                        PageIndex = _currentPageIndex, UIElement = dateBorder,
                        Comment = dateText, Color = src.Color ?? Brushes.Black, FontSize = fs
                    };
                    _annotations.Add(newAnnot);
                    // The same fixed box is recorded as the page-relative size for later
                    // re-renders.
                    SetPageRelativeCoords(newAnnot, pt.X, pt.Y, 160, 26, _currentPageIndex);
                    AttachAnnotationInteraction(newAnnot, false);
                    // The pasted datestamp becomes the new selection, which removes the source's
                    // outline.
                    SelectAnnotation(newAnnot);
                    break;
                }
            case "stamp":
                {
                    var stampPt = new Point(src.StartPoint.X + offsetX, src.StartPoint.Y + offsetY);
                    // Stamps are placed from a point 60 right and 25 down of the offset start, not
                    // from the offset start itself.
                    AddStampAnnotation(new Point(stampPt.X + 60, stampPt.Y + 25));
                    break;
                }
            case "checkbox":
                // Checkbox and note pastes add an extra nudge (10 and 16px) to the offset before
                // calling their creators.
                AddCheckboxAnnotation(new Point(src.StartPoint.X + offsetX + 10, src.StartPoint.Y + offsetY + 10));
                break;
            case "emoji":
                // Place the same emoji again
                var emojiStr = src.Comment ?? "";
                // Emoji placement takes no point here, so the copy's position does not come from
                // the source.
                if (!string.IsNullOrEmpty(emojiStr))
                    PlaceEmojiAnnotation(emojiStr);
                break;
            case "note":
                AddNoteAnnotation(new Point(src.StartPoint.X + offsetX + 16, src.StartPoint.Y + offsetY + 16));
                break;
            default:
                // Any other type, including line and arrow, only shows this message and creates
                // nothing.
                PdfEditor.Dialogs.DarkMessageBox.Show(
                    "This annotation type can be copied by drawing a new one.\n\nCopyable types: Text, Date, Stamp, Checkbox, Emoji, Note, Bullet",
                    "Copy Not Available", MessageBoxButton.OK, MessageBoxImage.Information, null);
                break;
        }
        // Runs in every branch, including the default one where nothing was added.
        MarkDirty();
    }

    /// <summary>True when the point lies within the tolerance of the segment from a to b.</summary>
    private static bool PointNearLine(Point p, Point a, Point b, double tolerance)
    {
        // The point is projected onto the segment and the projection parameter t is clamped to
        // 0..1. For a(0,0), b(10,0) and p(15,2), t goes from 1.5 to 1, the closest point is (10,0)
        // and the distance is about 5.39.
        double dx = b.X - a.X;
        double dy = b.Y - a.Y;
        double lengthSquared = dx * dx + dy * dy;
        // Segments shorter than 1px are treated as a single point, which avoids dividing by a
        // near-zero length.
        if (lengthSquared < 1) return (p - a).Length < tolerance;
        double t = Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared, 0, 1);
        var closest = new Point(a.X + t * dx, a.Y + t * dy);
        return (p - closest).Length < tolerance;
    }
}
