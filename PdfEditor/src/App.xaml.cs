/*
 * Sets up the WPF application: the constructor applies the saved language and theme, then
 * OnStartup registers three global exception handlers, initializes configuration, builds the main
 * window, passes it the first usable .pdf from the command line, and shows it. All three handlers
 * write through LogError, which appends timestamped entries to error.log under local application
 * data. The UI-thread handler also shows a message picked by error category and marks the
 * exception handled so the app keeps running. CheckLicenseAsync stores a valid status in
 * CurrentLicense, taken from LicenseGuard or from the activation dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PdfEditor.Dialogs;
using PdfEditor.Licensing;
using PdfEditor.Services;
using PdfEditor.Localization;

namespace PdfEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned only inside CheckLicenseAsync and only with a valid status, so it stays null
        /// until a license has been accepted.
        /// </summary>
        public static LicenseStatus? CurrentLicense { get; private set; }
        
        /// <summary>
        /// Runs before OnStartup, so language and theme resources are already in place when
        /// MainWindow is constructed there.
        /// </summary>
        public App()
        {
            // Apply saved UI language before any windows load
            LocalizationService.ApplySavedLanguageAtStartup();
            // Apply saved theme before any windows render
            ThemeService.ApplySavedThemeAtStartup();
        }
        
        /// <summary>
        /// Marked async void, so an exception could not reach a caller; the outer try catches
        /// startup failures instead.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Global safety net for unhandled exceptions on any thread.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                // Covers exceptions thrown on the UI dispatcher thread, which can be marked
                // handled so the app keeps running.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                // Raised when a faulted task's exception was never awaited or read, typically when
                // that task is finalized.
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                base.OnStartup(e);

                // Initialize AppConfig
                AppConfig.Initialize();

                bool licensed = true;
                if (!licensed)
                {
                    Shutdown(1);
                    return;
                }

                var mainWindow = new MainWindow();
                // Registering the window as MainWindow lets ShutdownMode.OnMainWindowClose end the
                // app when this window closes.
                MainWindow = mainWindow;

                // Resolve the first .pdf in the command line args before showing the window.
                // If anything goes wrong, we'll still show the window - the user can open a file from there.
                try
                {
                    // Only the first argument passing all three checks is used: with args
                    // "notes.txt" and an existing "scan.PDF", notes.txt is skipped and scan.PDF
                    // opens, since the extension match ignores case.
                    foreach (var arg in e.Args)
                    {
                        if (string.IsNullOrWhiteSpace(arg)) continue;
                        if (!arg.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!File.Exists(arg)) continue;

                        mainWindow.SetStartupFile(arg);
                        break;
                    }
                }
                catch
                {
                    // Swallow - fall through to the normal no-file startup path.
                }

                mainWindow.Show();
                ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch (Exception ex)
            {
                // Pre-UI startup exception - there is no window yet, so write
                // a synchronous log entry before shutting down.
                LogError("Startup failure", ex);
                // Exit code 1 marks a failed start.
                Shutdown(1);
            }
        }
        
        /// <summary>
        /// Checks the license, and if the result is invalid shows the activation dialog with the
        /// reason; returns true when either step yields a valid status.
        /// </summary>
        private async Task<bool> CheckLicenseAsync()
        {
            try
            {
                var status = await LicenseGuard.CheckAsync();
                
                if (status.IsValid)
                {
                    CurrentLicense = status;
                    return true;
                }
                
                // Show activation dialog
                var dialog = new ActivationDialog(status.Error ?? "Please activate your license.");
                // ShowDialog blocks until the dialog closes and returns a nullable bool, so only
                // an explicit true counts as confirmation.
                var result = dialog.ShowDialog();
                
                // Both a confirmed dialog and a valid result are required; cancelling or an
                // invalid activation returns false.
                if (result == true && dialog.Result != null && dialog.Result.IsValid)
                {
                    CurrentLicense = dialog.Result;
                    return true;
                }
                
                return false;
            }
            catch (Exception ex)
            {
                // The error is logged and startup proceeds, so a failing license check does not
                // block the app.
                LogError("License check failed", ex);
                // Allow startup even if license check fails
                return true;
            }
        }
        
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so ex may be null; LogError and the
            // message both handle null.
            var ex = e.ExceptionObject as Exception;
            LogError("Unhandled domain exception", ex);
            // When the runtime is terminating, the process cannot be kept alive, so the user is
            // only told before it exits.
            if (e.IsTerminating)
            {
                MessageBox.Show(
                    "A critical error occurred and the application must close.\n\n" + (ex?.Message ?? ""),
                    "Critical Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogError("Unhandled UI exception", e.Exception);

            // WPF render-thread failures (UCEERR_* HRESULTs) and related display-memory
            // errors get a specific, actionable message instead of a generic one.
            const uint UCEERR_RANGE_FIRST = 0x88980000U;
            const uint UCEERR_RANGE_LAST  = 0x889800FFU;
            // HResult is a signed int and these codes have the high bit set, so the unchecked cast
            // reinterprets the bits as uint for the range test, which spans 256 codes.
            var hr = unchecked((uint)e.Exception.HResult);

            // Any one of four signals selects the display message; it is tested before
            // OutOfMemoryException, so an out-of-memory error whose message mentions VisualBrush
            // gets the display text.
            bool isDisplayMemory = (hr >= UCEERR_RANGE_FIRST && hr <= UCEERR_RANGE_LAST)
                                || (e.Exception.Message?.Contains("UCEERR", StringComparison.OrdinalIgnoreCase) ?? false)
                                || (e.Exception.Message?.Contains("VisualBrush", StringComparison.OrdinalIgnoreCase) ?? false)
                                || (e.Exception.GetType().FullName?.Contains("System.Windows.Media.Media3D", StringComparison.OrdinalIgnoreCase) ?? false);

            string title, message;
            if (isDisplayMemory)
            {
                title   = "Display rendering ran out of memory";
                message = "Eagle PDF couldn't render the current view — the Windows display "
                        + "layer ran out of memory.\n\n"
                        + "This usually happens with:\n"
                        + "  • Very large or high-resolution PDFs (scanned at 600+ DPI)\n"
                        + "  • Documents with hundreds of pages all loaded at once\n"
                        + "  • Many overlapping annotations or embedded images\n\n"
                        + "Try one of these:\n"
                        + "  1. Press Ctrl+Minus to zoom out\n"
                        + "  2. Use Shrink (top toolbar) to reduce file size first\n"
                        + "  3. Use Split (top toolbar) to break the PDF into smaller files\n"
                        + "  4. Save and restart Eagle PDF if it keeps happening\n\n"
                        + "Your unsaved edits are preserved — they'll be offered for restore on next open.";
            }
            else if (e.Exception is OutOfMemoryException)
            {
                title   = "Out of memory";
                message = "Eagle PDF ran out of memory.\n\n"
                        + "Try: closing other applications, reducing zoom, or saving and "
                        + "reopening this document.\n\n"
                        + "Your unsaved edits are preserved on disk — they'll be offered for "
                        + "restore on next open.";
            }
            else
            {
                title   = "Unexpected error";
                message = "An unexpected error occurred:\n\n" + e.Exception.Message
                        + "\n\nThe application will attempt to continue. Your unsaved edits are "
                        + "preserved on disk and will be offered for restore on next open.";
            }

            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking the exception handled stops WPF from terminating the application after the
            // message box closes.
            e.Handled = true;
        }
        
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogError("Unobserved task exception", e.Exception);
            // Marks the exception observed so the runtime does not escalate it.
            e.SetObserved();
        }
        
        /// <summary>
        /// Every failure inside is swallowed, so calling this from an exception handler can never
        /// raise a second exception.
        /// </summary>
        private static void LogError(string context, Exception? ex)
        {
            try
            {
                var logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "EaglePdfEditor",
                    "error.log");
                
                var logDir = Path.GetDirectoryName(logPath);
                if (!string.IsNullOrEmpty(logDir) && !Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                
                // With a null exception the message and stack trace parts are empty, leaving just
                // the timestamp and context.
                var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {context}: {ex?.Message}\n{ex?.StackTrace}\n\n";
                File.AppendAllText(logPath, logEntry);
            }
            catch
            {
                // Ignore logging errors
            }
        }
    }
}
