#if !NUXLE_ENV_MOBILE || NET461
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;


namespace PDFKit.Utils.DigitalSignatures
{
    public class DigitalSignatureDrawingHelper
    {
        const double AppIconOpacity = 0.25;

        private bool disposedValue;
        private DrawingVisual drawingVisual;

        public DigitalSignatureDrawingHelper() {
            drawingVisual = new DrawingVisual();
            FontFamily = new FontFamily("Global Sans Serif");
        }

        public System.Windows.Media.Brush Background
        {
            get; set;
        }

        public DigitalSignatureDrawingLeftElement LeftElement
        {
            get; set;
        }

        public DigitalSignatureDrawingRightElement RightElement
        {
            get; set;
        }

        public Thickness LeftElementMargin
        {
            get; set;
        }

        public Thickness RightElementMargin
        {
            get; set;
        }

        public FontFamily FontFamily
        {
            get; set;
        }

        public BitmapSource AppIcon
        {
            get; set;
        }

        public Dictionary<string, string> LocalizationStrings
        {
            get; set;
        }

        private RenderTargetBitmap renderTargetBitmap;

        public BitmapSource CreateBitmapSource(Size size, uint dpi)
        {
            if (size.IsEmpty)
                return null;

            var leftElement = LeftElement;
            var rightElement = RightElement;

            GetDrawingProperties(size, ref leftElement, ref rightElement, out var leftRect, out var rightRect);

            if (leftRect.IsEmpty && rightRect.IsEmpty)
                return null;

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                bool drawn = false;
                if (Background != null && Background.Opacity != 0)
                {
                    if (Background is SolidColorBrush solidBrush && solidBrush.Color.A != 0)
                    {
                        drawn = true;
                    }
                    else
                    {
                        drawn = true;
                    }
                }

                if (drawn)
                {
                    drawingContext.DrawRectangle(Background, null, new Rect(new Point(), size));
                }

                double appIconSize = Math.Min(size.Width * 0.8, size.Height * 0.8);
                if (appIconSize > 10)
                {
                    var rect = new Rect((size.Width - appIconSize) / 2, (size.Height - appIconSize) / 2, appIconSize, appIconSize);
                    drawingContext.PushOpacity(AppIconOpacity);
                    try
                    {
                        drawingContext.DrawImage(AppIcon, rect);
                    }
                    finally
                    {
                        drawingContext.Pop();
                    }
                }

                if (leftElement != null && !leftRect.IsEmpty)
                {
                    if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Image)
                    {
                        var image = CreateLeftImage(leftElement, leftRect, out var imageTargetRect);
                        drawingContext.DrawImage(image, imageTargetRect);
                    }
                    else if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Text)
                    {
                        var geometry = CreateLeftTextGeometry(leftElement, leftRect);
                        if (geometry != null)
                        {
                            drawingContext.DrawGeometry(System.Windows.Media.Brushes.Black, null, geometry);
                        }
                    }
                }

