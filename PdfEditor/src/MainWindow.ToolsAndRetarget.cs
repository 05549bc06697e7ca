using System;
using System.Threading.Tasks;
using System.Windows;
using PdfEditor.Engine;
using PdfEditor.Engine.Models;

namespace PdfEditor
{
    /// <summary>
    /// Main application window for the PDF Editor.
    /// Provides a canvas-based PDF editor with annotation tools (draw, text, rectangle, ellipse).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Annotation tool types for strict separation
        /// </summary>
        private enum AnnotationTool
        {
            None,
            Rectangle,
            Ellipse,
            Highlight,
            Freehand,
            Note,
            Stamp,
            Line,
            Arrow,
            Strikethrough,
            Text,
            Divider,
            Checkbox,
            BulletList
        }

        /// <summary>
        /// Resize handle positions
        /// </summary>
        private enum ResizeHandle
        {
            None,
            NW, NE, SW, SE
        }

        /// <summary>
        /// Parses the current page in the background and, if the user is still on that
        /// page and not editing, retargets the engine overlay to the parsed content.
        /// </summary>
        private async void RetargetEngineForPage()
        {
            // Only one parse runs at a time, and none starts while the overlay is being edited.
            if (!_engineEditMode || _retargetInFlight) return;
            if (_editorController?.Overlay?.IsEditing == true) return;
            if (string.IsNullOrEmpty(_currentPdfPath)) return;

            // Captured before the await and compared afterwards, so a result for a page the user
            // has since left is thrown away.
            int target = _currentPageIndex;
            if (target < 0 || target >= (_pdf?.PageCount ?? 0)) return;
            // Content already parsed for this page is reused.
            if (_enginePageContent != null && _enginePageContent.PageIndex == target) return;

            _retargetInFlight = true;
            try
            {
                try
                {
                    var parser = new PdfContentParser();
                    // Copied to a local so the background parse uses the path as it was when the
                    // parse started.
                    string path = _currentPdfPath;
                    // The parse runs on the thread pool. The method then resumes on the captured
                    // UI context, where the overlay and canvas are touched.
                    PdfPageContent content = await Task.Run(() => parser.ParsePage(path, target));

                    // The user may have moved on or started editing while the parser ran.
                    if (!_engineEditMode || _currentPageIndex != target) return;
                    if (_editorController?.Overlay?.IsEditing == true) return;
                    if (content == null) return;

                    _enginePageContent = content;
                    _bgSampledBlocks.Clear();
                    _editorController?.NavigateToPageOverlayOnly(target, _pdf?.PageCount ?? 1);
                    ClearEngineEditHighlights();
                    if (target < _pageImages.Count)
                        DrawEditableHighlights(_enginePageContent, _pageImages[target]);

                    try
                    {
                        EditCanvas.InvalidateVisual();
                    }
                    catch
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Cleared on every exit, including the early returns after the await, so a later
                // page change can retarget again.
                _retargetInFlight = false;
                // A page change made while the parse ran is picked up here.
                if (_engineEditMode && _currentPageIndex != target)
                    RetargetEngineForPage();
            }
        }
    }
}
