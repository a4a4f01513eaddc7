/*
 * Code-behind for a threshold-selection control with two radio-button groups, each forwarding its
 * checked Threshold to the ViewModelThreshold held in DataContext. Each handler logs its own name,
 * passes the bound Threshold to the matching view-model method, and sends any exception to
 * Utils.HandleException.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Controls; 
using WELRORA.Halcon.VersionIndependent.ViewModels;

namespace WELRORA.Halcon.VersionIndependent.Views
{
    /// <summary>
    /// ViewThreshold.xaml
    /// </summary>
    public partial class ViewThreshold : UserControl
    {
        public ViewThreshold()
        {
            InitializeComponent();
        }

        private void rbThreshold1_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "rbThreshold1_Checked");
            try
            {
                // If the sender is not a RadioButton or DataContext is not a ViewModelThreshold,
                // the as cast yields null and the next call throws, which the catch handles.
                RadioButton rb = sender as RadioButton;
                (DataContext as ViewModelThreshold).Threshold1Checked(rb.DataContext as Threshold);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void rbThreshold2_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "rbThreshold2_Checked");
            try
            {
                RadioButton rb = sender as RadioButton;
                (DataContext as ViewModelThreshold).Threshold2Checked(rb.DataContext as Threshold);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    }
}
