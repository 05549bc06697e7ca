using System.IO;
using SkiaSharp;
using PdfEditor.Engine.Models;

namespace PdfEditor.Engine;

public class PdfEditorController : IDisposable
{
    private readonly PdfRenderEngine   _renderer     = new();
    private readonly PdfContentParser  _parser       = new();
    private readonly PdfEditOverlay    _overlay      = new();
    private readonly PdfWriter         _writer       = new();

    private string?  _currentFilePath;
    private int      _currentPageIndex;
    private float    _currentDpi     = 150f;

    // Per-page edit history: these are saved operations (already "committed")
    // Key = pageIndex, Value = operations applied to that page
    private readonly Dictionary<int, List<EditOperation>> _operationsByPage = new();

    // Cache of parsed page content so we don't re-parse on every navigation
    private readonly Dictionary<int, PdfPageContent> _contentCache = new();

    // ---- Events ---------------------------------------------------------------
    public event Action? RepaintRequested;
    public event Action<bool>? DirtyStateChanged;

    public PdfEditorController()
    {
        _overlay.InvalidateRequested += () => RepaintRequested?.Invoke();
        _overlay.EditCommitted += OnEditCommitted;
    }

    // ---- Public properties ----------------------------------------------------
    /// <summary>The edit overlay used by this controller.</summary>
    public PdfEditOverlay Overlay => _overlay;
    public string? CurrentFilePath => _currentFilePath;
    public int     CurrentPageIndex => _currentPageIndex;
    public int     PageCount => _renderer.PageCount;
    public bool    HasUnsavedEdits =>
        _operationsByPage.Values.Any(ops => ops.Count > 0) ||
        _overlay.GetPendingOperations().Count > 0;

    // ---- File operations -------------------------------------------------------
    public void OpenFile(string path)
    {
        _renderer.LoadDocument(path);
        _currentFilePath = path;
        _currentPageIndex = 0;
        _operationsByPage.Clear();
        _contentCache.Clear();
        NavigateToPage(0);
    }

