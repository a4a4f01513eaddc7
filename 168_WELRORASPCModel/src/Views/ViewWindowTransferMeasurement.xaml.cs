/*
 * Code-behind for the transfer-measurement window. The constructors bind the given view model as
 * DataContext, and the second constructor also sets the owner window.
 */
using System;
using WELRORA.SPCModel.ViewModels;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewWindowTransferMeasurement
    {
        ViewModelTransferMeasurement _viewmodel;

        public ViewWindowTransferMeasurement(ViewModelTransferMeasurement viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            DataContext = viewmodel;
        }

        public ViewWindowTransferMeasurement(System.Windows.Window owner, ViewModelTransferMeasurement viewmodel) : this(viewmodel)
        {
            Owner = owner;
        }

        private void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The window closes only if Ok completes. If Ok throws, the exception goes to
                // HandleException and the window stays open.
                _viewmodel.Ok();
                Close();
            }
            catch (Exception ex)
            {
                UtilsManaged.Utils.HandleException(ex, false);
            }
        }
    }
}
