/*
 * Supplies the border shapes for stamps whose extended dictionary has Type "Stamp" and Template
 * "Square"; the base class paints them and fits the text inside. The outer rounded rectangle
 * covers the whole area, the inner one sits 2 units in from it, and the text area is inset a
 * further half border thickness on each side.
 */
using Patagames.Pdf.Net.Annotations;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal sealed class StampSquareTemplate : StampSquareTemplateBase
    {
        internal override bool IsMatch(PdfStampAnnotation? annotation, PDFExtStampDictionary? extDict)
        {
            return (extDict?.Type == "Stamp" && extDict?.Template == "Square");
        }

        internal override bool TryCreateBorderGeometry(StampAnnotationData data, double width, double height, out TextAlignment textAlignment, out Geometry? innerBorderGeometry, out Geometry? outerBorderGeometry, out Rect innerRect)
        {
            // Any "align" value is parsed but then forced to Center, so square stamps always
            // center their text.
            if (!data.ContentDictionary.TryGetValue("align", out var alignment) || !Enum.TryParse(alignment, true, out textAlignment))
            {
                textAlignment = TextAlignment.Center;
            }

            if (textAlignment != TextAlignment.Center)
            {
                textAlignment = TextAlignment.Center;
            }


            innerBorderGeometry = null;
            outerBorderGeometry = null;
            innerRect = new Rect(0, 0, 0, 0);


            // Too small for an inner border: only the outer rectangle is returned, and Rect.Empty
            // as the text area makes the caller skip text and fill.
            if (width <= 4 || height <= 4)
            {
                innerBorderGeometry = null;
                innerRect = Rect.Empty;
                outerBorderGeometry = new RectangleGeometry(new Rect(0, 0, width, height));
                return true;
            }

            CreateBrushes(data, out var normalizedStyle, out _, out _, out _, out _);

            // Corner radius is a fifth of the shorter side; e.g. width 150, height 50 gives radius
            // 10, inner radius and border thickness 8, and a text area of (6, 6, 138, 38).
            var radius = Math.Min(width, height) / 5;
            var borderRadius = Math.Max(radius - 2, 0);
            var borderThickness = borderRadius;

            // Styles 3 and 4 get square corners, but the text inset still uses the thickness
            // computed above.
            if (normalizedStyle == 3 || normalizedStyle == 4)
            {
                radius = 0;
                borderRadius = 0;
            }

            textAlignment = TextAlignment.Center;
            innerRect = new Rect(2 + borderThickness / 2, 2 + borderThickness / 2, width - borderThickness - 4, height - borderThickness - 4);
            innerBorderGeometry = new RectangleGeometry(new Rect(2, 2, width - 4, height - 4), borderRadius, borderRadius);
            outerBorderGeometry = new RectangleGeometry(new Rect(0, 0, width, height), radius, radius);
            return true;
        }
    }
}
