using System.Collections.Generic;
using System.ComponentModel;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// One value as an item of a bindable list (e.g. an editable row of an ObservableCollection):
    /// BoundValue raises PropertyChanged when it changes.
    /// </summary>
    public class ItemClass<T> : INotifyPropertyChanged
    {
        private T _boundValue;

        public T BoundValue
        {
            get { return _boundValue; }
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_boundValue, value))
                {
                    _boundValue = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BoundValue)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
