using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PdfEditor
{
    /// <summary>
    /// The list of recently opened PDFs that the window's start panel shows, newest first. It is
    /// kept as one path per line in a text file beside the other per-user settings.
    /// </summary>
    public class RecentFilesService
    {
        private const int MaxEntries = 10;

        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EaglePdfEditor", "recent-files.txt");

        /// <summary>The remembered files that still exist, newest first.</summary>
        public IReadOnlyList<string> GetRecentFiles()
        {
            return Load().Where(File.Exists).ToList();
        }

        /// <summary>Puts a file at the top of the list (moving it there if it is already listed).</summary>
        public void Add(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            string full = Path.GetFullPath(path);
            var list = Load().Where(p => !string.Equals(p, full, StringComparison.OrdinalIgnoreCase)).ToList();
            list.Insert(0, full);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
                File.WriteAllLines(StorePath, list.Take(MaxEntries));
            }
            catch (Exception)
            {
                // The list is a convenience; a failed write only loses this entry.
            }
        }

        private static List<string> Load()
        {
            try
            {
                if (File.Exists(StorePath))
                    return File.ReadAllLines(StorePath).Where(l => l.Trim().Length > 0).ToList();
            }
            catch (Exception)
            {
            }
            return new List<string>();
        }
    }
}
