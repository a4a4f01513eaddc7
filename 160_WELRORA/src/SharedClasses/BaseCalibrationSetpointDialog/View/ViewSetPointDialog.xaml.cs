/*
 * Code-behind for the set-point dialog window. It loads the XAML, and the OK button closes the
 * window. Any exception from closing goes to Utils.HandleException and does not escape the event
 * handler.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.BaseCalibrationSetpointDialog.View
{
    /// <summary>
    /// Interaction logic for ViewSetPointDialog.xaml
    /// </summary>
    public partial class ViewSetPointDialog : Window
    {
        public ViewSetPointDialog()
        {
            InitializeComponent();
            
        }

        #region Events 
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }
        #endregion
    }
}
