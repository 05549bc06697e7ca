using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using SkiaSharp;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Track E50 Tier 2a. Produces a HarfBuzz-subset TrueType donor for
    /// a specific PDF font (ideally with MS-standard aliasing) so the
    /// caller can embed it as a Type0/Identity-H font and extend the
    /// host PDF's character coverage without disturbing the original
    /// font's kerning or metrics.
    ///
    /// Flow:
    ///   1. Resolve a donor typeface from SkiaSharp's FontManager by
    ///      looking up the PDF's BaseFont name against our FontMapper
    ///      table (Tier 3), plus native typeface-family probing.
    ///   2. Read the typeface's raw bytes via SKTypeface.OpenStream.
    ///   3. Feed those bytes to HarfBuzzSubsetter.Subset with the
    ///      codepoint list we want to preserve.
    ///   4. Return the subset bytes plus a map telling the caller which
    ///      glyph id each codepoint now lives at (HarfBuzz renumbers
    ///      the glyphs, since RETAIN_GIDS is not set here).
    ///
    /// This class is pure library-level: it doesn't touch PdfSharpCore
    /// writing. The caller is responsible for falling back cleanly
    /// when anything fails.
    /// </summary>
    public class FontSubsetExtender
    {
        /// <summary>
        /// Pick the SkiaSharp donor typeface family for a given PDF
        /// BaseFont name, copy its bytes into a managed buffer.
        /// </summary>
        public static byte[]? ResolveDonorBytes(string pdfBaseFont, out string donorFamily)
        {
            donorFamily = "";
            try
            {
                // A null BaseFont is treated as empty. A subset tag such as "ABCDEF+Foo" is cut
                // down to "Foo"; a trailing '+' is kept, so no name becomes empty this way.
                string bf = pdfBaseFont ?? "";
                int plus = bf.IndexOf('+');
                if (plus >= 0 && plus < bf.Length - 1) bf = bf.Substring(plus + 1);

                string mapped = AI.FontMapper.Map(bf);
                // Arial is the last-resort family whenever the mapper yields nothing usable.
                if (string.IsNullOrWhiteSpace(mapped)) mapped = "Arial";

                var (wantsBold, wantsItalic) = AI.FontMapper.DetectStyle(bf);

                var style = new SKFontStyle(
                    wantsBold   ? (int)SKFontStyleWeight.Bold   : (int)SKFontStyleWeight.Normal,
                    (int)SKFontStyleWidth.Normal,
                    wantsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                // Three lookups in order: styled family match, styled family by name, then plain
                // Arial. The first non-null typeface wins and is disposed at the end of the
                // method.
                using var tf =
                    SKFontManager.Default.MatchFamily(mapped, style)
                    ?? SKTypeface.FromFamilyName(mapped, style)
                    ?? SKTypeface.FromFamilyName("Arial");

                if (tf == null) return null;

                // Report the family actually matched, which may differ from the requested one
                // after a fallback.
                donorFamily = tf.FamilyName ?? mapped;

                using var stream = tf.OpenStream(out _);
                if (stream == null) return null;

                // Zero or negative length is treated as no font data.
                int length = stream.Length;
                if (length <= 0) return null;

                using var ms = new MemoryStream(length);
                // The copy buffer is capped at 64 KiB, so a 200,000-byte font is read in four
                // passes (three full, one of 3,392 bytes).
                byte[] buf = new byte[Math.Min(length, 64 * 1024)];
                int read;
                while ((read = stream.Read(buf, buf.Length)) > 0)
                {
                    ms.Write(buf, 0, read);
                }
                byte[] result = ms.ToArray();
                return result.Length > 0 ? result : null;
            }
            catch (Exception)
            {
                // Any failure during lookup or copy yields null, which callers read as "no donor".
                return null;
            }
        }

        public sealed class Result
        {
            /// <summary>Bytes of the subset TrueType. Embed these as the
            /// FontFile2 of the new Type0 font. Empty array means no
            /// subset was produced.</summary>
            public byte[] SubsetFont { get; set; } = Array.Empty<byte>();

            /// <summary>codepoint -> gid mapping valid INSIDE the
            /// returned subset font. Caller uses these gids when
            /// writing Tj operators.</summary>
            public Dictionary<int, ushort> CodepointToGid { get; } = new();

            /// <summary>gid -> width in 1/1000 em units. Caller feeds
            /// this into /W so the renderer steps about the right
            /// distance per glyph.</summary>
            public Dictionary<ushort, int> GidToWidth { get; } = new();

            /// <summary>Family name of the donor we used. Useful for
            /// logging and for choosing between new-Type0 vs augmenting
            /// an existing embedded Type0.</summary>
            public string DonorFamily { get; set; } = "";

            /// <summary>True when every requested codepoint resolved
            /// to a non-.notdef glyph. The caller should refuse to
            /// proceed if this is false -- otherwise replacement chars
            /// would silently appear for the unresolved codepoints.</summary>
            public bool AllCodepointsResolved { get; set; }
        }

        /// <summary>
        /// Build a donor subset carrying every codepoint in
        /// <paramref name="codepoints"/>. Returns null when the
        /// library is unavailable, the donor family can't be resolved,
        /// or HarfBuzz can't subset (typically because the donor lacks
        /// one of the requested glyphs). Callers should treat null as
        /// "deferred" and fall back to their existing split-fallback
        /// path.
        ///
        /// Codepoints whose donor lookup fails are skipped silently
        /// from the resulting subset's CodepointToGid -- caller can
        /// detect partial coverage by comparing the keys against the
        /// input list.
        /// </summary>
        public Result? BuildExtendedSubset(
            string              pdfBaseFont,
            IEnumerable<int>    codepoints)
        {
            try
            {
                // Zero, negative and repeated codepoints are dropped before subsetting. An empty
                // result returns null, not an empty subset.
                var cps = (codepoints ?? Array.Empty<int>())
                    .Where(c => c > 0)
                    .Distinct()
                    .ToList();
                if (cps.Count == 0) return null;

                byte[]? donorBytes = ResolveDonorBytes(pdfBaseFont, out string donorFamily);
                if (donorBytes == null) return null;

                // retainGids is false, so HarfBuzz renumbers glyphs. Gids must therefore be read
                // back from the subset itself, never from the donor.
                byte[]? subsetBytes = HarfBuzzSubsetter.Subset(
                    donorBytes, cps, retainGids: false);
                // A null or empty subset counts as failure, and the caller falls back.
                if (subsetBytes == null || subsetBytes.Length == 0) return null;

                var result = new Result
                {
                    SubsetFont   = subsetBytes,
                    DonorFamily  = donorFamily,
                };

                // Open the subset and read back per-codepoint gids +
                // widths. We need a SkiaSharp typeface around the
                // subset bytes for this. Caller will hand the same
                // bytes to PDF embedding.
                using var subData = SKData.CreateCopy(subsetBytes);
                using var subTypeface = SKTypeface.FromData(subData, 0);
                // If SkiaSharp cannot parse the subset bytes, no gids or widths can be read, so
                // the whole build fails.
                if (subTypeface == null) return null;

                // The font is sized at unitsPerEm so glyph widths come back in font units. A zero
                // unitsPerEm is replaced by 1000 to avoid dividing by zero.
                int upm = subTypeface.UnitsPerEm > 0 ? subTypeface.UnitsPerEm : 1000;
                using var subFont = new SKFont(subTypeface, upm, 1f, 0f);

                bool allResolved = true;
                foreach (int cp in cps)
                {
                    ushort gid = subTypeface.GetGlyph(cp);
                    // Gid 0 is .notdef: the codepoint is left out of the map and full coverage is
                    // marked false, but the loop goes on.
                    if (gid == 0)
                    {
                        allResolved = false;
                        continue;
                    }
                    result.CodepointToGid[cp] = gid;
                    // Several codepoints can share one glyph; its width is measured only once.
                    if (!result.GidToWidth.ContainsKey(gid))
                    {
                        var widths = subFont.GetGlyphWidths(new[] { gid });
                        // Scale to PDF 1/1000 em units, for example 1229 units at upm 2048 gives
                        // round(600.1) = 600.
                        int w1000 = (int)Math.Round(
                            (widths.FirstOrDefault()) * 1000.0 / upm);
                        result.GidToWidth[gid] = w1000;
                    }
                }
                result.AllCodepointsResolved = allResolved;

                // A subset in which no requested codepoint resolved is reported as null, not as an
                // empty result.
                return result.CodepointToGid.Count > 0 ? result : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