    /// <summary>
    /// Prepares the controller for overlay-editing of a PDF that is rendered
    /// elsewhere (e.g. by WebView2). Loading the document into the renderer is
    /// attempted, but any failure there is ignored.
    /// </summary>
    public void OpenForOverlayEditing(string path)
    {
        _currentFilePath  = path;
        _currentPageIndex = 0;
        _operationsByPage.Clear();
        _contentCache.Clear();
        _overlay.ClearPendingOperations();
        // Use an empty content marker so HandleClick never trips on an uninitialised overlay.
        _overlay.LoadPageContentOnly(new PdfPageContent { PageIndex = 0 });

        try
        {
            _renderer.LoadDocument(path);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Resets the controller back to its empty initial state — no file, no overlay ops,
    /// no content — and closes the PDF rendering engine.
    /// Used when the user closes or switches away from a document.
    /// </summary>
    public void Reset()
    {
        _currentFilePath  = null;
        _currentPageIndex = 0;
        _operationsByPage.Clear();
        _contentCache.Clear();
        _overlay.ClearPendingOperations();
        _overlay.LoadPageContentOnly(new PdfPageContent { PageIndex = 0 });
        try { _renderer.Close(); } catch { }
    }

    // ---- Navigation -----------------------------------------------------------
    /// <summary>
    /// Navigates to a page in overlay-only mode (no PDFium rendering).
    /// The caller tracks page index and page count separately.
    /// Used when WebView2 handles the actual rendering.
    /// </summary>
    public void NavigateToPageOverlayOnly(int pageIndex, int pageCount)
    {
        if (string.IsNullOrEmpty(_currentFilePath)) return;
        if (pageIndex < 0 || pageIndex >= pageCount) return;

        _overlay.CommitEdit();
        SaveOverlayOpsToHistory();
        _currentPageIndex = pageIndex;

        // Get or parse page content
        PdfPageContent content;
        if (!_contentCache.TryGetValue(pageIndex, out content))
        {
            try
            {
                content = _parser.ParsePage(_currentFilePath, pageIndex);
                _contentCache[pageIndex] = content;
            }
            catch (Exception)
            {
                content = new PdfPageContent { PageIndex = pageIndex };
            }
        }

        _overlay.LoadPageContentOnly(content);

        if (_operationsByPage.TryGetValue(pageIndex, out var ops))
        {
            foreach (var op in ops)
                _overlay.AddOperation(op);
            _operationsByPage.Remove(pageIndex);
        }
    }

    /// <summary>
    /// Gets all edit operations across all pages for saving with PdfWriter.
    /// </summary>
    public List<EditOperation> GetAllOperations()
    {
        _overlay.CommitEdit();
        SaveOverlayOpsToHistory();
        return _operationsByPage.Values.SelectMany(ops => ops).ToList();
    }

    /// <summary>Clears all locally-accumulated edit operations without save/re-open.</summary>
    public void ClearAllOperations()
    {
        _operationsByPage.Clear();
        _overlay.ClearPendingOperations();
    }

    public void NavigateToPage(int pageIndex)
    {
        if (pageIndex < 0 || pageIndex >= _renderer.PageCount) return;

        // Commit any open edit
        _overlay.CommitEdit();

        // Save overlay's current ops to history
        SaveOverlayOpsToHistory();

        _currentPageIndex = pageIndex;

        // Reuse already-parsed content when moving between pages.
        PdfPageContent content;
        if (!_contentCache.TryGetValue(pageIndex, out content))
        {
            try
            {
                content = _parser.ParsePage(_currentFilePath!, pageIndex);
                _contentCache[pageIndex] = content;
            }
            catch (Exception)
            {
                content = new PdfPageContent { PageIndex = pageIndex };
            }
        }

        var pdfiumBitmap = _renderer.RenderPage(pageIndex, _currentDpi);
        _overlay.LoadPage(pdfiumBitmap, content);

        // Restore any previously saved operations for this page onto the overlay
        if (_operationsByPage.TryGetValue(pageIndex, out var ops))
        {
            foreach (var op in ops)
                _overlay.AddOperation(op);
            _operationsByPage.Remove(pageIndex);
        }
    }

    public void SetDpi(float dpi)
    {
        _currentDpi = Math.Clamp(dpi, 72f, 600f);
        _renderer.InvalidateAll();
        // Caller must re-render
    }

    public SKBitmap? GetCurrentPageBitmap()
    {
        try
        {
            return _renderer.RenderPage(_currentPageIndex, _currentDpi);
        }
        catch { return null; }
    }

    public System.Drawing.SizeF GetCurrentPageSize()
    {
        try { return _renderer.GetPageSize(_currentPageIndex); }
        catch { return new System.Drawing.SizeF(612, 792); } // US Letter fallback
    }

    /// <summary>
    /// Converts a point from display-space (screen DIP) into PDF point space.
    /// </summary>
    /// <param name="screenPt">Point in screen/UI device-independent units (e.g. click position in WPF/WebView2).</param>
    /// <param name="displayScale">Current on-screen scale multiplier (1.0 = 100% zoom at current DPI).</param>
    public System.Drawing.PointF ScreenToPdfPoints(System.Drawing.PointF screenPt, float displayScale)
    {
        // displayScale is the WPF/WebView2 zoom factor (1.0 = 100%)
        // scaleX = 72 PDF points per inch / dpiToPixelsPerInch
        // dpiToPixelsPerInch = _currentDpi (pixels per inch at current rendering density)
        float scaleX = 72f / _currentDpi;
        return new System.Drawing.PointF(
            screenPt.X * scaleX / displayScale,
            screenPt.Y * scaleX / displayScale);
    }

    // ---- Interaction ----------------------------------------------------------
    /// <param name="screenPt">Point in screen/UI device-independent units.</param>
    /// <param name="displayScale">On-screen scale multiplier (1.0 = 100% zoom at current DPI).</param>
    public bool HandleClick(System.Drawing.PointF screenPt, float displayScale = 1.0f)
    {
        var pdfPt = ScreenToPdfPoints(screenPt, displayScale);
        return _overlay.OnMouseClick(pdfPt, false, false);
    }

    /// <param name="screenPt">Point in screen/UI device-independent units.</param>
    /// <param name="displayScale">On-screen scale multiplier (1.0 = 100% zoom at current DPI).</param>
    public void HandleDoubleClick(System.Drawing.PointF screenPt, float displayScale = 1.0f)
    {
        var pdfPt = ScreenToPdfPoints(screenPt, displayScale);
        _overlay.OnMouseDoubleClick(pdfPt);
    }

    /// <summary>Forwards a key press to the overlay's native WPF input handler.</summary>
    public void HandleKeyInput(System.Windows.Input.Key key, char character)
    {
        _overlay.OnKeyInput(key, character);
    }

    public void AddText(System.Drawing.PointF pdfPt, string text,
        string fontName = "Arial", float fontSize = 14f)
    {
        var op = new TextAddOperation
        {
            PageIndex = _currentPageIndex,
            Position  = pdfPt,
            Text      = text,
            FontName  = fontName,
            FontSize  = fontSize,
            Color     = SKColors.Black
        };
        _overlay.AddOperation(op);
        DirtyStateChanged?.Invoke(true);
    }

    public void AddWhiteout(System.Drawing.RectangleF areaPdfPts,
        SKColor? fill = null)
    {
        var op = new WhiteoutOperation
        {
            PageIndex = _currentPageIndex,
            Area      = areaPdfPts
        };
        if (fill.HasValue) op.Fill = fill.Value;
        _overlay.AddOperation(op);
        DirtyStateChanged?.Invoke(true);
    }

    // ---- Save / Export --------------------------------------------------------
    public void SaveFile(string outputPath)
    {
        if (string.IsNullOrEmpty(_currentFilePath)) return;

        // Commit any open text edit
        _overlay.CommitEdit();
        SaveOverlayOpsToHistory();

        var allOps = _operationsByPage.Values.SelectMany(ops => ops).ToList();

        if (allOps.Count == 0)
        {
            if (!string.Equals(Path.GetFullPath(outputPath), Path.GetFullPath(_currentFilePath), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(_currentFilePath, outputPath, true);
            }
            return;
        }

        _writer.ApplyEdits(_currentFilePath, allOps, outputPath);

        // When the file currently open in the renderer was overwritten,
        // re-open it so further edits work on the saved content.
        if (string.Equals(outputPath, _currentFilePath, StringComparison.OrdinalIgnoreCase))
        {
            _operationsByPage.Clear();
            _contentCache.Clear();
            try
            {
                _renderer.InvalidateAll();
                // Close previous PDFium documents to release file handles, then reopen
                _renderer.Close();
                _renderer.LoadDocument(outputPath);
                NavigateToPage(_currentPageIndex);
            }
            catch (Exception reloadEx)
            {
                // Saved successfully but re-open failed — surface as state error for next op
                _currentFilePath = null;
                throw new InvalidOperationException(
                    "Saved successfully, but couldn't re-open the file for further editing: " +
                    reloadEx.Message, reloadEx);
            }
        }
        else
        {
            _operationsByPage.Clear();
            _overlay.ClearPendingOperations();
        }

        DirtyStateChanged?.Invoke(false);
    }

    public void UndoLastEdit()
    {
        var popped = _overlay.UndoLast();
        if (popped != null)
        {
            DirtyStateChanged?.Invoke(HasUnsavedEdits);
            return;
        }

        // Also try removing the last saved op for the current page
        if (_operationsByPage.TryGetValue(_currentPageIndex, out var ops) && ops.Count > 0)
        {
            ops.RemoveAt(ops.Count - 1);
            _renderer.InvalidatePage(_currentPageIndex);
            _contentCache.Remove(_currentPageIndex);
            NavigateToPage(_currentPageIndex);
            DirtyStateChanged?.Invoke(HasUnsavedEdits);
        }
    }

    public void Deselect() => _overlay.Deselect();

    // ---- Private helpers ------------------------------------------------------
    private void SaveOverlayOpsToHistory()
    {
        var pending = _overlay.GetPendingOperations();
        if (pending.Count == 0) return;

        foreach (var op in pending)
        {
            if (!_operationsByPage.ContainsKey(op.PageIndex))
                _operationsByPage[op.PageIndex] = new List<EditOperation>();

            _operationsByPage[op.PageIndex].Add(op);
        }

        _overlay.ClearPendingOperations();
    }

    private void OnEditCommitted(TextReplaceOperation op)
    {
        DirtyStateChanged?.Invoke(true);
    }

    public void Dispose()
    {
        _renderer.Dispose();
        GC.SuppressFinalize(this);
    }
}
