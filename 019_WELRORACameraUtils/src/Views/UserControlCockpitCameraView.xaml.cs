/*
 * Hosts a cockpit camera view whose view model is supplied by the caller and used as DataContext,
 * and reports every new Viewbox size to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CameraUtils.ViewModels;

namespace WELRORA.CameraUtils.Views
{
    public partial class UserControlCockpitCameraView : UserControl
    {
        private ViewModelCockpitCameraView _viewmodel;

        public UserControlCockpitCameraView(ViewModelCockpitCameraView viewmodel)
        {
            InitializeComponent();

            _viewmodel = viewmodel;
            DataContext = viewmodel;
        }

        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _viewmodel.SizeChanged(e.NewSize);
        }
    }
}
