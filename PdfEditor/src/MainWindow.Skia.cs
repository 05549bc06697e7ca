/*
 * Lets the user edit PDF text in place by drawing an editing layer with Skia over the rendered
 * page. Mouse and key handlers turn WPF positions into PDF points and pass clicks, double-clicks,
 * drags and typing to the editor controller's overlay. EnsureSkiaEditWired subscribes to the
 * controller's events once. When an edit is committed, the handler records it in _engineEdits,
 * erases cleared text with a whiteout, copies the pending format choices onto the block and adds a
 * marker on the page. EditCanvas_PaintSurface redraws the overlay inside the current page's
 * rectangle. ExitEngineEditMode commits any open edit and then resets the edit state, the format
 * strip and the cursors.
 */
using System;
using System.Drawing;
using System.Linq;
using PdfEditor.Engine.Models;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using SwSkSize = SkiaSharp.SKSize;
using SwPointF = System.Drawing.PointF;
using SwMouseEventArgs = System.Windows.Input.MouseEventArgs;
using SwMouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using SwKeyEventArgs = System.Windows.Input.KeyEventArgs;
using SwMouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using SwPaintSurfaceEventArgs = SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Rendering;
using UglyToad.PdfPig.Rendering.Skia;
using Wpf = System.Windows.Media;
using Drawing = System.Drawing;
using Color = System.Windows.Media.Color;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace PdfEditor;

