/*
 * Adds the Insert menu's items to the main window: a date stamp, page numbers, single bullet rows
 * and emoji, plus the thumbnail panel toggle. Each inserter builds a WPF element, places it on
 * AnnotationCanvas, and wraps it in a Models.Annotation added to _annotations. The annotation
 * stores both raw canvas points and page-normalized points, and SetPageRelativeCoords records its
 * page-relative box. Then AttachAnnotationInteraction makes the element movable and selectable.
 * The click handlers for page numbers, bullets and emoji first open a themed popup, and the chosen
 * option then calls the matching Place method.
 */
using PdfEditor.Dialogs;
using PdfEditor.Models;
using PdfEditor.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Graphics.Colors;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Drops a date pill near the centre of the visible area on the current page. Any active
        /// annotation tool and selection are cleared first, so the new pill is not caught by a
        /// pending drawing mode.
        /// </summary>
        private void AnnotDateStamp_Click(object sender, RoutedEventArgs e)
        {
            // Only a loaded document path is required here, so a stamp can be placed before any
            // page images are checked.
            if (string.IsNullOrEmpty(_currentPdfPath)) { DarkMessageBox.Show("Open a PDF first.", "No PDF", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            _currentAnnotationTool = AnnotationTool.None;
            DeselectAnnotation();

            // Place at center of current view
            var sv = PdfScrollViewer;
            // Scroll offset plus half the viewport gives the canvas point at the middle of what
            // the user currently sees, in canvas coordinates rather than viewport coordinates.
            double cx = sv.HorizontalOffset + sv.ViewportWidth / 2.0;
            double cy = sv.VerticalOffset + sv.ViewportHeight / 2.0;
            var point = new Point(cx, cy);

            // Uses the full month name, the day with no leading zero and a four-digit year,
            // formatted with the current culture. The same string becomes the pill text and the
            // annotation Comment.
            string dateStr = DateTime.Today.ToString("MMMM d, yyyy");

            var datePill = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x14, 0x25, 0x63, 0xEB)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 4, 10, 4),
                Cursor = Cursors.SizeAll,
            };
            var tb = new TextBlock
            {
                Text = dateStr,
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)),
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            };
            datePill.Child = tb;

            // The offsets move the pill up and left so it sits roughly around the view centre.
            // With a view centre of (500, 800), the pill's top-left is (430, 788) and the stored
            // EndPoint is (590, 814), using the fixed 160 by 26 box.
            const double offsetX = 70, offsetY = 12;
            Canvas.SetLeft(datePill, point.X - offsetX);
            Canvas.SetTop(datePill, point.Y - offsetY);
            // Z-index 4000 keeps stamps, bullets and emoji above the page numbers, which use 3000.
            Panel.SetZIndex(datePill, 4000);
            AnnotationCanvas.Children.Add(datePill);

            var startPt = new Point(point.X - offsetX, point.Y - offsetY);
            var endPt = new Point(point.X - offsetX + 160, point.Y - offsetY + 26);
            // Both raw canvas points and points normalized against the current page are stored, so
            // the annotation can be mapped back to the page whether the canvas or the page layout
            // is used.
            var annot = new Models.Annotation
            {
                Type = "datestamp",
                StartPoint = startPt,
                EndPoint = endPt,
                NormalizedStartPoint = NormalizePointToPage(startPt, _currentPageIndex),
                NormalizedEndPoint = NormalizePointToPage(endPt, _currentPageIndex),
                PageIndex = _currentPageIndex,
                UIElement = datePill,
                Comment = dateStr,
                Color = new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)),
                StrokeThickness = 1,
                FontSize = 13,
            };
            _annotations.Add(annot);
            // Measuring before layout gives a real desired size for the pill. The 160 by 26
            // fallbacks only apply when the measure returns zero, and the measured size, not the
            // fixed EndPoint box, is what SetPageRelativeCoords records.
            datePill.Measure(new Size(500, 100));
            double stampW = datePill.DesiredSize.Width > 0 ? datePill.DesiredSize.Width : 160;
            double stampH = datePill.DesiredSize.Height > 0 ? datePill.DesiredSize.Height : 26;
            SetPageRelativeCoords(annot, startPt.X, startPt.Y, stampW, stampH, _currentPageIndex);
            // Interaction is attached only after the annotation is in _annotations and its
            // page-relative box is set, so the drag and select code sees a complete entry.
            AttachAnnotationInteraction(annot, reevaluateTool: false);
        }

        /// <summary>
        /// Opens a small format chooser, and the chosen format is then stamped onto every page.
        /// </summary>
        private void AnnotPageNumber_Click(object sender, RoutedEventArgs e)
        {
            // Page images are required as well, because the placement loops over _pageImages to
            // find each page's rectangle.
            if (string.IsNullOrEmpty(_currentPdfPath) || _pageImages.Count == 0)
            { DarkMessageBox.Show("Open a PDF first.", "No PDF", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // StaysOpen = false lets an outside click dismiss the chooser without placing
            // anything.
            var popup = new Popup { AllowsTransparency = true, StaysOpen = false, Placement = PlacementMode.Center };
            var inner = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                BorderBrush = (Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 16, ShadowDepth = 4, Opacity = 0.4, Color = Colors.Black }
            };
            var panel = new StackPanel { Width = 220 };
            panel.Children.Add(new TextBlock { Text = "Page Number Format", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 8) });

            // Each pair is a display label and a composite format string, where {0} is the 1-based
            // page number and {1} is the page total.
            var formats = new[] {
                ("Page X of Y",    "Page {0} of {1}"),
                ("X / Y",          "{0} / {1}"),
                ("- X -",          "- {0} -"),
                ("X",              "{0}"),
            };
            foreach (var (fmt, pattern) in formats)
            {
                var btn = new Button
                {
                    Content = fmt,
                    Height = 30,
                    Margin = new Thickness(0, 2, 0, 2),
                    Background = (Brush)FindResource("BackgroundActiveBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    BorderThickness = new Thickness(0),
                    Cursor = Cursors.Hand,
                    FontSize = 12,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(10, 4, 10, 4)
                };
                string capturedFmt = pattern;
                // Closing the popup before placing keeps it from staying over the canvas while the
                // annotations are added.
                btn.Click += (s, ev) => { popup.IsOpen = false; PlacePageNumbers(capturedFmt); };
                panel.Children.Add(btn);
            }

            inner.Child = panel;
            popup.Child = inner;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Adds one centred text annotation near the bottom of each page. For example, format "{0}
        /// / {1}" with 3 pages gives "1 / 3", "2 / 3" and "3 / 3". The numbers are annotations
        /// only, as the closing message tells the user.
        /// </summary>
        private void PlacePageNumbers(string format)
        {
            int total = _pageImages.Count;
            for (int p = 0; p < total; p++)
            {
                var img = _pageImages[p];
                // p is zero-based, so one is added to get the printed number.
                string text = string.Format(format, p + 1, total);

                // The page's rectangle on the canvas (the pages stand in a StackPanel, so each has
                // its own top).
                var pageRect = GetPageRectInCanvas(p);
                double centerX = pageRect.Left + pageRect.Width / 2.0;
                // The text's top sits 25 units above the page's bottom edge on the canvas.
                double y = pageRect.Bottom - 25;

                var tb = new TextBlock
                {
                    Text = text,
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0x64, 0x64)),
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                };
                // The TextBlock is measured before layout so its width is known for centring. For
                // example, with centerX 400 and a measured width 60, the text spans 370 to 430.
                tb.Measure(new System.Windows.Size(300, 30));
                double textW = tb.DesiredSize.Width;
                Canvas.SetLeft(tb, centerX - textW / 2.0);
                Canvas.SetTop(tb, y);
                Panel.SetZIndex(tb, 3000);
                AnnotationCanvas.Children.Add(tb);

                var topLeft = NormalizePointToPage(new Point(centerX - textW / 2.0, y), p);
                // The box height is a fixed 16 for the 11-point text, and the same box is passed
                // to SetPageRelativeCoords.
                var bottomRight = NormalizePointToPage(new Point(centerX + textW / 2.0, y + 16), p);
                // Typed as "text" with the formatted string in Comment, so each page's number is
                // an ordinary text annotation tied to that page by PageIndex p.
                var annot = new Models.Annotation
                {
                    Type = "text",
                    StartPoint = new Point(centerX - textW / 2.0, y),
                    EndPoint = new Point(centerX + textW / 2.0, y + 16),
                    NormalizedStartPoint = topLeft,
                    NormalizedEndPoint = bottomRight,
                    PageIndex = p,
                    UIElement = tb,
                    Comment = text,
                    Color = new SolidColorBrush(Color.FromRgb(0x64, 0x64, 0x64)),
                    FontSize = 11,
                };
                _annotations.Add(annot);
                SetPageRelativeCoords(annot, centerX - textW / 2.0, y, textW, 16, p);
                AttachAnnotationInteraction(annot, reevaluateTool: false);
            }
            DarkMessageBox.Show($"Page numbers added to all {total} pages.\n\nUse Save As to keep them in the PDF.", "Page Numbers Added", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows a chooser of bullet glyphs. Each button adds one editable bullet row at the view
        /// centre.
        /// </summary>
        private void InsertBulletPoints_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath)) { DarkMessageBox.Show("Open a PDF first.", "No PDF", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            var popup = new Popup { AllowsTransparency = true, StaysOpen = false, Placement = PlacementMode.Center };
            var inner = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                BorderBrush = (Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 10, 12, 10),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 16, ShadowDepth = 4, Opacity = 0.4, Color = Colors.Black }
            };
            var panel = new StackPanel { Width = 200 };
            panel.Children.Add(new TextBlock
            {
                Text = "Insert Bullet",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 6),
            });
            panel.Children.Add(new TextBlock
            {
                Text = "Click to add one bullet item",
                FontSize = 10,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 0, 0, 8),
            });

            // Each tuple: (display, bullet char) — single char each
            var bullets = new[] {
                ("•  Round",  "•"),
                ("■  Square", "■"),
                ("○  Circle", "○"),
                ("–  Dash",   "–"),
                ("✔  Check",  "✔"),
            };

            // The tuple's first item is the button label and the second is the glyph passed on to
            // PlaceSingleBullet.
            foreach (var (fmt, bc) in bullets)
            {
                string capturedBullet = bc; // always single char, never call PlaceBulletList for this
                var btn = new Button
                {
                    Height = 30,
                    Margin = new Thickness(0, 1, 0, 1),
                    Background = (Brush)FindResource("BackgroundActiveBrush"),
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    BorderThickness = new Thickness(0),
                    Cursor = Cursors.Hand,
                    FontSize = 13,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(10, 4, 10, 4),
                    Content = fmt,
                };
                btn.Click += (s, ev) => { popup.IsOpen = false; PlaceSingleBullet(capturedBullet); };
                panel.Children.Add(btn);
            }

            inner.Child = panel;
            popup.Child = inner;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Builds one bullet row: a fixed glyph followed by an editable TextBox with a grey "Type
        /// here..." placeholder. The row is placed at the given point, or near the view centre when
        /// none is given. The annotation's Comment is kept in step with the text as the glyph, a
        /// space and the typed text.
        /// </summary>
        private void PlaceSingleBullet(string bulletChar, Point? at = null)
        {
            var sv = PdfScrollViewer;
            // Without a clicked point, shifting left by 100, half the 200-wide text box, puts the
            // row roughly centred in the view.
            double cx = sv.HorizontalOffset + sv.ViewportWidth / 2.0 - 100;
            double cy = sv.VerticalOffset + sv.ViewportHeight / 2.0;
            var point = at ?? new Point(cx, cy);
            // Unlike the date stamp and emoji, which use _currentPageIndex, the page here is taken
            // from the point's position. This lets a given position land on whichever page it
            // falls over.
            int page = PageIndexAt(point);

            double fontSize = 13;

            // StackPanel: [bullet char tb] [editable tb]
            var rowPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            rowPanel.Background = System.Windows.Media.Brushes.Transparent;
            rowPanel.Cursor = System.Windows.Input.Cursors.SizeAll;

            // Fixed bullet char — never editable, never deleted
            rowPanel.Children.Add(new TextBlock
            {
                Text = bulletChar,
                FontSize = fontSize,
                Foreground = _selectedBrush,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
            });

            // Editable text area
            var tb = new TextBox
            {
                Text = "Type here...",
                Width = 200,
                FontSize = fontSize,
                Foreground = _selectedBrush,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                CaretBrush = _selectedBrush,
                Padding = new Thickness(2),
                IsHitTestVisible = true,
            };

            // The placeholder is cleared on focus only while it is still the exact placeholder
            // string, so real text is never wiped.
            tb.GotFocus += (s, _) =>
            {
                if (tb.Text == "Type here...")
                {
                    tb.Text = "";
                    tb.Foreground = _selectedBrush;
                }
            };
            // Whitespace-only text counts as empty and brings the grey placeholder back.
            tb.LostFocus += (s, _) =>
            {
                if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.Text = "Type here...";
                    tb.Foreground = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));
                }
            };
            // The row starts in grey placeholder style. The GotFocus handler above switches it to
            // _selectedBrush.
            tb.Foreground = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));
            tb.PreviewMouseLeftButtonDown += (s, ev) =>
            {
                // Leaves the press unhandled so it keeps routing after this handler.
                ev.Handled = false;
            };
            // Re-checks text direction on every edit so right-to-left input is laid out correctly
            // as it is typed.
            tb.TextChanged += (_, _) => ApplyRtlIfNeeded(tb, tb.Text);

            rowPanel.Children.Add(tb);
            Canvas.SetLeft(rowPanel, point.X);
            Canvas.SetTop(rowPanel, point.Y);
            Panel.SetZIndex(rowPanel, 4000);
            AnnotationCanvas.Children.Add(rowPanel);

            // StartPoint and EndPoint are the same point here. The row's real extent comes from
            // the measured size passed to SetPageRelativeCoords, which falls back to 220 by 20 if
            // the measure gives zero.
            var normStart = NormalizePointToPage(point, page);
            var annot = new Models.Annotation
            {
                Type = "text",
                StartPoint = point,
                EndPoint = point,
                NormalizedStartPoint = normStart,
                NormalizedEndPoint = normStart,
                PageIndex = page,
                UIElement = rowPanel,
                Comment = bulletChar + " Type here...",
                Color = _selectedBrush,
                FontSize = fontSize,
            };
            _annotations.Add(annot);
            rowPanel.Measure(new System.Windows.Size(500, 100));
            double w = rowPanel.DesiredSize.Width > 0 ? rowPanel.DesiredSize.Width : 220;
            double h = rowPanel.DesiredSize.Height > 0 ? rowPanel.DesiredSize.Height : 20;
            SetPageRelativeCoords(annot, point.X, point.Y, w, h, page);
            AttachAnnotationInteraction(annot, reevaluateTool: false);

            // Sync bullet+text to Comment on every keystroke
            tb.TextChanged += (s, _) =>
            {
                // An empty or placeholder text box still yields a Comment of the glyph plus " Type
                // here...", so the annotation never holds a bare glyph.
                string txt = tb.Text;
                if (txt != "Type here..." && !string.IsNullOrWhiteSpace(txt))
                    annot.Comment = bulletChar + " " + txt;
                else
                    annot.Comment = bulletChar + " Type here...";
            };
            // Final sync on lost focus
            tb.LostFocus += (s, _) =>
            {
                // This handler only copies real text into Comment. When the first LostFocus
                // handler restores the placeholder, that change fires TextChanged, which already
                // writes the placeholder form.
                string txt = tb.Text;
                if (txt != "Type here..." && !string.IsNullOrWhiteSpace(txt))
                    annot.Comment = bulletChar + " " + txt;
            };

            // Focusing the box straight away runs the GotFocus handler, which clears the
            // placeholder so the user can type without clicking.
            tb.Focus();
        }

        // Keep old method name so nothing else breaks
        private void PlaceBulletList(string bulletChar, Point position) => PlaceSingleBullet(bulletChar, position);

        // ── Insert Emoji ──────────────────────────────────────────────────

        private void InsertEmoji_Click(object sender, RoutedEventArgs e)
        {
            // Opens a scrollable emoji picker grouped by category. Picking one places it at the
            // view centre.
            if (string.IsNullOrEmpty(_currentPdfPath)) { DarkMessageBox.Show("Open a PDF first.", "No PDF", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            var popup = new Popup { AllowsTransparency = true, StaysOpen = false, Placement = PlacementMode.Center };
            var inner = new Border
            {
                Background = (Brush)FindResource("BackgroundSurfaceBrush"),
                BorderBrush = (Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 16, ShadowDepth = 4, Opacity = 0.4, Color = Colors.Black }
            };
            var mainPanel = new StackPanel { Width = 280 };
            mainPanel.Children.Add(new TextBlock { Text = "Insert Emoji", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 8) });

            // Emoji categories
            var categories = new[]
            {
                ("Smileys", new[]{"😀","😃","😄","😁","😊","😉","😍","😘","🤗","🤔","😒","😢","😭","😡","😱","😎"}),
                ("Hands & People", new[]{"👍","👎","👏","🙌","🤝","💪","✌\uFE0F","👋","☝\uFE0F","👌","🙏","🤘"}),
                ("Objects", new[]{"✅","❌","❗","❓","⚠\uFE0F","📌","📎","📅","📝","📧","🔑","🔒","📱","💻","💼"}),
                ("Symbols", new[]{"⭐","🔥","❤\uFE0F","💙","💚","💛","💡","🎉","🏆","💰","🚀","🌍","☀\uFE0F","🌈","🎁"}),
            };

            // Some entries end in U+FE0F, the Unicode variation selector that asks for emoji
            // rather than text presentation of the base symbol.
            foreach (var (category, chars) in categories)
            {
                mainPanel.Children.Add(new TextBlock
                {
                    Text = category.ToUpper(),
                    FontSize = 9, FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("TextSecondaryBrush"),
                    Margin = new Thickness(0, 8, 0, 4)
                });

                var grid = new WrapPanel();
                foreach (var ch in chars)
                {
                    // The Emoji.Wpf TextBlock is used so the glyphs render as emoji in the grid,
                    // the same element type used for the placed annotation.
                    var emojiTb = new Emoji.Wpf.TextBlock
                    {
                        Text = ch,
                        FontSize = 20,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    var btn = new Border
                    {
                        Width = 36, Height = 36,
                        CornerRadius = new CornerRadius(6),
                        Background = System.Windows.Media.Brushes.Transparent,
                        Cursor = Cursors.Hand,
                        Margin = new Thickness(1),
                        Child = emojiTb
                    };
                    btn.MouseEnter += (s, _) => btn.Background = (Brush)FindResource("BackgroundHoverBrush");
                    btn.MouseLeave += (s, _) => btn.Background = System.Windows.Media.Brushes.Transparent;
                    string capturedEmoji = ch;
                    // The press is marked handled so it does not bubble further once the popup
                    // closes and the emoji is placed.
                    btn.MouseLeftButtonDown += (s, ev) =>
                    {
                        ev.Handled = true;
                        popup.IsOpen = false;
                        PlaceEmojiAnnotation(capturedEmoji);
                    };
                    grid.Children.Add(btn);
                }
                mainPanel.Children.Add(grid);
            }

            // The grid is capped at 380 units high, and the scroll bar appears only when the
            // categories overflow.
            var scroll = new ScrollViewer { Content = mainPanel, MaxHeight = 380, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            inner.Child = scroll;
            popup.Child = inner;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Places a 40-point emoji on the current page inside a fixed 44 by 44 box centred on the
        /// view. For example, a view centre of (500, 800) gives a top-left of (478, 778) and an end
        /// of (522, 822).
        /// </summary>
        private void PlaceEmojiAnnotation(string emoji)
        {
            var sv = PdfScrollViewer;
            double cx = sv.HorizontalOffset + sv.ViewportWidth / 2.0;
            double cy = sv.VerticalOffset + sv.ViewportHeight / 2.0;
            var point = new Point(cx, cy);

            var emojiTb = new Emoji.Wpf.TextBlock
            {
                Text = emoji,
                FontSize = 40,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Cursor = Cursors.SizeAll,
                IsHitTestVisible = true,
            };

            // The 22-unit offsets are half of the 44-unit box used for the annotation bounds,
            // which allows a little room around the 40-point glyph.
            const double offsetX = 22, offsetY = 22; // centre at 40px
            double x = point.X - offsetX, y = point.Y - offsetY;

            Canvas.SetLeft(emojiTb, x);
            Canvas.SetTop(emojiTb, y);
            Panel.SetZIndex(emojiTb, 4000);
            AnnotationCanvas.Children.Add(emojiTb);

            var normStart = NormalizePointToPage(new Point(x, y), _currentPageIndex);
            var normEnd = NormalizePointToPage(new Point(x + 44, y + 44), _currentPageIndex);
            var annot = new Models.Annotation
            {
                Type = "emoji",
                StartPoint = new Point(x, y),
                EndPoint = new Point(x + 44, y + 44),
                NormalizedStartPoint = normStart,
                NormalizedEndPoint = normEnd,
                PageIndex = _currentPageIndex,
                UIElement = emojiTb,
                Comment = emoji,
                Color = System.Windows.Media.Brushes.Black,
                FontSize = 40,
            };
            _annotations.Add(annot);
            SetPageRelativeCoords(annot, x, y, 44, 44, _currentPageIndex);
            AttachAnnotationInteraction(annot, reevaluateTool: false);
        }

        // ── Misc annotation helpers ──────────────────

        private void AddBulletListAnnotation(Point position) => PlaceBulletList("•", position);

        // ── Thumbnail panel toggle ────────────────────
        private void ThumbnailToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Showing the panel opens a 180-unit column and starts thumbnail generation without
            // awaiting it, so the click handler returns at once.
            ThumbnailPanel.Visibility = Visibility.Visible;
            ThumbnailColumn.Width = new GridLength(180);
            _ = GenerateThumbnailsAsync();
        }

        private void ThumbnailToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hiding the panel collapses the column to zero width so the page view takes the space
            // back. Generated thumbnails are not cleared here.
            ThumbnailPanel.Visibility = Visibility.Collapsed;
            ThumbnailColumn.Width = new GridLength(0);
        }
    }
}
