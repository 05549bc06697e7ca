using System.Drawing;
using SkiaSharp;

namespace PdfEditor.Engine.Models
{
    /// <summary>
    /// A pending change to a page, written into the file on save.
    /// </summary>
    public abstract class EditOperation
    {
        public int PageIndex { get; set; }
    }

    /// <summary>
    /// Replaces the text of an existing block. The writer records which tier carried the edit
    /// and whether the content stream itself was changed.
    /// </summary>
    public class TextReplaceOperation : EditOperation
    {
        public PdfTextBlock Original { get; set; } = null!;
        public string OriginalText { get; set; } = "";
        public string NewText { get; set; } = "";
        /// <summary>How much taller the block grew while editing, in points.</summary>
        public float HeightDelta { get; set; }
        public SKColor? NewColor { get; set; }
        public float? NewFontSize { get; set; }
        public bool? NewIsBold { get; set; }
        public bool? NewIsItalic { get; set; }
        public AppliedEditTier AppliedTier { get; set; }
        public bool MutationSucceeded { get; set; }
    }

    /// <summary>
    /// Adds new text with its baseline at Position.
    /// </summary>
    public class TextAddOperation : EditOperation
    {
        public PointF Position { get; set; }
        public string Text { get; set; } = "";
        public string FontName { get; set; } = "";
        public float FontSize { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
    }

    /// <summary>
    /// Paints over an area, white unless a fill is given.
    /// </summary>
    public class WhiteoutOperation : EditOperation
    {
        public RectangleF Area { get; set; }
        public SKColor Fill { get; set; } = SKColors.White;
    }
}
