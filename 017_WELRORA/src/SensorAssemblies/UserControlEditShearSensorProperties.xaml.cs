/*
 * WPF editor for a shear sensor. The sensor becomes the DataContext, and the general sensor editor
 * is embedded in one placeholder. A touchdown calibration editor goes into a second placeholder
 * only when the sensor has touchdown calibration data. Its unit is set from the touchdown provider
 * type first.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.SensorAssemblies
{
	/// <summary>
	/// Interaction logic for UserControlEditShearSensorProperties.xaml
	/// </summary>
    internal partial class UserControlEditShearSensorProperties : UserControl
	{

		public UserControlEditShearSensorProperties()
		{
			InitializeComponent();
		}
		public UserControlEditShearSensorProperties(WELRORA.CondorSigmaSensor.ShearSensor sensor,
			IUserRightsEvaluator userRightsEvaluator,
			WELRORA.SharedClasses.IMachineParametersSensorsWithFilters machineParameters) : this()
		{
			DataContext = sensor;

			// deal with the background sensor
			placeHolderUIElementBaseSensor.Content = new WELRORA.SharedClasses.UserControlEditSensorProperties(sensor, userRightsEvaluator, machineParameters);

			// deal with the touchdown sensor
			ICalibrationData calibrationData = sensor.CalibrationDataTouchdownSensor;
			if (calibrationData != null)
			{
				// An electrical-contact provider uses newtons per ADC count, and every other
				// provider uses newtons per micron. The unit is set before the editor element is
				// requested.
				calibrationData.CalibrationDataUnit = sensor.TouchdownProviderType == TouchdownProviderType.ElectricalContact
					? CalibrationDataUnitType.NperAdcCount
					: CalibrationDataUnitType.NperMicron;
				placeHolderCalibrationDataTouchdownSensor.Content = calibrationData.GetUIElementCalibrationDataEditProperties();
			}
		}
	}
}
