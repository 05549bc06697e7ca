using System;
using System.Globalization;
using System.IO;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
namespace PdfEditor.Engine
{
    /// <summary>
    /// Track E40 Phase B. Reads /Info dictionary fields (Title / Author /
    /// Subject / Keywords / Creator) plus page count from a PDF and
    /// provides a round-trip write path.
    ///
    /// Read uses PdfPig because PdfSharpCore doesn't expose a typed
    /// DocumentInformation reader. Write goes through PdfSharpCore
    /// opened in Modify mode.
    /// </summary>
    public class MetadataService
    {
        public sealed class PdfMetadata
        {
            public string  Title            { get; set; } = "";
            public string  Author           { get; set; } = "";
            public string  Subject          { get; set; } = "";
            public string  Keywords         { get; set; } = "";
            public string  Creator          { get; set; } = "";
            public string  Producer         { get; set; } = "";
            public DateTime? CreationDate    { get; set; }
            public DateTime? ModificationDate { get; set; }
            public int     PageCount        { get; set; }
            public long    FileSizeBytes    { get; set; }
            public string  PdfVersion       { get; set; } = "";
        }

        public PdfMetadata Read(string filePath)
        {
            var m = new PdfMetadata();
            // A missing file returns empty metadata, not an error.
            if (!File.Exists(filePath)) return m;

            try
            {
                // A failure reading the size leaves FileSizeBytes at 0 and the rest still runs.
                m.FileSizeBytes = new FileInfo(filePath).Length;
            }
            catch { }

            try
            {
                using var doc = UglyToad.PdfPig.PdfDocument.Open(filePath);
                m.PageCount = doc.NumberOfPages;
                // The version is formatted with one decimal place in the invariant culture, for
                // example 1.7, never "1,7".
                m.PdfVersion = doc.Version.ToString("F1",
                    CultureInfo.InvariantCulture);

                var info = doc.Information;
                if (info != null)
                {
                    m.Title    = info.Title    ?? "";
                    m.Author   = info.Author   ?? "";
                    m.Subject  = info.Subject  ?? "";
                    m.Keywords = info.Keywords ?? "";
                    m.Creator  = info.Creator  ?? "";
                    m.Producer = info.Producer ?? "";
                    // Dates that cannot be parsed become null instead of failing the read.
                    m.CreationDate     = ParsePdfDate(info.CreationDate);
                    m.ModificationDate = ParsePdfDate(info.ModifiedDate);
                }
            }
            catch (Exception)
            {
                // Returns the partial metadata collected so far.
            }

            return m;
        }

        /// <summary>
        /// Reads the file with PdfSharpCore in Modify mode, writes the
        /// supplied metadata over the existing /Info, and saves to
        /// <paramref name="dstPath"/>.
        /// </summary>
        public bool Write(string srcPath, string dstPath, PdfMetadata meta)
        {
            if (!File.Exists(srcPath)) return false;
            if (meta == null) return false;

            try
            {
                // Modify mode keeps the document's content; only /Info is rewritten before saving
                // to dstPath.
                using var doc = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify);
                // Null fields are written as empty strings, which clears those entries.
                doc.Info.Title    = meta.Title    ?? "";
                doc.Info.Author   = meta.Author   ?? "";
                doc.Info.Subject  = meta.Subject  ?? "";
                doc.Info.Keywords = meta.Keywords ?? "";
                doc.Info.Creator  = meta.Creator  ?? "";
                // Producer is conventionally owned by the writing
                // library; we don't override it.
                if (meta.CreationDate.HasValue)
                    doc.Info.CreationDate = meta.CreationDate.Value;
                // The modification date is always stamped with local now, whatever meta holds.
                doc.Info.ModificationDate = DateTime.Now;

                doc.Save(dstPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // ===== Helpers =====

        /// <summary>
        /// PDF date format is "D:YYYYMMDDHHmmSSOHH'mm'" — accept the
        /// subset we can actually parse. Falls back to null on anything
        /// we can't decompose, so the UI shows the field as blank
        /// instead of crashing.
        /// </summary>
        private static DateTime? ParsePdfDate(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            try
            {
                // For example "D:20240131123045+01'00'" becomes "20240131123045" and the offset
                // "+0100", which is applied below.
                string s = raw.StartsWith("D:") ? raw.Substring(2) : raw;
                // Cut at the timezone marker.
                int cut = s.IndexOfAny(new[] { '+', '-', 'Z' });
                string tz = "";
                // The cut is skipped at index 0, so a leading sign stays and the year parse then
                // fails, giving null.
                if (cut > 0) { tz = s.Substring(cut).Replace("'", ""); s = s.Substring(0, cut); }
                int y = int.Parse(s.Substring(0,  Math.Min(4, s.Length)));
                // Missing trailing parts default to month 1, day 1 and 00:00:00; "2024" gives
                // January 1 at midnight.
                int M = s.Length >= 6  ? int.Parse(s.Substring(4,  2)) : 1;
                int d = s.Length >= 8  ? int.Parse(s.Substring(6,  2)) : 1;
                int h = s.Length >= 10 ? int.Parse(s.Substring(8,  2)) : 0;
                int m = s.Length >= 12 ? int.Parse(s.Substring(10, 2)) : 0;
                int sec = s.Length >= 14 ? int.Parse(s.Substring(12, 2)) : 0;
                // Out-of-range parts throw here and the method returns null.
                var date = new DateTime(y, M, d, h, m, sec);
                // Without an offset the time is taken as local; with one ("Z" is UTC) it is
                // converted to local time.
                if (tz.Length == 0) return date;
                var offset = tz[0] == 'Z' ? TimeSpan.Zero
                    : new TimeSpan(int.Parse(tz.Substring(1, 2)), tz.Length >= 5 ? int.Parse(tz.Substring(3, 2)) : 0, 0);
                return new DateTimeOffset(date, tz[0] == '-' ? -offset : offset).LocalDateTime;
            }
            catch
            {
                return null;
            }
        }
    }
}
