namespace PdfEditor.AI
{
    /// <summary>
    /// Read result of an <see cref="IOcrService"/>: words and lines per page. Width and Height are
    /// in page units; each Polygon holds the corners as x,y pairs in page units, clockwise from
    /// the top-left corner, with y measured from the top of the page.
    /// </summary>
    public class AzureOcrResult
    {
        public List<AzureOcrPage> Pages { get; set; } = new();
    }

    public class AzureOcrPage
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public List<AzureOcrWord> Words { get; set; } = new();
        public List<AzureOcrLine> Lines { get; set; } = new();
    }

    public class AzureOcrWord
    {
        public string? Content { get; set; }
        public List<double>? Polygon { get; set; }
    }

    public class AzureOcrLine
    {
        public string? Content { get; set; }
        public List<double>? Polygon { get; set; }
    }
}
