/*
 * Partial of the main editor window that holds the window-wide state (undo history, page bitmap
 * cache, word boxes, text-block edits and form controls), starts the window, and shuts it down.
 * The constructor builds the commands, wires the services and begins loading the local AI model on
 * a worker thread, which reports progress to the UI through the Dispatcher. OnClosing saves the
 * session, then cancels and disposes what the constructor and later actions created. Word lookup
 * goes through GetOrLoadWordBoxesAsync. It reads the PDF text layer first, falls back to an OCR
 * result cached per file, and caches each page's list until ResetAiCachesForNewDoc or a change in
 * page count. The AI handlers share one CancellationTokenSource, _aiCts, so a new request cancels
 * the one before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Web.WebView2.Core;
using PdfEditor.AI;
using PdfEditor.Commands;
using PdfEditor.Engine;
using PdfEditor.Models;
using WPFMessageBox    = System.Windows.MessageBox;
using WPFMessageBoxBtn = System.Windows.MessageBoxButton;
using WPFMessageBoxImg = System.Windows.MessageBoxImage;
using SkiaLib          = SkiaSharp;
using WpfPoint         = System.Windows.Point;
using WpfRect          = System.Windows.Rect;
using WpfRectangle     = System.Windows.Shapes.Rectangle;
using WpfBrush         = System.Windows.Media.Brush;
using WpfBrushes       = System.Windows.Media.Brushes;
using WpfColor         = System.Windows.Media.Color;
using WpfSize          = System.Windows.Size;

namespace PdfEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by the Undo/Redo commands and OnTextEdited, which records edits that have already
        /// been applied through AddExecuted.
        /// </summary>
        private readonly UndoRedoManager _undoManager = new(50);
        private readonly PdfEditorController _editorController = new();
        /// <summary>
        /// Read through CurrentZoom.
        /// </summary>
        private double _zoom = 1.0;

        private readonly List<Annotation> _annotations = new();
        private readonly List<WpfRect> _pageRects = new();

        private readonly LocalLlmService _localLlm = new();

        private WpfBrush _selectedBrush = WpfBrushes.Red;

        private readonly List<(int pageIndex, string wordText, WpfRect normBox)> _visibleWordIndex = new();
        private readonly List<WpfRectangle> _selectionHighlights = new();
        private readonly List<WpfRectangle> _imageHandles = new();

        private PdfEditor.AI.PdfRasterService _pdf = new PdfEditor.AI.PdfRasterService();

        private readonly List<WpfRectangle> _shapeHandles = new();

        private readonly RecentFilesService _recentFiles = new();

        private readonly EditAutosaveService _autosave = new();

        private List<(int pageIndex, WpfRect normBox, string snippet)> _searchMatches = new();
        /// <summary>
        /// Starts at -1, before any match has been chosen.
        /// </summary>
        private int _currentMatchIndex = -1;

        /// <summary>
        /// OCR regions grouped by zero-based page index.
        /// </summary>
        private readonly Dictionary<int, List<OcrRegion>> _regionsByPage = new();

        private readonly List<ToggleButton> _leftToolToggles = new();

        private readonly List<EditRegion> _editRegions = new();

        private readonly System.Windows.Media.ScaleTransform _viewScale = new(1, 1);
        /// <summary>
        /// Interval is 180 ms once started.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _scrollIdleTimer = new()
        {
            Interval = TimeSpan.FromMilliseconds(180)
        };

        private readonly List<System.Windows.Controls.Image> _pageImages = new();
        private readonly List<System.Windows.Size> _pageBaseSizes = new();

        /// <summary>
        /// Page bitmaps keyed by page index plus an integer quality key. _lruOrder keeps the keys
        /// in use order, and _lruNodes maps each key to its list node so the node can be moved or
        /// removed without scanning the list.
        /// </summary>
        private readonly Dictionary<(int pageIndex,int qKey), BitmapSource> _bitmapCache = new();
        private readonly LinkedList<(int pageIndex,int qKey)> _lruOrder = new();
        private readonly Dictionary<(int pageIndex,int qKey), LinkedListNode<(int pageIndex,int qKey)>> _lruNodes = new();

        private readonly List<ToggleButton> _topToolToggles = new();

        /// <summary>
        /// Each entry pairs a text block with its original and replacement text. The dictionaries
        /// below keep per-block marker, colour, font size, bold and italic settings, keyed by the
        /// same block instance.
        /// </summary>
        private readonly List<(PdfEditor.Engine.Models.PdfTextBlock block, string originalText, string newText)> _engineEdits = new();
        private readonly Dictionary<PdfEditor.Engine.Models.PdfTextBlock, Border> _engineEditMarkers = new();
        private readonly Dictionary<PdfEditor.Engine.Models.PdfTextBlock, SkiaLib.SKColor> _engineEditColors = new();
        private readonly Dictionary<PdfEditor.Engine.Models.PdfTextBlock, float> _engineEditFontSizes = new();
        private readonly Dictionary<PdfEditor.Engine.Models.PdfTextBlock, bool> _engineEditBold = new();
        private readonly Dictionary<PdfEditor.Engine.Models.PdfTextBlock, bool> _engineEditItalic = new();

        private readonly AcroFormService _acroFormService = new();
        /// <summary>
        /// Pairs each form field with the control that PlaceAcroFormControls put over it.
        /// </summary>
        private readonly List<(AcroFormService.AcroFormField, FrameworkElement)> _acroFormControls = new();

        /// <summary>
        /// Starts at DateTime.MinValue, so the first comparison against it sees a very long gap.
        /// </summary>
        private DateTime _skiaLastClickTime = DateTime.MinValue;

        private double _annotStrokeThickness = 2.0;
        private readonly List<WpfPoint> _freehandPoints = new();
        /// <summary>
        /// Default stamp colour, RGB 220, 38, 38.
        /// </summary>
        private WpfColor _currentStampColor = WpfColor.FromRgb(220, 38, 38);

        private readonly List<ThumbnailItem> _thumbnailItems = new();

        /// <summary>
        /// A set, so each block is recorded at most once.
        /// </summary>
        private readonly HashSet<PdfEditor.Engine.Models.PdfTextBlock> _bgSampledBlocks = new();

        public MainWindow()
        {
            // Runs first because the background model load below reads AppConfig.IsLlmConfigured,
            // LlmModelPath, LlmContextSize and LlmGpuLayers.
            AppConfig.Initialize();

            // Commands are assigned before DataContext and InitializeComponent, so bindings
            // evaluated during component initialization already find them set.
            NewPdfCommand = new RelayCommand(() => NewPdf_Click(this, new RoutedEventArgs()));
            OpenCommand = new RelayCommand(() => Open_Click(this, new RoutedEventArgs()));
            // Save runs the Save As handler. Save, Print and Enter Edit Mode are enabled only
            // while _currentPdfPath is non-empty.
            SaveCommand = new RelayCommand(() => SaveAs_Click(this, new RoutedEventArgs()), () => !string.IsNullOrEmpty(_currentPdfPath));
            PrintCommand = new RelayCommand(() => Print_Click(this, new RoutedEventArgs()), () => !string.IsNullOrEmpty(_currentPdfPath));
            SearchCommand = new RelayCommand(ToggleSearchBar);
            FindReplaceCommand = new RelayCommand(() => FindReplace_Click(this, new RoutedEventArgs()));
            ZoomInCommand = new RelayCommand(() => ZoomIn_Click(this, new RoutedEventArgs()));
            ZoomOutCommand = new RelayCommand(() => ZoomOut_Click(this, new RoutedEventArgs()));
            EscapeCommand = new RelayCommand(HandleEscapeKey);
            // Undo and Redo are disabled while _engineEditMode is on, in addition to requiring
            // history in the matching direction.
            UndoCommand = new RelayCommand(() => _undoManager.Undo(), () => !_engineEditMode && _undoManager.CanUndo);
            RedoCommand = new RelayCommand(() => _undoManager.Redo(), () => !_engineEditMode && _undoManager.CanRedo);
            SelectRectangleToolCommand = new RelayCommand(() => SelectAnnotToolByKey(AnnotationTool.Rectangle, BtnAnnotRect));
            SelectHighlightToolCommand = new RelayCommand(() => SelectAnnotToolByKey(AnnotationTool.Highlight, BtnAnnotHighlight));
            SelectArrowToolCommand = new RelayCommand(() => SelectAnnotToolByKey(AnnotationTool.Arrow, BtnAnnotArrow));
            EnterEditModeCommand = new RelayCommand(() => EngineEdit_Click(this, new RoutedEventArgs()), () => !string.IsNullOrEmpty(_currentPdfPath));

            DataContext = this;
            InitializeComponent();
            EnableDarkTitleBar();

            // A failure while filling the recent-files panel is swallowed so the window still
            // opens.
            try
            {
                RefreshRecentFilesPanel();
            }
            catch { }

            LoadNightModeSetting();
            // Session restore waits for Loaded, when the window's visual tree exists.
            Loaded += RestoreSessionOnStartup;

            _localExtractor = new LocalTextExtractor(null);
            _pdfEditService = new PdfEditService();
            _editableTextService = new EditableTextService();
            // Unsubscribed again in OnClosing.
            _editableTextService.TextEdited += OnTextEdited;
            _pdfEditService.Quality = PdfEditService.RenderQuality.High;
            _smartEdit = new LocalSmartEditService();
            _pdfExportService = new PdfExportService(_localExtractor);

            InitializeZoomDebouncing();

            EmptyState.Visibility = Visibility.Visible;
            FileInfoText.Text = "";

            // Runs off the UI thread, so every change to the status text goes through
            // Dispatcher.Invoke.
            Task.Run(async () =>
            {
                // Model path order: the configured path if AppConfig reports one, then
                // ModelDownloader.FindExistingModel if that path is empty or the file is missing.
                string? modelPath = null;
                if (AppConfig.IsLlmConfigured)
                    modelPath = AppConfig.LlmModelPath;

                if (string.IsNullOrEmpty(modelPath) || !File.Exists(modelPath))
                    modelPath = ModelDownloader.FindExistingModel();

                // With no usable file the window stays in OCR-only mode and no load is attempted.
                if (string.IsNullOrEmpty(modelPath) || !File.Exists(modelPath))
                {
                    Dispatcher.Invoke(() =>
                    {
                        AiModelStatusText.Text = "AI: OCR only";
                        AiOutputTextBox.Text = "AI model not found. OCR text extraction is still available.\n\nOpen a PDF and use the OCR feature to extract text.";
                    });
                    return;
                }

                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        AiModelStatusText.Text = "AI: loading...";
                        AiOutputTextBox.Text = "Loading AI model...";
                    });

                    // Context size and GPU layer count come from AppConfig. An exception here
                    // leaves the status at OCR only and shows the exception message.
                    await _localLlm.LoadModelAsync(modelPath, AppConfig.LlmContextSize, AppConfig.LlmGpuLayers);

                    Dispatcher.Invoke(() =>
                    {
                        AiModelStatusText.Text = "AI Ready";
                        AiOutputTextBox.Text = "AI assistant ready.\n\nWhat it can do:\n  - Summarize: Intelligent document summaries\n  - Suggest: Grammar, clarity, and style improvements\n  - Analyze: Identify document type, key entities, topics\n  - Ask AI: Answer questions about your document\n  - OCR: Extract text from scanned documents\n\nOpen a PDF and try the Quick Actions above.";
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        AiModelStatusText.Text = "AI: OCR only";
                        AiOutputTextBox.Text = "AI model could not be loaded: " + ex.Message + "\n\nOCR text extraction is still available.";
                    });
                }
            });
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Session state is saved before any service or document below is disposed.
            SaveSessionState();
            _zoomDebounceTimer?.Stop();

            if (_editableTextService != null)
                _editableTextService.TextEdited -= OnTextEdited;

            // Pending AI work is cancelled before _localLlm is disposed. The field is nulled so
            // later ?. calls skip it.
            _aiCts?.Cancel();
            _aiCts?.Dispose();
            _aiCts = null;

            _localLlm?.Dispose();
            _pdf?.Dispose();
            _doc?.Dispose();
            _pdfWebView?.Dispose();
            _inlineTextEditor?.Dispose();

            // Drops cached page bitmaps and page images so they are no longer referenced from the
            // window.
            _bitmapCache.Clear();
            _lruOrder.Clear();
            _pageImages.Clear();

            base.OnClosing(e);
        }

        /// <summary>
        /// Turns an edit reported by EditableTextService into an undo entry. Edits for a block id
        /// that is no longer in EditableBlocks are ignored.
        /// </summary>
        private void OnTextEdited(object? sender, TextEditedEventArgs e)
        {
            var block = _editableTextService.EditableBlocks.FirstOrDefault(b => b.Id == e.BlockId);
            if (block == null) return;

            // The lambda writes a given text to the block's CurrentText and to its display and
            // edit elements when present. The action gets OldText, NewText and the page index.
            var action = new TextEditAction(text =>
            {
                block.CurrentText = text;
                if (block.DisplayElement != null) block.DisplayElement.Text = text;
                if (block.EditElement != null) block.EditElement.Text = text;
            }, e.OldText, e.NewText, e.PageIndex);

            _undoManager.AddExecuted(action);
        }

        /// <summary>
        /// Places over each form field of the open PDF a control holding its value, for
        /// CollectAcroFormValues to read on save. A PDF whose form cannot be read opens without.
        /// </summary>
        private void PlaceAcroFormControls()
        {
            List<AcroFormService.AcroFormField> fields;
            try { fields = _acroFormService.ReadFields(_currentPdfPath); }
            catch (Exception ex)
            {
                PdfEditor.Services.LoggingService.LogWarning("form fields: read failed (" + ex.Message + ").");
                return;
            }

            foreach (var field in fields)
            {
                // Fields on a page with no layout rectangle get no control.
                var pageRect = GetPageRectInCanvas(field.PageIndex);
                if (pageRect.IsEmpty) continue;
                // Canvas pixels per PDF unit; for example, a page drawn 1224 wide over a base
                // width of 612 gives a scale of 2.
                double scale = pageRect.Width / _pageBaseSizes[field.PageIndex].Width;
                // A checkbox is ticked only when the stored value is exactly "Yes". A combo box
                // lists the field's options with its value selected, and every other kind becomes
                // a text box.
                FrameworkElement control = field.Kind switch
                {
                    FormDesignerService.FieldKind.Checkbox => new CheckBox { IsChecked = field.Value == "Yes" },
                    FormDesignerService.FieldKind.ComboBox => new ComboBox { ItemsSource = field.Options, SelectedItem = field.Value },
                    _ => new TextBox { Text = field.Value },
                };
                control.Width = field.Width * scale;
                control.Height = field.Height * scale;
                // PDF y runs up from the page's bottom edge.
                Canvas.SetLeft(control, pageRect.X + field.X * scale);
                // With Bottom 1000, field Y 100, height 20 and scale 2, the control's top is 1000
                // - 240 = 760.
                Canvas.SetTop(control, pageRect.Bottom - (field.Y + field.Height) * scale);
                AnnotationCanvas.Children.Add(control);
                _acroFormControls.Add((field, control));
            }
        }

        /// <summary>
        /// Rebuilds a page's text as lines, top to bottom, from the word positions of the open
        /// document. The page index is zero-based and converted to the one-based page number.
        /// </summary>
        private List<string> BuildLogicalLines(int pageIndex)
        {
            var lines = new List<string>();
            if (_doc == null) return lines;

            try
            {
                var page = _doc.GetPage(pageIndex + 1);
                var words = page.GetWords();

                // Words share a line when Top / 2.5 rounds to the same value. Tops 700.1 and 700.6
                // give 280.04 and 280.24, so both land in 280. Tops 700.1 and 701.3 land in 280
                // and 281 and split.
                var groups = words
                    .Select(w => new { w, Y = Math.Round(w.BoundingBox.Top / 2.5) })
                    .GroupBy(x => x.Y)
                    .OrderByDescending(g => g.Key);

                foreach (var lineGroup in groups)
                {
                    var lineWords = lineGroup
                        .OrderBy(x => x.w.BoundingBox.Left)
                        .Select(x => x.w.Text);
                    var lineText = string.Join(" ", lineWords).Trim();
                    if (!string.IsNullOrWhiteSpace(lineText)) lines.Add(lineText);
                }
            }
            catch { }

            return lines;
        }

        /// <summary>
        /// Can be called from any thread; calls from other threads are re-invoked on the
        /// Dispatcher. Whitespace-only text blanks the badge.
        /// </summary>
        private void SetAiUsageBadge(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => SetAiUsageBadge(text));
                return;
            }

            // Shares AiBusyText with SetAiBusy, so SetAiBusy(false) also clears whatever the badge
            // showed.
            AiBusyText.Text = string.IsNullOrWhiteSpace(text) ? "" : text;
        }

        private void SetAiUsageBadge(int used, int quota)
            => SetAiUsageBadge($"{used} / {quota}");

        private void SetAiUsageBadge(int used, int quota, DateTime? resetsAtUtc)
        {
            // The reset time is shown in local time in short time format, for example "3 / 10
            // (resets 14:30)".
            if (resetsAtUtc != null)
                SetAiUsageBadge($"{used} / {quota} (resets {resetsAtUtc.Value.ToLocalTime():t})");
            else
                SetAiUsageBadge(used, quota);
        }

        /// <summary>
        /// Shows or hides the progress indicator. Turning it on with no message shows "Working...",
        /// and turning it off clears the text.
        /// </summary>
        private void SetAiBusy(bool on, string? message = null)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => SetAiBusy(on, message));
                return;
            }

            AiProgress.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            AiBusyText.Text = on ? (string.IsNullOrWhiteSpace(message) ? "Working..." : message) : "";
        }

        /// <summary>
        /// Checks run in order: a non-empty question, a loaded model, then an existing open file.
        /// Each failure writes its own message and stops.
        /// </summary>
        private async void AiAsk_Click(object sender, RoutedEventArgs e)
        {
            var question = AiAskInput.Text.Trim();
            if (string.IsNullOrEmpty(question)) { SetAiOutput("Type a question first."); return; }

            if (!_localLlm.IsModelLoaded)
            {
                SetAiOutput("AI model is not available.\nUsing local heuristics for Summarize, Suggest, and Analyze features.");
                return;
            }

            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                SetAiOutput("Open a PDF first, then ask questions about it.");
                return;
            }

            // Cancels and disposes any earlier AI request before starting this one, which shares
            // _aiCts with OnClosing.
            _aiCts?.Cancel();
            _aiCts?.Dispose();
            _aiCts = new CancellationTokenSource();
            var ct = _aiCts.Token;
            SetAiBusy(true, "Thinking...");

            try
            {
                var bytes = await File.ReadAllBytesAsync(_currentPdfPath, ct);
                var localResult = await _localExtractor.ExtractAsync(bytes, null, ct);
                // The context is every non-blank extracted line from every page, joined with
                // newlines.
                var context = string.Join("\n",
                    localResult.Pages.SelectMany(p => p.Lines).Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));

                if (string.IsNullOrWhiteSpace(context))
                {
                    SetAiOutput("Could not extract text from the document.");
                    return;
                }

                var answer = await _localLlm.AskAboutDocumentAsync(context, question, ct);
                SetAiOutput($"Q: {question}\n\nA: {answer}");
                // The input box is cleared only after a successful answer, so a failed question
                // can be sent again.
                AiAskInput.Clear();
            }
            catch (TaskCanceledException) { /* canceled */ }
            catch (Exception ex)
            {
                SetAiOutput("Error: " + ex.Message);
            }
            finally
            {
                SetAiBusy(false);
            }
        }

        /// <summary>
        /// Writes a text report: one bullet per suggestion, plus the corrected text when it differs
        /// from the original. Cancellation comes through the caller's token and is reported like
        /// any other exception.
        /// </summary>
        private async Task GetSmartSuggestionsAsync(string selectedText, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(selectedText))
            {
                SetAiOutput("Select some text first to get AI suggestions.");
                return;
            }

            SetAiBusy(true, "Checking text...");

            try
            {
                var suggestions = await _smartEdit.GetSuggestionsAsync(selectedText, ct);

                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Text Analysis:");
                sb.AppendLine();

                foreach (var suggestion in suggestions.Suggestions)
                {
                    sb.AppendLine($"  - {suggestion}");
                }

                if (suggestions.CorrectedText != suggestions.OriginalText)
                {
                    sb.AppendLine();
                    sb.AppendLine("Corrected Text:");
                    sb.AppendLine(suggestions.CorrectedText);
                }

                SetAiOutput(sb.ToString());
            }
            catch (Exception ex)
            {
                SetAiOutput("Suggestion error: " + ex.Message);
            }
            finally
            {
                SetAiBusy(false);
            }
        }

        /// <summary>
        /// Returns the first existing folder that holds web/viewer.html or viewer.html directly. It
        /// checks six locations under the application base directory, then the same six under the
        /// folder three levels up. Returns null when none match.
        /// </summary>
        private string? ResolvePdfJsRoot()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;

            var candidates = new[]
            {
                System.IO.Path.Combine(baseDir, "pdfjs", "build", "generic"),
                System.IO.Path.Combine(baseDir, "Assets", "pdfjs", "build", "generic"),
                System.IO.Path.Combine(baseDir, "assets", "pdfjs", "build", "generic"),
                System.IO.Path.Combine(baseDir, "pdfjs"),
                System.IO.Path.Combine(baseDir, "Assets", "pdfjs"),
                System.IO.Path.Combine(baseDir, "assets", "pdfjs"),
            };

            foreach (var c in candidates)
            {
                if (Directory.Exists(c))
                {
                    var viewer = System.IO.Path.Combine(c, "web", "viewer.html");
                    var viewerRoot = System.IO.Path.Combine(c, "viewer.html");
                    if (File.Exists(viewer) || File.Exists(viewerRoot))
                        return c;
                }
            }

            // Three levels up from a bin/Debug/<framework> output folder is the project folder.
            var projectDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, "..", "..", ".."));
            var devCandidates = new[]
            {
                System.IO.Path.Combine(projectDir, "pdfjs", "build", "generic"),
                System.IO.Path.Combine(projectDir, "Assets", "pdfjs", "build", "generic"),
                System.IO.Path.Combine(projectDir, "assets", "pdfjs", "build", "generic"),
                System.IO.Path.Combine(projectDir, "pdfjs"),
                System.IO.Path.Combine(projectDir, "Assets", "pdfjs"),
                System.IO.Path.Combine(projectDir, "assets", "pdfjs"),
            };

            foreach (var c in devCandidates)
            {
                if (Directory.Exists(c))
                {
                    var viewer = System.IO.Path.Combine(c, "web", "viewer.html");
                    var viewerRoot = System.IO.Path.Combine(c, "viewer.html");
                    if (File.Exists(viewer) || File.Exists(viewerRoot))
                        return c;
                }
            }

            return null;
        }

        private double CurrentZoom => _zoom;

        /// <summary>
        /// One bucket per 0.1 of effective scale. Zoom 1.25 at DPI scale 1.5 gives 18.75, which
        /// becomes 19. Math.Round rounds halves to even, so 1.25 at DPI 1.0 gives 12.5, which
        /// becomes 12.
        /// </summary>
        private static int ZoomBucket(double z, double dpiScale = 1.0)
            => (int)Math.Round(z * dpiScale * 10.0);

        private static byte[] ExtractSinglePagePdfBytes(string sourcePdfPath, int zeroBasedPageIndex)
        {
            // Import mode is the open mode from which PdfSharpCore lets pages be added to another
            // document.
            using var sourceDoc = PdfSharpCore.Pdf.IO.PdfReader.Open(sourcePdfPath, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);

            // An out-of-range index is clamped, so index 7 in a 5-page file takes page 4. With
            // zero pages the range 0 to -1 makes Math.Clamp throw.
            zeroBasedPageIndex = Math.Clamp(zeroBasedPageIndex, 0, sourceDoc.PageCount - 1);

            using var outDoc = new PdfSharpCore.Pdf.PdfDocument();
            var page = sourceDoc.Pages[zeroBasedPageIndex];
            outDoc.AddPage(page);

            using var ms = new MemoryStream();
            outDoc.Save(ms, closeStream: false);
            return ms.ToArray();
        }

        /// <summary>
        /// Returns true at once when an OCR result is already cached for this file. Otherwise it
        /// reads the whole file and runs ReadPdfAsync with "en". It returns false when no file is
        /// open or the call yields null.
        /// </summary>
        private async Task<bool> EnsureAzureReadForCurrentPdfAsync()
        {
            if (_localOcrResultForFile != null) return true;
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath)) return false;

            var bytes = await File.ReadAllBytesAsync(_currentPdfPath);

            var result = await _localExtractor.ReadPdfAsync(bytes, "en");

            _localOcrResultForFile = result;
            return _localOcrResultForFile != null;
        }

        /// <summary>
        /// Call when another document is opened, so the next word lookup tries the text layer again
        /// and OCR runs afresh.
        /// </summary>
        private void ResetAiCachesForNewDoc()
        {
            _localOcrResultForFile = null;
            _preferAiOcrThisFile = false;
        }

        /// <summary>
        /// Returns a page's word boxes in coordinates normalized to 0–1 of page width and height,
        /// with the origin at the top left. Out-of-range pages and a missing document give an empty
        /// list that is not cached.
        /// </summary>
        private async Task<List<WordBox>> GetOrLoadWordBoxesAsync(int pageIndex)
        {
            var result = new List<WordBox>();

            if (_doc == null) return result;
            if (pageIndex < 0 || pageIndex >= _doc.NumberOfPages) return result;

            // A page-count change replaces the whole cache, dropping every page's words.
            if (_wordCache == null || _wordCache.Length != _doc.NumberOfPages)
                _wordCache = new List<WordBox>[_doc.NumberOfPages];

            if (_wordCache[pageIndex] != null)
                return _wordCache[pageIndex]!;

            var words = new List<WordBox>();

            if (!_preferAiOcrThisFile)
            {
                try
                {
                    var page = _doc.GetPage(pageIndex + 1);

                    // These early returns skip the cache store, so the page is tried again on the
                    // next call.
                    if (pageIndex >= _pageBaseSizes.Count) return words;
                    var baseW = _pageBaseSizes[pageIndex].Width;
                    var baseH = _pageBaseSizes[pageIndex].Height;
                    if (baseW <= 0 || baseH <= 0) return words;

                    foreach (var w in page.GetWords())
                    {
                        var r = w.BoundingBox;
                        // Flips PDF y to top-down. On a 612 × 792 page, a word at Left 72, Top
                        // 720, 100 wide and 12 high becomes (0.1176, 0.0909, 0.1634, 0.0152).
                        // Width and height never go below 1e-4.
                        var norm = new WpfRect(
                            r.Left / baseW,
                            (baseH - r.Top) / baseH,
                            Math.Max(1e-4, r.Width / baseW),
                            Math.Max(1e-4, r.Height / baseH)
                        );

                        words.Add(new WordBox { Text = w.Text, PageIndex = pageIndex, NormalizedRect = norm });
                    }
                }
                catch { }
            }

            // Also reached when the text layer threw or held no words.
            if (words.Count == 0)
            {
                EnsureOcrReady();

                if (await EnsureAzureReadForCurrentPdfAsync())
                {
                    var azureResult = _localOcrResultForFile;

                    if (azureResult != null && pageIndex >= 0 && pageIndex < azureResult.Pages.Count)
                    {
                        var azurePage = azureResult.Pages[pageIndex];
                        var azureW = azurePage.Width;
                        var azureH = azurePage.Height;

                        // This return also skips the cache store.
                        if (azureW <= 0 || azureH <= 0) return words;

                        // Word boxes are used when present. Only otherwise are whole OCR lines
                        // used, and then one entry may hold a full line of text.
                        if (azurePage.Words != null && azurePage.Words.Count > 0)
                        {
                            foreach (var w in azurePage.Words)
                            {
                                var (minX, minY, maxX, maxY, ok) = TryGetAxisAlignedBox(w);
                                if (!ok) continue;

                                // OCR boxes are divided by the OCR page size with no y flip,
                                // unlike the text-layer path.
                                var norm = new WpfRect(minX / azureW, minY / azureH, Math.Max(1e-4, (maxX - minX) / azureW), Math.Max(1e-4, (maxY - minY) / azureH));
                                var text = (w.Content ?? "").Trim();
                                if (!string.IsNullOrWhiteSpace(text))
                                    words.Add(new WordBox { Text = text, PageIndex = pageIndex, NormalizedRect = norm });
                            }
                        }
                        else if (azurePage.Lines != null && azurePage.Lines.Count > 0)
                        {
                            foreach (var ln in azurePage.Lines)
                            {
                                var (minX, minY, maxX, maxY, ok) = TryGetAxisAlignedBox(ln);
                                if (!ok) continue;

                                var norm = new WpfRect(minX / azureW, minY / azureH, Math.Max(1e-4, (maxX - minX) / azureW), Math.Max(1e-4, (maxY - minY) / azureH));
                                var text = (ln.Content ?? "").Trim();
                                if (!string.IsNullOrWhiteSpace(text))
                                    words.Add(new WordBox { Text = text, PageIndex = pageIndex, NormalizedRect = norm });
                            }
                        }
                    }
                }
            }

            // An empty list is cached too, so a page with no text is not scanned or OCR'd again
            // until the cache is replaced.
            _wordCache[pageIndex] = words;
            return words;
        }
    }
}
