using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace PdfEditor.Services
{
    /// <summary>
    /// Persists and applies the per-user UI theme — <c>dark</c> (default), <c>light</c>, or
    /// <c>system</c> (follow the operating system's apps-theme preference).
    /// The choice is stored in a text file under the local application data folder; the matching
    /// colour dictionary (<c>Themes/Colors.xaml</c> = dark, <c>Themes/Colors.Light.xaml</c> = light)
    /// is swapped in the Application's top-level merged dictionaries as a whole new
    /// <see cref="ResourceDictionary"/> instance, so DynamicResource bindings update live.
    /// </summary>
    public static class ThemeService
    {
        public const string Dark = "dark";
        public const string Light = "light";
        public const string FollowSystem = "system";
        private static readonly string StorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "ui-theme.txt");

        private const string DarkUri = "pack://application:,,,/Themes/Colors.xaml";
        private const string LightUri = "pack://application:,,,/Themes/Colors.Light.xaml";

        /// <summary>
        /// Caches the first read or the last Save for the process lifetime. Later edits to the file
        /// by anything else are not seen.
        /// </summary>
        private static string? _savedMode;

        /// <summary>The persisted mode (<c>dark</c> / <c>light</c> / <c>system</c>); defaults to
        /// "dark" when nothing valid is saved or the file cannot be read.</summary>
        public static string SavedMode
        {
            get
            {
                if (_savedMode != null) return _savedMode;
                try
                {
                    if (File.Exists(StorePath))
                    {
                        var v = File.ReadAllText(StorePath).Trim().ToLowerInvariant();
                        // The file is trimmed and lower-cased, so " Light\n" is accepted as
                        // "light".
                        if (v == Dark || v == Light || v == FollowSystem) return _savedMode = v;
                        if (v.Length > 0) LoggingService.LogWarning($"theme: saved value '{v}' at {StorePath} is unsupported — defaulting to dark.");
                    }
                }
                catch (Exception ex) { LoggingService.LogError($"theme: reading saved mode from {StorePath} failed — defaulting to dark.", ex); }
                // The dark fallback is cached too, so a failed or invalid read is not retried
                // until Save sets a new value.
                return _savedMode = Dark;
            }
        }

        /// <summary>The concrete palette to apply. For <c>dark</c> / <c>light</c> this just echoes
        /// <see cref="SavedMode"/>; for <c>system</c> it follows the OS apps-theme via
        /// <see cref="GetWindowsAppsTheme"/>.</summary>
        public static string EffectiveTheme
        {
            get
            {
                string m = SavedMode;
                // "system" is resolved again on every read, so an OS theme change is only picked
                // up at the next apply. Nothing here listens for that change.
                return m == FollowSystem ? GetWindowsAppsTheme() : m;
            }
        }

        /// <summary>Persists the mode (no dictionary swap). An unrecognised mode is refused outright.</summary>
        public static void Save(string mode)
        {
            var v = (mode ?? "").Trim().ToLowerInvariant();
            if (v != Dark && v != Light && v != FollowSystem)
            {
                LoggingService.LogWarning($"theme: refusing to save unsupported mode '{v}'.");
                return;
            }
            // The cache is set before the write, so a failed write still changes the theme for
            // this session but not for the next one.
            _savedMode = v;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
                File.WriteAllText(StorePath, v);
                LoggingService.LogInfo($"theme: saved mode '{v}' to {StorePath}");
            }
            catch (Exception ex) { LoggingService.LogError($"theme: FAILED to save mode '{v}' to {StorePath}", ex); }
        }

        /// <summary>Application startup applies the effective theme. Dark is the built-in default
        /// and needs no swap. If the Colors dictionary is not merged yet, the swap is deferred
        /// through the current dispatcher.</summary>
        public static void ApplySavedThemeAtStartup()
        {
            try
            {
                string effective = EffectiveTheme;
                LoggingService.LogInfo($"theme: startup — saved mode '{SavedMode}', effective theme '{effective}'.");
                // Dark needs no swap at startup because Colors.xaml is the palette the application
                // merges by default.
                if (effective == Dark) return;
                if (TrySwapColorsDictionary(effective))
                {
                    LoggingService.LogInfo($"theme: applied '{effective}' palette at startup.");
                    return;
                }
                // Runs at Send priority on the dispatcher current when startup runs, so the retry
                // happens as soon as that dispatcher processes work, after the merged dictionaries
                // have loaded.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => ApplyEffective(effective, "startup (deferred past resource load)")));
            }
            catch (Exception ex) { LoggingService.LogError("theme: applying saved theme at startup failed — staying dark.", ex); }
        }

        /// <summary>Persists <paramref name="mode"/> then applies the effective palette live;
        /// "system" is resolved against <c>AppsUseLightTheme</c> by <see cref="EffectiveTheme"/>.</summary>
        public static void ApplyLive(string mode)
        {
            // Save refuses unknown modes without throwing, so ApplyEffective then reapplies the
            // previously saved mode.
            Save(mode);
            ApplyEffective(EffectiveTheme, "live switch");
        }

        private static void ApplyEffective(string effective, string reason)
        {
            try
            {
                if (TrySwapColorsDictionary(effective))
                {
                    ApplyCaptionThemeToOpenWindows(effective);
                    LoggingService.LogInfo($"theme: applied '{effective}' palette ({reason}).");
                    return;
                }
                var app = Application.Current;
                if (app == null) { LoggingService.LogWarning($"theme: cannot apply '{effective}' — no Application.Current ({reason})."); return; }
                var md = app.Resources.MergedDictionaries;
                // Walks backwards so that RemoveAt does not shift indexes still to be visited.
                // Every Colors and Colors.Light entry is removed before the one new palette is
                // added.
                for (int i = md.Count - 1; i >= 0; i--)
                {
                    var s = md[i].Source?.OriginalString;
                    if (s != null && (s.EndsWith("Colors.Light.xaml", StringComparison.OrdinalIgnoreCase) || s.EndsWith("Colors.xaml", StringComparison.OrdinalIgnoreCase)))
                        md.RemoveAt(i);
                }
                // Appended last so that its keys take precedence over earlier merged dictionaries
                // at application scope.
                md.Add(new ResourceDictionary { Source = TargetUri(effective) });
                ApplyCaptionThemeToOpenWindows(effective);
                LoggingService.LogWarning($"theme: ModernTheme dictionary not found — merged '{effective}' palette at application scope as a fallback ({reason}).");
            }
            catch (Exception ex) { LoggingService.LogError($"theme: applying '{effective}' palette failed ({reason}).", ex); }
        }

        /// <summary>Swaps only the Colors merged-dictionary entry (<c>Colors.Light.xaml</c> for
        /// light mode, <c>Colors.xaml</c> for dark) with a new <see cref="ResourceDictionary"/>
        /// instance, leaving the other merged dictionaries as they are.</summary>
        private static bool TrySwapColorsDictionary(string effective)
        {
            var app = Application.Current;
            if (app == null) return false;
            bool wantLight = effective == Light;
            var md = app.Resources.MergedDictionaries;
            for (int i = 0; i < md.Count; i++)
            {
                var s = md[i].Source?.OriginalString;
                if (s == null) continue;
                // "Colors.Light.xaml" does not end with "Colors.xaml", but isDark is still tied to
                // !isLight so each entry is only ever put in one class.
                bool isLight = s.EndsWith("Colors.Light.xaml", StringComparison.OrdinalIgnoreCase);
                bool isDark  = !isLight && s.EndsWith("Colors.xaml", StringComparison.OrdinalIgnoreCase);
                if (!isLight && !isDark) continue;
                // Only the first palette entry found is looked at. Returning true here means there
                // is no swap, and ApplyEffective still re-tints the window captions.
                if (isLight == wantLight) return true; // the right palette is already merged
                // Assigning a fresh instance to the slot, rather than changing Source on the
                // existing one, is what makes DynamicResource lookups refresh.
                md[i] = new ResourceDictionary { Source = TargetUri(effective) };
                return true;
            }
            return false;
        }

        /// <summary>Sets every open window's native title bar (dark mode flag, caption and border
        /// colour) to match the effective theme via dwmapi.dll, then forces a frame refresh.</summary>
        private static void ApplyCaptionThemeToOpenWindows(string effective)
        {
            try
            {
                // Any theme other than light is treated as dark for the title bar, which includes
                // an unrecognised value.
                int dark = effective == Light ? 0 : 1;
                var app = Application.Current;
                if (app == null) return;
                int total = 0;
                // Application.Windows only holds windows owned by this application's dispatcher
                // thread.
                foreach (Window win in app.Windows)
                {
                    total++;
                    IntPtr h = new System.Windows.Interop.WindowInteropHelper(win).Handle;
                    // A window that has not been shown yet has no handle, so it is skipped. It
                    // still counts towards total.
                    if (h == IntPtr.Zero) continue;
                    // The HRESULT result is ignored. On a system that lacks an attribute the call
                    // fails and the window keeps its old frame.
                    DwmSetWindowAttribute(h, 20, ref dark, 4); // DWMWA_USE_IMMERSIVE_DARK_MODE
                    if (dark == 0)
                    {
                        // Reset caption and border colours to the system default.
                        int noColor = -1; // DWMWA_COLOR_DEFAULT
                        DwmSetWindowAttribute(h, 35, ref noColor, 4); // DWMWA_CAPTION_COLOR
                        DwmSetWindowAttribute(h, 34, ref noColor, 4); // DWMWA_BORDER_COLOR
                    }
                    else
                    {
                        // COLORREF values (0x00BBGGRR) for the dark caption and border.
                        int lightCaption = 0x001B1818;
                        // The local names say "light" but these values are used on the dark
                        // branch. The caption gets the first value and the border the second.
                        DwmSetWindowAttribute(h, 35, ref lightCaption, 4); // DWMWA_CAPTION_COLOR
                        int lightText = 0x00373232;
                        DwmSetWindowAttribute(h, 34, ref lightText, 4); // DWMWA_BORDER_COLOR
                    }
                    // Zero position and size with NOMOVE, NOSIZE, NOZORDER and NOACTIVATE change
                    // nothing except the frame. FRAMECHANGED makes the new DWM attributes repaint
                    // now instead of at the next activation.
                    SetWindowPos(h, IntPtr.Zero, 0, 0, 0, 0, /*SWP_NOMOVE|NOSIZE|NOZORDER|NOACTIVATE|FRAMECHANGED*/ 0x0001 | 0x0002 | 0x0004 | 0x0010 | 0x0020);
                }
                LoggingService.LogInfo($"theme: caption sweep — {total} window(s), dark={dark}.");
            }
            catch (Exception ex) { LoggingService.LogWarning("theme: re-theming window captions failed (" + ex.Message + ")."); }
        }

        [DllImport("dwmapi.dll")] private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int attrValue, int attrSize);
        [DllImport("user32.dll")] private static extern bool SetWindowPos(nint hwnd, nint hwndAfter, int x, int y, int cx, int cy, uint flags);

        private static Uri TargetUri(string effective) =>
            new Uri(effective == Light ? LightUri : DarkUri, UriKind.Absolute);

        /// <summary>Reads <c>AppsUseLightTheme</c> from
        /// <c>HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize</c> and returns
        /// <c>"dark"</c> if 0, else <c>"light"</c>. Defaults to <c>"dark"</c> if the subkey or
        /// value is absent or cannot be read.</summary>
        private static string GetWindowsAppsTheme()
        {
            try
            {
                var v = Registry.GetValue(
                    @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                    "AppsUseLightTheme", null);
                // Only a DWORD value, which comes back as int, is taken. A missing value or one of
                // another type falls through to dark.
                if (v is int i) return i == 0 ? Dark : Light;
            }
            catch (Exception ex)
            {
                LoggingService.LogWarning($"theme: reading AppsUseLightTheme failed ({ex.Message}) — treating system theme as dark.");
            }
            return Dark;
        }
    }
}
