/*
 * Builds two ready-made PDF templates in code: a two-page digital marketing report (dark cover
 * plus a KPI, channel, funnel and budget page) and a one-page non-disclosure agreement with party
 * blocks, numbered clauses and signature lines. Each method creates a PdfSharpCore document, opens
 * an XGraphics on each page from A4Page, and draws everything in absolute points through the
 * dialog's shared helpers (Text, TextRight, DrawWrapped, MmToPt, font factories). Layout is driven
 * by a local y cursor that each block advances after drawing, so block order decides vertical
 * position. The finished document goes to SaveAndFinish with a short base name.
 */
using Emoji.Wpf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog
{
    // ═══════════════════════════════════════════════════════════════
    // 5. DIGITAL MARKETING
    // ═══════════════════════════════════════════════════════════════
    private void CreateDigitalMarketing()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Digital Marketing Report";
        // Title and Creator go into the PDF's document information, so viewers show them in the
        // file properties instead of on the page.
        doc.Info.Creator = "Eagle PDF Editor";

        // Brushes and colours are built once here and reused across both pages, so one change here
        // recolours every element that uses them.
        var pink = new XSolidBrush(XColor.FromArgb(255, 236, 72, 153));
        var dark = new XSolidBrush(XColor.FromArgb(255, 190, 24, 93));
        var pinkLight = XColor.FromArgb(255, 252, 231, 243);
        var darkNavy = new XSolidBrush(XColor.FromArgb(255, 30, 20, 40));

        // PAGE 1: Cover
        using (var gfx = XGraphics.FromPdfPage(A4Page(doc)))
        {
            // The full-page fill is drawn first because later drawing paints over earlier drawing;
            // moved later, it would hide the cover text.
            gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 30, 20, 40)), 0, 0, A4W, A4H);
            // Alpha 20 of 255 makes these circles a faint pink tint over the dark fill; their
            // negative or near-edge coordinates push them partly off the page, and the page edge
            // cuts them.
            var circle = new XSolidBrush(XColor.FromArgb(20, 236, 72, 153));
            gfx.DrawEllipse(circle, A4W * 0.6, -50, 300, 300);
            gfx.DrawEllipse(circle, -80, A4H * 0.5, 250, 250);

            gfx.DrawString("DIGITAL", Bold(48), XBrushes.White,
                new XRect(0, A4H * 0.28, A4W, 50), XStringFormats.TopCenter);
            gfx.DrawString("MARKETING", Bold(48), pink,
                new XRect(0, A4H * 0.28 + 55, A4W, 50), XStringFormats.TopCenter);
            gfx.DrawString("REPORT", Bold(48), XBrushes.White,
                new XRect(0, A4H * 0.28 + 110, A4W, 50), XStringFormats.TopCenter);

            var line = new XPen(XColor.FromArgb(255, 236, 72, 153), 2);
            // Centres an 80 mm rule: lx is half of the space left once 80 mm is taken from the
            // page width, so the line runs from lx to lx + 80 mm.
            double lx = (A4W - MmToPt(80)) / 2;
            gfx.DrawLine(line, lx, A4H * 0.56, lx + MmToPt(80), A4H * 0.56);

            gfx.DrawString("Q1 2026 Performance Overview", Reg(12),
                new XSolidBrush(XColor.FromArgb(255, 200, 180, 210)),
                new XRect(0, A4H * 0.60, A4W, 20), XStringFormats.TopCenter);
            gfx.DrawString("Your Company Name", Bold(14), XBrushes.White,
                new XRect(0, A4H * 0.65, A4W, 20), XStringFormats.TopCenter);
            // The month and year come from today's date when the template is generated, formatted
            // with the current culture's month names.
            gfx.DrawString(DateTime.Today.ToString("MMMM yyyy"), Reg(10),
                new XSolidBrush(XColor.FromArgb(255, 160, 140, 170)),
                new XRect(0, A4H * 0.85, A4W, 20), XStringFormats.TopCenter);
        }

        // PAGE 2: Report
        using (var gfx = XGraphics.FromPdfPage(A4Page(doc)))
        {
            gfx.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
            // mx is the left and right margin, w the usable width between them, and y the running
            // top cursor that every section below advances.
            double mx = MmToPt(20), w = A4W - mx * 2, y = MmToPt(18);

            Text(gfx, "KEY PERFORMANCE INDICATORS", Bold(11), darkNavy, mx, y);
            var bar = new XPen(XColor.FromArgb(255, 236, 72, 153), 2);
            // The accent underline sits 16 points below the heading's y, and its length is set
            // separately for each heading.
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(50), y + 16);
            y += MmToPt(10);

            // These three arrays are parallel: index i gives the label, value and change of one
            // KPI card, so all must keep at least four entries for the loop below.
            string[] kl = ["Website Visits", "Conversion Rate", "Email Opens", "Social Reach"];
            string[] kv = ["125,430", "3.8%", "42.1%", "89,200"];
            string[] kd = ["+18%", "+0.6%", "+5.2%", "+24%"];
            // Four cards share w minus three 4-point gaps (12 points), so each card is (w - 12) /
            // 4 wide and card i starts at mx + i * (kw + 4).
            double kw = (w - 12) / 4;

            for (int i = 0; i < 4; i++)
            {
                double x = mx + i * (kw + 4);
                var bg2 = new XSolidBrush(pinkLight);
                gfx.DrawRectangle(bg2, x, y, kw, MmToPt(22));
                // The 3-point pink stripe is drawn after the light fill so it lies on top of the
                // card's left edge.
                gfx.DrawRectangle(pink, x, y, 3, MmToPt(22));
                Text(gfx, kl[i], Reg(7), Gray, x + 10, y + 6);
                Text(gfx, kv[i], Bold(16), darkNavy, x + 10, y + 20);
                Text(gfx, kd[i], Bold(8), new XSolidBrush(XColor.FromArgb(255, 34, 197, 94)), x + 10, y + 42);
            }
            // The cursor moves 30 mm, 8 mm more than the 22 mm card height, leaving a gap before
            // the next heading.
            y += MmToPt(30);

            Text(gfx, "CHANNEL PERFORMANCE", Bold(11), darkNavy, mx, y);
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(40), y + 16);
            y += MmToPt(10);

            var hdr = new XSolidBrush(XColor.FromArgb(255, 30, 20, 40));
            gfx.DrawRectangle(hdr, mx, y, w, MmToPt(7));
            // Column start positions are shared by the header and every data row; five entries
            // match the five headers and the five cells per campaign row, and a row with more
            // cells would index past this array.
            double[] cols = [mx + 4, mx + w * 0.30, mx + w * 0.48, mx + w * 0.64, mx + w * 0.82];
            string[] headers = ["Channel", "Impressions", "Clicks", "Conversions", "ROI"];
            for (int i = 0; i < headers.Length; i++)
                Text(gfx, headers[i], Bold(8), XBrushes.White, cols[i], y + 4);
            y += MmToPt(7);

            string[][] campaigns =
            [
                ["Google Ads", "450,000", "12,300", "892", "320%"],
                ["Facebook Ads", "380,000", "9,800", "645", "280%"],
                ["Email Campaign", "85,000", "18,200", "1,240", "450%"],
                ["SEO Organic", "620,000", "31,500", "2,100", "890%"],
                ["Instagram", "290,000", "7,600", "412", "210%"]
            ];

            for (int r = 0; r < campaigns.Length; r++)
            {
                // Only even rows (0, 2, 4) get the pale fill, which gives alternating shading; the
                // fill is drawn before the row's text so the text stays visible.
                if (r % 2 == 0)
                    gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 252, 245, 249)), mx, y, w, MmToPt(7));
                for (int c = 0; c < campaigns[r].Length; c++)
                    Text(gfx, campaigns[r][c], Reg(8), Black, cols[c], y + 4);
                y += MmToPt(7);
            }
            y += MmToPt(8);

            Text(gfx, "CAMPAIGN HIGHLIGHTS", Bold(11), darkNavy, mx, y);
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(40), y + 16);
            y += MmToPt(10);

            string[] highlights =
            [
                "•  Email drip campaign achieved 42% open rate — 15% above industry average",
                "•  SEO organic traffic grew 24% month-over-month with targeted content strategy",
                "•  Google Ads ROAS improved to 3.2x after keyword optimization in Week 6",
                "•  Social media engagement increased 31% with new video content format"
            ];
            // Each bullet is drawn with Text on a single line at a 6 mm pitch, so bullet text is
            // not wrapped to the margin.
            foreach (var h in highlights)
            {
                Text(gfx, h, Reg(9), Black, mx + 4, y);
                y += MmToPt(6);
            }
            y += MmToPt(6);

            Text(gfx, "MARKETING FUNNEL", Bold(11), darkNavy, mx, y);
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(40), y + 16);
            y += MmToPt(10);

            // Funnel bar widths are fractions of the content width (100%, 72%, 44%, 24%), so the
            // bars narrow toward the bottom.
            var funnels = new (string Stage, string Value, double W)[]
            {
                ("AWARENESS", "620,000 impressions", w),
                ("INTEREST", "79,400 clicks", w * 0.72),
                ("DECISION", "5,289 conversions", w * 0.44),
                ("ACTION", "1,850 customers", w * 0.24)
            };
            XColor[] fColors =
            [
                XColor.FromArgb(255, 252, 231, 243),
                XColor.FromArgb(255, 251, 207, 232),
                XColor.FromArgb(255, 249, 168, 212),
                XColor.FromArgb(255, 236, 72, 153)
            ];
            for (int i = 0; i < funnels.Length; i++)
            {
                double fw = funnels[i].W;
                // Centres each bar in the content area: for the ACTION bar fw = 0.24w, so fx = mx
                // + 0.38w.
                double fx = mx + (w - fw) / 2;
                var fb = new XSolidBrush(fColors[i]);
                gfx.DrawRectangle(fb, fx, y, fw, MmToPt(6));
                // The first three fills are light pinks and take dark text; the last uses the full
                // pink and takes white text.
                XBrush fc = i < 3 ? darkNavy : XBrushes.White;
                gfx.DrawString(funnels[i].Stage + "  —  " + funnels[i].Value, Bold(7), fc,
                    new XRect(fx, y, fw, MmToPt(6)), XStringFormats.Center);
                // Bars are 6 mm tall but the cursor steps 7 mm, leaving a 1 mm gap between them.
                y += MmToPt(7);
            }
            y += MmToPt(4);

            Text(gfx, "BUDGET ALLOCATION", Bold(11), darkNavy, mx, y);
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(40), y + 16);
            y += MmToPt(10);

            var budget = new (string Item, string Percent, double Value)[]
            {
                ("Google Ads", "35%", 0.35),
                ("SEO", "25%", 0.25),
                ("Email", "20%", 0.20),
                ("Social Media", "15%", 0.15),
                ("Other", "5%", 0.05)
            };

            // Bars start 30 mm in from the margin and are w minus 40 mm long, so each ends 10 mm
            // short of the right margin, leaving room for the right-aligned percentage drawn at
            // A4W - mx.
            double barW = w - MmToPt(40);
            foreach (var b in budget)
            {
                Text(gfx, b.Item, Reg(8), Black, mx, y);
                double barX = mx + MmToPt(30);
                // A translucent full-length track is drawn first, then the solid pink fill over it
                // with length barW * Value; for Google Ads that is 35% of the track.
                gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(40, 236, 72, 153)), barX, y, barW, MmToPt(4));
                gfx.DrawRectangle(pink, barX, y, barW * b.Value, MmToPt(4));
                TextRight(gfx, b.Percent, Bold(7), darkNavy, A4W - mx, y);
                y += MmToPt(6);
            }
            y += MmToPt(4);

            Text(gfx, "RECOMMENDATIONS", Bold(11), darkNavy, mx, y);
            gfx.DrawLine(bar, mx, y + 16, mx + MmToPt(40), y + 16);
            y += MmToPt(10);
            // DrawWrapped breaks the paragraph to width w starting at (mx, y) and passes back
            // through ny the y value the cursor continues from.
            DrawWrapped(gfx,
                "Based on Q1 performance, we recommend increasing budget allocation to SEO and Email channels which show the highest ROI. Consider scaling back Facebook Ads spend and redirecting to Google Ads retargeting campaigns.",
                Reg(9), Black, mx, y, w, out double ny);
            y = ny + MmToPt(10);

            // The footer rule and text are placed from the bottom edge of the page (14 mm and 11
            // mm up), not from the running cursor.
            gfx.DrawLine(new XPen(XColor.FromArgb(255, 236, 72, 153), 1),
                mx, A4H - MmToPt(14), mx + w, A4H - MmToPt(14));
            Text(gfx, "Eagle PDF Editor  |  Digital Marketing Report", Reg(7), Gray, mx, A4H - MmToPt(11));
            TextRight(gfx, "Page 2", Reg(8), Gray, A4W - mx, A4H - MmToPt(11));
        }

        // The base name passed here is what SaveAndFinish receives for this template.
        SaveAndFinish(doc, "DigitalMarketing");
    }

    // ═══════════════════════════════════════════════════════════════
    // 6. NDA (Non-Disclosure Agreement)
    // ═══════════════════════════════════════════════════════════════
    private void CreateNda()
    {
        var doc = new PdfDocument();
        doc.Info.Title = "Non-Disclosure Agreement";
        doc.Info.Creator = "Eagle PDF Editor";

        var dark = new XSolidBrush(XColor.FromArgb(255, 30, 30, 30));
        var red = XColor.FromArgb(255, 220, 38, 38);
        var redBrush = new XSolidBrush(red);
        var redPen = new XPen(red, 2);
        var lightGrayPen = new XPen(red, 0.5);
        var bgLight = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));

        using (var gfx = XGraphics.FromPdfPage(A4Page(doc)))
        {
            gfx.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
            // The NDA uses 25 mm side margins; w is the text width between them, and the clause
            // wrapping below depends on it.
            double mx = MmToPt(25), w = A4W - mx * 2;

            // A 4-point red strip spans the full page width at the very top, drawn over the white
            // page fill.
            gfx.DrawRectangle(redBrush, 0, 0, A4W, 4);
            double y = MmToPt(14);

            var badgeBg = new XSolidBrush(XColor.FromArgb(255, 254, 226, 226));
            gfx.DrawRectangle(badgeBg, mx, y, MmToPt(32), MmToPt(7));
            Text(gfx, "CONFIDENTIAL", Bold(8), redBrush, mx + 6, y + 5);

            gfx.DrawRectangle(bgLight, A4W - mx - MmToPt(40), y, MmToPt(40), MmToPt(7));
            // The document ID is right-aligned 2 mm inside the right edge of the 40 mm grey box
            // drawn just above.
            TextRight(gfx, "Document ID: NDA-2026-001", Bold(7), dark, A4W - mx - MmToPt(2), y + 5);
            y += MmToPt(12);

            // With TopLeft the given y is the top of the text, so the cursor moves a fixed 34 and
            // then 36 points, a little more than the 28-point font size, to stack the two title
            // lines.
            gfx.DrawString("NON-DISCLOSURE", Bold(28), dark, mx, y, XStringFormats.TopLeft);
            y += 34;
            gfx.DrawString("AGREEMENT", Bold(28), dark, mx, y, XStringFormats.TopLeft);
            y += 36;

            gfx.DrawLine(redPen, mx, y, mx + MmToPt(60), y);
            y += MmToPt(6);
            Text(gfx, "Effective Date: " + DateTime.Today.ToString("MMMM d, yyyy"), Reg(10), Gray, mx, y);
            TextRight(gfx, "Jurisdiction: [State/Country]", Reg(8), Gray, A4W - mx, y + MmToPt(1));
            y += MmToPt(10);

            Text(gfx, "PARTIES", Bold(10), redBrush, mx, y);
            y += MmToPt(6);

            // The two party blocks split the width with a 10-point gutter: each is (w - 10) / 2
            // wide, and the right block starts at mx + halfW + 10.
            double halfW = (w - 10) / 2;
            double blockH = MmToPt(28);

            gfx.DrawRectangle(bgLight, mx, y, halfW, blockH);
            gfx.DrawRectangle(redBrush, mx, y, 3, blockH);
            Text(gfx, "DISCLOSING PARTY", Bold(7), redBrush, mx + 12, y + 6);
            Text(gfx, "Company Name: _______________________", Reg(9), Black, mx + 12, y + 20);
            Text(gfx, "Representative: _______________________", Reg(9), Black, mx + 12, y + 34);
            Text(gfx, "Address: ________________________________", Reg(9), Black, mx + 12, y + 48);

            gfx.DrawRectangle(bgLight, mx + halfW + 10, y, halfW, blockH);
            gfx.DrawRectangle(redBrush, mx + halfW + 10, y, 3, blockH);
            Text(gfx, "RECEIVING PARTY", Bold(7), redBrush, mx + halfW + 22, y + 6);
            Text(gfx, "Company Name: _______________________", Reg(9), Black, mx + halfW + 22, y + 20);
            Text(gfx, "Representative: _______________________", Reg(9), Black, mx + halfW + 22, y + 34);
            Text(gfx, "Address: ________________________________", Reg(9), Black, mx + halfW + 22, y + 48);
            // The blocks are 28 mm tall and hold four text lines at 14-point steps from y + 6, and
            // the cursor skips past them plus 8 mm.
            y += blockH + MmToPt(8);

            var items = new[]
            {
                ("1. DEFINITION OF CONFIDENTIAL INFORMATION", "\"Confidential Information\" means any and all non-public information, including but not limited to trade secrets, technical data, business strategies, financial information, customer lists, product plans, and any other proprietary information disclosed by the Disclosing Party to the Receiving Party."),
                ("2. OBLIGATIONS OF RECEIVING PARTY", "The Receiving Party agrees to: (a) hold all Confidential Information in strict confidence; (b) not disclose Confidential Information to any third party without prior written consent; (c) use Confidential Information solely for the purpose of evaluating the business relationship; (d) protect Confidential Information with at least the same degree of care used for its own confidential information."),
                ("3. EXCLUSIONS", "This Agreement does not apply to information that: (a) is or becomes publicly available through no fault of the Receiving Party; (b) was known to the Receiving Party prior to disclosure; (c) is independently developed without use of Confidential Information; (d) is required to be disclosed by law or court order."),
                ("4. TERM AND TERMINATION", "This Agreement shall remain in effect for a period of two (2) years from the Effective Date. The obligations of confidentiality shall survive termination of this Agreement for an additional period of three (3) years. Either party may terminate this Agreement with thirty (30) days written notice."),
                ("5. REMEDIES", "The Receiving Party acknowledges that any breach of this Agreement may cause irreparable harm to the Disclosing Party, and agrees that the Disclosing Party shall be entitled to seek injunctive relief in addition to any other remedies available at law or in equity."),
                ("6. GOVERNING LAW", "This Agreement shall be governed by and construed in accordance with the laws of the State of [State/Jurisdiction], without regard to its conflict of law provisions.")
            };

            // Each tuple is split into a clause title and body; the body wraps and its end height
            // from DrawWrapped sets where the next clause starts.
            foreach (var (title, body) in items)
            {
                // A short 6-point dash sits to the left of each clause title, and the title and
                // body are indented 10 points past it.
                gfx.DrawLine(lightGrayPen, mx, y + 4, mx + 6, y + 4);
                Text(gfx, title, Bold(9), dark, mx + 10, y);
                y += MmToPt(5);
                // The body starts 10 points in and gets w - 10 of width, so its wrapped right edge
                // lines up with the right margin.
                DrawWrapped(gfx, body, Reg(8), Black, mx + 10, y, w - 10, out double ny);
                y = ny + MmToPt(5);
            }
            y += MmToPt(4);

            Text(gfx, "IN WITNESS WHEREOF", Bold(9), dark, mx, y);
            // The measured width of the bold heading, trailing space included, is used as the x
            // offset so the regular sentence continues on the same line right after it.
            Text(gfx, "the parties have executed this Agreement as of the date first written above.",
                Reg(9), Black, mx + gfx.MeasureString("IN WITNESS WHEREOF ", Bold(9)).Width, y);
            y += MmToPt(12);

            // Two signature columns split the width with a 20 mm gap between them.
            double sigW = (w - MmToPt(20)) / 2;

            Text(gfx, "DISCLOSING PARTY", Bold(8), redBrush, mx, y);
            y += MmToPt(12);
            gfx.DrawLine(new XPen(red, 0.8), mx, y, mx + sigW, y);
            Text(gfx, "Signature", Reg(7), Gray, mx, y + 3);
            y += MmToPt(8);
            gfx.DrawLine(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), mx, y, mx + sigW, y);
            Text(gfx, "Printed Name", Reg(7), Gray, mx, y + 3);
            y += MmToPt(8);
            gfx.DrawLine(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), mx, y, mx + sigW * 0.5, y);
            Text(gfx, "Date", Reg(7), Gray, mx, y + 3);

            // The left column advanced 12 + 8 + 8 = 28 mm below its heading, so subtracting 28 mm
            // puts the right column's heading level with the left one and the rows below line up.
            double rightSignY = y - MmToPt(28);
            double rightX = mx + sigW + MmToPt(20);

            Text(gfx, "RECEIVING PARTY", Bold(8), redBrush, rightX, rightSignY);
            rightSignY += MmToPt(12);
            gfx.DrawLine(new XPen(red, 0.8), rightX, rightSignY, rightX + sigW, rightSignY);
            Text(gfx, "Signature", Reg(7), Gray, rightX, rightSignY + 3);
            rightSignY += MmToPt(8);
            gfx.DrawLine(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), rightX, rightSignY, rightX + sigW, rightSignY);
            Text(gfx, "Printed Name", Reg(7), Gray, rightX, rightSignY + 3);
            rightSignY += MmToPt(8);
            gfx.DrawLine(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), rightX, rightSignY, rightX + sigW * 0.5, rightSignY);
            Text(gfx, "Date", Reg(7), Gray, rightX, rightSignY + 3);

            // The footer is anchored to the page bottom like the report's footer, independent of
            // where the clauses ended.
            HLine(gfx, mx, mx + w, A4H - MmToPt(14), 0.5);
            Text(gfx, "Confidential — Non-Disclosure Agreement", Italic(7), Gray, mx, A4H - MmToPt(11));
            TextRight(gfx, "Page 1 of 1", Reg(7), Gray, A4W - mx, A4H - MmToPt(11));
        }

        SaveAndFinish(doc, "NDA");
    }
}
