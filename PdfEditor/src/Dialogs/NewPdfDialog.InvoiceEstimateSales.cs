/*
 * Builds three sample documents with PdfSharpCore: an invoice, a project estimate and a two-page
 * sales report. Each draws its content straight onto A4 pages and passes the document and a name
 * to SaveAndFinish. Every method follows one pattern: create a PdfDocument, get an XGraphics for a
 * page from A4Page, compute a margin m and content width cw, then walk a running y coordinate down
 * the page, adding a fixed MmToPt step after each element. Table headers and rows share one
 * column-offset array so cells line up, and footers are placed from the page height A4H rather
 * than from y. All figures are literal strings; only the dates come from the current day.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog : Window
{
    /// <summary>
    /// Draws a one-page invoice with an orange accent. The totals are literal strings, not sums of
    /// the rows: 2,500 + 750 + 600 = 3,850, 8% of that is 308, and 3,850 + 308 = 4,158. Changing
    /// any row therefore means updating all three totals by hand.
    /// </summary>
    private void CreateInvoiceAlt()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Invoice";
        // The graphics object is tied to the page A4Page adds to doc, and everything below draws
        // onto that page.
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        // Margin m is applied on both sides, so cw is the usable width between them; right-aligned
        // text anchors at A4W - m.
        double m = MmToPt(22);
        double cw = A4W - m * 2;

        var dark   = XColor.FromArgb(255, 17, 17, 17);
        var darkB  = new XSolidBrush(dark);
        var orange = XColor.FromArgb(255, 249, 115, 22);
        var orangeB = new XSolidBrush(orange);
        // Light fill reused for the meta strip and the shaded table rows.
        var grayB2 = new XSolidBrush(XColor.FromArgb(255, 250, 250, 250));
        var orangeP = new XSolidBrush(XColor.FromArgb(255, 255, 247, 237));

        // White bg
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

        // Top orange bar
        g.DrawRectangle(orangeB, 0, 0, A4W, 3);

        // y is the running top coordinate: each block draws at y and then advances it by a fixed
        // step.
        double y = MmToPt(12);

        // Company
        Text(g, "Your Company", Bold(18), darkB, m, y);

        // INVOICE large orange
        TextRight(g, "INVOICE", Bold(32), orangeB, A4W - m, y - MmToPt(3));
        // The larger title was drawn MmToPt(3) above y so it shares the band with the company
        // name; this step moves past both.
        y += MmToPt(14);

        // Meta strip
        double sh = MmToPt(10);
        // The meta strip is a light bar of height sh across the content width, with a thin orange
        // marker on its left edge. Its three labels share ty, MmToPt(2.5) below the strip top.
        g.DrawRectangle(grayB2, m, y, cw, sh);
        g.DrawRectangle(orangeB, m, y, MmToPt(1), sh);
        double ty = y + MmToPt(2.5);
        Text(g, "Invoice #: INV-2026-001", Reg(8), darkB, m + MmToPt(4), ty);
        // The date is centred on the full page width rather than the content width; with equal
        // margins both centres fall at A4W / 2.
        g.DrawString("Date: " + DateTime.Today.ToString("MMM d, yyyy"), Reg(8), darkB,
            new XRect(0, ty, A4W, 12), XStringFormats.TopCenter);
        // The due date is always 30 days after the current day, and both dates are formatted when
        // the document is generated.
        TextRight(g, "Due: " + DateTime.Today.AddDays(30).ToString("MMM d, yyyy"), Reg(8), darkB, A4W - m - MmToPt(4), ty);

        y += sh + MmToPt(10);

        // Bill To / From two columns
        double col = cw / 2 - MmToPt(4);

        // col is half the content width less MmToPt(4), so the second column starts at m + col +
        // MmToPt(8), leaving an MmToPt(8) gutter.
        Text(g, "FROM", Bold(8), orangeB, m, y);

        y += MmToPt(6);
        Text(g, "Your Company Name",     Bold(9), darkB, m,             y);
        Text(g, "Client Company Name",   Bold(9), darkB, m + col + MmToPt(8), y);

        // y steps back to the FROM row so TO lands on the same line, right-aligned at the margin.
        // The next step restores the MmToPt(6) and adds MmToPt(5), putting the addresses MmToPt(5)
        // below the names.
        y -= MmToPt(6);
        TextRight(g, "TO", Bold(8), orangeB, A4W - m, y);
        y += MmToPt(6) + MmToPt(5);

        Text(g, "123 Business St, City, ST 00000", Reg(8), Gray, m,             y);
        Text(g, "456 Client Ave, City, ST 11111",  Reg(8), Gray, m + col + MmToPt(8), y);
        y += MmToPt(4);
        Text(g, "info@yourcompany.com",  Reg(8), Gray, m,             y);
        Text(g, "client@company.com",    Reg(8), Gray, m + col + MmToPt(8), y);

        y += MmToPt(12);

        // Line items
        double hdrH = MmToPt(8);
        // Dark header band of height hdrH; the labels inside it are offset MmToPt(1.5) down from
        // its top.
        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 40, 40, 40)), m, y, cw, hdrH);
        y += MmToPt(1.5);

        // Left edges of DESCRIPTION, QTY and RATE. Header and row cells both read this array, so
        // moving a column means editing only here. AMOUNT is instead right-aligned at A4W - m - 4
        // in both places.
        var cols = new[] { m, m + MmToPt(85), m + MmToPt(105), m + MmToPt(125) };
        Text(g, "DESCRIPTION", Bold(8), XBrushes.White, cols[0] + 4, y);
        Text(g, "QTY",         Bold(8), XBrushes.White, cols[1],     y);
        Text(g, "RATE",        Bold(8), XBrushes.White, cols[2],     y);
        TextRight(g, "AMOUNT", Bold(8), XBrushes.White, A4W - m - 4, y);
        // Moves to the first row; each row step is MmToPt(8).
        y += MmToPt(8);

        var items2 = new[] {
            ("Website Design & Development", "1", "$2,500.00", "$2,500.00"),
            ("SEO Optimization Package",      "1", "$750.00",   "$750.00"),
            ("Monthly Maintenance (3 months)","3", "$200.00",   "$600.00"),
        };

        for (int i = 0; i < items2.Length; i++)
        {
            // Rows 0 and 2 get the light band. It starts MmToPt(1) above the row text and is
            // exactly one row step tall.
            if (i % 2 == 0)
                g.DrawRectangle(grayB2, m, y - MmToPt(1), cw, MmToPt(8));
            Text(g, items2[i].Item1, Reg(9), darkB, cols[0] + 4, y);
            Text(g, items2[i].Item2, Reg(9), darkB, cols[1],     y);
            Text(g, items2[i].Item3, Reg(9), darkB, cols[2],     y);    // unit price
            TextRight(g, items2[i].Item4, Reg(9), darkB, A4W - m - 4, y);
            y += MmToPt(8);
        }

        // The rule sits under the last row, so its position follows the row count.
        g.DrawLine(new XPen(dark, 0.5), m, y, m + cw, y);
        y += MmToPt(6);

        // Labels are right-aligned at cols[2] + MmToPt(8), just past the RATE column start, and
        // amounts are right-aligned at the outer margin.
        TextRight(g, "Subtotal:", Bold(9), Gray, cols[2] + MmToPt(8), y);
        TextRight(g, "$3,850.00", Reg(9),  darkB, A4W - m, y);
        y += MmToPt(6);
        TextRight(g, "Tax (8%):", Bold(9), Gray, cols[2] + MmToPt(8), y);
        TextRight(g, "$308.00",   Reg(9),  darkB, A4W - m, y);
        y += MmToPt(6);

        // A thick orange rule from the RATE column to the margin sets off the total.
        g.DrawLine(new XPen(orange, 2), cols[2], y, A4W - m, y);
        y += MmToPt(5);
        TextRight(g, "TOTAL DUE:", Bold(12), darkB, cols[2] + MmToPt(8), y);
        TextRight(g, "$4,158.00", Bold(12), orangeB, A4W - m, y);
        y += MmToPt(14);

        // Terms
        Text(g, "TERMS & CONDITIONS", Bold(8), orangeB, m, y);
        y += MmToPt(5);
        // The terms wrap within 60% of cw so the text stays left of the box at the right margin.
        // ep receives the y where the wrapped text ended.
        DrawWrapped(g, "Payment due within 30 days of invoice date. Late payments subject to 1.5% monthly interest. Please include invoice number with payment.",
            Reg(8), Gray, m, y, cw * 0.6, out double ep);

        // QR placeholder (right side)
        double qrSize = MmToPt(20);
        double qrX    = A4W - m - qrSize;
        // The box top sits MmToPt(5) above y, level with the TERMS & CONDITIONS heading, and its
        // square side is right-aligned against the margin.
        double qrY    = y - MmToPt(5);
        g.DrawRectangle(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.75), qrX, qrY, qrSize, qrSize);
        g.DrawString("SCAN TO PAY", Reg(6), Gray, new XRect(qrX, qrY, qrSize, qrSize), XStringFormats.Center);

        // Layout resumes from the end of the wrapped text alone; the box height is not taken into
        // account.
        y = ep + MmToPt(6);

        // Payment info
        Text(g, "BANK DETAILS", Bold(8), orangeB, m, y);
        y += MmToPt(5);
        Text(g, "Bank: First National Bank  |  Account: XXXX-XXXX-1234  |  Routing: XXXXX678", Reg(8), Gray, m, y);

        // Footer
        g.DrawLine(new XPen(orange, 1), m, A4H - MmToPt(16), m + cw, A4H - MmToPt(16));
        // Footer items are positioned from the page bottom A4H, so they stay fixed however far y
        // has advanced.
        Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H - MmToPt(12));
        g.DrawString("Thank you for your business!", Italic(9), Gray,
            new XRect(0, A4H - MmToPt(12), A4W, 14), XStringFormats.TopCenter);
        TextRight(g, "Page 1 of 1", Reg(7), Gray, A4W - m, A4H - MmToPt(12));

        // Hands the finished document and its name to SaveAndFinish.
        SaveAndFinish(doc, "InvoiceAlt");
    }

    /// <summary>
    /// Draws a one-page teal estimate with a header band, from/to block, scope box, item table,
    /// summary, validity note, payment schedule, terms and signature lines. The summary is literal:
    /// items 1,500 + 3,000 + 2,500 + 1,500 (20 hrs × 75) = 8,500, tax 10% = 850, and 8,500 + 850 −
    /// 500 = 8,850.
    /// </summary>
    private void CreateEstimate()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Estimate";
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        double m  = MmToPt(20);
        double cw = A4W - m * 2;

        // Teal color scheme
        var teal    = XColor.FromArgb(255, 13, 148, 136);
        var tealB   = new XSolidBrush(teal);
        var tealDk  = new XSolidBrush(XColor.FromArgb(255, 19, 78, 74));
        var tealP   = new XSolidBrush(XColor.FromArgb(255, 240, 253, 250));
        // Very light fill used for the shaded item rows.
        var grayB2  = new XSolidBrush(XColor.FromArgb(255, 245, 253, 250));

        // White bg + teal full header
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        // The band spans the full page width from the top edge. The title and reference sit inside
        // it at fixed offsets of MmToPt(6) and MmToPt(13), and body content starts MmToPt(10)
        // below it.
        double hdrH = MmToPt(25);
        g.DrawRectangle(tealB, 0, 0, A4W, hdrH);

        Text(g, "ESTIMATE", Bold(22), XBrushes.White, m, MmToPt(6));
        TextRight(g, "EST-001", Bold(10), XBrushes.White, A4W - m, MmToPt(6));
        TextRight(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(9), XBrushes.White, A4W - m, MmToPt(13));

        double y = hdrH + MmToPt(10);

        // From / To two columns
        double col = cw / 2 - MmToPt(4);

        Text(g, "FROM", Bold(8), tealB, m, y);
        // Both headings share one row here, with TO at the start of the second column.
        Text(g, "TO",   Bold(8), tealB, m + col + MmToPt(8), y);
        y += MmToPt(6);

        Text(g, "Your Company Name",   Bold(9), Black, m,             y);
        Text(g, "Client Company Name", Bold(9), Black, m + col + MmToPt(8), y);
        y += MmToPt(5);

        Text(g, "123 Business Street, City, ST",  Reg(8), Gray, m,             y);
        Text(g, "456 Client Ave, City, ST",        Reg(8), Gray, m + col + MmToPt(8), y);
        y += MmToPt(4);

        Text(g, "info@company.com",    Reg(8), Gray, m,             y);
        Text(g, "client@email.com",    Reg(8), Gray, m + col + MmToPt(8), y);
        y += MmToPt(10);

        // Scope of work
        Text(g, "SCOPE OF WORK", Bold(10), tealDk, m, y);
        y += MmToPt(6);
        // The scope box has a fixed height, and y advances by that height rather than by where the
        // wrapped text ends (the out value is discarded). The paragraph must therefore fit inside
        // the box.
        double scopeBoxH = MmToPt(22);
        g.DrawRectangle(tealP, m, y, cw, scopeBoxH);
        DrawWrapped(g, "This estimate covers the design, development, and deployment of a responsive web application including front-end development, back-end API integration, database setup, and initial content management system configuration.",
            Reg(8), Black, m + MmToPt(4), y + MmToPt(3), cw - MmToPt(8), out _);
        y += scopeBoxH + MmToPt(8);

        // Line items with column header
        double[] cols = { m, m + MmToPt(50), m + MmToPt(100), m + MmToPt(125) };
        // Column header band MmToPt(7) tall, matching the row step below.
        g.DrawRectangle(tealB, m, y, cw, MmToPt(7));
        y += MmToPt(1.5);
        Text(g, "ITEM",         Bold(7), XBrushes.White, cols[0] + 3, y);
        Text(g, "DESCRIPTION",  Bold(7), XBrushes.White, cols[1],     y);
        Text(g, "QTY / UNIT PRICE", Bold(7), XBrushes.White, cols[2], y);
        TextRight(g, "TOTAL",   Bold(7), XBrushes.White, A4W - m,     y);
        y += MmToPt(7);

        var ests = new[] {
            ("UI/UX Design",      "Wireframes and mockups",    "1 x $1,500", "$1,500"),
            ("Front-End Dev",     "React application build",   "1 x $3,000", "$3,000"),
            ("Back-End API",      "REST API development",      "1 x $2,500", "$2,500"),
            ("QA Testing",        "Testing and bug fixes",     "20 hrs x $75","$1,500"),
        };

        for (int i = 0; i < ests.Length; i++)
        {
            // Even-indexed rows (0 and 2) are shaded, with the band starting MmToPt(1) above the
            // row text.
            if (i % 2 == 0)
                g.DrawRectangle(grayB2, m, y - MmToPt(1), cw, MmToPt(7));
            Text(g, ests[i].Item1, Bold(8), Black, cols[0] + 3, y);
            Text(g, ests[i].Item2, Reg(8), Gray,  cols[1],     y);
            Text(g, ests[i].Item3, Reg(8), Black, cols[2],     y);
            TextRight(g, ests[i].Item4, Reg(8), Black, A4W - m, y);
            y += MmToPt(7);
        }

        // Summary block
        y += MmToPt(4);
        // Summary labels are right-aligned at cols[2] + MmToPt(10) and values at the margin.
        TextRight(g, "Subtotal:",  Bold(9), Gray,  cols[2] + MmToPt(10), y);
        TextRight(g, "$8,500.00",  Reg(9),  Black, A4W - m, y);
        y += MmToPt(5);
        TextRight(g, "Tax (10%):", Bold(9), Gray,  cols[2] + MmToPt(10), y);
        TextRight(g, "$850.00",    Reg(9),  Black, A4W - m, y);
        y += MmToPt(5);
        TextRight(g, "Discount:",  Bold(9), Gray,  cols[2] + MmToPt(10), y);
        TextRight(g, "-$500.00",   Reg(9),  Black, A4W - m, y);
        y += MmToPt(5);

        g.DrawLine(new XPen(teal, 1.5), cols[2], y, A4W - m, y);
        y += MmToPt(4);
        TextRight(g, "GRAND TOTAL:", Bold(11), tealDk, cols[2] + MmToPt(10), y);
        TextRight(g, "$8,850.00",  Bold(11), tealDk, A4W - m, y);
        y += MmToPt(10);

        // Validity + payment schedule
        g.DrawRectangle(tealP, m, y, cw, MmToPt(7));
        // The note repeats the 30-day window as a concrete date computed from today, inside a
        // one-line tinted bar of height MmToPt(7).
        Text(g, "This estimate is valid for 30 days from issue date (" + DateTime.Today.AddDays(30).ToString("MMM d, yyyy") + ").",
            Italic(8), tealDk, m + MmToPt(3), y + MmToPt(1.5));
        y += MmToPt(10);

        Text(g, "PAYMENT SCHEDULE", Bold(10), tealDk, m, y);
        y += MmToPt(6);
        Text(g, "50% deposit upon acceptance  |  25% at midpoint  |  25% upon completion", Reg(8), Gray, m, y);
        y += MmToPt(8);

        // Terms
        Text(g, "TERMS & CONDITIONS", Bold(10), tealDk, m, y);
        y += MmToPt(5);
        // The terms wrap across the full content width. terms2 receives where the text ended, so
        // the signature block follows it however many lines it takes.
        DrawWrapped(g, "All prices are in USD. Changes to scope may result in adjusted pricing. Warranty on delivered work covers 30 days post-completion. Cancellation after acceptance subject to fees for work completed.",
            Reg(8), Gray, m, y, cw, out double terms2);
        y = terms2 + MmToPt(8);

        // Signature
        Text(g, "ACCEPTANCE", Bold(10), tealDk, m, y);
        y += MmToPt(10);
        // Two signature lines, each MmToPt(60) long, with captions MmToPt(3) below; the date blank
        // shares the second caption's row at MmToPt(70).
        g.DrawLine(new XPen(teal, 0.75), m, y, m + MmToPt(60), y);
        y += MmToPt(3);
        Text(g, "Signature", Reg(8), Gray, m, y);
        y += MmToPt(8);
        g.DrawLine(new XPen(teal, 0.75), m, y, m + MmToPt(60), y);
        y += MmToPt(3);
        Text(g, "Printed Name", Reg(8), Gray, m, y);
        Text(g, "Date: ______________", Reg(8), Gray, m + MmToPt(70), y);

        // Footer
        g.DrawLine(new XPen(teal, 1), m, A4H - MmToPt(14), m + cw, A4H - MmToPt(14));
        Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H - MmToPt(11));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, A4W - m, A4H - MmToPt(11));

        SaveAndFinish(doc, "Estimate");
    }

    /// <summary>
    /// Draws a two-page purple sales report. Page 1 holds the header, four KPI cards, a decorative
    /// bar strip and a regional table. Page 2 holds a monthly table, bullet insights and a wrapped
    /// recommendations paragraph. Each page gets its own XGraphics scoped to a block, while the
    /// colours declared here are shared by both.
    /// </summary>
    private void CreateSalesReport()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Sales Report";
        var purple   = XColor.FromArgb(255, 124, 58, 237);
        var purpleB  = new XSolidBrush(purple);
        var purpleP  = new XSolidBrush(XColor.FromArgb(255, 245, 243, 255));
        var purpleD  = new XSolidBrush(XColor.FromArgb(255, 30, 27, 75));

        // Page 1: Overview
        using (var g = XGraphics.FromPdfPage(A4Page(doc)))
        {
            // Margin and width are declared again inside each page block, since the blocks keep
            // separate locals.
            double m  = MmToPt(20);
            double cw = A4W - m * 2;

            // White bg
            g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

            // Purple header
            double hdrH = MmToPt(22);
            g.DrawRectangle(purpleB, 0, 0, A4W, hdrH);
            Text(g, "SALES REPORT", Bold(18), XBrushes.White, m, MmToPt(5));
            TextRight(g, "Q1 2026", Bold(14), XBrushes.White, A4W - m, MmToPt(6));

            double y = hdrH + MmToPt(10);

            // KPI Banner
            double kpiW    = MmToPt(38);
            double kpiH    = MmToPt(22);
            // The three gaps between four cards share the leftover width, so the last card's right
            // edge lands exactly at m + cw. If 4 × kpiW exceeded cw, the gap would go negative and
            // the cards would overlap.
            double kpiGap  = (cw - kpiW * 4) / 3;
            var kpis = new[] { ("$450K", "Total Sales"), ("1,247", "Units Sold"), ("$361", "Avg Order"), ("Widget Pro", "Top Product") };
            // The loop bound 4 must match the number of entries in kpis.
            for (int i = 0; i < 4; i++)
            {
                double kx = m + i * (kpiW + kpiGap);
                g.DrawRectangle(purpleP, kx, y, kpiW, kpiH);
                g.DrawRectangle(purpleB, kx, y, kpiW, MmToPt(1.2));
                // Value and label sit in rectangles inset MmToPt(4) from the card's left edge, at
                // MmToPt(3) and MmToPt(13) below the card top.
                g.DrawString(kpis[i].Item1, Bold(13), purpleD,
                    new XRect(kx + MmToPt(4), y + MmToPt(3), kpiW - MmToPt(5), 18), XStringFormats.TopLeft);
                g.DrawString(kpis[i].Item2, Reg(7), Gray,
                    new XRect(kx + MmToPt(4), y + MmToPt(13), kpiW - MmToPt(5), 12), XStringFormats.TopLeft);
            }
            y += kpiH + MmToPt(10);

            // Trend box
            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 250, 248, 255)), m, y, cw, MmToPt(28));
            g.DrawRectangle(new XPen(XColor.FromArgb(255, 230, 225, 255), 0.75), m, y, cw, MmToPt(28));
            g.DrawString("QUARTERLY SALES TREND", Bold(8), Gray,
                new XRect(m, y + MmToPt(2), cw, 12), XStringFormats.TopCenter);

            // Sparkline-style bars (mini)
            double barW2 = MmToPt(18);
            for (int i = 0; i < 4; i++)
            {
                // The bars are fixed, not data-driven. Heights grow 8, 12, 16, 20 in MmToPt units,
                // each bottom sits MmToPt(3) above the box bottom, and x steps by 30 from m + 20,
                // so the last bar spans m + 110 to m + 128.
                double bx = m + MmToPt(20) + i * MmToPt(30);
                double bh = MmToPt(8 + i * 4);
                // Alpha 80 out of 255 makes the bars semi-transparent.
                g.DrawRectangle(new XSolidBrush(XColor.FromArgb(80, 124, 58, 237)),
                    bx, y + MmToPt(28) - bh - MmToPt(3), barW2, bh);
            }
            // Skips the 28-unit box plus a 4-unit gap.
            y += MmToPt(32);

            // Regional table
            Text(g, "SALES BY REGION", Bold(11), purpleD, m, y);
            y += MmToPt(7);

            // Left edges for the header and row cells; TREND is right-aligned at the margin
            // instead.
            var regCols = new[] { m, m + MmToPt(28), m + MmToPt(55), m + MmToPt(80), m + MmToPt(105), m + MmToPt(130) };
            g.DrawRectangle(purpleB, m, y, cw, MmToPt(7));
            y += MmToPt(1.5);
            Text(g, "REGION",    Bold(7), XBrushes.White, regCols[0] + 3, y);
            Text(g, "TARGET",    Bold(7), XBrushes.White, regCols[1],     y);
            Text(g, "ACTUAL",    Bold(7), XBrushes.White, regCols[2],     y);
            Text(g, "UNITS",     Bold(7), XBrushes.White, regCols[3],     y);
            Text(g, "REVENUE",   Bold(7), XBrushes.White, regCols[4],     y);
            TextRight(g, "TREND", Bold(7), XBrushes.White, A4W - m,       y);
            y += MmToPt(7);

            // Each tuple holds region, target, actual, units, revenue, trend text and a flag. The
            // flag alone picks the trend colour, independent of the arrow or sign in the text.
            var regions = new[] {
                ("North America", "$180K", "$198K", "520",  "$198K", "▲ +15%", true),
                ("Europe",        "$120K", "$112K", "340",  "$112K", "▼ -7%",  false),
                ("Asia Pacific",  "$60K",  "$78K",  "210",  "$78K",  "▲ +22%", true),
                ("Latin America", "$35K",  "$38K",  "102",  "$38K",  "▲ +12%", true),
                ("Middle East",   "$25K",  "$24K",  "75",   "$24K",  "▼ -5%",  false),
            };
            var upBrush   = new XSolidBrush(XColor.FromArgb(255, 34, 197, 94));
            var downBrush = new XSolidBrush(XColor.FromArgb(255, 239, 68, 68));

            for (int i = 0; i < regions.Length; i++)
            {
                // Even-indexed rows (0, 2, 4) get the tinted band, one row step tall.
                if (i % 2 == 0)
                    g.DrawRectangle(purpleP, m, y - MmToPt(1), cw, MmToPt(7));
                Text(g, regions[i].Item1, Reg(8), Black, regCols[0] + 3, y);
                Text(g, regions[i].Item2, Reg(8), Gray,  regCols[1],     y);
                Text(g, regions[i].Item3, Bold(8), Black, regCols[2],    y);
                Text(g, regions[i].Item4, Reg(8), Black, regCols[3],     y);
                Text(g, regions[i].Item5, Reg(8), Black, regCols[4],     y);
                TextRight(g, regions[i].Item6, Bold(8),
                    regions[i].Item7 ? upBrush : downBrush, A4W - m, y);
                y += MmToPt(7);
            }

            // The page 1 footer is placed from A4H, not from y.
            g.DrawLine(new XPen(purple, 0.75), m, A4H - MmToPt(14), m + cw, A4H - MmToPt(14));
            TextRight(g, "Page 1", Reg(8), Gray, A4W - m, A4H - MmToPt(11));
        }

        // Page 2: Details
        {
            // A second A4Page call adds page 2 to the same document. This graphics object is
            // disposed when the block ends, before SaveAndFinish runs.
            using var g = XGraphics.FromPdfPage(A4Page(doc));
            double m  = MmToPt(20);
            double cw = A4W - m * 2;
            g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

            // Page 2 has no header band; content starts MmToPt(20) from the top.
            double y = MmToPt(20);

            // Detail section header
            g.DrawRectangle(purpleB, m, y, MmToPt(1.5), MmToPt(7));
            // The section heading pattern is used three times: a purple bar MmToPt(1.5) wide at
            // the margin, the title MmToPt(5) to its right, then y moves down MmToPt(12).
            Text(g, "MONTHLY BREAKDOWN", Bold(12), purpleD, m + MmToPt(5), y + MmToPt(0.5));
            y += MmToPt(12);

            // Left edges for MONTH, REVENUE and UNITS; AVG PRICE is right-aligned at the margin.
            var mCols = new[] { m, m + MmToPt(40), m + MmToPt(80), m + MmToPt(115) };
            g.DrawRectangle(purpleB, m, y, cw, MmToPt(7));
            y += MmToPt(1.5);
            Text(g, "MONTH",    Bold(7), XBrushes.White, mCols[0] + 3, y);
            Text(g, "REVENUE",  Bold(7), XBrushes.White, mCols[1],     y);
            Text(g, "UNITS",    Bold(7), XBrushes.White, mCols[2],     y);
            TextRight(g, "AVG PRICE", Bold(7), XBrushes.White, A4W - m, y);
            y += MmToPt(7);

            var months = new[] {
                ("January","$68K","185","$368"),
                ("February","$72K","198","$364"),
                ("March","$81K","220","$368"),
                ("April","$76K","207","$367"),
                ("May","$79K","215","$367"),
                ("June","$74K","222","$333"),
            };
            for (int i = 0; i < months.Length; i++)
            {
                if (i % 2 == 0)
                    g.DrawRectangle(purpleP, m, y - MmToPt(1), cw, MmToPt(7));
                Text(g, months[i].Item1, Reg(8), Black, mCols[0] + 3, y);
                Text(g, months[i].Item2, Reg(8), Black, mCols[1],     y);
                Text(g, months[i].Item3, Reg(8), Black, mCols[2],     y);
                TextRight(g, months[i].Item4, Reg(8), Black, A4W - m, y);
                y += MmToPt(7);
            }

            y += MmToPt(8);
            g.DrawRectangle(purpleB, m, y, MmToPt(1.5), MmToPt(7));
            Text(g, "KEY INSIGHTS", Bold(12), purpleD, m + MmToPt(5), y + MmToPt(0.5));
            y += MmToPt(12);

            var insights = new[] {
                "•  Q1 revenue exceeded targets by 12%, driven by strong North American sales",
                "•  Widget Pro accounted for 38% of total unit volume across all regions",
                "•  Asia Pacific showed the highest growth rate at 22% year-over-year",
            };
            // Each insight is drawn as one unwrapped line, MmToPt(6) apart and indented MmToPt(5)
            // to match the section titles.
            foreach (var ins in insights)
            {
                Text(g, ins, Reg(9), Black, m + MmToPt(5), y);
                y += MmToPt(6);
            }

            y += MmToPt(6);
            g.DrawRectangle(purpleB, m, y, MmToPt(1.5), MmToPt(7));
            Text(g, "RECOMMENDATIONS", Bold(12), purpleD, m + MmToPt(5), y + MmToPt(0.5));
            y += MmToPt(12);

            // The paragraph wraps within the indented width. Its end position is discarded because
            // only the footer follows, and that is placed from A4H.
            DrawWrapped(g, "Based on the Q1 performance data, we recommend increasing marketing investment in Asia Pacific to capitalize on the high growth trajectory. Additionally, expanding the Widget Pro product line with complementary accessories could drive cross-sell revenue. Consider launching a loyalty program to improve customer retention and average order value.",
                Reg(9), Black, m + MmToPt(5), y, cw - MmToPt(5), out _);

            g.DrawLine(new XPen(purple, 0.75), m, A4H - MmToPt(14), m + cw, A4H - MmToPt(14));
            // The page 2 footer shows today's date on the left and the page label on the right.
            Text(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(8), Gray, m, A4H - MmToPt(11));
            TextRight(g, "Page 2", Reg(8), Gray, A4W - m, A4H - MmToPt(11));
        }

        // Saving happens only after both page blocks have ended, so both graphics objects are
        // already disposed.
        SaveAndFinish(doc, "SalesReport");
    }
}
