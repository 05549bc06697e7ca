using System;
using PdfEditor.Models;

namespace PdfEditor;

public partial class MainWindow
{
    private Annotation CreateInteractiveTextAnnotation(
        string text,
        System.Windows.Point position,
        System.Windows.Media.Brush color,
        double fontSize,
        string fontName,
        bool isBold,
        bool isItalic)
    {
        // Display as interactive WPF TextBlock for click-to-edit
        var displayBlock = new System.Windows.Controls.TextBlock
        {
            Text = text,
            FontSize = fontSize,
            FontFamily = GetFontFamily(fontName),
            FontWeight = isBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
            FontStyle = isItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
            Foreground = color,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            MaxWidth = 400,
            Padding = new System.Windows.Thickness(4),
            IsHitTestVisible = true,
            Cursor = System.Windows.Input.Cursors.SizeAll
        };
        System.Windows.Controls.Canvas.SetLeft(displayBlock, position.X);
        System.Windows.Controls.Canvas.SetTop(displayBlock, position.Y);
        // A high ZIndex draws the block above canvas children with lower values.
        System.Windows.Controls.Panel.SetZIndex(displayBlock, 1500);
        AnnotationCanvas.Children.Add(displayBlock);

        int page = PageIndexAt(position);
        var normalized = NormalizePointToPage(position, page);
        var annotation = new Annotation
        {
            Type = "text",
            StartPoint = position,
            EndPoint = position,
            NormalizedStartPoint = normalized,
            NormalizedEndPoint = normalized,
            Color = color,
            StrokeThickness = fontSize,
            FontSize = fontSize,
            PageIndex = page,
            Comment = text,
            FontFamilyName = fontName,
            IsBold = isBold,
            IsItalic = isItalic,
            UIElement = displayBlock
        };
        _annotations.Add(annotation);
        // Set PdfX/PdfY for persistence
        SetPageRelativeCoords(annotation, position.X, position.Y, displayBlock.ActualWidth > 0 ? displayBlock.ActualWidth : 100, displayBlock.ActualHeight > 0 ? displayBlock.ActualHeight : 20, page);

        // Apply RTL if needed
        ApplyRtlIfNeeded(displayBlock, text);
        annotation.IsRtl = ContainsRtlText(text);

        // Right-click context menu
        var menu = new System.Windows.Controls.ContextMenu();
        var editItem = new System.Windows.Controls.MenuItem { Header = "Edit Text" };
        editItem.Icon = new System.Windows.Controls.TextBlock { Text = "\uE70F", FontFamily = (System.Windows.Media.FontFamily)FindResource("IconFont"), FontSize = 12 };
        editItem.Click += (_, _) => BeginEditTextAnnotation(annotation);
        menu.Items.Add(editItem);
        var deleteItem = new System.Windows.Controls.MenuItem { Header = "Delete" };
        deleteItem.Icon = new System.Windows.Controls.TextBlock { Text = "\uE74D", FontFamily = (System.Windows.Media.FontFamily)FindResource("IconFont"), FontSize = 12 };
        deleteItem.Click += (_, _) => { AnnotationCanvas.Children.Remove(displayBlock); _annotations.Remove(annotation); MarkDirty(); DeselectAnnotation(); };
        menu.Items.Add(deleteItem);
        displayBlock.ContextMenu = menu;

        // Click-to-edit / drag via MouseDown + MouseMove + MouseUp
        bool dragging = false;
        // These locals are captured per block, so each annotation has its own drag state.
        System.Windows.Point dragStart = default;
        double origLeft = 0, origTop = 0;

        displayBlock.MouseLeftButtonDown += (_, me) =>
        {
            me.Handled = true; // prevent canvas drawing
            // The first click of a double-click has already selected and, on its button-up, ended
            // a drag; the second only opens the editor.
            if (me.ClickCount == 2)
            {
                BeginEditTextAnnotation(annotation);
                return;
            }
            // Single click: select + start drag
            SelectAnnotation(annotation);
            dragging = true;
            dragStart = me.GetPosition(AnnotationCanvas);
            origLeft = System.Windows.Controls.Canvas.GetLeft(displayBlock);
            origTop = System.Windows.Controls.Canvas.GetTop(displayBlock);
            // Canvas.GetLeft/GetTop return NaN when unset; 0 stands in so the offsets stay
            // numeric.
            if (double.IsNaN(origLeft)) origLeft = 0;
            if (double.IsNaN(origTop)) origTop = 0;
            // Capture keeps MouseMove and MouseLeftButtonUp coming to this block when the pointer
            // leaves it during a fast drag.
            displayBlock.CaptureMouse();
        };

        displayBlock.MouseMove += (_, me) =>
        {
            if (!dragging) return;
            var cur = me.GetPosition(AnnotationCanvas);
            double dx = cur.X - dragStart.X;
            double dy = cur.Y - dragStart.Y;
            System.Windows.Controls.Canvas.SetLeft(displayBlock, origLeft + dx);
            System.Windows.Controls.Canvas.SetTop(displayBlock, origTop + dy);
            if (_selectionBorder != null)
            {
                // The selection border sits 3 px outside the block on each side, matching the +6
                // in its size.
                System.Windows.Controls.Canvas.SetLeft(_selectionBorder, origLeft + dx - 3);
                System.Windows.Controls.Canvas.SetTop(_selectionBorder, origTop + dy - 3);
            }
        };

        displayBlock.MouseLeftButtonUp += (_, me) =>
        {
            // A button-up without a press on this block, such as a press begun elsewhere, is
            // ignored.
            if (!dragging) return;
            dragging = false;
            displayBlock.ReleaseMouseCapture();
            var cur = me.GetPosition(AnnotationCanvas);
            double dx = cur.X - dragStart.X;
            double dy = cur.Y - dragStart.Y;
            // StartPoint moves by the same delta as the block's Left/Top, so it keeps tracking the
            // top-left corner set at creation. PageIndex stays as set at creation.
            annotation.StartPoint = new System.Windows.Point(annotation.StartPoint.X + dx, annotation.StartPoint.Y + dy);
            annotation.EndPoint = annotation.StartPoint;
            annotation.NormalizedStartPoint = NormalizePointToPage(annotation.StartPoint, annotation.PageIndex);
            annotation.NormalizedEndPoint = annotation.NormalizedStartPoint;
            // Update PDF coords after drag
            double newX = System.Windows.Controls.Canvas.GetLeft(displayBlock);
            double newY = System.Windows.Controls.Canvas.GetTop(displayBlock);
            if (double.IsNaN(newX)) newX = annotation.StartPoint.X;
            if (double.IsNaN(newY)) newY = annotation.StartPoint.Y;
            // Right after a block is added, layout has not run and ActualWidth/ActualHeight are 0,
            // so creation stores 100x20. Here a zero size falls back to PageW/PageH scaled by the
            // page rect, e.g. PageW 0.25 on an 800-wide page gives 200.
            SetPageRelativeCoords(annotation, newX, newY, displayBlock.ActualWidth > 0 ? displayBlock.ActualWidth : (annotation.PageW > 0 ? annotation.PageW * GetPageRectInCanvas(annotation.PageIndex).Width : 100), displayBlock.ActualHeight > 0 ? displayBlock.ActualHeight : (annotation.PageH > 0 ? annotation.PageH * GetPageRectInCanvas(annotation.PageIndex).Height : 20), annotation.PageIndex);
            if (_selectionBorder != null)
            {
                // Forces a measure so ActualWidth/ActualHeight reflect the current text before the
                // border is sized.
                displayBlock.UpdateLayout();
                _selectionBorder.Width = displayBlock.ActualWidth + 6;
                _selectionBorder.Height = displayBlock.ActualHeight + 6;
            }
        };

        // Keyboard delete support
        displayBlock.Focusable = true;
        displayBlock.KeyDown += (_, ke) =>
        {
            // Backspace deletes as well as Delete, but only while this annotation is the selected
            // one; the block must be focusable to get KeyDown.
            if (ke.Key == System.Windows.Input.Key.Delete || ke.Key == System.Windows.Input.Key.Back)
            {
                if (_selectedAnnotation == annotation)
                {
                    AnnotationCanvas.Children.Remove(displayBlock);
                    _annotations.Remove(annotation);
                    MarkDirty();
                    DeselectAnnotation();
                    ke.Handled = true;
                }
            }
        };

        return annotation;
    }

