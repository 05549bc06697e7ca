using System.Windows;
using PdfEditor.AI;

namespace PdfEditor.Dialogs;

/// <summary>
/// Picks the editable format PdfExportService writes, and whether images go with the text.
/// </summary>
public partial class ExportFormatDialog : Window
{
    /// <summary>
    /// Docx is the value both before OK is pressed and when no other radio is checked.
    /// </summary>
    public ExportFormat SelectedFormat { get; private set; } = ExportFormat.Docx;
    public bool IncludeImages { get; private set; } = true;

    public ExportFormatDialog()
    {
        InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Docx comes last as the fallback, so a new radio must be added before it.
        SelectedFormat = HtmlRadio.IsChecked == true ? ExportFormat.Html
            : RtfRadio.IsChecked == true ? ExportFormat.Rtf
            : TextRadio.IsChecked == true ? ExportFormat.Text
            : ExportFormat.Docx;
        // An indeterminate (null) IsChecked counts as unchecked.
        IncludeImages = IncludeImagesCheck.IsChecked == true;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
