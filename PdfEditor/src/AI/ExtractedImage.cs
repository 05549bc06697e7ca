using System;

namespace PdfEditor.AI
{
    /// <summary>
    /// An image extracted from a PDF page.
    /// </summary>
    public class ExtractedImage
    {
        public int PageIndex { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// Defaults to an empty array, so it is never null unless a caller assigns null.
        /// </summary>
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }
}
