/*
 * Builds and shows the help window entirely in code each time the help command runs. Help_Click
 * makes a borderless, transparent window owned by the main window and puts a rounded, shadowed
 * border around a two-row grid: a title bar in the top row and a scrolling stack of content below
 * it. Two local helpers add headings and sections to that stack. The headings share a counter that
 * cycles through a fixed colour palette. The topic text comes from localization keys built from a
 * table of names, and the Shortcuts and About entries are added after that table. The window
 * closes on Escape or the close button, and dragging the title bar moves it.
 */
using PdfEditor.Localization;
using PdfEditor.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PdfEditor
{
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the borderless help window: a draggable title bar with a close
        /// button, a hero card and the help topics grouped under coloured headings.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // WPF accepts AllowsTransparency only with WindowStyle.None. Together with the
            // transparent background, this lets the outer border's rounded corners and drop shadow
            // show instead of a square window frame.
            var helpWin = new Window
            {
                Title = Loc.Get("Help_WindowTitle"),
                Width = 780,
                Height = 700,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.CanResize,
            };

            // Both helpers throw if the resource key is missing or holds the wrong type, so the
            // theme must define every key used below.
            Brush ResourceBrush(string key) => (Brush)FindResource(key);
            Color ResourceColor(string key) => (Color)FindResource(key);

            // The 8-pixel margin leaves transparent space inside the window, so the drop shadow is
            // drawn rather than clipped at the window edge.
            var outer = new Border
            {
                Background = ResourceBrush("BackgroundElevatedBrush"),
                BorderBrush = ResourceBrush("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Margin = new Thickness(8),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(0, 0, 0),
                    Opacity = 0.4,
                    BlurRadius = 20,
                    ShadowDepth = 6,
                },
            };

            // The title bar sizes to its content in the Auto row, and the star row gives all the
            // remaining height to the scroller.
            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // ── Title bar ──
            var titleBar = new Border
            {
                CornerRadius = new CornerRadius(12, 12, 0, 0),
                Padding = new Thickness(18, 12, 12, 12),
                Background = new LinearGradientBrush(Color.FromRgb(30, 25, 45), Color.FromRgb(24, 24, 32), 0),
            };
            // Icon and close button take Auto widths and the text takes the star column, so the
            // close button stays at the right edge when the window is resized.
            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var icon = new TextBlock
            {
                Text = "\uE897",
                FontFamily = (FontFamily)FindResource("IconFont"),
                FontSize = 18,
                Foreground = new SolidColorBrush(Color.FromRgb(139, 92, 246)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };
            Grid.SetColumn(icon, 0);
            titleGrid.Children.Add(icon);

            var titleText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            titleText.Children.Add(new TextBlock
            {
                Text = Loc.Get("Help_TitleBar"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
            });
            titleText.Children.Add(new TextBlock
            {
                Text = Loc.Get("Help_TitleBarSub"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 135)),
            });
            Grid.SetColumn(titleText, 1);
            titleGrid.Children.Add(titleText);

            var closeButton = new Button
            {
                Content = "✕",
                Width = 30,
                Height = 30,
                FontSize = 13,
                Background = Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 170)),
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
            };
            // This closes only the help window; the owner stays open.
            closeButton.Click += (_, _) => helpWin.Close();
            Grid.SetColumn(closeButton, 2);
            titleGrid.Children.Add(closeButton);

            titleBar.Child = titleGrid;
            // DragMove needs the left mouse button to be held down, which is true inside this
            // handler, so the whole title bar acts as a drag handle.
            titleBar.MouseLeftButtonDown += (_, _) => helpWin.DragMove();
            Grid.SetRow(titleBar, 0);
            root.Children.Add(titleBar);

            // The accent line goes in the same row as the title bar, aligned to the bottom, so it
            // overlays the bar's lower edge. The Z-index keeps it drawn above the bar.
            var accentLine = new Border
            {
                Height = 2,
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = new LinearGradientBrush(Color.FromRgb(139, 92, 246), Color.FromRgb(236, 72, 153), 0),
            };
            Grid.SetRow(accentLine, 0);
            Panel.SetZIndex(accentLine, 2);
            root.Children.Add(accentLine);

            // ── Content ──
            var scroller = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(32, 24, 32, 24),
                Background = ResourceBrush("BackgroundElevatedBrush"),
            };
            // The scroller is placed in row 1 now but is added to the grid only after the stack is
            // filled.
            Grid.SetRow(scroller, 1);

            var stack = new StackPanel();
            // Heading colours are taken from this six-entry palette in order, wrapping around.
            var headingColors = new[]
            {
                ResourceColor("AccentPurple"),
                ResourceColor("InfoBase"),
                ResourceColor("AccentTeal"),
                ResourceColor("AccentPink"),
                ResourceColor("WarningBase"),
                ResourceColor("SuccessBase"),
            };
            // This counter is shared by every AddHeading call. It outlives each call, so each new
            // heading takes the next colour.
            int headingIndex = 0;

            void AddHeading(string text)
            {
                // Modulo wraps the index. The 13 headings use indices 0 to 12, so "Shortcuts" (11)
                // gets SuccessBase and "About" (12 % 6 = 0) gets AccentPurple again.
                var color = headingColors[headingIndex % headingColors.Length];
                headingIndex++;
                stack.Children.Add(new TextBlock
                {
                    Text = text,
                    FontSize = 17,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(color),
                    Margin = new Thickness(0, 18, 0, 8),
                });
            }

            // The title line is skipped when the title is null or empty, but a body block is
            // always added. The Shortcuts and About entries rely on this to show body text only.
            void AddSection(string title, string body)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    stack.Children.Add(new TextBlock
                    {
                        Text = title,
                        FontSize = 13,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = ResourceBrush("TextPrimaryBrush"),
                        Margin = new Thickness(0, 4, 0, 2),
                    });
                }
                stack.Children.Add(new TextBlock
                {
                    Text = body,
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = ResourceBrush("TextTertiaryBrush"),
                    Margin = new Thickness(0, 0, 0, 10),
                });
            }

            // The hero card is added to the stack first, so it sits above all the topic headings.
            var hero = new Border
            {
                Background = ResourceBrush("BackgroundBaseBrush"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 0, 0, 20),
            };
            var heroStack = new StackPanel();
            // The product name is a fixed literal; the lines below it come from localization.
            heroStack.Children.Add(new TextBlock
            {
                Text = "Eagle PDF Editor",
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                Foreground = ResourceBrush("TextPrimaryBrush"),
                Margin = new Thickness(0, 0, 0, 4),
            });
            heroStack.Children.Add(new TextBlock
            {
                Text = Loc.Get("Help_HeroSub"),
                FontSize = 14,
                Foreground = ResourceBrush("AccentPurpleBrush"),
                Margin = new Thickness(0, 0, 0, 8),
            });
            heroStack.Children.Add(new TextBlock
            {
                Text = Loc.Get("Help_HeroDevLine"),
                FontSize = 11,
                Foreground = ResourceBrush("TextTertiaryBrush"),
            });
            // This thin bar reuses the purple-to-pink gradient of the title bar's accent line.
            heroStack.Children.Add(new Border
            {
                Height = 2,
                Margin = new Thickness(0, 12, 0, 0),
                CornerRadius = new CornerRadius(1),
                Background = new LinearGradientBrush(Color.FromRgb(139, 92, 246), Color.FromRgb(236, 72, 153), 0),
            });
            hero.Child = heroStack;
            stack.Children.Add(hero);

            // Each heading name becomes the key "Help_H_" + name. Each section name becomes a
            // "Help_S_" + name + "_T" title key and a matching "_B" body key. For example,
            // "Images" with "InsertImage" looks up Help_H_Images, Help_S_InsertImage_T and
            // Help_S_InsertImage_B. Adding an entry here needs those keys in the localization
            // data.
            var topics = new (string Heading, string[] Sections)[]
            {
                ("GettingStarted", new[] { "OpenPdf", "Save", "Print" }),
                ("EditingText", new[] { "EditMode", "HowEditing", "EditSave", "EditInWord", "ScannedPdfs" }),
                ("AddingText", new[] { "TextAnnoTool", "TextToolbar", "ColorPicker", "ReeditText" }),
                ("Images", new[] { "InsertImage", "MoveResize" }),
                ("Annotations", new[] { "DrawingTools", "MarkupTools", "Freehand", "StickyNotes", "Stamps", "Colors", "StrokeThickness", "ClearAll" }),
                ("PageManagement", new[] { "Navigate", "Rotate", "Delete", "Extract", "Thumbnails", "Merge", "Split", "Shrink" }),
                ("Tools", new[] { "Redact", "Compare", "Accessibility", "Protect", "Crop", "HeaderFooter", "Bookmarks", "Batch" }),
                ("Insert", new[] { "Watermark", "Signature" }),
                ("Export", new[] { "ToWord", "ToExcel", "AsImage", "EditablePdf", "Flatten", "Xfdf" }),
                ("AI", new[] { "AiOverview", "Summarize", "Suggest", "Analyze", "Classify", "KeyData", "Forms", "AskAI" }),
                ("OCR", new[] { "OcrHowItWorks", "WhenOcrRuns" }),
            };
            // Headings and sections are added in table order, which fixes both the reading order
            // and the colour each heading gets.
            foreach (var (heading, sections) in topics)
            {
                AddHeading(Loc.Get("Help_H_" + heading));
                foreach (var section in sections)
                    AddSection(Loc.Get("Help_S_" + section + "_T"), Loc.Get("Help_S_" + section + "_B"));
            }
            // Shortcuts and About are added after the table with empty titles, so they show only
            // their body text.
            AddHeading(Loc.Get("Help_H_Shortcuts"));
            AddSection("", Loc.Get("Help_S_Shortcuts_B"));
            AddHeading(Loc.Get("Help_H_About"));
            AddSection("", Loc.Get("Help_S_About_B"));

            // The pieces are assembled from the inside out: stack into scroller, scroller into the
            // grid, grid into the border, border into the window.
            scroller.Content = stack;
            root.Children.Add(scroller);
            outer.Child = root;
            helpWin.Content = outer;
            // Escape is handled on the window itself, so it closes the help window whichever child
            // has focus.
            helpWin.KeyDown += (_, args) =>
            {
                if (args.Key == Key.Escape) helpWin.Close();
            };
            // Show opens the window without blocking the main window. Each click builds and opens
            // a separate new help window.
            helpWin.Show();
        }
    }
}
