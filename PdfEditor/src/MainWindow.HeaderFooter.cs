/*
 * Adds three commands to the main window: stamping headers and footers on pages, digitally signing
 * the document, and editing its metadata. Each one first checks that _currentPdfPath points to an
 * existing file, then gathers options in a modal dialog, then asks for an output path before it
 * writes anything. The header/footer command builds its dialog in code and draws onto every page
 * with PdfSharpCore. It reloads the view only when the output overwrites the open file. Signing
 * uses PromptForPassword and hands its work to SignatureService. The properties command goes
 * through MetadataService and MetadataDialog, and exceptions in all three end in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor;

public partial class MainWindow
{
    /// <summary>
    /// Stamps a header and/or footer onto each page of the open PDF and saves the result to a path
    /// the user picks.
    /// </summary>
    private void HeaderFooter_Click(object sender, RoutedEventArgs e)
    {
        // The file is checked on disk as well as by path, because it may have been moved or
        // deleted after it was loaded.
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        {
            Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dlgWin = new Window
        {
            Title = "Add Headers & Footers",
            Width = 460,
            Height = 420,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = this,
            ResizeMode = ResizeMode.NoResize,
            Background = (System.Windows.Media.Brush)FindResource("BackgroundElevatedBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
        };
        // The title bar is styled on SourceInitialized because WPF creates the native window
        // handle at that point, not in the constructor.
        dlgWin.SourceInitialized += (_, _) => ApplyDarkTitleBar(dlgWin);

        var panel = new StackPanel { Margin = new Thickness(24) };

        panel.Children.Add(new TextBlock
        {
            Text = "Headers & Footers",
            FontSize = 16,
            FontWeight = FontWeights.SemiBold,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 16)
        });

        // Header
        panel.Children.Add(new TextBlock { Text = "Header Text (leave blank to skip):", Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 0, 4) });
        var headerBox = new TextBox
        {
            Height = 28,
            Background = (System.Windows.Media.Brush)FindResource("BackgroundActiveBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderStrongBrush"),
            Padding = new Thickness(6, 2, 6, 2)
        };
        panel.Children.Add(headerBox);

        // Footer
        panel.Children.Add(new TextBlock { Text = "Footer Text (leave blank to skip):", Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 12, 0, 4) });
        var footerBox = new TextBox
        {
            Height = 28,
            Background = (System.Windows.Media.Brush)FindResource("BackgroundActiveBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderStrongBrush"),
            Padding = new Thickness(6, 2, 6, 2)
        };
        panel.Children.Add(footerBox);

        // These placeholders are replaced page by page in both the header and the footer text, as
        // literal string substitutions.
        panel.Children.Add(new TextBlock
        {
            Text = "Use {page} for page number, {pages} for total pages.",
            Foreground = (System.Windows.Media.Brush)FindResource("TextTertiaryBrush"),
            FontSize = 11,
            Margin = new Thickness(0, 4, 0, 0)
        });

        // The box starts checked, so leaving both text boxes blank still produces a "Page N of M"
        // footer.
        var pageNumberCheck = new CheckBox
        {
            Content = "Include page numbers in footer (e.g. Page 1 of 5)",
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            IsChecked = true,
            Margin = new Thickness(0, 12, 0, 0)
        };
        panel.Children.Add(pageNumberCheck);

        var sizePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        sizePanel.Children.Add(new TextBlock
        {
            Text = "Font Size:",
            Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        });
        // This value stays raw text until the dialog closes; it is validated and falls back to a
        // default further down.
        var sizeBox = new TextBox
        {
            Text = "10",
            Width = 50,
            Height = 28,
            Background = (System.Windows.Media.Brush)FindResource("BackgroundActiveBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderStrongBrush"),
            Padding = new Thickness(6, 2, 6, 2)
        };
        sizePanel.Children.Add(sizeBox);
        panel.Children.Add(sizePanel);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 20, 0, 0) };
        var cancelBtn = new Button { Content = "Cancel", Width = 80, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
        // Setting DialogResult closes the modal window and becomes the return value of ShowDialog.
        cancelBtn.Click += (_, _) => { dlgWin.DialogResult = false; };
        var applyBtn = new Button
        {
            Content = "Apply",
            Width = 100,
            Height = 32,
            Background = (System.Windows.Media.Brush)FindResource("PrimaryButtonDepthBrush"),
            Foreground = System.Windows.Media.Brushes.White,
            FontWeight = FontWeights.SemiBold,
            BorderThickness = new Thickness(0)
        };
        applyBtn.Click += (_, _) => { dlgWin.DialogResult = true; };
        buttons.Children.Add(cancelBtn);
        buttons.Children.Add(applyBtn);
        panel.Children.Add(buttons);

        dlgWin.Content = panel;
        // Cancel, or closing the window from the title bar, leaves DialogResult false or null, and
        // the method stops here.
        if (dlgWin.ShowDialog() != true) return;

        // Trimming means text made only of whitespace counts as blank and skips that section.
        string headerText = headerBox.Text.Trim();
        string footerText = footerBox.Text.Trim();
        bool includePageNumbers = pageNumberCheck.IsChecked == true;

        // The method only goes on if there is at least one thing to draw, so an empty run never
        // asks where to save.
        if (string.IsNullOrEmpty(headerText) && string.IsNullOrEmpty(footerText) && !includePageNumbers)
        {
            Dialogs.DarkMessageBox.Show("Nothing to add. Please enter a header, footer, or enable page numbers.", "Nothing to Do", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        double fontSize;
        // Text that is not a number, or a size outside 4–72, falls back to 10. For example, "100"
        // and "abc" both give 10, while "12.5" is kept. Parsing uses the current culture's number
        // format.
        if (!double.TryParse(sizeBox.Text, out fontSize) || fontSize < 4 || fontSize > 72) fontSize = 10;

        var saveDlg = new SaveFileDialog
        {
            Title = "Save PDF with Headers/Footers",
            Filter = "PDF files (*.pdf)|*.pdf",
            FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_hf.pdf"
        };
        if (saveDlg.ShowDialog() != true) return;

        try
        {
            // The source is opened in Modify mode and edited in memory, then written to the chosen
            // path.
            using var doc = PdfReader.Open(_currentPdfPath, PdfDocumentOpenMode.Modify);
            // The header and footer use one font object, so both share the chosen size.
            var font = new XFont("Arial", fontSize);
            var brush = XBrushes.Black;

            // Each page is measured on its own, so documents that mix page sizes keep text placed
            // relative to each page.
            for (int pageIndex = 0; pageIndex < doc.PageCount; pageIndex++)
            {
                var page = doc.Pages[pageIndex];
                // Because this using is declared inside the loop body, the graphics context is
                // released at the end of every iteration, before the next page is opened.
                using var gfx = XGraphics.FromPdfPage(page);
                // Sizes are in points. A US Letter page is 612 × 792.
                double pageWidth = page.Width.Point;
                double pageHeight = page.Height.Point;

                // Header
                if (!string.IsNullOrEmpty(headerText))
                {
                    // For example, on page 2 of 5, "Draft {page}/{pages}" becomes "Draft 2/5". The
                    // header sits in a box starting 20pt from the top, with a 36pt margin on each
                    // side, so it is 540pt wide on a 612pt page.
                    string drawHeader = headerText.Replace("{page}", (pageIndex + 1).ToString()).Replace("{pages}", doc.PageCount.ToString());
                    gfx.DrawString(drawHeader, font, brush,
                        new XRect(36, 20, pageWidth - 72, fontSize + 4),
                        XStringFormats.TopCenter);
                }

                // Footer
                string footerLines = footerText.Replace("{page}", (pageIndex + 1).ToString()).Replace("{pages}", doc.PageCount.ToString());
                // There are three cases. With the box checked and no footer text, the footer
                // becomes "Page 3 of 10". With footer text "Confidential", it becomes
                // "Confidential  |  Page 3 of 10". With the box unchecked, only the user's text is
                // used.
                if (includePageNumbers && string.IsNullOrEmpty(footerLines))
                    footerLines = $"Page {pageIndex + 1} of {doc.PageCount}";
                else if (includePageNumbers)
                    footerLines += $"  |  Page {pageIndex + 1} of {doc.PageCount}";

                // Without page numbers or footer text there is nothing to draw, so this page gets
                // no footer.
                if (!string.IsNullOrEmpty(footerLines))
                {
                    // The box runs from pageHeight − 20 − fontSize down to 16pt above the bottom
                    // edge. With a 792pt page and size 10 that is y 762 to 776, and the text is
                    // aligned to the bottom of that box.
                    gfx.DrawString(footerLines, font, brush,
                        new XRect(36, pageHeight - 20 - fontSize, pageWidth - 72, fontSize + 4),
                        XStringFormats.BottomCenter);
                }
            }

            // The document is saved before the success message, so a failed save lands in the
            // catch block instead of reporting success.
            doc.Save(saveDlg.FileName);
            doc.Close();
            Dialogs.DarkMessageBox.Show("Headers/footers added and saved to:\n" + saveDlg.FileName,
                "Complete", MessageBoxButton.OK, MessageBoxImage.Information);

            // Windows paths ignore case, so the comparison does too. Only when the open file
            // itself was overwritten does the view need reloading.
            if (string.Equals(saveDlg.FileName, _currentPdfPath, StringComparison.OrdinalIgnoreCase))
            {
                // The annotations are copied into a new list first, so RestoreAnnotations gets the
                // list as it stood before the reload.
                var preservedAnnotations = new List<Models.Annotation>(_annotations);
                LoadPdfToRaster(_currentPdfPath);
                RestoreAnnotations(preservedAnnotations);
            }
        }
        catch (Exception ex)
        {
            // When DetectPdfRestriction recognises the error as a document restriction, its own
            // message is shown instead of the generic failure text.
            var restrictedMessage = DetectPdfRestriction(ex.Message);
            if (restrictedMessage != null)
            {
                Dialogs.DarkMessageBox.Show(restrictedMessage, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Dialogs.DarkMessageBox.Show("Failed to add headers/footers: " + SanitizeErrorMessage(ex.Message), "Eagle PDF — Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Shows a modal password prompt. It returns the typed password, which may be an empty string,
    /// or null if the user cancels or closes the window.
    /// </summary>
    private string? PromptForPassword(string title, string message)
    {
        var win = new Window
        {
            Title = title,
            Width = 400,
            Height = 200,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = this,
            ResizeMode = ResizeMode.NoResize,
            Background = (System.Windows.Media.Brush)FindResource("BackgroundElevatedBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush")
        };

        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock
        {
            Text = message,
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            Margin = new Thickness(0, 0, 0, 12)
        });

        var pwBox = new PasswordBox
        {
            Background = (System.Windows.Media.Brush)FindResource("BackgroundHoverBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderStrongBrush"),
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(0, 0, 0, 16)
        };
        panel.Children.Add(pwBox);

        // The button handlers capture this local. It stays null unless OK is clicked, so closing
        // via the title bar or Esc also returns null.
        string? result = null;
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        // IsCancel lets Esc fire this button, and IsDefault on OK lets Enter submit.
        var cancelBtn = new Button { Content = "Cancel", Width = 90, Margin = new Thickness(0, 0, 8, 0),
            Background = (System.Windows.Media.Brush)FindResource("BackgroundActiveBrush"),
            Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (System.Windows.Media.Brush)FindResource("BorderStrongBrush"),
            IsCancel = true
        };
        cancelBtn.Click += (_, _) => { result = null; win.Close(); };
        var okBtn = new Button
        {
            Content = "OK",
            Width = 90,
            Background = (System.Windows.Media.Brush)FindResource("PrimaryButtonDepthBrush"),
            Foreground = System.Windows.Media.Brushes.White,
            BorderThickness = new Thickness(0),
            IsDefault = true
        };
        okBtn.Click += (_, _) => { result = pwBox.Password; win.Close(); };
        buttons.Children.Add(cancelBtn);
        buttons.Children.Add(okBtn);
        panel.Children.Add(buttons);

        win.Content = panel;
        // Focus is set after Loaded because a control cannot take focus before it is part of a
        // shown window.
        pwBox.Loaded += (_, _) => pwBox.Focus();
        win.ShowDialog();
        return result;
    }

    /// <summary>
    /// Signs the open PDF with a certificate file the user picks and writes the signed copy to a
    /// new path.
    /// </summary>
    private void SignDocument_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        {
            Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dlg = new OpenFileDialog
        {
            Filter = "Personal Information Exchange (*.pfx;*.p12)|*.pfx;*.p12|All files (*.*)|*.*",
            Title = "Select Signing Certificate (.pfx / .p12)"
        };
        if (dlg.ShowDialog() != true) return;

        string? pwd = PromptForPassword(
            "Certificate password",
            "Enter the password for " + Path.GetFileName(dlg.FileName) + ":");
        // Null means the user cancelled. An empty password still goes ahead, since some
        // certificate files have no password.
        if (pwd == null) return;

        var saveDlg = new SaveFileDialog
        {
            Filter = "PDF files (*.pdf)|*.pdf",
            Title = "Save Signed PDF",
            FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_signed.pdf"
        };
        if (saveDlg.ShowDialog() != true) return;

        try
        {
            // The wait cursor covers the call to Sign. It is cleared both after the call and in
            // the catch block, so an exception cannot leave it stuck.
            Mouse.OverrideCursor = Cursors.Wait;
            var svc = new Engine.SignatureService();
            // The reason text is fixed. Certificate path, password and output path all come from
            // the dialogs above.
            var result = svc.Sign(
                inputPath: _currentPdfPath,
                outputPath: saveDlg.FileName,
                pfxPath: dlg.FileName,
                pfxPassword: pwd,
                reason: "Document approval");
            Mouse.OverrideCursor = null;

            // Sign reports ordinary failures through its result's Success and Error, while thrown
            // exceptions go to the catch block below.
            if (!result.Success)
            {
                Dialogs.DarkMessageBox.Show(
                    "Signing failed:\n" + result.Error,
                    "Signature Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            Dialogs.DarkMessageBox.Show(
                $"Signed by: {result.SignerName}\n" +
                $"Date: {result.SignedAt:yyyy-MM-dd HH:mm} UTC\n\n" +
                $"Output:\n{saveDlg.FileName}\n\n" +
                "Open in Adobe Reader to verify the signature. Self-signed certificates show 'identity unknown' until you add the cert to the trust store.",
                "Document Signed",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            Dialogs.DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message), "Eagle PDF — Sign Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Reads the open PDF's metadata, lets the user edit it, and writes the edited values to a
    /// chosen output file.
    /// </summary>
    private void DocumentProperties_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
        {
            Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            var svc = new Engine.MetadataService();
            // Current values are read before the dialog opens so it shows them prefilled. Read
            // errors fall into the catch block.
            var current = svc.Read(_currentPdfPath);
            var dlg = new Dialogs.MetadataDialog(current) { Owner = this };
            // A null UpdatedMetadata is treated the same as Cancel, so nothing is written.
            if (dlg.ShowDialog() != true || dlg.UpdatedMetadata == null) return;

            var saveDlg = new SaveFileDialog
            {
                Filter = "PDF files (*.pdf)|*.pdf",
                Title = "Save PDF with new properties",
                FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_props.pdf"
            };
            if (saveDlg.ShowDialog() != true) return;

            // Write takes separate input and output paths and reports failure by returning false,
            // which is handled separately from exceptions.
            bool ok = svc.Write(_currentPdfPath, saveDlg.FileName, dlg.UpdatedMetadata);
            if (!ok)
            {
                Dialogs.DarkMessageBox.Show("Failed to save metadata. The PDF may be encrypted or read-only.", "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Dialogs.DarkMessageBox.Show("Document properties saved to:\n" + saveDlg.FileName,
                "Properties Saved", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Dialogs.DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message), "Eagle PDF — Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
