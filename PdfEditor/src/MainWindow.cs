/*
 * Glue code for the PDF editor window. Undoing an engine text edit pops the overlay's last
 * operation, then brings the block text, the visible edit list `_engineEdits` and the per-block
 * canvas markers back in line with the operations still pending. Other parts build the comment
 * popup, draw arrow geometry, map between canvas pixels, 0–1 page fractions and PDF points, and
 * inject a script into the WebView viewer. The AI handlers read the open PDF from disk and write
 * results to the AI output box. They all share one `_aiCts`, so starting any AI action cancels the
 * one still running.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using PdfEditor.Dialogs;
using PdfEditor.Models;
using PdfEditor.AI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Window = System.Windows.Window;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using Point = System.Windows.Point;
using CheckBox = System.Windows.Controls.CheckBox;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using Clipboard = System.Windows.Clipboard;
using UserControl = System.Windows.Controls.UserControl;
using Panel = System.Windows.Controls.Panel;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {

        #region Engine Edit Undo

        private void UndoLastEngineEdit()
        {
            // The overlay is the source of truth: undo pops from it first, and the popped
            // operation then decides which block, list entry and marker need reconciling.
            var op = _editorController.Overlay.UndoLast();
            if (op == null) return;   // nothing pending to undo

            try
            {
                // Only these two operation kinds get reconciliation. Any other popped type has
                // already left the overlay but leaves `_engineEdits` and the markers untouched.
                // The autosave and status refresh below still run.
                switch (op)
                {
                    // When `Original` is null there is no block to reconcile, so the overlay pop
                    // is the whole effect of this undo.
                    case PdfEditor.Engine.Models.TextReplaceOperation textRep:
                        // Restore the block to the text it had before this replacement.
                        if (textRep.Original != null)
                            ReconcileEngineEditAfterUndo(textRep.Original, textRep.OriginalText ?? "", revertBlockText: true);
                        break;

                    case PdfEditor.Engine.Models.WhiteoutOperation whiteout:
                        // Whiteout doesn't have a textblock kind of pointer, so we
                        // fall back to identifying by page + area.
                        var pending2 = _editorController.Overlay.GetPendingOperations();
                        // A blanked-out text edit is stored as a pair: a TextReplaceOperation with
                        // whitespace `NewText`, then a WhiteoutOperation over the same box. Once
                        // the whiteout has been popped, the new last pending op is that
                        // replacement only if the page matches and its bounding box equals the
                        // whiteout area exactly. In that case both are undone together.
                        var textOp2 = pending2.Count > 0 ? pending2[^1] as PdfEditor.Engine.Models.TextReplaceOperation : null;
                        if (textOp2?.Original != null
                            && string.IsNullOrWhiteSpace(textOp2.NewText)
                            && textOp2.PageIndex == whiteout.PageIndex
                            && textOp2.Original.BoundingBox == whiteout.Area)
                        {
                            // This second pop must come before reconciliation, because
                            // `ReconcileEngineEditAfterUndo` replays the remaining pending ops. If
                            // the blank replacement were still pending, the reconstructed text
                            // would stay blank.
                            _editorController.Overlay.UndoLast();
                            ReconcileEngineEditAfterUndo(textOp2.Original, textOp2.OriginalText ?? "", revertBlockText: true);
                        }
                        else
                        {
                            // No paired text replacement — find the matching entry
                            // in the visible edit list by page + area.
                            var match = _engineEdits.FirstOrDefault(e =>
                                e.block.PageIndex == whiteout.PageIndex &&
                                e.block.BoundingBox == whiteout.Area);
                            // `_engineEdits` holds value tuples, so `FirstOrDefault` with no match
                            // yields a tuple whose block is null. `revertBlockText: false` leaves
                            // the block's text as it is and only updates the list entry and the
                            // marker.
                            if (match.block != null)
                                ReconcileEngineEditAfterUndo(match.block, match.originalText ?? "", revertBlockText: false);
                        }
                        break;
                }
            }
            catch (Exception) { /* keep sync state best-effort */ }

            // Runs after every undo that popped something, even when reconciliation threw. The
            // sidecar and the pending count therefore reflect the overlay's new state.
            WriteAutosaveSidecar();
            FileInfoText.Text = $"EDIT MODE  -  {_engineEdits.Count} edit(s) pending  |  Press Ctrl+S to save  |  Click Edit to exit";
            // Forces the edit canvas to repaint so a removed highlight disappears at once. A
            // failure here is ignored.
            try { EditCanvas.InvalidateVisual(); } catch { }
        }

        /// <summary>
        /// `pinnedOriginal` is the block's text before the undone edit; it seeds the replay and
        /// locates the list entry. Example: a single pending edit "A"→"B" is undone with
        /// pinnedOriginal "A". No ops remain, so reconstructed is "A" and `block.Text` becomes "A".
        /// The entry whose originalText is "A" is removed, and the marker is dropped without being
        /// redrawn.
        /// </summary>
        private void ReconcileEngineEditAfterUndo(PdfEditor.Engine.Models.PdfTextBlock block, string pinnedOriginal, bool revertBlockText)
        {
            // Reconstruct the post-undo block text by walking the remaining pending edits.
            // Each TextReplaceOperation pairs Original -> NewText; the LAST op in that chain
            // is what's actually rendered for this block after rebuild.
            string reconstructed = pinnedOriginal;
            // Ops are matched to the block by object identity, not by text or position, so only
            // operations created against this same PdfTextBlock instance count. A null `NewText`
            // keeps the value from the previous step.
            foreach (var p in _editorController.Overlay.GetPendingOperations())
                if (p is PdfEditor.Engine.Models.TextReplaceOperation tp && ReferenceEquals(tp.Original, block))
                    reconstructed = tp.NewText ?? reconstructed;

            if (revertBlockText) block.Text = reconstructed;

            // A negative index means no visible entry matches this block and text. The list is
            // left alone, but the marker is still refreshed below.
            int idx = FindEngineEditIndex(block, pinnedOriginal);
            if (idx >= 0)
            {
                // If the text is back to what the entry started from, the edit is no longer
                // pending and its entry is removed. Otherwise the entry keeps its originalText and
                // takes the reconstructed text as its new value.
                if (string.Equals(reconstructed, _engineEdits[idx].originalText ?? "", StringComparison.Ordinal))
                    _engineEdits.RemoveAt(idx);
                else
                    _engineEdits[idx] = (block, _engineEdits[idx].originalText, reconstructed);
            }

            // The marker is removed whether or not the block is still edited; a fresh one is drawn
            // below only when needed.
            if (_engineEditMarkers.TryGetValue(block, out var marker))
            {
                // Drop the stale marker for this block.
                try { AnnotationCanvas.Children.Remove(marker); } catch { }
                _engineEditMarkers.Remove(block);
            }

            // If the revert still leaves the block in an edited state, refresh the marker
            // with the post-undo text so the user can see what's there.
            if (!string.Equals(reconstructed, pinnedOriginal, StringComparison.Ordinal))
            {
                try
                {
                    int pi = block.PageIndex;
                    if (pi >= 0 && pi < _pageImages.Count && _enginePageContent != null)
                    {
                        var uiImg = _pageImages[pi];
                        // `ActualWidth`/`ActualHeight` are 0 until layout has run, so the declared
                        // size is used instead. The marker scale is canvas pixels per PDF point
                        // per axis. For example, a 612-pt page shown 918 px wide gives 1.5.
                        double cw = uiImg.ActualWidth > 0 ? uiImg.ActualWidth : uiImg.Width;
                        double ch = uiImg.ActualHeight > 0 ? uiImg.ActualHeight : uiImg.Height;
                        float pw = _enginePageContent.PageWidthPts;
                        float ph = _enginePageContent.PageHeightPts;
                        // Any zero size would make a scale of 0 or infinity, so the marker is
                        // simply skipped in that case.
                        if (pw > 0 && ph > 0 && cw > 0 && ch > 0)
                            ShowEditedMarker(block, reconstructed, uiImg, cw / pw, ch / ph);
                    }
                }
                catch (Exception) { /* marker is advisory; never crash the workflow */ }
            }
        }

        private void EditCanvas_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Moving focus away from the canvas commits an in-progress overlay edit instead of leaving
        /// the overlay in its editing state.
        /// </summary>
        private void EditCanvas_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_editorController.Overlay.IsEditing)
                _editorController.Overlay.CommitEdit();
        }
        #endregion
        #region Layout & Panels

        /// <summary>Places a UIElement into the given host, depending on the kind of container
        /// (ContentControl, Panel, Border or any other Decorator).</summary>
        private static void AttachToHost(object host, UIElement child)
        {
            // A ContentControl's content and a Decorator's child are replaced, while a Panel gets
            // the element appended. Border is itself a Decorator and takes the same path either
            // way. Any other host throws with its type name.
            switch (host)
            {
                case ContentControl cc: cc.Content = child; break;
                case Panel p: p.Children.Add(child); break;
                case Border b: b.Child = child; break;
                case Decorator d: d.Child = child; break;
                default: throw new InvalidOperationException("Unsupported host type: " + host.GetType().Name);
            }
        }
        #endregion

        #region Comment Popup

        /// <summary>
        /// Builds the popup once. `_commentPopup` and `_commentTextBox` must be set before
        /// `ShowCommentPopup`, which otherwise returns silently. `StaysOpen = false` closes it on
        /// an outside click. `Placement = Mouse` makes the offsets set later relative to the
        /// pointer. `AllowsTransparency` lets the rounded corners and drop shadow show without an
        /// opaque frame.
        /// </summary>
        private void InitializeCommentPopup()
        {
            _commentPopup = new Popup
            {
                AllowsTransparency = true,
                StaysOpen = false,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse
            };

            // The width bounds fit the fixed 300-px text box plus padding, so the card cannot
            // collapse or stretch with long text.
            var popupBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(250, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(200, 100, 100, 100)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 6, 12, 6),
                MinWidth = 320,
                MaxWidth = 440,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 10,
                    ShadowDepth = 2,
                    Opacity = 0.3
                }
            };

            var popupStack = new StackPanel();
            var headerText = new TextBlock
            {
                Text = "💬 Add Comment",
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 10),
                Foreground = new SolidColorBrush(Color.FromArgb(255, 50, 50, 50))
            };

            // With `AcceptsReturn`, Enter inserts a newline instead of activating a button, so the
            // comment is saved only through the Save button.
            _commentTextBox = new TextBox
            {
                Width = 300,
                Height = 120,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(8),
                BorderBrush = new SolidColorBrush(Color.FromArgb(150, 150, 150, 150)),
                BorderThickness = new Thickness(1),
                FontSize = 12
            };

            var buttonStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            var saveButton = new Button
            {
                Content = "💾 Save",
                Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(12, 6, 12, 6),
                Background = new SolidColorBrush(Color.FromArgb(255, 52, 152, 219)),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 11
            };

            var cancelButton = new Button
            {
                Content = "❌ Cancel",
                Padding = new Thickness(12, 6, 12, 6),
                Background = new SolidColorBrush(Color.FromArgb(255, 231, 76, 60)),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 11
            };

            // Both buttons close the popup; only Save writes the text back to the annotation.
            saveButton.Click += SaveComment_Click;
            cancelButton.Click += CancelComment_Click;

            buttonStack.Children.Add(saveButton);
            buttonStack.Children.Add(cancelButton);

            popupStack.Children.Add(headerText);
            popupStack.Children.Add(_commentTextBox);
            popupStack.Children.Add(buttonStack);

            popupBorder.Child = popupStack;
            _commentPopup.Child = popupBorder;
        }

        /// <summary>
        /// Writes the box text into the annotation chosen by `ShowCommentPopup`, then closes. With
        /// no annotation selected it only closes. The selection is not cleared here, so it keeps
        /// referring to the last annotation shown.
        /// </summary>
        private void SaveComment_Click(object? sender, RoutedEventArgs e)
        {
            if (_selectedAnnotationForComment != null && _commentTextBox != null)
            {
                _selectedAnnotationForComment.Comment = _commentTextBox.Text;
                UpdateAnnotationWithComment(_selectedAnnotationForComment);
            }
            if (_commentPopup != null)
                _commentPopup.IsOpen = false;
        }

        private void UpdateAnnotationWithComment(Annotation annotation)
        {
            if (annotation?.UIElement != null)
            {
                _ = annotation.HasComment;
            }
        }

        /// <summary>
        /// Closing without saving leaves the annotation's comment unchanged. The box text is
        /// overwritten the next time the popup opens.
        /// </summary>
        private void CancelComment_Click(object? sender, RoutedEventArgs e)
        {
            if (_commentPopup != null)
                _commentPopup.IsOpen = false;
        }

        /// <summary>
        /// Loads the existing comment and selects it all after focusing, so typing replaces it
        /// while arrow keys allow editing it.
        /// </summary>
        private void ShowCommentPopup(Annotation annotation, Point position)
        {
            if (_commentPopup == null || _commentTextBox == null) return;
            _selectedAnnotationForComment = annotation;
            _commentTextBox.Text = annotation.Comment;
            _commentPopup.HorizontalOffset = position.X;
            _commentPopup.VerticalOffset = position.Y;
            _commentPopup.IsOpen = true;
            _commentTextBox.Focus();
            _commentTextBox.SelectAll();
        }
        #endregion

        #region Arrow Drawing Helpers

        /// <summary>
        /// Builds a shaft and a filled triangular head, with the head growing with stroke
        /// thickness. Example: start (0,0), end (100,0), thickness 2 gives arrowLength 16 and
        /// arrowWidth 10. The shaft ends at (84,0) and the head is (100,0),(84,5),(84,-5). Stopping
        /// the shaft at the head's base keeps the thick stroke from showing past the tip.
        /// </summary>
        private void UpdateArrowPath(System.Windows.Shapes.Path path, Point start, Point end, double thickness)
        {
            double dx = end.X - start.X, dy = end.Y - start.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // Guards the division when start and end coincide. The unit vector then becomes (0,0)
            // and the head collapses onto the end point.
            if (len < 0.001) len = 0.001;
            double ux = dx / len, uy = dy / len;
            double arrowLength = 12 + (thickness * 2);
            double arrowWidth = 8 + thickness;
            double lineEndX = end.X - ux * arrowLength;
            double lineEndY = end.Y - uy * arrowLength;
            double perpX = -uy, perpY = ux;
            double x1 = lineEndX + perpX * (arrowWidth / 2);
            double y1 = lineEndY + perpY * (arrowWidth / 2);
            double x2 = lineEndX - perpX * (arrowWidth / 2);
            double y2 = lineEndY - perpY * (arrowWidth / 2);
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // The shaft is an open, unfilled figure; the head is a second, closed figure that
                // is filled with the path's Fill brush.
                ctx.BeginFigure(start, false, false);
                ctx.LineTo(new Point(lineEndX, lineEndY), isStroked: true, isSmoothJoin: false);
                ctx.BeginFigure(end, isFilled: true, isClosed: true);
                ctx.LineTo(new Point(x1, y1), isStroked: true, isSmoothJoin: false);
                ctx.LineTo(new Point(x2, y2), isStroked: true, isSmoothJoin: false);
            }
            // A frozen geometry is immutable, which lets WPF skip change tracking when rendering
            // it.
            geometry.Freeze();
            path.Data = geometry;
        }
        #endregion

        #region Annotation Operations

        /// <summary>
        /// Linear scan over the on-screen page rects in canvas coordinates; the first rect
        /// containing the point wins. `Rect.Contains` includes edges, so a point on a shared edge
        /// goes to the lower index. A miss returns -1 with an empty-offset default.
        /// </summary>
        private (int pageIndex, Point pageLocal, Rect pageRect) HitTestPageAtCanvasPoint(
            Point canvasPoint)
        {
            for (int i = 0; i < _pageRects.Count; i++)
            {
                var r = _pageRects[i];
                if (r.Contains(canvasPoint))
                {
                    return (i,
                            new Point(canvasPoint.X - r.X, canvasPoint.Y - r.Y),
                            r);
                }
            }
            return (-1, new Point(0, 0), default);
        }

        /// <summary>
        /// The page under a canvas point, for a mark placed with the pointer; the current page
        /// when the point lies on no page (in the gap between two pages).
        /// </summary>
        private int PageIndexAt(Point canvasPoint)
        {
            int hit = HitTestPageAtCanvasPoint(canvasPoint).pageIndex;
            return hit >= 0 ? hit : _currentPageIndex;
        }

        /// <summary>
        /// Converts a canvas point to fractions of the page's width and height. Example: a page
        /// rect at (50,1000) sized 400×500 maps (250,1250) to (0.5,0.5). Points off the page give
        /// values outside 0–1, since nothing clamps them. When neither source has a usable rect,
        /// the result is (0,0).
        /// </summary>
        private Point NormalizePoint(int pageIndex, Point canvasPoint)
        {
            // Try GetPageRectInCanvas first, fallback to _pageRects
            var r = GetPageRectInCanvas(pageIndex);
            if (r != Rect.Empty && r.Width > 0 && r.Height > 0)
            {
                return new Point(
                    (canvasPoint.X - r.X) / r.Width,
                    (canvasPoint.Y - r.Y) / r.Height);
            }
            
            if (pageIndex >= 0 && pageIndex < _pageRects.Count)
            {
                var rr = _pageRects[pageIndex];
                if (rr.Width > 0 && rr.Height > 0)
                {
                    return new Point(
                        (canvasPoint.X - rr.X) / rr.Width,
                        (canvasPoint.Y - rr.Y) / rr.Height);
                }
            }
            
            return new Point(0, 0);
        }

        /// <summary>
        /// The inverse of NormalizePoint against the page's current rect. A point stored as
        /// fractions before a zoom or relayout therefore lands on the same spot of the page
        /// afterwards. With no rect available it returns (0,0).
        /// </summary>
        private Point DenormalizePoint(int pageIndex, Point normalized)
        {
            var r = GetPageRectInCanvas(pageIndex);
            if (r != Rect.Empty && r.Width > 0 && r.Height > 0)
            {
                return new Point(r.X + normalized.X * r.Width, r.Y + normalized.Y * r.Height);
            }
            if (pageIndex >= 0 && pageIndex < _pageRects.Count)
            {
                var rr = _pageRects[pageIndex];
                return new Point(rr.X + normalized.X * rr.Width, rr.Y + normalized.Y * rr.Height);
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Corners are converted as given, not reordered, so n1 need not be the top-left of the
        /// area.
        /// </summary>
        private (Point n1, Point n2) NormalizeRect(int pageIndex, Point canvasStart, Point canvasEnd)
        {
            var ns = NormalizePoint(pageIndex, canvasStart);
            var ne = NormalizePoint(pageIndex, canvasEnd);
            return (ns, ne);
        }

        private (Point c1, Point c2) DenormalizeRect(int pageIndex, Point n1, Point n2)
        {
            return (DenormalizePoint(pageIndex, n1), DenormalizePoint(pageIndex, n2));
        }
        #endregion

        #region WebView

        private void Core_WebResourceResponseReceived_Handler(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            try
            {
                var url = e.Request.Uri ?? "";
                if (url.StartsWith("https://doc.local/", StringComparison.OrdinalIgnoreCase))
                {
                    var status = e.Response?.StatusCode ?? 0;
                }
            }
            catch { }
        }

        /// <summary>
        /// Waits for the viewer's `initializedPromise`, turns on the annotation-editor and
        /// scripting options when a `set` method exists, and enables the editor UI manager. It then
        /// sets the editor mode to 1 when that property is numeric and unhides the editor-mode
        /// buttons. Optional chaining makes each missing member a no-op. The script's result string
        /// is discarded and exceptions are swallowed, so callers cannot tell whether it worked.
        /// </summary>
        private static async Task TryEnableEditorAsync(Microsoft.Web.WebView2.Core.CoreWebView2 core)
        {
            string js = @"(async()=>{ 
      const app=window.PDFViewerApplication; if(!app) return 'no-app';
      await app.initializedPromise;
      try{
        const Opt = window.PDFViewerApplicationOptions||app.options;
        if(Opt && Opt.set){
          try{ Opt.set('enableAnnotationEditor', true); }catch(e){}
          try{ Opt.set('enableScripting', true); }catch(e){}
        }
        app.pdfViewer?.annotationEditorUIManager?.enable?.();
        if (typeof app.pdfViewer?.annotationEditorMode === 'number') app.pdfViewer.annotationEditorMode = 1;
        const el = document.getElementById('editorModeButtons'); if (el && el.classList) el.classList.remove('hidden');
        return 'ok';
      }catch(e){ return 'error:'+e.message; }
    })();";
            try
            {
                await core.ExecuteScriptAsync(js);
            }
            catch { }
        }
        #endregion

        #region UI Event Handlers

        /// <summary>Detach `element` from its parent (the logical one, else the visual one),
        /// whether that is a Panel, a ContentControl or a Decorator.</summary>
        private void SafeRemoveUIElement(UIElement element)
        {
            // The logical parent is tried first, since an element shown as content can have a
            // template part as its visual parent. When the parent is null or some other type,
            // nothing is detached.
            var parent = System.Windows.LogicalTreeHelper.GetParent(element) ?? System.Windows.Media.VisualTreeHelper.GetParent(element);
            if (parent is Panel p) { p.Children.Remove(element); return; }
            if (parent is ContentControl cc) { cc.Content = null; return; }
            if (parent is Decorator d) { d.Child = null; return; }
            if (parent is Border b) { b.Child = null; return; }
        }

        /// <summary>
        /// Fire-and-forget: the async method catches its own errors and reports them in the AI
        /// output box.
        /// </summary>
        private void AiExtractCurrentPage_Click(object sender, RoutedEventArgs e) => _ = AiExtractCurrentPageAsync();

        /// <summary>On-device handwriting OCR on the current page → output box.</summary>
        private async void AiExtractHandwriting_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !System.IO.File.Exists(_currentPdfPath))
            { Dialogs.DarkMessageBox.Show("Open a PDF first.", "",MessageBoxButton.OK,MessageBoxImage.None); return; }

            // Cancelling and replacing the shared source stops whichever AI action was still
            // running. That run then ends quietly in its TaskCanceledException handler.
            _aiCts?.Cancel(); _aiCts?.Dispose(); _aiCts = new CancellationTokenSource();
            var ct = _aiCts.Token;
            SetAiBusy(true, "Handwriting OCR (slow first run — engine warm-up)...");
            SetAiOutput("");

            try
            {
                int pageIndex = GetCurrentPageIndex();
                var pdfBytes = await System.IO.File.ReadAllBytesAsync(_currentPdfPath, ct);
                // Only the current page is requested; a negative index passes null instead of a
                // page list. Either way only `result.Pages[0]` is shown below.
                var onlyPages = pageIndex >= 0 ? new[] { pageIndex } : null;
                var result = await _localExtractor.ExtractHandwritingAsync(pdfBytes, onlyPages, ct);

                if (result.Pages == null || result.Pages.Count == 0)
                    { SetAiOutput("(no text recognized — try a clearer / higher-resolution scan)"); return; }

                var sb = new System.Text.StringBuilder();
                var page = result.Pages[0];
                if (page.Words != null && page.Words.Count > 0)
                {
                    // Words are grouped into rows by rounding Y divided by one row height for the
                    // page (the median word height), then sorted left to right within a row. For
                    // example, Y=100 and Y=108 with row height 20 both round to row 5. Max(1, …)
                    // avoids dividing by a zero height.
                    var words = page.Words.Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
                    // `ElementAtOrDefault(Count / 2)` takes the upper median of the sorted
                    // heights. An empty word list yields 0, which `Math.Max` turns into 1.
                    double rowHeight = Math.Max(1, words.Select(w => w.Height).OrderBy(h => h).ElementAtOrDefault(words.Count / 2));
                    var lines = words
                        .OrderBy(w => Math.Round(w.Y / rowHeight))
                        .ThenBy(w => w.X);
                    // Every row is joined into a single space-separated line, so the row grouping
                    // only sets the word order and no line breaks are kept.
                    sb.AppendLine(string.Join(" ", lines.Select(w => w.Text)));
                }
                else
                    sb.Append("(no text recognized — handwriting too faint or detector found nothing)");

                // The notes are appended in both cases, including when no text was recognized.
                sb.AppendLine();
                sb.AppendLine("--- Handwriting OCR notes ---");
                sb.AppendLine("• Looser detector thresholds + contrast preprocessing.");
                sb.AppendLine("• Best for clear print/cursive on white background. Cursive in pencil");
                sb.AppendLine("  on coloured paper still misses words — for those, scan at 600 DPI");
                sb.AppendLine("  in greyscale and try again.");
                SetAiOutput(sb.ToString());
            }
            catch (TaskCanceledException) { }
            catch (Exception ex) { SetAiOutput("Handwriting OCR failed: " + ex.Message); }
            finally { SetAiBusy(false); }
        }

        /// <summary>
        /// Unlike handwriting OCR, this reads the whole document (language "en-US") and then picks
        /// the current page from the result.
        /// </summary>
        private async Task AiExtractCurrentPageAsync()
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !System.IO.File.Exists(_currentPdfPath))
            {
                Dialogs.DarkMessageBox.Show("Open a PDF first.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            _aiCts?.Cancel(); _aiCts?.Dispose(); _aiCts = new CancellationTokenSource();
            var ct = _aiCts.Token;

            SetAiBusy(true, "Extracting...");
            SetAiOutput("");

            try
            {
                int pageIndex = GetCurrentPageIndex();
                var pdfBytes = await System.IO.File.ReadAllBytesAsync(_currentPdfPath, ct);
                var result = await _localExtractor.ReadPdfAsync(pdfBytes, "en-US", null, ct);

                if (result?.Pages == null || result.Pages.Count == 0)
                {
                    SetAiOutput("(no OCR pages)");
                    return;
                }

                int wantIndex = pageIndex;
                // An index outside the returned page list falls back to the first page instead of
                // failing.
                if (wantIndex < 0 || wantIndex >= result.Pages.Count) wantIndex = 0;
                var page = result.Pages[wantIndex];

                var sb = new System.Text.StringBuilder();
                // Words take priority and are joined into one line. Lines are used only when no
                // words came back, and each line then keeps its own row.
                if (page.Words != null && page.Words.Count > 0)
                {
                    sb.AppendLine(string.Join(" ",
                        page.Words.Select(w => w.Content).Where(t => !string.IsNullOrWhiteSpace(t))));
                }
                else if (page.Lines != null && page.Lines.Count > 0)
                {
                    foreach (var line in page.Lines)
                        sb.AppendLine(line.Content ?? "");
                }
                else
                    sb.Append("(no text found)");

                SetAiOutput(sb.ToString());
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                SetAiOutput("Failed: " + ex.Message);
            }
            finally
            {
                SetAiBusy(false);
            }
        }

        /// <summary>Returns the 0-based index of the page currently displayed in the editor.</summary>
        private int GetCurrentPageIndex()
        {
            return _currentPageIndex;
        }

        private void AiDetectForms_Click(object sender, RoutedEventArgs e) => _ = AiDetectFormsAsync();

        /// <summary>
        /// Reuses the shared cancellation source like the other AI actions. Errors are written to
        /// the output box; no busy state is set here.
        /// </summary>
        private async Task AiDetectFormsAsync()
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !System.IO.File.Exists(_currentPdfPath))
            {
                Dialogs.DarkMessageBox.Show("Open a PDF first.", "Detect Forms", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Make sure the AI panel is visible — otherwise users won't see where the
            // output ends up.
            if (AiPanel.Visibility != Visibility.Visible)
                AiPanelToggle.IsChecked = true;

            // Cancel previous run
            _aiCts?.Cancel();
            _aiCts?.Dispose();
            _aiCts = new CancellationTokenSource();

            try
            {
                await DetectFormFieldsAsync(_aiCts.Token);
            }
            catch (Exception ex)
            {
                SetAiOutput("Error detecting forms: " + ex.Message);
            }
        }

        private void AiSuggest_Click(object sender, RoutedEventArgs e) => _ = AiSuggestAsync();

        /// <summary>
        /// Picks the text to improve in priority order: the inline editor's changed elements, the
        /// edit service's blocks, the Word-view selection, then the current AI output. The text may
        /// still be empty and is passed on anyway.
        /// </summary>
        private async Task AiSuggestAsync()
        {
            // Ensure AI panel is visible
            if (AiPanel.Visibility != Visibility.Visible)
                AiPanelToggle.IsChecked = true;

            // Cancel previous run
            _aiCts?.Cancel();
            _aiCts?.Dispose();
            _aiCts = new CancellationTokenSource();

            // Gather text from edited text
            string textToImprove = "";
            
            // Try InlineTextEditor first
            if (_inlineTextEditor != null)
            {
                // This is an if/else-if: when an inline editor exists but has no changes,
                // `_editableTextService` is not consulted.
                var changed = _inlineTextEditor.GetChangedElements().ToList();
                if (changed.Any())
                    textToImprove = string.Join("\n", changed.Select(e => e.CurrentText));
            }
            else if (_editableTextService != null)
            {
                var edited = _editableTextService.GetEditedBlocks().ToList();
                if (edited.Any())
                    textToImprove = string.Join("\n", edited.Select(b => b.CurrentText));
            }
            
            // For Word view, check selection
            if (string.IsNullOrEmpty(textToImprove) && ReflowEditor.Visibility == Visibility.Visible)
            {
                var selection = ReflowEditor.Selection;
                if (!selection.IsEmpty)
                    textToImprove = selection.Text;
            }
            
            // Fall back to the AI output text
            if (string.IsNullOrWhiteSpace(textToImprove))
            {
                if (!string.IsNullOrWhiteSpace(AiOutputTextBox.Text))
                    textToImprove = AiOutputTextBox.Text;
            }

            try
            {
                // With a loaded local model the busy state is managed here. Otherwise
                // `GetSmartSuggestionsAsync` handles both busy state and output itself.
                if (_localLlm.IsModelLoaded)
                {
                    SetAiBusy(true, "Getting AI suggestions...");
                    var result = await _localLlm.SuggestImprovementsAsync(textToImprove, _aiCts.Token);
                    SetAiOutput("AI Writing Suggestions:\n\n" + result);
                    SetAiBusy(false);
                }
                else
                {
                    await GetSmartSuggestionsAsync(textToImprove, _aiCts.Token);
                }
            }
            catch (Exception ex)
            {
                SetAiOutput("Error getting suggestions: " + ex.Message);
                SetAiBusy(false);
            }
        }

        /// <summary>
        /// Converts a PDF coordinate rectangle to canvas pixel coordinates using
        /// the on-screen page rectangle and the page's base size in PDF points.
        /// </summary>
        private Rect MapPdfRectToCanvas(int pageIndex, UglyToad.PdfPig.Core.PdfRectangle bb)
        {
            // An index with no on-screen rect or no base size, or a zero base size, returns
            // `default` (an empty rect at 0,0).
            if (pageIndex < 0 || pageIndex >= _pageRects.Count ||
                pageIndex >= _pageBaseSizes.Count) return default;
            var o = _pageRects[pageIndex];            // on-screen page rect
            var baseSize = _pageBaseSizes[pageIndex]; // PDF points size
            double baseW = baseSize.Width;
            double baseH = baseSize.Height;
            if (baseW <= 0 || baseH <= 0) return default;

            // Convert from PDF points to canvas pixels:
            //   canvasRect = pageRect + (pdfRect / baseSize) * pageRect.Size
            double left = o.X + bb.Left / baseW * o.Width;
            double width = bb.Width / baseW * o.Width;
            // PDF space has its origin at the bottom-left with y rising, while the canvas has y
            // falling, so the top edge is measured down from the page height. Example: a 612×792
            // pt page shown at (0,0,918,1188) with bb Left 72, Top 720, 100×20 maps to left 108,
            // top 108, width 150, height 30.
            double top = o.Y + (baseH - bb.Top) / baseH * o.Height;
            double height = bb.Height / baseH * o.Height;
            return new Rect(left, top, width, height);
        }
        #endregion
    }
}
