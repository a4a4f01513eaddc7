using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// The vEye-specific settings of a camera: its serial number and a gain fader for each gain
    /// channel the camera supports.
    /// </summary>
    public partial class UserControlVEye : UserControl
    {
        public UserControlVEye(CameraApiImplWithvEye camera, IUserRightsEvaluator userRightsEvaluator)
        {
            InitializeComponent();
            DataContext = camera;
            if (camera.MyGainInfos != null)
            {
                foreach (var myGainInfo in camera.MyGainInfos)
                {
                    if (myGainInfo.Supported)
                    {
                        stackPanelGains.Children.Add(new UserControlGainFader(camera, myGainInfo, true));
                    }
                }
            }
        }
    }
}
