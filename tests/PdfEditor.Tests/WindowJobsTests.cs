using System.Drawing;
using System.Xml.Linq;
using PdfEditor.Engine;
using PdfEditor.Engine.Models;
using PdfEditor.Models;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// Window jobs that rest on WPF-free code: the autosave of pending text edits, which the
    /// window writes after each edit (WriteAutosaveSidecar) and offers back when edit mode starts
    /// on a file that has one (OfferToRestoreFromSidecar); the Export XFDF of the annotations
    /// (ExportAnnotationsXfdf_Click).
    /// </summary>
    public class WindowJobsTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("window-jobs-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private static PdfTextBlock Block(string text, float x, float y) =>
            new() { Text = text, PageIndex = 0, BoundingBox = new RectangleF(x, y, 80, 12) };

        [Fact]
        public void PendingEdits_SurviveInTheSidecar_AndComeBackOnTheirBlocks_UnlessThePageTextChanged()
        {
            var pdfPath = Path.Combine(_dir, "contract.pdf");
            var service = new EditAutosaveService();
            var edits = new List<(PdfTextBlock block, string originalText, string newText)>
            {
                (Block("Total 10", 72, 100), "Total 10", "Total 12"),
                (Block("Due May", 72, 130), "Due May", "Due June"),
            };
            Assert.True(service.WriteSidecar(pdfPath, edits));
            Assert.True(EditAutosaveService.HasSidecar(pdfPath));

            // The page parsed again after a restart: new block objects, one text since changed.
            var live = new[] { Block("Total 10", 72.5f, 100), Block("Due April", 72, 130) };
            var payload = service.LoadSidecar(pdfPath);
            Assert.NotNull(payload);
            var restored = service.RestoreEdits(payload!, live);

            var (block, original, newText) = Assert.Single(restored);
            Assert.Same(live[0], block);
            Assert.Equal(("Total 10", "Total 12"), (original, newText));

            // Declining (or saving) removes the sidecar, so it is not offered again.
            Assert.True(service.DeleteSidecar(pdfPath));
            Assert.False(EditAutosaveService.HasSidecar(pdfPath));
        }

        [Fact]
        public void XfdfExport_WritesEachRectInPointsOfItsPage_YUp_AndCountsOnlyWhatItWrites()
        {
            var path = Path.Combine(_dir, "marks.xfdf");
            var pages = new List<(double, double)> { (612, 792), (842, 595) };
            var marks = new List<Annotation>
            {
                // Boxes as page fractions from the top-left: a mid-page rectangle on the second
                // page, and a stamp, whose box starts at its top-left corner. Arrows have no XFDF
                // form.
                new() { Type = "rectangle", PageIndex = 1, PageX = 0.25, PageY = 0.25, PageW = 0.5, PageH = 0.25 },
                new() { Type = "stamp", PageIndex = 0, PageX = 0.1, PageY = 0.1, PageW = 0.2, PageH = 0.05, Comment = "APPROVED" },
                new() { Type = "arrow", PageIndex = 0, PageX = 0.1, PageY = 0.1, PageW = 0.1, PageH = 0.1 },
            };

            int written = XfdfExporter.Export(path, marks, pages, _ => "FF0000");

            XNamespace ns = "http://ns.adobe.com/xfdf/";
            var xfdf = XDocument.Load(path);
            Assert.Equal(2, written);
            Assert.Equal("210.5000,297.5000,631.5000,446.2500", (string)xfdf.Descendants(ns + "square").Single().Attribute("rect"));
            Assert.Equal("61.2000,673.2000,183.6000,712.8000", (string)xfdf.Descendants(ns + "stamp").Single().Attribute("rect"));
        }
    }
}
