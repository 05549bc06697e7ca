using System;
using PDFiumSharp.Native;
using PDFiumSharp.Types;

namespace PDFiumSharp
{
    /// <summary>
    /// A PDFium bitmap, BGRA with alpha or BGRx without, 4 bytes a pixel.
    /// </summary>
    public sealed class PDFiumBitmap : IDisposable
    {
        internal FpdfBitmapT NativeObject { get; private set; }

        public PDFiumBitmap(int width, int height, bool hasAlpha)
        {
            PDFiumLibrary.EnsureInitialized();
            NativeObject = fpdfview.FPDFBitmapCreate(width, height, hasAlpha ? 1 : 0);
            if (NativeObject == null)
                throw new OutOfMemoryException($"PDFium could not create a {width}x{height} bitmap.");
        }

        /// <summary>
        /// The first byte of the pixel buffer.
        /// </summary>
        public IntPtr Scan0 => fpdfview.FPDFBitmapGetBuffer(NativeObject);

        public void FillRectangle(int left, int top, int width, int height, PDFiumColor color)
        {
            fpdfview.FPDFBitmapFillRect(NativeObject, left, top, width, height, color.ARGB);
        }

        public void Dispose()
        {
            if (NativeObject == null)
                return;
            fpdfview.FPDFBitmapDestroy(NativeObject);
            NativeObject = null;
        }
    }
}
