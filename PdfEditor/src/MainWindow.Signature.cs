/*
 * Opens a modal dialog where the user either draws a signature in ink or picks an image file, then
 * places the result as a movable, deletable image on the annotation layer over the current PDF
 * page. The dialog is built entirely in code, and its buttons only set DialogResult. After the
 * user confirms, the uploaded file takes precedence. Otherwise the ink strokes are rendered to a
 * temporary PNG and also encoded as text with coordinates relative to the canvas. The chosen image
 * is then centred in the visible viewport and recorded in _annotations. Per-signature closures
 * handle dragging, right-click delete and Delete/Backspace removal, keeping the element and its
 * record in step.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the whole signature flow synchronously: guard, modal dialog, image resolution, then
        /// placement and event wiring. Only a path that is non-empty and exists on disk lets it
        /// proceed.
        /// </summary>
        private void AddSignature_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The window has no chrome and a transparent background, so the rounded Border below
            // supplies all visuals. Owner = this is what lets CenterOwner centre it over the main
            // window.
            var sigWin = new Window
            {
                Title = "Add Signature",
                Width = 500, Height = 380,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false
            };
            // Deferred to SourceInitialized, which is raised once the native window handle has
            // been created.
            sigWin.SourceInitialized += (_, _) => ApplyDarkTitleBar(sigWin);

            // The 12px margin leaves transparent room inside the window for the drop shadow, which
            // would otherwise be clipped at the window edge.
            var surface = new Border
            {
                Background = (Brush)FindResource("BackgroundElevatedBrush"),
                BorderBrush = (Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Margin = new Thickness(12),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(0, 0, 0), Opacity = 0.5, BlurRadius = 20, ShadowDepth = 6
                }
            };

            var panel = new StackPanel();

            // Drag title bar
            var titleBar = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                CornerRadius = new CornerRadius(12, 12, 0, 0),
                Padding = new Thickness(16, 10, 10, 10)
            };
            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleText = new TextBlock
            {
                Text = "Add Signature",
                FontSize = 14, FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(titleText, 0);
            titleGrid.Children.Add(titleText);

            var closeBtn = new Button
            {
                Content = "✕", Width = 28, Height = 28, FontSize = 12,
                Background = Brushes.Transparent,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
            };
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // then returns false.
            closeBtn.Click += (_, _) => sigWin.DialogResult = false;
            Grid.SetColumn(closeBtn, 1);
            titleGrid.Children.Add(closeBtn);
            titleBar.Child = titleGrid;
            // WindowStyle.None removes the system drag area, so the title bar calls DragMove
            // itself. DragMove throws if the left button is no longer pressed, and the empty catch
            // ignores that.
            titleBar.MouseLeftButtonDown += (_, _) => { try { sigWin.DragMove(); } catch { } };
            panel.Children.Add(titleBar);

            // Draw canvas
            var drawCanvas = new InkCanvas
            {
                Background = Brushes.White,
                Height = 180,
                Margin = new Thickness(16, 12, 16, 0),
                DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = Colors.Black, Width = 2.5, Height = 2.5, FitToCurve = true,
                    StylusTip = StylusTip.Ellipse
                }
            };
            // The canvas's laid-out ActualWidth and ActualHeight later set the pixel size of the
            // rendered PNG and act as the divisors for the normalized stroke coordinates.
            panel.Children.Add(drawCanvas);

            // Tools row
            var toolsPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16, 12, 16, 0) };
            var clearBtn = new Button
            {
                Content = "Clear", Width = 70, Height = 30, FontSize = 12,
                Background = (Brush)FindResource("BackgroundActiveBrush"),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 8, 0)
            };
            // Clear forgets an uploaded image along with the strokes, so what is drawn afterwards
            // is what gets placed.
            string? uploadedImagePath = null;
            // Setting the background back to white also removes the ImageBrush preview left by an
            // upload.
            clearBtn.Click += (_, _) => { drawCanvas.Strokes.Clear(); uploadedImagePath = null; drawCanvas.Background = Brushes.White; };
            toolsPanel.Children.Add(clearBtn);

            // Color label
            toolsPanel.Children.Add(new TextBlock
            {
                Text = "Pen:", Foreground = (Brush)FindResource("TextSecondaryBrush"),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 6, 0),
                FontSize = 12
            });

            // Color dots
            var penColorDots = new System.Collections.Generic.List<Border>();
            // Black is listed first and starts selected: the initializer below gives only
            // "#000000" the focus border.
            var colors = new[] { ("#000000", "Black"), ("#1E40AF", "Blue"), ("#991B1B", "Red") };
            foreach (var (hex, name) in colors)
            {
                var dot = new Border
                {
                    Width = 22, Height = 22, CornerRadius = new CornerRadius(11),
                    Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString(hex)!,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(2, 0, 2, 0),
                    ToolTip = name,
                    BorderBrush = hex == "#000000" ? (Brush)FindResource("BorderFocusBrush") : Brushes.Transparent,
                    BorderThickness = new Thickness(hex == "#000000" ? 2 : 0)
                };
                string capturedHex = hex;
                Border capturedDot = dot;
                // A click changes the default pen colour, then strips the border from every dot
                // and shrinks it to 20px before enlarging the clicked dot to 22px with the focus
                // border, so exactly one dot looks selected.
                dot.MouseLeftButtonDown += (_, _) =>
                {
                    var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(capturedHex);
                    drawCanvas.DefaultDrawingAttributes.Color = color;
                    foreach (var d in penColorDots)
                    {
                        d.BorderBrush = Brushes.Transparent;
                        d.BorderThickness = new Thickness(0);
                        d.Width = 20; d.Height = 20; d.CornerRadius = new CornerRadius(10);
                    }
                    capturedDot.BorderBrush = (Brush)FindResource("BorderFocusBrush");
                    capturedDot.BorderThickness = new Thickness(2);
                    capturedDot.Width = 22; capturedDot.Height = 22; capturedDot.CornerRadius = new CornerRadius(11);
                };
                penColorDots.Add(dot);
                toolsPanel.Children.Add(dot);
            }

            // Upload image option
            var uploadBtn = new Button
            {
                Content = "Upload Image", Height = 30, FontSize = 12,
                Background = (Brush)FindResource("BackgroundActiveBrush"),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(16, 0, 0, 0), Padding = new Thickness(12, 0, 12, 0)
            };
            uploadBtn.Click += (_, _) =>
            {
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp",
                    Title = "Select Signature Image"
                };
                // Only a confirmed pick changes state. The path is stored for use after the dialog
                // closes, existing strokes are cleared, and the image is shown as the canvas
                // background, scaled uniformly, purely as a preview.
                if (dlg.ShowDialog() == true)
                {
                    uploadedImagePath = dlg.FileName;
                    drawCanvas.Strokes.Clear();
                    drawCanvas.Background = new ImageBrush(new BitmapImage(new Uri(dlg.FileName))) { Stretch = Stretch.Uniform };
                }
            };
            toolsPanel.Children.Add(uploadBtn);
            panel.Children.Add(toolsPanel);

            // Action buttons
            var actionPanel = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                CornerRadius = new CornerRadius(0, 0, 12, 12),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 12, 0, 0)
            };
            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var cancelBtn = new Button
            {
                Content = "Cancel", Width = 80, Height = 32, FontSize = 12,
                Background = (Brush)FindResource("BackgroundActiveBrush"),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 8, 0)
            };
            cancelBtn.Click += (_, _) => sigWin.DialogResult = false;
            btnPanel.Children.Add(cancelBtn);

            var okBtn = new Button
            {
                Content = "Add to PDF", Width = 100, Height = 32, FontSize = 12, FontWeight = FontWeights.SemiBold,
                Background = (Brush)FindResource("PrimaryButtonDepthBrush"),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
            };
            // Only this button makes ShowDialog return true. Cancel, the ✕ button and Escape all
            // set false.
            okBtn.Click += (_, _) => sigWin.DialogResult = true;
            btnPanel.Children.Add(okBtn);
            actionPanel.Child = btnPanel;
            panel.Children.Add(actionPanel);

            surface.Child = panel;
            sigWin.Content = surface;
            // Escape cancels exactly like the Cancel button.
            sigWin.KeyDown += (_, ke) =>
            {
                if (ke.Key == System.Windows.Input.Key.Escape)
                {
                    sigWin.DialogResult = false;
                }
            };

            // ShowDialog blocks until DialogResult is set or the window closes. Anything other
            // than true abandons the flow without touching the document.
            if (sigWin.ShowDialog() != true) return;

            // Resolve final signature image path (uploaded or from ink canvas)
            string? finalImagePath = null;
            bool isInkSignature = false;
            string? inkStrokesData = null;
            // An uploaded file wins even if strokes were drawn after the upload. Strokes are used
            // only when no existing uploaded file is set.
            if (uploadedImagePath != null && File.Exists(uploadedImagePath))
            {
                finalImagePath = uploadedImagePath;
            }
            else if (drawCanvas.Strokes.Count > 0)
            {
                // Render ink canvas to image
                int w = (int)drawCanvas.ActualWidth;
                // Stroke points are in canvas coordinates, so rendering at 96 DPI into a bitmap of
                // the canvas's size maps them one to one onto pixels.
                int h = (int)drawCanvas.ActualHeight;
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    foreach (var stroke in drawCanvas.Strokes)
                    {
                        // Each stroke is redrawn as straight line segments through its stylus
                        // points, with its own colour and width and round joins and caps so
                        // segment ends blend.
                        var pen = new Pen(new SolidColorBrush(stroke.DrawingAttributes.Color), stroke.DrawingAttributes.Width)
                        { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                        var geometry = new StreamGeometry();
                        using (var gctx = geometry.Open())
                        {
                            // A stroke with no stylus points yields an empty geometry, which draws
                            // nothing.
                            if (stroke.StylusPoints.Count > 0)
                            {
                                // The figure is opened unfilled and unclosed so the polyline is
                                // not joined back to its start. Each LineTo is stroked with a
                                // smooth join.
                                gctx.BeginFigure(new System.Windows.Point(stroke.StylusPoints[0].X, stroke.StylusPoints[0].Y), false, false);
                                for (int i = 1; i < stroke.StylusPoints.Count; i++)
                                    gctx.LineTo(new System.Windows.Point(stroke.StylusPoints[i].X, stroke.StylusPoints[i].Y), true, true);
                            }
                        }
                        dc.DrawGeometry(null, pen, geometry);
                    }
                }
                // Only the strokes are drawn into the visual, so pixels they do not cover stay
                // transparent and the canvas's white background is not part of the PNG.
                var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(dv);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                // The GUID gives each signature its own file in the temp folder. Nothing here
                // deletes it afterwards.
                finalImagePath = Path.Combine(Path.GetTempPath(), $"sig_{Guid.NewGuid()}.png");
                using (var fs = new FileStream(finalImagePath, FileMode.Create))
                    encoder.Save(fs);

                // Build vector stroke data for PDF export
                var sb = new System.Text.StringBuilder();
                // Each stroke becomes "R,G,B|width|x,y;x,y;...||", with every point divided by the
                // canvas size. For example, a black 2.5-wide stroke through (234,90) and (468,180)
                // on a 468x180 canvas gives "0,0,0|2.5|0.5000,0.5000;1.0000,1.0000||".
                foreach (var stroke in drawCanvas.Strokes)
                {
                    var c = stroke.DrawingAttributes.Color;
                    var th = stroke.DrawingAttributes.Width;
                    sb.Append(System.Globalization.CultureInfo.InvariantCulture, $"{c.R},{c.G},{c.B}|{th:F1}|");
                    for (int si = 0; si < stroke.StylusPoints.Count; si++)
                    {
                        var pt = stroke.StylusPoints[si];
                        // Invariant culture keeps '.' as the decimal separator, so the commas and
                        // semicolons used as delimiters never clash with number formatting under
                        // other locales.
                        sb.Append(System.Globalization.CultureInfo.InvariantCulture, $"{pt.X / w:F4},{pt.Y / h:F4}");
                        if (si < stroke.StylusPoints.Count - 1) sb.Append(';');
                    }
                    sb.Append("||");
                }
                // This string, not the PNG path, is what the annotation stores for an ink
                // signature.
                inkStrokesData = sb.ToString();
                isInkSignature = true;
            }
            else
            {
                Dialogs.DarkMessageBox.Show("No signature drawn or uploaded.", "Empty Signature", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Insert the signature image as an annotation on the AnnotationCanvas (clickable for move/delete)
            try
            {
                // OnLoad decodes the whole file during EndInit, so the bitmap does not keep
                // reading from the file afterwards.
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(finalImagePath!, UriKind.Absolute);
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                // Freezing makes the bitmap read-only.
                bmp.Freeze();

                double imgMaxW = 200;
                // The width is capped at 200 and the height scales by the same factor to keep the
                // aspect ratio. For example, a 468x180 PNG becomes 200 x about 76.9, while a
                // 150x60 image keeps its 150x60 size.
                double imgW = Math.Min(imgMaxW, bmp.PixelWidth);
                double imgH = bmp.PixelHeight * (imgW / bmp.PixelWidth);

                var imgElement = new Image
                {
                    Source = bmp,
                    Width = imgW,
                    Height = imgH,
                    Stretch = Stretch.Fill,
                    Cursor = System.Windows.Input.Cursors.SizeAll
                };

                // Scroll offset plus half the viewport gives the centre of the visible area in
                // content coordinates. Subtracting half the image size puts the image's centre
                // there: offset 0 and viewport 800 give a left of 400 - 100 = 300.
                double centerX = PdfScrollViewer.HorizontalOffset + PdfScrollViewer.ViewportWidth / 2 - imgW / 2;
                double centerY = PdfScrollViewer.VerticalOffset + PdfScrollViewer.ViewportHeight / 2 - imgH / 2;
                Canvas.SetLeft(imgElement, centerX);
                Canvas.SetTop(imgElement, centerY);
                // The high Z-index keeps the signature above canvas children with a lower Z-index,
                // so it can receive clicks.
                Panel.SetZIndex(imgElement, 1500);

                AnnotationCanvas.Children.Add(imgElement);

                // Both corners are stored in screen coordinates and, through NormalizePointToPage,
                // against the current page index.
                var sigPoint1 = NormalizePointToPage(new System.Windows.Point(centerX, centerY), _currentPageIndex);
                var sigPoint2 = NormalizePointToPage(new System.Windows.Point(centerX + imgW, centerY + imgH), _currentPageIndex);
                // Ink signatures are typed "signature" and carry the stroke text in Comment.
                // Uploads are typed "image" and carry the file path in Comment.
                var annotation = new Models.Annotation
                {
                    Type = isInkSignature ? "signature" : "image",
                    StartPoint = new System.Windows.Point(centerX, centerY),
                    EndPoint = new System.Windows.Point(centerX + imgW, centerY + imgH),
                    NormalizedStartPoint = sigPoint1,
                    NormalizedEndPoint = sigPoint2,
                    PageIndex = _currentPageIndex,
                    Comment = isInkSignature ? inkStrokesData : finalImagePath,
                    UIElement = imgElement
                };
                _annotations.Add(annotation);
                SetPageRelativeCoords(annotation, centerX, centerY, imgW, imgH, _currentPageIndex);
                MarkDirty();

                // Drag-to-move support
                System.Windows.Point dragStart = default;
                // Drag state lives in locals captured by this element's handlers, so each placed
                // signature tracks its own drag independently.
                double origLeft = 0, origTop = 0;
                bool dragging = false;
                // The handler records the press point and the starting position, then captures the
                // mouse so MouseMove keeps arriving even when the pointer leaves the image.
                // Marking the event handled stops it from bubbling to the canvas.
                imgElement.MouseLeftButtonDown += (s, me) =>
                {
                    dragging = true;
                    dragStart = me.GetPosition(AnnotationCanvas);
                    origLeft = Canvas.GetLeft(imgElement);
                    origTop = Canvas.GetTop(imgElement);
                    imgElement.CaptureMouse();
                    me.Handled = true;
                };
                imgElement.MouseMove += (s, me) =>
                {
                    if (!dragging) return;
                    var pos = me.GetPosition(AnnotationCanvas);
                    // The new position is the starting position plus the pointer's total movement
                    // since the press, so rounding does not accumulate across move events.
                    Canvas.SetLeft(imgElement, origLeft + (pos.X - dragStart.X));
                    Canvas.SetTop(imgElement, origTop + (pos.Y - dragStart.Y));
                };
                imgElement.MouseLeftButtonUp += (s, me) =>
                {
                    dragging = false;
                    imgElement.ReleaseMouseCapture();
                    // When the drag ends, both stored corners are recomputed from the element's
                    // final position and size, and the normalized corners are recomputed against
                    // the annotation's page.
                    annotation.StartPoint = new Point(Canvas.GetLeft(imgElement), Canvas.GetTop(imgElement));
                    annotation.EndPoint = new Point(Canvas.GetLeft(imgElement) + imgElement.Width, Canvas.GetTop(imgElement) + imgElement.Height);
                    annotation.NormalizedStartPoint = NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
                    annotation.NormalizedEndPoint = NormalizePointToPage(annotation.EndPoint, annotation.PageIndex);
                };

                // Right-click delete context menu
                var sigContextMenu = new ContextMenu();
                var deleteSigItem = new MenuItem { Header = "Delete Signature" };
                // Deleting removes both the visual element and its record from _annotations, so
                // the two stay in step, and marks the document changed.
                deleteSigItem.Click += (_, _) =>
                {
                    AnnotationCanvas.Children.Remove(imgElement);
                    _annotations.Remove(annotation);
                    MarkDirty();
                };
                sigContextMenu.Items.Add(deleteSigItem);
                imgElement.ContextMenu = sigContextMenu;

                // Click to move — show visual indicator
                imgElement.MouseLeftButtonDown += (s, me) =>
                {
                    imgElement.Opacity = 0.7;
                };
                imgElement.MouseLeftButtonUp += (s, me) =>
                {
                    imgElement.Opacity = 1.0;
                };

                // Keyboard: Delete key to remove
                imgElement.KeyDown += (s, ke) =>
                {
                    // Delete and Backspace are handled the same way. Key events reach the image
                    // only while it has keyboard focus, which the focus handling below provides.
                    if (ke.Key == System.Windows.Input.Key.Delete || ke.Key == System.Windows.Input.Key.Back)
                    {
                        AnnotationCanvas.Children.Remove(imgElement);
                        _annotations.Remove(annotation);
                        MarkDirty();
                        ke.Handled = true;
                    }
                };
                imgElement.Focusable = true;
                // Focusing the image when the mouse is released is what lets it receive the Delete
                // and Backspace keys afterwards.
                imgElement.MouseLeftButtonUp += (_, _) => imgElement.Focus();

                Dialogs.DarkMessageBox.Show(
                    "Signature placed. Drag to move, right-click to delete.",
                    "Signature Added", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any exception during loading or placement ends up here. A non-null result from
                // DetectPdfRestriction is shown as a warning. Otherwise the sanitized message is
                // shown as an error.
                var restriction = DetectPdfRestriction(ex.Message);
                if (restriction != null)
                    Dialogs.DarkMessageBox.Show(restriction, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    Dialogs.DarkMessageBox.Show("Failed to add signature: " + SanitizeErrorMessage(ex.Message), "Eagle PDF — Signature Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
