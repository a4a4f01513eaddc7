/*
 * Code-behind for the connection-string editing dialog, bound to a ViewModelEditConnectionString.
 * The PasswordBox is not data-bound, so the password is copied in on construction and copied back
 * out before saving. Browse opens the data-source picker and applies its choice through the view
 * model's DataSource setter.
 */
using System;
using System.Windows.Controls;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase.Views
{
    public partial class ViewWindowEditConnectionString
    {
        private ViewModelEditConnectionString _viewmodel;
        public ViewWindowEditConnectionString(ViewModelEditConnectionString viewmodel)
        {
            InitializeComponent();

            this._viewmodel = viewmodel;
            this.DataContext = viewmodel;
            // WPF's PasswordBox.Password is not a dependency property, so it cannot be bound and
            // has to be copied by hand.
            PasswordBox.Password = viewmodel.Password;
        }
        private void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");

            try
            {
                // Copy the typed password before saving, otherwise the loaded value would be
                // written back.
                _viewmodel.Password = PasswordBox.Password;
                _viewmodel.SaveConnectionStringSettings();
                // DialogResult is reached only if saving did not throw. On failure the window
                // stays open so the user can retry.
                this.DialogResult = true;
                this.Close();
            }
            catch (System.Configuration.ConfigurationException ex)
            {
                // A configuration error while saving is reported as a missing-privileges message
                // shown in a message box. The original exception is kept as the inner exception.
                Utils.HandleException(new ConfigurationException("You need administrator privileges to alter the connection string", UtilsManagedApplicationErrors.UnableToSaveConnectionString, ex) { ShowInMessageBox = true });
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void ButtonBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                    var viewmodel = new ViewModelSelectDataSource();
                    var viewwindow = new ViewWindowSelectDataSource(viewmodel)
                    {
                        Owner = this
                    };
                    var result = viewwindow.ShowDialog();
                    if (result == true)
                    {
                        // Assigning through the DataSource setter also updates IsLocalDb and
                        // IntegratedSecurity for the chosen source.
                        _viewmodel.DataSource = viewmodel.Selected;
                    }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
