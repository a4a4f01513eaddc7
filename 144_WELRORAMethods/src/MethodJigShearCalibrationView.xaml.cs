/*
 * Shows a jig shear calibration method for editing. The method is the data context, its touchdown
 * and lift detection settings fill two placeholders only when they are set, and its pictogram is
 * set once the control has loaded.
 */
using System.Windows.Controls;
using WELRORA.SharedClasses;

namespace WELRORA.Methods
{
    /// <summary>
    /// Editor of a jig shear calibration method.
    /// </summary>
    public partial class MethodJigShearCalibrationView : UserControl
    {
        public MethodJigShearCalibrationView()
        {
            InitializeComponent();
        }

        public MethodJigShearCalibrationView(MethodJigShearCalibration method) : this()
        {
            DataContext = method;
            if (method.TouchdownParameters != null)
                placeHolderTouchdownParameters.Content = method.TouchdownParameters.GetUiElementTouchdownParameters();
            if (method.LiftDetection != null)
                placeHolderLiftDetection.Content = new UserControlLiftDetectionParameters(method.LiftDetection);
            Loaded += (s, e) => imageMethodType.Source = method.PictogramForLightBackground;
        }
    }
}
