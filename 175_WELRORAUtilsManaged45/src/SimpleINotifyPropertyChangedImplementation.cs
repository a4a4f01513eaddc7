using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// Base of the program's bindable classes: raises <see cref="PropertyChanged"/> for a property
    /// named by the caller, or for the calling property itself.
    /// </summary>
    [Serializable]
    public class SimpleINotifyPropertyChangedImplementation : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
