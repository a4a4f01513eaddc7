/*
 * Runs a pull test on the tester's Z axis for one force measurement, and supplies the settings
 * screen, the sample container and two preset configurations for it. Exec lets the base class fill
 * its members, initialises the tester with the sampling settings, records the Z position, runs
 * Pull with the fallback and non-destructive options, and copies the results into the measurement.
 * It then steps back to the recorded position if that option is enabled and ends the test. The
 * public properties are the settings Exec reads and also the binding source of the settings
 * control.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	//============================================================================================================
	#region public class MethodPull : BaseMethod
	[ComVisibleAttribute(false)]
	public class MethodPull : BaseMethod
	{
		//============================================================================================================
		#region public properties
		public double expectedForceRange { get; set; }
		/// <summary>
		/// Requested rate only; InitTest reports the rate the tester actually uses, and that one is
		/// stored on the measurement.
		/// </summary>
		public double sampleFrequency { get; set; }
		public bool nullADCBeforeTest { get; set; }
		public int sizeMovingAverageFilter { get; set; }

		public double testVelocity { get; set; }

		public double testDistance { get; set; }
		
		public bool EnableLoopheight { get; set; }
		public TouchdownParameters touchdownParameters { get; set; }
		
		public bool EnableFallback { get; set; }
		public FallbackParameters fallbackParameters { get; set; }
		
		public bool EnableStepback { get; set; }
		/// <summary>
		/// Read only after the pull, and only when EnableStepback is set and this is not null;
		/// otherwise the axis stays where Pull left it.
		/// </summary>
		public StepbackParametersZ stepbackParameters { get; set; }

		public bool EnableNonDestructive { get; set; }
		public NonDestructiveParameters nonDestructiveParameters { get; set; }

		public SPCSettings SpcSettings { get; set; }
		#endregion
		
		//============================================================================================================
		#region public constructors
		public MethodPull()
			:this(null)
		{ }
		
		public MethodPull(string name)
			:base(name)
		{
		}
		#endregion public constructors
		
		//============================================================================================================
		#region Exec
		public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit, BaseMeasurement m)
		{
			base.Exec(simpleTester, measurementUnit, m);	// fill base member variables
			
			Utils.DisplayHeader(String.Format(CultureInfo.InvariantCulture, "{0}.Exec('{1}')", GetType().Name, Name));

			// With no tester nothing is measured, yet Exec still flushes the trace and returns
			// true; false is returned only when the tester has no Z axis.
			if (simpleTester != null)
			{
				bool fullInit = false;
				
				IAxisLinear iAxisZ = simpleTester.iAxisZ;
				if (iAxisZ == null)
					return false;
				
				// m must be a MeasurementForce: for any other type the cast gives null and the
				// first property write below throws a NullReferenceException.
				MeasurementForce measurementForce = m as MeasurementForce;
				
				// init tester
				double realSamplingFrequency;
				simpleTester.InitTest(sampleFrequency, out realSamplingFrequency, expectedForceRange, sizeMovingAverageFilter, nullADCBeforeTest);
				measurementForce.SamplingFrequency = realSamplingFrequency;
				
				// Captured before the pull so the stepback can return to this height; ZPos is in
				// metres, as the 1e6 factor for micrometres in the trace shows.
				double zPos = simpleTester.ZPos;
				Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "zPos to return to in case of stepback = {0:F2} [µm]", zPos * 1e6));
				
				// StartTime and StopTime bracket only the Pull call, not the initialisation or the
				// stepback.
				measurementForce.StartTime = DateTime.Now;
				
				// execute test
				int peakValue;
				int endValue;
				double peakForce;
				double endForce;
				List<ForceResults> forceResults;
				List<MeasurementEvent> measurementEvents;
				// Every result of the pull comes back through out parameters and is copied
				// unchanged into the measurement.
				simpleTester.Pull(testDistance, testVelocity, 
				                  EnableFallback, fallbackParameters,
				                  EnableNonDestructive, nonDestructiveParameters,
				                  out peakValue, out endValue, out peakForce, out endForce, 
				                  out forceResults, out measurementEvents);
				measurementForce.PeakValue = peakValue;
				measurementForce.EndValue = endValue;
				measurementForce.PeakForce = peakForce;
				measurementForce.EndForce = endForce;
				measurementForce.ForceResults = forceResults;
				measurementForce.MeasurementEvents = measurementEvents;
				
				// Set right after Pull returns; the result code that follows is fixed at index 0,
				// "No Grading", so no pass or fail is derived from the forces.
				measurementForce.StopTime = DateTime.Now;
				
				// grading
				measurementForce.ResultCode = new ResultCode() { IndexResultCode = 0, Description = "No Grading" };
				
				// move to upper part
				if (EnableStepback && (stepbackParameters != null))
				{
					simpleTester.Stepback(zPos, stepbackParameters.velocityZ);
				}
				
				// fullInit is never set to true in this method, so EndTest always gets false.
				simpleTester.EndTest(fullInit);
			}
			
			Trace.Flush();
			return true;
		}
		#endregion Exec
		
		//============================================================================================================
		#region public class methods
		public override UserControl GetUserControlMethod(Window ownerWindow, MachineParameters machineParameters)
		{
			// Setting this method as the data context makes the control's bindings resolve against
			// this instance.
			UserControl userControlMethodPull = new UserControlMethodPull(ownerWindow, machineParameters);
			userControlMethodPull.DataContext = this;
			return userControlMethodPull;
		}
		#endregion
		
		//============================================================================================================
		#region public wrapper methods for sample
		public override BaseSample GetSample()
		{
			return new SampleForceMeasurements(this);
		}
		#endregion
		
		//============================================================================================================
		#region public static class methods
		public static MethodPull GetExampleMethod(string name)
		{
			// The 8 set here feeds three values: the stored range, the nominal force of the first
			// preferred sensor and the default tool protection limit.
			double expectedForceRange = 8;

			// A null name falls back to the preset name; the fallback block is filled in but
			// switched off, while loop height, stepback and non-destructive mode are on.
			MethodPull method = new MethodPull
			{
				Name = (name == null) ? "Pulltest non-destructive" : name,
				NamesUserTables = new List<string>{"Bond", "Substrate"},

				PreferredMeasurementUnits = new List<MeasurementUnitRequirements> {
					new MeasurementUnitRequirements {
						PreferredSensor = new SensorRequirements {
							SensorType = SensorType.HighSensitive, NominalForce = expectedForceRange
						}
					},
					new MeasurementUnitRequirements {
						MuType = MeasurementUnitType.Revolving,
						PreferredSensor = new SensorRequirements {
							SensorType = SensorType.HighSensitive, SerialNumber=""
						}
					}
				},
				expectedForceRange = expectedForceRange,
				defaultToolProtectionLimit = BaseMethod.GetDefaultToolProtectionLimit(expectedForceRange),
				sampleFrequency = 250,
				nullADCBeforeTest = true,
				sizeMovingAverageFilter = 4,
				testVelocity = 0.5e-3,
				testDistance = 0.0025,
				
				EnableLoopheight = true,
				touchdownParameters = TouchdownParameters.GetGeneralPurposeDefaults(),
				
				EnableFallback = false,
				fallbackParameters = new FallbackParameters {
					ForceDifference = 1,
					OvertravelDistance = 0,
					EnableCleanSurface = false,
					cleanSurfaceParameters = new CleanSurfaceParameters {
						Velocity = 2.5e-3
					}
				},
				
				EnableStepback = true,
				stepbackParameters = new StepbackParametersZ {
					velocityZ = 1e-3
				},
				
				EnableNonDestructive = true,
				nonDestructiveParameters = new NonDestructiveParameters {
					force = 1,
					holdTime=1.0
				}
			};
			return method;
		}
		
		public static MethodPull GetExampleMethodDestructive(string name)
		{
			// Same preset as GetExampleMethod except that non-destructive mode is turned off;
			// every other setting, including the name rule, is kept.
			MethodPull method = GetExampleMethod(name);
			method.EnableNonDestructive = false;
			
			return method;
		}
		#endregion public static class methods
	}
	#endregion public class MethodPull : BaseMethod
}
