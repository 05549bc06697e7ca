/*
 * Recognises stamps drawn only from an embedded image, with no extended dictionary and no default
 * text, and regenerates their normal appearance without changing the annotation rectangle.
 */
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using System.Linq;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal class StampImageTemplate : StampTemplateBase
    {
        internal override bool IsMatch(PdfStampAnnotation? annotation, PDFExtStampDictionary? extDict)
        {
            if (annotation == null)
                return false;

            if (extDict != null)
                return false;

            // Default text marks a text stamp, so an image stamp must have none.
            var text = StampDefaultTextTemplate.GetDefaultText(annotation, extDict, null);
            if (!string.IsNullOrEmpty(text))
                return false;

            return annotation.NormalAppearance.Any(c => c.ObjectType == PageObjectTypes.FPDF_PAGEOBJ_IMAGE);
        }

        internal override bool RegenerateAppearances(PdfStampAnnotation? annotation, PDFExtStampDictionary? extDict)
        {
            if (annotation == null)
                return false;

            var rect = annotation.GetRECT();
            // A width or height above one million, or NaN, is replaced by a 20-unit box at the
            // origin before the appearance is generated.
            if (rect.Width > 1000000 || rect.Height > 1000000 || float.IsNaN(rect.Width) || float.IsNaN(rect.Height))
            {
                rect = new global::Patagames.Pdf.FS_RECTF(0, 20, 20, 0);
                annotation.Rectangle = rect;
            }
            annotation.GenerateAppearance(AppearanceStreamModes.FPDFANNOT_APPEARANCEMODE_NORMAL);
            // Restores the rectangle read or substituted above once generation is done.
            annotation.Rectangle = rect;
            return true;
        }
    }
}
