/*
 * Creates note, stamp, divider and checkbox annotations on AnnotationCanvas from a click point.
 * Each placing method builds its WPF element, gives it a position and z-order on the canvas, and
 * finds the page with PageIndexAt. It then records canvas and page-normalized points in a new
 * Annotation added to _annotations, calls SetPageRelativeCoords, and wires shared behavior through
 * AttachAnnotationInteraction. Stamps take two steps: AddStampAnnotation only opens a picker, and
 * PlaceStamp creates the annotation once a choice is made. Dividers also get two endpoint drag
 * handles that live on the canvas beside the line and write their changes back into the same
 * Annotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using PdfEditor.Dialogs;
using PdfEditor.Models;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a 180×90 note made of a header (amber handle glyph plus "Note" label) and an
        /// editable comment box. Its top-left corner goes 16 px up and left of the click, so the
        /// pointer lands inside the 28 px handle.
        /// </summary>
        private void AddNoteAnnotation(Point position)
        {
            var noteStack = new StackPanel { Orientation = Orientation.Vertical, Width = 180, Height = 90 };
            var noteHeader = new StackPanel { Orientation = Orientation.Horizontal };
            var dragHandle = new Border { Width = 28, Height = 28, Background = new SolidColorBrush(Color.FromRgb(245, 158, 11)), CornerRadius = new CornerRadius(6), Child = new TextBlock { Text = "\uE70B", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 14, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, Margin = new Thickness(0, 0, 6, 0) };
            var noteLabel = new TextBlock { Text = "Note", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(55, 55, 55)), VerticalAlignment = VerticalAlignment.Center };
            noteHeader.Children.Add(dragHandle);
            noteHeader.Children.Add(noteLabel);

            var commentContainer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(255, 251, 235)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(253, 224, 71)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 4, 0, 0),
                Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.12, Color = System.Windows.Media.Colors.Black },
            };
            var commentBox = new TextBox
            {
                Text = "",
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FontSize = 12,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Foreground = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
                CaretBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11))
            };
            // Placeholder pattern: the grey hint text is cleared on focus only when it is still
            // exactly the hint, and is restored in grey when the box loses focus holding only
            // whitespace.
            commentBox.GotFocus += (s, e) => { if (commentBox.Text == "Type your note here...") { commentBox.Text = ""; commentBox.Foreground = new SolidColorBrush(Color.FromRgb(60, 60, 60)); } };
            commentBox.LostFocus += (s, e) => { if (string.IsNullOrWhiteSpace(commentBox.Text)) { commentBox.Text = "Type your note here..."; commentBox.Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 180)); } };
            // The hint is set before any TextChanged handler is attached, so neither the direction
            // check nor the Comment sync runs for this first assignment.
            commentBox.Text = "Type your note here...";
            commentBox.Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 180));
            // Runs on every text change, including the placeholder swaps done by the focus
            // handlers.
            commentBox.TextChanged += (_, _) => ApplyRtlIfNeeded(commentBox, commentBox.Text);
            commentContainer.Child = commentBox;
            noteStack.Children.Add(noteHeader);
            noteStack.Children.Add(commentContainer);
            // For example, a click at (300, 200) puts the note's corner at (284, 184).
            double left = position.X - 16, top = position.Y - 16;
            Canvas.SetLeft(noteStack, left);
            Canvas.SetTop(noteStack, top);
            // 5000 keeps notes above stamps and checkboxes (4000) but below divider handles
            // (6000).
            Panel.SetZIndex(noteStack, 5000);
            AnnotationCanvas.Children.Add(noteStack);
            Point startP = new Point(left, top);
            // The page comes from the click point, while the point normalized against it is the
            // shifted corner.
            int page = PageIndexAt(position);
            Point normStart = NormalizePointToPage(startP, page);
            // A note is stored as a single point, so StartPoint equals EndPoint. Its 180×90 size
            // is passed separately to SetPageRelativeCoords.
            var annotation = new Annotation { Type = "note", StartPoint = startP, EndPoint = startP, NormalizedStartPoint = normStart, NormalizedEndPoint = normStart, PageIndex = page, UIElement = noteStack, Comment = "" };
            _annotations.Add(annotation);
            SetPageRelativeCoords(annotation, startP.X, startP.Y, 180, 90, page);
            AttachAnnotationInteraction(annotation, false);
            // Placeholder or blank text leaves Comment empty, as when the note was placed.
            commentBox.TextChanged += (s, e) => { string text = commentBox.Text; if (text != "Type your note here..." && !string.IsNullOrWhiteSpace(text)) { annotation.Comment = text; } else { annotation.Comment = ""; } };
            // This runs after the placeholder-restoring LostFocus handler attached earlier, so a
            // box left blank ends with an empty Comment instead of the hint text.
            commentBox.LostFocus += (s2, e2) => { string text = commentBox.Text; if (text != "Type your note here..." && !string.IsNullOrWhiteSpace(text)) { annotation.Comment = text; } else { annotation.Comment = ""; } };
            // Focusing fires GotFocus, which clears the hint so the user can type at once.
            commentBox.Focus();
        }

        /// <summary>
        /// Opens a light-dismiss popup at the mouse and places nothing itself. A preset click or
        /// the custom Add button closes the popup and calls PlaceStamp with the original click
        /// position, not where the popup was clicked.
        /// </summary>
        private void AddStampAnnotation(Point position)
        {
            var stampPicker = new System.Windows.Controls.Primitives.Popup { AllowsTransparency = true, StaysOpen = false, Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };
            var pickerBorder = new Border { Background = (Brush)FindResource("BackgroundSurfaceBrush"), BorderBrush = (Brush)FindResource("BorderDefaultBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 10, 14, 10), Effect = new DropShadowEffect { BlurRadius = 16, ShadowDepth = 4, Opacity = 0.4, Color = System.Windows.Media.Colors.Black } };
            var pickerPanel = new StackPanel { Width = 280 };
            var pickerTitle = new TextBlock { Text = "Choose Stamp", FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 10) };
            pickerPanel.Children.Add(pickerTitle);
            var stampPanel = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // Preset text and colour pairs. Several presets share a colour, for example red for
            // REJECTED, CONFIDENTIAL and VOID.
            var stamps = new[] { ("APPROVED", Color.FromRgb(22, 163, 74)), ("REJECTED", Color.FromRgb(220, 38, 38)), ("DRAFT", Color.FromRgb(107, 114, 128)), ("CONFIDENTIAL", Color.FromRgb(220, 38, 38)), ("FINAL", Color.FromRgb(37, 99, 235)), ("COPY", Color.FromRgb(107, 114, 128)), ("VOID", Color.FromRgb(220, 38, 38)), ("URGENT", Color.FromRgb(245, 158, 11)), ("SIGNED", Color.FromRgb(22, 163, 74)), ("REVIEWED", Color.FromRgb(37, 99, 235)) };
            foreach (var (stampText, stampColor) in stamps)
            {
                var stampBtn = new Border { BorderBrush = new SolidColorBrush(stampColor), BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(4), Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(3, 3, 3, 3), Cursor = Cursors.Hand, Background = System.Windows.Media.Brushes.Transparent, Child = new TextBlock { Text = stampText, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(stampColor), FontFamily = new FontFamily("Consolas") } };
                // The hover tint is the stamp colour at alpha 30 of 255, so it stays faint behind
                // the text.
                stampBtn.MouseEnter += (s, e) => { stampBtn.Background = new SolidColorBrush(Color.FromArgb(30, stampColor.R, stampColor.G, stampColor.B)); };
                stampBtn.MouseLeave += (s, e) => { stampBtn.Background = System.Windows.Media.Brushes.Transparent; };
                string capturedText = stampText;
                Color capturedColor = stampColor;
                // The popup is closed before PlaceStamp runs. Marking the press handled keeps it
                // from going on to other handlers.
                stampBtn.MouseLeftButtonDown += (s, e) => { stampPicker.IsOpen = false; PlaceStamp(position, capturedText, capturedColor); e.Handled = true; };
                stampPanel.Children.Add(stampBtn);
            }
            pickerPanel.Children.Add(stampPanel);
            var customRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            // The box starts filled with "CUSTOM TEXT", so pressing Add without editing places
            // that text.
            var customInput = new TextBox { Width = 160, Height = 30, FontSize = 12, Padding = new Thickness(6, 4, 6, 4), Background = (Brush)FindResource("BackgroundActiveBrush"), Foreground = (Brush)FindResource("TextPrimaryBrush"), BorderBrush = (Brush)FindResource("BorderStrongBrush"), CaretBrush = (Brush)FindResource("TextPrimaryBrush"), Text = "CUSTOM TEXT" };
            var customBtn = new Button { Content = "Add", Height = 30, Padding = new Thickness(14, 4, 14, 4), Margin = new Thickness(6, 0, 0, 0), Background = (Brush)FindResource("PrimaryButtonDepthBrush"), Foreground = Brushes.White, BorderThickness = new Thickness(0), Cursor = Cursors.Hand, FontSize = 12 };
            // Blank or whitespace-only input is ignored with no message. Text over 30 characters,
            // counting spaces, shows a warning and leaves the popup open. Otherwise the text is
            // upper-cased and always placed in the same red.
            customBtn.Click += (s, e) => { if (!string.IsNullOrWhiteSpace(customInput.Text)) { if (customInput.Text.Length > 30) { DarkMessageBox.Show("Custom stamp text must be 30 characters or fewer.", "Text Too Long", MessageBoxButton.OK, MessageBoxImage.Warning, null); return; } stampPicker.IsOpen = false; PlaceStamp(position, customInput.Text.ToUpper(), Color.FromRgb(220, 38, 38)); } };
            customRow.Children.Add(customInput);
            customRow.Children.Add(customBtn);
            pickerPanel.Children.Add(customRow);
            pickerBorder.Child = pickerPanel;
            stampPicker.Child = pickerBorder;
            stampPicker.IsOpen = true;
        }

        /// <summary>
        /// Draws the chosen text as a bordered, tinted, tilted stamp centred on the click, and
        /// records it as a "stamp" annotation whose Comment is the stamp text.
        /// </summary>
        private void PlaceStamp(Point position, string text, Color color)
        {
            Color stampColor = color;
            // The -12° tilt is a render transform about the centre, so layout size, canvas
            // position and the stored bounds all describe the unrotated box.
            var stampBorder = new Border { BorderBrush = new SolidColorBrush(stampColor), BorderThickness = new Thickness(3), CornerRadius = new CornerRadius(6), Padding = new Thickness(18, 8, 18, 8), Background = new SolidColorBrush(Color.FromArgb(15, stampColor.R, stampColor.G, stampColor.B)), Cursor = Cursors.SizeAll, Child = new TextBlock { Text = text, FontSize = 28, FontWeight = FontWeights.Bold, FontFamily = new FontFamily("Consolas"), Foreground = new SolidColorBrush(stampColor), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform(-12) };
            // Measuring before the element joins the canvas gives its desired size, capped by the
            // 500×200 offer, so the stamp can be centred right away.
            stampBorder.Measure(new Size(500, 200));
            // The size is floored at 80×30. For example, a measured 200×60 stamp clicked at (400,
            // 300) gets left 300, top 270 and end point (500, 330).
            double stampW = Math.Max(stampBorder.DesiredSize.Width, 80), stampH = Math.Max(stampBorder.DesiredSize.Height, 30);
            double left = position.X - stampW / 2, top = position.Y - stampH / 2;
            Canvas.SetLeft(stampBorder, left);
            Canvas.SetTop(stampBorder, top);
            Panel.SetZIndex(stampBorder, 4000);
            AnnotationCanvas.Children.Add(stampBorder);
            var start = new Point(left, top);
            int page = PageIndexAt(position);
            var end = new Point(left + stampW, top + stampH);
            // StrokeThickness 3 matches the border thickness, and Color keeps the stamp colour
            // alongside the visual.
            var stampAnnot = new Annotation { Type = "stamp", StartPoint = start, EndPoint = end, NormalizedStartPoint = NormalizePointToPage(start, page), NormalizedEndPoint = NormalizePointToPage(end, page), PageIndex = page, UIElement = stampBorder, Comment = text, Color = new SolidColorBrush(stampColor), StrokeThickness = 3 };
            _annotations.Add(stampAnnot);
            SetPageRelativeCoords(stampAnnot, left, top, stampW, stampH, page);
            AttachAnnotationInteraction(stampAnnot, false);
        }

        private void AddDividerAnnotation(Point position)
        {
            // The default width of 500 is used only when the clicked page has no page image.
            // Otherwise the width is 85% of its rendered width. For example, an 800 px page
            // gives 680, so a click at x = 400 spans 60 to 740.
            double dividerWidth = 500;
            int page = PageIndexAt(position);
            if (page >= 0 && page < _pageImages.Count)
                dividerWidth = _pageImages[page].ActualWidth * 0.85;
            // The divider is horizontal and centred on the click, with both ends at the click's Y.
            double x1 = position.X - dividerWidth / 2;
            double x2 = position.X + dividerWidth / 2;
            // Colour and thickness come from the current tool settings when the divider is
            // created.
            var divider = new System.Windows.Shapes.Line { X1 = x1, Y1 = position.Y, X2 = x2, Y2 = position.Y, Stroke = _selectedBrush, StrokeThickness = _annotStrokeThickness, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, Cursor = Cursors.SizeAll };
            AnnotationCanvas.Children.Add(divider);
            Point normStart = NormalizePointToPage(new Point(x1, position.Y), page);
            Point normEnd = NormalizePointToPage(new Point(x2, position.Y), page);
            // The divider is stored with Type "line", like an ordinary two-point line.
            var annotation = new Annotation { Type = "line", StartPoint = new Point(x1, position.Y), EndPoint = new Point(x2, position.Y), NormalizedStartPoint = normStart, NormalizedEndPoint = normEnd, PageIndex = page, UIElement = divider, Color = _selectedBrush, StrokeThickness = _annotStrokeThickness };
            _annotations.Add(annotation);
            // The page-relative box is given a height of 2 whatever the stroke thickness.
            SetPageRelativeCoords(annotation, x1, position.Y, dividerWidth, 2, page);
            AttachAnnotationInteraction(annotation, false);
            // Handles are attached last. They look for a hit line in the line's Tag at this
            // moment, so only a Tag set by then gets the hover wiring.
            AttachDividerResizeHandles(annotation, divider);
        }

        /// <summary>
        /// Adds two 8×22 handles centred on the line's endpoints. Dragging one changes only that
        /// end's X, and on release the new geometry is written back into the annotation. The
        /// handles are hidden until the line, its hit line or a handle is hovered.
        /// </summary>
        private void AttachDividerResizeHandles(Annotation annotation, System.Windows.Shapes.Line line)
        {
            double handleW = 8, handleH = 22;
            var handleBrush = new SolidColorBrush(Color.FromArgb(220, 59, 130, 246));
            Shape leftHandle = new System.Windows.Shapes.Rectangle { Width = handleW, Height = handleH, Fill = handleBrush, RadiusX = 3, RadiusY = 3, Cursor = Cursors.SizeWE, IsHitTestVisible = true };
            Shape rightHandle = new System.Windows.Shapes.Rectangle { Width = handleW, Height = handleH, Fill = handleBrush, RadiusX = 3, RadiusY = 3, Cursor = Cursors.SizeWE, IsHitTestVisible = true };
            // At 6000, the handles stack above notes, stamps and checkboxes so they can still be
            // grabbed where those overlap.
            Panel.SetZIndex(leftHandle, 6000);
            Panel.SetZIndex(rightHandle, 6000);
            AnnotationCanvas.Children.Add(leftHandle);
            AnnotationCanvas.Children.Add(rightHandle);

            // Re-centres each handle on its endpoint. It runs once here and again after every
            // accepted drag move.
            void UpdateHandlePositions()
            {
                Canvas.SetLeft(leftHandle, line.X1 - handleW / 2);
                Canvas.SetTop(leftHandle, line.Y1 - handleH / 2);
                Canvas.SetLeft(rightHandle, line.X2 - handleW / 2);
                Canvas.SetTop(rightHandle, line.Y2 - handleH / 2);
            }

            UpdateHandlePositions();

            // Start hidden; shown while the line or a handle is hovered.
            leftHandle.Opacity = 0;
            rightHandle.Opacity = 0;
            // This drag state is shared by all the handlers below and belongs to this one divider.
            // The starting values are overwritten on each press.
            bool isDragging = false;
            Point dragStart = new Point();
            double startLine1X = line.X1, startLine2X = line.X2;
            bool draggingLeft = false;

            // A hit line kept in the line's Tag shows the handles on hover as well.
            var hitLine = line.Tag as System.Windows.Shapes.Line;
            if (hitLine != null)
            {
                hitLine.MouseEnter += (s, e) => { if (!isDragging) { leftHandle.Opacity = 1; rightHandle.Opacity = 1; } };
                hitLine.MouseLeave += (s, e) => { if (!isDragging) { leftHandle.Opacity = 0; rightHandle.Opacity = 0; } };
            }

            line.MouseEnter += (s, e) => { if (!isDragging) { leftHandle.Opacity = 1; rightHandle.Opacity = 1; } };
            line.MouseLeave += (s, e) => { if (!isDragging) { leftHandle.Opacity = 0; rightHandle.Opacity = 0; } };

            // Entering a handle always shows it. Leaving hides it only when no drag is running, so
            // a handle stays visible during a drag even if the pointer moves off it.
            leftHandle.MouseEnter += (s, e) => { leftHandle.Opacity = 1; };
            leftHandle.MouseLeave += (s, e) => { if (!isDragging) leftHandle.Opacity = 0; };
            rightHandle.MouseEnter += (s, e) => { rightHandle.Opacity = 1; };
            rightHandle.MouseLeave += (s, e) => { if (!isDragging) rightHandle.Opacity = 0; };

            // The handles are stored on the annotation's Tag so they stay reachable from it.
            annotation.Tag = new UIElement[] { leftHandle, rightHandle };

            // Records which end is moving, the pointer position and both starting X values. It
            // then captures the mouse on the pressed handle so moves and the release keep reaching
            // it after the pointer leaves the small rectangle.
            void OnDown(object? s, MouseButtonEventArgs e, bool dragLeft)
            {
                isDragging = true;
                draggingLeft = dragLeft;
                dragStart = e.GetPosition(AnnotationCanvas);
                startLine1X = line.X1;
                startLine2X = line.X2;
                ((IInputElement)s!).CaptureMouse();
                e.Handled = true;
            }

            // Each move is measured from the press point and applied to the starting X, so errors
            // don't build up. Moves that break a limit are skipped, not clamped. For example, with
            // X2 at 300 and the left end starting at 100, dx = +190 gives 290, which is not below
            // 280, so X1 keeps its last accepted value.
            void OnMove(object? s, MouseEventArgs e)
            {
                if (!isDragging) return;
                Point cur = e.GetPosition(AnnotationCanvas);
                double dx = cur.X - dragStart.X;
                if (draggingLeft)
                {
                    double newX = Math.Max(0, startLine1X + dx);
                    if (newX < line.X2 - 20)
                        line.X1 = newX;
                }
                else
                {
                    double newX = startLine2X + dx;
                    // Before layout the canvas width is 0, so a very large width is used and the
                    // right end is then limited only by the 20 px minimum length.
                    double canvasW = AnnotationCanvas.ActualWidth > 0 ? AnnotationCanvas.ActualWidth : 999999;
                    if (newX > line.X1 + 20 && newX <= canvasW - 5)
                        line.X2 = newX;
                }
                UpdateHandlePositions();
            }

            // Ends the drag and writes both endpoints back as canvas and normalized points. It
            // uses the annotation's stored PageIndex without recomputing it, so a dragged end is
            // still measured against the original page. This also runs on a plain click with no
            // movement.
            void OnUp(object? s, MouseButtonEventArgs e)
            {
                isDragging = false;
                ((IInputElement)s!).ReleaseMouseCapture();
                annotation.StartPoint = new Point(line.X1, line.Y1);
                annotation.EndPoint = new Point(line.X2, line.Y2);
                Point normStart = NormalizePointToPage(new Point(line.X1, line.Y1), annotation.PageIndex);
                Point normEnd = NormalizePointToPage(new Point(line.X2, line.Y2), annotation.PageIndex);
                annotation.NormalizedStartPoint = normStart;
                annotation.NormalizedEndPoint = normEnd;
                // Both Y values are equal, so the height becomes 1 here, not the 2 used when the
                // divider was created.
                SetPageRelativeCoords(annotation, line.X1, line.Y1, line.X2 - line.X1, Math.Max(1, line.Y2 - line.Y1), annotation.PageIndex);
                // The divider is selected after each handle release.
                SelectAnnotation(annotation);
                e.Handled = true;
            }

            leftHandle.PreviewMouseLeftButtonDown += (s, e) => OnDown(s, e, true);
            leftHandle.PreviewMouseMove += (s, e) => OnMove(s, e);
            leftHandle.PreviewMouseLeftButtonUp += (s, e) => OnUp(s, e);
            rightHandle.PreviewMouseLeftButtonDown += (s, e) => OnDown(s, e, false);
            rightHandle.PreviewMouseMove += (s, e) => OnMove(s, e);
            rightHandle.PreviewMouseLeftButtonUp += (s, e) => OnUp(s, e);
            // When the line leaves the visual tree, its handles are removed from the canvas too,
            // so they don't stay behind as orphans.
            line.Unloaded += (s, e) => { AnnotationCanvas.Children.Remove(leftHandle); AnnotationCanvas.Children.Remove(rightHandle); };
        }

        /// <summary>
        /// Places a 20×20 box centred on the click that toggles a check mark when clicked.
        /// </summary>
        private void AddCheckboxAnnotation(Point position)
        {
            double size = 20;
            bool isChecked = false;
            var formBox = new Border { Width = size, Height = size, BorderBrush = _selectedBrush, BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(3), Background = System.Windows.Media.Brushes.Transparent, Cursor = Cursors.Hand };
            // The check mark starts empty, meaning unchecked.
            var checkMark = new TextBlock { Text = "", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = _selectedBrush, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            formBox.Child = checkMark;
            double left = position.X - size / 2, top = position.Y - size / 2;
            Canvas.SetLeft(formBox, left);
            Canvas.SetTop(formBox, top);
            Panel.SetZIndex(formBox, 4000);
            AnnotationCanvas.Children.Add(formBox);
            Point start = new Point(left, top);
            int page = PageIndexAt(position);
            Point normStart = NormalizePointToPage(start, page);
            // Comment mirrors the checked state: "✓" when checked, empty otherwise. The initial
            // empty value matches the unchecked start.
            var annotation = new Annotation { Type = "checkbox", StartPoint = start, EndPoint = new Point(left + size, top + size), NormalizedStartPoint = normStart, NormalizedEndPoint = NormalizePointToPage(new Point(left + size, top + size), page), PageIndex = page, UIElement = formBox, Comment = "", Color = _selectedBrush, StrokeThickness = 2 };
            _annotations.Add(annotation);
            SetPageRelativeCoords(annotation, left, top, size, size, page);
            AttachAnnotationInteraction(annotation, false);
            // The press is marked handled first. Then the state flips, the visible mark and
            // Comment are updated together, and the checkbox is selected.
            formBox.MouseLeftButtonDown += (s, e) => { e.Handled = true; isChecked = !isChecked; checkMark.Text = isChecked ? "✓" : ""; annotation.Comment = isChecked ? "✓" : ""; SelectAnnotation(annotation); };
        }
    }
}
