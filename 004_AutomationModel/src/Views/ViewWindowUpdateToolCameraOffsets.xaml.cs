using System.Windows;
using System.Windows.Controls;
using AutomationModel.Helpers;
using WELRORA.SharedClasses;
using WELRORA.CameraService.UI.Helper;

namespace AutomationModel.Views
{
    public partial class ViewWindowUpdateToolCameraOffsets : Window, IView
    {
        /// <summary>
        /// Builds the window declared as an IView; the caller sets the DataContext.
        /// </summary>
        public ViewWindowUpdateToolCameraOffsets()
        {
            InitializeComponent();
        }
    }
}
