/*
 * Matches PDFium text objects on one page to already-extracted text blocks by overlapping bounds
 * and font size. It then gives each matched block that has no font yet a font built from the
 * object's PDFium font handle. Fonts are cached per call under a key of font identity and size
 * rounded to 0.1 pt, and the set of character codes behind a cache entry grows as more blocks
 * share it. Block boxes are compared in a Y-down system, using the caller's page height to flip
 * PDFium's Y-up bounds. Every error is swallowed, and block assignments made before the error stay
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using PDFiumSharp;
using PDFiumSharp.Native;
using PdfEditor.Engine.Models;

namespace PdfEditor.Engine
{
    public class PdfiumFontExtractor
    {
        /// <summary>
        /// The printable ASCII codes 32-126 (95 values), seeded into every new code set.
        /// </summary>
        private static readonly uint[] DefaultCharcodes = BuildDefaultCharcodes();

        private static uint[] BuildDefaultCharcodes()
        {
            var list = new List<uint>(96);
            for (uint i = 32u; i < 127u; i++) list.Add(i);
            return list.ToArray();
        }

        /// <summary>
        /// Wyciąga fonty obiektów tekstowych z PDFium i przypisuje je do pasujących bloków tekstowych.
        /// </summary>
        public void AttachFonts(string filePath, int pageIndex, List<PdfTextBlock> blocks, float pageHeightPts)
        {
            if (blocks == null || blocks.Count == 0) return;

            try
            {
                using var doc = new PdfDocument(filePath);
                // An out-of-range page index returns quietly, just like the empty-block case.
                if (pageIndex < 0 || pageIndex >= doc.Pages.Count) return;
                var page = doc.Pages[pageIndex];
                var pageHandle = page.NativeObject;

                int objCount = fpdf_edit.FPDFPageCountObjects(pageHandle);
                if (objCount <= 0) return;

                var extractedFonts = new Dictionary<(nint, float), EmbeddedFont>();
                var extractedCodes = new Dictionary<(nint, float), HashSet<uint>>();

                for (int i = 0; i < objCount; i++)
                {
                    var obj = fpdf_edit.FPDFPageGetObject(pageHandle, i);
                    if (obj == null) continue;

                    var type = fpdf_edit.FPDFPageObjGetType(obj);
                    if (type != 1) continue; // 1 = Text

                    var fontHandle = fpdf_edit.FPDFTextObjGetFont(obj);
                    if (fontHandle == null) continue;

                    float fsz = 0;
                    fpdf_edit.FPDFTextObjGetFontSize(obj, ref fsz);

                    // Bounds PDFium mają Y w górę; przeliczamy górną krawędź na układ z Y w dół.
                    float l = 0, b = 0, r = 0, t = 0;
                    if (!fpdf_edit.FPDFPageObjGetBounds(obj, ref l, ref b, ref r, ref t)) continue;

                    // Despite its name, this is the object's top edge measured down from the top
                    // of the page: with a page height of 792 and t = 700 it is 92, and the
                    // rectangle extends t - b downward from there.
                    float bottomDown = pageHeightPts - t;
                    var objRect = new RectangleF(l, bottomDown, r - l, t - b);
                    // A reported size of 1.5 or less, including 0 when the size query fails, is
                    // replaced by the box height.
                    float rapidFontSize = fsz > 1.5f ? fsz : (t - b);

                    var bestBlock = FindBestBlockMatch(blocks, objRect, rapidFontSize);
                    if (bestBlock != null)
                    {
                        // Keeps the first matching object's index, so later objects that match the
                        // same block do not overwrite it.
                        if (bestBlock.PdfiumPageObjIndex < 0)
                            bestBlock.PdfiumPageObjIndex = i;

                        // Only the first matching object decides a block's font, because blocks
                        // that already have one are skipped.
                        if (bestBlock.Font == null)
                        {
                            float resolvedSz = bestBlock.FontSize > 0 ? bestBlock.FontSize : Math.Max(t - b, 6.0f);
                            var fontKey = ResolveFontKey(fontHandle);
                            // Rounding to 0.1 lets sizes like 11.96 and 12.04 share one cache
                            // entry at 12.0.
                            var cacheKey = (fontKey, MathF.Round(resolvedSz, 1));
                            // Precyzyjnie wyznaczamy zbiór charkodów do wyciągnięcia.
                            // Zbiór pokrywa: ASCII printable (default 32..126) UNION glifów faktycznie występujących w bloku.
                            if (!extractedCodes.TryGetValue(cacheKey, out var needed))
                            {
                                needed = new HashSet<uint>(DefaultCharcodes);
                                extractedCodes[cacheKey] = needed;
                            }
                            var s = bestBlock.Text;
                            bool added = false;
                            // Chars are added as UTF-16 code units; added becomes true only when a
                            // code was new to the set.
                            for (int k = 0; k < s.Length; k++) added |= needed.Add((uint)s[k]);
                            // A new code forces a rebuild from the whole grown set and replaces
                            // the cache entry, while blocks given the earlier instance keep it.
                            if (added || !extractedFonts.TryGetValue(cacheKey, out var emf))
                            {
                                emf = EmbeddedFont.Build(fontHandle, resolvedSz, needed);
                                extractedFonts[cacheKey] = emf;
                            }
                            bestBlock.Font = emf;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scores each overlapping block by intersection area over the smaller of the two areas
        /// (each floored at 1), then scales that by the ratio of the smaller font size to the
        /// larger when the block has a size.
        /// </summary>
        private static PdfTextBlock? FindBestBlockMatch(List<PdfTextBlock> blocks, RectangleF objRect, float fontSize)
        {
            PdfTextBlock? best = null;
            float maxScore = 0;

            foreach (var block in blocks)
            {
                var bbRectF = block.BoundingBox;
                float inter = IntersectionArea(bbRectF, objRect);
                if (inter <= 0) continue;

                float areaBB = Math.Max(bbRectF.Width * bbRectF.Height, 1);
                float areaObj = Math.Max(objRect.Width * objRect.Height, 1);
                // E.g. a 500 pt² object lying fully inside a 1000 pt² block scores 500/500 = 1.0;
                // with sizes 10 and 12 this becomes 0.83.
                float score = inter / Math.Min(areaBB, areaObj);

                if (block.FontSize > 0)
                {
                    float sizeRatio = Math.Min(fontSize, block.FontSize) / Math.Max(fontSize, block.FontSize);
                    score *= sizeRatio;
                }

                // Because the comparison is strictly greater, the earliest block wins a tie, and a
                // score of 0.2 or less never wins, so a weak overlap leaves the object unassigned.
                if (score > maxScore && score > 0.2f)
                {
                    maxScore = score;
                    best = block;
                }
            }
            return best;
        }

        /// <summary>
        /// Works on Y-down rectangles where Top is the smaller Y; e.g. (0,0,10,10) and (5,5,10,10)
        /// overlap 5 by 5, giving 25.
        /// </summary>
        private static float IntersectionArea(RectangleF a, RectangleF b)
        {
            float l = Math.Max(a.Left, b.Left);
            float t = Math.Max(a.Top, b.Top);
            float r = Math.Min(a.Right, b.Right) - l;
            float btm = Math.Min(a.Bottom, b.Bottom) - t;
            if (r <= 0 || btm <= 0) return 0;
            return r * btm;
        }

        /// <summary>
        /// Uses the native pointer from the public __Instance property, so handles to the same font
        /// share a key. Otherwise it falls back to a hash of the handle's ToString text, which is
        /// stable only within the current process; that is enough, since the cache lives for a
        /// single call.
        /// </summary>
        private static nint ResolveFontKey(FpdfFontT fontHandle)
        {
            try
            {
                var field = fontHandle.GetType().GetProperty("__Instance", BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    var val = field.GetValue(fontHandle);
                    if (val is nint n) return n;
                }
            }
            catch { }
            return new IntPtr(fontHandle.ToString()?.GetHashCode() ?? 0);
        }
    }
}