                if (rightElement != null && !rightRect.IsEmpty)
                {
                    var geometry = CreateRightTextGeometry(rightElement, rightRect);
                    if (geometry != null)
                    {
                        drawingContext.DrawGeometry(System.Windows.Media.Brushes.Black, null, geometry);
                    }
                }
            }

            double scale = dpi / 96.0;

            var width = (int)(size.Width * scale);
            var height = (int)(size.Height * scale);

            renderTargetBitmap = new RenderTargetBitmap(width, height, dpi, dpi, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);

            return renderTargetBitmap;
        }

        public PdfTemplate CreatePdfTemplate(Size size) {
            if (size.IsEmpty)
                return null;

            var leftElement = LeftElement;
            var rightElement = RightElement;

            GetDrawingProperties(size, ref leftElement, ref rightElement, out var leftRect, out var rightRect);

            if (leftRect.IsEmpty && rightRect.IsEmpty)
                return null;


            var template = new PdfTemplate((float)size.Width, (float)size.Height);

            double appIconSize = Math.Min(size.Width * 0.8, size.Height * 0.8);
            if (appIconSize > 10 && AppIcon != null)
            {
                var pdfBitmap = ConvertBitmapSourceToPdfBitmap(AppIcon, AppIconOpacity);
                var appIconX = (size.Width - appIconSize) / 2;
                var appIconY = (size.Height - appIconSize) / 2;
                template.Graphics.DrawImage(pdfBitmap, new RectangleF((float)appIconX, (float)appIconY, (float)appIconSize, (float)appIconSize));
            }

            if (leftElement != null && !leftRect.IsEmpty)
            {
                if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Image)
                {
                    var image = CreateLeftImage(leftElement, leftRect, out var imageTargetRect);
                    if (image != null)
                    {
                        using (var stream = new MemoryStream(leftElement.Image))
                        {
                            var pdfBitmap = new PdfBitmap(stream);
                            template.Graphics.DrawImage(pdfBitmap, (float)imageTargetRect.Left, (float)imageTargetRect.Top, (float)imageTargetRect.Width, (float)imageTargetRect.Height);
                        }
                    }
                }
                else if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Text)
                {
                    var geometry = CreateLeftTextGeometry(leftElement, leftRect);
                    if (geometry != null)
                    {
                        template.Graphics.DrawPath(PdfBrushes.Black, ConvertToPdfPath(geometry));
                    }
                }
            }

            if (rightElement != null && !rightRect.IsEmpty)
            {
                var geometry = CreateRightTextGeometry(rightElement, rightRect);
                if (geometry != null)
                {
                    template.Graphics.DrawPath(PdfBrushes.Black, ConvertToPdfPath(geometry));
                }
            }

            return template;
        }

        public void Draw(PdfGraphics graphics, Size size, PointF offset = default)
        {
            if (graphics == null || size.IsEmpty)
                return;

            var leftElement = LeftElement;
            var rightElement = RightElement;

            GetDrawingProperties(size, ref leftElement, ref rightElement, out var leftRect, out var rightRect);

            if (leftRect.IsEmpty && rightRect.IsEmpty)
                return;

            double appIconSize = Math.Min(size.Width * 0.8, size.Height * 0.8);
            if (appIconSize > 10 && AppIcon != null)
            {
                var pdfBitmap = ConvertBitmapSourceToPdfBitmap(AppIcon, AppIconOpacity);
                var appIconX = (size.Width - appIconSize) / 2;
                var appIconY = (size.Height - appIconSize) / 2;
                graphics.DrawImage(pdfBitmap, new RectangleF((float)appIconX + offset.X, (float)appIconY + offset.Y, (float)appIconSize, (float)appIconSize));
            }

            if (leftElement != null && !leftRect.IsEmpty)
            {
                if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Image)
                {
                    var image = CreateLeftImage(leftElement, leftRect, out var imageTargetRect);
                    if (image != null)
                    {
                        using (var stream = new MemoryStream(leftElement.Image))
                        {
                            var pdfBitmap = new PdfBitmap(stream);
                            graphics.DrawImage(pdfBitmap, (float)imageTargetRect.Left + offset.X, (float)imageTargetRect.Top + offset.Y, (float)imageTargetRect.Width, (float)imageTargetRect.Height);
                        }
                    }
                }
                else if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Text)
                {
                    var geometry = CreateLeftTextGeometry(leftElement, leftRect);
                    if (geometry != null)
                    {
                        graphics.DrawPath(PdfBrushes.Black, ConvertToPdfPath(geometry, offset.X, offset.Y));
                    }
                }
            }

            if (rightElement != null && !rightRect.IsEmpty)
            {
                var geometry = CreateRightTextGeometry(rightElement, rightRect);
                if (geometry != null)
                {
                    graphics.DrawPath(PdfBrushes.Black, ConvertToPdfPath(geometry, offset.X, offset.Y));
                }
            }
        }

        private void GetDrawingProperties(Size size, ref DigitalSignatureDrawingLeftElement leftElement, ref DigitalSignatureDrawingRightElement rightElement, out System.Windows.Rect leftRect, out System.Windows.Rect rightRect)
        {
            leftRect = System.Windows.Rect.Empty;
            rightRect = System.Windows.Rect.Empty;

            if (leftElement != null)
            {
                if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Text && string.IsNullOrEmpty(leftElement?.Text))
                    leftElement = null;

                else if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Image && (leftElement?.Image == null || leftElement.Image.Length == 0))
                    leftElement = null;
            }

            var rightElementType = NormalizeRightElementType(rightElement);
            if (rightElementType == DigitalSignatureDrawingRightElementType.None)
                rightElement = null;

            var width = size.Width;
            var height = size.Height;

            if (leftElement == null && rightElement == null)
                return;

            if (leftElement != null && rightElement != null)
            {
                if (width >= height)
                {
                    leftRect = new Rect(0, 0, width / 2, height);
                    rightRect = new Rect(width - width / 2, 0, width / 2, height);
                }
                else
                {
                    leftRect = new Rect(0, 0, width, height / 2);
                    rightRect = new Rect(0, height - height / 2, width, height / 2);
                }
            }
            else if (leftElement != null)
            {
                leftRect = new Rect(0, 0, width, height);
            }
            else
            {
                rightRect = new Rect(0, 0, width, height);
            }

            leftRect = AddMargin(leftRect, LeftElementMargin);
            rightRect = AddMargin(rightRect, RightElementMargin);
        }

        private Rect AddMargin(Rect rect, Thickness margin)
        {
            if (rect.IsEmpty)
                return Rect.Empty;

            var x1 = rect.Left + margin.Left;
            var y1 = rect.Top + margin.Top;
            var x2 = rect.Right - margin.Right;
            var y2 = rect.Bottom - margin.Bottom;

            if (x1 >= x2 || y1 >= y2)
                return Rect.Empty;

            return new Rect(new Point(x1, y1), new Point(x2, y2));
        }

        private Geometry CreateLeftTextGeometry(DigitalSignatureDrawingLeftElement leftElement, Rect rect)
        {
            if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Text)
            {
                var fontFamily = FontFamily ?? new FontFamily("Global Sans Serif");
                var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                var formattedText = new FormattedText(leftElement.Text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 12, System.Windows.Media.Brushes.Black, 1);
                formattedText.Trimming = TextTrimming.None;
                formattedText.TextAlignment = leftElement.TextAlignment;

                return GetFormattedTextGeometry(formattedText, rect, HorizontalAlignment.Center, VerticalAlignment.Center);
            }

            return null;
        }

        private BitmapSource CreateLeftImage(DigitalSignatureDrawingLeftElement leftElement, Rect rect, out Rect targetRect)
        {
            targetRect = default;

            if (leftElement.ElementType == DigitalSignatureDrawingLeftElementType.Image)
            {
                using (var stream = new MemoryStream(leftElement.Image))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();

                    var h = rect.Height;
                    var w = image.Width / image.Height * rect.Height;

                    if (w > rect.Width)
                    {
                        w = rect.Width;
                        h = image.Height / image.Width * rect.Width;
                    }

                    targetRect = new Rect(rect.Left + (rect.Width - w) / 2, rect.Top + (rect.Height - h) / 2, w, h);

                    return image;
                }
            }

            return null;
        }


        private Geometry CreateRightTextGeometry(DigitalSignatureDrawingRightElement rightElement, Rect rect)
        {
            var textBuilder = new StringBuilder();

            var elementType = NormalizeRightElementType(rightElement);
            bool hasLabel = elementType.HasFlag(DigitalSignatureDrawingRightElementType.Label);

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.Name))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("Name", "Digitally signed by "));
                textBuilder.AppendLine(rightElement.Name);
            }

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.DistinguishedName))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("DistinguishedName", "DN: "));
                textBuilder.AppendLine(rightElement.DistinguishedName);
            }

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.Reason))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("Reason", "Reason: "));
                textBuilder.AppendLine(rightElement.Reason);
            }

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.Location))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("Location", "Location: "));
                textBuilder.AppendLine(rightElement.Location);
            }

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.Date))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("Date", "Date: "));
                
                if (rightElement.AutoUpdateDateOnDrawing) {
                    rightElement.Date = DateTime.Now;
                }
                
                textBuilder.AppendLine(rightElement.DateText);
            }

            if (elementType.HasFlag(DigitalSignatureDrawingRightElementType.AppVersion))
            {
                if (hasLabel)
                    textBuilder.Append(GetString("AppVersion", "PDF X Version: "));
                textBuilder.AppendLine(Common.GetAppVersion());
            }

            var fontFamily = FontFamily ?? new FontFamily("Global Sans Serif");
            var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var formattedText = new FormattedText(textBuilder.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 12, System.Windows.Media.Brushes.Black, 1);
            formattedText.Trimming = TextTrimming.None;
            formattedText.TextAlignment = TextAlignment.Left;

            return GetFormattedTextGeometry(formattedText, rect, HorizontalAlignment.Left, VerticalAlignment.Center);
        }

        private string GetString(string key, string defaultValue)
        {
            if (LocalizationStrings != null && LocalizationStrings.TryGetValue(key, out var result) && !string.IsNullOrEmpty(result))
                return result;
            return defaultValue;
        }

        private static Geometry GetFormattedTextGeometry(FormattedText formattedText, Rect rect, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            if (formattedText == null)
                return null;

            formattedText.MaxTextWidth = 0;

            var width = formattedText.Width;

            double bestSize = 0;
            double h = 0, w = 0;

            double scaleT = 1;

            double s = 1;

            double oldMaxTextWidth = 0;

            if (formattedText.Width / formattedText.Height > 15)
            {

                while (s < 10)
                {

                    var width1 = formattedText.Width;

                    var height1 = formattedText.Height;

                    if (width1 / height1 < 3)
                    {
                        break;
                    }

                    scaleT = s;

                    oldMaxTextWidth = formattedText.MaxTextWidth;

                    s += 0.3;

                    formattedText.MaxTextWidth = width / s;


                }

                formattedText.MaxTextWidth = oldMaxTextWidth;

                s = scaleT;

            }

            while (s < 10)
            {
                var height1 = rect.Height;
                var width1 = formattedText.Width / formattedText.Height * rect.Height;

                if (width1 > rect.Width)
                {
                    width1 = rect.Width;
                    height1 = formattedText.Height / formattedText.Width * rect.Width;
                }

                var scale = width1 / formattedText.Width;

                if (scale < bestSize)
                {
                    formattedText.MaxTextWidth = oldMaxTextWidth;
                    break;
                }

                bestSize = scale;
                w = width1;
                h = height1;

                s += 0.5;

                oldMaxTextWidth = formattedText.MaxTextWidth;

                formattedText.MaxTextWidth = width / s;
            }

            var geometry = formattedText.BuildGeometry(new System.Windows.Point(0, 0));

            w = geometry.Bounds.Width * bestSize;
            h = geometry.Bounds.Height * bestSize;

            var transform = System.Windows.Media.Matrix.Identity;
            transform.Translate(-geometry.Bounds.Left - geometry.Bounds.Width / 2, -geometry.Bounds.Top - geometry.Bounds.Height / 2);
            transform.Scale(bestSize, bestSize);
            transform.Translate(w / 2, h / 2);

            double ox = 0, oy = 0;

            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    ox = (rect.Width - w) / 2;
                    break;
                case HorizontalAlignment.Right:
                    ox = rect.Width - w;
                    break;
            }

            switch (verticalAlignment)
            {
                case VerticalAlignment.Center:
                    oy = (rect.Height - h) / 2;
                    break;
                case VerticalAlignment.Bottom:
                    oy = (rect.Height - h);
                    break;
            }

            transform.Translate(rect.Left + ox, rect.Top + oy);

            geometry.Transform = new System.Windows.Media.MatrixTransform(transform);

            return geometry;
        }

        private static DigitalSignatureDrawingRightElementType NormalizeRightElementType(DigitalSignatureDrawingRightElement rightElement) {

            if (rightElement == null)
                return DigitalSignatureDrawingRightElementType.None;

            var elementType = rightElement.ElementType;

            if (string.IsNullOrEmpty(rightElement.Name))
                elementType &= ~DigitalSignatureDrawingRightElementType.Name;

            if (string.IsNullOrEmpty(rightElement.Location))
                elementType &= ~DigitalSignatureDrawingRightElementType.Location;

            if (string.IsNullOrEmpty(rightElement.DistinguishedName))
                elementType &= ~DigitalSignatureDrawingRightElementType.DistinguishedName;

            if (string.IsNullOrEmpty(rightElement.DateText))
                elementType &= ~DigitalSignatureDrawingRightElementType.Date;

            if (string.IsNullOrEmpty(rightElement.Reason))
                elementType &= ~DigitalSignatureDrawingRightElementType.Reason;

            return elementType;
        }

        private static PdfPath ConvertToPdfPath(Geometry geometry, double offsetX = 0, double offsetY = 0)
        {
            if (geometry == null)
                return null;

            var path = geometry as PathGeometry;

            if (path == null || path.MayHaveCurves())
            {
                path = geometry.GetFlattenedPathGeometry(0.01, ToleranceType.Absolute);
            }

            var pdfPath = new PdfPath();

            foreach (var figure in path.Figures)
            {
                pdfPath.StartFigure();

                var points = new List<System.Drawing.PointF>
                    {
                            ToPointF(figure.StartPoint, offsetX, offsetY)
                        };

                points.AddRange(figure.Segments.SelectMany(s => GetPoints(s, offsetX, offsetY)));
                pdfPath.AddPolygon(points.ToArray());

                pdfPath.CloseFigure();

            }

            return pdfPath;

        }

        internal static IEnumerable<System.Drawing.PointF> GetPoints(PathSegment _segment, double _offsetX = 0, double _offsetY = 0)
        {
            switch (_segment)
            {
                case LineSegment pathLine:
                    {
                        yield return ToPointF(pathLine.Point, _offsetX, _offsetY);
                        break;
                    }
                case PolyLineSegment polyLine:
                    {
                        foreach (var point in polyLine.Points)
                        {
                            yield return ToPointF(point, _offsetX, _offsetY);
                        }
                        break;
                    }
            }
        }

        private static System.Drawing.PointF ToPointF(System.Windows.Point point, double offsetX, double offsetY) {
            return new System.Drawing.PointF((float)(point.X + offsetX), (float)(point.Y + offsetY));
        }

        static PdfBitmap ConvertBitmapSourceToPdfBitmap(BitmapSource bitmap, double opacity)
        {
            if (opacity <= 0 || bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
                return null;

            var bmp = bitmap;

            if (opacity < 1)
            {
                var drawingVisual = new DrawingVisual();
                using (var context = drawingVisual.RenderOpen())
                {
                    context.PushOpacity(opacity);
                    context.DrawImage(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height));
                    context.Pop();
                }

                var renderTargetBitmap = new RenderTargetBitmap(
                    bitmap.PixelWidth,
                    bitmap.PixelHeight,
                    bitmap.DpiX,
                    bitmap.DpiY,
                    System.Windows.Media.PixelFormats.Pbgra32);

                renderTargetBitmap.Render(drawingVisual);

                bmp = renderTargetBitmap;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                return new PdfBitmap(stream);
            }
        }

        public static bool CanCreate(Size size, in Thickness leftMargin, in Thickness rightMargin) {
            var leftElement = DigitalSignatureDrawingLeftElement.CreateText("Test", System.Windows.TextAlignment.Center);
            var rightElement = new DigitalSignatureDrawingRightElement() {
                ElementType = DigitalSignatureDrawingRightElementType.All,
                Name = "Test"
            };
            var helper = new DigitalSignatureDrawingHelper() {
                LeftElement = leftElement,
                RightElement = rightElement,
                LeftElementMargin = leftMargin,
                RightElementMargin = rightMargin
            };

            helper.GetDrawingProperties(size, ref leftElement, ref rightElement, out var leftRect, out var rightRect);

            return !leftRect.IsEmpty || !rightRect.IsEmpty;
        }
    }
}

#endif
