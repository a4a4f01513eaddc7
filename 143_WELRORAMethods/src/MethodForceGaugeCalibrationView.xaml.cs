/*
 * WPF view for a force gauge calibration method: it binds the method as its data context, shows a
 * time unit label and the method's pictogram.
 */
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods
{
    /// <summary>
    /// Логика взаимодействия для MethodForceGaugeCalibrationView.xaml
    /// </summary>
    public partial class MethodForceGaugeCalibrationView : UserControl
    {
        public MethodForceGaugeCalibrationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that InitializeComponent creates tbNullTime and imageMethodType
        /// before they are set.
        /// </summary>
        public MethodForceGaugeCalibrationView(MethodForceGaugeCalibration method)
            : this()
        {
            DataContext = method;

            tbNullTime.Text = UnitTimePreset.Unit;

            imageMethodType.Source = method.PictogramForLightBackground;
        }
    }
}
