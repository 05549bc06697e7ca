using System.Windows;
using PdfEditor.Engine;

namespace PdfEditor.Dialogs;

/// <summary>
/// Shows the /Info fields MetadataService read and lets the user edit those it writes. The rest
/// (producer, dates, pages, size, version) is shown for reference only.
/// </summary>
public partial class MetadataDialog : Window
{
    /// <summary>
    /// Kept so that the read-only fields can be copied unchanged into the result.
    /// </summary>
    private readonly MetadataService.PdfMetadata _original;

    public MetadataService.PdfMetadata? UpdatedMetadata { get; private set; }

    public MetadataDialog(MetadataService.PdfMetadata metadata)
    {
        InitializeComponent();
        _original = metadata;
        TitleBox.Text = metadata.Title;
        AuthorBox.Text = metadata.Author;
        SubjectBox.Text = metadata.Subject;
        KeywordsBox.Text = metadata.Keywords;
        CreatorBox.Text = metadata.Creator;
        // Size is shown in whole KB, so 1536 bytes shows as 2 KB. "g" and N0 follow the current
        // culture. A missing date shows "-".
        InfoText.Text =
            $"Producer: {metadata.Producer}\n" +
            $"Created: {metadata.CreationDate?.ToString("g") ?? "-"}\n" +
            $"Modified: {metadata.ModificationDate?.ToString("g") ?? "-"}\n" +
            $"Pages: {metadata.PageCount}\n" +
            $"File size: {metadata.FileSizeBytes / 1024.0:N0} KB\n" +
            $"PDF version: {metadata.PdfVersion}";
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Only the five text boxes are taken from the user. ModificationDate stays the value that
        // was read; it is not set to now.
        UpdatedMetadata = new MetadataService.PdfMetadata
        {
            Title = TitleBox.Text,
            Author = AuthorBox.Text,
            Subject = SubjectBox.Text,
            Keywords = KeywordsBox.Text,
            Creator = CreatorBox.Text,
            Producer = _original.Producer,
            CreationDate = _original.CreationDate,
            ModificationDate = _original.ModificationDate,
            PageCount = _original.PageCount,
            FileSizeBytes = _original.FileSizeBytes,
            PdfVersion = _original.PdfVersion
        };
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
