// Stand-in for the WPF view of SkiaSharp (NuGet package SkiaSharp.Views.WPF, not served here):
// SkiaSharp.Views.WPF.SKElement and SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs, with the
// members the program uses. SKElement is a WPF element that, whenever WPF renders it (for
// example after InvalidateVisual), lets the PaintSurface handler draw on a Skia surface the
// size of the element in device pixels and shows the result.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SkiaSharp.Views.Desktop
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.WPF
{
    using SkiaSharp.Views.Desktop;

    public class SKElement : FrameworkElement
    {
        private WriteableBitmap? _bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var source = PresentationSource.FromVisual(this);
            var toDevice = source?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
            int width = (int)(ActualWidth * toDevice.M11);
            int height = (int)(ActualHeight * toDevice.M22);
            if (width <= 0 || height <= 0 || Visibility != Visibility.Visible)
                return;

            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96 * toDevice.M11, 96 * toDevice.M22, PixelFormats.Pbgra32, null);

            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            _bitmap.Lock();
            try
            {
                using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
                {
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                }
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                _bitmap.Unlock();
            }

            drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }
    }
}
