using System.Windows;
using WELRORA.CameraService.UI.ViewModels;

namespace WELRORA.CameraService.UI.Views
{
    /// <summary>
    /// The cockpit: six camera previews on one screen.
    /// </summary>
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

        private void MyWindowCockpit_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the layout and lets the cockpit be opened again.
            ((ViewModelCockpit) DataContext).ClosingCommand.Execute(this);
        }
    }
}
