using System.Text;
using PdfEditor.Engine;
using PdfSharpCore.Pdf;
using Xunit;

namespace PdfEditor.Tests;

/// <summary>
/// The dialogs are WPF windows, which cannot be created here; these tests run the services
/// behind them the way the dialogs call them.
/// </summary>
public class DialogServicesTests : IDisposable
{
    private const string Sentence = "The quick fox jumps over the lazy fox";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "dlgtests_" + Guid.NewGuid().ToString("N"));

    public DialogServicesTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        // Errors are swallowed, so a file that is still held open does not turn a passing test
        // into a failure.
        try { Directory.Delete(_dir, true); } catch { }
    }

    // A page whose content stream shows text with the standard Helvetica font, so no font file
    // is needed.
    private static PdfPage AddTextPage(PdfDocument doc, string text)
    {
        var page = doc.AddPage();
        var font = new PdfDictionary(doc);
        font.Elements.SetName("/Type", "/Font");
        font.Elements.SetName("/Subtype", "/Type1");
        font.Elements.SetName("/BaseFont", "/Helvetica");
        // Registered as an indirect object so that the font dictionary below can reference it.
        doc.Internals.AddObject(font);
        var fonts = new PdfDictionary(doc);
        fonts.Elements.SetReference("/F1", font);
        var resources = new PdfDictionary(doc);
        resources.Elements["/Font"] = fonts;
        page.Elements["/Resources"] = resources;
        // The text goes into the literal string as it stands, so it must hold no parentheses or
        // backslashes.
        SetContent(doc, page, $"BT /F1 12 Tf 72 700 Td ({text}) Tj ET");
        return page;
    }

    private static void SetContent(PdfDocument doc, PdfPage page, string ops)
    {
        var content = new PdfDictionary(doc);
        content.CreateStream(Encoding.ASCII.GetBytes(ops));
        doc.Internals.AddObject(content);
        // Replaces the page's /Contents, so only these operators are left on the page.
        page.Elements.SetReference("/Contents", content);
    }

    private string MakeTextPdf(string text)
    {
        string path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".pdf");
        using var doc = new PdfDocument();
        AddTextPage(doc, text);
        doc.Save(path);
        return path;
    }

    private static string PageText(string path)
    {
        using var doc = UglyToad.PdfPig.PdfDocument.Open(path);
        // Words are joined with single spaces, so spacing in the content stream does not affect
        // the comparison.
        return string.Join(" ", doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
    }

    [Fact]
    public void FindReplace_ReplacesWordAndReportsCount()
    {
        string src = MakeTextPdf(Sentence);
        string dst = Path.Combine(_dir, "replaced.pdf");
        var svc = new PdfFindReplaceService();
        // The dialog's defaults: both check boxes clear.
        var opts = new PdfFindReplaceService.Options { MatchCase = false, WholeWord = false };

        var found = svc.FindAll(src, "fox", opts);
        var replaced = svc.ReplaceAll(src, dst, "fox", "cat", opts);

        Assert.True(found.Success, found.Error);
        Assert.Equal(2, found.Matches.Count);
        Assert.True(replaced.Success, replaced.Error);
        Assert.Equal(2, replaced.OccurrencesReplaced);
        Assert.Equal(1, replaced.PagesReplaced);
        Assert.Equal("The quick cat jumps over the lazy cat", PageText(dst));
    }

    [Fact]
    public void FindReplace_MissingWordReportsNone()
    {
        string src = MakeTextPdf(Sentence);
        string dst = Path.Combine(_dir, "none.pdf");
        var svc = new PdfFindReplaceService();
        var opts = new PdfFindReplaceService.Options();

        var found = svc.FindAll(src, "dog", opts);
        var replaced = svc.ReplaceAll(src, dst, "dog", "cat", opts);

        Assert.True(found.Success, found.Error);
        Assert.Empty(found.Matches);
        Assert.True(replaced.Success, replaced.Error);
        Assert.Equal(0, replaced.OccurrencesReplaced);
        Assert.Equal(0, replaced.PagesReplaced);
        Assert.Equal(1, replaced.PagesSkippedNotLiteral);
    }

    // The dialog's Match case and Whole word check boxes, through both paths.
    [Theory]
    [InlineData("FOX", false, false, 2)]
    [InlineData("FOX", true, false, 0)]
    [InlineData("fo", false, false, 2)]
    [InlineData("fo", false, true, 0)]
    [InlineData("fox", true, true, 2)]
    [InlineData("f", false, false, 2)]   // not the /F1 name nor the Tf operator
    public void FindReplace_OptionsDecideWhatMatches(string search, bool matchCase, bool wholeWord, int expected)
    {
        // Each case checks that FindAll and ReplaceAll agree, so search and replace must apply the
        // same matching.
        string src = MakeTextPdf(Sentence);
        var svc = new PdfFindReplaceService();
        var opts = new PdfFindReplaceService.Options { MatchCase = matchCase, WholeWord = wholeWord };

        var found = svc.FindAll(src, search, opts);
        var replaced = svc.ReplaceAll(src, Path.Combine(_dir, "opt.pdf"), search, "X", opts);

        Assert.Equal(expected, found.Matches.Count);
        Assert.Equal(expected, replaced.OccurrencesReplaced);
    }

    // Text shown as hex is matched on whole bytes of hex strings only, not in numbers.
    [Fact]
    public void FindReplace_HexTextLeavesNumbersAndOddOffsetsAlone()
    {
        string src = Path.Combine(_dir, "hex.pdf");
        using (var doc = new PdfDocument())
        {
            var page = AddTextPage(doc, "");
            // Overwrites the empty text page's content, so the hex string is the only text on the
            // page.
            SetContent(doc, page, "BT /F1 12 Tf 72 700 Td <48656C6C6F> Tj ET");
            doc.Save(src);
        }
        var svc = new PdfFindReplaceService();
        string dst = Path.Combine(_dir, "hex-out.pdf");

        Assert.Equal(0, svc.ReplaceAll(src, dst, "p", "X").OccurrencesReplaced);   // 70 in "700"
        Assert.Equal(0, svc.ReplaceAll(src, dst, "V", "X").OccurrencesReplaced);   // 56 across 65 6C
        Assert.Equal(2, svc.ReplaceAll(src, dst, "l", "X").OccurrencesReplaced);
        Assert.Equal("HeXXo", PageText(dst));
    }

    [Fact]
    public void FindReplace_MissingSourceOrEmptySearchIsAnError()
    {
        var svc = new PdfFindReplaceService();
        string src = MakeTextPdf(Sentence);

        Assert.False(svc.FindAll(Path.Combine(_dir, "absent.pdf"), "fox").Success);
        // An empty search is reported as an error rather than matching everywhere.
        Assert.False(svc.ReplaceAll(src, Path.Combine(_dir, "e.pdf"), "", "cat").Success);
    }

    [Fact]
    public void Optimize_AsTheDialogCallsIt_WritesNoLargerFileWithItsPages()
    {
        // Two A4 pages showing one shared raw RGB image of 1600 px across (about 220 DPI on
        // the page), written uncompressed.
        string src = Path.Combine(_dir, "scan.pdf");
        using (var doc = new PdfDocument())
        {
            const int w = 1600, h = 1000;
            // At 3 bytes per pixel this is 4,800,000 bytes of raw RGB.
            var pixels = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (y * w + x) * 3;
                    // Two gradients plus an XOR pattern, so the data is not one flat colour that
                    // would compress to almost nothing.
                    pixels[i] = (byte)(x * 255 / w);
                    pixels[i + 1] = (byte)(y * 255 / h);
                    pixels[i + 2] = (byte)((x ^ y) & 0xFF);
                }
            var image = new PdfDictionary(doc);
            image.Elements.SetName("/Type", "/XObject");
            image.Elements.SetName("/Subtype", "/Image");
            image.Elements.SetInteger("/Width", w);
            image.Elements.SetInteger("/Height", h);
            image.Elements.SetInteger("/BitsPerComponent", 8);
            image.Elements.SetName("/ColorSpace", "/DeviceRGB");
            image.CreateStream(pixels);
            // One image object is referenced by both pages, which is why the optimizer inspects it
            // only once.
            doc.Internals.AddObject(image);

            for (int p = 0; p < 2; p++)
            {
                var page = AddTextPage(doc, $"Page {p + 1}");
                var xobjects = new PdfDictionary(doc);
                xobjects.Elements.SetReference("/Im1", image);
                ((PdfDictionary)page.Elements["/Resources"]).Elements["/XObject"] = xobjects;
                // The cm matrix draws the image 480 x 300 pt. At 150 DPI that width calls for 1000
                // px, fewer than the 1600 supplied, so it gets downsampled.
                SetContent(doc, page, $"q 480 0 0 300 57 400 cm /Im1 Do Q BT /F1 12 Tf 72 700 Td (Page {p + 1}) Tj ET");
            }
            // Both switches keep the saved file uncompressed, leaving the optimizer something to
            // shrink.
            doc.Options.NoCompression = true;
            doc.Options.CompressContentStreams = false;
            doc.Save(src);
        }

        // OptimizeDialog's defaults: 150 DPI, quality 85, every step on.
        string dst = Path.Combine(_dir, "scan_optimized.pdf");
        var options = new PdfOptimizerService.OptimizeOptions
        {
            TargetImageDpi = 150,
            JpegQuality = 85,
            DownsampleImages = true,
            StripThumbnails = true,
            RecompressContentStreams = true
        };
        var result = new PdfOptimizerService().Optimize(src, dst, options);

        Assert.True(result.Success, result.Error);
        // OriginalBytes must be the source file's size on disk, not a figure from some other
        // measure.
        Assert.Equal(new FileInfo(src).Length, result.OriginalBytes);
        Assert.Equal(new FileInfo(dst).Length, result.NewBytes);
        Assert.True(result.NewBytes <= result.OriginalBytes);
        // The image is shared by both pages and resampled once.
        Assert.Equal(1, result.ImagesInspected);
        Assert.Equal(1, result.ImagesDownsampled);
        using var outDoc = UglyToad.PdfPig.PdfDocument.Open(dst);
        Assert.Equal(2, outDoc.NumberOfPages);
        Assert.Equal("Page 2", outDoc.GetPage(2).Text);
        var img = outDoc.GetPage(1).GetImages().Single();
        Assert.True(img.WidthInSamples < 1600);
    }

    [Fact]
    public void Optimize_CompressContentStreams_CompressesUnfilteredStreams()
    {
        string src = Path.Combine(_dir, "plain.pdf");
        using (var doc = new PdfDocument())
        {
            var page = AddTextPage(doc, "");
            // 300 text lines running from y 700 down to 102 in steps of 2 pt. The repeated wording
            // compresses well, so less than half the size is expected.
            SetContent(doc, page, string.Concat(Enumerable.Range(0, 300).Select(i => $"BT /F1 10 Tf 72 {700 - 2 * i} Td (Line {i} of the quarterly report) Tj ET\n")));
            doc.Options.NoCompression = true;
            doc.Options.CompressContentStreams = false;
            doc.Save(src);
        }
        string dst = Path.Combine(_dir, "plain_optimized.pdf");

        var result = new PdfOptimizerService().Optimize(src, dst, new PdfOptimizerService.OptimizeOptions { RecompressContentStreams = true });

        Assert.True(result.Success, result.Error);
        Assert.True(result.NewBytes < result.OriginalBytes / 2, $"{result.OriginalBytes} -> {result.NewBytes}");
        Assert.Contains("Line 299 of the quarterly report", PageText(dst));
    }

    [Fact]
    public void Optimize_MissingSourceFailsWithoutWriting()
    {
        string dst = Path.Combine(_dir, "out.pdf");
        var result = new PdfOptimizerService().Optimize(Path.Combine(_dir, "absent.pdf"), dst);

        Assert.False(result.Success);
        // A failed run must leave no partial output file behind.
        Assert.False(File.Exists(dst));
    }
}
