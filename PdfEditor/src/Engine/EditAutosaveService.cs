using PdfEditor.Engine.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Autosaves in-flight text edits next to the source PDF so a crash or unexpected
    /// exit doesn't lose the user's work. This service holds the committed edit history
    /// as JSON in a sidecar file, which can be replayed after the source PDF is re-opened.
    ///
    /// Sidecar naming: "&lt;source-stem&gt;.eagle-autosave.json" in the source PDF's
    /// directory. Stem matches the source so two opens of the same file share one save;
    /// different files get distinct sidecars.
    /// </summary>
    public class EditAutosaveService
    {
        public static string GetSidecarPath(string sourcePdfPath)
        {
            // An empty string is the "no sidecar" signal; every caller checks for it before
            // touching the file system.
            if (string.IsNullOrEmpty(sourcePdfPath)) return "";
            try
            {
                // GetDirectoryName returns null for a root path, so the sidecar then falls back to
                // the temp directory rather than failing.
                var dir = Path.GetDirectoryName(sourcePdfPath) ?? Path.GetTempPath();
                var stem = Path.GetFileNameWithoutExtension(sourcePdfPath);
                return Path.Combine(dir, stem + ".eagle-autosave.json");
            }
            catch
            {
                return "";
            }
        }

        public static bool HasSidecar(string sourcePdfPath)
        {
            var p = GetSidecarPath(sourcePdfPath);
            return !string.IsNullOrEmpty(p) && File.Exists(p);
        }

        /// <summary>
        /// Returns false on any I/O or serialisation failure; callers must treat autosave as
        /// best-effort. A null block still records an edit with zero page, box and size.
        /// </summary>
        public bool WriteSidecar(string sourcePdfPath, IEnumerable<(PdfTextBlock block, string originalText, string newText)> edits)
        {
            var sidecar = GetSidecarPath(sourcePdfPath);
            if (string.IsNullOrEmpty(sidecar)) return false;
            try
            {
                var payload = new SidecarPayload
                {
                    SourcePdfPath = sourcePdfPath,
                    SavedAtUtc = DateTime.UtcNow,
                    Edits = edits
                        .Select(e => new PendingEdit
                        {
                            PageIndex = e.block?.PageIndex ?? 0,
                            OriginalText = e.originalText ?? "",
                            NewText = e.newText ?? "",
                            BoundingBoxX = e.block?.BoundingBox.X ?? 0,
                            BoundingBoxY = e.block?.BoundingBox.Y ?? 0,
                            BoundingBoxWidth = e.block?.BoundingBox.Width ?? 0,
                            BoundingBoxHeight = e.block?.BoundingBox.Height ?? 0,
                            FontName = e.block?.FontName,
                            FontSize = e.block?.FontSize ?? 0
                        })
                        .ToList()
                };
                // An empty edit list means everything was saved or undone, so any older sidecar
                // would replay stale edits.
                if (payload.Edits.Count == 0)
                {
                    // No edits — remove any stale sidecar so we don't bait the user.
                    DeleteSidecar(sourcePdfPath);
                    return true;
                }
                // Writing to a temp file first means a crash mid-write leaves the previous sidecar
                // intact instead of a truncated JSON file.
                var tmp = sidecar + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true }));
                // File.Move without overwrite throws if the target exists, so the old sidecar is
                // removed first; a crash between these two steps leaves only the .tmp file.
                if (File.Exists(sidecar)) File.Delete(sidecar);
                File.Move(tmp, sidecar);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public SidecarPayload? LoadSidecar(string sourcePdfPath)
        {
            var sidecar = GetSidecarPath(sourcePdfPath);
            if (string.IsNullOrEmpty(sidecar) || !File.Exists(sidecar)) return null;
            try
            {
                var json = File.ReadAllText(sidecar);
                var payload = JsonSerializer.Deserialize<SidecarPayload>(json);
                if (payload == null) return null;
                // Payloads from another schema version are treated as absent rather than partially
                // replayed.
                if (payload.SchemaVersion != 1) return null; // incompatible — ignore
                return payload;
            }
            catch
            {
                return null;
            }
        }

        public bool DeleteSidecar(string sourcePdfPath)
        {
            var sidecar = GetSidecarPath(sourcePdfPath);
            // A missing sidecar counts as success, so callers can delete unconditionally.
            if (string.IsNullOrEmpty(sidecar) || !File.Exists(sidecar)) return true;
            try { File.Delete(sidecar); return true; }
            catch { return false; }
        }

        /// <summary>
        /// Best-effort: given a loaded source document's blocks, find any unsaved
        /// edits whose original text still matches a live block. Edits whose
        /// text no longer appears near their recorded bounding box are dropped.
        /// </summary>
        public List<(PdfTextBlock block, string originalText, string newText)> RestoreEdits(
            SidecarPayload payload,
            IEnumerable<PdfTextBlock> liveBlocks)
        {
            var restored = new List<(PdfTextBlock, string, string)>();
            if (payload?.Edits == null) return restored;
            var pageLookup = liveBlocks
                .Where(b => b != null)
                .GroupBy(b => b.PageIndex)
                .ToDictionary(g => g.Key, g => g.ToList());
            foreach (var e in payload.Edits)
            {
                // Edits on pages that no longer have any blocks are dropped.
                if (!pageLookup.TryGetValue(e.PageIndex, out var onPage)) continue;
                // Match by original text, then pick the live block whose centre is
                // nearest the recorded one.
                float cx = e.BoundingBoxX + e.BoundingBoxWidth / 2;
                float cy = e.BoundingBoxY + e.BoundingBoxHeight / 2;
                PdfTextBlock? best = null;
                float bestDist = float.MaxValue;
                foreach (var b in onPage)
                {
                    if (!string.Equals(b.Text ?? "", e.OriginalText, StringComparison.Ordinal)) continue;
                    var bbCx = b.BoundingBox.X + b.BoundingBox.Width / 2;
                    var bbCy = b.BoundingBox.Y + b.BoundingBox.Height / 2;
                    var dx = bbCx - cx;
                    var dy = bbCy - cy;
                    // Squared distance avoids a square root; the threshold below is compared
                    // squared too.
                    var d = dx * dx + dy * dy;
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = b;
                    }
                }
                // Sidecar is only meant to recover from mid-session crashes — the
                // bounding box should stay nearly identical. A centre more than 4 units
                // away indicates the underlying document changed.
                if (best != null && bestDist < 16f)
                    restored.Add((best, e.OriginalText, e.NewText));
            }
            return restored;
        }

        public sealed class SidecarPayload
        {
            /// <summary>
            /// Defaults to 1 so newly written payloads pass the version check in LoadSidecar.
            /// </summary>
            public int SchemaVersion { get; set; } = 1;
            public string SourcePdfPath { get; set; } = "";
            public DateTime SavedAtUtc { get; set; }
            public List<PendingEdit> Edits { get; set; } = new();
        }

        public sealed class PendingEdit
        {
            public int PageIndex { get; set; }
            public string OriginalText { get; set; } = "";
            public string NewText { get; set; } = "";
            public float BoundingBoxX { get; set; }
            public float BoundingBoxY { get; set; }
            public float BoundingBoxWidth { get; set; }
            public float BoundingBoxHeight { get; set; }
            public string? FontName { get; set; }
            public float FontSize { get; set; }
        }
    }
}
