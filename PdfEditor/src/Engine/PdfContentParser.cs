using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using PdfEditor.Engine.Models;
using SkiaSharp;
using UglyToad.PdfPig.Content;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Reads a page's letters with PdfPig and groups them into editable text blocks: one block per
    /// run of letters that share a baseline, font and size. Boxes are in PDF points with Y pointing
    /// down from the top of the page, the space PdfEditOverlay draws in.
    /// </summary>
    public class PdfContentParser
    {
        public PdfPageContent ParsePage(string filePath, int pageIndex)
        {
            using var doc = UglyToad.PdfPig.PdfDocument.Open(filePath);
            var page = doc.GetPage(pageIndex + 1);
            float pageH = (float)page.Height;
            var content = new PdfPageContent
            {
                PageIndex = pageIndex,
                PageWidthPts = (float)page.Width,
                PageHeightPts = pageH,
            };

            PdfTextBlock? block = null;
            var text = new StringBuilder();
            double baseline = 0, lastRight = 0, left = 0, top = 0, bottom = 0;
            foreach (var letter in page.Letters)
            {
                if (string.IsNullOrEmpty(letter.Value)) continue;
                double size = letter.PointSize > 0 ? letter.PointSize : letter.FontSize;
                double y = letter.StartBaseLine.Y;
                double gap = letter.StartBaseLine.X - lastRight;
                // A new block starts at a change of font or size, another baseline, a step back to
                // the left, or a gap wider than two ems.
                if (block == null || letter.FontName != block.FontName
                    || Math.Abs(size - block.FontSize) > 0.5 || Math.Abs(y - baseline) > size * 0.3
                    || gap < -size * 0.5 || gap > size * 2)
                {
                    Close(block, text, left, top, bottom, lastRight, pageH, content);
                    block = NewBlock(letter, size, pageIndex, page);
                    text.Clear();
                    baseline = y;
                    left = letter.StartBaseLine.X;
                    top = y + size * 0.75;
                    bottom = y - size * 0.22;
                }
                // Words drawn apart without a space glyph get one, so the text reads as shown.
                else if (gap > size * 0.2 && letter.Value != " " && text.Length > 0 && text[^1] != ' ')
                    text.Append(' ');
                text.Append(letter.Value);
                var r = letter.GlyphRectangle;
                lastRight = letter.EndBaseLine.X;
                if (string.IsNullOrWhiteSpace(letter.Value)) continue;
                top = Math.Max(top, r.Top);
                bottom = Math.Min(bottom, r.Bottom);
                lastRight = Math.Max(lastRight, r.Right);
            }
            Close(block, text, left, top, bottom, lastRight, pageH, content);
            AssignParagraphs(content.TextBlocks);

            // Embedded font outlines come from PDFium, matched to the blocks by position.
            new PdfiumFontExtractor().AttachFonts(filePath, pageIndex, content.TextBlocks, pageH);
            return content;
        }

        /// <summary>The block whose box holds the point (2 pt of slack); the smallest wins.</summary>
        public PdfTextBlock? HitTest(PdfPageContent content, PointF pointInPdfPts)
        {
            if (content?.TextBlocks == null) return null;
            return content.TextBlocks
                .Where(b => RectangleF.Inflate(b.BoundingBox, 2f, 2f).Contains(pointInPdfPts))
                .OrderBy(b => b.BoundingBox.Width * b.BoundingBox.Height)
                .FirstOrDefault();
        }

        private static PdfTextBlock NewBlock(Letter letter, double size, int pageIndex, Page page)
        {
            string name = letter.FontName ?? "";
            string lower = name.ToLowerInvariant();
            var rgb = letter.Color?.ToRGBValues() ?? (0, 0, 0);
            var center = letter.StartBaseLine;
            return new PdfTextBlock
            {
                PageIndex = pageIndex,
                FontName = letter.FontName,
                FontSize = (float)size,
                IsBold = letter.FontDetails?.IsBold == true || lower.Contains("bold"),
                IsItalic = letter.FontDetails?.IsItalic == true || lower.Contains("italic") || lower.Contains("oblique"),
                Color = ToSk(rgb),
                BackgroundColor = FillUnder(page, center.X, center.Y + size * 0.3),
            };
        }

        private static void Close(PdfTextBlock? block, StringBuilder text, double left, double top,
            double bottom, double right, float pageH, PdfPageContent content)
        {
            if (block == null) return;
            string s = text.ToString().Trim();
            if (s.Length == 0) return;
            block.Text = s;
            block.BoundingBox = new RectangleF((float)left, pageH - (float)top,
                (float)(right - left), (float)(top - bottom));
            content.TextBlocks.Add(block);
        }

        /// <summary>
        /// Lines of one size whose left edges line up and that follow each other at no more than
        /// 1.6 line heights share a paragraph id; every other block gets an id of its own.
        /// </summary>
        private static void AssignParagraphs(List<PdfTextBlock> blocks)
        {
            int next = 0;
            var placed = new List<PdfTextBlock>();
            foreach (var b in blocks.OrderBy(b => b.BoundingBox.Y))
            {
                var above = placed.LastOrDefault(p =>
                    Math.Abs(p.BoundingBox.X - b.BoundingBox.X) < b.FontSize * 0.5f
                    && Math.Abs(p.FontSize - b.FontSize) < 0.5f
                    && b.BoundingBox.Y > p.BoundingBox.Y
                    && b.BoundingBox.Y - p.BoundingBox.Y <= b.FontSize * 1.6f);
                b.ParagraphId = above?.ParagraphId ?? next++;
                placed.Add(b);
            }
        }

        /// <summary>Fill colour of the last filled shape under a point, else white paper.</summary>
        private static SKColor FillUnder(Page page, double x, double y)
        {
            var color = SKColors.White;
            foreach (var path in page.Paths)
            {
                if (!path.IsFilled || path.IsClipping || path.FillColor == null) continue;
                var r = path.GetBoundingRectangle();
                if (r.HasValue && r.Value.Left <= x && x <= r.Value.Right && r.Value.Bottom <= y && y <= r.Value.Top)
                    color = ToSk(path.FillColor.ToRGBValues());
            }
            return color;
        }

        private static SKColor ToSk((double r, double g, double b) rgb) =>
            new SKColor((byte)Math.Round(rgb.r * 255), (byte)Math.Round(rgb.g * 255), (byte)Math.Round(rgb.b * 255));
    }
}
