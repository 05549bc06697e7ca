/*
 * Builds three template PDFs with PdfSharpCore: a one-page business letter, a two-page report with
 * a cover, and a one-page resume with a sidebar. Each method creates a document, sets its title,
 * adds A4 pages through A4Page and paints each page with XGraphics. Positions are set in
 * millimetres and converted by MmToPt, and a running vertical cursor moves down as each block is
 * placed. Shapes drawn later paint over earlier ones, so a background is always drawn before what
 * sits on it. Each finished document goes to SaveAndFinish with a short label.
 */
using System;
using System.Windows;
using PdfSharpCore.Drawing;
using PdfSharp = PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog : Window
{
    void CreateLetter()
    {
        var doc = new PdfSharp.PdfDocument();
        doc.Info.Title = "Business Letter";
        var page = A4Page(doc);
        using var g = XGraphics.FromPdfPage(page);

        // These brushes and colours are built once and reused for every shape in the letter that
        // shares them.
        var navy      = new XSolidBrush(XColor.FromArgb(255,15,23,42));
        var navyMid   = new XSolidBrush(XColor.FromArgb(255,30,41,59));
        var amber     = XColor.FromArgb(255,59,130,246);
        var lightBg   = new XSolidBrush(XColor.FromArgb(255,248,250,252));
        var grayBrush = new XSolidBrush(XColor.FromArgb(255,148,163,184));

        // The page is painted white first, so every later shape is drawn over a known background.
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

        double navyH = MmToPt(38);
        g.DrawRectangle(navy,    0, 0,          A4W, navyH);
        // The lower 30% of the 38 mm band is painted over in the second colour, which gives a
        // two-tone header: the strip starts at 0.7 × navyH, about 26.6 mm down.
        g.DrawRectangle(navyMid, 0, navyH*0.7,  A4W, navyH*0.3);

        // An alpha of 15 out of 255 keeps these circles faint; the first starts 15 mm above the
        // page, so only its lower part shows.
        var ghostBlue = new XSolidBrush(XColor.FromArgb(15,59,130,246));
        g.DrawEllipse(ghostBlue, A4W*0.65, -MmToPt(15), MmToPt(50), MmToPt(50));
        g.DrawEllipse(ghostBlue, A4W*0.78,  MmToPt(5),  MmToPt(30), MmToPt(30));

        // This 3 pt strip sits right at navyH, on the lower edge of the header band.
        g.DrawRectangle(new XSolidBrush(amber), 0, navyH, A4W, 3);

        double lm = MmToPt(25);
        double rm = A4W - MmToPt(20);
        // cw is the width of the text column. It sets the wrap width for the body paragraphs and
        // the width of the recipient box, which is half of it.
        double cw = rm - lm;

        Text(g,  "YOUR COMPANY",                    Bold(22), XBrushes.White,                                   lm, MmToPt(8));
        Text(g,  "123 Business Avenue, City, State 00000", Reg(8), new XSolidBrush(XColor.FromArgb(255,160,180,210)), lm, MmToPt(19));

        double iy = MmToPt(27);
        var infoBox = new XSolidBrush(XColor.FromArgb(30,255,255,255));
        // The three boxes start at 0, 42 and 88 mm from lm and are 38, 42 and 38 mm wide, leaving
        // a 4 mm gap between each pair. Each text starts 2 mm inside its box.
        g.DrawRectangle(infoBox, lm,               iy, MmToPt(38), MmToPt(6));
        Text(g, "+1 (555) 000-0000",  Reg(7), XBrushes.White, lm+MmToPt(2), iy+MmToPt(1));
        g.DrawRectangle(infoBox, lm+MmToPt(42),    iy, MmToPt(42), MmToPt(6));
        Text(g, "info@company.com",   Reg(7), new XSolidBrush(XColor.FromArgb(255,147,197,253)), lm+MmToPt(44), iy+MmToPt(1));
        g.DrawRectangle(infoBox, lm+MmToPt(88),    iy, MmToPt(38), MmToPt(6));
        Text(g, "www.company.com",    Reg(7), new XSolidBrush(XColor.FromArgb(255,147,197,253)), lm+MmToPt(90), iy+MmToPt(1));

        // The body cursor starts 12 mm below the header. Every later block sets its place by
        // moving y on from here.
        double y = navyH + MmToPt(12);
        g.DrawEllipse(new XSolidBrush(amber), rm-MmToPt(1), y+2, 4, 4);
        // The date uses the current culture's month name. It ends 3 mm left of rm, leaving room
        // for the small dot drawn at rm minus 1 mm.
        TextRight(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(10), Gray, rm-MmToPt(3), y);
        y += MmToPt(10);

        // The recipient box is 22 mm tall, and a 1 mm accent bar is drawn over its left edge. Its
        // lines step down by 5, 4.5 and 4 mm from a point 3 mm below its top.
        g.DrawRectangle(lightBg, lm, y, cw*0.5, MmToPt(22));
        g.DrawRectangle(new XSolidBrush(amber), lm, y, MmToPt(1), MmToPt(22));
        double ty = y+MmToPt(3);
        Text(g, "TO",                     Bold(7),  new XSolidBrush(amber), lm+MmToPt(4), ty);
        ty += MmToPt(5);
        Text(g, "Recipient Name",         Bold(10), Black,                  lm+MmToPt(4), ty);
        ty += MmToPt(4.5);
        Text(g, "Company Name",           Reg(8),   Gray,                   lm+MmToPt(4), ty);
        ty += MmToPt(4);
        Text(g, "123 Their Street, City, State ZIP", Reg(8), Gray, lm+MmToPt(4), ty);

        // Moving 28 mm clears the 22 mm box and leaves a 6 mm gap before the greeting.
        y += MmToPt(28);
        Text(g, "Dear [Recipient Name],", Reg(10), Black, lm, y); y += MmToPt(10);

        string body = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. " +
                      "Sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. " +
                      "Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.";
        // DrawWrapped writes the y below the last wrapped line back into y, so the next paragraph
        // starts where this one ended, however many lines it took.
        DrawWrapped(g, body, Reg(10), Black, lm, y, cw, out y);
        y += MmToPt(6);
        DrawWrapped(g, "Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.", Reg(10), Black, lm, y, cw, out y);

        y += MmToPt(14);
        Text(g, "Sincerely,", Reg(10), Black, lm, y); y += MmToPt(16);

        g.DrawLine(new XPen(amber, 1.5), lm, y, lm+MmToPt(55), y);
        y += MmToPt(4);
        Text(g, "Your Name",          Bold(11), navy, lm, y); y += MmToPt(5);
        Text(g, "Your Title, Department", Reg(9), Gray, lm, y); y += MmToPt(5);
        Text(g, "your.name@company.com", Reg(8), new XSolidBrush(amber), lm, y);
        // The phone number is right-aligned to the text margin, clear of the e-mail on its left.
        TextRight(g, "+1 (555) 000-0000", Reg(8), Gray, rm, y);

        // The footer band is 14 mm tall and is placed from the bottom edge, so it does not depend
        // on where the body text ended.
        double fh = MmToPt(14), fy = A4H - fh;
        g.DrawRectangle(navy, 0, fy, A4W, fh);
        g.DrawRectangle(new XSolidBrush(amber), 0, fy, A4W, 2);
        // The full-width rectangle with TopCenter centres the footer line across the page. The
        // page label is right-aligned to rm at the same height.
        g.DrawString("YOUR COMPANY  •  Confidential", Reg(7), grayBrush, new XRect(0, fy+MmToPt(3), A4W, 12), XStringFormats.TopCenter);
        TextRight(g, "Page 1 of 1", Reg(7), grayBrush, rm, fy+MmToPt(3));

        SaveAndFinish(doc, "Letter");
    }

    void CreateReport()
    {
        var doc = new PdfSharp.PdfDocument();
        doc.Info.Title = "Report";

        // These brushes and pens are shared by the cover and the content page.
        var dark  = new XSolidBrush(XColor.FromArgb(255,26,26,46));
        var gold  = XColor.FromArgb(255,212,175,55);
        var goldB = new XSolidBrush(gold);
        var goldP = new XPen(gold, 1.5);
        var gray  = new XSolidBrush(XColor.FromArgb(255,200,200,200));
        var subG  = new XSolidBrush(XColor.FromArgb(255,160,160,160));

        // Cover page
        var cover = A4Page(doc);
        // Scoping the cover's graphics object to this block ends drawing on the cover before page
        // 2's graphics object is opened.
        using (var g = XGraphics.FromPdfPage(cover))
        {
            g.DrawRectangle(dark, 0, 0, A4W, A4H);

            // Horizontal rule lines
            var rule = new XPen(XColor.FromArgb(40, 212, 175, 55), 0.5);
            // There are twelve faint rules, 22 mm apart, starting 20 mm from the top, so the last
            // one sits at 20 + 11 × 22 = 262 mm.
            for (int i = 0; i < 12; i++) {
                double y = MmToPt(20) + i * MmToPt(22);
                g.DrawLine(rule, MmToPt(15), y, A4W - MmToPt(15), y);
            }

            // Gold top and bottom bars
            g.DrawRectangle(goldB, 0, 0,         A4W, 3);
            g.DrawRectangle(goldB, 0, A4H - 3.0, A4W, 3);

            // The title block is anchored at 28% of the page height. Each word is centred in a
            // full-width rectangle 50 pt tall.
            double cy = A4H * 0.28;
            g.DrawString("ANNUAL", Bold(42), XBrushes.White, new XRect(0, cy, A4W, 50), XStringFormats.TopCenter);
            cy += MmToPt(18);
            g.DrawString("REPORT", Bold(42), goldB, new XRect(0, cy, A4W, 50), XStringFormats.TopCenter);
            cy += MmToPt(20);

            double gm = MmToPt(60);
            // gm is half the rule's length, so this rule is 120 mm long and centred. The thinner
            // rule 4 pt below is inset 5 mm at each end, making it 110 mm long.
            g.DrawLine(goldP, A4W/2-gm, cy, A4W/2+gm, cy);
            g.DrawLine(new XPen(gold, 0.5), A4W/2-gm+MmToPt(5), cy+4, A4W/2+gm-MmToPt(5), cy+4);
            cy += MmToPt(10);

            g.DrawString("Subtitle or Brief Description Here", Reg(14), gray, new XRect(0, cy, A4W, 24), XStringFormats.TopCenter);
            cy += MmToPt(12);
            g.DrawString(DateTime.Today.ToString("MMMM yyyy"), Reg(11), subG, new XRect(0, cy, A4W, 18), XStringFormats.TopCenter);

            // The cursor is reset to 72% of the page height, so the credit block stays in a fixed
            // place whatever the title block above it does.
            cy = A4H * 0.72;
            g.DrawString("Prepared by", Italic(10), subG, new XRect(0, cy, A4W, 18), XStringFormats.TopCenter);
            cy += MmToPt(6);
            g.DrawString("Eagle PDF Editor", Bold(12), XBrushes.White, new XRect(0, cy, A4W, 18), XStringFormats.TopCenter);
        }

        // Page 2
        var p2   = A4Page(doc);
        // This graphics object is declared with using var, so it stays open until the method
        // returns.
        using var g2 = XGraphics.FromPdfPage(p2);
        // The content page has a 22 mm margin on both sides, so cw2 is the page width minus 44 mm.
        double lm2 =MmToPt(22), cw2 = A4W-lm2*2;
        g2.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        g2.DrawRectangle(goldB, 0, 0, A4W, 3);

        // Each tuple holds a badge number, a heading and a body text. Sections are drawn in array
        // order down the page.
        var sections = new[]{
            ("01","Executive Summary","Provide a concise overview of the report findings, key recommendations, and conclusions. This section should be readable on its own and give executives a quick understanding of the document."),
            ("02","Background","Describe the context, scope, objectives and methodology used in this report. Include relevant background information that helps the reader understand the analysis that follows."),
            ("03","Findings","Present the main findings of your research or analysis. Use subheadings, bullet points, or tables as appropriate to organise information clearly."),
            ("04","Recommendations","Provide actionable recommendations based on the findings. Each recommendation should be specific, measurable, and tied directly to the evidence presented above."),
        };
        double sy = MmToPt(14);
        foreach (var (num, sh, sb) in sections)
        {
            // The number is centred inside an 8 mm gold square. The heading is set 11 mm from the
            // margin, to the right of the square.
            g2.DrawRectangle(goldB, lm2, sy, MmToPt(8), MmToPt(8));
            g2.DrawString(num, Bold(10), XBrushes.White, new XRect(lm2,sy,MmToPt(8),MmToPt(8)), XStringFormats.Center);
            Text(g2, sh.ToUpper(), Bold(12), dark, lm2+MmToPt(11), sy+MmToPt(1));
            // The 4 mm step and the +4 mm offset put the underline 8 mm below the section top. The
            // further 8 mm step starts the body 12 mm below the top.
            sy += MmToPt(4);
            g2.DrawLine(new XPen(gold, 0.75), lm2+MmToPt(11), sy+MmToPt(4), lm2+MmToPt(60), sy+MmToPt(4));
            sy += MmToPt(8);
            // The body is indented 4 mm and its width is cut by the same 4 mm, so its right edge
            // stays on the margin. The out argument moves sy below the wrapped text.
            DrawWrapped(g2, sb, Reg(10), Black, lm2+MmToPt(4), sy, cw2-MmToPt(4), out sy);
            sy += MmToPt(10);
        }

        g2.DrawLine(new XPen(gold, 1), lm2, A4H-MmToPt(16), lm2+cw2, A4H-MmToPt(16));
        Text(g2, "Eagle PDF Editor", Reg(7), Gray, lm2, A4H-MmToPt(12));
        // The page badge is 10 mm wide and starts 10 mm left of the right margin, so its right
        // edge lines up with the end of the footer rule.
        double bx = A4W - lm2 - MmToPt(10);
        g2.DrawRectangle(goldB, bx, A4H-MmToPt(15), MmToPt(10), MmToPt(6));
        g2.DrawString("Page 2", Bold(7), XBrushes.White, new XRect(bx,A4H-MmToPt(15),MmToPt(10),MmToPt(6)), XStringFormats.Center);

        SaveAndFinish(doc, "Report");
    }

    void CreateResume()
    {
        var doc = new PdfSharp.PdfDocument();
        doc.Info.Title = "Resume";
        var page = A4Page(doc);
        using var g = XGraphics.FromPdfPage(page);

        var sideBg   = new XSolidBrush(XColor.FromArgb(255,45,52,54));
        var blue     = XColor.FromArgb(255,9,132,227);
        var blueB    = new XSolidBrush(blue);
        var lightGr  = new XSolidBrush(XColor.FromArgb(255,100,180,255));
        var darkText = new XSolidBrush(XColor.FromArgb(255,70,78,82));
        var barFill  = new XSolidBrush(XColor.FromArgb(255,9,132,227));

        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

        // The sidebar is 65 mm wide and fills the full page height. The main column is laid out to
        // its right.
        double sw = MmToPt(65);
        g.DrawRectangle(sideBg, 0, 0, sw, A4H);

        // sxm is the sidebar's inner left margin. sxr sets the skill-bar width, and iy is the
        // sidebar's vertical cursor.
        double sxm = MmToPt(8), sxr = sw-MmToPt(14), iy = MmToPt(14);
        // The photo circle has a 15 mm radius and is centred across the sidebar. Its centre is one
        // radius below iy, so its top touches 14 mm.
        double cr = MmToPt(15), cx = sw/2, cy2 = iy+cr;
        g.DrawEllipse(new XSolidBrush(XColor.FromArgb(255,60,68,72)), cx-cr, cy2-cr, cr*2, cr*2);
        // The outline uses the same bounds as the fill, so the 2 pt ring sits on the circle's
        // edge.
        g.DrawEllipse(new XPen(blue, 2), cx-cr, cy2-cr, cr*2, cr*2);
        g.DrawString("PHOTO", Reg(8), XBrushes.White, new XRect(cx-cr, cy2-5, cr*2, 14), XStringFormats.Center);

        // The cursor restarts 6 mm below the bottom of the circle, that is, at its centre plus one
        // radius.
        iy = cy2 + cr + MmToPt(6);
        g.DrawString("FULL NAME",           Bold(18), XBrushes.White, new XRect(0,iy,sw,24), XStringFormats.TopCenter); iy += MmToPt(10);
        g.DrawString("SOFTWARE ENGINEER",   Bold(8),  lightGr,        new XRect(0,iy,sw,14), XStringFormats.TopCenter); iy += MmToPt(7);
        g.DrawLine(new XPen(XColor.FromArgb(255,255,255,255),0.5), sxm, iy, sw-MmToPt(6), iy); iy += MmToPt(8);

        Text(g, "CONTACT", Bold(9), lightGr, sxm, iy); iy += MmToPt(6);
        foreach (var c in new[]{ "email@example.com","+1 (555) 000-0000","City, State" })
        { Text(g, c, Reg(8), XBrushes.White, sxm+MmToPt(1), iy); iy += MmToPt(5); }
        Text(g, "linkedin.com/in/yourname", Reg(7), lightGr, sxm+MmToPt(1), iy); iy += MmToPt(5);

        iy += MmToPt(5);
        Text(g, "SKILLS", Bold(9), lightGr, sxm, iy); iy += MmToPt(7);
        // Each skill pairs a label with a fill fraction from 0 to 1.
        var skills = new[]{("JavaScript / TypeScript",.9),("React & Node.js",.85),("Python",.8),("SQL & NoSQL",.75),("Cloud Services (AWS)",.7),("Git & CI/CD",.85)};
        // barW works out to 65 − 14 − 2 = 49 mm, so a 0.9 skill fills 44.1 mm of the bar.
        double barW = sxr-MmToPt(2), barH = MmToPt(2.2);
        foreach (var (name, pct) in skills)
        {
            Text(g, name, Reg(7), XBrushes.White, sxm, iy); iy += MmToPt(4);
            // The full-width track is drawn first, and the fill is painted over it from the same
            // left edge.
            g.DrawRectangle(darkText, sxm, iy, barW,         barH);
            g.DrawRectangle(barFill,  sxm, iy, barW*pct, barH);
            iy += MmToPt(5);
        }

        iy += MmToPt(4);
        Text(g, "EDUCATION", Bold(9), lightGr, sxm, iy); iy += MmToPt(6);
        Text(g, "University Name",       Bold(8), XBrushes.White, sxm, iy); iy += MmToPt(4);
        Text(g, "B.Sc. Computer Science",Reg(8),  XBrushes.White, sxm, iy); iy += MmToPt(4);
        Text(g, "2015 – 2019",           Reg(7),  lightGr,        sxm, iy);

        // The main column starts 10 mm right of the sidebar and ends 15 mm from the page edge.
        // maxW is the width used for wrapping.
        double mxl = sw+MmToPt(10), mxr = A4W-MmToPt(15), maxW = mxr-mxl;
        double sy2 = MmToPt(18);

        // A 1.5 mm accent bar sits 1 mm below the heading's top, and the heading text is indented
        // 4 mm to clear it.
        g.DrawRectangle(blueB, mxl, sy2+MmToPt(1), MmToPt(1.5), MmToPt(5));
        Text(g, "PROFESSIONAL SUMMARY", Bold(11), new XSolidBrush(XColor.FromArgb(255,45,52,54)), mxl+MmToPt(4), sy2);
        // The 40 mm underline sits 5 mm below the heading. The body starts a further 5 mm down.
        sy2 += MmToPt(5); g.DrawLine(new XPen(blue,1.5), mxl, sy2, mxl+MmToPt(40), sy2); sy2 += MmToPt(5);
        // DrawWrapped returns the y below the summary through sy2, which puts the Experience
        // heading below the wrapped text.
        DrawWrapped(g, "Motivated professional with X+ years of experience in software development. Skilled in building scalable web applications and microservices. Proven track record of delivering high-quality solutions on time.", Reg(9), Black, mxl, sy2, maxW, out sy2);
        sy2 += MmToPt(10);

        g.DrawRectangle(blueB, mxl, sy2+MmToPt(1), MmToPt(1.5), MmToPt(5));
        Text(g, "EXPERIENCE", Bold(11), new XSolidBrush(XColor.FromArgb(255,45,52,54)), mxl+MmToPt(4), sy2);
        sy2 += MmToPt(5); g.DrawLine(new XPen(blue,1.5), mxl, sy2, mxl+MmToPt(40), sy2); sy2 += MmToPt(6);

        Text(g,         "Senior Developer", Bold(10), Black, mxl, sy2);
        // The job title is on the left and its dates are right-aligned to mxr on the same line.
        TextRight(g,    "Jan 2022 – Present", Reg(8), Gray, mxr, sy2); sy2 += MmToPt(4);
        Text(g,         "Company Name", Reg(9), Gray, mxl, sy2); sy2 += MmToPt(5);
        Text(g,         "•  Achieved 30% increase in performance through optimization.", Reg(9), Black, mxl+MmToPt(3), sy2); sy2 += MmToPt(5);
        Text(g,         "•  Led a team of 8 engineers to deliver the platform redesign.", Reg(9), Black, mxl+MmToPt(3), sy2); sy2 += MmToPt(5);
        Text(g,         "•  Implemented CI/CD pipelines reducing deployment time by 60%.", Reg(9), Black, mxl+MmToPt(3), sy2); sy2 += MmToPt(8);

        Text(g,         "Junior Developer", Bold(10), Black, mxl, sy2);
        TextRight(g,    "Jun 2019 – Dec 2021", Reg(8), Gray, mxr, sy2); sy2 += MmToPt(4);
        Text(g,         "Previous Company", Reg(9), Gray, mxl, sy2); sy2 += MmToPt(5);
        Text(g,         "•  Contributed to microservices architecture migration.", Reg(9), Black, mxl+MmToPt(3), sy2); sy2 += MmToPt(5);
        Text(g,         "•  Collaborated with cross-functional teams on product features.", Reg(9), Black, mxl+MmToPt(3), sy2);

        // The page label is right-aligned to the main column's edge, 12 mm up from the bottom of
        // the page.
        TextRight(g, "Page 1", Reg(8), Gray, mxr, A4H-MmToPt(12));

        SaveAndFinish(doc, "Resume");
    }
}
