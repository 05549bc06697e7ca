/*
 * Builds an editable overlay for one PDF page. Each non-blank span in the page's paragraph blocks
 * becomes a Grid on the overlay canvas, holding a read-only TextBlock and a hidden RichTextBox,
 * placed by normalized coordinates times page size and zoom. Clicking a Grid swaps it into edit
 * mode. Enter, Tab, a click on empty canvas or loss of focus swaps it back and, if the text
 * differs, raises TextChanged with the new text plus the span's geometry and formatting. A drag
 * selection opens a single floating toolbar that reformats the whole active element. Font sizes
 * are stored free of zoom and multiplied by _currentZoom when shown, so UpdateZoom can lay
 * everything out again from stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace PdfEditor.AI
{
    /// <summary>
    /// Canva-like inline text editor overlay.
    /// Creates transparent, clickable editable text regions on the PDF page.
    /// Each clickable area inherits exact font/size from PDF extraction.
    /// </summary>
    public class InlineTextEditor
    {
        /// <summary>
        /// Receives every element container and the toolbar; its own mouse-down and preview key
        /// handlers are hooked up in the constructor.
        /// </summary>
        private readonly Canvas _overlayCanvas;
        /// <summary>
        /// Page size that normalized span values are scaled by; CreateInlineText and UpdateZoom
        /// both multiply by these fields, not by the layout page's own size.
        /// </summary>
        private readonly double _pageWidth;
        private readonly double _pageHeight;
        /// <summary>
        /// Only layout pages whose PageIndex equals this value are turned into elements.
        /// </summary>
        private readonly int _pageIndex;
        /// <summary>
        /// Elements in creation order, which is also the order Tab moves through.
        /// </summary>
        private readonly List<InlineEditableText> _textElements = new List<InlineEditableText>();
        /// <summary>
        /// The element whose edit box is showing, or null; set by ActivateElement and cleared by
        /// DeactivateElement and ClearAll.
        /// </summary>
        private InlineEditableText? _activeElement;
        private InlineEditableText? _hoveredElement;
        /// <summary>
        /// Scale applied to stored font sizes and normalized coordinates; CreateTextContainer reads
        /// it, so it must be current before containers are built.
        /// </summary>
        private double _currentZoom = 1.0;
        /// <summary>
        /// True from a click on an element until mouse-up; while true, mouse moves over the active
        /// element extend the selection.
        /// </summary>
        private bool _isSelecting;
        /// <summary>
        /// Selection anchor and moving end, kept as TextPointer symbol offsets from the document
        /// start rather than character indexes; equal values mean no selection.
        /// </summary>
        private int _selectionStart;
        private int _selectionEnd;
        /// <summary>
        /// Ticks every 530 ms while an element is active and flips the caret rectangle's
        /// visibility; started in ActivateElement, stopped in DeactivateElement and Dispose.
        /// </summary>
        private DispatcherTimer? _cursorTimer;
        private bool _cursorVisible = true;
        /// <summary>
        /// Caret rectangle on the overlay canvas; while it is null, ToggleCursor returns without
        /// doing anything.
        /// </summary>
        private Rectangle? _cursorCaret;
        /// <summary>
        /// The toolbar currently on the canvas, if any; ShowFloatingToolbar removes the previous
        /// one before adding a new one.
        /// </summary>
        private Border? _floatingToolbar;

        /// <summary>
        /// Raised only from DeactivateElement, and only when the confirmed text differs from the
        /// element's CurrentText.
        /// </summary>
        public event EventHandler<InlineTextChangedEventArgs>? TextChanged;
        public event EventHandler<InlineTextSelectedEventArgs>? TextSelected;

        public InlineTextEditor(Canvas overlayCanvas, double pageWidth, double pageHeight, int pageIndex)
        {
            _overlayCanvas = overlayCanvas;
            _pageWidth = pageWidth;
            _pageHeight = pageHeight;
            _pageIndex = pageIndex;

            // The blink timer is created here but not started; it runs only while an element is in
            // edit mode.
            _cursorTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(530)
            };
            _cursorTimer.Tick += (s, e) => ToggleCursor();

            _overlayCanvas.MouseLeftButtonDown += Canvas_MouseDown;
            _overlayCanvas.PreviewKeyDown += Canvas_PreviewKeyDown;
        }

        /// <summary>
        /// Create clickable overlay elements for each text span from layout data.
        /// Each element is positioned exactly where the PDF text is.
        /// </summary>
        public void CreateFromLayout(LayoutResponse layout, double zoom = 1.0)
        {
            // Zoom is stored before ClearAll and element creation because CreateTextContainer
            // computes display size from _currentZoom. Calling this again replaces every existing
            // element.
            _currentZoom = zoom;
            ClearAll();

            foreach (var page in layout.Pages.Where(p => p.PageIndex == _pageIndex))
            {
                foreach (var block in page.Blocks)
                {
                    // Only blocks whose Kind is "paragraph" and that have at least one span
                    // produce elements; other kinds are skipped.
                    if (block.Kind != "paragraph" || !block.Spans.Any()) continue;

                    foreach (var span in block.Spans)
                    {
                        // Null, empty or whitespace-only spans get no element, so they cannot be
                        // clicked or edited.
                        if (string.IsNullOrWhiteSpace(span.Text)) continue;
                        CreateInlineText(span, block, page.Width, page.Height, zoom);
                    }
                }
            }
        }

        private void CreateInlineText(SpanDto span, BlockDto block, double pageWidth, double pageHeight, double zoom)
        {
            // A span value of zero or less falls back to its block's value, so a span that really
            // starts at x = 0 takes the block's x instead.
            double nx = span.Nx > 0 ? span.Nx : block.Nx;
            double ny = span.Ny > 0 ? span.Ny : block.Ny;
            double nw = span.Nw > 0 ? span.Nw : block.Nw;
            double nh = span.Nh > 0 ? span.Nh : block.Nh;

            // Normalized values are fractions of the page. For example, nx = 0.25 with _pageWidth
            // 600 and zoom 2 gives x = 0.25 × 600 × 2 = 300.
            double x = nx * _pageWidth * zoom;
            double y = ny * _pageHeight * zoom;
            double width = nw * _pageWidth * zoom;
            double height = nh * _pageHeight * zoom;

            // Use exact font size from PDF extraction
            double fontSize = span.FontSize > 0
                ? span.FontSize * zoom
                : EstimateFontSize(height, span.Text.Length, width);

            // Family and style come from FontMapper using the span's font name. Bold or italic is
            // set when either the span flag or the name-based detection reports it.
            string mappedFont = FontMapper.Map(span.FontName);
            var (fontBold, fontItalic) = FontMapper.DetectStyle(span.FontName);

            var fontWeight = (span.IsBold || fontBold) ? FontWeights.Bold : FontWeights.Normal;
            var fontStyle = (span.IsItalic || fontItalic) ? FontStyles.Italic : FontStyles.Normal;

            // Use exact color from PDF
            var textColor = Color.FromRgb(span.ColorR, span.ColorG, span.ColorB);
            if (span.ColorR == 0 && span.ColorG == 0 && span.ColorB == 0)
                textColor = Colors.Black;

            // FontSize is divided back by zoom so it is kept in page units. Span size 12 at zoom
            // 1.5 is displayed at 18 and stored as 12; an estimated display size of 18 at zoom 1.5
            // is also stored as 12.
            var element = new InlineEditableText
            {
                Id = Guid.NewGuid().ToString(),
                OriginalText = span.Text,
                PageIndex = _pageIndex,
                NormalizedX = nx,
                NormalizedY = ny,
                NormalizedWidth = nw,
                NormalizedHeight = nh,
                FontSize = fontSize / zoom,
                FontFamily = mappedFont,
                FontWeight = fontWeight,
                FontStyle = fontStyle,
                TextColor = textColor,
                CurrentText = span.Text
            };

            // The container is built after the element so its handlers can capture it. Container
            // is set before the element is listed, so UpdateZoom and ClearAll can reach it.
            var container = CreateTextContainer(element, x, y, width, height);
            element.Container = container;

            _overlayCanvas.Children.Add(container);
            _textElements.Add(element);
        }

        /// <summary>
        /// Create the visual container for an editable text element.
        /// Uses Canvas-like feel with transparent background that becomes visible on hover.
        /// </summary>
        private Grid CreateTextContainer(InlineEditableText element, double x, double y, double width, double height)
        {
            // Display size is the stored page-unit size times the current zoom.
            double displayFontSize = element.FontSize * _currentZoom;

            // Width is at least 20 so very narrow spans stay clickable. The Transparent brush,
            // unlike a null background, makes the whole area take mouse input. Tag links the Grid
            // back to its element.
            var container = new Grid
            {
                Width = Math.Max(width, 20),
                MinHeight = height,
                Tag = element,
                Background = Brushes.Transparent,
                ClipToBounds = false
            };

            // Hover/focus border
            var hoverBorder = new Border
            {
                BorderThickness = new Thickness(0),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, 59, 130, 246)),
                Background = Brushes.Transparent,
                CornerRadius = new CornerRadius(2),
                IsHitTestVisible = false
            };
            // The border starts at zero thickness and only becomes visible on hover or activation.
            element.HoverBorder = hoverBorder;

            // Display text (normal state - shows text pixel-perfect)
            var displayText = new TextBlock
            {
                Text = element.CurrentText,
                FontSize = displayFontSize,
                FontFamily = new FontFamily(element.FontFamily),
                FontWeight = element.FontWeight,
                FontStyle = element.FontStyle,
                Foreground = new SolidColorBrush(element.TextColor),
                Background = Brushes.Transparent,
                TextWrapping = TextWrapping.NoWrap,
                Padding = new Thickness(1, 0, 1, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.IBeam
            };
            element.DisplayText = displayText;

            // Edit box (shown on click, Canva-like toggle)
            var editBox = new RichTextBox
            {
                FontSize = displayFontSize,
                FontFamily = new FontFamily(element.FontFamily),
                FontWeight = element.FontWeight,
                FontStyle = element.FontStyle,
                Foreground = new SolidColorBrush(element.TextColor),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Margin = new Thickness(-2, -1, -2, -1),
                AcceptsReturn = false,
                Visibility = Visibility.Collapsed,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                IsDocumentEnabled = true,
                Document = new FlowDocument(new Paragraph(new Run(element.CurrentText)))
                {
                    LineHeight = 1.0,
                    PagePadding = new Thickness(0)
                }
            };
            // The edit box starts collapsed and holds the same text in one paragraph;
            // ActivateElement makes it visible.
            element.EditBox = editBox;

            // Selection highlight canvas
            var selectionCanvas = new Canvas
            {
                IsHitTestVisible = false,
                ClipToBounds = false
            };
            element.SelectionCanvas = selectionCanvas;

            // Grid children stack in the order they are added, so the edit box is drawn above the
            // TextBlock. The border and selection canvas are not hit-test visible, so clicks fall
            // through them to the container.
            container.Children.Add(hoverBorder);
            container.Children.Add(selectionCanvas);
            container.Children.Add(displayText);
            container.Children.Add(editBox);

            // Event handlers (Canva-like interactions)
            container.MouseEnter += (s, e) => OnElementMouseEnter(element);
            container.MouseLeave += (s, e) => OnElementMouseLeave(element);
            // Handlers capture the element directly rather than reading Tag, so each container
            // always acts on its own element.
            container.MouseLeftButtonDown += (s, e) => OnElementClick(element, e);
            container.MouseMove += (s, e) => OnElementMouseMove(element, e);
            container.MouseLeftButtonUp += (s, e) => OnElementMouseUp(element, e);

            // Every edit is mirrored into the hidden TextBlock at once, while CurrentText changes
            // only on deactivation.
            editBox.TextChanged += (s, e) => OnEditBoxTextChanged(element);
            editBox.LostFocus += (s, e) => OnEditBoxLostFocus(element);
            editBox.PreviewKeyDown += (s, e) => OnEditBoxKeyDown(element, e);

            // Position is set through Canvas attached properties, which UpdateZoom sets again and
            // ShowFloatingToolbar reads back.
            Canvas.SetLeft(container, x);
            Canvas.SetTop(container, y);

            return container;
        }

        #region Canva-like Interactions

        private void OnElementMouseEnter(InlineEditableText element)
        {
            // Hover styling is skipped for the active element, so the stronger focus border set by
            // ActivateElement is not overwritten.
            if (_activeElement == element) return;

            _hoveredElement = element;
            // Show hover border (Canva-like highlight)
            if (element.HoverBorder != null)
            {
                element.HoverBorder.BorderThickness = new Thickness(1);
                element.HoverBorder.Background = new SolidColorBrush(
                    Color.FromArgb(15, 59, 130, 246));
            }
        }

        private void OnElementMouseLeave(InlineEditableText element)
        {
            // Same guard on leave: the active element keeps its focus border when the pointer
            // moves away.
            if (_activeElement == element) return;

            _hoveredElement = null;
            if (element.HoverBorder != null)
            {
                element.HoverBorder.BorderThickness = new Thickness(0);
                element.HoverBorder.Background = Brushes.Transparent;
            }
        }

        private void OnElementClick(InlineEditableText element, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps it from reaching the overlay canvas's own
            // MouseLeftButtonDown handler.
            e.Handled = true;

            // Close any previously active element (Canva behavior)
            if (_activeElement != null && _activeElement != element)
            {
                // The previous element is confirmed first, so its TextChanged is raised before the
                // new element takes focus.
                DeactivateElement(_activeElement);
            }

            // ActivateElement selects all text; the caret placement that follows then moves the
            // caret to the click point.
            ActivateElement(element);

            // Click to position cursor inside text (Canva-like)
            if (element.EditBox != null)
            {
                var clickPoint = e.GetPosition(element.DisplayText);

                // Set cursor position
                PositionCursorAtPoint(element, clickPoint);
            }

            // Prepare for drag selection (Canva-like)
            _isSelecting = true;
            // The anchor is read after the caret moves. A click with no drag therefore leaves
            // start and end equal, and no toolbar appears on mouse-up.
            _selectionStart = GetCursorPosition(element);
            _selectionEnd = _selectionStart;
        }

        private void OnElementMouseMove(InlineEditableText element, MouseEventArgs e)
        {
            // Moves over inactive elements, or after mouse-up, are ignored.
            if (!_isSelecting || _activeElement != element) return;

            var currentPoint = e.GetPosition(element.DisplayText);
            PositionCursorAtPoint(element, currentPoint);
            if (element.EditBox != null)
            {
                // The stored offset is turned back into a TextPointer from the same document
                // start, matching how GetCursorPosition measured it. A null result leaves the
                // selection as it was.
                var anchor = element.EditBox.Document.ContentStart.GetPositionAtOffset(_selectionStart);
                if (anchor != null)
                    element.EditBox.Selection.Select(anchor, element.EditBox.CaretPosition);
            }
            _selectionEnd = GetCursorPosition(element);

            UpdateSelectionHighlight(element);
        }

        private void OnElementMouseUp(InlineEditableText element, MouseButtonEventArgs e)
        {
            // Selecting ends on any mouse-up over an element. The toolbar appears only if the drag
            // moved the caret and this element is still the active one.
            _isSelecting = false;

            // Show floating toolbar when text is selected (Canva-like)
            if (_selectionStart != _selectionEnd && _activeElement == element)
            {
                ShowFloatingToolbar(element);
            }
        }

        private void ActivateElement(InlineEditableText element)
        {
            // The active element is set first; callers are expected to deactivate any previous
            // element beforehand, as OnElementClick and the Tab path do.
            _activeElement = element;

            // Swap from display mode to edit mode
            if (element.DisplayText != null)
                element.DisplayText.Visibility = Visibility.Collapsed;

            if (element.EditBox != null)
            {
                element.EditBox.Visibility = Visibility.Visible;
                // Focus moves typing into the edit box, and from now on its LostFocus can close
                // the element.
                element.EditBox.Focus();
                element.EditBox.SelectAll();
            }

            // Show focus border (Canva blue highlight)
            if (element.HoverBorder != null)
            {
                element.HoverBorder.BorderThickness = new Thickness(2);
                element.HoverBorder.BorderBrush = new SolidColorBrush(
                    Color.FromRgb(59, 130, 246));
                element.HoverBorder.Background = new SolidColorBrush(
                    Color.FromArgb(25, 59, 130, 246));
            }

            _cursorTimer?.Start();
        }

        private void DeactivateElement(InlineEditableText element)
        {
            // An element missing either visual is left untouched, including _activeElement.
            if (element.EditBox == null || element.DisplayText == null) return;

            // Get updated text
            string newText = GetTextFromRichTextBox(element.EditBox);
            // The comparison uses the text with trailing line breaks trimmed. A repeated call on
            // an element that is already closed, such as the LostFocus that follows Tab, finds no
            // change and raises nothing.
            if (newText != element.CurrentText)
            {
                string oldText = element.CurrentText;
                element.CurrentText = newText;
                element.DisplayText.Text = newText;

                // Notify change
                TextChanged?.Invoke(this, new InlineTextChangedEventArgs
                {
                    ElementId = element.Id,
                    OldText = oldText,
                    NewText = newText,
                    PageIndex = element.PageIndex,
                    NormalizedX = element.NormalizedX,
                    NormalizedY = element.NormalizedY,
                    NormalizedWidth = element.NormalizedWidth,
                    NormalizedHeight = element.NormalizedHeight,
                    FontFamily = element.FontFamily,
                    FontSize = element.FontSize,
                    FontWeight = element.FontWeight,
                    FontStyle = element.FontStyle,
                    TextColor = element.TextColor
                });
            }

            // Switches back to display mode; the TextBlock already shows the edited text through
            // OnEditBoxTextChanged.
            element.EditBox.Visibility = Visibility.Collapsed;
            element.DisplayText.Visibility = Visibility.Visible;

            // Reset hover border
            if (element.HoverBorder != null)
            {
                element.HoverBorder.BorderThickness = new Thickness(0);
                element.HoverBorder.Background = Brushes.Transparent;
            }

            // Clear selection highlight
            element.SelectionCanvas?.Children.Clear();

            // Cleared only when this element is the active one. A late LostFocus for the previous
            // element, arriving after Tab has activated the next one, therefore leaves the new
            // active element in place.
            if (_activeElement == element)
                _activeElement = null;

            // The timer, caret and toolbar are shared, so they are reset on every deactivation,
            // even of an element that is no longer active.
            _cursorTimer?.Stop();
            RemoveCursor();
            HideFloatingToolbar();
        }

        private void OnEditBoxTextChanged(InlineEditableText element)
        {
            if (element.DisplayText != null && element.EditBox != null)
            {
                // Keeps the TextBlock in step with typing, so its text is already current when the
                // edit box collapses.
                string text = GetTextFromRichTextBox(element.EditBox);
                element.DisplayText.Text = text;
            }
        }

        private void OnEditBoxLostFocus(InlineEditableText element)
        {
            // Skip deactivation to allow toolbar interaction
            if (_floatingToolbar?.IsKeyboardFocusWithin == true) return;
            // Toolbar buttons are not focusable, so clicking them normally keeps focus in the edit
            // box. This check covers focus that does move into the toolbar.
            DeactivateElement(element);
        }

        private void OnEditBoxKeyDown(InlineEditableText element, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Drop what was typed since the box opened
                if (element.EditBox != null)
                {
                    // Escape writes CurrentText, the last confirmed text, back into the box before
                    // deactivating, so DeactivateElement sees no change and an earlier confirmed
                    // edit stays.
                    SetRichTextBoxText(element.EditBox, element.CurrentText);
                }
                // Handled stops the RichTextBox from also processing the key.
                DeactivateElement(element);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                // Enter confirms edit (like Canva)
                DeactivateElement(element);
                // Enter confirms unless the modifiers are exactly Shift, so Ctrl+Enter also
                // confirms and Shift+Enter alone is passed on to the edit box.
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // Tab moves to next text element (Canva-like)
                DeactivateElement(element);
                // The next element is the following one in creation order. On the last element,
                // Tab only confirms and leaves nothing active.
                ActivateNextElement(element);
                e.Handled = true;
            }
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Click on empty canvas area deselects (Canva-like)
            if (e.OriginalSource == _overlayCanvas && _activeElement != null)
            {
                // Only a press whose original source is the canvas itself counts; presses on
                // element containers are marked handled in OnElementClick.
                DeactivateElement(_activeElement);
            }
        }

        /// <summary>
        /// Keyboard shortcuts (Canva-like): Ctrl+B bold, Ctrl+I italic
        /// </summary>
        private void Canvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts act only while an element is in edit mode.
            if (_activeElement == null) return;

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.B:
                        ToggleBold(_activeElement);
                        e.Handled = true;
                        break;
                    case Key.I:
                        ToggleItalic(_activeElement);
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Position the edit box cursor at a specific point (Canva-like click-to-position)
        /// </summary>
        private void PositionCursorAtPoint(InlineEditableText element, Point point)
        {
            if (element.EditBox == null) return;

            // Get the text position
            var textPointer = element.EditBox.GetPositionFromPoint(point, true);
            if (textPointer != null)
            {
                // With snapToText set, GetPositionFromPoint returns the nearest text position; a
                // null result leaves the caret where it is.
                element.EditBox.CaretPosition = textPointer;
            }
        }

        private int GetCursorPosition(InlineEditableText element)
        {
            if (element.EditBox == null) return 0;
            var start = element.EditBox.Document.ContentStart;
            var caret = element.EditBox.CaretPosition;
            // The offset counts element boundaries as well as characters, so it only makes sense
            // when passed back to GetPositionAtOffset, as OnElementMouseMove does. Without an edit
            // box the result is 0.
            return start.GetOffsetToPosition(caret);
        }

        /// <summary>
        /// Draw selection highlight (Canva-like blue selection background)
        /// </summary>
        private void UpdateSelectionHighlight(InlineEditableText element)
        {
            if (element.SelectionCanvas == null || element.EditBox == null) return;

            // The old highlight is removed on every call, so an empty selection leaves none.
            element.SelectionCanvas.Children.Clear();

            if (_selectionStart == _selectionEnd) return;

            // Any exception from reading character rectangles is swallowed, leaving the canvas
            // cleared with no highlight.
            try
            {
                var selection = element.EditBox.Selection;
                if (!selection.IsEmpty)
                {
                    // Use TextRange rect for selection highlight
                    var rect = selection.Start.GetCharacterRect(LogicalDirection.Forward);
                    // One rectangle spans from the left edge at the selection start to the right
                    // edge at its end; it does not follow line breaks.
                    var endRect = selection.End.GetCharacterRect(LogicalDirection.Backward);

                    var highlight = new Rectangle
                    {
                        Fill = new SolidColorBrush(Color.FromArgb(80, 59, 130, 246)),
                        Width = Math.Max(endRect.Right - rect.Left, 2),
                        Height = Math.Max(rect.Height, element.FontSize * _currentZoom),
                        IsHitTestVisible = false
                    };

                    Canvas.SetLeft(highlight, rect.Left);
                    Canvas.SetTop(highlight, rect.Top);

                    element.SelectionCanvas.Children.Add(highlight);
                }
            }
            catch { }
        }

        private void ToggleCursor()
        {
            if (_cursorCaret == null) return;
            _cursorVisible = !_cursorVisible;
            _cursorCaret.Visibility = _cursorVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RemoveCursor()
        {
            if (_cursorCaret != null)
            {
                _overlayCanvas.Children.Remove(_cursorCaret);
                _cursorCaret = null;
            }
        }

        /// <summary>
        /// Show floating formatting toolbar (Canva-like selection toolbar)
        /// </summary>
        private void ShowFloatingToolbar(InlineEditableText element)
        {
            // Removing the old toolbar first keeps only one on the canvas; RefreshToolbar relies
            // on this to rebuild it with current state.
            HideFloatingToolbar();

            if (element.Container == null) return;

            var toolbar = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 30)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(70, 70, 70)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6, 3, 6, 3),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 12,
                    ShadowDepth = 4,
                    Opacity = 0.5,
                    Color = Colors.Black
                }
            };

            var stack = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            // Font family label (compact)
            var fontLabel = new TextBlock
            {
                Text = element.FontFamily.Length > 12 ? element.FontFamily.Substring(0, 12) + "…" : element.FontFamily,
                Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 180)),
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Font names longer than 12 characters are cut to their first 12 plus an ellipsis, so
            // a 15-character name shows 12 characters and "…".
            stack.Children.Add(fontLabel);

            // Decrease font size
            var decreaseBtn = CreateToolbarButton("−", "Decrease Size");
            // Each button applies its change, then puts keyboard focus back into the edit box so
            // typing continues in the element.
            decreaseBtn.Click += (s, e) => { ChangeFontSize(element, -0.5); element.EditBox?.Focus(); };
            stack.Children.Add(decreaseBtn);

            var sizeLabel = new TextBlock
            {
                Text = $"{element.FontSize:F0}",
                Foreground = Brushes.White,
                FontSize = 11,
                Width = 24,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(1, 0, 1, 0)
            };
            // Shows the stored page-unit size with no decimals, as read when the toolbar was
            // built.
            stack.Children.Add(sizeLabel);

            // Increase font size
            var increaseBtn = CreateToolbarButton("+", "Increase Size");
            increaseBtn.Click += (s, e) => { ChangeFontSize(element, 0.5); element.EditBox?.Focus(); };
            stack.Children.Add(increaseBtn);

            stack.Children.Add(CreateSeparator());

            // Bold
            var boldBtn = CreateToolbarButton("B", "Bold (Ctrl+B)", element.FontWeight == FontWeights.Bold);
            // Active-state colors are taken from the element's formatting at build time, which is
            // why every toggle rebuilds the toolbar.
            boldBtn.FontWeight = FontWeights.Bold;
            boldBtn.Click += (s, e) => { ToggleBold(element); element.EditBox?.Focus(); };
            stack.Children.Add(boldBtn);

            // Italic
            var italicBtn = CreateToolbarButton("I", "Italic (Ctrl+I)", element.FontStyle == FontStyles.Italic);
            italicBtn.FontStyle = FontStyles.Italic;
            italicBtn.Click += (s, e) => { ToggleItalic(element); element.EditBox?.Focus(); };
            stack.Children.Add(italicBtn);

            // Underline
            var underlineBtn = CreateToolbarButton("U", "Underline (Ctrl+U)", element.IsUnderline);
            underlineBtn.Click += (s, e) => { ToggleUnderline(element); element.EditBox?.Focus(); };
            // Underline visual
            if (element.IsUnderline)
            {
                // When underline is on, the caption becomes a TextBlock that carries the
                // decoration itself, so the button shows the state.
                var uContent = new TextBlock { Text = "U" };
                uContent.TextDecorations = System.Windows.TextDecorations.Underline;
                uContent.Foreground = Brushes.White;
                uContent.FontSize = 12;
                underlineBtn.Content = uContent;
            }
            stack.Children.Add(underlineBtn);

            // Strikethrough
            var strikeBtn = CreateToolbarButton("S", "Strikethrough", element.IsStrikethrough);
            strikeBtn.Click += (s, e) => { ToggleStrikethrough(element); element.EditBox?.Focus(); };
            if (element.IsStrikethrough)
            {
                var sContent = new TextBlock { Text = "S" };
                sContent.TextDecorations = System.Windows.TextDecorations.Strikethrough;
                sContent.Foreground = Brushes.White;
                sContent.FontSize = 12;
                strikeBtn.Content = sContent;
            }
            stack.Children.Add(strikeBtn);

            stack.Children.Add(CreateSeparator());

            // Color buttons
            var colors = new[] {
                Color.FromRgb(0, 0, 0),         // Black
                Color.FromRgb(220, 38, 38),     // Red
                Color.FromRgb(37, 99, 235),     // Blue
                Color.FromRgb(22, 163, 74),     // Green
                Color.FromRgb(128, 128, 128)    // Gray
            };

            // Each swatch is a Border rather than a Button, so it reacts to MouseLeftButtonDown.
            // The swatch equal to the element's color gets a thicker blue border.
            foreach (var color in colors)
            {
                var colorBtn = new Border
                {
                    Width = 16,
                    Height = 16,
                    Background = new SolidColorBrush(color),
                    BorderBrush = element.TextColor == color
                        ? new SolidColorBrush(Color.FromRgb(59, 130, 246))
                        : new SolidColorBrush(Color.FromRgb(100, 100, 100)),
                    BorderThickness = new Thickness(element.TextColor == color ? 2 : 1),
                    CornerRadius = new CornerRadius(3),
                    Margin = new Thickness(1, 4, 1, 4),
                    Cursor = Cursors.Hand
                };
                var capturedColor = color;
                colorBtn.MouseLeftButtonDown += (s, e) =>
                {
                    element.TextColor = capturedColor;
                    UpdateElementFormatting(element);
                    RefreshToolbar(element);
                    element.EditBox?.Focus();
                    // Marks the press handled so it goes no further up the tree.
                    e.Handled = true;
                };
                stack.Children.Add(colorBtn);
            }

            toolbar.Child = stack;

            // Position above the element
            double left = Canvas.GetLeft(element.Container);
            double top = Canvas.GetTop(element.Container);
            // The toolbar sits 44 units above the element, clamped at 0. For an element at top 20
            // it lands at 0 and overlaps the element.
            Canvas.SetLeft(toolbar, Math.Max(0, left));
            Canvas.SetTop(toolbar, Math.Max(0, top - 44));
            // The high Z index keeps the toolbar above every element container on the same canvas.
            Panel.SetZIndex(toolbar, 10000);

            _overlayCanvas.Children.Add(toolbar);
            _floatingToolbar = toolbar;
        }

        /// <summary>
        /// Thin vertical divider; with no Height set, it stretches to the height of the horizontal
        /// StackPanel.
        /// </summary>
        private static Rectangle CreateSeparator()
        {
            return new Rectangle
            {
                Width = 1,
                Fill = new SolidColorBrush(Color.FromRgb(80, 80, 80)),
                Margin = new Thickness(4, 3, 4, 3)
            };
        }

        /// <summary>
        /// Does nothing when no toolbar is shown.
        /// </summary>
        private void HideFloatingToolbar()
        {
            if (_floatingToolbar != null)
            {
                _overlayCanvas.Children.Remove(_floatingToolbar);
                _floatingToolbar = null;
            }
        }

        private Button CreateToolbarButton(string content, string tooltip, bool isActive = false)
        {
            // Focusable false keeps a click from pulling keyboard focus out of the edit box, which
            // would fire OnEditBoxLostFocus and close the element.
            var btn = new Button
            {
                Content = content,
                Width = 28,
                Height = 26,
                FontSize = 12,
                Margin = new Thickness(2, 0, 2, 0),
                Background = isActive
                    ? new SolidColorBrush(Color.FromRgb(70, 70, 70))
                    : Brushes.Transparent,
                Foreground = Brushes.White,
                BorderBrush = isActive
                    ? new SolidColorBrush(Color.FromRgb(59, 130, 246))
                    : new SolidColorBrush(Color.FromRgb(80, 80, 80)),
                BorderThickness = new Thickness(1),
                ToolTip = tooltip,
                Cursor = Cursors.Hand,
                Focusable = false
            };
            return btn;
        }

        #endregion

        #region Formatting Actions

        /// <summary>
        /// Toggles affect the whole element. Both visuals are updated, then the toolbar is rebuilt
        /// so its active states match.
        /// </summary>
        private void ToggleBold(InlineEditableText element)
        {
            element.FontWeight = element.FontWeight == FontWeights.Bold
                ? FontWeights.Normal
                : FontWeights.Bold;
            UpdateElementFormatting(element);
            RefreshToolbar(element);
        }

        private void ToggleItalic(InlineEditableText element)
        {
            element.FontStyle = element.FontStyle == FontStyles.Italic
                ? FontStyles.Normal
                : FontStyles.Italic;
            UpdateElementFormatting(element);
            RefreshToolbar(element);
        }

        private void ToggleUnderline(InlineEditableText element)
        {
            element.IsUnderline = !element.IsUnderline;
            UpdateElementFormatting(element);
            RefreshToolbar(element);
        }

        private void ToggleStrikethrough(InlineEditableText element)
        {
            element.IsStrikethrough = !element.IsStrikethrough;
            UpdateElementFormatting(element);
            RefreshToolbar(element);
        }

        private void ChangeFontSize(InlineEditableText element, double delta)
        {
            // The size is clamped to 4..96 page units. For example, 4.2 − 0.5 = 3.7 is raised to
            // 4. The toolbar is not rebuilt here.
            element.FontSize = Math.Max(4, Math.Min(96, element.FontSize + delta));
            UpdateElementFormatting(element);
        }

        private void UpdateElementFormatting(InlineEditableText element)
        {
            // Applies the stored formatting scaled by the current zoom, creating new family and
            // brush objects on each call.
            double displayFontSize = element.FontSize * _currentZoom;
            var fontFamily = new FontFamily(element.FontFamily);
            var brush = new SolidColorBrush(element.TextColor);

            var decorations = new TextDecorationCollection();
            if (element.IsUnderline) decorations.Add(System.Windows.TextDecorations.Underline);
            // Underline and strikethrough go only to the TextBlock; the edit box gets size,
            // family, weight, style and color.
            if (element.IsStrikethrough) decorations.Add(System.Windows.TextDecorations.Strikethrough);

            if (element.DisplayText != null)
            {
                element.DisplayText.FontSize = displayFontSize;
                element.DisplayText.FontFamily = fontFamily;
                element.DisplayText.FontWeight = element.FontWeight;
                element.DisplayText.FontStyle = element.FontStyle;
                element.DisplayText.Foreground = brush;
                element.DisplayText.TextDecorations = decorations;
            }

            if (element.EditBox != null)
            {
                element.EditBox.FontSize = displayFontSize;
                element.EditBox.FontFamily = fontFamily;
                element.EditBox.FontWeight = element.FontWeight;
                element.EditBox.FontStyle = element.FontStyle;
                element.EditBox.Foreground = brush;
            }
        }

        private void RefreshToolbar(InlineEditableText element)
        {
            // Rebuilds only when a toolbar is showing and this element is active, so keyboard
            // shortcuts without a selection do not open a toolbar.
            if (_floatingToolbar != null && _activeElement == element)
            {
                ShowFloatingToolbar(element);
            }
        }

        #endregion

        #region Helpers

        private void ActivateNextElement(InlineEditableText current)
        {
            int idx = _textElements.IndexOf(current);
            // IndexOf gives -1 for an element not in the list, and then nothing is activated.
            if (idx >= 0 && idx < _textElements.Count - 1)
            {
                var next = _textElements[idx + 1];
                ActivateElement(next);
            }
        }

        private string GetTextFromRichTextBox(RichTextBox rtb)
        {
            var textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            // A TextRange over the whole document ends with the paragraph break, which TrimEnd
            // removes. Any other trailing line breaks go too; leading breaks and trailing spaces
            // stay.
            return textRange.Text.TrimEnd('\r', '\n');
        }

        private void SetRichTextBoxText(RichTextBox rtb, string text)
        {
            // Replaces all blocks with one paragraph. This raises the edit box's TextChanged,
            // which refreshes the TextBlock.
            rtb.Document.Blocks.Clear();
            rtb.Document.Blocks.Add(new Paragraph(new Run(text)));
        }

        private double EstimateFontSize(double height, int textLength, double width)
        {
            // Starts from height / 1.2, caps it by width / (length × 0.55), then clamps to 8..48.
            // For example, height 24, width 100 and 10 characters give 20 and about 18.2, so the
            // result is about 18.2.
            double fontSize = height / 1.2;
            if (textLength > 0)
            {
                double charWidth = width / (textLength * 0.55);
                fontSize = Math.Min(fontSize, charWidth);
            }
            return Math.Max(8, Math.Min(48, fontSize));
        }

        public IEnumerable<InlineEditableText> GetChangedElements()
        {
            // Evaluated lazily on enumeration, against CurrentText. CurrentText changes only when
            // an element closes, so text still being typed in an open box is not counted.
            return _textElements.Where(e => e.CurrentText != e.OriginalText);
        }

        public IEnumerable<InlineEditableText> GetAllElements()
        {
            // Returns the live list rather than a copy, so it reflects later CreateFromLayout or
            // ClearAll calls.
            return _textElements;
        }

        public void UpdateZoom(double zoom)
        {
            // Uses the same formula as CreateInlineText, so containers land where they would if
            // built at this zoom. Font sizes are rescaled through UpdateElementFormatting because
            // they are stored in page units.
            _currentZoom = zoom;
            foreach (var element in _textElements)
            {
                if (element.Container != null)
                {
                    double x = element.NormalizedX * _pageWidth * zoom;
                    double y = element.NormalizedY * _pageHeight * zoom;
                    double width = element.NormalizedWidth * _pageWidth * zoom;
                    double height = element.NormalizedHeight * _pageHeight * zoom;

                    Canvas.SetLeft(element.Container, x);
                    Canvas.SetTop(element.Container, y);
                    element.Container.Width = Math.Max(width, 20);
                    element.Container.MinHeight = height;

                    UpdateElementFormatting(element);
                }
            }
        }

        public void ClearAll()
        {
            // Removes the toolbar and every container from the canvas, then forgets all elements
            // along with the active and hovered references.
            HideFloatingToolbar();
            foreach (var element in _textElements)
            {
                if (element.Container != null)
                    _overlayCanvas.Children.Remove(element.Container);
            }
            _textElements.Clear();
            _activeElement = null;
            _hoveredElement = null;
        }

        public void Dispose()
        {
            // Stops the blink timer, then clears all elements.
            _cursorTimer?.Stop();
            ClearAll();
        }

        #endregion
    }
}
