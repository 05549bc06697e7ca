using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PdfEditor.AI
{
    /// <summary>
    /// Finds the local language model (a GGUF file) for the AI panel. Nothing is downloaded: the
    /// model is a file the user puts in one of the model folders.
    /// </summary>
    public static class ModelDownloader
    {
        /// <summary>The per-user model folder: %LOCALAPPDATA%\PdfEditor\Models.</summary>
        public static string UserModelsDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PdfEditor", "Models");

        /// <summary>
        /// Returns the first *.gguf file found, or null. Searched in order: the folder of the
        /// configured model path (when the file itself is gone), the per-user model folder, and
        /// the Models folder beside the program. Within a folder the largest file wins.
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
            yield return UserModelsDirectory;
            yield return Path.Combine(AppContext.BaseDirectory, "Models");
        }
    }
}
