/*
 * A modal dialog that shows an image's current width and height in two text boxes. OK parses both
 * and closes with DialogResult true, exposing the values through NewWidth and NewHeight; Cancel
 * closes with false, leaving the initial values.
 */
using System.Windows;

namespace PdfEditor
{
    public partial class ImageResizeDialog : Window
    {
        /// <summary>
        /// Holds the values passed to the constructor until OK parses both boxes successfully.
        /// </summary>
        public double NewWidth { get; private set; }
        public double NewHeight { get; private set; }

        public ImageResizeDialog(double currentWidth, double currentHeight)
        {
            InitializeComponent();
            // ToString and TryParse both use the current culture, so the prefilled text parses
            // back to the same number.
            WidthTextBox.Text = currentWidth.ToString();
            HeightTextBox.Text = currentHeight.ToString();
            NewWidth = currentWidth;
            NewHeight = currentHeight;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes must parse; if either fails, neither property changes.
            if (double.TryParse(WidthTextBox.Text, out double width) &&
                double.TryParse(HeightTextBox.Text, out double height))
            {
                NewWidth = width;
                NewHeight = height;
                // Setting DialogResult on a window shown with ShowDialog closes it.
                DialogResult = true;
            }
            else
            {
                // The dialog stays open so the user can correct the input.
                MessageBox.Show("Please enter valid numbers for width and height.", "Invalid Input");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is held, so it is called only while pressed.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
