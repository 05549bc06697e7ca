/*
 * Builds and manages an interactive WPF layer of text overlays and form-field inputs on a canvas
 * laid over one rendered page. Initialize binds the canvas, page size and page index.
 * CreateEditableOverlays then turns layout spans and table cells into EditableTextBlock records,
 * each backed by a Border holding a read-only TextBlock, a hidden TextBox and a hidden drag
 * handle. Positions are kept as fractions of the page size and multiplied by the page size and the
 * shared _currentZoom to get canvas pixels, so UpdateZoom can relayout without the layout data.
 * Clicks select a block and rebuild one formatting toolbar, double clicks swap in the TextBox, and
 * commits, drags and formatting changes are reported through TextEdited, TextMoved and
 * FormattingChanged, while GetEditedBlocks compares current text and position with the originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PdfEditor.AI
{
    /// <summary>
    /// Service for managing editable text overlays on PDF pages.
    /// Allows users to click on text, edit it, and then save changes back to PDF.
    /// </summary>
    public class EditableTextService
    {
        /// <summary>
        /// Every text overlay created for the current page, in creation order; the same list is
        /// exposed live through EditableBlocks, and DeleteBlock and ClearOverlays are the methods
        /// that remove from it.
        /// </summary>
        private readonly List<EditableTextBlock> _editableBlocks = new();
        /// <summary>
        /// Controls made by CreateFormFieldInput, kept apart from the text overlays so
        /// CreateFormFieldOverlays can remove just its own earlier inputs before adding new ones.
        /// </summary>
        private readonly List<FrameworkElement> _formFieldInputs = new();
        /// <summary>
        /// Null until Initialize runs; every method that adds or removes canvas children checks it
        /// and does nothing while it is null.
        /// </summary>
        private Canvas? _overlayCanvas;
        /// <summary>
        /// Unzoomed page size in canvas units; a normalized coordinate times this size times the
        /// zoom gives a pixel offset, e.g. 0.25 of a 600-wide page at zoom 2 lands at x = 300.
        /// </summary>
        private double _pageWidth;
        private double _pageHeight;
        /// <summary>
        /// Only layout pages and form fields with this index get overlays, and it is copied into
        /// each block's PageIndex.
        /// </summary>
        private int _currentPageIndex;
        /// <summary>
        /// Drag state shared by all blocks' handles: the block being dragged, the pointer's canvas
        /// position and the container's Left/Top when the handle was pressed, and a flag that
        /// MouseMove and MouseLeftButtonUp test together with the block identity.
        /// </summary>
        private EditableTextBlock? _draggingBlock;
        private Point _dragStartPoint;
        private Point _dragStartPosition;
        private bool _isDragging;
        
        // Current selection for formatting
        private EditableTextBlock? _selectedBlock;
        /// <summary>
        /// The single toolbar Border currently on the canvas, or null; ShowFormattingToolbar
        /// removes the previous one before adding a new one, so there is at most one.
        /// </summary>
        private Border? _formattingToolbar;
        
        /// <summary>
        /// Event raised when a text block is edited.
        /// </summary>
        public event EventHandler<TextEditedEventArgs>? TextEdited;
        
        /// <summary>
        /// Event raised when a text block is moved.
        /// </summary>
        public event EventHandler<TextBlockMovedEventArgs>? TextMoved;
        
        /// <summary>
        /// Event raised when formatting is changed.
        /// </summary>
        public event EventHandler<TextFormattingChangedEventArgs>? FormattingChanged;
        
        /// <summary>
        /// Available fonts in the system.
        /// </summary>
        public static readonly string[] AvailableFonts = new[]
        {
            "Arial", "Times New Roman", "Calibri", "Cambria", "Consolas",
            "Georgia", "Verdana", "Tahoma", "Segoe UI", "Comic Sans MS",
            "Courier New", "Trebuchet MS", "Impact", "Palatino Linotype"
        };
        
        /// <summary>
        /// Common font sizes.
        /// </summary>
        public static readonly double[] AvailableSizes = new double[]
        {
            8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32, 36, 48, 72
        };
        
        /// <summary>
        /// Gets all editable text blocks on the current page.
        /// </summary>
        public IReadOnlyList<EditableTextBlock> EditableBlocks => _editableBlocks;
        
        /// <summary>
        /// Gets the currently selected text block.
        /// </summary>
        public EditableTextBlock? SelectedBlock => _selectedBlock;

        /// <summary>
        /// Initializes the service with the overlay canvas.
        /// </summary>
        public void Initialize(Canvas overlayCanvas, double pageWidth, double pageHeight, int pageIndex)
        {
            // The canvas and page metrics must be set before any Create method runs, since those
            // return early without a canvas and scale positions by this page size; the canvas
            // deselect handler is attached here as well.
            _overlayCanvas = overlayCanvas;
            _pageWidth = pageWidth;
            _pageHeight = pageHeight;
            _currentPageIndex = pageIndex;
            
            // Handle canvas click to deselect
            _overlayCanvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
        }
        
        /// <summary>
        /// Block containers and the move handle mark their presses handled, so this bubbling
        /// handler sees only presses not consumed below, and the OriginalSource test limits
        /// deselection further to presses whose source is the canvas itself.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If clicked on empty canvas, deselect current block
            if (e.OriginalSource == _overlayCanvas)
            {
                DeselectCurrentBlock();
            }
        }

        /// <summary>
        /// Creates editable overlays from layout response.
        /// Creates overlays for text blocks (paragraphs) and for table cells.
        /// </summary>
        public void CreateEditableOverlays(LayoutResponse layout, double zoom = 1.0)
        {
            // Without Initialize there is no canvas, so nothing is cleared or created.
            if (_overlayCanvas == null) return;
            
            // The zoom is stored before any container is built because CreateEditableContainer
            // reads _currentZoom for its font size, and the drag handlers read it later to clamp
            // and normalize positions.
            _currentZoom = zoom;
            // Rebuilding starts from an empty state: earlier text overlays, the toolbar, the
            // selection and form-field-like controls are removed, so repeated calls do not stack
            // overlays.
            ClearOverlays();
            
            // The layout may hold several pages; only the one whose index matches the Initialize
            // page is used, and a layout without it leaves the canvas empty.
            IEnumerable<LayoutPageDto> layoutPages = layout.Pages
                .Where(p => p.PageIndex == _currentPageIndex);
                
            foreach (var page in layoutPages)
            {
                foreach (var block in page.Blocks)
                {
                    // Block kinds other than "paragraph" and "table" get no overlay, and neither
                    // does a paragraph with no spans or a table block without Table data.
                    if (block.Kind == "paragraph" && block.Spans.Any())
                    {
                        CreateEditableLines(block, page.Width, page.Height, zoom);
                    }
                    else if (block.Kind == "table" && block.Table != null)
                    {
                        // Each table cell gets its own editable overlay
                        CreateEditableTable(block, page.Width, page.Height, zoom);
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates input overlays for form fields.
        /// </summary>
        public void CreateFormFieldOverlays(FormFieldResult formFields, double zoom = 1.0, Point origin = default)
        {
            if (_overlayCanvas == null) return;
            
            // Form inputs use the zoom only through the argument, but storing it also changes the
            // zoom that later text-overlay drags and font size changes use.
            _currentZoom = zoom;
            // The inputs of an earlier call are removed first (only those: other controls on the
            // canvas stay), so calling it twice does not stack duplicates.
            foreach (var input in _formFieldInputs)
                _overlayCanvas.Children.Remove(input);
            _formFieldInputs.Clear();
            // Only fields on the current page get inputs; each is offset by origin, which the text
            // overlays do not use.
            IEnumerable<DetectedFormField> fieldsOnPage = formFields.Fields.Where(f => f.PageIndex == _currentPageIndex);
            
            foreach (var field in fieldsOnPage)
            {
                CreateFormFieldInput(field, zoom, origin);
            }
        }
        
        /// <summary>
        /// Creates editable overlay for a text block.
        /// </summary>
        private void CreateEditableLines(BlockDto block, double pageWidth, double pageHeight, double zoom)
        {
            if (_overlayCanvas == null) return;
            
            // Use individual spans for precise positioning instead of paragraph block
            // This ensures each text run stays in its original location
            foreach (var span in block.Spans)
            {
                // Blank or whitespace-only spans produce no overlay, so they can never be edited
                // or reported later.
                if (string.IsNullOrWhiteSpace(span.Text)) continue;
                
                // Use span's own bbox if available, otherwise fall back to the block's bbox
                double spanNx = span.Nx > 0 ? span.Nx : block.Nx;
                // Each of the four coordinates falls back to the block's value on its own when the
                // span value is zero or negative, so a span that truly starts at 0 takes the
                // block's value; e.g. span Nx 0 with block Nx 0.1 gives 0.1.
                double spanNy = span.Ny > 0 ? span.Ny : block.Ny;
                double spanNw = span.Nw > 0 ? span.Nw : block.Nw;
                double spanNh = span.Nh > 0 ? span.Nh : block.Nh;
                
                // Calculate exact pixel position for this span
                double x = spanNx * _pageWidth * zoom;
                // Pixel rectangle is fraction × page size × zoom, e.g. Ny 0.1 on an 800-high page
                // at zoom 1.5 gives y = 120.
                double y = spanNy * _pageHeight * zoom;
                double width = spanNw * _pageWidth * zoom;
                double height = spanNh * _pageHeight * zoom;
                
                // Font size: prefer span's detected size, fallback to estimation
                double fontSize;
                if (span.FontSize > 0)
                {
                    // A detected size is in unzoomed units, so it is scaled here for display and
                    // divided back when stored: 12 at zoom 1.5 shows as 18 and is stored as 12.
                    fontSize = span.FontSize * zoom;
                }
                else
                {
                    // The estimate works in zoomed pixels like height and width, and is divided by
                    // zoom when stored in FontSize below.
                    fontSize = EstimateFontSize(height, span.Text.Length, width);
                }
                
                // Detect font style from span
                var (fontFamily, fontWeight, fontStyle) = DetectFontStyle(span.FontName ?? "", span.Text);
                
                // Apply span-level bold/italic if detected
                if (span.IsBold) fontWeight = FontWeights.Bold;
                // Span flags can only switch bold or italic on; a font name that already implies
                // bold stays bold even when IsBold is false.
                if (span.IsItalic) fontStyle = FontStyles.Italic;
                
                // Get text color from span
                var textColor = Color.FromRgb(span.ColorR, span.ColorG, span.ColorB);
                if (span.ColorR == 0 && span.ColorG == 0 && span.ColorB == 0)
                {
                    textColor = Colors.Black;
                }
                
                // The original text and position are kept beside the current ones so
                // GetEditedBlocks can detect changes, and FontSize is stored divided by zoom so it
                // stays valid when UpdateZoom rescales.
                var editBlock = new EditableTextBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    OriginalText = span.Text, // Use exact span text
                    CurrentText = span.Text,
                    NormalizedX = spanNx,
                    NormalizedY = spanNy,
                    OriginalNormalizedX = spanNx,
                    OriginalNormalizedY = spanNy,
                    NormalizedWidth = spanNw,
                    NormalizedHeight = spanNh,
                    PageIndex = _currentPageIndex,
                    FontSize = fontSize / zoom,
                    FontFamily = fontFamily,
                    FontWeight = fontWeight,
                    FontStyle = fontStyle,
                    TextColor = textColor,
                    IsEditing = false
                };
                
                // Create the overlay at exact position
                var container = CreateEditableContainer(editBlock, x, y, width, height);
                // The block keeps its container so selection, zoom and delete can reach the visual
                // without searching the canvas.
                editBlock.UIElement = container;
                
                _overlayCanvas.Children.Add(container);
                // Canvas child and list entry are added together; DeleteBlock and ClearOverlays
                // take both away.
                _editableBlocks.Add(editBlock);
            }
        }
        
        /// <summary>
        /// Estimates font size based on block height and text length.
        /// </summary>
        private double EstimateFontSize(double height, int textLength, double width)
        {
            // Start with height-based estimation
            double fontSize = height / 1.2;
            
            // Adjust for text length vs available width
            if (textLength > 0)
            {
                // Two limits are taken: height / 1.2 for line spacing, and width spread over
                // characters assumed 0.55 em wide. E.g. height 30, width 120, 10 characters gives
                // 25 against 120 / 5.5 ≈ 21.8, so 21.8 is kept, then clamped to 8..48. A length of
                // zero skips the width limit.
                double charWidth = width / (textLength * 0.55); // Approximate character width ratio
                fontSize = Math.Min(fontSize, charWidth);
            }
            
            // Clamp to reasonable range
            return Math.Max(8, Math.Min(48, fontSize));
        }
        
        /// <summary>
        /// Detects font family, weight, and style from PDF font name and text content.
        /// </summary>
        private (string fontFamily, FontWeight fontWeight, FontStyle fontStyle) DetectFontStyle(string pdfFontName, string text)
        {
            // These defaults apply when the name is empty or matches no FontMap key: Segoe UI,
            // normal weight, normal style.
            string fontFamily = "Segoe UI";
            var fontWeight = FontWeights.Normal;
            var fontStyle = FontStyles.Normal;
            
            if (!string.IsNullOrEmpty(pdfFontName))
            {
                // Map common PDF font names to system fonts
                var fontNameLower = pdfFontName.Replace("-", "").Replace(" ", "");
                
                // Hyphens and spaces are stripped from both the name and each key before a
                // case-insensitive prefix test, so "Arial-BoldMT" becomes "ArialBoldMT" and
                // matches key "Arial"; the first key in the dictionary's enumeration that matches
                // wins.
                foreach (var mapping in FontMap)
                {
                    if (fontNameLower.StartsWith(mapping.Key.Replace("-", ""), StringComparison.OrdinalIgnoreCase))
                    {
                        fontFamily = mapping.Value;
                        break;
                    }
                }
                
                // Detect bold from font name
                var upperName = pdfFontName.ToUpperInvariant();
                // Weight comes from substrings of the raw upper-cased name with hyphens kept, e.g.
                // "Times-Bold" contains "BOLD"; a "-B" anywhere in the name also counts.
                if (upperName.Contains("BOLD") || upperName.Contains("-B"))
                {
                    fontWeight = FontWeights.Bold;
                }
                
                // Detect italic from font name
                if (upperName.Contains("ITALIC") || upperName.Contains("OBLIQUE") || upperName.Contains("-I"))
                {
                    // Italic follows the same rule with "ITALIC", "OBLIQUE" or "-I", so
                    // "Helvetica-Oblique" turns italic.
                    fontStyle = FontStyles.Italic;
                }
            }
            
            return (fontFamily, fontWeight, fontStyle);
        }
        
        /// <summary>
        /// Maps PDF font name to system font family.
        /// </summary>
        public static string MapPdfFont(string pdfFontName)
        {
            // Same prefix lookup as DetectFontStyle, but returns only the family; an empty or null
            // name gives Segoe UI at once.
            if (string.IsNullOrEmpty(pdfFontName)) return "Segoe UI";
            
            var fontNameNormalized = pdfFontName.Replace("-", "").Replace(" ", "");
            
            foreach (var mapping in FontMap)
            {
                if (fontNameNormalized.StartsWith(mapping.Key.Replace("-", ""), StringComparison.OrdinalIgnoreCase))
                {
                    return mapping.Value;
                }
            }
            
            return FontMap.TryGetValue(pdfFontName, out var font) ? font : "Segoe UI";
        }
        
        /// <summary>
        /// Zoom used by every container built later, by drag clamping and normalizing, and by
        /// ApplyFontSize; CreateEditableOverlays, CreateFormFieldOverlays and UpdateZoom set it.
        /// </summary>
        private double _currentZoom = 1.0;
        
        /// <summary>
        /// Creates the editable container with text display and edit elements.
        /// </summary>
        private Border CreateEditableContainer(EditableTextBlock block, double x, double y, double width, double height)
        {
            // Both text elements share one font and one brush so they look alike when swapped;
            // their size is the stored unzoomed FontSize times the current zoom.
            var fontFamily = new FontFamily(block.FontFamily);
            var textBrush = new SolidColorBrush(block.TextColor);
            // Set exact font size - NO minimum constraint
            double exactFontSize = block.FontSize * _currentZoom;
            
            // Display text element (shown when not editing)
            var displayText = new TextBlock
            {
                Text = block.CurrentText,
                FontSize = exactFontSize,
                FontFamily = fontFamily,
                FontWeight = block.FontWeight,
                FontStyle = block.FontStyle,
                Foreground = textBrush,
                Background = new SolidColorBrush(Color.FromArgb(20, 59, 130, 246)),
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.None,
                Padding = new Thickness(2),
                MinWidth = width,
                MinHeight = height,
                VerticalAlignment = VerticalAlignment.Top
            };
            
            // Edit text box (shown when editing)
            var editBox = new TextBox
            {
                Text = block.CurrentText,
                FontSize = exactFontSize,
                FontFamily = fontFamily,
                FontWeight = block.FontWeight,
                FontStyle = block.FontStyle,
                Foreground = textBrush,
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                BorderThickness = new Thickness(2),
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                Padding = new Thickness(2),
                MinWidth = width,
                MinHeight = height,
                Visibility = Visibility.Collapsed,
                VerticalAlignment = VerticalAlignment.Top,
                VerticalContentAlignment = VerticalAlignment.Top
            };
            
            // Move handle - appears when selected
            var moveHandle = new Rectangle
            {
                Width = 12,
                Height = 12,
                Fill = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                Cursor = Cursors.SizeAll,
                Visibility = Visibility.Collapsed,
                ToolTip = "Drag to move"
            };
            
            // Container border
            var container = new Border
            {
                MinWidth = width,
                MinHeight = height,
                Background = Brushes.Transparent,
                Cursor = Cursors.IBeam,
                Tag = block,
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(2)
            };
            
            // Grid to hold display + edit + handle
            var grid = new Grid();
            // All three children sit in the grid's single cell, so the TextBox covers the
            // TextBlock exactly and only Visibility decides which one shows.
            grid.Children.Add(displayText);
            grid.Children.Add(editBox);
            grid.Children.Add(moveHandle);
            moveHandle.HorizontalAlignment = HorizontalAlignment.Left;
            moveHandle.VerticalAlignment = VerticalAlignment.Top;
            // Negative margins pull the 12-pixel handle half outside the container's top-left
            // corner.
            moveHandle.Margin = new Thickness(-6, -6, 0, 0);
            
            container.Child = grid;
            
            // Store references
            block.DisplayElement = displayText;
            // The block holds its display, edit and handle elements so editing, formatting,
            // selection and zoom can update them directly.
            block.EditElement = editBox;
            block.MoveHandle = moveHandle;
            
            // Mouse events
            container.MouseLeftButtonDown += (s, e) =>
            {
                // A single press selects only while not editing; the second press of a double
                // click has ClickCount 2 and starts editing, after its first press already
                // selected the block. Marking the event handled keeps the canvas handler from
                // deselecting.
                if (e.ClickCount == 1 && !block.IsEditing)
                {
                    // Single click: select
                    SelectBlock(block);
                    e.Handled = true;
                }
                else if (e.ClickCount == 2)
                {
                    // Double click: edit
                    StartEditing(block);
                    e.Handled = true;
                }
            };
            
            // Move handle drag
            moveHandle.MouseLeftButtonDown += (s, e) =>
            {
                // Pointer and container positions are recorded in canvas coordinates so later
                // moves are pure deltas, and the mouse is captured so MouseMove and
                // MouseLeftButtonUp keep reaching the handle when the pointer leaves it.
                _draggingBlock = block;
                _dragStartPoint = e.GetPosition(_overlayCanvas);
                _dragStartPosition = new Point(Canvas.GetLeft(container), Canvas.GetTop(container));
                _isDragging = true;
                moveHandle.CaptureMouse();
                e.Handled = true;
            };
            
            moveHandle.MouseMove += (s, e) =>
            {
                if (_isDragging && _draggingBlock == block)
                {
                    var currentPos = e.GetPosition(_overlayCanvas);
                    double deltaX = currentPos.X - _dragStartPoint.X;
                    double deltaY = currentPos.Y - _dragStartPoint.Y;
                    
                    // The new Left/Top is clamped to stay inside the zoomed page: on a 600-wide
                    // page at zoom 1, a 100-wide container starting at 450 and dragged 80 right
                    // stops at 500. If the container is wider than the page, the upper bound is
                    // negative and Max pins it to 0.
                    double newX = Math.Max(0, Math.Min(_pageWidth * _currentZoom - container.ActualWidth, 
                        _dragStartPosition.X + deltaX));
                    double newY = Math.Max(0, Math.Min(_pageHeight * _currentZoom - container.ActualHeight, 
                        _dragStartPosition.Y + deltaY));
                    
                    Canvas.SetLeft(container, newX);
                    Canvas.SetTop(container, newY);
                }
            };
            
            moveHandle.MouseLeftButtonUp += (s, e) =>
            {
                if (_isDragging && _draggingBlock == block)
                {
                    _isDragging = false;
                    moveHandle.ReleaseMouseCapture();
                    
                    // Update normalized position
                    double newX = Canvas.GetLeft(container);
                    double newY = Canvas.GetTop(container);
                    
                    // Converting back to fractions of the page lets the move survive zoom changes
                    // and makes GetEditedBlocks report it; e.g. Left 500 on a 600 page at zoom 1
                    // gives 0.833.
                    block.NormalizedX = newX / (_pageWidth * _currentZoom);
                    block.NormalizedY = newY / (_pageHeight * _currentZoom);
                    
                    // TextMoved fires once per drag, on release, not during the move.
                    TextMoved?.Invoke(this, new TextBlockMovedEventArgs
                    {
                        BlockId = block.Id,
                        NewNormalizedX = block.NormalizedX,
                        NewNormalizedY = block.NormalizedY
                    });
                    
                    _draggingBlock = null;
                }
            };
            
            // Hover raises the tint from alpha 20 to 50 and draws a thin border; a block being
            // edited keeps its look.
            container.MouseEnter += (s, e) =>
            {
                if (!block.IsEditing)
                {
                    displayText.Background = new SolidColorBrush(Color.FromArgb(50, 59, 130, 246));
                    container.BorderThickness = new Thickness(1);
                    container.BorderBrush = new SolidColorBrush(Color.FromArgb(150, 59, 130, 246));
                }
            };
            
            container.MouseLeave += (s, e) =>
            {
                // A selected block keeps its hover tint when the pointer leaves, so the selection
                // look is not lost; DeselectCurrentBlock resets the tint later.
                if (!block.IsEditing && block != _selectedBlock)
                {
                    displayText.Background = new SolidColorBrush(Color.FromArgb(20, 59, 130, 246));
                    container.BorderThickness = new Thickness(0);
                }
            };
            
            // Edit box events
            editBox.LostFocus += (s, e) =>
            {
                // Check if focus moved to formatting toolbar - don't deselect in that case
                if (_formattingToolbar != null && _formattingToolbar.IsKeyboardFocusWithin)
                    return;
                // When focus moves into the formatting toolbar the edit stays open, so the toolbar
                // can change the block being typed in; any other focus loss commits the text.
                StopEditing(block);
            };
            
            editBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    // Restore original text
                    editBox.Text = block.CurrentText;
                    // The TextBox is reset to the last committed text first, and cancelled: true
                    // skips the compare, so no TextEdited event fires.
                    StopEditing(block, cancelled: true);
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Ctrl+Enter commits the edit
                    StopEditing(block);
                    // Only Ctrl alone with Enter commits; plain Enter inserts a line break because
                    // AcceptsReturn is set, and Ctrl+Shift+Enter does not match the exact modifier
                    // test.
                    e.Handled = true;
                }
            };
            
            // The container is placed in canvas coordinates before it is returned; the caller adds
            // it to the canvas.
            Canvas.SetLeft(container, x);
            Canvas.SetTop(container, y);
            
            return container;
        }
        
        /// <summary>
        /// Selects a text block (deselects any previously selected block).
        /// </summary>
        public void SelectBlock(EditableTextBlock block)
        {
            // Deselect previous block
            if (_selectedBlock != null && _selectedBlock != block)
            {
                // Reselecting the same block skips deselection, but the toolbar is still rebuilt
                // below.
                DeselectCurrentBlock();
            }
            
            _selectedBlock = block;
            
            // Show selection visual
            var container = block.UIElement;
            if (container != null)
            {
                container.BorderThickness = new Thickness(2);
                // Selection uses a solid 2-pixel border, heavier than the hover border, and
                // reveals the drag handle.
                container.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                
                // Show move handle
                if (block.MoveHandle != null)
                {
                    block.MoveHandle.Visibility = Visibility.Visible;
                }
            }
            
            // Show formatting toolbar
            ShowFormattingToolbar(block);
        }
        
        /// <summary>
        /// Deselects the currently selected text block.
        /// </summary>
        public void DeselectCurrentBlock()
        {
            // The border, handle and tint of the block being left are reset; the selection is
            // cleared and the toolbar hidden even when nothing was selected.
            if (_selectedBlock != null)
            {
                var container = _selectedBlock.UIElement;
                if (container != null)
                {
                    container.BorderThickness = new Thickness(0);
                    
                    // Hide move handle
                    if (_selectedBlock.MoveHandle != null)
                    {
                        _selectedBlock.MoveHandle.Visibility = Visibility.Collapsed;
                    }
                    
                    // Reset display element background
                    if (_selectedBlock.DisplayElement != null)
                    {
                        // The tint returns to the resting alpha 20 because MouseLeave skipped that
                        // reset while the block was selected.
                        _selectedBlock.DisplayElement.Background = new SolidColorBrush(Color.FromArgb(20, 59, 130, 246));
                    }
                }
            }
            
            _selectedBlock = null;
            HideFormattingToolbar();
        }
        
        /// <summary>
        /// Shows the formatting toolbar for the selected block.
        /// </summary>
        private void ShowFormattingToolbar(EditableTextBlock block)
        {
            // Without a canvas there is nowhere to show it; otherwise the whole toolbar is rebuilt
            // from the block's current state, which is how the size text and the bold and italic
            // buttons pick up changes.
            if (_overlayCanvas == null) return;
            
            // Remove existing toolbar
            HideFormattingToolbar();
            
            // Create toolbar
            var toolbarBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(45, 45, 45)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(80, 80, 80)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 4, 6, 4),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 8,
                    ShadowDepth = 2,
                    Opacity = 0.3
                }
            };
            
            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            
            // Font family dropdown
            var fontCombo = new ComboBox
            {
                Width = 120,
                Height = 24,
                FontSize = 11,
                Margin = new Thickness(0, 0, 6, 0),
                ItemsSource = AvailableFonts,
                SelectedItem = block.FontFamily,
                ToolTip = "Font Family"
            };
            // SelectedItem is set in the initializer before this handler is attached, so the
            // initial selection does not call ApplyFontFamily; a family not in AvailableFonts
            // leaves the box empty.
            fontCombo.SelectionChanged += (s, e) =>
            {
                if (fontCombo.SelectedItem is string fontFamily)
                {
                    ApplyFontFamily(block, fontFamily);
                }
            };
            
            // Font size dropdown
            var sizeCombo = new ComboBox
            {
                Width = 55,
                Height = 24,
                FontSize = 11,
                Margin = new Thickness(0, 0, 6, 0),
                IsEditable = true,
                ItemsSource = AvailableSizes,
                Text = block.FontSize.ToString("F0"),
                ToolTip = "Font Size"
            };
            // A size applies on focus loss or Enter only when it parses, in the current culture's
            // number format, to a value above 0 and at most 200; other text is ignored and the
            // block keeps its size. The box starts with FontSize rounded to a whole number.
            sizeCombo.LostFocus += (s, e) =>
            {
                if (double.TryParse(sizeCombo.Text, out double size) && size > 0 && size <= 200)
                {
                    ApplyFontSize(block, size);
                }
            };
            sizeCombo.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter && double.TryParse(sizeCombo.Text, out double size) && size > 0 && size <= 200)
                {
                    ApplyFontSize(block, size);
                }
            };
            
            // Bold button
            var boldButton = CreateToolbarButton("B", "Bold (Ctrl+B)", block.FontWeight == FontWeights.Bold);
            // Each toggle rebuilds the toolbar, so the active look given by CreateToolbarButton
            // follows the block.
            boldButton.Click += (s, e) => ToggleBold(block);
            
            // Italic button
            var italicButton = CreateToolbarButton("I", "Italic (Ctrl+I)", block.FontStyle == FontStyles.Italic);
            italicButton.FontStyle = FontStyles.Italic;
            italicButton.Click += (s, e) => ToggleItalic(block);
            
            // Text color button
            var colorButton = new Button
            {
                Width = 24,
                Height = 24,
                Margin = new Thickness(0, 0, 4, 0),
                Background = new SolidColorBrush(block.TextColor),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                ToolTip = "Text Color",
                Cursor = Cursors.Hand
            };
            // The picker gets this button so it can anchor the popup under it and repaint it after
            // a choice.
            colorButton.Click += (s, e) => ShowColorPicker(block, colorButton);
            
            // Delete button
            var deleteButton = CreateToolbarButton("✕", "Delete Text Block", false);
            deleteButton.Foreground = Brushes.Red;
            deleteButton.Margin = new Thickness(6, 0, 0, 0);
            // Deleting the selected block also removes this toolbar.
            deleteButton.Click += (s, e) => DeleteBlock(block);
            
            toolbar.Children.Add(fontCombo);
            toolbar.Children.Add(sizeCombo);
            toolbar.Children.Add(boldButton);
            toolbar.Children.Add(italicButton);
            toolbar.Children.Add(colorButton);
            toolbar.Children.Add(deleteButton);
            
            toolbarBorder.Child = toolbar;
            
            // Position toolbar above the text block
            if (block.UIElement != null)
            {
                double blockX = Canvas.GetLeft(block.UIElement);
                double blockY = Canvas.GetTop(block.UIElement);
                Canvas.SetLeft(toolbarBorder, blockX);
                // The toolbar sits 36 pixels above the block's Left/Top and is pinned to 0 at the
                // top edge, so a block at y = 20 gets its toolbar at 0, overlapping the block.
                Canvas.SetTop(toolbarBorder, Math.Max(0, blockY - 36));
            }
            
            // The high Z-index keeps the toolbar above the overlay containers, which use the
            // default.
            Panel.SetZIndex(toolbarBorder, 1000);
            _overlayCanvas.Children.Add(toolbarBorder);
            _formattingToolbar = toolbarBorder;
        }
        
        private Button CreateToolbarButton(string content, string tooltip, bool isActive)
        {
            // Only the "B" label is drawn bold; an active button gets a darker fill and the accent
            // border so the block's current state shows.
            var button = new Button
            {
                Content = content,
                Width = 24,
                Height = 24,
                FontSize = 12,
                FontWeight = content == "B" ? FontWeights.Bold : FontWeights.Normal,
                Margin = new Thickness(0, 0, 4, 0),
                Background = isActive ? new SolidColorBrush(Color.FromRgb(80, 80, 80)) : Brushes.Transparent,
                Foreground = Brushes.White,
                BorderBrush = isActive ? new SolidColorBrush(Color.FromRgb(59, 130, 246)) : Brushes.Gray,
                BorderThickness = new Thickness(1),
                ToolTip = tooltip,
                Cursor = Cursors.Hand
            };
            return button;
        }
        
        private void HideFormattingToolbar()
        {
            if (_formattingToolbar != null && _overlayCanvas != null)
            {
                _overlayCanvas.Children.Remove(_formattingToolbar);
                _formattingToolbar = null;
            }
        }
        
        /// <summary>
        /// Applies font family to the selected block.
        /// </summary>
        public void ApplyFontFamily(EditableTextBlock block, string fontFamily)
        {
            // The stored family and both text elements change, then the block's full formatting is
            // reported, not just the family; unlike the size and style methods, this one does not
            // rebuild the toolbar.
            block.FontFamily = fontFamily;
            
            var font = new FontFamily(fontFamily);
            if (block.DisplayElement != null)
                block.DisplayElement.FontFamily = font;
            if (block.EditElement != null)
                block.EditElement.FontFamily = font;
            
            FormattingChanged?.Invoke(this, new TextFormattingChangedEventArgs
            {
                BlockId = block.Id,
                FontFamily = fontFamily,
                FontSize = block.FontSize,
                IsBold = block.FontWeight == FontWeights.Bold,
                IsItalic = block.FontStyle == FontStyles.Italic,
                TextColor = block.TextColor
            });
        }
        
        /// <summary>
        /// Applies font size to the selected block.
        /// </summary>
        public void ApplyFontSize(EditableTextBlock block, double size)
        {
            // The stored size stays unzoomed and only the elements get size × current zoom, e.g.
            // 14 at zoom 2 displays at 28.
            block.FontSize = size;
            // Apply current zoom to display size
            double displaySize = size * _currentZoom;
            
            if (block.DisplayElement != null)
                block.DisplayElement.FontSize = displaySize;
            if (block.EditElement != null)
                block.EditElement.FontSize = displaySize;
            
            FormattingChanged?.Invoke(this, new TextFormattingChangedEventArgs
            {
                BlockId = block.Id,
                FontFamily = block.FontFamily,
                FontSize = size,
                IsBold = block.FontWeight == FontWeights.Bold,
                IsItalic = block.FontStyle == FontStyles.Italic,
                TextColor = block.TextColor
            });
            
            // Refresh toolbar to update if needed
            if (_selectedBlock == block)
            {
                // Rebuilding the toolbar for the selected block refreshes its size text.
                ShowFormattingToolbar(block);
            }
        }
        
        /// <summary>
        /// Toggles bold formatting.
        /// </summary>
        public void ToggleBold(EditableTextBlock block)
        {
            // Bold is a two-state toggle: any weight other than Bold becomes Bold.
            block.FontWeight = block.FontWeight == FontWeights.Bold ? FontWeights.Normal : FontWeights.Bold;
            
            if (block.DisplayElement != null)
                block.DisplayElement.FontWeight = block.FontWeight;
            if (block.EditElement != null)
                block.EditElement.FontWeight = block.FontWeight;
            
            FormattingChanged?.Invoke(this, new TextFormattingChangedEventArgs
            {
                BlockId = block.Id,
                FontFamily = block.FontFamily,
                FontSize = block.FontSize,
                IsBold = block.FontWeight == FontWeights.Bold,
                IsItalic = block.FontStyle == FontStyles.Italic,
                TextColor = block.TextColor
            });
            
            // Refresh toolbar
            if (_selectedBlock == block)
            {
                ShowFormattingToolbar(block);
            }
        }
        
        /// <summary>
        /// Toggles italic formatting.
        /// </summary>
        public void ToggleItalic(EditableTextBlock block)
        {
            // Any style other than Italic, Oblique included, becomes Italic.
            block.FontStyle = block.FontStyle == FontStyles.Italic ? FontStyles.Normal : FontStyles.Italic;
            
            if (block.DisplayElement != null)
                block.DisplayElement.FontStyle = block.FontStyle;
            if (block.EditElement != null)
                block.EditElement.FontStyle = block.FontStyle;
            
            FormattingChanged?.Invoke(this, new TextFormattingChangedEventArgs
            {
                BlockId = block.Id,
                FontFamily = block.FontFamily,
                FontSize = block.FontSize,
                IsBold = block.FontWeight == FontWeights.Bold,
                IsItalic = block.FontStyle == FontStyles.Italic,
                TextColor = block.TextColor
            });
            
            // Refresh toolbar
            if (_selectedBlock == block)
            {
                ShowFormattingToolbar(block);
            }
        }
        
        /// <summary>
        /// Shows a color picker popup.
        /// </summary>
        private void ShowColorPicker(EditableTextBlock block, Button colorButton)
        {
            // Simple color palette approach
            var popup = new System.Windows.Controls.Primitives.Popup
            {
                PlacementTarget = colorButton,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false
            };
            
            // The popup closes itself on an outside click because StaysOpen is false; at 160
            // pixels wide with 28-pixel swatches, the 20 colors wrap into four rows of five.
            var colorPanel = new WrapPanel
            {
                Width = 160,
                Background = new SolidColorBrush(Color.FromRgb(45, 45, 45)),
                Margin = new Thickness(4)
            };
            
            // Standard colors
            var colors = new[]
            {
                Colors.Black, Colors.DarkGray, Colors.Gray, Colors.LightGray, Colors.White,
                Colors.DarkRed, Colors.Red, Colors.OrangeRed, Colors.Orange, Colors.Gold,
                Colors.DarkGreen, Colors.Green, Colors.LimeGreen, Colors.Cyan, Colors.Teal,
                Colors.DarkBlue, Colors.Blue, Colors.RoyalBlue, Colors.Purple, Colors.Magenta
            };
            
            foreach (var color in colors)
            {
                // The swatch equal to the block's current color gets a white 2-pixel border.
                var colorBtn = new Button
                {
                    Width = 24,
                    Height = 24,
                    Margin = new Thickness(2),
                    Background = new SolidColorBrush(color),
                    BorderBrush = color == block.TextColor ? Brushes.White : Brushes.Gray,
                    BorderThickness = new Thickness(color == block.TextColor ? 2 : 1),
                    Cursor = Cursors.Hand
                };
                
                var capturedColor = color;
                colorBtn.Click += (s, e) =>
                {
                    // A choice recolors the block, repaints the toolbar color button directly
                    // since ApplyTextColor does not rebuild the toolbar, and closes the popup.
                    ApplyTextColor(block, capturedColor);
                    colorButton.Background = new SolidColorBrush(capturedColor);
                    popup.IsOpen = false;
                };
                
                colorPanel.Children.Add(colorBtn);
            }
            
            popup.Child = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(45, 45, 45)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(80, 80, 80)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Child = colorPanel
            };
            
            popup.IsOpen = true;
        }
        
        /// <summary>
        /// Applies text color to the selected block.
        /// </summary>
        public void ApplyTextColor(EditableTextBlock block, Color color)
        {
            // Same pattern as the other formatting methods: one brush goes to both text elements
            // and the full formatting snapshot is reported.
            block.TextColor = color;
            var brush = new SolidColorBrush(color);
            
            if (block.DisplayElement != null)
                block.DisplayElement.Foreground = brush;
            if (block.EditElement != null)
                block.EditElement.Foreground = brush;
            
            FormattingChanged?.Invoke(this, new TextFormattingChangedEventArgs
            {
                BlockId = block.Id,
                FontFamily = block.FontFamily,
                FontSize = block.FontSize,
                IsBold = block.FontWeight == FontWeights.Bold,
                IsItalic = block.FontStyle == FontStyles.Italic,
                TextColor = color
            });
        }
        
        /// <summary>
        /// Deletes a text block.
        /// </summary>
        public void DeleteBlock(EditableTextBlock block)
        {
            // Remove from canvas
            if (_overlayCanvas != null && block.UIElement != null)
            {
                // After removal from the canvas and the list, neither GetEditedBlocks nor
                // GetAllBlocks returns the block; the emptied text below is seen only through
                // other references to it, and no event reports the deletion.
                _overlayCanvas.Children.Remove(block.UIElement);
            }
            
            // Remove from list
            _editableBlocks.Remove(block);
            
            // Clear selection
            if (_selectedBlock == block)
            {
                // Deleting an unselected block leaves the current selection and toolbar in place.
                _selectedBlock = null;
                HideFormattingToolbar();
            }
            
            // Mark as deleted (set text to empty)
            block.CurrentText = "";
        }
        
        /// <summary>
        /// Creates editable overlay for a table - each cell is individually editable.
        /// </summary>
        private void CreateEditableTable(BlockDto block, double pageWidth, double pageHeight, double zoom)
        {
            if (_overlayCanvas == null || block.Table == null) return;
            
            var table = block.Table;
            
            // Calculate table bounds in pixels
            double tableX = block.Nx * _pageWidth * zoom;
            // Table rectangle in zoomed pixels, by the same fraction × page size × zoom rule as
            // spans.
            double tableY = block.Ny * _pageHeight * zoom;
            double tableWidth = block.Nw * _pageWidth * zoom;
            double tableHeight = block.Nh * _pageHeight * zoom;
            
            // Calculate cell dimensions
            double cellWidth = tableWidth / Math.Max(1, table.Cols);
            // The table is split into a uniform grid, and Max(1, …) avoids division by zero when a
            // count is zero; e.g. 400 pixels over 4 columns gives 100-pixel cells.
            double cellHeight = tableHeight / Math.Max(1, table.Rows);
            
            // Create editable overlay for each cell
            foreach (var cell in table.Cells)
            {
                // Position comes from the cell's row and column and size from its spans: in that
                // grid, Col 2 with ColSpan 2 starts 200 pixels in and is 200 wide.
                double cellX = tableX + (cell.Col * cellWidth);
                double cellY = tableY + (cell.Row * cellHeight);
                double cellW = cellWidth * cell.ColSpan;
                // The font estimate below uses 80% of the cell height and 90% of its width; a null
                // text counts as one character and an empty one skips the width limit.
                double cellH = cellHeight * cell.RowSpan;
                
                // Estimate font size for cell
                double fontSize = EstimateFontSize(cellH * 0.8, cell.Text?.Length ?? 1, cellW * 0.9);
                
                // Calculate normalized coordinates
                double normalizedX = cellX / zoom / _pageWidth;
                // Normalized values reverse the pixel formula, dividing by zoom then page size, so
                // UpdateZoom reproduces the same cell rectangle.
                double normalizedY = cellY / zoom / _pageHeight;
                
                // Unlike spans, cells get an overlay even when their text is empty, carry their
                // row and column, and always start in Segoe UI with normal weight and style.
                var editBlock = new EditableTextBlock
                {
                    Id = Guid.NewGuid().ToString(),
                    OriginalText = cell.Text ?? "",
                    CurrentText = cell.Text ?? "",
                    NormalizedX = normalizedX,
                    NormalizedY = normalizedY,
                    OriginalNormalizedX = normalizedX,
                    OriginalNormalizedY = normalizedY,
                    NormalizedWidth = cellW / zoom / _pageWidth,
                    NormalizedHeight = cellH / zoom / _pageHeight,
                    PageIndex = _currentPageIndex,
                    FontSize = fontSize / zoom,
                    FontFamily = "Segoe UI",
                    FontWeight = FontWeights.Normal,
                    FontStyle = FontStyles.Normal,
                    IsEditing = false,
                    // Mark as table cell
                    IsTableCell = true,
                    TableRow = cell.Row,
                    TableCol = cell.Col
                };
                
                // Create the overlay
                var container = CreateEditableContainer(editBlock, cellX, cellY, cellW, cellH);
                editBlock.UIElement = container;
                
                _overlayCanvas.Children.Add(container);
                _editableBlocks.Add(editBlock);
            }
        }
        
        /// <summary>
        /// Creates an input control for a form field.
        /// </summary>
        private void CreateFormFieldInput(DetectedFormField field, double zoom, Point origin)
        {
            if (_overlayCanvas == null) return;
            
            // Calculate pixel position: origin is the page's top-left corner on the canvas
            double x = origin.X + field.Nx * _pageWidth * zoom;
            double y = origin.Y + field.Ny * _pageHeight * zoom;
            // Form inputs add origin, the page's top-left on the canvas, to the scaled position,
            // and get a minimum size of 100 by 24 pixels; e.g. Nw 0.05 on a 600 page at zoom 1
            // gives 30, widened to 100.
            double width = Math.Max(100, field.Nw * _pageWidth * zoom);
            double height = Math.Max(24, field.Nh * _pageHeight * zoom);
            
            FrameworkElement inputControl;
            
            switch (field.FieldType)
            {
                case FormFieldType.Checkbox:
                    // The box is ticked only when the value is "selected" in any letter case; any
                    // other or null value leaves it clear.
                    var checkBox = new CheckBox
                    {
                        IsChecked = field.Value?.ToLower() == "selected",
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        ToolTip = field.Label
                    };
                    // The wrapper is at most 24 by 24, so the checkbox stays a small square over a
                    // large field; ClearOverlays finds it by its CheckBox child.
                    inputControl = new Border
                    {
                        Width = Math.Min(width, 24),
                        Height = Math.Min(height, 24),
                        Background = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                        BorderBrush = Brushes.Gray,
                        BorderThickness = new Thickness(1),
                        Child = checkBox
                    };
                    break;
                    
                case FormFieldType.Date:
                    // The font size is estimated as if the field held 10 characters.
                    var datePicker = new DatePicker
                    {
                        Width = width,
                        Height = Math.Max(24, height),
                        FontSize = EstimateFontSize(height, 10, width),
                        Background = Brushes.White,
                        BorderBrush = Brushes.Gray,
                        ToolTip = field.Label
                    };
                    // A value that does not parse as a date in the current culture leaves the
                    // picker empty.
                    if (DateTime.TryParse(field.Value, out var dt))
                        datePicker.SelectedDate = dt;
                    inputControl = datePicker;
                    break;
                    
                default: // Text or Signature
                    // With a text length of 1 the width limit is width / 0.55, at least 181 given
                    // the 100-pixel minimum, so the height decides: a 24-pixel field gets size 20.
                    var textBox = new TextBox
                    {
                        Text = field.Value ?? "",
                        Width = width,
                        Height = height,
                        FontSize = EstimateFontSize(height, 1, width),
                        FontFamily = new FontFamily("Segoe UI"),
                        Background = Brushes.White,
                        BorderBrush = Brushes.Gray,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(4, 2, 4, 2),
                        VerticalContentAlignment = VerticalAlignment.Center,
                        ToolTip = field.Label
                    };
                    inputControl = textBox;
                    break;
            }
            
            Canvas.SetLeft(inputControl, x);
            Canvas.SetTop(inputControl, y);
            
            _overlayCanvas.Children.Add(inputControl);
            // Tracking the control lets the next CreateFormFieldOverlays call remove it.
            _formFieldInputs.Add(inputControl);
        }
        
        /// <summary>
        /// Starts editing mode for a text block.
        /// </summary>
        private void StartEditing(EditableTextBlock block)
        {
            // A block without both text elements cannot enter editing.
            if (block.DisplayElement == null || block.EditElement == null) return;
            
            block.IsEditing = true;
            block.DisplayElement.Visibility = Visibility.Collapsed;
            block.EditElement.Visibility = Visibility.Visible;
            // Focus plus select-all means typing replaces the whole run at once.
            block.EditElement.Focus();
            block.EditElement.SelectAll();
            
            // Highlight the container
            var container = block.UIElement as Border;
            if (container != null)
            {
                container.BorderThickness = new Thickness(2);
                container.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
            }
        }
        
        /// <summary>
        /// Stops editing mode for a text block.
        /// </summary>
        private void StopEditing(EditableTextBlock block, bool cancelled = false)
        {
            if (block.DisplayElement == null || block.EditElement == null) return;
            
            // IsEditing is cleared first, so the hover and click handlers treat the block as idle
            // again.
            block.IsEditing = false;
            
            // The typed text is compared with the last committed text, so committing unchanged
            // text raises nothing.
            var newText = block.EditElement.Text;
            
            // Check if text changed
            if (!cancelled && newText != block.CurrentText)
            {
                // On a change, the committed text and the display update before TextEdited fires,
                // and the event carries old and new text, page and current formatting.
                var oldText = block.CurrentText;
                block.CurrentText = newText;
                block.DisplayElement.Text = newText;
                
                // Raise event
                TextEdited?.Invoke(this, new TextEditedEventArgs
                {
                    BlockId = block.Id,
                    OldText = oldText,
                    NewText = newText,
                    PageIndex = block.PageIndex,
                    FontFamily = block.FontFamily,
                    FontSize = block.FontSize,
                    IsBold = block.FontWeight == FontWeights.Bold,
                    IsItalic = block.FontStyle == FontStyles.Italic,
                    TextColor = block.TextColor
                });
            }
            
            // Show display, hide edit
            block.DisplayElement.Visibility = Visibility.Visible;
            block.EditElement.Visibility = Visibility.Collapsed;
            
            // Unhighlight the container
            var container = block.UIElement as Border;
            // The border stays on a selected block, so the selection look survives the end of
            // editing.
            if (container != null && block != _selectedBlock)
            {
                container.BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// Gets all edited blocks (blocks with changed text or position).
        /// </summary>
        public IEnumerable<EditableTextBlock> GetEditedBlocks()
        {
            // A block counts as edited when its text or top-left position differs from what was
            // captured at creation; formatting-only changes are not included, and the lazy query
            // reflects the list at the time it is enumerated.
            return _editableBlocks.Where(b => b.CurrentText != b.OriginalText
                || b.NormalizedX != b.OriginalNormalizedX
                || b.NormalizedY != b.OriginalNormalizedY);
        }

        /// <summary>
        /// Gets all editable blocks.
        /// </summary>
        public IEnumerable<EditableTextBlock> GetAllBlocks()
        {
            // Returns the live list itself, not a copy.
            return _editableBlocks;
        }
        
        /// <summary>
        /// Clears all existing overlays.
        /// </summary>
        public void ClearOverlays()
        {
            // Toolbar and selection are dropped first without resetting any borders, since the
            // containers are removed next.
            HideFormattingToolbar();
            _selectedBlock = null;
            if (_overlayCanvas != null)
            {
                // Overlay containers are found by a Tag holding an EditableTextBlock rather than
                // through _editableBlocks, so any such Border on the canvas goes.
                var toRemove = _overlayCanvas.Children.OfType<Border>()
                    .Where(b => b.Tag is EditableTextBlock)
                    .ToList();
                
                foreach (var element in toRemove)
                {
                    _overlayCanvas.Children.Remove(element);
                }
                
                // Any direct TextBox, CheckBox or DatePicker child of the canvas, and any Border
                // wrapping a CheckBox or TextBox, is removed, whoever added it; the toolbar, a
                // Border around a StackPanel, does not match.
                var inputElements = _overlayCanvas.Children.OfType<UIElement>()
                    .Where(e => e is TextBox || e is CheckBox || e is DatePicker || 
                           (e is Border b && (b.Child is CheckBox || b.Child is TextBox)))
                    .ToList();
                
                foreach (var element in inputElements)
                {
                    if (element is Border b && b.Tag is EditableTextBlock)
                        continue;
                    _overlayCanvas.Children.Remove(element);
                }
            }
            
            // The list is emptied to match the canvas, so EditableBlocks, GetAllBlocks and
            // GetEditedBlocks return nothing until overlays are rebuilt.
            _editableBlocks.Clear();
        }
        
        /// <summary>
        /// Updates all overlay positions for current zoom level.
        /// </summary>
        public void UpdateZoom(double newZoom)
        {
            // Every later container operation, drag and font size change uses this zoom.
            _currentZoom = newZoom;
            
            foreach (var block in _editableBlocks)
            {
                // Position and size are recomputed from the stored fractions, so a dragged block
                // keeps its new place; e.g. NormalizedX 0.25 on a 600 page goes from 150 at zoom 1
                // to 300 at zoom 2.
                var container = block.UIElement as Border;
                if (container != null)
                {
                    // Update position
                    double x = block.NormalizedX * _pageWidth * newZoom;
                    double y = block.NormalizedY * _pageHeight * newZoom;
                    double width = block.NormalizedWidth * _pageWidth * newZoom;
                    double height = block.NormalizedHeight * _pageHeight * newZoom;
                    
                    Canvas.SetLeft(container, x);
                    Canvas.SetTop(container, y);
                    container.MinWidth = width;
                    // Only minimum sizes are set, so a container can still grow to fit longer
                    // text.
                    container.MinHeight = height;
                    
                    // Update font sizes
                    double fontSize = block.FontSize * newZoom;
                    
                    if (block.DisplayElement != null)
                    {
                        block.DisplayElement.MinWidth = width;
                        block.DisplayElement.MinHeight = height;
                        // The font size is the stored unzoomed size times the new zoom, for both
                        // text elements alike.
                        block.DisplayElement.FontSize = fontSize;
                    }
                    if (block.EditElement != null)
                    {
                        block.EditElement.MinWidth = width;
                        block.EditElement.MinHeight = height;
                        block.EditElement.FontSize = fontSize;
                    }
                }
            }
            
            // Update toolbar position if visible
            if (_selectedBlock != null && _formattingToolbar != null)
            {
                // The toolbar is rebuilt so it follows the block's new position; form-field inputs
                // are not moved by this method.
                ShowFormattingToolbar(_selectedBlock);
            }
        }

        /// <summary>
        /// Font mapping from PDF embedded fonts to system fonts.
        /// </summary>
        private static readonly Dictionary<string, string> FontMap = new(StringComparer.OrdinalIgnoreCase)
        {
            // Common PDF font names → system fonts
            { "Arial", "Arial" },
            { "ArialMT", "Arial" },
            { "Arial-BoldMT", "Arial" },
            { "Arial-ItalicMT", "Arial" },
            { "Arial-BoldItalicMT", "Arial" },
            { "Helvetica", "Arial" },
            { "Helvetica-Bold", "Arial" },
            { "Helvetica-Oblique", "Arial" },
            
            { "TimesNewRoman", "Times New Roman" },
            { "TimesNewRomanPS", "Times New Roman" },
            { "TimesNewRomanPSMT", "Times New Roman" },
            { "Times-Roman", "Times New Roman" },
            { "Times-Bold", "Times New Roman" },
            { "Times-Italic", "Times New Roman" },
            
            { "CourierNew", "Consolas" },
            { "CourierNewPSMT", "Consolas" },
            { "Courier", "Consolas" },
            { "Courier-Bold", "Consolas" },
            
            { "Calibri", "Calibri" },
            { "Calibri-Bold", "Calibri" },
            
            { "Cambria", "Cambria" },
            
            { "Georgia", "Georgia" },
            
            { "Verdana", "Verdana" },
            
            { "Tahoma", "Tahoma" },
            
            { "SegoeUI", "Segoe UI" },
            { "Segoe UI", "Segoe UI" },
        };
    }
}
