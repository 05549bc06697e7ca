/*
 * Finds sensitive text in a PDF and redacts it. Text is extracted once per call by
 * LocalTextExtractor, and each extracted line is searched with a built-in regex from the static
 * Patterns table or with a caller's text or regex. Every hit becomes a RedactionMatch that carries
 * the whole line's box in absolute and normalized coordinates. ConvertMatchesToAreas turns matches
 * into RedactionArea records, which ApplyRedactions draws onto pages with PdfSharpCore; for every
 * style except Highlight, text-showing operators that start inside an area are first emptied in
 * the page content. GenerateReport summarizes a match list by pattern and by page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.AI
{
    /// <summary>
    /// Service for finding and redacting sensitive information from PDF documents.
    /// Uses local text extraction with regex pattern matching.
    /// </summary>
    public class RedactionService
    {
        /// <summary>
        /// Shared by every Find call and the only source of line text and line boxes, so matching
        /// sees nothing but the lines it returns.
        /// </summary>
        private readonly LocalTextExtractor _textExtractor;
        
        /// <summary>
        /// Common regex patterns for sensitive data detection
        /// </summary>
        private static readonly Dictionary<RedactionPattern, Regex> Patterns = InitializePatterns();
        
        /// <summary>
        /// Runs once, when the static table is first needed. A key whose pattern fails to compile
        /// is left out, and FindPatternsAsync then skips that pattern without an error. Patterns
        /// can overlap: a run of 16 digits with no separators matches both CreditCard and
        /// BankAccount, so asking for both yields two matches for the same text.
        /// </summary>
        private static Dictionary<RedactionPattern, Regex> InitializePatterns()
        {
            var patterns = new Dictionary<RedactionPattern, Regex>();
            
            // Indexer assignment means a repeated key would replace the earlier regex rather than
            // throw.
            void TryAdd(RedactionPattern key, string pattern, RegexOptions options)
            {
                try
                {
                    patterns[key] = new Regex(pattern, options);
                }
                catch (ArgumentException)
                {
                    // Skip invalid patterns
                }
            }
            
            // SSN: ###-##-####
            TryAdd(RedactionPattern.SocialSecurityNumber,
                @"\b\d{3}-\d{2}-\d{4}\b",
                RegexOptions.Compiled);
            
            // Email addresses
            TryAdd(RedactionPattern.Email,
                @"\b[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Z|a-z]{2,}\b",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
            
            // Phone numbers (US format: (###) ###-####, ###-###-####, ###.###.####, etc.)
            TryAdd(RedactionPattern.PhoneNumber,
                @"\b(?:\+?1[-.\s]?)?\(?[0-9]{3}\)?[-.\s]?[0-9]{3}[-.\s]?[0-9]{4}\b",
                RegexOptions.Compiled);
            
            // Credit card numbers (16 digits in groups of 4 with optional separators)
            TryAdd(RedactionPattern.CreditCard,
                @"\b(?:\d{4}[-\s]?){3}\d{4}\b",
                RegexOptions.Compiled);
            
            // IP Addresses (IPv4)
            TryAdd(RedactionPattern.IpAddress,
                @"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b",
                RegexOptions.Compiled);
            
            // Dates (common formats: MM/DD/YYYY, YYYY-MM-DD, DD-MM-YYYY, etc.)
            TryAdd(RedactionPattern.Date,
                @"\b(?:\d{1,2}[-/]\d{1,2}[-/]\d{2,4}|\d{4}[-/]\d{1,2}[-/]\d{1,2})\b",
                RegexOptions.Compiled);
            
            // Currency amounts (starting with $, optional 2 decimal places)
            TryAdd(RedactionPattern.Currency,
                @"\$[\d,]+(?:\.\d{2})?",
                RegexOptions.Compiled);
            
            // Bank account numbers (8-17 digits)
            TryAdd(RedactionPattern.BankAccount,
                @"\b\d{8,17}\b",
                RegexOptions.Compiled);
            
            return patterns;
        }
        
        /// <summary>
        /// Creates a new RedactionService
        /// </summary>
        public RedactionService(LocalTextExtractor? textExtractor = null)
        {
            // With no extractor argument a default LocalTextExtractor is created, so the service
            // needs no setup.
            _textExtractor = textExtractor ?? new LocalTextExtractor();
        }
        
        /// <summary>
        /// Finds all matches for specified patterns in a PDF
        /// </summary>
        public async Task<List<RedactionMatch>> FindPatternsAsync(
            string pdfPath,
            IEnumerable<RedactionPattern> patterns,
            CancellationToken ct = default)
        {
            // The whole file is read into memory and handed to the byte overload; a missing file
            // throws from the file API before any extraction starts.
            var pdfBytes = await File.ReadAllBytesAsync(pdfPath, ct);
            return await FindPatternsAsync(pdfBytes, patterns, ct);
        }
        
        /// <summary>
        /// Finds all matches for specified patterns in PDF bytes
        /// </summary>
        public async Task<List<RedactionMatch>> FindPatternsAsync(
            byte[] pdfBytes,
            IEnumerable<RedactionPattern> patterns,
            CancellationToken ct = default)
        {
            var matches = new List<RedactionMatch>();
            
            // Extraction runs once over the whole document before any pattern is tried, and the
            // token is passed on so that a long extraction can also be cancelled.
            var extractionResult = await _textExtractor.ExtractAsync(pdfBytes, null, ct);
            
            foreach (var page in extractionResult.Pages)
            {
                // Cancellation is also checked between pages, so a request stops the search at the
                // next page boundary with an OperationCanceledException.
                ct.ThrowIfCancellationRequested();
                
                foreach (var line in page.Lines)
                {
                    // The patterns sequence is enumerated again for every line, so a lazy query is
                    // re-run each time, and a pattern listed twice reports each hit twice.
                    foreach (var pattern in patterns)
                    {
                        // A pattern without a compiled entry, such as Custom or one dropped by
                        // InitializePatterns, is skipped rather than reported.
                        if (!Patterns.TryGetValue(pattern, out var regex))
                        {
                            continue;
                        }
                        
                        // Each line is searched on its own, so a value broken across two extracted
                        // lines, for example a phone number wrapped after its area code, is not
                        // found.
                        var regexMatches = regex.Matches(line.Text);
                        
                        foreach (Match match in regexMatches)
                        {
                            // The box is the whole line's box, not the substring's: for a line
                            // 'SSN 123-45-6789' the match has StartIndex 4 and Length 11, yet the
                            // box spans the full line, so redacting it covers every word on that
                            // line.
                            matches.Add(new RedactionMatch
                            {
                                PageIndex = page.PageIndex,
                                Pattern = pattern,
                                MatchedText = match.Value,
                                StartIndex = match.Index,
                                Length = match.Length,
                                BoundingBox = new RedactionBoundingBox
                                {
                                    X = line.X,
                                    Y = line.Y,
                                    Width = line.Width,
                                    Height = line.Height,
                                    NormalizedX = line.Nx,
                                    NormalizedY = line.Ny,
                                    NormalizedWidth = line.Nw,
                                    NormalizedHeight = line.Nh
                                },
                                FullLineText = line.Text
                            });
                        }
                    }
                }
            }
            
            return matches;
        }
        
        /// <summary>
        /// Finds matches for a custom regex pattern
        /// </summary>
        public async Task<List<RedactionMatch>> FindCustomPatternAsync(
            byte[] pdfBytes,
            string pattern,
            bool isRegex = false,
            bool caseSensitive = true,
            CancellationToken ct = default)
        {
            var matches = new List<RedactionMatch>();
            
            // Text is extracted before the custom regex is built, so an invalid pattern throws
            // ArgumentException only after extraction has finished.
            var extractionResult = await _textExtractor.ExtractAsync(pdfBytes, null, ct);
            
            Regex? regex = null;
            // Case sensitivity applies through IgnoreCase for regex input and through the string
            // comparison below for plain input.
            if (isRegex)
            {
                var options = RegexOptions.Compiled;
                if (!caseSensitive) options |= RegexOptions.IgnoreCase;
                regex = new Regex(pattern, options);
            }
            
            foreach (var page in extractionResult.Pages)
            {
                ct.ThrowIfCancellationRequested();
                
                foreach (var line in page.Lines)
                {
                    if (isRegex && regex != null)
                    {
                        var regexMatches = regex.Matches(line.Text);
                        foreach (Match match in regexMatches)
                        {
                            matches.Add(CreateMatchFromLine(line, page.PageIndex, match.Value, RedactionPattern.Custom));
                        }
                    }
                    else
                    {
                        // Simple text search
                        var comparison = caseSensitive 
                            ? StringComparison.Ordinal 
                            : StringComparison.OrdinalIgnoreCase;
                        
                        // Plain search records at most one match per line however often the text
                        // occurs there, and MatchedText is the search string itself, which can
                        // differ in case from the line when the comparison ignores case.
                        if (line.Text.Contains(pattern, comparison))
                        {
                            matches.Add(CreateMatchFromLine(line, page.PageIndex, pattern, RedactionPattern.Custom));
                        }
                    }
                }
            }
            
            return matches;
        }
        
        /// <summary>
        /// Used by the custom search; StartIndex and Length are not set and stay 0, so only the
        /// line box and line text locate the hit.
        /// </summary>
        private RedactionMatch CreateMatchFromLine(LocalLine line, int pageIndex, string matchedText, RedactionPattern pattern)
        {
            return new RedactionMatch
            {
                PageIndex = pageIndex,
                Pattern = pattern,
                MatchedText = matchedText,
                BoundingBox = new RedactionBoundingBox
                {
                    X = line.X,
                    Y = line.Y,
                    Width = line.Width,
                    Height = line.Height,
                    NormalizedX = line.Nx,
                    NormalizedY = line.Ny,
                    NormalizedWidth = line.Nw,
                    NormalizedHeight = line.Nh
                },
                FullLineText = line.Text
            };
        }
        
        /// <summary>
        /// Applies redactions to a PDF using the specified style
        /// </summary>
        public void ApplyRedactions(
            string sourcePath,
            string outputPath,
            IEnumerable<RedactionArea> areas,
            RedactionStyle style = RedactionStyle.BlackBox)
        {
            // Modify mode lets the loaded document be changed and then saved to outputPath.
            using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
            ApplyRedactionsToDocument(document, areas, style);
            document.Save(outputPath);
        }
        
        /// <summary>
        /// Applies redactions to PDF bytes and returns the result
        /// </summary>
        public byte[] ApplyRedactions(
            byte[] pdfBytes,
            IEnumerable<RedactionArea> areas,
            RedactionStyle style = RedactionStyle.BlackBox)
        {
            using var inputStream = new MemoryStream(pdfBytes);
            using var document = PdfReader.Open(inputStream, PdfDocumentOpenMode.Modify);
            ApplyRedactionsToDocument(document, areas, style);
            
            using var outputStream = new MemoryStream();
            // False leaves the stream open after saving, so it is closed only by its using
            // declaration.
            document.Save(outputStream, false);
            return outputStream.ToArray();
        }
        
        private void ApplyRedactionsToDocument(PdfDocument document, IEnumerable<RedactionArea> areas, RedactionStyle style)
        {
            // Grouping lets each page be processed once however many areas it has; groups whose
            // page index lies outside the document are skipped without error.
            var areasByPage = areas.GroupBy(a => a.PageIndex);
            
            foreach (var pageGroup in areasByPage)
            {
                int pageIndex = pageGroup.Key;
                if (pageIndex < 0 || pageIndex >= document.PageCount) continue;
                
                var page = document.Pages[pageIndex];
                // The text under the boxes is taken out of the page content first, so the data is
                // removed and not only painted over. A highlight leaves it readable, so it stays.
                if (style != RedactionStyle.Highlight)
                    RemoveTextUnder(page, pageGroup);
                // The graphics are created only after RemoveTextUnder has rewritten the content,
                // so replacement text drawn below is added afterwards and is not among the strings
                // it empties.
                using var graphics = XGraphics.FromPdfPage(page);
                
                double pageWidth = page.Width.Point;
                double pageHeight = page.Height.Point;
                
                foreach (var area in pageGroup)
                {
                    // Convert normalized coordinates to page coordinates
                    double x = area.NormalizedX * pageWidth;
                    // Y is not flipped here because XGraphics measures from the top-left corner,
                    // as the normalized areas do, while RemoveTextUnder works in raw content space
                    // and flips instead. On a 612 by 792 point page, NormalizedX 0.1 and
                    // NormalizedY 0.5 give a corner at (61.2, 396).
                    double y = (area.NormalizedY) * pageHeight;
                    double width = area.NormalizedWidth * pageWidth;
                    double height = area.NormalizedHeight * pageHeight;
                    
                    // Add some padding
                    double padding = 2;
                    // Two points of padding on every side add four points to width and height;
                    // RemoveTextUnder builds the same padded rectangles, so the emptied text and
                    // the painted box cover one region.
                    var rect = new XRect(x - padding, y - padding, width + padding * 2, height + padding * 2);
                    
                    switch (style)
                    {
                        case RedactionStyle.BlackBox:
                            graphics.DrawRectangle(XBrushes.Black, rect);
                            break;
                            
                        case RedactionStyle.WhiteBox:
                            graphics.DrawRectangle(XBrushes.White, rect);
                            break;
                            
                        case RedactionStyle.CrossedOut:
                            graphics.DrawRectangle(XBrushes.White, rect);
                            // The two red diagonals run corner to corner over the white fill,
                            // forming an X across the padded box.
                            graphics.DrawLine(XPens.Red, rect.Left, rect.Top, rect.Right, rect.Bottom);
                            graphics.DrawLine(XPens.Red, rect.Left, rect.Bottom, rect.Right, rect.Top);
                            break;
                            
                        case RedactionStyle.Replacement:
                            graphics.DrawRectangle(XBrushes.White, rect);
                            // An empty or null ReplacementText leaves just the white box.
                            if (!string.IsNullOrEmpty(area.ReplacementText))
                            {
                                // The font size is 80 percent of the unpadded area height, capped
                                // at 12 points: a 10 point high line gets 8 point text, a 20 point
                                // line gets 12.
                                var font = new XFont("Arial", Math.Min(height * 0.8, 12));
                                graphics.DrawString(area.ReplacementText, font, XBrushes.Black, rect, 
                                    XStringFormats.CenterLeft);
                            }
                            break;
                            
                        case RedactionStyle.Highlight:
                            // Alpha 128 of 255 makes the red fill about half transparent, so the
                            // text under it stays visible, and this style skips text removal.
                            var highlightColor = XColor.FromArgb(128, 255, 0, 0);
                            graphics.DrawRectangle(new XSolidBrush(highlightColor), rect);
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Empties the strings of every text operator that starts inside one of the areas, padded
        /// as the boxes are. A string shown after another on the same line is taken at the line's
        /// start, which lies inside a box drawn over the whole line.
        /// </summary>
        private static void RemoveTextUnder(PdfPage page, IEnumerable<RedactionArea> areas)
        {
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;
            double padding = 2;
            // The rectangles repeat the drawing math, scaling normalized values to points and
            // adding two points of padding, in the same top-left space as the boxes.
            var rects = areas.Select(a => new XRect(a.NormalizedX * pageWidth - padding, a.NormalizedY * pageHeight - padding,
                a.NormalizedWidth * pageWidth + padding * 2, a.NormalizedHeight * pageHeight + padding * 2)).ToList();

            var content = ContentReader.ReadContent(page);
            // ctm follows the transformation set by cm, and lineMatrix the start of the current
            // text line; only these positions are tracked, so each show operator is located at its
            // line's origin.
            var ctm = XMatrix.Identity;
            var lineMatrix = XMatrix.Identity;
            var savedCtm = new Stack<XMatrix>();
            double leading = 0;
            bool removed = false;

            foreach (var op in content.OfType<COperator>())
            {
                // An operand that is neither an integer nor a real reads as 0.
                double Num(int i) => op.Operands[i] is CInteger n ? n.Value : op.Operands[i] is CReal r ? r.Value : 0;
                switch (op.Name)
                {
                    // q and Q save and restore the matrix as a stack; an unmatched Q finds the
                    // stack empty and keeps the current matrix.
                    case "q": savedCtm.Push(ctm); break;
                    case "Q": if (savedCtm.Count > 0) ctm = savedCtm.Pop(); break;
                    // cm premultiplies, so its transform applies inside the matrix already in
                    // force.
                    case "cm": ctm = new XMatrix(Num(0), Num(1), Num(2), Num(3), Num(4), Num(5)) * ctm; break;
                    // Each BT text object starts its line matrix at identity.
                    case "BT": lineMatrix = XMatrix.Identity; break;
                    case "Tm": lineMatrix = new XMatrix(Num(0), Num(1), Num(2), Num(3), Num(4), Num(5)); break;
                    case "TL": leading = Num(0); break;
                    case "Td":
                    case "TD":
                        // TD moves like Td and also sets the leading to the negative of its
                        // vertical offset, so a later T* moves down by the same amount: TD 0 -14
                        // gives leading 14.
                        if (op.Name == "TD") leading = -Num(1);
                        lineMatrix = new XMatrix(1, 0, 0, 1, Num(0), Num(1)) * lineMatrix;
                        break;
                }
                // T*, ' and " move to the next line by the leading; the two quote operators then
                // go on to be handled as shows.
                if (op.Name is "T*" or "'" or "\"")
                    lineMatrix = new XMatrix(1, 0, 0, 1, 0, -leading) * lineMatrix;
                if (op.Name is not ("Tj" or "TJ" or "'" or "\""))
                    continue;

                // The line origin is mapped through the line matrix and then the CTM into page
                // space: after BT and Td 72 700 under an identity CTM, the origin is (72, 700),
                // which becomes y 92 on a 792 point page after the flip below.
                var start = (lineMatrix * ctm).Transform(new XPoint(0, 0));
                // Content space has its origin at the bottom left, so Y is flipped before testing
                // against the top-left rectangles; a show whose origin falls in no rectangle is
                // left alone.
                if (!rects.Any(r => r.Contains(start.X, pageHeight - start.Y)))
                    continue;
                // Only string operands are emptied: a TJ array keeps its numeric spacing entries,
                // a " operator keeps its spacing numbers, and the operator itself stays in the
                // stream.
                foreach (var operand in op.Operands)
                {
                    if (operand is CString text) text.Value = "";
                    else if (operand is CArray array)
                        foreach (var item in array.OfType<CString>()) item.Value = "";
                }
                removed = true;
            }

            // The content is rewritten only when something was emptied, so a page with no text
            // under its areas keeps its streams as they were.
            if (removed)
                page.Contents.ReplaceContent(content);
        }
        
        /// <summary>
        /// Converts a list of matches to redaction areas
        /// </summary>
        public List<RedactionArea> ConvertMatchesToAreas(IEnumerable<RedactionMatch> matches)
        {
            // Every match becomes one area; Selected is not consulted, and only the normalized box
            // is carried over, not the absolute one.
            return matches.Select(m => new RedactionArea
            {
                PageIndex = m.PageIndex,
                NormalizedX = m.BoundingBox.NormalizedX,
                NormalizedY = m.BoundingBox.NormalizedY,
                NormalizedWidth = m.BoundingBox.NormalizedWidth,
                NormalizedHeight = m.BoundingBox.NormalizedHeight,
                OriginalText = m.MatchedText,
                ReplacementText = GetDefaultReplacement(m.Pattern)
            }).ToList();
        }
        
        /// <summary>
        /// Custom, and any pattern without its own label, gets the generic text.
        /// </summary>
        private string GetDefaultReplacement(RedactionPattern pattern)
        {
            return pattern switch
            {
                RedactionPattern.SocialSecurityNumber => "[REDACTED SSN]",
                RedactionPattern.Email => "[REDACTED EMAIL]",
                RedactionPattern.PhoneNumber => "[REDACTED PHONE]",
                RedactionPattern.CreditCard => "[REDACTED CC]",
                RedactionPattern.IpAddress => "[REDACTED IP]",
                RedactionPattern.Date => "[REDACTED DATE]",
                RedactionPattern.Currency => "[REDACTED AMOUNT]",
                RedactionPattern.BankAccount => "[REDACTED ACCOUNT]",
                _ => "[REDACTED]"
            };
        }
        
        /// <summary>
        /// Generates a redaction report with statistics
        /// </summary>
        public RedactionReport GenerateReport(IEnumerable<RedactionMatch> matches, string documentName = "")
        {
            // The input is materialized once so the count, both groupings and the stored list see
            // the same matches; an empty input gives a count of zero and two empty dictionaries.
            var matchList = matches.ToList();
            
            // GeneratedAt is taken in local time.
            return new RedactionReport
            {
                DocumentName = documentName,
                GeneratedAt = DateTime.Now,
                TotalMatches = matchList.Count,
                MatchesByPattern = matchList
                    .GroupBy(m => m.Pattern)
                    .ToDictionary(g => g.Key, g => g.Count()),
                MatchesByPage = matchList
                    .GroupBy(m => m.PageIndex)
                    .ToDictionary(g => g.Key, g => g.Count()),
                Matches = matchList
            };
        }
    }
    
    /// <summary>
    /// Represents a single match found during pattern detection
    /// </summary>
    public class RedactionMatch
    {
        public int PageIndex { get; set; }
        public RedactionPattern Pattern { get; set; }
        public string MatchedText { get; set; } = "";
        /// <summary>
        /// Offset of MatchedText within FullLineText for built-in pattern matches; custom matches
        /// leave this and Length at 0.
        /// </summary>
        public int StartIndex { get; set; }
        public int Length { get; set; }
        /// <summary>
        /// Always a whole-line box copied from the extractor, never one narrowed to the matched
        /// text.
        /// </summary>
        public RedactionBoundingBox BoundingBox { get; set; } = new();
        public string FullLineText { get; set; } = "";
        
        /// <summary>
        /// Whether this match is selected for redaction
        /// </summary>
        public bool Selected { get; set; } = true;
    }
    
    /// <summary>
    /// Bounding box for a redaction match
    /// </summary>
    public class RedactionBoundingBox
    {
        /// <summary>
        /// Absolute values from the extracted line; only the normalized values are carried into a
        /// RedactionArea.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        
        // Normalized (0-1) coordinates for consistent mapping
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
    }
    
    /// <summary>
    /// Represents an area to redact
    /// </summary>
    public class RedactionArea
    {
        public int PageIndex { get; set; }
        /// <summary>
        /// Fractions of page width and height; ApplyRedactions and RemoveTextUnder multiply them by
        /// the page size in points.
        /// </summary>
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
        /// <summary>
        /// Not read when redacting; ReplacementText below is drawn only by the Replacement style.
        /// </summary>
        public string? OriginalText { get; set; }
        public string? ReplacementText { get; set; }
    }
    
    /// <summary>
    /// Report on redaction operations
    /// </summary>
    public class RedactionReport
    {
        public string DocumentName { get; set; } = "";
        public DateTime GeneratedAt { get; set; }
        public int TotalMatches { get; set; }
        /// <summary>
        /// Keyed by pattern and by zero-based page index, each value a count of matches.
        /// </summary>
        public Dictionary<RedactionPattern, int> MatchesByPattern { get; set; } = new();
        public Dictionary<int, int> MatchesByPage { get; set; } = new();
        public List<RedactionMatch> Matches { get; set; } = new();
    }

    /// <summary>
    /// Result of watermark detection and removal
    /// </summary>
    public class WatermarkRemovalReport
    {
        public WatermarkRemoveResult Result { get; set; }
        public int PagesProcessed { get; set; }
        public int PagesWithWatermark { get; set; }
        public string? DetectedText { get; set; }
        public string Message { get; set; } = "";
    }
}
