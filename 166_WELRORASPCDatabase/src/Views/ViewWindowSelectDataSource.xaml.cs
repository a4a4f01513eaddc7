/*
 * Code-behind for the data-source picker dialog, bound to a ViewModelSelectDataSource that starts
 * loading server names as soon as it is created. The caller reads the view model's Selected value
 * after ShowDialog returns true.
 */
using System;
using System.Windows.Controls;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase.Views
{
    public partial class ViewWindowSelectDataSource
    {
        private ViewModelSelectDataSource _viewmodel;
        public ViewWindowSelectDataSource(ViewModelSelectDataSource viewmodel)
        {
            InitializeComponent();
            this._viewmodel = viewmodel;
            this.DataContext = viewmodel;
        }
        private void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");

            try
            {
                // A true DialogResult tells the opener to apply Selected. Closing any other way
                // leaves the caller's data source unchanged.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
