using System;
using SkiaSharp;
using PdfSharpCore.Drawing;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Rysuje pojedyncze glify na podstawie EmbeddedFont przez PdfSharpCore.
    /// Używa XGraphics.DrawPath z XGraphicsPath konwertowanej ze SKPath.
    /// </summary>
    public class PdfGlyphPainter
    {
        /// <summary>
        /// Rysuje każdy znak tekstu używając zembedowanych ścieżek glifów.
        /// </summary>
        public bool TryDrawText(XGraphics gfx, string text, double drawX, double baselineY, EmbeddedFont font, XBrush brush)
        {
            // A null graphics object, null font or non-extractable font returns false so the
            // caller can use another way to draw.
            if (gfx == null || font == null || !font.IsExtractable)
                return false;

            // Empty text counts as drawn, even when brush is null.
            if (string.IsNullOrEmpty(text))
                return true;

            if (brush == null)
                return false;

            // Najpierw upewniamy się, że mamy wszystkie ścieżki dla wszystkich znaków
            foreach (char ch in text)
            {
                var path = font.GetGlyphPath(ch);
                if (path == null)
                {
                    return false; // Brakuje ścieżki dla jednego ze znaków - odrzucamy ścieżkę zbiorczą
                }
            }

            XGraphicsState? state = null;
            try
            {
                state = gfx.Save();

                double currentX = drawX;

                foreach (char ch in text)
                {
                    SKPath? skPath = font.GetGlyphPath(ch);
                    XGraphicsPath? gPath = ConvertSkPathToXGraphicsPath(skPath);
                    
                    // Every outline passed the check above (a blank glyph such as a space has
                    // none, so such text is never drawn here), so this does not happen.
                    if (gPath == null)
                        return false; // Pusta ścieżka glifu

                    // Each glyph gets its own saved state so its translation does not build up
                    // into the next glyph's.
                    XGraphicsState? charState = gfx.Save();
                    try
                    {
                        gfx.TranslateTransform(currentX, baselineY);
                        gfx.DrawPath(brush, gPath);
                    }
                    finally { gfx.Restore(charState); }

                    // Przesunięcie o szerokość glifu.
                    float w = font.GetGlyphWidth(ch);
                    // A missing or zero width falls back to half the font size, e.g. 5 units at
                    // size 10, so glyphs never pile up.
                    if (w <= 0) w = font.FontSize * 0.5f;
                    currentX += w;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (state != null)
                {
                    // The outer state is always restored, even after an early return, so the
                    // caller's transform stays intact.
                    try { gfx.Restore(state); } catch { }
                }
            }
        }

        /// <summary>
        /// Konwertuje SkiaSharp SKPath na PdfSharpCore XGraphicsPath.
        /// </summary>
        private XGraphicsPath? ConvertSkPathToXGraphicsPath(SKPath? skPath)
        {
            if (skPath == null || skPath.IsEmpty)
                return null;

            var xPath = new XGraphicsPath();
            // Nonzero winding fills counters of letters like O correctly when contours run in
            // opposite directions.
            xPath.FillMode = XFillMode.Winding;

            using (var iter = skPath.CreateIterator(false))
            {
                var points = new SKPoint[4];
                SKPathVerb verb;
                bool figureStarted = false;

                while ((verb = iter.Next(points)) != SKPathVerb.Done)
                {
                    switch (verb)
                    {
                        case SKPathVerb.Move:
                            // A new Move without a Close shuts the open figure first so two
                            // contours never join.
                            if (figureStarted)
                            {
                                xPath.CloseFigure();
                            }
                            xPath.StartFigure();
                            figureStarted = true;
                            break;

                        case SKPathVerb.Line:
                            xPath.AddLine(points[0].X, points[0].Y, points[1].X, points[1].Y);
                            figureStarted = true;
                            break;

                        case SKPathVerb.Cubic:
                            xPath.AddBezier(points[0].X, points[0].Y, points[1].X, points[1].Y, points[2].X, points[2].Y, points[3].X, points[3].Y);
                            figureStarted = true;
                            break;

                        case SKPathVerb.Quad:
                            // XGraphicsPath nie posiada natywnego wsparcia dla curve kwadratowych - converting to "cubic Bezier".
                            var p0 = points[0];
                            var p1 = points[1];
                            var p2 = points[2];

                            // Degree elevation: each cubic control point lies two thirds of the
                            // way from its end point toward the quad control point, so the curve
                            // is exactly the same.
                            var cp1x = p0.X + (2f / 3f) * (p1.X - p0.X);
                            var cp1y = p0.Y + (2f / 3f) * (p1.Y - p0.Y);
                            var cp2x = p2.X + (2f / 3f) * (p1.X - p2.X);
                            var cp2y = p2.Y + (2f / 3f) * (p1.Y - p2.Y);

                            xPath.AddBezier(p0.X, p0.Y, cp1x, cp1y, cp2x, cp2y, p2.X, p2.Y);
                            figureStarted = true;
                            break;

                        case SKPathVerb.Conic:
                            // Conic przybliżamy odcinkiem od punktu startowego do końcowego.
                            xPath.AddLine(points[0].X, points[0].Y, points[2].X, points[2].Y);
                            figureStarted = true;
                            break;

                        case SKPathVerb.Close:
                            xPath.CloseFigure();
                            figureStarted = false;
                            break;
                    }
                }

                return xPath;
            }
        }
    }
}
