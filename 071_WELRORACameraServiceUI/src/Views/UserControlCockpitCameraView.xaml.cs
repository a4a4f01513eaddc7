/*
 * A cockpit preview slot bound to the view model it is given, which gets the Viewbox's new size on
 * every resize.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CameraService.UI.ViewModels;

namespace WELRORA.CameraService.UI.Views
{
    /// <summary>
    /// One preview slot of the cockpit.
    /// </summary>
    public partial class UserControlCockpitCameraView : UserControl
    {
        private readonly ViewModelCockpitCameraView _viewmodel;

        public UserControlCockpitCameraView(ViewModelCockpitCameraView viewmodel)
        {
            InitializeComponent();

            // Held in a field so the size handler needs no cast of DataContext.
            _viewmodel = viewmodel;
            DataContext = viewmodel;
        }

        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _viewmodel.SizeChanged(e.NewSize);
        }
    }
}
