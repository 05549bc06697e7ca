using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PdfEditor.Engine;

namespace PdfEditor.Dialogs;

/// <summary>
/// Shrinks the PDF at the given path with PdfOptimizerService into a file the user picks, and
/// shows the sizes before and after. The original is left as it is.
/// </summary>
public partial class OptimizeDialog : Window
{
    private readonly string _pdfPath;

    public OptimizeDialog(string pdfPath)
    {
        InitializeComponent();
        _pdfPath = pdfPath;
    }

    private void Optimize_Click(object sender, RoutedEventArgs e)
    {
        var saveDlg = new SaveFileDialog
        {
            Filter = "PDF files (*.pdf)|*.pdf",
            Title = "Save optimized PDF",
            FileName = Path.GetFileNameWithoutExtension(_pdfPath) + "_optimized.pdf"
        };
        // Cancelling the save dialog returns without running the optimizer, so the previous result
        // text stays.
        if (saveDlg.ShowDialog(this) != true) return;

        // DpiCombo's selected item must be a ComboBoxItem whose Tag is a string holding a whole
        // number of DPI.
        var options = new PdfOptimizerService.OptimizeOptions
        {
            TargetImageDpi = int.Parse((string)((ComboBoxItem)DpiCombo.SelectedItem).Tag),
            JpegQuality = (int)QualitySlider.Value,
            DownsampleImages = DownsampleCheck.IsChecked == true,
            StripThumbnails = ThumbnailsCheck.IsChecked == true,
            RecompressContentStreams = RecompressCheck.IsChecked == true
        };

        var result = new PdfOptimizerService().Optimize(_pdfPath, saveDlg.FileName, options);
        if (!result.Success)
        {
            ResultText.Text = "Optimization failed: " + result.Error;
            return;
        }

        // Sizes are shown in KB rounded to whole numbers; for example, 2,560,000 bytes shows as
        // 2,500 KB. Each warning goes on its own line after the counts.
        ResultText.Text =
            $"{result.OriginalBytes / 1024.0:N0} KB → {result.NewBytes / 1024.0:N0} KB ({result.PercentSaved:N1}% saved)\n" +
            $"Images downsampled: {result.ImagesDownsampled} of {result.ImagesInspected}; thumbnails removed: {result.ThumbnailsStripped}" +
            string.Concat(result.Warnings.Select(w => "\n" + w));
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
