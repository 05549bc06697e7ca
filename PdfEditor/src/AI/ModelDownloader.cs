using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PdfEditor.AI
{
    /// <summary>
    /// Finds the local language model (a GGUF file) for the AI panel. Nothing is downloaded: the
    /// model is a file the user puts in one of the model folders, or names in settings.json
    /// (<see cref="AppConfig.LlmModelPath"/>).
    /// </summary>
    public static class ModelDownloader
    {
        /// <summary>
        /// The per-user model folder, a "Models" folder beside settings.json
        /// (%LOCALAPPDATA%\EaglePdfEditor\Models).
        /// </summary>
        public static string UserModelsDirectory =>
            Path.Combine(Path.GetDirectoryName(AppConfig.SettingsPath)!, "Models");

        /// <summary>
        /// Returns the first *.gguf file found, or null. Searched in order: the folder of the
        /// configured model path (for a configured file that has gone), the per-user model
        /// folder, and the Models folder beside the program. Within a folder the largest file wins.
        /// </summary>
        public static string? FindExistingModel()
        {
            foreach (var dir in SearchDirectories())
            {
                try
                {
                    if (!Directory.Exists(dir)) continue;
                    var model = new DirectoryInfo(dir)
                        .EnumerateFiles("*.gguf", SearchOption.TopDirectoryOnly)
                        .OrderByDescending(f => f.Length)
                        .ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                        .FirstOrDefault();
                    if (model != null) return model.FullName;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            return null;
        }

        private static IEnumerable<string> SearchDirectories()
        {
            if (AppConfig.IsLlmConfigured)
            {
                var configuredDir = Path.GetDirectoryName(AppConfig.LlmModelPath);
                if (!string.IsNullOrEmpty(configuredDir)) yield return configuredDir;
            }
            yield return UserModelsDirectory;
            yield return Path.Combine(AppContext.BaseDirectory, "Models");
        }
    }
}