    /// <summary>
    /// Opens inline TextBox editor for an existing annotation.
    /// The annotation is removed and a new inline editor is opened at its position,
    /// prefilled with its text and formatting.
    /// </summary>
    private void BeginEditTextAnnotation(Annotation annot)
    {
        // Without a display element there is no position to reopen the editor at.
        if (annot.UIElement == null) return;

        double existX = System.Windows.Controls.Canvas.GetLeft(annot.UIElement);
        double existY = System.Windows.Controls.Canvas.GetTop(annot.UIElement);
        if (double.IsNaN(existX)) existX = 0;
        if (double.IsNaN(existY)) existY = 0;

        string currentText = annot.Comment ?? "";
        string fontName = annot.FontFamilyName ?? "Segoe UI";
        // Font size is read from StrokeThickness, which is set to the font size on creation; zero
        // or negative falls back to 16.
        double fontSize = annot.StrokeThickness > 0 ? annot.StrokeThickness : 16;
        bool isBold = annot.IsBold;
        bool isItalic = annot.IsItalic;
        System.Windows.Media.Brush color = annot.Color ?? _selectedBrush;

        // The edited annotation is dropped from the canvas and the list here and a new one takes
        // its place, so references to the old object no longer point at a live annotation.
        AnnotationCanvas.Children.Remove(annot.UIElement);
        DeselectAnnotation();
        _annotations.Remove(annot);
        // AddTextAnnotation takes its colour from _selectedBrush, so setting it first keeps the
        // annotation's colour; it also stays as the current brush afterwards.
        _selectedBrush = color;

        var clickPos = new System.Windows.Point(existX, existY);
        AddTextAnnotation(clickPos);

        // Deferred at Input priority so the editor built by AddTextAnnotation is in the canvas
        // before it is searched for and prefilled.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
        {
            // Walks from the last child, so the most recently added matching container is found
            // first; the break at the end stops after that one container.
            for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
            {
                var container = AnnotationCanvas.Children[i] as System.Windows.Controls.Border;
                // An editor container is recognised only by shape: a Border wrapping a StackPanel
                // with at least two children.
                if (container?.Child is not System.Windows.Controls.StackPanel sp || sp.Children.Count < 2) continue;

                foreach (System.Windows.UIElement child in sp.Children)
                {
                    if (child is System.Windows.Controls.TextBox tb)
                    {
                        tb.Text = currentText;
                        tb.FontSize = fontSize;
                        tb.FontFamily = GetFontFamily(fontName);
                        tb.FontWeight = isBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                        tb.FontStyle = isItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
                        tb.SelectAll();

                        var toolbarSp = container.Child as System.Windows.Controls.StackPanel;
                        if (toolbarSp == null) break;
                        foreach (System.Windows.UIElement te in toolbarSp.Children)
                        {
                            if (te is System.Windows.Controls.Border teBorder)
                            {
                                var rightAligned = teBorder.Child as System.Windows.Controls.StackPanel;
                                if (rightAligned == null) continue;
                                // The editor places the text with the size, bold and italic of
                                // its controls, so those take the annotation's style too: the
                                // font combo its font, the size combo its size, B and I its
                                // bold and italic.
                                foreach (System.Windows.UIElement re in rightAligned.Children)
                                {
                                    // Combos with more than 10 items are treated as the font or
                                    // size list. One loop serves both: an item matches the font
                                    // name or the size as text. fontSize.ToString() uses the
                                    // current culture, so 16 gives "16" and 10.5 may give "10,5",
                                    // which then matches nothing.
                                    if (re is System.Windows.Controls.ComboBox cb && cb.Items.Count > 10)
                                    {
                                        for (int fi = 0; fi < cb.Items.Count; fi++)
                                        {
                                            if (cb.Items[fi] is System.Windows.Controls.ComboBoxItem cbi &&
                                                cbi.Content is string s && (s == fontName || s == fontSize.ToString()))
                                            { cb.SelectedIndex = fi; break; }
                                        }
                                    }
                                    else if (re is System.Windows.Controls.Primitives.ToggleButton toggle && toggle.Content is string mark)
                                        toggle.IsChecked = mark == "B" ? isBold : isItalic;
                                }
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }));
    }

    private static System.Windows.Media.FontFamily GetFontFamily(string fontName)
    {
        // Arabic/Hebrew fonts are loaded from the bundled font assets.
        if (_embeddedArabicFonts.Contains(fontName))
        {
            // pack:// with explicit absolute base so WPF can find the font
            return new System.Windows.Media.FontFamily(
                new Uri("pack://application:,,,/", UriKind.Absolute),
                "./Assets/Fonts/#" + fontName);
        }
        // For western fonts: the name constructor handles comma-separated fallback chains
        return new System.Windows.Media.FontFamily(fontName);
    }
}
