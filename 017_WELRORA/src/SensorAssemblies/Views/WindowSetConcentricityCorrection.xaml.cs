/*
 * Window for the default concentricity correction steps, which passes its buttons to
 * ViewModelSetConcentricityCorrection. Back closes the window when the view model's Back returns
 * false, and Next closes it when Next returns true.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.SensorAssemblies.ViewModels;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SensorAssemblies.Views
{
    public partial class WindowSetConcentricityCorrection : Window
    {
        ViewModelSetConcentricityCorrection _viewmodel;

        public WindowSetConcentricityCorrection()
        {
            InitializeComponent();
        }

        public WindowSetConcentricityCorrection(ViewModelSetConcentricityCorrection viewmodel)
            : this()
        {
            _viewmodel = viewmodel;

            DataContext = viewmodel;
        }

        /// <summary>
        /// In this async void handler, exceptions from SetRotationAsync are not caught.
        /// </summary>
        private async void BtnSetRotation_Click(object sender, RoutedEventArgs e)
        {
            await _viewmodel.SetRotationAsync();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            if (!_viewmodel.Back())
            {
                // close the window:
                TaskServices.PerformInvokeDispatcherAction(Close, "BtnBack_Click", true);
            }
        }

        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // ConfigureAwait(false) lets the code after the await resume off the UI thread, so the
            // close goes through TaskServices.PerformInvokeDispatcherAction instead of a direct
            // Close call.
            if (await _viewmodel.Next().ConfigureAwait(false))
            {
                //close the window:
                TaskServices.PerformInvokeDispatcherAction(Close, "BtnNext_Click", true);
            }
        }
    }
}
