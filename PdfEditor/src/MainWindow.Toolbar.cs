/*
 * Handles the main window's toolbar: page navigation, the zoom buttons, tab switching, choosing an
 * annotation tool, picking a colour and setting stroke thickness. Choosing a tool sets
 * _currentAnnotationTool and decides which surface takes clicks: EditCanvasHost when no tool is
 * active, AnnotationCanvas with its drawing handlers attached otherwise. Every colour source
 * (buttons, swatches, the custom popup) goes through SetAnnotationColor, which stores
 * _selectedBrush and recolours the selected annotation's visual through
 * ApplyColorToAnnotationElement. Zoom shares _zoom, _pendingZoom, _isZooming and the debounce
 * timer with the instant-zoom code. Tab and tool switches commit any open engine edit before
 * changing state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PdfEditor.Dialogs;
using PdfEditor.Models;
using PdfEditor.Services;
using SkiaSharp;
using Microsoft.Win32;
using OxmlText = DocumentFormat.OpenXml.Wordprocessing.Text;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Colors;
using UglyToad.PdfPig.Rendering.Skia;
using OxmlDrawing = DocumentFormat.OpenXml.Drawing;
using OxmlDrawingMain = DocumentFormat.OpenXml.Drawing;
using OxmlPic = DocumentFormat.OpenXml.Drawing.Pictures;
using OxmlWord = DocumentFormat.OpenXml.Wordprocessing;
using OXml = DocumentFormat.OpenXml.Wordprocessing;
using OxmlDraw = DocumentFormat.OpenXml.Drawing;
using OxmlP = DocumentFormat.OpenXml.Presentation;
using PdfColors = PdfSharpCore.Drawing.XColor;
using OxmlLegacy = DocumentFormat.OpenXml.Vml;
using OxmlA = DocumentFormat.OpenXml.Drawing;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        // ----- GO TO PAGE -----
        private void GoToPage_Click(object sender, RoutedEventArgs e)
        {
            // With no document the prompt's range would read 1-0, so a warning is shown instead of
            // the dialog.
            if (_pdf.PageCount == 0) { DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            string input = ShowInputDialog($"Enter page number (1-{_pdf.PageCount}):", "Go to Page", "1");
            // A cancelled or non-numeric entry returns silently, while a number outside the range
            // gets a warning. For example, "abc" does nothing and "0" warns.
            if (string.IsNullOrWhiteSpace(input) || !int.TryParse(input, out int page)) return;
            if (page < 1 || page > _pdf.PageCount) { DarkMessageBox.Show($"Invalid page number. Must be 1-{_pdf.PageCount}.", "Invalid Input", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // The user types a 1-based page and GoToPageIndex takes a zero-based index, so typing
            // 3 goes to index 2.
            GoToPageIndex(page - 1);
        }

        // ----- ZOOM -----
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // While a debounced zoom is pending, steps are taken from _pendingZoom so that quick
            // clicks add up. With _zoom at 1.0 and two clicks already pending at 1.5, a third
            // click asks for 1.75, not 1.25.
            double baseZoom = _isZooming ? _pendingZoom : _zoom;
            ApplyInstantZoom(baseZoom + 0.25);
        }

        /// <summary>
        /// Mirror of ZoomIn_Click: one 0.25 step down from the same base, with any limits left to
        /// ApplyInstantZoom.
        /// </summary>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            double baseZoom = _isZooming ? _pendingZoom : _zoom;
            ApplyInstantZoom(baseZoom - 0.25);
        }

        /// <summary>
        /// Resets to 100% at once, without going through the debounce path.
        /// </summary>
        private void ZoomFit_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer and clearing _isZooming keeps a zoom queued by earlier clicks
            // from firing after this reset and overriding it.
            _zoomDebounceTimer?.Stop();
            _isZooming = false;
            // The old zoom is kept before it is overwritten, because the annotation repositioning
            // needs both scales, for example going from 1.5 to 1.0.
            double oldZoom = _zoom;
            _zoom = 1.0;
            _pendingZoom = 1.0;
            // Any scale left over from instant zooming is replaced with identity, since the pages
            // are redrawn at the new zoom by RenderAllPages next.
            PdfContentGrid.RenderTransform = new ScaleTransform(1.0, 1.0);
            RenderAllPages();
            // The repositioning is queued at ContextIdle, below layout and render priority, so it
            // runs once the redraw's layout work has been processed.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, () =>
            {
                RepositionAnnotationsAfterZoom(oldZoom, 1.0);
            });
        }

        // ----- TOOLBAR TABS -----
        private void ToolbarTab_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before the tab content panels are
            // assigned, and this check skips that early call.
            if (HomeTabContent == null) return;

            // Commit any in-progress edit before switching
            try
            {
                // The edit is committed before the panels change. Any failure is swallowed so the
                // tab switch still happens.
                if (_engineEditMode && _editorController?.Overlay?.IsEditing == true)
                    _editorController.Overlay.CommitEdit();
            }
            catch { /* best-effort */ }

            // All five panels are hidden, then only the sender's panel is shown. A sender matching
            // none of the tabs leaves every panel hidden.
            HomeTabContent.Visibility = Visibility.Collapsed;
            AnnotateTabContent.Visibility = Visibility.Collapsed;
            InsertTabContent.Visibility = Visibility.Collapsed;
            ToolsTabContent.Visibility = Visibility.Collapsed;
            ExportTabContent.Visibility = Visibility.Collapsed;

            if (sender == TabHome) HomeTabContent.Visibility = Visibility.Visible;
            else if (sender == TabAnnotate) AnnotateTabContent.Visibility = Visibility.Visible;
            else if (sender == TabInsert) InsertTabContent.Visibility = Visibility.Visible;
            else if (sender == TabTools) ToolsTabContent.Visibility = Visibility.Visible;
            else if (sender == TabExport) ExportTabContent.Visibility = Visibility.Visible;

            // Deactivate drawing tool when leaving Annotate tab
            if (sender != TabAnnotate)
            {
                // Leaving Annotate drops the active tool, unlights its button and detaches the
                // drawing handlers.
                // Removing a handler that is not attached does nothing, so this is safe to repeat.
                _currentAnnotationTool = AnnotationTool.None;
                UpdateAnnotToolButtons();
                AnnotationCanvas.MouseLeftButtonDown -= AnnotCanvas_MouseLeftButtonDown;
                AnnotationCanvas.MouseMove -= AnnotCanvas_MouseMove;
                AnnotationCanvas.MouseLeftButtonUp -= AnnotCanvas_MouseLeftButtonUp;
                AnnotationCanvas.Background = null;
                AnnotationCanvas.Cursor = Cursors.Arrow;
                // The edit canvas host is given hit testing back, so text editing can receive
                // clicks again once the drawing tool is gone.
                if (EditCanvasHost != null)
                    EditCanvasHost.IsHitTestVisible = true;
            }
        }

        // ----- TOP BAR -----
        private void PrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to navigate without pages.
            if (_pdf.PageCount == 0) return;
            // On the first page Prev does nothing; there is no wrap to the end.
            if (_currentPageIndex > 0)
                GoToPageIndex(_currentPageIndex - 1);
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (_pdf.PageCount == 0) return;
            // The last valid index is PageCount - 1, so on the last page Next does nothing.
            if (_currentPageIndex < _pdf.PageCount - 1)
                GoToPageIndex(_currentPageIndex + 1);
        }

        private void UpdatePageNavText()
        {
            // Shows the 1-based page over the total, so index 4 of 10 reads "5 / 10", and an empty
            // document reads "0 / 0".
            if (PageNavText != null)
                PageNavText.Text = _pdf.PageCount > 0 ? $"{_currentPageIndex + 1} / {_pdf.PageCount}" : "0 / 0";
        }

        /// <summary>
        /// Checking the Annotate tab runs ToolbarTab_Checked, which clears the tool and detaches
        /// the drawing handlers. That must happen before the tool is set below, or the new tool
        /// would be wiped at once. It only fires when the tab is not already checked.
        /// </summary>
        private void SelectAnnotToolByKey(AnnotationTool tool, Button toolButton)
        {
            if (TabAnnotate.IsChecked != true)
                TabAnnotate.IsChecked = true;

            // Commit any in-progress edit before switching tools
            if (_engineEditMode && tool != AnnotationTool.None && _editorController.Overlay.IsEditing)
                _editorController.Overlay.CommitEdit();

            // The edit layer takes clicks only when no tool is active; otherwise the annotation
            // canvas gets them.
            EditCanvasHost.IsHitTestVisible = tool == AnnotationTool.None;
            _currentAnnotationTool = tool;
            DeselectAnnotation();
            UpdateAnnotToolButtons();

            if (_currentAnnotationTool != AnnotationTool.None)
            {
                // A Transparent background, unlike null, makes the whole canvas area hit-testable
                // in WPF, so presses on empty space reach the drawing handlers.
                AnnotationCanvas.IsHitTestVisible = true;
                AnnotationCanvas.Background = Brushes.Transparent;
                // Each handler is detached before it is attached, so choosing tools again and
                // again never adds the same handler twice, which would run it once more per event.
                AnnotationCanvas.MouseLeftButtonDown -= AnnotCanvas_MouseLeftButtonDown;
                AnnotationCanvas.MouseMove -= AnnotCanvas_MouseMove;
                AnnotationCanvas.MouseLeftButtonUp -= AnnotCanvas_MouseLeftButtonUp;
                AnnotationCanvas.MouseLeftButtonDown += AnnotCanvas_MouseLeftButtonDown;
                AnnotationCanvas.MouseMove += AnnotCanvas_MouseMove;
                AnnotationCanvas.MouseLeftButtonUp += AnnotCanvas_MouseLeftButtonUp;
                AnnotationCanvas.Cursor = Cursors.Cross;
            }
            else
            {
                // No tool: the canvas lets clicks through again and shows the arrow, as in
                // AnnotTool_Click.
                AnnotationCanvas.Background = null;
                AnnotationCanvas.Cursor = Cursors.Arrow;
            }
        }

        // ----- ANNOTATIONS -----
        private void AnnotTool_Click(object sender, RoutedEventArgs e)
        {
            // Tool buttons carry their tool name as a string in Tag. Any other sender, or a
            // non-string tag, is ignored.
            if (sender is not Button btn || btn.Tag is not string toolName) return;

            // Any tag outside this list maps to None, which takes the else branch below and turns
            // drawing off.
            AnnotationTool tool = toolName switch
            {
                "rectangle" => AnnotationTool.Rectangle,
                "ellipse" => AnnotationTool.Ellipse,
                "highlight" => AnnotationTool.Highlight,
                "freehand" => AnnotationTool.Freehand,
                "note" => AnnotationTool.Note,
                "stamp" => AnnotationTool.Stamp,
                "line" => AnnotationTool.Line,
                "arrow" => AnnotationTool.Arrow,
                "strikethrough" => AnnotationTool.Strikethrough,
                "text" => AnnotationTool.Text,
                "divider" => AnnotationTool.Divider,
                "checkbox" => AnnotationTool.Checkbox,
                "bulletlist" => AnnotationTool.BulletList,
                _ => AnnotationTool.None
            };

            // The edit is committed only when a real tool is chosen; choosing None leaves an open
            // edit as it is.
            if (_engineEditMode && tool != AnnotationTool.None && _editorController.Overlay.IsEditing)
                _editorController.Overlay.CommitEdit();

            // Same rule as in SelectAnnotToolByKey: the edit layer stays clickable only when no
            // tool is active.
            EditCanvasHost.IsHitTestVisible = tool == AnnotationTool.None;
            _currentAnnotationTool = tool;
            DeselectAnnotation();

            UpdateAnnotToolButtons();

            if (_currentAnnotationTool != AnnotationTool.None)
            {
                AnnotationCanvas.IsHitTestVisible = true;
                AnnotationCanvas.Background = Brushes.Transparent;
                AnnotationCanvas.MouseLeftButtonDown -= AnnotCanvas_MouseLeftButtonDown;
                AnnotationCanvas.MouseMove -= AnnotCanvas_MouseMove;
                AnnotationCanvas.MouseLeftButtonUp -= AnnotCanvas_MouseLeftButtonUp;
                AnnotationCanvas.MouseLeftButtonDown += AnnotCanvas_MouseLeftButtonDown;
                AnnotationCanvas.MouseMove += AnnotCanvas_MouseMove;
                AnnotationCanvas.MouseLeftButtonUp += AnnotCanvas_MouseLeftButtonUp;
                AnnotationCanvas.Cursor = Cursors.Cross;
            }
            else
            {
                // With a null background only the drawn children are hit-testable, so empty areas
                // let clicks through while existing annotations can still be clicked.
                AnnotationCanvas.IsHitTestVisible = true;
                AnnotationCanvas.Background = null;
                AnnotationCanvas.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Restyles all thirteen tool buttons from _currentAnnotationTool. The active one gets the
        /// accent background with white text, and the rest go back to transparent with their
        /// default foreground.
        /// </summary>
        private void UpdateAnnotToolButtons()
        {
            // FindResource throws if the key is missing, so the AccentPurpleBrush resource must
            // exist for any tool change to work.
            var accentBrush = (Brush)FindResource("AccentPurpleBrush");
            var whiteBrush = Brushes.White;
            var transparentBrush = Brushes.Transparent;

            Button[] toolButtons = {
                BtnAnnotRect, BtnAnnotEllipse, BtnAnnotHighlight, BtnAnnotFreehand,
                BtnAnnotNote, BtnAnnotStamp, BtnAnnotLine, BtnAnnotArrow,
                BtnAnnotStrikethrough, BtnAnnotText, BtnAnnotDivider, BtnAnnotCheckbox, BtnAnnotBulletList
            };

            foreach (var btn in toolButtons)
            {
                // A button that has not been created yet is skipped.
                if (btn == null) continue;
                // This mapping must match the one in AnnotTool_Click. A tool added to only one of
                // them will either never light up or never activate.
                AnnotationTool btnTool = (btn.Tag as string) switch
                {
                    "rectangle" => AnnotationTool.Rectangle,
                    "ellipse" => AnnotationTool.Ellipse,
                    "highlight" => AnnotationTool.Highlight,
                    "freehand" => AnnotationTool.Freehand,
                    "note" => AnnotationTool.Note,
                    "stamp" => AnnotationTool.Stamp,
                    "line" => AnnotationTool.Line,
                    "arrow" => AnnotationTool.Arrow,
                    "strikethrough" => AnnotationTool.Strikethrough,
                    "text" => AnnotationTool.Text,
                    "divider" => AnnotationTool.Divider,
                    "checkbox" => AnnotationTool.Checkbox,
                    "bulletlist" => AnnotationTool.BulletList,
                    _ => AnnotationTool.None
                };
                // None never counts as active, so no button is lit when drawing is off, even one
                // whose tag maps to None.
                bool isActive = (btnTool == _currentAnnotationTool && btnTool != AnnotationTool.None);
                if (isActive)
                {
                    btn.Background = accentBrush;
                    btn.Foreground = whiteBrush;
                }
                else
                {
                    btn.Background = transparentBrush;
                    // ClearValue, rather than setting a brush, lets the foreground fall back to
                    // whatever the style or parent supplies.
                    btn.ClearValue(Control.ForegroundProperty);
                }
            }
        }

        private void AnnotColor_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string colorHex)
            {
                // The Tag holds a colour string, and ConvertFromString throws on a badly formed
                // one, so each button's Tag must be a valid colour.
                var color = (Color)ColorConverter.ConvertFromString(colorHex);
                SetAnnotationColor(color);
            }
        }

        private void AnnotColorSwatch_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border swatch && swatch.Tag is string colorHex)
            {
                // Marking the event handled keeps the click on the swatch from bubbling up to its
                // parent elements.
                var color = (Color)ColorConverter.ConvertFromString(colorHex);
                SetAnnotationColor(color);
                e.Handled = true;
            }
        }

        private void AnnotCustomColor_Click(object sender, MouseButtonEventArgs e)
        {
            // Handled stops the mouse press from reaching parent elements, as with the colour
            // swatches.
            AnnotCustomColor_ClickInternal();
            e.Handled = true;
        }

        private void AnnotCustomColor_Click(object sender, RoutedEventArgs e)
        {
            // Button-click entry point to the same popup.
            AnnotCustomColor_ClickInternal();
        }

        private void AnnotCustomColor_ClickInternal()
        {
            // A new popup is built on each call. StaysOpen = false closes it on an outside click,
            // and MousePoint opens it at the cursor.
            var popup = new Popup
            {
                AllowsTransparency = true,
                StaysOpen = false,
                Placement = PlacementMode.MousePoint
            };

            // The popup's frame takes every brush from theme resources, so each named key must
            // exist or FindResource throws.
            var popupBorder = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                BorderBrush = (Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 16,
                    ShadowDepth = 4,
                    Opacity = 0.4,
                    Color = Colors.Black
                }
            };

            var popupContent = new StackPanel
            {
                Width = 240
            };

            // Header
            popupContent.Children.Add(new TextBlock
            {
                Text = "Pick Color",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Swatch grid: 8 rows of 6 shades each, dark → light
            var colorGridPanel = new WrapPanel();
            string[] colorGrid = {
                // Row 1: Black → White (black, dark gray, medium gray, light gray, silver, white)
                "#000000","#374151","#6B7280","#9CA3AF","#D1D5DB","#FFFFFF",
                // Row 2: Red (dark → light)
                "#991B1B","#DC2626","#EF4444","#F87171","#FCA5A5","#FEE2E2",
                // Row 3: Orange/Brown
                "#92400E","#D97706","#F59E0B","#FBBF24","#FDE68A","#FEF3C7",
                // Row 4: Green
                "#166534","#16A34A","#22C55E","#4ADE80","#86EFAC","#DCFCE7",
                // Row 5: Blue
                "#1E3A5F","#2563EB","#3B82F6","#60A5FA","#93C5FD","#DBEAFE",
                // Row 6: Purple/Violet
                "#581C87","#7C3AED","#8B5CF6","#A78BFA","#C4B5FD","#EDE9FE",
                // Row 7: Magenta/Pink
                "#831843","#DB2777","#EC4899","#F472B6","#F9A8D4","#FCE7F3",
                // Row 8: Teal
                "#134E4A","#0D9488","#14B8A6","#2DD4BF","#5EEAD4","#CCFBF1"
            };
            // Each colour string becomes a 28-pixel swatch. Only white gets a 1-pixel strong
            // border so that it stands out from the surface.
            for (int i = 0; i < colorGrid.Length; i++)
            {
                string hex = colorGrid[i];
                var color = (Color)ColorConverter.ConvertFromString(hex);
                var swatch = new Border
                {
                    Width = 28, Height = 28,
                    Background = new SolidColorBrush(color),
                    CornerRadius = new CornerRadius(4),
                    Margin = new Thickness(2),
                    Cursor = Cursors.Hand,
                    BorderBrush = hex == "#FFFFFF"
                        ? (Brush)FindResource("BorderStrongBrush")
                        : Brushes.Transparent,
                    BorderThickness = new Thickness(hex == "#FFFFFF" ? 1 : 0),
                };
                // On hover a swatch gets a 2-pixel focus border, and leaving restores the same
                // border rule used when it was created.
                swatch.MouseEnter += (s, _) =>
                {
                    swatch.BorderBrush = (Brush)FindResource("BorderFocusBrush");
                    swatch.BorderThickness = new Thickness(2);
                };
                swatch.MouseLeave += (s, _) =>
                {
                    swatch.BorderBrush = hex == "#FFFFFF"
                        ? (Brush)FindResource("BorderStrongBrush")
                        : Brushes.Transparent;
                    swatch.BorderThickness = new Thickness(hex == "#FFFFFF" ? 1 : 0);
                };
                var capturedColor = color;
                swatch.MouseLeftButtonDown += (s, _) =>
                {
                    // The popup closes before the colour is applied, so the colour takes effect
                    // even with the popup gone.
                    popup.IsOpen = false;
                    SetAnnotationColor(capturedColor);
                };
                colorGridPanel.Children.Add(swatch);
            }
            popupContent.Children.Add(colorGridPanel);

            // Hex entry with live preview
            var hexRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 8, 0, 0)
            };
            var hashLabel = new TextBlock
            {
                Text = "#",
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0)
            };
            // MaxLength 6 allows RRGGBB without the '#'. The starting text is the RGB of the
            // current brush with alpha dropped, so #80FF5500 shows "FF5500". A non-solid brush
            // starts at "000000".
            var hexInput = new TextBox
            {
                Width = 100, Height = 30,
                FontSize = 13,
                FontFamily = new FontFamily("Consolas"),
                MaxLength = 6,
                Padding = new Thickness(6, 4, 6, 4),
                Background = (Brush)FindResource("BackgroundActiveBrush"),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                BorderBrush = (Brush)FindResource("BorderStrongBrush"),
                CaretBrush = (Brush)FindResource("TextPrimaryBrush"),
                Text = _selectedBrush is SolidColorBrush sb ? $"{sb.Color.R:X2}{sb.Color.G:X2}{sb.Color.B:X2}" : "000000",
                VerticalContentAlignment = VerticalAlignment.Center
            };
            // Color preview swatch that updates as user types
            var hexPreview = new Border
            {
                Width = 30, Height = 30,
                CornerRadius = new CornerRadius(4),
                Background = _selectedBrush,
                Margin = new Thickness(6, 0, 0, 0),
                BorderBrush = (Brush)FindResource("BorderStrongBrush"),
                BorderThickness = new Thickness(1)
            };
            hexInput.TextChanged += (s, _) =>
            {
                try
                {
                    // The preview updates only at exactly six characters. Input such as "GG0000"
                    // throws, the error is ignored, and the previous preview stays.
                    if (hexInput.Text.Length == 6)
                    {
                        var previewColor = (Color)ColorConverter.ConvertFromString("#" + hexInput.Text);
                        hexPreview.Background = new SolidColorBrush(previewColor);
                    }
                }
                catch { /* ignore invalid partial hex */ }
            };
            var applyHex = new System.Windows.Controls.Button
            {
                Content = "Apply", Height = 30,
                Padding = new Thickness(12, 4, 12, 4),
                Margin = new Thickness(6, 0, 0, 0),
                Background = (Brush)FindResource("PrimaryButtonDepthBrush"),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 12
            };
            // Apply parses whatever text is there. WPF accepts '#' followed by 3, 4, 6 or 8 hex
            // digits, so "F50" is accepted too. Empty or bad input shows a warning, and the popup
            // stays open for a retry.
            applyHex.Click += (s, _) =>
            {
                try
                {
                    var color = (Color)ColorConverter.ConvertFromString("#" + hexInput.Text);
                    popup.IsOpen = false;
                    SetAnnotationColor(color);
                }
                catch
                {
                    DarkMessageBox.Show("Enter a valid 6-digit hex color (e.g. FF5500)", "Invalid Color",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            };
            // Row order is hash label, input, preview, then the Apply button.
            hexRow.Children.Add(hashLabel);
            hexRow.Children.Add(hexInput);
            hexRow.Children.Add(hexPreview);
            hexRow.Children.Add(applyHex);
            popupContent.Children.Add(hexRow);

            popupBorder.Child = popupContent;
            popup.Child = popupBorder;
            // Opening it places the popup at the mouse pointer, set by the MousePoint placement
            // above.
            popup.IsOpen = true;
        }

        private void SetAnnotationColor(Color color)
        {
            // A new brush is made on each call, and the selected annotation receives this same
            // brush instance as its Color.
            _selectedBrush = new SolidColorBrush(color);

            // The indicator may not exist yet, so it is updated only when present.
            if (ActiveColorIndicator != null)
                ActiveColorIndicator.Background = _selectedBrush;

            // Update selected annotation's color and visual
            if (_selectedAnnotation != null)
            {
                _selectedAnnotation.Color = _selectedBrush;
                ApplyColorToAnnotationElement(_selectedAnnotation);
            }
        }

        private void ApplyColorToAnnotationElement(Annotation annot)
        {
            // Nothing is drawn for an annotation without a visual or colour, so it is left alone.
            if (annot.UIElement == null || annot.Color == null) return;
            var brush = annot.Color;
            // Recolours by the visual's type. A type not listed here keeps its old look even
            // though its Color has changed.
            switch (annot.UIElement)
            {
                case System.Windows.Shapes.Line line:
                    line.Stroke = brush;
                    // A second line stored in Tag stays transparent so that it never shows up next
                    // to the visible one.
                    if (line.Tag is System.Windows.Shapes.Line hitLine)
                        hitLine.Stroke = Brushes.Transparent; // keep the hit area invisible
                    // An arrow's head is a polygon of its own, filled in the line's colour.
                    if (annot.ArrowHeadElement is Polygon head) { head.Fill = brush; head.Stroke = brush; }
                    break;
                case System.Windows.Shapes.Polyline polyline:
                    polyline.Stroke = brush;
                    break;
                case System.Windows.Shapes.Rectangle rect:
                    rect.Stroke = brush;
                    // A highlight shows only its fill, translucent as when it was drawn.
                    if (annot.Type == "highlight" && brush is SolidColorBrush hb)
                        rect.Fill = new SolidColorBrush(Color.FromArgb(45, hb.Color.R, hb.Color.G, hb.Color.B));
                    break;
                case System.Windows.Shapes.Ellipse ellipse:
                    ellipse.Stroke = brush;
                    break;
                // Borders hold text content: a single TextBlock, or a StackPanel whose TextBlocks
                // are recoloured.
                case Border border:
                    border.BorderBrush = brush;
                    // Update text foreground color
                    if (border.Child is TextBlock tb)
                        tb.Foreground = brush;
                    else if (border.Child is StackPanel sp)
                    {
                        // Only update content TextBlocks (note body, bullet items), not preset checkbox icons
                        foreach (var child in sp.Children)
                        {
                            // Only TextBlocks directly in the panel, or one StackPanel level
                            // deeper, are recoloured; deeper nesting is not visited.
                            if (child is TextBlock ctb)
                                ctb.Foreground = brush;
                            else if (child is StackPanel innerStack)
                            {
                                foreach (var inner in innerStack.Children)
                                {
                                    if (inner is TextBlock itb)
                                        itb.Foreground = brush;
                                }
                            }
                            // Skip preset checkbox Borders — their colors are fixed
                        }
                    }
                    // Done with the Border case.
                    break;
                case System.Windows.Controls.TextBlock textBlock:
                    // Plain text annotations take the brush as their text colour.
                    textBlock.Foreground = brush;
                    break;
            }
        }

        private void StrokeThickness_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The item text "3 px" has " px" removed and parses to 3. Empty content counts as "2",
            // and text that does not parse leaves the previous thickness in place.
            if (StrokeThicknessCombo?.SelectedItem is ComboBoxItem item)
            {
                string tag = item.Content?.ToString() ?? "2";
                tag = tag.Replace(" px", "");
                if (double.TryParse(tag, out double val))
                    _annotStrokeThickness = val;
            }
        }
    }
}
