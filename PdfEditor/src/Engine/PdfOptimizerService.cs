using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Shrinks an existing PDF's on-disk size by:
    ///
    ///   1. Downsampling embedded raster images whose pixel resolution
    ///      is significantly higher than the target DPI, given the page
    ///      dimensions on which they're placed. This is the biggest
    ///      size win on scanned-document PDFs (the common case).
    ///
    ///   2. Stripping /Thumb page thumbnails, which viewers render
    ///      fine without but that scanners often leave behind.
    ///
    /// Text and vector content aren't touched — we want pixel-perfect
    /// fidelity for those. Streams stored without a filter are
    /// Flate-compressed (lossless) when RecompressContentStreams is set.
    ///
    /// Pure C# + existing PdfSharpCore + ImageSharp deps — no new
    /// third-party binaries to ship.
    /// </summary>
    public class PdfOptimizerService
    {
        /// <summary>
        /// Options the user can tweak from the UI. Defaults: 150 DPI
        /// max for embedded images, JPEG quality 85.
        /// </summary>
        public sealed class OptimizeOptions
        {
            /// <summary>
            /// This is compared against the estimated effective DPI of each image, with a 15%
            /// tolerance applied in ProcessImage.
            /// </summary>
            public int TargetImageDpi { get; set; } = 150;
            /// <summary>
            /// Values are clamped to the range 1 to 100 in EncodeJpeg, so out-of-range input never
            /// reaches the encoder.
            /// </summary>
            public int JpegQuality { get; set; } = 85;
            public bool DownsampleImages { get; set; } = true;
            public bool StripThumbnails { get; set; } = true;
            public bool RecompressContentStreams { get; set; } = true;
        }

        /// <summary>
        /// What <see cref="Optimize"/> reports back so the UI can show
        /// "X MB → Y MB" and warn the user if nothing changed.
        /// </summary>
        public sealed class OptimizeResult
        {
            public bool Success { get; set; }
            public string OutputPath { get; set; }
            public long OriginalBytes { get; set; }
            public long NewBytes { get; set; }
            public int ImagesInspected { get; set; }
            public int ImagesDownsampled { get; set; }
            public int ImagesSkippedUnsupported { get; set; }
            public int ThumbnailsStripped { get; set; }
            public string Error { get; set; }
            public List<string> Warnings { get; } = new List<string>();
            /// <summary>
            /// Returns 0 for an empty or unmeasured source to avoid dividing by zero. The value
            /// goes negative when the output grew; for example, 1,000 to 1,200 bytes gives -20.
            /// </summary>
            public double PercentSaved =>
                OriginalBytes > 0 ? (1.0 - (double)NewBytes / OriginalBytes) * 100.0 : 0;
        }

        /// <summary>
        /// Margin assumed on each side of a page when estimating how many
        /// inches wide a placed image is displayed; also the lower bound
        /// of that estimate. We don't actually parse page layout here —
        /// estimating from the page's declared point size is good enough
        /// for the DPI math we need to make the downsample decision.
        /// </summary>
        private const double AssumedPageMarginInches = 0.5;

        public OptimizeResult Optimize(string srcPath, string dstPath, OptimizeOptions options = null)
        {
            // A null options argument means all defaults: 150 DPI, quality 85, and every step
            // turned on.
            if (options == null) options = new OptimizeOptions();
            var result = new OptimizeResult { OutputPath = dstPath };
            // A missing source returns a result with Success false and an Error instead of
            // throwing. Callers check Success.
            if (!File.Exists(srcPath))
            {
                result.Error = "Source file not found.";
                return result;
            }

            try
            {
                var info = new FileInfo(srcPath);
                // The original size is taken before opening the document, so PercentSaved compares
                // against the untouched file.
                result.OriginalBytes = info.Length;

                using (var doc = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify))
                {
                    // ── 1. Strip page thumbnails ────────────────────
                    if (options.StripThumbnails)
                    {
                        // Thumbnails are removed before the image pass. A stripped /Thumb is never
                        // visited here because only /Resources/XObject is walked.
                        foreach (var page in doc.Pages)
                        {
                            if (page.Elements.ContainsKey("/Thumb"))
                            {
                                page.Elements.Remove("/Thumb");
                                result.ThumbnailsStripped++;
                            }
                        }
                    }

                    // ── 2. Walk + downsample image XObjects ──────────
                    if (options.DownsampleImages)
                    {
                        // Dedupe by object reference so the same image embedded
                        // on multiple pages doesn't get resampled twice.
                        var processed = new HashSet<int>();
                        foreach (var page in doc.Pages)
                        {
                            // Page width in inches is the pixel→DPI denominator;
                            // assume the rendered image fills the page minus the
                            // margins (a sensible approximation for scans).
                            var pageWidthInches = page.Width.Point / 72.0;
                            // The page width minus one inch of margin is the assumed display
                            // width, never less than half an inch. For a US Letter page, 612
                            // points is 8.5 inches, so images are assumed to be shown 7.5 inches
                            // wide.
                            var displayInches = Math.Max(AssumedPageMarginInches, pageWidthInches - (2 * AssumedPageMarginInches));

                            foreach (var obj in EnumerateImageXObjects(page))
                            {
                                // Indirect images are keyed by object number, so an image shared
                                // by several pages is resampled once. Inline dictionaries with no
                                // reference fall back to their hash code.
                                var refNum = obj.Reference?.ObjectID.ObjectNumber ?? obj.GetHashCode();
                                // Add returns false for a key already seen, so a duplicate is
                                // skipped before any decoding work.
                                if (!processed.Add(refNum)) continue;
                                // A failure on one image is counted as a skip and never aborts the
                                // whole document. Earlier images stay changed and later ones are
                                // still processed.
                                try
                                {
                                    ProcessImage(obj, displayInches, options, result);
                                }
                                catch (Exception)
                                {
                                    result.ImagesSkippedUnsupported++;
                                }
                            }
                        }
                    }

                    // When this option is false, the document's existing compression options are
                    // left as the reader set them.
                    if (options.RecompressContentStreams)
                    {
                        // Tell PdfSharpCore to compress its output streams.
                        doc.Options.CompressContentStreams = true;
                        doc.Options.NoCompression = false;
                        // Those options reach only streams the library writes anew, so each
                        // stream read without a filter is Flate-compressed here; Zip leaves a
                        // stream that has a filter as it is.
                        foreach (var obj in doc.Internals.GetAllObjects())
                            (obj as PdfDictionary)?.Stream?.Zip();
                    }

                    doc.Save(dstPath);
                    // The size is read back from disk after Save, so the figure includes the
                    // library's own overhead and compression.
                    result.NewBytes = new FileInfo(dstPath).Length;
                    result.Success = true;
                    // A larger output still counts as Success; the caller gets only a warning and
                    // chooses which file to keep.
                    if (result.NewBytes > result.OriginalBytes)
                    {
                        result.Warnings.Add(
                            $"Output is larger than source ({result.NewBytes:N0} vs {result.OriginalBytes:N0} bytes). " +
                            "The source was already well-optimized; consider keeping the original.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in opening, saving or measuring ends here with Success false. A
                // partial dstPath may remain on disk.
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Decide whether an image XObject needs downsampling, and if so,
        /// re-encode it as JPEG with the requested quality.
        ///
        /// Decision tree:
        ///   • Width / page inches → effective DPI.
        ///   • If the effective DPI is already ≤ target ×1.15 (a comfort
        ///     margin so we don't waste time on images that are barely
        ///     over the line), skip.
        ///   • Otherwise, decode the image's raw pixel data
        ///     (handles FlateDecode raw + DCTDecode JPEG inputs),
        ///     resize to the target DPI ratio, re-encode as JPEG.
        ///   • Replace the image stream + /Filter + /Width + /Height +
        ///     /BitsPerComponent in place.
        /// </summary>
        private void ProcessImage(PdfDictionary imageDict, double assumedDisplayInches,
                                  OptimizeOptions options, OptimizeResult result)
        {
            // The counter is incremented before any early return, so ImagesInspected also covers
            // images left untouched.
            result.ImagesInspected++;
            var width = imageDict.Elements.GetInteger("/Width");
            var height = imageDict.Elements.GetInteger("/Height");
            // A missing /BitsPerComponent defaults to 8, which lets a DCTDecode image without the
            // key take the normal path.
            var bpc = imageDict.Elements.ContainsKey("/BitsPerComponent")
                ? imageDict.Elements.GetInteger("/BitsPerComponent") : 8;

            // Zero or negative dimensions would make the DPI and scale arithmetic meaningless, so
            // such images are left as they are.
            if (width <= 0 || height <= 0) return;

            // Effective DPI: this is what matters for output size.
            var effectiveDpi = width / assumedDisplayInches;
            // The threshold is the target times 1.15. At 150 target, that is 172.5 DPI. A
            // 2550-pixel-wide scan on a 7.5-inch display is 340 DPI and is downsampled.
            if (effectiveDpi <= options.TargetImageDpi * 1.15)
                return; // Already at or below target — leave alone.

            // No-decoder for masked images — leave alone
            // (we'd have to handle SMask, which adds
            // complexity we don't need for the typical scan-doc case).
            if (imageDict.Elements.ContainsKey("/SMask"))
            {
                result.ImagesSkippedUnsupported++;
                return;
            }

            // Filter chain we know how to decode: FlateDecode (raw samples)
            // or DCTDecode (standard JPEG).
            byte[] pixelBytes = null;
            bool isGrayscale = false;
            // An empty name means either no filter at all or a chain of filters. Only the empty
            // case with raw samples is handled below.
            string filter = ReadFilterName(imageDict);
            switch (filter)
            {
                case "/DCTDecode":
                    pixelBytes = LoadJpegAsRgb(imageDict.Stream.Value, out isGrayscale);
                    break;
                // Raw or Flate samples are read through UnfilteredValue, so they arrive already
                // decompressed. They must be tightly packed 8-bit rows for LoadPixelData to
                // interpret them.
                case "" or "/FlateDecode":
                    // Raw image data. Detect grayscale vs RGB by colour space
                    // and bit depth.
                    if (bpc != 8)
                    {
                        result.ImagesSkippedUnsupported++;
                        return; // 1-bit, 4-bit, 16-bit raw unsupported for now
                    }
                    var colorSpace = ReadColorSpaceName(imageDict);
                    // Only named device spaces are accepted. Indexed, ICC-based and CMYK images
                    // fall through to the skip, because their bytes are not RGB or gray samples.
                    if (colorSpace == "/DeviceRGB")
                    {
                        pixelBytes = imageDict.Stream.UnfilteredValue;
                        isGrayscale = false;
                    }
                    else if (colorSpace == "/DeviceGray")
                    {
                        pixelBytes = imageDict.Stream.UnfilteredValue;
                        isGrayscale = true;
                    }
                    else
                    {
                        result.ImagesSkippedUnsupported++;
                        return;
                    }
                    break;
                default:
                    result.ImagesSkippedUnsupported++;
                    return;
            }

            if (pixelBytes == null)
            {
                result.ImagesSkippedUnsupported++;
                return;
            }

            // Compute target dimensions.
            var scale = options.TargetImageDpi / effectiveDpi;
            var newWidth = Math.Max(1, (int)Math.Round(width * scale));
            var newHeight = Math.Max(1, (int)Math.Round(height * scale));

            // This guards against rounding that would produce an image no smaller in either
            // dimension; such an image is left as it is.
            if (newWidth >= width || newHeight >= height)
                return;

            // Decode + resize + re-encode.
            byte[] outBytes;
            if (isGrayscale)
            {
                // The width and height are the original ones, so the buffer length must equal
                // width × height × 1 for gray, or × 3 for RGB. A mismatch throws, and the caller
                // counts it as a skip.
                using (var img = Image.LoadPixelData<L8>(pixelBytes, width, height))
                {
                    img.Mutate(x => x.Resize(newWidth, newHeight));
                    outBytes = EncodeJpeg(img, options.JpegQuality);
                }
            }
            else
            {
                using (var img = Image.LoadPixelData<Rgb24>(pixelBytes, width, height))
                {
                    img.Mutate(x => x.Resize(newWidth, newHeight));
                    outBytes = EncodeJpeg(img, options.JpegQuality);
                }
            }

            // Only commit if the encoded JPEG actually saved space (a
            // bright diagram with few colours can balloon when re-encoded
            // as JPEG at high quality — bail and keep the original).
            var origLen = imageDict.Stream.Value?.Length ?? 0;
            // An empty original length disables this check, so the re-encoded data is always kept
            // in that case.
            if (origLen > 0 && outBytes.Length >= origLen)
                return;

            // All describing entries are rewritten together with the stream, so the dictionary
            // matches the new JPEG's size, depth and colour. Stale /DecodeParms belonged to the
            // old filter.
            imageDict.Stream.Value = outBytes;
            imageDict.Elements.SetName("/Filter", "/DCTDecode");
            imageDict.Elements.Remove("/DecodeParms");
            imageDict.Elements.SetInteger("/Width", newWidth);
            imageDict.Elements.SetInteger("/Height", newHeight);
            imageDict.Elements.SetInteger("/BitsPerComponent", 8);
            // The colour space is forced to match what was encoded, which may replace the original
            // colour space of a JPEG input.
            imageDict.Elements.SetName("/ColorSpace", isGrayscale ? "/DeviceGray" : "/DeviceRGB");
            imageDict.Elements.SetInteger("/Length", outBytes.Length);
            result.ImagesDownsampled++;
        }

        // ── Helpers ───────────────────────────────────────────────

        /// <summary>
        /// Yield every PdfDictionary in the page's
        /// /Resources/XObject dictionary that has /Subtype /Image. Doesn't
        /// chase /Form XObjects — images inside form XObjects are
        /// rare in scanner output and would need their own Resources
        /// dict pass.
        /// </summary>
        private static IEnumerable<PdfDictionary> EnumerateImageXObjects(PdfPage page)
        {
            // Only the page's own /Resources is read. Resources that the page inherits from its
            // parent pages are not looked at here.
            var resources = ((PdfDictionary)page).Elements.GetDictionary("/Resources");
            if (resources == null) yield break;
            var xObjectDict = resources.Elements.GetDictionary("/XObject");
            if (xObjectDict == null) yield break;
            // The key list is copied first, so the dictionary can be enumerated while callers
            // modify the returned images.
            foreach (var name in xObjectDict.Elements.Keys.ToList())
            {
                var item = xObjectDict.Elements[name];
                PdfDictionary imgDict = null;
                // Entries may be indirect references or direct dictionaries; both are unwrapped to
                // the image dictionary.
                if (item is PdfReference r && r.Value is PdfDictionary rd) imgDict = rd;
                else if (item is PdfDictionary d) imgDict = d;
                // Entries without a stream are excluded because ProcessImage reads Stream
                // unconditionally.
                if (imgDict?.Stream != null && imgDict.Elements.GetName("/Subtype") == "/Image")
                    yield return imgDict;
            }
        }

        private static string ReadFilterName(PdfDictionary imageDict)
        {
            if (!imageDict.Elements.ContainsKey("/Filter")) return "";
            var f = imageDict.Elements["/Filter"];
            // Filter is either a single PdfName or a PdfArray (chained).
            if (f is PdfName n) return n.Value;
            // A one-element filter array is treated like a single name. Longer chains return an
            // empty string.
            if (f is PdfArray arr && arr.Elements.Count == 1 && arr.Elements[0] is PdfName nn) return nn.Value;
            return "";
        }

        private static string ReadColorSpaceName(PdfDictionary imageDict)
        {
            if (!imageDict.Elements.ContainsKey("/ColorSpace")) return "";
            var cs = imageDict.Elements["/ColorSpace"];
            if (cs is PdfName n) return n.Value;
            return "";
        }

        /// <summary>
        /// Returns tightly packed pixel bytes in the JPEG's own dimensions: 1 byte per pixel for
        /// gray, 3 for RGB.
        /// </summary>
        private static byte[] LoadJpegAsRgb(byte[] jpegBytes, out bool isGrayscale)
        {
            using (var img = Image.Load(jpegBytes))
            {
                // Any decoded format with 8 bits per pixel is treated as single-channel gray.
                // Everything else is converted to 24-bit RGB.
                isGrayscale = img.PixelType.BitsPerPixel == 8; // L8 if grayscale, else Rgb24
                if (isGrayscale)
                {
                    using (var grImg = img.CloneAs<L8>())
                    {
                        var buf = new byte[grImg.Width * grImg.Height];
                        grImg.CopyPixelDataTo(buf);
                        return buf;
                    }
                }
                else
                {
                    using (var rgbImg = img.CloneAs<Rgb24>())
                    {
                        var buf = new byte[rgbImg.Width * rgbImg.Height * 3];
                        rgbImg.CopyPixelDataTo(buf);
                        return buf;
                    }
                }
            }
        }

        private static byte[] EncodeJpeg<TPixel>(Image<TPixel> img, int quality)
            where TPixel : unmanaged, IPixel<TPixel>
        {
            using (var ms = new MemoryStream())
            {
                // The quality is clamped to the range 1 to 100. For example, 0 becomes 1 and 150
                // becomes 100.
                var enc = new JpegEncoder { Quality = Math.Clamp(quality, 1, 100) };
                img.Save(ms, enc);
                return ms.ToArray();
            }
        }
    }
}
