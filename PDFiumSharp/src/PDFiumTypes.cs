using System;

namespace PDFiumSharp
{
    /// <summary>
    /// An integer rectangle: X, Y, Width and Height.
    /// </summary>
    public readonly struct RectangleInt32
    {
        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        public RectangleInt32(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// With rightBottom the third and fourth values are the right and bottom edges; without it
        /// they are the width and height.
        /// </summary>
        public RectangleInt32(int x, int y, int widthOrRight, int heightOrBottom, bool rightBottom)
            : this(x, y, rightBottom ? widthOrRight - x : widthOrRight, rightBottom ? heightOrBottom - y : heightOrBottom)
        {
        }
    }

    /// <summary>
    /// Page rotation while rendering, clockwise (FPDF_RenderPageBitmap's rotate).
    /// </summary>
    public enum PageOrientations
    {
        Normal = 0
    }

    /// <summary>
    /// Render flags of fpdfview.h.
    /// </summary>
    [Flags]
    public enum RenderingFlags
    {
        Annotations = 0x01,
        LcdText = 0x02
    }
}

namespace PDFiumSharp.Types
{
    /// <summary>
    /// A colour as 0xAARRGGBB, the FPDF_DWORD that FPDFBitmap_FillRect takes.
    /// </summary>
    public readonly struct PDFiumColor
    {
        public uint ARGB { get; }

        public PDFiumColor(uint argb)
        {
            ARGB = argb;
        }

        public static explicit operator PDFiumColor(uint argb) => new PDFiumColor(argb);
    }
}
