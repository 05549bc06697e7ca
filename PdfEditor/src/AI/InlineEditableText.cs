using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PdfEditor.AI
{
    /// <summary>
    /// One clickable text region of the inline editor: the span's text and style, and the
    /// controls that show and edit it. The Normalized* values are 0..1 fractions of the page.
    /// </summary>
    public class InlineEditableText
    {
        public string Id { get; set; } = "";
        public string OriginalText { get; set; } = "";
        public string CurrentText { get; set; } = "";
        public int PageIndex { get; set; }
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; } = "";
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public Color TextColor { get; set; } = Colors.Black;
        public bool IsUnderline { get; set; }
        public bool IsStrikethrough { get; set; }

        public Grid? Container { get; set; }
        public Border? HoverBorder { get; set; }
        public TextBlock? DisplayText { get; set; }
        public RichTextBox? EditBox { get; set; }
        public Canvas? SelectionCanvas { get; set; }
    }

    /// <summary>
    /// Raised when an inline text region's text is changed; carries the old and new text and the
    /// region's place and style.
    /// </summary>
    public class InlineTextChangedEventArgs : EventArgs
    {
        public string ElementId { get; set; } = "";
        public string OldText { get; set; } = "";
        public string NewText { get; set; } = "";
        public int PageIndex { get; set; }
        public double NormalizedX { get; set; }
        public double NormalizedY { get; set; }
        public double NormalizedWidth { get; set; }
        public double NormalizedHeight { get; set; }
        public string FontFamily { get; set; } = "";
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public Color TextColor { get; set; }
    }

    /// <summary>
    /// Raised when an inline text region is selected.
    /// </summary>
    public class InlineTextSelectedEventArgs : EventArgs
    {
    }
}
