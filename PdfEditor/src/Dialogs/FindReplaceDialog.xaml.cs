using System.IO;
using System.Windows;
using PdfEditor.Engine;

namespace PdfEditor.Dialogs;

/// <summary>
/// Finds and replaces text in the PDF at the given path with PdfFindReplaceService. Replace All
/// writes over that file; the caller reloads it once the dialog closes.
/// </summary>
public partial class FindReplaceDialog : Window
{
    private readonly string _pdfPath;
    private readonly PdfFindReplaceService _service = new();

    public FindReplaceDialog(string pdfPath)
    {
        InitializeComponent();
        _pdfPath = pdfPath;
    }

    private PdfFindReplaceService.Options CurrentOptions() => new()
    {
        MatchCase = MatchCaseCheck.IsChecked == true,
        WholeWord = WholeWordCheck.IsChecked == true
    };

    private void Find_Click(object sender, RoutedEventArgs e)
    {
        var res = _service.FindAll(_pdfPath, FindBox.Text, CurrentOptions());
        if (!res.Success)
            StatusText.Text = "Find failed: " + res.Error;
        else if (res.Matches.Count == 0)
            StatusText.Text = $"\"{FindBox.Text}\" was not found.";
        else
            StatusText.Text = $"Found {res.Matches.Count} match(es) on {res.PagesWithMatches} of {res.PageCount} page(s).";
    }

    private void ReplaceAll_Click(object sender, RoutedEventArgs e)
    {
        // The service writes to a temp file; the original is overwritten only when something was
        // replaced, so a failed or empty run leaves it untouched.
        string temp = Path.Combine(Path.GetTempPath(), $"eagle_replace_{Guid.NewGuid():N}.pdf");
        try
        {
            var res = _service.ReplaceAll(_pdfPath, temp, FindBox.Text, ReplaceBox.Text, CurrentOptions());
            if (!res.Success)
                StatusText.Text = "Replace failed: " + res.Error;
            else if (res.OccurrencesReplaced == 0)
                StatusText.Text = $"\"{FindBox.Text}\" was not found in the page text.";
            else
            {
                File.Copy(temp, _pdfPath, overwrite: true);
                StatusText.Text = $"Replaced {res.OccurrencesReplaced} occurrence(s) on {res.PagesReplaced} of {res.PagesAttempted} page(s).";
            }
        }
        finally
        {
            try { if (File.Exists(temp)) File.Delete(temp); } catch { }
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
