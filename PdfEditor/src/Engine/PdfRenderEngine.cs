using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PDFiumSharp;
using PDFiumSharp.Native;
using SkiaSharp;
using BmpSource = System.Windows.Media.Imaging.BitmapSource;

namespace PdfEditor.Engine
{
    public class PdfRenderEngine : IDisposable
    {
        /// <summary>
        /// Cached bitmaps are owned by this engine and disposed on eviction or invalidation.
        /// Callers must not dispose a bitmap returned by RenderPage.
        /// </summary>
        private readonly Dictionary<(int pageIndex, int dpi), SKBitmap> _cache = new Dictionary<(int, int), SKBitmap>();
        private PdfDocument _doc;
        private string _filePath;
        private string _tempCopyPath;
        /// <summary>
        /// With up to 60 entries, a Letter page at 150 DPI takes about 1275 × 1650 × 4 bytes,
        /// roughly 8.4 MB each, so a full cache holds about 500 MB.
        /// </summary>
        private const int MaxCacheEntries = 60;

        public int PageCount => _doc?.Pages.Count ?? 0;
        public string FilePath => _filePath;

        // ── Startup diagnostic log ──
        // Writes to %TEMP%\eagle_pdf_edit_debug.log so it can be inspected without a UI;
        // the file is truncated on the first write of each process run
        static readonly string DiagLogPath =
            Path.Combine(Path.GetTempPath(), "eagle_pdf_edit_debug.log");
        static readonly object DiagLogLock = new object();
        /// <summary>
        /// The log file is truncated once per process. The flag is static and is only changed under
        /// DiagLogLock.
        /// </summary>
        static bool DiagLogTruncated = false;

        /// <summary>
        /// The first write creates the file through WriteAllText with this encoding, so the byte
        /// order mark is written there. Later appends add text only.
        /// </summary>
        static readonly Encoding LogEncoding = new UTF8Encoding(true); // BOM UTF-8 — Notepad detects

        /// <summary>
        /// Diagnostic logger, serialised via DiagLogLock — never throws to the
        /// caller (catches its own exceptions so a logging failure can't crash the caller).
        /// </summary>
        internal static void LogToFile(string msg)
        {
            try
            {
                lock (DiagLogLock)
                {
                    if (!DiagLogTruncated)
                    {
                        File.WriteAllText(DiagLogPath,
                            $"=== Eagle PDF edit-engine diagnostic log started {DateTime.Now:yyyy-MM-dd HH:mm:ss} ===\n",
                            LogEncoding);
                        DiagLogTruncated = true;
                    }
                    File.AppendAllText(DiagLogPath,
                        $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n",
                        LogEncoding);
                }
            }
            catch
            {
                // swallow — logging MUST never crash the caller
            }
        }

        /// <summary>
        /// True when the path contains any non-ASCII character. Such paths are
        /// staged through a temp copy with an ASCII-only name before being
        /// handed to PDFium.
        /// </summary>
        static bool HasNonAsciiChars(string path)
        {
            // Any UTF-16 code unit above 127, including each half of a surrogate pair, counts as
            // non-ASCII.
            foreach (char c in path)
                if (c > 127) return true;
            return false;
        }

