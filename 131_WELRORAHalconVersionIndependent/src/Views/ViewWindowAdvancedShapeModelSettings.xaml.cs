/*
 * Window for advanced shape-model settings; the Close button handler is its only logic.
 */
using System; 
using System.Windows;
using System.Windows.Controls;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using System.Windows.Interop;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.Views
{ 
    public partial class ViewWindowAdvancedShapeModelSettings : Window
    { 
        public ViewWindowAdvancedShapeModelSettings()
        {
            InitializeComponent(); 
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The click is logged before the try block, so it is recorded even if Close throws;
            // failures go to Utils.HandleException.
            Utils45.OperatorLogSend(this, "buttonClose_Click");
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
