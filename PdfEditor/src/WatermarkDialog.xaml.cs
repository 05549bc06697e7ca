/*
 * Collects watermark settings in a WPF dialog. The radio handlers switch between text and image
 * mode and show the matching panel, and the browse button records an image path. Ok_Click copies
 * the control values into the read-only result properties, validates them, and closes the dialog
 * with DialogResult true only when they pass. Callers read those properties after ShowDialog
 * returns true. ParsePageRange is a static helper that turns the stored page-range text into
 * zero-based page indices once the page count is known.
 */
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PdfEditor
{
    /// <summary>
    /// Interaction logic for WatermarkDialog.xaml
    /// </summary>
    public partial class WatermarkDialog : Window
    {
        // Where the watermark is placed on the page.
        public enum WatermarkPosition { Center, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }

        // Results of the dialog
        public bool IsImageWatermark { get; private set; }
        public string WatermarkText { get; private set; } = "";
        public double WatermarkOpacity { get; private set; } = 0.30;
        public string WatermarkImagePath { get; private set; } = "";
        public Color TextColor { get; private set; } = Color.FromRgb(128, 128, 128);
        /// <summary>
        /// The new modifier hides Window.FontSize, so this property carries the watermark font size
        /// and does not change the dialog's own font.
        /// </summary>
        public new double FontSize { get; private set; } = 48;
        public WatermarkPosition Position { get; private set; } = WatermarkPosition.Center;
        public double RotationDegrees { get; private set; } = -45;
        public bool BehindContent { get; private set; } = true;
        public string PageRangeText { get; private set; } = "all";

        public WatermarkDialog()
        {
            InitializeComponent();

            // Initialize sliders with defaults
            OpacitySlider.Value = WatermarkOpacity;
            // The sliders start from the property defaults, so opening the dialog and pressing OK
            // at once keeps those values.
            FontSizeSlider.Value = FontSize;
            RotationSlider.Value = RotationDegrees;

            // Set default color & position
            ColorCombo.SelectedIndex = 0; // gray
            PositionCombo.SelectedIndex = 0; // center

            // Default selection
            if (TextWatermarkRadio != null) TextWatermarkRadio.IsChecked = true;

            // Called directly so the panels match IsImageWatermark even if checking the radio
            // raised no Checked event.
            UpdateUIState();
        }

        private void TextWatermark_Checked(object sender, RoutedEventArgs e)
        {
            IsImageWatermark = false;
            UpdateUIState();
        }

        private void ImageWatermark_Checked(object sender, RoutedEventArgs e)
        {
            IsImageWatermark = true;
            UpdateUIState();
        }

        private void BrowseImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp",
                Title = "Select Watermark Image",
                Multiselect = false
            };
            if (dlg.ShowDialog() == true)
            {
                // The path is only stored here; Ok_Click checks that the file exists.
                WatermarkImagePath = dlg.FileName;
                if (ImagePathTextBlock != null)
                {
                    ImagePathTextBlock.Text = Path.GetFileName(WatermarkImagePath);
                }
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Capture settings
            WatermarkText = WatermarkTextBox?.Text ?? "";
            WatermarkOpacity = OpacitySlider?.Value ?? 0.3;
            // Clamping bounds the values: a font size of 400 becomes 360, and a rotation of -200
            // becomes -180.
            FontSize = Math.Clamp(FontSizeSlider?.Value ?? 48, 4, 360);
            RotationDegrees = Math.Clamp(RotationSlider?.Value ?? -45, -180, 180);
            BehindContent = BehindContentCheck?.IsChecked == true;
            // Blank text becomes "all"; any other text is stored trimmed but unparsed, and
            // ParsePageRange interprets it later.
            PageRangeText = string.IsNullOrWhiteSpace(PageRangeBox?.Text) ? "all" : PageRangeBox.Text.Trim();

            // TextColor changes only when the selected item has a string Tag. An unparseable tag
            // falls back to gray, and no selection keeps the previous color.
            if (ColorCombo?.SelectedItem is ComboBoxItem item && item.Tag is string hex)
            {
                var parsed = TryParseHex(hex);
                TextColor = parsed ?? Color.FromRgb(128, 128, 128);
            }

            // The indices must follow the item order in PositionCombo; no selection (-1) or a null
            // combo maps to Center.
            Position = PositionCombo?.SelectedIndex switch
            {
                1 => WatermarkPosition.Top,
                2 => WatermarkPosition.Bottom,
                3 => WatermarkPosition.TopLeft,
                4 => WatermarkPosition.TopRight,
                5 => WatermarkPosition.BottomLeft,
                6 => WatermarkPosition.BottomRight,
                _ => WatermarkPosition.Center
            };

            // Validate
            if (IsImageWatermark)
            {
                // Validation runs after capture, so a rejected OK still leaves the captured values
                // in the properties. Returning without setting DialogResult keeps the dialog open.
                if (string.IsNullOrWhiteSpace(WatermarkImagePath) || !File.Exists(WatermarkImagePath))
                {
                    MessageBox.Show(this, "Please choose a valid image file for the watermark.", "Watermark",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(WatermarkText))
                {
                    MessageBox.Show(this, "Please enter watermark text.", "Watermark",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    WatermarkTextBox?.Focus();
                    return;
                }
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // Lets the window be dragged by its header while the left button is held.
                DragMove();
            }
        }

        /// <summary>
        /// Parse a page range spec such as "all", "even", "odd", "1,3,5-12" into
        /// a zero-based page index set. Out of range pages are clipped.
        /// </summary>
        public static HashSet<int> ParsePageRange(string? raw, int totalPages)
        {
            var result = new HashSet<int>();
            // A non-positive page count returns an empty set and skips the all-pages fallback
            // below.
            if (totalPages <= 0) return result;

            // Lower-casing makes the keywords case-insensitive, so "ALL" or "Odd" also match.
            var spec = (raw ?? "").Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(spec) || spec == "all" || spec == "*")
            {
                for (int i = 0; i < totalPages; i++) result.Add(i);
                return result;
            }
            if (spec == "odd")
            {
                // "odd" means odd 1-based pages, which are even indices: with 5 pages, odd gives
                // {0,2,4} and even gives {1,3}.
                for (int i = 0; i < totalPages; i += 2) result.Add(i);
                return result;
            }
            if (spec == "even")
            {
                for (int i = 1; i < totalPages; i += 2) result.Add(i);
                return result;
            }

            foreach (var part in spec.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var t = part.Trim();
                if (t.Contains('-'))
                {
                    // Split stops at the first dash. "-4" starts at page 1, and "7-" runs to the
                    // last page. "3-5-7" leaves "5-7" unparseable, so it also runs to the last
                    // page.
                    var pieces = t.Split('-', 2);
                    int start = ParsePageNumber(pieces[0]) ?? 1;
                    int end = string.IsNullOrEmpty(pieces[1]) ? totalPages : (ParsePageNumber(pieces[1]) ?? totalPages);
                    // Ends are clamped: "0-99" with 10 pages yields indices 0 to 9. A reversed
                    // range such as "5-2" adds nothing.
                    if (start < 1) start = 1;
                    if (end > totalPages) end = totalPages;
                    for (int p = start; p <= end; p++) result.Add(p - 1);
                }
                else
                {
                    var n = ParsePageNumber(t);
                    // Single numbers outside 1..totalPages are dropped without error; duplicates
                    // collapse in the set.
                    if (n is >= 1 && n <= totalPages) result.Add(n.Value - 1);
                }
            }
            // If the input produced nothing valid, fall back to all pages.
            if (result.Count == 0)
            {
                // Input such as "abc", or only out-of-range pages, selects every page, so a
                // positive page count never yields an empty set.
                for (int i = 0; i < totalPages; i++) result.Add(i);
            }
            return result;
        }

        /// <summary>
        /// Parses with the invariant culture and returns null on failure, so callers can substitute
        /// their own defaults.
        /// </summary>
        private static int? ParsePageNumber(string s)
            => int.TryParse(s.Trim(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : (int?)null;

        private static Color? TryParseHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return null;
            if (hex.StartsWith("#")) hex = hex.Substring(1);
            // Only six hex digits, with an optional leading '#', are accepted; any other length
            // returns null.
            if (hex.Length != 6) return null;
            try
            {
                byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                return Color.FromRgb(r, g, b);
            }
            catch { return null; }
        }

        private void UpdateUIState()
        {
            // Toggle visibility of panels
            if (TextPanel != null) TextPanel.Visibility = IsImageWatermark ? Visibility.Collapsed : Visibility.Visible;
            // Only visibility changes, so values typed into the hidden panel are kept and still
            // captured on OK.
            if (ImagePanel != null) ImagePanel.Visibility = IsImageWatermark ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
