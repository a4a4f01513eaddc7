/*
 * Edits one sensor calibration object by binding to it. The control shows only the coefficient
 * groups that the chosen polynomial type uses.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlSensorCalibrationData.xaml
	/// </summary>
	internal partial class UserControlSensorCalibrationData : UserControl
	{
		private SensorCalibrationData sensorCalibrationData;
		public UserControlSensorCalibrationData(SensorCalibrationData sensorCalibrationData)
		{
			InitializeComponent();
			this.sensorCalibrationData = sensorCalibrationData;
			DataContext = sensorCalibrationData;
		}

		/// <summary>
		/// The visibility rule comes from the bound object's RequiredCalibrationPolynomType, not
		/// from the combo box. First order without offset hides every group. First order shows only
		/// the offset group. Second order adds the second-order group, and third order shows all
		/// three. Any other value leaves the visibility as it was.
		/// </summary>
		private void comboPolynomType_Changed(object sender, SelectionChangedEventArgs e)
		{
			switch (sensorCalibrationData.RequiredCalibrationPolynomType)
			{
				default:
					break;
				case CalibrationPolynomType.firstOrder_no_offset:
					groupSecondOrder.Visibility = Visibility.Collapsed;
					groupThirdOrder.Visibility = Visibility.Collapsed;
					groupOffset.Visibility = Visibility.Collapsed;
					break;
				case CalibrationPolynomType.firstOrder:
					groupSecondOrder.Visibility = Visibility.Collapsed;
					groupThirdOrder.Visibility = Visibility.Collapsed;
					groupOffset.Visibility = Visibility.Visible;
					break;
				case CalibrationPolynomType.secondOrder:
					groupSecondOrder.Visibility = Visibility.Visible;
					groupThirdOrder.Visibility = Visibility.Collapsed;
					groupOffset.Visibility = Visibility.Visible;
					break;
				case CalibrationPolynomType.thirdOrder:
					groupSecondOrder.Visibility = Visibility.Visible;
					groupThirdOrder.Visibility = Visibility.Visible;
					groupOffset.Visibility = Visibility.Visible;
					break;
			}
		}
	}
}
