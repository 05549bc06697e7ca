/*
 * Handlers of the inline text-entry widget: formatting toggles, focus tracking, colour swatches
 * and commit. A lost focus does not commit at once; it clears _focusInsideWidget and queues a
 * check at ContextIdle. Focus handlers of the widget's own controls set the flag back first, so
 * moving to a toolbar control does not commit. Commit, Done and Escape share the committed flag,
 * so at most one outcome happens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PdfEditor
{
    public partial class MainWindow
    {
        /// <summary>
        /// State and handlers of the inline text-entry widget shown while placing a text annotation.
        /// </summary>
        private sealed partial class TextEntryWidgetState
        {
            // Set by a swatch; a colour picked in the widget wins over the one captured when it opened.
            internal Brush? pickedBrush;

            internal void ItalicButton_Unchecked(object sender, RoutedEventArgs e)
            {
                // Restores the unpressed grey look of the italic button.
                textBox.FontStyle = FontStyles.Normal;
                italicBtn.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                italicBtn.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            }

            internal void UnderlineButton_Checked(object sender, RoutedEventArgs e)
            {
                textBox.TextDecorations = TextDecorations.Underline;
                underlineBtn.Background = new SolidColorBrush(Color.FromRgb(59, 130, 246));
            }

            internal void UnderlineButton_Unchecked(object sender, RoutedEventArgs e)
            {
                // A null value removes all decorations from the text box.
                textBox.TextDecorations = null;
                underlineBtn.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            }

            internal void FocusTextBox()
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }

            internal void FontCombo_DropDownClosed(object sender, EventArgs e)
            {
                // The flag plus a refocus queued at Input priority return typing to the text box
                // once the drop-down has finished closing.
                _focusInsideWidget = true;
                owner.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(RefocusAfterFontChange));
            }

            internal void RefocusAfterFontChange()
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }

            /// <summary>
            /// Focus moving to a toolbar control re-sets the flag before the pending ContextIdle
            /// check runs, so no commit occurs.
            /// </summary>
            internal void BoldButton_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void ItalicButton_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void UnderlineButton_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void FontCombo_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void SizeCombo_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void ColorButton_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void Toolbar_GotFocus(object sender, RoutedEventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void FontCombo_DropDownOpened(object sender, EventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void SizeCombo_DropDownOpened(object sender, EventArgs e)
            {
                _focusInsideWidget = true;
            }

            internal void SizeCombo_DropDownClosed(object sender, EventArgs e)
            {
                _focusInsideWidget = true;
                // Same deferred refocus as after a font change.
                owner.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(RefocusAfterSizeChange));
            }

            internal void RefocusAfterSizeChange()
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }

            internal void ColorPopup_Closed(object sender, EventArgs e)
            {
                // Same deferred refocus as after a font change.
                _focusInsideWidget = true;
                owner.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(RefocusAfterColorPopup));
            }

            internal void RefocusAfterColorPopup()
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }

            internal void FocusTextBoxInitially()
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }

            /// <summary>
            /// Removes the widget and turns its text into an interactive text annotation.
            /// Runs at most once.
            /// </summary>
            internal void Commit()
            {
                // Done, the deferred lost-focus check and Escape all respect this flag, so a
                // second call does nothing.
                if (committed) return;
                committed = true;

                // Whitespace-only input trims to empty, and the widget then closes without
                // creating an annotation.
                string text = textBox.Text.Trim();
                string fontFamily = "Segoe UI";
                // Falls back to "Segoe UI" unless the selected item is a ComboBoxItem with string
                // content.
                if (fontCombo.SelectedItem is ComboBoxItem item && item.Content is string name)
                    fontFamily = name;
                // The size is read from the text box rather than from the size combo.
                double fontSize = textBox.FontSize;
                // A null IsChecked counts as not bold or not italic.
                bool bold = boldBtn.IsChecked.GetValueOrDefault();
                bool italic = italicBtn.IsChecked.GetValueOrDefault();

                // The widget is removed before the empty check, so it closes whether or not an
                // annotation follows.
                owner.AnnotationCanvas.Children.Remove(outerBorder);
                if (string.IsNullOrEmpty(text)) return;

                // A swatch colour picked in the widget takes precedence over capturedBrush.
                owner.CreateInteractiveTextAnnotation(text, position, pickedBrush ?? capturedBrush, fontSize, fontFamily, bold, italic);
            }

            internal void DoneButton_Click(object sender, RoutedEventArgs e)
            {
                Commit();
            }

            internal void TextBox_LostFocus(object sender, RoutedEventArgs e)
            {
                // ContextIdle runs after Input-priority work, so a control that gains focus can
                // reset the flag first; clicking Bold, for example, clears the flag, Bold's
                // GotFocus sets it again and the check skips the commit.
                _focusInsideWidget = false;
                owner.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(CommitIfFocusLeftWidget));
            }

            internal void CommitIfFocusLeftWidget()
            {
                if (!_focusInsideWidget && !committed)
                    Commit();
            }

            internal void TextBox_KeyDown(object sender, KeyEventArgs ke)
            {
                // Escape discards the entry without creating an annotation.
                if (ke.Key == Key.Escape)
                {
                    // Setting committed without committing makes any deferred check that is still
                    // queued do nothing.
                    committed = true;
                    owner.AnnotationCanvas.Children.Remove(outerBorder);
                }
            }
        }

        /// <summary>
        /// Handler for one color swatch of the text-entry widget's color popup.
        /// </summary>
        private sealed class ColorSwatchClick
        {
            public string capturedHex;
            public TextEntryWidgetState widget;

            internal void Swatch_MouseLeftButtonDown(object sender, MouseButtonEventArgs me)
            {
                // The hex string held by this swatch is turned into a brush, which is then applied
                // to the text, the picked colour, the underline bar and the window's
                // _selectedBrush.
                var brush = (Brush)new BrushConverter().ConvertFromString(capturedHex);
                widget.textBox.Foreground = brush;
                widget.pickedBrush = brush;
                widget.colorUnderline.Background = brush;
                widget.owner._selectedBrush = brush;
                widget.colorPopup.IsOpen = false;
                me.Handled = true;
                // The flag is set so the lost focus caused by clicking the popup does not commit,
                // and the refocus is queued until the popup has closed.
                widget._focusInsideWidget = true;
                widget.owner.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    widget.textBox.Focus();
                    Keyboard.Focus(widget.textBox);
                }));
            }
        }
    }
}
