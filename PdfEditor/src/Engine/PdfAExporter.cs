using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine
{
    // Writes the PDF/A identification layer onto a PdfSharpCore document,
    // the sibling of PdfUaExporter:
    //   * the PDF version the part is based on (1.4 for PDF/A-1, 1.7 for 2 and 3);
    //   * an /OutputIntents entry (/GTS_PDFA1) carrying an sRGB ICC profile,
    //     so device colours have a defined meaning;
    //   * an uncompressed XMP /Metadata stream that repeats the document
    //     information and declares pdfaid:part and pdfaid:conformance.
    //
    // What it does not do is rewrite the content: fonts that are not
    // embedded, transparency, or text without a Unicode mapping (needed for
    // the 'u' level) stay as they are and are reported as warnings.
    public class PdfAExporter
    {
        /// <summary>
        /// Success is set only after Save returns. Error carries the exception message, and
        /// Warnings may be non-empty even when Success is false.
        /// </summary>
        public sealed class ExportResult
        {
            public bool Success { get; set; }
            public string OutputPath { get; set; }
            public List<string> Warnings { get; } = new List<string>();
            public string Error { get; set; }
        }

        private const string OutputCondition = "sRGB IEC61966-2.1";

        public ExportResult ExportAsPdfA1b(string srcPath, string dstPath) => Export(srcPath, dstPath, 1, "B");

        public ExportResult ExportAsPdfA2u(string srcPath, string dstPath) => Export(srcPath, dstPath, 2, "U");

        public ExportResult ExportAsPdfA3u(string srcPath, string dstPath) => Export(srcPath, dstPath, 3, "U");

        private static ExportResult Export(string srcPath, string dstPath, int part, string conformance)
        {
            var result = new ExportResult { OutputPath = dstPath };
            if (!File.Exists(srcPath))
            {
                result.Error = "Source file not found.";
                return result;
            }

            try
            {
                // The whole source is read into memory first, so no handle on srcPath is open
                // while Save writes. This lets dstPath equal srcPath.
                using (var input = new MemoryStream(File.ReadAllBytes(srcPath)))
                using (var doc = PdfReader.Open(input, PdfDocumentOpenMode.Modify))
                {
                    // The version is held as major × 10 + minor: 14 means 1.4 and 17 means 1.7, as
                    // the warning below prints it.
                    int version = part == 1 ? 14 : 17;
                    if (doc.Version != version)
                    {
                        doc.Version = version;
                        result.Warnings.Add($"PDF version set to {version / 10}.{version % 10} (PDF/A-{part} base).");
                    }

                    // The filename without extension becomes the title; "Untitled document" is
                    // used only when that is empty.
                    if (string.IsNullOrWhiteSpace(doc.Info.Title))
                    {
                        string fallback = Path.GetFileNameWithoutExtension(srcPath);
                        doc.Info.Title = string.IsNullOrEmpty(fallback) ? "Untitled document" : fallback;
                        result.Warnings.Add("Document /Title was empty — set to filename ('" + doc.Info.Title + "').");
                    }

                    AddOutputIntent(doc);
                    // Font problems only add warnings; the export still saves.
                    CheckFonts(doc, conformance == "U", result);

                    // The information dictionary and the XMP must agree, so both get the same
                    // producer and dates here. Producer and creator are set as Save sets them
                    // (PDFsharp, keeping another producer as "Original"), so Save keeps them.
                    var now = DateTime.Now;
                    // A default CreationDate is treated as absent and replaced by now.
                    if (doc.Info.CreationDate == default) doc.Info.CreationDate = now;
                    doc.Info.ModificationDate = now;
                    string pdfsharp = PdfSharpCore.ProductVersionInfo.Producer, producer = doc.Info.Producer;
                    if (doc.Info.Elements["/Creator"] == null) doc.Info.Creator = pdfsharp;
                    // For example an existing producer "X" becomes the PDFsharp producer followed
                    // by " (Original: X)". One already starting with the PdfSharpCore title is
                    // left as it is.
                    if (!producer.StartsWith(PdfSharpCore.ProductVersionInfo.Title))
                        doc.Info.Elements.SetString("/Producer", producer.Length == 0 ? pdfsharp : pdfsharp + " (Original: " + producer + ")");
                    // Runs after every /Info change above, because the XMP copies its values from
                    // doc.Info.
                    AddXmpMetadata(doc, part, conformance);

                    doc.Save(dstPath);
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }

            return result;
        }

        // ------------------------- output intent ------------------------------

        private static void AddOutputIntent(PdfDocument doc)
        {
            // /N 3 declares three colour components, matching an RGB profile.
            var profile = new PdfDictionary(doc);
            profile.CreateStream(BuildSrgbProfile());
            profile.Elements.SetInteger("/N", 3);
            // Made indirect because /DestOutputProfile must be a reference to the stream.
            doc.Internals.AddObject(profile);

            var intent = new PdfDictionary(doc);
            intent.Elements.SetName("/Type", "/OutputIntent");
            intent.Elements.SetName("/S", "/GTS_PDFA1");
            intent.Elements.SetString("/OutputConditionIdentifier", OutputCondition);
            intent.Elements.SetString("/Info", OutputCondition);
            intent.Elements.SetString("/RegistryName", "http://www.color.org");
            intent.Elements.SetReference("/DestOutputProfile", profile.Reference);
            doc.Internals.AddObject(intent);

            // Replaces any earlier intents: PDF/A allows only one destination profile.
            var intents = new PdfArray(doc);
            intents.Elements.Add(intent.Reference);
            doc.Internals.Catalog.Elements["/OutputIntents"] = intents;
        }

        /// <summary>
        /// A display-class ICC v2 profile for sRGB: D50-adapted primaries and the sRGB tone
        /// curve as a 1024-entry table.
        /// </summary>
        private static byte[] BuildSrgbProfile()
        {
            // Builds an XYZ tag: the signature, four reserved zero bytes and three s15Fixed16
            // numbers, 20 bytes in all. For example 1.0 encodes as 0x00010000.
            byte[] Xyz(double x, double y, double z)
            {
                var b = new List<byte>();
                b.AddRange(Encoding.ASCII.GetBytes("XYZ "));
                b.AddRange(new byte[4]);
                // Casting through int keeps a negative value in two's complement.
                foreach (var v in new[] { x, y, z }) b.AddRange(BE((uint)(int)Math.Round(v * 65536)));
                return b.ToArray();
            }

            var desc = new List<byte>();
            desc.AddRange(Encoding.ASCII.GetBytes("desc"));
            desc.AddRange(new byte[4]);
            // The ASCII count includes the trailing NUL: 17 characters plus one gives 18.
            byte[] name = Encoding.ASCII.GetBytes(OutputCondition + "\0");
            desc.AddRange(BE((uint)name.Length));
            desc.AddRange(name);
            desc.AddRange(new byte[4 + 4 + 2 + 1 + 67]); // no Unicode or ScriptCode description

            var cprt = new List<byte>();
            cprt.AddRange(Encoding.ASCII.GetBytes("text"));
            cprt.AddRange(new byte[4]);
            cprt.AddRange(Encoding.ASCII.GetBytes("No copyright, use freely\0"));

            // The curve tag is 12 bytes of signature, reserved bytes and count, then 1024
            // big-endian 16-bit entries, 2060 bytes in all.
            const int curvePoints = 1024;
            var curve = new List<byte>();
            curve.AddRange(Encoding.ASCII.GetBytes("curv"));
            curve.AddRange(new byte[4]);
            curve.AddRange(BE(curvePoints));
            for (int i = 0; i < curvePoints; i++)
            {
                double c = i / (double)(curvePoints - 1);
                // The sRGB decoding curve is linear up to 0.04045 and a 2.4 power above it. For
                // example input 0.5 maps to about 0.214.
                double lin = c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
                ushort v = (ushort)Math.Round(lin * 65535);
                curve.Add((byte)(v >> 8));
                curve.Add((byte)v);
            }

            // A null entry reuses the offset and size of the rTRC block, so gTRC and bTRC must
            // come after rTRC in this list.
            var tags = new List<(string Sig, byte[] Data)>
            {
                ("desc", desc.ToArray()),
                ("cprt", cprt.ToArray()),
                ("wtpt", Xyz(0.9642, 1.0, 0.8249)),
                ("rXYZ", Xyz(0.4360657, 0.2224884, 0.0139160)),
                ("gXYZ", Xyz(0.3851471, 0.7168732, 0.0970764)),
                ("bXYZ", Xyz(0.1430664, 0.0606079, 0.7140961)),
                ("rTRC", curve.ToArray()),
                ("gTRC", null),
                ("bTRC", null),
            };

            // Header, tag table, then the tag data, each block starting on a 4-byte boundary;
            // the three tone-curve tags share one block.
            int offset = 128 + 4 + 12 * tags.Count;
            var table = new List<byte>();
            var data = new List<byte>();
            // The table is the tag count and then 12 bytes per tag. With nine tags the data starts
            // at byte 128 + 4 + 108 = 240.
            table.AddRange(BE((uint)tags.Count));
            int curveOffset = 0, curveSize = 0;
            foreach (var (sig, bytes) in tags)
            {
                int at, size;
                // Shared tags point at the curve block and add no data of their own.
                if (bytes == null) { at = curveOffset; size = curveSize; }
                else
                {
                    at = offset + data.Count;
                    size = bytes.Length;
                    data.AddRange(bytes);
                    while (data.Count % 4 != 0) data.Add(0);
                    if (sig == "rTRC") { curveOffset = at; curveSize = size; }
                }
                table.AddRange(Encoding.ASCII.GetBytes(sig));
                table.AddRange(BE((uint)at));
                table.AddRange(BE((uint)size));
            }

            // total includes the padding after the last block and is written as the profile size
            // in the header.
            int total = offset + data.Count;
            var header = new byte[128];
            void Put(int pos, byte[] b) => Array.Copy(b, 0, header, pos, b.Length);
            Put(0, BE((uint)total));
            // Profile version 2.1.0: the major version is in the first byte, and minor and bug-fix
            // are in the nibbles of the second.
            Put(8, BE(0x02100000));
            // Device class, colour space and connection space: display, RGB and XYZ.
            Put(12, Encoding.ASCII.GetBytes("mntr"));
            Put(16, Encoding.ASCII.GetBytes("RGB "));
            Put(20, Encoding.ASCII.GetBytes("XYZ "));
            // The creation time is six big-endian 16-bit values at bytes 24 to 35, in UTC.
            var t = DateTime.UtcNow;
            int p = 24;
            foreach (var part in new[] { t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second })
            {
                header[p++] = (byte)(part >> 8);
                header[p++] = (byte)part;
            }
            // 'acsp' at byte 36 is the profile file signature that readers check.
            Put(36, Encoding.ASCII.GetBytes("acsp"));
            // Skipping the first 8 bytes drops the "XYZ " signature and the reserved bytes,
            // leaving the 12-byte illuminant.
            Put(68, Xyz(0.9642, 1.0, 0.8249).AsSpan(8).ToArray()); // PCS illuminant, D50

            var profile = new List<byte>(total);
            profile.AddRange(header);
            profile.AddRange(table);
            profile.AddRange(data);
            return profile.ToArray();
        }

        /// <summary>
        /// ICC profiles store numbers big-endian.
        /// </summary>
        private static byte[] BE(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        // ------------------------- fonts --------------------------------------

        /// <summary>Reports fonts that are not embedded and, for the 'u' level, fonts whose text
        /// has no Unicode mapping.</summary>
        private static void CheckFonts(PdfDocument doc, bool needUnicode, ExportResult result)
        {
            // Sorted sets with ordinal comparison list each font once, in a stable order, however
            // many pages use it.
            var notEmbedded = new SortedSet<string>(StringComparer.Ordinal);
            var noUnicode = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var page in doc.Pages)
            {
                // A page whose resources or font dictionary cannot be found is skipped.
                var fonts = PdfUaExporter.ResolveDict(PdfUaExporter.ResolveDict(page.Elements["/Resources"])?.Elements["/Font"]);
                if (fonts == null) continue;
                foreach (var key in fonts.Elements.Keys)
                {
                    var font = PdfUaExporter.ResolveDict(fonts.Elements[key]);
                    if (font == null) continue;
                    string name = font.Elements.GetName("/BaseFont");
                    // Falls back to the resource key when /BaseFont is missing.
                    if (string.IsNullOrEmpty(name)) name = key;

                    var descriptor = PdfUaExporter.ResolveDict(font.Elements["/FontDescriptor"]);
                    var descendants = font.Elements["/DescendantFonts"] as PdfArray
                        ?? (font.Elements["/DescendantFonts"] as PdfReference)?.Value as PdfArray;
                    // A composite font keeps its descriptor on the first descendant font, so that
                    // one is checked when the font itself has none.
                    if (descriptor == null && descendants != null && descendants.Elements.Count > 0)
                        descriptor = PdfUaExporter.ResolveDict(PdfUaExporter.ResolveDict(descendants.Elements[0])?.Elements["/FontDescriptor"]);
                    bool embedded = descriptor != null
                        && (descriptor.Elements.ContainsKey("/FontFile") || descriptor.Elements.ContainsKey("/FontFile2") || descriptor.Elements.ContainsKey("/FontFile3"));
                    // Type3 fonts are exempt because their glyphs are content streams in the file,
                    // not a font program to embed.
                    if (!embedded && font.Elements.GetName("/Subtype") != "/Type3") notEmbedded.Add(name);

                    // Checked whether or not the font is embedded.
                    if (needUnicode && !font.Elements.ContainsKey("/ToUnicode")) noUnicode.Add(name);
                }
            }
            if (notEmbedded.Count > 0)
                result.Warnings.Add("Fonts not embedded (PDF/A requires embedding; re-create the source with embedded fonts): " + string.Join(", ", notEmbedded));
            if (noUnicode.Count > 0)
                result.Warnings.Add("Fonts without a /ToUnicode map (needed for the 'u' level when the encoding is not a standard one): " + string.Join(", ", noUnicode));
        }

        // ------------------------- XMP ----------------------------------------

        private static void AddXmpMetadata(PdfDocument doc, int part, string conformance)
        {
            // Values are escaped before they are placed in the XML text.
            string title = PdfUaExporter.EscapeXml(doc.Info.Title ?? "");
            string author = PdfUaExporter.EscapeXml(doc.Info.Author ?? "");
            string subject = PdfUaExporter.EscapeXml(doc.Info.Subject ?? "");
            string keywords = PdfUaExporter.EscapeXml(doc.Info.Keywords ?? "");
            string creator = PdfUaExporter.EscapeXml(doc.Info.Creator ?? "");
            string producer = PdfUaExporter.EscapeXml(doc.Info.Producer ?? "");
            string created = XmpDate(doc.Info.CreationDate);
            string modified = XmpDate(doc.Info.ModificationDate);

            // dc:title, the dates and the pdfaid entries are always written. Author, subject,
            // creator tool, producer and keywords are written only when non-empty. The begin
            // attribute holds a byte-order mark, and end="w" marks the packet writable.
            string xml =
                "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n" +
                "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\">\n" +
                "  <rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:dc=\"http://purl.org/dc/elements/1.1/\">\n" +
                "      <dc:format>application/pdf</dc:format>\n" +
                $"      <dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">{title}</rdf:li></rdf:Alt></dc:title>\n" +
                (author.Length > 0 ? $"      <dc:creator><rdf:Seq><rdf:li>{author}</rdf:li></rdf:Seq></dc:creator>\n" : "") +
                (subject.Length > 0 ? $"      <dc:description><rdf:Alt><rdf:li xml:lang=\"x-default\">{subject}</rdf:li></rdf:Alt></dc:description>\n" : "") +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">\n" +
                (creator.Length > 0 ? $"      <xmp:CreatorTool>{creator}</xmp:CreatorTool>\n" : "") +
                $"      <xmp:CreateDate>{created}</xmp:CreateDate>\n" +
                $"      <xmp:ModifyDate>{modified}</xmp:ModifyDate>\n" +
                $"      <xmp:MetadataDate>{modified}</xmp:MetadataDate>\n" +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\">\n" +
                (producer.Length > 0 ? $"      <pdf:Producer>{producer}</pdf:Producer>\n" : "") +
                (keywords.Length > 0 ? $"      <pdf:Keywords>{keywords}</pdf:Keywords>\n" : "") +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\">\n" +
                $"      <pdfaid:part>{part}</pdfaid:part>\n" +
                $"      <pdfaid:conformance>{conformance}</pdfaid:conformance>\n" +
                "    </rdf:Description>\n" +
                "  </rdf:RDF>\n" +
                "</x:xmpmeta>\n" +
                "<?xpacket end=\"w\"?>";

            // PDF/A forbids a filter on the metadata stream, so it is stored as plain UTF-8.
            var stream = new PdfDictionary(doc);
            // In UTF-8 the byte-order mark in the begin attribute becomes the three bytes EF BB
            // BF.
            stream.CreateStream(Encoding.UTF8.GetBytes(xml));
            stream.Elements.SetName("/Type", "/Metadata");
            stream.Elements.SetName("/Subtype", "/XML");
            doc.Internals.AddObject(stream);
            // Replaces any /Metadata the catalog already had.
            doc.Internals.Catalog.Elements["/Metadata"] = stream.Reference;
        }

        /// <summary>
        /// Local time with its UTC offset, as the information dictionary holds it. PdfSharpCore
        /// hands a date read from the file back in UTC, which is converted to local first.
        /// </summary>
        private static string XmpDate(DateTime d)
        {
            // Local and Unspecified values are taken as local time unchanged.
            if (d.Kind == DateTimeKind.Utc) d = d.ToLocalTime();
            var offset = TimeZoneInfo.Local.GetUtcOffset(d);
            // The "hh" format drops the sign of a TimeSpan, so the sign is added by hand. For
            // example an offset of minus five and a half hours gives "-05:30".
            return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\:mm", CultureInfo.InvariantCulture);
        }
    }
}
