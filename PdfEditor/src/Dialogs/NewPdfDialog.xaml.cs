/*
 * Builds a new PDF, either as blank pages of a chosen size and count or from a selected template,
 * writes it to the temp folder and hands the path back to the caller. The two tab handlers set
 * _templateMode, and Create_Click reads that flag to route to CreateBlank or CreateFromTemplate.
 * Any exception from either path is caught there and shown as an error box. The blank path and the
 * invoice template draw pages through XGraphics and finish in SaveAndFinish, which publishes
 * GeneratedFilePath and sets DialogResult before closing. A validation failure shows a warning and
 * returns, leaving the dialog open.
 */
using Microsoft.Win32;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfEditor.Services;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PdfEditor.Dialogs;

public partial class NewPdfDialog : Window
{
    /// <summary>
    /// Set to true before a template is dispatched, so it stays true even when no template radio is
    /// checked or drawing fails.
    /// </summary>
    public bool IsTemplate { get; private set; }
    /// <summary>
    /// Stays empty until SaveAndFinish has written the file; read it only after the dialog returns
    /// true.
    /// </summary>
    public string GeneratedFilePath { get; private set; } = string.Empty;

    /// <summary>
    /// The default of false matches the blank tab being active when the dialog opens.
    /// </summary>
    private bool _templateMode = false;

    public NewPdfDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both tabs' IsChecked values are set by hand so exactly one of them shows as selected.
    /// </summary>
    private void TabBlank_Click(object sender, RoutedEventArgs e)
    {
        _templateMode = false;
        BlankPanel.Visibility = Visibility.Visible;
        TemplatePanel.Visibility = Visibility.Collapsed;
        CreateButtonText.Text = "Create PDF";
        TabBlank.IsChecked = true;
        TabTemplate.IsChecked = false;
    }

    private void TabTemplate_Click(object sender, RoutedEventArgs e)
    {
        _templateMode = true;
        BlankPanel.Visibility = Visibility.Collapsed;
        TemplatePanel.Visibility = Visibility.Visible;
        CreateButtonText.Text = "Use Template";
        TabBlank.IsChecked = false;
        TabTemplate.IsChecked = true;
    }

    private void SizeCustom_Checked(object sender, RoutedEventArgs e)
        => CustomSizePanel.Visibility = Visibility.Visible;
    private void SizeCustom_Unchecked(object sender, RoutedEventArgs e)
        => CustomSizePanel.Visibility = Visibility.Collapsed;

