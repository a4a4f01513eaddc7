/*
 * Code-behind for the AOI overview window, passing button clicks to the ViewModelAOIOverView in
 * its DataContext. Each handler logs the operator action before doing anything and sends any
 * exception to Utils.HandleException. OK sets DialogResult so that AOIOverViewDialog collects the
 * changed measurements, while Cancel only closes the window.
 */
namespace WELRORA.SharedClasses.AOIOverView.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.SharedClasses.AOIOverView.ViewModels;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class ViewAOIOverView : Window
    {
        public ViewAOIOverView()
        {
            this.InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Setting DialogResult to true makes ShowDialog return true, and that is the
                // signal AOIOverViewDialog checks before it reads the changed measurements.
                this.DialogResult = true;
                this.Close();
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The window closes without a DialogResult, so ShowDialog returns false and the
                // caller gets no changed measurements.
                this.Close();
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                (this.DataContext as ViewModelAOIOverView)?.ZoomIn();
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                (this.DataContext as ViewModelAOIOverView)?.ZoomOut();
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void ViewAOIMeasurementButton_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                Button button = sender as Button;
                ViewModelAOIOverView parentVM = this.DataContext as ViewModelAOIOverView;
                // Each measurement button takes the row's ViewModelAOIMeasurement as its
                // DataContext, and that identifies which measurement to open.
                ViewModelAOIMeasurement clickedMeasurement = button.DataContext as ViewModelAOIMeasurement;

                // A click does nothing when the window has no ViewModelAOIOverView as its
                // DataContext.
                if (parentVM == null)
                    return;

                parentVM.ShowMeasurementAOI(this, clickedMeasurement);
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }

        }

        private void ButtonSaveAsImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            var viewModel = this.DataContext as ViewModelAOIOverView;
            
            try
            {
                // The image is rendered at 100 % zoom so its size does not depend on the zoom the
                // operator is using.
                viewModel?.Zoom100Percent();
                viewModel?.SaveControlAsImage(viewBox);
            }
            catch (System.Exception exc)
            {
                Utils.HandleException(exc);
            }
            finally
            {
                // The restore is in finally so the operator's zoom comes back even if saving the
                // image throws.
                viewModel?.RestoreZoomFactor();
            }
        }
    }
}
