using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Extends an embedded TrueType CID font (Type0 / CIDFontType2) with glyphs for characters it
    /// lacks. The font program is rebuilt from a donor: the system font that matches the BaseFont,
    /// subset by HarfBuzz to every character the font already shows plus the missing ones. The
    /// existing CIDs keep their meaning through a /CIDToGIDMap, the new characters get new CIDs,
    /// and /W and /ToUnicode are rewritten to cover both.
    /// </summary>
    public static class CidFontRebuilder
    {
        /// <summary>
        /// Returns true once the font program, /CIDToGIDMap, /W and /ToUnicode are rewritten. On
        /// false, a reason is added to warnings, and neither the font nor extension has been
        /// changed, since every check runs before the first write. existing maps CID to char;
        /// extension receives each missing char's new CID.
        /// </summary>
        public static bool TryExtend(PdfDictionary sourceFontDict, string baseFont,
            Dictionary<int, char> existing, List<char> missing,
            Dictionary<char, int> extension, List<string> warnings)
        {
            var descendants = PdfWriter.Resolve(sourceFontDict.Elements["/DescendantFonts"]) as PdfArray;
            var cidFont = descendants != null && descendants.Elements.Count > 0
                ? PdfWriter.Resolve(descendants.Elements[0]) as PdfDictionary : null;
            if (cidFont == null || cidFont.Elements.GetName("/Subtype") != "/CIDFontType2")
            {
                warnings.Add("not a TrueType CID font (CIDFontType2)");
                return false;
            }
            var descriptor = PdfWriter.Resolve(cidFont.Elements["/FontDescriptor"]) as PdfDictionary;
            var fontFile = PdfWriter.Resolve(descriptor?.Elements["/FontFile2"]) as PdfDictionary;
            if (fontFile?.Stream == null)
            {
                warnings.Add("no embedded FontFile2 to extend");
                return false;
            }

            // The characters already shown are subset too, so the rebuilt program still draws the
            // text already on the page.
            var chars = existing.Values.Concat(missing).Distinct().ToList();
            var donor = new FontSubsetExtender().BuildExtendedSubset(baseFont, chars.Select(c => (int)c));
            if (donor == null)
            {
                warnings.Add($"no donor font could be subset for '{baseFont}'");
                return false;
            }
            var uncovered = chars.Where(c => !donor.CodepointToGid.ContainsKey(c)).ToList();
            if (uncovered.Count > 0)
            {
                warnings.Add($"donor '{donor.DonorFamily}' has no glyph for '{new string(uncovered.ToArray())}'");
                return false;
            }
            // The "OTTO" tag marks CFF outlines, which a FontFile2 stream cannot hold.
            if (donor.SubsetFont.Length >= 4 && Encoding.ASCII.GetString(donor.SubsetFont, 0, 4) == "OTTO")
            {
                warnings.Add($"donor '{donor.DonorFamily}' has CFF outlines, not TrueType");
                return false;
            }

            // New CIDs follow the highest existing one; for example, a highest CID of 0x0120 and
            // three missing chars give 0x0121 to 0x0123.
            int next = existing.Count > 0 ? existing.Keys.Max() + 1 : 1;
            if (next + missing.Count > 0xFFFF)
            {
                warnings.Add("no free CIDs left");
                return false;
            }
            foreach (char c in missing) extension[c] = next++;

            var cidToChar = new SortedDictionary<int, char>(existing);
            foreach (var kv in extension) cidToChar[kv.Value] = kv.Key;

            // CIDToGIDMap: two big-endian bytes per CID, giving the glyph in the rebuilt program.
            var gidMap = new byte[(cidToChar.Keys.Max() + 1) * 2];
            var widths = new PdfArray(sourceFontDict.Owner);
            foreach (var (cid, ch) in cidToChar)
            {
                ushort gid = donor.CodepointToGid[ch];
                gidMap[cid * 2] = (byte)(gid >> 8);
                gidMap[cid * 2 + 1] = (byte)gid;
                widths.Elements.Add(new PdfInteger(cid));
                // /W is written as one "cid [width]" entry per CID, taking widths from the donor's
                // glyphs.
                widths.Elements.Add(new PdfArray(sourceFontDict.Owner, new PdfInteger(donor.GidToWidth[gid])));
            }

            // The embedded program is replaced by the donor subset, so old glyph IDs no longer
            // apply and every CID has to go through the new map.
            FontProgramExtractor.WriteBack(new FontProgramExtractor.EmbeddedFontProgram
            {
                BaseFont = baseFont,
                Kind = FontProgramExtractor.FontProgramKind.TrueType,
                StreamDict = fontFile,
            }, donor.SubsetFont);
            // /CIDSet is removed because it would describe the CIDs of the replaced program.
            descriptor!.Elements.Remove("/CIDSet");
            cidFont.Elements["/CIDToGIDMap"] = NewStream(sourceFontDict.Owner, gidMap);
            cidFont.Elements["/W"] = widths;
            sourceFontDict.Elements["/ToUnicode"] = NewStream(sourceFontDict.Owner,
                Encoding.ASCII.GetBytes(BuildToUnicode(cidToChar)));
            return true;
        }

        private static PdfReference NewStream(PdfDocument doc, byte[] bytes)
        {
            var dict = new PdfDictionary(doc);
            dict.CreateStream(bytes);
            // Registered as an indirect object, so the returned reference points at a stored
            // stream.
            doc.Internals.AddObject(dict);
            return dict.Reference;
        }

        /// <summary>A ToUnicode CMap with one bfchar entry per CID (at most 100 per block).</summary>
        private static string BuildToUnicode(SortedDictionary<int, char> cidToChar)
        {
            var sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n")
              .Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n")
              .Append("/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n")
              .Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            // CMaps allow at most 100 entries in one bfchar block; for example, 250 CIDs give
            // blocks of 100, 100 and 50.
            foreach (var chunk in cidToChar.Chunk(100))
            {
                sb.Append(chunk.Length.ToString(CultureInfo.InvariantCulture)).Append(" beginbfchar\n");
                foreach (var (cid, ch) in chunk)
                    sb.Append($"<{cid:X4}> <{(int)ch:X4}>\n");
                sb.Append("endbfchar\n");
            }
            sb.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
            return sb.ToString();
        }
    }
}