    /// <summary>
    /// Rejects the whole composed input if any character is neither a digit nor '.', or if it is a
    /// '.' while the box already contains one. Typing "12.5.3" one key at a time accepts "12.5" and
    /// then drops the second '.'.
    /// </summary>
    private void NumericOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is TextBox tb)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && c != '.') { e.Handled = true; return; }
                if (c == '.' && tb.Text.Contains('.')) { e.Handled = true; return; }
            }
        }
    }

    /// <summary>
    /// The try covers both paths, so a PdfSharpCore or file-system failure becomes a message box
    /// and the dialog stays open.
    /// </summary>
    private void Create_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_templateMode)
                CreateFromTemplate();
            else
                CreateBlank();
        }
        catch (Exception ex)
        {
            DarkMessageBox.Show($"Could not create PDF:\n{ex.Message}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ── Blank PDF with accurate dimensions ────────────────────────────────────
    private void CreateBlank()
    {
        // Sizes are kept in millimetres until just before the pages are built, then converted with
        // MmToPt.
        double widthMm, heightMm;

        // ===== 1. Determine page size =====
        if (SizeA4.IsChecked == true)
        {
            widthMm = 210.0;
            heightMm = 297.0;
        }
        else if (SizeLetter.IsChecked == true)
        {
            // US Letter is 8.5 × 11 in, which is 215.9 × 279.4 mm.
            widthMm = 215.9;
            heightMm = 279.4;
        }
        else if (SizeLegal.IsChecked == true)
        {
            // US Legal is 8.5 × 14 in, which is 215.9 × 355.6 mm.
            widthMm = 215.9;
            heightMm = 355.6;
        }
        else
        {
            // Parsing is culture-invariant. The input filter only admits digits and a single
            // '.', so only text in that form reaches here.
            if (!double.TryParse(CustomWidthBox.Text, System.Globalization.CultureInfo.InvariantCulture, out widthMm) ||
                !double.TryParse(CustomHeightBox.Text, System.Globalization.CultureInfo.InvariantCulture, out heightMm))
            {
                DarkMessageBox.Show("Enter valid numeric dimensions.", "Invalid Size",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                // Returning without setting DialogResult leaves the window open so the user can
                // correct the entry.
                return;
            }

            // Keep in sane range: width 10–508 mm, height 10–1016 mm
            if (widthMm < 10 || widthMm > 508 || heightMm < 10 || heightMm > 1016)
            {
                DarkMessageBox.Show($"Width must be {10}–{508} mm (max ~20 in).\n" +
                                    $"Height must be {10}–{1016} mm (max ~40 in).",
                    "Invalid Size", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        // ===== 2. Orientation =====
        if (OrientLandscape.IsChecked == true)
            (widthMm, heightMm) = (heightMm, widthMm);

        // ===== 3. Page count validation =====
        if (!int.TryParse(PageCountBox.Text, out int pageCount) || pageCount < 1 || pageCount > 100)
        {
            DarkMessageBox.Show("Enter a page count between 1 and 100.",
                "Invalid Page Count", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // ===== 4. Create document =====
        var doc = new PdfDocument();
        doc.Info.Title = "New Document";
        doc.Info.Creator = "Eagle PDF Editor";

        // For A4, 210 mm gives 210 / 25.4 × 72 ≈ 595.28 pt.
        double widthPt = MmToPt(widthMm);
        double heightPt = MmToPt(heightMm);

        for (int i = 0; i < pageCount; i++)
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(widthPt);
            page.Height = XUnit.FromPoint(heightPt);

            // The using declaration disposes each page's graphics at the end of its loop
            // iteration, before the next page is added.
            using var gfx = XGraphics.FromPdfPage(page);
            gfx.DrawRectangle(XBrushes.White, 0, 0, widthPt, heightPt);
        }

        SaveAndFinish(doc, "NewDocument");
    }

    // ── Template dispatcher ───────────────────────────────────────────────────
    private void CreateFromTemplate()
    {
        // The first checked radio in this chain wins; if none is checked, the final branch shows a
        // warning and nothing is saved.
        IsTemplate = true;
        if (TplInvoice.IsChecked == true) CreateInvoice();
        else if (TplLetter.IsChecked == true) CreateLetter();
        else if (TplReport.IsChecked == true) CreateReport();
        else if (TplResume.IsChecked == true) CreateResume();
        else if (TplMeeting.IsChecked == true) CreateMeetingNotes();
        else if (TplContract.IsChecked == true) CreateContract();
        else if (TplCertificate.IsChecked == true) CreateCertificate();
        else if (TplReceipt.IsChecked == true) CreateReceipt();
        else if (TplBusinessCard.IsChecked == true) CreateBusinessCard();
        else if (TplAnnualReport.IsChecked == true) CreateAnnualReport();
        else if (TplBillOfSale.IsChecked == true) CreateBillOfSale();
        else if (TplSchedule.IsChecked == true) CreateWeeklySchedule();
        else if (TplInvoiceAlt.IsChecked == true) CreateInvoiceAlt();
        else if (TplEstimate.IsChecked == true) CreateEstimate();
        else if (TplSalesReport.IsChecked == true) CreateSalesReport();
        else if (TplDigitalMarketing.IsChecked == true) CreateDigitalMarketing();
        else if (TplNda.IsChecked == true) CreateNda();
        else if (TplTimesheet.IsChecked == true) CreateTimesheet();
        else if (TplProjectProposal.IsChecked == true) CreateProjectProposal();
        else if (TplPurchaseOrder.IsChecked == true) CreatePurchaseOrder();
        else if (TplMemo.IsChecked == true) CreateMemo();
        else if (TplPacking.IsChecked == true) CreatePackingSlip();
        else if (TplExpenseReport.IsChecked == true) CreateExpenseReport();
        else if (TplDeliveryNote.IsChecked == true) CreateDeliveryNote();
        else DarkMessageBox.Show("Please select a template.", "No Template Selected",
                MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    // ── Helpers ───────────────────────────────────────────────────────────────
    private static XFont F(string family, double size, XFontStyle style = XFontStyle.Regular)
        => new XFont(family, size, style);

    private static XFont Bold(double size) => F("Arial", size, XFontStyle.Bold);
    private static XFont Reg(double size) => F("Arial", size, XFontStyle.Regular);
    private static XFont Italic(double size) => F("Arial", size, XFontStyle.Italic);
    private static readonly XBrush Black = XBrushes.Black;
    /// <summary>
    /// An opaque dark gray (80, 80, 80) used for secondary text.
    /// </summary>
    private static readonly XBrush Gray = new XSolidBrush(XColor.FromArgb(255, 80, 80, 80));

    /// <summary>
    /// Draws a light-gray horizontal rule; a new pen is created on every call.
    /// </summary>
    private static void HLine(XGraphics g, double x1, double x2, double y, double thick = 0.5)
        => g.DrawLine(new XPen(XColor.FromArgb(255, 180, 180, 180), thick), x1, y, x2, y);

    /// <summary>
    /// The TopLeft anchor makes y the top of the text rather than its baseline, so each vertical
    /// cursor advances from text tops.
    /// </summary>
    private static void Text(XGraphics g, string txt, XFont font, XBrush brush,
        double x, double y)
        => g.DrawString(txt, font, brush, x, y, XStringFormats.TopLeft);

    /// <summary>
    /// Anchors the text at its top-right corner, so `right` is where the string ends.
    /// </summary>
    private static void TextRight(XGraphics g, string txt, XFont font, XBrush brush,
        double right, double y)
        => g.DrawString(txt, font, brush, right, y, XStringFormats.TopRight);

    /// <summary>
    /// About 595.28 × 841.89 pt.
    /// </summary>
    private static readonly double A4W = MmToPt(210);   // A4 width in points
    private static readonly double A4H = MmToPt(297);   // A4 height in points

    /// <summary>
    /// 25.4 mm per inch and 72 points per inch.
    /// </summary>
    private static double MmToPt(double mm) => mm / 25.4 * 72.0;   // 1 mm = 2.8346 pt

    /// <summary>
    /// Adds the page to doc and returns it sized to A4, ready for XGraphics.FromPdfPage.
    /// </summary>
    private static PdfPage A4Page(PdfDocument doc)
    {
        var p = doc.AddPage();
        p.Width = A4W;   // A4 width
        p.Height = A4H;   // A4 height
        return p;
    }

    private void SaveAndFinish(PdfDocument doc, string baseName)
    {
        // The timestamp has one-second resolution, so two documents with the same base name
        // created within the same second share a path.
        string tempPath = Path.Combine(Path.GetTempPath(),
            $"Eagle_{baseName}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

        // If Save throws, the exception reaches Create_Click's catch, and GeneratedFilePath and
        // DialogResult are left unset.
        doc.Save(tempPath);
        doc.Close();

        // Set before DialogResult so the path is in place when the caller's ShowDialog returns.
        GeneratedFilePath = tempPath;
        DialogResult = true;
        Close();
    }

    // ══════════════════════════════════════════════════════════════════════════
    // INVOICE
    // ══════════════════════════════════════════════════════════════════════════
    private void CreateInvoice()
    {
        // ===== 1. Setup document =====
        var doc = new PdfDocument();
        doc.Info.Title = "Invoice";

        // The invoice is a single A4 page, and every drawing below goes through this one graphics
        // object.
        using var g = XGraphics.FromPdfPage(A4Page(doc));

        // ===== 2. Colors & Brushes =====
        var navyBrush = new XSolidBrush(XColor.FromArgb(255, 30, 58, 95));   // ~#1E3A5F
        var darkBrush = new XSolidBrush(XColor.FromArgb(255, 20, 40, 70));   // ~#142846
        var grayBrush = new XSolidBrush(XColor.FromArgb(255, 248, 249, 250)); // ~#F8F9FA
        var accentColor = XColor.FromArgb(255, 37, 99, 235);                  // #2563EB
        var accentBrush = new XSolidBrush(accentColor);
        var rowAltBrush = new XSolidBrush(XColor.FromArgb(255, 240, 242, 245)); // ~#F0F2F5

        // ===== 3. Background =====
        g.DrawRectangle(XBrushes.White, 0, 0, A4W, A4H);
        // A 4 pt accent strip across the top edge; the sidebar starts below it at y = 4.
        g.DrawRectangle(accentBrush, 0, 0, A4W, 4);

        // ===== 4. Sidebar =====
        double sideW = MmToPt(32);
        g.DrawRectangle(darkBrush, 0, 4, sideW, A4H * 0.4);
        g.DrawRectangle(navyBrush, 0, 4 + A4H * 0.4, sideW, A4H * 0.6);

        // Saving and restoring the state confines the −90° rotation to the company name, which
        // runs bottom-to-top, centred on the sidebar's midpoint.
        var gstate = g.Save();
        g.RotateAtTransform(-90, new XPoint(sideW / 2, A4H / 2));
        g.DrawString("Your Company", Bold(13), XBrushes.White,
            sideW / 2 - MmToPt(30), A4H / 2 - MmToPt(4), XStringFormats.TopLeft);
        g.Restore(gstate);

        // ===== 5. Contact info in sidebar =====
        g.DrawLine(new XPen(accentColor, 0.75),
            MmToPt(3), A4H - MmToPt(72), sideW - MmToPt(3), A4H - MmToPt(72));

        double sy = A4H - MmToPt(65);
        Text(g, "CONTACT", Bold(7), accentBrush, MmToPt(3), sy); sy += MmToPt(6);
        Text(g, "123 Business Ave", Reg(7), XBrushes.White, MmToPt(3), sy); sy += MmToPt(4);
        Text(g, "City, State 00000", Reg(7), XBrushes.White, MmToPt(3), sy); sy += MmToPt(4);
        Text(g, "+1 (555) 000-0000", Reg(7), XBrushes.White, MmToPt(3), sy); sy += MmToPt(4);
        Text(g, "info@company.com", Reg(6), XBrushes.White, MmToPt(3), sy);

        // ===== 6. Header & main content =====
        double contentX = sideW + MmToPt(10);
        double contentR = A4W - MmToPt(15);
        double contentW = contentR - contentX;

        // y is a top-down cursor in points. Each block draws at y and then advances it, so
        // reordering blocks shifts everything after them.
        double y = MmToPt(14);
        Text(g, "INVOICE", Bold(32), navyBrush, contentX, y);
        y += MmToPt(16);
        g.DrawLine(new XPen(accentColor, 2), contentX, y, contentX + MmToPt(30), y);
        y += MmToPt(6);

        Text(g, "Invoice #: INV-0001", Reg(9), Gray, contentX, y);
        TextRight(g, $"Date: {DateTime.Today:MMMM d, yyyy}", Reg(9), Gray, contentR, y);
        y += MmToPt(4);
        TextRight(g, $"Due: {DateTime.Today.AddDays(30):MMMM d, yyyy}", Reg(9), Gray, contentR, y);
        y += MmToPt(10);

        // ===== 7. Bill To Box =====
        g.DrawRectangle(grayBrush, contentX, y, contentW, MmToPt(30));
        g.DrawRectangle(navyBrush, contentX, y, MmToPt(1.2), MmToPt(30));

        y += MmToPt(4);
        Text(g, "BILL TO", Bold(8), navyBrush, contentX + MmToPt(5), y); y += MmToPt(7);
        Text(g, "Client Name", Bold(11), Black, contentX + MmToPt(5), y); y += MmToPt(5);
        Text(g, "123 Client Street, City, State, ZIP", Reg(9), Gray, contentX + MmToPt(5), y); y += MmToPt(5);
        Text(g, "client@email.com  |  +1 (555) 123-4567", Reg(9), Gray, contentX + MmToPt(5), y); y += MmToPt(16);

        // ===== 8. Line Items Table =====
        double[] cols = { contentX, contentX + MmToPt(70), contentX + MmToPt(95), contentX + MmToPt(115) };

        // Header row
        g.DrawRectangle(navyBrush, contentX + 2, y, contentW - 4, MmToPt(9));
        y += MmToPt(2.5);
        Text(g, "DESCRIPTION", Bold(8), XBrushes.White, cols[0] + 6, y);
        Text(g, "QTY", Bold(8), XBrushes.White, cols[1], y);
        Text(g, "RATE", Bold(8), XBrushes.White, cols[2], y);
        Text(g, "AMOUNT", Bold(8), XBrushes.White, cols[3], y);
        y += MmToPt(9);

        // Sample table rows
        var items = new[] {
    ("Professional Services", "1", "$500.00", "$500.00"),
    ("Design & Development", "3", "$150.00", "$450.00"),
    ("Consulting (hours)",   "5", "$100.00", "$500.00"),
};
        // Even rows (0 and 2) get a shaded band that starts 1 mm above the text top, so the text
        // sits inside it.
        int rowN = 0;
        foreach (var (desc, qty, rate, amt) in items)
        {
            if (rowN % 2 == 0)
                g.DrawRectangle(rowAltBrush, contentX, y - MmToPt(1), contentW, MmToPt(9));

            Text(g, desc, Reg(9), Black, cols[0] + 6, y);
            Text(g, qty, Reg(9), Black, cols[1], y);
            Text(g, rate, Reg(9), Black, cols[2], y);
            Text(g, amt, Reg(9), Black, cols[3], y);
            y += MmToPt(9);
            rowN++;
        }

        // ===== 9. Totals =====
        y += MmToPt(6);
        // Labels end 3 mm left of the amount column. The figures are fixed strings that match the
        // sample rows: 500 + 450 + 500 = 1,450, 10% tax is 145, and the total is 1,595.
        TextRight(g, "Subtotal:", Bold(9), Gray, cols[3] - MmToPt(3), y);
        TextRight(g, "$1,450.00", Reg(9), Black, contentR, y); y += MmToPt(7);

        TextRight(g, "Tax (10%):", Bold(9), Gray, cols[3] - MmToPt(3), y);
        TextRight(g, "$145.00", Reg(9), Black, contentR, y); y += MmToPt(7);

        g.DrawLine(new XPen(accentColor, 2), contentX + MmToPt(75), y, contentR, y); y += MmToPt(5);
        TextRight(g, "TOTAL:", Bold(14), navyBrush, cols[3] - MmToPt(3), y);
        TextRight(g, "$1,595.00", Bold(14), navyBrush, contentR, y);

        // ===== 10. Payment Status Watermark =====
        var statusBrush = new XSolidBrush(XColor.FromArgb(20, 39, 174, 96)); // light green
        var gst = g.Save();
        g.RotateAtTransform(-25, new XPoint(A4W * 0.65, A4H * 0.55));
        g.DrawString("PAID", Bold(60), statusBrush, A4W * 0.45, A4H * 0.45, XStringFormats.TopLeft);
        g.Restore(gst);

        // ===== 11. Payment terms =====
        y += MmToPt(16);
        Text(g, "PAYMENT TERMS", Bold(8), navyBrush, contentX, y); y += MmToPt(5);
        Text(g, "Payment due within 30 days. Bank transfer or credit card accepted.",
            Reg(8), Gray, contentX, y);

        // ===== 12. Footer =====
        g.DrawLine(new XPen(accentColor, 1), contentX, A4H - MmToPt(20), contentR, A4H - MmToPt(20));
        g.DrawString("Thank you for your business!", Italic(9), Gray,
            new XRect(sideW, A4H - MmToPt(15), A4W - sideW, MmToPt(8)), XStringFormats.TopCenter);

        Text(g, "Eagle PDF Editor", Reg(7), Gray, contentX, A4H - MmToPt(10));
        TextRight(g, "Page 1 of 1", Reg(7), Gray, contentR, A4H - MmToPt(10));

        SaveAndFinish(doc, "Invoice");
    }
}
