/*
 * Compares the text of two PDFs page by page and can render the outcome as an HTML report. The
 * path overload reads both files and hands the bytes to the byte overload. The byte overload
 * extracts lines with the LocalTextExtractor, pairs pages by index and calls ComparePages for each
 * pair. ComparePages builds an LCS table over normalized lines, GenerateDiff walks that table
 * backward into additions and deletions with line boxes, and DetectModifications may fold similar
 * deletion/addition pairs into modifications using a Levenshtein similarity. The same
 * CompareOptions steer normalization, modification pairing and the word-level diff in
 * GenerateHtmlReport, and failures come back in CompareResult.Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DiffPlex.Chunkers;
using DiffPlex.DiffBuilder;

namespace PdfEditor.AI
{
    /// <summary>
    /// PDF 문서 비교 서비스 - 두 PDF 문서의 텍스트 차이 검출
    /// </summary>
    public class PdfCompareService
    {
        /// <summary>
        /// The only instance state; every comparison, through either overload, runs its text
        /// extraction through this one extractor.
        /// </summary>
        private readonly LocalTextExtractor _textExtractor;

        /// <summary>
        /// A caller-supplied extractor is used as is; otherwise a new LocalTextExtractor is created
        /// with a null argument.
        /// </summary>
        public PdfCompareService(LocalTextExtractor? textExtractor = null)
        {
            _textExtractor = textExtractor ?? new LocalTextExtractor(null);
        }

        /// <summary>
        /// 두 PDF 문서 비교
        /// </summary>
        public async Task<CompareResult> CompareAsync(
            string pdf1Path,
            string pdf2Path,
            CompareOptions? options = null,
            CancellationToken ct = default)
        {
            // A null options argument means the defaults: case and whitespace significant,
            // modification detection on, threshold 0.6.
            options ??= new CompareOptions();

            // This result carries the paths and start time but is returned only when reading or
            // comparing throws; on success the byte overload's own result is returned instead.
            var result = new CompareResult
            {
                OriginalPath = pdf1Path,
                ModifiedPath = pdf2Path,
                ComparedAt = DateTime.Now
            };

            // Every exception, including an OperationCanceledException raised from the token, is
            // caught below and reported through Error, so callers check Error rather than
            // catching.
            try
            {
                // 파일 읽기
                var bytes1 = await File.ReadAllBytesAsync(pdf1Path, ct);
                // Both files are read fully into memory before any extraction starts.
                var bytes2 = await File.ReadAllBytesAsync(pdf2Path, ct);

                // The byte overload compares; the paths are put on its result.
                var compared = await CompareAsync(bytes1, bytes2, options, ct);
                compared.OriginalPath = pdf1Path;
                compared.ModifiedPath = pdf2Path;
                // ComparedAt on the returned object is the byte overload's own timestamp, not the
                // one set on the fallback result above.
                return compared;
            }
            catch (Exception ex)
            {
                // Only the message is kept; counts stay at zero and IsIdentical stays false.
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 두 PDF 문서 비교 (바이트 배열)
        /// </summary>
        public async Task<CompareResult> CompareAsync(
            byte[] pdf1Bytes,
            byte[] pdf2Bytes,
            CompareOptions? options = null,
            CancellationToken ct = default)
        {
            options ??= new CompareOptions();

            var result = new CompareResult
            {
                ComparedAt = DateTime.Now
            };

            try
            {
                // The two documents are extracted one after the other, each awaited before the
                // next starts.
                var extraction1 = await _textExtractor.ExtractAsync(pdf1Bytes, null, ct);
                var extraction2 = await _textExtractor.ExtractAsync(pdf2Bytes, null, ct);

                result.OriginalPageCount = extraction1.Pages.Count;
                result.ModifiedPageCount = extraction2.Pages.Count;

                // A page count mismatch alone makes the documents count as different, even if
                // every shared page matches.
                if (extraction1.Pages.Count != extraction2.Pages.Count)
                {
                    result.PageCountChanged = true;
                }

                // 페이지별 비교
                var maxPages = Math.Max(extraction1.Pages.Count, extraction2.Pages.Count);

                // Pages are paired strictly by index, so a page inserted early shifts every later
                // pairing; e.g. with 3 and 4 pages, indices 0 to 2 are compared line by line and
                // index 3 gets a null original page.
                for (int i = 0; i < maxPages; i++)
                {
                    // Cancellation is checked once per page; because the exception is caught
                    // below, it ends up in Error instead of propagating.
                    ct.ThrowIfCancellationRequested();

                    var page1 = i < extraction1.Pages.Count ? extraction1.Pages[i] : null;
                    var page2 = i < extraction2.Pages.Count ? extraction2.Pages[i] : null;

                    var diff = ComparePages(page1, page2, i, options);
                    // Only pages whose diff reports changes are kept, so PageDifferences can skip
                    // pages and PageIndex, not list position, identifies the page.
                    if (diff.HasChanges)
                    {
                        result.PageDifferences.Add(diff);
                    }
                }

                // Totals are summed after modification detection, so a deletion/addition pair
                // folded into a modification counts once, as a modification.
                result.TotalAdditions = result.PageDifferences.Sum(p => p.Additions.Count);
                result.TotalDeletions = result.PageDifferences.Sum(p => p.Deletions.Count);
                result.TotalModifications = result.PageDifferences.Sum(p => p.Modifications.Count);
                // A caught exception skips this line, leaving IsIdentical at its default of false.
                result.IsIdentical = !result.PageCountChanged && result.PageDifferences.Count == 0;

            }
            catch (Exception ex)
            {
                // The result keeps whatever page counts and page differences were filled in before
                // the failure.
                result.Error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 단일 페이지 비교 - 줄 단위 diff + 간이 줄 매칭
        /// </summary>
        private PageDifference ComparePages(
            LocalPageResult? page1,
            LocalPageResult? page2,
            int pageIndex,
            CompareOptions options)
        {
            var diff = new PageDifference { PageIndex = pageIndex };

            // A missing original page means the modified document has more pages; every line of
            // the new page becomes an addition with its extracted coordinates, and neither LCS nor
            // modification detection runs.
            if (page1 == null)
            {
                diff.PageAdded = true;
                // Both pages null cannot come from the caller's loop, since it stops at the larger
                // page count; the check keeps this branch from dereferencing page2.
                if (page2 != null)
                {
                    foreach (var line in page2.Lines)
                    {
                        diff.Additions.Add(new TextDifference
                        {
                            Text = line.Text,
                            Type = DifferenceType.Addition,
                            PageIndex = pageIndex,
                            BoundingBox = new DiffBoundingBox
                            {
                                X = line.X, Y = line.Y,
                                Width = line.Width, Height = line.Height
                            }
                        });
                    }
                }
                return diff;
            }

            // Mirror case: the original has more pages, so each of its lines is recorded as a
            // deletion.
            if (page2 == null)
            {
                diff.PageRemoved = true;
                foreach (var line in page1.Lines)
                {
                    diff.Deletions.Add(new TextDifference
                    {
                        Text = line.Text,
                        Type = DifferenceType.Deletion,
                        PageIndex = pageIndex,
                        BoundingBox = new DiffBoundingBox
                        {
                            X = line.X, Y = line.Y,
                            Width = line.Width, Height = line.Height
                        }
                    });
                }
                return diff;
            }

            // 줄 단위 놈(lines) 분리
            var lines1 = page1.Lines.Select(l => l.Text).ToList();
            // Raw texts are kept alongside the normalized ones: the LCS is built on normalized
            // lines, while diff entries report the raw text.
            var lines2 = page2.Lines.Select(l => l.Text).ToList();

            // LCS 기반 줄 단위 diff
            var lcs = ComputeLCS(
                lines1.Select(l => NormalizeLine(l, options)).ToList(),
                lines2.Select(l => NormalizeLine(l, options)).ToList());
            // The LocalLine lists are passed so entries can carry bounding boxes; index k in
            // lines1 or lines2 matches index k in these lists, since both come from the same
            // Lines.
            var (additions, deletions, modifications) = GenerateDiff(
                lines1, lines2, lcs, page1.Lines, page2.Lines, pageIndex, options);

            diff.Additions = additions;
            diff.Deletions = deletions;
            diff.Modifications = modifications;
            return diff;
        }

        /// <summary>
        /// LCS (Longest Common Subsequence) 계산
        /// </summary>
        private int[,] ComputeLCS(List<string> a, List<string> b)
        {
            var m = a.Count;
            var n = b.Count;
            // The table is (m+1) by (n+1); row 0 and column 0 stay zero as the empty-prefix base
            // case, and lcs[i, j] holds the LCS length of the first i lines of a and the first j
            // of b, so memory grows with m times n.
            var lcs = new int[m + 1, n + 1];

            for (int i = 1; i <= m; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    // Lines arrive already normalized per the compare options and match on exact
                    // ordinal text.
                    if (string.Equals(a[i - 1], b[j - 1], StringComparison.Ordinal))
                    {
                        // Example: a = [A, B, C] and b = [A, C] fill lcs[3, 2] = 2, for A and C in
                        // common.
                        lcs[i, j] = lcs[i - 1, j - 1] + 1;
                    }
                    else
                    {
                        lcs[i, j] = Math.Max(lcs[i - 1, j], lcs[i, j - 1]);
                    }
                }
            }

            return lcs;
        }

        /// <summary>
        /// Applied to both sides before every equality test; IgnoreWhitespace removes every
        /// whitespace character rather than collapsing runs, so "a b" matches "ab", and IgnoreCase
        /// upper-cases with the invariant culture. Null text becomes empty, so it matches an empty
        /// line.
        /// </summary>
        private static string NormalizeLine(string text, CompareOptions options)
        {
            text ??= "";
            if (options.IgnoreWhitespace)
                text = string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
            if (options.IgnoreCase)
                text = text.ToUpperInvariant();
            return text;
        }

        /// <summary>
        /// LCS 기반 diff 생성
        /// </summary>
        private (List<TextDifference> additions, List<TextDifference> deletions, List<TextDifference> modifications) GenerateDiff(
            List<string> lines1,
            List<string> lines2,
            int[,] lcs,
            List<LocalLine> localLines1,
            List<LocalLine> localLines2,
            int pageIndex,
            CompareOptions options)
        {
            var additions = new List<TextDifference>();
            var deletions = new List<TextDifference>();
            var modifications = new List<TextDifference>();

            // The walk starts at the bottom-right cell of the table and moves toward (0, 0),
            // ending once both line lists are consumed.
            var i = lines1.Count;
            var j = lines2.Count;

            // Entries are collected from the end of the page backward, then reversed into page
            // order.
            var backtrack = new List<(int idx2, string text, bool isAdd)>();

            while (i > 0 || j > 0)
            {
                // Equal normalized tails are consumed together and produce no entry; normalization
                // is recomputed here, so it must stay the same as what ComputeLCS was given.
                if (i > 0 && j > 0 && string.Equals(NormalizeLine(lines1[i - 1], options), NormalizeLine(lines2[j - 1], options), StringComparison.Ordinal))
                {
                    i--; j--;
                }
                else
                {
                    // On a mismatch the step follows the larger LCS neighbour, taking the addition
                    // on a tie. Example: lines1 [A, B], lines2 [A, C]: at (2,2) both neighbours
                    // hold 1, so C is an addition; at (2,1) lcs[2,0]=0 is below lcs[1,1]=1, so B
                    // is a deletion; A then matches, and the reversed list reads delete B, add C.
                    if (j > 0 && (i == 0 || (i > 0 && j > 0 && lcs[i, j - 1] >= lcs[i - 1, j])))
                    {
                        backtrack.Add((j - 1, lines2[j - 1], true));
                        j--;
                    }
                    else if (i > 0)
                    {
                        // Reached when j is 0 or the cell above holds the larger LCS; the stored
                        // index points into lines1 here and into lines2 for additions.
                        backtrack.Add((i - 1, lines1[i - 1], false));
                        i--;
                    }
                }
            }

            backtrack.Reverse();

            foreach (var (idx, text, isAdd) in backtrack)
            {
                // idx refers to the modified page for additions and to the original page for
                // deletions, so each branch below reads only its own lookup; the range checks
                // leave the box null if the index falls outside that list.
                var localLine = idx < localLines2.Count ? localLines2[idx] : null;
                var localLine1 = idx < localLines1.Count ? localLines1[idx] : null;

                if (isAdd)
                {
                    additions.Add(new TextDifference
                    {
                        Text = text,
                        Type = DifferenceType.Addition,
                        PageIndex = pageIndex,
                        BoundingBox = localLine == null ? null : new DiffBoundingBox
                        {
                            X = localLine.X, Y = localLine.Y,
                            Width = localLine.Width, Height = localLine.Height
                        }
                    });
                }
                else
                {
                    deletions.Add(new TextDifference
                    {
                        Text = text,
                        Type = DifferenceType.Deletion,
                        PageIndex = pageIndex,
                        BoundingBox = localLine1 == null ? null : new DiffBoundingBox
                        {
                            X = localLine1.X, Y = localLine1.Y,
                            Width = localLine1.Width, Height = localLine1.Height
                        }
                    });
                }
            }

            // Pairing runs after both lists are in page order, so earlier deletions claim their
            // matches first.
            if (options.DetectModifications)
            {
                DetectModifications(additions, deletions, modifications, options.SimilarityThreshold);
            }

            return (additions, deletions, modifications);
        }

        /// <summary>
        /// 수정 감지 - 삭제와 추가 쌍을 분석하여 수정 여부 판단
        /// </summary>
        private void DetectModifications(
            List<TextDifference> additions,
            List<TextDifference> deletions,
            List<TextDifference> modifications,
            double threshold)
        {
            var matchedAdditions = new HashSet<int>();
            var matchedDeletions = new HashSet<int>();

            // Greedy first fit: each deletion, in order, takes the first unmatched addition whose
            // similarity lies in [threshold, 1.0), with no search for the best-scoring pair.
            // Similarity is measured on raw text, so case and whitespace count here even when the
            // LCS ignored them.
            for (int d = 0; d < deletions.Count; d++)
            {
                for (int a = 0; a < additions.Count; a++)
                {
                    if (matchedAdditions.Contains(a) || matchedDeletions.Contains(d))
                        continue;

                    var similarity = CalculateSimilarity(deletions[d].Text, additions[a].Text);
                    // Example: "Total: 100" against "Total: 120" has distance 1 over length 10, so
                    // similarity is 0.9 and passes the default 0.6; a score of exactly 1.0 is
                    // never turned into a modification.
                    if (similarity >= threshold && similarity < 1.0)
                    {
                        // The modification takes the new text, keeps the old text in OriginalText
                        // and reuses the deletion's box, so it points at the position on the
                        // original page.
                        modifications.Add(new TextDifference
                        {
                            Text = additions[a].Text,
                            OriginalText = deletions[d].Text,
                            Type = DifferenceType.Modification,
                            PageIndex = deletions[d].PageIndex,
                            BoundingBox = deletions[d].BoundingBox,
                            Similarity = similarity
                        });

                        matchedAdditions.Add(a);
                        matchedDeletions.Add(d);
                    }
                }
            }

            // Removal runs from the highest index down so that RemoveAt does not shift indices
            // still to be checked.
            for (int i = additions.Count - 1; i >= 0; i--)
            {
                if (matchedAdditions.Contains(i))
                    additions.RemoveAt(i);
            }

            for (int i = deletions.Count - 1; i >= 0; i--)
            {
                if (matchedDeletions.Contains(i))
                    deletions.RemoveAt(i);
            }
        }

        /// <summary>
        /// 두 문자열 간 유사도 계산 (Levenshtein 거리 기반)
        /// </summary>
        private double CalculateSimilarity(string s1, string s2)
        {
            // Two empty or null strings count as identical; exactly one empty string scores 0,
            // which also keeps maxLen below from being zero.
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return 1.0;
            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
                return 0.0;

            var maxLen = Math.Max(s1.Length, s2.Length);
            var distance = LevenshteinDistance(s1, s2);

            // Dividing by the longer length keeps the result in [0, 1]; e.g. "cat" against "cart"
            // has distance 1 and maxLen 4, giving 0.75.
            return 1.0 - ((double)distance / maxLen);
        }

        /// <summary>
        /// Levenshtein 편집 거리 계산
        /// </summary>
        private int LevenshteinDistance(string s1, string s2)
        {
            var m = s1.Length;
            var n = s2.Length;
            // d[i, j] is the edit distance between the first i chars of s1 and the first j of s2;
            // the first row and column hold the cost of pure insertions or deletions.
            var d = new int[m + 1, n + 1];

            for (int i = 0; i <= m; i++)
                d[i, 0] = i;

            for (int j = 0; j <= n; j++)
                d[0, j] = j;

            for (int i = 1; i <= m; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    var cost = s1[i - 1] == s2[j - 1] ? 0 : 1;
                    // Takes the cheapest of deleting, inserting or substituting, where
                    // substitution is free for equal chars; chars are compared exactly, so a case
                    // difference costs 1.
                    d[i, j] = Math.Min(
                        Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1),
                        d[i - 1, j - 1] + cost);
                }
            }

            return d[m, n];
        }

        /// <summary>
        /// 인라인 단어 diff HTML 생성 (A 방식)
        /// OLD 줄: 구식 단어만 취소선 빨간색 강조
        /// NEW 줄: 신식 단어만 녹색 강조
        /// </summary>
        private static string BuildInlineWordDiffHtml(string oldLine, string newLine, CompareOptions options)
        {
            var sb = new System.Text.StringBuilder();
            // Whitespace and case count at word level as the CompareOptions say.
            var diff = InlineDiffBuilder.Diff(oldLine, newLine, options.IgnoreWhitespace, options.IgnoreCase, new WordChunker());

            // OLD 줄
            sb.Append("<div class='diff-line diff-old'><span class='diff-label'>OLD:</span> ");
            // The old row shows only unchanged and deleted words, with deletions struck through;
            // inserted pieces are skipped here and appear in the new row.
            foreach (var piece in diff.Lines)
            {
                // Each piece is HTML-encoded before it goes into the markup, so characters such as
                // "<" in PDF text display as text.
                var encoded = System.Net.WebUtility.HtmlEncode(piece.Text ?? "");
                if (piece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Deleted)
                    sb.Append($"<span class='word-del'>{encoded}</span>");
                else if (piece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Unchanged)
                    sb.Append($"<span class='word-same'>{encoded}</span>");
            }
            sb.AppendLine("</div>");

            // NEW 줄
            sb.Append("<div class='diff-line diff-new'><span class='diff-label'>NEW:</span> ");
            // A second pass over the same diff emits inserted and unchanged words only, so each
            // row reads as the full line of its own version.
            foreach (var piece in diff.Lines)
            {
                var encoded = System.Net.WebUtility.HtmlEncode(piece.Text ?? "");
                if (piece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Inserted)
                    sb.Append($"<span class='word-add'>{encoded}</span>");
                else if (piece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Unchanged)
                    sb.Append($"<span class='word-same'>{encoded}</span>");
            }
            sb.AppendLine("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// 비교 결과 HTML 리포트 생성
        /// </summary>
        public string GenerateHtmlReport(CompareResult result, CompareOptions? options = null)
        {
            // These options affect only the word-level diff of modified lines; defaults apply when
            // none are given, whatever options CompareAsync used.
            options ??= new CompareOptions();
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html><head>");
            sb.AppendLine("<meta charset='UTF-8'>");
            sb.AppendLine("<title>PDF Comparison Report</title>");
            sb.AppendLine("<style>");
            sb.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; margin: 20px; }");
            sb.AppendLine(".summary { background: #f5f5f5; padding: 15px; border-radius: 4px; margin-bottom: 20px; }");
            sb.AppendLine(".addition { background: #d4edda; border-left: 4px solid #28a745; padding: 8px; margin: 4px 0; }");
            sb.AppendLine(".deletion { background: #f8d7da; border-left: 4px solid #dc3545; padding: 8px; margin: 4px 0; }");
            sb.AppendLine(".modification { background: #fff3cd; border-left: 4px solid #ffc107; padding: 8px; margin: 4px 0; }");
            sb.AppendLine(".diff-line { font-family: 'Segoe UI', Arial, sans-serif; line-height: 1.5; }");
            sb.AppendLine(".diff-old { color: #6c757d; margin-bottom: 4px; }");
            sb.AppendLine(".diff-new { color: #212529; }");
            sb.AppendLine(".diff-label { display: inline-block; min-width: 50px; font-size: 11px; color: #888; font-weight: 600; }");
            sb.AppendLine(".word-add { background-color: #c3e6cb; color: #155724; padding: 0 2px; border-radius: 2px; }");
            sb.AppendLine(".word-del { background-color: #f5c6cb; color: #721c24; padding: 0 2px; border-radius: 2px; text-decoration: line-through; }");
            sb.AppendLine(".word-same { color: inherit; }");
            sb.AppendLine(".page-section { margin: 20px 0; padding: 15px; border: 1px solid #ddd; border-radius: 4px; }");
            sb.AppendLine(".identical { color: #28a745; font-weight: bold; }");
            sb.AppendLine(".different { color: #dc3545; font-weight: bold; }");
            sb.AppendLine("</style>");
            sb.AppendLine("</head><body>");

            sb.AppendLine("<h1>PDF Comparison Report</h1>");

            sb.AppendLine("<div class='summary'>");
            // ComparedAt is local time, taken from DateTime.Now in CompareAsync.
            sb.AppendLine($"<p><strong>Compared:</strong> {result.ComparedAt:yyyy-MM-dd HH:mm:ss}</p>");
            sb.AppendLine($"<p><strong>Original Pages:</strong> {result.OriginalPageCount}</p>");
            sb.AppendLine($"<p><strong>Modified Pages:</strong> {result.ModifiedPageCount}</p>");

            // Counts are printed only for differing documents; a result that carries an Error also
            // takes this branch, since IsIdentical stays false, and the Error text is not
            // rendered.
            if (result.IsIdentical)
            {
                sb.AppendLine("<p class='identical'>Documents are IDENTICAL</p>");
            }
            else
            {
                sb.AppendLine("<p class='different'>Documents are DIFFERENT</p>");
                sb.AppendLine($"<p><strong>Additions:</strong> {result.TotalAdditions}</p>");
                sb.AppendLine($"<p><strong>Deletions:</strong> {result.TotalDeletions}</p>");
                sb.AppendLine($"<p><strong>Modifications:</strong> {result.TotalModifications}</p>");
            }
            sb.AppendLine("</div>");

            foreach (var pageDiff in result.PageDifferences)
            {
                sb.AppendLine("<div class='page-section'>");
                // PageIndex is zero-based, so one is added for display.
                sb.AppendLine($"<h2>Page {pageDiff.PageIndex + 1}</h2>");

                if (pageDiff.PageAdded)
                    sb.AppendLine("<p class='addition'><strong>Page Added</strong></p>");
                if (pageDiff.PageRemoved)
                    sb.AppendLine("<p class='deletion'><strong>Page Removed</strong></p>");

                // 추가된 줄
                foreach (var add in pageDiff.Additions)
                {
                    // Text is HTML-encoded; within a page, additions, deletions and modifications
                    // are grouped by kind, not interleaved in page order.
                    sb.AppendLine($"<div class='addition'>+ {System.Net.WebUtility.HtmlEncode(add.Text)}</div>");
                }

                // 삭제된 줄
                foreach (var del in pageDiff.Deletions)
                {
                    sb.AppendLine($"<div class='deletion'>- {System.Net.WebUtility.HtmlEncode(del.Text)}</div>");
                }

                // 수정된 줄 - A 인라인 단어 diff (원본→수정, 동일줄 비교_방식)
                foreach (var mod in pageDiff.Modifications)
                {
                    sb.AppendLine("<div class='modification'>");
                    // A null OriginalText is passed as empty, so the whole new line would show as
                    // inserted words.
                    sb.AppendLine(BuildInlineWordDiffHtml(mod.OriginalText ?? "", mod.Text, options));
                    sb.AppendLine("</div>");
                }

                sb.AppendLine("</div>");
            }

            sb.AppendLine("</body></html>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// 비교 옵션
    /// </summary>
    public class CompareOptions
    {
        /// <summary>줄 간격/공백 무시</summary>
        public bool IgnoreWhitespace { get; set; } = false;

        /// <summary>대소문자 무시</summary>
        public bool IgnoreCase { get; set; } = false;

        /// <summary>이미지 비교 포함</summary>
        public bool CompareImages { get; set; } = false;

        /// <summary>수정 감지 활성화 (삭제+추가 쌍 → 수정)</summary>
        public bool DetectModifications { get; set; } = true;

        /// <summary>수정 감지 유사도 임계값 (0.0~1.0)</summary>
        public double SimilarityThreshold { get; set; } = 0.6;
    }

    /// <summary>
    /// PDF 비교 결과
    /// </summary>
    public class CompareResult
    {
        /// <summary>원본 PDF 경로</summary>
        public string? OriginalPath { get; set; }

        /// <summary>수정 PDF 경로</summary>
        public string? ModifiedPath { get; set; }

        /// <summary>비교 시각</summary>
        public DateTime ComparedAt { get; set; }

        /// <summary>원본 페이지 수</summary>
        public int OriginalPageCount { get; set; }

        /// <summary>수정 후 페이지 수</summary>
        public int ModifiedPageCount { get; set; }

        /// <summary>페이지 수 변경 여부</summary>
        public bool PageCountChanged { get; set; }

        /// <summary>문서 동일 여부</summary>
        public bool IsIdentical { get; set; }

        /// <summary>전체 추가 수</summary>
        public int TotalAdditions { get; set; }

        /// <summary>전체 삭제 수</summary>
        public int TotalDeletions { get; set; }

        /// <summary>전체 수정 수</summary>
        public int TotalModifications { get; set; }

        /// <summary>페이지별 차이</summary>
        public List<PageDifference> PageDifferences { get; set; } = [];

        /// <summary>오류 메시지</summary>
        public string? Error { get; set; }
    }
}
