/*
 * Applies text edits to a PDF by rewriting the strings of Tj and TJ operators inside parsed page
 * content streams, and otherwise hands the same edits to a PdfEditService fallback. Both public
 * apply methods end up in TryDirectEditBytes, which opens the document for modification and runs
 * each edit through TryEditTextInContentStream. For a page where a match is found, the parsed
 * operators are written back out by WriteContent, WriteObject and WriteOperand and stored as the
 * page's single content stream. A null result from that path, or any exception, sends the caller
 * to the fallback. CanDirectEdit and GetEditStats open the document read-only and walk the same
 * operator trees to report on its text and Do operators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.AI;

/// <summary>
/// 直接PDF编辑服务
/// 支持三种模式：
/// 1. 直接编辑模式 - 修改PDF内容流中的文本（优先）
/// 2. 覆盖模式 - 保留原内容，覆盖新内容（兜底）
/// 3. 自动模式 - 先尝试直接编辑，失败时使用覆盖模式
/// </summary>
public class DirectPdfEditService
{
    /// <summary>
    /// In the public methods Direct and Auto behave the same: both try content-stream editing and
    /// fall back. Only Overlay goes straight to the fallback.
    /// </summary>
    public enum EditMode { Direct, Overlay, Auto }
    
    /// <summary>
    /// Created once in the constructor and reused by every call that takes the fallback path.
    /// </summary>
    private readonly PdfEditService _fallbackService;

    public DirectPdfEditService()
    {
        _fallbackService = new PdfEditService();
    }

    /// <summary>
    /// 应用编辑（自动选择最佳方式）
    /// </summary>
    public void ApplyEditsAndSave(
        string sourcePdfPath, 
        string outputPdfPath, 
        IEnumerable<TextEdit> edits,
        EditMode mode = EditMode.Auto)
    {
        if (mode == EditMode.Auto || mode == EditMode.Direct)
        {
            // Exceptions from direct editing, including file reads and writes, are swallowed here
            // so that control reaches the fallback below, which still gets the untouched source
            // path.
            try
            {
                if (TryDirectEdit(sourcePdfPath, outputPdfPath, edits))
                {
                    return; // 直接编辑成功
                }
            }
            catch
            {
                // 直接编辑失败，走兜底方案
            }
        }

        // 兜底：使用覆盖模式
        _fallbackService.ApplyEditsAndSave(sourcePdfPath, outputPdfPath, edits);
    }

    /// <summary>
    /// 应用编辑（返回字节数组）
    /// </summary>
    public byte[] ApplyEditsToBytes(
        byte[] pdfBytes, 
        IEnumerable<TextEdit> edits,
        EditMode mode = EditMode.Auto)
    {
        if (mode == EditMode.Auto || mode == EditMode.Direct)
        {
            try
            {
                // Null means no edit matched any text-showing operator, so the overlay path runs
                // instead.
                var result = TryDirectEditBytes(pdfBytes, edits);
                if (result != null)
                {
                    return result;
                }
            }
            catch
            {
                // 回退
            }
        }

        // Reached for Overlay mode, for a null result, or after an exception; the fallback
        // receives the original bytes and the full edit argument.
        return _fallbackService.ApplyEditsToBytes(pdfBytes, edits);
    }

    /// <summary>
    /// 尝试直接编辑PDF（修改内容流）
    /// </summary>
    private bool TryDirectEdit(string sourcePath, string outputPath, IEnumerable<TextEdit> edits)
    {
        // The whole file is read into memory. The output file is written only when at least one
        // edit matched, so a false return leaves it unwritten by this step.
        var bytes = File.ReadAllBytes(sourcePath);
        var result = TryDirectEditBytes(bytes, edits);
        
        if (result != null)
        {
            File.WriteAllBytes(outputPath, result);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// 字节数组版本的直接编辑
    /// </summary>
    private byte[]? TryDirectEditBytes(byte[] pdfBytes, IEnumerable<TextEdit> edits)
    {
        using var inputStream = new MemoryStream(pdfBytes);
        // Modify mode is needed so that page contents can be replaced and the document saved
        // again.
        using var document = PdfReader.Open(inputStream, PdfDocumentOpenMode.Modify);

        var editList = edits.ToList();
        int appliedCount = 0;

        // Edits are applied in list order to the same in-memory document, so later edits work on
        // pages already changed by earlier ones.
        foreach (var edit in editList)
        {
            if (TryEditTextInContentStream(document, edit))
            {
                appliedCount++;
            }
        }

        // 只有至少应用了一个编辑才保存
        if (appliedCount > 0)
        {
            // Once any edit matched, the saved result holds only the edits that matched; the
            // others are not passed to the fallback. The false argument to Save leaves the memory
            // stream open for ToArray.
            using var outputStream = new MemoryStream();
            document.Save(outputStream, false);
            return outputStream.ToArray();
        }

        // 没有应用任何编辑，返回null表示需要走覆盖模式
        return null;
    }

    /// <summary>
    /// 尝试在内容流中编辑文本
    /// </summary>
    private bool TryEditTextInContentStream(PdfDocument document, TextEdit edit)
    {
        // An out-of-range page index counts as not applied rather than throwing.
        if (edit.PageIndex < 0 || edit.PageIndex >= document.PageCount)
            return false;

        var page = document.Pages[edit.PageIndex];
        
        try
        {
            // 读取页面内容
            var content = ContentReader.ReadContent(page);
            if (content == null)
                return false;

            // 尝试替换文本
            if (SearchAndReplaceText(content, edit.OriginalText, edit.NewText))
            {
                // 重新编码内容
                using var stream = new MemoryStream();
                // ASCII is enough because EncodeString emits only printable ASCII for string
                // operands; the rest of the output is numbers, names, operator names and ToString
                // text.
                using var writer = new StreamWriter(stream, System.Text.Encoding.ASCII);
                
                WriteContent(content, writer);
                writer.Flush();

                var contentBytes = stream.ToArray();
                // All of the page's content streams are replaced by a single stream before the
                // rewritten bytes replace its value.
                page.Contents.ReplaceContent(content).Stream.Value = contentBytes;
                
                // The page's content has been replaced only when a match was found; on no match
                // the page is left as it was read.
                return true;
            }
        }
        catch
        {
            // 编辑失败
        }

        return false;
    }

    /// <summary>
    /// 在内容流中搜索并替换文本
    /// </summary>
    private bool SearchAndReplaceText(CSequence content, string searchText, string replaceText)
    {
        bool found = false;

        // Walks the parsed tree recursively, descending into nested sequences so that text
        // operators at any depth are reached.
        foreach (var obj in content)
        {
            if (obj is COperator op)
            {
                // Tj 和 TJ 是文本显示操作符
                if (op.OpCode.OpCodeName == OpCodeName.Tj || op.OpCode.OpCodeName == OpCodeName.TJ)
                {
                    // The |= on bool always evaluates its right side, so every Tj and TJ on the
                    // page is processed even after a first match, and all occurrences are
                    // replaced.
                    found |= ReplaceInOperator(op, searchText, replaceText);
                }
            }
            else if (obj is CSequence subSeq)
            {
                found |= SearchAndReplaceText(subSeq, searchText, replaceText);
            }
        }

        return found;
    }

    /// <summary>
    /// 在操作符中替换文本
    /// </summary>
    private bool ReplaceInOperator(COperator op, string searchText, string replaceText)
    {
        // An operator without operands cannot hold text and reports no match.
        if (op.Operands == null || op.Operands.Count == 0)
            return false;

        bool found = false;

        foreach (var operand in op.Operands)
        {
            if (operand is CString cstr)
            {
                // 简单字符串
                string value = cstr.Value;
                // Matching uses one operand's decoded value at a time, so text split across
                // separate Tj operators is not found. An empty search text passes Contains but
                // makes Replace throw; that exception reaches the catch in
                // TryEditTextInContentStream, which reports the edit as not applied.
                if (value.Contains(searchText))
                {
                    cstr.Value = value.Replace(searchText, replaceText);
                    found = true;
                }
            }
            else if (operand is CArray arr)
            {
                // TJ 操作符的数组参数
                found |= ReplaceInArray(arr, searchText, replaceText);
            }
        }

        return found;
    }

    /// <summary>
    /// 在数组操作数中替换文本
    /// </summary>
    private bool ReplaceInArray(CArray arr, string searchText, string replaceText)
    {
        // TJ数组中的字符串元素可能需要合并后再搜索
        var allText = new System.Text.StringBuilder();
        // Only string elements are collected; numeric kerning adjustments between them are skipped
        // and never changed.
        var cstrList = new List<(int index, CString cstr)>();

        // 收集所有字符串
        for (int i = 0; i < arr.Count; i++)
        {
            if (arr[i] is CString cstr)
            {
                cstrList.Add((i, cstr));
                allText.Append(cstr.Value);
            }
        }

        // For example, [(Hel) -120 (lo)] gives the combined text "Hello", which is used only to
        // decide whether the array is worth changing.
        string combinedText = allText.ToString();
        
        // 检查是否包含搜索文本
        if (!combinedText.Contains(searchText))
            return false;

        // 先尝试在单个字符串中替换
        foreach (var (index, cstr) in cstrList)
        {
            // Only the first string that holds the whole search text is changed, and the method
            // returns at once. Later strings are left alone even if they also contain it.
            if (cstr.Value.Contains(searchText))
            {
                // 在单个字符串中找到，直接替换
                cstr.Value = cstr.Value.Replace(searchText, replaceText);
                return true;
            }
        }

        // 如果分散在多个字符串中，尝试重建
        // 简化处理：替换第一个字符串为完整新文本，其余设为空
        string newCombinedText = combinedText.Replace(searchText, replaceText);
        // Worked example: searching "Hello" in [(Hel) -120 (lo)] with replacement "Hi" finds no
        // single string that matches. The first string becomes "Hi", the second becomes "", and
        // the -120 adjustment stays between them. All text from the later strings moves into the
        // first one.
        if (newCombinedText != combinedText && cstrList.Count > 0)
        {
            cstrList[0].cstr.Value = newCombinedText;
            for (int i = 1; i < cstrList.Count; i++)
            {
                cstrList[i].cstr.Value = "";
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// 将内容流写入
    /// </summary>
    private void WriteContent(CSequence content, StreamWriter writer)
    {
        foreach (var obj in content)
        {
            WriteObject(obj, writer);
        }
    }

    /// <summary>
    /// 写入内容流对象
    /// </summary>
    private void WriteObject(CObject obj, StreamWriter writer)
    {
        // Objects that are neither operators, sequences nor comments produce no output.
        switch (obj)
        {
            case COperator op:
                WriteOperator(op, writer);
                break;
            case CSequence seq:
                WriteContent(seq, writer);
                break;
            case CComment cmt:
                // In content-stream syntax % starts a comment that runs to the end of the line, so
                // the newline ends it.
                writer.Write($"%{cmt.Text}\n");
                break;
        }
    }

    /// <summary>
    /// 写入操作符
    /// </summary>
    private void WriteOperator(COperator op, StreamWriter writer)
    {
        if (op.Operands != null)
        {
            foreach (var operand in op.Operands)
            {
                WriteOperand(operand, writer);
                // Each operand is followed by a space and the operator name ends the line. For
                // example, a Tj whose string is A(b) is written as "(A\(b\)) Tj".
                writer.Write(" ");
            }
        }

        // 写入操作符本身的名字（如 T*、'、f*）
        writer.Write($"{op.OpCode.Name}\n");
    }

    /// <summary>
    /// 写入操作数
    /// </summary>
    private void WriteOperand(CObject operand, StreamWriter writer)
    {
        switch (operand)
        {
            case CString cstr:
                // 转义特殊字符
                string escaped = EncodeString(cstr.Value);
                writer.Write($"({escaped})");
                break;
            case CInteger ci:
                // The invariant culture keeps '.' as the decimal separator whatever the thread
                // culture is, as content-stream numbers require.
                writer.Write(ci.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                break;
            case CReal cr:
                writer.Write(cr.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                break;
            case CName cn:
                writer.Write(cn.Name);
                break;
            case CArray ca:
                // Array elements go through the same method, so strings inside a TJ array get the
                // same escaping.
                writer.Write("[");
                foreach (var item in ca)
                {
                    WriteOperand(item, writer);
                    writer.Write(" ");
                }
                writer.Write("]");
                break;
            default:
                // Any other operand kind is written through its ToString text.
                var rawStr = operand.ToString();
                // CBoolean 的值为 "True"/"False"（首字母大写），但PDF规范需要小写
                if (rawStr == "True" || rawStr == "true")
                    writer.Write("true");
                else if (rawStr == "False" || rawStr == "false")
                    writer.Write("false");
                else
                    writer.Write(rawStr);
                break;
        }
    }

    /// <summary>
    /// 编码PDF字符串（处理括号和反斜杠）
    /// </summary>
    private string EncodeString(string text)
    {
        var sb = new System.Text.StringBuilder();
        foreach (char c in text)
        {
            switch (c)
            {
                // Parentheses and the backslash are escaped so that the literal string stays
                // balanced and can be parsed again.
                case '(': sb.Append("\\("); break;
                case ')': sb.Append("\\)"); break;
                case '\\': sb.Append("\\\\"); break;
                case '\r': sb.Append("\\r"); break;
                case '\n': sb.Append("\\n"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    // Characters outside printable ASCII are written as a backslash and an octal
                    // code padded to three digits. For example, 'é' (233) becomes \351 and a
                    // control char 7 becomes \007. An escape holds one byte, so a char above 255
                    // is written as its two bytes, high byte first: '中' becomes \116\055.
                    if (c > 255)
                    {
                        sb.Append("\\" + Convert.ToString(c >> 8, 8).PadLeft(3, '0'));
                        sb.Append("\\" + Convert.ToString(c & 0xFF, 8).PadLeft(3, '0'));
                    }
                    else if (c < 32 || c > 126)
                    {
                        // 非ASCII字符，使用八进制转义
                        sb.Append("\\" + Convert.ToString((int)c, 8).PadLeft(3, '0'));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 检查PDF是否支持直接编辑
    /// </summary>
    public bool CanDirectEdit(byte[] pdfBytes)
    {
        // Any failure to open or parse the document yields false instead of an exception.
        try
        {
            using var ms = new MemoryStream(pdfBytes);
            using var doc = PdfReader.Open(ms, PdfDocumentOpenMode.ReadOnly);
            
            // Stops at the first page whose content holds a Tj or TJ operator.
            foreach (var page in doc.Pages)
            {
                var content = ContentReader.ReadContent(page);
                if (content != null && HasEditableText(content))
                {
                    return true;
                }
            }
        }
        catch
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// 检查内容流是否包含可编辑文本
    /// </summary>
    private bool HasEditableText(CSequence content)
    {
        foreach (var obj in content)
        {
            if (obj is COperator op)
            {
                if (op.OpCode.OpCodeName == OpCodeName.Tj || op.OpCode.OpCodeName == OpCodeName.TJ)
                    return true;
            }
            else if (obj is CSequence subSeq && HasEditableText(subSeq))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 获取编辑统计
    /// </summary>
    public DirectEditStats GetEditStats(byte[] pdfBytes)
    {
        var stats = new DirectEditStats();
        
        try
        {
            using var ms = new MemoryStream(pdfBytes);
            using var doc = PdfReader.Open(ms, PdfDocumentOpenMode.ReadOnly);
            
            // Set before the page walk, so it is kept even if a later page fails to parse.
            stats.PageCount = doc.PageCount;
            
            foreach (var page in doc.Pages)
            {
                var content = ContentReader.ReadContent(page);
                if (content != null)
                {
                    AnalyzeContent(content, stats);
                }
            }

            // Set only when the walk finishes. After an exception it stays false, and the counts
            // gathered so far remain next to Error.
            stats.SupportsDirectEdit = stats.TextOperatorCount > 0;
        }
        catch (Exception ex)
        {
            stats.Error = ex.Message;
        }

        return stats;
    }

    private void AnalyzeContent(CSequence content, DirectEditStats stats)
    {
        foreach (var obj in content)
        {
            if (obj is COperator op)
            {
                // Tj and TJ are counted together. Every Do operator adds to ImageCount, whatever
                // object it draws.
                stats.TextOperatorCount += op.OpCode.OpCodeName is OpCodeName.Tj or OpCodeName.TJ ? 1 : 0;
                stats.ImageCount += op.OpCode.OpCodeName == OpCodeName.Do ? 1 : 0;
            }
            else if (obj is CSequence seq)
            {
                AnalyzeContent(seq, stats);
            }
        }
    }
}

/// <summary>
/// Plain result holder filled by GetEditStats; Error stays null unless opening or parsing threw.
/// </summary>
public class DirectEditStats
{
    public int PageCount { get; set; }
    public int TextOperatorCount { get; set; }
    public int ImageCount { get; set; }
    public bool SupportsDirectEdit { get; set; }
    public string? Error { get; set; }
}
