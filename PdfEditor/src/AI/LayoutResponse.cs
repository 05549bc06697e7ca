namespace PdfEditor.AI
{
    /// <summary>
    /// Page layout as read from a document: blocks of text spans and tables per page.
    /// </summary>
    public class LayoutResponse
    {
        public List<LayoutPageDto> Pages { get; set; } = new();
    }

    /// <summary>
    /// One page of a layout. Width and Height are in page units.
    /// </summary>
    public class LayoutPageDto
    {
        public int PageIndex { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public List<BlockDto> Blocks { get; set; } = new();
    }

    /// <summary>
    /// A block on a page: Kind is "paragraph" (with Spans) or "table" (with Table). Nx, Ny, Nw
    /// and Nh are 0..1 fractions of the page from its top-left corner.
    /// </summary>
    public class BlockDto
    {
        public string Kind { get; set; } = "paragraph";
        public List<SpanDto> Spans { get; set; } = new();
        public TableDto? Table { get; set; }
        public double Nx { get; set; }
        public double Ny { get; set; }
        public double Nw { get; set; }
        public double Nh { get; set; }
    }

    /// <summary>
    /// A table block's grid and its cells.
    /// </summary>
    public class TableDto
    {
        public int Rows { get; set; }
        public int Cols { get; set; }
        public List<TableCellDto> Cells { get; set; } = new();
    }

    public class TableCellDto
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public int RowSpan { get; set; } = 1;
        public int ColSpan { get; set; } = 1;
        public string? Text { get; set; }
    }

    /// <summary>
    /// A run of text with one style. A FontSize of 0 or less means unknown; Nx, Ny, Nw and Nh of
    /// 0 or less fall back to the block's box.
    /// </summary>
    public class SpanDto
    {
        public string Text { get; set; } = "";
        public string? FontName { get; set; }
        public double FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public byte ColorR { get; set; }
        public byte ColorG { get; set; }
        public byte ColorB { get; set; }
        public double Nx { get; set; }
        public double Ny { get; set; }
        public double Nw { get; set; }
        public double Nh { get; set; }
    }
}
