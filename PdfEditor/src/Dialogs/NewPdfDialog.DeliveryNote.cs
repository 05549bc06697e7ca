/*
 * Builds a one-page delivery note PDF and hands it to SaveAndFinish. The page has a header banner,
 * sender and recipient address boxes, an empty seven-row items table, an instructions box,
 * signature lines, condition checkboxes and a footer. CreateDeliveryNote works top to bottom with
 * a running y cursor: each section draws at y and then moves y down by its own height plus a gap,
 * so later sections move if an earlier height changes. The same file also holds a word-wrap
 * helper, two shared grey brushes and the dialog's cancel handler.
 */
using System;
using System.Windows.Controls;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog
{
    private void CreateDeliveryNote()
    {
        PdfDocument doc = new PdfDocument();
        doc.Info.Title = "Delivery Note";
        // All drawing below goes through this one graphics object onto the single page returned by
        // A4Page.
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        // --- Colours ---
        var darkBlue  = new XSolidBrush(XColor.FromArgb(255, 21, 67, 96));
        var darkNavy  = new XSolidBrush(XColor.FromArgb(255, 14, 47, 68));
        var accent    = XColor.FromArgb(255, 52, 152, 219);
        var accentB   = new XSolidBrush(accent);
        var lightBlue = new XSolidBrush(XColor.FromArgb(255, 235, 245, 252));
        var lightGray = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));
        var thinLine  = new XPen(XColor.FromArgb(255, 210, 225, 235), 0.4);

        // The white background is painted first because later shapes paint over earlier ones.
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

        // --- Header banner ---
        double headerH = MmToPt(28);
        // The banner is split 60/40: the navy band covers the top 0.6 × headerH, and the blue band
        // fills the remaining 0.4 × headerH. The 3-point accent stripe starts exactly at headerH,
        // just below the banner.
        g.DrawRectangle(darkNavy, 0, 0, A4W, headerH * 0.6);
        g.DrawRectangle(darkBlue, 0, headerH * 0.6, A4W, headerH * 0.4);
        g.DrawRectangle(accentB, 0, headerH, A4W, 3);

        Text(g, "DELIVERY NOTE", Bold(22), XBrushes.White, MmToPt(15), MmToPt(4));
        Text(g, "Goods Dispatch Documentation", Italic(9), new XSolidBrush(XColor.FromArgb(255, 160, 200, 230)), MmToPt(15), MmToPt(15));

        // Reference badge
        double badgeW = MmToPt(30);
        double badgeX = A4W - MmToPt(45);
        g.DrawRectangle(accentB, badgeX, MmToPt(5), badgeW, MmToPt(10));
        g.DrawString("DN-0001", Bold(10), XBrushes.White,
            new XRect(badgeX, MmToPt(5), badgeW, MmToPt(10)), XStringFormats.Center);

        // --- Meta row ---
        double m  = MmToPt(15);
        // cw is the content width between two equal side margins, and every later x offset is
        // measured from m.
        double cw = A4W - m * 2;
        double y  = headerH + MmToPt(8);
        Text(g, "Date:", Bold(8), darkBlue, m, y);
        Text(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(8), Black, m + MmToPt(12), y);
        // The three label and value pairs start at 0%, 35% and 70% of cw, which splits the row
        // into thirds.
        Text(g, "Order Ref:", Bold(8), darkBlue, m + cw * 0.35, y);
        Text(g, "[PO-0001]", Reg(8), Black, m + cw * 0.35 + MmToPt(20), y);
        Text(g, "Carrier:", Bold(8), darkBlue, m + cw * 0.70, y);
        Text(g, "_______________", Reg(8), Gray, m + cw * 0.70 + MmToPt(14), y);

        y += MmToPt(8);

        // --- DISPATCH FROM box ---
        double fromW = (cw - MmToPt(12)) / 2;
        double addrH = MmToPt(30);
        g.DrawRectangle(lightBlue, m, y, fromW, addrH);
        g.DrawRectangle(darkBlue, m, y, MmToPt(1), addrH);
        g.DrawRectangle(darkBlue, m + MmToPt(3), y + MmToPt(3), MmToPt(14), MmToPt(5));
        g.DrawString("SENDER", Bold(7), XBrushes.White,
            new XRect(m + MmToPt(3), y + MmToPt(3), MmToPt(14), MmToPt(5)), XStringFormats.Center);
        // ty steps down 5mm after the bold name line and 4mm after each smaller line.
        double ty = y + MmToPt(11);
        Text(g, "[Company Name]",   Bold(10), Black, m + MmToPt(4), ty); ty += MmToPt(5);
        Text(g, "[Address Line 1]",  Reg(8),  Gray,  m + MmToPt(4), ty); ty += MmToPt(4);
        Text(g, "[City, State ZIP]", Reg(8),  Gray,  m + MmToPt(4), ty); ty += MmToPt(4);
        Text(g, "[Phone]",           Reg(8),  Gray,  m + MmToPt(4), ty);

        // Arrow
        double arrowX = m + fromW + MmToPt(3);
        g.DrawString("→", Bold(16), accentB, new XRect(arrowX, y, MmToPt(6), addrH), XStringFormats.Center);

        // --- DELIVER TO box ---
        double toX = m + fromW + MmToPt(12);
        g.DrawRectangle(lightBlue, toX, y, fromW, addrH);
        g.DrawRectangle(accentB, toX, y, MmToPt(1), addrH);
        g.DrawRectangle(accentB, toX + MmToPt(3), y + MmToPt(3), MmToPt(18), MmToPt(5));
        g.DrawString("DELIVER TO", Bold(7), XBrushes.White,
            new XRect(toX + MmToPt(3), y + MmToPt(3), MmToPt(18), MmToPt(5)), XStringFormats.Center);
        double ty2 = y + MmToPt(11);
        Text(g, "[Recipient Name]",  Bold(10), Black, toX + MmToPt(4), ty2); ty2 += MmToPt(5);
        Text(g, "[Address Line 1]",  Reg(8),  Gray,  toX + MmToPt(4), ty2); ty2 += MmToPt(4);
        Text(g, "[City, State ZIP]", Reg(8),  Gray,  toX + MmToPt(4), ty2); ty2 += MmToPt(4);
        Text(g, "[Phone]",           Reg(8),  Gray,  toX + MmToPt(4), ty2);

        // The 6mm gap is added to the box height because both address boxes share the same top y.
        y += addrH + MmToPt(6);

        // --- Items table ---
        double[] colWs = {
            cw * 0.06, // #
            cw * 0.34, // DESCRIPTION
            cw * 0.12, // QTY
            cw * 0.14, // WEIGHT
            cw * 0.16, // CONDITION
            cw * 0.18  // NOTES
        };
        string[] cols = { "#", "DESCRIPTION", "QTY", "WEIGHT", "CONDITION", "NOTES" };

        double th = MmToPt(7.5);
        g.DrawRectangle(darkBlue, m + 2, y, cw - 4, th);
        double cx2 = m + 2;
        for (int i = 0; i < cols.Length; i++)
        {
            g.DrawString(cols[i], Bold(7), XBrushes.White,
                new XRect(cx2, y, colWs[i], th), XStringFormats.Center);
            cx2 += colWs[i];
        }
        y += th;

        // 7 empty rows
        for (int row = 0; row < 7; row++)
        {
            // Even rows (0, 2, 4, 6) get the light grey fill and odd rows stay white, which gives
            // the striped look.
            var bg = row % 2 == 0 ? lightGray : XBrushes.White;
            g.DrawRectangle(bg, m, y, cw, th);
            double cx = m;
            // The loop runs one extra time (i == colWs.Length) to draw the right-hand border. For
            // six columns it draws seven vertical lines. cx stops advancing after the last column,
            // so the final line lands at m + cw.
            for (int i = 0; i <= colWs.Length; i++)
            {
                g.DrawLine(thinLine, cx, y, cx, y + th);
                if (i < colWs.Length) cx += colWs[i];
            }
            g.DrawLine(thinLine, m, y + th, m + cw, y + th);
            y += th;
        }

        y += MmToPt(5);

        // --- Special Instructions ---
        Text(g, "SPECIAL INSTRUCTIONS", Bold(8), darkBlue, m, y);
        y += MmToPt(5);
        g.DrawRectangle(lightBlue, m, y, cw, MmToPt(16));
        g.DrawRectangle(new XPen(accent, 0.3), m, y, cw, MmToPt(16));
        g.DrawRectangle(darkBlue, m, y, MmToPt(1), MmToPt(16));
        // y moves 20mm, the 16mm box plus a 4mm gap. The fill, the accent outline and the dark
        // left bar are drawn in that order so the bar stays on top.
        y += MmToPt(20);

        // --- Confirmation section ---
        Text(g, "DELIVERY CONFIRMATION", Bold(8), darkBlue, m, y);
        y += MmToPt(8);

        // The two signature lines are each sigW long with a 20mm gap between them. The second runs
        // from m + sigW + 20mm to m + cw, which is again sigW.
        double sigW = (cw - MmToPt(20)) / 2;
        g.DrawLine(new XPen(accent, 1), m, y, m + sigW, y);
        Text(g, "Delivered by (Signature)", Reg(7), Gray, m, y + 3);
        g.DrawLine(new XPen(accent, 1), m + sigW + MmToPt(20), y, m + cw, y);
        Text(g, "Received by (Signature)", Reg(7), Gray, m + sigW + MmToPt(20), y + 3);

        y += MmToPt(8);
        Text(g, "Date / Time: ______________", Reg(8), Gray, m, y);
        Text(g, "Date / Time: ______________", Reg(8), Gray, m + sigW + MmToPt(20), y);
        y += MmToPt(8);

        // --- Goods condition ---
        Text(g, "GOODS CONDITION:", Bold(7), darkBlue, m, y);
        // The checkboxes start 32mm past the left margin, which leaves room for the label.
        double condX = m + MmToPt(32);
        var conds = new[] { "Good", "Damaged", "Partial", "Refused" };
        var condBrushes = new XBrush[] {
            new XSolidBrush(XColor.FromArgb(255, 34,  197, 94)),
            new XSolidBrush(XColor.FromArgb(255, 239, 68,  68)),
            new XSolidBrush(XColor.FromArgb(255, 234, 179, 8)),
            new XSolidBrush(XColor.FromArgb(255, 148, 163, 184))
        };
        // Each option takes 22mm across: a 5-point coloured dot, a 3mm box starting 8 points after
        // the dot, and the label starting 4mm past the box (the 3mm box plus a 1mm gap). conds and
        // condBrushes must stay the same length because they share the index i.
        for (int i = 0; i < conds.Length; i++)
        {
            g.DrawEllipse(condBrushes[i], condX, y + 1, 5, 5);
            g.DrawRectangle(new XPen(XColor.FromArgb(255,150,150,150), 0.5),
                condX + 8, y - 1, MmToPt(3), MmToPt(3));
            Text(g, conds[i], Reg(7), Black, condX + 8 + MmToPt(4), y);
            condX += MmToPt(22);
        }

        // --- Footer ---
        g.DrawLine(new XPen(accent, 1.5), m, A4H - MmToPt(18), A4W - m, A4H - MmToPt(18));
        g.DrawString("This document confirms the dispatch of goods listed above.", Italic(8), Gray,
            new XRect(0, A4H - MmToPt(14), A4W, 12), XStringFormats.TopCenter);
        Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H - MmToPt(10));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, A4W - m, A4H - MmToPt(10));

        SaveAndFinish(doc, "DeliveryNote");
    }

    /// <summary>Draws text with word wrap, returns final Y position.</summary>
    private static void DrawWrapped(XGraphics g, string text,
        XFont font, XBrush brush, double x, double y, double maxWidth, out double finalY)
    {
        var fmt = new XTextFormatter(g);
        // The line height is 1.3 times the font height. rectH over-sizes the layout box so
        // wrapping never runs out of room: it is the single-line width divided by maxWidth, plus
        // one, rounded up, times lineH, plus two extra lines. For example, a text 250 wide with
        // maxWidth 100 gives ceil(3.5) = 4 lines plus 2, so 6 × lineH.
        double lineH = font.GetHeight() * 1.3;
        double rectH = Math.Ceiling(g.MeasureString(text, font).Width / maxWidth + 1) * lineH + lineH * 2;
        fmt.DrawString(text, font, brush, new XRect(x, y, maxWidth, rectH));
        // The formatter's own layout gives the wrapped lines times the font's line height.
        finalY = y + fmt.GetLayout(text, font, brush, new XRect(x, y, maxWidth, rectH)).Height;
    }

    // ---- Shared constants --------------------------------------------------
    private static readonly XBrush LGray = new XSolidBrush(XColor.FromArgb(255, 220, 220, 220));
    private static readonly XBrush DGray = new XSolidBrush(XColor.FromArgb(255, 50,  50,  50));

    private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // In WPF, setting DialogResult to false makes the ShowDialog call that opened this window
        // return false to its caller.
        DialogResult = false;
        Close();
    }
}
