using System.Windows;
using System.Windows.Media;

namespace PdfEditor.Models
{
    /// <summary>
    /// What kind of element an annotation stands for; images keep their file in FilePath.
    /// </summary>
    public enum AnnotationType
    {
        None,
        Image
    }

    /// <summary>
    /// One mark on a page: a shape, a stamp, a text, an image or a comment thread. Points are in
    /// canvas units; the Normalized* points and the Page* values are fractions of the page,
    /// measured from its top-left corner.
    /// </summary>
    public class Annotation
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Type { get; set; } = "";
        public AnnotationType ElementType { get; set; }
        public string? FilePath { get; set; }
        public int PageIndex { get; set; }

        public string? Comment { get; set; }
        public bool HasComment => !string.IsNullOrWhiteSpace(Comment);
        public string? Author { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public bool IsResolved { get; set; }
        public List<CommentReply> Replies { get; set; } = new();

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Point NormalizedStartPoint { get; set; }
        public Point NormalizedEndPoint { get; set; }
        public List<Point>? FreehandPoints { get; set; }
        public List<Point>? NormalizedFreehandPoints { get; set; }

        public double PageX { get; set; }
        public double PageY { get; set; }
        public double PageW { get; set; }
        public double PageH { get; set; }
        /// <summary>True once the page fractions hold a size; they are all 0 when the page was not known.</summary>
        public bool HasPageCoords => PageW > 0 && PageH > 0;

        public Brush? Color { get; set; }
        public double StrokeThickness { get; set; }
        public double FontSize { get; set; }
        public string? FontFamilyName { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsRtl { get; set; }

        public UIElement? UIElement { get; set; }
        public UIElement? ArrowHeadElement { get; set; }
        public object? Tag { get; set; }
    }

    /// <summary>
    /// A reply in a comment thread.
    /// </summary>
    public class CommentReply
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? Author { get; set; }
        public string? Text { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
    }
}
