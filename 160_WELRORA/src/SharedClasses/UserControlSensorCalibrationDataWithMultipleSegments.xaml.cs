/*
 * Edits calibration data that has multiple segments, through data binding only.
 */
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlSensorCalibrationDataWithMultipleSegments.xaml
	/// </summary>
	public partial class UserControlSensorCalibrationDataWithMultipleSegments : UserControl
	{
		public UserControlSensorCalibrationDataWithMultipleSegments()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() runs InitializeComponent before the data object becomes the
		/// DataContext.
		/// </summary>
		public UserControlSensorCalibrationDataWithMultipleSegments(SensorCalibrationDataWithMultipleSegments sensorCalibrationDataWithMultipleSegments) : this()
		{
			DataContext = sensorCalibrationDataWithMultipleSegments;
		}
	}
}
