using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SKPaint = SkiaSharp.SKPaint;
using SKColor = SkiaSharp.SKColor;
using SKSurface = SkiaSharp.SKSurface;
using SKFontStyle = SkiaSharp.SKFontStyle;
using SKTextAlign = SkiaSharp.SKTextAlign;
using PdfEditor.AI;
using PdfEditor.Engine;
using PdfEditor.Models;
using PdfEditor.Services;

namespace PdfEditor;

public partial class MainWindow
{
    // ===================== ENGINE-BASED EDIT MODE =====================

    private async void EngineEdit_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        {
            Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (_engineEditMode)
        {
            ExitEngineEditMode();
            return;
        }

        ShowLoadingOverlay("Analyzing page text...");

        try
        {
            var parser = new PdfContentParser();
            var path = _currentPdfPath;
            var pageIdx = _currentPageIndex;

            // path and pageIdx are copied into locals first, so a page or file change during the
            // background parse does not change what is parsed.
            _enginePageContent = await Task.Run(() => parser.ParsePage(path, pageIdx));

            HideLoadingOverlay();

            if (_enginePageContent.TextBlocks.Count == 0)
            {
                Dialogs.DarkMessageBox.Show(
                    "No editable text found on this page.\n\n" +
                    "This may be a scanned document. Try Export → To Word for full editing.",
                    "No Text Found",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            OfferToRestoreFromSidecar();

            _engineEditMode = true;
            // Block other tool modes so clicks land on text blocks instead of
            // measure / freehand / arrow etc.
            _currentAnnotationTool = AnnotationTool.None;
            AnnotationCanvas.MouseLeftButtonDown -= AnnotCanvas_MouseLeftButtonDown;
            AnnotationCanvas.MouseMove -= AnnotCanvas_MouseMove;
            AnnotationCanvas.MouseLeftButtonUp -= AnnotCanvas_MouseLeftButtonUp;
            // With a null background, empty areas of the canvas are not hit-testable in WPF, so
            // clicks there pass through to the elements beneath.
            AnnotationCanvas.Background = null;
            AnnotationCanvas.Cursor = System.Windows.Input.Cursors.Arrow;

            // SkiaSharp engine-edit renderer.
            // Show the dedicated EditCanvas overlay so the on-screen highlights
            // and badges come from SkiaSharp, not the annotation canvas.
            EnsureSkiaEditWired();
            _editorController.OpenForOverlayEditing(path);
            // The page count falls back to 1 when no document object is loaded.
            _editorController.NavigateToPageOverlayOnly(pageIdx, _pdf?.PageCount ?? 1);
            EditCanvasHost.Visibility = Visibility.Visible;
            EditCanvasHost.Focus();
            // Explicit keyboard focus on the host so its key handlers
            // receive the editing shortcuts.
            System.Windows.Input.Keyboard.Focus(EditCanvasHost);
            EditCanvas.InvalidateVisual();
            DrawEditableHighlights(_enginePageContent, _pageImages[_currentPageIndex]);

            MakeEditableButton.Background = (SolidColorBrush)FindResource("SuccessBrush");
            if (EditFormatStrip != null) EditFormatStrip.Visibility = Visibility.Visible;
            FileInfoText.Text =
                $"EDIT MODE  ◆  Click any highlighted text block to edit  ◆  Press Ctrl+S to save  ◆  Click Edit again to exit  ({_enginePageContent.TextBlocks.Count} editable blocks on this page)";
        }
        catch (Exception ex)
        {
            HideLoadingOverlay();
            Dialogs.DarkMessageBox.Show(
                "Failed to analyze page: " + SanitizeErrorMessage(ex.Message),
                "Eagle PDF — Edit Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // FindEngineEditIndex — given a block, find its index in _engineEdits.
    // Match preference order:
    //   1. Same Block reference (caller already tracks it)
    //   2. Same PageIndex + same OriginalText + same rough position
    //      — handles the case where highlights redrawn after page
    //        navigation produce NEW PdfTextBlock instances, but the
    //        underlying content is the same.
    // Matching on the original text alone would hit the wrong block on
    // pages with duplicate text.
    private int FindEngineEditIndex(PdfEditor.Engine.Models.PdfTextBlock block, string trueOriginalText)
    {
        if (block == null) return -1;

        // The first entry that matches on either rule wins. A null block or no match gives -1.
        for (int k = 0; k < _engineEdits.Count; k++)
        {
            var e = _engineEdits[k];

            // 1. Reference equality — fast path
            if (ReferenceEquals(e.block, block)) return k;

            // 2. Same page + same original + rough position match
            //    Catches the case where a block was cloned across
            //    highlight redraws but the content+position are identical.
            if (e.block != null
                && e.block.PageIndex == block.PageIndex
                && string.Equals(e.originalText ?? "", trueOriginalText ?? "", System.StringComparison.Ordinal))
            {
                // Top-left corners are compared, not centres: NudgeEditingBlockWidth keeps X and Y
                // and changes only Width, so a widened copy still matches.
                float dx = e.block.BoundingBox.X - block.BoundingBox.X;
                float dy = e.block.BoundingBox.Y - block.BoundingBox.Y;
                float dist2 = dx*dx + dy*dy;
                if (dist2 < 16f) return k; // within ~4 pt — same physical block
            }
        }
        return -1;
    }

    // === Editing Screen helpers — format toolbar handlers ===
    private void EditColorSwatch_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button b) return;
        var tag = b.Tag as string ?? "default";
        if (tag == "default")
        {
            _pendingEditColor = null;
        }
        else
        {
            try
            {
                // The tag may be a colour name or #hex. Any alpha in it is discarded and the
                // override is always opaque. An unparseable tag clears the override instead of
                // keeping the previous one.
                var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(tag);
                _pendingEditColor = new SkiaSharp.SKColor(c.R, c.G, c.B, 255);
            }
            catch { _pendingEditColor = null; }
        }
        UpdateEditFormatStatus();
    }

    private void EditFontSizeCombo_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox cb) return;
        if (cb.SelectedItem is not ComboBoxItem item) return;
        var tag = item.Tag as string ?? "default";
        if (tag == "default")
        {
            _pendingEditFontSize = null;
        }
        else if (float.TryParse(tag, System.Globalization.NumberStyles.Float,
                                 System.Globalization.CultureInfo.InvariantCulture, out var pt))
        {
            _pendingEditFontSize = pt;
        }
        UpdateEditFormatStatus();
    }

    private void EditBoldToggle_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Primitives.ToggleButton tb) return;
        // Unchecked, or an indeterminate null, stores null rather than false, meaning "inherit
        // from the block" instead of forcing normal weight.
        _pendingEditBold = tb.IsChecked == true ? true : (bool?)null;
        UpdateEditFormatStatus();
    }

    private void EditItalicToggle_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Primitives.ToggleButton tb) return;
        _pendingEditItalic = tb.IsChecked == true ? true : (bool?)null;
        UpdateEditFormatStatus();
    }

    private void EditNarrower_Click(object sender, RoutedEventArgs e)
        => NudgeEditingBlockWidth(-WidthNudgeStep);

    private void EditWider_Click(object sender, RoutedEventArgs e)
        => NudgeEditingBlockWidth(WidthNudgeStep);

    /// <summary>
    /// User-driven widen / narrow of the currently-editing block's bounding box.
    /// </summary>
    private void NudgeEditingBlockWidth(float deltaPts)
    {
        var block = _editorController?.Overlay?.SelectedBlock;
        if (block == null)
        {
            FileInfoText.Text = "EDIT MODE  ◆  Click a text block first, then use − / + to resize its frame";
            return;
        }

        var oldW = block.BoundingBox.Width;
        var newW = System.Math.Clamp(oldW + deltaPts, MinBlockWidth, MaxBlockWidth);
        // At the clamp limit nothing changes. The marker is kept and the status bar is left as it
        // was.
        if (System.Math.Abs(newW - oldW) < 0.01f) return;

        var b = block.BoundingBox;
        // RectangleF is a struct, so the whole box is replaced rather than its Width set in place.
        block.BoundingBox = new System.Drawing.RectangleF(b.X, b.Y, newW, b.Height);

        // Re-render the SkiaSharp overlay so the new bbox is reflected
        // on screen.
        try { EditCanvas.InvalidateVisual(); } catch { }

        // If the block already has a pending edit, its marker was drawn from
        // the old geometry and is now stale. Remove it so the next Apply
        // redraws from the updated geometry.
        if (_engineEditMarkers.TryGetValue(block, out var staleMarker))
        {
            AnnotationCanvas.Children.Remove(staleMarker);
            _engineEditMarkers.Remove(block);
        }

        FileInfoText.Text = $"EDIT MODE  ◆  Block width: {newW:F0}pt ({(deltaPts > 0 ? "+" : "")}{deltaPts:F0})  ◆  Continue typing or click − / + again";
    }

    /// <summary>
    /// Updates the FileInfoText status bar to show the user which format
    /// settings will be applied to the next edit. Called whenever the user
    /// picks a colour swatch, changes the font size dropdown or toggles
    /// bold / italic while in edit mode.
    /// </summary>
    private void UpdateEditFormatStatus()
    {
        // Format handlers can run outside edit mode, or before FileInfoText exists. In both cases
        // the status bar is left as is.
        if (FileInfoText == null) return;
        if (!_engineEditMode) return;

        var parts = new System.Collections.Generic.List<string>();
        // For example, an override of (255, 0, 0) shows as "colour #FF0000".
        if (_pendingEditColor.HasValue) parts.Add($"colour #{_pendingEditColor.Value.Red:X2}{_pendingEditColor.Value.Green:X2}{_pendingEditColor.Value.Blue:X2}");
        if (_pendingEditFontSize.HasValue) parts.Add($"size {_pendingEditFontSize.Value:F0}pt");
        if (_pendingEditBold == true) parts.Add("bold");
        if (_pendingEditItalic == true) parts.Add("italic");

        if (parts.Count == 0)
        {
            FileInfoText.Text = "EDIT MODE  ◆  Click any highlighted block to edit  ◆  Press Ctrl+S to save";
        }
        else
        {
            FileInfoText.Text = "EDIT MODE  ◆  Next edit format: " +
                                   string.Join(", ", parts) +
                                   "  ◆  Click any highlighted block to edit";
        }
    }

    private void DrawEngineEditOverlay()
    {
        if (_enginePageContent == null) return;

        // Do not repaint text-block highlights while Engine editing is active.
        if (_engineEditActive) return;

        ClearEngineEditHighlights();

        // Get actual rendered position of the page image on the canvas.
        Rect pageRect = GetPageRectInCanvas(_currentPageIndex);

        // Fallback: if that fails (page not yet rendered),
        // accumulate manually from page image sizes.
        if (pageRect == Rect.Empty && _currentPageIndex < _pageImages.Count)
        {
            var img = _pageImages[_currentPageIndex];
            double w = img.ActualWidth > 0 ? img.ActualWidth : img.Width;
            double h = img.ActualHeight > 0 ? img.ActualHeight : img.Height;

            // Accumulate Y from all preceding pages
            double y = 0;
            for (int i = 0; i < _currentPageIndex && i < _pageImages.Count; i++)
            {
                y += _pageImages[i].ActualHeight > 0
                    ? _pageImages[i].ActualHeight
                    : _pageImages[i].Height;
                y += _pageImages[i].Margin.Top + _pageImages[i].Margin.Bottom;
            }
            // Add this page's top margin
            if (_currentPageIndex > 0 && _currentPageIndex < _pageImages.Count)
                y += _pageImages[_currentPageIndex].Margin.Top;

            pageRect = new Rect(0, y, w, h);
        }

        // Old highlights were already cleared above, so an unmeasurable page leaves no highlights
        // at all.
        if (pageRect.Width <= 0 || pageRect.Height <= 0) return;

        double canvasW = pageRect.Width;
        double canvasH = pageRect.Height;
        double pageX = pageRect.X;
        double pageY = pageRect.Y;

        // Scale factors: PDF points → canvas pixels
        float pageW = _enginePageContent.PageWidthPts;
        float pageH = _enginePageContent.PageHeightPts;
        if (pageW <= 0 || pageH <= 0) return;

        // For example, a 612 pt wide page drawn 918 px wide gives scaleX 1.5. X and Y are scaled
        // separately, so a non-uniform render still lines up.
        double scaleX = canvasW / pageW;
        double scaleY = canvasH / pageH;

        foreach (var block in _enginePageContent.TextBlocks)
        {
            var bbox = block.BoundingBox;

            // Convert PDF coordinates to canvas position
            double x = pageX + bbox.X * scaleX;
            // bbox.Y is added downward from the page top, so block coordinates are treated as
            // top-origin here.
            double y = pageY + bbox.Y * scaleY;
            // Minimum 20 × 12 px so very small blocks remain visible.
            double w = System.Math.Max(bbox.Width * scaleX, 20);
            double h = System.Math.Max(bbox.Height * scaleY, 12);

            var hoverZone = new Border
            {
                Width = w,
                Height = h,
                // Visible tint so users see each block even before they hover.
                Background = new SolidColorBrush(Color.FromArgb(25, 59, 130, 246)),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(2),
                Cursor = System.Windows.Input.Cursors.IBeam,
                Tag = "_engine_edit_",
                ToolTip = block.Text.Length > 60 ? block.Text.Substring(0, 60) + "..." : block.Text,
            };

            // MouseEnter / MouseLeave only show and hide the highlight.
            hoverZone.MouseEnter += (_, _) =>
            {
                if (hoverZone.Tag is string t && t == "_engine_edit_")
                {
                    hoverZone.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                    hoverZone.BorderThickness = new Thickness(2);
                    hoverZone.Background = new SolidColorBrush(Color.FromArgb(50, 59, 130, 246));
                }
            };
            hoverZone.MouseLeave += (_, _) =>
            {
                if (hoverZone.Tag is string t && t == "_engine_edit_")
                {
                    // Restore the persistent visible tint so users can see the
                    // block boundaries even when not hovering.
                    hoverZone.BorderBrush = null;
                    hoverZone.BorderThickness = new Thickness(0);
                    hoverZone.Background = new SolidColorBrush(Color.FromArgb(25, 59, 130, 246));
                }
            };
            // The highlight takes no input itself.
            hoverZone.IsHitTestVisible = false;

            Canvas.SetLeft(hoverZone, x);
            Canvas.SetTop(hoverZone, y);
            // Highlights sit at z 500, above edit markers at 200.
            Panel.SetZIndex(hoverZone, 500);
            AnnotationCanvas.Children.Add(hoverZone);
        }
    }

    private void ShowEditedMarker(PdfEditor.Engine.Models.PdfTextBlock block, string newText, Image pageImg, double scaleX, double scaleY)
    {
        var bbox = block.BoundingBox;
        int pageIdx = block.PageIndex;
        if (pageIdx < 0 || pageIdx >= _pageImages.Count) return;

        // Get actual page position using visual tree transform
        System.Windows.Point pagePos;
        try
        {
            var scrollContent = PdfScrollViewer.Content as System.Windows.Media.Visual;
            if (scrollContent == null) return;
            // TransformToAncestor throws when pageImg is not yet connected under the scroll
            // content. That is the case handled by the fallback below.
            pagePos = pageImg.TransformToAncestor(scrollContent)
                             .Transform(new System.Windows.Point(0, 0));
        }
        catch
        {
            // Visual tree not ready — use accumulation fallback
            bool anyZero = false;
            for (int i = 0; i <= pageIdx && i < _pageImages.Count; i++)
                if (_pageImages[i].ActualHeight <= 0) { anyZero = true; break; }

            // If any page up to this one has not been laid out yet, accumulated offsets would be
            // wrong. The call is re-queued at Loaded priority and retried with the same arguments.
            if (anyZero)
            {
                Dispatcher.BeginInvoke(() =>
                    ShowEditedMarker(block, newText, pageImg, scaleX, scaleY),
                    System.Windows.Threading.DispatcherPriority.Loaded);
                return;
            }

            // Pages are assumed stacked vertically at X 0. The offset is each preceding page's
            // height plus its top and bottom margins, plus this page's own top margin.
            double ty = 0;
            for (int i = 0; i < pageIdx && i < _pageImages.Count; i++)
            {
                ty += _pageImages[i].ActualHeight;
                ty += _pageImages[i].Margin.Top + _pageImages[i].Margin.Bottom;
            }
            if (pageIdx > 0 && pageIdx < _pageImages.Count)
                ty += _pageImages[pageIdx].Margin.Top;
            pagePos = new System.Windows.Point(0, ty);
        }

        // Edited-text size: the user's size override first, else the block's
        // font size, else bbox.Height × 0.9 as a fallback when FontSize is
        // missing.
        double fontSize;
        if (_engineEditFontSizes.TryGetValue(block, out var fsOverride))
            fontSize = Math.Clamp(fsOverride * scaleY, 6, 200);
        else if (block.FontSize > 0)
            fontSize = Math.Clamp(block.FontSize * scaleY, 6, 200);
        else
            fontSize = Math.Clamp(bbox.Height * scaleY * 0.9, 9, 200);
        var fontName = MapPdfFontToSystem(block.FontName);

        // Choose bold / italic from the user's pending-format override first
        // (set via the editing-strip toggles), else inherit from the source
        // block's metadata.
        bool previewBold = _engineEditBold.TryGetValue(block, out var b) ? b : block.IsBold;
        bool previewItalic = _engineEditItalic.TryGetValue(block, out var it) ? it : block.IsItalic;

        // Estimate marker size. Width must accommodate whichever is larger:
        // (a) the original bbox, or
        // (b) the new text's measured advance / estimated length — for edits
        //     that grow the text past the original bbox.
        var textWidth = new System.Windows.Media.FormattedText(
            newText, System.Globalization.CultureInfo.CurrentCulture,
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface(
                new System.Windows.Media.FontFamily(fontName),
                previewItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                previewBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                System.Windows.FontStretches.Normal),
            fontSize, System.Windows.Media.Brushes.Black,
            System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip).Width + 12;
        // The estimate counts characters of the block's original text at about 0.65 em each, not
        // the new text. For example, 20 characters at 16 px gives 208 px. The frame is therefore
        // never narrower than roughly the old line, even if the new text is shorter.
        var textEstimate = (block.Text ?? "").Length * fontSize * 0.65;
        // Padding around the source bbox so anti-aliasing fringes
        // from the highlight don't poke out beyond the cover.
        double padX = System.Math.Max(12, fontSize * 0.5);
        double padY = System.Math.Max(6, fontSize * 0.35);
        double mx = pagePos.X + bbox.X * scaleX - padX;
        double my = pagePos.Y + bbox.Y * scaleY - padY;
        // Worked example: bbox 100 pt wide at scaleX 1.5 is 150 px. With textWidth 180 and
        // estimate 208, the widest is 208, and padX 12 on each side gives mw 232.
        double mw = System.Math.Max(System.Math.Max(bbox.Width * scaleX, 60), System.Math.Max(textWidth, textEstimate)) + padX * 2;
        double mh = System.Math.Max(bbox.Height * scaleY, fontSize * 1.4) + padY * 2;

        // Each block has at most one marker. A repeated edit replaces the old one instead of
        // stacking on it.
        if (_engineEditMarkers.TryGetValue(block, out var oldMarker))
        {
            AnnotationCanvas.Children.Remove(oldMarker);
            _engineEditMarkers.Remove(block);
        }

        // Predict tier tint for the preview border — corrected by
        // UpdateMarkerForTier when the actual apply runs.
        // block.Text already holds the new text, so the tracked entry's original is compared.
        int trackedIdx = _engineEdits.FindIndex(e => ReferenceEquals(e.block, block));
        var predictedTier = PredictAppliedTier(block, trackedIdx >= 0 ? _engineEdits[trackedIdx].originalText : block.Text, newText);
        System.Windows.Media.Color tierColor = predictedTier switch
        {
            PdfEditor.Engine.Models.AppliedEditTier.CidAware =>
                System.Windows.Media.Color.FromRgb(0x22, 0xC5, 0x5E), // green
            PdfEditor.Engine.Models.AppliedEditTier.Literal =>
                System.Windows.Media.Color.FromRgb(0x3B, 0x82, 0xF6), // blue
            PdfEditor.Engine.Models.AppliedEditTier.Overlay =>
                System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B), // amber
            _ => System.Windows.Media.Color.FromRgb(0x78, 0x78, 0x78),
        };
        var tierText = predictedTier switch
        {
            PdfEditor.Engine.Models.AppliedEditTier.CidAware  => "Predicted fidelity: CID-aware (font preserved)",
            PdfEditor.Engine.Models.AppliedEditTier.Literal   => "Predicted fidelity: Literal byte replace (font preserved)",
            PdfEditor.Engine.Models.AppliedEditTier.Overlay   => "Predicted fidelity: System-font fallback (visible seam possible)",
            _ => "Predicted fidelity: pending",
        };

        // Sample background colour from the page bitmap so the preview
        // mask matches the page (otherwise grey paper shows white box).
        System.Windows.Media.Color bgColor = System.Windows.Media.Color.FromRgb(255,255,255);
        // White stays in place when the page has no bitmap source, the page size is unknown, or
        // sampling throws.
        if (pageImg.Source is System.Windows.Media.Imaging.BitmapSource pageBmp)
        {
            try
            {
                if (_enginePageContent != null
                    && _enginePageContent.PageWidthPts > 0f && _enginePageContent.PageHeightPts > 0f)
                {
                    var sk = PdfEditor.Engine.PdfBackgroundSampler.SampleBackgroundFromPagePoints(
                        pageBmp,
                        _enginePageContent.PageWidthPts,
                        _enginePageContent.PageHeightPts,
                        new System.Windows.Rect(bbox.X, bbox.Y, bbox.Width, bbox.Height));
                    bgColor = System.Windows.Media.Color.FromRgb(sk.Red, sk.Green, sk.Blue);
                }
            }
            catch { }
        }

        // Colour overrides set via the format strip take precedence;
        // otherwise fall back to the block's measured colour.
        var fgSrcSk = block.Color;
        if (_engineEditColors.TryGetValue(block, out var fgOverride)) fgSrcSk = fgOverride;
        byte fgBrushR = fgSrcSk.Red;
        byte fgBrushG = fgSrcSk.Green;
        byte fgBrushB = fgSrcSk.Blue;
        // Only the 1.5 px bottom border carries the tier colour. The background hides the original
        // text underneath.
        var tb = new Border
        {
            Width = mw,
            Height = mh,
            Background = new SolidColorBrush(bgColor),
            BorderBrush = new SolidColorBrush(tierColor),
            BorderThickness = new Thickness(0, 0, 0, 1.5),
            CornerRadius = new CornerRadius(0),
            Padding = new Thickness(2, 0, 2, 0),
            IsHitTestVisible = false,
            Tag = "_engine_edit_marker_",
            ToolTip = tierText,
            Child = new TextBlock
            {
                Text = newText,
                FontFamily = new System.Windows.Media.FontFamily(fontName),
                FontSize = fontSize,
                FontWeight = previewBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                FontStyle = previewItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(fgBrushR, fgBrushG, fgBrushB)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            }
        };
        Canvas.SetLeft(tb, mx);
        Canvas.SetTop(tb, my);
        // Markers sit at z 200, below the highlight zones at 500.
        Panel.SetZIndex(tb, 200);
        AnnotationCanvas.Children.Add(tb);
        _engineEditMarkers[block] = tb;

        var idx = _engineEdits.Count;
        FileInfoText.Text = $"EDIT MODE  -  {idx} edit(s) pending  |  Press Ctrl+S to save  |  Click Edit to exit";
    }

    /// <summary>
    /// Update the preview border tint once the actual apply has reported
    /// which tier it used.
    /// </summary>
    private void UpdateMarkerForTier(
        PdfEditor.Engine.Models.PdfTextBlock block,
        PdfEditor.Engine.Models.AppliedEditTier tier)
    {
        // A block without a marker (never previewed, or cleared by a width nudge) is left
        // untouched.
        if (!_engineEditMarkers.TryGetValue(block, out var marker)) return;

        // These colours match the predicted-tier colours in ShowEditedMarker. Changing one without
        // the other makes the border jump when the real tier arrives.
        var (color, label) = tier switch
        {
            PdfEditor.Engine.Models.AppliedEditTier.CidAware  => (System.Windows.Media.Color.FromRgb(0x22, 0xC5, 0x5E), "CID-aware (font preserved)"),
            PdfEditor.Engine.Models.AppliedEditTier.Literal   => (System.Windows.Media.Color.FromRgb(0x3B, 0x82, 0xF6), "Literal/hex byte replace (font preserved)"),
            PdfEditor.Engine.Models.AppliedEditTier.Overlay   => (System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B), "System-font fallback (visible seam possible)"),
            _ => (System.Windows.Media.Color.FromRgb(0x78, 0x78, 0x78), "Not applied"),
        };

        marker.BorderBrush = new System.Windows.Media.SolidColorBrush(color);
        marker.BorderThickness = new Thickness(0, 0, 0, 1.5);
        marker.ToolTip = "Edit fidelity: " + label;
    }

    /// <summary>
    /// Best-effort prediction of which tier the apply path will pick.
    /// </summary>
    private PdfEditor.Engine.Models.AppliedEditTier PredictAppliedTier(
        PdfEditor.Engine.Models.PdfTextBlock block, string originalText, string newText)
    {
        // Explicit user format override → overlay path, which supports colour/size/bold/italic.
        if (block != null)
        {
            // Any per-block override (colour, size, bold or italic) forces Overlay before the text
            // is looked at, because the preview assumes only that path can apply formatting.
            if (_engineEditColors.ContainsKey(block)
                || _engineEditFontSizes.ContainsKey(block)
                || _engineEditBold.ContainsKey(block)
                || _engineEditItalic.ContainsKey(block))
            {
                return PdfEditor.Engine.Models.AppliedEditTier.Overlay;
            }
        }
        // Empty new text needs no new glyphs, so it is predicted CidAware.
        if (string.IsNullOrEmpty(newText)) return PdfEditor.Engine.Models.AppliedEditTier.CidAware;

        originalText ??= "";
        // The test is membership only, not counts. "Total 10" → "Total 01" reuses existing
        // characters and predicts CidAware. "Total 12" adds '2', so it falls through to the ASCII
        // check and predicts Literal.
        var originalSet = new HashSet<char>(originalText);

        // Every new character already occurs in the original → CID-aware candidate
        bool canSubstitute = true;
        foreach (var ch in newText)
        {
            if (!originalSet.Contains(ch)) { canSubstitute = false; break; }
        }
        if (canSubstitute) return PdfEditor.Engine.Models.AppliedEditTier.CidAware;

        // Both texts printable ASCII (0x20-0x7E) → literal byte replace candidate.
        bool negAscii = true;
        foreach (var ch in newText)
            if (ch > 0x7E || ch < 0x20) { negAscii = false; break; }
        foreach (var ch in originalText)
            if (ch > 0x7E || ch < 0x20) { negAscii = false; break; }
        if (negAscii) return PdfEditor.Engine.Models.AppliedEditTier.Literal;

        return PdfEditor.Engine.Models.AppliedEditTier.Overlay;
    }

    private void ClearEngineEditOverlay()
    {
        // Remove both engine-edit highlights and edit markers
        for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
        {
            if (AnnotationCanvas.Children[i] is FrameworkElement fe)
            {
                if (fe.Tag is string s && (s == "_engine_edit_" || s == "_engine_edit_mask_" || s == "_engine_highlight_" || s == "_engine_edit_marker_"))
                    AnnotationCanvas.Children.RemoveAt(i);
                else if (fe.Tag is PdfEditor.Engine.Models.PdfTextBlock)
                    AnnotationCanvas.Children.RemoveAt(i);
            }
        }
        // Every marker was just removed from the canvas, so the lookup is emptied to match.
        _engineEditMarkers.Clear();
    }

    /// <summary>
    /// Drops the tracked engine edits. All five tracked collections are keyed by block and are
    /// cleared together, so no colour, size or style entry outlives its edit.
    /// </summary>
    private void ClearEngineEditTracking()
    {
        _engineEdits.Clear();
        _engineEditColors.Clear();
        _engineEditFontSizes.Clear();
        _engineEditBold.Clear();
        _engineEditItalic.Clear();
    }

    private void ClearEngineEditHighlights()
    {
        // Remove only highlight elements, keep edit markers
        for (int i = AnnotationCanvas.Children.Count - 1; i >= 0; i--)
        {
            if (AnnotationCanvas.Children[i] is FrameworkElement fe)
            {
                // The marker tag is omitted here, so _engineEditMarkers stays in step with the
                // canvas.
                if (fe.Tag is string s && (s == "_engine_edit_" || s == "_engine_edit_mask_" || s == "_engine_highlight_"))
                    AnnotationCanvas.Children.RemoveAt(i);
                else if (fe.Tag is PdfEditor.Engine.Models.PdfTextBlock)
                    AnnotationCanvas.Children.RemoveAt(i);
            }
        }
    }
}
