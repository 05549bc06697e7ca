/*
 * Runs one chosen operation over many PDF files at once and collects a per-file outcome for each.
 * ProcessAsync, or ProcessDirectoryAsync after listing the files, hands files to
 * Parallel.ForEachAsync, and each worker calls ProcessSingleFileAsync. That method builds an
 * output path from the options and operation, then hands the file to an injected service or a
 * local helper. It turns any exception into a failed FileResult, so one bad file does not stop the
 * batch. A counter shared by all workers feeds the ProgressChanged event, which can be raised from
 * several threads at once, and merging bypasses this path and goes through MergeAsync.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using PdfEditor.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.AI;

/// <summary>
/// Service for batch processing multiple PDF files with various operations
/// </summary>
public class BatchProcessingService
{
    /// <summary>
    /// The services that do the actual PDF work; each is set once in the constructor and then
    /// shared by every parallel worker.
    /// </summary>
    private readonly PdfEditService _editService;
    private readonly PdfExportService _exportService;
    private readonly RedactionService _redactionService;
    private readonly AccessibilityCheckerService _accessibilityService;
    private readonly PdfCompareService _compareService;

    /// <summary>
    /// Event fired when progress changes
    /// </summary>
    public event EventHandler<BatchProgressEventArgs>? ProgressChanged;

    /// <summary>
    /// Maximum number of parallel operations. Default is the processor count.
    /// </summary>
    public int MaxParallelism { get; set; } = Environment.ProcessorCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchProcessingService"/> class.
    /// </summary>
    public BatchProcessingService(
        PdfEditService? editService = null,
        PdfExportService? exportService = null,
        RedactionService? redactionService = null,
        AccessibilityCheckerService? accessibilityService = null,
        PdfCompareService? compareService = null)
    {
        // A missing dependency is replaced by a new instance; the export, redaction, accessibility
        // and compare services are each built with a null constructor argument.
        _editService = editService ?? new PdfEditService();
        _exportService = exportService ?? new PdfExportService(null);
        _redactionService = redactionService ?? new RedactionService(null);
        _accessibilityService = accessibilityService ?? new AccessibilityCheckerService(null);
        _compareService = compareService ?? new PdfCompareService(null);
    }

    /// <summary>
    /// Process multiple files with the specified operation
    /// </summary>
    /// <param name="inputPaths">List of PDF file paths to process</param>
    /// <param name="operation">The operation to perform</param>
    /// <param name="options">Additional options for the operation</param>
    /// <param name="ct">Cancellation token</param>
    public async Task<BatchResult> ProcessAsync(
        IEnumerable<string> inputPaths,
        BatchOperation operation,
        BatchOptions options,
        CancellationToken ct = default)
    {
        // The input is read into a list once, so TotalFiles and the progress percentages match the
        // items iterated and a lazy sequence is not enumerated twice.
        var inputList = inputPaths.ToList();
        var result = new BatchResult
        {
            Operation = operation,
            StartedAt = DateTime.Now,
            TotalFiles = inputList.Count
        };

        // Shared by all workers and changed only through Interlocked.Increment, so each finished
        // file receives its own count from 1 up to the total.
        var processedCount = 0;
        // ConcurrentBag lets parallel workers add without locking; its enumeration order is not
        // the input order.
        var results = new ConcurrentBag<FileResult>();

        try
        {
            // The token stops new files from being scheduled; an exception thrown while processing
            // a file is caught inside ProcessSingleFileAsync, so a failing file does not end the
            // loop.
            await Parallel.ForEachAsync(
                inputList,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = MaxParallelism,
                    CancellationToken = ct
                },
                async (inputPath, token) =>
                {
                    var fileResult = await ProcessSingleFileAsync(inputPath, operation, options, token);
                    results.Add(fileResult);

                    // Example with 4 files: the third worker to finish gets count 3 and reports
                    // PercentComplete 75, whichever file it handled.
                    var count = Interlocked.Increment(ref processedCount);
                    // Raised on the worker thread that finished the file, so subscribers may be
                    // called concurrently and must marshal to a UI thread themselves.
                    OnProgressChanged(new BatchProgressEventArgs
                    {
                        CurrentFile = inputPath,
                        ProcessedCount = count,
                        TotalCount = inputList.Count,
                        PercentComplete = (count / (double)inputList.Count) * 100,
                        LastResult = fileResult
                    });
                });
        }
        catch (OperationCanceledException)
        {
            // Cancellation is recorded rather than rethrown, and results from files that finished
            // earlier are still returned.
            result.WasCancelled = true;
        }

        // When the batch was cancelled, SuccessCount plus FailureCount can be lower than
        // TotalFiles.
        result.CompletedAt = DateTime.Now;
        result.FileResults = results.ToList();
        result.SuccessCount = results.Count(r => r.Success);
        result.FailureCount = results.Count(r => !r.Success);

        return result;
    }

    /// <summary>
    /// Process all PDF files in a directory
    /// </summary>
    public async Task<BatchResult> ProcessDirectoryAsync(
        string directoryPath,
        BatchOperation operation,
        BatchOptions options,
        bool recursive = false,
        CancellationToken ct = default)
    {
        // With recursive set, subfolders are searched as well as the top folder.
        var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        var files = Directory.GetFiles(directoryPath, "*.pdf", searchOption);
        return await ProcessAsync(files, operation, options, ct);
    }

    /// <summary>
    /// Process a single file with the specified operation
    /// </summary>
    private async Task<FileResult> ProcessSingleFileAsync(
        string inputPath,
        BatchOperation operation,
        BatchOptions options,
        CancellationToken ct)
    {
        // Each file gets its own start and end time, independent of the batch timestamps.
        var result = new FileResult
        {
            InputPath = inputPath,
            FileName = Path.GetFileName(inputPath),
            StartedAt = DateTime.Now
        };

        try
        {
            // The path is computed before dispatch; Split, and CheckAccessibility when reports are
            // on, later replace OutputPath with the location they actually wrote.
            var outputPath = GenerateOutputPath(inputPath, operation, options);
            result.OutputPath = outputPath;

            switch (operation)
            {
                case BatchOperation.AddWatermark:
                    // WatermarkText falls back to "CONFIDENTIAL". The token given to Task.Run only
                    // prevents the work from starting if it is already cancelled and does not
                    // interrupt the synchronous call once it runs.
                    await Task.Run(() => _editService.AddWatermark(
                        inputPath, outputPath,
                        options.WatermarkText ?? "CONFIDENTIAL",
                        options.WatermarkOpacity,
                        options.WatermarkRotation), ct);
                    break;

                case BatchOperation.Merge:
                    // The catch below turns this into a failed FileResult carrying this message,
                    // so a batch started with Merge reports every file as failed.
                    throw new InvalidOperationException("Use MergeAsync for merge operations");

                case BatchOperation.Split:
                    await Task.Run(() =>
                    {
                        // Pages go to a folder beside the computed output path, named after the
                        // input; for example, input report.pdf with output folder out gives
                        // out/report_pages.
                        var outputDir = Path.Combine(
                            Path.GetDirectoryName(outputPath) ?? "",
                            Path.GetFileNameWithoutExtension(inputPath) + "_pages");
                        _editService.SplitPdf(inputPath, outputDir, "page");
                        result.OutputPath = outputDir;
                    }, ct);
                    break;

                case BatchOperation.ConvertToWord:
                    // Word and HTML exports honour IncludeImages, while the text export below
                    // always passes true.
                    await _exportService.ExportAsync(inputPath, outputPath, ExportFormat.Docx,
                        options.IncludeImages, null);
                    break;

                case BatchOperation.ConvertToHtml:
                    await _exportService.ExportAsync(inputPath, outputPath, ExportFormat.Html,
                        options.IncludeImages, null);
                    break;

                case BatchOperation.ConvertToText:
                    await _exportService.ExportAsync(inputPath, outputPath, ExportFormat.Text, true, null);
                    break;

                case BatchOperation.Redact:
                    await ProcessRedactionAsync(inputPath, outputPath, options, ct);
                    break;

                case BatchOperation.CheckAccessibility:
                    // The report is stored on the result even when no HTML file is written.
                    var report = await _accessibilityService.CheckAccessibilityAsync(
                        inputPath, options.AccessibilityStandard, ct);
                    result.AccessibilityReport = report;

                    if (options.GenerateReports)
                    {
                        // For example, out/doc_processed.html becomes
                        // out/doc_processed.accessibility.html.
                        var reportPath = Path.ChangeExtension(outputPath, ".accessibility.html");
                        var html = _accessibilityService.GenerateHtmlReport(report);
                        await File.WriteAllTextAsync(reportPath, html, ct);
                        result.OutputPath = reportPath;
                    }
                    break;

                case BatchOperation.RotatePages:
                    await Task.Run(() =>
                    {
                        // Pages are rotated one call at a time. The first pass reads the input,
                        // and later passes read the previous output. Each pass writes to the temp
                        // file, which then overwrites outputPath. The loop condition reopens the
                        // input through PdfPig to get the page count.
                        var tempPath = outputPath + ".tmp";
                        for (int i = 0; i < GetPageCount(inputPath); i++)
                        {
                            _editService.RotatePage(i == 0 ? inputPath : outputPath, tempPath, i, options.RotationDegrees);
                            File.Move(tempPath, outputPath, true);
                        }
                    }, ct);
                    break;

                case BatchOperation.Compress:
                    await Task.Run(() =>
                    {
                        // Pages are copied from a document opened in Import mode into a new
                        // document, with annotations shallow-copied, and the result is saved to
                        // the output path.
                        using var document = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import);
                        using var newDoc = new PdfSharpCore.Pdf.PdfDocument();
                        foreach (var page in document.Pages)
                        {
                            newDoc.AddPage(page, PdfSharpCore.Pdf.AnnotationCopyingType.ShallowCopy);
                        }
                        newDoc.Save(outputPath);
                    }, ct);
                    break;

                case BatchOperation.ExtractImages:
                    await ExtractImagesAsync(inputPath, outputPath, ct);
                    break;

                case BatchOperation.ExtractText:
                    await ExtractTextAsync(inputPath, outputPath, ct);
                    break;

                case BatchOperation.AddPageNumbers:
                    await AddPageNumbersAsync(inputPath, outputPath, options, ct);
                    break;

                default:
                    throw new NotSupportedException($"Operation {operation} is not supported");
            }

            // Reached only when the chosen branch returned without throwing.
            result.Success = true;
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation that happens inside this file's work, is kept
            // only as its message.
            result.Success = false;
            result.Error = ex.Message;
        }

        result.CompletedAt = DateTime.Now;
        return result;
    }

    /// <summary>
    /// Merge multiple PDF files into one
    /// </summary>
    public async Task<FileResult> MergeAsync(
        IEnumerable<string> inputPaths,
        string outputPath,
        CancellationToken ct = default)
    {
        // The input label joins the file names, for example "a.pdf; b.pdf"; inputPaths is
        // enumerated here and again by MergePdfs.
        var result = new FileResult
        {
            InputPath = string.Join("; ", inputPaths.Select(Path.GetFileName)),
            OutputPath = outputPath,
            StartedAt = DateTime.Now
        };

        try
        {
            // Errors are returned in the result instead of being thrown to the caller.
            await Task.Run(() => _editService.MergePdfs(inputPaths, outputPath), ct);
            result.Success = true;
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.Error = ex.Message;
        }

        result.CompletedAt = DateTime.Now;
        return result;
    }

    /// <summary>
    /// Reads the whole file into memory and searches it for the chosen patterns. Email, phone and
    /// social security patterns are used only when RedactionPatterns is null; an empty list is
    /// passed through unchanged. When nothing matches, the input is copied unchanged, so a
    /// successful run always leaves a file at outputPath.
    /// </summary>
    private async Task ProcessRedactionAsync(
        string inputPath,
        string outputPath,
        BatchOptions options,
        CancellationToken ct)
    {
        var pdfBytes = await File.ReadAllBytesAsync(inputPath, ct);

        var patterns = options.RedactionPatterns ?? [
            RedactionPattern.Email,
            RedactionPattern.PhoneNumber,
            RedactionPattern.SocialSecurityNumber
        ];

        var matches = await _redactionService.FindPatternsAsync(pdfBytes, patterns, ct);

        if (matches.Any())
        {
            var areas = _redactionService.ConvertMatchesToAreas(matches);
            var redactedPdf = _redactionService.ApplyRedactions(
                pdfBytes, areas, options.RedactionStyle);
            await File.WriteAllBytesAsync(outputPath, redactedPdf, ct);
        }
        else
        {
            File.Copy(inputPath, outputPath, true);
        }
    }

    /// <summary>
    /// Writes images into a folder named after the input plus "_images" in the output path's
    /// directory; outputPath itself is not written. Images that TryGetPng cannot convert are
    /// skipped. imageCount runs across the whole document, so names such as page2_image3.png stay
    /// unique.
    /// </summary>
    private async Task ExtractImagesAsync(string inputPath, string outputPath, CancellationToken ct)
    {
        var outputDir = Path.Combine(
            Path.GetDirectoryName(outputPath) ?? "",
            Path.GetFileNameWithoutExtension(inputPath) + "_images");
        Directory.CreateDirectory(outputDir);

        var pdfBytes = await File.ReadAllBytesAsync(inputPath, ct);
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdfBytes);

        var imageCount = 0;
        foreach (var page in document.GetPages())
        {
            // Cancellation is checked once per page, not per image.
            ct.ThrowIfCancellationRequested();

            foreach (var image in page.GetImages())
            {
                if (image.TryGetPng(out var pngBytes))
                {
                    var filename = Path.Combine(outputDir, $"page{page.Number}_image{++imageCount}.png");
                    await File.WriteAllBytesAsync(filename, pngBytes, ct);
                }
            }
        }
    }

    /// <summary>
    /// The output extension is swapped for .txt, so doc_processed.pdf becomes doc_processed.txt.
    /// Each page gets a header line followed by its words joined with single spaces, so the
    /// original line breaks are not kept, and then a blank line.
    /// </summary>
    private async Task ExtractTextAsync(string inputPath, string outputPath, CancellationToken ct)
    {
        var pdfBytes = await File.ReadAllBytesAsync(inputPath, ct);
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdfBytes);

        var textOutput = Path.ChangeExtension(outputPath, ".txt");
        using var writer = new StreamWriter(textOutput);

        foreach (var page in document.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync($"--- Page {page.Number} ---");
            var text = string.Join(" ", page.GetWords().Select(w => w.Text));
            await writer.WriteLineAsync(text);
            await writer.WriteLineAsync();
        }
    }

    /// <summary>
    /// Opens the file for modification, draws a label on every page, and saves the result to
    /// outputPath rather than over the input. The format receives the 1-based page number as {0}
    /// and the page count as {1}; page 3 of 10 gives "Page 3 of 10" by default.
    /// </summary>
    private async Task AddPageNumbersAsync(
        string inputPath,
        string outputPath,
        BatchOptions options,
        CancellationToken ct)
    {
        await Task.Run(() =>
        {
            using var document = PdfReader.Open(inputPath, PdfDocumentOpenMode.Modify);
            var font = new XFont("Arial", 10);
            var format = options.PageNumberFormat ?? "Page {0} of {1}";

            for (int i = 0; i < document.PageCount; i++)
            {
                ct.ThrowIfCancellationRequested();

                var page = document.Pages[i];
                using var gfx = XGraphics.FromPdfPage(page);

                var text = string.Format(format, i + 1, document.PageCount);
                var size = gfx.MeasureString(text, font);

                // Labels sit 40 points from a side edge and 30 points from the top or bottom.
                // Centred x is half the leftover width; for example, a 612-point page with
                // 60-point text gives x = 276. Any position not listed, including the default, is
                // placed at the bottom centre.
                double x, y;
                switch (options.PageNumberPosition)
                {
                    case PageNumberPosition.TopLeft:
                        x = 40; y = 30;
                        break;
                    case PageNumberPosition.TopCenter:
                        x = (page.Width.Point - size.Width) / 2; y = 30;
                        break;
                    case PageNumberPosition.TopRight:
                        x = page.Width.Point - size.Width - 40; y = 30;
                        break;
                    case PageNumberPosition.BottomLeft:
                        x = 40; y = page.Height.Point - 30;
                        break;
                    case PageNumberPosition.BottomRight:
                        x = page.Width.Point - size.Width - 40;
                        y = page.Height.Point - 30;
                        break;
                    default:
                        x = (page.Width.Point - size.Width) / 2;
                        y = page.Height.Point - 30;
                        break;
                }

                gfx.DrawString(text, font, XBrushes.Black, x, y);
            }

            document.Save(outputPath);
        }, ct);
    }

    /// <summary>
    /// OutputSuffix, when set, applies to every operation; with no options, C:\in\report.pdf
    /// converted to Word becomes C:\in\report_processed.docx.
    /// </summary>
    private string GenerateOutputPath(string inputPath, BatchOperation operation, BatchOptions options)
    {
        var outputDir = options.OutputDirectory ?? Path.GetDirectoryName(inputPath) ?? "";
        var baseName = Path.GetFileNameWithoutExtension(inputPath);
        var extension = GetOutputExtension(operation);
        var suffix = options.OutputSuffix ?? GetDefaultSuffix(operation);

        return Path.Combine(outputDir, baseName + suffix + extension);
    }

    /// <summary>
    /// The accessibility ".html" extension is later turned into ".accessibility.html" when a report
    /// is written.
    /// </summary>
    private string GetOutputExtension(BatchOperation operation)
    {
        return operation switch
        {
            BatchOperation.ConvertToWord => ".docx",
            BatchOperation.ConvertToHtml => ".html",
            BatchOperation.ConvertToText => ".txt",
            BatchOperation.CheckAccessibility => ".html",
            _ => ".pdf"
        };
    }

    private string GetDefaultSuffix(BatchOperation operation)
    {
        return operation switch
        {
            BatchOperation.AddWatermark => "_watermarked",
            BatchOperation.Redact => "_redacted",
            BatchOperation.Compress => "_compressed",
            BatchOperation.RotatePages => "_rotated",
            BatchOperation.AddPageNumbers => "_numbered",
            _ => "_processed"
        };
    }

    /// <summary>
    /// Opens the file separately through PdfPig, only to read its page count.
    /// </summary>
    private int GetPageCount(string pdfPath)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdfPath);
        return document.NumberOfPages;
    }

    /// <summary>
    /// Virtual so a subclass can intercept progress. Handlers run synchronously on the calling
    /// worker thread, and the call does nothing when no one has subscribed.
    /// </summary>
    protected virtual void OnProgressChanged(BatchProgressEventArgs e)
    {
        ProgressChanged?.Invoke(this, e);
    }
}
