/*
 * Control for a shear method: it builds its content from the XAML, then keeps the owner window and
 * machine parameters passed to its constructor in fields.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// User control specific to MethodShear; its DataContext is the method.
    /// </summary>
    [ComVisible(false)]
    public partial class UserControlMethodShear : UserControl
    {
        private Window ownerWindow;
        private MachineParameters machineParameters;

        public UserControlMethodShear(Window ownerWindow, MachineParameters machineParameters)
        {
            // Builds the controls declared in the XAML, so it has to run before any code that
            // touches them.
            InitializeComponent();
            this.ownerWindow = ownerWindow;
            this.machineParameters = machineParameters;
        }
    }
}
