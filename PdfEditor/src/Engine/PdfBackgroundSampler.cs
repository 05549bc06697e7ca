using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Reads the paper colour around a text block from the rendered page, so a whiteout or an edit
    /// mask matches a tinted page instead of punching a white hole in it.
    /// </summary>
    public static class PdfBackgroundSampler
    {
        /// <summary>Pixels of the ring outside the block's box that are sampled.</summary>
        private const int Ring = 3;

        /// <summary>
        /// The most frequent colour in a thin ring just outside <paramref name="pdfRect"/> (PDF
        /// points, Y down), read from the page bitmap scaled to the page size in points.
        /// </summary>
        public static SKColor SampleBackgroundFromPagePoints(BitmapSource pageBitmap, float pageWPts, float pageHPts, Rect pdfRect)
        {
            BitmapSource bmp = pageBitmap.Format == PixelFormats.Bgra32
                ? pageBitmap
                : new FormatConvertedBitmap(pageBitmap, PixelFormats.Bgra32, null, 0);
            double sx = bmp.PixelWidth / pageWPts, sy = bmp.PixelHeight / pageHPts;
            int x0 = Math.Clamp((int)(pdfRect.Left * sx) - Ring, 0, bmp.PixelWidth - 1);
            int y0 = Math.Clamp((int)(pdfRect.Top * sy) - Ring, 0, bmp.PixelHeight - 1);
            int x1 = Math.Clamp((int)Math.Ceiling(pdfRect.Right * sx) + Ring, x0 + 1, bmp.PixelWidth);
            int y1 = Math.Clamp((int)Math.Ceiling(pdfRect.Bottom * sy) + Ring, y0 + 1, bmp.PixelHeight);
            int w = x1 - x0, h = y1 - y0;
            var px = new byte[w * h * 4];
            bmp.CopyPixels(new Int32Rect(x0, y0, w, h), px, w * 4, 0);

            var counts = new Dictionary<uint, int>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (x >= Ring && x < w - Ring && y >= Ring && y < h - Ring) continue;
                    uint bgra = BitConverter.ToUInt32(px, (y * w + x) * 4);
                    counts[bgra] = counts.GetValueOrDefault(bgra) + 1;
                }
            if (counts.Count == 0) return SKColors.White;
            uint c = counts.MaxBy(kv => kv.Value).Key;
            return new SKColor((byte)(c >> 16), (byte)(c >> 8), (byte)c, 255);
        }
    }
}
