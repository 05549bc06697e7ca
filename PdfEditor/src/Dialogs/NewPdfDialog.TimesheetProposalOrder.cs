/*
 * Builds three fixed-layout PDF forms: a one-page timesheet, a two-page project proposal and a
 * one-page purchase order. Each one is drawn with PdfSharpCore onto new pages from A4Page, using
 * the dialog's shared helpers for measuring, fonts and text, and then passed to SaveAndFinish with
 * a base name. Each method keeps a running vertical cursor (ty, cy, y) that every block draws at
 * and then moves down. Moving or resizing a block therefore shifts everything below it, while
 * footers are placed at fixed offsets from A4H. Horizontal positions come from a content left edge
 * and a content width, and the box and column splits are chosen so they fill that width exactly.
 * Placeholder text, amounts and today's date are written as literal strings; nothing is calculated
 * from entered data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog : Window
{
    // ------------------------------------------------------------------ //
    //  Timesheet                                                          //
    // ------------------------------------------------------------------ //
    private void CreateTimesheet()
    {
        // Each call starts a fresh document; the title goes into the PDF's document information,
        // not onto the page.
        var doc = new PdfDocument();
        doc.Info.Title = "Timesheet";

        // The graphics context stays in scope until the method returns, so every drawing call
        // below lands on this single page.
        using var gfx = XGraphics.FromPdfPage(A4Page(doc));

        // Colours
        var primary   = XColor.FromArgb(255, 0, 150, 136);
        var primaryDk = XColor.FromArgb(255, 0, 105, 92);
        var primaryBg = XColor.FromArgb(255, 224, 242, 241);
        var altRow    = XColor.FromArgb(255, 240, 250, 249);
        var accentBar = XColor.FromArgb(255, 248, 249, 250);

        // The brushes are built once and shared by several blocks, so changing one colour above
        // restyles every block that uses it.
        var bPrimary   = new XSolidBrush(primary);
        var bPrimaryDk = new XSolidBrush(primaryDk);
        var bPrimaryBg = new XSolidBrush(primaryBg);
        var bAlt       = new XSolidBrush(altRow);
        var bAccent    = new XSolidBrush(accentBar);
        var pBorder2     = new XPen(XColor.FromArgb(255, 200, 215, 212), 0.4);

        // ---- backgrounds ----
        gfx.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        // A 3-point top band is drawn over the white background; the accent strip below starts at
        // y = 3 so it sits under this band.
        gfx.DrawRectangle(bPrimary, 0, 0, A4W, 3);

        // Left accent strip
        double LEFT_W = MmToPt(8);
        // The strip is split into two equal halves, dark over light, each half as tall as the page
        // is.
        gfx.DrawRectangle(bPrimaryDk, 0, 3, LEFT_W, A4H * 0.5);
        gfx.DrawRectangle(bPrimary, 0, 3 + A4H * 0.5, LEFT_W, A4H * 0.5);

        // CL sits past the strip plus a MmToPt(10) gap, and CR leaves MmToPt(15) on the right. CW
        // = CR - CL is the width that the boxes, table and cards below are all derived from.
        double CL = LEFT_W + MmToPt(10);
        double CR = A4W - MmToPt(15);
        double CW = CR - CL;

        // ---- title ----
        double ty = MmToPt(12);
        // ty is the vertical cursor for the page: each block draws at ty and then advances it.
        Text(gfx, "TIMESHEET", Bold(28), bPrimaryDk, CL, ty);
        ty += MmToPt(14);

        // accent underline
        gfx.DrawLine(new XPen(primary, 2.0), CL, ty, CL + MmToPt(40), ty);
        gfx.DrawLine(new XPen(XColor.FromArgb(255, 200, 220, 218), 0.5),
            CL + MmToPt(42), ty, CR, ty);
        ty += MmToPt(6);

        // ---- employee / details boxes ----
        double bw = (CW - MmToPt(4)) / 2;
        double bh = MmToPt(22);

        gfx.DrawRectangle(bPrimaryBg, CL, ty, bw, bh);
        // A MmToPt(1)-wide bar painted over the box's left edge forms its accent stripe.
        gfx.DrawRectangle(bPrimary, CL, ty, MmToPt(1), bh);
        // by and ty2 are per-box cursors, so the lines inside each box can step down while ty
        // still marks the shared top of both boxes.
        double by = ty + MmToPt(3);
        Text(gfx, "EMPLOYEE", Bold(7), bPrimary, CL + MmToPt(4), by);
        by += MmToPt(6);
        Text(gfx, "Name: ___________________________", Reg(8), Black,
            CL + MmToPt(4), by);
        by += MmToPt(5.5);
        Text(gfx, "ID: _____________", Reg(8), Black,
            CL + MmToPt(4), by);

        double bx = CL + bw + MmToPt(4);
        gfx.DrawRectangle(bPrimaryBg, bx, ty, bw, bh);
        gfx.DrawRectangle(bPrimary, bx, ty, MmToPt(1), bh);
        double ty2 = ty + MmToPt(3);
        Text(gfx, "DETAILS", Bold(7), bPrimary, bx + MmToPt(4), ty2);
        ty2 += MmToPt(6);
        Text(gfx, "Department: ____________________", Reg(8), Black,
            bx + MmToPt(4), ty2);
        ty2 += MmToPt(5.5);
        // Prints the date on which the form is generated, formatted with the month name, day and
        // year.
        Text(gfx, "Week Ending: " + DateTime.Today.ToString("MMMM d, yyyy"),
            Reg(8), Black, bx + MmToPt(4), ty2);

        // Both boxes have height bh, so a single advance clears them, plus a MmToPt(6) gap.
        ty += bh + MmToPt(6);

        // ---- table ----
        var headers = new[] { "Day", "Date", "Start", "End", "Break", "Total" };
        // The fractions add up to 1.00 (0.16 + 0.18 + 0.16 + 0.16 + 0.14 + 0.20), so the six
        // columns span exactly CW. w must keep the same length as headers, because the loops index
        // both by position.
        double[] w = { CW * 0.16, CW * 0.18, CW * 0.16, CW * 0.16, CW * 0.14, CW * 0.20 };
        double rh = MmToPt(8.5);

        // header bar
        gfx.DrawRectangle(bPrimaryDk, CL + 2, ty, CW - 4, rh);
        double hx = CL + 2;
        for (int i = 0; i < headers.Length; i++)
        {
            gfx.DrawString(headers[i], Bold(8), XBrushes.White,
                new XRect(hx, ty, w[i], rh), XStringFormats.Center);
            hx += w[i];
        }
        ty += rh;

        // rows
        var days = new[] { "Monday", "Tuesday", "Wednesday", "Thursday",
                          "Friday", "Saturday", "Sunday" };
        // The count of 7 matches the days array, which this loop indexes as days[r].
        for (int r = 0; r < 7; r++)
        {
            // Even rows get the light tint. Rows 5 and 6 (Saturday and Sunday) then get the
            // weekend tint instead, whatever their parity.
            var rowBg = (r % 2 == 0) ? bAlt : XBrushes.White;
            if (r >= 5)
                rowBg = new XSolidBrush(XColor.FromArgb(255, 252, 248, 240));
            gfx.DrawRectangle(rowBg, CL, ty, CW, rh);

            // day dot
            var dotCol = r < 5 ? bPrimary : new XSolidBrush(XColor.FromArgb(255, 255, 183, 77));
            gfx.DrawEllipse(dotCol, CL + 4, ty + rh / 2 - 2, 4, 4);

            Text(gfx, days[r], Bold(8), Black, CL + 12, ty + MmToPt(2));

            hx = CL;
            // c runs up to headers.Length inclusive, so seven vertical lines frame six columns,
            // the last one at CL + CW. The guard stops hx from reading w past its end.
            for (int c = 0; c <= headers.Length; c++)
            {
                gfx.DrawLine(pBorder2, hx, ty, hx, ty + rh);
                if (c < headers.Length)
                    hx += w[c];
            }

            // Each row draws only its own bottom border; the top of the first row is the bottom
            // edge of the header bar.
            gfx.DrawLine(pBorder2, CL, ty + rh, CL + CW, ty + rh);
            ty += rh;
        }

        // ---- totals ----
        gfx.DrawRectangle(bPrimaryBg, CL, ty, CW, rh);
        gfx.DrawRectangle(bPrimary, CL, ty, MmToPt(1), rh);
        Text(gfx, "TOTAL HOURS", Bold(9), bPrimaryDk, CL + 8, ty + MmToPt(2));
        // The 1-point rules above and below are heavier than the 0.4-point grid, which sets this
        // row apart from the day rows.
        gfx.DrawLine(new XPen(primary, 1.0), CL, ty, CL + CW, ty);
        gfx.DrawLine(new XPen(primary, 1.0), CL, ty + rh, CL + CW, ty + rh);
        ty += rh + MmToPt(10);

        // ---- summary cards ----
        double cw = CW / 3 - MmToPt(2);
        double ch = MmToPt(12);
        // The card values are fixed "0" strings, not computed figures.
        var cards = new[] { ("Regular Hours", "0"), ("Overtime", "0"), ("Total", "0") };
        for (int i = 0; i < 3; i++)
        {
            double cx = CL + i * (cw + MmToPt(3));
            gfx.DrawRectangle(bAccent, cx, ty, cw, ch);
            // Only the third card (Total) gets the primary side bar and primary value text; the
            // other two use gray and black.
            gfx.DrawRectangle(i == 2 ? bPrimary : new XSolidBrush(XColor.FromArgb(255, 200, 200, 200)),
                cx, ty, MmToPt(1), ch);
            Text(gfx, cards[i].Item1, Bold(7), Gray, cx + MmToPt(4), ty + MmToPt(2));
            Text(gfx, cards[i].Item2, Bold(14), i == 2 ? bPrimary : Black,
                cx + MmToPt(4), ty + MmToPt(5));
        }
        ty += ch + MmToPt(12);

        // ---- signatures ----
        double sl = (CW - MmToPt(20)) / 2;
        Text(gfx, "EMPLOYEE", Bold(7), bPrimary, CL, ty);
        ty += MmToPt(10);
        gfx.DrawLine(new XPen(primary, 1.0), CL, ty, CL + sl, ty);
        // Each caption sits 3 points below its line.
        Text(gfx, "Signature", Reg(7), Gray, CL, ty + 3);

        double rx = CL + sl + MmToPt(20);
        gfx.DrawLine(new XPen(primary, 1.0), rx, ty, CR, ty);
        Text(gfx, "Manager Approval", Reg(7), Gray, rx, ty + 3);

        ty += MmToPt(8);

        Text(gfx, "Date: ______________", Reg(8), Gray, CL, ty);
        Text(gfx, "Date: ______________", Reg(8), Gray, rx, ty);

        // ---- footer ----
        gfx.DrawLine(new XPen(primary, 1.0), CL, A4H - MmToPt(18), CR, A4H - MmToPt(18));

        // The motto is centred across the area right of the strip (LEFT_W to the page edge), not
        // across the CL–CR content column.
        gfx.DrawString("Time is our most valuable resource.", Italic(8), Gray,
            new XRect(LEFT_W, A4H - MmToPt(14), A4W - LEFT_W, 12),
            XStringFormats.TopCenter);
        Text(gfx, "Eagle PDF Editor", Reg(7), Gray, CL, A4H - MmToPt(10));
        TextRight(gfx, "Page 1 of 1", Reg(7), Gray, CR, A4H - MmToPt(10));

        SaveAndFinish(doc, "Timesheet");
    }

    // ------------------------------------------------------------------ //
    //  Project Proposal                                                   //
    // ------------------------------------------------------------------ //
    private void CreateProjectProposal()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Project Proposal";

        // ---- cover colors ----
        var indigoBg    = XColor.FromArgb(255, 55, 48, 163);
        var indigoDk    = XColor.FromArgb(255, 38, 30, 120);
        var indigoLight = XColor.FromArgb(255, 238, 236, 255);
        var cyanText    = XColor.FromArgb(255, 0, 188, 212);
        var lightGray   = XColor.FromArgb(255, 200, 200, 220);
        // White at alpha 40 makes the hatching lines faint over the indigo background.
        var dotColor    = XColor.FromArgb(40, 255, 255, 255);

        // bPage2 (indigoBg) paints the cover and the page-2 badges and labels, while bPage1
        // (indigoDk) is used only for the section titles on page 2.
        var bPage2  = new XSolidBrush(indigoBg);
        var bPage1  = new XSolidBrush(indigoDk);
        var bLight  = new XSolidBrush(indigoLight);
        var bCyanBr = new XSolidBrush(cyanText);
        var bLightG = new XSolidBrush(lightGray);
        var pDot    = new XPen(dotColor, 0.5);

        // ================================================================
        //  COVER PAGE — indigo with diagonal hatching
        // ================================================================
        using (var gfx = XGraphics.FromPdfPage(A4Page(doc)))
        {
            // indigo bg
            gfx.DrawRectangle(bPage2, 0, 0, A4W, A4H);

            // diagonal hatching
            for (int i = 0; i < 20; i++)
            {
                // Line i starts at x = -MmToPt(10) + i·MmToPt(18) at the top and ends A4H·0.30
                // further right at the bottom, which gives parallel slants. The first starts left
                // of the page edge so the left side is also covered. The lines are drawn before
                // the cyan bars, so the bars cover their ends.
                double dx = MmToPt(-10) + i * MmToPt(18);
                gfx.DrawLine(pDot, dx, 0, dx + A4H * 0.30, A4H);
            }

            // top bar
            gfx.DrawRectangle(bCyanBr, 0, 0, A4W, 4);
            // bottom bar
            gfx.DrawRectangle(bCyanBr, 0, A4H - 4, A4W, 4);

            // ---- cover title ----
            double cy = A4H * 0.30;
            // Each cover line is centred by a full-page-width rectangle with TopCenter alignment;
            // the title block starts at 30% of the page height.
            gfx.DrawString("PROJECT", Bold(38), XBrushes.White,
                new XRect(0, cy, A4W, 46), XStringFormats.TopCenter);
            cy += MmToPt(16);
            gfx.DrawString("PROPOSAL", Bold(38), bCyanBr,
                new XRect(0, cy, A4W, 46), XStringFormats.TopCenter);
            cy += MmToPt(18);
            // lineW is a half-length, so the main rule spans the centre ± MmToPt(55). The thinner
            // rule sits 4 points lower and is MmToPt(5) shorter at each end.
            double lineW = MmToPt(55);
            gfx.DrawLine(new XPen(cyanText, 1.5), A4W / 2 - lineW, cy,
                A4W / 2 + lineW, cy);
            gfx.DrawLine(new XPen(cyanText, 0.5), A4W / 2 - lineW + MmToPt(5), cy + 4,
                A4W / 2 + lineW - MmToPt(5), cy + 4);
            cy += MmToPt(10);
            gfx.DrawString("[Project Name]", Italic(14), bLightG,
                new XRect(0, cy, A4W, 22), XStringFormats.TopCenter);
            cy += MmToPt(10);
            gfx.DrawString(DateTime.Today.ToString("MMMM yyyy"), Reg(11), bLightG,
                new XRect(0, cy, A4W, 18), XStringFormats.TopCenter);

            // ---- cover author ----
            double ay = A4H * 0.72;
            gfx.DrawString("Prepared by", Italic(10), bLightG,
                new XRect(0, ay, A4W, 18), XStringFormats.TopCenter);
            ay += MmToPt(6);
            gfx.DrawString("[Your Company Name]", Bold(13), XBrushes.White,
                new XRect(0, ay, A4W, 18), XStringFormats.TopCenter);
            ay += MmToPt(6);
            gfx.DrawString("[your.email@company.com]", Reg(9), bCyanBr,
                new XRect(0, ay, A4W, 16), XStringFormats.TopCenter);
        }

        // ================================================================
        //  CONTENT PAGE 2 — white bg with card sections
        // ================================================================
        using (var gfx = XGraphics.FromPdfPage(A4Page(doc)))
        {
            // This block opens a second page; the cover's graphics context was disposed when its
            // using block ended.
            gfx.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
            gfx.DrawRectangle(bCyanBr, 0, 0, A4W, 3);

            double cl = MmToPt(20);
            // Despite its name, cr is the content width: page width minus the two cl margins. So
            // cl + cr is the right margin, and it serves as the width of the card and rules.
            double cr = A4W - cl * 2;

            double y = MmToPt(14);

            // ---- info card ----
            gfx.DrawRectangle(bLight, cl, y, cr, MmToPt(20));
            gfx.DrawRectangle(bPage2, cl, y, MmToPt(1.2), MmToPt(20));
            double iy = y + MmToPt(3);

            Text(gfx, "Prepared by:", Bold(8), bPage2, cl + MmToPt(4), iy);
            Text(gfx, "[Your Name]", Reg(8), Black, cl + MmToPt(28), iy);
            // The info card's second column starts at cl + cr * 0.5, halfway across the card; its
            // values sit MmToPt(12) and MmToPt(16) after their labels.
            Text(gfx, "Date:", Bold(8), bPage2, cl + cr * 0.5, iy);
            Text(gfx, DateTime.Today.ToString("MMMM d, yyyy"), Reg(8), Black,
                cl + cr * 0.5 + MmToPt(12), iy);
            iy += MmToPt(7);
            Text(gfx, "Client:", Bold(8), bPage2, cl + MmToPt(4), iy);
            Text(gfx, "[Client Name]", Reg(8), Black, cl + MmToPt(28), iy);
            Text(gfx, "Version:", Bold(8), bPage2, cl + cr * 0.5, iy);
            Text(gfx, "1.0", Reg(8), Black, cl + cr * 0.5 + MmToPt(16), iy);

            // Skips the MmToPt(20) card plus a MmToPt(6) gap.
            y += MmToPt(26);

            // sections
            var sections = new[]
            {
                ("01", "EXECUTIVE SUMMARY",
                    "Provide a high-level overview of the project goals, expected outcomes, and strategic alignment with business objectives."),
                ("02", "PROJECT OBJECTIVES",
                    "Define the specific, measurable objectives this project will accomplish upon completion."),
                ("03", "SCOPE OF WORK",
                    "Detail the deliverables, tasks, and boundaries of the project scope."),
                ("04", "TIMELINE & MILESTONES",
                    "Present the project schedule with key milestones and delivery dates."),
                ("05", "BUDGET ESTIMATE",
                    "Provide a breakdown of estimated costs including resources, tools, and contingency."),
                ("06", "RISK ASSESSMENT",
                    "Identify potential risks, their likelihood, impact, and mitigation strategies."),
            };

            // Each section puts a MmToPt(7) numbered square at y and the title beside it, with the
            // underline at 3.5 + 3.5 = MmToPt(7) below the top, level with the square's bottom.
            // The body starts MmToPt(9.5) below the top.
            foreach (var (num, title, body) in sections)
            {
                gfx.DrawRectangle(bPage2, cl, y, MmToPt(7), MmToPt(7));
                gfx.DrawString(num, Bold(9), XBrushes.White,
                    new XRect(cl, y, MmToPt(7), MmToPt(7)), XStringFormats.Center);
                Text(gfx, title, Bold(10), bPage1, cl + MmToPt(10), y + MmToPt(0.5));
                y += MmToPt(3.5);
                gfx.DrawLine(new XPen(cyanText, 0.75), cl + MmToPt(10), y + MmToPt(3.5),
                    cl + MmToPt(55), y + MmToPt(3.5));
                y += MmToPt(6);

                // DrawWrapped writes the position after the wrapped body back into y through out,
                // so longer bodies push the following sections down. The body is indented by
                // MmToPt(3) and narrowed by the same amount, so its right edge stays at cl + cr.
                DrawWrapped(gfx, body, Reg(9), Black, cl + MmToPt(3), y,
                    cr - MmToPt(3), out y);
                y += MmToPt(6);
            }

            // ---- bottom ----
            gfx.DrawLine(new XPen(cyanText, 1.0), cl, A4H - MmToPt(16),
                cl + cr, A4H - MmToPt(16));
            Text(gfx, "Eagle PDF Editor", Reg(7), Gray, cl, A4H - MmToPt(12));
            // The page badge is MmToPt(10) wide and ends at A4W - cl, the same x where the footer
            // rule ends.
            double bx = A4W - cl - MmToPt(10);
            gfx.DrawRectangle(bPage2, bx, A4H - MmToPt(15), MmToPt(10), MmToPt(6));
            gfx.DrawString("Page 2", Bold(7), XBrushes.White,
                new XRect(bx, A4H - MmToPt(15), MmToPt(10), MmToPt(6)),
                XStringFormats.Center);

            // Saving happens inside the page-2 block, once both pages have been drawn.
            SaveAndFinish(doc, "ProjectProposal");
        }
    }

    // ------------------------------------------------------------------ //
    //  Purchase Order                                                     //
    // ------------------------------------------------------------------ //
    private void CreatePurchaseOrder()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Purchase Order";

        // Everything below draws onto this one page.
        using var gfx = XGraphics.FromPdfPage(A4Page(doc));

        // ---- palette (green) ----
        var accent = XColor.FromArgb(255, 16, 137, 62);
        var accentDk = XColor.FromArgb(255, 6, 95, 40);
        var accentBg = XColor.FromArgb(255, 236, 253, 240);
        var altRow = XColor.FromArgb(255, 248, 250, 249);
        var border = XColor.FromArgb(255, 210, 230, 215);

        var bAccent = new XSolidBrush(accent);
        var bAccentDk = new XSolidBrush(accentDk);
        var bAccentBg = new XSolidBrush(accentBg);
        var bAlt = new XSolidBrush(altRow);
        var pBorder = new XPen(border, 0.4);

        // ---- background ----
        gfx.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        gfx.DrawRectangle(bAccent, 0, 0, A4W, 3);

        // Right accent strip
        double RIGHT_W = MmToPt(6);
        // The right strip is split 40/60, with the darker part on top; it starts at y = 3, under
        // the top band.
        gfx.DrawRectangle(bAccentDk, A4W - RIGHT_W, 3, RIGHT_W, A4H * 0.4);
        gfx.DrawRectangle(bAccent, A4W - RIGHT_W, 3 + A4H * 0.4, RIGHT_W, A4H * 0.6);

        double CL = MmToPt(15);
        // CR keeps MmToPt(8) clear of the right strip, so the badge, box edges and right-aligned
        // text all stop short of it.
        double CR = A4W - RIGHT_W - MmToPt(8);
        double CW = CR - CL;

        // ---- title ----
        double ty = MmToPt(10);
        Text(gfx, "PURCHASE", Bold(26), bAccentDk, CL, ty);
        ty += MmToPt(10);
        Text(gfx, "ORDER", Bold(26), bAccent, CL, ty);

        // PO number badge
        double badgeX = CR - MmToPt(40);
        gfx.DrawRectangle(bAccent, badgeX, ty - MmToPt(4), MmToPt(40), MmToPt(10));
        gfx.DrawString("PO-0001", Bold(10), XBrushes.White,
            new XRect(badgeX, ty - MmToPt(4), MmToPt(40), MmToPt(10)),
            XStringFormats.Center);
        ty += MmToPt(12);

        // accent underline
        gfx.DrawLine(new XPen(accent, 2.0), CL, ty, CL + MmToPt(35), ty);
        gfx.DrawLine(new XPen(border, 0.5), CL + MmToPt(37), ty, CR, ty);
        ty += MmToPt(4);

        // date left, payment terms right-aligned
        Text(gfx, "Date: " + DateTime.Today.ToString("MMMM d, yyyy"), Reg(9), Gray, CL, ty);
        TextRight(gfx, "Payment Terms: Net 30", Reg(9), Gray, CR, ty);
        ty += MmToPt(8);

        // ---- vendor / ship-to boxes ----
        double boxW = (CW - MmToPt(4)) / 2;
        double boxH = MmToPt(32);

        // Vendor box
        gfx.DrawRectangle(bAccentBg, CL, ty, boxW, boxH);
        gfx.DrawRectangle(bAccent, CL, ty, MmToPt(1), boxH);
        double vy = ty + MmToPt(3);
        Text(gfx, "VENDOR", Bold(8), bAccent, CL + MmToPt(4), vy);
        vy += MmToPt(6);
        Text(gfx, "[Company Name]", Bold(10), Black, CL + MmToPt(4), vy);
        vy += MmToPt(5);
        Text(gfx, "[Address Line 1]", Reg(8), Gray, CL + MmToPt(4), vy);
        vy += MmToPt(4);
        Text(gfx, "[City, State ZIP]", Reg(8), Gray, CL + MmToPt(4), vy);
        vy += MmToPt(4);
        Text(gfx, "[Phone / Email]", Reg(8), Gray, CL + MmToPt(4), vy);

        // Ship to box
        double sx = CL + boxW + MmToPt(4);
        gfx.DrawRectangle(bAccentBg, sx, ty, boxW, boxH);
        // The ship-to box uses the dark accent for its bar and heading, which tells it apart from
        // the vendor box.
        gfx.DrawRectangle(bAccentDk, sx, ty, MmToPt(1), boxH);
        double sy = ty + MmToPt(3);
        Text(gfx, "SHIP TO", Bold(8), bAccentDk, sx + MmToPt(4), sy);
        sy += MmToPt(6);
        Text(gfx, "[Recipient Name]", Bold(10), Black, sx + MmToPt(4), sy);
        sy += MmToPt(5);
        Text(gfx, "[Address Line 1]", Reg(8), Gray, sx + MmToPt(4), sy);
        sy += MmToPt(4);
        Text(gfx, "[City, State ZIP]", Reg(8), Gray, sx + MmToPt(4), sy);
        sy += MmToPt(4);
        Text(gfx, "[Phone / Email]", Reg(8), Gray, sx + MmToPt(4), sy);

        ty += boxH + MmToPt(6);

        // ---- table header ----
        var cols = new[] { "#", "DESCRIPTION", "QTY", "UNIT PRICE", "AMOUNT" };
        // The fractions add up to 1.00 (0.08 + 0.38 + 0.12 + 0.20 + 0.22), so the columns fill CW.
        // w is indexed alongside cols and cellTexts, so all three must keep five entries.
        double[] w = { CW * 0.08, CW * 0.38, CW * 0.12, CW * 0.20, CW * 0.22 };
        double rh = MmToPt(8);

        gfx.DrawRectangle(bAccentDk, CL + 2, ty, CW - 4, rh);
        double hx = CL + 2;
        for (int i = 0; i < cols.Length; i++)
        {
            gfx.DrawString(cols[i], Bold(7), XBrushes.White,
                new XRect(hx, ty, w[i], rh), XStringFormats.Center);
            hx += w[i];
        }
        ty += rh;

        // ---- item rows ----
        var items = new[]
        {
            ("1", "Product / Service Description", "2", "$250.00", "$500.00"),
            ("2", "Additional Service", "1", "$150.00", "$150.00"),
            ("3", "", "", "", ""),
            ("4", "", "", "", ""),
            ("5", "", "", "", ""),
        };

        // row++ is a post-increment, so the first item is tested with 0 and shaded; items 1, 3 and
        // 5 get the tint.
        int row = 0;
        foreach (var (num, desc, qty, unit, amt) in items)
        {
            var rowBg = (row++ % 2 == 0) ? bAlt : XBrushes.White;
            gfx.DrawRectangle(rowBg, CL, ty, CW, rh);
            hx = CL;
            for (int c = 0; c <= cols.Length; c++)
            {
                gfx.DrawLine(pBorder, hx, ty, hx, ty + rh);
                if (c < cols.Length)
                    hx += w[c];
            }
            gfx.DrawLine(pBorder, CL, ty + rh, CL + CW, ty + rh);

            // The tuple fields are put in column order, so index c picks both the text and its
            // width w[c].
            var cellTexts = new[] { num, desc, qty, unit, amt };
            hx = CL;
            for (int c = 0; c < cellTexts.Length; c++)
            {
                // Empty strings are skipped, which leaves rows 3 to 5 as blank ruled lines to fill
                // in.
                if (!string.IsNullOrEmpty(cellTexts[c]))
                {
                    // The text is inset 3 points on each side. Columns 3 and 4 (unit price and
                    // amount) are right-aligned so the figures line up; the other columns are
                    // left-aligned.
                    gfx.DrawString(cellTexts[c], Reg(8), Black,
                        new XRect(hx + 3, ty, w[c] - 6, rh),
                        c >= 3 ? XStringFormats.CenterRight : XStringFormats.CenterLeft);
                }
                hx += w[c];
            }
            ty += rh;
        }

        // ---- totals ----
        ty += MmToPt(4);
        // Despite its name, totalsW is the left x of the totals area, 58% across, and totalsCW is
        // its 42% width, so totalsW + totalsCW = CR. The labels right-align at the area's midpoint
        // and the values at CR.
        double totalsW = CL + CW * 0.58;
        double totalsCW = CW * 0.42;

        // The amounts are literal strings that match the sample rows: 500 + 150 = 650, 10% tax =
        // 65, and 650 + 65 + 0 shipping = 715. Editing the items does not change them.
        TextRight(gfx, "Subtotal:", Bold(9), Gray, totalsW + totalsCW * 0.5, ty);
        TextRight(gfx, "$650.00", Reg(9), Black, totalsW + totalsCW, ty);
        ty += MmToPt(6);
        TextRight(gfx, "Tax (10%):", Bold(9), Gray, totalsW + totalsCW * 0.5, ty);
        TextRight(gfx, "$65.00", Reg(9), Black, totalsW + totalsCW, ty);
        ty += MmToPt(6);
        TextRight(gfx, "Shipping:", Bold(9), Gray, totalsW + totalsCW * 0.5, ty);
        TextRight(gfx, "$0.00", Reg(9), Black, totalsW + totalsCW, ty);
        ty += MmToPt(5);
        // The 2-point rule spans only the totals area and separates the breakdown from the grand
        // total.
        gfx.DrawLine(new XPen(accent, 2.0), totalsW, ty, totalsW + totalsCW, ty);
        ty += MmToPt(4);
        TextRight(gfx, "TOTAL:", Bold(13), bAccentDk, totalsW + totalsCW * 0.5, ty);
        TextRight(gfx, "$715.00", Bold(13), bAccentDk, totalsW + totalsCW, ty);
        ty += MmToPt(14);

        // ---- notes / authorized ----
        Text(gfx, "NOTES", Bold(8), bAccent, CL, ty);
        ty += MmToPt(5);
        gfx.DrawRectangle(bAccentBg, CL, ty, CW * 0.55, MmToPt(14));
        gfx.DrawRectangle(new XPen(accent, 0.3), CL, ty, CW * 0.55, MmToPt(14));

        // authorized by
        Text(gfx, "AUTHORIZED BY", Bold(8), bAccent, CL + CW * 0.6, ty - MmToPt(5));
        // The signature line sits MmToPt(10) below the notes box top and runs to CR. The caption
        // and the right-aligned date both sit MmToPt(12) down.
        gfx.DrawLine(new XPen(accent, 1.0), CL + CW * 0.6, ty + MmToPt(10), CR, ty + MmToPt(10));
        Text(gfx, "Signature", Reg(7), Gray, CL + CW * 0.6, ty + MmToPt(12));
        TextRight(gfx, "Date: __________", Reg(8), Gray, CR, ty + MmToPt(12));

        // ---- bottom ----
        gfx.DrawLine(new XPen(accent, 1.0), CL, A4H - MmToPt(18), CR, A4H - MmToPt(18));
        Text(gfx, "Eagle PDF Editor", Reg(7), Gray, CL, A4H - MmToPt(14));
        TextRight(gfx, "Page 1 of 1", Reg(7), Gray, CR, A4H - MmToPt(14));

        SaveAndFinish(doc, "PurchaseOrder");
    }
}
