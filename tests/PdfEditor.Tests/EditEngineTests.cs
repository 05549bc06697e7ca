using System.Drawing;
using PdfEditor.Engine;
using PdfEditor.Engine.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Xunit;

namespace PdfEditor.Tests
{
    /// <summary>
    /// The edit engine as the window drives it: PdfEditorController and PdfEditOverlay over
    /// PdfContentParser, and PdfWriter as the window's save calls it.
    /// </summary>
    public class EditEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a directory of its own and
        /// never sees another test's files.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("edit-engine-tests-").FullName;

        /// <summary>
        /// The recursive delete also removes every PDF a test wrote into the directory.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// A 300 x 400 pt page: "Hello World" in DejaVu Sans 14 pt as a composite (Identity-H)
        /// font at baseline (40, 60), then a paragraph of two lines in DejaVu Serif 14 pt as a simple
        /// WinAnsi font: "Total 10" at baseline (40, 120) and "Net 5" at (40, 137).
        /// </summary>
        private string MakePdf()
        {
            // Every call writes the same file name, so a second call in one test overwrites the
            // first file.
            var path = Path.Combine(_dir, "made.pdf");
            using var doc = new PdfDocument();
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(300);
            page.Height = XUnit.FromPoint(400);
            using (var g = XGraphics.FromPdfPage(page))
            {
                // PdfEncoding Unicode makes PdfSharpCore emit a composite Identity-H font. The
                // WinAnsi font below is a simple font. The edit tiers depend on that difference.
                // XGraphics measures y downward from the top, so 60 is the baseline 60 pt below
                // the top edge.
                g.DrawString("Hello World", new XFont("DejaVu Sans", 14, XFontStyle.Regular,
                    new XPdfFontOptions(PdfFontEncoding.Unicode)), XBrushes.Black, 40, 60);
                var serif = new XFont("DejaVu Serif", 14, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                // The two serif baselines are 17 pt apart at 14 pt size. The parse test expects
                // them to be joined into one paragraph, and the first line to stay apart from it.
                g.DrawString("Total 10", serif, XBrushes.Black, 40, 120);
                g.DrawString("Net 5", serif, XBrushes.Black, 40, 137);
            }
            doc.Save(path);
            return path;
        }

        private static string ReadText(string path)
        {
            // This is qualified because PdfSharpCore's PdfDocument is also imported. PdfPig reads
            // the written text layer independently of the engine under test.
            using var doc = UglyToad.PdfPig.PdfDocument.Open(path);
            // Word gaps may or may not come back as space letters, so callers strip spaces before
            // they compare.
            return string.Concat(doc.GetPage(1).Letters.Select(l => l.Value));
        }

        [Fact]
        public void Parse_GivesBlocksWithTextBoxesAndFonts_AndAClickHitsTheBlockUnderIt()
        {
            var path = MakePdf();
            var content = new PdfContentParser().ParsePage(path, 0);

            Assert.Equal((300f, 400f), (content.PageWidthPts, content.PageHeightPts));
            Assert.Equal(new[] { "Hello World", "Total 10", "Net 5" }, content.TextBlocks.Select(b => b.Text));
            var paragraphs = content.TextBlocks.Select(b => b.ParagraphId).ToArray();
            Assert.True(paragraphs[1] == paragraphs[2] && paragraphs[0] != paragraphs[1], string.Join(",", paragraphs));
            var hello = content.TextBlocks[0].BoundingBox;
            Assert.InRange(hello.X, 39f, 41f);
            Assert.InRange(hello.Width, 70f, 100f);
            // The box uses the same top-down points as the drawing. For baseline 60 the top lies
            // within the ascent and the bottom allows up to 6 pt of descent.
            Assert.True(hello.Top is > 40f and < 50f && hello.Bottom is > 60f and < 66f, $"box {hello} does not hug the line at baseline 60");
            Assert.Equal(14f, content.TextBlocks[1].FontSize, 1);

            // Each block carries the embedded font PDFium reports for its own text object,
            // although both fonts share one size.
            Assert.Contains("Sans", content.TextBlocks[0].Font!.Name);
            Assert.Contains("Serif", content.TextBlocks[1].Font!.Name);

            using var controller = new PdfEditorController();
            controller.OpenForOverlayEditing(path);
            controller.NavigateToPageOverlayOnly(0, 1);
            // Click points are in the page points the blocks were drawn at. (60, 115) falls on
            // "Total 10", whose baseline is 120, and one click on a block opens it for editing.
            Assert.True(controller.Overlay.OnMouseClick(new PointF(60, 115)));
            Assert.Equal("Total 10", controller.Overlay.SelectedBlock!.Text);
            Assert.True(controller.Overlay.IsEditing);
            controller.Overlay.Deselect();
            // (200, 300) is blank page area, so the click reports no hit and selects nothing.
            Assert.False(controller.Overlay.OnMouseClick(new PointF(200, 300)));
            Assert.Null(controller.Overlay.SelectedBlock);
        }

        /// <summary>
        /// Block 0 uses the composite font, which gets the CID-aware tier even when a glyph has to
        /// be added. Block 1 uses the WinAnsi subset of "Total 10": reordered digits stay Literal,
        /// but '2' is not in the subset and falls back to Overlay.
        /// </summary>
        [Theory]
        [InlineData(0, "World Hello", AppliedEditTier.CidAware)]   // glyphs the font has
        [InlineData(0, "Hello Wxrld", AppliedEditTier.CidAware)]   // font extended with 'x'
        [InlineData(1, "Total 01", AppliedEditTier.Literal)]
        [InlineData(1, "Total 12", AppliedEditTier.Overlay)]       // '2' is not in the subset
        public void ApplyEdits_ReplacesTheText_AndReportsTheTier(int blockIndex, string newText, AppliedEditTier tier)
        {
            var path = MakePdf();
            var block = new PdfContentParser().ParsePage(path, 0).TextBlocks[blockIndex];
            var op = new TextReplaceOperation
            {
                PageIndex = 0, Original = block, OriginalText = block.Text, NewText = newText,
            };

            // Source and destination are the same path, so the writer must finish reading before
            // it overwrites the file.
            var result = new PdfWriter().ApplyEdits(path, new List<EditOperation> { op }, path);

            Assert.Equal(tier, op.AppliedTier);
            Assert.True(op.MutationSucceeded);
            Assert.Equal((1, 0), (result.TotalEdits, result.FailedOperations));
            Assert.Equal(tier == AppliedEditTier.CidAware ? 1 : 0, result.CidAwareReplacements);
            Assert.Equal(tier == AppliedEditTier.Literal ? 1 : 0, result.LiteralReplacements);
            // Exactly one of the three tier counters rises for a single successful edit.
            Assert.Equal(tier == AppliedEditTier.Overlay ? 1 : 0, result.OverlayFallbacks);
            string text = ReadText(path);
            Assert.Contains(newText.Replace(" ", ""), text.Replace(" ", ""));
            // Even the Overlay tier must remove the old text from the text layer, not just paint
            // over it.
            Assert.DoesNotContain(block.Text.Replace(" ", ""), text.Replace(" ", ""));
        }

        [Fact]
        public void ApplyEdits_WritesOnlyTheLastReEditOfABlock()
        {
            var path = MakePdf();
            var block = new PdfContentParser().ParsePage(path, 0).TextBlocks[1];
            // Both edits carry the same original block and text, as a block edited twice in the
            // window does.
            TextReplaceOperation Edit(string text) => new()
            {
                PageIndex = 0, Original = block, OriginalText = "Total 10", NewText = text,
            };
            var first = Edit("Total 01");
            var second = Edit("Total 00");

            var result = new PdfWriter().ApplyEdits(path, new List<EditOperation> { first, second }, path);

            // Only one replacement is counted, so the superseded first edit is not written on its
            // own.
            Assert.Equal((1, 0), (result.LiteralReplacements, result.OverlayFallbacks));
            Assert.Equal(AppliedEditTier.Literal, first.AppliedTier);
            // The exact page text shows that "Total 01" never landed and that the other blocks are
            // untouched.
            Assert.Equal("HelloWorldTotal00Net5", ReadText(path).Replace(" ", ""));
        }

        [Fact]
        public void ApplyEdits_RewritesTextShownByAKernedArrayWithEscapes()
        {
            var path = Path.Combine(_dir, "kerned.pdf");
            using (var doc = new PdfDocument())
            {
                var page = doc.AddPage();
                // A standard Type1 Helvetica with no embedded program is made an indirect object
                // so that /F1 can reference it.
                var font = new PdfDictionary(doc);
                font.Elements["/Type"] = new PdfName("/Font");
                font.Elements["/Subtype"] = new PdfName("/Type1");
                font.Elements["/BaseFont"] = new PdfName("/Helvetica");
                doc.Internals.AddObject(font);
                var fonts = new PdfDictionary(doc);
                fonts.Elements["/F1"] = font.Reference;
                page.Resources.Elements["/Font"] = fonts;
                // The TJ array splits the string around a -30 kerning number, and its literal
                // string escapes both parentheses. The parser must join the pieces and unescape
                // them, and the writer must escape them again.
                page.Contents.AppendContent().CreateStream(System.Text.Encoding.ASCII.GetBytes(
                    "BT /F1 12 Tf 40 700 Td [(Ker) -30 (ned \\(text\\))] TJ ET"));
                doc.Save(path);
            }
            var block = new PdfContentParser().ParsePage(path, 0).TextBlocks.Single();
            Assert.Equal("Kerned (text)", block.Text);
            var op = new TextReplaceOperation
            {
                PageIndex = 0, Original = block, OriginalText = block.Text, NewText = "Fixed (text)",
            };

            new PdfWriter().ApplyEdits(path, new List<EditOperation> { op }, path);

            Assert.Equal(AppliedEditTier.Literal, op.AppliedTier);
            Assert.Equal("Fixed (text)", ReadText(path));
        }

        [Fact]
        public void ShiftOrCtrlClickWhileEditing_SelectsBothBlocks()
        {
            // true takes the Shift path (extendRange) and false takes the Ctrl path
            // (addToSelection).
            foreach (bool extendRange in new[] { true, false })
            {
                using var controller = new PdfEditorController();
                controller.OpenForOverlayEditing(MakePdf());
                controller.NavigateToPageOverlayOnly(0, 1);
                controller.Overlay.OnMouseClick(new PointF(60, 55));
                Assert.True(controller.Overlay.IsEditing);
                controller.Overlay.OnMouseClick(new PointF(60, 115), addToSelection: !extendRange, extendRange: extendRange);
                // Adding a second block to the selection ends the open edit.
                Assert.False(controller.Overlay.IsEditing);
                Assert.Equal(new[] { "Hello World", "Total 10" }, controller.Overlay.AllSelectedBlocks.Select(b => b.Text));
            }
        }

        [Fact]
        public void WhileEditing_ShiftClickSelectsFromTheCaret_AndADragBoxEndsTheEditFirst()
        {
            using var controller = new PdfEditorController();
            controller.OpenForOverlayEditing(MakePdf());
            controller.NavigateToPageOverlayOnly(0, 1);
            var overlay = controller.Overlay;
            // x = 41 is just right of the text start at 40, so the caret lands before the first
            // letter.
            overlay.OnMouseClick(new PointF(41, 55));                      // caret before "Hello World"
            overlay.OnMouseClick(new PointF(103, 55), extendRange: true);  // Shift+click after "Hello Wo"
            // The selection covers the 8 characters of "Hello Wo".
            Assert.Equal((0, 8), overlay.GetTextSelection());

            // A box dragged over the other two lines selects them and leaves no edit open whose
            // buffer ("Hello World") the next commit (Enter, leaving edit mode) would write there.
            overlay.BeginRectSelect(new PointF(30, 105));
            overlay.EndRectSelect(new PointF(200, 140));
            Assert.False(overlay.IsEditing);
            Assert.Equal(new[] { "Total 10", "Net 5" }, overlay.AllSelectedBlocks.Select(b => b.Text));
            overlay.CommitEdit();
            // With no edit open, the commit adds no operation.
            Assert.Empty(overlay.GetPendingOperations());
        }

        [Fact]
        public void NavigatingBackAndForth_KeepsEachEditOnce()
        {
            using var controller = new PdfEditorController();
            controller.OpenForOverlayEditing(MakePdf());
            controller.NavigateToPageOverlayOnly(0, 1);
            controller.AddWhiteout(new RectangleF(10, 10, 20, 20));
            // Returning to the same page must not add the page's whiteout a second time.
            controller.NavigateToPageOverlayOnly(0, 1);
            controller.NavigateToPageOverlayOnly(0, 1);
            Assert.Single(controller.GetAllOperations());
        }

        [Fact]
        public void DeletingASelectedBlockAndSaving_WhitesOutItsText()
        {
            var path = MakePdf();
            var saved = Path.Combine(_dir, "saved.pdf");
            using (var controller = new PdfEditorController())
            {
                controller.OpenForOverlayEditing(path);
                controller.NavigateToPageOverlayOnly(0, 1);
                controller.Overlay.OnMouseClick(new PointF(60, 55));
                Assert.Equal(1, controller.Overlay.DeleteSelectedBlocks());
                // The controller is disposed before the saved file is rendered.
                controller.SaveFile(saved);
            }

            using var engine = new PdfRenderEngine();
            engine.LoadDocument(saved);
            // At 72 dpi one pixel is one point. Rows 45 to 62 cover "Hello World" (baseline 60),
            // rows 105 to 122 cover "Total 10" (baseline 120), and columns 35 to 134 cover the
            // text start.
            var bmp = engine.RenderPage(0, 72);
            int Dark(int y0, int y1) => Enumerable.Range(y0, y1 - y0)
                .Sum(y => Enumerable.Range(35, 100).Count(x => bmp.GetPixel(x, y).Red < 128));
            // No dark pixel at all may remain where the deleted block was.
            Assert.Equal(0, Dark(45, 63));
            Assert.True(Dark(105, 123) > 50, "the other block should still show");
        }

        [Fact]
        public void AnEditNoTierCanWrite_IsCountedAsFailed()
        {
            var path = MakePdf();
            var block = new PdfContentParser().ParsePage(path, 0).TextBlocks[0];
            var lost = new TextReplaceOperation
            {
                PageIndex = 3, Original = block, OriginalText = block.Text, NewText = "Gone",
            };
            var kept = new WhiteoutOperation { PageIndex = 0, Area = block.BoundingBox };

            var result = new PdfWriter().ApplyEdits(path, new List<EditOperation> { lost, kept }, path);

            // TotalEdits counts the failed edit along with the applied one.
            Assert.Equal((2, 1), (result.TotalEdits, result.FailedOperations));
            Assert.False(lost.MutationSucceeded);
            Assert.Equal(AppliedEditTier.Unset, lost.AppliedTier);
        }
    }
}
