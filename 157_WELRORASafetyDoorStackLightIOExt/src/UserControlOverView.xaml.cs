/*
 * A WPF user control built from its XAML; the second constructor also makes the given peripheral
 * the DataContext for the control's bindings.
 */
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public partial class UserControlOverView : UserControl
    {
        public UserControlOverView()
        {
            InitializeComponent();
        }

        public UserControlOverView(in IPeripheral peripheral) : this()
        {
            DataContext = peripheral;
        }
    }
}
