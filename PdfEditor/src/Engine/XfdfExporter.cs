using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using PdfEditor.Models;

namespace PdfEditor.Engine;

/// <summary>
/// Writes the window's annotations as an XFDF file that PDF readers import: highlights,
/// rectangles and ellipses (as squares), freehand ink, notes and stamps, placed in PDF points of
/// their pages.
/// </summary>
public static class XfdfExporter
{
    /// <summary>
    /// Writes the file. pageSizes are the pages' sizes in points; colorHex gives an annotation's
    /// colour as RRGGBB. Returns the number of annotations written.
    /// </summary>
    public static int Export(string outputPath, IEnumerable<Annotation> annotations,
                             IReadOnlyList<(double Width, double Height)> pageSizes, Func<Annotation, string> colorHex)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.AppendLine("<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">");
        sb.AppendLine("  <annots>");
        int written = 0;
        foreach (var a in annotations)
        {
            // An annotation on no known page is left out, as the burn leaves it undrawn.
            if (a.PageIndex < 0 || a.PageIndex >= pageSizes.Count) continue;
            var (pw, ph) = pageSizes[a.PageIndex];
            // The box is the one the saved PDF gets: the page fractions, or without them the
            // normalized points, all measured from the page's top-left.
            double x = a.PageX, y = a.PageY, w = a.PageW, h = a.PageH;
            if (!a.HasPageCoords)
            {
                x = Math.Min(a.NormalizedStartPoint.X, a.NormalizedEndPoint.X);
                y = Math.Min(a.NormalizedStartPoint.Y, a.NormalizedEndPoint.Y);
                w = Math.Abs(a.NormalizedEndPoint.X - a.NormalizedStartPoint.X);
                h = Math.Abs(a.NormalizedEndPoint.Y - a.NormalizedStartPoint.Y);
            }
            // XFDF takes a rect as llx,lly,urx,ury in points of the page, y up. For example, the
            // fractions 0.25..0.75 across and 0.25..0.5 down a 612 by 792 page give
            // 153,396,459,594.
            string Rect(double x0, double y0, double x1, double y1) =>
                $"{FormatInvariant(x0 * pw)},{FormatInvariant((1 - y1) * ph)},{FormatInvariant(x1 * pw)},{FormatInvariant((1 - y0) * ph)}";
            string colorV = colorHex(a);

            // A null or unrecognised type matches no case and is left out of the file.
            switch (a.Type?.ToLower())
            {
                case "highlight":
                    sb.AppendLine($"    <highlight page=\"{a.PageIndex}\" color=\"#{colorV}\" " +
                        $"rect=\"{Rect(x, y, x + w, y + h)}\" " +
                        $"date=\"{a.Created:yyyy-MM-ddTHH:mm:ss}\" />");
                    written++;
                    break;
                case "rectangle":
                // Ellipses are written as square annotations.
                case "ellipse":
                    sb.AppendLine($"    <square page=\"{a.PageIndex}\" color=\"#{colorV}\" " +
                        $"rect=\"{Rect(x, y, x + w, y + h)}\" " +
                        $"width=\"{a.StrokeThickness}\" date=\"{a.Created:yyyy-MM-ddTHH:mm:ss}\" />");
                    written++;
                    break;
                case "freehand":
                    // A freehand annotation with no points is skipped instead of writing an
                    // empty ink list. Its points are in points of the page too, y up.
                    if (a.NormalizedFreehandPoints != null && a.NormalizedFreehandPoints.Count > 0)
                    {
                        sb.Append($"    <ink page=\"{a.PageIndex}\" color=\"#{colorV}\" width=\"{a.StrokeThickness}\">");
                        sb.Append("<inklist><gesture>");
                        sb.Append(string.Join(";", a.NormalizedFreehandPoints.Select(p => $"{FormatInvariant(p.X * pw)},{FormatInvariant((1 - p.Y) * ph)}")));
                        sb.Append("</gesture></inklist>");
                        sb.AppendLine("</ink>");
                        written++;
                    }
                    break;
                case "note":
                    // Notes get a fixed box of 0.02 by 0.02 of the page from their top-left.
                    sb.AppendLine($"    <text page=\"{a.PageIndex}\" color=\"#{colorV}\" " +
                        $"rect=\"{Rect(x, y, x + 0.02, y + 0.02)}\">");
                    if (a.HasComment)
                        sb.AppendLine($"      <contents>{SecurityElement.Escape(a.Comment ?? "")}</contents>");
                    sb.AppendLine($"    </text>");
                    written++;
                    break;
                case "stamp":
                    // A stamp's box starts at its top-left corner.
                    sb.AppendLine($"    <stamp page=\"{a.PageIndex}\" color=\"#{colorV}\" " +
                        $"rect=\"{Rect(x, y, x + w, y + h)}\">");
                    sb.AppendLine($"      <contents>{SecurityElement.Escape(a.Comment ?? "")}</contents>");
                    sb.AppendLine($"    </stamp>");
                    written++;
                    break;
            }
        }
        sb.AppendLine("  </annots>");
        sb.AppendLine("</xfdf>");
        File.WriteAllText(outputPath, sb.ToString(), System.Text.Encoding.UTF8);
        return written;
    }

    /// <summary>
    /// The invariant culture keeps '.' as the separator with four decimals, so 0.5 always
    /// becomes "0.5000".
    /// </summary>
    internal static string FormatInvariant(double v) => v.ToString("F4", CultureInfo.InvariantCulture);
}
