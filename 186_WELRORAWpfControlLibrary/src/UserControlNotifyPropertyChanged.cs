using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// Base of the user controls that bind their own properties: a UserControl that raises
    /// PropertyChanged. CallerMemberName fills in the calling member's name, so a property setter
    /// can call OnPropertyChanged() without passing a string.
    /// </summary>
    public class UserControlNotifyPropertyChanged : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
