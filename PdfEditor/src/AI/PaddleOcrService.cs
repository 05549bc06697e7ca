using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using PaddleOCRSharp;

namespace PdfEditor.AI
{
    /// <summary>
    /// Wraps the PaddleOCR engine for text recognition, with a second engine
    /// instance tuned for handwriting.
    /// </summary>
    public sealed class PaddleOcrService : IDisposable
    {
        private PaddleOCREngine? _engine;
        private PaddleOCREngine? _handwritingEngine;
        private bool _initialized;
        private bool _handwritingInitialized;
        private readonly object _lock = new();

        /// <summary>
        /// Call once at app startup (or lazily before first use).
        /// </summary>
        public void Initialize()
        {
            // The flag is checked again inside the lock so that concurrent first calls build only
            // one engine.
            if (_initialized) return;
            lock (_lock)
            {
                if (_initialized) return;
                try
                {
                    OCRModelConfig? config = null; // uses built-in models
                    _engine = new PaddleOCREngine(config, BuildPrintParameter());
                    _initialized = true;
                }
                catch (Exception)
                {
                    // Don't crash the app if models aren't available
                    _engine = null;
                    // A failure leaves the flag false, so every later recognition call retries
                    // building the engine.
                    _initialized = false;
                }
            }
        }

        /// <summary>
        /// Lazily initializes a second engine instance wired for handwriting.
        /// Thresholds are kept lower so faint ink produces a detection box.
        /// Kept separate from the print engine so each keeps its own parameters.
        /// </summary>
        private void InitializeHandwriting()
        {
            if (_handwritingInitialized) return;
            lock (_lock)
            {
                if (_handwritingInitialized) return;
                try
                {
                    OCRModelConfig? config = null;
                    _handwritingEngine = new PaddleOCREngine(config, BuildHandwritingParameter());
                    _handwritingInitialized = true;
                }
                catch (Exception)
                {
                    _handwritingEngine = null;
                    _handwritingInitialized = false;
                }
            }
        }

        /// <summary>
        /// Baseline print-mode params.
        /// </summary>
        private static OCRParameter BuildPrintParameter() => new()
        {
            use_gpu = false,
            cpu_math_library_num_threads = Math.Max(2, Environment.ProcessorCount / 2),
            enable_mkldnn = true,
            det = true,
            rec = true,
            cls = true,
            use_angle_cls = true,
            det_db_thresh = 0.3f,
            det_db_box_thresh = 0.5f,
            det_db_unclip_ratio = 1.6f,
            max_side_len = 1920,
        };

        /// <summary>
        /// Handwriting-optimized params: lower detection thresholds
        /// (ink is faint + noisy), larger unclip ratio so characters inside
        /// a stroke box don't get clipped, higher max_side_len so the engine
        /// studies the image at larger scale.
        /// </summary>
        private static OCRParameter BuildHandwritingParameter() => new()
        {
            use_gpu = false,
            cpu_math_library_num_threads = Math.Max(2, Environment.ProcessorCount / 2),
            enable_mkldnn = true,
            det = true,
            rec = true,
            cls = true,
            use_angle_cls = true,
            det_db_thresh = 0.2f,        // print uses 0.3 — catch fainter ink
            det_db_box_thresh = 0.4f,    // print uses 0.5 — accept looser text regions
            det_db_unclip_ratio = 2.0f,  // print uses 1.6 — bigger padding for cursive strokes
            max_side_len = 2560,         // print uses 1920
        };

        /// <summary>Returns true once initialization has succeeded.</summary>
        public bool IsReady => _initialized && _engine != null;

        /// <summary>
        /// Runs OCR on a System.Drawing.Bitmap.
        /// </summary>
        public PaddleOcrResult? RecognizeBitmap(Bitmap bitmap) => RecognizeBitmap(bitmap, handwriting: false);