        /// <summary>
        /// Opens a PDF document from a file path.
        /// </summary>
        public void LoadDocument(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("PDF file not found.", filePath);

            // Closing first releases any previous document, cache and temp copy, even when the new
            // open fails.
            Close();

            try
            {
                // Stage non-ASCII paths through a temp-copy so the library only ever sees ASCII.
                string pathOnDisk = filePath;
                // A GUID-based name keeps the staged path ASCII. The original extension is kept
                // and is assumed to be ASCII too.
                if (HasNonAsciiChars(filePath))
                {
                    string ext = Path.GetExtension(filePath);
                    _tempCopyPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"Eagle_tmp_{Guid.NewGuid():N}{ext}");
                    File.Copy(filePath, _tempCopyPath, overwrite: true);
                    pathOnDisk = _tempCopyPath;
                }

                _doc = new PdfDocument(pathOnDisk);
                // _filePath holds the user's original path, not the staged copy, so callers never
                // see the temp name.
                _filePath = filePath;

                // Diagnostic: log /Rotate for each page. Runs once per document
                // load, costs one native call per page (O(pages)).
                try
                {
                    int pages = _doc.Pages.Count;
                    var rots = new int[pages];
                    for (int i = 0; i < pages; i++)
                    {
                        try
                        {
                            rots[i] = PDFiumSharp.Native.fpdf_edit.FPDFPageGetRotation(_doc.Pages[i].NativeObject);
                        }
                        catch { rots[i] = -1; }
                    }
                    LogToFile($"LoadDocument: {pages} pages, /Rotate values = [{string.Join(",", rots)}] (0=normal,1=90,2=180,3=270)");
                }
                catch (Exception ex)
                {
                    LogToFile($"LoadDocument: rotation log failed: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                // All open failures are wrapped in one exception type. After a failure, _doc stays
                // null, but a staged temp copy may remain until the next Close.
                throw new InvalidOperationException($"Failed to open PDF: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Renders a page to an SKBitmap at the given DPI.
        /// Uses PDFium's native Render() path.
        /// </summary>
        public SKBitmap RenderPage(int pageIndex, float dpi = 150)
        {
            if (_doc == null)
                throw new InvalidOperationException("No document loaded.");
            if (pageIndex < 0 || pageIndex >= _doc.Pages.Count)
                throw new ArgumentOutOfRangeException(nameof(pageIndex));

            // DPI is rounded to an integer for the cache key, so 149.6 and 150.4 share one entry,
            // rendered at whichever DPI came first.
            int dpiKey = (int)Math.Round(dpi);
            var cacheKey = (pageIndex, dpiKey);
            if (_cache.TryGetValue(cacheKey, out var cached))
                return cached;

            var page = _doc.Pages[pageIndex];
            // Points are converted to pixels at this DPI and truncated. A 612-point page at 150
            // DPI is 1275 pixels wide. Each side is at least 1 pixel.
            int width = (int)(page.Width * dpi / 72.0);
            int height = (int)(page.Height * dpi / 72.0);
            width = Math.Max(1, width);
            height = Math.Max(1, height);

            using var pdfBitmap = new PDFiumBitmap(width, height, true);
            // White background
            pdfBitmap.FillRectangle(0, 0, width, height, (PDFiumSharp.Types.PDFiumColor)0xFFFFFFFF);

            var rect = new PDFiumSharp.RectangleInt32(0, 0, width, height, false);
            page.Render(pdfBitmap, rect,
                PageOrientations.Normal,
                RenderingFlags.Annotations | RenderingFlags.LcdText);

            // Convert BGRA bitmap → SKBitmap
            var skBitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            int rowBytes = width * 4;
            int totalBytes = rowBytes * height;
            byte[] managedBuffer = new byte[totalBytes];
            System.Runtime.InteropServices.Marshal.Copy(pdfBitmap.Scan0, managedBuffer, 0, totalBytes);
            // Copying assumes the stride is exactly width × 4 in both buffers. The data goes
            // through a managed array because it moves between two native buffers.
            System.Runtime.InteropServices.Marshal.Copy(managedBuffer, 0, skBitmap.GetPixels(), totalBytes);

            // Evict if cache full
            if (_cache.Count >= MaxCacheEntries)
            {
                // Dictionary order is not guaranteed to be insertion order after removals, so this
                // evicts an arbitrary entry rather than a strict oldest one.
                var firstKey = _cache.Keys.First();
                if (_cache.TryGetValue(firstKey, out var oldBmp))
                {
                    // Eviction disposes the bitmap, so any caller still holding it from an earlier
                    // RenderPage call gets a disposed object.
                    oldBmp.Dispose();
                    _cache.Remove(firstKey);
                }
            }

            _cache[cacheKey] = skBitmap;
            return skBitmap;
        }

        /// <summary>
        /// Renders a page to a WPF BitmapSource for display in WPF Image controls.
        /// </summary>
        public BmpSource RenderPageAsBitmapSource(int pageIndex, float dpi = 150)
        {
            // Unlike RenderPage, this method returns null instead of throwing and never uses the
            // cache.
            if (_doc == null) return null;
            if (pageIndex < 0 || pageIndex >= _doc.Pages.Count) return null;

            var page = _doc.Pages[pageIndex];
            int width = Math.Max(1, (int)(page.Width * dpi / 72.0));
            int height = Math.Max(1, (int)(page.Height * dpi / 72.0));

            using var pdfBitmap = new PDFiumBitmap(width, height, true);
            pdfBitmap.FillRectangle(0, 0, width, height, (PDFiumSharp.Types.PDFiumColor)0xFFFFFFFF);

            var rect = new PDFiumSharp.RectangleInt32(0, 0, width, height, false);
            page.Render(pdfBitmap, rect,
                PageOrientations.Normal,
                RenderingFlags.Annotations | RenderingFlags.LcdText);

            int stride = width * 4;
            int totalBytes = stride * height;
            byte[] buffer = new byte[totalBytes];
            System.Runtime.InteropServices.Marshal.Copy(pdfBitmap.Scan0, buffer, 0, totalBytes);

            // The 96 DPI metadata makes WPF show one device-independent unit per pixel, whatever
            // DPI was rendered.
            var wpfBmp = BmpSource.Create(
                width, height, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32,
                null, buffer, stride);
            // Freezing makes the bitmap immutable, so it can be handed to other threads and to the
            // UI.
            wpfBmp.Freeze();

            return wpfBmp;
        }

        /// <summary>
        /// Gets the width and height of a page in PDF points (1/72 inch).
        /// </summary>
        public SizeF GetPageSize(int pageIndex)
        {
            if (_doc == null)
                throw new InvalidOperationException("No document loaded.");
            if (pageIndex < 0 || pageIndex >= _doc.Pages.Count)
                throw new ArgumentOutOfRangeException(nameof(pageIndex));

            var page = _doc.Pages[pageIndex];
            return new SizeF((float)page.Width, (float)page.Height);
        }

        /// <summary>Invalidates the cache for a specific page.</summary>
        public void InvalidatePage(int pageIndex)
        {
            // The keys are copied first because entries are removed while iterating.
            foreach (var key in _cache.Keys.Where(k => k.pageIndex == pageIndex).ToList())
            {
                if (_cache.TryGetValue(key, out var bmp))
                    bmp.Dispose();
                _cache.Remove(key);
            }
        }

        /// <summary>Invalidates all cached renders.</summary>
        public void InvalidateAll()
        {
            foreach (var bmp in _cache.Values)
                bmp.Dispose();
            _cache.Clear();
        }

        /// <summary>Disposes all resources.</summary>
        public void Close()
        {
            // The cache is cleared before the document is disposed, so no bitmap outlives the
            // document it came from.
            InvalidateAll();
            _doc?.Dispose();
            _doc = null;
            _filePath = null;

            // Clean up the temp-copy used for non-ASCII paths
            if (_tempCopyPath != null)
            {
                // A failed delete is ignored, for example when the file is still locked. The path
                // is forgotten either way.
                try { File.Delete(_tempCopyPath); } catch { }
                _tempCopyPath = null;
            }
        }

        public void Dispose()
        {
            Close();
            // There is no finalizer shown; this only tells the runtime that cleanup has been done.
            GC.SuppressFinalize(this);
        }
    }
}
