using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using PdfEditor.Commands;
using PdfEditor.Engine;
using PdfEditor.Licensing;
using PdfEditor.Localization;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.AcroForms;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// The program's shell: settings, UI strings, undo/redo, PDF/A export, signing, form filling
    /// and the licence check. The per-user folder is pointed at a temp dir through XDG_DATA_HOME
    /// (what .NET reads for LocalApplicationData on Linux); a settings file that is there anyway
    /// (Windows) is put back after each test.
    /// </summary>
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// This is static, so every test instance shares one temp home. Each test's settings file
        /// is still deleted and restored around it.
        /// </summary>
        private static readonly string DataHome = Directory.CreateTempSubdirectory("shell-tests-home-").FullName;
        private readonly string _dir = Directory.CreateTempSubdirectory("shell-tests-").FullName;
        private readonly byte[]? _savedSettings;

        public ShellTests()
        {
            // This must be set before AppConfig.SettingsPath is first read, because that path is
            // built from the per-user folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Directory.CreateDirectory(Path.GetDirectoryName(AppConfig.SettingsPath)!);
            // Any existing file is kept so Dispose can put it back, then deleted so each test
            // starts with no settings file.
            _savedSettings = File.Exists(AppConfig.SettingsPath) ? File.ReadAllBytes(AppConfig.SettingsPath) : null;
            File.Delete(AppConfig.SettingsPath);
        }

        public void Dispose()
        {
            if (_savedSettings != null) File.WriteAllBytes(AppConfig.SettingsPath, _savedSettings);
            else File.Delete(AppConfig.SettingsPath);
            // Re-reading here stops the next test from seeing static values loaded from this
            // test's file.
            AppConfig.Initialize();
            Directory.Delete(_dir, true);
        }

        private string MakePdf(string name, Action<PdfDocument, PdfPage>? extra = null)
        {
            var path = Path.Combine(_dir, name);
            using var doc = new PdfDocument();
            var page = doc.AddPage();
            using (var g = XGraphics.FromPdfPage(page))
                g.DrawString("Contract", new XFont("DejaVu Sans", 20), XBrushes.Black, new XPoint(72, 100));
            extra?.Invoke(doc, page);
            doc.Save(path);
            return path;
        }

        [Fact]
        public void Settings_DefaultsWithoutFile_ReadFromFile_KeptWhenAFlagIsSaved()
        {
            AppConfig.Initialize();
            Assert.False(AppConfig.IsLlmConfigured);
            Assert.Equal((4096, 0), (AppConfig.LlmContextSize, AppConfig.LlmGpuLayers));

            Directory.CreateDirectory(Path.GetDirectoryName(AppConfig.SettingsPath)!);
            File.WriteAllText(AppConfig.SettingsPath, "{\"LlmModelPath\":\"models/m.gguf\",\"LlmContextSize\":2048,\"LlmGpuLayers\":12}");
            AppConfig.Initialize();
            Assert.True(AppConfig.IsLlmConfigured);
            Assert.Equal(("models/m.gguf", 2048, 12), (AppConfig.LlmModelPath, AppConfig.LlmContextSize, AppConfig.LlmGpuLayers));

            // Saving a flag rewrites the file. Re-reading it shows that the LLM keys survive the
            // write.
            AppConfig.SetDoNotShowFlag("ESignLinkWindow", true);
            AppConfig.Initialize();
            Assert.Equal(("models/m.gguf", 2048, 12), (AppConfig.LlmModelPath, AppConfig.LlmContextSize, AppConfig.LlmGpuLayers));
            Assert.True(JsonNode.Parse(File.ReadAllText(AppConfig.SettingsPath))!["DoNotShow"]!["ESignLinkWindow"]!.GetValue<bool>());

            // Unparsable JSON falls back to the defaults instead of throwing.
            File.WriteAllText(AppConfig.SettingsPath, "{ damaged");
            AppConfig.Initialize();
            Assert.False(AppConfig.IsLlmConfigured);
            Assert.Equal(4096, AppConfig.LlmContextSize);
        }

        [Fact]
        public void Loc_HasAnEnglishStringForEveryKeyTheCodeAsksFor()
        {
            // This walks up from the build output to the folder holding PdfEditor.sln, and fails
            // outside a source checkout.
            var src = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(src.FullName, "PdfEditor.sln"))) src = src.Parent!;
            var srcDir = Path.Combine(src.FullName, "PdfEditor", "src");

            var keys = new SortedSet<string>();
            // Only literal keys followed by ',' or ')' are found. Keys built at run time are not,
            // which is why the help keys are added separately below.
            foreach (var file in Directory.EnumerateFiles(srcDir, "*.cs", SearchOption.AllDirectories))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), @"Loc\.Get\(""(\w+)""\s*[,)]"))
                    keys.Add(m.Groups[1].Value);
            // Help builds its keys from the topic table: Help_H_{heading}, Help_S_{section}_T/_B.
            var help = File.ReadAllText(Path.Combine(srcDir, "MainWindow.Help.cs"));
            // This matches topic entries of the form ("heading", new[] { "s1", "s2" }).
            foreach (Match m in Regex.Matches(help, @"\(""(\w+)"", new\[\] \{([^}]*)\}\)"))
            {
                keys.Add("Help_H_" + m.Groups[1].Value);
                foreach (Match s in Regex.Matches(m.Groups[2].Value, @"""(\w+)"""))
                {
                    keys.Add("Help_S_" + s.Groups[1].Value + "_T");
                    keys.Add("Help_S_" + s.Groups[1].Value + "_B");
                }
            }
            // If the regexes stopped matching, the check below would pass on an empty set, so a
            // minimum count is required first.
            Assert.True(keys.Count > 120, "keys found: " + keys.Count);

            LocalizationService.ApplySavedLanguageAtStartup();
            Assert.Equal("en", LocalizationService.CurrentLanguageCode);
            Assert.Contains(("en", "English"), LocalizationService.Supported);
            // A missing key comes back as the key itself, as the last assertion shows.
            Assert.DoesNotContain(keys, k => Loc.Get(k) == k || string.IsNullOrWhiteSpace(Loc.Get(k)));
            Assert.Contains("Deutsch", Loc.Get("Language_RestartBody", "Deutsch"));
            Assert.Equal("No_Such_Key", Loc.Get("No_Such_Key"));
        }

        [Fact]
        public void UndoRedo_TwoTextEditsInOrder_NewEditClearsRedo_CapacityDropsOldest()
        {
            string text = "a";
            var manager = new UndoRedoManager(50);
            // AddExecuted records an action that has already been applied, so the text is set
            // first.
            void Edit(string from, string to)
            {
                text = to;
                manager.AddExecuted(new TextEditAction(t => text = t, from, to, 0));
            }
            Edit("a", "b");
            Edit("b", "c");

            manager.Undo();
            Assert.Equal("b", text);
            manager.Undo();
            Assert.Equal("a", text);
            Assert.False(manager.CanUndo);
            manager.Redo();
            Assert.Equal("b", text);
            manager.Redo();
            Assert.Equal("c", text);
            Assert.False(manager.CanRedo);

            manager.Undo();
            Assert.True(manager.CanRedo);
            // A new edit after an undo clears the redo stack.
            Edit("b", "x");
            Assert.False(manager.CanRedo);
            manager.Undo();
            Assert.Equal("b", text);

            // With capacity 1, the second action pushes out the first, so only one undo is
            // possible.
            var small = new UndoRedoManager(1);
            small.AddExecuted(new TextEditAction(t => text = t, "1", "2", 0));
            small.AddExecuted(new TextEditAction(t => text = t, "2", "3", 0));
            small.Undo();
            Assert.Equal("2", text);
            Assert.False(small.CanUndo);
        }

        [Fact]
        public void PdfA1b_WritesIdentificationAndSrgbOutputIntent()
        {
            var src = MakePdf("in.pdf");
            // As from another program: its own producer and no /Creator (same length, so the
            // cross-reference offsets still hold).
            var made = Encoding.Latin1.GetString(File.ReadAllBytes(src));
            string producerEntry = Regex.Match(made, @"/Producer \(.*\)").Value, creatorEntry = Regex.Match(made, @"/Creator <[0-9A-F\s]*>").Value;
            // The replacement producer entry is padded to the old entry's length and the /Creator
            // entry is blanked with spaces, so no byte moves and the xref offsets stay right; a
            // replacement longer than the old entry would shift them.
            made = made.Replace(producerEntry, "/Producer (LibreOffice 7.6)".PadRight(producerEntry.Length)).Replace(creatorEntry, new string(' ', creatorEntry.Length));
            File.WriteAllBytes(src, Encoding.Latin1.GetBytes(made));
            var dst = Path.Combine(_dir, "out.pdf");
            var result = new PdfAExporter().ExportAsPdfA1b(src, dst);
            Assert.True(result.Success, result.Error);

            // The XMP stream must be stored without a filter, so its text is in the file as is.
            var raw = Encoding.UTF8.GetString(File.ReadAllBytes(dst));
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", raw);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", raw);
            // PDF/A-1 is based on PDF 1.4, so the header must say 1.4.
            Assert.StartsWith("%PDF-1.4", raw);

            using var doc = PdfReader.Open(dst, PdfDocumentOpenMode.Import);
            Assert.Contains("LibreOffice 7.6", doc.Info.Producer);
            // The XMP metadata must repeat the Info dictionary's Producer and Creator.
            Assert.Contains($"<pdf:Producer>{doc.Info.Producer}</pdf:Producer>", raw);
            Assert.Contains($"<xmp:CreatorTool>{doc.Info.Creator}</xmp:CreatorTool>", raw);
            var intents = (PdfArray)doc.Internals.Catalog.Elements.GetObject("/OutputIntents");
            var intent = (PdfDictionary)((PdfReference)intents.Elements[0]).Value;
            Assert.Equal("/GTS_PDFA1", intent.Elements.GetName("/S"));
            var profile = (PdfDictionary)((PdfReference)intent.Elements["/DestOutputProfile"]).Value;
            // N = 3 means three colour components, which is RGB.
            Assert.Equal(3, profile.Elements.GetInteger("/N"));
            var icc = profile.Stream.Value;
            // An ICC profile carries the signature "acsp" at byte 36.
            Assert.Equal("acsp", Encoding.ASCII.GetString(icc, 36, 4));
            // The first four bytes hold the profile size, big-endian, and this must equal the
            // stream length.
            Assert.Equal(icc.Length, (icc[0] << 24) | (icc[1] << 16) | (icc[2] << 8) | icc[3]);

            // A missing input is reported as a failed result, not thrown.
            var missing = new PdfAExporter().ExportAsPdfA1b(Path.Combine(_dir, "none.pdf"), dst);
            Assert.False(missing.Success);
            Assert.False(string.IsNullOrEmpty(missing.Error));
        }

        [Fact]
        public void Sign_WithMadePfx_ByteRangeAndCmsVerify_WrongPasswordIsAnError()
        {
            var pfx = Path.Combine(_dir, "signer.pfx");
            using (var rsa = RSA.Create(2048))
            {
                var req = new CertificateRequest("CN=Test Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
                File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pkcs12, "secret"));
            }
            var src = MakePdf("in.pdf");
            var dst = Path.Combine(_dir, "signed.pdf");

            var result = new SignatureService().Sign(inputPath: src, outputPath: dst, pfxPath: pfx, pfxPassword: "secret", reason: "Approval");
            Assert.True(result.Success, result.Error);
            Assert.Equal("Test Signer", result.SignerName);

            var pdf = File.ReadAllBytes(dst);
            var m = Regex.Match(Encoding.Latin1.GetString(pdf), @"/ByteRange\s*\[\s*(\d+) (\d+) (\d+) (\d+)\s*\]");
            Assert.True(m.Success);
            int[] r = Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
            // The two ranges must cover the whole file except the hex /Contents string: the first
            // starts at 0, the second ends at EOF, and the gap runs from '<' at r[1] to '>' at
            // r[2] - 1.
            Assert.Equal(0, r[0]);
            Assert.Equal(pdf.Length, r[2] + r[3]);
            Assert.Equal((byte)'<', pdf[r[1]]);
            Assert.Equal((byte)'>', pdf[r[2] - 1]);

            // The signed bytes are the two ranges joined, with the /Contents gap left out.
            var signedData = pdf.Take(r[1]).Concat(pdf.Skip(r[2]).Take(r[3])).ToArray();
            // The hex digits between the brackets, so r[2] - r[1] - 2 characters long.
            var hex = Encoding.ASCII.GetString(pdf, r[1] + 1, r[2] - r[1] - 2);
            var der = Convert.FromHexString(hex);
            // The hex string is padded with zeros after the DER value.
            der = new AsnReader(der, AsnEncodingRules.BER).PeekEncodedValue().ToArray();
            var cms = new SignedCms(new ContentInfo(signedData), detached: true);
            cms.Decode(der);
            // verifySignatureOnly is needed because the self-signed certificate would not build a
            // trusted chain.
            cms.CheckSignature(verifySignatureOnly: true);
            Assert.Contains("Test Signer", cms.SignerInfos[0].Certificate!.Subject);

            // One changed byte inside the signed range breaks the signature.
            signedData[signedData.Length / 2] ^= 0x01;
            var tampered = new SignedCms(new ContentInfo(signedData), detached: true);
            tampered.Decode(der);
            Assert.ThrowsAny<CryptographicException>(() => tampered.CheckSignature(true));

            var wrong = new SignatureService().Sign(inputPath: src, outputPath: Path.Combine(_dir, "w.pdf"), pfxPath: pfx, pfxPassword: "nope", reason: "Approval");
            Assert.False(wrong.Success);
            Assert.False(string.IsNullOrEmpty(wrong.Error));
            // A failed sign leaves no output file behind.
            Assert.False(File.Exists(Path.Combine(_dir, "w.pdf")));
        }

        [Fact]
        public void AcroFormService_FillsTextFieldAndCheckbox_OfAFormTheDesignerMade()
        {
            var src = MakePdf("form.pdf", (doc, page) =>
            {
                var designer = new FormDesignerService();
                Assert.True(designer.WriteField(doc, new FormDesignerService.FieldDefinition { Name = "name", Kind = FormDesignerService.FieldKind.Text, X = 72, Y = 600, Width = 200, Height = 20 }));
                Assert.True(designer.WriteField(doc, new FormDesignerService.FieldDefinition { Name = "agree", Kind = FormDesignerService.FieldKind.Checkbox, X = 72, Y = 560, Width = 14, Height = 14 }));
            });

            var dst = Path.Combine(_dir, "filled.pdf");
            new AcroFormService().WriteValues(src, dst, new Dictionary<string, string> { ["name"] = "Ada Lovelace", ["agree"] = "true" });

            using var filled = PdfReader.Open(dst, PdfDocumentOpenMode.Import);
            Assert.Equal("Ada Lovelace", ((PdfTextField)filled.AcroForm.Fields["name"]).Text);
            var checkbox = filled.AcroForm.Fields["agree"];
            // A checkbox needs both /V (the value) and /AS (the appearance state) set, or it shows
            // unchecked.
            Assert.Equal(("/Yes", "/Yes"), (checkbox.Elements.GetName("/V"), checkbox.Elements.GetName("/AS")));
        }

        [Fact]
        public void AcroFormService_ReadsNameKindPageRectAndValue_OfTheFieldsTheDesignerMade()
        {
            var src = MakePdf("form-read.pdf", (doc, page) =>
            {
                // The second page must exist before a field is placed on page index 1.
                doc.AddPage();
                var designer = new FormDesignerService();
                Assert.True(designer.WriteField(doc, new FormDesignerService.FieldDefinition { Name = "name", Kind = FormDesignerService.FieldKind.Text, X = 72, Y = 600, Width = 200, Height = 20, DefaultValue = "Ada" }));
                Assert.True(designer.WriteField(doc, new FormDesignerService.FieldDefinition { Name = "agree", Kind = FormDesignerService.FieldKind.Checkbox, X = 72, Y = 560, Width = 14, Height = 14, DefaultValue = "Yes" }));
                var colour = new FormDesignerService.FieldDefinition { PageIndex = 1, Name = "colour", Kind = FormDesignerService.FieldKind.ComboBox, X = 100, Y = 500, Width = 120, Height = 18, DefaultValue = "Green" };
                colour.Options.AddRange(new[] { "Red", "Green" });
                Assert.True(designer.WriteField(doc, colour));
            });

            var service = new AcroFormService();
            var fields = service.ReadFields(src);

            Assert.Equal(new[]
            {
                ("name", FormDesignerService.FieldKind.Text, 0, 72.0, 600.0, 200.0, 20.0, "Ada"),
                ("agree", FormDesignerService.FieldKind.Checkbox, 0, 72.0, 560.0, 14.0, 14.0, "Yes"),
                ("colour", FormDesignerService.FieldKind.ComboBox, 1, 100.0, 500.0, 120.0, 18.0, "Green"),
            }, fields.Select(f => (f.Name, f.Kind, f.PageIndex, f.X, f.Y, f.Width, f.Height, f.Value)));
            Assert.Equal(new[] { "Red", "Green" }, fields[2].Options);

            // What Save As does with the controls' values: the copy holds them, the widgets stay put.
            var dst = Path.Combine(_dir, "form-filled.pdf");
            service.WriteValues(src, dst, new Dictionary<string, string> { ["name"] = "Bob", ["agree"] = "Off", ["colour"] = "Red" });
            var reread = service.ReadFields(dst);
            Assert.Equal(new[] { "Bob", "Off", "Red" }, reread.Select(f => f.Value));
            // Writing values must not move or resize any widget.
            Assert.Equal(fields.Select(f => (f.X, f.Y, f.Width, f.Height)), reread.Select(f => (f.X, f.Y, f.Width, f.Height)));

            // Shapes other programs make: a list with two of its options chosen, and a text field
            // under a parent "person" shown on two pages through its widget kids.
            var other = MakePdf("form-other.pdf", (doc, page) =>
            {
                var page2 = doc.AddPage();
                // Each dictionary is added to the object table so it is written as an indirect
                // object and can be referenced from /Parent, /Kids and /Annots.
                PdfDictionary Indirect(params (string Key, PdfItem Value)[] entries)
                {
                    var d = new PdfDictionary(doc);
                    foreach (var (key, value) in entries) d.Elements[key] = value;
                    doc.Internals.AddObject(d);
                    return d;
                }
                PdfDictionary Widget(double y) => Indirect(("/Type", new PdfName("/Annot")), ("/Subtype", new PdfName("/Widget")), ("/Rect", new PdfRectangle(new XRect(72, y, 200, 20))));
                var person = Indirect(("/T", new PdfString("person")));
                var name = Indirect(("/FT", new PdfName("/Tx")), ("/T", new PdfString("name")), ("/V", new PdfString("Ada")), ("/Parent", person));
                var onPage1 = Widget(600);
                var onPage2 = Widget(700);
                // The widgets' parent is the terminal field, so the widgets add nothing to the
                // field name.
                onPage1.Elements["/Parent"] = name;
                onPage2.Elements["/Parent"] = name;
                name.Elements["/Kids"] = new PdfArray(doc, onPage1, onPage2);
                person.Elements["/Kids"] = new PdfArray(doc, name);
                var langs = Widget(500);
                // Bit 1 << 21 of /Ff is the MultiSelect flag of a choice field.
                foreach (var (key, value) in new (string, PdfItem)[] { ("/FT", new PdfName("/Ch")), ("/T", new PdfString("langs")), ("/Ff", new PdfInteger(1 << 21)),
                    ("/Opt", new PdfArray(doc, new PdfString("en"), new PdfString("fr"), new PdfString("de"))), ("/V", new PdfArray(doc, new PdfString("en"), new PdfString("fr"))) })
                    langs.Elements[key] = value;
                page.Elements["/Annots"] = new PdfArray(doc, onPage1, langs);
                page2.Elements["/Annots"] = new PdfArray(doc, onPage2);
                doc.Internals.Catalog.Elements["/AcroForm"] = Indirect(("/Fields", new PdfArray(doc, person, langs)));
            });
            // The parent's /T qualifies the name as "person.name". The field is listed once
            // despite two widgets, and a multi-selection reports its first value.
            Assert.Equal(new[] { ("person.name", "Ada"), ("langs", "en") }, service.ReadFields(other).Select(f => (f.Name, f.Value)));
            var otherFilled = Path.Combine(_dir, "form-other-filled.pdf");
            service.WriteValues(other, otherFilled, new Dictionary<string, string> { ["person.name"] = "Bob", ["langs"] = "fr" });
            Assert.Equal(new[] { ("person.name", "Bob"), ("langs", "fr") }, service.ReadFields(otherFilled).Select(f => (f.Name, f.Value)));
        }

        [Fact]
        public async Task LicenseCheck_NoStoredToken_IsNotValidAndSaysWhy_TokenWithoutServiceIsRefused()
        {
            AppConfig.Initialize();
            var status = await LicenseGuard.CheckAsync();
            Assert.False(status.IsValid);
            Assert.Contains("No licence", status.Error);

            // A stored token is never taken on trust: without the service's address and key it
            // cannot be verified.
            File.WriteAllText(AppConfig.SettingsPath, "{\"LicenseCode\":\"ABC\",\"LicenseToken\":\"x.y.z\"}");
            AppConfig.Initialize();
            status = await LicenseGuard.CheckAsync();
            Assert.False(status.IsValid);
            Assert.Contains("not configured", status.Error);
        }
    }
}
