/*
 * Keeps a night-mode flag, stores it as "1" or "0" in a file, and applies it to every surface that
 * shows the document. LoadNightModeSetting reads the flag and treats a missing file or a read
 * error as off. NightMode_Click flips the flag, tries to save it, and then calls
 * ApplyNightModeToAllSurfaces, which sets a CSS filter in the web view, repaints the edit canvas
 * and clears the page images.
 */
using PdfEditor.Services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using UglyToad.PdfPig;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor
{
    public partial class MainWindow
    {
        private void LoadNightModeSetting()
        {
            // Only the exact text "1", after trimming, turns night mode on; any other content
            // means off.
            try { _nightMode = File.Exists(NightModeStorePath) && File.ReadAllText(NightModeStorePath).Trim() == "1"; }
            catch { _nightMode = false; }
        }

        private void NightMode_Click(object sender, RoutedEventArgs e)
        {
            _nightMode = !_nightMode;
            try
            {
                // The directory is created before the write. A failure here is ignored, so the
                // toggle still applies for the current session without being saved.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(NightModeStorePath)!);
                File.WriteAllText(NightModeStorePath, _nightMode ? "1" : "0");
            }
            catch { }

            ApplyNightModeToAllSurfaces();
        }

        /// <summary>
        /// Refresh every surface that paints document content with the new
        /// night-mode state. The web viewer gets a CSS filter; the page
        /// images are cleared so the visible pages render again; the edit
        /// canvas repaints immediately.
        /// </summary>
        private void ApplyNightModeToAllSurfaces()
        {
            ApplyNightModeToWebView();
            try { EditCanvas?.InvalidateVisual(); } catch { }
            try
            {
                if (_pageImages.Count > 0)
                {
                    foreach (var img in _pageImages) img.Source = null;
                    UpdateVisiblePages();
                }
            }
            catch { }
        }

        private async void ApplyNightModeToWebView()
        {
            try
            {
                // If the web view has not been initialized yet, this returns without doing
                // anything.
                if (_pdfWebView?.CoreWebView2 == null) return;
                // An empty filter removes any earlier inversion, so turning night mode off
                // restores the page's normal colours.
                string filter = _nightMode ? "invert(0.93) hue-rotate(180deg)" : "";
                await _pdfWebView.CoreWebView2.ExecuteScriptAsync(
                    "document.documentElement.style.filter='" + filter + "'");
            }
            catch { }
        }
    }
}
