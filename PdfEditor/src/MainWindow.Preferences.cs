using PdfEditor.Localization;
using PdfEditor.Services;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace PdfEditor
{
    public partial class MainWindow
    {
        // ── UI language ─────────────────────────────────────────────────

        /// <summary>Opens the language picker — mirrors Theme_Click exactly.</summary>
        private void Language_Click(object sender, RoutedEventArgs e)
        {
            // The current code is read once, so the checkmark reflects the language active when
            // the menu opens.
            string current = LocalizationService.CurrentLanguageCode;
            LoggingService.LogInfo(
                $"i18n: language menu opened — CurrentLanguageCode='{current}', live thread culture='{CultureInfo.CurrentUICulture.Name}'.");
            var menu = new System.Windows.Controls.ContextMenu();
            foreach (var (code, name) in LocalizationService.Supported)
            {
                // Each item's handler keeps its own code and native name; the name is passed on to
                // the restart prompts.
                string chosenCode = code;
                string chosenName = name;
                var item = new System.Windows.Controls.MenuItem
                {
                    Header = name,
                    IsChecked = string.Equals(code, current, StringComparison.OrdinalIgnoreCase),
                };
                item.Click += (_, _) => SwitchUiLanguage(chosenCode, chosenName);
                menu.Items.Add(item);
            }
            // The cast assumes the handler is attached to a UIElement. The menu is anchored below
            // the clicked button.
            menu.PlacementTarget = (UIElement)sender;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private void SwitchUiLanguage(string code, string nativeName)
        {
            // Choosing the language that is already active does nothing: nothing is saved, no
            // prompt appears and there is no restart.
            if (string.Equals(code, LocalizationService.CurrentLanguageCode, StringComparison.OrdinalIgnoreCase))
                return; // already active
            LoggingService.LogInfo(
                $"i18n: user selected UI language '{code}' (active was '{LocalizationService.CurrentLanguageCode}').");

            // Persist first so whatever happens next, the relaunched (or manually
            // reopened) instance comes up in the right language.
            LocalizationService.Save(code);

            // Restart to apply the new language.
            var confirm = Dialogs.DarkMessageBox.Show(
                Localization.Loc.Get("Language_RestartBody", nativeName),
                Localization.Loc.Get("Language_RestartTitle"),
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                null);
            // Cancel or closing the dialog keeps the saved choice. The running instance stays in
            // its current language until it is next launched.
            if (confirm != MessageBoxResult.OK)
            {
                LoggingService.LogInfo("i18n: user declined restart — choice applies on next launch.");
                return;
            }

            // Shutdown follows whether or not the relaunch started. On failure, the user is first
            // told to reopen the app by hand.
            if (!TryRelaunchSelf())
            {
                // Can't relaunch automatically — tell them instead of just closing.
                Dialogs.DarkMessageBox.Show(
                    Localization.Loc.Get("Language_ReopenManually", nativeName),
                    Localization.Loc.Get("Language_RestartTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    null);
            }
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Relaunches this install in its own package identity.
        ///
        /// Preferred route is <c>explorer.exe shell:AppsFolder\{AUMID}</c> for packaged builds.
        /// The activation routes through a detached <c>cmd.exe</c> with a short ping delay so the
        /// running instance can shut down first. The unpackaged exe-run is the fallback for
        /// builds that have no package identity.
        /// </summary>
        private static bool TryRelaunchSelf()
        {
            // Null means the process is unpackaged or the lookup threw. Either way, only the
            // direct exe route is tried.
            string? aumid = TryGetCurrentAumid();
            LoggingService.LogInfo("i18n: relaunch — package identity: " + (string.IsNullOrEmpty(aumid) ? "(none, unpackaged)" : aumid) + ".");

            if (!string.IsNullOrEmpty(aumid))
            {
                try
                {
                    // Detached cmd.exe + short delay so the running instance has actually
                    // shut down before the new one starts.
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c ping -n 2 127.0.0.1 >nul & explorer.exe shell:AppsFolder\\" + aumid)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    });
                    LoggingService.LogInfo("i18n: relaunch scheduled via shell:AppsFolder (packaged).");
                    return true;
                }
                catch (Exception ex)
                {
                    // A failure here falls through to the direct exe launch rather than returning
                    // false.
                    LoggingService.LogWarning("i18n: packaged relaunch failed (" + ex.Message + ") — trying direct exe.");
                }
            }

            try
            {
                // ProcessPath can be null. In that case nothing is started and the method returns
                // false.
                string? exe = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exe))
                {
                    // Unlike the packaged route, there is no delay here, so the new instance
                    // starts while this one is still shutting down.
                    Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
                    LoggingService.LogInfo("i18n: relaunched directly: " + exe);
                    return true;
                }
            }
            catch (Exception exe)
            {
                LoggingService.LogError("i18n: direct-exe relaunch failed.", exe);
            }
            // False is returned only when both routes failed or no exe path was available.
            return false;
        }

        /// <summary>
        /// The calling process's AUMID, or null when the process isn't packaged.
        /// Uses the two-phase GetCurrentApplicationUserModelId("Package.ID!AppID").
        /// </summary>
        private static string? TryGetCurrentAumid()
        {
            try
            {
                uint length = 0;
                // First call: ERROR_INSUFFICIENT_BUFFER means "yes, you're packaged".
                if (GetCurrentApplicationUserModelId(ref length, null) != 122 /*ERROR_INSUFFICIENT_BUFFER*/ || length == 0)
                    return null;
                // The capacity is the length, in characters, that the first call reported.
                var sb = new StringBuilder((int)length);
                // Any nonzero result from the second call is treated as no identity.
                return GetCurrentApplicationUserModelId(ref length, sb) == 0 ? sb.ToString() : null;
            }
            catch
            {
                // Any exception from the native call, such as the function being unavailable,
                // counts as unpackaged.
                return null;
            }
        }

        /// <summary>
        /// Opens the theme menu (dark, light, system) below the toolbar button;
        /// picking an entry applies that theme immediately.
        /// </summary>
        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            var menu = new System.Windows.Controls.ContextMenu();
            var modes = new (string Mode, string Label)[]
            {
                ("dark", Localization.Loc.Get("Theme_Dark")),
                ("light", Localization.Loc.Get("Theme_Light")),
                ("system", Localization.Loc.Get("Theme_System")),
            };
            // The checkmark follows the saved mode, compared case-insensitively. If the saved
            // value matches none of the three modes, no item is checked.
            string current = ThemeService.SavedMode;
            foreach (var (mode, label) in modes)
            {
                string chosenMode = mode;
                var item = new System.Windows.Controls.MenuItem
                {
                    Header = label,
                    IsChecked = string.Equals(mode, current, StringComparison.OrdinalIgnoreCase),
                };
                // The theme applies live, with no restart, unlike a language change.
                item.Click += (_, _) => PdfEditor.Services.ThemeService.ApplyLive(chosenMode);
                menu.Items.Add(item);
            }
            menu.PlacementTarget = (UIElement)sender;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }
}