        /// <summary>
        /// Recognize with an explicit handwriting hint. When <paramref name="handwriting"/>
        /// is true, the bitmap is preprocessed (contrast-stretched grayscale)
        /// and run through the handwriting engine.
        /// </summary>
        public PaddleOcrResult? RecognizeBitmap(Bitmap bitmap, bool handwriting)
        {
            if (handwriting)
            {
                if (!_handwritingInitialized) InitializeHandwriting();
                // Callers get null both when the engine cannot be built and when recognition
                // fails.
                if (_handwritingEngine == null) return null;

                // Preprocessing runs outside the lock because it only touches the caller's bitmap
                // and the new copy, which is disposed when this method returns.
                using var preprocessed = PreprocessForHandwriting(bitmap);
                // One lock covers both engines and Dispose, so all recognition calls run one at a
                // time.
                lock (_lock)
                {
                    try
                    {
                        var ocrResult = _handwritingEngine.DetectText(preprocessed);
                        if (ocrResult == null) return null;
                        return ConvertResult(ocrResult, preprocessed.Width, preprocessed.Height);
                    }
                    catch { return null; }
                }
            }

            if (!IsReady) Initialize();
            if (_engine == null) return null;

            lock (_lock)
            {
                try
                {
                    var ocrResult = _engine.DetectText(bitmap);
                    if (ocrResult == null) return null;
                    return ConvertResult(ocrResult, bitmap.Width, bitmap.Height);
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Preprocesses an image for handwriting recognition by:
        ///  1. Converting to grayscale
        ///  2. Stretching the grayscale range between the darkest and lightest
        ///     sampled pixels so faint ink becomes distinctly dark against the paper.
        /// </summary>
        private static Bitmap PreprocessForHandwriting(Bitmap src)
        {
            int w = src.Width, h = src.Height;
            // LockBits converts any source pixel format to 32bpp ARGB, so the loops below can rely
            // on 4 bytes per pixel stored as B, G, R, A.
            var data = src.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var bytes = new byte[data.Stride * h];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            // The pixels are already copied, so the source is unlocked before any processing and
            // is never left locked.
            src.UnlockBits(data);

            // Compute min/max grayscale so we can stretch
            int minG = 255, maxG = 0;
            // Stepping 16 bytes samples every 4th pixel and always lands on a pixel's blue byte.
            // Min and max come from this sample, so unsampled pixels can fall outside them.
            for (int i = 0; i < bytes.Length; i += 16)
            {
                int b = bytes[i], g = bytes[i + 1], r = bytes[i + 2];
                // The weights sum to 100, so gray stays within 0–255. For example, r=200, g=100,
                // b=50 gives (6000+5900+550)/100 = 124.
                int gray = (r * 30 + g * 59 + b * 11) / 100;
                if (gray < minG) minG = gray;
                if (gray > maxG) maxG = gray;
            }
            // A uniform sample gives maxG == minG. The floor of 1 avoids division by zero, and
            // every pixel then maps to 0 or is clamped.
            int range = Math.Max(1, maxG - minG);

            // Second pass: write stretched grayscale as an RGB bitmap
            var dst = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var dstData = dst.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            var dstBytes = new byte[dstData.Stride * h];
            // Source and destination have the same width and format, so one byte index serves both
            // buffers.
            for (int i = 0; i + 3 < bytes.Length; i += 4)
            {
                int b = bytes[i], g = bytes[i + 1], r = bytes[i + 2];
                int gray = (r * 30 + g * 59 + b * 11) / 100;
                // With minG=40, maxG=240 (range 200), gray 140 maps to (100*255)/200 = 127.
                int stretched = ((gray - minG) * 255) / range;

                // Push near-white pixels fully to white so paper noise disappears.
                if (stretched > 204) stretched = 255;

                // The clamp is needed because an unsampled pixel darker than minG goes negative,
                // and one lighter than maxG exceeds 255.
                byte v = (byte)Math.Clamp(stretched, 0, 255);
                dstBytes[i + 0] = v;
                dstBytes[i + 1] = v;
                dstBytes[i + 2] = v;
                // Alpha is forced opaque, so any transparency in the source is dropped.
                dstBytes[i + 3] = 255;
            }
            Marshal.Copy(dstBytes, 0, dstData.Scan0, dstBytes.Length);
            dst.UnlockBits(dstData);
            return dst;
        }

        /// <summary>
        /// Runs OCR on a byte array (raw PNG/JPG bytes — avoids temp file I/O).
        /// </summary>
        public PaddleOcrResult? RecognizeBytes(byte[] imageBytes)
        {
            if (!IsReady) Initialize();
            if (_engine == null) return null;

            lock (_lock)
            {
                try
                {
                    // The bytes are decoded a second time only to read the image size. Undecodable
                    // bytes throw and yield null.
                    var ocrResult = _engine.DetectText(imageBytes);
                    if (ocrResult == null) return null;

                    // Get image dimensions from bytes
                    var info = SkiaSharp.SKBitmap.DecodeBounds(imageBytes);
                    return ConvertResult(ocrResult, info.Width, info.Height);
                }
                catch { return null; }
            }
        }

        /// <summary>Runs OCR on a file path (PNG, JPG, BMP, TIFF).</summary>
        public PaddleOcrResult? RecognizeFile(string imagePath)
        {
            if (!IsReady) Initialize();
            // A missing file returns null before any engine call.
            if (_engine == null || !File.Exists(imagePath)) return null;

            lock (_lock)
            {
                try
                {
                    var ocrResult = _engine.DetectText(imagePath);
                    if (ocrResult == null) return null;
                    using var bmp = new Bitmap(imagePath);
                    return ConvertResult(ocrResult, bmp.Width, bmp.Height);
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Converts a WPF BitmapSource to a byte array and runs OCR on it.
        /// </summary>
        public PaddleOcrResult? RecognizeBitmapSource(BitmapSource bitmapSource)
        {
            if (bitmapSource == null) return null;
            try
            {
                // Convert to PNG bytes in memory
                using var ms = new MemoryStream();
                // PNG is lossless, so the pixels reach OCR unchanged.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(ms);
                // The stream must be rewound, or the Bitmap constructor would read from the end.
                ms.Position = 0;

                // System.Drawing.Bitmap from the stream
                using var drawingBmp = new System.Drawing.Bitmap(ms);
                // This path always uses the print engine, never the handwriting one.
                return RecognizeBitmap(drawingBmp);
            }
            catch { return null; }
        }

        // ── Private helpers ───────────────────────────────────────────────────

        private static PaddleOcrResult ConvertResult(OCRResult ocrResult, int imageWidth, int imageHeight)
        {
            var result = new PaddleOcrResult
            {
                FullText = ocrResult.Text ?? string.Empty,
                ImageWidth = imageWidth,
                ImageHeight = imageHeight
            };

            if (ocrResult.TextBlocks != null)
            {
                foreach (var block in ocrResult.TextBlocks)
                {
                    // Blank blocks are left out of TextBlocks, but FullText still holds the
                    // engine's full text.
                    if (string.IsNullOrWhiteSpace(block.Text)) continue;

                    // BoxPoints is List<OCRPoint>
                    var pts = block.BoxPoints;
                    // A block with fewer than 4 corner points is skipped.
                    if (pts == null || pts.Count < 4) continue;

                    // The box is the axis-aligned hull of the quad, so tilted text gets a larger
                    // box. For example, points (10,5), (50,8), (48,30), (8,27) give x=8, y=5,
                    // w=42, h=25.
                    int x = pts.Min(p => p.X);
                    int y = pts.Min(p => p.Y);
                    int x2 = pts.Max(p => p.X);
                    int y2 = pts.Max(p => p.Y);

                    // Normalized values fall back to 0 when an image dimension is 0, which avoids
                    // division by zero.
                    result.TextBlocks.Add(new PaddleOcrTextBlock
                    {
                        Text = block.Text,
                        Confidence = block.Score,
                        BoundingBox = new Rectangle(x, y, x2 - x, y2 - y),
                        // Normalized 0–1 coords
                        Nx = imageWidth > 0 ? (double)x / imageWidth : 0,
                        Ny = imageHeight > 0 ? (double)y / imageHeight : 0,
                        Nw = imageWidth > 0 ? (double)(x2 - x) / imageWidth : 0,
                        Nh = imageHeight > 0 ? (double)(y2 - y) / imageHeight : 0,
                    });
                }
            }

            return result;
        }

        public void Dispose()
        {
            // Flags are reset along with the engines, so a later recognition call builds fresh
            // engines instead of using disposed ones.
            lock (_lock)
            {
                _engine?.Dispose();
                _engine = null;
                _initialized = false;
                _handwritingEngine?.Dispose();
                _handwritingEngine = null;
                _handwritingInitialized = false;
            }
        }
    }
}
