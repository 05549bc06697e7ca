/*
 * Draws text-based square stamps as WPF vector drawings and turns them into the annotation's PDF
 * appearance. RegenerateAppearances reads the text, builds a StampAnnotationData, asks
 * CreatePreviewVisual for a DrawingVisual, converts it to PDF page objects and replaces the normal
 * appearance with them. CreatePreviewVisual works in a virtual space 50 units tall, takes border
 * shapes and the text area from the subclass's TryCreateBorderGeometry, picks colours through
 * CreateBrushes from the content "Style" entry, and places a main line and an optional smaller
 * bottom line inside the inner border. The remaining helpers build path strings, clip geometries
 * and format numbers invariantly.
 */
using Patagames.Pdf.Enums;
using Patagames.Pdf.FormFill;
using Patagames.Pdf.Net.Annotations;
using PDFKit.Utils.PageContents;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal abstract class StampSquareTemplateBase : StampTemplateBase
    {
        /// <summary>
        /// Subclasses return the outer and inner border shapes, the rectangle the text must fit
        /// into and the alignment, all in the 50-unit-tall virtual space; returning false leaves
        /// only the transparent bounds drawn.
        /// </summary>
        internal abstract bool TryCreateBorderGeometry(StampAnnotationData data, double width, double height, out TextAlignment textAlignment,
            out Geometry? innerBorderGeometry, out Geometry? outerBorderGeometry, out Rect innerRect);

        internal override bool RegenerateAppearances(PdfStampAnnotation annotation, PDFExtStampDictionary extDict)
        {
            if (annotation == null)
                return false;

            var text = GetText(annotation, extDict);
            // Stamps without a first content line are not handled here, and the annotation is left
            // untouched.
            if (string.IsNullOrEmpty(text))
                return false;

            var rect = annotation.GetRECT();
            annotation.Rectangle = rect;

            var data = StampAnnotationData.Create(annotation, extDict);

            var visual = CreatePreviewVisual(data);
            if (visual == null)
                return false;

            // Passes the rectangle's left-bottom corner as the origin for the converted objects.
            var objects = PdfPathObjectUtils.CreateFromVisual(visual, new Patagames.Pdf.FS_POINTF(rect.left, rect.bottom), 72, false);

            annotation.Rectangle = rect;

            // The old normal appearance is cleared and recreated empty before the new objects are
            // added, so no earlier content remains under the redrawn stamp.
            annotation.NormalAppearance?.Clear();
            annotation.CreateEmptyAppearance(AppearanceStreamModes.FPDFANNOT_APPEARANCEMODE_NORMAL);
            for (int i = 0; i < objects.Count; i++)
            {
                annotation.NormalAppearance.Add(objects[i]);
            }
            annotation.GenerateAppearance(AppearanceStreamModes.FPDFANNOT_APPEARANCEMODE_NORMAL);
            // Sets the rectangle back to the value read at the start so the annotation keeps the
            // same bounds after regeneration.
            annotation.Rectangle = rect;
            return true;
        }

        /// <summary>
        /// Returns only content text 0, or null when there is none; RegenerateAppearances uses this
        /// as its gate.
        /// </summary>
        internal override string GetText(PdfStampAnnotation annotation, PDFExtStampDictionary? extDict)
        {
            var data = StampAnnotationData.Create(annotation, extDict);

            if (StampChop1Template.TryGetContentText(data, 0, out var text, out _))
            {
                return text;
            }
            return null;
        }

        internal override Visual CreatePreviewVisual(StampAnnotationData data)
        {
            // With no content entries there is nothing to draw, so no visual is produced and
            // regeneration fails.
            if (data.ContentDictionary == null || data.ContentDictionary.Count == 0)
                return null;

            var lines = new List<string>();

            // The first drawn line is content text 0; the second joins texts 1 and 2 with a space.
            // If text 0 is missing, the joined text becomes lines[0] and is drawn as the large
            // main line, e.g. only 1 = "A" and 2 = "B" gives one line "A B".
            if (StampChop1Template.TryGetContentText(data, 0, out var text, out _))
                lines.Add(text);

            StampChop1Template.TryGetContentText(data, 1, out text, out _);
            if (StampChop1Template.TryGetContentText(data, 2, out var subText, out _) && !string.IsNullOrEmpty(subText))
            {

                if (string.IsNullOrEmpty(text))
                    text = subText;
                else
                    text += " " + subText;
            }

            if (!string.IsNullOrEmpty(text))
                lines.Add(text);

            StampChop1Template.GetFontProperties(data, out var fontFamily, out var fontSize, out var fontStyle, out var fontWeight);
            CreateBrushes(data, out _, out var fillBrush, out var borderBrush, out _, out var textBrush);

            var result = new DrawingVisual();
            using (DrawingContext dc = result.RenderOpen())
            {
                // An invisible rectangle over the full size comes first, so the drawing spans the
                // whole stamp area and not just its visible parts.
                dc.DrawRectangle(null, new Pen(Brushes.Transparent, 0), new Rect(0, 0, data.Width, data.Height));

                // scale factor
                var scaleFactor = data.Height / 50;

                // add scaling transformation
                var scale = Matrix.Identity;

                // Everything after this is drawn in units where the stamp is 50 tall; e.g. a 300 x
                // 100 stamp gives factor 2 and a virtual width of 150.
                scale.Scale(scaleFactor, scaleFactor);

                var transform = new MatrixTransform(scale);
                dc.PushTransform(transform);

                // width and height of the density-independent virtual space
                var diWidth1 = data.Width / scaleFactor;
                var diHeight1 = 50;

                if (TryCreateBorderGeometry(data, diWidth1, diHeight1, out var alignment, out var innerGeometry, out var outerGeometry, out var textArea))
                {
                    // An empty or zero-size text area, such as Rect.Empty from a tiny stamp, skips
                    // text and fill, leaving only the border.
                    if (textArea.Width > 0 && textArea.Height > 0)
                    {
                        // create the text geometries
                        Geometry? geo1 = null;
                        // geo1Bounds are also DIPs
                        var geo1Bounds = new Rect(0, 0, 0, 0);

                        Geometry? geo2 = null;
                        var geo2Bounds = new Rect(0, 0, 0, 0);

                        if (lines.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(lines[0]))
                            {
                                geo1 = StampChop1Template.GetTextGeometry(lines[0], fontFamily, fontStyle, fontWeight, alignment, int.MaxValue);
                                geo1Bounds = geo1.Bounds;
                                // An outline with zero width or height is dropped, so the later
                                // scaling never divides by a zero size.
                                if (geo1Bounds.Width == 0 || geo1Bounds.Height == 0)
                                {
                                    geo1 = null;
                                }
                            }
                        }


                        if (lines.Count > 1)
                        {
                            if (!string.IsNullOrEmpty(lines[1]))
                            {
                                geo2 = StampChop1Template.GetTextGeometry(lines[1], fontFamily, fontStyle, fontWeight, alignment, 1);
                                geo2Bounds = geo2.Bounds;
                                if (geo2Bounds.Width == 0 || geo2Bounds.Height == 0)
                                {
                                    geo2 = null;
                                }
                            }
                        }

                        // A fill brush exists only for styles 2 and 4, so other styles draw no
                        // background.
                        if (fillBrush != null && innerGeometry != null)
                        {
                            dc.DrawGeometry(fillBrush, null, innerGeometry);
                        }

                        if (geo1 != null)
                        {
                            var maxHeight = textArea.Height;
                            if (geo2 != null)
                            {
                                // The bottom line uses a fixed scale of 14 x 0.8 = 11.2 whatever
                                // the font size, sits on the text area's bottom edge and is
                                // aligned horizontally like the main line.
                                var subFontSize = 14;
                                var subScale = subFontSize * 0.8;
                                var subMatrix = Matrix.Identity;
                                subMatrix.Translate(-geo2Bounds.Left, -geo2Bounds.Top);
                                subMatrix.Scale(subScale, subScale);
                                var scaledBounds = new ScaleTransform(subScale, subScale).TransformBounds(geo2Bounds);
                                var scaledWidth = scaledBounds.Width;
                                var scaledHeight = scaledBounds.Height;
                                var _subTextPadding = textArea.Height / 5 / 2;
                                subMatrix.Translate(0, textArea.Bottom - scaledBounds.Height);

                                if (alignment == TextAlignment.Left)
                                {
                                    subMatrix.Translate(textArea.Left, 0);
                                }
                                else if (alignment == TextAlignment.Center)
                                {
                                    subMatrix.Translate(textArea.Left + ((textArea.Width - scaledBounds.Width) / 2), 0);
                                }
                                else if (alignment == TextAlignment.Right)
                                {
                                    subMatrix.Translate(textArea.Right - scaledBounds.Width, 0);
                                }

                                geo2.Transform = new MatrixTransform(subMatrix);
                                dc.DrawGeometry(textBrush, null, Clip(geo2, innerGeometry));
                                maxHeight = textArea.Height - scaledBounds.Height - _subTextPadding;
                            }

                            double fontScale = 24 * 0.8;

                            // A given font size scales the outline by size x 0.8; otherwise the
                            // line takes the largest scale that fits both the area width and the
                            // remaining height.
                            if (fontSize != null)
                            {
                                fontScale = fontSize.Value * 0.8;
                            }
                            else
                            {
                                fontScale = Math.Min(textArea.Width / geo1Bounds.Width, maxHeight / geo1Bounds.Height);
                            }
                            var width3 = geo1Bounds.Width * fontScale;
                            var height3 = geo1Bounds.Height * fontScale;

                            var matrix = Matrix.Identity;
                            matrix.Translate(-geo1Bounds.Left, -geo1Bounds.Top);
                            // scale from the left top corner
                            matrix.Scale(fontScale, fontScale);
                            // The outline is moved to the origin and scaled first, then centered
                            // vertically in the space from the area's top down through maxHeight.
                            matrix.Translate(0, textArea.Top + ((maxHeight - height3) / 2));

                            if (alignment == TextAlignment.Left)
                            {
                                matrix.Translate(textArea.Left, 0);
                            }
                            else if (alignment == TextAlignment.Center)
                            {
                                matrix.Translate(textArea.Left + ((textArea.Width - width3) / 2), 0);
                            }
                            else if (alignment == TextAlignment.Right)
                            {
                                matrix.Translate(textArea.Right - width3, 0);
                            }

                            geo1.Transform = new MatrixTransform(matrix);
                            // Text outlines are intersected with the inner border so glyphs cannot
                            // spill over the frame.
                            dc.DrawGeometry(textBrush, null, Clip(geo1, innerGeometry));
                        }
                    }


                    if (outerGeometry != null)
                    {
                        var visibleGeometry = (Geometry)outerGeometry;
                        if (innerGeometry != null)
                        {
                            // Only the ring between the outer and inner shapes gets the border
                            // brush; with the 2-unit inset the frame is 2 units wide.
                            visibleGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, outerGeometry, innerGeometry);
                        }
                        dc.DrawGeometry(borderBrush, null, visibleGeometry);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Builds a WPF path mini-language string that moves to the first point, draws lines
        /// through the rest and closes; e.g. (0,0), (10,0), (5,8) becomes "M0,0L10,0 5,8Z". Fewer
        /// than two points give an empty string.
        /// </summary>
        internal static string VectorToPath(List<Vector> vectors)
        {
            if (vectors.Count < 2)
                return string.Empty;

            //(71.4090871906829834 1312.21557617187500 m
            //244.5888519287109375 1312.21557617187500 l
            //155.4427947998046875 1422.44421386718750 l
            //h

            var sb = new StringBuilder(Invariant($"M{vectors[0].X},{vectors[0].Y}L"));

            for (int i = 1; i < vectors.Count; i++)
            {
                sb.Append(Invariant($"{vectors[i].X},{vectors[i].Y} "));
            }
            // Drops the trailing space after the last point before closing the figure.
            sb.Length--;
            sb.Append('Z');

            return sb.ToString();
        }

        /// <summary>
        /// Styles "2" and "4" are filled: the fill is the stamp colour, the frame uses it at half
        /// alpha, and text is black or white by luminance. Any other value, a missing one included,
        /// maps to 3 or else 1, with no fill and one brush shared by frame and text.
        /// </summary>
        protected static void CreateBrushes(StampAnnotationData data, out int style, out Brush? fillBrush, out Brush? borderBrush,
            out Brush? textBorderBrush, out Brush? textBrush)
        {
            data.ContentDictionary.TryGetValue("Style", out var _style);

            if (_style == "2" || _style == "4")
            {
                if (_style == "2")
                    style = 2;
                else
                    style = 4;

                Color borderColor = data.Color;
                // Color is a struct, so halving the alpha changes only this local copy, not
                // data.Color.
                borderColor.A /= 2;
                borderBrush = new SolidColorBrush(borderColor);
                fillBrush = new SolidColorBrush(data.Color);

                // Weighted luminance from 0 to 1; e.g. pure yellow (255, 255, 0) gives about 0.93
                // and black text, while pure blue gives about 0.07 and white text.
                float brightness = (data.Color.R * 0.2126f + data.Color.G * 0.7152f + data.Color.B * 0.0722f) / 255;
                textBrush = brightness >= 0.65 ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.White);
                textBorderBrush = null;
            }
            else
            {
                if (_style == "3")
                    style = 3;
                else
                    style = 1;

                fillBrush = null;
                textBorderBrush = null;
                borderBrush = textBrush = new SolidColorBrush(data.Color);
            }
        }

        protected StampSquareTemplateBase()
        {
        }

        /// <summary>
        /// A null clip leaves the geometry as it is; otherwise only the part inside the clip is
        /// kept.
        /// </summary>
        internal static Geometry? Clip(Geometry? geometry, Geometry? clip)
        {
            if (geometry == null)
                return null;
            if (clip == null)
                return geometry;
            return new CombinedGeometry(GeometryCombineMode.Intersect, geometry, clip);
        }

        /// <summary>
        /// Formats interpolated numbers with the invariant culture unless a provider is given, so
        /// path strings always use '.' as the decimal separator.
        /// </summary>
        internal static string Invariant(FormattableString formattableString, IFormatProvider? formatProvider = null)
        {
            if (formatProvider == null)
                formatProvider = CultureInfo.InvariantCulture;
            return formattableString.ToString(formatProvider);
        }
    }
}
