/*
 * Window that edits the minimum operator level allowed to clear each error, through a list view
 * model, with an add panel bound to a view model of its own. Each button first logs the operator
 * action, then hands the add panel's selection, a delete or a save to the list view model. Only a
 * save that throws nothing closes the window with a true result.
 */
using System;
using System.Windows;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma.Views
{
    /// <summary>
    /// Edits the error overrides: which operator level at least may clear an error. Changes are kept only on Save.
    /// </summary>
    public partial class ViewWindowErrorClearingPermissions : Window
    {
        private readonly ViewModelErrorClearingPermissions _viewModel = new ViewModelErrorClearingPermissions();
        private readonly ViewModelAddErrorClearingPermission _addViewModel = new ViewModelAddErrorClearingPermission();

        public ViewWindowErrorClearingPermissions()
        {
            InitializeComponent();
            DataContext = _viewModel;
            // The add panel gets its own DataContext, so its bindings read the chosen error and
            // level from the add view model, not from the list.
            panelAdd.DataContext = _addViewModel;
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // A null or empty error is ignored, so Add is never called without a chosen error.
            if (!string.IsNullOrEmpty(_addViewModel.SelectedError))
            {
                _viewModel.Add(_addViewModel.SelectedError, _addViewModel.SelectedOperatorLevel);
            }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            _viewModel.Delete();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                _viewModel.Save();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On an exception, DialogResult stays unset and the window remains open, so the
                // operator can retry the save.
                Utils.HandleException(ex);
            }
        }
    }
}
