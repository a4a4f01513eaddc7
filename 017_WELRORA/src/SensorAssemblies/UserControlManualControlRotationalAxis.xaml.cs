/*
 * WPF control for manual control of a rotational axis. The constructor that takes an axis runs
 * only the default initialization. The clear and set position buttons each just write a
 * description of their call to the trace output.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using WELRORA.SharedClasses;
using WELRORA.CondorSigmaSensor;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SensorAssemblies
{
	/// <summary>
	/// Interaction logic for UserControlManualControlRotationalAxis.xaml
	/// </summary>
    internal partial class UserControlManualControlRotationalAxis : UserControl
	{

		public UserControlManualControlRotationalAxis()
		{
			InitializeComponent();
		}
		public UserControlManualControlRotationalAxis(RotationalAxisMeasurementUnit axis) : this()
		{
		}

        /// <summary>
        /// The description is built from this control and from the name Utils45 returns for the
        /// calling function.
        /// </summary>
        private void btn_ClearPositionClicked(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction()));
        }

        private void btn_SetPositionClicked(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction()));
        }
	}
}
