/*
 * Draws, restores, clears, moves and deletes annotations on AnnotationCanvas. A press on the
 * canvas either places a click-placed annotation through an Add method or creates a preview shape;
 * mouse moves reshape the preview, and the release turns it into an Annotation with page-relative
 * coordinates, appends it to _annotations and hands it to AttachAnnotationInteraction. That method
 * gives each element its own press, drag, release and context-menu handlers, which keep the shape,
 * the stored canvas points and the page fractions in step. _annotations and
 * AnnotationCanvas.Children are kept in step by hand, and elements tagged as engine edit markers
 * live on the canvas but never in the list. The drawing fields (_isAnnotDrawing, _annotDrawStart,
 * _annotDrawPreview, _arrowHeadPreview, _freehandPoints) are shared by the three canvas handlers
 * and hold meaning only between a press and its release.
 */
using PdfEditor.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PdfEditor.Models;
using UglyToad.PdfPig;

namespace PdfEditor
{
    public partial class MainWindow
    {
        #region Clear All Annotations

        private void ClearAnnotations_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list only the message is shown, and the canvas is left as it is even
            // if it still holds children.
            if (_annotations.Count == 0)
            {
                DarkMessageBox.Show("There are no annotations to clear.",
                    "Nothing to Clear",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = DarkMessageBox.Show(
                "Are you sure you want to clear all annotations?\nThis action cannot be undone.",
                "Confirm Clear All",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Any answer other than Yes, including closing the box, leaves both the list and the
            // canvas unchanged.
            if (result != MessageBoxResult.Yes) return;

            _annotations.Clear();
            // Remove all visual elements from canvas (annotations + hit-area lines)
            // Do NOT clear engine edit markers (they are canvas children but not in _annotations)
            for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
            {
                // Only an exact match on this tag string keeps a child; a child with any other
                // tag, or none, is removed.
                if (AnnotationCanvas.Children[i] is FrameworkElement fe && fe.Tag is string tag && tag == "_engine_edit_marker_")
                {
                    continue;
                }
                // RemoveAt shifts the later children down by one, which is why the loop runs from
                // last to first; a forward loop would skip the child after each removal.
                AnnotationCanvas.Children.RemoveAt(i);
            }
        }

        /// <summary>
        /// Restores previously saved annotations back onto the canvas.
        /// </summary>
        private void RestoreAnnotations(List<Annotation> savedAnnotations)
        {
            // Entries are appended exactly as given, with no check for an annotation that is
            // already in _annotations.
            foreach (var annot in savedAnnotations)
            {
                _annotations.Add(annot);


                // An annotation without an element is still put back in the list, but it gets no
                // canvas presence and no handlers.
                if (annot.UIElement != null)
                {
                    // A WPF element can have only one visual parent, so adding an element that is
                    // already a child would throw; the Contains checks here and below prevent
                    // that.
                    if (!AnnotationCanvas.Children.Contains(annot.UIElement))
                    {
                        AnnotationCanvas.Children.Add(annot.UIElement);
                    }

                    // The arrow head and the divider's handles go back with it. A line's old hit
                    // area is not: AttachAnnotationInteraction below gives it a new one.
                    if (annot.ArrowHeadElement != null && !AnnotationCanvas.Children.Contains(annot.ArrowHeadElement))
                        AnnotationCanvas.Children.Add(annot.ArrowHeadElement);
                    // A UIElement array in annot.Tag holds a divider's extra parts; the drag and
                    // delete handlers read the same array.
                    if (annot.Tag is UIElement[] parts)
                        foreach (var part in parts)
                            if (!AnnotationCanvas.Children.Contains(part)) AnnotationCanvas.Children.Add(part);

                    // Drop the old context menu so a fresh one is attached below
                    if (annot.UIElement is FrameworkElement restoredFe)
                    {
                        // AttachAnnotationInteraction builds a menu only when ContextMenu is null,
                        // so clearing it here is what lets a new menu, tied to this annotation, be
                        // attached.
                        restoredFe.ContextMenu = null;
                    }

                    // Restore image annotations with skipDrag = true to prevent auto-enter resize mode
                    bool restoreSkipDrag = annot.Type == "image";
                    // reevaluateTool stays false here, so the tool buttons are not refreshed for
                    // each restored annotation.
                    AttachAnnotationInteraction(annot, skipDrag: restoreSkipDrag);
                }
            }
        }
        /// <summary>
        /// Returns without marking the event handled when no tool is active. Click-placed tools are
        /// done on the press itself, while drag tools create a preview that MouseMove reshapes and
        /// MouseLeftButtonUp turns into an annotation.
        /// </summary>
        private void AnnotCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_currentAnnotationTool == AnnotationTool.None) return;

            // All positions in this file are taken relative to AnnotationCanvas, so stored points
            // are canvas coordinates.
            _annotDrawStart = e.GetPosition(AnnotationCanvas);
            _isAnnotDrawing = true;

            // The Note, Text, Stamp, Divider, Checkbox and BulletList tools place their annotation
            // at the press point and clear _isAnnotDrawing at once, so the mouse is never captured
            // and the move and release handlers return early.
            if (_currentAnnotationTool == AnnotationTool.Note)
            {
                AddNoteAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }
            if (_currentAnnotationTool == AnnotationTool.Text)
            {
                AddTextAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }
            if (_currentAnnotationTool == AnnotationTool.Stamp)
            {
                AddStampAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }
            if (_currentAnnotationTool == AnnotationTool.Divider)
            {
                AddDividerAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }
            if (_currentAnnotationTool == AnnotationTool.Checkbox)
            {
                AddCheckboxAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }
            if (_currentAnnotationTool == AnnotationTool.BulletList)
            {
                AddBulletListAnnotation(_annotDrawStart);
                _isAnnotDrawing = false;
                return;
            }

            if (_currentAnnotationTool == AnnotationTool.Freehand)
            {
                // _freehandPoints is shared from stroke to stroke, so it is cleared first; it then
                // holds the same raw canvas points as the polyline's Points.
                _freehandPoints.Clear();
                _freehandPoints.Add(_annotDrawStart);
                var line = new Polyline
                {
                    Stroke = _selectedBrush,
                    StrokeThickness = _annotStrokeThickness,
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
                line.Points.Add(_annotDrawStart);
                AnnotationCanvas.Children.Add(line);
                _annotDrawPreview = line;
            }
            else if (_currentAnnotationTool == AnnotationTool.Rectangle || _currentAnnotationTool == AnnotationTool.Highlight)
            {
                // Highlight has no stroke and a fill of the selected colour at alpha 45 of 255,
                // about 18% opaque; with a brush that is not a SolidColorBrush its fill is
                // transparent. Rectangle has a stroke and a transparent fill.
                var rect = new Rectangle
                {
                    Stroke = _currentAnnotationTool == AnnotationTool.Highlight ? Brushes.Transparent : _selectedBrush,
                    StrokeThickness = _currentAnnotationTool == AnnotationTool.Highlight ? 0 : _annotStrokeThickness,
                    Fill = _currentAnnotationTool == AnnotationTool.Highlight && _selectedBrush is SolidColorBrush highlightBrush
                        ? new SolidColorBrush(Color.FromArgb(45, highlightBrush.Color.R, highlightBrush.Color.G, highlightBrush.Color.B))
                        : Brushes.Transparent,
                    StrokeDashArray = _currentAnnotationTool == AnnotationTool.Rectangle ? null : null
                };
                // Only the position is set here; MouseMove gives the shape its Width and Height.
                Canvas.SetLeft(rect, _annotDrawStart.X);
                Canvas.SetTop(rect, _annotDrawStart.Y);
                AnnotationCanvas.Children.Add(rect);
                _annotDrawPreview = rect;
            }
            else if (_currentAnnotationTool == AnnotationTool.Ellipse)
            {
                var ellipse = new Ellipse { Stroke = _selectedBrush, StrokeThickness = _annotStrokeThickness, Fill = Brushes.Transparent };
                Canvas.SetLeft(ellipse, _annotDrawStart.X);
                Canvas.SetTop(ellipse, _annotDrawStart.Y);
                AnnotationCanvas.Children.Add(ellipse);
                _annotDrawPreview = ellipse;
            }
            else if (_currentAnnotationTool == AnnotationTool.Line || _currentAnnotationTool == AnnotationTool.Arrow || _currentAnnotationTool == AnnotationTool.Strikethrough)
            {
                // The line starts with zero length at the press point. WPF dash values are
                // multiples of the stroke thickness, so Strikethrough draws 4 thicknesses on and 2
                // off.
                var line = new Line { X1 = _annotDrawStart.X, Y1 = _annotDrawStart.Y, X2 = _annotDrawStart.X, Y2 = _annotDrawStart.Y, Stroke = _selectedBrush, StrokeThickness = _annotStrokeThickness, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
                if (_currentAnnotationTool == AnnotationTool.Strikethrough) line.StrokeDashArray = new DoubleCollection { 4, 2 };
                AnnotationCanvas.Children.Add(line);
                _annotDrawPreview = line;

                // Create arrow head preview for Arrow tool
                if (_currentAnnotationTool == AnnotationTool.Arrow)
                {
                    // The polygon has no points until the first MouseMove calls UpdateArrowHead,
                    // so nothing shows until the pointer moves.
                    var arrowHead = new Polygon
                    {
                        Fill = _selectedBrush,
                        Stroke = _selectedBrush,
                        StrokeThickness = 1,
                        Tag = "arrowhead" // Mark for identification
                    };
                    AnnotationCanvas.Children.Add(arrowHead);
                    _arrowHeadPreview = arrowHead;
                }
            }

            // Capture makes the move and release events reach the canvas even when the pointer
            // leaves it, so a drag that ends outside still finishes the shape.
            AnnotationCanvas.CaptureMouse();
        }

        private void AnnotCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Both checks are needed: click-placed tools clear _isAnnotDrawing, and a press with
            // no preview leaves _annotDrawPreview null.
            if (!_isAnnotDrawing || _annotDrawPreview == null) return;
            var pos = e.GetPosition(AnnotationCanvas);

            if (_currentAnnotationTool == AnnotationTool.Freehand)
            {
                if (_annotDrawPreview is Polyline polyline)
                {
                    // Every move event adds a point to both the stored list and the polyline, so
                    // point density follows the pointer speed and the event rate.
                    _freehandPoints.Add(pos);
                    polyline.Points.Add(pos);
                }
            }
            else
            {
                // The box is built from the start point and the current point, so dragging up or
                // left also works: start (100,50) with pointer (60,80) gives x 60, y 50, w 40, h
                // 30.
                double x = Math.Min(_annotDrawStart.X, pos.X);
                double y = Math.Min(_annotDrawStart.Y, pos.Y);
                double w = Math.Abs(pos.X - _annotDrawStart.X);
                double h = Math.Abs(pos.Y - _annotDrawStart.Y);

                if (_annotDrawPreview is Line lineE)
                {
                    // A line keeps its real end points instead of the box, so its direction is
                    // kept for the arrow head.
                    lineE.X2 = pos.X;
                    lineE.Y2 = pos.Y;

                    // Update arrow head preview
                    if (_currentAnnotationTool == AnnotationTool.Arrow && _arrowHeadPreview != null)
                    {
                        UpdateArrowHead(_arrowHeadPreview, _annotDrawStart, pos, _annotStrokeThickness);
                    }
                }
                else if (_annotDrawPreview is Rectangle rectE)
                {
                    Canvas.SetLeft(rectE, x);
                    Canvas.SetTop(rectE, y);
                    rectE.Width = w;
                    rectE.Height = h;
                }
                else if (_annotDrawPreview is Ellipse ellipseE)
                {
                    Canvas.SetLeft(ellipseE, x);
                    Canvas.SetTop(ellipseE, y);
                    ellipseE.Width = w;
                    ellipseE.Height = h;
                }
            }
        }

        private void AnnotCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drawing when a press started one; a release after a click-placed tool
            // returns here.
            if (!_isAnnotDrawing) return;
            _isAnnotDrawing = false;
            AnnotationCanvas.ReleaseMouseCapture();

            var pos = e.GetPosition(AnnotationCanvas);
            // The mark belongs to the page under the point where it was started, which need not
            // be the topmost page in view.
            int page = PageIndexAt(_annotDrawStart);
            var normalizedStart = NormalizePointToPage(_annotDrawStart, page);
            // Both points are normalised against the start page, so an end point dragged past it
            // falls outside 0–1; on an 800 px tall page, 100 px below its bottom gives y 1.125.
            var normalizedEnd = NormalizePointToPage(pos, page);

            // Type is the lower-case tool name, such as "arrow" or "freehand"; the delete handler
            // compares against "arrow" and RestoreAnnotations against "image".
            var annot = new Annotation
            {
                Type = _currentAnnotationTool.ToString().ToLower(),
                StartPoint = _annotDrawStart,
                EndPoint = pos,
                NormalizedStartPoint = normalizedStart,
                NormalizedEndPoint = normalizedEnd,
                Color = _selectedBrush,
                StrokeThickness = _annotStrokeThickness,
                PageIndex = page,
                UIElement = _annotDrawPreview
            };

            if (_currentAnnotationTool == AnnotationTool.Freehand)
            {
                // The list is copied because _freehandPoints is cleared and reused by the next
                // stroke.
                annot.FreehandPoints = new List<Point>(_freehandPoints);
                annot.NormalizedFreehandPoints = _freehandPoints.Select(p => NormalizePointToPage(p, page)).ToList();
            }

            _annotations.Add(annot);

            // A freehand press and release with no movement holds one point, so it falls to the
            // last branch and uses the start and release points instead.
            if (_currentAnnotationTool == AnnotationTool.Freehand && _freehandPoints.Count > 1)
            {
                // The stroke's box spans all its points: points (10,40), (30,20) and (25,60) give
                // left 10, top 20, width 20, height 40.
                double minX = _freehandPoints.Min(p => p.X);
                double minY = _freehandPoints.Min(p => p.Y);
                double maxX = _freehandPoints.Max(p => p.X);
                double maxY = _freehandPoints.Max(p => p.Y);
                SetPageRelativeCoords(annot, minX, minY, maxX - minX, maxY - minY, page);
            }
            else if (_currentAnnotationTool == AnnotationTool.Line || _currentAnnotationTool == AnnotationTool.Arrow || _currentAnnotationTool == AnnotationTool.Strikethrough)
            {
                // For lines only the box of the two end points is stored here; their direction
                // lives in the normalised start and end points.
                SetPageRelativeCoords(annot, Math.Min(_annotDrawStart.X, pos.X), Math.Min(_annotDrawStart.Y, pos.Y), Math.Abs(pos.X - _annotDrawStart.X), Math.Abs(pos.Y - _annotDrawStart.Y), page);
            }
            else
            {
                SetPageRelativeCoords(annot, Math.Min(_annotDrawStart.X, pos.X), Math.Min(_annotDrawStart.Y, pos.Y), Math.Abs(pos.X - _annotDrawStart.X), Math.Abs(pos.Y - _annotDrawStart.Y), page);
            }

            // Save reference to arrow head element for persistence
            if (_currentAnnotationTool == AnnotationTool.Arrow && _arrowHeadPreview != null)
            {
                // Linking the arrow head to the annotation lets drag, delete and restore handle it
                // together with the line.
                annot.ArrowHeadElement = _arrowHeadPreview;
            }

            // For a line this adds the hit-area line and moves the handlers onto it; clearing the
            // previews after it means the next press starts with no leftover shape.
            AttachAnnotationInteraction(annot);
            MarkDirty();
            _annotDrawPreview = null;
            _arrowHeadPreview = null;
        }

