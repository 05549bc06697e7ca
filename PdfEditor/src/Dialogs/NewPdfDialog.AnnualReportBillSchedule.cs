/*
 * Builds three fixed PDF templates: a two-page annual report, a one-page bill of sale and a
 * one-page landscape weekly schedule. Each method follows the same sequence. It creates a document
 * and sets its title, adds a page, opens an XGraphics on it and paints a background. It then lays
 * out blocks top to bottom by advancing a running y coordinate built from MmToPt offsets, and ends
 * by passing the document and a base name to SaveAndFinish. Page size, fonts, single-line,
 * right-aligned and wrapped text all come from shared helpers of the partial class.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Windows;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog : Window
{
    /// <summary>
    /// Draws a dark cover page and then an executive-summary page whose content is hard-coded
    /// sample figures and text.
    /// </summary>
    private void CreateAnnualReport()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Annual Report";

        // ── Color palette ──
        var DarkTeal = new XSolidBrush(XColor.FromArgb(255, 15, 32, 39));   // #0F2027
        // MidTeal and Gold stay as XColor values because they feed pens (the footer rule and the
        // cover rules) as well as brushes.
        var MidTeal = XColor.FromArgb(255, 44, 83, 100);                    // #2C5364
        var MidTealBrush = new XSolidBrush(MidTeal);
        var Gold = XColor.FromArgb(255, 212, 175, 55);                      // #D4AF37
        var GoldBrush = new XSolidBrush(Gold);
        var LightGray = new XSolidBrush(XColor.FromArgb(255, 245, 245, 245));
        var GreenBrush = new XSolidBrush(XColor.FromArgb(255, 34, 197, 94));
        var RedBrush = new XSolidBrush(XColor.FromArgb(255, 239, 68, 68));

        // ── Page 1: Cover ──
        var page = A4Page(doc);
        // The block form disposes the cover's graphics before page 2 gets its own XGraphics.
        using (var gfx = XGraphics.FromPdfPage(page))
        {
            // A full-page dark fill comes first, and the two 3 pt gold strips at the very top and
            // bottom are painted over it.
            gfx.DrawRectangle(DarkTeal, 0, 0, A4W, A4H);
            gfx.DrawRectangle(GoldBrush, 0, 0, A4W, 3);
            gfx.DrawRectangle(GoldBrush, 0, A4H - 3, A4W, 3);

            // The cover text stack starts 35% of the way down the page, and each later item is
            // placed by adding a millimetre step to y.
            double y = A4H * 0.35;
            gfx.DrawString("2026", Bold(72), XBrushes.White, new XRect(0, y, A4W, 80), XStringFormats.TopCenter);
            y += MmToPt(30);

            // barW is a half-width, so the thick rule spans 110 mm centred on the page, and the
            // thin rule 4 pt below it is inset 5 mm at each end.
            double barW = MmToPt(55);
            gfx.DrawLine(new XPen(Gold, 2), A4W / 2 - barW, y, A4W / 2 + barW, y);
            gfx.DrawLine(new XPen(Gold, 0.5), A4W / 2 - barW + MmToPt(5), y + 4, A4W / 2 + barW - MmToPt(5), y + 4);
            y += MmToPt(10);

            gfx.DrawString("ANNUAL REPORT", Bold(20), GoldBrush, new XRect(0, y, A4W, 28), XStringFormats.TopCenter);
            y += MmToPt(12);

            gfx.DrawString("Your Company Name", Reg(14), XBrushes.White, new XRect(0, y, A4W, 20), XStringFormats.TopCenter);

            // The date sits at a fixed 20 mm above the bottom edge, independent of the running y
            // above.
            double by = A4H - MmToPt(20);
            gfx.DrawString(DateTime.Today.ToString("MMMM yyyy"), Reg(10), new XSolidBrush(XColor.FromArgb(255, 160, 160, 160)), new XRect(0, by, A4W, 18), XStringFormats.TopCenter);
        }

        // ── Page 2: Executive Summary ──
        page = A4Page(doc);
        // This using declaration keeps g alive until the method returns, so it covers all the
        // remaining page-2 drawing.
        using var g = XGraphics.FromPdfPage(page);
        // m is a 20 mm side margin and cw the width left between the two margins.
        double m = MmToPt(20), cw = A4W - m * 2;

        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        g.DrawRectangle(DarkTeal, 0, 0, A4W, 3);

        // The summary band is 18 mm tall; cy then advances 22 mm, leaving a 4 mm gap below it.
        double cy = MmToPt(14);
        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 240, 248, 245)), m, cy, cw, MmToPt(18));
        g.DrawRectangle(MidTealBrush, m, cy, MmToPt(1.5), MmToPt(18));
        Text(g, "EXECUTIVE SUMMARY", Bold(9), MidTealBrush, m + MmToPt(5), cy + MmToPt(3));
        // The wrap width subtracts 10 mm to keep a 5 mm inset on both sides, and the end position
        // is discarded because the band has a fixed height.
        DrawWrapped(g, "Strong year-over-year growth driven by new market expansion and operational efficiencies.", Reg(8), Black, m + MmToPt(5), cy + MmToPt(9), cw - MmToPt(10), out _);
        cy += MmToPt(22);

        // Key Metrics
        double boxW = MmToPt(38), boxH = MmToPt(24);
        // Four 38 mm boxes share three equal gaps; a 170 mm content width, for example, gives (170
        // − 152) / 3 = 6 mm per gap.
        double boxGap = (cw - boxW * 4) / 3;
        // Each tuple holds the value, its caption, the change label, and a flag choosing green
        // (true) or red (false) for that label.
        var stats = new[] {
            ("$1.2M", "Revenue", "▲ 18%", true),
            ("$890K", "Expenses", "▲ 5%", false),
            ("$310K", "Net Profit", "▲ 32%", true),
            ("12%", "Growth", "▲ 4pp", true)
        };

        for (int i = 0; i < 4; i++)
        {
            // Box i starts one box-plus-gap further right than box i − 1, so the last box ends
            // exactly at m + cw.
            double bx = m + i * (boxW + boxGap);
            g.DrawRectangle(LightGray, bx, cy, boxW, boxH);
            g.DrawRectangle(DarkTeal, bx, cy, boxW, MmToPt(1));
            g.DrawString(stats[i].Item1, Bold(14), DarkTeal, new XRect(bx, cy + MmToPt(4), boxW, 20), XStringFormats.TopCenter);
            g.DrawString(stats[i].Item2, Reg(7), Gray, new XRect(bx, cy + MmToPt(12), boxW, 12), XStringFormats.TopCenter);
            var arrowBrush = stats[i].Item4 ? GreenBrush : RedBrush;
            g.DrawString(stats[i].Item3, Bold(7), arrowBrush, new XRect(bx, cy + MmToPt(18), boxW, 10), XStringFormats.TopCenter);
        }
        // Moves below the metric boxes with a 10 mm gap.
        cy += boxH + MmToPt(10);

        // Chart placeholder
        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 250, 250, 252)), m, cy, cw, MmToPt(35));
        g.DrawRectangle(new XPen(XColor.FromArgb(255, 220, 220, 225), 0.75), m, cy, cw, MmToPt(35));
        // The centred label is drawn first; the bars below use alpha 40, so the label stays
        // visible through them.
        g.DrawString("REVENUE TREND CHART", Bold(9), Gray, new XRect(m, cy, cw, MmToPt(35)), XStringFormats.Center);

        for (int i = 0; i < 6; i++)
        {
            // Six 12 mm bars on a 25 mm pitch start 15 mm in, so the last bar ends 152 mm from the
            // margin.
            double bx = m + MmToPt(15) + i * MmToPt(25);
            // For i = 0..5 this gives heights of 8, 11, 14, 17, 20 and 23 mm, because i × 3 never
            // reaches 20. Each bar's base sits 5 mm above the bottom of the 35 mm box.
            double h = MmToPt(8 + (i * 3) % 20);
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(40, 44, 83, 100)),
                bx, cy + MmToPt(35) - h - MmToPt(5), MmToPt(12), h);
        }
        // 40 mm is the 35 mm chart box plus a 5 mm gap.
        cy += MmToPt(40);

        // Key Achievements
        g.DrawRectangle(MidTealBrush, m, cy, MmToPt(1.5), MmToPt(7));
        // The heading is nudged down 0.5 mm to line up with the 7 mm accent bar at its left.
        Text(g, "KEY ACHIEVEMENTS", Bold(12), DarkTeal, m + MmToPt(5), cy + MmToPt(0.5));
        cy += MmToPt(12);

        var achievements = new[] {
            "•  Expanded to 3 new markets with 40% revenue growth",
            "•  Launched flagship product ahead of schedule",
            "•  Reduced operational costs by 15% through automation",
            "•  Achieved highest customer satisfaction rating to date"
        };
        // Each bullet advances a fixed 6 mm, whatever its length.
        foreach (var a in achievements)
        {
            Text(g, a, Reg(9), Black, m + MmToPt(5), cy);
            cy += MmToPt(6);
        }
        // Adds a further 6 mm after the last bullet to separate the next section.
        cy += MmToPt(6);

        // Outlook
        g.DrawRectangle(MidTealBrush, m, cy, MmToPt(1.5), MmToPt(7));
        Text(g, "OUTLOOK", Bold(12), DarkTeal, m + MmToPt(5), cy + MmToPt(0.5));
        cy += MmToPt(12);
        // The end position is discarded because the footer below is placed from the page bottom
        // rather than from cy.
        DrawWrapped(g, "Looking ahead, the company is well-positioned for continued growth. Strategic investments in technology and talent acquisition will drive innovation. We anticipate double-digit revenue growth in the coming fiscal year.",
            Reg(9), Black, m + MmToPt(5), cy, cw - MmToPt(5), out _);

        // Footer
        g.DrawLine(new XPen(MidTeal, 1), m, A4H - MmToPt(14), m + cw, A4H - MmToPt(14));
        // The footer text and page label share one baseline 11 mm above the bottom, just under the
        // rule at 14 mm.
        Text(g, "Eagle PDF Editor  |  Annual Report 2026", Reg(7), Gray, m, A4H - MmToPt(11));
        TextRight(g, "Page 2", Reg(8), Gray, A4W - m, A4H - MmToPt(11));

        SaveAndFinish(doc, "AnnualReport");
    }

    /// <summary>
    /// Lays out a single-page bill-of-sale form with blank underscore fields for the parties, the
    /// item, the price, the signatures and a notary block.
    /// </summary>
    private void CreateBillOfSale()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Bill of Sale";

        var page = A4Page(doc);
        using var g = XGraphics.FromPdfPage(page);

        // Same margin and content-width scheme as the annual report: 20 mm margins on both sides.
        double m = MmToPt(20), cw = A4W - m * 2;

        var DarkSlate = new XSolidBrush(XColor.FromArgb(255, 44, 62, 80));   // #2C3E50
        // GreenAccent is kept as an XColor because it feeds several pens (title underline,
        // signature lines, footer rule) as well as GreenBrush.
        var GreenAccent = XColor.FromArgb(255, 39, 174, 96);                  // #27AE60
        var GreenBrush = new XSolidBrush(GreenAccent);
        var LightBg = new XSolidBrush(XColor.FromArgb(255, 245, 245, 245));
        var BoxBg = new XSolidBrush(XColor.FromArgb(255, 240, 253, 244));

        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        g.DrawRectangle(DarkSlate, 0, 0, A4W, MmToPt(4));

        // The title starts 12 mm down, clear of the 4 mm header strip.
        double y = MmToPt(12);
        Text(g, "BILL OF SALE", Bold(28), DarkSlate, m, y);
        y += MmToPt(14);
        g.DrawLine(new XPen(GreenAccent, 3), m, y, m + MmToPt(80), y);
        y += MmToPt(5);

        // A 50 mm tinted box holds the document ID. The date is right-aligned to the right margin
        // on the same row.
        g.DrawRectangle(BoxBg, m, y, MmToPt(50), MmToPt(7));
        Text(g, "Document ID: BOS-2026-001", Bold(8), DarkSlate, m + MmToPt(3), y + MmToPt(1.5));
        TextRight(g, "Date: " + DateTime.Today.ToString("MMMM d, yyyy"), Reg(9), Gray, A4W - m, y + MmToPt(1.5));
        y += MmToPt(12);

        // Parties
        double boxW = (cw - MmToPt(6)) / 2, boxH = MmToPt(40);

        // Seller box
        g.DrawRectangle(LightBg, m, y, boxW, boxH);
        // A 1 mm bar along the left edge marks the seller box; the buyer box uses the same pattern
        // in green.
        g.DrawRectangle(DarkSlate, m, y, MmToPt(1), boxH);
        // sy steps 7 mm after the heading and 6 mm between fields, so the last field starts 29 mm
        // into the 40 mm box.
        double sy = y + MmToPt(4);
        Text(g, "SELLER", Bold(9), DarkSlate, m + MmToPt(4), sy);
        sy += MmToPt(7);
        Text(g, "Name: _________________________", Reg(8), Black, m + MmToPt(4), sy);
        sy += MmToPt(6);
        Text(g, "Address: ______________________", Reg(8), Black, m + MmToPt(4), sy);
        sy += MmToPt(6);
        Text(g, "City/State: ____________________", Reg(8), Black, m + MmToPt(4), sy);
        sy += MmToPt(6);
        Text(g, "Phone: ________________________", Reg(8), Black, m + MmToPt(4), sy);

        // Buyer box
        double buyerX = m + boxW + MmToPt(6);
        g.DrawRectangle(LightBg, buyerX, y, boxW, boxH);
        g.DrawRectangle(GreenBrush, buyerX, y, MmToPt(1), boxH);
        // The buyer column repeats the seller's offsets with its own running coordinate, so both
        // columns stay aligned row for row.
        double by = y + MmToPt(4);
        Text(g, "BUYER", Bold(9), GreenBrush, buyerX + MmToPt(4), by);
        by += MmToPt(7);
        Text(g, "Name: _________________________", Reg(8), Black, buyerX + MmToPt(4), by);
        by += MmToPt(6);
        Text(g, "Address: ______________________", Reg(8), Black, buyerX + MmToPt(4), by);
        by += MmToPt(6);
        Text(g, "City/State: ____________________", Reg(8), Black, buyerX + MmToPt(4), by);
        by += MmToPt(6);
        Text(g, "Phone: ________________________", Reg(8), Black, buyerX + MmToPt(4), by);

        // y advances past both boxes at once, because they start at the same y.
        y += boxH + MmToPt(8);

        // Item description
        Text(g, "ITEM DESCRIPTION", Bold(10), DarkSlate, m, y);
        y += MmToPt(6);
        double itemH = MmToPt(32);
        // The 0.75 pt outline is drawn first; the fill is inset by 0.5 pt on every side so it does
        // not paint over the border.
        g.DrawRectangle(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.75), m, y, cw, itemH);
        g.DrawRectangle(LightBg, m + 0.5, y + 0.5, cw - 1, itemH - 1);
        double iy = y + MmToPt(4);
        Text(g, "Item: _____________________________________________", Reg(8), Black, m + MmToPt(4), iy);
        iy += MmToPt(6);
        Text(g, "Serial #: ______________________    Year: ________", Reg(8), Black, m + MmToPt(4), iy);
        iy += MmToPt(6);
        Text(g, "Description: ________________________________________", Reg(8), Black, m + MmToPt(4), iy);
        // y advances by the fixed 32 mm box height, not by iy, so extra item lines would have to
        // fit inside the box.
        y += itemH + MmToPt(6);

        // Condition
        Text(g, "CONDITION:", Bold(9), DarkSlate, m, y);
        // The checkbox row starts 24 mm right of the margin to clear the "CONDITION:" label.
        double cx = m + MmToPt(24);
        string[] conditions = { "New", "Used", "As-Is", "Refurbished" };
        // Each option is a 3.5 mm empty square with its label 5 mm to the right, spaced on a 22 mm
        // pitch, so four options span 88 mm.
        foreach (var c in conditions)
        {
            g.DrawRectangle(new XPen(XColor.FromArgb(255, 150, 150, 150), 0.75), cx, y, MmToPt(3.5), MmToPt(3.5));
            Text(g, c, Reg(8), Black, cx + MmToPt(5), y);
            cx += MmToPt(22);
        }
        y += MmToPt(10);

        // Amount
        g.DrawRectangle(BoxBg, m, y, MmToPt(50), MmToPt(14));
        // A 1 mm green bar marks the left edge of the 50 × 14 mm amount box.
        g.DrawRectangle(GreenBrush, m, y, MmToPt(1), MmToPt(14));
        Text(g, "SALE AMOUNT", Bold(8), DarkSlate, m + MmToPt(4), y + MmToPt(2));
        Text(g, "$_______", Bold(18), GreenBrush, m + MmToPt(4), y + MmToPt(6));
        y += MmToPt(18);

        // Terms
        Text(g, "TERMS", Bold(10), DarkSlate, m, y);
        y += MmToPt(5);
        // The terms paragraph is the only flowing block. Its out value becomes the base for
        // everything below, so longer text pushes the signatures down.
        DrawWrapped(g, "The Seller hereby sells, transfers, and conveys the above-described item to the Buyer on an AS-IS basis. The Seller makes no warranties, express or implied, regarding the condition, fitness, or merchantability of the item.",
            Reg(8), Gray, m, y, cw, out var tf);
        y = tf + MmToPt(8);

        // Signatures
        double sigW = (cw - MmToPt(20)) / 2;
        Text(g, "SELLER SIGNATURE", Bold(8), DarkSlate, m, y);
        Text(g, "BUYER SIGNATURE", Bold(8), DarkSlate, m + sigW + MmToPt(20), y);
        y += MmToPt(12);
        g.DrawLine(new XPen(GreenAccent, 1), m, y, m + sigW, y);
        g.DrawLine(new XPen(GreenAccent, 1), m + sigW + MmToPt(20), y, m + cw, y);
        y += MmToPt(3);
        Text(g, "Date: ______________", Reg(8), Gray, m, y);
        Text(g, "Date: ______________", Reg(8), Gray, m + sigW + MmToPt(20), y);
        // The notary box is 20 mm tall; its two field lines sit 9 mm and 14 mm inside it.
        y += MmToPt(10);

        // Notary
        g.DrawRectangle(LightBg, m, y, cw, MmToPt(20));
        Text(g, "NOTARY ACKNOWLEDGMENT", Bold(8), DarkSlate, m + MmToPt(4), y + MmToPt(3));
        Text(g, "State of: ________________  County of: ________________", Reg(8), Black, m + MmToPt(4), y + MmToPt(9));
        Text(g, "Notary Signature: _______________________  Date: __________  Seal:", Reg(8), Black, m + MmToPt(4), y + MmToPt(14));

        // Footer
        g.DrawLine(new XPen(GreenAccent, 1), m, A4H - MmToPt(16), m + cw, A4H - MmToPt(16));
        // The three footer items share one baseline: one at the left margin, one centred across
        // the full page width, and one right-aligned at the right margin.
        Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H - MmToPt(12));
        g.DrawString("This Bill of Sale certifies transfer of ownership.", Italic(8), Gray,
            new XRect(0, A4H - MmToPt(12), A4W, 14), XStringFormats.TopCenter);
        TextRight(g, "Page 1 of 1", Reg(7), Gray, A4W - m, A4H - MmToPt(12));

        SaveAndFinish(doc, "BillOfSale");
    }

    /// <summary>
    /// Builds a landscape Monday-to-Sunday grid with six two-hour time rows, a colour legend and a
    /// notes band.
    /// </summary>
    private void CreateWeeklySchedule()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Weekly Schedule";

        // Swapping the A4 constants makes the page landscape. pw and ph keep the swapped values,
        // so the drawing code reads naturally as width and height.
        var page = doc.AddPage();
        page.Width = A4H;
        page.Height = A4W;
        double pw = A4H, ph = A4W;

        using var g = XGraphics.FromPdfPage(page);

        // ── Color palette ──
        var IndigoAccent = XColor.FromArgb(255, 79, 70, 229);              // #4F46E5
        var IndigoBrush = new XSolidBrush(IndigoAccent);
        var LightIndigo = new XSolidBrush(XColor.FromArgb(255, 232, 229, 255));
        var VeryLightBg = new XSolidBrush(XColor.FromArgb(255, 249, 250, 251));
        var HairlinePen = new XPen(XColor.FromArgb(255, 229, 231, 235), 0.5);
        var MorningClr = new XSolidBrush(XColor.FromArgb(255, 59, 130, 246));  // Blue
        var AfternoonClr = new XSolidBrush(XColor.FromArgb(255, 34, 197, 94)); // Green
        var EveningClr = new XSolidBrush(XColor.FromArgb(255, 147, 51, 234));  // Purple

        // ── White background ──
        g.DrawRectangle(XBrushes.White, 0, 0, pw, ph);

        // Header bar
        double headerH = MmToPt(20);
        g.DrawRectangle(IndigoBrush, 0, 0, pw, headerH);
        Text(g, "WEEKLY SCHEDULE", Bold(18), XBrushes.White, MmToPt(10), MmToPt(3));

        // Week number badge
        int weekNum = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
            DateTime.Today, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        // The badge is placed 60 mm from the right edge, in the header strip to the left of the
        // right-aligned "Week of" text.
        double badgeX = pw - MmToPt(60);
        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 60, 52, 200)), badgeX, MmToPt(4), MmToPt(12), MmToPt(7));
        g.DrawString($"W{weekNum}", Bold(8), XBrushes.White,
            new XRect(badgeX, MmToPt(4), MmToPt(12), MmToPt(7)), XStringFormats.Center);

        // Week of label
        TextRight(g, "Week of: ____________", Reg(9), XBrushes.White, pw - MmToPt(10), MmToPt(6));

        // ── Schedule grid ──
        double m = MmToPt(8);
        // The grid starts 4 mm below the 20 mm header. Its 8 mm margins are narrower than the
        // other templates' 20 mm margins.
        double headerTop = headerH + MmToPt(4);
        double gridW = pw - m * 2;

        // 7 columns (Mon–Sun), time column ~22mm
        double timeColW = MmToPt(22);
        // The fixed 22 mm time column comes off first, and the remaining width splits evenly into
        // seven day columns.
        double dayColW = (gridW - timeColW) / 7;
        double dayHeaderH = MmToPt(8);

        // Day column header bar
        string[] dayNames = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        for (int i = 0; i < 7; i++)
        {
            double dx = m + timeColW + i * dayColW;
            // Indices 5 and 6 (Saturday, Sunday) get a lighter indigo header than the weekdays.
            var dayBg = i < 5 ? IndigoBrush : new XSolidBrush(XColor.FromArgb(255, 100, 92, 229));
            g.DrawRectangle(dayBg, dx, headerTop, dayColW, dayHeaderH);
            g.DrawString(dayNames[i], Bold(8), XBrushes.White,
                new XRect(dx, headerTop, dayColW, dayHeaderH), XStringFormats.Center);
        }

        // Time slot row height
        double rowH = MmToPt(16);
        double gridTop = headerTop + dayHeaderH;

        // Time slots
        string[] timeLabels = { "8:00 AM", "10:00 AM", "12:00 PM", "2:00 PM", "4:00 PM", "6:00 PM" };
        // timeLabels and rowColors must have one entry per row, matching the six iterations below.
        // Rows 0–1 are morning, 2–3 afternoon and 4–5 evening.
        var rowColors = new[] { MorningClr, MorningClr, AfternoonClr, AfternoonClr, EveningClr, EveningClr };

        for (int row = 0; row < 6; row++)
        {
            double ry = gridTop + row * rowH;
            // Odd rows are shaded before any lines are drawn, so the hairlines stay on top of the
            // fill.
            if (row % 2 == 1) g.DrawRectangle(VeryLightBg, m, ry, gridW, rowH);

            // Time label with colored left bar
            g.DrawRectangle(rowColors[row], m, ry, MmToPt(1), rowH);
            g.DrawString(timeLabels[row], Bold(8), IndigoBrush,
                new XRect(m + MmToPt(1), ry, timeColW - MmToPt(1), rowH), XStringFormats.Center);

            g.DrawLine(HairlinePen, m, ry, m + gridW, ry);
            // Each row draws eight verticals, col 0 on the time/day boundary and col 7 on the
            // right edge. They cover seven columns with both edges.
            for (int col = 0; col <= 7; col++)
            {
                double cx = m + timeColW + col * dayColW;
                g.DrawLine(HairlinePen, cx, ry, cx, ry + rowH);
            }
        }
        // Last lines
        double gridBottom = gridTop + 6 * rowH;
        // Each row only draws its own top line, so the bottom line and both outer verticals are
        // added once, after the loop.
        g.DrawLine(HairlinePen, m, gridBottom, m + gridW, gridBottom);
        g.DrawLine(HairlinePen, m, gridTop, m, gridBottom);
        g.DrawLine(HairlinePen, m + gridW, gridTop, m + gridW, gridBottom);

        // ── Legend ──
        double legY = gridBottom + MmToPt(3);
        // Each legend swatch is 3 mm square with its label 4 mm to its right; entries step 22 mm
        // apart.
        double legX = m + MmToPt(2);
        g.DrawRectangle(MorningClr, legX, legY, MmToPt(3), MmToPt(3));
        Text(g, "Morning", Reg(7), Gray, legX + MmToPt(4), legY);
        legX += MmToPt(22);
        g.DrawRectangle(AfternoonClr, legX, legY, MmToPt(3), MmToPt(3));
        Text(g, "Afternoon", Reg(7), Gray, legX + MmToPt(4), legY);
        legX += MmToPt(22);
        g.DrawRectangle(EveningClr, legX, legY, MmToPt(3), MmToPt(3));
        Text(g, "Evening", Reg(7), Gray, legX + MmToPt(4), legY);

        // ── Notes section ──
        double notesY = legY + MmToPt(9);
        // The notes band is sized for its heading only. The footer rule is fixed 8 mm above the
        // page bottom, independent of the band above.
        double notesH = MmToPt(16);
        g.DrawRectangle(LightIndigo, m, notesY, gridW, notesH);
        g.DrawRectangle(IndigoBrush, m, notesY, MmToPt(1.5), notesH);
        Text(g, "NOTES", Bold(9), IndigoBrush, m + MmToPt(4), notesY + MmToPt(3));

        g.DrawLine(new XPen(IndigoAccent, 0.75), m, ph - MmToPt(8), m + gridW, ph - MmToPt(8));
        Text(g, "Eagle PDF Editor", Reg(7), Gray, m, ph - MmToPt(6));

        SaveAndFinish(doc, "WeeklySchedule");
    }
}
