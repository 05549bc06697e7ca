using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Content;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;

namespace PdfEditor.Engine;

/// <summary>
/// Maps CIDs to Unicode via the font's /ToUnicode CMap stream AND inverts it,
/// so a new string can be encoded back into CIDs for a Tj show operator.
///
/// If no map exists, we don't guess: the map stays empty.
/// </summary>
public class CidToUnicodeMap
{
    public Dictionary<int, string> CidToString { get; } = new();
    public Dictionary<char, int> CharToCid { get; } = new();

    public bool IsEmpty => CidToString.Count == 0;
    /// <summary>
    /// Byte width of a CID code in the string, taken from the CMap's own
    /// begincodespacerange (2 for Identity-H / 2-byte CMaps, 1 for single-byte fonts).
    /// Decoding works at this width and declines the word if any code is unmapped.
    /// </summary>
    public int CidByteWidth { get; private set; } = 2;
    private PdfDictionary? _sourceFontDict;
    /// <summary>The source font dictionary this map was built from (null if built by hand).</summary>
    public PdfDictionary? SourceFontDict => _sourceFontDict;
    private string _baseFont = "";
    /// <summary>The source font's /BaseFont name (no leading "/"), or "".</summary>
    public string BaseFont => _baseFont;

    // ---------------------------------------------------------- CMap parse

