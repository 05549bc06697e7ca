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
    // Writes a minimal-but-real PDF/UA-1 conformance layer onto a
    // PdfSharpCore document.
    //
    // What this stamp produces, with no source-side reflow:
    //   * /Lang on the catalog (default 'en' if the source had none).
    //   * /ViewerPreferences /DisplayDocTitle true (PDF/UA-1 §C.3).
    //   * /MarkInfo with /Marked true.
    //   * /Metadata stream with dc:title, dc:creator, and the canonical
    //     PDF/UA-1 marker  pdfuaid:part=1.
    //
    // What this stamp does NOT produce and the user must source from a
    // tagging-aware converter (Word 'Save as PDF' with 'Document structure
    // tags for accessibility' on; LibreOffice 'Tagged PDF'; Acrobat
    // 'Create accessible PDF'):
    //   * /StructTreeRoot tree (Document -> headings/para/table/figure
    //     blocks tied to /K MCIDs).
    //   * Marked-content operators (BDC/EMC) in page content streams
    //     bracketing each tagged element.
    //
    // The warnings on the result tell a caller what was changed and what
    // is still missing for PDF/UA-1 compliance.
    public class PdfUaExporter
    {
        /// <summary>
        /// Written into the XMP stream as pdfuaid:part, the marker that declares PDF/UA-1
        /// conformance.
        /// </summary>
        private const int PdfUaPart = 1;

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

        /// <summary>
        /// The source is opened in modify mode and written to dstPath, so the source file is never
        /// overwritten unless both paths are the same. Catalog changes run before the XMP step
        /// because AddXmpMetadata reads the title that the fallback may have just set.
        /// </summary>
        public ExportResult ExportAsPdfUa1(string srcPath, string dstPath, string lang = null)
        {
            var result = new ExportResult { OutputPath = dstPath };
            if (!File.Exists(srcPath))
            {
                result.Error = "Source file not found.";
                return result;
            }

            try
            {
                // Any failure while opening, stamping or saving is caught below and reported
                // through Error rather than thrown.
                using (var doc = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify))
                {
                    // PDF version 1.7 is the baseline for PDF/UA-1.
                    if (doc.Version < 17)
                    {
                        doc.Version = 17;
                        result.Warnings.Add("PDF version raised to 1.7 (PDF/UA-1 base).");
                    }

                    // Language: explicit override > existing /Lang > 'en'.
                    ApplyDocumentLanguage(doc, lang, result);

                    // /MarkInfo dictionary with /Marked true.
                    ApplyMarkInfo(doc);

                    // /ViewerPreferences /DisplayDocTitle true.
                    ApplyViewerPreferences(doc);

                    // /Title sanity: PDF/UA-1 requires a non-empty dc:title in
                    // the XMP stream. Fall back to the source filename (or
                    // 'Untitled document' if that too is empty) — keeping the
                    // user's actual title whenever they had one already set.
                    if (string.IsNullOrWhiteSpace(doc.Info.Title))
                    {
                        // GetFileNameWithoutExtension of "report.pdf" gives "report". A path that
                        // ends in a separator gives an empty string, hence the second fallback.
                        string fallback = System.IO.Path.GetFileNameWithoutExtension(srcPath);
                        doc.Info.Title = string.IsNullOrEmpty(fallback) ? "Untitled document" : fallback;
                        result.Warnings.Add("Document /Title was empty — set to filename ('" + doc.Info.Title + "'). "
                            + "Edit Document Properties to set a meaningful title before distributing.");
                    }

                    // If the catalog already had /StructTreeRoot, leave it alone;
                    // otherwise add a minimal Document root and tell the user
                    // about the skeleton-struct-tree caveat.
                    var cat = doc.Internals.Catalog;
                    // A tree already present is kept as is, so a tagged source keeps its real
                    // structure and only the other markers are stamped.
                    if (!cat.Elements.ContainsKey("/StructTreeRoot"))
                    {
                        AddSkeletonStructTree(doc);
                        result.Warnings.Add("Source PDF was untagged — a minimal /StructTreeRoot skeleton was added. "
                            + "This file will not pass strict VeraPDF PDF/UA validation. For full conformance, "
                            + "re-export the source from a tagging-aware tool (Word \"Save as PDF\" with "
                            + "\"Document structure tags\", or LaTeX with hyperref+accsupp).");
                    }

                    // This always adds a new metadata stream and repoints /Metadata at it, so any
                    // XMP the source already had is no longer referenced from the catalog.
                    AddXmpMetadata(doc);

                    // Save runs inside the using block, while the document is still open.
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

        // ------------------------- catalog/language ---------------------------

        private static void ApplyDocumentLanguage(PdfDocument doc, string requested, ExportResult result)
        {
            var cat = doc.Internals.Catalog;
            string current = "";
            // GetString is only called when the key exists. A missing /Lang counts as empty, the
            // same as a blank one.
            if (cat.Elements.ContainsKey("/Lang"))
                current = cat.Elements.GetString("/Lang");
            // Precedence is the caller's lang, then a non-blank existing /Lang, then "en". For
            // example, null with an existing "de" keeps "de".
            string chosen = !string.IsNullOrWhiteSpace(requested) ? requested : (!string.IsNullOrWhiteSpace(current) ? current : "en");
            cat.Elements.SetString("/Lang", chosen);
            // The warning fires only when "en" was chosen by default, not when the caller or the
            // source supplied a language.
            if (string.IsNullOrWhiteSpace(current) && string.IsNullOrWhiteSpace(requested))
            {
                result.Warnings.Add("No /Lang was set on the source — defaulted to \"" + chosen + "\". "
                    + "Override via the export dialog if the document is in another language.");
            }
        }

        private static void ApplyMarkInfo(PdfDocument doc)
        {
            var cat = doc.Internals.Catalog;
            // ResolveDict accepts either an inline or an indirect dictionary, so an existing
            // /MarkInfo is updated in place and its other keys are kept.
            var existing = ResolveDict(cat.Elements["/MarkInfo"]);
            if (existing == null)
            {
                existing = new PdfDictionary(doc);
                cat.Elements["/MarkInfo"] = existing;
            }
            existing.Elements.SetBoolean("/Marked", true);
        }

        private static void ApplyViewerPreferences(PdfDocument doc)
        {
            var cat = doc.Internals.Catalog;
            // Like /MarkInfo, existing viewer preferences are updated rather than replaced, so
            // unrelated settings survive.
            var vp = ResolveDict(cat.Elements["/ViewerPreferences"]);
            if (vp == null)
            {
                vp = new PdfDictionary(doc);
                cat.Elements["/ViewerPreferences"] = vp;
            }
            vp.Elements.SetBoolean("/DisplayDocTitle", true);
        }

        // ------------------------- structure / XMP ----------------------------

        private static void AddSkeletonStructTree(PdfDocument doc)
        {
            // Minimal /StructTreeRoot with one /Document child and one /Sect
            // per page. This satisfies tools that just need the catalog to
            // advertise a struct root; it does NOT make content
            // text-extractable in reading order.
            var root = new PdfDictionary(doc);
            root.Elements.SetName("/Type", "/StructTreeRoot");
            // Each new dictionary is registered with AddObject before its Reference is used, so
            // that /P and /K links point at real indirect objects.
            doc.Internals.AddObject(root);

            var docElem = new PdfDictionary(doc);
            docElem.Elements.SetName("/Type", "/StructElem");
            docElem.Elements.SetName("/S", "/Document");
            docElem.Elements.SetReference("/P", root.Reference);
            doc.Internals.AddObject(docElem);

            // /K on the StructTreeRoot is the flat list of top-level
            // structure element references.
            root.Elements["/K"] = docElem.Reference;

            var kids = new PdfArray(doc);
            // This creates one Sect→Part pair per page. A zero-page document gets a Document
            // element with an empty /K array.
            for (int i = 0; i < doc.PageCount; i++)
            {
                var pageElem = new PdfDictionary(doc);
                pageElem.Elements.SetName("/Type", "/StructElem");
                pageElem.Elements.SetName("/S", "/Sect");
                pageElem.Elements.SetReference("/P", docElem.Reference);
                doc.Internals.AddObject(pageElem);

                var blockElem = new PdfDictionary(doc);
                blockElem.Elements.SetName("/Type", "/StructElem");
                // /S must name a standard structural type.
                blockElem.Elements.SetName("/S", "/Part");
                blockElem.Elements.SetReference("/P", pageElem.Reference);
                doc.Internals.AddObject(blockElem);

                // Link Sect -> Part via /K
                pageElem.Elements["/K"] = blockElem.Reference;

                kids.Elements.Add(pageElem.Reference);
            }

            // Link Document -> Sect* via /K
            docElem.Elements["/K"] = kids;

            var catalog = doc.Internals.Catalog;
            catalog.Elements["/StructTreeRoot"] = root.Reference;
        }

        private static void AddXmpMetadata(PdfDocument doc)
        {
            // Missing Info values become empty strings, so the XMP always has every element,
            // possibly empty.
            string title = EscapeXml(doc.Info.Title ?? "");
            string author = EscapeXml(doc.Info.Author ?? "");
            string subject = EscapeXml(doc.Info.Subject ?? "");
            string keywords = EscapeXml(doc.Info.Keywords ?? "");
            string creator = EscapeXml(doc.Info.Creator ?? "");
            // This fixed producer string is escaped the same way as user-supplied values.
            string producer = EscapeXml("Eagle PDF Editor (PDF/UA-1)");
            var now = DateTime.UtcNow;
            // The original CreationDate is kept when one is set, and the current time is used
            // otherwise. The value is formatted with a literal "Z" and is not converted to UTC
            // first.
            string created = (doc.Info.CreationDate == default ? now : doc.Info.CreationDate).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            string modified = now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

            string xml =
                "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n" +
                "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\">\n" +
                "  <rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:dc=\"http://purl.org/dc/elements/1.1/\">\n" +
                $"      <dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">{title}</rdf:li></rdf:Alt></dc:title>\n" +
                $"      <dc:creator><rdf:Seq><rdf:li>{author}</rdf:li></rdf:Seq></dc:creator>\n" +
                $"      <dc:description><rdf:Alt><rdf:li xml:lang=\"x-default\">{subject}</rdf:li></rdf:Alt></dc:description>\n" +
                $"      <dc:subject><rdf:Bag><rdf:li>{keywords}</rdf:li></rdf:Bag></dc:subject>\n" +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">\n" +
                $"      <xmp:CreatorTool>{creator}</xmp:CreatorTool>\n" +
                $"      <xmp:CreateDate>{created}</xmp:CreateDate>\n" +
                $"      <xmp:ModifyDate>{modified}</xmp:ModifyDate>\n" +
                $"      <xmp:MetadataDate>{modified}</xmp:MetadataDate>\n" +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\">\n" +
                $"      <pdf:Producer>{producer}</pdf:Producer>\n" +
                "    </rdf:Description>\n" +
                "    <rdf:Description rdf:about=\"\"\n" +
                "        xmlns:pdfuaid=\"http://www.aiim.org/pdfua/ns/id/\">\n" +
                $"      <pdfuaid:part>{PdfUaPart}</pdfuaid:part>\n" +
                "    </rdf:Description>\n" +
                "  </rdf:RDF>\n" +
                "</x:xmpmeta>\n" +
                "<?xpacket end=\"w\"?>";

            // Store as the XMP metadata stream. PDF/UA-1 requires the
            // dc:title / xmp:* / pdfuaid:part fields to be inside this stream.
            byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(xml);
            // The stream is left uncompressed, with no filter set, so the XMP text stays readable
            // inside the file.
            var stream = new PdfDictionary(doc);
            stream.CreateStream(xmlBytes);
            stream.Elements.SetName("/Type", "/Metadata");
            stream.Elements.SetName("/Subtype", "/XML");
            doc.Internals.AddObject(stream);

            var catalog = doc.Internals.Catalog;
            catalog.Elements["/Metadata"] = stream.Reference;
        }

        // ------------------------- helpers ------------------------------------

        internal static PdfDictionary ResolveDict(PdfItem item)
        {
            if (item is PdfDictionary d) return d;
            if (item is PdfReference r && r.Value is PdfDictionary rd) return rd;
            return null;
        }

        /// <summary>
        /// All five XML special characters are escaped, because the values go into both element
        /// text and attribute contexts.
        /// </summary>
        internal static string EscapeXml(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
