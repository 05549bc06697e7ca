/*
 * Builds a floating editor on the annotation canvas where the user clicked, made of a card with a
 * toolbar (font, size, bold, italic and underline toggles, a colour popup with preset swatches and
 * hex entry, and Done) above a text box. Toolbar changes restyle the whole text box, and typing an
 * Arabic character switches to the first embedded Arabic font. Done or Escape places the text at
 * once. Losing focus defers the commit to ContextIdle, and the local _focusInsideWidget flag, the
 * window's _annotComboDropOpen field and the open popup can each cancel that deferred commit.
 * Placing removes the card and, for non-blank text, creates the annotation and marks the document
 * dirty. A chosen colour is also stored in _selectedBrush, so later editors capture it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using PdfEditor.Services;

namespace PdfEditor;

public partial class MainWindow
{
    #region Annotation Tools

    /// <summary>
    /// Opens an in-place text entry at the given canvas point, which is also where the annotation
    /// is created on commit. The method returns at once; everything after that runs in the handlers
    /// wired here.
    /// </summary>
    private void AddTextAnnotation(Point position)
    {
        // The text tool is one-shot: it goes back to None, the arrow cursor returns, and the tool
        // buttons are refreshed to match.
        _currentAnnotationTool = AnnotationTool.None;
        AnnotationCanvas.Cursor = Cursors.Arrow;
        UpdateAnnotToolButtons();

        // Shared by the local helpers below: GotFocus handlers and the popup and dropdown code set
        // it true, a LostFocus commit clears it before queuing its check, and that check reads it.
        bool _focusInsideWidget = true;
        // The colour chosen in this editor's popup, if any.
        Brush? pickedBrush = null;

        // Holds the toolbar row on top and the text box below; the card wrapping it is added to
        // the canvas and later removed as one element.
        var mainStack = new StackPanel { Orientation = Orientation.Vertical };
        var widgetCard = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(0),
            Effect = new DropShadowEffect { Color = Color.FromRgb(0x00, 0x00, 0x00), Opacity = 0.25, BlurRadius = 16, ShadowDepth = 4 },
            Child = mainStack
        };
        // Toolbar row
        var toolbarBorder = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0xF5, 0xF5, 0xF8)),
            CornerRadius = new CornerRadius(10, 10, 0, 0),
            Padding = new Thickness(6, 5, 6, 5),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xDC, 0xDC, 0xDC)),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        var toolbar = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        // Each item shows its font name in that font; PlaceText and ApplyStyleToSelectedText read
        // the name back from the item's Content.
        var fontCombo = new ComboBox
        {
            Width = 150,
            Height = 30,
            FontSize = 12,
            Background = new SolidColorBrush(Colors.White),
            Foreground = new SolidColorBrush(Colors.Black),
            BorderThickness = new Thickness(1),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4)),
            Margin = new Thickness(0, 0, 4, 0)
        };
        // A heading that cannot be picked is inserted once, just before the first font that is in
        // _embeddedArabicFonts; later Arabic fonts follow it with no further heading.
        bool sepAdded = false;
        foreach (string fontName in _textAnnotFonts)
        {
            if (!sepAdded && _embeddedArabicFonts.Contains(fontName))
            {
                sepAdded = true;
                fontCombo.Items.Add(new ComboBoxItem
                {
                    Content = "── Arabic / RTL ──",
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x78, 0x78, 0x78)),
                    IsEnabled = false,
                    IsHitTestVisible = false
                });
            }
            fontCombo.Items.Add(new ComboBoxItem
            {
                Content = fontName,
                FontFamily = GetFontFamily(fontName),
                FontSize = 13,
                Foreground = new SolidColorBrush(Colors.Black)
            });
        }
        // Set before SelectionChanged is wired, so this first selection does not run
        // ApplyStyleToSelectedText.
        fontCombo.SelectedIndex = 0;
        toolbar.Children.Add(fontCombo);

        var sizeCombo = new ComboBox
        {
            Width = 55,
            Height = 30,
            FontSize = 12,
            Background = new SolidColorBrush(Colors.White),
            Foreground = new SolidColorBrush(Colors.Black),
            BorderThickness = new Thickness(1),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4)),
            Margin = new Thickness(0, 0, 6, 0)
        };
        // Each item's text is the number itself, which is parsed back with double.TryParse when
        // styling.
        int[] fontSizes = { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32, 36, 42, 48, 56, 64, 72 };
        foreach (int size in fontSizes)
        {
            sizeCombo.Items.Add(new ComboBoxItem
            {
                Content = $"{size}",
                Foreground = new SolidColorBrush(Colors.Black)
            });
        }
        // Index 4 of fontSizes is 16, matching the text box's starting FontSize.
        sizeCombo.SelectedIndex = 4; // default 16pt
        toolbar.Children.Add(sizeCombo);
        toolbar.Children.Add(new Border { Width = 1, Height = 20, Background = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)), Margin = new Thickness(2, 0, 6, 0) });

        // Builds one style toggle whose own weight and style preview what it applies.
        Func<string, string, FontWeight, FontStyle, ToggleButton> makeStyleBtn = (text, tip, weight, style) =>
        {
            var btn = new ToggleButton
            {
                Content = text,
                Width = 32,
                Height = 30,
                FontWeight = weight,
                FontStyle = style,
                FontSize = 14,
                Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0)),
                Foreground = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(1, 0, 1, 0),
                ToolTip = tip,
                Cursor = Cursors.Hand
            };
            return btn;
        };

        var boldBtn = makeStyleBtn("B", "Bold (Ctrl+B)", FontWeights.Bold, FontStyles.Normal);
        var italicBtn = makeStyleBtn("I", "Italic (Ctrl+I)", FontWeights.Normal, FontStyles.Italic);
        var underlineBtn = makeStyleBtn("U", "Underline", FontWeights.Normal, FontStyles.Normal);
        // Underline has no FontWeight or FontStyle to show it, so this button's label is swapped
        // for an underlined TextBlock.
        underlineBtn.Content = new TextBlock
        {
            Text = "U",
            TextDecorations = TextDecorations.Underline,
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32))
        };

        toolbar.Children.Add(boldBtn);
        toolbar.Children.Add(italicBtn);
        toolbar.Children.Add(underlineBtn);
        toolbar.Children.Add(new Border { Width = 1, Height = 20, Background = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)), Margin = new Thickness(4, 0, 4, 0) });

        // This bar under "A" records the editor's current colour: GetCurrentAnnotationColorHex
        // reads its brush and ApplyColorFromHex sets it. It starts black, so the first popup shows
        // 000000.
        var colorUnderline = new Border
        {
            Height = 3,
            Background = new SolidColorBrush(Colors.Black),
            CornerRadius = new CornerRadius(1),
            Margin = new Thickness(2, 0, 2, 0)
        };
        var colorContent = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Children =
            {
                new TextBlock
                {
                    Text = "A",
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)),
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                colorUnderline
            }
        };
        var colorPickerBtn = new Button
        {
            Content = colorContent,
            Width = 34,
            Height = 30,
            Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4)),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(1, 0, 1, 0),
            ToolTip = "Text Color",
            Cursor = Cursors.Hand
        };

        // ── Hex Color Picker via Popup ──
        var colorPopup = new Popup
        {
            StaysOpen = false,
            AllowsTransparency = true,
            Placement = PlacementMode.Bottom,
            PlacementTarget = colorPickerBtn
        };
        // The popup closes on a click outside it, and its Closed handler hands focus back to the
        // text box.
        var popupCard = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xFA, 0xFC)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xD2, 0xD2, 0xD7)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 8, 10, 8),
            Effect = new DropShadowEffect
            {
                Color = Color.FromRgb(0x00, 0x00, 0x00),
                Opacity = 0.18,
                BlurRadius = 14,
                ShadowDepth = 4
            }
        };
        colorPopup.Child = popupCard;

        var popupPanel = new StackPanel { Orientation = Orientation.Vertical };
        popupCard.Child = popupPanel;
        popupPanel.Children.Add(new TextBlock
        {
            Text = "Text Color",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0x64, 0x64)),
            Margin = new Thickness(2, 0, 0, 6)
        });

        // Preset swatch grid
        var swatchGrid = new WrapPanel { Width = 240, Orientation = Orientation.Horizontal };
        // A swatch takes 20 plus a margin of 2 on each side, 24 in all, so the 240-wide panel
        // wraps the 50 presets into 5 rows of 10.
        popupPanel.Children.Add(swatchGrid);

        // Each string is used as the swatch's brush through BrushConverter, as its tooltip, and
        // for matching against the current colour when the popup opens.
        string[] presetHexes = {
            "#EF4444", "#F97316", "#F59E0B", "#EAB308", "#84CC16", "#22C55E", "#14B8A6", "#3B82F6", "#8B5CF6", "#EC4899",
            "#DC2626", "#EA580C", "#D97706", "#CA8A04", "#65A30D", "#16A34A", "#0D9488", "#2563EB", "#7C3AED", "#DB2777",
            "#991B1B", "#9A3412", "#92400E", "#854D0E", "#4D7C0F", "#166534", "#115E59", "#1E40AF", "#5B21B6", "#9D174D",
            "#FCA5A5", "#FDBA74", "#FDE68A", "#FEF08A", "#D9F99D", "#86EFAC", "#99F6E4", "#93C5FD", "#C4B5FD", "#F9A8D4",
            "#000000", "#1F2937", "#374151", "#6B7280", "#9CA3AF", "#D1D5DB", "#E5E7EB", "#F3F4F6", "#F9FAFB", "#FFFFFF",
        };

        var swatchBorders = new List<(Border sw, string hex)>();
        foreach (var hex in presetHexes)
        {
            // Only white gets a thin grey ring at rest, since it would otherwise not stand out on
            // the light popup.
            bool isWhite = hex == "#FFFFFF";
            var swatch = new Border
            {
                Width = 20,
                Height = 20,
                CornerRadius = new CornerRadius(10),
                Background = (Brush)new BrushConverter().ConvertFromString(hex)!,
                BorderBrush = isWhite ? new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)) : Brushes.Transparent,
                BorderThickness = new Thickness(isWhite ? 1 : 0),
                Margin = new Thickness(2),
                Cursor = Cursors.Hand,
                ToolTip = hex
            };
            // On hover the swatch grows to 22 while its margin drops to 1, so it keeps the same
            // 24-unit footprint and the wrap layout does not shift.
            swatch.MouseEnter += (_, _) =>
            {
                swatch.Width = 22; swatch.Height = 22; swatch.CornerRadius = new CornerRadius(11); swatch.Margin = new Thickness(1);
                swatch.BorderBrush = new SolidColorBrush(Color.FromRgb(0x3B, 0x82, 0xF6));
                swatch.BorderThickness = new Thickness(2);
            };
            // Restores the resting size, margin and border, which also clears the ring that the
            // Opened handler may have put on this swatch.
            swatch.MouseLeave += (_, _) =>
            {
                swatch.Width = 20; swatch.Height = 20; swatch.CornerRadius = new CornerRadius(10); swatch.Margin = new Thickness(2);
                swatch.BorderBrush = isWhite ? new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)) : Brushes.Transparent;
                swatch.BorderThickness = new Thickness(isWhite ? 1 : 0);
            };
            swatchGrid.Children.Add(swatch);
            // Kept together with its hex so the Opened handler and the click handlers can match
            // swatches to colours.
            swatchBorders.Add((swatch, hex));
        }

        // Hex input row
        var hexRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 6, 0, 0)
        };
        hexRow.Children.Add(new TextBlock
        {
            Text = "#",
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x78, 0x78, 0x78)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(2, 0, 2, 0)
        });
        // MaxLength 6 covers the RRGGBB digits; the "#" is a separate label and is added back
        // before parsing.
        var hexInput = new TextBox
        {
            Width = 80,
            Height = 26,
            FontSize = 12,
            FontFamily = new FontFamily("Consolas"),
            Text = "000000",
            Background = new SolidColorBrush(Colors.White),
            Foreground = new SolidColorBrush(Colors.Black),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(4, 2, 4, 2),
            MaxLength = 6,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        hexRow.Children.Add(hexInput);

        var hexPreview = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(13),
            Background = new SolidColorBrush(Colors.Black),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(4, 0, 4, 0)
        };
        hexRow.Children.Add(hexPreview);

        var applyBtn = new Button
        {
            Content = "Apply",
            Height = 26,
            FontSize = 11,
            Background = new SolidColorBrush(Color.FromRgb(0x3B, 0x82, 0xF6)),
            Foreground = new SolidColorBrush(Colors.White),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(10, 0, 10, 0),
            Cursor = Cursors.Hand,
            FontWeight = FontWeights.SemiBold
        };
        hexRow.Children.Add(applyBtn);

        // The preview updates only at exactly six characters. A six-character string that
        // ColorConverter rejects throws, the exception is swallowed, and the preview keeps its
        // last colour. For example, typing 3B82F6 paints the preview #3B82F6.
        hexInput.TextChanged += (_, _) =>
        {
            if (hexInput.Text.Length == 6)
            {
                try
                {
                    var c = (Color)ColorConverter.ConvertFromString("#" + hexInput.Text)!;
                    hexPreview.Background = new SolidColorBrush(c);
                }
                catch { /* ignore */ }
            }
        };

        popupPanel.Children.Add(hexRow);

        // Toggle + click swatch handling
        colorPickerBtn.Click += (_, _) =>
        {
            // Toggles the popup; opening goes through OpenColorPopup so the hex box is filled
            // first.
            if (!colorPopup.IsOpen)
                OpenColorPopup();
            else
                CloseColorPopup();
        };
        // Rings in green the swatch whose hex equals the current colour (case-insensitive); the
        // loop stops at the first match. For example, after #EF4444 is applied, that swatch is
        // ringed the next time the popup opens, until the mouse leaves it.
        colorPopup.Opened += (_, _) =>
        {
            // Highlight current color if it matches a swatch
            string curHex = GetCurrentAnnotationColorHex();
            foreach (var (sw, hex) in swatchBorders)
            {
                if (hex.Equals(curHex, StringComparison.OrdinalIgnoreCase))
                {
                    sw.BorderBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xC5, 0x5E));
                    sw.BorderThickness = new Thickness(2);
                    break;
                }
            }
        };

        toolbar.Children.Add(colorPickerBtn);
        toolbar.Children.Add(new Border { Width = 1, Height = 20, Background = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)), Margin = new Thickness(4, 0, 4, 0) });

        var doneBtn = new Button
        {
            Width = 60,
            Height = 30,
            FontSize = 12,
            Background = new SolidColorBrush(Color.FromRgb(0x22, 0xC5, 0x5E)),
            Foreground = new SolidColorBrush(Colors.White),
            BorderThickness = new Thickness(0),
            Content = "Done",
            ToolTip = "Place text (Enter)",
            FontWeight = FontWeights.SemiBold,
            Cursor = Cursors.Hand
        };
        toolbar.Children.Add(doneBtn);
        toolbarBorder.Child = toolbar;
        mainStack.Children.Add(toolbarBorder);

        // AcceptsReturn is false, so Enter adds no line break, but wrapping at MaxWidth 500 still
        // lets long text run over several lines.
        var textBox = new TextBox
        {
            MinWidth = 220,
            MinHeight = 40,
            MaxWidth = 500,
            FontSize = 16,
            FontFamily = new FontFamily("Segoe UI"),
            Foreground = new SolidColorBrush(Colors.Black),
            CaretBrush = new SolidColorBrush(Colors.Black),
            Background = new SolidColorBrush(Colors.White),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(10, 8, 10, 8),
            AcceptsReturn = false,
            TextWrapping = TextWrapping.Wrap,
            IsHitTestVisible = true
        };
        // Re-entry guard, held true only while this handler changes the font selection itself.
        bool _autoSwitchedToArabicFont = false;
        textBox.TextChanged += (_, _) =>
        {
            if (_autoSwitchedToArabicFont) return;
            string text = textBox.Text ?? "";
            // The switch happens only when the text holds an Arabic character and the selected
            // font is not in _embeddedArabicFonts. It then selects the first combo item whose name
            // is in that set, for example as soon as a U+0600–U+06FF character is typed under
            // another font.
            if (text.Any(IsArabicChar) && fontCombo.SelectedItem is ComboBoxItem cbi && cbi.Content is string curFont && !_embeddedArabicFonts.Contains(curFont))
            {
                for (int i = 0; i < fontCombo.Items.Count; i++)
                {
                    if (fontCombo.Items[i] is ComboBoxItem item && item.Content is string f && _embeddedArabicFonts.Contains(f))
                    {
                        _autoSwitchedToArabicFont = true;
                        // Setting SelectedIndex raises SelectionChanged, which restyles the text
                        // box with the new font.
                        fontCombo.SelectedIndex = i;
                        _autoSwitchedToArabicFont = false;
                        break;
                    }
                }
            }
        };
        // Every font, size or style change restyles the whole text box, not just a selected range.
        fontCombo.SelectionChanged += (_, _) => ApplyStyleToSelectedText();
        sizeCombo.SelectionChanged += (_, _) => ApplyStyleToSelectedText();
        boldBtn.Checked += (_, _) => ApplyStyleToSelectedText();
        boldBtn.Unchecked += (_, _) => ApplyStyleToSelectedText();
        italicBtn.Checked += (_, _) => ApplyStyleToSelectedText();
        italicBtn.Unchecked += (_, _) => ApplyStyleToSelectedText();
        underlineBtn.Checked += (_, _) => ApplyStyleToSelectedText();
        underlineBtn.Unchecked += (_, _) => ApplyStyleToSelectedText();

        // ── Swatch click handlers ──
        foreach (var (sw, hex) in swatchBorders)
        {
            var capturedHex = hex;
            // A swatch click applies its colour and closes the popup; the Closed handler then
            // returns focus to the text box.
            sw.MouseLeftButtonDown += (_, _) =>
            {
                ApplyColorFromHex(capturedHex);
                CloseColorPopup();
            };
        }
        colorPopup.Closed += (_, _) => RestoreFocusAfterPopup();
        // When any of these controls takes focus, the flag is set, which cancels a LostFocus
        // commit that is still pending.
        fontCombo.GotFocus += (_, _) => MarkAnnotControlFocus();
        sizeCombo.GotFocus += (_, _) => MarkAnnotControlFocus();
        boldBtn.GotFocus += (_, _) => MarkAnnotControlFocus();
        italicBtn.GotFocus += (_, _) => MarkAnnotControlFocus();
        underlineBtn.GotFocus += (_, _) => MarkAnnotControlFocus();
        doneBtn.GotFocus += (_, _) => MarkAnnotControlFocus();
        textBox.GotFocus += (_, _) => MarkAnnotControlFocus();

        // _annotComboDropOpen belongs to the window, not to this editor; while it is true the
        // deferred commit does nothing.
        fontCombo.DropDownOpened += (_, _) => _annotComboDropOpen = true;
        sizeCombo.DropDownOpened += (_, _) => _annotComboDropOpen = true;
        // Closing the font dropdown only clears the flag. Closing the size dropdown also marks
        // focus as inside and queues a refocus of the text box.
        fontCombo.DropDownClosed += (_, _) => _annotComboDropOpen = false;
        sizeCombo.DropDownClosed += (_, _) => ResetAnnotationEditorInputGate();
        mainStack.Children.Add(textBox);

        // The card's top sits 34 above the click point, clamped at 0. A click at Y 20 puts it at
        // 0, and a click at Y 100 puts it at 66.
        Canvas.SetLeft(widgetCard, position.X);
        Canvas.SetTop(widgetCard, Math.Max(0, position.Y - 34));
        // A z-index of 9999 draws the card above canvas children that have a lower z-index.
        Panel.SetZIndex(widgetCard, 9999);

        AnnotationCanvas.Children.Add(widgetCard);
        // Input priority runs after the Loaded and Render work already queued, so the card is laid
        // out before focus and caret are set.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, FocusActiveAnnotationTextBoxAndCaretEnd);

        // This is the brush as it was when the editor opened; PlaceText uses it only if no colour
        // was picked in this editor.
        var capturedBrush = _selectedBrush;
        // Set when the text is placed. Both the immediate path and the deferred check test it, so
        // these paths place the text at most once.
        bool committed = false;

        doneBtn.Click += (_, _) => CommitTextAnnotation(position, capturedBrush, ref committed);
        textBox.LostFocus += (_, _) => CommitTextAnnotation(position, capturedBrush, ref committed);
        // Escape places the text, the same as Done, rather than discarding it.
        textBox.KeyDown += (_, ke) =>
        {
            if (ke.Key == Key.Escape)
                CommitTextAnnotation(position, capturedBrush, ref committed);
        };
        // The hex row's Apply takes the typed colour like a swatch does.
        applyBtn.Click += (_, _) =>
        {
            // Whatever is typed is sent with a "#" prefix; if BrushConverter rejects it,
            // ApplyColorFromHex changes nothing, but the popup still closes.
            ApplyColorFromHex("#" + hexInput.Text);
            CloseColorPopup();
        };

        // ── Helpers of this editor; they act on its controls ──

        // The text box takes the chosen font, size and styles; each style button shows its state.
        void ApplyStyleToSelectedText()
        {
            if (fontCombo.SelectedItem is ComboBoxItem fontItem && fontItem.Content is string fontName)
                textBox.FontFamily = GetFontFamily(fontName);
            // The item text "16", for example, parses to 16; if parsing fails, the size is left as
            // it was.
            if (sizeCombo.SelectedItem is ComboBoxItem sizeItem && double.TryParse(sizeItem.Content?.ToString(), out double size))
                textBox.FontSize = size;
            textBox.FontWeight = boldBtn.IsChecked == true ? FontWeights.Bold : FontWeights.Normal;
            textBox.FontStyle = italicBtn.IsChecked == true ? FontStyles.Italic : FontStyles.Normal;
            textBox.TextDecorations = underlineBtn.IsChecked == true ? TextDecorations.Underline : null;
            // Checked toggles turn blue with white text, and unchecked ones return to grey with
            // dark text.
            foreach (var btn in new[] { boldBtn, italicBtn, underlineBtn })
            {
                bool on = btn.IsChecked == true;
                btn.Background = new SolidColorBrush(on ? Color.FromRgb(59, 130, 246) : Color.FromRgb(240, 240, 240));
                btn.Foreground = on ? Brushes.White : new SolidColorBrush(Color.FromRgb(50, 50, 50));
            }
            // Right-to-left text flows from the right.
            ApplyRtlIfNeeded(textBox, textBox.Text ?? "");
        }

        // A toolbar control that takes focus keeps the entry open: the commit check queued when
        // the text box lost focus runs later and sees the flag.
        void MarkAnnotControlFocus()
        {
            _focusInsideWidget = true;
        }

        // Done and Escape place the text at once. Losing focus waits until ContextIdle, so a
        // control of the editor (or its open dropdown or colour popup) can claim the focus first.
        void CommitTextAnnotation(Point at, Brush brush, ref bool isCommitted)
        {
            if (isCommitted) return;
            // When Done is clicked, the text box loses focus first, which queues a deferred check;
            // Done's GotFocus then sets the flag, so that check gives up. The Click arrives with
            // focus in Done and commits here. A plain LostFocus finds focus elsewhere and takes
            // the deferred branch.
            if (!textBox.IsKeyboardFocusWithin && !doneBtn.IsKeyboardFocusWithin)
            {
                _focusInsideWidget = false;
                // ContextIdle is below Input priority, so focus changes caused by the same click
                // are handled first. The check gives up if the text is already placed, focus came
                // back into the editor, a dropdown is open or the popup is open. In that case the
                // editor stays open until the next commit trigger.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    if (committed || _focusInsideWidget || _annotComboDropOpen || colorPopup.IsOpen) return;
                    committed = true;
                    PlaceText(at, brush);
                }));
                return;
            }
            // Marks the shared flag through the ref before placing, so a check still queued from
            // an earlier LostFocus returns early.
            isCommitted = true;
            PlaceText(at, brush);
        }

        // Reads the text, font and styles before removing the card, since they come from the
        // card's controls. The card is removed whether or not an annotation is created.
        void PlaceText(Point at, Brush brush)
        {
            // Empty text removes the editor without creating an annotation.
            string text = (textBox.Text ?? "").Trim();
            // Falls back to Segoe UI when the selection is not a ComboBoxItem with a string name,
            // such as when nothing is selected.
            string fontFamily = fontCombo.SelectedItem is ComboBoxItem item && item.Content is string name ? name : "Segoe UI";
            bool bold = boldBtn.IsChecked.GetValueOrDefault();
            bool italic = italicBtn.IsChecked.GetValueOrDefault();
            AnnotationCanvas.Children.Remove(widgetCard);
            if (string.IsNullOrEmpty(text)) return;

            // A colour picked in this editor wins over the one captured when it opened.
            CreateInteractiveTextAnnotation(text, at, pickedBrush ?? brush, textBox.FontSize, fontFamily, bold, italic);
            // Reached only when an annotation was created, so empty input leaves the document
            // clean.
            MarkDirty();
        }

        void OpenColorPopup()
        {
            // Set before opening, so if the text box loses focus to the popup, the deferred commit
            // check sees the flag and gives up.
            _focusInsideWidget = true;
            // For example, "#EF4444" becomes "EF4444"; this is six characters, so TextChanged
            // refreshes the preview too.
            hexInput.Text = GetCurrentAnnotationColorHex().TrimStart('#');
            colorPopup.IsOpen = true;
        }

        void CloseColorPopup()
        {
            colorPopup.IsOpen = false;
        }

        // The editor's current colour (the bar under "A") as #RRGGBB.
        string GetCurrentAnnotationColorHex()
        {
            // A brush that is not a SolidColorBrush counts as black, and alpha is dropped. For
            // example, the colour (59, 130, 246) gives "#3B82F6".
            var c = colorUnderline.Background is SolidColorBrush scb ? scb.Color : Colors.Black;
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }

        // The text, the bar under "A" and the hex preview take the colour; later annotations use
        // it too. A string that is not a colour is ignored.
        void ApplyColorFromHex(string hex)
        {
            Brush brush;
            // BrushConverter throws for strings it cannot parse; the early return leaves the text,
            // bar, preview and both stored brushes unchanged.
            try { brush = (Brush)new BrushConverter().ConvertFromString(hex)!; }
            catch { return; }
            // pickedBrush wins over the brush captured at opening when PlaceText creates the
            // annotation.
            pickedBrush = brush;
            textBox.Foreground = brush;
            colorUnderline.Background = brush;
            hexPreview.Background = brush;
            // _selectedBrush is a window field, so the next editor captures this colour when it
            // opens.
            _selectedBrush = brush;
            // Setting this flag keeps a pending LostFocus commit from firing during the colour
            // change.
            _focusInsideWidget = true;
        }

        // Closing the popup can take focus off the text box; it is handed back, and the entry
        // stays open.
        void RestoreFocusAfterPopup()
        {
            // The flag is set before refocusing, so a deferred check queued while the popup was
            // open stays cancelled.
            _focusInsideWidget = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(FocusActiveAnnotationTextBoxAndCaretEnd));
        }

        // After a dropdown closes, typing goes back to the text box.
        void ResetAnnotationEditorInputGate()
        {
            // Clears the dropdown flag and marks focus as inside, so a check queued while the
            // dropdown was open stays cancelled; typing then returns to the text box.
            _annotComboDropOpen = false;
            _focusInsideWidget = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(FocusActiveAnnotationTextBoxAndCaretEnd));
        }

        void FocusActiveAnnotationTextBoxAndCaretEnd()
        {
            // Both the element's Focus and Keyboard.Focus are requested, so the text box holds
            // logical and keyboard focus.
            textBox.Focus();
            Keyboard.Focus(textBox);
            // Puts the caret after the last character, or at 0 when Text is null, so typing
            // continues at the end.
            textBox.CaretIndex = textBox.Text?.Length ?? 0;
        }
    }

    /// <summary>Arabic block and Arabic presentation forms.</summary>
    private static bool IsArabicChar(char c)
        => (c >= 0x0600 && c <= 0x06FF) || (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF);

    #endregion
}
