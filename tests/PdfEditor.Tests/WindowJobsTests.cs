using System.Drawing;
using PdfEditor.Engine;
using PdfEditor.Engine.Models;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// Window jobs that rest on WPF-free code: the autosave of pending text edits, which the
    /// window writes after each edit (WriteAutosaveSidecar) and offers back when edit mode starts
    /// on a file that has one (OfferToRestoreFromSidecar).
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
    }
}
