using PDFiumSharp.Native;

namespace PDFiumSharp
{
    /// <summary>
    /// A loaded page; its document closes it.
    /// </summary>
    public sealed class PdfPage
    {
        internal PdfPage(FpdfPageT nativeObject)
        {
            NativeObject = nativeObject;
        }

        public FpdfPageT NativeObject { get; }

        /// <summary>
        /// Width in points, with the page's /Rotate applied.
        /// </summary>
        public double Width => fpdfview.FPDF_GetPageWidth(NativeObject);

        /// <summary>
        /// Height in points, with the page's /Rotate applied.
        /// </summary>
        public double Height => fpdfview.FPDF_GetPageHeight(NativeObject);

        /// <summary>
        /// Renders the page into the rectangle of the bitmap.
        /// </summary>
        public void Render(PDFiumBitmap bitmap, RectangleInt32 rectangle, PageOrientations orientation, RenderingFlags flags)
        {
            fpdfview.FPDF_RenderPageBitmap(bitmap.NativeObject, NativeObject, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, (int)orientation, (int)flags);
        }
    }
}