        /// <summary>
        /// Stores an annotation's position AND size as fractions (0-1) of the owning page's
        /// displayed dimensions. Called at creation time so the annotation can be re-mapped
        /// to the correct location when the page scrolls or re-renders.
        /// </summary>
        /// <param name="pageIndex">Vertical page container index</param>
        private void SetPageRelativeCoords(Annotation annot, double canvasLeft, double canvasTop, double elementWidth, double elementHeight, int pageIndex)
        {
            // With page rect (50,1000,600,800), left 200, top 1200, width 150 and height 80 give
            // PageX 0.25, PageY 0.25, PageW 0.25 and PageH 0.1.
            var pageRect = GetPageRectInCanvas(pageIndex);

            if (pageRect == Rect.Empty || pageRect.Width <= 0 || pageRect.Height <= 0)
            {
                // Without a usable page rect all four fractions are zero, the same values as a
                // zero-sized mark at the page's top-left corner.
                annot.PageX = 0; annot.PageY = 0; annot.PageW = 0; annot.PageH = 0;
                return;
            }
            annot.PageX = (canvasLeft - pageRect.X) / pageRect.Width;
            annot.PageY = (canvasTop - pageRect.Y) / pageRect.Height;
            annot.PageW = elementWidth / pageRect.Width;
            annot.PageH = elementHeight / pageRect.Height;
        }

