using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Base of the view models: change notification and the place where a view model creates its
    /// commands (InitCommands, called by the derived constructor).
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates the commands of the view model; the derived constructor calls it.
        /// </summary>
        public virtual void InitCommands()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores value in field and notifies when it differs; returns whether it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
