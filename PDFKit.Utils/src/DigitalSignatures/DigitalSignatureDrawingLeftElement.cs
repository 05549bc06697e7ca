using System;
using System.Windows;

#if !NUXLE_ENV_MOBILE || NET461


namespace PDFKit.Utils.DigitalSignatures
{
    /// <summary>
    /// Element drawn on left side of digital signature.
    /// </summary>
    public class DigitalSignatureDrawingLeftElement
    {

        /// <summary>
        /// Type of element.
        /// </summary>
        public DigitalSignatureDrawingLeftElementType ElementType { get; private set; }

        /// <summary>
        /// Text, if the type is <see cref="DigitalSignatureDrawingLeftElementType.Text"/>
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Image, if the type is <see cref="DigitalSignatureDrawingLeftElementType.Image"/>
        /// </summary>
        public byte[] Image { get; private set; }
        public TextAlignment TextAlignment { get; private set; }

        public static DigitalSignatureDrawingLeftElement CreateText(string text, TextAlignment textAlign)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            return new DigitalSignatureDrawingLeftElement()
            {
                ElementType = DigitalSignatureDrawingLeftElementType.Text,
                Text = text,
                TextAlignment = textAlign
            };
        }

        public static DigitalSignatureDrawingLeftElement CreateImage(byte[] image)
        {
            if (image == null || image.Length == 0)
                return null;

            return new DigitalSignatureDrawingLeftElement()
            {
                ElementType = DigitalSignatureDrawingLeftElementType.Image,
                Image = image
            };
        }
    }

}
#endif
