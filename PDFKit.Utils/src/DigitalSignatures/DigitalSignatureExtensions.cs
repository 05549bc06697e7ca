using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Wrappers;
using Syncfusion.Pdf.Security;

namespace PDFKit.Utils.DigitalSignatures
{
    /// <summary>
    /// Includes extensions for Digital Signatures
    /// </summary>
    public static class DigitalSignatureExtensions
    {
        /// <summary>
        /// Is this a valid Signature Annotation
        /// </summary>
        /// <param name="annot"></param>
        /// <returns></returns>
        public static bool IsDigitalSignatureAnnotation(this PdfAnnotation annot)
        {
            // Holds the parent field dictionary when the widget carries no field type of its own;
            // it is set only on that path.
            PdfTypeDictionary parent;
            if (null != annot?.Dictionary)
            {
                // A merged field-widget dictionary carries FT itself and decides the answer here,
                // so the Parent entry is never read in that case.
                if (annot.Dictionary.ContainsKey("FT") && annot.Dictionary["FT"].Is<PdfTypeName>())
                {
                    var ft = annot.Dictionary["FT"].As<PdfTypeName>(true).Value;
                    return (ft == "Sig");
                }
                else if (annot.Dictionary.ContainsKey("Parent") && annot.Dictionary["Parent"].Is<PdfTypeDictionary>())
                {
                    // A widget split from its field inherits FT from the parent; only the direct
                    // parent is checked, not further ancestors.
                    parent = annot.Dictionary["Parent"].As<PdfTypeDictionary>(true);
                    if (null != parent && parent.ContainsKey("FT") && parent["FT"].Is<PdfTypeName>())
                    {
                        var ft = parent["FT"].As<PdfTypeName>(true).Value;
                        return (ft == "Sig");
                    }
                }
            }
            // Covers a null annotation, a null dictionary, a missing FT, and an FT that is not a
            // name.
            return false;
        }

        /// <summary>
        /// Is the validation always valid at time signed?
        /// </summary>
        /// <param name="result">Pdf Signature Validation Result</param>
        /// <returns>Bool</returns>
        public static bool IsValidAtSignedTime(this PdfSignatureValidationResult result)
        {
            // A null result counts as not valid rather than throwing, and the same rule holds for
            // the current-time and timestamp checks.
            if (null == result) return false;
            else return InternalDocumentExtensions.IsValidAtSignedTimeInternal(result);
        }

        /// <summary>
        /// Is the validation always valid at current time?
        /// </summary>
        /// <param name="result">Pdf Signature Validation Result</param>
        /// <returns>Bool</returns>
        public static bool IsValidAtCurrentTime(this PdfSignatureValidationResult result)
        {
            if (null == result) return false;
            else return InternalDocumentExtensions.IsValidAtCurrentTimeInternal(result);
        }
        /// <summary>
        /// Is the validation always valid at time stamp time?
        /// </summary>
        /// <param name="result">Pdf Signature Validation Result</param>
        /// <returns>Bool</returns>
        public static bool IsValidAtTimeStampTime(this PdfSignatureValidationResult result)
        {
            if (null == result) return false;
            else return InternalDocumentExtensions.IsValidAtTimeStampTimeInternal(result);
        }
    }
}
