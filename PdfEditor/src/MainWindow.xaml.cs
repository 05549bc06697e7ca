/*
 * Runs the main window's PDF viewing, in-place text editing and a few local AI actions. A document
 * is shown either in a WebView2 host or as raster page images in a scroll viewer, and helper
 * methods switch which of the raster, reflow-editor and web hosts is visible. Edit mode turns
 * layout blocks, whose coordinates are page fractions, into hover zones on the annotation canvas.
 * A click swaps a zone for a TextBox that writes into the block's region record, and saving
 * reopens the source PDF, paints white over each changed block and draws the new text there. Every
 * edit overlay is tagged "_edit_" so that redrawing and leaving edit mode can sweep them off the
 * canvas, and the AI handlers share one cancellation source.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using Microsoft.Win32;
using PdfEditor.AI;
using PdfEditor.Commands;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Drawing;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System.Windows.Documents;
using System.Windows.Threading;

// Alias MessageBox to use DarkMessageBox throughout this file
using MessageBox = PdfEditor.Dialogs.DarkMessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace PdfEditor;

public partial class MainWindow : Window
{
    /// <summary>
    /// Returns the first page whose bottom edge is at or below the viewer's top edge, which is the
    /// first page still at least partly in view. Each page's origin is mapped into scroll-viewer
    /// coordinates, so a page scrolled away above has a negative top. Example: a 1000-high page at
    /// top -1200 ends at -200 and is skipped, and the next one at top -190 ends at 810, so its
    /// index is returned.
    /// </summary>
    private int GuessCurrentPageIndex()
    {
        if (_pageImages.Count == 0) return 0;
        for (int i = 0; i < _pageImages.Count; i++)
        {
            var child = _pageImages[i];
            var top = child.TransformToAncestor(PdfScrollViewer)
                           .Transform(new Point(0, 0))
                           .Y;
            if (top + child.ActualHeight >= 0) return i;
        }
        // Reached only when every page lies fully above the viewport.
        return _pageImages.Count - 1;
    }

    /// <summary>
    /// Checks that the file exists, hides the other hosts, waits for the web view, then navigates
    /// to the file's URI; if Navigate throws, a small HTML page that embeds the same URI as
    /// application/pdf is loaded instead.
    /// </summary>
    private async Task ShowPdfInWebViewAsync(string pdfPath)
    {
        if (!File.Exists(pdfPath))
        {
            MessageBox.Show("File not found.", "Open PDF", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        
        // Ensure WebView host is visible and raster is hidden
        RasterHost.Visibility = Visibility.Collapsed;
        ReflowEditor.Visibility = Visibility.Collapsed;
        PdfWebViewHost.Visibility = Visibility.Visible;

        // The code below dereferences _pdfWebView and its CoreWebView2 with no null check, so it
        // relies on this await having prepared them.
        await EnsureWebViewAsync();

        // A Uri built from an absolute local path is a file URI, and AbsoluteUri escapes spaces
        // and similar characters, so the string works both for Navigate and for the embed src.
        var uri = new Uri(pdfPath);
        try
        {
            // Prefer PDFium viewer in WebView2 (Edge renderer)
            _pdfWebView!.CoreWebView2.Navigate(uri.AbsoluteUri);
        }
        catch
        {
            // fallback: minimal HTML embed
            var html = $@"
<!doctype html>
<html>
<head>
<meta http-equiv='X-UA-Compatible' content='IE=edge' />
<meta charset='utf-8' />
<style>html,body{{height:100%;margin:0;background:#fafafa}}</style>
</head>
<body>
  <embed src=""{uri.AbsoluteUri}"" type=""application/pdf"" width=""100%"" height=""100%"" />
</body>
</html>";
            _pdfWebView!.NavigateToString(html);
        }
    }

    private void ShowRaster()
    {
        PdfWebViewHost.Visibility = Visibility.Collapsed;
        ReflowEditor.Visibility = Visibility.Collapsed;
        RasterHost.Visibility = Visibility.Visible;
    }

    private void ShowWebView()
    {
        RasterHost.Visibility = Visibility.Collapsed;
        ReflowEditor.Visibility = Visibility.Collapsed;
        PdfWebViewHost.Visibility = Visibility.Visible;
    }

    // ── Positional Edit Mode (edit text in-place) ──────────────────

    private void DrawLayoutOverlay(LayoutPageDto page, double viewWidth, double viewHeight)
    {
        // Clears earlier overlays from the text service, the inline editor and the previous
        // regions before building new ones for the current page.
        _editableTextService.ClearOverlays();
        _inlineTextEditor?.ClearAll();
        _editRegions.Clear();

        // Walks backward so RemoveAt does not shift the indices still to be visited; only "_edit_"
        // elements are removed, and other canvas content stays.
        for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
        {
            if (AnnotationCanvas.Children[i] is FrameworkElement fe && fe.Tag is string tag && tag == "_edit_")
                AnnotationCanvas.Children.RemoveAt(i);
        }

        _isInlineEditMode = true;

        var pageRect = GetPageRectInCanvas(_currentPageIndex);
        // With no page rectangle, the page is taken as 1500 × zoom wide, and its height follows
        // the base aspect ratio when known, otherwise it stays square. Example: zoom 0.5 and a
        // 600×800 base page give 750 by 1000.
        if (pageRect == Rect.Empty)
        {
            double fallbackW = 1500 * _zoom;
            double fallbackH = fallbackW;
            if (_currentPageIndex < _pageBaseSizes.Count && _pageBaseSizes[_currentPageIndex].Width > 0)
            {
                var baseSize = _pageBaseSizes[_currentPageIndex];
                fallbackH = fallbackW * (baseSize.Height / baseSize.Width);
            }
            pageRect = new Rect(0, 0, fallbackW, fallbackH);
        }

        double offsetX = pageRect.X;
        double offsetY = pageRect.Y;
        double pageW = pageRect.Width;
        double pageH = pageRect.Height;

        foreach (var block in page.Blocks)
        {
            // Block coordinates are fractions of the page, so they are scaled by the page size and
            // shifted by its offset: Nx 0.1 on a 750-wide page at X 20 lands at 95. Width and
            // height have floors of 30 and 14 so tiny blocks can still be hit.
            double bx = offsetX + block.Nx * pageW;
            double by = offsetY + block.Ny * pageH;
            double bw = Math.Max(block.Nw * pageW, 30);
            double bh = Math.Max(block.Nh * pageH, 14);

            string text = "";
            string fontName = "Arial";
            double fontSize = 12;
            bool isBold = false;
            bool isItalic = false;
            // Span texts are joined with no separator, and the font name and size end as those of
            // the last span that has them. Bold and italic come from words in that name, so
            // "Arial-BoldItalicMT" sets both.
            foreach (var span in block.Spans)
            {
                text += span.Text;
                if (!string.IsNullOrEmpty(span.FontName))
                {
                    fontName = span.FontName;
                    var lower = span.FontName.ToLowerInvariant();
                    isBold = lower.Contains("bold") || lower.Contains("heavy") || lower.Contains("black");
                    isItalic = lower.Contains("italic") || lower.Contains("oblique");
                }
                if (span.FontSize > 0) fontSize = span.FontSize;
            }

            // Blank blocks get no region, so the count reported at the end covers only blocks with
            // text.
            if (string.IsNullOrWhiteSpace(text)) continue;

            // NormalizedRect keeps page fractions, not canvas pixels, so saving can map the block
            // to PDF points whatever the zoom was.
            var region = new EditRegion
            {
                PageIndex = _currentPageIndex,
                NormalizedRect = new Rect(block.Nx, block.Ny, block.Nw, block.Nh),
                _originalText = text,
                NewText = text,
                FontFamily = fontName,
                FontSize = fontSize,
                IsBold = isBold,
                IsItalic = isItalic
            };

            // A Transparent background, unlike a null one, makes the whole border area
            // hit-testable, so hover and clicks register over the text; the tooltip is cut to 80
            // characters.
            var hoverZone = new Border
            {
                Width = bw,
                Height = bh,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.IBeam,
                Tag = "_edit_",
                ToolTip = text.Length > 80 ? text.Substring(0, 80) + "..." : text
            };

            hoverZone.MouseEnter += (_, _) =>
            {
                // Hover styling applies only until the block has an editor, so it cannot override
                // the styling of an open TextBox.
                if (region.TextUI == null)
                {
                    hoverZone.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 59, 130, 246));
                    hoverZone.BorderThickness = new Thickness(1);
                    hoverZone.Background = new SolidColorBrush(Color.FromArgb(12, 59, 130, 246));
                }
            };
            hoverZone.MouseLeave += (_, _) =>
            {
                if (region.TextUI == null)
                {
                    hoverZone.BorderThickness = new Thickness(0);
                    hoverZone.Background = Brushes.Transparent;
                }
            };

            var capturedRegion = region;
            var capturedZone = hoverZone;
            // bx, by, bw and bh are declared inside the loop, so each handler keeps its own
            // block's position; marking the event handled stops it bubbling to parent elements.
            hoverZone.MouseLeftButtonDown += (_, me) =>
            {
                me.Handled = true;
                BeginInlineEdit(capturedRegion, capturedZone, bx, by, bw, bh);
            };

            Canvas.SetLeft(hoverZone, bx);
            Canvas.SetTop(hoverZone, by);
            // Zones sit at z-index 500, and the backdrop and TextBox opened on click go to 501 and
            // 502 above them.
            Panel.SetZIndex(hoverZone, 500);
            AnnotationCanvas.Children.Add(hoverZone);

            // MaskUI keeps the hover zone with its region.
            region.MaskUI = hoverZone;
            _editRegions.Add(region);
        }

        SetAiOutput($"Edit mode: {_editRegions.Count} text blocks found.\nClick any text to edit it. Click Apply to save changes.");
    }

    private void BeginInlineEdit(EditRegion region, Border hoverZone, double x, double y, double w, double h)
    {
        // A repeat click on a block that already has an editor does nothing, so a region has at
        // most one TextBox.
        if (region.TextUI != null) return;

        var pageRect = GetPageRectInCanvas(_currentPageIndex);
        double pageRight = pageRect != Rect.Empty ? pageRect.X + pageRect.Width : 1500 * _zoom;
        double rightMargin = 10;
        // The editor reaches the page's right edge less a 10-unit margin, but is never narrower
        // than the block plus 40. Example: page right 770, x 95 and w 200 give max(240, 665) =
        // 665.
        double editWidth = Math.Max(w + 40, pageRight - x - rightMargin);

        hoverZone.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
        hoverZone.BorderThickness = new Thickness(1);
        hoverZone.Background = Brushes.Transparent;

        // White backdrop hides the original text underneath the editor
        var backdrop = new Border
        {
            Width = editWidth + 4,
            Height = h + 6,
            Background = Brushes.White,
            Tag = "_edit_"
        };
        // The white backdrop is 2 units larger on each side than the editor so no edge of the
        // original text shows around it.
        Canvas.SetLeft(backdrop, x - 2);
        Canvas.SetTop(backdrop, y - 2);
        Panel.SetZIndex(backdrop, 501);
        AnnotationCanvas.Children.Add(backdrop);

        // The font size starts at 78% of the box height; when the base width is known it is the
        // region's PDF size times on-screen width over base width, times 0.75. Example: 12, zoom
        // 1, base width 600 give 12 × 2.5 × 0.75 = 22.5. Either value is clamped to 8–120.
        double fontSize = h * 0.78;
        if (_currentPageIndex < _pageBaseSizes.Count && _pageBaseSizes[_currentPageIndex].Width > 0)
        {
            double baseWidth = _pageBaseSizes[_currentPageIndex].Width;
            double scale = 1500 * _zoom / baseWidth;
            fontSize = region.FontSize * scale * 0.75;
        }
        fontSize = Math.Clamp(fontSize, 8, 120);
        string systemFont = MapPdfFontToSystem(region.FontFamily);

        var textBox = new TextBox
        {
            Text = region.NewText,
            Width = editWidth,
            Height = h + 4,
            FontFamily = new FontFamily(systemFont),
            FontSize = fontSize,
            FontWeight = region.IsBold ? FontWeights.Bold : FontWeights.Normal,
            FontStyle = region.IsItalic ? FontStyles.Italic : FontStyles.Normal,
            Foreground = Brushes.Black,
            CaretBrush = Brushes.Black,
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
            BorderThickness = new Thickness(0, 0, 0, 2),
            Padding = new Thickness(2, 0, 2, 0),
            Margin = new Thickness(0),
            AcceptsReturn = false,
            TextWrapping = TextWrapping.NoWrap,
            IsHitTestVisible = true,
            Tag = "_edit_",
            VerticalContentAlignment = VerticalAlignment.Center
        };
        Canvas.SetLeft(textBox, x);
        Canvas.SetTop(textBox, y - 1);
        Panel.SetZIndex(textBox, 502);
        AnnotationCanvas.Children.Add(textBox);
        region.TextUI = textBox;

        // Focus and select-all are queued at Input priority so they run after the TextBox has
        // joined the canvas and been laid out.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
        {
            textBox.Focus();
            Keyboard.Focus(textBox);
            textBox.SelectAll();
        }));

        textBox.TextChanged += (_, _) =>
        {
            // Each change writes straight into NewText, which is what saving compares against the
            // original text.
            region.NewText = textBox.Text;
            if (region.NewText != region._originalText)
                MarkDirty();
        };
        textBox.LostFocus += (_, _) =>
        {
            // Losing focus leaves the editor and its text on the canvas, only faded, and removes
            // the zone's highlight.
            textBox.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 59, 130, 246));
            textBox.Background = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255));
            hoverZone.BorderThickness = new Thickness(0);
            hoverZone.Background = Brushes.Transparent;
        };
        textBox.GotFocus += (_, _) =>
        {
            textBox.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
            textBox.Background = new SolidColorBrush(Color.FromArgb(245, 255, 255, 255));
        };
        textBox.KeyDown += (_, ke) =>
        {
            // Escape just drops keyboard focus; the typed text stays in NewText and the editor
            // stays open.
            if (ke.Key == Key.Escape)
            {
                Keyboard.ClearFocus();
                ke.Handled = true;
            }
        };
    }

    private void SaveInlineEdits()
    {
        // Counts only regions that were opened and whose text now differs; untouched and reverted
        // blocks are not written.
        var changed = _editRegions.Where(r => r.TextUI != null && r._originalText != r.NewText).ToList();
        if (changed.Count == 0)
        {
            MessageBox.Show("No changes detected. Edit some text first, then click Apply.", "No Changes", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The suggested name is the source file's name plus "_edited.pdf", or "edited_edited.pdf"
        // when no file is open.
        var dlg = new SaveFileDialog
        {
            Title = "Save Edited PDF",
            Filter = "PDF files (*.pdf)|*.pdf",
            FileName = System.IO.Path.GetFileNameWithoutExtension(_currentPdfPath ?? "edited") + "_edited.pdf"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The source file on disk is reopened and changed in memory, and the result is written
            // to the chosen path.
            using (var doc = PdfReader.Open(_currentPdfPath, PdfDocumentOpenMode.Modify))
            {
                foreach (var edit in changed)
                {
                    // Regions whose page index falls outside the document are skipped.
                    if (edit.PageIndex < 0 || edit.PageIndex >= doc.PageCount) continue;

                    var pdfPage = doc.Pages[edit.PageIndex];
                    // Append draws on top of the page's existing content, so the white box only
                    // covers the old text; that text stays in the page content beneath it.
                    using var gfx = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Append);

                    // Fractions times page size in points; XGraphics puts the origin at the
                    // top-left, so Y maps directly. Example: X 0.1 on a 612-point page gives 61.2.
                    double pageW = pdfPage.Width.Point;
                    double pageH = pdfPage.Height.Point;
                    double rx = edit.NormalizedRect.X * pageW;
                    double ry = edit.NormalizedRect.Y * pageH;
                    double rw = edit.NormalizedRect.Width * pageW;
                    double rh = edit.NormalizedRect.Height * pageH;

                    // Cover the original text
                    gfx.DrawRectangle(XBrushes.White, rx - 2, ry - 2, rw + 4, rh + 4);

                    string fontName = MapPdfFontToSystem(edit.FontFamily);
                    var style = XFontStyle.Regular;
                    if (edit.IsBold && edit.IsItalic) style = XFontStyle.BoldItalic;
                    else if (edit.IsBold) style = XFontStyle.Bold;
                    else if (edit.IsItalic) style = XFontStyle.Italic;

                    // If the mapped font cannot be created, Arial at the same size and style is
                    // used.
                    XFont font;
                    try
                    {
                        font = new XFont(fontName, edit.FontSize, style);
                    }
                    catch
                    {
                        font = new XFont("Arial", edit.FontSize, style);
                    }

                    var brush = XBrushes.Black;
                    // The layout box is 30 wider and 6 taller than the block so slightly longer
                    // text still fits, and Near/Near anchors the text at the box's top-left.
                    var layoutRect = new XRect(rx, ry, rw + 30, rh + 6);
                    var format = new XStringFormat
                    {
                        Alignment = XStringAlignment.Near,
                        LineAlignment = XLineAlignment.Near
                    };
                    gfx.DrawString(edit.NewText, font, brush, layoutRect, format);
                }

                doc.Save(dlg.FileName);
                doc.Close();

                // Edit overlays are dropped before the message so the canvas no longer shows stale
                // editors.
                ExitInlineEditMode();
                MessageBox.Show($"Saved {changed.Count} edit(s) to:\n{dlg.FileName}", "Save Complete", MessageBoxButton.OK, MessageBoxImage.Information);

                // Only when the file was saved over the open one is it reloaded into the raster
                // view; the comparison ignores case, as Windows paths do.
                if (string.Equals(dlg.FileName, _currentPdfPath, StringComparison.OrdinalIgnoreCase))
                    LoadPdfToRaster(_currentPdfPath);
            }
        }
        catch (Exception ex)
        {
            // Errors recognised as document restrictions get their own warning in place of the
            // generic save error.
            var restriction = DetectPdfRestriction(ex.Message);
            if (restriction != null)
            {
                MessageBox.Show(restriction, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show("Failed to save edits: " + SanitizeErrorMessage(ex.Message), "Eagle PDF — Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExitInlineEditMode()
    {
        // Clears the flag first, then removes every "_edit_" element in reverse order, as the
        // redraw does, and forgets all regions.
        _isInlineEditMode = false;
        for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
        {
            if (AnnotationCanvas.Children[i] is FrameworkElement fe && fe.Tag is string tag && tag == "_edit_")
                AnnotationCanvas.Children.RemoveAt(i);
        }
        _editRegions.Clear();
        SetAiOutput("Edit mode exited.");
    }

    /// <summary>
    /// Map a PDF internal font name (e.g. "ArialMT", "TimesNewRomanPSMT", "Century_Gothic")
    /// to a system font family name that WPF can resolve.
    /// Results from FontMapper are cached per font name.
    /// </summary>
    private static string MapPdfFontToSystem(string? pdfFontName)
    {
        // Blank names return Segoe UI without touching the cache; any other name is mapped by
        // FontMapper the first time it is seen.
        if (string.IsNullOrWhiteSpace(pdfFontName)) return "Segoe UI";
        if (_fontMapCache.TryGetValue(pdfFontName, out var cached)) return cached;
        var mapped = AI.FontMapper.Map(pdfFontName!);
        _fontMapCache[pdfFontName!] = mapped;
        return mapped;
    }

    private void DrawFallbackRectangles(LayoutPageDto page, double viewWidth, double viewHeight)
    {
        // Outlines each block with the given view size from the canvas origin, with no page
        // offset, z-order or minimum size; the "_edit_" tag lets the same sweeps remove these
        // outlines.
        foreach (var block in page.Blocks)
        {
            var rect = new Rectangle
            {
                Width = block.Nw * viewWidth,
                Height = block.Nh * viewHeight,
                Stroke = Brushes.DeepSkyBlue,
                StrokeThickness = 1,
                Fill = Brushes.Transparent,
                Tag = "_edit_"
            };
            Canvas.SetLeft(rect, block.Nx * viewWidth);
            Canvas.SetTop(rect, block.Ny * viewHeight);
            AnnotationCanvas.Children.Add(rect);
        }
    }

    private void OnInlineTextChanged(object? sender, InlineTextChangedEventArgs e)
    {
        // Records an inline-editor change for undo: the action's delegate sets both the element's
        // stored text and its displayed text, and it is given the old and new text and the page.
        if (_inlineTextEditor == null) return;

        // A change for an element ID the editor no longer holds is ignored.
        var element = _inlineTextEditor.GetAllElements().FirstOrDefault(el => el.Id == e.ElementId);
        if (element == null) return;

        var action = new TextEditAction(text =>
        {
            element.CurrentText = text;
            if (element.DisplayText != null)
                element.DisplayText.Text = text;
        }, e.OldText, e.NewText, e.PageIndex);
        _undoManager.AddExecuted(action);
    }

    private async Task DetectFormFieldsAsync(CancellationToken ct)
    {
        // Returns quietly when no file is open or it is gone, before the busy state is set.
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath)) return;

        SetAiBusy(true, "Detecting form fields (local)...");
        try
        {
            var bytes = await File.ReadAllBytesAsync(_currentPdfPath, ct);
            var result = await _localExtractor.DetectFormFieldsAsync(bytes, ct);

            if (result.Fields.Count > 0)
            {
                // The current page's rectangle on the canvas is already zoomed, so the inputs are
                // placed at zoom 1 from its top-left corner, as PlaceAcroFormControls places controls.
                var pageRect = GetPageRectInCanvas(_currentPageIndex);

                // The overlay service is reset to the current page's canvas size before the fields
                // are placed.
                _editableTextService.Initialize(AnnotationCanvas, pageRect.Width, pageRect.Height, _currentPageIndex);
                _editableTextService.CreateFormFieldOverlays(result, 1.0, pageRect.TopLeft);

                var sb = new StringBuilder();
                sb.AppendLine($"Detected {result.Fields.Count} form fields:");
                // Confidence is formatted with P0, so 0.87 shows as "87 %" or similar, depending
                // on the culture.
                foreach (var f in result.Fields)
                    sb.AppendLine($"  - {f.FieldType}: {f.Label} = \"{f.Value}\" ({f.Confidence:P0})");
                SetAiOutput(sb.ToString());
            }
            else
            {
                SetAiOutput("No form fields detected on this page.");
            }
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation through ct, ends up as text in the AI panel; the
            // finally block clears the busy state.
            SetAiOutput($"Form detection error: {ex.Message}");
        }
        finally { SetAiBusy(false); }
    }

    private async void AiClassify_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        { MessageBox.Show("Open a PDF first.", "Classify", MessageBoxButton.OK, MessageBoxImage.Information); return; }
        // The model check comes before the token source is replaced, so a click while loading
        // leaves any running action alone.
        if (!_localLlm.IsModelLoaded)
        { SetAiOutput("AI model not loaded yet. Please wait for download/loading to complete."); return; }
        // Setting the toggle's IsChecked, not the panel's Visibility, lets the toggle's own
        // handling open the panel.
        if (AiPanel.Visibility != Visibility.Visible) AiPanelToggle.IsChecked = true;

        // Any earlier AI action's token source is cancelled and disposed before a new one is made,
        // so only the latest request keeps running.
        _aiCts?.Cancel();
        _aiCts?.Dispose();
        _aiCts = new CancellationTokenSource();

        SetAiBusy(true, "Classifying document...");
        try
        {
            var bytes = await File.ReadAllBytesAsync(_currentPdfPath, _aiCts.Token);
            var localResult = await _localExtractor.ExtractAsync(bytes, null, _aiCts.Token);
            // Gathers every line from every page, drops blank ones and joins the rest with
            // newlines into one text for the model.
            var text = string.Join("\n", localResult.Pages.SelectMany(p => p.Lines).Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));

            if (string.IsNullOrWhiteSpace(text)) { SetAiOutput("No text found to classify."); return; }

            // A TaskCanceledException from a newer request is swallowed with no output; other
            // errors are shown, and busy is cleared either way.
            var classification = await _localLlm.ClassifyDocumentAsync(text, _aiCts.Token);
            SetAiOutput($"Document Classification:\n\n{classification}");
        }
        catch (TaskCanceledException) { }
        catch (Exception ex) { SetAiOutput($"Classification failed: {ex.Message}"); }
        finally { SetAiBusy(false); }
    }

    private async void AiExtractData_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        { MessageBox.Show("Open a PDF first.", "Extract Data", MessageBoxButton.OK, MessageBoxImage.Information); return; }
        if (!_localLlm.IsModelLoaded)
        { SetAiOutput("AI model not loaded yet. Please wait for download/loading to complete."); return; }
        // Follows the same steps as classification, but asks the model for key data instead of a
        // category.
        if (AiPanel.Visibility != Visibility.Visible) AiPanelToggle.IsChecked = true;

        // Cancels and replaces the shared token source, so this run also stops a classification
        // still in progress.
        _aiCts?.Cancel();
        _aiCts?.Dispose();
        _aiCts = new CancellationTokenSource();

        SetAiBusy(true, "Extracting key data...");
        try
        {
            var bytes = await File.ReadAllBytesAsync(_currentPdfPath, _aiCts.Token);
            var localResult = await _localExtractor.ExtractAsync(bytes, null, _aiCts.Token);
            var text = string.Join("\n", localResult.Pages.SelectMany(p => p.Lines).Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));

            // An empty extraction result stops here; the finally block still clears the busy
            // state.
            if (string.IsNullOrWhiteSpace(text)) { SetAiOutput("No text found to extract data from."); return; }

            var extractedData = await _localLlm.ExtractKeyDataAsync(text, _aiCts.Token);
            SetAiOutput($"Extracted Key Data:\n\n{extractedData}");
        }
        catch (TaskCanceledException) { }
        catch (Exception ex) { SetAiOutput($"Data extraction failed: {ex.Message}"); }
        finally { SetAiBusy(false); }
    }

    /// <summary>
    /// Handle Enter key in AI Ask input → trigger the Ask button.
    /// </summary>
    private void AiAskInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter triggers Ask; the key event args are passed on as the routed args, and
        // marking them handled stops the key going further.
        if (e.Key == Key.Enter)
        {
            AiAsk_Click(sender, e);
            e.Handled = true;
        }
    }
}
