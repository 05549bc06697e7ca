/*
 * Finds and replaces plain text in PDF files using two separate libraries. FindAll reads each
 * page's extracted text with PdfPig and reports every regex hit with an approximate word box.
 * ReplaceAll opens the file with PdfSharpCore, decodes each page content stream as Latin-1 text,
 * rewrites matching literal string operands (or, failing that, hex string operands) and saves the
 * result to a new path. Both entry points share the Options flags and validate the source path and
 * search text first. They report failures through an Error string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf.Content.Objects;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace PdfEditor.Engine
{
    public class PdfFindReplaceService
    {
        /// <summary>
        /// Both flags default to false, so a default Options searches case-insensitively and also
        /// matches inside longer words.
        /// </summary>
        public sealed class Options
        {
            public bool MatchCase { get; set; }
            public bool WholeWord { get; set; }
        }

        public sealed class Match
        {
            public int PageIndex { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public string Text { get; set; } = "";
        }

        public sealed class FindResult
        {
            public List<Match> Matches { get; } = new();
            public int PageCount { get; set; }
            public string? Error { get; set; }
            /// <summary>
            /// Success depends only on Error, so a run that found or replaced nothing still counts
            /// as successful.
            /// </summary>
            public bool Success => string.IsNullOrEmpty(Error);
            /// <summary>
            /// Counts distinct zero-based page indices, so three hits on one page add only one.
            /// </summary>
            public int PagesWithMatches => Matches.Select(m => m.PageIndex).Distinct().Count();
        }

        public sealed class ReplaceResult
        {
            public int PagesAttempted { get; set; }
            public int PagesReplaced { get; set; }
            public int OccurrencesReplaced { get; set; }
            /// <summary>
            /// Counts pages with content where neither the literal pass nor the hex pass changed
            /// any stream; pages without content streams are counted only in PagesAttempted.
            /// </summary>
            public int PagesSkippedNotLiteral { get; set; }
            public string? Error { get; set; }
            public bool Success => string.IsNullOrEmpty(Error);
        }

        // FindAll: PdfPig + Regex; szukany tekst jest escapowany przez Regex.Escape.
        public FindResult FindAll(string srcPath, string searchText, Options? opts = null)
        {
            opts ??= new Options();
            var res = new FindResult();
            // These guard returns leave PageCount at zero and Matches empty.
            if (!File.Exists(srcPath)) { res.Error = "Source file not found."; return res; }
            if (string.IsNullOrEmpty(searchText)) { res.Error = "Search text is empty."; return res; }

            try
            {
                // The document is disposed on return, including after an exception caught below,
                // and any matches collected before that exception stay in the result.
                using var doc = UglyToad.PdfPig.PdfDocument.Open(srcPath);
                res.PageCount = doc.NumberOfPages;
                // Built once per call and reused for every page.
                var regex = BuildRegex(searchText, opts);

                for (int pi = 1; pi <= doc.NumberOfPages; pi++)
                {
                    Page page = doc.GetPage(pi);
                    // Szukamy na pełnym tekście strony.
                    string pageText = page.Text ?? "";
                    if (pageText.Length == 0) continue;

                    foreach (var m in EnumerateRegexMatches(pageText, regex))
                    {
                        // BBox: pierwsze słowo strony zawierające pierwszy wyraz dopasowania.
                        // Bez trafienia pozycja dopasowania zostaje zerowa.
                        var locate = LocateBoundingBox(page, m.Text, m.PageIndex);
                        // Every hit on a page whose text starts with the same token gets the same
                        // box, because LocateBoundingBox returns the first word containing that
                        // token; e.g. two hits of "total" both get the box of the page's first
                        // word containing "total", which could be "Subtotal".
                        if (locate.HasValue)
                        {
                            m.X = locate.Value.X; m.Y = locate.Value.Y; m.Width = locate.Value.W; m.Height = locate.Value.H;
                        }
                        // Set after the lookup, so LocateBoundingBox always receives 0 as
                        // pageIndex; PdfPig numbers pages from 1, while Match.PageIndex is
                        // zero-based.
                        m.PageIndex = pi - 1;
                        res.Matches.Add(m);
                    }
                }
            }
            catch (Exception ex) { res.Error = ex.Message; }

            return res;
        }

        // Enumerating wszystkich dopasowań regex'em bezpośrednio po tekście strony.
        private static IEnumerable<Match> EnumerateRegexMatches(string text, Regex regex)
        {
            // Regex.Matches scans left to right, so hits come in text order and never overlap;
            // only the matched text is kept here, and the caller fills in the position fields.
            foreach (System.Text.RegularExpressions.Match rm in regex.Matches(text))
            {
                yield return new Match { Text = rm.Value };
            }
        }

        // Find-BB: PdfPig word-level; brak trafienia zwraca null.
        private static (double X, double Y, double W, double H)? LocateBoundingBox(Page page, string snippet, int pageIndex)
        {
            try
            {
                // 1) wyszukaj pierwsze słowo snippetu wewnątrz page
                var firstWord = snippet.Split(' ').FirstOrDefault();
                // A snippet that starts with a space splits into an empty first token, e.g. "
                // total" gives "", so it gets no box.
                if (string.IsNullOrEmpty(firstWord)) return null;

                foreach (var w in page.GetWords())
                {
                    // Case is ignored even when MatchCase is set, and a substring is enough, so
                    // "in" can land on a word like "Print".
                    if (w.Text != null && w.Text.Contains(firstWord, StringComparison.OrdinalIgnoreCase))
                    {
                        var bb = w.BoundingBox;
                        // Left and Bottom are PdfPig page coordinates, where Y grows upward from
                        // the bottom of the page.
                        return (bb.Left, bb.Bottom, bb.Width, bb.Height);
                    }
                }
            }
            catch { }
            // Errors from word extraction are swallowed and treated like a miss, which leaves the
            // match at position zero.
            return null;
        }

        // ReplaceAll: PdfSharpCore path - przepisuje tekst w content streamach na odpowiedni.
        public ReplaceResult ReplaceAll(string srcPath, string dstPath, string searchText, string replacement, Options? opts = null)
        {
            opts ??= new Options();
            var res = new ReplaceResult();
            if (!File.Exists(srcPath)) { res.Error = "Source file not found."; return res; }
            if (string.IsNullOrEmpty(searchText)) { res.Error = "Search text is empty."; return res; }

            try
            {
                // Changes are made to the in-memory document and written out only by the Save call
                // at the end.
                using var doc = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify);
                // Latin-1 maps each byte 0-255 to the char with the same code and back, so
                // decoding and re-encoding leaves every byte outside the edited strings unchanged,
                // binary data included.
                var encoding = Encoding.GetEncoding("iso-8859-1");
                // This regex is applied to the raw, still-escaped body of each literal, so the
                // search text is first escaped the way it would be written inside (...).
                var searchRegex = BuildLiteralRegex(searchText, opts);

                // Content stream traktujemy jako string iso-8859-1: najpierw zamiana literałów,
                // a gdy brak trafień - zamiana tekstu zapisanego jako hex.
                // Strony bez żadnej zamiany liczone są jako PagesSkippedNotLiteral.
                for (int i = 0; i < doc.PageCount; i++)
                {
                    // Counted before the empty-content check, so PagesAttempted always equals the
                    // page count.
                    res.PagesAttempted++;
                    bool replacedThisPage = false;
                    int thisCount = 0;
                    var page = doc.Pages[i];
                    var content = page.Contents;
                    // This continue skips the tallies at the bottom of the loop, so such a page
                    // lands in neither PagesReplaced nor PagesSkippedNotLiteral.
                    if (content?.Elements == null || content.Elements.Count == 0) continue;

                    // Każdy stream z /Contents przetwarzamy osobno.
                    for (int j = 0; j < content.Elements.Count; j++)
                    {
                        var item = content.Elements[j];
                        // A /Contents entry may be an indirect reference or a direct dictionary;
                        // anything else, or a dictionary without a stream, is skipped.
                        PdfDictionary? stream = (item as PdfReference)?.Value as PdfDictionary ?? item as PdfDictionary;
                        if (stream?.Stream == null) continue;
                        byte[] raw;
                        // UnfilteredValue gives the decoded bytes; a stream whose filter cannot be
                        // decoded is skipped instead of failing the whole run.
                        try { raw = stream.Stream.UnfilteredValue; }
                        catch { continue; }
                        if (raw == null || raw.Length == 0) continue;

                        string txt = encoding.GetString(raw);
                        string escapedNew = EscapePdfStringForSearch(replacement);

                        // The literal pattern below uses .NET balancing groups: each unescaped (
                        // pushes d, each ) pops it, backslash pairs are consumed whole, and
                        // (?(d)(?!)) rejects unbalanced bodies. So (a(b)c) is taken as one
                        // literal, and an escaped \) inside it does not end it. Text split across
                        // operands, as in [(Hel) -20 (lo)] TJ, is not matched, because each
                        // literal is searched on its own.
                        int countInThisStream = 0;
                        // Only literal string operands (...) are searched, so operators and names stay intact.
                        string replaced = Regex.Replace(txt, @"\((?:\\[\s\S]|[^\\()]|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)",
                            lm => searchRegex.Replace(lm.Value, _ => { countInThisStream++; return escapedNew; }));

                        // Brak dopasowań literalnych: tekst bywa zapisany jako hex (<48656C6C6F>) - szukamy go w tej postaci.
                        if (countInThisStream == 0)
                        {
                            // The hex fallback runs for a stream only when the literal pass
                            // replaced nothing there, and WholeWord is not applied to it. A hex
                            // body matches only if its codes equal the Latin-1 bytes of the text,
                            // e.g. "Hi" gives 4869.
                            var hexFind = ToHexPairs(encoding.GetBytes(searchText));
                            var hexCandidates = new List<string> { hexFind };
                            // Case-insensitive mode tries only the exact, all-upper and all-lower
                            // forms: for "Hello" these are 48656C6C6F, 48454C4C4F and 68656C6C6F,
                            // so a mixed form like "hELLO" is not found.
                            if (!opts.MatchCase)
                            {
                                hexCandidates.Add(ToHexPairs(encoding.GetBytes(searchText.ToUpperInvariant())));
                                hexCandidates.Add(ToHexPairs(encoding.GetBytes(searchText.ToLowerInvariant())));
                            }

                            var hexReplStr = ToHexPairs(encoding.GetBytes(replacement));
                            // Distinct drops repeated candidates; e.g. "123" gives a single
                            // candidate, because its upper and lower forms are identical.
                            foreach (var hexCand in hexCandidates.Distinct())
                            {
                                if (string.IsNullOrEmpty(hexCand)) continue;
                                // Only the bodies of hex string operands <...> are searched.
                                replaced = Regex.Replace(replaced, @"<([0-9A-Fa-f]*)>", hm =>
                                {
                                    // Only bodies made entirely of hex digits match, so hex
                                    // strings with embedded whitespace are not searched, and a
                                    // bare <> yields an empty body that is returned as it was.
                                    string body = hm.Groups[1].Value;
                                    int searchFrom = 0;
                                    while (true)
                                    {
                                        // Ignoring case here only covers the hex digit letters,
                                        // since a PDF may write them as a-f or A-F.
                                        int idx = body.IndexOf(hexCand, searchFrom, StringComparison.OrdinalIgnoreCase);
                                        if (idx < 0) break;
                                        // Matches must start on a byte boundary (an even digit offset).
                                        if (idx % 2 != 0) { searchFrom = idx + 1; continue; }
                                        // A hit is used only at an even offset, so it lines up
                                        // with whole bytes; e.g. in body 048656 with candidate
                                        // 4865, the hit at offset 1 straddles bytes and is
                                        // skipped.
                                        body = body.Remove(idx, hexCand.Length).Insert(idx, hexReplStr);
                                        countInThisStream++;
                                        // Resuming after the inserted text keeps the replacement
                                        // from being matched again, so replacing "a" (61) with
                                        // "aa" (6161) ends instead of looping.
                                        searchFrom = idx + hexReplStr.Length;
                                    }
                                    return "<" + body + ">";
                                });
                            }
                        }

                        // Streams with no replacement keep their original encoded bytes and
                        // filters.
                        if (countInThisStream > 0)
                        {
                            // Zapisujemy nowy Stream.Value bez /Filter i z aktualnym /Length.
                            var bytes = encoding.GetBytes(replaced);
                            stream.Stream.Value = bytes;
                            // The new bytes are the decoded content, so /Filter is removed to stop
                            // readers from trying to decompress plain text, and /Length is set to
                            // the new byte count.
                            stream.Elements.Remove("/Filter");
                            stream.Elements.SetInteger("/Length", bytes.Length);
                            replacedThisPage = true;
                            thisCount += countInThisStream;
                        }
                    }

                    // Occurrences are added to the total only for pages where at least one stream
                    // changed.
                    if (replacedThisPage) { res.PagesReplaced++; res.OccurrencesReplaced += thisCount; }
                    else { res.PagesSkippedNotLiteral++; }
                }
                // Save runs even when nothing was replaced; if any earlier step throws, Save is
                // skipped and only Error is set.
                doc.Save(dstPath);
            }
            catch (Exception ex) { res.Error = ex.Message; }
            return res;
        }

        // Buduje Regex dla FindAll - escape całości + opcje dopasowania
        private static Regex BuildRegex(string searchText, Options opts)
        {
            // Every metacharacter is escaped, e.g. a.b becomes a\.b, so the dot matches only a
            // dot.
            string pattern = Regex.Escape(searchText);
            // \b needs a word character on one side, so with WholeWord a search that starts or
            // ends with a symbol, such as (a), matches only where a word character stands right
            // next to that symbol.
            if (opts.WholeWord)
                pattern = @"\b" + pattern + @"\b";
            var rOpts = RegexOptions.Compiled | RegexOptions.CultureInvariant;
            if (!opts.MatchCase) rOpts |= RegexOptions.IgnoreCase;
            return new Regex(pattern, rOpts);
        }

        // Regex dla ReplaceAll - tekst escapowany jak literał PDF (nawiasy i backslash)
        private static Regex BuildLiteralRegex(string searchText, Options opts)
        {
            // A search for f(x) first becomes f\(x\), the form it takes inside a PDF literal, and
            // is then regex-escaped so every character matches itself; a literal that holds
            // balanced parentheses unescaped, as (f(x)) does, is therefore not matched.
            string pattern = Regex.Escape(EscapePdfStringForSearch(searchText));
            // \b here works on the escaped text of each literal string, parentheses included, so
            // word boundaries also fall on those parentheses or on escape characters.
            if (opts.WholeWord)
                pattern = @"\b" + pattern + @"\b";
            var rOpts = RegexOptions.Compiled | RegexOptions.CultureInvariant;
            if (!opts.MatchCase) rOpts |= RegexOptions.IgnoreCase;
            return new Regex(pattern, rOpts);
        }

        // Rekurencyjny scan od CObject'ów PdfSharpCore - detektujemy literal strings w Tj/TJ.
        private static bool ContainsText(CSequence content, string text, Options opts)
        {
            // MatchCase selects Ordinal, otherwise OrdinalIgnoreCase, so case folding is not
            // culture-aware; WholeWord is not used here.
            var cmp = opts.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return ContainsTextRec(content, text, cmp);
        }

        /// <summary>
        /// Walks the parsed content tree depth-first, recursing into nested CSequence objects, and
        /// returns on the first hit.
        /// </summary>
        private static bool ContainsTextRec(CSequence content, string text, StringComparison cmp)
        {
            foreach (var obj in content)
            {
                if (obj is COperator op)
                {
                    // Only the operands of Tj and TJ are examined.
                    if (op.OpCode.OpCodeName == OpCodeName.Tj || op.OpCode.OpCodeName == OpCodeName.TJ)
                    {
                        if (op.Operands == null) continue;
                        foreach (var operand in op.Operands)
                        {
                            if (operand is CString cs && cs.Value != null && cs.Value.IndexOf(text, cmp) >= 0)
                                return true;
                            if (operand is CArray arr)
                            {
                                // TJ arrays mix strings with kerning numbers; only the strings are
                                // joined, so [(Hel) -20 (lo)] is searched as Hello.
                                var sb = new StringBuilder();
                                foreach (var item in arr)
                                {
                                    if (item is CString s && s.Value != null) sb.Append(s.Value);
                                }
                                if (sb.ToString().IndexOf(text, cmp) >= 0) return true;
                            }
                        }
                    }
                }
                else if (obj is CSequence nested)
                {
                    if (ContainsTextRec(nested, text, cmp)) return true;
                }
            }
            return false;
        }

        private static string ToHexPairs(byte[] bytes)
        {
            // Null or empty input gives an empty string.
            if (bytes == null || bytes.Length == 0) return "";
            var sb = new StringBuilder(bytes.Length * 2);
            // X2 writes two upper-case digits per byte, e.g. {0x48, 0x69} becomes 4869, which
            // keeps every byte on the even offsets that ReplaceAll checks.
            foreach (var b in bytes) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        // Escape Stringu literaina do PDF.
        private static string EscapePdfStringForSearch(string text)
        {
            // Puts a backslash before each backslash and parenthesis, e.g. a(b) becomes a\(b\),
            // and passes all other characters through unchanged; the extra 8 only sizes the
            // builder.
            var sb = new StringBuilder(text.Length + 8);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '(': sb.Append("\\("); break;
                    case ')': sb.Append("\\)"); break;
                    case '\\': sb.Append("\\\\"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
