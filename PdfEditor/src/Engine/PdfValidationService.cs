/*
 * Checks a PDF file that has already been written and collects findings into a Report of errors,
 * warnings and notes. Validate runs three passes in order: a structural open with PdfSharpCore, a
 * structural open plus a page-1 text check with PdfPig, and then a font pass that reopens the file
 * with PdfSharpCore. The first two passes return page counts, which Validate compares with each
 * other and with the count the caller expects. The font pass walks each page's font resources. For
 * every distinct Type0 font that has a /FontFile2, it passes the SkiaSharp glyph count and the set
 * of CIDs mapped by /CIDToGIDMap on to the /W and /ToUnicode checks. Open failures are recorded as
 * errors instead of being thrown, so a file that one parser rejects still reaches the later
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Verifies a WRITTEN PDF: both parsers (PdfSharpCore and PdfPig) must open
    /// it, page 1's text must contain the expected text, and every embedded
    /// font's TrueType program must be real, readable and internally consistent
    /// with the /CIDToGIDMap, /W widths and /ToUnicode the PDF declares for it.
    ///
    /// The font checks resolve each embedded FontFile2, load it with SkiaSharp
    /// as a renderer would, and cross-check it against the dictionary entries
    /// that reference it.
    /// </summary>
    public static class PdfValidationService
    {
        /// <summary>
        /// Accumulates findings from every check in three separate lists; the checks add to it
        /// through Err, Warn and Note.
        /// </summary>
        public sealed class Report
        {
            public List<string> Errors { get; } = new List<string>();
            public List<string> Warnings { get; } = new List<string>();
            public List<string> Info { get; } = new List<string>();
            /// <summary>
            /// Validity depends only on Errors, so warnings and notes never make a report invalid.
            /// </summary>
            public bool Ok => Errors.Count == 0;
            internal void Err(string m) => Errors.Add(m);
            internal void Warn(string m) => Warnings.Add(m);
            internal void Note(string m) => Info.Add(m);

            public override string ToString()
            {
                var sb = new System.Text.StringBuilder();
                // The header comes first, then all errors, warnings and notes in that fixed group
                // order. For example, two errors give "INVALID (2 error(s))".
                sb.AppendLine(Ok ? "VALID" : $"INVALID ({Errors.Count} error(s))");
                foreach (var e in Errors)   sb.AppendLine("  ERROR: " + e);
                foreach (var w in Warnings) sb.AppendLine("  WARN:  " + w);
                foreach (var i in Info)     sb.AppendLine("  info:  " + i);
                return sb.ToString();
            }
        }

        // The tables every TrueType parser requires to treat an embedded program
        // as real.
        private static readonly string[] RequiredTrueTypeTables = { "glyf", "loca", "cmap", "head", "hhea", "hmtx", "maxp" };

        public static Report Validate(string pdfPath, string expectedPage1Text = null, int expectedPageCount = -1)
        {
            var report = new Report();
            // A missing path short-circuits with a single error, so none of the parsers run.
            if (string.IsNullOrEmpty(pdfPath) || !System.IO.File.Exists(pdfPath))
            {
                report.Err("file not found: " + pdfPath);
                return report;
            }
            // Each structural pass returns its page count: 0 when the parser opened the file but
            // found no pages, or -1 when opening threw. Only positive counts take part in the
            // comparisons below.
            int a = ValidateStructuralPdfSharp(pdfPath, report);
            int b = ValidateStructuralAndTextPdfPig(pdfPath, expectedPage1Text, report);
            // A mismatch is only a warning, because both parsers did manage to open the file.
            if (a > 0 && b > 0 && a != b)
                report.Warn($"page count disagrees between parsers (PdfSharpCore={a}, PdfPig={b})");
            if (expectedPageCount > 0)
            {
                // PdfSharpCore's count is used when it is positive, with PdfPig's as the fallback.
                // For example, a=-1, b=3 and expected 4 give the error "page count 3 != expected
                // 4". When neither count is positive, no count error is added here.
                int got = a > 0 ? a : b;
                if (got > 0 && got != expectedPageCount)
                    report.Err($"page count {got} != expected {expectedPageCount}");
            }
            // The font pass runs even after structural failures; it reopens the file itself and
            // reports its own open failure.
            ValidateFontsPdfSharp(pdfPath, report);
            return report;
        }

        // ------------------------------------------------------------------ structural

        private static int ValidateStructuralPdfSharp(string path, Report r)
        {
            try
            {
                using var doc = PdfReader.Open(path, PdfDocumentOpenMode.InformationOnly);
                int pages = doc.PageCount;
                if (pages <= 0) r.Err("PdfSharpCore: zero pages");
                else r.Note($"PdfSharpCore opened OK ({pages} pages)");
                return pages;
            }
            catch (Exception ex)
            {
                r.Err("PdfSharpCore failed to open (structural damage): " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// A null or empty expectedText skips the text check, leaving only the open and the page
        /// count.
        /// </summary>
        private static int ValidateStructuralAndTextPdfPig(string path, string expectedText, Report r)
        {
            try
            {
                using var doc = UglyToad.PdfPig.PdfDocument.Open(path);
                int pages = doc.NumberOfPages;
                // Zero pages returns before the text check, because there is no page 1 to read.
                if (pages <= 0) { r.Err("PdfPig: zero pages"); return pages; }
                r.Note($"PdfPig opened OK ({pages} pages)");
                if (!string.IsNullOrEmpty(expectedText))
                {
                    string got = doc.GetPage(1).Text ?? "";
                    // Whitespace is removed from both sides before comparing, so "Hello World"
                    // matches extracted "Hello\nWorld". The comparison is ordinal, so case and
                    // accents must match exactly.
                    string gotN = new string(got.Where(c => !char.IsWhiteSpace(c)).ToArray());
                    string expN = new string(expectedText.Where(c => !char.IsWhiteSpace(c)).ToArray());
                    if (gotN.Contains(expN, StringComparison.Ordinal))
                        r.Note("PdfPig extracted expected text ('" + expectedText + "')");
                    else
                        r.Err($"PdfPig did NOT extract expected text '{expectedText}' (got {got.Length} chars: '{Trim(got, 60)}')");
                }
                return pages;
            }
            catch (Exception ex)
            {
                r.Err("PdfPig failed to open (structural damage): " + ex.Message);
                return -1;
            }
        }

        // ------------------------------------------------------------------ font programs

        /// <summary>
        /// Walk every page's /Resources/Font, resolve each Type0 font, and validate
        /// the embedded TrueType program against /W, /CIDToGIDMap and /ToUnicode.
        /// This catches a stub-sized or table-less /FontFile2 without needing to
        /// know which exporter produced the file.
        /// </summary>
        private static void ValidateFontsPdfSharp(string path, Report r)
        {
            PdfDocument doc;
            // A reopen failure ends only the font pass; the structural findings already in the
            // report are kept.
            try { doc = PdfReader.Open(path, PdfDocumentOpenMode.Import); }
            catch (Exception ex) { r.Err("font check: reopen failed: " + ex.Message); return; }
            using (doc)
            {
                // This set keeps a font that is shared by many pages from being validated and
                // reported once per page.
                var seenFonts = new HashSet<int>();   // by object number; -1 (inline) is never deduped
                int type0Count = 0;
                int ttFontsChecked = 0;
                for (int pi = 0; pi < doc.PageCount; pi++)
                {
                    var page = doc.Pages[pi];
                    // Resources are read from the page's own dictionary. A page without
                    // /Resources, or without a /Font subdictionary, contributes nothing.
                    var res = ((PdfDictionary)page).Elements.GetDictionary("/Resources");
                    var fonts = res?.Elements.GetDictionary("/Font");
                    if (fonts == null) continue;
                    foreach (string key in fonts.Elements.Keys.ToList())
                    {
                        var fontDict = Resolve(fonts.Elements[key]);
                        if (fontDict == null) continue;
                        // The object number is taken only after resolving, so entries that do not
                        // resolve are skipped before deduplication.
                        int objNum = GetObjNumber(fonts.Elements[key], fontDict);
                        // Deduplication happens before the subtype test, so non-Type0 fonts are
                        // also recorded and skipped cheaply on later pages.
                        if (objNum >= 0 && !seenFonts.Add(objNum)) continue;

                        // Only composite Type0 fonts are checked; simple fonts pass without any
                        // finding. type0Count includes fonts that are skipped later for lacking
                        // /FontFile2.
                        if ((fontDict.Elements.GetName("/Subtype") ?? "") != "/Type0") continue;
                        type0Count++;
                        ValidateType0(fontDict, r, ref ttFontsChecked);
                    }
                }
                if (type0Count == 0)
                    r.Note("no Type0 fonts (nothing for the CID-rebuild gate to check)");
                else
                    r.Note($"validated {type0Count} Type0 font(s), {ttFontsChecked} embedded TrueType program(s)");
            }
        }

        private static void ValidateType0(PdfDictionary type0, Report r, ref int ttCount)
        {
            // The leading slash is trimmed so messages read "[Arial]"; "?" is used when /BaseFont
            // is absent.
            string baseFont = (type0.Elements.GetName("/BaseFont") ?? "?").TrimStart('/');
            var desc = type0.Elements.GetArray("/DescendantFonts");
            // Only the first descendant font is examined.
            var cid = (desc != null && desc.Elements.Count > 0) ? Resolve(desc.Elements[0]) : null;
            if (cid == null) { r.Err($"[{baseFont}] Type0 has no descendant CIDFont"); return; }

            string subtype = cid.Elements.GetName("/Subtype") ?? "";
            var fd = cid.Elements.GetDictionary("/FontDescriptor");
            if (fd == null) { r.Err($"[{baseFont}] CIDFont has no /FontDescriptor"); return; }

            var ff2 = fd.Elements.GetDictionary("/FontFile2");
            // This test covers both a missing /FontFile2 and a /FontFile2 dictionary that carries
            // no stream data.
            if (ff2?.Stream == null)
            {
                // Embedded CFF (/FontFile3) or an unembedded font is out of scope
                // for the TrueType-rebuild gate; note and move on.
                r.Note($"[{baseFont}] {subtype} without /FontFile2 — outside TrueType-rebuild scope, skipped");
                return;
            }
            // The counter rises before loading, so a program that SkiaSharp then rejects still
            // counts as checked.
            ttCount++;

            // The order matters: the glyph count feeds the map's range check, and the CIDs
            // collected from the map drive the width and /ToUnicode coverage checks. A failed load
            // returns -1, which turns off the range check but still lets the CIDs be collected.
            int glyphCount = ValidateTrueTypeProgram(ff2, baseFont, r);
            ValidateCidToGidMap(cid, baseFont, glyphCount, r, out int maxCid, out var mappedCids);
            ValidateWidths(cid, baseFont, mappedCids, r);
            ValidateToUnicode(type0, baseFont, mappedCids, r);
        }

        /// <summary>Load the embedded program with SkiaSharp and confirm it is a
        /// complete TrueType.</summary>
        private static int ValidateTrueTypeProgram(PdfDictionary fontFile2, string baseFont, Report r)
        {
            byte[] data;
            // UnfilteredValue gives the decoded stream bytes, so the checks see the font program
            // itself rather than compressed data.
            try { data = fontFile2.Stream.UnfilteredValue; }
            catch (Exception ex) { r.Err($"[{baseFont}] /FontFile2 unreadable: " + ex.Message); return -1; }
            if (data == null || data.Length == 0) { r.Err($"[{baseFont}] /FontFile2 is empty"); return -1; }

            try
            {
                using var skData = SkiaSharp.SKData.CreateCopy(data);
                // FromData returns null instead of throwing when it cannot parse the data; that
                // case is handled next.
                using var tf = SkiaSharp.SKTypeface.FromData(skData);
                if (tf == null)
                {
                    // Skia refuses to treat it as a font, so renderers drop the
                    // embedded glyphs and substitute.
                    r.Err($"[{baseFont}] /FontFile2 is not a loadable font program ({data.Length} bytes)");
                    return -1;
                }

                // A null tag list becomes empty, which then reports all seven required tables as
                // missing.
                var tags = tf.GetTableTags() ?? Array.Empty<uint>();
                var present = new HashSet<string>(tags.Select(TagToString));

                var missing = RequiredTrueTypeTables.Where(t => !present.Contains(t)).ToList();
                // A missing table is an error, but the method continues so the glyph count is
                // still returned.
                if (missing.Count > 0)
                    r.Err($"[{baseFont}] TrueType program missing required table(s): " + string.Join(", ", missing));

                int glyphCount = tf.GlyphCount;
                // A count of zero or less is returned unchanged. Since the map check compares only
                // when numGlyphs > 0, such a font gets no range check.
                if (glyphCount <= 0) r.Err($"[{baseFont}] TrueType program reports {glyphCount} glyphs");
                else r.Note($"[{baseFont}] FontFile2 OK ({data.Length:N0} bytes, {glyphCount} glyphs)");
                return glyphCount;
            }
            catch (Exception ex)
            {
                r.Err($"[{baseFont}] TrueType validation threw: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Every CID mapped by /CIDToGIDMap must resolve to a glyph that exists in
        /// the embedded program. A gid >= numGlyphs points past the font —
        /// renderers substitute .notdef, which is blank or a tofu box.
        /// </summary>
        private static void ValidateCidToGidMap(PdfDictionary cidFont, string baseFont, int numGlyphs,
            Report r, out int maxCid, out HashSet<int> mappedCids)
        {
            // The outputs are set first, so every early return leaves an empty set. An empty set
            // turns off the coverage checks in ValidateWidths and ValidateToUnicode.
            maxCid = -1;
            mappedCids = new HashSet<int>();

            var mapItem = cidFont.Elements.ContainsKey("/CIDToGIDMap") ? cidFont.Elements["/CIDToGIDMap"] : null;
            // A missing entry or any name at all is treated as Identity; the name's value is not
            // inspected.
            if (mapItem == null || mapItem is PdfName)
            {
                r.Note($"[{baseFont}] /CIDToGIDMap = Identity");
                return;
            }
            var mapStream = Resolve(mapItem);
            if (mapStream?.Stream == null) { r.Warn($"[{baseFont}] /CIDToGIDMap is neither Identity nor a stream"); return; }

            byte[] map;
            try { map = mapStream.Stream.UnfilteredValue; }
            catch (Exception ex) { r.Err($"[{baseFont}] /CIDToGIDMap unreadable: " + ex.Message); return; }

            // The map stores one big-endian 16-bit GID per CID, indexed by CID.
            if (map.Length % 2 != 0)
            {
                r.Err($"[{baseFont}] /CIDToGIDMap length {map.Length} is odd (must be 2 bytes/CID)");
                return;
            }
            int cidCount = map.Length / 2;
            int outOfRange = 0;
            for (int cid = 0; cid < cidCount; cid++)
            {
                // For example, bytes 0x01 0x2C at offsets 2 and 3 give CID 1 -> GID 300. In a
                // 250-glyph font, that GID counts as out of range.
                int gid = (map[cid * 2] << 8) | map[cid * 2 + 1];
                // GID 0 is .notdef and is treated as unmapped, so those CIDs never need a width or
                // a Unicode entry.
                if (gid == 0) continue;
                mappedCids.Add(cid);
                if (cid > maxCid) maxCid = cid;
                if (numGlyphs > 0 && gid >= numGlyphs) outOfRange++;
            }

            // Any out-of-range GID is an error and suppresses the OK note, but mappedCids is still
            // filled for the later checks.
            if (outOfRange > 0)
            {
                r.Err($"[{baseFont}] /CIDToGIDMap has {outOfRange} gid(s) >= font glyph count ({numGlyphs}) — would render .notdef/blank");
                return;
            }
            r.Note($"[{baseFont}] /CIDToGIDMap OK ({mappedCids.Count} mapped CIDs, maxCID {maxCid})");
        }

        /// <summary>Every mapped CID needs a width, by /W or by /DW — otherwise
        /// viewers advance by the default width for all of them.</summary>
        private static void ValidateWidths(PdfDictionary cidFont, string baseFont, HashSet<int> mappedCids, Report r)
        {
            // Only the presence of /DW counts; its value is never read.
            bool hasDW = cidFont.Elements.ContainsKey("/DW");
            var w = cidFont.Elements.GetArray("/W");
            if (w == null)
            {
                // With an Identity map, mappedCids is empty, so a missing /W is never reported.
                if (mappedCids.Count > 0 && !hasDW)
                    r.Warn($"[{baseFont}] no /W and no /DW — all glyphs fall back to default width 1000");
                return;
            }

            var widthCids = new HashSet<int>();
            try
            {
                var elems = w.Elements;
                int i = 0;
                // /W mixes two entry forms, and the element after the start CID decides which one
                // applies. Too few trailing elements for either form stop parsing with a warning,
                // and the widths gathered so far are kept.
                while (i < elems.Count)
                {
                    // AsInt yields 0 for any non-integer, so a non-numeric start CID is read as
                    // CID 0 rather than rejected.
                    int c = AsInt(elems[i]);
                    if (i + 1 < elems.Count && elems[i + 1] is PdfArray list)
                    {
                        // [ c [w1 w2 ...] ] — one width per CID starting at c.
                        for (int k = 0; k < list.Elements.Count; k++) widthCids.Add(c + k);
                        // For example, [5 [500 600 700]] covers CIDs 5, 6 and 7 and consumes two
                        // elements.
                        i += 2;
                    }
                    else if (i + 2 < elems.Count)
                    {
                        // [ c_first c_last w ]
                        int last = AsInt(elems[i + 1]);
                        // The range is clamped to the 16-bit CID space. For example, [10 20 500]
                        // covers 11 CIDs, while a reversed [20 10 500] covers none.
                        int first = Math.Max(0, c);
                        last = Math.Min(0xFFFF, last);
                        for (int k = first; k <= last; k++) widthCids.Add(k);
                        i += 3;
                    }
                    else { r.Warn($"[{baseFont}] /W array is malformed near index {i}"); break; }
                }
            }
            catch (Exception ex) { r.Err($"[{baseFont}] /W parse threw: " + ex.Message); return; }

            // With /DW present every CID has a width, so coverage is checked only when /DW is
            // absent.
            if (!hasDW)
            {
                var uncovered = mappedCids.Where(c => !widthCids.Contains(c)).ToList();
                if (uncovered.Count > 0)
                    r.Warn($"[{baseFont}] {uncovered.Count} mapped CID(s) lack a /W entry and there is no /DW (default 1000 applies)");
            }
            // This note is added even after a malformed-array warning. The count is of CIDs named
            // by /W, not of mapped CIDs.
            r.Note($"[{baseFont}] /W covers {widthCids.Count} CID(s){(hasDW ? " (+ /DW)" : "")}");
        }

        /// <summary>Every mapped CID needs a usable /ToUnicode entry, or text
        /// extraction returns nothing for it.</summary>
        private static void ValidateToUnicode(PdfDictionary type0, string baseFont, HashSet<int> mappedCids, Report r)
        {
            var tu = type0.Elements.GetDictionary("/ToUnicode");
            // A missing /ToUnicode is only a warning, whereas an unreadable, unparseable or empty
            // one is an error.
            if (tu?.Stream == null)
            {
                r.Warn($"[{baseFont}] no /ToUnicode — text will not be searchable/copyable");
                return;
            }

            byte[] data;
            try { data = tu.Stream.UnfilteredValue; }
            catch (Exception ex) { r.Err($"[{baseFont}] /ToUnicode unreadable: " + ex.Message); return; }

            CidToUnicodeMap map;
            try { map = CidToUnicodeMap.ParseStream(data); }
            catch (Exception ex) { r.Err($"[{baseFont}] /ToUnicode failed to parse: " + ex.Message); return; }

            if (map.IsEmpty) { r.Err($"[{baseFont}] /ToUnicode parsed to zero mappings"); return; }

            if (mappedCids.Count > 0)
            {
                // Coverage is checked only against CIDs taken from a /CIDToGIDMap stream; with
                // Identity, only the entry count is noted.
                var bad = mappedCids.Where(c => !map.CidToString.ContainsKey(c)).ToList();
                if (bad.Count > 0)
                    r.Err($"[{baseFont}] /ToUnicode missing {bad.Count} of {mappedCids.Count} mapped CID(s) — those glyphs won't extract");
                else
                    r.Note($"[{baseFont}] /ToUnicode covers all {mappedCids.Count} mapped CID(s)");
            }
            else
            {
                r.Note($"[{baseFont}] /ToUnicode parsed ({map.CidToString.Count} entries)");
            }
        }

        // ------------------------------------------------------------------ helpers

        private static PdfDictionary Resolve(PdfItem item)
            => item is PdfDictionary d ? d : (item is PdfReference r && r.Value is PdfDictionary rd ? rd : null);

        /// <summary>
        /// The number comes from the reference in the /Font entry when there is one. A direct
        /// dictionary falls back to its own Reference, or to -1 when it has none.
        /// </summary>
        private static int GetObjNumber(PdfItem item, PdfDictionary resolved)
            => item is PdfReference r ? r.ObjectID.ObjectNumber : (resolved.Reference?.ObjectID.ObjectNumber ?? -1);

        /// <summary>
        /// Accepts a direct integer or a reference to an integer object; anything else, including
        /// reals, gives 0.
        /// </summary>
        private static int AsInt(PdfItem item)
            => item is PdfInteger i ? i.Value : (item is PdfReference r && r.Value is PdfIntegerObject io ? io.Value : 0);

        /// <summary>
        /// Unpacks the four-byte tag high byte first into characters, so 0x68656164 becomes "head".
        /// </summary>
        private static string TagToString(uint tag)
            => new string(new[] { (char)((tag >> 24) & 0xFF), (char)((tag >> 16) & 0xFF), (char)((tag >> 8) & 0xFF), (char)(tag & 0xFF) });

        /// <summary>
        /// Truncates to n characters and adds an ellipsis only when the string is longer, which
        /// keeps extracted-text snippets in error messages short.
        /// </summary>
        private static string Trim(string s, int n) => s.Length > n ? s.Substring(0, n) + "…" : s;
    }
}
