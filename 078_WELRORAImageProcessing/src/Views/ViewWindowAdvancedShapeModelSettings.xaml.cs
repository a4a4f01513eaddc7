using System.Windows;
using System.Windows.Controls;
using WELRORA.CameraService.Core.Settings;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.ToolInspection.Models.CameraSettings;
using WELRORA.ToolInspection.ViewModels;
using WELRORA.ToolInspection.MachineBehaviour;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.Actions;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowAdvancedShapeModelSettings.xaml
    /// </summary>
    public partial class ViewWindowAdvancedShapeModelSettings : Window
    {
        public ViewWindowAdvancedShapeModelSettings()
        {
            // InitializeComponent builds the window and assigns named fields such as buttonClose;
            // they are null before it runs.
            InitializeComponent();
        }
    }
}
