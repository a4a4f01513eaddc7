/*
 * WPF control for the serial-port exporter that saves Settings.Default when it is unloaded or when
 * the application exits. It subscribes to Application.Exit only while it is loaded, so a control
 * that has already been unloaded no longer saves at shutdown.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCExport
{
    /// <summary>
    /// Interaction logic for UserControlSerialPortSPCExporter.xaml
    /// </summary>
    public partial class UserControlSerialPortSPCExporter : UserControl
    {
        public UserControlSerialPortSPCExporter()
        {
            this.InitializeComponent();

            this.Loaded += (s, e) =>
            {
                System.Windows.Application.Current.Exit += this.Current_Exit;
            };
            this.Unloaded += (s, e) =>
            {
                Utils45.LogStartBackgroundTask(this);
                // Unsubscribing here removes the application's reference to this control, so it
                // can be collected after it is unloaded.
                System.Windows.Application.Current.Exit -= this.Current_Exit;
                try
                {
                    Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    // A failed save is logged and ignored so that unloading is not interrupted.
                    Utils.HandleException(ex);
                    // Swallow exception
                }
            };
        }

        void Current_Exit(object sender, ExitEventArgs e)
        {
            Utils45.LogStartBackgroundTask(this);
            try
            {
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                // Swallow exception
            }
        }
    }
}
