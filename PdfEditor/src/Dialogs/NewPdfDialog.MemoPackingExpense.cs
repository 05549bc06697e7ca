/*
 * Builds three fixed A4 form templates for the new-document dialog: a memo, a packing slip and an
 * expense report. Each builder creates a PdfDocument, sets its title, gets one page from A4Page
 * and draws on it through a single XGraphics. A local y cursor moves down the page section by
 * section, while footer elements are placed from A4H and do not depend on y. Each builder ends by
 * passing the finished document and a base name to SaveAndFinish. The builders share layout
 * helpers and brushes but not state.
 */
using System;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

/// <summary>Small modal to create blank PDFs or new PDFs from templates.</summary>
public partial class NewPdfDialog : System.Windows.Window
{
    // ── Templates ────────────────────────────────────────────────────────────

    private void CreateMemo()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Memo";
        // The graphics object draws on the single page returned by A4Page. It is disposed when the
        // method returns.
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        var navy   = XColor.FromArgb(255, 136, 14, 79);
        var navyB  = new XSolidBrush(navy);
        var navyD  = new XSolidBrush(XColor.FromArgb(255, 100, 10, 58));
        var navyL  = XColor.FromArgb(255, 224, 172, 177);
        var ivoryB = new XSolidBrush(XColor.FromArgb(255, 252, 242, 245));
        var paperB = new XSolidBrush(XColor.FromArgb(255, 249, 249, 249));

        // The white fill is painted first, so the top bar and the side tab drawn after it stay
        // visible. The tab starts at y = 4, just under the 4-point top bar.
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        g.DrawRectangle(navyB, 0, 0, A4W, 4);
        double tabW = MmToPt(4);
        g.DrawRectangle(navyD, 0, 4, tabW, A4H);

        double left  = MmToPt(18);
        double right = A4W - MmToPt(18);
        double cw    = right - left;
        double y     = MmToPt(16);

        g.DrawString("MEMORANDUM", Bold(28), navyD, new XRect(0, y, A4W, 36), XStringFormats.TopCenter);
        y += MmToPt(14);
        double divW = MmToPt(45);
        // Both rules are centred on A4W / 2. The first spans 2 × divW (90 units). The second is
        // inset 5 units at each end and sits 3 points lower, so it spans 80 units.
        g.DrawLine(new XPen(navy, 1.5), A4W / 2 - divW, y, A4W / 2 + divW, y);
        g.DrawLine(new XPen(navyL, 0.5), A4W / 2 - divW + MmToPt(5), y + 3, A4W / 2 + divW - MmToPt(5), y + 3);
        y += MmToPt(10);

        // The date value is formatted with the current culture, so the month name follows the
        // system locale, for example "March 5, 2024" under an English culture.
        var fields = new[] { ("TO:", "[Recipient Name, Title]"),
                             ("FROM:", "[Sender Name, Title]"),
                             ("DATE:", DateTime.Today.ToString("MMMM d, yyyy")),
                             ("RE:", "[Subject Line]") };
        // Each field gets an 8-unit band with a 1-unit accent strip on its left. The cursor then
        // advances 10 units, leaving a 2-unit gap between bands. Labels start 4 units in and
        // values 22 units in, so values line up whatever the label length.
        foreach (var (lbl, val) in fields)
        {
            g.DrawRectangle(ivoryB, left, y, cw, MmToPt(8));
            g.DrawRectangle(navyB, left, y, MmToPt(1), MmToPt(8));
            Text(g, lbl, Bold(9), navyB,  left + MmToPt(4), y + MmToPt(1.5));
            Text(g, val, Reg(9),  Black,  left + MmToPt(22), y + MmToPt(1.5));
            y += MmToPt(10);
        }

        y += MmToPt(2);
        g.DrawLine(new XPen(navy, 2), left, y, left + cw, y);
        y += MmToPt(8);

        Text(g, "BODY", Bold(8), navyB, left, y);
        y += MmToPt(6);

        // Draws 18 writing lines at 8-unit spacing. Only even rows (0, 2, …, 16) get the shaded
        // band, which gives 9 bands. The band starts 2 points above y and the rule sits 7 units
        // below y.
        for (int i = 0; i < 18; i++)
        {
            if (i % 2 == 0) g.DrawRectangle(paperB, left, y - 2, cw, MmToPt(8));
            g.DrawLine(new XPen(XColor.FromArgb(255, 230, 220, 225), 0.3), left, y + MmToPt(7), left + cw, y + MmToPt(7));
            y += MmToPt(8);
        }

