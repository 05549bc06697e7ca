/*
 * Builds two ready-made A4 PDF templates: a one-page meeting notes form and a two-page service
 * agreement. Each builder creates a PdfDocument, adds pages through A4Page, and draws everything
 * with XGraphics at absolute coordinates. It then passes the document and a base name to
 * SaveAndFinish. Most blocks are laid out top to bottom through a running y value built from
 * MmToPt amounts, and each block advances it by its own height plus a gap, so resizing one block
 * shifts everything below it. Helpers such as Text, TextRight, DrawWrapped, the font helpers and
 * the Black and Gray brushes come from the rest of the partial class.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using XColor      = PdfSharpCore.Drawing.XColor;
using XPdfPage    = PdfSharpCore.Pdf.PdfPage;
using XBrushes    = PdfSharpCore.Drawing.XBrushes;
using XSolidBrush = PdfSharpCore.Drawing.XSolidBrush;
using XPen        = PdfSharpCore.Drawing.XPen;
using XRect       = PdfSharpCore.Drawing.XRect;
using XStringFormats = PdfSharpCore.Drawing.XStringFormats;

namespace PdfEditor.Dialogs
{
    public partial class NewPdfDialog : Window
    {
        // ════════════════════════════════════════════════════════════════
        //  MEETING NOTES
        // ════════════════════════════════════════════════════════════════
        private void CreateMeetingNotes()
        {
            var doc = new PdfDocument();
            doc.Info.Title = "Meeting Notes";
            var page = A4Page(doc);
            using var g = XGraphics.FromPdfPage(page);

            // The margin m is 20 mm on each side, so rw is the usable width between the margins;
            // the rows, rules and footer rule all run from m to m + rw.
            double m = MmToPt(20), rw = A4W - m * 2;
            // The accent is also kept as a raw XColor because pens take an XColor rather than a
            // brush; the footer rule reuses it.
            var XSolid = XColor.FromArgb(255, 108, 92, 231);
            var purple = new XSolidBrush(XSolid);
            var darkPurp = new XSolidBrush(XColor.FromArgb(255, 76, 62, 180));
            var lightPurp = new XSolidBrush(XColor.FromArgb(255, 245, 243, 255));
            var grayBg   = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));

            // Opaque status colours for the action-item dots, one for each table row below.
            var green   = new XSolidBrush(XColor.FromArgb(255, 34, 197, 94));
            var amber   = new XSolidBrush(XColor.FromArgb(255, 234, 179, 8));
            var red     = new XSolidBrush(XColor.FromArgb(255, 239, 68, 68));

            // page bg white
            g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
            // header bar
            g.DrawRectangle(purple, 0, 0, A4W, MmToPt(28));
            // The title and subtitle are centred across the full page width inside the 28 mm
            // header bar, and the subtitle starts 16 mm from the top.
            g.DrawString("MEETING NOTES", Bold(24), XBrushes.White,
                new XRect(0, MmToPt(4), A4W, 30), XStringFormats.TopCenter);
            g.DrawString("Record, Track, and Follow Up", Italic(9),
                new XSolidBrush(XColor.FromArgb(255, 200, 195, 255)),
                new XRect(0, MmToPt(16), A4W, 16), XStringFormats.TopCenter);

            // Content starts at 34 mm, which leaves 6 mm between the bottom of the header bar and
            // the info boxes.
            double y = MmToPt(34);

            // Info boxes
            double bh = MmToPt(26); double bw = (rw - MmToPt(4)) / 2;
            // Left box
            g.DrawRectangle(grayBg, m, y, bw, bh);
            // The two boxes of width bw share rw with a 4 mm gap, so the right box ends exactly at
            // m + rw; a 1 mm accent strip marks each box's left edge.
            g.DrawRectangle(purple, m, y, MmToPt(1), bh);
            // Labels sit 4 mm below the box top and the second row 8 mm lower, both within the 26
            // mm box height.
            double ty = y + MmToPt(4);
            Text(g, "Meeting Title:", Bold(8), purple, m + MmToPt(4), ty);
            // Underscore runs give a line to write on; the value column starts 28 mm in so it
            // clears the longer left-hand labels.
            Text(g, "___________________________", Reg(9), Black, m + MmToPt(28), ty);
            ty += MmToPt(8);
            Text(g, "Location:", Bold(8), purple, m + MmToPt(4), ty);
            Text(g, "___________________________", Reg(9), Black, m + MmToPt(28), ty);
            // Right box
            double x2 = m + bw + MmToPt(4);
            g.DrawRectangle(grayBg, x2, y, bw, bh);
            g.DrawRectangle(purple, x2, y, MmToPt(1), bh);
            double ty2 = y + MmToPt(4);
            Text(g, "Date:", Bold(8), purple, x2 + MmToPt(4), ty2);
            // Only the date is filled in: today's date as month name, day and four-digit year
            // under the current culture, with its column at 18 mm because the label is short.
            Text(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(9), Black, x2 + MmToPt(18), ty2);
            ty2 += MmToPt(8);
            Text(g, "Facilitator:", Bold(8), purple, x2 + MmToPt(4), ty2);
            Text(g, "___________________________", Reg(9), Black, x2 + MmToPt(24), ty2);

            // Moves past the 26 mm boxes plus a 6 mm gap.
            y += MmToPt(32);

            // Attendees
            DrawSection("ATTENDEES", ref m, ref rw, ref y, g, purple);
            for (int i = 1; i <= 4; i++)
            {
                Text(g, $"{i}. _______________________", Reg(9), Black,
                    m + MmToPt(3), y); y += MmToPt(6);
            }
            y += MmToPt(4);

            // Agenda
            DrawSection("AGENDA", ref m, ref rw, ref y, g, purple);
            // Same 6 mm row pattern as the attendees, with three longer blank lines for agenda
            // items.
            for (int i = 1; i <= 3; i++)
            {
                Text(g, $"{i}. _______________________________________________", Reg(9), Black,
                    m + MmToPt(3), y); y += MmToPt(6);
            }
            y += MmToPt(4);

            // Discussion
            DrawSection("DISCUSSION", ref m, ref rw, ref y, g, purple);
            for (int i = 0; i < 4; i++)
            {
                // Each light gray rule is drawn 5 mm below the row's y while y steps 6 mm, so four
                // rows give about 24 mm of ruled space.
                g.DrawLine(new XPen(XColor.FromArgb(255, 220, 220, 220), 0.5),
                    m, y + MmToPt(5), m + rw, y + MmToPt(5));
                y += MmToPt(6);
            }
            y += MmToPt(4);

            // Action items header
            DrawSection("ACTION ITEMS", ref m, ref rw, ref y, g, purple);
            // Column x positions are offsets from m of 0, 10, 65, 95 and 120 mm for status, item,
            // owner, priority and due date.
            double[] ac = { m, m + MmToPt(10), m + MmToPt(65), m + MmToPt(95),
                            m + MmToPt(120), m + MmToPt(145) };
            // The dark header band starts 1 mm above the text row and is 7 mm tall; y then moves 8
            // mm, leaving a 1 mm gap before the first data row.
            g.DrawRectangle(darkPurp, m, y - MmToPt(1), rw, MmToPt(7));
            Text(g, "Status",     Bold(7), XBrushes.White, ac[0]+3, y);
            Text(g, "Action Item",Bold(7), XBrushes.White, ac[1],   y);
            Text(g, "Owner",      Bold(7), XBrushes.White, ac[2],   y);
            Text(g, "Priority",   Bold(7), XBrushes.White, ac[3],   y);
            Text(g, "Due Date",   Bold(7), XBrushes.White, ac[4],   y);
            y += MmToPt(8);

            // Each tuple is status brush, task, owner, priority label and due date; the colour and
            // priority pairing is fixed as green/High, amber/Medium and red/Low.
            var rows = new[]{
                (green,"________________________","___________","High",  "___________"),
                (amber,"________________________","___________","Medium","___________"),
                (red,  "________________________","___________","Low",   "___________"),
            };
            int ri = 0;
            foreach (var (cBrush,task,owner,prio,due) in rows)
            {
                // Rows with even index (0 and 2) get the light purple band and row 1 stays white;
                // the band uses the same 1 mm offset and 7 mm height as the header.
                if (ri % 2 == 0)
                    g.DrawRectangle(lightPurp, m, y - MmToPt(1), rw, MmToPt(7));
                // The status dot is a 5-point filled circle, 5 points in from the table edge and 1
                // point below the row's y.
                g.DrawEllipse(cBrush, ac[0]+5, y+1, 5, 5);
                Text(g, task,  Reg(8), Black, ac[1], y);
                Text(g, owner, Reg(8), Black, ac[2], y);
                Text(g, prio,  Bold(7), purple, ac[3], y);
                Text(g, due,   Reg(8), Black, ac[4], y);
                // Rows step 7 mm, equal to the stripe height, so bands on alternate rows line up
                // with their rows.
                y += MmToPt(7); ri++;
            }

            // Footer
            g.DrawLine(new XPen(XSolid, 1), m, A4H - MmToPt(16), m + rw, A4H - MmToPt(16));
            // The footer is placed from the page bottom rather than from y (rule 16 mm up, texts
            // 12 mm up), so adding content above does not move it.
            Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H - MmToPt(12));
            g.DrawString("Confidential", Italic(8), Gray,
                new XRect(0, A4H - MmToPt(12), A4W, MmToPt(8)), XStringFormats.TopCenter);
            // The page counter text is fixed to match the single page this builder adds; TextRight
            // is given the right margin x, A4W - m.
            TextRight(g, "Page 1 of 1", Reg(7), Gray, A4W - m, A4H - MmToPt(12));
            SaveAndFinish(doc, "MeetingNotes");
        }

        // Section heading of the meeting notes: the title in the accent colour, a rule across the
        // usable width under it, and y moved below both for the section's rows.
        private static void DrawSection(string title, ref double m, ref double rw, ref double y,
            XGraphics g, XSolidBrush brush)
        {
            Text(g, title, Bold(10), brush, m, y);
            // The heading uses 9 mm in total: 6 mm down to the rule, then 3 mm more before the
            // first row.
            y += MmToPt(6);
            // The rule's pen takes the brush's colour, so the heading text and its rule always
            // match.
            g.DrawLine(new XPen(brush.Color, 1), m, y, m + rw, y);
            y += MmToPt(3);
        }

        // ════════════════════════════════════════════════════════════════
        //  CONTRACT AGREEMENT
        // ════════════════════════════════════════════════════════════════
        private void CreateContract()
        {
            var doc = new PdfDocument();
            doc.Info.Title = "Contract Agreement";
            var page = A4Page(doc);
            // Palette shared by both pages: a near-black cover fill, slate for client elements,
            // and a gold tone kept as XColor so it can feed both brushes and pens.
            var dBrush   = new XSolidBrush(XColor.FromArgb(255, 24, 24, 27));
            var slBrush  = new XSolidBrush(XColor.FromArgb(255, 51, 65, 85));
            var XAmber = XColor.FromArgb(255, 180, 130, 70);
            var amber    = new XSolidBrush(XAmber);
            var ambLine  = new XPen(XAmber, 1.5);
            var cream    = new XSolidBrush(XColor.FromArgb(255, 253, 251, 247));
            // An alpha of 30 makes the cover's horizontal lines very faint over the dark fill.
            var creamLn  = new XPen(XColor.FromArgb(30, 180, 130, 70), 0.5);
            var gray     = new XSolidBrush(XColor.FromArgb(255, 200, 195, 185));

            // ── COVER PAGE ──
            using (var g = XGraphics.FromPdfPage(page))
            {
                g.DrawRectangle(dBrush, 0, 0, A4W, A4H);
                // faint gold lines
                for (int i = 0; i < 16; i++)
                {
                    // Sixteen lines start 15 mm from the top and repeat every 18 mm, so the last
                    // one lands at 15 + 15 × 18 = 285 mm; each stops 12 mm short of both sides.
                    double yy = MmToPt(15) + i * MmToPt(18);
                    g.DrawLine(creamLn, MmToPt(12), yy, A4W - MmToPt(12), yy);
                }
                // amber bars
                g.DrawRectangle(amber, 0, 0, A4W, 3);
                // Thin 3-point gold bars run along the top and bottom edges, followed by a 2-point
                // vertical bar 18 mm from the left that runs 45% of the page height downward from
                // 30 mm.
                g.DrawRectangle(amber, 0, A4H - 3, A4W, 3);
                g.DrawRectangle(amber, MmToPt(18), MmToPt(30), 2, A4H * 0.45);

                // The title block begins a quarter of the way down, and each following line
                // advances ty2 by a fixed 18, 22, 12 or 10 mm, so all of its spacing is set here.
                double ty2 = A4H * 0.25;
                g.DrawString("SERVICE", Bold(44), XBrushes.White,
                    new XRect(MmToPt(22), ty2, A4W - MmToPt(22), 52), XStringFormats.TopLeft);
                ty2 += MmToPt(18);
                g.DrawString("AGREEMENT", Bold(44), amber,
                    new XRect(MmToPt(22), ty2, A4W - MmToPt(22), 52), XStringFormats.TopLeft);
                ty2 += MmToPt(22);
                // A double rule sits under the title: a heavier 80 mm line, then a thinner one 4
                // points lower that is indented 5 mm and ends 5 mm earlier.
                g.DrawLine(ambLine, MmToPt(22), ty2, MmToPt(22) + MmToPt(80), ty2);
                g.DrawLine(new XPen(XAmber, 0.5), MmToPt(27), ty2 + 4,
                           MmToPt(22) + MmToPt(75), ty2 + 4);
                ty2 += MmToPt(12);
                g.DrawString("Between the undersigned parties", Italic(12),
                    gray, MmToPt(22), ty2, XStringFormats.TopLeft);
                ty2 += MmToPt(10);
                g.DrawString(DateTime.Today.ToString("MMMM d, yyyy"), Reg(11),
                    gray, MmToPt(22), ty2, XStringFormats.TopLeft);

                // The author block sits at 72% of the page height, independent of where the title
                // block ends.
                double cty = A4H * 0.72;
                g.DrawString("Prepared by", Italic(10),
                    new XSolidBrush(XColor.FromArgb(255, 140, 140, 140)),
                    MmToPt(22), cty, XStringFormats.TopLeft);
                cty += MmToPt(6);
                g.DrawString("[Your Company Name]", Bold(13), XBrushes.White,
                    MmToPt(22), cty, XStringFormats.TopLeft);

                // The CONTRACT tag is 30 mm wide with its right edge 18 mm from the page edge,
                // mirroring the 18 mm offset of the vertical bar on the left.
                double bx = A4W - MmToPt(18) - MmToPt(30);
                g.DrawRectangle(amber, bx, A4H * 0.75, MmToPt(30), MmToPt(8));
                g.DrawString("CONTRACT", Bold(8), dBrush,
                    new XRect(bx, A4H * 0.75, MmToPt(30), MmToPt(8)), XStringFormats.Center);
            }

            // ── AGREEMENT PAGE ──
            var page2 = A4Page(doc);
            // The second page gets its own graphics object, created after the cover's using block
            // has disposed the first one.
            using (var g = XGraphics.FromPdfPage(page2))
            {
                // Soft right border for page 2 only
                g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
                g.DrawRectangle(amber, 0, 0, A4W, 3);
                // A 5 mm tinted strip and a 1 mm gold line run down the right edge; both start 3
                // points down so the top gold bar stays visible.
                double bdr = MmToPt(5);
                g.DrawRectangle(
                    new XSolidBrush(XColor.FromArgb(255, 250, 247, 242)),
                    A4W - bdr, 3, bdr, A4H);
                g.DrawRectangle(amber, A4W - MmToPt(1), 3, MmToPt(1), A4H);

                double m = MmToPt(22);
                // The right text limit tx stays 8 mm clear of the tinted strip, and rw is derived
                // from tx because the 22 mm left margin and the right side differ.
                double tx = A4W - bdr - MmToPt(8);
                double rw = tx - m;
                double y2 = MmToPt(12);

                Text(g, "SERVICE AGREEMENT", Bold(14), dBrush, m, y2);
                TextRight(g, DateTime.Today.ToString("MMMM d, yyyy"), Reg(8),
                    Gray, tx, y2 + MmToPt(2));
                y2 += MmToPt(6);
                // The heading rule is split into a 30 mm gold accent, a 2 mm gap, and a light line
                // running on to tx.
                g.DrawLine(ambLine, m, y2, m + MmToPt(30), y2);
                g.DrawLine(new XPen(XColor.FromArgb(255,230,225,215), 0.5),
                    m + MmToPt(32), y2, tx, y2);
                y2 += MmToPt(8);

                // The party boxes split rw with a 4 mm gap, as the meeting notes info boxes do;
                // each box is 22 mm tall, with text rows at 3, 9 and 14 mm.
                double half = (rw - MmToPt(4)) / 2;
                double bh2  = MmToPt(22);

                // Parties
                g.DrawRectangle(cream, m, y2, half, bh2);
                g.DrawRectangle(amber,  m, y2, MmToPt(1), bh2);
                Text(g, "SERVICE PROVIDER", Bold(7), amber, m+MmToPt(4), y2+MmToPt(3));
                Text(g, "Name: ________________________", Reg(8), Black, m+MmToPt(4), y2+MmToPt(9));
                Text(g, "Address: _____________________", Reg(8), Gray,  m+MmToPt(4), y2+MmToPt(14));

                double x2 = m + half + MmToPt(4);
                g.DrawRectangle(cream, x2, y2, half, bh2);
                // The client box uses slate for its strip and label to set it apart from the gold
                // service provider box.
                g.DrawRectangle(slBrush, x2, y2, MmToPt(1), bh2);
                Text(g, "CLIENT", Bold(7), slBrush, x2+MmToPt(4), y2+MmToPt(3));
                Text(g, "Name: ________________________", Reg(8), Black, x2+MmToPt(4), y2+MmToPt(9));
                Text(g, "Address: _____________________", Reg(8), Gray,  x2+MmToPt(4), y2+MmToPt(14));

                y2 += bh2 + MmToPt(6);

                // Clauses
                var clauses = new[]{
                    ("01","SERVICES",
                     "Service Provider agrees to provide the following services: " +
                     "_______________________________________. The scope of work is described in " +
                     "Exhibit A attached hereto."),
                    ("02","COMPENSATION",
                     "Client agrees to pay Service Provider $__________ for the services described " +
                     "above. Payment is due within ___ days of invoice date."),
                    ("03","TERM",
                     "This Agreement commences on _________________ and continues until " +
                     "_________________ unless earlier terminated by either party with ___ days written notice."),
                    ("04","CONFIDENTIALITY",
                     "Each party agrees to keep the other's confidential information private and not " +
                     "to disclose it to third parties without prior written consent."),
                    ("05","LIMITATION OF LIABILITY",
                     "Neither party shall be liable for any indirect, incidental, or consequential " +
                     "damages arising from this Agreement."),
                    ("06","GOVERNING LAW",
                     "This Agreement shall be governed by the laws of _________________________ " +
                     "(State/Country).")
                };

                // Each clause advances y2 by its own height: 3 mm plus 5.5 mm puts the body 8.5 mm
                // below the badge top, DrawWrapped reports through newY where the wrapped text
                // ended, and 4 mm follows, so clause length decides where the next one starts.
                foreach (var (num,title,body) in clauses)
                {
                    // Number badge
                    g.DrawRectangle(amber, m, y2, MmToPt(7), MmToPt(6));
                    g.DrawString(num, Bold(8), XBrushes.White,
                        new XRect(m, y2, MmToPt(7), MmToPt(6)), XStringFormats.Center);
                    // Title
                    Text(g, title, Bold(9), dBrush, m+MmToPt(10), y2+MmToPt(0.5));
                    // The short gold underline lands 6 mm below the badge top and spans 40 mm
                    // under the title.
                    y2 += MmToPt(3);
                    g.DrawLine(new XPen(XAmber, 0.5),
                        m+MmToPt(10), y2+MmToPt(3), m+MmToPt(50), y2+MmToPt(3));
                    y2 += MmToPt(5.5);
                    double newY;
                    // The body is indented 3 mm and its width reduced by the same 3 mm, so wrapped
                    // lines still end at tx.
                    DrawWrapped(g, body, Reg(8), Black, m+MmToPt(3), y2, rw-MmToPt(3), out newY);
                    y2 = newY + MmToPt(4);
                }

                y2 += MmToPt(3);
                g.DrawLine(new XPen(XAmber, 1), m, y2, tx, y2);
                y2 += MmToPt(6);

                // Signatures
                double sigW = (rw - MmToPt(20)) / 2;
                // The two signature columns share rw minus a 20 mm middle gap, so each is sigW
                // wide.
                Text(g, "SERVICE PROVIDER", Bold(7), amber, m, y2);
                y2 += MmToPt(10);
                g.DrawLine(new XPen(XAmber, 0.75), m, y2, m+sigW, y2);
                Text(g, "Signature", Reg(7), Gray, m, y2+3);
                y2 += MmToPt(7);
                g.DrawLine(new XPen(XColor.FromArgb(255,210,210,210), 0.5), m, y2, m+sigW, y2);
                Text(g, "Printed Name", Reg(7), Gray, m, y2+3);
                y2 += MmToPt(7);
                Text(g, "Date: ______________", Reg(7), Gray, m, y2);

                // The provider column advanced y2 by 10 + 7 + 7 = 24 mm, so subtracting 24 mm
                // starts the client column on the same row; changing any of those steps means
                // changing this offset too.
                double sy2 = y2 - MmToPt(24);
                double sx2 = m + sigW + MmToPt(20);
                Text(g, "CLIENT", Bold(7), slBrush, sx2, sy2);
                sy2 += MmToPt(10);
                // Client lines run from sx2 to tx, which is also sigW long, since sx2 = m + sigW +
                // 20 mm and rw = tx - m.
                g.DrawLine(new XPen(XAmber, 0.75), sx2, sy2, tx, sy2);
                Text(g, "Signature", Reg(7), Gray, sx2, sy2+3);
                sy2 += MmToPt(7);
                g.DrawLine(new XPen(XColor.FromArgb(255,210,210,210), 0.5), sx2, sy2, tx, sy2);
                Text(g, "Printed Name", Reg(7), Gray, sx2, sy2+3);
                sy2 += MmToPt(7);
                Text(g, "Date: ______________", Reg(7), Gray, sx2, sy2);

                // Seal
                double stmX = A4W / 2 - MmToPt(9);
                // The seal is an 18 mm circle centred on the page width (half width minus 9 mm),
                // with a 13 mm inner ring inset 2.5 mm; its top is 6 mm above the date row's y.
                double stmY = y2 - MmToPt(6);
                g.DrawEllipse(new XPen(XAmber, 2), stmX, stmY, MmToPt(18), MmToPt(18));
                g.DrawEllipse(new XPen(XAmber, 0.5),
                    stmX+MmToPt(2.5), stmY+MmToPt(2.5), MmToPt(13), MmToPt(13));
                g.DrawString("SEAL", Bold(7), amber,
                    new XRect(stmX, stmY, MmToPt(18), MmToPt(18)), XStringFormats.Center);

                // Footer 2
                g.DrawLine(new XPen(XAmber, 1), m, A4H-MmToPt(16), tx, A4H-MmToPt(16));
                Text(g, "Eagle PDF Editor", Reg(7), Gray, m, A4H-MmToPt(12));
                g.DrawString("Confidential — Legal Document", Italic(7), Gray,
                    new XRect(0, A4H-MmToPt(12), A4W, 12), XStringFormats.TopCenter);
                // The page badge is 10 mm wide with its right edge on tx, and it spans from 15 mm
                // to 9 mm above the bottom, just below the footer rule at 16 mm.
                double p2x = tx - MmToPt(10);
                g.DrawRectangle(amber, p2x, A4H-MmToPt(15), MmToPt(10), MmToPt(6));
                g.DrawString("Page 2", Bold(7), XBrushes.White,
                    new XRect(p2x, A4H-MmToPt(15), MmToPt(10), MmToPt(6)), XStringFormats.Center);
            }

            // Both pages are drawn and their graphics objects released before the document goes to
            // SaveAndFinish.
            SaveAndFinish(doc, "Contract");
        }
    }
}
