/*
 * Defines the contract each stamp template follows: IsMatch decides whether a template handles a
 * given stamp annotation and its extended dictionary, and RegenerateAppearances rebuilds its
 * appearance. The virtual members give defaults that templates may override: empty text, no
 * preview visual, and content deserialized from the dictionary's Content.
 */
using Patagames.Pdf.Net.Annotations;
using System.Collections.Generic;
using System.Windows.Media;

namespace PDFKit.Utils.StampUtils.StampTemplates
{
    internal abstract class StampTemplateBase
    {
        protected StampTemplateBase()
        {
        }

        internal abstract bool IsMatch(PdfStampAnnotation? annotation, PDFExtStampDictionary? extDict);
        internal abstract bool RegenerateAppearances(PdfStampAnnotation? annotation, PDFExtStampDictionary? extDict);

        internal virtual string GetText(PdfStampAnnotation annotation, PDFExtStampDictionary? extDict)
        {
            return string.Empty;
        }

        internal virtual Dictionary<string, string> GetContentDictionary(PdfStampAnnotation annotation, PDFExtStampDictionary? extDict)
        {
            return ContentSerializer.Deserialize(extDict?.Content);
        }

        internal virtual Visual? CreatePreviewVisual(StampAnnotationData data)
        {
            return null;
        }
    }
}
