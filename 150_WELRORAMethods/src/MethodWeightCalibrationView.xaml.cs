/*
 * Shows a weight calibration method for editing. The method becomes the DataContext, and a lift
 * detection editor fills its placeholder only when the method has lift detection settings. The
 * pictogram is set on Loaded.
 */
using System.Windows.Controls;
using WELRORA.SharedClasses;

namespace WELRORA.Methods
{
    /// <summary>
    /// Editor of a weight calibration method.
    /// </summary>
    public partial class MethodWeightCalibrationView : UserControl
    {
        public MethodWeightCalibrationView()
        {
            InitializeComponent();
        }

        public MethodWeightCalibrationView(MethodWeightCalibration method) : this()
        {
            DataContext = method;
            if (method.LiftDetection != null)
                placeHolderLiftDetection.Content = new UserControlLiftDetectionParameters(method.LiftDetection);
            Loaded += (s, e) => imageMethodType.Source = method.PictogramForLightBackground;
        }
    }
}
