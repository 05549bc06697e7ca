/*
 * Handles the main window's export and document-tool menu actions, and keeps a small
 * least-recently-used bitmap cache. The cache keeps three structures in step: _bitmapCache maps an
 * int-pair key to its bitmap, _lruOrder lists keys from oldest to newest use, and _lruNodes maps
 * each key to its list node so a key can be moved without searching the list. Each menu handler
 * first checks that _currentPdfPath names an existing file, then asks for an output path or opens
 * a tool dialog, runs the work under a wait cursor, and reports success, warnings or a sanitized
 * error in a DarkMessageBox. The Word export burns annotations into a temporary copy before
 * converting, and falls back to text extraction when the interop conversion reports failure. Two
 * static helpers read a string field from JSON text and union two rectangles.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;
using WpfRect = System.Windows.Rect;
using WpfCursor = System.Windows.Input.Cursor;
using WpfCursors = System.Windows.Input.Cursors;
using WpfMouse = System.Windows.Input.Mouse;
using WpfPoint = System.Windows.Point;
using WpfColor = System.Windows.Media.Color;
using WpfSize = System.Windows.Size;
using WpfPath = System.Windows.Shapes.Path;
using WpfTextBox = System.Windows.Controls.TextBox;
using WpfShape = System.Windows.Shapes.Shape;
using WpfRectangle = System.Windows.Shapes.Rectangle;
using WpfClipboard = System.Windows.Clipboard;
using WpfMessageBox = PdfEditor.Dialogs.DarkMessageBox;
using WpfFontWeights = System.Windows.FontWeights;
using WpfMouseEventArgs = System.Windows.Input.MouseEventArgs;
using WpfMouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using WpfMouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WpfDragDropEffects = System.Windows.DragDropEffects;
using WpfDataObject = System.Windows.IDataObject;
using WpfDragEventArgs = System.Windows.DragEventArgs;
using WpfTextDecorations = System.Windows.TextDecorations;
using WpfFontStyles = System.Windows.FontStyles;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfOrientation = System.Windows.Controls.Orientation;
using WpfDataFormats = System.Windows.DataFormats;
using WpfFontStretches = System.Windows.FontStretches;
using WpfApplication = System.Windows.Application;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading.Tasks;
using PdfEditor.AI;
using Microsoft.Win32;
using PdfEditor.Models;
using PdfEditor.Dialogs;
using PdfEditor.Engine;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.AcroForms;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using SkiaSharp;
namespace PdfEditor
{
    public partial class MainWindow : Window
	{
        // ======================== BITMAP CACHE (LRU) ========================

        private void AddToCache((int, int) key, BitmapSource bmp)
        {
            // If the key is already cached, its old node is removed first so each key appears in
            // the order list exactly once; otherwise eviction could later drop a key that was just
            // refreshed.
            if (_lruNodes.TryGetValue(key, out var existingNode))
            {
                _lruOrder.Remove(existingNode);
                _lruNodes.Remove(key);
            }
            // The indexer replaces any earlier bitmap for the key, where Add would throw on a
            // duplicate.
            _bitmapCache[key] = bmp;
            // AddLast marks this key as the newest, so the front of the list is always the least
            // recently used entry.
            var node = _lruOrder.AddLast(key);
            _lruNodes[key] = node;

            // Evict the least recently used entries once the cache is over capacity.
            while (_lruOrder.Count > MAX_CACHE_ENTRIES && _lruOrder.First != null)
            {
                // All three structures drop the evicted key together, so _bitmapCache never keeps
                // a bitmap that the order list no longer tracks. For example, with a cap of 3 and
                // keys A, B and C cached, adding D removes A.
                var oldestKey = _lruOrder.First.Value;
                _lruOrder.RemoveFirst();
                _lruNodes.Remove(oldestKey);
                _bitmapCache.Remove(oldestKey);
            }
        }

        /// <summary>
        /// A key that is not cached is ignored, so touching never adds an entry. The node map is
        /// updated because Remove detaches the old node and AddLast creates a new one.
        /// </summary>
        private void TouchLru((int, int) key)
        {
            if (_lruNodes.TryGetValue(key, out var existingNode))
            {
                _lruOrder.Remove(existingNode);
                var node = _lruOrder.AddLast(key);
                _lruNodes[key] = node;
            }
        }

        /// <summary>
        /// A hit counts as a use and moves the key to the newest end, so bitmaps that are viewed
        /// often survive eviction. A miss returns null and leaves the order unchanged.
        /// </summary>
        private BitmapSource? GetFromCache((int, int) key)
        {
            if (_bitmapCache.TryGetValue(key, out var bmp))
            {
                TouchLru(key);
                return bmp;
            }
            return null;
        }

        /// <summary>
        /// All three structures are cleared together; clearing only the bitmaps would leave stale
        /// keys in the order list for eviction to remove later.
        /// </summary>
        private void ClearBitmapCache()
        {
            _bitmapCache.Clear();
            _lruOrder.Clear();
            _lruNodes.Clear();
        }

        // ======================== PDF/A EXPORT HANDLERS ========================
        
        private void ExportAsPdfA_Click(object? sender, RoutedEventArgs e)
		{
			// The exporter is given only the path, so the file must still exist on disk, not just
			// have been opened earlier.
			if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
			{
				DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// The suggested name keeps the source's base name and adds a suffix, so report.pdf is
			// offered as report_PDFA.pdf.
			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = "PDF/A files (*.pdf)|*.pdf",
				Title = "Export as PDF/A-1b",
				FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_PDFA.pdf"
			};

			// ShowDialog returns a nullable bool, and anything but true, including a closed
			// dialog, ends the handler before any file is written.
			if (dlg.ShowDialog() != true) return;

			try
			{
				// The export runs synchronously on the UI thread, so the application-wide wait
				// cursor is the only feedback until it returns. It is reset after the call and
				// again in the catch, so an exception never leaves it stuck.
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				var exporter = new PdfEditor.Engine.PdfAExporter();
				var result = exporter.ExportAsPdfA1b(_currentPdfPath, dlg.FileName);
				Mouse.OverrideCursor = null;

				// Failures reported by the exporter arrive as Success false with an Error text
				// that is shown as is; only thrown exceptions pass through SanitizeErrorMessage.
				if (!result.Success)
				{
					DarkMessageBox.Show("PDF/A export failed:\n" + result.Error,
						"Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				string msg = "PDF/A-1b exported to:\n" + dlg.FileName + "\n\n";
				// Warnings become an indented list, so warnings "a" and "b" produce "Notes during
				// conversion:" followed by "  - a" and "  - b" on separate lines.
				if (result.Warnings.Count > 0)
					msg += "Notes during conversion:\n  - " + string.Join("\n  - ", result.Warnings) + "\n\n";
				msg += "For legal/regulatory use, validate via VeraPDF (open-source) before submission.";

				DarkMessageBox.Show(msg, "PDF/A-1b Export Complete",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
					"Eagle PDF — PDF/A Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Follows the same check, prompt, export and report sequence as the PDF/A-1b handler,
		/// differing only in the exporter method, the _PDFA3u suffix and an extra note about
		/// embedded files.
		/// </summary>
		private void ExportAsPdfA3u_Click(object? sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
			{
				DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = "PDF/A files (*.pdf)|*.pdf",
				Title = "Export as PDF/A-3u",
				FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_PDFA3u.pdf"
			};

			if (dlg.ShowDialog() != true) return;

			try
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				var exporter = new PdfEditor.Engine.PdfAExporter();
				var result = exporter.ExportAsPdfA3u(_currentPdfPath, dlg.FileName);
				Mouse.OverrideCursor = null;

				if (!result.Success)
				{
					DarkMessageBox.Show("PDF/A-3u export failed:\n" + result.Error,
						"Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				string msg = "PDF/A-3u exported to:\n" + dlg.FileName + "\n\n";
				if (result.Warnings.Count > 0)
					msg += "Notes during conversion:\n  - " + string.Join("\n  - ", result.Warnings) + "\n\n";
				// The note is added whether or not the warnings list is empty, and it tells the
				// user that companion files must be attached before exporting.
				msg += "PDF/A-3 allows embedded files (e.g. ZUGFeRD invoice XML). If you need to attach a companion file, do so before export and the /AF entry is preserved.\n\n" +
				       "For legal/regulatory use, validate via VeraPDF (open-source) before submission.";

				DarkMessageBox.Show(msg, "PDF/A-3u Export Complete",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
					"Eagle PDF — PDF/A-3u Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Same sequence again, using ExportAsPdfA2u and the _PDFA2u suffix.
		/// </summary>
		private void ExportAsPdfA2u_Click(object? sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
			{
				DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = "PDF/A files (*.pdf)|*.pdf",
				Title = "Export as PDF/A-2u",
				FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_PDFA2u.pdf"
			};

			if (dlg.ShowDialog() != true) return;

			try
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				var exporter = new PdfEditor.Engine.PdfAExporter();
				var result = exporter.ExportAsPdfA2u(_currentPdfPath, dlg.FileName);
				Mouse.OverrideCursor = null;

				if (!result.Success)
				{
					DarkMessageBox.Show("PDF/A-2u export failed:\n" + result.Error,
						"Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				string msg = "PDF/A-2u exported to:\n" + dlg.FileName + "\n\n";
				if (result.Warnings.Count > 0)
					msg += "Notes during conversion:\n  - " + string.Join("\n  - ", result.Warnings) + "\n\n";
				msg += "For legal/regulatory use, validate via VeraPDF (open-source) before submission.";

				DarkMessageBox.Show(msg, "PDF/A-2u Export Complete",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
					"Eagle PDF — PDF/A-2u Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		// ======================== PDF/UA EXPORT HANDLERS ========================

		/// <summary>Handle the "Export as PDF/UA-1..." menu action.</summary>
		private void ExportAsPdfUa_Click(object? sender, RoutedEventArgs e)
		{
			// Uses PdfUaExporter instead of PdfAExporter, with the same path check, prompt, wait
			// cursor and result reporting.
			if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
			{
				DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = "PDF/UA files (*.pdf)|*.pdf",
				Title = "Export as PDF/UA-1",
				FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_PDFUA.pdf"
			};

			if (dlg.ShowDialog() != true) return;

			try
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				var exporter = new PdfEditor.Engine.PdfUaExporter();
				// No language is passed, so the exporter keeps the source's /Lang and falls back to "en".
				var result = exporter.ExportAsPdfUa1(_currentPdfPath, dlg.FileName);
				Mouse.OverrideCursor = null;

				if (!result.Success)
				{
					DarkMessageBox.Show("PDF/UA export failed:\n" + result.Error,
						"Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				string msg = "PDF/UA-1 exported to:\n" + dlg.FileName + "\n\n";
				if (result.Warnings.Count > 0)
					msg += "Notes during conversion:\n  - " + string.Join("\n  - ", result.Warnings) + "\n\n";
				msg += "For legal/regulatory use, validate via VeraPDF (open-source) before distribution.";

				DarkMessageBox.Show(msg, "PDF/UA-1 Export Complete",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
					"Eagle PDF — PDF/UA Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

        // ====================================================================
        // FIND/REPLACE, FORM FIELDS, OPTIMIZE
        // ====================================================================

        private void FindReplace_Click(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The dialog receives only the file path, and its return value is ignored, so the
                // viewer below is reloaded whether the user applied changes or cancelled.
                var dlg = new FindReplaceDialog(_currentPdfPath) { Owner = this };
                dlg.ShowDialog();

                // Reload the current doc so the viewer shows the updated text.
                try
                {
                    // The annotation list is copied before reloading so RestoreAnnotations can put
                    // it back afterwards. A failed reload is swallowed so an edit that succeeded
                    // is not reported as an error.
                    var captured = new List<Annotation>(_annotations);
                    LoadPdfToRaster(_currentPdfPath);
                    RestoreAnnotations(captured);
                }
                catch { /* viewer reload best-effort */ }
            }
            catch (Exception ex)
            {
                DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Find/Replace Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddFormField_Click(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // When _pdf is null the dialog is told the document has one page; the current page
            // index lets it preselect where the field goes.
            var dlg = new FormFieldDialog(_pdf?.PageCount ?? 1, _currentPageIndex) { Owner = this };
            // A cancelled dialog and a missing Result both end the handler before the temp path is
            // created or any file is opened.
            if (dlg.ShowDialog() != true || dlg.Result == null) return;
            var req = dlg.Result;
            // Write output to a temp file first so a crash mid-write can't corrupt the original.
            var tempSave = Path.Combine(Path.GetTempPath(), $"eagle_form_{Guid.NewGuid():N}.pdf");

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Modify mode is needed so the document can be saved. The using block disposes the
                // document before the original file is overwritten below.
                using (var doc = PdfSharpCore.Pdf.IO.PdfReader.Open(_currentPdfPath, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Modify))
                {
                    // The index is checked against the document on disk, not only against the
                    // count the dialog was given. The message adds 1 to show the page number the
                    // user sees.
                    if (req.PageIndex < 0 || req.PageIndex >= doc.PageCount)
                        throw new InvalidOperationException($"Page index {req.PageIndex + 1} is out of range for this document.");

                    var pdfPage = doc.Pages[req.PageIndex];
                    double pageWidthPts  = pdfPage.Width.Point;
                    double pageHeightPts = pdfPage.Height.Point;

                    // The dialog gives position and size as percentages of the page. On a 612 by
                    // 792 point page, XPercent 10 gives fx 61.2, and HPercent 5 gives fh 39.6.
                    double fx = (req.XPercent / 100.0) * pageWidthPts;
                    double fy = (req.YPercent / 100.0) * pageHeightPts;
                    double fw = (req.WPercent / 100.0) * pageWidthPts;
                    double fh = (req.HPercent / 100.0) * pageHeightPts;
                    // PDF coordinate system: y=0 at the bottom, so we invert the top-left y from viewer space.
                    double pdfY = pageHeightPts - fy - fh;

                    // Continuing that example, YPercent 20 gives fy 158.4, so pdfY = 792 − 158.4 −
                    // 39.6 = 594, which is the field's lower edge measured from the bottom of the
                    // page.
                    var fieldDef = new FormDesignerService.FieldDefinition
                    {
                        PageIndex    = req.PageIndex,
                        X            = fx,
                        Y            = pdfY,
                        Width        = fw,
                        Height       = fh,
                        Kind         = req.Kind,
                        Name         = req.Name,
                        DefaultValue = req.DefaultValue,
                        IsRequired   = req.IsRequired,
                        IsReadOnly   = req.IsReadOnly,
                        Format       = req.Format,
                        MaxLength    = req.MaxLength
                    };
                    // Options is filled with AddRange after the initializer, which relies on
                    // FieldDefinition providing a non-null list.
                    fieldDef.Options.AddRange(req.Options);

                    var designer  = new FormDesignerService();
                    // A false return is turned into an exception so it takes the same catch path,
                    // with the cursor reset and an error box, and the original file is not
                    // replaced.
                    bool success = designer.WriteField(doc, fieldDef);
                    if (!success)
                        throw new InvalidOperationException("FormDesignerService.WriteField returned false.");

                    // Only the temp copy is written here; the original is replaced after the
                    // document has been disposed.
                    doc.Save(tempSave);
                }

                // Commit atomically: replace the original with the temp once both reads & writes are done.
                File.Copy(tempSave, _currentPdfPath!, overwrite: true);

                // The cursor is reset before the message box so the user sees a normal pointer
                // while reading it.
                System.Windows.Input.Mouse.OverrideCursor = null;
                DarkMessageBox.Show(
                    $"Added {req.Kind} field \"{req.Name}\" to page {req.PageIndex + 1}.\n\nReopen the PDF in any viewer to fill it in.",
                    "Form Field Added", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Add Field Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The finally block removes the temp file whether the save succeeded or failed.
                // Errors while deleting are ignored so that cleanup cannot override the outcome
                // already shown.
                try { if (File.Exists(tempSave)) File.Delete(tempSave); } catch { }
            }
        }

        /// <summary>
        /// Only the path guard and exception reporting happen here; the dialog does the work
        /// itself, and the viewer is not reloaded afterwards.
        /// </summary>
        private void OptimizePdf_Click(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var dlg = new OptimizeDialog(_currentPdfPath) { Owner = this };
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                DarkMessageBox.Show("Error: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Optimize Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ====================================================================
        // EDITABLE DOCUMENT EXPORT
        // ====================================================================

        // ------------------------------------------------------------------------
        /// <summary>Export PDF as an editable Word/RTF/TXT document with format preservation.</summary>
        private async void ExportAsEditable_Click(object? sender, RoutedEventArgs e)
        {
            // As an async void event handler it catches every exception itself, because nothing
            // awaits it to receive them.
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Please open a PDF file first.", "Export as Editable",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Show format selection dialog
            var formatDialog = new ExportFormatDialog();
            formatDialog.Owner = this;
            if (formatDialog.ShowDialog() != true) return;

            // The format and image choice are read after the dialog closes with true, so they
            // reflect the user's final selection.
            var format = formatDialog.SelectedFormat;
            bool includeImages = formatDialog.IncludeImages;

            // The filter and the extension both come from PdfExportService for the same format, so
            // the suggested name, for example report_editable plus that extension, matches the
            // filter.
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Export as Editable Document",
                Filter = PdfExportService.GetFileFilter(format),
                FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_editable" + PdfExportService.GetFileExtension(format)
            };

            if (saveFileDialog.ShowDialog() != true) return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Awaiting keeps the window responsive, and execution resumes on the UI thread, so
                // the cursor reset and message box below run where WPF requires.
                await _pdfExportService.ExportAsync(
                    _currentPdfPath,
                    saveFileDialog.FileName,
                    format,
                    includeImages,
                    null);

                Mouse.OverrideCursor = null;

                var result = DarkMessageBox.Show(
                    $"Successfully exported to:\n{saveFileDialog.FileName}\n\n" +
                    $"The document preserves text formatting, fonts, and {(includeImages ? "images" : "text only")}.\n\n" +
                    $"Would you like to open the file?",
                    "Export Complete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                // UseShellExecute lets the shell open the file with whatever program is registered
                // for its extension.
                if (result == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = saveFileDialog.FileName,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                // Detect restricted/corrupted PDF structure errors
                string? pdfRestriction = DetectPdfRestriction(ex.Message);
                // DetectPdfRestriction turns recognised error text into a user message. A non-null
                // result is shown as a warning and replaces the generic export error.
                if (pdfRestriction != null)
                {
                    DarkMessageBox.Show(pdfRestriction, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                DarkMessageBox.Show(
                    $"Export failed: {SanitizeErrorMessage(ex.Message)}",
                    "Eagle PDF — Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Despite the name, this writes CSV: a header row and then one row per page containing
        /// that page's words.
        /// </summary>
        private void ConvertToExcel_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            var sfd = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV|*.csv",
                FileName = "Export.csv"
            };

            if (sfd.ShowDialog() != true) return;

            try
            {
                // Simple extraction: PdfPig text → CSV rows
                using var doc = UglyToad.PdfPig.PdfDocument.Open(_currentPdfPath);
                using var writer = new StreamWriter(sfd.FileName);
                writer.WriteLine("Page,Text");
                // PdfPig numbers pages from 1, so the loop runs from 1 through NumberOfPages
                // inclusive.
                for (int p = 1; p <= doc.NumberOfPages; p++)
                {
                    var page = doc.GetPage(p);
                    // Words are joined with single spaces, so line breaks and layout are flattened
                    // into one cell per page.
                    var text = string.Join(" ", page.GetWords().Select(w => w.Text));
                    // Both fields are quoted and inner quotes are doubled, as CSV requires. For
                    // example, page 2 with the text say "hi" is written as "2","say ""hi""".
                    writer.WriteLine($"\"{p}\",\"{text.Replace("\"", "\"\"")}\"");
                }
                DarkMessageBox.Show("Saved CSV:\n" + sfd.FileName, "", MessageBoxButton.OK, MessageBoxImage.None);
            }
            catch (Exception ex)
            {
                string? pdfRestriction = DetectPdfRestriction(ex.Message);
                if (pdfRestriction != null)
                {
                    DarkMessageBox.Show(pdfRestriction, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                DarkMessageBox.Show("CSV export failed: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ====================================================================
        // PDF-TO-WORD EXPORT
        // ====================================================================

        private async void ConvertToWord_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentPdfPath) || !File.Exists(_currentPdfPath))
            {
                DarkMessageBox.Show("Open a PDF first.", "No PDF Loaded",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Word Document (*.docx)|*.docx",
                FileName = Path.GetFileNameWithoutExtension(_currentPdfPath) + "_export.docx"
            };

            if (dlg.ShowDialog() != true) return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ShowLoadingOverlay("Converting PDF to Word using Microsoft Word...");
                string outputPath = dlg.FileName;
                string? tempPdfPath = null;
                string inputPath;

                // Annotations are burned into a copy only when some exist; otherwise the original
                // file is converted directly.
                if (_annotations.Count > 0)
                {
                    // Burn the annotations into a temporary copy so they appear in the exported document.
                    tempPdfPath = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid()}.pdf");
                    // The copy is made first so that burning and saving change only the temp file,
                    // never the open original.
                    File.Copy(_currentPdfPath, tempPdfPath, true);
                    using (var burnDoc = OpenPdfForBurn(tempPdfPath))
                    {
                        BurnAnnotationsIntoDocument(burnDoc);
                        burnDoc.Save(tempPdfPath);
                    }
                    inputPath = Path.GetFullPath(tempPdfPath);
                }
                else
                {
                    inputPath = Path.GetFullPath(_currentPdfPath);
                }

                // Both converters run on a thread-pool thread so the loading overlay can repaint.
                // A false result from the interop route starts the text-extraction fallback, which
                // writes to the same output path.
                bool success = await Task.Run(() => TryConvertViaWordInterop(inputPath, outputPath));
                if (!success)
                {
                    ShowLoadingOverlay("Word not available, using text extraction...");
                    await Task.Run(() => ConvertWithTextExtraction(inputPath, outputPath));
                }

                Mouse.OverrideCursor = null;
                HideLoadingOverlay();

                // The temp copy is deleted only after both conversion attempts have finished with
                // it, and a failure to delete is ignored.
                if (tempPdfPath != null && File.Exists(tempPdfPath))
                {
                    try { File.Delete(tempPdfPath); } catch { }
                }

                // The success flag from the first attempt decides which method the completion
                // message names.
                string method = success ? "Microsoft Word AI" : "text extraction (Word not installed)";
                DarkMessageBox.Show("Export complete!\n\nMethod: " + method + "\nFile: " + dlg.FileName,
                    "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                HideLoadingOverlay();

                string? pdfRestriction = DetectPdfRestriction(ex.Message);
                if (pdfRestriction != null)
                {
                    DarkMessageBox.Show(pdfRestriction, "Eagle PDF — Document Restricted", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                DarkMessageBox.Show("Word export failed: " + SanitizeErrorMessage(ex.Message),
                    "Eagle PDF — Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ====================================================================
        // HELPERS
        // ====================================================================

        private static string ExtractJsonField(string json, string field)
        {
            // The key is matched literally as "field": with no whitespace before the colon, and
            // the first occurrence anywhere in the text is used. An empty string is returned when
            // the key is not found.
            string key = "\"" + field + "\":";
            int pos = json.IndexOf(key, StringComparison.Ordinal);
            if (pos < 0) return string.Empty;
            pos += key.Length;

            // The scan starts at the first quote after the colon, which opens the value.
            int start = json.IndexOf('"', pos);
            if (start < 0) return string.Empty;
            int end = start + 1;
            while (end < json.Length && json[end] != '"')
            {
                // A backslash skips the next character, so an escaped quote such as \" does not
                // end the value.
                if (json[end] == '\\') end++;
                end++;
            }
            // If the text ends before a closing quote is found, the value is treated as absent and
            // an empty string is returned.
            if (end >= json.Length) return string.Empty;

            // The slice keeps both quotes so JsonSerializer decodes it as a JSON string and
            // resolves escapes, turning "a\nb" into a real line break.
            return JsonSerializer.Deserialize<string>(json.Substring(start, end - start + 1)) ?? "";
        }

        /// <summary>
        /// An empty rectangle acts as the identity, so the result can be built up starting from
        /// Rect.Empty. For example, (0,0,10,10) and (5,5,10,10) give (0,0,15,15); Math.Max keeps
        /// the size non-negative, which the Rect constructor requires.
        /// </summary>
        private static WpfRect Union(WpfRect a, WpfRect b)
        {
            if (a.IsEmpty) return b;
            if (b.IsEmpty) return a;

            double left = Math.Min(a.X, b.X);
            double top = Math.Min(a.Y, b.Y);
            double right = Math.Max(a.X + a.Width, b.X + b.Width);
            double bottom = Math.Max(a.Y + a.Height, b.Y + b.Height);
            return new WpfRect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
        }
    }

}