        /// <summary>
        /// Normalizes a canvas point relative to the current page bounds (0.0-1.0).
        /// </summary>
        private Point NormalizePointToPage(Point canvasPoint, int pageIndex)
        {
            // Tries GetPageRectInCanvas first, then the cached entry in _pageRects, then the whole
            // canvas size. Results are not clamped, so points off the page give values below 0 or
            // above 1.
            var pageRect = GetPageRectInCanvas(pageIndex);
            if (pageRect == Rect.Empty || pageRect.Width <= 0 || pageRect.Height <= 0)
            {
                if (pageIndex >= 0 && pageIndex < _pageRects.Count)
                {
                    var rect = _pageRects[pageIndex];
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        return new Point((canvasPoint.X - rect.X) / rect.Width, (canvasPoint.Y - rect.Y) / rect.Height);
                    }
                }
                // A zero canvas size is replaced by 1 to avoid division by zero, and in that case
                // the raw canvas coordinates come back unchanged.
                double w = AnnotationCanvas.ActualWidth > 0 ? AnnotationCanvas.ActualWidth : 1;
                double h = AnnotationCanvas.ActualHeight > 0 ? AnnotationCanvas.ActualHeight : 1;
                return new Point(canvasPoint.X / w, canvasPoint.Y / h);
            }
            return new Point((canvasPoint.X - pageRect.X) / pageRect.Width, (canvasPoint.Y - pageRect.Y) / pageRect.Height);
        }

