using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PdfEditor
{
    /// <summary>
    /// The program's settings, kept as a JSON file (settings.json) in the same per-user folder as
    /// the theme, session and logs. A missing or unreadable file gives the defaults; the file is
    /// written only by <see cref="Save"/>, so a user may also edit it by hand (for example to set
    /// LlmModelPath, or the licence service address).
    /// </summary>
    public static class AppConfig
    {
        private sealed class Settings
        {
            public string? LlmModelPath { get; set; }
            public int LlmContextSize { get; set; } = 4096;
            public int LlmGpuLayers { get; set; }
            public string LicenseServiceUrl { get; set; } = "";
            public string LicenseApiKey { get; set; } = "";
            public string? LicenseCode { get; set; }
            public string? LicenseToken { get; set; }
            public Dictionary<string, bool> DoNotShow { get; set; } = new();
        }

        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        private static Settings _settings = new();

        /// <summary>Resolved on each use, so it follows the user's application-data folder.</summary>
        public static string SettingsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "settings.json");

        /// <summary>Full path of a local GGUF model for the AI panel; empty when none is set.</summary>
        public static string? LlmModelPath => _settings.LlmModelPath;
        public static int LlmContextSize => _settings.LlmContextSize;
        public static int LlmGpuLayers => _settings.LlmGpuLayers;
        public static bool IsLlmConfigured => !string.IsNullOrWhiteSpace(_settings.LlmModelPath);

        /// <summary>Base address of the licence service; none is built in.</summary>
        public static string LicenseServiceUrl => _settings.LicenseServiceUrl ?? "";
        /// <summary>PEM of the public key that licence tokens are verified against; none is built in.</summary>
        public static string LicenseApiKey => _settings.LicenseApiKey ?? "";
        /// <summary>The activation code and the token the licence service returned for it.</summary>
        public static string? LicenseCode => _settings.LicenseCode;
        public static string? LicenseToken => _settings.LicenseToken;

        /// <summary>Loads the settings file; defaults are used when it is absent or unreadable.</summary>
        public static void Initialize()
        {
            Settings? loaded = null;
            try
            {
                if (File.Exists(SettingsPath))
                    loaded = JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsPath), JsonOptions);
            }
            catch (Exception)
            {
                // A damaged file falls back to the defaults; it is overwritten at the next Save.
            }
            _settings = loaded ?? new Settings();
            _settings.DoNotShow ??= new Dictionary<string, bool>();
        }

        public static void SetLicense(string? code, string? token)
        {
            _settings.LicenseCode = code;
            _settings.LicenseToken = token;
            Save();
        }

        /// <summary>Remembers a "don't show again" choice for the window or hint named by key.</summary>
        public static void SetDoNotShowFlag(string key, bool value)
        {
            _settings.DoNotShow[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(_settings, JsonOptions));
        }
    }
}
