/*
 * Hosts the camera service's combined exposure, lights and resolution panel inside a placeholder.
 * A null camera or a failing call throws inside the try, goes to Utils.HandleException with false
 * and leaves the placeholder unchanged.
 */
using System;
using System.Windows.Controls;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlCombinedCameraTesterTools.xaml
    /// </summary>
    public partial class UserControlCombinedCameraTesterTools : UserControl
    {
        public UserControlCombinedCameraTesterTools()
        {
            InitializeComponent();
        }

        public UserControlCombinedCameraTesterTools(ICameraServiceUi camera)
            : this()
        {
            try
            {
                placeHolderExposure_Lights_Resolution.Content = camera.GetUiElementExposureLightsResolution();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
