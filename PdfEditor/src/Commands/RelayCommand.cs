using System;
using System.Windows.Input;

namespace PdfEditor.Commands
{
    /// <summary>
    /// An ICommand that runs a delegate, for the window's key bindings. CanExecute is asked again
    /// whenever WPF re-queries commands (focus, input), so a condition such as "a PDF is open"
    /// is followed without extra notifications.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute();

        public void Execute(object? parameter) => _execute();
    }
}