        y += MmToPt(4);
        g.DrawRectangle(ivoryB, left, y, cw, MmToPt(8));
        g.DrawRectangle(navyB, left, y, MmToPt(1), MmToPt(8));
        Text(g, "CC:", Bold(8), navyB, left + MmToPt(4), y + MmToPt(1.5));
        Text(g, "_______________________________________________", Reg(8), Gray, left + MmToPt(14), y + MmToPt(1.5));

        // The footer positions are measured up from A4H, not from y. A taller body would therefore
        // overlap the footer rather than push it down.
        g.DrawLine(new XPen(navy, 1), left, A4H - MmToPt(18), right, A4H - MmToPt(18));
        g.DrawString("Internal Memo — Confidential", Italic(8), Gray, new XRect(0, A4H - MmToPt(14), A4W, 12), XStringFormats.TopCenter);
        Text(g, "Eagle PDF Editor", Reg(7), Gray, left, A4H - MmToPt(10));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, right, A4H - MmToPt(10));

        SaveAndFinish(doc, "Memo");
    }

    private void CreatePackingSlip()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Packing Slip";
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        var slate   = XColor.FromArgb(255, 69, 90, 100);
        var slateB  = new XSolidBrush(slate);
        var slateD  = new XSolidBrush(XColor.FromArgb(255, 38, 50, 56));
        var gold    = XColor.FromArgb(255, 255, 160, 0);
        var goldB   = new XSolidBrush(gold);
        var alertB  = new XSolidBrush(XColor.FromArgb(255, 255, 248, 225));
        var paperB  = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));
        var ruleP   = new XPen(XColor.FromArgb(255, 220, 220, 220), 0.4);

        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        double banderH = MmToPt(26);
        g.DrawRectangle(slateD, 0, 0, A4W, banderH);
        g.DrawRectangle(goldB, 0, banderH, A4W, 3);
        Text(g, "PACKING SLIP", Bold(24), XBrushes.White, MmToPt(15), MmToPt(4));
        Text(g, "Shipment Documentation", Italic(9), new XSolidBrush(XColor.FromArgb(255, 160, 170, 178)), MmToPt(15), MmToPt(15));

        // The chip starts 50 units from the right page edge and is 35 wide, so its right edge
        // lands 15 units in. That matches the right margin set below.
        double chipX = A4W - MmToPt(50);
        g.DrawRectangle(goldB, chipX, MmToPt(5), MmToPt(35), MmToPt(10));
        g.DrawString("ORD-0001", Bold(10), slateD, new XRect(chipX, MmToPt(5), MmToPt(35), MmToPt(10)), XStringFormats.Center);

        double left  = MmToPt(15);
        double right = A4W - MmToPt(15);
        double cw    = right - left;
        // Content starts 8 units below the top band. The 3-point accent stripe under the band sits
        // inside that gap.
        double y     = banderH + MmToPt(8);

        Text(g, "Ship Date:", Bold(9), slateB, left, y);
        Text(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(9), Black, left + MmToPt(20), y);
        TextRight(g, "Carrier: ___________________",       Reg(9), Gray,  right, y);
        y += MmToPt(8);

        // Two equal boxes split the content width, less a 4-unit gutter. The second box starts at
        // left + boxW + 4, so its right edge is left + cw, which equals right.
        double boxW = (cw - MmToPt(4)) / 2, boxH = MmToPt(28);

        g.DrawRectangle(paperB, left, y, boxW, boxH);
        g.DrawRectangle(slateB, left, y, MmToPt(1), boxH);
        g.DrawRectangle(slateB, left + MmToPt(3), y + MmToPt(3), MmToPt(6), MmToPt(6));
        g.DrawString("←", Bold(8), XBrushes.White, new XRect(left + MmToPt(3), y + MmToPt(3), MmToPt(6), MmToPt(6)), XStringFormats.Center);
        // fly and txY are separate cursors for the text lines inside each box. The main y cursor
        // stays at the top of the boxes until both are drawn.
        double fly = y + MmToPt(3);
        Text(g, "FROM", Bold(8), slateB, left + MmToPt(12), fly);
        fly += MmToPt(7);  Text(g, "[Company Name]",   Bold(9), Black, left + MmToPt(4), fly);
        fly += MmToPt(4.5); Text(g, "[Address Line 1]", Reg(8),  Gray,  left + MmToPt(4), fly);
        fly += MmToPt(4);  Text(g, "[City, State ZIP]", Reg(8),  Gray,  left + MmToPt(4), fly);

        double boxX2 = left + boxW + MmToPt(4);
        g.DrawRectangle(alertB, boxX2, y, boxW, boxH);
        g.DrawRectangle(goldB, boxX2, y, MmToPt(1), boxH);
        g.DrawRectangle(goldB, boxX2 + MmToPt(3), y + MmToPt(3), MmToPt(6), MmToPt(6));
        g.DrawString("→", Bold(8), XBrushes.White, new XRect(boxX2 + MmToPt(3), y + MmToPt(3), MmToPt(6), MmToPt(6)), XStringFormats.Center);
        double txY = y + MmToPt(3);
        Text(g, "SHIP TO", Bold(8), new XSolidBrush(XColor.FromArgb(255, 200, 120, 0)), boxX2 + MmToPt(12), txY);
        txY += MmToPt(7);  Text(g, "[Recipient Name]",   Bold(9), Black, boxX2 + MmToPt(4), txY);
        txY += MmToPt(4.5); Text(g, "[Address Line 1]",  Reg(8),  Gray,  boxX2 + MmToPt(4), txY);
        txY += MmToPt(4);  Text(g, "[City, State ZIP]",  Reg(8),  Gray,  boxX2 + MmToPt(4), txY);

        y += boxH + MmToPt(6);

        // The six fractions sum to 1.00 (0.06 + 0.36 + 0.16 + 0.14 × 3), so the columns exactly
        // fill cw. Each header label must have a width at the same index.
        double[] colW = [cw * 0.06, cw * 0.36, cw * 0.16, cw * 0.14, cw * 0.14, cw * 0.14];
        var th = new[] { "#", "ITEM DESCRIPTION", "SKU", "ORDERED", "SHIPPED", "STATUS" };
        double hh = MmToPt(7.5);
        // The header bar is inset 2 points on each side. The header text cells also start at left
        // + 2 and step through the full colW widths.
        g.DrawRectangle(slateD, left + 2, y, cw - 4, hh);
        double hx = left + 2;
        for (int i = 0; i < th.Length; i++)
        {
            g.DrawString(th[i], Bold(7), XBrushes.White, new XRect(hx, y, colW[i], hh), XStringFormats.Center);
            hx += colW[i];
        }
        y += hh;

        // Draws 8 empty rows with alternating fills. The inner loop runs colW.Length + 1 times to
        // draw 7 vertical rules for 6 columns. hx advances only while j < colW.Length, so the last
        // rule falls at left + cw.
        for (int i = 0; i < 8; i++)
        {
            var bg = i % 2 == 0 ? paperB : XBrushes.White;
            g.DrawRectangle(bg, left, y, cw, hh);
            hx = left;
            for (int j = 0; j <= colW.Length; j++)
            {
                g.DrawLine(ruleP, hx, y, hx, y + hh);
                if (j < colW.Length) hx += colW[j];
            }
            g.DrawLine(ruleP, left, y + hh, left + cw, y + hh);
            y += hh;
        }

        y += MmToPt(6);
        Text(g, "SPECIAL INSTRUCTIONS", Bold(8), slateB, left, y);
        y += MmToPt(5);
        // The instructions box is 18 units tall. The cursor then moves 22 units, leaving a 4-unit
        // gap before "RECEIVED BY".
        g.DrawRectangle(paperB, left, y, cw, MmToPt(18));
        g.DrawRectangle(new XPen(slate, 0.3), left, y, cw, MmToPt(18));
        y += MmToPt(22);

        Text(g, "RECEIVED BY", Bold(8), slateB, left, y);
        y += MmToPt(8);
        // The three signature lines span 0–0.35, 0.40–0.75 and 0.80–1.00 of cw, with 0.05·cw gaps.
        // Each caption sits 3 points below its line.
        g.DrawLine(new XPen(gold, 1), left,              y, left + cw * 0.35, y);
        Text(g, "Print Name", Reg(7), Gray, left, y + 3);
        g.DrawLine(new XPen(gold, 1), left + cw * 0.4,   y, left + cw * 0.75, y);
        Text(g, "Signature",  Reg(7), Gray, left + cw * 0.4, y + 3);
        g.DrawLine(new XPen(gold, 1), left + cw * 0.8,   y, right, y);
        Text(g, "Date",       Reg(7), Gray, left + cw * 0.8, y + 3);

        g.DrawLine(new XPen(gold, 1.5), left, A4H - MmToPt(18), right, A4H - MmToPt(18));
        g.DrawString("Please inspect all items upon receipt.", Italic(8), Gray, new XRect(0, A4H - MmToPt(14), A4W, 12), XStringFormats.TopCenter);
        Text(g, "Eagle PDF Editor", Reg(7), Gray, left, A4H - MmToPt(10));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, right, A4H - MmToPt(10));

        SaveAndFinish(doc, "PackingSlip");
    }

    private void CreateExpenseReport()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Expense Report";
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        var orange   = XColor.FromArgb(255, 255, 87,  34);
        var orangeB  = new XSolidBrush(orange);
        var orangeD  = new XSolidBrush(XColor.FromArgb(255, 191, 54,  12));
        var slateD   = new XSolidBrush(XColor.FromArgb(255, 38,  50,  56));
        var ivoryB   = new XSolidBrush(XColor.FromArgb(255, 255, 243, 224));
        var paperB   = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));
        var ruleP    = new XPen(XColor.FromArgb(255, 230, 220, 210), 0.4);

        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        double banderH = MmToPt(30);
        g.DrawRectangle(slateD, 0, 0, A4W, banderH);
        g.DrawRectangle(orangeB, 0, banderH, A4W, 3);
        Text(g, "EXPENSE", Bold(30), XBrushes.White, MmToPt(15), MmToPt(4));
        Text(g, "REPORT",  Bold(30), orangeB,        MmToPt(15), MmToPt(15));

        // The chip starts 55 units from the right edge and is 40 wide, ending 15 units in at the
        // right margin. The month text fills its top 7 units and "PERIOD" fills the lower 6, from
        // 13 units down.
        double ecx = A4W - MmToPt(55);
        g.DrawRectangle(orangeB, ecx, MmToPt(6), MmToPt(40), MmToPt(14));
        // "MMM yyyy" gives an abbreviated month and year from the current culture, for example
        // "Mar 2024".
        g.DrawString(DateTime.Today.ToString("MMM yyyy"), Bold(8), XBrushes.White, new XRect(ecx, MmToPt(6), MmToPt(40), MmToPt(7)), XStringFormats.Center);
        g.DrawString("PERIOD",  Reg(6),  new XSolidBrush(XColor.FromArgb(255, 255, 200, 180)), new XRect(ecx, MmToPt(13), MmToPt(40), MmToPt(6)),  XStringFormats.Center);

        double left  = MmToPt(15);
        double right = A4W - MmToPt(15);
        double cw    = right - left;
        double y     = banderH + MmToPt(8);

        double boxW = (cw - MmToPt(4)) / 2, boxH = MmToPt(18);

        g.DrawRectangle(ivoryB, left, y, boxW, boxH);
        g.DrawRectangle(orangeB, left, y, MmToPt(1), boxH);
        double fly = y + MmToPt(2.5);
        Text(g, "EMPLOYEE", Bold(7), orangeB, left + MmToPt(4), fly);
        fly += MmToPt(5.5); Text(g, "Name: _________________________", Reg(8), Black, left + MmToPt(4), fly);
        fly += MmToPt(4.5); Text(g, "ID: ___________",            Reg(8),  Black,  left + MmToPt(4), fly);

        double boxX2 = left + boxW + MmToPt(4);
        g.DrawRectangle(ivoryB, boxX2, y, boxW, boxH);
        g.DrawRectangle(orangeB, boxX2, y, MmToPt(1), boxH);
        double txY = y + MmToPt(2.5);
        Text(g, "DETAILS", Bold(7), orangeB, boxX2 + MmToPt(4), txY);
        txY += MmToPt(5.5); Text(g, "Department: ___________________", Reg(8), Black, boxX2 + MmToPt(4), txY);
        txY += MmToPt(4.5); Text(g, "Purpose: _____________________",   Reg(8), Black, boxX2 + MmToPt(4), txY);

        y += boxH + MmToPt(6);

        // These fractions also sum to 1.00 (0.12 + 0.30 + 0.18 + 0.16 + 0.12 + 0.12). The dot
        // offset below depends on the CATEGORY column being third.
        double[] colW = [cw * 0.12, cw * 0.30, cw * 0.18, cw * 0.16, cw * 0.12, cw * 0.12];
        var th = new[] { "DATE", "DESCRIPTION", "CATEGORY", "AMOUNT", "RECEIPT", "STATUS" };
        double hh = MmToPt(7.5);
        g.DrawRectangle(slateD, left + 2, y, cw - 4, hh);
        double hx = left + 2;
        for (int i = 0; i < th.Length; i++)
        {
            g.DrawString(th[i], Bold(7), XBrushes.White, new XRect(hx, y, colW[i], hh), XStringFormats.Center);
            hx += colW[i];
        }
        y += hh;

        // Both the table dots and the legend index this array, so its order must match catLabels.
        // Both rely on it holding exactly four colours.
        var catColors = new[] { XColor.FromArgb(255, 66, 165, 245), XColor.FromArgb(255, 102, 187, 106),
                                XColor.FromArgb(255, 255, 167, 38), XColor.FromArgb(255, 171, 71, 188) };
        for (int i = 0; i < 10; i++)
        {
            var bg = i % 2 == 0 ? paperB : XBrushes.White;
            g.DrawRectangle(bg, left, y, cw, hh);
            // The dot sits 3 points into the CATEGORY column, at left + colW[0] + colW[1], and is
            // vertically centred. Rows cycle the colours with i % 4: rows 0, 4 and 8 use the first
            // colour, and row 9 uses the second.
            g.DrawEllipse(new XSolidBrush(catColors[i % 4]), left + colW[0] + colW[1] + 3, y + hh / 2 - 2, 4, 4);
            hx = left;
            for (int j = 0; j <= colW.Length; j++)
            {
                g.DrawLine(ruleP, hx, y, hx, y + hh);
                if (j < colW.Length) hx += colW[j];
            }
            g.DrawLine(ruleP, left, y + hh, left + cw, y + hh);
            y += hh;
        }

        y += MmToPt(4);
        // The totals block covers the right 45% of the content width. Labels are right-aligned at
        // totX + 0.55 × totW2, about 0.80·cw from left. Values are right-aligned at totX + totW2,
        // which equals right.
        double totX = left + cw * 0.55, totW2 = cw * 0.45;
        TextRight(g, "Subtotal:",       Bold(9),  Gray,  totX + totW2 * 0.55, y);
        TextRight(g, "$0.00",           Reg(9),   Black, totX + totW2, y);
        y += MmToPt(5.5);
        TextRight(g, "Less Advance:",   Bold(9),  Gray,  totX + totW2 * 0.55, y);
        TextRight(g, "$0.00",           Reg(9),   Black, totX + totW2, y);
        y += MmToPt(5);
        g.DrawLine(new XPen(orange, 2), totX, y, totX + totW2, y);
        y += MmToPt(4);
        TextRight(g, "TOTAL DUE:",  Bold(12), orangeD, totX + totW2 * 0.55, y);
        TextRight(g, "$0.00",       Bold(12), orangeD, totX + totW2, y);

        y += MmToPt(10);
        Text(g, "CATEGORIES:", Bold(7), slateD, left, y);
        var catLabels = new[] { "Travel", "Meals", "Supplies", "Other" };
        // The legend starts 24 units past the left margin, after the "CATEGORIES:" label. Entries
        // step 16 units apart, and each label starts 8 points after its 5-point dot.
        double catX = left + MmToPt(24);
        for (int i = 0; i < 4; i++)
        {
            g.DrawEllipse(new XSolidBrush(catColors[i]), catX, y + 1, 5, 5);
            Text(g, catLabels[i], Reg(7), Gray, catX + 8, y);
            catX += MmToPt(16);
        }

        y += MmToPt(10);
        Text(g, "APPROVAL", Bold(8), orangeB, left, y);
        y += MmToPt(8);
        // Uses the same three-segment split of cw as the packing slip's signature row, with
        // captions 3 points below the lines.
        g.DrawLine(new XPen(orange, 1), left,              y, left + cw * 0.35, y);
        Text(g, "Employee Signature", Reg(7), Gray, left, y + 3);
        g.DrawLine(new XPen(orange, 1), left + cw * 0.4,   y, left + cw * 0.75, y);
        Text(g, "Manager Approval", Reg(7), Gray, left + cw * 0.4, y + 3);
        g.DrawLine(new XPen(orange, 1), left + cw * 0.8,   y, right, y);
        Text(g, "Date",             Reg(7), Gray, left + cw * 0.8, y + 3);

        // The footer is again anchored from A4H. It does not move with y, even though this page
        // stacks the most content above it.
        g.DrawLine(new XPen(orange, 1.5), left, A4H - MmToPt(18), right, A4H - MmToPt(18));
        g.DrawString("Please attach all receipts to this report.", Italic(8), Gray, new XRect(0, A4H - MmToPt(14), A4W, 12), XStringFormats.TopCenter);
        Text(g, "Eagle PDF Editor", Reg(7), Gray, left, A4H - MmToPt(10));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, right, A4H - MmToPt(10));

        SaveAndFinish(doc, "ExpenseReport");
    }
}