    public static CidToUnicodeMap ParseStream(byte[] cmapBytes)
    {
        var map = new CidToUnicodeMap();
        // A null or empty stream gives an empty map that keeps the default width of 2.
        if (cmapBytes == null || cmapBytes.Length == 0) return map;
        // ISO-8859-1 keeps byte values 1:1 so hex maps to byte arrays legibly.
        string text = Encoding.GetEncoding("iso-8859-1").GetString(cmapBytes);

        // --- codespacerange → CID byte width
        // A CID is 1 byte for 8-bit fonts but 2 bytes for Identity-H CMaps.
        var csr = Regex.Match(text, @"begincodespacerange\s*<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>",
            RegexOptions.Singleline);
        if (csr.Success)
        {
            // Width is half the hex length of the first codespacerange's low code, so <0000> gives
            // 2 and <00> gives 1. The Max keeps a single-digit code from giving width 0. Without a
            // codespacerange the default of 2 stays.
            int csrBytes = Math.Max(1, csr.Groups[1].Value.Length / 2);
            map.CidByteWidth = csrBytes;
        }
        // Highest code expressible at the CMap's code width.
        long maxCode = map.CidByteWidth < 4 ? (1L << (8 * map.CidByteWidth)) - 1 : int.MaxValue;

        // --- bfchar / bfrange — width-aware --------------------------------------
        // Source codes of any hex width are accepted; the target side is decoded by HexToString.
        foreach (Match blk in Regex.Matches(text, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline))
        {
            var entries = Regex.Matches(blk.Groups[1].Value, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>");
            // All bfchar blocks are read before any bfrange block. A bfrange covering the same
            // code therefore overwrites the bfchar entry.
            foreach (Match m in entries) // bfchar sections hold one pair per line
            {
                if (!TryParseHexInt(m.Groups[1].Value, out int cid)) continue;
                string unicode = HexToString(m.Groups[2].Value);
                if (!string.IsNullOrEmpty(unicode)) map.CidToString[cid] = unicode;
            }
        }
        // Width-generic like bfchar directly above.
        foreach (Match blk in Regex.Matches(text, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline))
        {
            string entries = blk.Groups[1].Value;
            // form 1: <start> <end> <startUnicode-as-scalar>
            string scalarEntries = Regex.Replace(entries, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*\[([^\]]*)\]", " ");
            foreach (Match m in Regex.Matches(scalarEntries, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>"))
            {
                if (!TryParseHexInt(m.Groups[1].Value, out int lo) ||
                    !TryParseHexInt(m.Groups[2].Value, out int hi) ||
                    !TryParseHexInt(m.Groups[3].Value, out int u0)) continue;
                // Stop at the last code of the CMap's width and the last Unicode scalar.
                long last = Math.Min(Math.Min((long)hi, maxCode), (long)lo + (0x10FFFFL - u0));
                for (long cid = lo; cid <= last; cid++)
                {
                    try
                    {
                        long cp = u0 + (cid - lo);
                        // ConvertFromUtf32 throws for surrogate values (D800..DFFF). The catch
                        // drops only that one code, and the rest of the range is still mapped.
                        if (cp >= 0 && cp <= 0x10FFFF) map.CidToString[(int)cid] = char.ConvertFromUtf32((int)cp);
                    }
                    catch { }
                }
            }
            // form 2: <start> <end> [ <u0> <u1> ... ]
            foreach (Match m in Regex.Matches(entries, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*\[([^\]]*)\]"))
            {
                if (!TryParseHexInt(m.Groups[1].Value, out int lo)) continue;
                if (!TryParseHexInt(m.Groups[2].Value, out int hi)) continue;
                var vals = Regex.Matches(m.Groups[3].Value, @"<([0-9A-Fa-f]+)>");
                // Stops at whichever runs out first, the code range or the array, so a short array
                // leaves the trailing codes unmapped.
                for (int cid = lo, i = 0; cid <= hi && i < vals.Count; cid++, i++)
                {
                    string s = HexToString(vals[i].Groups[1].Value);
                    if (!string.IsNullOrEmpty(s)) map.CidToString[cid] = s;
                }
            }
        }

        // invert: first 1-to-1 win (single chars preferred)
        foreach (var kv in map.CidToString)
            if (kv.Value.Length == 1 && !map.CharToCid.ContainsKey(kv.Value[0]))
                map.CharToCid[kv.Value[0]] = kv.Key;
        return map;
    }

    /// <summary>
    /// Locate and parse the /ToUnicode stream for a font dict.
    /// Stream may be direct or an indirect reference.
    /// </summary>
    public static CidToUnicodeMap ForFont(PdfDictionary fontDict)
    {
        var map = new CidToUnicodeMap();
        if (fontDict == null) return map;
        try
        {
            byte[]? bytes = null;
            var tu = fontDict.Elements.ContainsKey("/ToUnicode") ? fontDict.Elements["/ToUnicode"] : null;
            PdfDictionary? streamDict = null;
            if (tu is PdfReference r && r.Value is PdfDictionary d1) streamDict = d1;
            else if (tu is PdfDictionary d2) streamDict = d2;
            if (streamDict != null)
            {
                bytes = streamDict.Stream?.UnfilteredValue;
            }
            if (bytes != null && bytes.Length > 0) map = ParseStream(bytes);
        }
        catch { }
        // Set even when no /ToUnicode was found or parsing threw, so TryExtendToCover still has a
        // font to work from.
        map._sourceFontDict = fontDict;
        // /BaseFont is stored without the leading slash, and as "" when it is absent.
        map._baseFont = (fontDict.Elements.GetName("/BaseFont") ?? "").TrimStart('/');
        return map;
    }

    // ------------------------------------------------------------ encode/dec

    /// <summary>Decode raw hex string (without &lt;&gt;) into a Unicode string via this CMap.
    /// Returns null if ANY code is unmapped — better to decline the word than emit cid-font garbage.
    /// Code width comes from the CMap's own codespacerange (1 or 2 bytes; hex length must divide).</summary>
    public string? DecodeHexCidString(string hex)
    {
        // An empty input is a valid empty word, not a failure, so it returns "" rather than null.
        if (string.IsNullOrEmpty(hex)) return "";
        int w = CidByteWidth * 2; // hex digits per code
        if (w <= 0) w = 4;
        // Example: at width 2, "00410042" is read as the codes 0x0041 and 0x0042. A 6-digit string
        // cannot be split evenly and is declined.
        if (hex.Length % w != 0) return null;
        var sb = new StringBuilder(hex.Length / w);
        for (int i = 0; i < hex.Length; i += w)
        {
            if (!TryParseHexInt(hex.Substring(i, w), out int cid)) return null;
            if (!CidToString.TryGetValue(cid, out var s)) return null; // unmapped code → decline
            sb.Append(s);
        }
        return sb.ToString();
    }

    /// <summary>Encode a Unicode string to a hex CID string (1 or 2 bytes/char per the
    /// CMap's own width). Returns null if a char isn't in the map
    /// — caller must refuse safely.</summary>
    public string? EncodeStringAsHexCid(string text)
    {
        // An empty text encodes to "" rather than null, so callers do not treat it as an unmapped
        // char.
        if (string.IsNullOrEmpty(text)) return "";
        int digits = CidByteWidth * 2;
        if (digits <= 0) digits = 4;
        var sb = new StringBuilder(text.Length * digits);
        foreach (char c in text)
        {
            if (!CharToCid.TryGetValue(c, out int cid)) return null;
            // The code is written as 4 or 2 uppercase hex digits, matching the width that
            // DecodeHexCidString splits on.
            sb.Append(cid.ToString(digits == 4 ? "X4" : "X2", CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    // ----------------------------------------------------- missing-glyph fallback

    /// <summary>
    /// If `text` contains characters not in this map, ask CidFontRebuilder to extend
    /// the font program and update this map with the newly-emitted CIDs. Returns
    /// true if the map now covers every char of `text`; false if the font can't be
    /// extended and the caller should fall back to another path.
    ///
    /// Only meaningful on a non-empty map (no map → no decode → no charset to extend off).
    /// </summary>
    public bool TryExtendToCover(string text, List<string> warnings)
    {
        try
        {
            if (string.IsNullOrEmpty(text)) return false;
            // Extension is only attempted for 2-byte codes. Single-byte fonts are refused with a
            // warning.
            if (CidByteWidth != 2)
            {
                warnings.Add("not a 2-byte (Identity-H) CID font");
                return false;
            }
            if (_sourceFontDict == null)
            {
                warnings.Add("no source font dict");
                return false;
            }

            // Which chars of `text` aren't currently encodable?
            var missing = text.Where(c => !CharToCid.ContainsKey(c)).Distinct().ToList();
            // Returns true without touching the font when every char is already encodable.
            if (missing.Count == 0) return true; // already covered — no work

            // Build Dictionary<cid, char> from CidToString for everything in the map.
            // Any multi-char entry (ligature) makes us decline, since it can't be
            // expressed as a single char per CID.
            foreach (var kv in CidToString)
            {
                // The rebuilder takes one char per CID. A single multi-char entry anywhere in the
                // map refuses the whole extension, even when the text being typed does not use
                // that entry.
                if (kv.Value.Length != 1)
                {
                    warnings.Add($"ligature/multi-char glyph for CID {kv.Key} ('{kv.Value}') — skipping");
                    return false;
                }
            }
            var existing = new Dictionary<int, char>();
            foreach (var kv in CidToString) existing[kv.Key] = kv.Value[0];

            var extension = new Dictionary<char, int>(); // populated by TryExtend

            if (!CidFontRebuilder.TryExtend(_sourceFontDict, _baseFont, existing, missing,
                                            extension, warnings))
                return false;

            // Success — promote new entries into the live map so present + future
            // EncodeStringAsHexCid calls cover the typed text.
            foreach (var kv in extension)
            {
                // CharToCid: char → cid
                CharToCid[kv.Key] = kv.Value;
                // CidToString: cid → string.
                CidToString[kv.Value] = kv.Key.ToString();
            }
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including one inside the rebuilder, becomes a warning and returns
            // false, so the caller always gets a yes or no answer.
            warnings.Add($"TryExtendToCover threw: {ex.Message}");
            return false;
        }
    }

    // --------------------------------------------------------------- helpers
    private static bool TryParseHexInt(string hex, out int value)
        => int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);

    private static string HexToString(string hex)
    {
        // hex may be 4 (single char) or 8..n (multi-char ligature).
        if (string.IsNullOrEmpty(hex) || (hex.Length % 4) != 0)
        {
            // try as 1-char hex
            if (TryParseHexInt(hex, out int sc))
            {
                // Odd-length targets are read as a single scalar. Values that ConvertFromUtf32
                // rejects (surrogates, above 0x10FFFF) yield "", which callers treat as no
                // mapping.
                try { return char.ConvertFromUtf32(sc); } catch { return ""; }
            }
            return "";
        }
        var sb = new StringBuilder(hex.Length / 4);
        for (int i = 0; i < hex.Length; i += 4)
        {
            // Each 4-digit group is one UTF-16 unit, so a surrogate pair such as D83DDE00 is
            // rebuilt as one supplementary character. A group that is not valid hex is dropped.
            if (TryParseHexInt(hex.Substring(i, 4), out int v)) sb.Append((char)v);
        }
        return sb.ToString();
    }
}
