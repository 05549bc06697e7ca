/*
 * Places image annotations and line-endpoint handles on AnnotationCanvas. CreateDraggableImage
 * loads a picture into a Grid that holds a hover border and a resize handle. It moves or resizes
 * that Grid through window-wide drag and resize flags. It records an Annotation in _annotations,
 * and the Annotation's bounds are re-synced only at creation and on mouse-up. LineEndpointHandles
 * keeps the parts of a line annotation together and moves the line's X1 or X2 while a handle holds
 * mouse capture. It re-normalizes the annotation's points to the page when the handle is released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PdfEditor.Models;

namespace PdfEditor
{
    /// <summary>
    /// Standalone and click-panel helper widgets extracted from DrawAnnotation.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Draggable image for insertion.
        /// </summary>
        private void CreateDraggableImage(string filePath, Point position, double width = 100, double height = 100)
        {
            // Any exception thrown while building the image ends in a message box, and nothing is
            // added to the canvas or to _annotations.
            try
            {
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                // filePath must be absolute; a relative path makes the Uri constructor throw, and
                // the catch reports that.
                bitmap.UriSource = new Uri(filePath, UriKind.Absolute);
                // The bitmap is decoded at the initial width, keeping its aspect ratio, with
                // fractions truncated (100.7 becomes 100). Later resizes scale this decoded
                // bitmap, not the file.
                bitmap.DecodePixelWidth = (int)width;
                bitmap.EndInit();

                // The Image gets the requested box, and Uniform stretch keeps the picture's aspect
                // ratio inside it, leaving empty bands when the box's ratio differs.
                var image = new System.Windows.Controls.Image
                {
                    Source = bitmap,
                    Width = width,
                    Height = height,
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    RenderTransformOrigin = new Point(0.5, 0.5)
                };

                // Selection border + resize handle
                var selBorder = new Border
                {
                    Width = width + 6,
                    Height = height + 6,
                    BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                    BorderThickness = new Thickness(1.5),
                    Background = Brushes.Transparent,
                    IsHitTestVisible = false,
                    Visibility = Visibility.Collapsed
                };
                // The handle's own MouseLeftButtonDown marks the event Handled, so the container's
                // drag handler never also starts for a click on the handle.
                var resizeHandle = new Border
                {
                    Width = 14, Height = 14,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Background = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                    Visibility = Visibility.Collapsed,
                    Cursor = Cursors.SizeNWSE
                };

                // The container is 6 larger than the image, and the Grid centres the image, so the
                // border clears it by 3 on each side; for example, 100×100 gives a 106×106
                // container.
                var container = new Grid { Width = width + 6, Height = height + 6 };
                // Child order sets stacking: the border sits behind, the image is in the middle
                // and the handle is on top, so the handle receives clicks.
                container.Children.Add(selBorder);
                container.Children.Add(image);
                container.Children.Add(resizeHandle);
                Canvas.SetLeft(container, position.X);
                Canvas.SetTop(container, position.Y);
                Panel.SetZIndex(container, 2);

                // The annotation is tied to the page shown when the image is inserted; that index
                // is also used for every later normalization.
                var annotation = new Annotation
                {
                    ElementType = AnnotationType.Image,
                    FilePath = filePath,
                    PageIndex = _currentPageIndex
                };

                // These locals are captured by the handlers below, so each inserted image keeps
                // its own drag origin.
                Point dragStart = new Point();
                double origLeft = 0, origTop = 0;

                // Syncs the annotation's view and page coordinates with the container.
                void UpdateAnnotationBounds()
                {
                    // The annotation rectangle is the container's, which includes the 3-pixel
                    // margin; for example, left 50, top 40 and a 106×106 container give StartPoint
                    // (50,40) and EndPoint (156,146).
                    double left = Canvas.GetLeft(container);
                    double top = Canvas.GetTop(container);
                    // An explicit Width wins, and ActualWidth is only a fallback when Width is
                    // unset or zero.
                    double w = container.Width > 0 ? container.Width : container.ActualWidth;
                    double h = container.Height > 0 ? container.Height : container.ActualHeight;
                    annotation.StartPoint = new Point(left, top);
                    annotation.EndPoint = new Point(left + w, top + h);
                    annotation.NormalizedStartPoint = NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                    annotation.NormalizedEndPoint = NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                    SetPageRelativeCoords(annotation, left, top, w, h, annotation.PageIndex);
                }

                // Hover show/hide
                container.MouseEnter += (s, e) => {
                    selBorder.Visibility = Visibility.Visible;
                    resizeHandle.Visibility = Visibility.Visible;
                };
                // The flags are shared by every image, so the border stays visible while any drag
                // or resize is in progress, even when the pointer slips off this container.
                container.MouseLeave += (s, e) => {
                    if (!_imgIsDragging && !_imgIsResizing) {
                        selBorder.Visibility = Visibility.Collapsed;
                        resizeHandle.Visibility = Visibility.Collapsed;
                    }
                };

                // Drag handlers
                container.MouseLeftButtonDown += (s, me) => {
                    // The pointer and the container position are recorded in canvas coordinates,
                    // and capture keeps MouseMove arriving even when the pointer leaves the
                    // container.
                    _imgIsDragging = true;
                    dragStart = me.GetPosition(AnnotationCanvas);
                    origLeft = Canvas.GetLeft(container);
                    origTop = Canvas.GetTop(container);
                    container.CaptureMouse();
                    me.Handled = true;
                };
                container.MouseMove += (s, me) => {
                    if (_imgIsDragging) {
                        var pos = me.GetPosition(AnnotationCanvas);
                        // The offset is applied to the original position; for example, origLeft
                        // 50, dragStart.X 200 and pointer X 230 give left 80.
                        Canvas.SetLeft(container, origLeft + (pos.X - dragStart.X));
                        Canvas.SetTop(container, origTop + (pos.Y - dragStart.Y));
                    } else if (_imgIsResizing) {
                        var pos = me.GetPosition(AnnotationCanvas);
                        // The size runs from the container's top-left corner to the pointer, with
                        // at least 30 on each axis; for example, left 50 and pointer X 180 give
                        // width 130, and pointer X 60 gives 30.
                        double newW = Math.Max(30, pos.X - Canvas.GetLeft(container));
                        double newH = Math.Max(30, pos.Y - Canvas.GetTop(container));
                        container.Width = newW;
                        container.Height = newH;
                        // The image is set to the same size as the container, with no 6-pixel
                        // margin, and Uniform stretch keeps the picture's ratio inside the new
                        // box.
                        image.Width = newW;
                        image.Height = newH;
                    }
                };
                // Either mode ends here, and the annotation's bounds are synced once, after the
                // move, not during it.
                container.MouseLeftButtonUp += (s, me) => {
                    if (_imgIsDragging || _imgIsResizing) {
                        _imgIsDragging = false;
                        _imgIsResizing = false;
                        container.ReleaseMouseCapture();
                        UpdateAnnotationBounds();
                    }
                };

                // Resize
                resizeHandle.MouseLeftButtonDown += (s, me) => {
                    // Only the resize flag is set, and the container takes capture, so the
                    // container's MouseMove takes the resize branch.
                    _imgIsResizing = true;
                    container.CaptureMouse();
                    me.Handled = true;
                };

                // Context menu
                var ctxMenu = new System.Windows.Controls.ContextMenu();
                var mi = new System.Windows.Controls.MenuItem { Header = "Delete" };
                // Delete removes both the visual and its annotation, so neither outlives the
                // other.
                mi.Click += (s, e) => {
                    AnnotationCanvas.Children.Remove(container);
                    _annotations.Remove(annotation);
                };
                ctxMenu.Items.Add(mi);
                container.ContextMenu = ctxMenu;

                // The container is already sized, so the bounds computed here use the explicit
                // Width and Height.
                AnnotationCanvas.Children.Add(container);
                UpdateAnnotationBounds();
                _annotations.Add(annotation);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error inserting image: {ex.Message}");
            }
        }

        /// <summary>
        /// Endpoint handles of a horizontal line annotation: shown on hover, dragged
        /// to move the line's ends along X, removed together with the line.
        /// </summary>
        private sealed class LineEndpointHandles
        {
            public Rectangle leftHandle;
            public Line line;
            /// <summary>
            /// The handle size is used to centre each handle on its endpoint.
            /// </summary>
            public double handleW;
            public double handleH;
            public Rectangle rightHandle;
            public MainWindow owner;
            /// <summary>
            /// hitLine may be null; when present, its X endpoints follow the visible line.
            /// </summary>
            public Line hitLine;
            public Annotation annotation;

            internal void PositionHandles()
            {
                // Each handle is centred on its endpoint; for example, X1 100 and handleW 10 give
                // a left of 95.
                Canvas.SetLeft(leftHandle, line.X1 - handleW / 2);
                Canvas.SetTop(leftHandle, line.Y1 - handleH / 2);
                Canvas.SetLeft(rightHandle, line.X2 - handleW / 2);
                Canvas.SetTop(rightHandle, line.Y2 - handleH / 2);
            }

            internal void ShowHandles()
            {
                leftHandle.Opacity = 1;
                rightHandle.Opacity = 1;
            }

            internal void HideHandles()
            {
                // While either handle holds capture, leaving does not hide the handles, so a drag
                // that outruns the pointer keeps them visible.
                if (!leftHandle.IsMouseCaptured && !rightHandle.IsMouseCaptured)
                {
                    leftHandle.Opacity = 0;
                    rightHandle.Opacity = 0;
                }
            }

            /// <summary>
            /// Entering the line, the hit line or either handle shows both handles, and leaving any
            /// of them hides both, subject to the capture check.
            /// </summary>
            internal void Line_MouseEnter(object sender, MouseEventArgs e) => ShowHandles();

            internal void Line_MouseLeave(object sender, MouseEventArgs e) => HideHandles();

            internal void HitLine_MouseEnter(object sender, MouseEventArgs e) => ShowHandles();

            internal void HitLine_MouseLeave(object sender, MouseEventArgs e) => HideHandles();

            internal void LeftHandle_MouseEnter(object sender, MouseEventArgs e) => ShowHandles();

            internal void LeftHandle_MouseLeave(object sender, MouseEventArgs e) => HideHandles();

            internal void RightHandle_MouseEnter(object sender, MouseEventArgs e) => ShowHandles();

            internal void RightHandle_MouseLeave(object sender, MouseEventArgs e) => HideHandles();

            internal void LeftHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                // Handled stops the press from bubbling to elements underneath, and capture keeps
                // move events coming during the drag.
                e.Handled = true;
                leftHandle.CaptureMouse();
                ShowHandles();
            }

            internal void LeftHandle_MouseMove(object sender, MouseEventArgs e)
            {
                // Moves without capture are ignored, so merely hovering does not change the line.
                if (!leftHandle.IsMouseCaptured) return;
                Point pos = e.GetPosition(owner.AnnotationCanvas);
                // Only X follows the pointer and Y keeps line.Y1, so the endpoint slides
                // horizontally.
                line.X1 = pos.X;
                if (hitLine != null)
                    hitLine.X1 = pos.X;
                // StartPoint is updated on every move, but the normalized points are recomputed
                // only on release.
                annotation.StartPoint = new Point(pos.X, line.Y1);
                PositionHandles();
                e.Handled = true;
            }

            internal void LeftHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                if (leftHandle.IsMouseCaptured)
                {
                    leftHandle.ReleaseMouseCapture();
                    // Both normalized points are refreshed, using the page index that was stored
                    // on the annotation.
                    annotation.NormalizedStartPoint = owner.NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                    annotation.NormalizedEndPoint = owner.NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                }
            }

            /// <summary>
            /// Mirrors the left handle's press for the right end.
            /// </summary>
            internal void RightHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                e.Handled = true;
                rightHandle.CaptureMouse();
                ShowHandles();
            }

            internal void RightHandle_MouseMove(object sender, MouseEventArgs e)
            {
                if (!rightHandle.IsMouseCaptured) return;
                Point pos = e.GetPosition(owner.AnnotationCanvas);
                // Mirrors the left handle's move, using X2 and EndPoint.
                line.X2 = pos.X;
                if (hitLine != null)
                    hitLine.X2 = pos.X;
                annotation.EndPoint = new Point(pos.X, line.Y2);
                PositionHandles();
                e.Handled = true;
            }

            internal void RightHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                if (rightHandle.IsMouseCaptured)
                {
                    rightHandle.ReleaseMouseCapture();
                    annotation.NormalizedStartPoint = owner.NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                    annotation.NormalizedEndPoint = owner.NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                }
            }

            internal void RemoveHandles(object sender, RoutedEventArgs e)
            {
                // Only the two handles are removed here; the line and hitLine are not touched.
                owner.AnnotationCanvas.Children.Remove(leftHandle);
                owner.AnnotationCanvas.Children.Remove(rightHandle);
            }
        }
    }
}
