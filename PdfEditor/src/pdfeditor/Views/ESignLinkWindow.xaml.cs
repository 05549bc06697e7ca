/*
 * A WPF dialog that offers to open an e-sign web page, sends analytics events when it is shown,
 * opened or closed, and saves a "don't show again" choice when it closes. Static helpers launch a
 * web address with the shell's default handler on a background thread and wait up to five seconds
 * for the launch.
 */
using CommonLib.Common;

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace pdfeditor.Views
{
    public partial class ESignLinkWindow : Window
    {
        private bool openESignBtnClicked = false;
        private bool closeBtnClicked = false;
        /// <summary>
        /// Static, so one value is shared by every instance for the life of the process; nothing
        /// here resets it.
        /// </summary>
        private static bool signatureFlattenedFlag = false;

        public ESignLinkWindow()
        {
            InitializeComponent();
            GAManager.SendEvent("ESignLinkWindow", "Show", "Count", 1);

            // The window closes only once the launch finishes or times out, and the event is sent
            // whether or not the launch succeeded.
            OpenESignButton.Click += async (s, a) =>
            {
                openESignBtnClicked = true;
                await OpenESigngearWebsiteAsync();
                GAManager.SendEvent("ESignLinkWindow", "OpenESign", "Count", 1);
                Close();
            };

            CloseWindowButton.Click += (s, a) =>
            {
                closeBtnClicked = true;
                GAManager.SendEvent("ESignLinkWindow", "CloseBtn", "Count", 1);
                Close();
            };
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Handle "Don't show again"
            ConfigManager.SetDoNotShowFlag("ESignLinkWindow", DontShowAgainCheckBox.IsChecked == true);
            // Sent on every close, checked or not.
            GAManager.SendEvent("ESignLinkWindow", "DontShowAgain", "Check", 1);
        }

        public static void MarkSignatureFlattened()
        {
            signatureFlattenedFlag = true;
        }

        public static bool HasSignatureFlattened => signatureFlattenedFlag;

        public static bool IsESignLinkVisible => CultureInfoUtils.ActualAppLanguage == "en";

        public static async Task<bool> OpenESigngearWebsiteAsync()
        {
            return await OpenUriAsync("https://links.example/esign-save-and-share").ConfigureAwait(false);
        }

        public static async Task<bool> RequestESignAsync()
        {
            return await OpenUriAsync("https://links.example/esign-request").ConfigureAwait(false);
        }

        private static async Task<bool> OpenUriAsync(string uri)
        {
            // An unparseable string returns false before any thread starts.
            if (!Uri.TryCreate(uri, System.UriKind.RelativeOrAbsolute, out var _))
            {
                return false;
            }
            // Initial count 0, max 1, so the wait below resumes only after the worker's single
            // release.
            var locker = new SemaphoreSlim(0, 1); // lock
            var result = false;
            // ShellExecute 会阻止线程，开新线程去调用它
            var thread = new Thread(() =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                    result = true;
                }
                catch
                {
                    // skip
                }
                finally
                {
                    // Releasing in finally wakes the waiter even when Process.Start throws,
                    // leaving result false.
                    locker.Release();
                }
            })
            {
                // A background thread cannot keep the process alive.
                IsBackground = true
            };
            thread.Start();
            try
            {
                // A timeout yields false even if the launch later succeeds.
                return await locker.WaitAsync(5000) && result;
            }
            catch
            {
                // skip
            }
            return false;
        }
    }
}
