/*
 * Shapes the "Arrow2" signpost stamp, a band notched at one end and pointed at the other, as outer
 * and inner outlines plus a text rectangle. It follows the same steps as the Arrow1 template:
 * match on Type "Stamp" and Template "Arrow2", read ArrowDirection and align from
 * ContentDictionary, build the right-pointing shape, and mirror it for "left".
 */
using PDFKit.Utils.StampUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal sealed class StampArrow2Template : StampSquareTemplateBase
    {
        /// <summary>
        /// 路标2号：箭头从短边中心（左或右）开始，尖角向左或向右偏移
        /// </summary>
        /// <param name="annotation"></param>
        /// <param name="extDict"></param>
        /// <returns></returns>
        internal override bool IsMatch(Patagames.Pdf.Net.Annotations.PdfStampAnnotation annotation, PDFExtStampDictionary extDict)
        {
            return extDict != null && extDict.Type == "Stamp" && extDict.Template == "Arrow2";
        }

        internal override bool TryCreateBorderGeometry(StampAnnotationData data, double width, double height, out TextAlignment textAlignment, out Geometry innerBorderGeometry, out Geometry outerBorderGeometry, out Rect innerRect)
        {
            //默认 left-right
            string arrowDirection;
            data.ContentDictionary.TryGetValue("ArrowDirection", out arrowDirection);
            // A missing or unknown direction falls back to "right".
            if (arrowDirection != "left" && arrowDirection != "right")
                arrowDirection = "right";

            //文字对齐方式
            string align;
            // Only Right or Center survive; otherwise the text aligns away from the tip.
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

            // Example with width 200 and height 60: arrowSize 30, pad 10, retCornerW = 200 - 60 =
            // 140. The arrow depth is counted twice because both ends are shaped.
            double arrowSize = Math.Min(width / 4, height / 2);
            double retCornerW = width - arrowSize * 2;
            double pad = Math.Max(Math.Min(width, height) / 5 - 2, 0);

            // Too narrow or too short, so it falls back to a plain rectangle outline with no inner
            // outline and an empty text rect.
            if (retCornerW <= 4 || height <= 4)
            {
                innerBorderGeometry = null;
                innerRect = Rect.Empty;
                outerBorderGeometry = new RectangleGeometry(new Rect(0, 0, width, height));
                return true;
            }

            // Six points: the tip at the middle of the right edge, and a notch cut arrowSize into
            // the left end at mid-height.
            var outerVec = new List<Vector>
                {
                    new Vector(0,0),
                    new Vector(width-arrowSize,0),
                    new Vector(width,height/2),
                    new Vector(width-arrowSize,height),
                    new Vector(0,height),
                    new Vector(arrowSize,height/2)
                };

            var innerVec = PolygonOffset.OffsetPolygon(outerVec, -2);
            outerBorderGeometry = PathGeometry.CreateFromGeometry(Geometry.Parse(VectorToPath(outerVec)));
            innerBorderGeometry = PathGeometry.CreateFromGeometry(Geometry.Parse(VectorToPath(innerVec)));

            // After the mirror, the tip is at x 0 and the notch cuts in from the right edge.
            if (arrowDirection == "left")
            {
                var mtx = Matrix.Identity;
                mtx.Translate(-width / 2, -height / 2);
                mtx.Scale(-1, 1);
                mtx.Translate(width / 2, height / 2);

                innerBorderGeometry.Transform = outerBorderGeometry.Transform = new MatrixTransform(mtx);
            }

            // The text rect is the same for both directions because both ends use arrowSize; with
            // the example numbers it is x 42, y 12, 140 wide and 36 high.
            innerRect = new Rect(2 + pad + arrowSize, 2 + pad, width - pad * 2 - arrowSize * 2, height - pad * 2 - 4);

            return true;
        }
    }
}
