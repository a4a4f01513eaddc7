/*
 * Describes a pull test: its settings, how one pull runs on a tester and is recorded in a force
 * measurement, its editor control and sample type, and example configurations. Exec is the run
 * path. GetSample returns the SampleForceMeasurements that collects its results.
 * GetExampleMethodDestructive reuses GetExampleMethod with one flag changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.ResultCodesCore;

namespace WELRORA.Lib
{
	public class MethodPull : BaseMethod
	{
        // Properties
        public double expectedForceRange { get; set; }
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
		public StepbackParametersZ stepbackParameters { get; set; }
		public bool EnableNonDestructive { get; set; }
		public NonDestructiveParameters nonDestructiveParameters { get; set; }
		public SPCSettings SpcSettings { get; set; }               

		// Methods
		public MethodPull():this(null) {}
		public MethodPull(string name) : base(name) {}

		/// <summary>
		/// Returns false only when the tester has no Z axis. With no tester it does nothing beyond
		/// the header and the trace flush, and still returns true, as it does after a completed
		/// pull.
		/// </summary>
		public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit, BaseMeasurement m)
		{
			base.Exec(simpleTester, measurementUnit, m);

			Utils.DisplayHeader(string.Format(CultureInfo.InvariantCulture, "{0}.Exec(\'{1}\')", GetType().Name, Name));

			if (simpleTester != null)
			{
				const bool endTest = false;

				var iAxisZ = simpleTester.iAxisZ;                                        // Z = vertical   axis
				if (iAxisZ == null) return false;

				var measurementForce = m as MeasurementForce;

			    double samplingFrequency;

			    // The tester may not use the requested rate, so the rate it reports back is the
			    // one stored on the measurement.
			    simpleTester.InitTest(sampleFrequency, out samplingFrequency, expectedForceRange, sizeMovingAverageFilter, nullADCBeforeTest);
			    measurementForce.SamplingFrequency = samplingFrequency;
			    // Captured before the pull moves the axis, so a stepback can return to this
			    // height. The trace below converts metres to micrometres: 0.0012 is logged as
			    // 1200.00.
			    var zPos = simpleTester.ZPos;

				Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "zPos to return to in case of stepback = {0:F2} [µm]", 1e+6 * zPos));

				measurementForce.StartTime = DateTime.Now;
				ResultCode resultCode;
				simpleTester.Pull(testDistance, testVelocity, EnableFallback, fallbackParameters, EnableNonDestructive, nonDestructiveParameters, out int peakValue, out int endValue, out double peakForce, out double endForce, out List<ForceResults> forceResults, out List<MeasurementEvent> measurementEvents);
				measurementForce.PeakValue			= peakValue;
				measurementForce.EndValue 			= endValue;
				measurementForce.PeakForce 		= peakForce;
				measurementForce.EndForce 			= endForce;
				measurementForce.ForceResults 		= forceResults;
				measurementForce.MeasurementEvents 	= measurementEvents;
				measurementForce.StopTime 			= DateTime.Now;
				// No grading is done here, so every pull gets result index 0.
				measurementForce.ResultCode = resultCode = new ResultCode { IndexResultCode = 0, Description = "No Grading" };

				// A stepback needs both the flag and a parameter object; otherwise the axis stays
				// where the pull left it.
				if (EnableStepback && stepbackParameters != null)
					simpleTester.Stepback(zPos, stepbackParameters.velocityZ);

				// Called after the pull and any stepback, pairing with the earlier InitTest call.
				simpleTester.EndTest(endTest);
			}

			Trace.Flush();

			return true;
		}
         public override UserControl GetUserControlMethod(Window ownerWindow, MachineParameters machineParameters)
          {
               var method = new UserControlMethodPull(ownerWindow, machineParameters);
               method.DataContext = this;
               return method;
          }
          public override BaseSample GetSample()
          {
              return new SampleForceMeasurements(this);
          }
          static public MethodPull GetExampleMethod(string name)
		{
			// This one value sets the preferred sensor's nominal force, the expected force range
			// and the default tool protection limit, so changing it changes all three together.
			var force = 8.0;
			// A null name becomes 'Pulltest non-destructive'. The first preferred unit is any unit
			// with a pull sensor of that nominal force. The second is a revolving unit with a pull
			// sensor and an empty serial number.
			var method = new MethodPull
			{
				Name = name == null ? "Pulltest non-destructive" : name,
				NamesUserTables = new List<string>() { "Bond", "Substrate" },
			    PreferredMeasurementUnits = new List<MeasurementUnitRequirements>
			    {
			        new MeasurementUnitRequirements
			        {
			            PreferredSensor = new SensorRequirements()
			            {
			                SensorType = SensorType.Pull,
			                NominalForce = force
			            }
			        },
			        new MeasurementUnitRequirements
			        {
			            MuType = MeasurementUnitType.Revolving,
			            PreferredSensor = new SensorRequirements()
			            {
			                SensorType = SensorType.Pull,
			                SerialNumber = ""
			            }
			        }
			    },
				expectedForceRange = force,
				defaultToolProtectionLimit = GetDefaultToolProtectionLimit(force),
				sampleFrequency = 250,
				nullADCBeforeTest = true,
				sizeMovingAverageFilter = 4,
				testVelocity = 500e-6,
				testDistance = 2.5e-3,
				EnableLoopheight = true,
				touchdownParameters = TouchdownParameters.GetGeneralPurposeDefaults(),
				EnableFallback = false,
				fallbackParameters = new FallbackParameters {
					ForceDifference = 1,
					OvertravelDistance = 0,
					EnableCleanSurface = false,
					cleanSurfaceParameters = new CleanSurfaceParameters {Velocity = 2500e-6}
				},
				EnableStepback = true,
				stepbackParameters = new StepbackParametersZ()
                {
                    velocityZ = 0.001                  
                },
				EnableNonDestructive = true,
				nonDestructiveParameters = new NonDestructiveParameters
				{
					force = 1,
					holdTime = 1
				},
			};
  
			return method;
		}

		/// <summary>
		/// Same settings as GetExampleMethod with the non-destructive hold turned off; a null name
		/// still yields the 'non-destructive' default name.
		/// </summary>
		static public MethodPull GetExampleMethodDestructive(string name)
		{
			var method = GetExampleMethod(name);
			method.EnableNonDestructive = false;
			return method;
		}
	}
}
