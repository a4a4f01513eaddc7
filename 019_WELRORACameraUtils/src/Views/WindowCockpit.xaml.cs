/*
 * A cockpit window that takes its view model as DataContext before InitializeComponent and
 * maximizes itself once it has loaded.
 */
using System.Windows;
using WELRORA.CameraUtils.ViewModels;

namespace WELRORA.CameraUtils.Views
{
    public partial class WindowCockpit : Window
    {
        public WindowCockpit(ViewModelCockpit viewmodel)
        {
            DataContext = viewmodel;
            InitializeComponent();
        }

        private void MyWindowCockpit_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }
    }
}
