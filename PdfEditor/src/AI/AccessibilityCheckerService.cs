/*
 * Runs a fixed sequence of heuristic accessibility checks over a PDF opened with PdfPig and turns
 * their results into a scored report, which GenerateHtmlReport can then render as a standalone
 * HTML page. Each private check takes the open document, the raw bytes and the cancellation token,
 * and returns its own list of issues; the checks do their work synchronously and wrap the list in
 * a completed Task. The byte overload of CheckAccessibilityAsync owns the document's lifetime,
 * runs every check in list order against it, appends all issues to one report, and then derives
 * the pass count, percentage score and compliance flag from those issues. The path overload only
 * loads the file and delegates.
 */
using System.IO;
using System.Net;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace PdfEditor.AI;

/// <summary>
/// Service for checking PDF documents against accessibility standards.
/// Implements PDF/UA (ISO 14289) and WCAG 2.1 checking.
/// </summary>
public class AccessibilityCheckerService
{
    private readonly LocalTextExtractor _textExtractor;

    /// <summary>
    /// A null extractor is replaced with a freshly constructed LocalTextExtractor, so the field is
    /// never null after construction.
    /// </summary>
    public AccessibilityCheckerService(LocalTextExtractor? textExtractor = null)
    {
        _textExtractor = textExtractor ?? new LocalTextExtractor();
    }

    /// <summary>
    /// Runs a comprehensive accessibility check on a PDF document
    /// </summary>
    public async Task<AccessibilityReport> CheckAccessibilityAsync(
        string pdfPath,
        AccessibilityStandard standard = AccessibilityStandard.WCAG21_AA,
        CancellationToken ct = default)
    {
        // The whole file is read into memory and only the file name, not the full path, becomes
        // the report's document name. An exception from the read, including cancellation,
        // propagates to the caller, because it happens outside the byte overload's try block.
        var bytes = await File.ReadAllBytesAsync(pdfPath, ct);
        return await CheckAccessibilityAsync(bytes, Path.GetFileName(pdfPath), standard, ct);
    }

    /// <summary>
    /// Runs a comprehensive accessibility check on a PDF document from bytes
    /// </summary>
    public async Task<AccessibilityReport> CheckAccessibilityAsync(
        byte[] pdfBytes,
        string documentName = "",
        AccessibilityStandard standard = AccessibilityStandard.WCAG21_AA,
        CancellationToken ct = default)
    {
        // CheckedAt uses local time; the HTML report later prints it to the minute.
        var report = new AccessibilityReport
        {
            DocumentName = documentName,
            Standard = standard,
            CheckedAt = DateTime.Now
        };

        // Any exception from opening or checking, including an OperationCanceledException raised
        // by the token checks, is caught here and stored as the report's Error message, so this
        // overload returns a partially filled report instead of throwing.
        try
        {
            // The document is disposed when the try block ends, which is only after every check
            // has finished using it.
            using var document = PdfDocument.Open(pdfBytes);

            // Run all checks
            var checks = new List<Func<PdfDocument, byte[], CancellationToken, Task<List<AccessibilityIssue>>>>
            {
                CheckDocumentTitleAsync,
                CheckLanguageAsync,
                CheckReadingOrderAsync,
                CheckImagesForAltTextAsync,
                CheckColorContrastAsync,
                CheckFontSizeAsync,
                CheckHeadingStructureAsync,
                CheckLinksAsync,
                CheckTablesAsync,
                CheckBookmarksAsync,
                CheckTextSelectabilityAsync,
                CheckSecurityAsync
            };

            // Checks run one after another in list order, and cancellation is tested before each
            // one as well as inside the per-page loops of the checks that walk pages.
            foreach (var checkFunc in checks)
            {
                ct.ThrowIfCancellationRequested();
                var issues = await checkFunc(document, pdfBytes, ct);
                report.Issues.AddRange(issues);
            }

            report.TotalChecks = checks.Count;
            // A check counts as failed when at least one issue carries its CheckName, and each
            // check uses a single CheckName for every issue it emits, so distinct names equal
            // failed checks. For example, issues named Document Language, Color Contrast and Font
            // Size give 12 - 3 = 9 passed and a score of 9 / 12 * 100 = 75.
            report.PassedChecks = checks.Count - report.Issues.Select(i => i.CheckName).Distinct().Count();
            report.Score = report.TotalChecks > 0
                ? (double)report.PassedChecks / report.TotalChecks * 100
                : 0;
            // Compliance depends only on severity: any Critical or Major issue clears it, while
            // Warning, Minor and Info issues do not, and an empty issue list counts as compliant.
            // Among these checks only the title check emits Major and only the text-layer check
            // emits Critical.
            report.IsCompliant = report.Issues.All(i => i.Severity != IssueSeverity.Critical && i.Severity != IssueSeverity.Major);
        }
        catch (Exception ex)
        {
            report.Error = ex.Message;
        }

        return report;
    }

