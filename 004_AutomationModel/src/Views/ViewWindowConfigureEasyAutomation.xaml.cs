/*
 * Dialog for setting the alignment, safe and sample heights through
 * ViewModelConfigureEasyAutomation. Each height has a Refresh handler and a Go To handler. The
 * Refresh handler calls the matching view-model Refresh method and first asks the operator to
 * confirm unless the stage is at the microscope position. The Go To handler awaits the matching
 * GoTo method while the whole window is disabled. Save asks the view model to save and then
 * closes, and Cancel closes without calling Save. Every handler logs the click first and sends
 * exceptions to HandleException so they do not escape the async void methods.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    public partial class ViewWindowConfigureEasyAutomation : Window
    {
        /// <summary>
        /// Holds the same object as DataContext; RefreshConfirmed reads this field, while the
        /// button handlers read DataContext again.
        /// </summary>
        ViewModelConfigureEasyAutomation _viewmodel = null;
        public ViewWindowConfigureEasyAutomation(ViewModelConfigureEasyAutomation viewmodel)
        {
            InitializeComponent();

            _viewmodel = viewmodel;
            DataContext = viewmodel;
        }

        /// <summary>
        /// Returns true at once when CurrentStagePositionIsMicroscope is true. Otherwise it shows
        /// the under-camera warning with Yes as the default button and returns true only for Yes,
        /// so any other answer cancels the refresh.
        /// </summary>
        private bool RefreshConfirmed()
        {
            if (this._viewmodel.CurrentStagePositionIsMicroscope == false)
            {
                MessageBoxResult answer = WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(
                    Window.GetWindow(this), AutomationModel.Resources.WarningRefreshUnderCamera,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, false);
                if (answer != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        private async void ButtonRefreshAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshAlignmentHeight_Click");

            // The operator is asked before any view-model call; declining returns without changing
            // the height.
            if (RefreshConfirmed() == false)
            {
                return;
            }

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                // Refresh handlers leave the window enabled and do no UI work after the await, so
                // the continuation does not need to resume on the UI thread.
                await viewModel.RefreshAlignmentHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private async void ButtonGoToAlignmentHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToAlignmentHeight_Click");
            // Disabling the whole window blocks further clicks, including the other Go To buttons
            // and Save, while the move is awaited.
            this.IsEnabled = false;

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                // ConfigureAwait(true) resumes on the UI thread, which the finally block needs
                // because IsEnabled can only be set from the thread that owns the window.
                await viewModel.GoToAlignmentHeight().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
            finally
            {
                // Runs on success and on failure, so a move that throws never leaves the window
                // disabled.
                this.IsEnabled = true;
            }
        }

        private async void ButtonRefreshSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshSafeHeight_Click");

            if (RefreshConfirmed() == false)
            {
                return;
            }

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                await viewModel.RefreshSafeHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private async void ButtonGoToSafeHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToSafeHeight_Click");
            // Same disable, await and re-enable pattern as ButtonGoToAlignmentHeight_Click.
            this.IsEnabled = false;

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                await viewModel.GoToSafeHeight().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private async void ButtonRefreshSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonRefreshSampleHeight_Click");

            if (RefreshConfirmed() == false)
            {
                return;
            }

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                await viewModel.RefreshSampleHeight().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private async void ButtonGoToSampleHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGoToSampleHeight_Click");
            this.IsEnabled = false;

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                await viewModel.GoToSampleHeight().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");

            try
            {
                // Cancel does not call Save before closing.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");

            try
            {
                var viewModel = DataContext as ViewModelConfigureEasyAutomation;
                // If Save throws, DialogResult and Close are skipped, so the window stays open
                // with its values for another try.
                viewModel.Save();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }
    }
}