        /// <summary>
        /// Builds a triangle whose tip is the end point and whose base centre lies headLength back
        /// along the line, with one wing headWidth to each side. From (0,0) to (100,0) at thickness
        /// 2, the head is 12 by 8, giving the points (100,0), (88,8) and (88,-8).
        /// </summary>
        private static void UpdateArrowHead(Polygon arrowHead, Point start, Point end, double thickness)
        {
            double dX = end.X - start.X;
            double dY = end.Y - start.Y;
            // The length is used to make a unit direction vector.
            double length = Math.Sqrt(dX * dX + dY * dY);

            // Under 1 px the existing points are left as they are, which for a fresh preview means
            // it has none yet.
            if (length < 1) return; // Too small to draw arrow head

            // The minimums of 12 and 8 hold up to a thickness of 2.4 and about 2.67; thicker lines
            // scale the head by 5 and by 3.
            double headLength = Math.Max(12, thickness * 5);
            double headWidth = Math.Max(8, thickness * 3);

            double nx = dX / length;
            double ny = dY / length;

            // Perpendicular vector for wings
            double px = -ny;
            double py = nx;

            Point arrowTip = end;
            Point p1 = new Point(end.X - nx * headLength + px * headWidth, end.Y - ny * headLength + py * headWidth);
            Point p2 = new Point(end.X - nx * headLength - px * headWidth, end.Y - ny * headLength - py * headWidth);

            arrowHead.Points.Clear();
            arrowHead.Points.Add(arrowTip);
            arrowHead.Points.Add(p1);
            arrowHead.Points.Add(p2);
        }

