/*
 * Shapes the "Arrow1" signpost stamp, a rectangle with one pointed end. The result is an outer
 * outline, an inner outline inset by 2, and the rectangle left for text. IsMatch picks this
 * template from the extension dictionary's Type and Template. TryCreateBorderGeometry reads
 * ArrowDirection and align from the data's ContentDictionary, builds a right-pointing shape and
 * mirrors it horizontally for "left".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PDFKit.Utils.StampUtils;
using System.Windows;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal sealed class StampArrow1Template : StampSquareTemplateBase
    {
        /// <summary>
        /// 路标1号：箭头从短边中心（左或右）开始，尖角向左或向右偏移
        /// </summary>
        /// <param name="annotation"></param>
        /// <param name="extDict"></param>
        /// <returns></returns>
        internal override bool IsMatch(Patagames.Pdf.Net.Annotations.PdfStampAnnotation annotation, PDFExtStampDictionary extDict)
        {
            return extDict != null && extDict.Type == "Stamp" && extDict.Template == "Arrow1";
        }

        internal override bool TryCreateBorderGeometry(StampAnnotationData data, double width, double height, out TextAlignment textAlignment, out Geometry innerBorderGeometry, out Geometry outerBorderGeometry, out Rect innerRect)
        {
            //默认 left-right
            string arrowDirection;
            // TryGetValue is called directly, so ContentDictionary must be non-null; a missing or
            // unknown direction falls back to "right".
            data.ContentDictionary.TryGetValue("ArrowDirection", out arrowDirection);
            if (arrowDirection != "left" && arrowDirection != "right")
                arrowDirection = "right";

            //文字对齐方式
            string align;
            // Only Right or Center from "align" (case-insensitive) are kept. Anything else,
            // including Left or a missing key, puts the text on the side away from the tip: Right
            // for a left arrow, Left otherwise.
            if (!(data.ContentDictionary.TryGetValue("align", out align) &&
                 Enum.TryParse(align, true, out textAlignment) &&
                 (textAlignment == TextAlignment.Right ||
                 textAlignment == TextAlignment.Center)))
            {
                if (arrowDirection == "left")
                    textAlignment = TextAlignment.Right;
                else
                    textAlignment = TextAlignment.Left;
            }

            innerBorderGeometry = null;
            outerBorderGeometry = null;
            innerRect = new Rect();

            // Example with width 200 and height 60: arrowSize = min(50, 30) = 30, retCornerW =
            // 170, pad = max(60/5 - 2, 0) = 10.
            double arrowSize = Math.Min(width / 4, height / 2);
            double retCornerW = width - arrowSize;
            double pad = Math.Max(Math.Min(width, height) / 5 - 2, 0);

            // Too small for a tip and an inset, so it returns a plain rectangle outline with no
            // inner outline and an empty text rect, still reporting success.
            if (retCornerW <= 4 || height <= 4)
            {
                innerBorderGeometry = null;
                innerRect = Rect.Empty;
                outerBorderGeometry = new RectangleGeometry(new Rect(0, 0, width, height));
                return true;
            }

            // The body runs from x 0 to retCornerW, and the tip sits at the middle of the right
            // edge.
            var outerVec = new List<Vector>
                {
                    new Vector(0,0),
                    new Vector(retCornerW,0),
                    new Vector(width,height/2),
                    new Vector(retCornerW,height),
                    new Vector(0,height)
                };

            // The negative offset shrinks the polygon by 2 to form the inner border.
            var innerVec = PolygonOffset.OffsetPolygon(outerVec, -2);
            outerBorderGeometry = PathGeometry.CreateFromGeometry(Geometry.Parse(VectorToPath(outerVec)));
            innerBorderGeometry = PathGeometry.CreateFromGeometry(Geometry.Parse(VectorToPath(innerVec)));

            // Moving the centre to the origin, flipping x and moving back mirrors the shape in
            // place, so it points left while staying within 0..width.
            if (arrowDirection == "left")
            {
                var mtx = Matrix.Identity;
                mtx.Translate(-width / 2, -height / 2);
                mtx.Scale(-1, 1);
                mtx.Translate(width / 2, height / 2);

                innerBorderGeometry.Transform = outerBorderGeometry.Transform = new MatrixTransform(mtx);
                // The text area skips the arrow part, now on the left; with the example numbers it
                // is x 42, y 12, 148 wide and 36 high.
                innerRect = new Rect(2 + arrowSize + pad, 2 + pad, width - pad * 2 - 2 - arrowSize, height - pad * 2 - 4);
            }
            else
            {
                // Same size as in the left case but starting at the left edge: x 12, y 12 with the
                // example numbers.
                innerRect = new Rect(2 + pad, 2 + pad, width - pad * 2 - 2 - arrowSize, height - pad * 2 - 4);
            }

            return true;
        }
    }
}