public partial class MainWindow
{
    /// <summary>Draw highlight rectangles over text blocks on the current page so the user knows what's editable.</summary>
    private void DrawEditableHighlights(PdfPageContent content, Image pageImg)
    {
        // Nothing is drawn until both the page content and its image exist and the image has been
        // laid out with a non-zero size.
        if (content == null || pageImg == null) return;
        double imgW = pageImg.ActualWidth;
        double imgH = pageImg.ActualHeight;
        if (imgW <= 0 || imgH <= 0) return;

        // The page size in PDF points gives the scale factors below: the image size divided by the
        // page size is image pixels per point.
        float pageW = content.PageWidthPts;
        float pageH = content.PageHeightPts;
        if (pageW <= 0 || pageH <= 0) return;

        // Example: a 612-point-wide page shown in a 918-pixel-wide image gives 1.5, so a block at
        // x = 100 points is drawn 150 pixels from the image's left edge.
        double ptsToImgX = imgW / pageW;
        double ptsToImgY = imgH / pageH;

        // Get position of pageImg within AnnotationCanvas with safe fallback
        System.Windows.Point imgPos;
        // TransformToAncestor throws when pageImg is not a descendant of the scroll viewer's
        // content, so the catch block estimates the offset instead.
        try
        {
            // The offset is measured against the scroll viewer's content, which is taken to share
            // its origin with AnnotationCanvas.
            var viewRoot = PdfScrollViewer.Content as System.Windows.Media.Visual;
            if (viewRoot == null) return;
            imgPos = pageImg.TransformToAncestor(viewRoot).Transform(new System.Windows.Point(0, 0));
        }
        catch
        {
            // Fallback: estimate from page index
            double y = 0;
            // The estimate stacks the earlier pages vertically, adding each page's height (its
            // layout height if it has one, otherwise its declared Height) and its top and bottom
            // margins.
            for (int i = 0; i < _currentPageIndex && i < _pageImages.Count; i++)
            {
                y += _pageImages[i].ActualHeight > 0 ? _pageImages[i].ActualHeight : _pageImages[i].Height;
                y += _pageImages[i].Margin.Top + _pageImages[i].Margin.Bottom;
            }
            // After the earlier pages, the current page's own top margin is added. For the first
            // page the estimate stays at y = 0.
            if (_currentPageIndex > 0) y += _pageImages[_currentPageIndex].Margin.Top;
            imgPos = new System.Windows.Point(0, y);
        }
        double canvasX = imgPos.X;
        double canvasY = imgPos.Y;

        // Draw a highlight rectangle for each text block
        foreach (var block in content.TextBlocks)
        {
            var bb = block.BoundingBox;
            // Block bounding boxes are in PDF points measured from the top-left, so each
            // coordinate only needs scaling and shifting by the image's offset.
            double left = canvasX + (bb.X * ptsToImgX);
            double top = canvasY + (bb.Y * ptsToImgY);
            // Minimum sizes of 10 × 8 pixels keep tiny or empty blocks visible as a target.
            double w = Math.Max(bb.Width * ptsToImgX, 10);
            double h = Math.Max(bb.Height * ptsToImgY, 8);

            // The fill and stroke use the same blue at low alpha so the text stays readable.
            // IsHitTestVisible = false lets clicks go through to the canvas underneath, and the
            // Tag marks these rectangles as engine highlights.
            var highlight = new System.Windows.Shapes.Rectangle
            {
                Width = w,
                Height = h,
                Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 59, 130, 246)),
                Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 59, 130, 246)),
                StrokeThickness = 1,
                RadiusX = 2,
                RadiusY = 2,
                IsHitTestVisible = false,
                Tag = "_engine_highlight_",
            };
            System.Windows.Controls.Canvas.SetLeft(highlight, left);
            System.Windows.Controls.Canvas.SetTop(highlight, top);
            // Z-index 100 draws the highlights above the other children of AnnotationCanvas that
            // use a lower index.
            System.Windows.Controls.Panel.SetZIndex(highlight, 100);
            AnnotationCanvas.Children.Add(highlight);
        }
    }

    /// <summary>
    /// Leaves engine edit mode. The open edit is committed first so EditCommitted fires while the
    /// pending format values are still set; everything is then reset.
    /// </summary>
    private void ExitEngineEditMode()
    {
        // Deselect & deactivate engine overlay (preserves committed ops in Doc)
        if (_editorController.Overlay.IsEditing)
            _editorController.Overlay.CommitEdit();

        // Edits already collected in _engineEdits are kept; only the session state is cleared, so
        // a later save can still apply them.
        _engineEditMode = false;
        _engineEditActive = false;
        _enginePageContent = null;
        // Clearing the set of sampled blocks makes the next edit session sample each block's
        // background again.
        _bgSampledBlocks.Clear();
        if (EditFormatStrip != null) EditFormatStrip.Visibility = Visibility.Collapsed;
        _pendingEditColor = null;
        _pendingEditFontSize = null;
        _pendingEditBold = null;
        _pendingEditItalic = null;
        // Resetting the format controls may raise their change handlers; any exception from them
        // is swallowed so leaving edit mode always finishes.
        try
        {
            if (EditFontSizeCombo != null) EditFontSizeCombo.SelectedIndex = 0;
            if (EditBoldToggle != null) EditBoldToggle.IsChecked = false;
            if (EditItalicToggle != null) EditItalicToggle.IsChecked = false;
        }
        catch { }

        // Hiding the host and invalidating the Skia canvas removes the edit layer, because
        // PaintSurface draws nothing once _engineEditMode is false.
        EditCanvasHost.Visibility = Visibility.Collapsed;
        EditCanvas.InvalidateVisual();
        PagesPanel.Cursor = System.Windows.Input.Cursors.Arrow;

        // Remove engine highlight rectangles
        ClearEngineEditHighlights();

        // Restore non-interactive overlays
        AnnotationCanvas.Background = null;
        AnnotationCanvas.Cursor = System.Windows.Input.Cursors.Arrow;

        // ClearValue drops the locally set background so the button falls back to its style's
        // default.
        try { MakeEditableButton.ClearValue(System.Windows.Controls.Control.BackgroundProperty); } catch { }

        // The status line tells the user how many text edits are still unsaved, or just shows the
        // file name when there are none.
        if (_engineEdits.Count > 0)
            FileInfoText.Text = $"{System.IO.Path.GetFileName(_currentPdfPath ?? "")}  •  {_engineEdits.Count} text edit(s) pending — use Save to apply";
        else
            FileInfoText.Text = string.IsNullOrEmpty(_currentPdfPath) ? "" : System.IO.Path.GetFileName(_currentPdfPath);
    }

    // ═══════════════════════════════════════════════════════════════════════
    // SKIA EDIT CANVAS WIRING
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>Translates a WPF Key (not a character) to its typed character.
    /// Uses ToUnicode from the keyboard state to handle custom keyboard layouts
    /// (e.g. Nepali input method) that remap keys differently from standard QWERTY.</summary>
    private static string TryGetTypedChars(Key key)
    {
        // Primary: use ToUnicode from keyboard state (handles all input locales)
        int vk = KeyInterop.VirtualKeyFromKey(key);
        // VirtualKeyFromKey returns 0 for keys that have no virtual-key code, and those go
        // straight to the QWERTY fallback.
        if (vk != 0)
        {
            // GetKeyboardState fills 256 bytes, one per virtual key, with the current shift, caps
            // and other toggle states. ToUnicode reads them to produce the character the active
            // layout would type.
            byte[] ks = new byte[256];
            if (GetKeyboardState(ks))
            {
                // MapVirtualKey with map type 0 turns the virtual-key code into the scan code that
                // ToUnicode needs.
                uint scanCode = MapVirtualKey((uint)vk, 0);
                var sb = new System.Text.StringBuilder(8);
                int result = ToUnicode((uint)vk, scanCode, ks, sb, sb.Capacity, 0);
                // ToUnicode returns the number of characters written. A return of zero or less (no
                // character, or a dead key) falls through to the fallback.
                if (result > 0)
                {
                    string typed = sb.ToString();
                    // Return any non-empty output (including non-ASCII like Devanagari)
                    if (!string.IsNullOrEmpty(typed)) return typed;
                }
            }
        }

        // Fallback: hardcoded QWERTY mapping
        bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        // Shift XOR Caps Lock decides letter case, so Shift with Caps Lock on gives lowercase:
        // Shift+A with Caps Lock on returns "a".
        bool caps = Keyboard.IsKeyToggled(Key.CapsLock);
        bool useUpper = shift ^ caps;

        if (key >= Key.A && key <= Key.Z)
            return useUpper ? ((char)('A' + (key - Key.A))).ToString() : ((char)('a' + (key - Key.A))).ToString();
        // Digit keys only give digits without Shift; with Shift they give the symbols in the
        // switch below.
        if (key >= Key.D0 && key <= Key.D9 && !shift)
            return ((char)('0' + (key - Key.D0))).ToString();
        // Numpad digits are mapped whatever the Shift or Num Lock state.
        if (key >= Key.NumPad0 && key <= Key.NumPad9)
            return ((char)('0' + (key - Key.NumPad0))).ToString();
        if (key == Key.Space)
            return " ";
        if (key == Key.OemPeriod) return shift ? ">" : ".";
        if (key == Key.OemComma) return shift ? "<" : ",";
        if (key == Key.OemMinus) return shift ? "_" : "-";
        if (key == Key.OemPlus) return shift ? "+" : "=";
        if (key == Key.OemQuestion) return shift ? "?" : "/";
        if (key == Key.OemSemicolon) return shift ? ":" : ";";
        if (key == Key.OemQuotes) return shift ? "\"" : "'";
        if (key == Key.OemOpenBrackets) return shift ? "{" : "[";
        if (key == Key.OemCloseBrackets) return shift ? "}" : "]";
        if (key == Key.OemPipe) return shift ? "|" : "\\";
        if (key == Key.OemTilde) return shift ? "~" : "`";
        // Shifted number row symbols
        if (shift)
        {
            switch (key)
            {
                case Key.D1: return "!";
                case Key.D2: return "@";
                case Key.D3: return "#";
                case Key.D4: return "$";
                case Key.D5: return "%";
                case Key.D6: return "^";
                case Key.D7: return "&";
                case Key.D8: return "*";
                case Key.D9: return "(";
                case Key.D0: return ")";
            }
        }
        // Numpad operators (no shift needed)
        if (key == Key.Multiply) return "*";
        if (key == Key.Add) return "+";
        if (key == Key.Subtract) return "-";
        if (key == Key.Divide) return "/";
        if (key == Key.Decimal) return ".";
        // Any key with no mapping returns an empty string, and the caller ignores it.
        return string.Empty;
    }

    /// <summary>
    /// Hooks the editor controller's events up once. Without the flag, a second call would
    /// subscribe the handlers again and every commit would be recorded more than once.
    /// </summary>
    private void EnsureSkiaEditWired()
    {
        if (_skiaEditWired) return;
        _skiaEditWired = true;

        // ─── Wire engine overlay — Skia canvas is the only text surface ───
        _editorController.Overlay.RenderCommittedTextOps = false;

        // RepaintRequested only queues an invalidate on the window's dispatcher; the actual
        // drawing happens in EditCanvas_PaintSurface.
        _editorController.RepaintRequested += () =>
        {
            Dispatcher.BeginInvoke(() =>
            {
                EditCanvas.InvalidateVisual();
            });
        };

        // When the pointer leaves the canvas, the hover target is cleared so no block stays
        // highlighted as hovered and the I-beam cursor goes away.
        EditCanvasHost.MouseLeave += (_, _) =>
        {
            _editorController.Overlay.ClearHover();
            EditCanvasHost.Cursor = Cursors.Arrow;
        };

        // EditCommitted is handled later on the dispatcher, so text, page size and the pending
        // formats are captured now, before ExitEngineEditMode (which commits first) clears them.
        _editorController.Overlay.EditCommitted += op =>
        {
            // Snapshot values before dispatching to the UI thread
            string snapOrig = op.OriginalText ?? "";
            // Null texts become empty strings, so a commit with no new text counts as clearing the
            // block in the whitespace check below.
            string snapNew = op.NewText ?? "";
            // If page content is already gone, the page size becomes 0 and the marker below is
            // skipped.
            float pgWpts = _enginePageContent?.PageWidthPts ?? 0;
            float pgHpts = _enginePageContent?.PageHeightPts ?? 0;
            var snapColor = _pendingEditColor;
            var snapFontSize = _pendingEditFontSize;
            var snapBold = _pendingEditBold;
            var snapItalic = _pendingEditItalic;

            // The queued handler runs after the event returns, so it works only with the values
            // captured above and with op itself.
            Dispatcher.BeginInvoke(() =>
            {
                // Update or insert edit (reference equality with _engineEdits)
                int idx = FindEngineEditIndex(op.Original, snapOrig);
                // An edit to a block that already has an entry replaces only the new text. The
                // first original text is kept, so repeated edits are still measured against the
                // text that was on the page.
                if (idx >= 0)
                {
                    var e = _engineEdits[idx];
                    _engineEdits[idx] = (op.Original, e.originalText, snapNew);
                }
                else
                {
                    _engineEdits.Add((op.Original, snapOrig, snapNew));
                }

                // When text is cleared, erase the original glyphs with a
                // background-colored rectangle.  Sample the actual pixel color
                // from the page image instead of guessing from fill ops.
                if (string.IsNullOrWhiteSpace(snapNew) && op.Original != null)
                {
                    // Sample from the rendered page image BEFORE erasing
                    SampleSelectedBlockBackground();
                    // The whiteout covers the block's bounding box in its background color, using
                    // the color sampled just before.
                    _editorController.AddWhiteout(op.Original.BoundingBox, op.Original.BackgroundColor);
                }

                // Track format overrides on first edit (user typed text).
                // Pending format values are copied onto the block's per-block
                // dictionaries so the text block keeps its color/size/weight
                // after save.
                if (op.Original != null)
                {
                    // Color and font size are recorded whenever a value is pending. Bold and
                    // italic are recorded only when set to true, so a pending false leaves any
                    // earlier override in place.
                    if (snapColor.HasValue)
                    {
                        _engineEditColors[op.Original] = snapColor.Value;
                        // The values go both into the per-block dictionaries and onto the
                        // operation itself.
                        op.NewColor = snapColor.Value;
                    }
                    if (snapFontSize.HasValue)
                    {
                        _engineEditFontSizes[op.Original] = snapFontSize.Value;
                        op.NewFontSize = snapFontSize.Value;
                    }
                    if (snapBold == true)
                    {
                        _engineEditBold[op.Original] = true;
                        op.NewIsBold = true;
                    }
                    if (snapItalic == true)
                    {
                        _engineEditItalic[op.Original] = true;
                        op.NewIsItalic = true;
                    }
                }

                // The edit list changed, so the document is flagged dirty and the autosave sidecar
                // is rewritten at once.
                MarkDirty();
                WriteAutosaveSidecar();

                // Add a marker at the edited text position
                try
                {
                    // The marker uses the edited block's own page index together with the page
                    // size captured at commit time.
                    int pageIdx = op.Original.PageIndex;
                    if (pageIdx >= 0 && pageIdx < _pageImages.Count)
                    {
                        var image = _pageImages[pageIdx];
                        // Before layout, ActualWidth and ActualHeight are 0, so the declared Width
                        // and Height are used instead.
                        double imgActW = image.ActualWidth > 0 ? image.ActualWidth : image.Width;
                        double imgActH = image.ActualHeight > 0 ? image.ActualHeight : image.Height;
                        if (pgWpts > 0 && pgHpts > 0 && imgActW > 0 && imgActH > 0)
                        {
                            // Example: a 612 × 792-point page in a 918 × 1188-pixel image gives
                            // scX = scY = 1.5 pixels per point.
                            double scX = imgActW / pgWpts;
                            double scY = imgActH / pgHpts;
                            ShowEditedMarker(op.Original, snapNew, image, scX, scY);
                        }
                    }
                }
                catch { /* non-critical */ }
            });
        };
    }

    /// <summary>WPF BitmapSource from SKBitmap.</summary>
    private static BitmapSource? SkBitmapToBitmapSource(SKBitmap bmp)
    {
        try
        {
            var info = bmp.Info;
            // A bitmap with no pixels cannot be turned into a BitmapSource, so it gives null.
            if (info.Width <= 0 || info.Height <= 0) return null;

            // The pixels are read as Bgra32 at 96 DPI, with a stride of RowBytes and a buffer of
            // RowBytes × Height bytes. This matches only bitmaps whose color type is BGRA 8888.
            var bs = BitmapSource.Create(
                info.Width, info.Height, 96, 96,
                PixelFormats.Bgra32, null,
                bmp.GetPixels(),
                info.RowBytes * info.Height,
                info.RowBytes);
            // Freezing makes the bitmap read-only so it can be used from any thread.
            bs.Freeze();
            return bs;
        }
        catch (Exception)
        {
            // Any failure while converting gives null instead of throwing.
            return null;
        }
    }

    private Rect GetCurrentPageRectForSkia()
    {
        // The current page's rectangle in WPF units within the canvas. It is used both for drawing
        // and for turning mouse positions into PDF points.
        return GetPageRectInCanvas(_currentPageIndex);
    }

    private void EditCanvas_PaintSurface(object? sender, SwPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        // The surface is cleared to transparent on every paint, so nothing stays on screen once
        // edit mode ends.
        canvas.Clear(SKColors.Transparent);

        // Skip drawing when not in edit mode or without page content
        if (!_engineEditMode || _enginePageContent == null) return;

        var pageRect = GetCurrentPageRectForSkia();
        if (pageRect.IsEmpty || pageRect.Width <= 0 || pageRect.Height <= 0) return;

        // Calculate scale: canvas pixels → PDF points
        float pageWpts = _enginePageContent.PageWidthPts;
        if (pageWpts <= 0) return;
        // Only the horizontal scale is passed to the overlay, which assumes the page is shown with
        // the same scale on both axes.
        float scaleX = (float)(pageRect.Width / pageWpts);

        // DPI scaling: EditCanvas is at native device resolution,
        // so WPF px × dpiScale = device px.
        var source = PresentationSource.FromVisual(EditCanvas);
        // M11 of TransformToDevice is the horizontal DPI factor. Example: a 918-pixel page
        // rectangle for a 612-point page at 125% DPI gives 1.5 × 1.25 = 1.875 device pixels per
        // PDF point.
        double dpiScale = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;

        bool nm = _nightMode;
        // In night mode, the edit layer is drawn into an offscreen layer whose paint applies the
        // night-mode color matrix when the layer is composited.
        using var nmFlipPaint = nm ? new SKPaint { ColorFilter = SKColorFilter.CreateColorMatrix(NightModeInvertMatrix) } : null;
        // Save and SaveLayer are undone in reverse order by the two Restore calls below, so the
        // translation is removed before the layer is composited.
        if (nm) canvas.SaveLayer(nmFlipPaint);
        canvas.Save();
        // The page origin is converted to device pixels too, because the Skia surface is in device
        // pixels and not WPF units.
        canvas.Translate((float)(pageRect.X * dpiScale), (float)(pageRect.Y * dpiScale));
        _editorController.Overlay.DrawEditLayer(canvas, scaleX * (float)dpiScale);
        canvas.Restore();
        if (nm) canvas.Restore();
    }

    // ═════════════════════════════════════════════════════════════════════
    // MOUSE EVENTS FOR SKIA EDIT CANVAS
    // ═════════════════════════════════════════════════════════════════════

    private void EditCanvas_MouseLeftButtonDown(object? sender, SwMouseButtonEventArgs e)
    {
        // Focusing the host sends the following key presses to EditCanvas_PreviewKeyDown.
        if (!_engineEditMode) return;
        EditCanvasHost.Focus();
        Keyboard.Focus(EditCanvasHost);

        var pageRect = GetCurrentPageRectForSkia();
        // Clicks outside the page, or with no page rectangle, return without setting Handled.
        if (pageRect.IsEmpty)
        {
            return;
        }

        var pos = e.GetPosition(EditCanvasHost);

        if (pos.X < pageRect.X || pos.X > pageRect.X + pageRect.Width ||
            pos.Y < pageRect.Y || pos.Y > pageRect.Y + pageRect.Height)
        {
            return;
        }

        // This is the reverse of the paint scale: points per WPF unit. Example: a 612-point page
        // in a 918-unit rectangle gives 0.667, so a click 300 units from the page's left edge is
        // at x = 200 points.
        float scaleX = (float)(_enginePageContent!.PageWidthPts / pageRect.Width);
        float scaleY = (float)(_enginePageContent.PageHeightPts / pageRect.Height);
        var pdfPt = new Drawing.PointF(
            (float)((pos.X - pageRect.X) * scaleX),
            (float)((pos.Y - pageRect.Y) * scaleY));

        // ── Double-click detect ────────────────────────────────────────
        var now = DateTime.UtcNow;
        // A double-click is a second press within 400 ms and within 4 units on each axis. The time
        // and position are updated on every press, so a third quick press also counts as a
        // double-click.
        bool dblClk = (now - _skiaLastClickTime).TotalMilliseconds < 400
                     && Math.Abs(pos.X - _skiaLastClickPos.X) < 4
                     && Math.Abs(pos.Y - _skiaLastClickPos.Y) < 4;
        _skiaLastClickTime = now;
        _skiaLastClickPos = pos;

        // On a double-click any drag left over from the first click is cancelled, so the following
        // mouse-up does not also run the single-click logic.
        if (dblClk)
        {
            _editorController.Overlay.OnMouseDoubleClick(pdfPt);
            // Sample background for the newly selected block
            SampleSelectedBlockBackground();
            _skiaMouseDownPending = false;
            _skiaIsTextSelectContext = false;
            e.Handled = true;
            return;
        }

        bool ctrl = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0;
        bool shift = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        // When already editing, defer drag-mode decision to mouse-move detection
        // so single-clicks can move the caret and drags can extend the text selection.
        if (_editorController.Overlay.IsEditing &&
            _editorController.Overlay.IsClickInsideEditingAreaPdfPts(pdfPt))
        {
            // Clicking inside the block being edited only records the press. The move handler then
            // decides between a caret click and a drag that selects text.
            _skiaMouseDownPending = true;
            _skiaIsTextSelectContext = true;
            _skiaIsTextSelecting = false;
            _skiaIsMarqueeing = false;
            _skiaDownPos = pos;
            _skiaDownPdfPt = pdfPt;
            EditCanvasHost.CaptureMouse();
            e.Handled = true;
            return;
        }

        // The hit test uses the parsed page content to decide whether the press landed on a text
        // block.
        var parser = new Engine.PdfContentParser();
        var clickedBlock = parser.HitTest(_enginePageContent, pdfPt);
        if (clickedBlock != null)
        {
            // A block click goes to the overlay right away. It may start editing or, with Ctrl or
            // Shift, only change the block selection.
            _editorController.Overlay.OnMouseClick(pdfPt, ctrl, shift);
            // When a plain click starts editing, the press is also set up for text-select
            // dragging, so the user can click and drag across text straight away.
            if (!ctrl && !shift && _editorController.Overlay.IsEditing)
            {
                // Sample background for the newly selected block (covers
                // old-text erasure on subsequent edits)
                SampleSelectedBlockBackground();
                _skiaMouseDownPending = true;
                _skiaIsTextSelectContext = true;
                _skiaIsTextSelecting = false;
                _skiaIsMarqueeing = false;
                _skiaDownPos = pos;
                _skiaDownPdfPt = pdfPt;
                EditCanvasHost.CaptureMouse();
                e.Handled = true;
                return;
            }
            // A Ctrl or Shift click, or one that did not start editing, needs no drag tracking.
            _skiaMouseDownPending = false;
            _skiaIsMarqueeing = false;
            _skiaIsTextSelectContext = false;
        }
        else
        {
            // A press on empty page space is a candidate for a rectangle (marquee) selection; a
            // drag beyond the threshold in the move handler starts it.
            _skiaMouseDownPending = true;
            _skiaIsTextSelectContext = false;
            _skiaIsMarqueeing = false;
            _skiaDownPos = pos;
            _skiaDownPdfPt = pdfPt;
            EditCanvasHost.CaptureMouse();
        }

        // Mouse capture above ensures we still get MouseMove + MouseUp.
        e.Handled = true;
    }

    private void EditCanvas_MouseMove(object? sender, SwMouseEventArgs e)
    {
        if (!_engineEditMode) return;

        var pageRect = GetCurrentPageRectForSkia();
        if (pageRect.IsEmpty) return;

        var pos = e.GetPosition(EditCanvasHost);
        float scaleX = (float)(_enginePageContent!.PageWidthPts / pageRect.Width);
        float scaleY = (float)(_enginePageContent.PageHeightPts / pageRect.Height);
        var pdfPt = new Drawing.PointF(
            (float)((pos.X - pageRect.X) * scaleX),
            (float)((pos.Y - pageRect.Y) * scaleY));

        // With no button press pending, moving only updates the hover target and cursor. The hover
        // is cleared outside the page.
        if (!_skiaMouseDownPending)
        {
            var insidePage = pos.X >= pageRect.X && pos.X <= pageRect.X + pageRect.Width
                          && pos.Y >= pageRect.Y && pos.Y <= pageRect.Y + pageRect.Height;
            if (insidePage) _editorController.Overlay.SetHoverPoint(pdfPt);
            else _editorController.Overlay.ClearHover();

            var cursor = _editorController.Overlay.HasHoverTarget ? Cursors.IBeam : Cursors.Arrow;
            if (EditCanvasHost.Cursor != cursor)
                EditCanvasHost.Cursor = cursor;
        }
        else
        {
            double ddx = pos.X - _skiaDownPos.X, ddy = pos.Y - _skiaDownPos.Y;
            // A drag only starts once the pointer has moved at least 4 units from the press point,
            // tested with squared distances, for example 3 and 3 gives 18, which is at least 16.
            bool enough = (ddx * ddx + ddy * ddy) >= 4 * 4;

            if (_skiaIsTextSelectContext)
            {
                if (!_skiaIsTextSelecting && enough)
                    _skiaIsTextSelecting = _editorController.Overlay.BeginTextSelectDrag(_skiaDownPdfPt);
                if (_skiaIsTextSelecting)
                    _editorController.Overlay.UpdateTextSelectDrag(pdfPt);
            }
            else
            {
                // The marquee starts from the press point, not the current point, so the movement
                // before the threshold is not lost.
                if (!_skiaIsMarqueeing && enough)
                {
                    _skiaIsMarqueeing = true;
                    _editorController.Overlay.BeginRectSelect(_skiaDownPdfPt);
                }
                if (_skiaIsMarqueeing)
                    _editorController.Overlay.UpdateRectSelect(pdfPt);
            }
        }
    }

    private void EditCanvas_MouseLeftButtonUp(object? sender, SwMouseButtonEventArgs e)
    {
        // Leaving edit mode mid-drag still clears the pending flag, so a later press starts fresh.
        if (!_engineEditMode) { _skiaMouseDownPending = false; return; }
        if (!_skiaMouseDownPending) return;

        try
        {
            var pageRect = GetCurrentPageRectForSkia();
            if (pageRect.IsEmpty) return;

            var pos = e.GetPosition(EditCanvasHost);
            float scaleX = (float)(_enginePageContent!.PageWidthPts / pageRect.Width);
            float scaleY = (float)(_enginePageContent.PageHeightPts / pageRect.Height);
            var pdfPt = new Drawing.PointF(
                (float)((pos.X - pageRect.X) * scaleX),
                (float)((pos.Y - pageRect.Y) * scaleY));

            bool ctrl = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            // Without a drag, a press inside the edit area is a single click, passed on at the
            // press point so the caret lands where the button went down.
            if (_skiaIsTextSelectContext)
            {
                if (_skiaIsTextSelecting)
                {
                    // Finish the drag selection
                    _editorController.Overlay.UpdateTextSelectDrag(pdfPt);
                    _editorController.Overlay.EndTextSelectDrag();
                }
                else
                {
                    // Single click — let OnMouseClick handle caret/commit/special cases
                    _editorController.Overlay.OnMouseClick(_skiaDownPdfPt, ctrl, shift);
                }
            }
            else if (_skiaIsMarqueeing)
            {
                _editorController.Overlay.EndRectSelect(pdfPt, ctrl);
            }
            else
            {
                // A press on empty space that never passed the drag threshold is handled as an
                // ordinary click at the press point.
                _editorController.Overlay.OnMouseClick(_skiaDownPdfPt, ctrl, shift);
            }

            // Per-block background sample via WPF pixel sampling
            SampleSelectedBlockBackground();
        }
        finally
        {
            // The finally block clears every drag flag and releases the mouse capture, even when
            // the page rectangle is gone or the overlay throws.
            _skiaMouseDownPending = false;
            _skiaIsMarqueeing = false;
            _skiaIsTextSelecting = false;
            _skiaIsTextSelectContext = false;
            if (EditCanvasHost.IsMouseCaptured) EditCanvasHost.ReleaseMouseCapture();
            e.Handled = true;
        }
    }

    private void EditCanvas_PreviewKeyDown(object? sender, SwKeyEventArgs e)
    {
        // PreviewKeyDown reaches this handler before the focused element's own KeyDown, so keys
        // marked handled here go no further.
        if (!_engineEditMode) return;

        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

        // ── Not editing — block-level shortcuts ──
        if (!_editorController.Overlay.IsEditing)
        {
            // Ctrl+A — Select All blocks
            if (ctrl && e.Key == Key.A)
            {
                // These shortcuts apply only when no block is being edited and act on whole
                // blocks.
                _editorController.Overlay.SelectAll();
                e.Handled = true;
                return;
            }

            // Ctrl+C — Copy selected text
            if (ctrl && e.Key == Key.C)
            {
                string text = _editorController.Overlay.GetSelectedTextForCopy();
                if (!string.IsNullOrEmpty(text))
                {
                    // Setting the clipboard can fail when another process holds it; the copy is
                    // then dropped without an error.
                    try { System.Windows.Clipboard.SetText(text); } catch (Exception) { }
                }
                e.Handled = true;
                return;
            }

            // Ctrl+Z — Undo last engine edit
            if (ctrl && e.Key == Key.Z)
            {
                UndoLastEngineEdit();
                e.Handled = true;
                return;
            }

            // Ctrl+Y — swallowed
            if (ctrl && e.Key == Key.Y)
            {
                // Ctrl+Y is swallowed so it does nothing in this mode.
                e.Handled = true;
                return;
            }

            // Delete / Backspace — remove selected text blocks
            if ((e.Key == Key.Delete || e.Key == Key.Back) && _editorController.Overlay.HasSelection)
            {
                // Sample backgrounds before deletion
                var allSel = _editorController.Overlay.AllSelectedBlocks.ToList();
                foreach (var blk in allSel)
                {
                    try
                    {
                        // Backgrounds are sampled before deletion, while the original text is
                        // still rendered. Each block is sampled at most once per session because
                        // Add returns false for blocks already in _bgSampledBlocks.
                        if (_bgSampledBlocks.Add(blk))
                            SampleBackgroundColorForBlock(blk);
                    }
                    catch { }
                }

                // The edit list is changed only when the overlay reports that at least one block
                // was deleted.
                if (_editorController.Overlay.DeleteSelectedBlocks() > 0)
                {
                    foreach (var blk in allSel)
                    {
                        // A deletion is stored as an edit with empty new text. For a block edited
                        // earlier, its first original text is kept.
                        if (string.IsNullOrEmpty(blk.Text)) continue;
                        int idx = FindEngineEditIndex(blk, blk.Text);
                        if (idx >= 0)
                        {
                            var existing = _engineEdits[idx];
                            _engineEdits[idx] = (blk, existing.originalText, "");
                        }
                        else
                        {
                            _engineEdits.Add((blk, blk.Text, ""));
                        }
                    }
                    MarkDirty();
                    WriteAutosaveSidecar();
                }
                e.Handled = true;
                return;
            }

            // Escape — deselect
            if (e.Key == Key.Escape)
            {
                _editorController.Overlay.Deselect();
                e.Handled = true;
                return;
            }
            // Any other key while not editing is left unhandled.
            return;
        }

        // ── When editing, forward editing and navigation keys to the overlay ──
        switch (e.Key)
        {
            case Key.Back:
            case Key.Delete:
                // Editing and navigation keys go to the overlay with a null character, so the
                // overlay acts on the key alone.
                _editorController.Overlay.OnKeyInput(e.Key, '\0');
                e.Handled = true;
                return;
            case Key.Enter: case Key.Escape:
            case Key.End: case Key.Home:
            case Key.Left: case Key.Up: case Key.Right: case Key.Down:
                _editorController.Overlay.OnKeyInput(e.Key, '\0');
                e.Handled = true;
                return;
            // Tab, lock and modifier keys are left unhandled. Shift still affects the next key
            // through the keyboard state read in TryGetTypedChars.
            case Key.Tab: case Key.CapsLock:
            case Key.LWin: case Key.RWin:
            case Key.NumLock: case Key.Scroll:
            case Key.LeftShift: case Key.RightShift:
            case Key.LeftCtrl: case Key.RightCtrl:
            case Key.LeftAlt: case Key.RightAlt:
            case Key.System:
                // Do not handle — modifier and lock keys pass through
                return;
        }

        // Ctrl shortcuts while editing — swallow undo/redo
        if (ctrl)
        {
            // While editing, Ctrl+Z and Ctrl+Y are swallowed and other Ctrl combinations pass
            // through unhandled.
            if (e.Key == Key.Z || e.Key == Key.Y)
                e.Handled = true;
            return;
        }
        // Alt combinations are not turned into text, so menu access keys keep working.
        if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) return;

        // Typed characters go to the overlay
        var typed = TryGetTypedChars(e.Key);
        // Characters below 32, which ToUnicode can produce for keys such as Enter or Tab, are
        // dropped. Each remaining character goes to the overlay one at a time, so a layout that
        // produces two characters for a key inserts both.
        if (!string.IsNullOrEmpty(typed))
        {
            foreach (char c in typed)
                if (c >= 32)
                    _editorController.Overlay.OnKeyInput(Key.None, c);
            e.Handled = true;
        }
    }
}
