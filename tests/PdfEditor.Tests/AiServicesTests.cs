/*
 * Runs the PDF editor's local services end to end on PDFs built in memory: text and OCR
 * extraction, form-field detection, font mapping, export, batch operations, accessibility,
 * comparison, direct text editing, smart edit and local model loading. Each test builds its input
 * with MakePdf, which draws text through PdfSharpCore, or MakeImageOnlyPdf, which draws a word
 * with Skia and places the picture on a page with no text layer. The test passes that input to a
 * service and reads the result back, often through PdfPig or the OpenXml SDK. Tests that need
 * files write into a temporary folder, and Dispose deletes it.
 */
using DocumentFormat.OpenXml.Packaging;
using PdfEditor.AI;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SkiaSharp;
using Xunit;

namespace PdfEditor.Tests;

/// <summary>
/// The AI panel's local services as the window calls them: text and OCR extraction, form-field
/// detection, export to editable formats, smart edit and the local model's loading.
/// </summary>
public class AiServicesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test writes into its own folder and
    /// never sees another test's files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("ai-tests-").FullName;

    /// <summary>
    /// The recursive delete removes every input and output the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A4 pages, each with its lines in 14 pt text, 30 pt apart.</summary>
    private static byte[] MakePdf(params string[][] pages)
    {
        using var doc = new PdfDocument();
        // WinAnsi keeps each character to one byte in the content stream.
        var font = new XFont("DejaVu Sans", 14, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        foreach (var lines in pages)
        {
            var page = doc.AddPage();
            using var g = XGraphics.FromPdfPage(page);
            // Line i has its baseline at 100 + 30i pt from the top and starts at x 72, so the
            // third line's baseline is at 160.
            for (int i = 0; i < lines.Length; i++)
                g.DrawString(lines[i], font, XBrushes.Black, new XPoint(72, 100 + 30 * i));
        }
        using var ms = new MemoryStream();
        // With false the stream stays open, and ToArray then copies out the saved bytes.
        doc.Save(ms, false);
        return ms.ToArray();
    }

    /// <summary>A page holding only a picture of a word: no text layer at all.</summary>
    private static byte[] MakeImageOnlyPdf(string word)
    {
        byte[] png;
        // The canvas is 900 x 200 px on a white background, and the word is drawn at 96 px with
        // its baseline at y 140.
        using (var bitmap = new SKBitmap(900, 200))
        using (var canvas = new SKCanvas(bitmap))
        using (var font = new SKFont(SKTypeface.FromFamilyName("DejaVu Sans"), 96))
        using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
        {
            canvas.Clear(SKColors.White);
            canvas.DrawText(word, 40, 140, font, paint);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            png = data.ToArray();
        }

        using var doc = new PdfDocument();
        var page = doc.AddPage();
        using (var g = XGraphics.FromPdfPage(page))
        using (var image = XImage.FromStream(() => new MemoryStream(png)))
            g.DrawImage(image, 72, 72, 450, 100);
        using var ms = new MemoryStream();
        doc.Save(ms, false);
        return ms.ToArray();
    }

    [Fact]
    public async Task Extract_GivesLinesPerPage_WithTopLeftBoxes()
    {
        var pdf = MakePdf(new[] { "Alpha line one", "Alpha line two" }, new[] { "Beta page" });

        var result = await new LocalTextExtractor(null).ExtractAsync(pdf, null, CancellationToken.None);

        Assert.Equal(2, result.Pages.Count);
        Assert.Equal(new[] { "Alpha line one", "Alpha line two" }, result.Pages[0].Lines.Select(l => l.Text));
        Assert.Equal("Beta page", Assert.Single(result.Pages[1].Lines).Text);
        var first = result.Pages[0].Lines[0];
        var second = result.Pages[0].Lines[1];
        // The baseline is drawn 100 pt from the top of an A4 page (595 x 842 pt): the box sits just above it.
        Assert.InRange(first.Y, 80, 100);
        Assert.InRange(first.X, 71, 73);
        Assert.True(first.Width > 50 && first.Height > 5);
        // The lines are drawn 30 pt apart, so the boxes must be too.
        Assert.InRange(second.Y - first.Y, 29, 31);
        // Ny is Y divided by the A4 height of 842. For example, Y 90 gives about 0.107.
        Assert.InRange(first.Ny, 80 / 842.0, 100 / 842.0);
        // Nx is X divided by the A4 width of 595, compared to 3 decimals. With X near 72 it comes
        // to about 0.121.
        Assert.Equal(first.X / 595, first.Nx, 3);
    }

    [Fact]
    public async Task Extract_ReadsAnImageOnlyPageByOcr()
    {
        var pdf = MakeImageOnlyPdf("INVOICE");
        var extractor = new LocalTextExtractor(null);

        var result = await extractor.ExtractAsync(pdf, null, CancellationToken.None);
        // OCR must join the recognised word into a single line.
        var line = Assert.Single(result.Pages[0].Lines);
        Assert.Contains("INVOICE", line.Text);
        // The picture covers x 72..522 and y 72..172 of the page (top-left origin).
        Assert.InRange(line.X, 72, 200);
        Assert.InRange(line.Y, 72, 172);
        Assert.Contains(result.Pages[0].Words, w => w.Text.Contains("INVOICE"));

        // The window's "extract current page" reads the same page through ReadPdfAsync.
        var read = await extractor.ReadPdfAsync(pdf, "en-US", null, CancellationToken.None);
        // ReadPdfAsync returns words with Content instead of Text.
        Assert.Contains(read.Pages[0].Words, w => w.Content!.Contains("INVOICE"));
    }

    [Fact]
    public async Task DetectFormFields_FindsALabelledBlankLine()
    {
        // A blank of underscores after a colon is a fillable line, and the text before the colon
        // becomes its label.
        var pdf = MakePdf(new[] { "Name: ____________________" });

        var result = await new LocalTextExtractor(null).DetectFormFieldsAsync(pdf, CancellationToken.None);

        var field = Assert.Single(result.Fields, f => f.FieldType == FormFieldType.Text);
        Assert.Equal("Name", field.Label);
        Assert.InRange(field.Ny, 80 / 842.0, 100 / 842.0);
    }

    [Fact]
    public async Task DetectFormFields_DateLinesAreDates_CheckboxCuesAreWholeWords()
    {
        // The third line must give no field: a checkbox cue counts only as a whole word, never as
        // part of a longer one. The fourth line becomes a checkbox labelled with the whole line.
        var pdf = MakePdf(new[] { "Date: ____________", "Start date: ____________", "This letter is not a contract.", "I agree to the terms" });

        var result = await new LocalTextExtractor(null).DetectFormFieldsAsync(pdf, CancellationToken.None);

        // Assert.Equal compares the sequences, so exactly three fields must come back, in the
        // order the lines appear.
        Assert.Equal(new[] { ("Date", FormFieldType.Date), ("Start date", FormFieldType.Date), ("I agree to the terms", FormFieldType.Checkbox) },
            result.Fields.Select(f => (f.Label, f.FieldType)));
    }

    [Fact]
    public void FontMapper_ReadsStyleSuffixesOnly_AndMapsLatinFamiliesToTheirFonts()
    {
        // "Book" and "Black" are not read as bold, and the subset prefix "ABCDEF+" and the
        // "Identity-H" tail do not count as styles. "BdIt" reads as bold italic and "BoldMT" as
        // bold.
        var names = new[] { "Avenir-Book", "Avenir-Black", "ABCDEF+Gotham-Identity-H", "Frutiger-BdIt", "Arial-BoldMT" };
        Assert.Equal(new[] { (false, false), (false, false), (false, false), (true, true), (true, false) }, names.Select(FontMapper.DetectStyle));

        var families = new[] { "CenturyGothic", "Century_Gothic-Bold", "DejaVuSansMono", "MS Gothic" };
        // Spacing and underscore variants of Century Gothic map to one name, the monospace DejaVu
        // family maps to Courier New, and "MS Gothic" stays as it is.
        Assert.Equal(new[] { "Century Gothic", "Century Gothic", "Courier New", "MS Gothic" }, families.Select(FontMapper.Map));
    }

    [Theory]
    [InlineData(ExportFormat.Docx)]
    [InlineData(ExportFormat.Html)]
    [InlineData(ExportFormat.Rtf)]
    [InlineData(ExportFormat.Text)]
    public async Task Export_WritesThePdfsWords(ExportFormat format)
    {
        var input = Path.Combine(_dir, "in.pdf");
        // The braces on the second line check each format's escaping, and the second page checks
        // that page order is kept.
        File.WriteAllBytes(input, MakePdf(new[] { "Quarterly report", "Revenue grew {fast}" }, new[] { "Second page text" }));
        // GetFileExtension gives each format its own output name.
        var output = Path.Combine(_dir, "out" + PdfExportService.GetFileExtension(format));

        await new PdfExportService(new LocalTextExtractor(null)).ExportAsync(input, output, format, true, null);

        string text;
        if (format == ExportFormat.Docx)
        {
            using var doc = WordprocessingDocument.Open(output, false);
            // Every body paragraph's text is joined with newlines so that a single string can be
            // searched.
            text = string.Join("\n", doc.MainDocumentPart!.Document.Body!.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText));
        }
        else
            text = File.ReadAllText(output);

        // RTF uses braces to delimit groups, so literal braces must be escaped with a backslash.
        var expected = format == ExportFormat.Rtf ? @"Revenue grew \{fast\}" : "Revenue grew {fast}";
        Assert.Contains("Quarterly report", text);
        Assert.Contains(expected, text);
        // The second page's text must come after the first page's.
        Assert.True(text.IndexOf("Second page text") > text.IndexOf("Revenue grew"));
    }

    [Fact]
    public async Task Export_WithImages_PutsThePagePictureInWordAndHtml()
    {
        var input = Path.Combine(_dir, "scan.pdf");
        File.WriteAllBytes(input, MakeImageOnlyPdf("INVOICE"));
        var service = new PdfExportService(new LocalTextExtractor(null));
        var docx = Path.Combine(_dir, "scan.docx");
        var html = Path.Combine(_dir, "scan.html");

        await service.ExportAsync(input, docx, ExportFormat.Docx, true, null);
        await service.ExportAsync(input, html, ExportFormat.Html, true, null);

        using (var doc = WordprocessingDocument.Open(docx, false))
        {
            // The page picture becomes one image part. The OCR text is also written, and the
            // validator must report no schema errors.
            Assert.Single(doc.MainDocumentPart!.ImageParts);
            Assert.Contains("INVOICE", doc.MainDocumentPart.Document.Body!.InnerText);
            Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator().Validate(doc));
        }
        // The HTML embeds the picture inline as a base64 PNG data URI.
        Assert.Contains("<img src=\"data:image/png;base64,", File.ReadAllText(html));
    }

    [Fact]
    public async Task Batch_ConvertToWord_ExportsEachFile()
    {
        var inputs = new[] { "first", "second" }.Select(name =>
        {
            var path = Path.Combine(_dir, name + ".pdf");
            File.WriteAllBytes(path, MakePdf(new[] { "Batch file " + name }));
            return path;
        }).ToList();

        // Each Word output is written beside its input, with "_processed" added to the name.
        var result = await new BatchProcessingService().ProcessAsync(inputs, BatchOperation.ConvertToWord,
            new BatchOptions { IncludeImages = true }, CancellationToken.None);

        Assert.Equal(2, result.SuccessCount);
        foreach (var name in new[] { "first", "second" })
        {
            using var doc = WordprocessingDocument.Open(Path.Combine(_dir, name + "_processed.docx"), false);
            // The body's whole text must equal the line, with nothing else added.
            Assert.Equal("Batch file " + name, doc.MainDocumentPart!.Document.Body!.InnerText);
        }
    }

    [Fact]
    public async Task Batch_Rotate_TurnsEveryPage()
    {
        var input = Path.Combine(_dir, "r.pdf");
        File.WriteAllBytes(input, MakePdf(new[] { "one" }, new[] { "two" }, new[] { "three" }));

        // The rotated copy is written beside the input as r_rotated.pdf.
        var result = await new BatchProcessingService().ProcessAsync(new List<string> { input }, BatchOperation.RotatePages,
            new BatchOptions { RotationDegrees = 90 }, CancellationToken.None);

        Assert.Equal(1, result.SuccessCount);
        // The output is opened in Import mode only to read each page's Rotate value.
        using var doc = PdfReader.Open(Path.Combine(_dir, "r_rotated.pdf"), PdfDocumentOpenMode.Import);
        // All three pages must carry 90.
        Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.Equal(90, p.Rotate));
    }

    // The matched line's text is taken out of the page, not only painted over; other lines stay.
    [Fact]
    public async Task Batch_Redact_RemovesTheMatchedText()
    {
        var input = Path.Combine(_dir, "r.pdf");
        // The phone number is the only sensitive item, and the default BatchOptions must still
        // find it.
        File.WriteAllBytes(input, MakePdf(new[] { "Call 555-123-4567 today", "Nothing to hide here" }));

        var result = await new BatchProcessingService().ProcessAsync(new List<string> { input }, BatchOperation.Redact,
            new BatchOptions(), CancellationToken.None);

        Assert.Equal(1, result.SuccessCount);
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(Path.Combine(_dir, "r_redacted.pdf"));
        // PdfPig reads the text layer, so a box painted over the first line would still leave its
        // words in this list.
        Assert.Equal(new[] { "Nothing", "to", "hide", "here" }, pdf.GetPage(1).GetWords().Select(w => w.Text));
    }

    // Line starts count, not every word's left edge: plain running text (also with wide word
    // gaps) is one column, two blocks of lines side by side are two.
    [Fact]
    public async Task Accessibility_FlagsReadingOrderOnlyForTwoColumns()
    {
        string[] plain = {
            "The quick brown fox jumps over the lazy dog today",
            "while many people quietly enjoy a sunny afternoon",
            "by the river, reading books and sharing stories",
            "about the long journey they took across the hills",
            "and valleys of a faraway land where few have gone",
            "before; nobody knows how long the road may run on",
        };
        // Each of the 12 lines holds two blocks separated by 30 spaces, which gives two line
        // starts per row.
        var columns = Enumerable.Range(0, 12).Select(i => $"left {i} text here" + new string(' ', 30) + $"right {i} more words").ToArray();
        var checker = new AccessibilityCheckerService();

        // The second pass doubles every space, which widens the word gaps without adding new line
        // starts.
        foreach (var lines in new[] { plain, plain.Select(l => l.Replace(" ", "  ")).ToArray() })
            Assert.DoesNotContain((await checker.CheckAccessibilityAsync(MakePdf(lines), "p.pdf")).Issues, i => i.CheckName == "Reading Order");
        Assert.Contains((await checker.CheckAccessibilityAsync(MakePdf(columns), "c.pdf")).Issues, i => i.CheckName == "Reading Order");
    }

    [Fact]
    public async Task Compare_IgnoreCase_MakesCaseOnlyChangesIdentical()
    {
        var svc = new PdfCompareService(new LocalTextExtractor(null));
        var a = MakePdf(new[] { "Quarterly Report", "Revenue grew" });
        // Only the first line differs, and only in letter case.
        var b = MakePdf(new[] { "QUARTERLY REPORT", "Revenue grew" });

        // With the default options, case counts as a change.
        Assert.False((await svc.CompareAsync(a, b)).IsIdentical);
        Assert.True((await svc.CompareAsync(a, b, new CompareOptions { IgnoreCase = true })).IsIdentical);
    }

    // Compared from files, the result keeps both paths, lists each page's deletions and additions
    // top to bottom, and the report's word diff shows a spacing change the options do not ignore.
    [Fact]
    public async Task Compare_FromFiles_KeepsPaths_ListsInPageOrder_AndReportFollowsOptions()
    {
        var a = Path.Combine(_dir, "a.pdf");
        var b = Path.Combine(_dir, "b.pdf");
        // The first line, the middle line and the payment line are shared. Two lines exist only
        // here.
        File.WriteAllBytes(a, MakePdf(new[] { "Kept heading", "First old line", "Kept middle", "Second old line", "Payment is due in thirty days, net" }));
        // Two lines exist only here. The payment line keeps its words but moves the comma next to
        // "thirty days", with the space placed before it instead of after.
        File.WriteAllBytes(b, MakePdf(new[] { "Kept heading", "Kept middle", "Added entry one", "Payment is due in thirty days ,net", "Added entry two" }));
        var svc = new PdfCompareService(new LocalTextExtractor(null));
        var options = new CompareOptions();

        var result = await svc.CompareAsync(a, b, options);

        Assert.Equal((a, b), (result.OriginalPath, result.ModifiedPath));
        var page = Assert.Single(result.PageDifferences);
        Assert.Equal(new[] { "First old line", "Second old line" }, page.Deletions.Select(d => d.Text));
        Assert.Equal(new[] { "Added entry one", "Added entry two" }, page.Additions.Select(d => d.Text));
        // The moved comma shows up as a deleted ", " token, because the default options keep
        // spacing.
        Assert.Contains("<span class='word-del'>, </span>", svc.GenerateHtmlReport(result, options));
    }

    // T* and ' are written back by their own names, so the lines after them still move down.
    [Fact]
    public void DirectEdit_WritesOperatorsByTheirPdfNames()
    {
        using var doc = new PdfDocument();
        var page = doc.AddPage();
        using (var g = XGraphics.FromPdfPage(page))
            g.DrawString("Hello", new XFont("DejaVu Sans", 14, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi)), XBrushes.Black, new XPoint(72, 100));
        // This is the resource name of the only font PdfSharp registered, and the raw stream below
        // reuses it.
        var font = page.Resources.Elements.GetDictionary("/Font")!.Elements.Keys.Single();
        // TL sets a leading of 20. Td moves the text position to (72, 600). T* steps down to 580
        // for "second", and ' steps down again to 560 and shows "third".
        page.Contents.AppendContent().CreateStream(System.Text.Encoding.ASCII.GetBytes($"BT {font} 14 Tf 20 TL 72 600 Td T* (second) Tj (third) ' ET"));
        using var ms = new MemoryStream();
        doc.Save(ms, false);

        var edited = new DirectPdfEditService().ApplyEditsToBytes(ms.ToArray(),
            new[] { new TextEdit { PageIndex = 0, OriginalText = "Hello", NewText = "Howdy" } }, DirectPdfEditService.EditMode.Direct);

        using var pdf = UglyToad.PdfPig.PdfDocument.Open(edited);
        // The baselines are rounded. "Hello" was drawn 100 pt from the top of an 842 pt page, so
        // 842 − 100 = 742. 600 − 20 gives 580, and 580 − 20 gives 560.
        Assert.Equal(new[] { ("Howdy", 742.0), ("second", 580.0), ("third", 560.0) },
            pdf.GetPage(1).GetWords().Select(w => (w.Text, Math.Round(w.Letters[0].StartBaseLine.Y))));

        // A character above 255 goes into the string as its two bytes, 4E 2D for '中', which this
        // WinAnsi font shows as "N-".
        var wide = new DirectPdfEditService().ApplyEditsToBytes(edited,
            new[] { new TextEdit { PageIndex = 0, OriginalText = "Howdy", NewText = "中" } }, DirectPdfEditService.EditMode.Direct);
        // The second edit works on the bytes the first edit produced.
        using var widePdf = UglyToad.PdfPig.PdfDocument.Open(wide);
        Assert.Equal("N-", widePdf.GetPage(1).GetWords().First().Text);
    }

    [Fact]
    public async Task SmartEdit_CorrectsMistakes_AndLeavesCleanTextAlone()
    {
        var service = new LocalSmartEditService();

        // The input has a lowercase start, "recieved", "teh", a doubled "the" and a space before
        // the period, so there are at least four suggestions.
        var bad = await service.GetSuggestionsAsync("i recieved teh the letter yesterday .", CancellationToken.None);
        Assert.Equal("I received the letter yesterday.", bad.CorrectedText);
        Assert.Equal("i recieved teh the letter yesterday .", bad.OriginalText);
        Assert.True(bad.Suggestions.Count >= 4);

        // Neither the abbreviation "e.g." nor the repeated "That that" may be flagged.
        const string clean = "We received the letter yesterday. It had a map, e.g. the old one.\nThat that is fine.";
        var good = await service.GetSuggestionsAsync(clean, CancellationToken.None);
        Assert.Empty(good.Suggestions);
        Assert.Equal(good.OriginalText, good.CorrectedText);
    }

    [Fact]
    public async Task SmartEdit_SuggestsSplittingLongSentence_WithoutChangingIt()
    {
        // This builds one sentence of 32 words: "This report" followed by 15 pairs such as "covers
        // ax".
        var text = "This report " + string.Join(" ", Enumerable.Range(0, 15).Select(i => "covers " + (char)('a' + i) + "x")) + ".";
        var result = await new LocalSmartEditService().GetSuggestionsAsync(text, CancellationToken.None);
        Assert.Contains(result.Suggestions, s => s.StartsWith("Clarity"));
        // Splitting a long sentence is only advised, so the corrected text stays the same.
        Assert.Equal(text, result.CorrectedText);
    }

    [Fact]
    public async Task LocalLlm_LoadModel_FailsForAMissingFile()
    {
        using var llm = new LocalLlmService();
        // The random folder name means the path does not exist.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "model.gguf");

        var ex = await Assert.ThrowsAsync<FileNotFoundException>(() => llm.LoadModelAsync(path, 2048, 0));
        Assert.Contains(path, ex.Message);
        Assert.False(llm.IsModelLoaded);
        // After the failed load no model is loaded, so classifying throws
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => llm.ClassifyDocumentAsync("text", CancellationToken.None));
    }
}
