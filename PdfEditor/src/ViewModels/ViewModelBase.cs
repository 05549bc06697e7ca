/*
 * Gives view models property-change notification: a derived setter calls SetProperty, which stores
 * a new value only when it differs under the type's default equality comparer, and then raises
 * PropertyChanged with the calling member's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PdfEditor.ViewModels
{
    /// <summary>
    /// Base class providing INotifyPropertyChanged plumbing.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is equal, so assigning the same value
        /// again does not trigger bindings.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, Action onChanged, [CallerMemberName] string? propertyName = null)
        {
            if (SetProperty(ref field, value, propertyName))
            {
                // The callback runs only after the field is stored and PropertyChanged has fired.
                onChanged?.Invoke();
                return true;
            }
            return false;
        }
    }
}
