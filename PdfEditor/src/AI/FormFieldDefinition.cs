namespace PdfEditor.AI
{
    /// <summary>
    /// A form field to draw on a page. The Normalized* values are fractions of the page size,
    /// measured from its top-left corner.
    /// </summary>
    public class FormFieldDefinition
    {
        public int PageIndex { get; set; }
        public FormBuilderFieldType Type { get; set; }
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
        public string? Label { get; set; }
        public string? Placeholder { get; set; }
        /// <summary>"true", "checked" or "selected" marks a checkbox or radio button as set.</summary>
        public string? DefaultValue { get; set; }
        public string? DateFormat { get; set; }
    }
}
