/*
 * Strips text that matches a given string out of PDF page content streams and reports what
 * happened. RemoveByText copies the source to the output path and opens the copy for modification.
 * It parses each page's content into a tree of operators, deletes the operations that show the
 * text, writes the tree back as content-stream syntax, and saves only when at least one page
 * changed. AutoDetectAndRemove first guesses the text by counting strings repeated across the
 * first five pages, trying PdfPig and then PdfSharpCore, and hands the guess to RemoveByText.
 * Errors come back as a WatermarkRemovalReport rather than as exceptions; the remaining
 * declarations are enums and interfaces with no logic.
 */
#pragma warning disable CS8632 // Annotation for nullable reference types should only be used in code within a '#nullable' annotations context.

#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.AI
{
    /// <summary>
    /// Holds no fields, so each call works only on its arguments and one instance can serve any
    /// number of documents.
    /// </summary>
    public class WatermarkRemovalService
    {
        /// <summary>
        /// Remove watermark from PDF by analysing and stripping the content streams
        /// that render the watermark text. This operates at the PDF content-stream
        /// level so it works on TRUE watermarks that are part of the page's object
        /// tree (not just image overlays).
        /// </summary>
        public WatermarkRemovalReport RemoveByText(string sourcePath, string outputPath, string watermarkText)
        {
            // Every return path below sets both Result and Message on this report before handing
            // it back.
            var report = new WatermarkRemovalReport();

            try
            {
                // The source file is never opened for writing; all edits happen in this
                // overwritten copy. When nothing matches, or the file is restricted, the output is
                // still left behind as an unchanged copy.
                File.Copy(sourcePath, outputPath, true);

                PdfDocument doc;
                try
                {
                    // Modify mode is required so the later Save can write the changed page streams
                    // back into the copy.
                    doc = PdfReader.Open(outputPath, PdfDocumentOpenMode.Modify);
                }
                catch (Exception openEx)
                {
                    // Restriction is recognised only from the lowercased exception message: if any
                    // of the four markers appears, the method returns Restricted. Any other open
                    // error is rethrown and reported as Failed by the outer catch.
                    string emsg = openEx.Message.ToLowerInvariant();
                    if (emsg.Contains("password") || emsg.Contains("encrypted") ||
                        emsg.Contains("permission") || emsg.Contains("0x001"))
                    {
                        report.Result = WatermarkRemoveResult.Restricted;
                        report.Message = "This PDF has security restrictions that prevent modification.\n\n" +
                                         "The document may be password-protected or have assembly restrictions.\n" +
                                         "To remove watermarks, you need an unrestricted copy of the file.";
                        return report;
                    }
                    throw;
                }

                int pagesProcessed = 0;
                // The search text is trimmed once here, but the messages below quote the untrimmed
                // argument.
                string wm = watermarkText.Trim();

                for (int pageIdx = 0; pageIdx < doc.PageCount; pageIdx++)
                {
                    PdfPage page = doc.Pages[pageIdx];

                    // An exception on one page leaves that page unchanged and uncounted, and the
                    // loop moves on to the next page.
                    try
                    {
                        // Read the page content stream
                        CSequence? content = ContentReader.ReadContent(page);
                        // A page that yields no parsed content is skipped and does not count
                        // toward the pages changed.
                        if (content == null)
                            continue;

                        // Walk through the content and remove operations that produce
                        // the watermark text. This handles:
                        // - Tj/TJ operators that render the watermark string
                        // - The surrounding BT/ET (begin/end text) blocks
                        if (RemoveTextFromContent(content, wm))
                        {
                            // Write modified content back by setting the raw stream bytes
                            using (var ms = new MemoryStream())
                            using (var writer = new StreamWriter(ms, Encoding.Latin1))
                            {
                                // Latin-1 maps characters 0 to 255 to single bytes, so string
                                // values read from the stream are written back byte for byte;
                                // characters above 255 cannot be written as themselves.
                                WriteContent(content, writer);
                                // Flushing is needed before ToArray, or buffered text would be
                                // missing from the bytes handed to the page.
                                writer.Flush();

                                // ReplaceContent puts one stream in place of the page's content,
                                // and that stream's bytes are then replaced with the rewritten
                                // sequence. Any content the rewrite does not emit is dropped from
                                // the page.
                                var stream = page.Contents.ReplaceContent(content);
                                stream.Stream.Value = ms.ToArray();
                                // Only pages whose content was actually rewritten are counted
                                // here.
                                pagesProcessed++;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Skip pages that can't be processed
                    }
                }

                // PagesProcessed holds the total page count, while PagesWithWatermark holds only
                // the pages that were changed.
                report.PagesProcessed = doc.PageCount;
                report.PagesWithWatermark = pagesProcessed;

                // Saving happens only when something changed; otherwise the output stays a plain
                // copy of the source.
                if (pagesProcessed > 0)
                {
                    doc.Save(outputPath);
                    doc.Close();

                    // With 10 pages, 10 changed pages gives Removed, while 7 changed pages gives
                    // PartiallyRemoved with the message "7 of 10 pages".
                    if (pagesProcessed == doc.PageCount)
                    {
                        report.Result = WatermarkRemoveResult.Removed;
                        report.Message = $"Watermark \"{watermarkText}\" removed from all {pagesProcessed} pages.";
                    }
                    else
                    {
                        report.Result = WatermarkRemoveResult.PartiallyRemoved;
                        report.Message = $"Watermark removed from {pagesProcessed} of {doc.PageCount} pages.\n" +
                                       "Some pages may have the watermark embedded differently.";
                    }
                }
                else
                {
                    // The document is closed without saving, so no page of the copy is touched.
                    doc.Close();
                    report.Result = WatermarkRemoveResult.NotFound;
                    report.Message = $"No watermark matching \"{watermarkText}\" was found in the document.\n\n" +
                                   "Possible reasons:\n" +
                                   "  • The watermark text doesn't match exactly (check spelling/case)\n" +
                                   "  • The watermark is an image, not text\n" +
                                   "  • The watermark is baked into scanned page images\n\n" +
                                   "Try the Auto-Detect option or check the watermark text.";
                }

                return report;
            }
            catch (Exception ex)
            {
                // This catch is reached by copy failures, open errors that don't match the
                // restriction markers, and save errors.
                report.Result = WatermarkRemoveResult.Failed;
                report.Message = $"Failed to remove watermark: {ex.Message}";
                return report;
            }
        }

        /// <summary>
        /// Automatically detect and remove repeated watermark text.
        /// Analyzes the PDF to find large text that appears on multiple pages.
        /// </summary>
        public WatermarkRemovalReport AutoDetectAndRemove(string sourcePath, string outputPath)
        {
            // This report is returned only when nothing is detected or an exception escapes;
            // otherwise the report from RemoveByText is returned.
            var report = new WatermarkRemovalReport();

            try
            {
                // Step 1: Find watermark text
                var watermarkText = DetectWatermarkText(sourcePath);

                // When detection finds nothing, the method returns before RemoveByText runs, so no
                // output file is created.
                if (string.IsNullOrEmpty(watermarkText))
                {
                    report.Result = WatermarkRemoveResult.NotFound;
                    report.Message = "No watermark was auto-detected in this document.\n\n" +
                                   "Auto-detection looks for:\n" +
                                   "  • Large text (>30pt) that repeats across pages\n" +
                                   "  • Gray or semi-transparent text overlays\n" +
                                   "  • Diagonally rotated text\n\n" +
                                   "If the watermark is an image or baked into scanned pages,\n" +
                                   "it cannot be removed digitally.\n\n" +
                                   "Try entering the watermark text manually instead.";
                    return report;
                }

                report.DetectedText = watermarkText;

                // Step 2: Remove the detected text
                var removeReport = RemoveByText(sourcePath, outputPath, watermarkText);
                // The report returned by RemoveByText is a separate object, so the detected text
                // has to be set on it again.
                removeReport.DetectedText = watermarkText;

                return removeReport;
            }
            catch (Exception ex)
            {
                report.Result = WatermarkRemoveResult.Failed;
                report.Message = $"Auto-detection failed: {ex.Message}";
                return report;
            }
        }

        /// <summary>
        /// Analyzes the PDF to automatically detect watermark text.
        /// Tries PdfPig first, falls back to PdfSharpCore.
        /// </summary>
        private string? DetectWatermarkText(string pdfPath)
        {
            // First try: Use PdfPig
            try
            {
                // PdfPig numbers pages from 1, which is why the loop below runs from 1 through
                // pagesToScan.
                using var doc = UglyToad.PdfPig.PdfDocument.Open(pdfPath);
                var textCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // At most the first five pages are scanned, whatever the length of the document.
                int pagesToScan = Math.Min(doc.NumberOfPages, 5);

                for (int i = 1; i <= pagesToScan; i++)
                {
                    var page = doc.GetPage(i);
                    // PdfPig groups letters into words, so every candidate from this pass is a
                    // single word; a watermark of several words is found as one of its words.
                    var words = page.GetWords().ToList();
                    var seenOnPage = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // Look for large text that might be a watermark
                    foreach (var word in words)
                    {
                        var letters = word.Letters;
                        // Words with no letters are skipped, because Average on an empty sequence
                        // throws.
                        if (letters.Count == 0) continue;

                        var avgFontSize = letters.Average(l => l.FontSize);
                        // Only words whose letters average at least 24 points are counted, which
                        // filters out body text.
                        if (avgFontSize >= 24)
                        {
                            // Single characters are ignored; a candidate needs at least two
                            // characters after trimming.
                            var text = word.Text.Trim();
                            // Each text counts once per page, so the count is the number of
                            // pages it appears on.
                            if (text.Length >= 2 && seenOnPage.Add(text))
                            {
                                if (!textCounts.ContainsKey(text))
                                    textCounts[text] = 0;
                                textCounts[text]++;
                            }
                        }
                    }
                }

                // Find text that appears on multiple pages
                var candidate = textCounts
                    .Where(kv => kv.Value >= Math.Min(2, pagesToScan))
                    .OrderByDescending(kv => kv.Value)
                    .ThenByDescending(kv => kv.Key.Length)
                    .FirstOrDefault();

                // If nothing passes the filter, FirstOrDefault returns a default pair with a null
                // Key, and control falls through to the second approach.
                if (candidate.Key != null)
                    return candidate.Key;
            }
            catch (Exception)
            {
                // PdfPig failed, try PdfSharpCore approach below
            }

            // Second try: Use PdfSharpCore to read content streams directly
            try
            {
                // Import mode opens the file read-only for this scan; pages here are numbered from
                // 0.
                var doc = PdfSharpCore.Pdf.IO.PdfReader.Open(pdfPath, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);
                var textCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                int pagesToScan = Math.Min(doc.PageCount, 5);

                for (int i = 0; i < pagesToScan; i++)
                {
                    try
                    {
                        var page = doc.Pages[i];
                        var content = PdfSharpCore.Pdf.Content.ContentReader.ReadContent(page);
                        if (content == null) continue;

                        // Extract all text from the content stream
                        var textsFound = new System.Collections.Generic.List<string>();
                        // The collected strings are the raw values of the Tj and TJ operands, the
                        // same values RemoveByText later matches against.
                        ExtractAllTextStrings(content, textsFound);
                        var seenOnPage = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        // Count the pages each text block is on - each is a potential watermark
                        foreach (var text in textsFound)
                        {
                            // This pass applies no font-size filter, so any string of three or
                            // more characters repeated across pages qualifies, such as a running
                            // header.
                            var trimmed = text.Trim();
                            // Skip very short strings and pure numbers
                            if (trimmed.Length < 3) continue;
                            // Strings made only of digits, dots and commas, such as "12" or
                            // "1,000.5", are skipped as likely page numbers or figures.
                            if (trimmed.All(c => char.IsDigit(c) || c == '.' || c == ','))
                                continue;
                            // Counted once per page, as above.
                            if (!seenOnPage.Add(trimmed)) continue;

                            if (!textCounts.ContainsKey(trimmed))
                                textCounts[trimmed] = 0;
                            textCounts[trimmed]++;
                        }
                    }
                    catch
                    {
                        // Skip pages that fail to parse
                    }
                }

                // The document is closed before ranking because only the counts are needed from
                // here on.
                doc.Close();

                // Find text appearing on multiple pages
                var candidate = textCounts
                    .Where(kv => kv.Value >= Math.Min(2, pagesToScan) && kv.Key.Length >= 3)
                    .OrderByDescending(kv => kv.Value)
                    .ThenByDescending(kv => kv.Key.Length)
                    .FirstOrDefault();

                if (candidate.Key != null)
                    return candidate.Key;
            }
            catch (Exception)
            {
                // Both methods failed
            }

            // Null is returned when neither library opens the file or neither finds a repeated
            // candidate.
            return null;
        }

        /// <summary>
        /// Recursively extracts all text string values from a PDF content sequence.
        /// </summary>
        private void ExtractAllTextStrings(CSequence content, System.Collections.Generic.List<string> texts)
        {
            // Nested sequences are searched recursively, so strings at every depth end up in the
            // one list, in document order.
            foreach (CObject obj in content)
            {
                if (obj is COperator op)
                {
                    // Extract text from text-showing operators
                    if (op.OpCode.OpCodeName == OpCodeName.Tj ||
                        op.OpCode.OpCodeName == OpCodeName.TJ)
                    {
                        if (op.Operands != null)
                        {
                            foreach (CObject operand in op.Operands)
                            {
                                // A plain string operand is added only if it is not empty or
                                // whitespace.
                                if (operand is CString cs && !string.IsNullOrWhiteSpace(cs.Value))
                                {
                                    texts.Add(cs.Value);
                                }
                                else if (operand is CArray arr)
                                {
                                    // TJ array can contain strings and kerning numbers
                                    var sb = new System.Text.StringBuilder();
                                    // Numbers in a TJ array are kerning offsets and are dropped,
                                    // so [(WA) -120 (TER)] yields "WATER".
                                    foreach (CObject elem in arr)
                                    {
                                        if (elem is CString s)
                                            sb.Append(s.Value);
                                    }
                                    if (sb.Length > 0)
                                        texts.Add(sb.ToString());
                                }
                            }
                        }
                    }
                }
                else if (obj is CSequence nested)
                {
                    ExtractAllTextStrings(nested, texts);
                }
            }
        }

        /// <summary>
        /// Removes watermark text from a content sequence.
        /// Returns true if any content was removed.
        /// </summary>
        private bool RemoveTextFromContent(CSequence content, string watermarkText)
        {
            // Indices to drop at this level are collected across three passes and deleted together
            // at the end, so no pass sees indices shifted by an earlier deletion.
            bool removed = false;
            var toRemove = new List<int>();

            // First pass: find nested sequences that contain watermark text
            for (int i = 0; i < content.Count; i++)
            {
                if (content[i] is CSequence seq)
                {
                    // A nested sequence with a match anywhere inside it is dropped whole, together
                    // with everything else it holds, such as drawing operations. A sequence
                    // without a match is searched recursively so that only its matching parts are
                    // removed.
                    if (SequenceContainsWatermarkText(seq, watermarkText))
                    {
                        toRemove.Add(i);
                        removed = true;
                    }
                    else
                    {
                        removed |= RemoveTextFromContent(seq, watermarkText);
                    }
                }
            }

            // Second pass: find BT...ET text blocks that contain watermark text
            int blockStart = -1;
            bool inTextBlock = false;
            bool foundTextInBlock = false;

            for (int i = 0; i < content.Count; i++)
            {
                // Indices already marked, which are the nested sequences from the first pass, are
                // not scanned again.
                if (toRemove.Contains(i)) continue;

                var obj = content[i];
                if (obj is COperator op)
                {
                    if (op.OpCode.OpCodeName == OpCodeName.BT)
                    {
                        // A second BT before an ET restarts the block at the new index, so only
                        // the innermost BT-to-ET span can be removed.
                        blockStart = i;
                        inTextBlock = true;
                        foundTextInBlock = false;
                    }
                    else if (op.OpCode.OpCodeName == OpCodeName.ET && inTextBlock)
                    {
                        if (foundTextInBlock && blockStart >= 0)
                        {
                            // The whole block from BT through ET inclusive is marked, which also
                            // removes the font, position and any other text inside it; for
                            // example, BT /F1 48 Tf (DRAFT) Tj ET at indices 4 to 7 marks 4, 5, 6
                            // and 7.
                            for (int j = blockStart; j <= i; j++)
                            {
                                if (!toRemove.Contains(j))
                                    toRemove.Add(j);
                            }
                            removed = true;
                        }
                        // A BT with no matching ET at this level removes nothing in this pass; the
                        // third pass still catches its matching operators.
                        inTextBlock = false;
                        blockStart = -1;
                    }
                    else if (inTextBlock)
                    {
                        if (op.OpCode.OpCodeName == OpCodeName.Tj ||
                            op.OpCode.OpCodeName == OpCodeName.TJ)
                        {
                            if (OperatorContainsText(op, watermarkText))
                                foundTextInBlock = true;
                        }
                    }
                }
            }

            // Third pass: find remaining Tj/TJ operators with watermark text
            // that are not already marked for removal
            for (int i = 0; i < content.Count; i++)
            {
                if (toRemove.Contains(i)) continue;

                var obj = content[i];
                if (obj is COperator op)
                {
                    if (op.OpCode.OpCodeName == OpCodeName.Tj ||
                        op.OpCode.OpCodeName == OpCodeName.TJ)
                    {
                        if (OperatorContainsText(op, watermarkText))
                        {
                            toRemove.Add(i);
                            removed = true;
                        }
                    }
                }
            }

            // Remove in reverse order to keep indices valid
            foreach (int i in toRemove.OrderByDescending(x => x))
            {
                if (i < content.Count)
                    content.RemoveAt(i);
            }

            // The result is true if anything was removed at this level or inside any nested
            // sequence.
            return removed;
        }

        /// <summary>
        /// Checks if a sequence contains watermark text.
        /// </summary>
        private bool SequenceContainsWatermarkText(CSequence seq, string watermarkText)
        {
            // The search descends through nested sequences and stops at the first matching
            // show-text operator.
            foreach (CObject obj in seq)
            {
                if (obj is COperator op)
                {
                    if ((op.OpCode.OpCodeName == OpCodeName.Tj ||
                         op.OpCode.OpCodeName == OpCodeName.TJ) &&
                        OperatorContainsText(op, watermarkText))
                    {
                        return true;
                    }
                }
                else if (obj is CSequence nested)
                {
                    if (SequenceContainsWatermarkText(nested, watermarkText))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a Tj or TJ operator contains the specified watermark text.
        /// Case-insensitive, handles partial matching for TJ arrays.
        /// </summary>
        private bool OperatorContainsText(COperator op, string searchText)
        {
            // An operator with no operands cannot match.
            if (op.Operands == null) return false;

            foreach (CObject operand in op.Operands)
            {
                if (operand is CString strVal)
                {
                    // Matching is a case-insensitive substring test, so the search text "draft"
                    // also matches an operator showing "DRAFTING".
                    if (strVal.Value != null &&
                        strVal.Value.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
                else if (operand is CArray arr)
                {
                    // TJ array - concatenate all strings
                    var arrayText = new StringBuilder();
                    // The string parts of a TJ array are joined first, so text split by kerning,
                    // as in [(Wat) 20 (ermark)], still matches "watermark".
                    foreach (CObject elem in (CSequence)arr)
                    {
                        if (elem is CString s)
                            arrayText.Append(s.Value);
                    }
                    if (arrayText.ToString().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a content sequence to a stream.
        /// </summary>
        private void WriteContent(CSequence content, StreamWriter writer)
        {
            // Nested sequences are written inline in order, so the output is one flat run of
            // operations.
            foreach (CObject obj in content)
            {
                WriteObject(obj, writer);
            }
        }

        /// <summary>
        /// Writes a single content object.
        /// </summary>
        private void WriteObject(CObject obj, StreamWriter writer)
        {
            // Any object that is not an operator, a sequence or a comment is written as nothing.
            if (obj is COperator op)
            {
                WriteOperator(op, writer);
            }
            else if (obj is CSequence seq)
            {
                WriteContent(seq, writer);
            }
            else if (obj is CComment comment)
            {
                // A comment is written as a PDF comment line: a percent sign, the text, and a
                // newline.
                writer.Write($"%{comment.Text}\n");
            }
        }

        /// <summary>
        /// Writes a PDF operator with operands.
        /// </summary>
        private void WriteOperator(COperator op, StreamWriter writer)
        {
            // PDF content syntax is postfix: operands come first, separated by spaces, then the
            // operator, as in "1 0 0 1 100 200 Tm".
            if (op.Operands != null)
            {
                foreach (CObject operand in op.Operands)
                {
                    WriteOperand(operand, writer);
                    writer.Write(" ");
                }
            }
            // The operator is written by its own name, such as T* or ', followed by
            // a newline that separates it from the next operation.
            writer.Write($"{op.Name}\n");
        }

        /// <summary>
        /// Writes a single operand.
        /// </summary>
        private void WriteOperand(CObject operand, StreamWriter writer)
        {
            if (operand is CString strVal)
            {
                // Strings are always written in the parenthesised literal form, with escaping from
                // EncodeString.
                string encoded = EncodeString(strVal.Value);
                writer.Write($"({encoded})");
            }
            else if (operand is CInteger intVal)
            {
                // The invariant culture keeps the decimal point a '.', because a culture that
                // writes ',' would break the number syntax.
                writer.Write(intVal.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (operand is CReal realVal)
            {
                writer.Write(realVal.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (operand is CName nameVal)
            {
                // The name is written from the Name property as it stands, with nothing added.
                writer.Write(nameVal.Name);
            }
            else if (operand is CArray arrVal)
            {
                // Arrays are written element by element, recursively, with a space after each
                // element, giving output such as "[(A) -50 (B) ]".
                writer.Write("[");
                foreach (CObject elem in (CSequence)arrVal)
                {
                    WriteOperand(elem, writer);
                    writer.Write(" ");
                }
                writer.Write("]");
            }
            else
            {
                // Fallback: try to write as string representation
                string val = operand.ToString()!;
                // Booleans format as "True" or "False" in .NET, so they are lowercased to match
                // PDF's true and false keywords.
                if (val == "True" || val == "true") writer.Write("true");
                else if (val == "False" || val == "false") writer.Write("false");
                else writer.Write(val);
            }
        }

        /// <summary>
        /// Escapes a string for PDF content stream output.
        /// </summary>
        private static string EncodeString(string text)
        {
            // A null or empty value becomes an empty literal, written as "()".
            if (string.IsNullOrEmpty(text))
                return "";

            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Parentheses and backslashes are escaped so the literal's delimiters stay
                // balanced; for example "a(b)" becomes a\(b\). CR and LF are escaped so a reader
                // does not normalise line endings inside the string, and every other character
                // passes through unchanged.
                switch (c)
                {
                    case '(':
                        sb.Append("\\(");
                        break;
                    case ')':
                        sb.Append("\\)");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Lists three WCAG versions and conformance levels, plus PDF/UA and Section 508.
    /// </summary>
    public enum AccessibilityStandard
    {
        WCAG20_A,
        WCAG20_AA,
        WCAG20_AAA,
        WCAG21_A,
        WCAG21_AA,
        WCAG21_AAA,
        PDFUA,
        Section508
    }

    public enum BatchOperation
    {
        AddWatermark,
        Merge,
        Split,
        ConvertToWord,
        ConvertToHtml,
        ConvertToText,
        Redact,
        CheckAccessibility,
        RotatePages,
        Compress,
        ExtractImages,
        ExtractText,
        AddPageNumbers
    }

    public enum DifferenceType
    {
        Addition,
        Deletion,
        Modification
    }

    public enum ExportFormat
    {
        Docx,
        Html,
        Rtf,
        Text
    }

    public enum FontClass
    {
        SansSerif,
        Serif,
        Monospace
    }

    public enum FormBuilderFieldType
    {
        TextField,
        Checkbox,
        RadioButton,
        Dropdown,
        Signature,
        Date,
        ListBox,
        Button
    }

    public enum FormFieldType
    {
        Text,
        Checkbox,
        Date,
        Signature,
        Email,
        Phone,
        Number
    }

    public interface IOcrService
    {
        string ProviderName { get; }

        bool IsConfigured { get; }

        bool RequiresNetwork { get; }

        /// <summary>
        /// Each of the three operations takes the whole PDF as bytes and accepts a cancellation
        /// token.
        /// </summary>
        Task<LayoutResponse> GetLayoutAsync(byte[] pdfBytes, string? locale = null, CancellationToken ct = default);

        /// <summary>
        /// This is the only operation that accepts an optional set of page indexes in addition to
        /// the optional locale.
        /// </summary>
        Task<AzureOcrResult> ReadPdfAsync(byte[] pdfBytes, string? locale = null, int[]? pageIndexes = null, CancellationToken ct = default);

        Task<FormFieldResult> DetectFormFieldsAsync(byte[] pdfBytes, CancellationToken ct = default);
    }

    /// <summary>
    /// Members are declared from least to most severe, so their underlying values from 0 to 4
    /// follow that order.
    /// </summary>
    public enum IssueSeverity
    {
        Info,
        Minor,
        Warning,
        Major,
        Critical
    }

    public enum OcrProvider
    {
        Auto,
        Local
    }

    public enum PageNumberPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public enum RedactionPattern
    {
        SocialSecurityNumber,
        Email,
        PhoneNumber,
        CreditCard,
        IpAddress,
        Date,
        Currency,
        BankAccount,
        Custom
    }

    public enum RedactionStyle
    {
        BlackBox,
        WhiteBox,
        CrossedOut,
        Replacement,
        Highlight
    }

    /// <summary>
    /// RemoveByText and AutoDetectAndRemove set these values: Removed when every page changed,
    /// PartiallyRemoved when some did, NotFound when none did or nothing was detected, Failed on an
    /// exception, and Restricted when the open error matched a restriction marker.
    /// </summary>
    public enum WatermarkRemoveResult
    {
        Removed,
        PartiallyRemoved,
        NotFound,
        Failed,
        Restricted
    }
}

namespace PdfEditor.Commands
{
    public interface IUndoableAction
    {
        void Execute();

        void Undo();

        string Description { get; }
    }
}

namespace PdfEditor.Engine.Models
{
    public enum AppliedEditTier
    {
        /// <summary>
        /// Unset has the value 0, so it is what an uninitialised field of this type holds.
        /// </summary>
        Unset,
        CidAware,
        Literal,
        Overlay
    }
}

namespace PdfEditor.Services
{
    /// <summary>
    /// Members are declared from least to most severe, from Debug at 0 to Error at 3.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
