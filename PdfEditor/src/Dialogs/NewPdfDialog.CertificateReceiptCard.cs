/*
 * Builds three ready-made PDF templates (a landscape certificate, a narrow receipt and a sheet
 * with a business card's front and back) by drawing directly onto a single page with
 * PdfSharpCore's XGraphics. Each Create method follows the same path: make a PdfDocument, set its
 * title, add and size one page, open an XGraphics on it, and paint layers in back-to-front order
 * so later shapes cover earlier ones. Positions come from fixed offsets and from running y cursors
 * that each block advances. Each method ends by passing the finished document and a base name to
 * SaveAndFinish.
 */
using Microsoft.Win32;
using PdfEditor.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace PdfEditor.Dialogs
{
    public partial class NewPdfDialog : Window
    {
        // ── CERTIFICATE ───────────────────────────────────────────────
        private void CreateCertificate()
        {
            var doc = new PdfDocument();
            doc.Info.Title = "Certificate";
            var page = doc.AddPage();
            // Assigning A4H to the width and A4W to the height swaps the page's two sides. W and H
            // keep those swapped values so every later coordinate works in landscape terms.
            page.Width = A4H; page.Height = A4W; // landscape
            double W = A4H, H = A4W;

            // The graphics object is disposed when the method returns, after SaveAndFinish has
            // run, because of the using declaration.
            using var g = XGraphics.FromPdfPage(page);

            // ── Colors ────────────────────────────────────────────────
            var navyBlue = new XSolidBrush(XColor.FromArgb(255, 15, 15, 35));
            var gold = XColor.FromArgb(255, 201, 168, 76);
            var goldB = new XSolidBrush(gold);
            var lightGold = new XSolidBrush(XColor.FromArgb(255, 230, 195, 90));
            var cream = new XSolidBrush(XColor.FromArgb(255, 255, 253, 245));
            var darkGold = new XSolidBrush(XColor.FromArgb(255, 160, 140, 80));
            var gpen = new XPen(gold, 1.5);

            // ── Outer background (full page) ──────────────────────────
            g.DrawRectangle(cream, 0, 0, W, H);

            // ── Inner decorative circles background ───────────────────
            var circBrush = new XSolidBrush(XColor.FromArgb(8, 201, 168, 76));
            // Both low-alpha discs are centred on the page: each is offset by its radius from
            // (W/2, H/2) and drawn with a size of twice that radius, so the 80 mm and 60 mm
            // circles share one centre.
            g.DrawEllipse(circBrush, W / 2 - MmToPt(80), H / 2 - MmToPt(80),
                          MmToPt(160), MmToPt(160));
            g.DrawEllipse(circBrush, W / 2 - MmToPt(60), H / 2 - MmToPt(60),
                          MmToPt(120), MmToPt(120));

            // ── Triple-line border frame ──────────────────────────────
            double m1 = MmToPt(7);
            var pen1 = new XPen(gold, 3.0);
            // The three frames are inset by m1, m1 + 2.5 mm and m1 + 4.5 mm. Each one subtracts
            // its margin twice from W and H so that it stays centred. The pen widths shrink from
            // 3.0 to 0.75 to 0.3 going inward.
            g.DrawRectangle(pen1, m1, m1, W - m1 * 2, H - m1 * 2);

            double m2 = m1 + MmToPt(2.5);
            var pen2 = new XPen(gold, 0.75);
            g.DrawRectangle(pen2, m2, m2, W - m2 * 2, H - m2 * 2);

            double m3 = m1 + MmToPt(4.5);
            var pen3 = new XPen(gold, 0.3);
            g.DrawRectangle(pen3, m3, m3, W - m3 * 2, H - m3 * 2);

            // ── Corner ornaments ──────────────────────────────────────
            double len = MmToPt(22), off = m1 + MmToPt(6.5);
            var orP = new XPen(gold, 2.5);
            // TL
            g.DrawLine(orP, off, off, off + len, off); g.DrawLine(orP, off, off, off, off + len);
            // Each corner gets an L of two lines of length len that run from the point (off, off)
            // along the two edges. Dots sit at the corner (5 pt across, offset by 2.5 so it is
            // centred) and at both arm ends (4 pt, offset by 2). The other three corners mirror
            // this by using W - off and H - off and by reversing the direction of the arms.
            g.DrawEllipse(goldB, off - 2.5, off - 2.5, 5, 5);
            g.DrawEllipse(goldB, off + len - 2, off - 2, 4, 4);
            g.DrawEllipse(goldB, off - 2, off + len - 2, 4, 4);
            // TR
            g.DrawLine(orP, W - off, off, W - off - len, off); g.DrawLine(orP, W - off, off, W - off, off + len);
            g.DrawEllipse(goldB, W - off - 2.5, off - 2.5, 5, 5);
            g.DrawEllipse(goldB, W - off - len - 2, off - 2, 4, 4);
            g.DrawEllipse(goldB, W - off - 2, off + len - 2, 4, 4);
            // BL
            g.DrawLine(orP, off, H - off, off + len, H - off); g.DrawLine(orP, off, H - off, off, H - off - len);
            g.DrawEllipse(goldB, off - 2.5, H - off - 2.5, 5, 5);
            g.DrawEllipse(goldB, off + len - 2, H - off - 2, 4, 4);
            g.DrawEllipse(goldB, off - 2, H - off - len - 2, 4, 4);
            // BR
            g.DrawLine(orP, W - off, H - off, W - off - len, H - off); g.DrawLine(orP, W - off, H - off, W - off, H - off - len);
            g.DrawEllipse(goldB, W - off - 2.5, H - off - 2.5, 5, 5);
            g.DrawEllipse(goldB, W - off - len - 2, H - off - 2, 4, 4);
            g.DrawEllipse(goldB, W - off - 2, H - off - len - 2, 4, 4);

            // ── Header band (dark navy) ───────────────────────────────
            double cx = W / 2;
            double hb_y = MmToPt(15), hb_h = MmToPt(18);
            // The band spans from 16 mm to W - 16 mm. It is drawn before its gold edge lines and
            // the title so those appear on top of the navy fill.
            g.DrawRectangle(navyBlue, MmToPt(16), hb_y, W - MmToPt(32), hb_h);

            // Gold lines above/below header band
            var hlPen = new XPen(gold, 1.0);
            g.DrawLine(hlPen, MmToPt(16), hb_y, W - MmToPt(16), hb_y);
            g.DrawLine(hlPen, MmToPt(16), hb_y + hb_h, W - MmToPt(16), hb_y + hb_h);

            // Title
            g.DrawString("CERTIFICATE", F("Arial", 32, XFontStyle.Bold), lightGold,
                new XRect(0, hb_y + MmToPt(1), W, hb_h), XStringFormats.Center);
            // The subtitle sits 4 mm below the bottom of the header band. It is placed relative to
            // hb_y + hb_h, so moving or resizing the band moves the subtitle with it.
            g.DrawString("of Achievement", Italic(16), goldB,
                new XRect(0, hb_y + hb_h + MmToPt(4), W, 24), XStringFormats.TopCenter);

            // Ornamental divider under subtitle
            double div_y = hb_y + hb_h + MmToPt(14);
            double divH = MmToPt(55);
            // The two divider arms stop 6 mm short of the centre on each side, which leaves a gap
            // for the rotated diamond drawn next.
            g.DrawLine(gpen, cx - divH, div_y, cx - MmToPt(6), div_y);
            g.DrawLine(gpen, cx + MmToPt(6), div_y, cx + divH, div_y);
            // The state is saved before rotating and restored right after. Without Restore, the
            // 45° rotation about (cx, div_y) would also apply to every later drawing call on the
            // page.
            var ds45 = g.Save();
            g.RotateAtTransform(45, new XPoint(cx, div_y));
            // An 8×8 square centred on (cx, div_y), drawn under a 45° rotation, renders as a
            // diamond.
            g.DrawRectangle(goldB, cx - 4, div_y - 4, 8, 8);
            g.Restore(ds45);
            g.DrawEllipse(goldB, cx - divH - 2.5, div_y - 2.5, 5, 5);
            g.DrawEllipse(goldB, cx + divH - 2.5, div_y - 2.5, 5, 5);
            // These thin secondary lines sit 4 pt below the main divider. They are trimmed by 5 mm
            // at the outer ends and 8 mm at the inner ends, so they are shorter than the arms
            // above them.
            g.DrawLine(new XPen(gold, 0.4), cx - divH + MmToPt(5), div_y + 4, cx - MmToPt(8), div_y + 4);
            g.DrawLine(new XPen(gold, 0.4), cx + MmToPt(8), div_y + 4, cx + divH - MmToPt(5), div_y + 4);

            // "This is to certify that"
            double ct_y = div_y + MmToPt(10);
            g.DrawString("This is to certify that", Reg(12), Gray,
                new XRect(0, ct_y, W, 20), XStringFormats.TopCenter);

            // Recipient name
            ct_y += MmToPt(11);
            g.DrawString("[Recipient Name]", Bold(30), navyBlue,
                new XRect(0, ct_y, W, 40), XStringFormats.TopCenter);
            ct_y += MmToPt(16);
            // The underline is drawn 16 mm below the top of the name's text box. It spans 100 mm
            // centred on cx.
            g.DrawLine(new XPen(gold, 0.5), cx - MmToPt(50), ct_y, cx + MmToPt(50), ct_y);

            // "has successfully completed"
            ct_y += MmToPt(6);
            g.DrawString("has successfully completed", Reg(11), Gray,
                new XRect(0, ct_y, W, 20), XStringFormats.TopCenter);

            // Program title band
            ct_y += MmToPt(9);
            double phH = MmToPt(10);
            // The program band is 120 mm wide and centred on cx. The title's text rectangle uses
            // the band's top and height with Center alignment, so the text is centred vertically
            // inside the band.
            g.DrawRectangle(navyBlue, cx - MmToPt(60), ct_y, MmToPt(120), phH);
            g.DrawLine(new XPen(gold, 0.5), cx - MmToPt(60), ct_y, cx + MmToPt(60), ct_y);
            g.DrawLine(new XPen(gold, 0.5), cx - MmToPt(60), ct_y + phH, cx + MmToPt(60), ct_y + phH);
            g.DrawString("[Program Title]", Bold(14), lightGold,
                new XRect(0, ct_y, W, phH), XStringFormats.Center);

            // Date
            ct_y += phH + MmToPt(6);
            // The award date is read from DateTime.Today when the PDF is generated. It is not
            // stored anywhere and is not editable before drawing.
            g.DrawString($"Awarded on {DateTime.Today:MMMM d, yyyy}", Italic(10), Gray,
                new XRect(0, ct_y, W, 18), XStringFormats.TopCenter);

            // ── Gold seal (multiple concentric rings) ─────────────────
            double sealR = MmToPt(13), seal_cx = W / 2, seal_cy = H - MmToPt(42);
            g.DrawEllipse(new XPen(gold, 2.5), seal_cx - sealR, seal_cy - sealR, sealR * 2, sealR * 2);
            // The inner rings are inset by 2 mm and 4 mm. Their diameter is (sealR - inset) * 2,
            // which keeps them concentric with the outer ring.
            g.DrawEllipse(new XPen(gold, 0.75), seal_cx - sealR + MmToPt(2), seal_cy - sealR + MmToPt(2),
                          (sealR - MmToPt(2)) * 2, (sealR - MmToPt(2)) * 2);
            g.DrawEllipse(new XPen(gold, 0.3), seal_cx - sealR + MmToPt(4), seal_cy - sealR + MmToPt(4),
                          (sealR - MmToPt(4)) * 2, (sealR - MmToPt(4)) * 2);
            // 12 radial tick marks
            for (int i = 0; i < 12; i++)
            {
                // The angle a steps by 30° (converted to radians), so 12 steps cover the full
                // circle. Each dot is placed at radius sealR + 2 mm, just outside the outer ring,
                // and shifted by 1.5 so the centre of the 3 pt dot lands on the computed point.
                double a = i * 30 * Math.PI / 180;
                double r1 = sealR + MmToPt(2);
                double x = seal_cx + r1 * Math.Cos(a) - 1.5;
                double y = seal_cy + r1 * Math.Sin(a) - 1.5;
                g.DrawEllipse(goldB, x, y, 3, 3);
            }
            g.DrawString("SEAL", Bold(9), goldB,
                new XRect(seal_cx - sealR, seal_cy - 5, sealR * 2, 14), XStringFormats.Center);

            // ── Signature lines ───────────────────────────────────────
            double sig_y = H - MmToPt(28);
            double sigW = MmToPt(55);
            // The two signature lines start at 10% and 62% of the page width and are both sigW
            // long.
            double sig1x = W * 0.10, sig2x = W * 0.62;
            var sigPen = new XPen(gold, 0.75);
            g.DrawLine(sigPen, sig1x, sig_y, sig1x + sigW, sig_y);
            g.DrawLine(sigPen, sig2x, sig_y, sig2x + sigW, sig_y);
            // Dots at line ends
            g.DrawEllipse(goldB, sig1x - 2, sig_y - 2, 4, 4);
            g.DrawEllipse(goldB, sig1x + sigW - 2, sig_y - 2, 4, 4);
            g.DrawEllipse(goldB, sig2x - 2, sig_y - 2, 4, 4);
            g.DrawEllipse(goldB, sig2x + sigW - 2, sig_y - 2, 4, 4);

            // The labels start 3 mm below the lines. The second label's box is 10 mm wider than
            // its line, which gives the longer text more room.
            sig_y += MmToPt(3);
            g.DrawString("Authorized Signature", Italic(9), Gray,
                new XRect(sig1x, sig_y, sigW, 14), XStringFormats.TopLeft);
            g.DrawString("Director / Issuing Authority", Italic(9), Gray,
                new XRect(sig2x, sig_y, sigW + MmToPt(10), 14), XStringFormats.TopLeft);

            // ── Certificate ID ────────────────────────────────────────
            g.DrawString($"Certificate ID: CERT-{DateTime.Now:yyyyMMdd}", Reg(7),
                darkGold, new XRect(0, H - MmToPt(12), W, 12), XStringFormats.TopCenter);

            SaveAndFinish(doc, "Certificate");
        }

        // ── RECEIPT ───────────────────────────────────────────────────
        private void CreateReceipt()
        {
            var doc = new PdfDocument();
            doc.Info.Title = "Receipt";
            var page = doc.AddPage();
            // The page is MmToPt(148) wide and A4H tall, which gives a narrow page of full A4
            // height.
            double W = MmToPt(148), H = A4H; // half A4 width
            page.Width = W; page.Height = H;
            using var g = XGraphics.FromPdfPage(page);

            double M = MmToPt(12);
            // cW is the content width between the left and right margins M. The info box, the
            // table rows and the footer line all span it.
            double cW = W - M * 2;
            var green = XColor.FromArgb(255, 0, 184, 148);
            var greenB = new XSolidBrush(green);
            var darkGreen = new XSolidBrush(XColor.FromArgb(255, 0, 140, 112));
            var light = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250));
            var bgGreen = new XSolidBrush(XColor.FromArgb(255, 240, 253, 250));

            g.DrawRectangle(XBrushes.White, 0, 0, W, H);
            // Top accent bar
            g.DrawRectangle(darkGreen, 0, 0, W, MmToPt(12));
            g.DrawRectangle(greenB, 0, MmToPt(12), W, MmToPt(12));

            // The title's text box is 24 mm tall, covering both 12 mm accent bars, so the word is
            // centred across the two-tone header.
            g.DrawString("RECEIPT", Bold(22), XBrushes.White,
                new XRect(0, 0, W, MmToPt(24)), XStringFormats.Center);

            // y is a running cursor. Each Text call is followed by the spacing needed before the
            // next line.
            double y = MmToPt(29);
            Text(g, "Company Name", Bold(12), Black, M, y); y += MmToPt(5);
            Text(g, "123 Main Street, City, State", Reg(8), Gray, M, y); y += MmToPt(4);
            Text(g, "Tel: +1 (555) 000-0000  |  info@company.com", Reg(8), Gray, M, y); y += MmToPt(8);

            // Date + Receipt # row
            g.DrawRectangle(bgGreen, M, y, cW, MmToPt(14));
            // A 1 mm green strip is drawn over the left edge of the pale box to act as an accent
            // bar.
            g.DrawRectangle(greenB, M, y, MmToPt(1), MmToPt(14));
            Text(g, "Receipt #: REC-0001", Bold(8), Black, M + MmToPt(4), y + MmToPt(2));
            TextRight(g, "Date: " + DateTime.Today.ToString("MMMM d, yyyy"), Reg(8), Gray,
                W - M - MmToPt(3), y + MmToPt(2));
            Text(g, "Customer: ___________________________", Reg(8), Black, M + MmToPt(4), y + MmToPt(8));
            y += MmToPt(18);

            // Table
            double[] cols = { M, M + MmToPt(60), M + MmToPt(85) };
            // The header fill starts 1 mm above y and y is then moved down 1.5 mm, so the header
            // text sits inside the 8 mm green bar.
            g.DrawRectangle(greenB, M, y - MmToPt(1), cW, MmToPt(8));
            y += MmToPt(1.5);
            Text(g, "ITEM", Bold(8), XBrushes.White, cols[0] + 4, y);
            Text(g, "QTY", Bold(8), XBrushes.White, cols[1], y);
            Text(g, "AMOUNT", Bold(8), XBrushes.White, cols[2], y);
            y += MmToPt(8);

            var items = new (string n, string q, string a)[]
            {
                ("Item Description 1", "1", "$25.00"),
                ("Item Description 2", "2", "$40.00"),
                ("Item Description 3", "1", "$15.00")
            };
            int ri = 0;
            foreach (var (n, q, a) in items)
            {
                // Only rows where ri is even get the light background. With three items, rows 0
                // and 2 are shaded and row 1 is left white.
                if (ri % 2 == 0) g.DrawRectangle(light, M, y - MmToPt(1), cW, MmToPt(8));
                Text(g, n, Reg(8), Black, cols[0] + 4, y);
                Text(g, q, Reg(8), Black, cols[1], y);
                Text(g, a, Reg(8), Black, cols[2], y);
                y += MmToPt(8); ri++;
            }

            // Summary
            y += MmToPt(4);
            // The summary labels are right-aligned to cols[2] - 2, so they end just left of the
            // AMOUNT column. The values are right-aligned to W - M.
            TextRight(g, "Subtotal:", Bold(8), Gray, cols[2] - 2, y);
            // Subtotal, tax and total are literal strings. Changing the items array does not
            // change these figures.
            TextRight(g, "$80.00", Reg(8), Black, W - M, y); y += MmToPt(5);
            TextRight(g, "Tax:", Bold(8), Gray, cols[2] - 2, y);
            TextRight(g, "$8.00", Reg(8), Black, W - M, y); y += MmToPt(5);
            g.DrawLine(new XPen(green, 2.0), M + MmToPt(45), y, W - M, y); y += MmToPt(5);
            TextRight(g, "TOTAL:", Bold(12), Black, cols[2] - 2, y);
            TextRight(g, "$88.00", Bold(12), greenB, W - M, y); y += MmToPt(14);

            // Payment method
            Text(g, "PAYMENT METHOD", Bold(8), greenB, M, y); y += MmToPt(6);
            double boxW = MmToPt(14), boxH = MmToPt(9);
            for (int i = 0; i < 3; i++)
            {
                // Each payment box is offset by boxW + 3 mm, so the three boxes are laid out left
                // to right with 3 mm gaps.
                double bx = M + i * (boxW + MmToPt(3));
                g.DrawRectangle(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), bx, y, boxW, boxH);
                var lbl = new[] { "VISA", "MC", "CASH" };
                g.DrawString(lbl[i], Reg(6), Gray, new XRect(bx, y, boxW, boxH), XStringFormats.Center);
            }
            y += boxH + MmToPt(6);
            Text(g, "Signature: ___________________", Italic(8), Gray, M, y); y += MmToPt(12);

            // QR placeholder
            double qrSz = MmToPt(18);
            // Subtracting the box size from W and halving the result centres the QR square
            // horizontally. The barcode below is centred the same way.
            double qrX = (W - qrSz) / 2;
            g.DrawRectangle(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.75), qrX, y, qrSz, qrSz);
            g.DrawString("QR CODE", Reg(6), Gray, new XRect(qrX, y, qrSz, qrSz), XStringFormats.Center);
            y += qrSz + MmToPt(6);

            // Barcode
            double bcW = MmToPt(50), bcH = MmToPt(10);
            double bcX = (W - bcW) / 2;
            g.DrawRectangle(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), bcX, y, bcW, bcH);
            for (int i = 0; i < 25; i++)
            {
                // The bars start 2 mm inside the frame and are spaced 1.8 mm apart. Every third
                // bar (i = 0, 3, 6, …) is shorter, ending 3 mm above the bottom instead of 1 mm,
                // and even-indexed bars use a 1.5 pt pen instead of 0.75 pt.
                double lx = bcX + MmToPt(2) + i * MmToPt(1.8);
                double lh = (i % 3 == 0) ? bcH - MmToPt(3) : bcH - MmToPt(1);
                g.DrawLine(new XPen(XColor.FromArgb(255, 60, 60, 60), i % 2 == 0 ? 1.5 : 0.75),
                    lx, y + MmToPt(1), lx, y + lh);
            }

            // Footer
            g.DrawLine(new XPen(green, 1), M, H - MmToPt(18), M + cW, H - MmToPt(18));
            g.DrawString("Thank you for your purchase!", Italic(9), Gray,
                new XRect(0, H - MmToPt(14), W, 14), XStringFormats.TopCenter);
            g.DrawString("Eagle PDF Editor", Reg(7), Gray,
                new XRect(0, H - MmToPt(10), W, 10), XStringFormats.TopCenter);

            SaveAndFinish(doc, "Receipt");
        }

        // ── BUSINESS CARD ─────────────────────────────────────────────
        private void CreateBusinessCard()
        {
            var doc = new PdfDocument();
            doc.Info.Title = "Business Card";
            // The card sheet uses a page from A4Page, and its background and centring use A4W and
            // A4H.
            using var g = XGraphics.FromPdfPage(A4Page(doc));

            var char_dark = XColor.FromArgb(255, 28, 28, 30);
            var charColor = new XSolidBrush(char_dark);
            var accent = XColor.FromArgb(255, 0, 122, 255);
            var accentB = new XSolidBrush(accent);
            var cutPen = new XPen(XColor.FromArgb(255, 180, 180, 180), 0.3) { DashStyle = XDashStyle.Dot };

            // White background
            g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);

            // The sizes are in PDF points (72 per inch), so 252 × 144 is a 3.5 × 2 inch card.
            double cardW = 252, cardH = 144;
            double gap = 24;
            // Center both cards on page
            double cardX = (A4W - cardW) / 2;
            // The vertical centring treats the block height as two cards, three gaps and 14 pt
            // extra: 144*2 + 24*3 + 14 = 374 pt, so cardY1 = (A4H - 374) / 2. cardY2 then sits one
            // card height plus one gap below it.
            double cardY1 = (A4H - (cardH * 2 + gap * 3 + 14)) / 2;
            double cardY2 = cardY1 + cardH + gap;

            // FRONT card
            g.DrawString("FRONT", Bold(7), Gray, new XRect(cardX, cardY1 - 12, cardW, 10), XStringFormats.TopCenter);
            double markLen = 12;
            // Cut marks for both cards
            for (int p = 0; p < 2; p++)
            {
                // For p = 0 and p = 1, cY is the top of the front card and then of the back card.
                // Each corner gets one horizontal and one vertical dotted mark that starts at the
                // card edge and extends outward by markLen, so the marks do not cross the card.
                double cY = cardY1 + p * (cardH + gap);
                g.DrawLine(cutPen, cardX - markLen, cY, cardX, cY);
                g.DrawLine(cutPen, cardX, cY - markLen, cardX, cY);
                g.DrawLine(cutPen, cardX + cardW, cY, cardX + cardW + markLen, cY);
                g.DrawLine(cutPen, cardX + cardW, cY - markLen, cardX + cardW, cY);
                g.DrawLine(cutPen, cardX - markLen, cY + cardH, cardX, cY + cardH);
                g.DrawLine(cutPen, cardX, cY + cardH, cardX, cY + cardH + markLen);
                g.DrawLine(cutPen, cardX + cardW, cY + cardH, cardX + cardW + markLen, cY + cardH);
                g.DrawLine(cutPen, cardX + cardW, cY + cardH, cardX + cardW, cY + cardH + markLen);
            }

            // Card 1 - Front
            g.DrawRectangle(XBrushes.White, cardX, cardY1, cardW, cardH);
            g.DrawRectangle(new XPen(char_dark, 0.5), cardX, cardY1, cardW, cardH);
            // The 12 pt accent stripe covers the left edge of the front card. The text starts at
            // cardX + 22 so it clears the stripe.
            g.DrawRectangle(accentB, cardX, cardY1, 12, cardH);

            double tx = cardX + 22, ty = cardY1 + 18;
            Text(g, "JOHN DOE", Bold(14), charColor, tx, ty); ty += 18;
            Text(g, "Software Engineer", Reg(9), new XSolidBrush(XColor.FromArgb(255, 100, 100, 100)), tx, ty); ty += 16;
            g.DrawLine(new XPen(XColor.FromArgb(255, 200, 200, 200), 0.5), tx, ty, cardX + cardW - 16, ty); ty += 10;
            Text(g, "john.doe@company.com", Reg(7), charColor, tx, ty); ty += 11;
            Text(g, "+1 (555) 000-0000", Reg(7), charColor, tx, ty); ty += 11;
            Text(g, "www.yourcompany.com", Reg(7), charColor, tx, ty);
            // The company name is right-aligned to 12 pt inside the card's right edge and placed
            // 16 pt above the bottom.
            TextRight(g, "YOUR COMPANY", Bold(8), charColor, cardX + cardW - 12, cardY1 + cardH - 16);

            // BACK card
            g.DrawString("BACK", Bold(7), Gray, new XRect(cardX, cardY2 - 12, cardW, 10), XStringFormats.TopCenter);
            // The back card is filled with the dark colour and then outlined with the same colour,
            // which is why the white and grey text that follows shows on it.
            g.DrawRectangle(charColor, cardX, cardY2, cardW, cardH);
            g.DrawRectangle(new XPen(char_dark, 0.5), cardX, cardY2, cardW, cardH);
            g.DrawString("YOUR COMPANY", Bold(16), XBrushes.White,
                new XRect(cardX, cardY2 + 25, cardW, 24), XStringFormats.TopCenter);
            g.DrawLine(new XPen(accent, 2), cardX + cardW * 0.30, cardY2 + 52, cardX + cardW * 0.70, cardY2 + 52);
            g.DrawString("Innovation. Excellence. Results.", Italic(8), new XSolidBrush(XColor.FromArgb(255, 160, 160, 170)),
                new XRect(cardX, cardY2 + 60, cardW, 14), XStringFormats.TopCenter);

            // Social dots
            double circleR = 7;
            double socY = cardY2 + cardH - 30;
            // Each circle is 14 pt across with an 8 pt gap, so dotSpace = 22. The four circles
            // take 22*4 - 8 = 80 pt, and socX0 = cardX + (252 - 80) / 2 = cardX + 86 centres the
            // row on the card.
            double dotSpace = (circleR * 2) + 8;
            double totalWidth = dotSpace * 4 - 8;
            double socX0 = cardX + (cardW - totalWidth) / 2;
            string[] socLabels = { "in", "tw", "fb", "ig" };
            for (int i = 0; i < 4; i++)
            {
                double sx = socX0 + i * dotSpace;
                // Draw circle
                g.DrawEllipse(new XPen(accent, 0.75), sx, socY, circleR * 2, circleR * 2);
                // Centered label within circle
                g.DrawString(socLabels[i], Reg(6),
                    new XSolidBrush(XColor.FromArgb(255, 160, 170, 190)),
                    new XRect(sx, socY, circleR * 2, circleR * 2), XStringFormats.Center);
            }
            // The website line sits 14 pt above the bottom of the back card, below the social
            // circles that start 30 pt above it.
            g.DrawString("www.yourcompany.com", Reg(7), new XSolidBrush(XColor.FromArgb(255, 120, 130, 150)),
                new XRect(cardX, cardY2 + cardH - 14, cardW, 10), XStringFormats.TopCenter);

            // The business card is saved under the base name "BusinessCard", written without a
            // space, unlike the document title "Business Card".
            SaveAndFinish(doc, "BusinessCard");
        }
    }
}
