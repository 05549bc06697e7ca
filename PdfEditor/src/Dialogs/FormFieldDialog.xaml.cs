using System.Globalization;
using System.Windows;
using PdfEditor.Engine;

namespace PdfEditor.Dialogs;

/// <summary>
/// Asks for one form field for FormDesignerService. The position is given in percent of the page
/// from its top-left corner; the caller turns it into PDF points.
/// </summary>
public partial class FormFieldDialog : Window
{
    public sealed class FieldRequest
    {
        /// <summary>0-based; the dialog shows and reads it 1-based.</summary>
        public int PageIndex { get; init; }
        public double XPercent { get; init; }
        public double YPercent { get; init; }
        public double WPercent { get; init; }
        public double HPercent { get; init; }
        public FormDesignerService.FieldKind Kind { get; init; }
        public string Name { get; init; } = "";
        public string? DefaultValue { get; init; }
        public bool IsRequired { get; init; }
        public bool IsReadOnly { get; init; }
        public FormDesignerService.TextFormat Format { get; init; }
        public int MaxLength { get; init; }
        public IEnumerable<string> Options { get; init; } = Array.Empty<string>();
    }

    public FieldRequest? Result { get; private set; }

    /// <summary>
    /// The upper bound for the 1-based page number typed by the user.
    /// </summary>
    private readonly int _pageCount;

    public FormFieldDialog(int pageCount, int currentPageIndex)
    {
        InitializeComponent();
        _pageCount = pageCount;
        PageLabel.Text = $"Page (1-{pageCount})";
        // Written with the invariant culture. int.TryParse in Ok_Click reads it with the current
        // culture.
        PageBox.Text = (currentPageIndex + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parsed with the invariant culture, so "12.5" is accepted everywhere and "12,5" nowhere. Both
    /// 0 and 100 are allowed.
    /// </summary>
    private static bool TryPercent(string text, out double value)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
           && value >= 0 && value <= 100;

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Trimmed first, so a name of only spaces is rejected as missing.
        string name = NameBox.Text.Trim();
        if (name.Length == 0)
        {
            DarkMessageBox.Show("Enter a field name.", "Missing Name",
                MessageBoxButton.OK, MessageBoxImage.Warning, this);
            return;
        }
        // With pageCount 5, only 1 to 5 pass. The value is stored 0-based below.
        if (!int.TryParse(PageBox.Text, out int page) || page < 1 || page > _pageCount)
        {
            DarkMessageBox.Show($"Enter a page between 1 and {_pageCount}.", "Invalid Page",
                MessageBoxButton.OK, MessageBoxImage.Warning, this);
            return;
        }
        // The field must have a size and lie inside the page.
        if (!TryPercent(XBox.Text, out double x) || !TryPercent(YBox.Text, out double y) ||
            !TryPercent(WBox.Text, out double w) || !TryPercent(HBox.Text, out double h) ||
            w <= 0 || h <= 0 || x + w > 100 || y + h > 100)
        {
            // Reached, for example, with X 80 and width 25, because 80 + 25 = 105 goes past the
            // page edge. A width of 0 is also refused.
            DarkMessageBox.Show("Position and size must be percentages that keep the field on the page, with a width and height above 0.",
                "Invalid Position", MessageBoxButton.OK, MessageBoxImage.Warning, this);
            return;
        }
        // 0 passes. Negative or non-numeric text is rejected.
        if (!int.TryParse(MaxLengthBox.Text, out int maxLength) || maxLength < 0)
        {
            DarkMessageBox.Show("Maximum length must be 0 or a positive whole number.", "Invalid Length",
                MessageBoxButton.OK, MessageBoxImage.Warning, this);
            return;
        }

        // The combo items are in the order of the enums.
        Result = new FieldRequest
        {
            PageIndex = page - 1,
            XPercent = x,
            YPercent = y,
            WPercent = w,
            HPercent = h,
            Kind = (FormDesignerService.FieldKind)KindCombo.SelectedIndex,
            Name = name,
            DefaultValue = DefaultBox.Text.Length > 0 ? DefaultBox.Text : null,
            IsRequired = RequiredCheck.IsChecked == true,
            IsReadOnly = ReadOnlyCheck.IsChecked == true,
            Format = (FormDesignerService.TextFormat)FormatCombo.SelectedIndex,
            MaxLength = maxLength,
            Options = OptionsBox.Text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        };
        // Result is set only here, after every check has passed. It stays null on Cancel.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
