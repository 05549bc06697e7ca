/*
 * Stamps a text or image watermark onto pages of the open PDF, and offers removal of text
 * watermarks into a separate file. AddWatermark_Click collects settings from WatermarkDialog,
 * draws on each selected page with PdfSharpCore, writes the result over _currentPdfPath through a
 * temporary file, then reloads the view and puts back the annotations captured before the reload.
 * RemoveWatermark_Click builds an in-window popup whose two buttons share one
 * WatermarkRemovalService, write to a user-chosen path, and pass the service's report to
 * ShowWatermarkResult. Errors in either flow go through DetectPdfRestriction first, so a
 * restricted document gets a warning instead of a generic error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PdfEditor.AI;
using PdfEditor.Dialogs;

namespace PdfEditor
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs the whole add-watermark flow on the UI thread: validate that a file is open, read
        /// the dialog, rewrite the PDF, reload it and report success or failure.
        /// </summary>
        private void AddWatermark_Click(object sender, RoutedEventArgs e)
        {
            // Both the null/empty path and a path whose file has since disappeared are rejected
            // here, before the dialog opens.
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new WatermarkDialog { Owner = this };
            // A cancelled or closed dialog (false or null) ends the handler without touching the
            // file.
            if (dialog.ShowDialog() != true) return;

            try
            {
                // Modify mode lets pages be drawn on and the document saved; the source file stays
                // busy until Close, which is why saving goes through a temporary file below.
                using var doc = PdfSharpCore.Pdf.IO.PdfReader.Open(_currentPdfPath, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Modify);

                // If image watermark, decode once and reuse
                PdfSharpCore.Drawing.XImage? wmImage = null;
                // An image watermark is only used when a path was chosen; otherwise wmImage stays
                // null and the loop falls back to the text branch.
                if (dialog.IsImageWatermark && !string.IsNullOrEmpty(dialog.WatermarkImagePath))
                {
                    // Re-encode through a WPF-decoded BitmapSource so the PDF image
                    // gets the pixel dimensions it needs.
                    byte[] wmPng;
                    {
                        var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                        imageSource.BeginInit();
                        imageSource.UriSource = new Uri(dialog.WatermarkImagePath, UriKind.Absolute);
                        // OnLoad decodes the whole file during EndInit, so the bitmap no longer
                        // depends on the file after this block.
                        imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        imageSource.EndInit();
                        // Freezing makes the bitmap read-only before it is converted and copied.
                        imageSource.Freeze();
                        // The Opacity slider scales each pixel's alpha, as it does the text
                        // brush's; Bgra32 keeps the colour channels apart from the alpha.
                        var bgra = new System.Windows.Media.Imaging.FormatConvertedBitmap(imageSource, System.Windows.Media.PixelFormats.Bgra32, null, 0);
                        // Bgra32 uses four bytes per pixel, so a 100-pixel-wide image has a
                        // 400-byte row.
                        int stride = bgra.PixelWidth * 4;
                        var pixels = new byte[stride * bgra.PixelHeight];
                        bgra.CopyPixels(pixels, stride, 0);
                        // Bytes come in B, G, R, A order, so starting at index 3 and stepping by 4
                        // visits only the alpha bytes; with opacity 0.5 an alpha of 255 becomes
                        // 127 after the cast.
                        for (int i = 3; i < pixels.Length; i += 4)
                            pixels[i] = (byte)(pixels[i] * dialog.WatermarkOpacity);
                        // The faded pixels keep the source DPI so the rebuilt bitmap has the same
                        // size and resolution metadata as the loaded one.
                        var faded = System.Windows.Media.Imaging.BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight,
                            imageSource.DpiX, imageSource.DpiY, System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
                        // PNG is used because it keeps the alpha channel that was just scaled.
                        var wmPngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        wmPngEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(faded));
                        using var wmMs = new System.IO.MemoryStream();
                        wmPngEncoder.Save(wmMs);
                        wmPng = wmMs.ToArray();
                    }
                    // The factory lambda hands PdfSharpCore a fresh stream over the same PNG bytes
                    // each time one is requested, and the single XImage is reused on every page.
                    wmImage = PdfSharpCore.Drawing.XImage.FromStream(() => new MemoryStream(wmPng));
                }

                int totalPages = doc.PageCount;
                // The returned set is checked against zero-based page indexes in the loop below;
                // its handling of the typed text and page count lives in WatermarkDialog.
                var pageRange = WatermarkDialog.ParsePageRange(dialog.PageRangeText, totalPages);
                // Prepend places the new drawing before the page's existing content stream so it
                // appears underneath; Append draws it on top.
                var renderMode = dialog.BehindContent
                    ? PdfSharpCore.Drawing.XGraphicsPdfPageOptions.Prepend
                    : PdfSharpCore.Drawing.XGraphicsPdfPageOptions.Append;

                for (int pageIdx = 0; pageIdx < totalPages; pageIdx++)
                {
                    // Pages outside the range are skipped before any graphics object is created,
                    // so their content is left as it was.
                    if (!pageRange.Contains(pageIdx)) continue;

                    var page = doc.Pages[pageIdx];
                    // The graphics object is disposed at the end of each iteration, including when
                    // the image branch hits continue.
                    using var gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page, renderMode);

                    // When an image was loaded it takes priority over any text; with neither, the
                    // page gets a graphics object but nothing is drawn.
                    if (wmImage != null)
                    {
                        // A zero-width image would make the scale factor below divide by zero, so
                        // such pages are skipped.
                        if (wmImage.PixelWidth <= 0) continue;
                        // The image is fitted to 30% of the page width and its height keeps the
                        // aspect ratio: on a 612pt-wide page a 400x200 px image becomes 183.6 by
                        // 91.8 points.
                        double targetW = page.Width * 0.30;
                        double targetH = wmImage.PixelHeight * (targetW / wmImage.PixelWidth);

                        // The anchor is the top-left corner of the unrotated box; for Center on a
                        // 612x792 page with a 183.6x91.8 box it is (214.2, 350.1).
                        var (x, y) = WatermarkAnchor(dialog.Position, page.Width, page.Height, targetW, targetH);

                        gfx.Save();
                        // Moving the origin to the box centre and drawing at minus half the size
                        // on each axis makes the rotation turn the image about its own centre
                        // rather than the page corner.
                        gfx.TranslateTransform(x + targetW / 2, y + targetH / 2);
                        gfx.RotateTransform(dialog.RotationDegrees);
                        gfx.DrawImage(wmImage, -targetW / 2, -targetH / 2, targetW, targetH);
                        // Restore undoes the translate and rotate so they do not carry over to
                        // anything else drawn with this graphics object.
                        gfx.Restore();
                    }
                    else if (!string.IsNullOrEmpty(dialog.WatermarkText))
                    {
                        // The font size comes from the dialog and the face is always bold Arial.
                        var font = new PdfSharpCore.Drawing.XFont("Arial", dialog.FontSize, PdfSharpCore.Drawing.XFontStyle.Bold);
                        // Opacity is turned into an alpha byte and clamped to 0..255; 0.5 gives
                        // 127.5, truncated to 127 by the int cast.
                        var brush = new PdfSharpCore.Drawing.XSolidBrush(
                            PdfSharpCore.Drawing.XColor.FromArgb(
                                (int)System.Math.Clamp(dialog.WatermarkOpacity * 255, 0, 255),
                                dialog.TextColor.R, dialog.TextColor.G, dialog.TextColor.B));

                        // The measured size feeds both the anchor calculation and the centring
                        // offsets, so position and rotation pivot follow the actual text extent.
                        var textSize = gfx.MeasureString(dialog.WatermarkText, font);
                        var (x, y) = WatermarkAnchor(dialog.Position, page.Width, page.Height, textSize.Width, textSize.Height);

                        gfx.Save();
                        // Translate to anchor point, then rotate around it
                        gfx.TranslateTransform(x + textSize.Width / 2, y + textSize.Height / 2);
                        gfx.RotateTransform(dialog.RotationDegrees);
                        // The string is drawn at the point's baseline by default, so placing it
                        // half the measured height below the pivot puts the text roughly centred
                        // on the rotation point.
                        gfx.DrawString(dialog.WatermarkText, font, brush,
                            new PdfSharpCore.Drawing.XPoint(-textSize.Width / 2, +textSize.Height / 2));
                        gfx.Restore();
                    }
                }

                // PdfReader.Open in Modify mode holds the file open — PdfSharp
                // can't Save back to the same path that's still being read.
                // Save to temp, release the source doc, then copy-overwrite.
                var watermarkTemp = Path.Combine(Path.GetTempPath(), $"watermark_{Guid.NewGuid()}.pdf");
                // The unique file name keeps separate runs from colliding in the temp folder.
                doc.Save(watermarkTemp);
                // Closing before the copy frees the source file so it can be overwritten.
                doc.Close();
                File.Copy(watermarkTemp, _currentPdfPath, overwrite: true);
                File.Delete(watermarkTemp);
                // The annotation list is copied before the reload so the same annotation objects
                // can be handed to RestoreAnnotations once the new raster is in place.
                var savedAnnots = new List<Models.Annotation>(_annotations);
                // Reloading from disk makes the view show the watermark just written.
                LoadPdfToRaster(_currentPdfPath);
                RestoreAnnotations(savedAnnots);
                DarkMessageBox.Show("Watermark added successfully.", "Watermark Complete",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // A restriction-specific message, when DetectPdfRestriction recognises one in the
                // exception text, replaces the generic failure dialog.
                var restriction = DetectPdfRestriction(ex.Message);
                if (restriction != null)
                {
                    DarkMessageBox.Show(restriction, "Eagle PDF — Document Restricted",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Any other failure shows the exception message after passing it through
                // SanitizeErrorMessage.
                DarkMessageBox.Show("Failed to add watermark: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Watermark Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Compute top-left draw point for watermark content of given (w,h) at a
        /// nine-grid position with a 36pt margin from page edges.
        /// </summary>
        private static (double x, double y) WatermarkAnchor(
            WatermarkDialog.WatermarkPosition pos,
            double pageW, double pageH, double w, double h) => pos switch
        {
            WatermarkDialog.WatermarkPosition.Top         => ((pageW - w) / 2, 36),
            WatermarkDialog.WatermarkPosition.Bottom      => ((pageW - w) / 2, pageH - h - 36),
            WatermarkDialog.WatermarkPosition.TopLeft     => (36, 36),
            WatermarkDialog.WatermarkPosition.TopRight    => (pageW - w - 36, 36),
            WatermarkDialog.WatermarkPosition.BottomLeft  => (36, pageH - h - 36),
            WatermarkDialog.WatermarkPosition.BottomRight => (pageW - w - 36, pageH - h - 36),
            _                                             => ((pageW - w) / 2, (pageH - h) / 2),
        };

        // ==================== Remove Watermark ====================

        private void RemoveWatermark_Click(object sender, RoutedEventArgs e)
        {
            // Same open-file check as adding a watermark; removal reads from _currentPdfPath.
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Show options popup
            var popup = new System.Windows.Controls.Primitives.Popup
            {
                AllowsTransparency = true,
                StaysOpen = true,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Center,
                PlacementTarget = this
            };

            // The popup content is built in code: a rounded card holding a title row with a close
            // button, a short description, a text field, two action buttons and a hint.
            var dialogCard = new System.Windows.Controls.Border
            {
                Background = (System.Windows.Media.Brush)FindResource("BackgroundElevatedBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(24, 20, 24, 20),
                Width = 380,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 20, ShadowDepth = 6, Opacity = 0.5,
                    Color = System.Windows.Media.Colors.Black
                }
            };

            var stack = new System.Windows.Controls.StackPanel();

            // Title row
            var titleRow = new System.Windows.Controls.Grid();
            // The star column takes the remaining width for the title and the auto column sizes to
            // the close button, which keeps it at the right edge.
            titleRow.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleRow.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            var titleLbl2 = new System.Windows.Controls.TextBlock
            {
                Text = "Remove Watermark",
                FontSize = 16, FontWeight = FontWeights.SemiBold,
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                VerticalAlignment = VerticalAlignment.Center
            };
            System.Windows.Controls.Grid.SetColumn(titleLbl2, 0);
            titleRow.Children.Add(titleLbl2);
            var closeBtn2 = new System.Windows.Controls.Button
            {
                Content = "✕", Width = 26, Height = 26, FontSize = 11,
                Background = System.Windows.Media.Brushes.Transparent,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
            };
            // Because the popup has StaysOpen set, it only closes through this button or one of
            // the two action handlers.
            closeBtn2.Click += (_, _) => popup.IsOpen = false;
            System.Windows.Controls.Grid.SetColumn(closeBtn2, 1);
            titleRow.Children.Add(closeBtn2);
            stack.Children.Add(titleRow);

            var subLbl = new System.Windows.Controls.TextBlock
            {
                Text = "Remove text watermarks added digitally to the PDF.",
                FontSize = 11,
                Foreground = (System.Windows.Media.Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(0, 4, 0, 16),
                TextWrapping = TextWrapping.Wrap
            };
            stack.Children.Add(subLbl);

            // Watermark text field
            var fieldLbl = new System.Windows.Controls.TextBlock
            {
                Text = "WATERMARK TEXT",
                FontSize = 10, FontWeight = FontWeights.Bold,
                Foreground = (System.Windows.Media.Brush)FindResource("AccentPurpleBrush"),
                Margin = new Thickness(0, 0, 0, 6)
            };
            stack.Children.Add(fieldLbl);

            var textInput = new System.Windows.Controls.TextBox
            {
                Height = 34, FontSize = 13,
                Background = (System.Windows.Media.Brush)FindResource("BackgroundSurfaceBrush"),
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                CaretBrush = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 6, 10, 6),
                Text = "",
                ToolTip = "Enter the exact watermark text (e.g., CONFIDENTIAL, DRAFT)"
            };
            stack.Children.Add(textInput);

            // Action buttons
            var btnPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new Thickness(0, 14, 0, 0)
            };

            var removeManualBtn = new System.Windows.Controls.Button
            {
                Content = "Remove by Text",
                Height = 34, Padding = new Thickness(16, 0, 16, 0),
                Margin = new Thickness(0, 0, 8, 0),
                Background = (System.Windows.Media.Brush)FindResource("AccentPurpleBrush"),
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 12, FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var removeAutoBtn = new System.Windows.Controls.Button
            {
                Content = "Auto-Detect",
                Height = 34, Padding = new Thickness(16, 0, 16, 0),
                Background = (System.Windows.Media.Brush)FindResource("BackgroundActiveBrush"),
                Foreground = (System.Windows.Media.Brush)FindResource("TextPrimaryBrush"),
                FontSize = 12,
                BorderBrush = (System.Windows.Media.Brush)FindResource("BorderDefaultBrush"),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            btnPanel.Children.Add(removeManualBtn);
            btnPanel.Children.Add(removeAutoBtn);
            stack.Children.Add(btnPanel);

            // Hint
            var hint = new System.Windows.Controls.TextBlock
            {
                Text = "Note: Watermarks baked into scanned page images cannot be removed.",
                FontSize = 10,
                Foreground = (System.Windows.Media.Brush)FindResource("TextTertiaryBrush"),
                Margin = new Thickness(0, 12, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                FontStyle = FontStyles.Italic
            };
            stack.Children.Add(hint);

            // One service instance is created per popup and shared by both button handlers.
            var service = new PdfEditor.AI.WatermarkRemovalService();

            // Manual remove by typed text
            removeManualBtn.Click += (_, _) =>
            {
                // Surrounding whitespace is trimmed so text that is only spaces counts as empty
                // and keeps the popup open with a warning.
                var wmText = textInput.Text.Trim();
                if (string.IsNullOrEmpty(wmText))
                {
                    DarkMessageBox.Show("Please enter the watermark text to remove.", "No Text Entered",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The popup is closed before the save dialog so the two do not overlap.
                popup.IsOpen = false;

                // Annotations are captured now so they can be restored if the user later chooses
                // to open the cleaned file.
                var savedAnnots = new List<Models.Annotation>(_annotations);
                // The suggested name is the current file's name with _no_watermark appended; the
                // original file is left in place.
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PDF files (*.pdf)|*.pdf",
                    Title = "Save PDF Without Watermark",
                    FileName = System.IO.Path.GetFileNameWithoutExtension(_currentPdfPath) + "_no_watermark.pdf"
                };
                // Cancelling the save dialog ends the action after the popup has already closed.
                if (dlg.ShowDialog() != true) return;

                // The overlay is hidden on both the success and the exception path so it is never
                // left showing.
                ShowLoadingOverlay("Removing watermark...");
                try
                {
                    // The service reads the current file and writes the result to the chosen path;
                    // the returned report drives the outcome message.
                    var report = service.RemoveByText(_currentPdfPath, dlg.FileName, wmText);
                    HideLoadingOverlay();
                    ShowWatermarkResult(report, dlg.FileName, savedAnnots);
                }
                catch (Exception ex)
                {
                    HideLoadingOverlay();
                    var restriction = DetectPdfRestriction(ex.Message);
                    if (restriction != null)
                    {
                        DarkMessageBox.Show(restriction, "Eagle PDF — Document Restricted",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        DarkMessageBox.Show("Watermark removal failed: " + SanitizeErrorMessage(ex.Message),
                            "Eagle PDF — Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            };

            // Auto-detect remove
            removeAutoBtn.Click += (_, _) =>
            {
                // Auto-detect needs no typed text, so this handler closes the popup right away and
                // then follows the same save, overlay and error steps as the manual handler.
                popup.IsOpen = false;
                var savedAnnots = new List<Models.Annotation>(_annotations);
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PDF files (*.pdf)|*.pdf",
                    Title = "Save PDF Without Watermark",
                    FileName = System.IO.Path.GetFileNameWithoutExtension(_currentPdfPath) + "_no_watermark.pdf"
                };
                if (dlg.ShowDialog() != true) return;

                ShowLoadingOverlay("Detecting and removing watermark...");
                try
                {
                    // The service decides what text to target; any text it reports comes back in
                    // report.DetectedText.
                    var report = service.AutoDetectAndRemove(_currentPdfPath, dlg.FileName);
                    HideLoadingOverlay();
                    ShowWatermarkResult(report, dlg.FileName, savedAnnots);
                }
                catch (Exception ex)
                {
                    HideLoadingOverlay();
                    var restriction = DetectPdfRestriction(ex.Message);
                    if (restriction != null)
                    {
                        DarkMessageBox.Show(restriction, "Eagle PDF — Document Restricted",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        DarkMessageBox.Show("Auto-detection failed: " + SanitizeErrorMessage(ex.Message),
                            "Eagle PDF — Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            };

            // The card is assembled and attached before IsOpen is set so the popup opens with its
            // full content.
            dialogCard.Child = stack;
            popup.Child = dialogCard;
            popup.IsOpen = true;
            // Focus goes to the text box so the watermark text can be typed straight away.
            textInput.Focus();
        }

        /// <summary>
        /// Turns a removal report into a message box whose title and icon follow the result, and
        /// offers to open the output only when something was removed.
        /// </summary>
        private void ShowWatermarkResult(PdfEditor.AI.WatermarkRemovalReport report,
                                         string outputPath,
                                         List<Models.Annotation> savedAnnots)
        {
            string title;
            MessageBoxImage icon;
            // Unlisted result values fall to the default error title and icon.
            switch (report.Result)
            {
                case PdfEditor.AI.WatermarkRemoveResult.Removed:
                    title = "Watermark Removed"; icon = MessageBoxImage.Information; break;
                case PdfEditor.AI.WatermarkRemoveResult.PartiallyRemoved:
                    title = "Partially Removed"; icon = MessageBoxImage.Warning; break;
                case PdfEditor.AI.WatermarkRemoveResult.NotFound:
                    title = "No Watermark Found"; icon = MessageBoxImage.Information; break;
                case PdfEditor.AI.WatermarkRemoveResult.Restricted:
                    title = "Eagle PDF — Document Restricted"; icon = MessageBoxImage.Warning; break;
                default:
                    title = "Eagle PDF — Error"; icon = MessageBoxImage.Error; break;
            }

            // A detected watermark text, when present, is quoted ahead of the service's message;
            // otherwise the message is shown by itself.
            var actions = report.DetectedText != null
                ? "Detected watermark: \"" + report.DetectedText + "\"\n\n" + report.Message
                : report.Message;

            // Only Removed and PartiallyRemoved mean an output file worth opening, so only they
            // show the saved path and a Yes/No prompt.
            if (report.Result == PdfEditor.AI.WatermarkRemoveResult.Removed ||
                report.Result == PdfEditor.AI.WatermarkRemoveResult.PartiallyRemoved)
            {
                actions += "\n\nSaved to:\n" + outputPath;
                var openNow = PdfEditor.Dialogs.DarkMessageBox.Show(
                    actions + "\n\nOpen the cleaned file now?",
                    title, MessageBoxButton.YesNo, icon);
                if (openNow == MessageBoxResult.Yes)
                {
                    // Opening the cleaned file replaces the current view, and the annotations
                    // captured before removal are then applied to it.
                    LoadPdfToRaster(outputPath);
                    RestoreAnnotations(savedAnnots);
                }
            }
            else
            {
                // NotFound, Restricted and error results get a single OK box with no offer to open
                // the output.
                PdfEditor.Dialogs.DarkMessageBox.Show(actions, title, MessageBoxButton.OK, icon);
            }
        }
    }
}
