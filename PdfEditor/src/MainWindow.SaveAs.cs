using System.Linq;

namespace PdfEditor
{
    public partial class MainWindow
    {
        private void SaveAs_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !System.IO.File.Exists(_currentPdfPath))
            {
                PdfEditor.Dialogs.DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // An open block edit is committed first, as Enter or a click elsewhere does, and the
            // bookkeeping that EditCommitted queues is run, so the edit list below holds it.
            if (_editorController.Overlay.IsEditing)
            {
                _editorController.Overlay.CommitEdit();
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
            }

            try
            {
                // Counts are taken before the dialog and reused after the save to decide what to
                // clear. A region counts as edited only if it has a TextUI and its text differs
                // from _originalText.
                var editedRegions = _editRegions
                    .Where(r => r.TextUI != null && r._originalText != r.NewText)
                    .ToList();
                int annotCount = _annotations.Count;
                int editCount  = editedRegions.Count;
                int engineEditCount = _engineEdits.Count;
                bool engineEditsFailed = false;
                bool formValuesFailed = false;

                var saveDlg = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PDF files (*.pdf)|*.pdf",
                    Title = "Save PDF As",
                    FileName = System.IO.Path.GetFileNameWithoutExtension(_currentPdfPath) + "_copy.pdf"
                };
                // Cancel returns before anything is written, and all pending edits stay tracked.
                if (saveDlg.ShowDialog() != true) return;

                // Every later write targets this copy in place, with the same input and output
                // path, so the file at _currentPdfPath is never written by this handler. If a
                // later step throws, the partly written copy stays on disk.
                System.IO.File.Copy(_currentPdfPath, saveDlg.FileName, overwrite: true);

                // AcroForm 值写入
                try
                {
                    // A failure while writing form values (an owner-protected PDF cannot be opened
                    // for modifying) is logged, and the save goes on without them and says so.
                    var formValues = CollectAcroFormValues();
                    if (formValues.Count > 0)
                        _acroFormService.WriteValues(saveDlg.FileName, saveDlg.FileName, formValues);
                }
                catch (System.Exception ex)
                {
                    PdfEditor.Services.LoggingService.LogError(
                        "Form values failed during save — none were written.", ex);
                    formValuesFailed = true;
                }

                // ── Engine-level text edits ───────────────────────────────────────
                // Build an operation per tracked edit and hand them to PdfWriter.
                if (engineEditCount > 0)
                {
                    try
                    {
                        var ops = new System.Collections.Generic.List<PdfEditor.Engine.Models.EditOperation>();
                        foreach (var (block, original, replacement) in _engineEdits)
                        {
                            // Skip tracked edits whose final text equals the original;
                            // applying them would be a no-op.
                            if (string.Equals(
                                    original?.Trim(), replacement?.Trim(),
                                    System.StringComparison.Ordinal))
                                continue;

                            // An empty or whitespace-only replacement means deletion. An unchanged
                            // pair is already skipped by the trimmed comparison above.
                            if (string.IsNullOrWhiteSpace(replacement))
                            {
                                // Delete: paint a page-background-matching rect
                                // over the original glyph area.
                                //
                                // Sample the page around the block to pick the right
                                // background so the deletion doesn't punch a white
                                // hole in a coloured area.
                                SampleBackgroundColorForBlock(block);
                                ops.Add(new PdfEditor.Engine.Models.WhiteoutOperation
                                {
                                    PageIndex = block.PageIndex,
                                    Area = block.BoundingBox,
                                    Fill = block.BackgroundColor
                                });
                            }
                            else
                            {
                                SampleBackgroundColorForBlock(block);
                                var textOp = new PdfEditor.Engine.Models.TextReplaceOperation
                                {
                                    PageIndex = block.PageIndex,
                                    Original = block,
                                    OriginalText = original ?? "",
                                    NewText = replacement
                                };
                                // Hand the user's tracked formatting choices to the
                                // operation so the edit keeps the look the user chose.
                                if (_engineEditColors.TryGetValue(block, out var trackedColor))
                                    textOp.NewColor = trackedColor;
                                if (_engineEditFontSizes.TryGetValue(block, out var trackedSize))
                                    textOp.NewFontSize = trackedSize;
                                if (_engineEditBold.TryGetValue(block, out var trackedBold))
                                    textOp.NewIsBold = trackedBold;
                                if (_engineEditItalic.TryGetValue(block, out var trackedItalic))
                                    textOp.NewIsItalic = trackedItalic;
                                ops.Add(textOp);
                            }
                        }
                        if (ops.Count > 0)
                        {
                            var writer = new PdfEditor.Engine.PdfWriter();
                            var result = writer.ApplyEdits(saveDlg.FileName, ops, saveDlg.FileName);
                            _lastEditApplyResult = result;

                            // Update each edit's marker with the tier PdfWriter
                            // reports as actually applied.
                            foreach (var op in ops.OfType<PdfEditor.Engine.Models.TextReplaceOperation>())
                            {
                                // Only replace operations have a marker tier. Whiteout operations
                                // leave markers unchanged.
                                if (op.Original is PdfEditor.Engine.Models.PdfTextBlock originalBlock)
                                    UpdateMarkerForTier(originalBlock, op.AppliedTier);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Whole-batch failure (e.g. file lock). Log it and report
                        // every edit as failed so the save message doesn't claim
                        // success while dropping all engine edits.
                        PdfEditor.Services.LoggingService.LogError(
                            "Engine edits failed wholesale during save — none were applied.", ex);
                        engineEditsFailed = true;
                        // Marks the whole batch as failed using the tracked count, which includes
                        // no-op edits skipped above. For example, 3 tracked edits produce a report
                        // of 3 failed.
                        _lastEditApplyResult = new PdfEditor.Engine.PdfWriter.ApplyEditsResult
                        {
                            FailedOperations = System.Math.Max(1, engineEditCount)
                        };
                    }
                }

                // The copy is reopened after the engine edits, so the annotations and inline edits
                // are drawn over the engine's output.
                if (annotCount > 0 || editCount > 0)
                {
                    // Open with fallback: encrypted/owner-password PDFs throw CryptographicException
                    PdfSharpCore.Pdf.PdfDocument pdfDoc;
                    try { pdfDoc = PdfSharpCore.Pdf.IO.PdfReader.Open(saveDlg.FileName, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Modify); }
                    catch
                    {
                        // Import mode copies only the pages into a fresh document. The source is
                        // disposed before Save writes back to the same path.
                        var src = PdfSharpCore.Pdf.IO.PdfReader.Open(saveDlg.FileName, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);
                        pdfDoc = new PdfSharpCore.Pdf.PdfDocument();
                        for (int fi = 0; fi < src.PageCount; fi++)
                            pdfDoc.AddPage(src.Pages[fi], PdfSharpCore.Pdf.AnnotationCopyingType.ShallowCopy);
                        src.Dispose();
                    }

                    if (annotCount > 0)
                        BurnAnnotationsIntoDocument(pdfDoc);

                    if (editCount > 0)
                        BurnInlineEditsIntoDocument(pdfDoc, editedRegions);

                    pdfDoc.Save(saveDlg.FileName);
                    pdfDoc.Close();
                }

                // ── Build rich toast message ──────────────────────────────────────
                var categories = new System.Collections.Generic.List<string>();
                // This reports tracked edits, not applied ones, so edits skipped as unchanged
                // still count here.
                if (engineEditCount > 0) categories.Add($"{engineEditCount} text edit(s)");
                if (editCount > 0) categories.Add($"{editCount} inline edit(s)");
                if (annotCount > 0) categories.Add($"{annotCount} annotation(s)");
                string summary = categories.Count > 0
                    ? string.Join(", ", categories) + " saved."
                    : "Copy saved.";

                // Always surface the apply-result, even on success, so the user
                // learns whether embedded fonts were replaced with system fonts
                // and whether any edit failed.
                string applyDetail = "";
                if (_lastEditApplyResult is { } rr && (rr.TotalEdits > 0 || rr.FailedOperations > 0))
                {
                    // Counts edits that kept the original font. For example, TotalEdits 5,
                    // CidAware 2, Literal 1 and OverlayFallbacks 2 give "3 preserved; 2
                    // substitute".
                    int source = rr.CidAwareReplacements + rr.LiteralReplacements;
                    // When there are only failures and no counted edits, the font sentence is
                    // omitted and only the failure warning follows.
                    if (rr.TotalEdits == 0) { /* nothing else to say */ }
                    else if (rr.OverlayFallbacks == 0)
                    {
                        applyDetail = $"\n\nAll {rr.TotalEdits} text edit(s) preserved the original embedded font.";
                    }
                    else if (source == 0)
                    {
                        applyDetail = $"\n\nAll {rr.TotalEdits} text edit(s) used a system-font substitute " +
                                      $"(the embedded font's character set didn't include the new text). " +
                                      $"Visual seam is possible at edited regions.";
                    }
                    else
                    {
                        applyDetail = $"\n\n{source} edit(s) preserved the original font; {rr.OverlayFallbacks} edit(s) used a system-font substitute " +
                                      $"(new characters not in the original font's subset).";
                    }

                    if (rr.FailedOperations > 0)
                    {
                        applyDetail += $"\n\n⚠ {rr.FailedOperations} edit(s) could not be applied and are " +
                                       $"missing from the saved file. Details were written to the app log" +
                                       (Services.LoggingService.GetLogFilePath() is { } p
                                           ? $":\n{p}" : ".");
                    }
                }

                if (formValuesFailed)
                    applyDetail += "\n\n⚠ The form field values could not be written and are " +
                                   "missing from the saved file.";

                PdfEditor.Dialogs.DarkMessageBox.Show(
                    $"PDF saved to:\n{saveDlg.FileName}\n\n{summary}{applyDetail}",
                    "Save Complete", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
                // Reset so a later save that runs no engine edits doesn't repeat this save's
                // report.
                _lastEditApplyResult = null;
                MarkClean();
                FileInfoText.Text = $"✓ Saved at {System.DateTime.Now:HH:mm:ss}  ◆  {System.IO.Path.GetFileName(saveDlg.FileName)}";

                // Clear the autosave sidecar — the in-memory markers are now
                // baked into the saved file, so leaving the sidecar would
                // re-paint the overlay on next open. Best-effort; continue
                // on failure.
                try { new PdfEditor.Engine.EditAutosaveService().DeleteSidecar(_currentPdfPath); }
                catch { }

                // Clear tracked engine edits ONLY after a successful save. On Cancel
                // (within the file dialog) the user's edits stay live so they can retry.
                if (engineEditCount > 0 && !engineEditsFailed)
                {
                    ClearEngineEditTracking();
                    ClearEngineEditOverlay();
                }

                if (annotCount > 0)
                {
                    _annotations.Clear();
                    AnnotationCanvas.Children.Clear();
                }
                // Inline edit mode is left only when inline edits were actually saved.
                if (editCount > 0) ExitInlineEditMode();

                // Reassigned only after the sidecar for the previous path was deleted above, which
                // is why that deletion must come first.
                _currentPdfPath = saveDlg.FileName;
                LoadPdfToRasterAsync(saveDlg.FileName);
            }
            catch (System.Exception ex)
            {
                // Encrypted / password-protected PDFs throw CryptographicException
                string engineMsg = DetectPdfRestriction(ex.Message);
                // A restricted document ends the handler here with pending edits still tracked and
                // the old path unchanged.
                if (engineMsg != null)
                {
                    PdfEditor.Dialogs.DarkMessageBox.Show(
                        engineMsg,
                        "Eagle PDF — Document Restricted", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    return;
                }
                var cleanSaveError = SanitizeErrorMessage(ex.Message);
                PdfEditor.Dialogs.DarkMessageBox.Show("Save failed: " + cleanSaveError,
                    "Eagle PDF — Save Error", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        private void BurnInlineEditsIntoDocument(PdfSharpCore.Pdf.PdfDocument doc,
            System.Collections.Generic.List<EditRegion> editedRegions)
        {
            foreach (var region in editedRegions)
            {
                int pageIdx = region.PageIndex;
                // A region whose page index is out of range for the saved copy is skipped without
                // notice.
                if (pageIdx < 0 || pageIdx >= doc.PageCount) continue;

                var pdfPage = doc.Pages[pageIdx];
                // Append draws on top of the page's existing content rather than replacing it.
                using var gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(
                    pdfPage, PdfSharpCore.Drawing.XGraphicsPdfPageOptions.Append);

                double pageW = pdfPage.Width.Point;
                double pageH = pdfPage.Height.Point;

                // Convert normalized rect [0..1] → PDF points
                double rx = region.NormalizedRect.X * pageW;
                // The normalized Y is scaled from the top edge, matching XGraphics' top-left
                // origin. For example, Y 0.1 on a 792pt page gives 79.2pt.
                double ry = region.NormalizedRect.Y * pageH;
                double rw = region.NormalizedRect.Width * pageW;
                double rh = region.NormalizedRect.Height * pageH;

                // Paint opaque white over the original text area — wider than the original text region
                // to ensure no ghost characters remain (original might be wider than replacement).
                gfx.DrawRectangle(PdfSharpCore.Drawing.XBrushes.White, rx - 2, ry - 2, rw + 4, rh + 4);

                // Map WPF font name to a safe PDFsharpCore font and bold style.
                string pdfFontName = MapPdfFontToSystem(region.FontFamily);
                // Bold and italic combine into a single XFontStyle. When neither is set, the style
                // stays Regular.
                var fontStyle = PdfSharpCore.Drawing.XFontStyle.Regular;
                if (region.IsBold && region.IsItalic) fontStyle = PdfSharpCore.Drawing.XFontStyle.BoldItalic;
                else if (region.IsBold) fontStyle = PdfSharpCore.Drawing.XFontStyle.Bold;
                else if (region.IsItalic) fontStyle = PdfSharpCore.Drawing.XFontStyle.Italic;

                PdfSharpCore.Drawing.XFont drawFont;
                // If the mapped font name can't be constructed, Arial is used at the same size and
                // style.
                try { drawFont = new PdfSharpCore.Drawing.XFont(pdfFontName, region.FontSize, fontStyle); }
                catch { drawFont = new PdfSharpCore.Drawing.XFont("Arial", region.FontSize, fontStyle); }

                // Draw the replacement text at the original location.
                var textRect = new PdfSharpCore.Drawing.XRect(rx, ry, rw + 30, rh + 6);
                var fmt = new PdfSharpCore.Drawing.XStringFormat
                {
                    Alignment = PdfSharpCore.Drawing.XStringAlignment.Near,
                    LineAlignment = PdfSharpCore.Drawing.XLineAlignment.Near
                };
                // Replacement text is always drawn in black, whatever its original colour.
                gfx.DrawString(region.NewText, drawFont, PdfSharpCore.Drawing.XBrushes.Black, textRect, fmt);
            }
        }
    }
}
