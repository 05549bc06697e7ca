using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PdfEditor.Dialogs;

/// <summary>
/// Stands in for System.Windows.MessageBox in the look of the other dialogs: same arguments,
/// and the MessageBoxResult of the button pressed.
/// </summary>
public partial class DarkMessageBox : Window
{
    private MessageBoxResult _result;

    private DarkMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
        InitializeComponent();
        Title = caption;
        CaptionText.Text = caption;
        MessageText.Text = text;

        // Error, Warning, Information and Question share values with Hand/Stop, Exclamation and
        // Asterisk, so these four cases cover every image; None shows no icon.
        switch (icon)
        {
            case MessageBoxImage.Error: SetIcon("✕", Color.FromRgb(220, 38, 38)); break;
            case MessageBoxImage.Warning: SetIcon("!", Color.FromRgb(234, 179, 8)); break;
            case MessageBoxImage.Information: SetIcon("i", Color.FromRgb(37, 99, 235)); break;
            case MessageBoxImage.Question: SetIcon("?", Color.FromRgb(37, 99, 235)); break;
            default: IconText.Visibility = Visibility.Collapsed; break;
        }

        // Closing with ✕ or Esc gives what MessageBox gives: Cancel where there is one, else No
        // for YesNo, else OK.
        switch (button)
        {
            case MessageBoxButton.OK:
                _result = MessageBoxResult.OK;
                AddButton("OK", MessageBoxResult.OK, isDefault: true, isCancel: true);
                break;
            case MessageBoxButton.OKCancel:
                _result = MessageBoxResult.Cancel;
                AddButton("OK", MessageBoxResult.OK, isDefault: true, isCancel: false);
                AddButton("Cancel", MessageBoxResult.Cancel, isDefault: false, isCancel: true);
                break;
            case MessageBoxButton.YesNo:
                _result = MessageBoxResult.No;
                AddButton("Yes", MessageBoxResult.Yes, isDefault: true, isCancel: false);
                AddButton("No", MessageBoxResult.No, isDefault: false, isCancel: true);
                break;
            case MessageBoxButton.YesNoCancel:
                _result = MessageBoxResult.Cancel;
                AddButton("Yes", MessageBoxResult.Yes, isDefault: true, isCancel: false);
                AddButton("No", MessageBoxResult.No, isDefault: false, isCancel: false);
                AddButton("Cancel", MessageBoxResult.Cancel, isDefault: false, isCancel: true);
                break;
        }
    }

    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button,
        MessageBoxImage icon, Window? owner = null)
    {
        var box = new DarkMessageBox(text, caption, button, icon);
        // Like MessageBox, with no owner given the box belongs to the active window, if any.
        owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        if (owner != null)
        {
            box.Owner = owner;
            box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        box.ShowDialog();
        return box._result;
    }

    private void SetIcon(string glyph, Color color)
    {
        IconText.Text = glyph;
        IconText.Foreground = new SolidColorBrush(color);
    }

    private void AddButton(string label, MessageBoxResult result, bool isDefault, bool isCancel)
    {
        var btn = new Button
        {
            Content = label,
            Width = 80,
            Margin = new Thickness(8, 0, 0, 0),
            IsDefault = isDefault,
            IsCancel = isCancel
        };
        btn.Click += (s, e) => { _result = result; Close(); };
        ButtonPanel.Children.Add(btn);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
