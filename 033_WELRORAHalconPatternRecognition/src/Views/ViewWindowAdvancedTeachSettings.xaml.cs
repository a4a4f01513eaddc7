/*
 * Code-behind for a WPF window whose only logic is a close button. The handler logs the click and
 * then closes the window, and any exception from Close goes to Utils.HandleException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.ViewModel;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.PatternRecognition.Views
{
    /// <summary>
    /// ViewWindowAdvancedTeachSettings.xaml 的互動邏輯
    /// </summary>
    public partial class ViewWindowAdvancedTeachSettings : Window
    {
        public ViewWindowAdvancedTeachSettings()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The log call comes before the try, so only an exception from Close is caught here.
            Utils45.OperatorLogSend(this, "buttonClose_Click");

            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
