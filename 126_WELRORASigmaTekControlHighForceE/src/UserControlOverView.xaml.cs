/*
 * Code-behind for a summary panel bound to one IPeripheral through its data context. Its menu item
 * opens that peripheral's own control in a separate window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Interaction logic for UserControlOverView.xaml
    /// </summary>
    public partial class UserControlOverView : UserControl
    {
        readonly IPeripheral peripheral;

        public UserControlOverView() => InitializeComponent();
        public UserControlOverView(in IPeripheral peripheral) : this()
        {
            this.peripheral = peripheral;
            this.DataContext = peripheral;
        }

        private void miControlManually_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("miControlManually_Click");

            try
            {
                Window window = Window.GetWindow(this);

                // Window.GetWindow finds the window hosting this panel, which is passed along with
                // the peripheral's UserControl. The title is built from the peripheral's Name.
                Utils.GetSimpleWindowClose("Manually control '" + this.peripheral.Name + "'", this.peripheral.UserControl, window, true).Show();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
