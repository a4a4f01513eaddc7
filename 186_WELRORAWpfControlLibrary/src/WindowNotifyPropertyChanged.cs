/*
 * A Window base class that implements INotifyPropertyChanged, so derived windows can raise change
 * notifications from their property setters.
 */
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.ControlLibrary
{
    public class WindowNotifyPropertyChanged : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
