using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfEditor.Engine.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using SkiaSharp;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Writes edit operations into a PDF. A text replacement tries three tiers in turn:
    /// CID-aware (the new text encoded in the block's own composite font, extended with new
    /// glyphs when needed), literal (the string of a simple font rewritten in place), and overlay
    /// (the old string emptied or covered, the new text drawn on top).
    /// </summary>
    public class PdfWriter
    {
        public sealed class ApplyEditsResult
        {
            public int TotalEdits { get; set; }
            public int FailedOperations { get; set; }
            public int OverlayFallbacks { get; set; }
            public int LiteralReplacements { get; set; }
            public int CidAwareReplacements { get; set; }
        }

        private static readonly Encoding Latin1 = Encoding.Latin1;
        private readonly PdfGlyphPainter _glyphPainter = new();

        /// <summary>A string shown by Tj, ', " or TJ: its token span, bytes and font resource.</summary>
        private sealed class ShownString
        {
            public int Start, Length;
            public byte[] Bytes = Array.Empty<byte>();
            public string FontRes = "";
            public bool IsArray;
        }

        public ApplyEditsResult ApplyEdits(string sourcePath, List<EditOperation> ops, string outputPath)
        {
            var result = new ApplyEditsResult { TotalEdits = ops.Count };
            // The file is read whole first, so the output may overwrite the source.
            using var doc = PdfReader.Open(new MemoryStream(File.ReadAllBytes(sourcePath)), PdfDocumentOpenMode.Modify);

            // Re-editing a block queues a new replacement with the same original; only the last
            // one is written, and the earlier ones report its outcome.
            var replaces = ops.OfType<TextReplaceOperation>().ToList();
            var superseded = replaces
                .Where(r => replaces.LastOrDefault(o => ReferenceEquals(o.Original, r.Original)) != r)
                .ToList();

            foreach (var pageOps in ops.Where(o => !superseded.Contains(o)).GroupBy(o => o.PageIndex))
            {
                if (pageOps.Key < 0 || pageOps.Key >= doc.PageCount)
                {
                    foreach (var op in pageOps) Fail(op, result);
                    continue;
                }
                var page = doc.Pages[pageOps.Key];
                RewriteStrings(doc, page, pageOps.OfType<TextReplaceOperation>().ToList(), result);

                var drawn = pageOps.Where(o => o is not TextReplaceOperation r || r.AppliedTier == AppliedEditTier.Overlay).ToList();
                if (drawn.Count == 0) continue;
                using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
                foreach (var op in drawn)
                {
                    try
                    {
                        switch (op)
                        {
                            case WhiteoutOperation w:
                                gfx.DrawRectangle(Brush(w.Fill), w.Area.X, w.Area.Y, w.Area.Width, w.Area.Height);
                                break;
                            case TextAddOperation a:
                                gfx.DrawString(a.Text, new XFont(Family(a.FontName), a.FontSize), Brush(a.Color),
                                    a.Position.X, a.Position.Y);
                                break;
                            case TextReplaceOperation r:
                                DrawOverlay(gfx, r);
                                r.MutationSucceeded = true;
                                result.OverlayFallbacks++;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        PdfRenderEngine.LogToFile($"PdfWriter: {op.GetType().Name} on page {op.PageIndex} failed: {ex.Message}");
                        if (op is TextReplaceOperation r) r.AppliedTier = AppliedEditTier.Unset;
                        Fail(op, result);
                    }
                }
            }

            foreach (var r in superseded)
            {
                var last = replaces.Last(o => ReferenceEquals(o.Original, r.Original));
                r.AppliedTier = last.AppliedTier;
                r.MutationSucceeded = last.MutationSucceeded;
            }
            doc.Save(outputPath);
            return result;
        }

        private static void Fail(EditOperation op, ApplyEditsResult result)
        {
            if (op is TextReplaceOperation r) r.MutationSucceeded = false;
            result.FailedOperations++;
        }

        /// <summary>
        /// Tier 1 and 2: rewrites the shown strings of the page's content in place. Replacements
        /// written there are counted; the rest are set to the overlay tier.
        /// </summary>
        private void RewriteStrings(PdfDocument doc, PdfPage page, List<TextReplaceOperation> replaces, ApplyEditsResult result)
        {
            if (replaces.Count == 0) return;
            var content = page.Contents.CreateSingleContent();
            string s = Latin1.GetString(content.Stream.UnfilteredValue);
            var shown = ScanShownStrings(s);
            var fonts = page.Elements.GetDictionary("/Resources")?.Elements.GetDictionary("/Font");
            var maps = new Dictionary<PdfDictionary, CidToUnicodeMap>();
            var edits = new List<(int start, int length, string text)>();
            var used = new HashSet<int>();

            foreach (var op in replaces)
            {
                if (op.Original == null) { Fail(op, result); continue; }
                op.AppliedTier = Rewrite(op, shown, fonts, maps, edits, used);
                if (op.AppliedTier == AppliedEditTier.CidAware) result.CidAwareReplacements++;
                else if (op.AppliedTier == AppliedEditTier.Literal) result.LiteralReplacements++;
                else { op.AppliedTier = AppliedEditTier.Overlay; continue; }
                op.MutationSucceeded = true;
            }
            if (edits.Count == 0) return;

            var sb = new StringBuilder(s);
            foreach (var e in edits.OrderByDescending(e => e.start))
                sb.Remove(e.start, e.length).Insert(e.start, e.text);
            content.Stream.Value = Latin1.GetBytes(sb.ToString());
            content.Elements.Remove("/Filter");
            content.Elements.SetInteger("/Length", content.Stream.Value.Length);
            doc.Internals.AddObject(content);
            page.Contents.Elements.Clear();
            page.Contents.Elements.Add(content.Reference);
        }

        /// <summary>
        /// Finds the run of consecutive strings in one font that shows the block's original text
        /// and writes the new text into its first string, emptying the others. Returns the tier
        /// written, Overlay when the run was found but the new text could not be encoded (the old
        /// text is emptied so the overlay does not sit on top of it), or Unset when not found.
        /// </summary>
        private static AppliedEditTier Rewrite(TextReplaceOperation op, List<ShownString> shown, PdfDictionary? fonts,
            Dictionary<PdfDictionary, CidToUnicodeMap> maps, List<(int, int, string)> edits, HashSet<int> used)
        {
            string want = Squash(op.OriginalText);
            if (want.Length == 0 || fonts == null) return AppliedEditTier.Unset;
            string fontName = op.Original.FontName ?? "";

            for (int k = 0; k < shown.Count; k++)
            {
                var fontDict = Resolve(fonts.Elements[shown[k].FontRes]) as PdfDictionary;
                if (fontDict == null || used.Contains(k)) continue;
                if (fontName.Length > 0 && (fontDict.Elements.GetName("/BaseFont") ?? "").TrimStart('/') != fontName) continue;
                bool composite = fontDict.Elements.GetName("/Subtype") == "/Type0";
                CidToUnicodeMap? map = null;
                if (composite && !maps.TryGetValue(fontDict, out map))
                    maps[fontDict] = map = CidToUnicodeMap.ForFont(fontDict);

                // Extend the run while its text stays a prefix of the wanted text.
                string acc = "";
                int m = k - 1;
                while (acc.Length < want.Length && m + 1 < shown.Count && !used.Contains(m + 1)
                       && shown[m + 1].FontRes == shown[k].FontRes)
                {
                    var bytes = shown[m + 1].Bytes;
                    string? t = composite ? map!.DecodeHexCidString(Convert.ToHexString(bytes)) : Latin1.GetString(bytes);
                    if (t == null || !want.StartsWith(Squash(acc + t), StringComparison.Ordinal)) break;
                    acc = Squash(acc + t);
                    m++;
                }
                if (acc != want) continue;

                var tier = AppliedEditTier.Overlay;
                string code = "()";
                bool styled = op.NewColor.HasValue || op.NewFontSize.HasValue || op.NewIsBold.HasValue || op.NewIsItalic.HasValue;
                if (!styled && composite)
                {
                    var warnings = new List<string>();
                    string? hex = map!.EncodeStringAsHexCid(op.NewText);
                    if (hex == null && map.TryExtendToCover(op.NewText, warnings))
                        hex = map.EncodeStringAsHexCid(op.NewText);
                    foreach (var w in warnings) PdfRenderEngine.LogToFile($"PdfWriter: CID extension declined: {w}");
                    if (hex != null) { code = "<" + hex + ">"; tier = AppliedEditTier.CidAware; }
                }
                else if (!styled && op.NewText.All(c => c >= 0x20 && c <= 0x7E) && FontHasGlyphs(fontDict, op.NewText))
                {
                    code = "(" + op.NewText.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
                    tier = AppliedEditTier.Literal;
                }

                for (int i = k; i <= m; i++)
                {
                    string text = i == k ? code : "()";
                    edits.Add((shown[i].Start, shown[i].Length, shown[i].IsArray ? "[" + text + "]" : text));
                    used.Add(i);
                }
                return tier;
            }
            return AppliedEditTier.Unset;
        }

        /// <summary>
        /// True when the simple font's embedded program has an outline for every non-space
        /// character; subset fonts keep only the glyphs the document used. A font with no
        /// embedded program is drawn from the reader's own fonts and counts as covering all.
        /// </summary>
        private static bool FontHasGlyphs(PdfDictionary fontDict, string text)
        {
            var fd = Resolve(fontDict.Elements["/FontDescriptor"]) as PdfDictionary;
            var program = new[] { "/FontFile2", "/FontFile3", "/FontFile" }
                .Select(k => Resolve(fd?.Elements[k]) as PdfDictionary)
                .FirstOrDefault(d => d?.Stream != null);
            if (program == null) return true;
            using var data = SKData.CreateCopy(program.Stream.UnfilteredValue);
            using var tf = SKTypeface.FromData(data);
            if (tf == null) return false;
            using var font = new SKFont(tf, 12);
            foreach (char c in text.Where(c => c != ' ').Distinct())
            {
                ushort gid = tf.GetGlyph(c);
                using var path = gid == 0 ? null : font.GetGlyphPath(gid);
                if (path == null || path.IsEmpty) return false;
            }
            return true;
        }

        /// <summary>
        /// Tier 3: covers the block with its background colour and draws the new text over it,
        /// with the block's own glyph outlines when no new style asks for another font.
        /// </summary>
        private void DrawOverlay(XGraphics gfx, TextReplaceOperation op)
        {
            var block = op.Original;
            var bb = block.BoundingBox;
            gfx.DrawRectangle(Brush(block.BackgroundColor), bb.X, bb.Y, bb.Width, bb.Height);
            var brush = Brush(op.NewColor ?? block.Color);
            var font = block.Font;
            // The baseline rule of PdfEditOverlay.ComputeBaselineY, so the saved text sits where
            // the preview showed it.
            double baseline = font != null && font.IsExtractable && font.Ascent > 0f
                ? bb.Y + font.Ascent
                : bb.Y + bb.Height - 2f;
            bool restyled = op.NewFontSize.HasValue || op.NewIsBold.HasValue || op.NewIsItalic.HasValue;
            if (!restyled && font != null && _glyphPainter.TryDrawText(gfx, op.NewText, bb.X, baseline, font, brush))
                return;

            var style = XFontStyle.Regular;
            if (op.NewIsBold ?? block.IsBold) style |= XFontStyle.Bold;
            if (op.NewIsItalic ?? block.IsItalic) style |= XFontStyle.Italic;
            gfx.DrawString(op.NewText, new XFont(Family(block.FontName), op.NewFontSize ?? block.FontSize, style),
                brush, bb.X, baseline);
        }

        private static string Family(string? pdfFontName) => AI.FontMapper.Map(pdfFontName ?? "");

        private static XSolidBrush Brush(SKColor c) => new(XColor.FromArgb(c.Alpha, c.Red, c.Green, c.Blue));

        private static string Squash(string? s) => Regex.Replace(s ?? "", @"\s+", "");

        internal static PdfItem? Resolve(PdfItem? item) => item is PdfReference r ? r.Value : item;

        // ------------------------------------------------------------ content scan

        /// <summary>
        /// Tokenises a content stream just enough to find each shown string, the span of its
        /// token (of the whole array for TJ) and the font resource set by the last Tf.
        /// </summary>
        private static List<ShownString> ScanShownStrings(string s)
        {
            var result = new List<ShownString>();
            var operands = new List<ShownString>();
            string font = "", lastName = "";
            ShownString? array = null;
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (c == '%') { while (i < n && s[i] != '\n' && s[i] != '\r') i++; continue; }
                if (IsWhite(c)) { i++; continue; }
                int start = i;
                if (c == '(' || (c == '<' && i + 1 < n && s[i + 1] != '<'))
                {
                    byte[] bytes = c == '(' ? ReadLiteral(s, ref i) : ReadHex(s, ref i);
                    if (array != null) array.Bytes = array.Bytes.Concat(bytes).ToArray();
                    else operands.Add(new ShownString { Start = start, Length = i - start, Bytes = bytes });
                    continue;
                }
                if (c == '[') { array = new ShownString { Start = i, IsArray = true }; i++; continue; }
                if (c == ']')
                {
                    i++;
                    if (array != null) { array.Length = i - array.Start; operands.Add(array); array = null; }
                    continue;
                }
                if (c == '<' || c == '>') { i += 2; continue; }
                if (c == '{' || c == '}' || c == ')') { i++; continue; }
                i++;
                while (i < n && !IsWhite(s[i]) && "()<>[]{}/%".IndexOf(s[i]) < 0) i++;
                string tok = s.Substring(start, i - start);
                if (c == '/') { lastName = tok; continue; }
                if (char.IsDigit(c) || c == '-' || c == '+' || c == '.' || array != null) continue;

                if (tok == "Tf") font = lastName;
                else if (tok is "Tj" or "'" or "\"" or "TJ")
                    foreach (var o in operands.TakeLast(1)) { o.FontRes = font; result.Add(o); }
                else if (tok == "ID")
                {
                    // Inline image data is binary; it runs to an EI between white space.
                    int ei = i;
                    while ((ei = s.IndexOf("EI", ei + 1, StringComparison.Ordinal)) > 0
                           && !(IsWhite(s[ei - 1]) && (ei + 2 >= n || IsWhite(s[ei + 2])))) { }
                    i = ei < 0 ? n : ei + 2;
                }
                operands.Clear();
            }
            return result;
        }

        private static bool IsWhite(char c) => c is ' ' or '\n' or '\r' or '\t' or '\f' or '\0';

        private static byte[] ReadHex(string s, ref int i)
        {
            int end = s.IndexOf('>', i);
            if (end < 0) end = s.Length;
            string hex = Regex.Replace(s.Substring(i + 1, end - i - 1), @"[^0-9A-Fa-f]", "");
            i = Math.Min(end + 1, s.Length);
            if (hex.Length % 2 == 1) hex += "0";
            return Convert.FromHexString(hex);
        }

        private static byte[] ReadLiteral(string s, ref int i)
        {
            var bytes = new List<byte>();
            int depth = 0;
            for (; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char e = s[++i];
                    int oct = 0, digits = 0;
                    while (digits < 3 && i < s.Length && s[i] >= '0' && s[i] <= '7') { oct = oct * 8 + s[i++] - '0'; digits++; }
                    if (digits > 0) { bytes.Add((byte)oct); i--; continue; }
                    if (e == '\r' || e == '\n') { if (e == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++; continue; }
                    bytes.Add((byte)(e switch { 'n' => '\n', 'r' => '\r', 't' => '\t', 'b' => '\b', 'f' => '\f', _ => e }));
                    continue;
                }
                if (c == '(' && depth++ == 0) continue;
                if (c == ')' && --depth == 0) { i++; break; }
                bytes.Add((byte)c);
            }
            return bytes.ToArray();
        }
    }
}
