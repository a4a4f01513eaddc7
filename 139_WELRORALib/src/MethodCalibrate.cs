namespace WELRORA.Lib {
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;

/// <summary>
/// This method can be used to calibrate a measurement unit (load cell).
/// </summary>
[ComVisible(false)]
public class MethodCalibrate : BaseMethod {
	#region PublicMembers

	/// <summary>
	/// Max. expected force, value will be used to scale the force signal prior to
	/// digitization. This setting is propagated to ADC.
	/// </summary>
	/// <remarks>
	/// Type            : double not nullable
	/// Allowed Values  : Any positive value.
	/// </remarks>
	public double expectedForceRange { get; set; }

	/// <summary>
	/// ADC frequency, start ADC with this frequency.
	/// </summary>
	/// <remarks>
	/// Type            : double not nullable
	/// Allowed Values  : Any positive value.
	/// Default Value   : 50.
	/// </remarks>
	public double sampleFrequency { get; set; }
	
	/// <summary>
	/// Passed to the test initialization to null the ADC before the test.
	/// </summary>
	/// <remarks>
	/// Type            : bool not nullable
	/// Allowed Values  : true false.
	/// Default Value   : true.
	/// </remarks>
	public bool nullADCBeforeTest { get; set; }

	/// <summary>
	/// Size of the moving average filter passed to the test initialization.
	/// </summary>
	public int sizeMovingAverageFilter { get; set; }
	
	/// <summary>
	/// Constant speed during testing.
	/// </summary>
	/// <remarks>
	/// Type            : double not nullable
	/// </remarks>
	public double testVelocity { get; set; }

	/// <summary>
	/// Total travel distance/how long to test.
	/// </summary>
	/// <remarks>
	/// Type            : double not nullable
	/// </remarks>
	public double testDistance { get; set; }

	/// <summary>
	/// Speed while stepping back after testing.
	/// </summary>
	/// <remarks>
	/// Type            : double not nullable
	/// Allowed Values  : Any positive value.
	/// </remarks>
	public double stepbackVelocity { get; set; }
	#endregion

	/// <summary>
	/// Default constructor.
	/// </summary>
	public MethodCalibrate()
		: this(null) {}

	/// <summary>
	/// Constructor with the method name.
	/// </summary>
	/// <param name="name">Name of this method as shown to the user on the home screen.</param>
	public MethodCalibrate(string name)
		: base(name) {}

	#region Control
	/// <summary>
	/// Skeleton execution.
	/// </summary>
	/// <param name="simpleTester">Simple tester instance that contains pointers
	/// to all the axis in this system and functions
	/// that operate on these instances.</param>
	/// <param name="measurementUnit">Hardware that contains any
	/// measurement result processing capabilities.</param>
	/// <param name="m">Root instance of all data route outlets between device and the hard drive.</param>
	/// <returns>False if there is no z axis, otherwise true.</returns>
	/// <remarks>
	/// Description:
	/// -Init the test.
	/// -Calibrate over the test distance and store the results.
	/// -Step back and end the test.
	/// </remarks>
	public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit,
		BaseMeasurement m) {
		// The base resets the stop flags and initialises m. m must be non-null even when
		// simpleTester is null.
		base.Exec(simpleTester, measurementUnit, m);
		Utils.DisplayHeader(String.Format(CultureInfo.InvariantCulture,
			"{0}.Exec('{1}')", GetType().Name, Name));
		// With no tester nothing is measured, but the method still returns true.
		if (null != simpleTester) {
			var isStatic = false;
			var measurementUnitForceZ = simpleTester.iAxisZ;

			// A missing Z axis returns false before InitTest, so no test is started and no EndTest
			// or Stepback is needed.
			if (null == measurementUnitForceZ) {
				//No axis present.
				return false;
			}
			// m must be a MeasurementForce (as from the default GetMeasurement). Any other type
			// leaves measurementForce null and throws below.
			var measurementForce = m as MeasurementForce;
			//Currently the method gets priority over the machine
			//configuration data.
			double actualSampleFrequency;
			// sampleFrequency is only requested. The hardware returns the frequency it actually
			// uses, and that value is the one stored.
			simpleTester.InitTest(sampleFrequency,
				out actualSampleFrequency,
				expectedForceRange,
				sizeMovingAverageFilter, nullADCBeforeTest);
			measurementForce.SamplingFrequency = actualSampleFrequency;
			// The Z position is taken before calibration so Stepback can return to it. The trace
			// scales it by 1e6 into µm, for example 0.0012 shows as 1200.00.
			var zPos = simpleTester.ZPos;
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
				"zPos to return to in case of stepback = {0:F2} [µm]",
				zPos * 1e6));
			// The start time is taken after InitTest, so setup time is excluded from the measured
			// duration.
			measurementForce.StartTime = System.DateTime.Now;
			List<ForceResults> forces;
			List<MeasurementEvent> events;
			int peakADCValue, endADCValue;
			double peakForce, endForce;
			simpleTester.Calibrate(testDistance, testVelocity,
				out peakADCValue, out endADCValue, out peakForce, out endForce,
				out forces, out events);
			// PeakValue and EndValue receive raw ADC values, while PeakForce and EndForce receive
			// forces.
			measurementForce.PeakValue = peakADCValue;
			measurementForce.EndValue = endADCValue;
			measurementForce.PeakForce = peakForce;
			measurementForce.EndForce = endForce;
			measurementForce.ForceResults = forces;
			measurementForce.MeasurementEvents = events;
			measurementForce.StopTime = System.DateTime.Now;
			// A calibration run is never graded and always gets result code 0.
			measurementForce.ResultCode = new ResultCode {
				IndexResultCode = 0, Description = "No Grading"
			};
			// Stepback runs before EndTest, so the axis is back at zPos when the test is closed.
			simpleTester.Stepback(zPos, stepbackVelocity);
			simpleTester.EndTest(isStatic);
		}

		// The flush also runs on the path without a tester.
		Trace.Flush();
		return true;
	}
	
	/// <summary>
	/// Custom user control for this type of method.
	/// </summary>
	/// <param name="ownerWindow">WPF window instance, e.g. to open a dialog.</param>
	/// <param name="machineParameters">Instance holding machine dependent properties.</param>
	/// <returns>User control referenced by the corresponding window.</returns>
	public override System.Windows.Controls.UserControl GetUserControlMethod(System.Windows.Window ownerWindow,
		MachineParameters machineParameters) {
		var uc = new UserControlMethodCalibrate(ownerWindow, machineParameters);
		// DataContext is set to this method, so the control's bindings read and write this
		// instance.
		uc.DataContext = this;
		return uc;
	}

	/// <summary>
	/// A sample to hold measurements for this method.
	/// </summary>
	/// <returns>Sample instance.</returns>
	public override BaseSample GetSample() {
		return new SampleForceMeasurements(this);
	}

	/// <summary>
	/// Constant returning an example configuration data.
	/// </summary>
	/// <param name="name">Name of the returned instance.</param>
	/// <returns>The example method.</returns>
	public static MethodCalibrate GetExampleMethod(string name) {
		// 8 lies outside the open interval (20, 400), so the limit is 8 / 10 = 0.8. The distance
		// is five times the velocity (2500e-6 / 500e-6 = 5).
		var expectedForceRange = 8;
		var method = new MethodCalibrate {
			Name = name ?? "Calibrate",
			expectedForceRange = expectedForceRange,
			defaultToolProtectionLimit = GetDefaultToolProtectionLimit(expectedForceRange),
			sampleFrequency = 50.0d,
			nullADCBeforeTest = true,
			sizeMovingAverageFilter = 10,
			testVelocity = 500.0e-6,
			testDistance = 2500.0e-6,
			stepbackVelocity = 1e-3};
		return method;
	}
	#endregion
}
}
