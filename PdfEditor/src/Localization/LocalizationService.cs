using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace PdfEditor.Localization
{
    /// <summary>
    /// Persists and applies the per-user UI language. The strings of each language ship inside
    /// the program as a plain JSON file, Localization/Strings/&lt;code&gt;.json (key → text, plus
    /// "LanguageName", the language's own name). The choice is stored in a text file beside the
    /// theme choice and takes effect at the next start.
    /// </summary>
    public static class LocalizationService
    {
        public const string DefaultLanguage = "en";
        private const string ResourcePrefix = "PdfEditor.Localization.Strings.";

        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "ui-language.txt");

        private static readonly Dictionary<string, IReadOnlyDictionary<string, string>> _tables = new(StringComparer.OrdinalIgnoreCase);
        private static IReadOnlyList<(string Code, string Name)>? _supported;

        /// <summary>The language the UI is shown in (its code, such as "en").</summary>
        public static string CurrentLanguageCode { get; private set; } = DefaultLanguage;

        /// <summary>Every language whose strings ship with the program: code and native name.</summary>
        public static IReadOnlyList<(string Code, string Name)> Supported
        {
            get
            {
                if (_supported != null) return _supported;
                var list = new List<(string Code, string Name)>();
                foreach (var res in typeof(LocalizationService).Assembly.GetManifestResourceNames())
                {
                    if (!res.StartsWith(ResourcePrefix, StringComparison.Ordinal) || !res.EndsWith(".json", StringComparison.Ordinal))
                        continue;
                    string code = res.Substring(ResourcePrefix.Length, res.Length - ResourcePrefix.Length - ".json".Length);
                    var table = GetStrings(code);
                    list.Add((code, table.TryGetValue("LanguageName", out var name) ? name : code));
                }
                return _supported = list.OrderBy(l => l.Code, StringComparer.Ordinal).ToList();
            }
        }

        /// <summary>Reads the saved choice and makes it the UI culture of the process; an unknown
        /// or missing choice gives English.</summary>
        public static void ApplySavedLanguageAtStartup()
        {
            string code = DefaultLanguage;
            try
            {
                if (File.Exists(StorePath))
                {
                    var saved = File.ReadAllText(StorePath).Trim();
                    if (Supported.Any(l => string.Equals(l.Code, saved, StringComparison.OrdinalIgnoreCase)))
                        code = Supported.First(l => string.Equals(l.Code, saved, StringComparison.OrdinalIgnoreCase)).Code;
                }
            }
            catch (Exception)
            {
                // An unreadable choice leaves the default language.
            }
            CurrentLanguageCode = code;
            try
            {
                var culture = CultureInfo.GetCultureInfo(code);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                CultureInfo.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
                // Strings are still taken from the chosen table.
            }
        }

        /// <summary>Persists the language for the next start (the running UI is not changed).</summary>
        public static void Save(string code)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            File.WriteAllText(StorePath, code.Trim());
        }

        /// <summary>The strings of one language; empty when none ship for it.</summary>
        internal static IReadOnlyDictionary<string, string> GetStrings(string code)
        {
            lock (_tables)
            {
                if (_tables.TryGetValue(code, out var table)) return table;
                var loaded = new Dictionary<string, string>(StringComparer.Ordinal);
                using (var stream = typeof(LocalizationService).Assembly.GetManifestResourceStream(ResourcePrefix + code + ".json"))
                {
                    if (stream != null)
                        loaded = JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? loaded;
                }
                _tables[code] = loaded;
                return loaded;
            }
        }
    }
}
