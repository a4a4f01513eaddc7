/*
 * A WPF control that hosts the camera calibration tabs for the camera given through its Camera
 * dependency property. Its constructor loads the XAML and, only when the tab control has a style,
 * sets the header text of four tab items to white; any error there goes to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye
{
    /// <summary>
    /// Interaction logic for UserControlCalibration.xaml
    /// </summary>
    public partial class UserControlCalibrationCamera : UserControl
    {
        // A dependency property in WPF also allows a style to change its value and some other goodies...
        public static readonly DependencyProperty CameraProperty
           = DependencyProperty.Register(nameof(Camera), typeof(uEyeCamera), typeof(UserControlCalibrationCamera), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Assigned by the caller after construction, so the constructor cannot rely on it.
        /// </summary>
        public uEyeCamera Camera
        {
            get => (uEyeCamera)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public UserControlCalibrationCamera()
        {
            InitializeComponent();

            var dummy = new ColorCalibration.ColorCalibrationData();
            
            try
            {
                // The headers are changed only when a style is applied to the tab control.
                if (tabControlCameraCalibration.Style != null)
                {
                    CorrectForegroundColorsTabItemHeadersOnly(new[]
                    {
                        tabItemBrightnessDome,
                        tabItemColorDome,
                        tabItemBrightnessCoax,
                        tabItemObjectDimensions
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sets each given TextBlock's foreground to white; an empty sequence changes nothing.
        /// </summary>
        private static void CorrectForegroundColorsTabItemHeadersOnly(IEnumerable<TextBlock> textBlocks)
        {
            foreach (var item in textBlocks)
            {
                item.Foreground = Brushes.White;
            }
        }
    }
}
