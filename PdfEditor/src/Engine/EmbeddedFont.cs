using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PDFiumSharp;
using PDFiumSharp.Native;
using SkiaSharp;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Extracted embedded font metadata and glyph outlines for a single PDF text object.
    /// Extraction failures (missing glyph entries, unreadable fonts) make Build return
    /// null so callers can fall back cleanly.
    /// </summary>
    public sealed class EmbeddedFont
    {
        /// <summary>
        /// Segment type codes as returned by FPDFPathSegmentGetType; the switch below depends on
        /// these exact values.
        /// </summary>
        private const int SegmentLineTo = 0;
        private const int SegmentBezierTo = 1;
        private const int SegmentMoveTo = 2;

        public string Name { get; }
        public int Weight { get; }
        /// <summary>
        /// A weight of 600 or more counts as bold, e.g. 700 is bold and 400 is not.
        /// </summary>
        public bool IsBold => Weight >= 600;
        public int ItalicAngle { get; }
        public bool IsItalic => ItalicAngle != 0;
        public float FontSize { get; }
        public float Ascent { get; }
        public float Descent { get; }
        public bool IsExtractable { get; private set; }

        /// <summary>
        /// A charcode can map to null when outline extraction failed, so ContainsKey stops repeated
        /// extraction attempts.
        /// </summary>
        private readonly Dictionary<uint, SKPath> _glyphCache = new();
        private readonly Dictionary<uint, float> _widthCache = new();

        private EmbeddedFont(string name, int weight, int italicAngle, float fontSize, float ascent, float descent)
        {
            Name = name;
            Weight = weight;
            ItalicAngle = italicAngle;
            FontSize = fontSize;
            Ascent = ascent;
            Descent = descent;
        }

        /// <summary>
        /// Build an extracted font from the PDF text object. Returns null when no usable
        /// glyph outlines could be extracted, so callers get a clean "use the rasterised
        /// path" signal.
        /// </summary>
        internal static EmbeddedFont? Build(FpdfFontT fontHandle, float fontSize, IEnumerable<uint> charcodes)
        {
            // A non-positive size would make every metric and the 30%/40% thresholds zero, so such
            // fonts are rejected up front.
            if (fontHandle == null || fontSize <= 0) return null;
            var name = ReadFontName(fontHandle);
            var weight = fpdf_edit.FPDFFontGetWeight(fontHandle);
            int italicAngle = 0;
            fpdf_edit.FPDFFontGetItalicAngle(fontHandle, ref italicAngle);
            float ascent = 0, descent = 0;
            fpdf_edit.FPDFFontGetAscent(fontHandle, fontSize, ref ascent);
            fpdf_edit.FPDFFontGetDescent(fontHandle, fontSize, ref descent);

            var font = new EmbeddedFont(name, weight, italicAngle, fontSize, ascent, descent);

            int extractedGlyphs = 0;
            foreach (var charcode in charcodes)
            {
                // Duplicate charcodes in the input are extracted only once.
                if (font._glyphCache.ContainsKey(charcode)) continue;
                var skPath = ExtractGlyphPath(fontHandle, charcode, fontSize);
                font._glyphCache[charcode] = skPath;
                if (skPath != null && !skPath.IsEmpty) extractedGlyphs++;

                float width = 0;
                if (fpdf_edit.FPDFFontGetGlyphWidth(fontHandle, charcode, fontSize, ref width))
                    font._widthCache[charcode] = width;
            }

            // Determine whether the program actually yields geometric glyph shapes.
            // Two checks in tandem:
            //   1. Spread test -- outline bounding-box width or height range across
            //      distinct glyphs must be at least 30% of the font size. Catches the
            //      pattern where every glyph collapses to a short vertical tick of
            //      identical width.
            //   2. Reference-glyph height sanity -- the 'M' outline's bounding-box
            //      height must be at least 40% of the font size.
            float minW = float.MaxValue, maxW = 0, minH = float.MaxValue, maxH = 0;
            foreach (var kv in font._glyphCache)
            {
                var path = kv.Value;
                if (path == null || path.IsEmpty) continue;
                var bb = path.TightBounds;
                if (bb.Width  < minW) minW = bb.Width;
                if (bb.Width  > maxW) maxW = bb.Width;
                if (bb.Height < minH) minH = bb.Height;
                if (bb.Height > maxH) maxH = bb.Height;
            }
            // With no non-empty glyph, maxW stays 0 and both ranges become 0 instead of a negative
            // value from float.MaxValue.
            float wRange = maxW > 0 ? maxW - minW : 0f;
            float hRange = maxH > 0 ? maxH - minH : 0f;
            // Either dimension suffices: at fontSize 10, one glyph 2 wide and another 5.5 wide
            // gives wRange 3.5, which clears the 3.0 limit.
            bool spreadOk = wRange >= fontSize * 0.3f || hRange >= fontSize * 0.3f;

            // If 'M' was not requested or has no outline, this check passes and only the spread
            // test applies.
            bool mProbeOk = true;
            if (font._glyphCache.TryGetValue('M', out var mPath) && mPath != null && !mPath.IsEmpty)
            {
                mProbeOk = mPath.TightBounds.Height >= fontSize * 0.4f;
            }

            font.IsExtractable = extractedGlyphs > 0 && spreadOk && mProbeOk;

            // Diagnostic breadcrumb so we can correlate visual output with what the
            // extractor is deciding for each font the editor sees.
            PdfRenderEngine.LogToFile(
                $"EmbeddedFont.Build '{name}' fontSize={fontSize:F2} " +
                $"extracted={extractedGlyphs} wRange={wRange:F2} hRange={hRange:F2} " +
                $"mProbeOk={mProbeOk} -> IsExtractable={font.IsExtractable}");
            // Rejected fonts return null so callers use the rasterised path instead of drawing
            // degenerate outlines.
            if (!font.IsExtractable) return null;
            return font;
        }

        public SKPath? GetGlyphPath(uint charcode)
        {
            return _glyphCache.TryGetValue(charcode, out var path) ? path : null;
        }

        public float GetGlyphWidth(uint charcode)
        {
            return _widthCache.TryGetValue(charcode, out var w) ? w : 0f;
        }

        /// <summary>
        /// Adds glyphs beyond the initial set using the size the font was built with, so new
        /// outlines match cached ones in scale.
        /// </summary>
        internal void EnsureGlyph(FpdfFontT fontHandle, uint charcode)
        {
            if (_glyphCache.ContainsKey(charcode)) return;
            _glyphCache[charcode] = ExtractGlyphPath(fontHandle, charcode, FontSize);
            float w = 0;
            if (fpdf_edit.FPDFFontGetGlyphWidth(fontHandle, charcode, FontSize, ref w))
                _widthCache[charcode] = w;
        }

        private static unsafe string ReadFontName(FpdfFontT fontHandle)
        {
            // A first call with no buffer only reports the required size, including the trailing
            // NUL.
            var len = fpdf_edit.FPDFFontGetFontName(fontHandle, null, 0);
            if (len == 0) return "";
            var buffer = new sbyte[(int)len];
            fixed (sbyte* ptr = buffer)
            {
                fpdf_edit.FPDFFontGetFontName(fontHandle, ptr, len);
            }
            // FPDFFontGetFontName writes (len-1) chars followed by a NUL.
            // The length reported is the buffer size INCLUDING the NUL.
            int textLen = buffer.Length;
            while (textLen > 0 && buffer[textLen - 1] == 0) textLen--;
            var bytes = new byte[textLen];
            for (int i = 0; i < textLen; i++) bytes[i] = (byte)buffer[i];
            return Encoding.UTF8.GetString(bytes);
        }

        private static SKPath? ExtractGlyphPath(FpdfFontT fontHandle, uint charcode, float fontSize)
        {
            var glyphPath = fpdf_edit.FPDFFontGetGlyphPath(fontHandle, charcode, fontSize);
            if (glyphPath == null) return null;
            try
            {
                var segmentCount = fpdf_edit.FPDFGlyphPathCountGlyphSegments(glyphPath);
                // Zero segments means a blank glyph such as a space; null keeps it apart from real
                // outlines.
                if (segmentCount <= 0) return null;

                var path = new SKPath();
                var pointBuffer = new PointF[3];
                int bufferedCount = 0;

                for (int i = 0; i < segmentCount; i++)
                {
                    var seg = fpdf_edit.FPDFGlyphPathGetGlyphPathSegment(glyphPath, i);
                    if (seg == null) continue;

                    int segType = fpdf_edit.FPDFPathSegmentGetType(seg);
                    float x = 0, y = 0;
                    if (!fpdf_edit.FPDFPathSegmentGetPoint(seg, ref x, ref y)) continue;
                    bool closeRequested = fpdf_edit.FPDFPathSegmentGetClose(seg);

                    // FPDF glyph path space is em space (1 = one em) with Y pointing UP. Points
                    // are scaled to the font size, like the widths and ascent. SKPath
                    // is Y-DOWN at the point we render, so every emitted point is negated
                    // to keep glyph outlines right-side-up in the baked overlay.
                    x *= fontSize;
                    var yFlip = -y * fontSize;

                    // PDFium segment types:
                    //   moveto  -> MoveTo
                    //   lineto  -> LineTo
                    //   bezier  -> collect three control points, then CubicTo
                    switch (segType)
                    {
                        case SegmentMoveTo:
                            path.MoveTo(x, yFlip);
                            bufferedCount = 0;
                            break;
                        case SegmentLineTo:
                            path.LineTo(x, yFlip);
                            bufferedCount = 0;
                            break;
                        case SegmentBezierTo:
                            // Bezier points arrive one per segment; three in a row form a single
                            // cubic. Other segment types reset the buffer so a stray partial curve
                            // never carries over.
                            pointBuffer[bufferedCount++] = new PointF(x, yFlip);
                            if (bufferedCount == 3)
                            {
                                path.CubicTo(
                                    pointBuffer[0].X, pointBuffer[0].Y,
                                    pointBuffer[1].X, pointBuffer[1].Y,
                                    pointBuffer[2].X, pointBuffer[2].Y);
                                bufferedCount = 0;
                            }
                            break;
                        default:
                            bufferedCount = 0;
                            break;
                    }

                    // Close is applied after the segment's point so the closing edge runs back to
                    // the contour start.
                    if (closeRequested) path.Close();
                }

                // A path with only skipped or failed segments is disposed here so the caller never
                // holds an empty native path.
                if (path.IsEmpty) { path.Dispose(); return null; }
                return path;
            }
            catch
            {
                return null;
            }
        }
    }
}
