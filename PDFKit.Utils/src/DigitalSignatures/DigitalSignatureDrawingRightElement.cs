using System;

namespace PDFKit.Utils.DigitalSignatures
{
    /// <summary>
    /// Right side (2nd area) element of a signature drawing
    /// </summary>
    public class DigitalSignatureDrawingRightElement
    {
        /// <summary>
        /// Element Type
        /// </summary>
        public DigitalSignatureDrawingRightElementType ElementType { get; set; }
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Location
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Distinguished Name
        /// </summary>
        public string DistinguishedName { get; set; }
        /// <summary>
        /// Date
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Reason
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// Auto Update Date on Drawer?
        /// </summary>
        public bool AutoUpdateDateOnDrawing { get; set; }
        /// <summary>
        /// Date Text
        /// </summary>
        public string DateText { get { return Date.ToString("g"); } }
        /// <summary>
        /// Default Blank / Empty Element
        /// </summary>
        public DigitalSignatureDrawingRightElement() { }
    }
}
