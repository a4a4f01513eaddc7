/*
 * Code-behind for the SPC warnings view. When the view loads, it re-syncs its ViewModelSPCWarnings
 * data context with the method. The Add and Delete buttons log the operator action and forward it
 * to that view model, and any exception is reported through the shared handler instead of
 * escaping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.SharedClasses.SPCWarnings.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.SPCWarnings.Views
{
    /// <summary>
    /// Interaction logic for ViewSPCWarnings.xaml
    /// </summary>
    public partial class ViewSPCWarnings : UserControl
    {
        public ViewSPCWarnings()
        {
            InitializeComponent();

            // Loaded can fire again when the control is attached again, so the sync also picks up
            // definitions that changed after the view model was built.
            Loaded += (s, e) => 
            {
                ViewModelSPCWarnings viewmodel = DataContext as ViewModelSPCWarnings;

                if (viewmodel != null)
                {                    
                    viewmodel.SyncViewModelSPCWarningsWithMethod();
                }
            };

        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonAdd_Click");
            try
            {
                // With a data context of another type, the click does nothing beyond the log
                // entry.
                ViewModelSPCWarnings viewmodel = DataContext as ViewModelSPCWarnings;
                if (viewmodel != null)
                {                    
                    viewmodel.AddWarning();
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonDelete_Click");
            try
            {
                ViewModelSPCWarnings viewmodel = DataContext as ViewModelSPCWarnings;
                if (viewmodel != null)
                {
                    viewmodel.DeleteWarning();
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }
    }
}
