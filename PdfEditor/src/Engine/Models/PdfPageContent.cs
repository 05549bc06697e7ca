using System.Drawing;
using SkiaSharp;

namespace PdfEditor.Engine.Models
{
    /// <summary>
    /// The text of one page as the edit engine sees it. Sizes and boxes are in PDF points with a
    /// top-down Y.
    /// </summary>
    public class PdfPageContent
    {
        public int PageIndex { get; set; }
        public float PageWidthPts { get; set; }
        public float PageHeightPts { get; set; }
        public List<PdfTextBlock> TextBlocks { get; set; } = new();
    }

    /// <summary>
    /// One run of text on a page with its box, font and colours. Blocks are told apart by
    /// reference.
    /// </summary>
    public class PdfTextBlock
    {
        public string Text { get; set; } = "";
        public RectangleF BoundingBox { get; set; }
        public int PageIndex { get; set; }
        public string? FontName { get; set; }
        public float FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public EmbeddedFont? Font { get; set; }
        /// <summary>Blocks of one paragraph share this id; a negative id means no paragraph.</summary>
        public int ParagraphId { get; set; } = -1;
        /// <summary>Index of the matching PDFium page object; negative while unset.</summary>
        public int PdfiumPageObjIndex { get; set; } = -1;
    }
}
