using System.Windows;
using System.Windows.Input;
using PdfEditor.Licensing;

namespace PdfEditor.Dialogs
{
    /// <summary>
    /// Asks for an activation code and activates this machine with the licence service.
    /// <see cref="Result"/> holds the outcome of the last attempt; the dialog closes with true
    /// only for a valid licence.
    /// </summary>
    public partial class ActivationDialog : Window
    {
        public LicenseStatus? Result { get; private set; }

        public ActivationDialog(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
            CodeTextBox.Focus();
        }

        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            ActivateButton.IsEnabled = false;
            StatusText.Text = "Activating...";
            Result = await LicenseGuard.ActivateAsync(CodeTextBox.Text);
            ActivateButton.IsEnabled = true;
            if (Result.IsValid)
            {
                DialogResult = true;
                return;
            }
            StatusText.Text = Result.Error ?? "Activation failed.";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
