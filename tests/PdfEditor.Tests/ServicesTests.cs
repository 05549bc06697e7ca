using PdfEditor.AI;
using PdfEditor.Engine;
using PdfEditor.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// The document services the window calls: comments, metadata, PDF/UA export, form fields and
    /// watermark removal, each on PDFs made here.
    /// </summary>
    public class ServicesTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("services-tests-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Letter-size pages; each page gets its lines drawn in WinAnsi text, 14 pt, one under the other.
        /// </summary>
        private string MakePdf(string name, params string[][] pages)
        {
            // Each inner array is one page, with baselines 30 pt apart starting 100 pt from the
            // top at x = 72.
            var path = Path.Combine(_dir, name);
            using var doc = new PdfDocument();
            // WinAnsi keeps the text in single-byte simple-font strings.
            var font = new XFont("DejaVu Sans", 14, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            foreach (var lines in pages)
            {
                var page = doc.AddPage();
                using var g = XGraphics.FromPdfPage(page);
                for (int i = 0; i < lines.Length; i++)
                    g.DrawString(lines[i], font, XBrushes.Black, new XPoint(72, 100 + 30 * i));
            }
            doc.Save(path);
            return path;
        }

        /// <summary>
        /// A catalog entry may be a direct dictionary or a reference to one. Anything else fails
        /// the cast.
        /// </summary>
        private static PdfDictionary Deref(PdfItem item) =>
            item as PdfDictionary ?? (PdfDictionary)((PdfReference)item).Value;

        [Fact]
        public void CommentService_WritesAThreadWithAReply_AndReadsItBack()
        {
            var src = MakePdf("plain.pdf", new[] { "Body text" });
            var dst = Path.Combine(_dir, "commented.pdf");
            var thread = new Annotation
            {
                Type = "note", PageIndex = 0, Comment = "Check this figure", Author = "Ann",
                PageX = 0.25, PageY = 0.1, PageW = 0.05, PageH = 0.05, IsResolved = true,
                Created = new DateTime(2024, 5, 1, 10, 0, 0)
            };
            // Reply dates are compared exactly, so the round trip must keep seconds.
            thread.Replies.Add(new CommentReply { Author = "Bob", Text = "Fixed", Created = new DateTime(2024, 5, 2, 9, 0, 0) });
            // A highlight with text but no reply is not a comment thread and is left out.
            var highlight = new Annotation { Type = "highlight", PageIndex = 0, Comment = "just marked" };

            using (var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                // WriteComments changes the open document only, and the caller saves it.
                new CommentService().WriteComments(doc, new[] { thread, highlight });
                doc.Save(dst);
            }

            var loaded = new CommentService().LoadComments(dst);
            // Only the thread comes back, because the reply-less highlight is not written as a
            // comment.
            var back = Assert.Single(loaded);
            // The thread keeps its Id and resolved state across the file.
            Assert.Equal(("Check this figure", "Ann", thread.Id, true), (back.Comment, back.Author, back.Id, back.IsResolved));
            Assert.Equal(0.25, back.PageX, 3);
            Assert.Equal(0.1, back.PageY, 3);
            var reply = Assert.Single(back.Replies);
            Assert.Equal(("Bob", "Fixed", new DateTime(2024, 5, 2, 9, 0, 0)), (reply.Author, reply.Text, reply.Created));
        }

        [Fact]
        public void MetadataService_WritesTitleAndAuthor_AndReadsThemBack()
        {
            var src = MakePdf("meta.pdf", new[] { "Body" });
            var dst = Path.Combine(_dir, "meta-out.pdf");
            var service = new MetadataService();

            Assert.True(service.Write(src, dst, new MetadataService.PdfMetadata { Title = "Quarterly report", Author = "Jane Roe" }));

            var read = service.Read(dst);
            Assert.Equal(("Quarterly report", "Jane Roe", 1), (read.Title, read.Author, read.PageCount));
            // A missing source yields false rather than an exception.
            Assert.False(service.Write(Path.Combine(_dir, "missing.pdf"), dst, new MetadataService.PdfMetadata()));
        }

        [Fact]
        public void CreationDate_KeepsItsInstant_InPropertiesAndInPdfAExport()
        {
            var src = MakePdf("dated.pdf", new[] { "Body" });
            using (var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                // 12:30:45 at +01:00 is 11:30:45 UTC, which is 06:30:45 in New York in January
                // (UTC-5).
                doc.Info.Elements.SetString("/CreationDate", "D:20240131123045+01'00'");
                doc.Save(src);
            }
            // Read in New York (where .NET takes the zone from TZ), so a lost offset shows.
            var tz = Environment.GetEnvironmentVariable("TZ");
            // ClearCachedData makes TimeZoneInfo.Local read the new TZ. Without it, the cached
            // zone would hide a lost offset.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var created = new DateTimeOffset(2024, 1, 31, 12, 30, 45, TimeSpan.FromHours(1)).LocalDateTime;
                var service = new MetadataService();
                var meta = service.Read(src);
                Assert.Equal(created, meta.CreationDate);
                meta.Title = "Retitled";
                var dst = Path.Combine(_dir, "dated-out.pdf");
                Assert.True(service.Write(src, dst, meta));
                // Reading, changing the title and writing again must keep the same instant.
                Assert.Equal(created, service.Read(dst).CreationDate);

                var pdfa = Path.Combine(_dir, "dated-a.pdf");
                Assert.True(new PdfAExporter().ExportAsPdfA1b(src, pdfa).Success);
                // The XMP date is local time with its offset, here 2024-01-31T06:30:45-05:00.
                Assert.Contains("<xmp:CreateDate>" + created.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "</xmp:CreateDate>",
                    File.ReadAllText(pdfa));
            }
            finally
            {
                // The zone is restored and the cache cleared again so later code sees the original
                // local zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void PdfUaExporter_SetsLanguage_MarkInfo_StructureTree_AndPdfUaIdentifier()
        {
            var src = MakePdf("untagged.pdf", new[] { "Page one" }, new[] { "Page two" });
            var dst = Path.Combine(_dir, "ua.pdf");

            var result = new PdfUaExporter().ExportAsPdfUa1(src, dst, "de-DE");

            Assert.True(result.Success, result.Error);
            using var doc = PdfReader.Open(dst, PdfDocumentOpenMode.Import);
            var catalog = doc.Internals.Catalog;
            Assert.Equal("de-DE", catalog.Elements.GetString("/Lang"));
            // /MarkInfo may be stored directly or by reference, so it is dereferenced.
            Assert.True(Deref(catalog.Elements["/MarkInfo"]).Elements.GetBoolean("/Marked"));
            var root = Deref(catalog.Elements["/StructTreeRoot"]);
            var documentElem = Deref(root.Elements["/K"]);
            Assert.Equal("/Document", documentElem.Elements.GetName("/S"));
            // The source has two pages, and the /Document element gets one child per page.
            Assert.Equal(2, ((PdfArray)documentElem.Elements["/K"]).Elements.Count);
            var xmp = System.Text.Encoding.UTF8.GetString(Deref(catalog.Elements["/Metadata"]).Stream.Value);
            Assert.Contains("<pdfuaid:part>1</pdfuaid:part>", xmp);
            // With no title in the source, the file name without extension becomes the title.
            Assert.Equal("untagged", doc.Info.Title);
        }

        [Fact]
        public void PdfUaExporter_DefaultsLanguageToEnglish_AndReportsAMissingSource()
        {
            var src = MakePdf("nolang.pdf", new[] { "Text" });
            var dst = Path.Combine(_dir, "ua-en.pdf");

            var result = new PdfUaExporter().ExportAsPdfUa1(src, dst);

            Assert.True(result.Success, result.Error);
            // The defaulted language is reported as a warning, not as an error.
            Assert.Contains(result.Warnings, w => w.Contains("/Lang"));
            using (var doc = PdfReader.Open(dst, PdfDocumentOpenMode.Import))
                Assert.Equal("en", doc.Internals.Catalog.Elements.GetString("/Lang"));

            var missing = new PdfUaExporter().ExportAsPdfUa1(Path.Combine(_dir, "none.pdf"), dst);
            Assert.False(missing.Success);
            // This error text is compared exactly.
            Assert.Equal("Source file not found.", missing.Error);
        }

        [Fact]
        public void FormDesignerService_WritesATextFieldAndACheckbox()
        {
            var src = MakePdf("form.pdf", new[] { "Name:", "Subscribe" });
            var dst = Path.Combine(_dir, "form-out.pdf");
            var service = new FormDesignerService();

            using (var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                Assert.True(service.WriteField(doc, new FormDesignerService.FieldDefinition
                {
                    PageIndex = 0, X = 130, Y = 680, Width = 200, Height = 20, Name = "full_name",
                    Kind = FormDesignerService.FieldKind.Text, DefaultValue = "Jane", MaxLength = 40, IsRequired = true
                }));
                Assert.True(service.WriteField(doc, new FormDesignerService.FieldDefinition
                {
                    PageIndex = 0, X = 72, Y = 640, Width = 14, Height = 14, Name = "subscribe",
                    Kind = FormDesignerService.FieldKind.Checkbox, DefaultValue = "Yes"
                }));
                // Fields off the page, without a name or without a size are refused.
                Assert.False(service.WriteField(doc, new FormDesignerService.FieldDefinition { PageIndex = 3, Width = 10, Height = 10, Name = "x" }));
                Assert.False(service.WriteField(doc, new FormDesignerService.FieldDefinition { Width = 10, Height = 10, Name = " " }));
                Assert.False(service.WriteField(doc, new FormDesignerService.FieldDefinition { Width = 0, Height = 10, Name = "x" }));
                doc.Save(dst);
            }

            using var reread = PdfReader.Open(dst, PdfDocumentOpenMode.Import);
            var acroForm = Deref(reread.Internals.Catalog.Elements["/AcroForm"]);
            var fields = ((PdfArray)acroForm.Elements["/Fields"]).Elements.Select(Deref).ToList();
            Assert.Equal(2, fields.Count);
            var text = fields.Single(f => f.Elements.GetString("/T") == "full_name");
            // /Ff 2 is the PDF Required flag (bit 2), and /MaxLen carries the 40-character limit.
            Assert.Equal(("/Tx", "Jane", 40, 2), (text.Elements.GetName("/FT"), text.Elements.GetString("/V"),
                text.Elements.GetInteger("/MaxLen"), text.Elements.GetInteger("/Ff")));
            var box = fields.Single(f => f.Elements.GetString("/T") == "subscribe");
            // For the checkbox, both the value and the appearance state are the name /Yes.
            Assert.Equal(("/Btn", "/Yes", "/Yes"), (box.Elements.GetName("/FT"), box.Elements.GetName("/V"), box.Elements.GetName("/AS")));
            var annots = (PdfArray)reread.Pages[0].Elements.GetObject("/Annots");
            // Each field also appears as a widget in the page's /Annots.
            Assert.Equal(2, annots.Elements.Count);
        }

        [Fact]
        public void FormDesignerService_SsnFormatsAsSsn_CheckboxDefaultsAreOnInAnyCase()
        {
            var src = MakePdf("designed.pdf", new[] { "SSN:" });
            var service = new FormDesignerService();
            // Mixed-case and numeric truthy defaults must all map to /Yes.
            var defaults = new[] { "on", "True", "1" };

            using var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify);
            Assert.True(service.WriteField(doc, new FormDesignerService.FieldDefinition
            {
                X = 130, Y = 680, Width = 120, Height = 20, Name = "ssn",
                Kind = FormDesignerService.FieldKind.Text, Format = FormDesignerService.TextFormat.Ssn
            }));
            for (int i = 0; i < defaults.Length; i++)
                Assert.True(service.WriteField(doc, new FormDesignerService.FieldDefinition
                {
                    X = 72, Y = 640 - 20 * i, Width = 14, Height = 14, Name = "box" + i,
                    Kind = FormDesignerService.FieldKind.Checkbox, DefaultValue = defaults[i]
                }));

            // fields[0] is the SSN field because it was written first.
            var fields = ((PdfArray)Deref(doc.Internals.Catalog.Elements["/AcroForm"]).Elements["/Fields"]).Elements.Select(Deref).ToList();
            var format = Deref(Deref(fields[0].Elements["/AA"]).Elements["/F"]);
            // AFSpecial_Format(3) is the Acrobat JavaScript SSN format.
            Assert.Equal("AFSpecial_Format(3);", format.Elements.GetString("/JS"));
            Assert.All(fields.Skip(1), box => Assert.Equal("/Yes", box.Elements.GetName("/V")));
        }

        [Fact]
        public void WatermarkRemovalService_RemovesTextWatermark_AndReportsWhenNoneIsFound()
        {
            var src = MakePdf("marked.pdf", new[] { "Quarterly figures", "Café menu" }, new[] { "Appendix" });
            // The watermark goes on top of each page in a content stream of its own, as
            // PdfEditService.AddWatermark puts it.
            using (var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                // A line moved to by T*; with "Café" (é is a byte above 127) it must survive the rewrite.
                doc.Pages[0].Contents.AppendContent().CreateStream("BT /F0 14 Tf 20 TL 72 600 Td (Opening) Tj T* (Closing) Tj ET"u8.ToArray());
                // The watermark is appended after the body on every page and rotated -45 degrees
                // about (300, 400).
                var font = new XFont("DejaVu Sans", 48, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                foreach (var page in doc.Pages)
                {
                    using var g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
                    g.RotateAtTransform(-45, new XPoint(300, 400));
                    g.DrawString("CONFIDENTIAL", font, XBrushes.Gray, new XPoint(120, 400));
                }
                doc.Save(src);
            }
            var cleaned = Path.Combine(_dir, "cleaned.pdf");
            var service = new WatermarkRemovalService();

            var report = service.RemoveByText(src, cleaned, "CONFIDENTIAL");

            Assert.Equal(WatermarkRemoveResult.Removed, report.Result);
            // Both pages carry the watermark, so both are counted.
            Assert.Equal(2, report.PagesWithWatermark);
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(cleaned))
            {
                var text = string.Join("|", pdf.GetPages().Select(p => p.Text));
                Assert.DoesNotContain("CONFIDENTIAL", text);
                Assert.Contains("Quarterly", text);
                Assert.Contains("Café", text);
                // T* puts the second line one leading (20) under the first.
                var words = pdf.GetPage(1).GetWords().ToDictionary(w => w.Text, w => w.BoundingBox.Bottom);
                // PdfPig measures y upward, so the T* line sits one leading, 20 pt, lower.
                Assert.Equal(words["Opening"] - 20, words["Closing"], 1);
                Assert.Contains("Appendix", text);
            }

            // src still holds CONFIDENTIAL, but no DRAFT, and the message names the text that was
            // searched for.
            var none = service.RemoveByText(src, Path.Combine(_dir, "none.pdf"), "DRAFT");
            Assert.Equal(WatermarkRemoveResult.NotFound, none.Result);
            Assert.Contains("DRAFT", none.Message);
        }

        [Fact]
        public void WatermarkRemovalService_AutoDetect_CountsPagesNotOccurrences()
        {
            var src = MakePdf("heading.pdf", new[] { "The quarterly review of page 1" },
                new[] { "The quarterly review of page 2" }, new[] { "The quarterly review of page 3" });
            // Each call reopens and saves src, so later drawings build on earlier ones.
            void Draw(string text, int pages, params double[] ys)
            {
                using var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify);
                var font = new XFont("DejaVu Sans", 32, XFontStyle.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                foreach (var page in doc.Pages.Cast<PdfPage>().Take(pages))
                {
                    using var g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
                    foreach (var y in ys)
                        g.DrawString(text, font, XBrushes.Gray, new XPoint(72, y));
                }
                doc.Save(src);
            }
            // A heading shown twice on page 1 only is no watermark, and the body stays.
            Draw("Quarterly", 1, 300, 500);
            var service = new WatermarkRemovalService();

            Assert.Equal(WatermarkRemoveResult.NotFound, service.AutoDetectAndRemove(src, Path.Combine(_dir, "h.pdf")).Result);

            // DRAFT now appears on all three pages, while the page-1 heading is still present.
            Draw("DRAFT", 3, 650);
            var report = service.AutoDetectAndRemove(src, Path.Combine(_dir, "d.pdf"));
            Assert.Equal(("DRAFT", WatermarkRemoveResult.Removed), (report.DetectedText, report.Result));
        }
    }
}
