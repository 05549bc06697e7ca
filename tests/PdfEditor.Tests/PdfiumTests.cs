/*
 * Tests PdfRenderEngine, the raw PDFium bindings and PdfRasterService against small PDFs written
 * to a temporary folder for each test. MakePdf writes two pages of 300 x 400 pt. The first has
 * text, which the tests find in rendered pixels. The second has /Rotate 90, which changes the
 * reported size. The failure tests check that a missing file or a file that is not a PDF throws
 * and leaves the engine or raster service as it was. The form-fill test calls the native functions
 * directly and releases every handle in reverse order of creation.
 */
using PdfEditor.Engine;
using PDFiumSharp.Native;
using PdfSharpCore.Drawing;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// PdfRenderEngine over the PDFium bindings (PDFiumSharp) and the native library.
    /// </summary>
    public class PdfiumTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("pdfium-tests-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Page 1: 300 x 400 pt with "HELLO" in the top-left corner; page 2: 300 x 400 pt with /Rotate 90.
        /// </summary>
        private string MakePdf(string name)
        {
            var path = Path.Combine(_dir, name);
            using var doc = new PdfSharpCore.Pdf.PdfDocument();
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(300);
            page.Height = XUnit.FromPoint(400);
            using (var g = XGraphics.FromPdfPage(page))
                g.DrawString("HELLO", new XFont("DejaVu Sans", 48), XBrushes.Black, new XPoint(20, 80));
            var rotated = doc.AddPage();
            rotated.Width = XUnit.FromPoint(300);
            rotated.Height = XUnit.FromPoint(400);
            // /Rotate 90 turns the page on screen, so its reported size swaps to 400 x 300.
            rotated.Rotate = 90;
            doc.Save(path);
            return path;
        }

        [Fact]
        public void LoadDocument_ReportsPagesAndSizes_AndRenderPageDrawsTheText()
        {
            using var engine = new PdfRenderEngine();
            engine.LoadDocument(MakePdf("made.pdf"));

            Assert.Equal(2, engine.PageCount);
            Assert.Equal(new System.Drawing.SizeF(300, 400), engine.GetPageSize(0));
            Assert.Equal(new System.Drawing.SizeF(400, 300), engine.GetPageSize(1));

            // At 72 dpi one pixel equals one point, so the bitmap is 300 x 400.
            var bmp = engine.RenderPage(0, 72);
            Assert.Equal((300, 400), (bmp.Width, bmp.Height));
            int dark = 0;
            // This scans the box x 15..200, y 30..90 around the text and counts pixels whose red
            // channel is below 100 as dark.
            for (int y = 30; y < 90; y++)
                for (int x = 15; x < 200; x++)
                    if (bmp.GetPixel(x, y).Red < 100) dark++;
            Assert.True(dark > 500, $"only {dark} dark pixels where the text is");
            // Every third pixel below y 120 must be pure white, since nothing is drawn there.
            for (int y = 120; y < 400; y += 3)
                for (int x = 0; x < 300; x += 3)
                    Assert.Equal(SkiaSharp.SKColors.White, bmp.GetPixel(x, y));
        }

        [Fact]
        public void LoadDocument_StagesANonAsciiPath()
        {
            using var engine = new PdfRenderEngine();
            // The file name has non-ASCII characters, and FilePath must still report the path that
            // was passed in.
            var path = MakePdf("Größe ü.pdf");
            engine.LoadDocument(path);
            Assert.Equal(2, engine.PageCount);
            Assert.Equal(path, engine.FilePath);
        }

        [Fact]
        public void LoadDocument_MissingFile_ThrowsFileNotFound()
        {
            using var engine = new PdfRenderEngine();
            Assert.Throws<FileNotFoundException>(() => engine.LoadDocument(Path.Combine(_dir, "missing.pdf")));
            // After the failure the engine still has no pages.
            Assert.Equal(0, engine.PageCount);
        }

        [Fact]
        public void LoadDocument_NotAPdf_ThrowsOpenFailure()
        {
            var path = Path.Combine(_dir, "not.pdf");
            File.WriteAllText(path, "this is not a PDF");
            using var engine = new PdfRenderEngine();
            var ex = Assert.Throws<InvalidOperationException>(() => engine.LoadDocument(path));
            Assert.StartsWith("Failed to open PDF", ex.Message);
            // The failed open leaves no document loaded.
            Assert.Equal(0, engine.PageCount);
        }

        // The bindings hand back the field that has the focus: its page and its annotation.
        [Fact]
        public void FormFill_GetFocusedAnnot_HandsBackTheFocusedField()
        {
            var path = Path.Combine(_dir, "form.pdf");
            using (var doc = new PdfSharpCore.Pdf.PdfDocument())
            {
                doc.AddPage();
                doc.AddPage();
                // The field goes on the second page, index 1, and WriteField reports success.
                Assert.True(new FormDesignerService().WriteField(doc, new FormDesignerService.FieldDefinition
                    { PageIndex = 1, X = 72, Y = 600, Width = 120, Height = 20, Name = "name" }));
                doc.Save(path);
            }
            // The library must be initialised before any document is loaded.
            fpdfview.FPDF_InitLibrary();
            var pdf = fpdfview.FPDF_LoadDocument(path, null);
            using var info = new FPDF_FORMFILLINFO();
            System.Runtime.InteropServices.Marshal.WriteInt32(info.__Instance, 2); // the structure's version
            // The form environment must exist before the page is loaded, since
            // FORM_OnAfterLoadPage needs its handle.
            var form = fpdf_formfill.FPDFDOC_InitFormFillEnvironment(pdf, info);
            var page = fpdfview.FPDF_LoadPage(pdf, 1);
            fpdf_formfill.FORM_OnAfterLoadPage(page, form);
            // The field that WriteField added is the page's only annotation, at index 0.
            var field = fpdf_annot.FPDFPageGetAnnot(page, 0);

            Assert.True(fpdf_formfill.FORM_SetFocusedAnnot(form, field));
            // Starting at -1 means a successful call must overwrite it.
            int pageIndex = -1;
            FpdfAnnotationT focused = null!;
            Assert.True(fpdf_formfill.FORM_GetFocusedAnnot(form, ref pageIndex, ref focused));
            Assert.Equal((1, 0), (pageIndex, fpdf_annot.FPDFPageGetAnnotIndex(page, focused)));

            // Handles are released in reverse order: the annotations, then the page after
            // FORM_OnBeforeClosePage, then the form environment, and the document last.
            fpdf_annot.FPDFPageCloseAnnot(focused);
            fpdf_annot.FPDFPageCloseAnnot(field);
            fpdf_formfill.FORM_OnBeforeClosePage(page, form);
            fpdfview.FPDF_ClosePage(page);
            fpdf_formfill.FPDFDOC_ExitFormFillEnvironment(form);
            fpdfview.FPDF_CloseDocument(pdf);
        }

        [Fact]
        public void RasterService_AFileThatCannotBeRead_LeavesTheOpenDocumentOpen()
        {
            var path = Path.Combine(_dir, "not.pdf");
            File.WriteAllText(path, "this is not a PDF");
            using var raster = new PdfEditor.AI.PdfRasterService();
            raster.Open(MakePdf("made.pdf"));
            // ThrowsAny also accepts any subclass of IOException.
            Assert.ThrowsAny<IOException>(() => raster.Open(path));
            // The first document stays open, still reporting two pages and a first page of 300 x
            // 400 pt.
            Assert.Equal(2, raster.PageCount);
            Assert.Equal((300.0, 400.0), raster.GetPageSizePoints(0));
        }
    }
}