    private Task<List<AccessibilityIssue>> CheckDocumentTitleAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();
        // A null Information object and a null, empty or whitespace-only title all produce the
        // Major issue.
        if (string.IsNullOrWhiteSpace(doc.Information?.Title))
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Document Title",
                Code = "WCAG-2.4.2",
                Severity = IssueSeverity.Major,
                Description = "Document does not have a title set in metadata",
                Recommendation = "Set a descriptive title in the PDF document properties. This helps users identify the document and improves navigation.",
                WcagCriteria = "2.4.2 Page Titled (Level A)"
            });
        }
        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckLanguageAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        // The language is never read, so this warning is always added and this check never counts
        // as passed. Together with the colour-contrast check, which also always reports, this caps
        // PassedChecks at 10 of 12, a top score of about 83.3.
        var issues = new List<AccessibilityIssue>();
        // PdfPig doesn't expose language directly
        issues.Add(new AccessibilityIssue
        {
            CheckName = "Document Language",
            Code = "WCAG-3.1.1",
            Severity = IssueSeverity.Warning,
            Description = "Unable to verify document language setting. Ensure the primary language is specified.",
            Recommendation = "Set the document language in PDF properties. This enables screen readers to use correct pronunciation.",
            WcagCriteria = "3.1.1 Language of Page (Level A)"
        });
        return Task.FromResult(issues);
    }

    /// <summary>
    /// Flags the first page whose line-start positions fall in large numbers on both the left and
    /// right halves of the page, then stops.
    /// </summary>
    private Task<List<AccessibilityIssue>> CheckReadingOrderAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            var words = page.GetWords().ToList();

            // Pages with fewer than two words cannot show a column layout and are skipped.
            if (words.Count < 2) continue;

            // Check if text appears to be in proper top-to-bottom, left-to-right order
            var xPositions = words.GroupBy(w => Math.Round(w.BoundingBox.Bottom / 5) * 5)
                .SelectMany(row =>
                {
                    // Words are bucketed into rows by rounding their bottom edge to the nearest
                    // multiple of 5, so a bottom of 702.4 gives 140.48, rounds to 140 and lands in
                    // row 700. Within a row, the words are sorted left to right before the gaps
                    // between them are measured.
                    var ordered = row.OrderBy(w => w.BoundingBox.Left).ToList();
                    // A word starts a new segment when it is the first in its row or when its gap
                    // from the previous word's right edge exceeds the larger of its first letter's
                    // point size and its box height. For example, a 10pt word 30 units after its
                    // neighbour starts a segment, and only segment starts are kept as x positions.
                    return ordered
                        .Where((w, i) => i == 0 || w.BoundingBox.Left - ordered[i - 1].BoundingBox.Right > Math.Max(w.Letters[0].PointSize, w.BoundingBox.Height))
                        .Select(w => w.BoundingBox.Left);
                })
                .OrderBy(x => x).ToList();

            // More than 10 segment starts are needed before the two halves are compared.
            if (xPositions.Count > 10)
            {
                var pageWidth = page.Width;
                // The halves are split at page.Width / 2, so on a 612-wide page a start at x = 306
                // counts toward the right column.
                var leftColumn = xPositions.Count(x => x < pageWidth / 2);
                var rightColumn = xPositions.Count(x => x >= pageWidth / 2);

                // A page is flagged only if both halves have more than 5 line starts,
                // which takes more than 10 in total. Once the first page is flagged, the remaining
                // pages are skipped.
                if (leftColumn > 5 && rightColumn > 5)
                {
                    issues.Add(new AccessibilityIssue
                    {
                        CheckName = "Reading Order",
                        Code = "WCAG-1.3.2",
                        Severity = IssueSeverity.Warning,
                        PageNumber = page.Number,
                        Description = $"Page {page.Number} may have multi-column layout. Verify reading order is correct.",
                        Recommendation = "Ensure the document structure tags define the correct reading order for multi-column content.",
                        WcagCriteria = "1.3.2 Meaningful Sequence (Level A)"
                    });
                    break; // Only report once
                }
            }
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckImagesForAltTextAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        // One warning is added for each page that contains any image, with that page's image count
        // in the description.
        var issues = new List<AccessibilityIssue>();
        int totalImages = 0;

        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            // Only the image count is used; alt text itself is not inspected.
            var images = page.GetImages().ToList();
            totalImages += images.Count;

            if (images.Any())
            {
                issues.Add(new AccessibilityIssue
                {
                    CheckName = "Image Alt Text",
                    Code = "WCAG-1.1.1",
                    Severity = IssueSeverity.Warning,
                    PageNumber = page.Number,
                    Description = $"Page {page.Number} contains {images.Count} image(s). Verify all images have appropriate alt text.",
                    Recommendation = "Add descriptive alt text to all meaningful images. Use empty alt text for decorative images.",
                    WcagCriteria = "1.1.1 Non-text Content (Level A)"
                });
            }
        }

        if (totalImages > 0 && issues.Count == 0)
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Image Alt Text",
                Code = "WCAG-1.1.1",
                Severity = IssueSeverity.Info,
                Description = $"Document contains {totalImages} images. Manual verification of alt text recommended.",
                Recommendation = "Review each image to ensure appropriate alternative text is provided.",
                WcagCriteria = "1.1.1 Non-text Content (Level A)"
            });
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckColorContrastAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Color contrast requires rendering to pixels - simplified check
        issues.Add(new AccessibilityIssue
        {
            CheckName = "Color Contrast",
            Code = "WCAG-1.4.3",
            Severity = IssueSeverity.Info,
            Description = "Color contrast check requires manual verification.",
            Recommendation = "Ensure text has a contrast ratio of at least 4.5:1 for normal text and 3:1 for large text (18pt+ or 14pt+ bold).",
            WcagCriteria = "1.4.3 Contrast (Minimum) (Level AA)"
        });

        return Task.FromResult(issues);
    }

    /// <summary>
    /// Collects the numbers of pages on which more than one tenth of the letters are smaller than
    /// 8pt, and reports them in a single issue.
    /// </summary>
    private Task<List<AccessibilityIssue>> CheckFontSizeAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();
        var smallTextPages = new List<int>();

        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            var letters = page.Letters;

            var smallTextLetters = letters.Where(l => l.PointSize < 8).ToList();
            // The comparison is strict. A page with 200 letters is flagged at 21 small letters but
            // not at 20, and a page with no letters is never flagged because 0 > 0 is false.
            if (smallTextLetters.Count > letters.Count * 0.1) // More than 10% small text
            {
                smallTextPages.Add(page.Number);
            }
        }

        if (smallTextPages.Any())
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Font Size",
                Code = "WCAG-1.4.4",
                Severity = IssueSeverity.Warning,
                Description = $"Pages {string.Join(", ", smallTextPages.Take(5))}{(smallTextPages.Count > 5 ? "..." : "")} contain significant amounts of small text (less than 8pt).",
                Recommendation = "Use a minimum font size of 9-10pt for body text. Ensure text can be resized up to 200% without loss of content.",
                WcagCriteria = "1.4.4 Resize Text (Level AA)"
            });
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckHeadingStructureAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Analyze font sizes to detect heading structure
        var fontSizes = new List<double>();
        // Point sizes from every letter on every page are pooled, so the average is weighted by
        // letter count across the whole document.
        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            fontSizes.AddRange(page.Letters.Select(l => l.PointSize));
        }

        if (fontSizes.Count > 0)
        {
            var avgFontSize = fontSizes.Average();
            var maxFontSize = fontSizes.Max();

            // If there are significantly larger fonts, document likely has headings
            if (maxFontSize > avgFontSize * 1.3)
            {
                issues.Add(new AccessibilityIssue
                {
                    CheckName = "Heading Structure",
                    Code = "WCAG-1.3.1",
                    Severity = IssueSeverity.Warning,
                    Description = "Document appears to use visual heading styles. Verify that proper heading tags (H1-H6) are used in the document structure.",
                    Recommendation = "Use proper heading tags in a hierarchical order. Don't skip heading levels (e.g., don't go from H1 to H3).",
                    WcagCriteria = "1.3.1 Info and Relationships (Level A)"
                });
            }
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckLinksAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Check for link-like text patterns
        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            // Words are rejoined with single spaces, so a URL split into several words still
            // matches as long as one word holds one of the searched prefixes.
            var text = string.Join(" ", page.GetWords().Select(w => w.Text));

            // The match is a case-sensitive substring search. Only the first matching page is
            // reported because of the break below.
            if (text.Contains("http://") || text.Contains("https://") || text.Contains("www."))
            {
                issues.Add(new AccessibilityIssue
                {
                    CheckName = "Link Text",
                    Code = "WCAG-2.4.4",
                    Severity = IssueSeverity.Info,
                    PageNumber = page.Number,
                    Description = $"Page {page.Number} contains URLs. Verify that all links have descriptive link text.",
                    Recommendation = "Avoid using 'click here' or bare URLs as link text. Use descriptive text that indicates the link destination.",
                    WcagCriteria = "2.4.4 Link Purpose (In Context) (Level A)"
                });
                break;
            }
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckTablesAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Detect possible tables by looking for aligned text patterns
        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            var words = page.GetWords().ToList();

            // Pages with fewer than ten words are not examined for tables.
            if (words.Count < 10) continue;

            // Group words by row
            var rows = words.GroupBy(w => Math.Round(w.BoundingBox.Bottom / 5) * 5)
                           .Where(g => g.Count() >= 3)
                           .ToList();

            if (rows.Count >= 3)
            {
                // Check if rows have consistent column positions (possible table)
                var columnPositions = rows.Select(r =>
                    r.GroupBy(w => Math.Round(w.BoundingBox.Left / 20) * 20).Count()
                ).ToList();

                // A table is assumed when every qualifying row has at least two column buckets and
                // the rows show no more than two different bucket counts. For example, counts of
                // 4, 4 and 3 pass, but 4, 3 and 2 do not.
                if (columnPositions.All(c => c >= 2) && columnPositions.Distinct().Count() <= 2)
                {
                    issues.Add(new AccessibilityIssue
                    {
                        CheckName = "Table Structure",
                        Code = "WCAG-1.3.1",
                        Severity = IssueSeverity.Warning,
                        PageNumber = page.Number,
                        Description = $"Page {page.Number} appears to contain tabular data. Verify proper table tags and header cells are used.",
                        Recommendation = "Use proper table tags with row and column headers. Ensure complex tables have appropriate header cell associations.",
                        WcagCriteria = "1.3.1 Info and Relationships (Level A)"
                    });
                    break; // Only report once
                }
            }
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckBookmarksAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Check for bookmarks/navigation
        var hasBookmarks = false;
        try
        {
            // Bookmarks count only when the document reports an outline and that outline has at
            // least one node.
            hasBookmarks = doc.TryGetBookmarks(out var bookmarks) && bookmarks.GetNodes().Any();
        }
        catch { }

        // Documents of five pages or fewer are never flagged, whatever their outline.
        if (doc.NumberOfPages > 5 && !hasBookmarks)
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Bookmarks/Outline",
                Code = "WCAG-2.4.5",
                Severity = IssueSeverity.Minor,
                Description = $"Document has {doc.NumberOfPages} pages but no bookmarks/outline for navigation.",
                Recommendation = "Add bookmarks for documents longer than a few pages to help users navigate to specific sections.",
                WcagCriteria = "2.4.5 Multiple Ways (Level AA)"
            });
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckTextSelectabilityAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();
        var scannedPages = new List<int>();

        // A page is treated as scanned when it has at least one image and fewer than ten words.
        // Its number is collected, and all such pages go into one Critical issue listing at most
        // the first five page numbers.
        foreach (var page in doc.GetPages())
        {
            ct.ThrowIfCancellationRequested();
            var text = page.GetWords().ToList();
            var images = page.GetImages().ToList();

            // If page has significant images but little/no text, it's likely scanned
            if (images.Any() && text.Count < 10)
            {
                scannedPages.Add(page.Number);
            }
        }

        if (scannedPages.Any())
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Text Layer",
                Code = "WCAG-1.4.5",
                Severity = IssueSeverity.Critical,
                Description = $"Pages {string.Join(", ", scannedPages.Take(5))}{(scannedPages.Count > 5 ? "..." : "")} appear to be scanned images without selectable text.",
                Recommendation = "Run OCR on scanned pages to create a searchable text layer. This is essential for screen reader access.",
                WcagCriteria = "1.4.5 Images of Text (Level AA)"
            });
        }

        return Task.FromResult(issues);
    }

    private Task<List<AccessibilityIssue>> CheckSecurityAsync(PdfDocument doc, byte[] bytes, CancellationToken ct)
    {
        var issues = new List<AccessibilityIssue>();

        // Check if document has permissions that might block accessibility
        if (doc.IsEncrypted)
        {
            issues.Add(new AccessibilityIssue
            {
                CheckName = "Security Settings",
                Code = "PDF/UA-1",
                Severity = IssueSeverity.Warning,
                Description = "Document is encrypted. Verify that security settings allow text extraction for assistive technologies.",
                Recommendation = "When setting PDF security, ensure 'Enable text access for screen readers' option is selected.",
                WcagCriteria = "PDF/UA Accessibility Permissions"
            });
        }

        return Task.FromResult(issues);
    }

    /// <summary>
    /// Generates an HTML report of accessibility issues
    /// </summary>
    public string GenerateHtmlReport(AccessibilityReport report)
    {
        // Builds the complete page in one StringBuilder: a fixed stylesheet, then a summary block,
        // then the issues grouped by severity.
        var sb = new StringBuilder();
        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html><head>");
        sb.AppendLine("<meta charset='UTF-8'>");
        sb.AppendLine("<title>PDF Accessibility Report</title>");
        sb.AppendLine("<style>");
        sb.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; margin: 20px; max-width: 900px; }");
        sb.AppendLine(".summary { background: #f5f5f5; padding: 20px; border-radius: 8px; margin-bottom: 20px; }");
        sb.AppendLine(".score { font-size: 48px; font-weight: bold; }");
        sb.AppendLine(".score.pass { color: #28a745; }");
        sb.AppendLine(".score.fail { color: #dc3545; }");
        sb.AppendLine(".score.warning { color: #ffc107; }");
        sb.AppendLine(".issue { border: 1px solid #ddd; padding: 15px; margin: 10px 0; border-radius: 4px; }");
        sb.AppendLine(".issue.critical { border-left: 4px solid #dc3545; background: #fff5f5; }");
        sb.AppendLine(".issue.major { border-left: 4px solid #fd7e14; background: #fff8f0; }");
        sb.AppendLine(".issue.warning { border-left: 4px solid #ffc107; background: #fffef5; }");
        sb.AppendLine(".issue.minor { border-left: 4px solid #17a2b8; background: #f0f9ff; }");
        sb.AppendLine(".issue.info { border-left: 4px solid #6c757d; background: #f8f9fa; }");
        sb.AppendLine(".badge { display: inline-block; padding: 2px 8px; border-radius: 4px; font-size: 12px; font-weight: bold; }");
        sb.AppendLine(".badge.critical { background: #dc3545; color: white; }");
        sb.AppendLine(".badge.major { background: #fd7e14; color: white; }");
        sb.AppendLine(".badge.warning { background: #ffc107; color: black; }");
        sb.AppendLine(".badge.minor { background: #17a2b8; color: white; }");
        sb.AppendLine(".badge.info { background: #6c757d; color: white; }");
        sb.AppendLine(".recommendation { background: #e7f3ff; padding: 10px; margin-top: 10px; border-radius: 4px; }");
        sb.AppendLine(".wcag-ref { font-family: monospace; color: #666; font-size: 12px; }");
        sb.AppendLine("</style>");
        sb.AppendLine("</head><body>");

        sb.AppendLine("<h1>PDF Accessibility Report</h1>");

        // Summary
        sb.AppendLine("<div class='summary'>");
        // The document name and all issue text fields are HTML-encoded. Standard and Severity are
        // written directly as enum names.
        sb.AppendLine($"<p><strong>Document:</strong> {WebUtility.HtmlEncode(report.DocumentName)}</p>");
        sb.AppendLine($"<p><strong>Standard:</strong> {report.Standard}</p>");
        sb.AppendLine($"<p><strong>Checked:</strong> {report.CheckedAt:yyyy-MM-dd HH:mm}</p>");

        // Scores of 80 or more are styled as pass, 50 up to 80 as warning, and below 50 as fail.
        // For example, 75 gets the warning colour and is printed by F0 as "75%".
        var scoreClass = report.Score >= 80 ? "pass" : report.Score >= 50 ? "warning" : "fail";
        sb.AppendLine($"<p class='score {scoreClass}'>{report.Score:F0}%</p>");
        sb.AppendLine($"<p>{report.PassedChecks} of {report.TotalChecks} checks passed</p>");

        // The message follows IsCompliant, not the score, so a report with a low score but no
        // Critical or Major issues still shows the positive message.
        if (report.IsCompliant)
        {
            sb.AppendLine("<p style='color: #28a745; font-weight: bold;'>Document appears to meet basic accessibility requirements.</p>");
        }
        else
        {
            sb.AppendLine("<p style='color: #dc3545; font-weight: bold;'>Document has accessibility issues that need to be addressed.</p>");
        }
        sb.AppendLine("</div>");

        // Issues by severity
        foreach (var severity in report.Issues.GroupBy(i => i.Severity).OrderByDescending(g => (int)g.Key))
        {
            sb.AppendLine($"<h2>{severity.Key} Issues ({severity.Count()})</h2>");

            foreach (var issue in severity)
            {
                // The lower-cased enum name selects the matching .issue and .badge CSS classes
                // declared above, such as critical, major, warning, minor and info.
                var badgeClass = issue.Severity.ToString().ToLower();
                sb.AppendLine($"<div class='issue {badgeClass}'>");
                sb.AppendLine($"<span class='badge {badgeClass}'>{issue.Severity}</span>");
                sb.AppendLine($"<strong> {WebUtility.HtmlEncode(issue.CheckName)}</strong>");
                if (issue.PageNumber.HasValue)
                    sb.AppendLine($" <span style='color: #666;'>(Page {issue.PageNumber})</span>");
                // A null WcagCriteria is printed as an empty string after the code.
                sb.AppendLine($"<p class='wcag-ref'>{WebUtility.HtmlEncode(issue.Code)} - {WebUtility.HtmlEncode(issue.WcagCriteria ?? "")}</p>");
                sb.AppendLine($"<p>{WebUtility.HtmlEncode(issue.Description)}</p>");
                sb.AppendLine($"<div class='recommendation'><strong>Recommendation:</strong> {WebUtility.HtmlEncode(issue.Recommendation)}</div>");
                sb.AppendLine("</div>");
            }
        }

        sb.AppendLine("</body></html>");
        return sb.ToString();
    }
}