        #endregion
        #region Annotation Hit-Testing / Moving / Resizing

        /// <summary>
        /// Makes a newly created annotation element selectable, draggable and deletable.
        /// Handles both Line elements (with hit-area) and Shape elements. reevaluateTool
        /// refreshes the tool buttons once the element is attached.
        /// </summary>
        private void AttachAnnotationInteraction(Annotation annotation, bool skipDrag = false, bool reevaluateTool = false)
        {
            // Without an element there is nothing to attach to, and the tool buttons are not
            // refreshed even when asked.
            if (annotation.UIElement == null) return;

            var el = annotation.UIElement;

            // For Line annotations: insert a wide transparent hit-area so the
            // mouse doesn't have to be pixel-perfect on the thin line itself.
            if (el is System.Windows.Shapes.Line line)
            {
                // The hit line copies the end points as they are now, and the drag handler shifts
                // it along with the line. With thickness 3 it is 15 px wide; with thickness 1 it
                // is 14 px.
                var hitLine = new System.Windows.Shapes.Line
                {
                    X1 = line.X1,
                    Y1 = line.Y1,
                    X2 = line.X2,
                    Y2 = line.Y2,
                    Stroke = System.Windows.Media.Brushes.Transparent,
                    StrokeThickness = Math.Max(line.StrokeThickness, 2) + 12,
                    StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                    StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
                    IsHitTestVisible = true,
                    Cursor = System.Windows.Input.Cursors.SizeAll
                };
                // Z-index one below the visible line; since the line itself is made hit-test
                // invisible, the hit line receives the presses.
                Panel.SetZIndex(hitLine, Panel.GetZIndex(line) - 1);
                AnnotationCanvas.Children.Add(hitLine);

                // Replaces any earlier Tag on the line; the drag and delete handlers find the hit
                // line through this link.
                line.Tag = hitLine; // link hit-area to visual element
                el = hitLine;       // events go to the transparent hit-area
                // A press on the visible line itself passes through to the hit area under it,
                // rather than reaching the canvas and starting a new drawing.
                line.IsHitTestVisible = false;
                annotation.UIElement = line; // keep rendering as the real line
            }

            el.IsHitTestVisible = true;
            var fe = el as FrameworkElement;

            if (fe != null)
            {
                // Only a Cross, Arrow or unset cursor is replaced; any other cursor already on the
                // element is kept.
                if (fe.Cursor == System.Windows.Input.Cursors.Cross || fe.Cursor == null || fe.Cursor == System.Windows.Input.Cursors.Arrow)
                {
                    fe.Cursor = System.Windows.Input.Cursors.SizeAll; // Explicit move cursor
                }

                // These locals are captured by the handlers below, so each attached element has
                // its own drag state.
                bool isDragging = false;
                System.Windows.Point lastMousePos = default;

                // This handler is attached on every call, whatever skipDrag is.
                fe.MouseLeftButtonDown += (s, e) =>
                {
                    // Marked handled so the canvas handler does not also start a new drawing, and
                    // a press selects the annotation (outline and resize handle).
                    e.Handled = true;
                    SelectAnnotation(annotation);
                    // With skipDrag (image annotations), a press selects but never starts a drag.
                    if (skipDrag) return;
                    isDragging = true;
                    lastMousePos = e.GetPosition(AnnotationCanvas);
                    fe.Cursor = System.Windows.Input.Cursors.Hand;
                    ((UIElement)fe).CaptureMouse();
                };

                // With skipDrag no move or release handlers are attached at all, so an image can
                // be selected but never dragged from here.
                if (!skipDrag)
                {
                    // Drag move handler
                    ((UIElement)fe).MouseMove += (s, e) =>
                    {
                        // Capture is also required, so moves after capture has been lost are
                        // ignored even while isDragging is still true.
                        if (!isDragging || !fe.IsMouseCaptured) return;

                        var pos = e.GetPosition(AnnotationCanvas);
                        double dx = pos.X - lastMousePos.X;
                        double dy = pos.Y - lastMousePos.Y;
                        // lastMousePos is updated only when the mark moves, so steps under 0.5 px
                        // on both axes add up until together they move it.
                        if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5) return;
                        lastMousePos = pos;

                        // The branches are checked in this order: the annotation's own Line (with
                        // its hit line and parts), then el as a Line, then a Polyline, and
                        // otherwise an element placed by Canvas.Left and Top.
                        if (annotation.UIElement is System.Windows.Shapes.Line dragLine)
                        {
                            // The end points are shifted directly and StartPoint and EndPoint are
                            // copied from them; the arrow head is rebuilt from the new points
                            // instead of being shifted.
                            dragLine.X1 += dx; dragLine.Y1 += dy;
                            dragLine.X2 += dx; dragLine.Y2 += dy;
                            annotation.StartPoint = new Point(dragLine.X1, dragLine.Y1);
                            annotation.EndPoint   = new Point(dragLine.X2, dragLine.Y2);

                            // sync hit-area
                            if (dragLine.Tag is System.Windows.Shapes.Line hitArea)
                            {
                                hitArea.X1 += dx; hitArea.Y1 += dy;
                                hitArea.X2 += dx; hitArea.Y2 += dy;
                            }

                            // Extra parts (divider handles) move only when there are at least two.
                            // A part with an unset (NaN) Left or Top keeps that axis unchanged.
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

                            if (annotation.ArrowHeadElement is Polygon head)
                                UpdateArrowHead(head, annotation.StartPoint, annotation.EndPoint, annotation.StrokeThickness);
                        }
                        else if (el is System.Windows.Shapes.Line elLine)
                        {
                            elLine.X1 += dx; elLine.Y1 += dy;
                            elLine.X2 += dx; elLine.Y2 += dy;
                            annotation.StartPoint = new Point(elLine.X1, elLine.Y1);
                            annotation.EndPoint   = new Point(elLine.X2, elLine.Y2);

                            if (annotation.ArrowHeadElement is Polygon elHead)
                                UpdateArrowHead(elHead, annotation.StartPoint, annotation.EndPoint, annotation.StrokeThickness);
                        }
                        else if (el is Polyline posPoly)
                        {
                            // Every vertex is shifted into a new point collection that replaces
                            // the old one, and the stored freehand points are shifted the same way
                            // so the two lists stay equal.
                            var moved = new PointCollection();
                            foreach (Point pt in posPoly.Points)
                                moved.Add(new Point(pt.X + dx, pt.Y + dy));
                            posPoly.Points = moved;

                            if (annotation.FreehandPoints != null && annotation.FreehandPoints.Count > 0)
                            {
                                for (int i = 0; i < annotation.FreehandPoints.Count; i++)
                                    annotation.FreehandPoints[i] = new Point(annotation.FreehandPoints[i].X + dx, annotation.FreehandPoints[i].Y + dy);
                            }

                            annotation.StartPoint = new Point(annotation.StartPoint.X + dx, annotation.StartPoint.Y + dy);
                            annotation.EndPoint   = new Point(annotation.EndPoint.X + dx, annotation.EndPoint.Y + dy);
                        }
                        else
                        {
                            // An element with no Canvas.Left or Top falls back to StartPoint.
                            // EndPoint moves by the same delta, so the size implied by the two
                            // points stays the same.
                            double left = Canvas.GetLeft(el);
                            double top  = Canvas.GetTop(el);
                            if (double.IsNaN(left)) left = annotation.StartPoint.X;
                            if (double.IsNaN(top))  top  = annotation.StartPoint.Y;
                            Canvas.SetLeft(el, left + dx);
                            Canvas.SetTop(el, top + dy);
                            annotation.StartPoint = new Point(left + dx, top + dy);
                            annotation.EndPoint   = new Point(annotation.EndPoint.X + dx, annotation.EndPoint.Y + dy);
                        }

                        // Keep the page-relative position in step with the move. PageX and PageY
                        // are fractions of the page size; without a usable page rect they are
                        // left unchanged.
                        var pageRect = GetPageRectInCanvas(annotation.PageIndex);
                        if (pageRect != Rect.Empty && pageRect.Width > 0 && pageRect.Height > 0)
                        {
                            // Only the position fractions change, since a move keeps the size: dx
                            // 30 on a 600 px wide page adds 0.05 to PageX. The normalised points
                            // are updated on release, not here.
                            annotation.PageX += dx / pageRect.Width;
                            annotation.PageY += dy / pageRect.Height;
                        }

                        // Move selection visuals along with the annotation. An unset position
                        // counts as 0 before the delta is added.
                        if (_selectionBorder != null)
                        {
                            double selLeft = Canvas.GetLeft(_selectionBorder);
                            double selTop  = Canvas.GetTop(_selectionBorder);
                            if (double.IsNaN(selLeft)) selLeft = 0;
                            if (double.IsNaN(selTop))  selTop  = 0;
                            Canvas.SetLeft(_selectionBorder, selLeft + dx);
                            Canvas.SetTop(_selectionBorder, selTop + dy);
                        }
                        if (_resizeHandle != null)
                        {
                            double handleLeft = Canvas.GetLeft(_resizeHandle);
                            double handleTop  = Canvas.GetTop(_resizeHandle);
                            if (double.IsNaN(handleLeft)) handleLeft = 0;
                            if (double.IsNaN(handleTop))  handleTop  = 0;
                            Canvas.SetLeft(_resizeHandle, handleLeft + dx);
                            Canvas.SetTop(_resizeHandle, handleTop + dy);
                        }

                        // Every applied step marks the document dirty, not just the final release.
                        MarkDirty();
                        e.Handled = true;
                    };

                    // Handle mouse release
                    ((UIElement)fe).MouseLeftButtonUp += (s, e) =>
                    {
                        // The normalised points are recomputed from the final canvas positions
                        // against the annotation's original PageIndex, so dragging a mark onto
                        // another page does not change the page it belongs to.
                        if (!isDragging) return;
                        isDragging = false;
                        fe.Cursor = System.Windows.Input.Cursors.SizeAll;
                        ((UIElement)fe).ReleaseMouseCapture();

                        annotation.NormalizedStartPoint = NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                        annotation.NormalizedEndPoint   = NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                        if (annotation.FreehandPoints != null && annotation.FreehandPoints.Count > 0)
                        {
                            annotation.NormalizedFreehandPoints = annotation.FreehandPoints
                                .Select(p => NormalizePointToPage(p, annotation.PageIndex))
                                .ToList();
                        }
                        MarkDirty();
                        e.Handled = true;
                    };
                }

                // Right-click context menu
                if (fe.ContextMenu == null)
                {
                    // The first item is disabled and only shows how to move the mark. FindResource
                    // throws if no IconFont resource can be found.
                    var ctx = new ContextMenu();
                    var moveItem = new MenuItem
                    {
                        Header = "Drag to Move",
                        IsEnabled = false,
                        Icon = new TextBlock { Text = "\uE7C2", FontFamily = (FontFamily)FindResource("IconFont"), FontSize = 12 },
                    };
                    ctx.Items.Add(moveItem);
                    ctx.Items.Add(new Separator());
                    var delItem = new MenuItem
                    {
                        Header = "Delete",
                        Icon = new TextBlock { Text = "\uE74D", FontFamily = (FontFamily)FindResource("IconFont"), FontSize = 12 },
                    };
                    // Removes the visible element, then the arrow head for the "arrow" type, the
                    // hit line linked through the line's Tag, and any extra parts, before removing
                    // the entry from _annotations.
                    delItem.Click += (s, ev) =>
                    {
                        AnnotationCanvas.Children.Remove(annotation.UIElement);
                        // Also remove the arrow head preview if attached to this annotation
                        if (annotation.Type == "arrow" && annotation.ArrowHeadElement != null)
                        {
                            AnnotationCanvas.Children.Remove(annotation.ArrowHeadElement);
                        }
                        if (annotation.UIElement is System.Windows.Shapes.Line delLine && delLine.Tag is System.Windows.Shapes.Line delHit)
                            AnnotationCanvas.Children.Remove(delHit);
                        // Extra parts (divider handles) are kept in annotation.Tag.
                        if (annotation.Tag is UIElement[] extraParts)
                        {
                            foreach (var part in extraParts)
                                AnnotationCanvas.Children.Remove(part);
                        }
                        _annotations.Remove(annotation);
                        // Deselecting last stops the selection visuals from referring to a
                        // removed annotation.
                        DeselectAnnotation();
                        MarkDirty();
                    };
                    ctx.Items.Add(delItem);
                    fe.ContextMenu = ctx;
                }
            }

            // Every call in this file leaves reevaluateTool false, so the refresh runs only for
            // callers that pass true.
            if (reevaluateTool) UpdateAnnotToolButtons();
        }
        #endregion
    }
}
