using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// Base of the bindable models and view models. A property either keeps its value in its own
    /// field (SetProperty(ref field, value)) or in the store of this base
    /// (GetProperty/SetProperty(value)). Change notifications are raised only when a value really
    /// changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Value of a property kept in the store; the default of T until it is first set.
        /// </summary>
        protected T GetProperty<T>([CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
            }
        }

        /// <summary>
        /// Sets a property kept in the store. Returns true when the value changed.
        /// </summary>
        protected bool SetProperty<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                var old = _values.TryGetValue(propertyName, out var stored) ? (T)stored : default(T);
                if (EqualityComparer<T>.Default.Equals(old, value))
                {
                    return false;
                }

                _values[propertyName] = value;
            }

            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets a property kept in its own field. Returns true when the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
