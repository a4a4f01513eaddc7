/*
 * Runs a shear-sensor calibration: the tool is landed, clamped and nulled, then moved along Y to
 * lift a weight with a jig, and the force is averaged over a timed window that is accepted only if
 * its spread stays inside a tolerance. MyExec drives the whole sequence for both the pre-lift run
 * and the regular run, records events and temperatures on a MeasurementForce, and hands the
 * averaging to DetermineMeasurement. A pre-lift run with lift detection stores the lift position,
 * the tool-free position and the lift distance in static fields. A later regular run reads them to
 * move a fixed distance instead of searching, and Init clears them. The rest of the class covers
 * XML persistence, equality, printing and per-sensor-body sample presets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.Measurements;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Diagnostics;	// for Trace
using System.ComponentModel;
using System.Threading;		// for usage of CancellationToken.None

namespace WELRORA.Methods
{
   /// <summary>
   /// Holds the persisted parameter set and runs the jig shear calibration. Distances are in metres
   /// and velocities in metres per second, as the 1E6 scaling to µm in the progress messages shows.
   /// </summary>
   public class MethodJigShearCalibration : BaseCalibrationMethod, IMethodJigShearCalibration, IMethodCalibration, IRequiresPrelift, IMethodContainsCalibrationMeasurements, IEquatable<MethodJigShearCalibration>
   {
      public MethodJigShearCalibration()
      {
         // Created here so ReadXml can fill the lift-detection parameters in place through
         // LiftDetection.ReadXml without first creating an instance.
         LiftDetection = new LiftDetectionParameters();
      }

      public override string HelpText => "Calibration method for lifting a weight with a jig for a shear sensor. Required for calibration of shear sensors.";

      private string _resourceDir;
	  /// <summary>
	  /// Resolved from the runtime type on first access and cached, so a derived type gets its own
	  /// directory.
	  /// </summary>
	  public override string resourceDir
	  {
		  get
		  {
			  if (_resourceDir == null)
			  {
				  _resourceDir = Utils.TypeToResourceDirectoryInPackNotation(GetType());
			  }
			  return _resourceDir;
		  }
	  }
	  public override string pictogramLocation => "resources/jiglift.png";

	  public override string pictogramForLightBackgroundLocation => "resources/jiglift_combo.png";

	  /// <summary>
	  /// Seconds handed to NullSensorTimed as the nulling time.
	  /// </summary>
	  public double NullTime { get; set; }

	  /// <summary>
	  /// Ratio form of NullTolerance, recomputed at the start of each MyExec; the initial 1 is
	  /// overwritten before nulling.
	  /// </summary>
	  private double nullToleranceFraction = 1;
	  /// <summary>
	  /// Given in percent of range; a value of 1.5 becomes a fraction of 0.015 in MyExec.
	  /// </summary>
	  public double NullTolerance { get; set; }

	  /// <summary>
	  /// Number of extra nulling attempts after the first failure: 1 allows two attempts in total,
	  /// and 0 allows only one.
	  /// </summary>
	  public int NrOfRetriesForNull { get; set; }

	  /// <summary>
	  /// Y velocity for the lift move and for the corrective move after the pre-lift. It is also
	  /// the divisor that turns MoveAfterLiftDistance into a wait time.
	  /// </summary>
	  public double MoveVelocity { get; set; }

	  /// <summary>
	  /// Relative Y travel used when lift detection searches, or when no lift distance has been
	  /// learned yet. Its sign also decides HasPositiveTestDirection.
	  /// </summary>
	  public double MaxMoveDistance { get; set; }

	  private double _moveAfterLiftDistance = 1e-3; // 1 mm
	  /// <summary>
	  /// Extra travel after the lift is detected. MyExec converts it to a sleep of distance over
	  /// MoveVelocity, e.g. 0.2e-3 m at 0.2e-3 m/s is 1 s, and then stops motion. PropertyChanged
	  /// is raised only when the value really changes.
	  /// </summary>
	  public double MoveAfterLiftDistance
	  {
		  get { return _moveAfterLiftDistance; }
		  set
		  {
			  if (_moveAfterLiftDistance != value)
			  {
				  _moveAfterLiftDistance = value;
				  OnPropertyChanged(nameof(MoveAfterLiftDistance));
			  }
		  }
	  }

	  private double _moveToolFreeDistance = 0.5e-3; // 0.5 mm
	  /// <summary>
	  /// Back-off subtracted in CalculatePrelift from the Y position of the last strongly negative
	  /// force slope. The result is the position the tool is moved to after the pre-lift.
	  /// </summary>
	  public double MoveToolFreeDistance
	  {
		  get { return _moveToolFreeDistance; }
		  set
		  {
			  if (_moveToolFreeDistance != value)
			  {
				  _moveToolFreeDistance = value;
				  OnPropertyChanged(nameof(MoveToolFreeDistance));
			  }
		  }
	  }

	  /// <summary>
	  /// Seconds slept after the lift before the stable measurement window begins.
	  /// </summary>
	  public double WaitAfterMove { get; set; }

	  /// <summary>
	  /// Length in seconds of the averaging window in DetermineMeasurement.
	  /// </summary>
	  public double MeasurementTime { get; set; }

	  /// <summary>
	  /// Percent of range allowed for max minus min during the window; MyExec turns it into
	  /// measurementToleranceForce.
	  /// </summary>
	  public double MeasurementTolerance { get; set; }

	  /// <summary>
	  /// When null, the touchdown, the shear-height move and the touchdown events are skipped, and
	  /// the tool is only clamped.
	  /// </summary>
	  public TouchdownParameters TouchdownParameters { get; set; }
	  /// <summary>
	  /// Height moved to after touchdown; a value of 0 skips that move.
	  /// </summary>
	  public double JigHeight { get; set; }

		/// <summary>
		/// Only matters on a pre-lift run: when true, the pre-lift searches for the lift with force
		/// thresholds and feeds CalculatePrelift.
		/// </summary>
		public bool EnableLiftDetection { get; set; }
		public LiftDetectionParameters LiftDetection { get; set; }

	  public override System.Type MethodType
	  {
		 get { return typeof(IMethodJigShearCalibration); }
	  }

	  /// <summary>
	  /// Clears the learned lift data so the next pre-lift run determines it again. Without this
	  /// call, a regular run keeps moving the distance learned earlier.
	  /// </summary>
	  public void Init() 
		{
			determinedLiftYPos = null;
			determinedLiftDistance = null;
			determinedMoveToolFreeYPos = null;
			determinedMeasurementPosition = null;
		}

		/// <summary>
		/// These fields are static, so all instances share them and they persist between runs. A
		/// pre-lift by one instance sets the values that the next regular run of any instance uses,
		/// until Init resets them.
		/// </summary>
		static double? determinedLiftYPos = null;
		static double? determinedLiftDistance = null;
		static double? determinedMoveToolFreeYPos = null;
		/// <summary>
		/// Set only once, by the first run that reaches the measurement position while this field
		/// is still null.
		/// </summary>
		static Position determinedMeasurementPosition = null; // position as it should be reproduced. Starting point for return to pos operation

		#region BaseMethod implementation

		/// <summary>
		/// Runs the regular (non pre-lift) sequence synchronously and wraps the result in an
		/// already completed task. recordFullGraph is not passed on, and the first tuple item is
		/// always false.
		/// </summary>
		public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
		{
			ClearTestMessage();

			IMeasurement mea = MyExec(tester, measurementUnit, false);

			return Task.FromResult(new Tuple<bool, IMeasurement>(false, mea));
		}

		/// <summary>
		/// Runs the same sequence in pre-lift mode; when lift detection is enabled, this is the run
		/// that fills the static lift data.
		/// </summary>
		public IMeasurement ExecPrelift(ITester tester, IMeasurementUnit measurementUnit)
		{
			return MyExec(tester, measurementUnit, true);
		}

	  /// <summary>
	  /// Derives the pre-lift results from the recorded samples. The sample at the last
	  /// LiftDetectionStartMove event gives determinedLiftYPos, and the last sample whose dF/dt is
	  /// below minus the start threshold gives the tool-free position. The lift distance runs from
	  /// that position to the stored measurement position. Nothing is stored if the samples, the
	  /// event or the first matching sample are missing.
	  /// </summary>
	  private void CalculatePrelift(IMeasurement measurement)
	  {
	  	List<ForceGraphData> sampleList = measurement.GetMeasurementSamples();
	    if (sampleList != null)
	    {
		    List<IMeasurementEvent> measureEvents;
		    measureEvents = measurement.MeasurementEvents;
		    // A value of 0 means no event was found; an event at sample index 0 is treated the
		    // same way.
		    UInt32 liftSampleIndex = 0;
		    if (measureEvents != null)
		    {
					// All events are scanned, so the last LiftDetectionStartMove wins.
					foreach (IMeasurementEvent measureEvent in measureEvents)
					{
						if (measureEvent.MeasurementEventType == MeasurementEventType.LiftDetectionStartMove)
						{
							liftSampleIndex = measureEvent.SampleIndex;
						}
					}
		    }
		    if (liftSampleIndex > 0)
		    {
					var originalSample = sampleList.Find(s => s.Index == liftSampleIndex);
					if (originalSample != null)
					{
						determinedLiftYPos = originalSample.yPos;

						// FindLast picks the final sample where the force falls faster than the
						// threshold, e.g. dFdt below -15 with StartThresholdInCounts = 15. If no
						// such sample exists, only determinedLiftYPos is set.
						var fcsample = sampleList.FindLast(s => s.dFdt < -1.0 * LiftDetection.StartThresholdInCounts);
						if (fcsample != null)
						{
							// Example: a slope sample at y = 0.0120 m with MoveToolFreeDistance
							// 0.5e-3 m gives 0.0115 m.
							determinedMoveToolFreeYPos = fcsample.yPos - MoveToolFreeDistance;
							// Record lift distance
							determinedLiftDistance = determinedMeasurementPosition.y - determinedMoveToolFreeYPos;
							// Continuing the example: with a measurement y of 0.0140 m, the lift
							// distance is 0.0025 m, traced as 2500 µm.
							Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Lift distance              = {0,5:F0} [µm]", 1E6 * determinedLiftDistance));
						}
					}
		    }
	    }
	  }

	  /// <summary>
	  /// Executes one calibration pass. It reads the start position and temperature, sets the
	  /// sampling rate and tolerances, optionally touches down and moves to jig height, and clamps.
	  /// It then nulls with retries, prepares the stages, lifts along Y either by detection or by a
	  /// fixed distance, waits, measures and returns. On any exit, the finally block tries to
	  /// return to the start position, then unclamps and ends calibration optimisation.
	  /// </summary>
	  private IMeasurement MyExec(ITester tester, IMeasurementUnit measurementUnit, bool prelift)
		{
			Utils45.LogFunctionCall(this);
			// Prefix for every progress line, so pre-lift and regular runs can be told apart in
			// the log.
			string pha = (prelift ? "[pre-lift]" : "[lift]") + " Jig (shear) calibration ";

			// Declared outside the try so the finally block can return to it; it stays null if
			// reading the position fails.
			Position zeroPos = null;

			// Paired with OptimizeForCalibration(false) in the innermost finally, which runs on
			// every exit.
			measurementUnit.OptimizeForCalibration(true);

			// Counter shared by all progress messages, incremented as each step is reported.
			int stepNr = 0;
			MeasurementForce mea = null;
			try 
			{
				// Abort checks at several points stop the run with AbortedException; the finally
				// blocks still attempt the return move and unclamp.
				if (tester.AbortInProgress)
				{
					throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
				}

				Utils.ReportProgress(pha + string.Format("step {0}, retrieve current position", ++stepNr));
				// Raw position read before any motion; the return moves and the corrective move
				// are both built from it.
				zeroPos = tester.GetPositionRaw(false, false);
				Trace.WriteLine(string.Format("startPos = {0}", zeroPos));

	      // Single-axis targets built from the start position, with only one axis enabled per
	      // move.
	      PositionWithEnabledAxes posY = new PositionWithEnabledAxes(zeroPos)
	                                     {  MoveX = false,
	                                        MoveY = true,
	                                        MoveZ = false,
	                                        MoveP = false };

	      PositionWithEnabledAxes posZ = new PositionWithEnabledAxes(zeroPos)
	                                     {  MoveX = false,
	                                        MoveY = false,
	                                        MoveZ = true,
	                                        MoveP = false };
	      
	      // The whole pass moves only along Y, and the same axis is used for the measurement and
	      // for PrepareStages.
	      LinearAxis linAxis = LinearAxis.Y;
	      List<LinearAxis> list = new List<LinearAxis>() { linAxis };
	      // Records the samples along Y from this start time; events and temperature entries are
	      // added to it as the run proceeds.
	      mea = new MeasurementForce(tester, this, list, DateTimeOffset.Now);
	      mea.StartPosition = zeroPos;
			  // A temperature read failure of this kind is logged as expected and does not stop
			  // the run.
			  try
			  {
				  UInt16 rawADCounts;
				  UInt32 index;
				  mea.SensorTemperature = tester.GetTemperatureOfForceSensor(out rawADCounts, out index);
				  mea.AddTemperatureEntry(new TemperatureEntry()
				  {
					  SampleIndex = index,
					  Time = DateTime.Now,
					  Description = "Before Nulling",
					  TemperatureInCelsius = mea.SensorTemperature,
					  TemperatureInADCounts = rawADCounts,
				  });
			  }
			  catch (BogusTemperatureMeasurementException ex)
			  {
				  Utils.HandleExpectedException(ex, false);
			  }

			  Trace.WriteLine(pha + string.Format("step {0}, disable null tracking", ++stepNr));
				// Null tracking is disabled and the graph is cleared before nulling, so the
				// samples that follow belong to this run only.
				tester.EnableNullTracking(false);
				tester.ForceGraphDataClear();

				Utils.ReportProgress(pha + string.Format("step {0}, optimize sample frequency", ++stepNr));
				ISensorAssembly activeSensorAssembly = measurementUnit.ActiveSensorAssembly;
				// Sets the sampling rate for the active sensor module. The module may be null
				// here, and the tolerance step below then throws unless calibration mode is
				// active.
				SetCalibrationSamplingRate(tester, activeSensorAssembly);

				#region Abort-check
				if (tester.AbortInProgress)
				{
					throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
				}
				#endregion

				// Converts percent to a ratio, e.g. 1.5 becomes 0.015; this ratio is what
				// NullSensorTimed receives.
				nullToleranceFraction = NullTolerance * 0.01; // original NullTolerance value is in percent

			  double sensorMeasureRange;
				// Tolerances are in AD counts in calibration mode and in newtons otherwise,
				// matching the units DetermineMeasurement reads from the samples.
				if (tester.CalibrationModeActive)
				{
					// AD counts
					measurementToleranceForce = MeasurementTolerance * 0.45 * tester.MaxADCount * 0.01; // 0..90% ADC range -> 0..45% measure range, lower and upper range (0..100% ADC range) = MeasureRange
				  // Example with MaxADCount 10000 and NullTolerance 1.5: 0.015 * 0.45 * 10000 =
				  // 67.5 counts. A MeasurementTolerance of 1.5 gives the same 67.5 counts.
				  nullToleranceForce = nullToleranceFraction * 0.45 * tester.MaxADCount;
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Force tolerances: Null = {0:F1} [AD Counts]; Measurement = {1:F1} [AD Counts]",
						nullToleranceForce, measurementToleranceForce));
				}
				else if (activeSensorAssembly != null)
				{
					// N
					ISensor sensor = activeSensorAssembly.Sensor;
					if (sensor != null)
					{
						// Example with a 100 N sensor and both tolerances at 1.5: measurement
						// tolerance 1.5 * 0.9 * 100 * 0.01 = 1.35 N, and null tolerance 0.015 *
						// 100 * 0.9 = 1.35 N.
						measurementToleranceForce = MeasurementTolerance * 0.9 * sensor.MaxValue * 0.01; // 0..90% sensor range, MeasurementTolerance is a percentage 
						nullToleranceForce = nullToleranceFraction * sensor.MaxValue * 0.9;    // nullToleranceFraction is a ratio
						Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Force tolerances: Null = {0:F1} [N]; Measurement = {1:F1} [N]; Sensor Max = {2:F1} [N]",
							nullToleranceForce, measurementToleranceForce, sensor.MaxValue));
					}
					else
					{
						// Without a sensor there is no range to scale the tolerances to, so the
						// run stops before any motion.
						throw new SensorNotAvailableException("Sensor in sensor module '" + activeSensorAssembly + "' not defined");
					}
				}
				else
				{
					throw new SensorAssemblyNotAvailableException("Sensor module not available");
				}

				#region Abort-check
				if (tester.AbortInProgress)
				{
					throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
				}
				#endregion				

				// Touchdown is optional. With parameters set, the tool finds the surface, is
				// clamped and may rise to JigHeight, all bracketed by TouchdownStart and
				// TouchdownEnd events.
				if (TouchdownParameters != null)
				{
					Trace.WriteLine("Starting the touchdown for jig shear calibration");
					mea.AddMeasurementEvent(new MeasurementEvent()
					{
						SampleIndex = tester.GetCurrentIndex(),
						Time = DateTime.Now,
						MeasurementEventType = MeasurementEventType.TouchdownStart
					});

					if (activeSensorAssembly != null)
					{
						// Checks the touchdown parameters against the module's maximum before the
						// surface search starts.
						TouchdownParameters.AssertShearTouchdownParameters(activeSensorAssembly.MaxValue, activeSensorAssembly.Name);
					}

					// No cancellation token is passed here; the abort flag is checked right after
					// the search returns.
					tester.FindSurface(TouchdownParameters, CancellationToken.None);

					#region Abort-check
					if (tester.AbortInProgress)
					{
						throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
					}
					#endregion

					Utils.ReportProgress(pha + string.Format("step {0}, clamp tool", ++stepNr));
					tester.ClampTool(true);

					#region Abort-check
					if (tester.AbortInProgress)
					{
						throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
					}
					#endregion

					if (JigHeight != 0)
					{
						// move up JigHeight
						Utils.ReportProgress(pha + string.Format("step {0}, moving to shear height", ++stepNr));
						// Moves up to JigHeight at the tester's shear-height speed, with
						// clamp-distance correction applied by the tester.
						tester.MoveToTestHeightWithClampDistanceCorrection(JigHeight, tester.SpeedToShearHeight);
					}

					mea.AddMeasurementEvent(new MeasurementEvent()
					{
						SampleIndex = tester.GetCurrentIndex(),
						Time = DateTime.Now,
						MeasurementEventType = MeasurementEventType.TouchdownEnd
					});
				}
				else
				{
					// Without touchdown, the tool is clamped at its current position.
					tester.ReportProgressMethod(pha + string.Format("step {0}, clamp tool", ++stepNr));
					tester.ClampTool(true);
				}

				Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
							"step {0}, null the sensor, time: {1} [s], tolerance: {2}", ++stepNr, NullTime, NullTolerance / 100.0));
				// Retry loop in which nrOfRetries counts failures. With NrOfRetriesForNull = 1,
				// the first NullingException is handled and retried. The second failure makes 2 >
				// 1 true, shows a message and aborts with CalibrationMethodExecutionException. The
				// abort flag is checked before each attempt.
				for (int nrOfRetries = 0; ; )
				{
					#region Abort-check
					if (tester.AbortInProgress)
					{
						throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
					}
					#endregion

					try
					{
						tester.NullSensorTimed(NullTime, nullToleranceFraction); // nulling in sigma-Force
						Utils.ReportProgress(pha + string.Format("Nulling succeeded after {0} attempts", nrOfRetries + 1));
						break; // leave retry loop on success
					}
					catch (NullingException ex)
					{
						if (++nrOfRetries > NrOfRetriesForNull)
						{
							Utils.MessageBoxImpl.MessageBoxShow(Resources.Error_nulling_problem_Calibration_will_be_aborted + Environment.NewLine + ex.Message);
							throw new CalibrationMethodExecutionException(Resources.Error_nulling_problem_Calibration_will_be_aborted, ex);
						}
						// Logged as expected, after which the loop tries again.
						Utils.HandleExpectedException(ex, true);
					}
				}

				// Tool protection limits are raised only outside calibration mode.
				if (!tester.CalibrationModeActive)
				{
					Trace.WriteLine(pha + string.Format("step {0}, increase the tool protection limits appropriately", ++stepNr));
					tester.SetToolProtectionLimits(true, true, "actual test starts");
				}

				Trace.WriteLine(pha + string.Format("step {0}, increasing power to the stages", ++stepNr));
				// Stays 0 when no sensor module is present, which can only happen in calibration
				// mode, since the tolerance step throws otherwise.
				double maxForce = 0.0;
				if (activeSensorAssembly != null)
				{
					maxForce = activeSensorAssembly.MaxValue;
				}
				tester.PrepareStages(maxForce, new List<LinearAxis> { linAxis });

				try
				{
					// Refreshes the stored sensor temperature after nulling; the sample index and
					// raw counts are discarded here.
					mea.SensorTemperature = tester.GetTemperatureOfForceSensor(out _, out _);
				}
				catch (BogusTemperatureMeasurementException ex)
				{
					Utils.HandleExpectedException(ex, false);
				}

				UInt32 sampleIndex = 0;
				// There are two lift strategies. A pre-lift with detection moves until the tester
				// reports a lift, runs on for MoveAfterLiftDistance and stops. Every other run
				// moves a fixed relative distance: the learned lift distance if there is one, else
				// MaxMoveDistance.
				if (prelift && EnableLiftDetection)
				{
					Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture, 
						"step {0}, waiting 500 [ms] for null to stabilize before lift detection", ++stepNr));
					// Gives the fresh null half a second to settle before thresholds are applied
					// to the force signal.
					System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));

					sampleIndex = tester.GetCurrentIndex();
					mea.AddMeasurementEvent(new MeasurementEvent()
					{
						SampleIndex = sampleIndex,
						Time = DateTime.Now,
						MeasurementEventType = MeasurementEventType.LiftDetectionEnableRequest
					});

					Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
						"step {0}, lift detection started, max move distance {1:F1} [µm], velocity {2:F0} [µm/s]", ++stepNr, 1E6 * MaxMoveDistance, 1E6 * MoveVelocity));
				    // Relative Y move of up to MaxMoveDistance with lift detection, using the
				    // start and end thresholds and times from LiftDetection.
				    tester.LinearAxisMoveRelativeWithLiftDetection(linAxis, MaxMoveDistance, MoveVelocity, LiftDetection.StartThresholdInCounts, LiftDetection.TimeAboveStartThreshold, LiftDetection.EndThresholdInCounts, LiftDetection.TimeBelowEndThreshold, out sampleIndex);

				    // This event marks the sample index taken once the detecting move returns;
				    // CalculatePrelift later reads the last such event to find the lift Y
				    // position.
				    sampleIndex = tester.GetCurrentIndex();
				    mea.AddMeasurementEvent(new MeasurementEvent()
				    {
							SampleIndex = sampleIndex,
							Time = DateTime.Now,
							MeasurementEventType = MeasurementEventType.LiftDetectionStartMove
				    });

					// Distance over velocity, e.g. 0.1e-3 m at 0.2e-3 m/s gives 0.5 s.
					double tMoveRest = MoveAfterLiftDistance / MoveVelocity;
					Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
						"step {0}, lift detected, continue {1:F2} [s] / {2:F1} [µm]", ++stepNr, tMoveRest, 1E6 * MoveAfterLiftDistance));
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(tMoveRest));

					// The sleep lets the axis run on after detection, and StopMotion ends that
					// travel.
					tester.StopMotion();
				}
				else
				{
					sampleIndex = tester.GetCurrentIndex();
					mea.AddMeasurementEvent(new MeasurementEvent()
					{
						SampleIndex = sampleIndex,
						Time = DateTime.Now,
						MeasurementEventType = MeasurementEventType.LiftDetectionEnableRequest
					});

					// Set only by a pre-lift run with lift detection, through CalculatePrelift. A
					// regular run after such a pre-lift therefore reproduces the learned distance
					// instead of the maximum.
					if (determinedLiftDistance != null)
					{
						// método de segunda corrida  > movimento linear de ditância de lyft
						double liftDistance = (double)determinedLiftDistance;
						Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
							"step {0}, lift detection disabled, moving lift distance {1:F1} [µm] at {2:F0} [µm/s]",
							++stepNr, 1E6 * liftDistance, 1E6 * MoveVelocity));
						    tester.LinearAxisMoveRelative(linAxis, liftDistance, MoveVelocity);		    
					}
					else
					{
						Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
							"step {0}, lift detection disabled, moving max lift distance {1:F1} [µm] at {2:F0} [µm/s]", ++stepNr, 1E6 * MaxMoveDistance, 1E6 * MoveVelocity));
						// Fallback when nothing has been learned, including after a pre-lift with
						// lift detection disabled.
						tester.LinearAxisMoveRelative(linAxis, MaxMoveDistance, MoveVelocity);
					}
				    sampleIndex = tester.GetCurrentIndex();
				    mea.AddMeasurementEvent(new MeasurementEvent()
				    {
					    SampleIndex = sampleIndex,
					    Time = DateTime.Now,
					    MeasurementEventType = MeasurementEventType.LiftDetectionDisableRequest
				    });

					#region Abort-check
					if (tester.AbortInProgress)
					{
						throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
					}
					#endregion
				}
				
				// Position after the lift. The first run stores it as the reference that
				// CalculatePrelift measures the lift distance to.
				Position measurePos = tester.GetPositionRaw(false, false);
				if (determinedMeasurementPosition == null) // capture the measurement position in "absolut terms", for back to alignment routine.
				{
					determinedMeasurementPosition = measurePos;
				}
 
				Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
					"step {0},  Wait {1} [s] to stabilize the lifted weight", ++stepNr, WaitAfterMove));
				// Lets the lifted weight settle before the measurement window starts.
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(WaitAfterMove));

				Utils.ReportProgress(pha + string.Format(CultureInfo.InvariantCulture,
					"step {0},  Get stable measurement. Measurement time: {1}, tolerance: {2}", ++stepNr, MeasurementTime, MeasurementTolerance));

				// Averages the window, sets the measurement values, and throws if the spread
				// reaches the tolerance.
				DetermineMeasurement(tester, mea, activeSensorAssembly);

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));

				// When return parameters exist, the Y axis and then the Z axis are moved back to
				// zeroPos at the configured speed, with concentricity correction off; the event
				// marks the start of this move.
				if (ReturnToStartPositionParameters != null)
				{
					mea.AddMeasurementEvent(new MeasurementEvent()
					{
						SampleIndex = tester.GetCurrentIndex(),
						Time = DateTime.Now,
						MeasurementEventType = MeasurementEventType.ReturnToStartPositionStart,
					});

					if (zeroPos != null)
					{
						Utils.ReportProgress(pha + string.Format("step {0}, stepping back to start position", ++stepNr));

		                Velocity velocity = new Velocity
		                                     {    x = ReturnToStartPositionParameters.MovementSpeed,
		                                          y = ReturnToStartPositionParameters.MovementSpeed,
		                                          z = ReturnToStartPositionParameters.MovementSpeed
						};

						posY = new PositionWithEnabledAxes(zeroPos)
          {
	          MoveX = false,
	          MoveY = true,
	          MoveZ = false,
	          MoveP = false,
	          ApplyConcentricityCorrection = false
          };

		                posZ = new PositionWithEnabledAxes(zeroPos)
		                             {
			                             MoveX = false,
			                             MoveY = false,
			                             MoveZ = true,
			                             MoveP = false,
			                             ApplyConcentricityCorrection =false
										 };

						tester.GotoPosition(posY, velocity);
						tester.GotoPosition(posZ, velocity);
					}
				}

				#region master cleanup on success
				// mea is set by this point, and FinishMeasurement closes the recording before its
				// samples are analysed below.
				if (mea != null)
				{
					mea.FinishMeasurement(tester);

				    // in the precalibration, we search the prelift position to be able to detect position accursacy and correct for it.
				    if (prelift && EnableLiftDetection && (determinedLiftYPos == null))
				    {
				        // Only the first pre-lift with detection after Init computes the lift
				        // data; while determinedLiftYPos is set, later pre-lifts skip this step.
				        CalculatePrelift(mea);

					    // With a tool-free position known, the stage moves Y and then Z to the
					    // start position with y replaced, at MoveVelocity. zeroPos is then
					    // replaced, so the finally block returns to the corrected position rather
					    // than the original start.
					    if (determinedMoveToolFreeYPos != null)
					    {
					            // do a corrective move here, a check that the correction is ok, and use the new "old position" as a basis for the "real" calibration (mea run) 
					            // (reduce the accumulation in the position error due to axis linearity error and other sources.

						    var yPos = new Position(zeroPos);
						    yPos.y = (double) determinedMoveToolFreeYPos;

						    Position correctedPos = yPos;
						    Utils.ReportProgress(pha+ string.Format("step {0}, corrective move after pre-lift to optimize start position."
						                                                            +" Corrected position: {1}", ++stepNr, correctedPos));
						    posY = new PositionWithEnabledAxes(correctedPos)
						    {
							    MoveX = false,
							    MoveY = true,
							    MoveZ = false,
							    MoveP = false,
							    ApplyConcentricityCorrection = false
						    };

						    Velocity velocity = new Velocity
						    {    x = MoveVelocity,
							    y = MoveVelocity,
							    z = MoveVelocity
						    };
						    tester.GotoPosition(posY, velocity);
						    
						    posZ = new PositionWithEnabledAxes(correctedPos)
						    {
							    MoveX = false,
							    MoveY = false,
							    MoveZ = true,
							    MoveP = false,
							    ApplyConcentricityCorrection = false
						    };
						    tester.GotoPosition(posZ, velocity);

						    // A copy of the corrected target becomes the new return point.
						    zeroPos = new Position((Position)posZ);
					    }
				    }
				    // Marks in this run's graph where the stage first passed the learned lift Y.
				    // It is recorded as a LiftDetectionStartMove event, timed as the measurement
				    // start plus the sample time.
				    if (determinedLiftYPos != null)
				    {
				        List<ForceGraphData> sampleList = mea.GetMeasurementSamples();
				        if (sampleList != null)
				        {
				            double detYPos = (double) determinedLiftYPos;

				            // Find compares with greater-than, so only a sample beyond the learned
				            // y in the positive direction qualifies; if none is found, no event is
				            // added.
				            var originalSample = sampleList.Find(s => s.yPos > detYPos);
				            if (originalSample != null)
				            {
				                // Sample time is an offset in seconds from the measurement start,
				                // e.g. 12.5 means 12.5 s after StartTime.
				                DateTimeOffset t = mea.StartTime.AddSeconds(originalSample.Time);
				                mea.AddMeasurementEvent(new MeasurementEvent()
				                {
				                    SampleIndex = originalSample.Index,
				                    Time = t.DateTime,
				                    MeasurementEventType = MeasurementEventType.LiftDetectionStartMove
				                });
				            }
				        }
				    }

				    Utils.ReportProgress(pha + string.Format("step {0},  End record measurement.", ++stepNr));
				}
			    // A late abort still fails the run even though the measurement completed.
			    if (tester.AbortInProgress)
			    {
				    throw new AbortedException("Aborted", SharedClassesApplicationErrors.AbortRequest);
			    }
			    return mea;

		    #endregion
		    }
			catch (ToolProtectionLimitExceededException plEx)
			{
				// Tool protection violations keep the partial measurement by attaching it, with
				// the exception, to a PreservableAbortedMeasurementException. Other exceptions
				// pass through unchanged once the finally block has run.
				if (mea != null)
				{
					mea.Ex = plEx;
				}
				throw new PreservableAbortedMeasurementException("Error while executing '" + Name + "'", plEx, mea);
			}
			finally
			{
				#region finally move sequence
				// Runs on every exit, success or failure. Errors in the return move are logged
				// through HandleException and swallowed, so the unclamping below still happens.
				try
				{
					if (ReturnToStartPositionParameters != null)
					{
						mea.AddMeasurementEvent(new MeasurementEvent()
						{
							SampleIndex = tester.GetCurrentIndex(),
							Time = DateTime.Now,
							MeasurementEventType = MeasurementEventType.ReturnToStartPositionStart,
						});

						if (zeroPos != null)
						{
							Utils.ReportProgress(pha + string.Format("step {0}, stepping back to start position", ++stepNr));

		                // return to a safe position
		                Velocity velocity = new Velocity
		                                     {    x = ReturnToStartPositionParameters.MovementSpeed,
		                                          y = ReturnToStartPositionParameters.MovementSpeed,
		                                          z = ReturnToStartPositionParameters.MovementSpeed
		                                     };

							PositionWithEnabledAxes posY = new PositionWithEnabledAxes(zeroPos)
		                                 {
		                                    MoveX = false,
		                                    MoveY = true,
		                                    MoveZ = false,
		                                    MoveP = false,
		                                    ApplyConcentricityCorrection = false
										};
							 PositionWithEnabledAxes posZ = new PositionWithEnabledAxes(zeroPos)
												  {
													  MoveX = false,
													  MoveY = false,
													  MoveZ = true,
													  MoveP = false,
													  ApplyConcentricityCorrection =false
												  };

							tester.GotoPosition(posY, velocity);
							tester.GotoPosition(posZ, velocity);
						}
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}
				finally
				{
					// Innermost finally: the tool is unclamped and calibration optimisation is
					// switched off even if the return move failed, followed by a 1 s pause.
					tester.ClampTool(false);
					measurementUnit.OptimizeForCalibration(false);

					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
				}
				#endregion
			}
		}


		/// <summary>
		/// Waits MeasurementTime seconds while logging the temperature about every 0.1 s, then
		/// averages all samples between the window's first and last index. Values are raw AD counts
		/// in calibration mode and newtons otherwise, while the AD average always uses raw counts.
		/// Results go to MeasurementValue, MeasurementADCValue and TemperatureADCValue. A
		/// max-minus-min spread at or above measurementToleranceForce rejects the run.
		/// </summary>
		private void DetermineMeasurement(ITester tester, IMeasurement measurement, ISensorAssembly sensorAssembly)
		{
			Utils45.LogFunctionCall(this);

			DateTime startTime = DateTime.Now;
			TimeSpan elapsed = TimeSpan.FromSeconds(0);

			// Window start; samples from this index onward are the ones averaged.
			UInt32 firstIndex = tester.GetCurrentIndex();

			// wait until measurement has stabilized
			measurement.AddMeasurementEvent(new MeasurementEvent()
			{
				SampleIndex = firstIndex,
				Time = DateTime.Now,
				MeasurementEventType = MeasurementEventType.StartWaitToStabilizeMeasurement
			});

			int percentValue = 0;
			string message = string.Empty;
			// A do-while loop, so at least one pass runs even when MeasurementTime is 0 or
			// negative.
			do
			{
				// Example: 1.5 s elapsed of a 5 s window reports 30 %.
				percentValue = (int)Math.Round(100.0 * elapsed.TotalSeconds / MeasurementTime);
				message = string.Format(CultureInfo.InvariantCulture, "Wait until measurement is stable ... ({0,3} %)", percentValue);
				Utils.ReportProgress(new ProgressChangedEventArgs(percentValue, message));
				try
				{
					UInt16 rawADCounts;
					UInt32 index;
					double temp = tester.GetTemperatureOfForceSensor(out rawADCounts, out index);
					measurement.AddTemperatureEntry(new TemperatureEntry()
					{
						SampleIndex = index,
						Time = DateTime.Now,
						Description = message,
						TemperatureInCelsius = temp,
						TemperatureInADCounts = rawADCounts,
					});
				}
				catch (BogusTemperatureMeasurementException ex)
				{
					Utils.HandleExpectedException(ex, false);
				}

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));
				elapsed = DateTime.Now - startTime;
			} while (elapsed.TotalSeconds < MeasurementTime);

			// Window end, included in the loop below.
			UInt32 lastIndex = tester.GetCurrentIndex();

			measurement.AddMeasurementEvent(new MeasurementEvent()
			{
				SampleIndex = lastIndex,
				Time = DateTime.Now,
				MeasurementEventType = MeasurementEventType.FinishWaitToStabilizeMeasurement
			});

			// AD counts
			bool isCalib = tester.CalibrationModeActive;
			string units = "N";
			if (isCalib)
			{
				units = "ADCounts";
			}

			// Determine the measurement value
			List<ForceGraphData> graphData = tester.ForceGraphDatas;
			// A null sample list aborts with a message box and an exception instead of averaging.
			if (graphData == null)
			{
				message = "Calibration method aborted because there is no measurement data";
				Utils.MessageBoxImpl.MessageBoxShow(message);
				throw new CalibrationMethodExecutionException(message);
			}

			// Averages the sensor temperature AD values over the same index window.
			measurement.SetSensorTemperatureADCWithAverageTemperatureADCFromTo(firstIndex, lastIndex);

			double sum = 0;
			// Start values that the first real sample replaces in the comparisons.
			double minVal = double.MaxValue;
			double maxVal = double.MinValue;
			double sumADCounts = 0;

			Trace.WriteLine(string.Format("Read filtered AD counts (calibrationModeEnabled = {0})", isCalib));

			int counter = 0;
			// Each index is looked up with a linear Find, so n indices over m samples cost about
			// n*m comparisons. Missing indices are traced and skipped, not counted.
			for (UInt32 index = firstIndex; index <= lastIndex; index++)
			{
				ForceGraphData graph = graphData.Find(e => e.Index == index);
				if (graph != null)
				{
					double val = 0;
					double valADCounts = 0;
					if (isCalib)
					{
						// calibrationModeEnabled -> raw counts
						val = graph.RawForceCounts;
						valADCounts = val;
					}
					else
					{
						// converted in Newton
						val = graph.Force;
						valADCounts = graph.RawForceCounts;
					}
					sum += val;
					sumADCounts += valADCounts;
					if (minVal > val)
					{
						minVal = val;
					}
					if (maxVal < val)
					{
						maxVal = val;
					}
					counter++;
				}
				else
				{
					Trace.WriteLine(string.Format("Index {0} not found in graph", index));
				}
			}
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Show determined values: sumVal: {0:F3} [{1}], counter = {2}, start index = {3}, end index = {4}",
				sum, units, counter, firstIndex, lastIndex));

			// Average over the samples found, so counter can be below lastIndex - firstIndex + 1.
			// Example: 10.0, 10.2 and 10.4 N give 10.2 N.
			MeasurementValue = sum / counter;

			MeasurementADCValue = sumADCounts /counter;

			TemperatureADCValue = measurement.SensorTemperatureADC;

			// Determine range tolerance
			double range = maxVal - minVal;
			// Spread in percent of the full range, used only for the trace; e.g. a 0.5 N spread on
			// a 50 N module is 1 %.
			double rangePercentage = 0.0;
			if (tester.CalibrationModeActive)
			{
				rangePercentage = (range / tester.MaxADCount) * 100.0;
			}
			else
			{
				rangePercentage = (range / sensorAssembly.MaxValue) * 100.0;
			}

			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Measurement: min = {0:F1} ({2}), max = {1:F1} [{2}], range = {3:F1} [{2}] ( = {4:F3} [%])",
					minVal, maxVal, units, range, rangePercentage));

			// Compare measurment range

			if (range >= measurementToleranceForce)
			{
				// A range equal to the tolerance is already rejected. Example: with a tolerance of
				// 1.35 N, max 10.9 minus min 9.5 = 1.4 N fails.
				message = string.Format(CultureInfo.InvariantCulture,
					"{5}: Rejected because tolerance = {0:F1} [{1}] is exceeded (max ({2:F1} [{1}]) - min ({3:F1} [{1}]) = {4:F1} [{1}])",
					measurementToleranceForce, units, maxVal, minVal, range, Resources.Error_Too_many_vibrations_during_measurement_etc);
				Utils.MessageBoxImpl.MessageBoxShow(message);
				throw new CalibrationMethodExecutionException(message);
			}

			Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Measurement determined: {0:F1} [{1}]", MeasurementValue, units));
		}

		public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
		{
			// Editor view bound to this instance; the user-rights and editing-support arguments
			// are not used.
			return new MethodJigShearCalibrationView(this);
		}

		public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
		{
			return null;
		}

		/// <summary>
		/// Forwards to GetSampleMethod_s, which picks preset values by the sensor body that the
		/// force maps to.
		/// </summary>
		public IMethod GetSampleMethod(string name, double force)
		{
			return GetSampleMethod_s(name, force);
		}

		public override void InitializeForceRangeDependenciesToDefault(double forceRange)
		{
			// we have to overwrite the abstract base class method, but it doesn't do anything anyway
		}

		public override IMethod GetSampleMethod()
		{
			// Passes 0 gram-force, so the preset is whichever body BaseMethod.Force2SensorBody
			// assigns to zero force.
			return GetSampleMethod("Jig shear calibration", SiUnitsBase.FromGramForce(0));
		}

		public override List<IMethod> GetSampleMethods()
		{
			// Returns an empty list, so no sample methods are offered through this call.
			return new List<IMethod>();
		}

		/// <summary>
		/// Accepts only sensors implementing IShearSensor.
		/// </summary>
		public override bool IsSensorSuitable(ISensor sensor)
		{
			if (sensor is IShearSensor)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Direction follows the sign of MaxMoveDistance, and 0 counts as positive.
		/// </summary>
		public override bool HasPositiveTestDirection()
		{
			if (MaxMoveDistance < 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Reads child elements until the closing Method element, then verifies the result
		/// definitions and returns. Legacy element names map to the current properties.
		/// SignificantChange, NrofRetriesforMeasurement and CalibrationFilter are read and
		/// discarded so the reader moves past them. Any other name goes to ReadXMLElement.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// select defaults to EnableLiftDetection active. This is technically not the default in the serialized XML string.
			// this  will be overridden for older calibration methods that do not have the EnableLiftDetection element in the XML
			EnableLiftDetection = true;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "NullTime":
								// Invariant culture matches the round-trip R format used in
								// WriteXml, so values read back identically on any locale.
								NullTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "NullTolerance":
								NullTolerance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case ("NrofRetriesforNull"): // deprecated old parametername
							case ("NrOfRetriesForNull"):
								// Parsed with the current culture, matching the plain ToString()
								// used in WriteXml.
								NrOfRetriesForNull = int.Parse(reader.ReadString());
								break;
							case ("LiftVelocity"): // deprecated old parametername
							case ("MoveVelocity"):
								MoveVelocity = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case ("MaxLiftDistance"): // deprecated old parametername
							case ("MaxMoveDistance"):
								MaxMoveDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "WaitAfterMove":
								WaitAfterMove = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "SignificantChange":
								// this is no more needed
								double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "MeasurementTime":
								MeasurementTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "MeasurementTolerance":
								MeasurementTolerance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "NrofRetriesforMeasurement":
								// this is no more needed
								int.Parse(reader.ReadString());
								break;
							case "CalibrationFilter":
								WELRORA.SharedClasses.LocalXmlUtils.Read<IDspFilter>(reader);
								break;
							case "TouchdownParameters":
								var tdp = WELRORA.SharedClasses.LocalXmlUtils.Read<ITouchdownParameters>(reader);
								// Converted through CompatibilityTouchdownParameters with factor
								// 1.0 into the concrete TouchdownParameters type this class uses.
								TouchdownParameters = CompatibilityTouchdownParameters.FromObsoleteClasses(tdp, 1.0);
								break;
							case "JigHeight":
								JigHeight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case nameof(EnableLiftDetection):
								EnableLiftDetection = bool.Parse(reader.ReadString());
								break;
							case nameof(MoveAfterLiftDistance):
								MoveAfterLiftDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case nameof(MoveToolFreeDistance):
								MoveToolFreeDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case nameof(LiftDetection):
								// Fills the instance created in the constructor rather than
								// creating a new one.
								LiftDetection.ReadXml(reader);
								break;
							default:
								ReadXMLElement(reader.Name, reader);
								break;
						}
						break;

					case XmlNodeType.EndElement:
						// If the reader ends before a Method end tag, the while loop exits without
						// calling VerifyTestResultDefinitions.
						if (reader.Name == "Method")
						{
							VerifyTestResultDefinitions();
							return;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Writes the base elements first, then one element per parameter, with doubles in
		/// round-trip R format and invariant culture. The element names match the cases ReadXml
		/// accepts.
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("NullTime", NullTime.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("NullTolerance", NullTolerance.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("NrOfRetriesForNull", NrOfRetriesForNull.ToString());
			writer.WriteElementString("MoveVelocity", MoveVelocity.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxMoveDistance", MaxMoveDistance.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("WaitAfterMove", WaitAfterMove.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MeasurementTime", MeasurementTime.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("MeasurementTolerance", MeasurementTolerance.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(EnableLiftDetection), EnableLiftDetection.ToString());
			writer.WriteElementString(nameof(MoveAfterLiftDistance), MoveAfterLiftDistance.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(MoveToolFreeDistance), MoveToolFreeDistance.ToString("R", CultureInfo.InvariantCulture));

			if (TouchdownParameters != null)
			{
				// Written with type info so ReadXml's generic Read<ITouchdownParameters> can
				// recreate the object.
				XmlUtils.XmlWriteWithTypeInfo(writer, "TouchdownParameters", TouchdownParameters);
			}
			// JigHeight is written even when there are no touchdown parameters.
			writer.WriteElementString("JigHeight", JigHeight.ToString("R", CultureInfo.InvariantCulture));

			if (LiftDetection != null)
			{
				// The wrapper element named LiftDetection matches the ReadXml case that hands the
				// reader to LiftDetection.ReadXml.
				writer.WriteStartElement(nameof(LiftDetection));
				LiftDetection.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		#region IEquatable implementation

		/// <summary>
		/// Compares every persisted parameter field by field after the base comparison. Doubles use
		/// exact equality, and the reference parameters go through Utils.Equals.
		/// </summary>
		public bool Equals(MethodJigShearCalibration other)
		{
			if (!base.Equals(other)) { return false; }

			if (NullTime != other.NullTime) { return false; }
			if (NullTolerance != other.NullTolerance) { return false; }
			if (NrOfRetriesForNull != other.NrOfRetriesForNull) { return false; }
			if (MoveVelocity != other.MoveVelocity) { return false; }
			if (MaxMoveDistance != other.MaxMoveDistance) { return false; }
			if (WaitAfterMove != other.WaitAfterMove) { return false; }

			if (MeasurementTime != other.MeasurementTime) { return false; }
			if (MeasurementTolerance != other.MeasurementTolerance) { return false; }

			if(!WELRORA.UtilsManaged.Utils.Equals(TouchdownParameters, other.TouchdownParameters)) { return false; }
			if(JigHeight != other.JigHeight) { return false; }

			if (EnableLiftDetection != other.EnableLiftDetection) { return false; }
			if (MoveAfterLiftDistance != other.MoveAfterLiftDistance) { return false; }
			if (MoveToolFreeDistance != other.MoveToolFreeDistance) { return false; }

			if(!WELRORA.UtilsManaged.Utils.Equals(LiftDetection, other.LiftDetection)) {return false;}

			return true;
		}

		public override bool Equals(object other)
		{
			// Also returns false for null, since the is test fails.
			if (!(other is MethodJigShearCalibration)) { return false; }
			return Equals((MethodJigShearCalibration)other);
		}

		/// <summary>
		/// XOR of the same fields that Equals compares; null reference parameters contribute
		/// nothing.
		/// </summary>
		public override int GetHashCode()
		{
			int result =
				base.GetHashCode()
				^ NullTime.GetHashCode()
				^ NullTolerance.GetHashCode()
				^ NrOfRetriesForNull.GetHashCode()
				^ MoveVelocity.GetHashCode()
				^ MaxMoveDistance.GetHashCode()
				^ WaitAfterMove.GetHashCode()
				^ MeasurementTime.GetHashCode()
				^ MeasurementTolerance.GetHashCode();

			if (TouchdownParameters != null) { result ^= TouchdownParameters.GetHashCode(); }

			result ^= EnableLiftDetection.GetHashCode();
			result ^= MoveAfterLiftDistance.GetHashCode();
			result ^= MoveToolFreeDistance.GetHashCode();
			result ^= JigHeight.GetHashCode();

			if(LiftDetection != null) { result ^= LiftDetection.GetHashCode(); }

			return result;
		}

		#endregion

		#region printing
		/// <summary>
		/// Builds a readable summary. Non-breaking spaces keep label words together and the colons
		/// lined up, and lengths and forces are converted to the user's preferred units.
		/// </summary>
		public override string ToString()
		{
			FormatterLengthToUserPreference flpf = new FormatterLengthToUserPreference();
			FormatterForceToUserPreference fspf = new FormatterForceToUserPreference();

			var str = new System.Text.StringBuilder();
			// Calibration
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Null\u00A0time                       :\u00A0{0} {1}", NullTime,UnitTimePreset.UnitInBrackets));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Null\u00A0tolerance\u00A0[of\u00A0range]       :\u00A0{0} [%]", NullTolerance));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Nr.\u00A0of retries\u00A0for\u00A0null         :\u00A0{0}", NrOfRetriesForNull));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Lift\u00A0velocity\u00A0                  :\u00A0{0} [{1}/{2}]", flpf.Convert(MoveVelocity, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max.\u00A0lift\u00A0distance\u00A0             :\u00A0{0} {1}", flpf.Convert(MaxMoveDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Wait\u00A0after\u00A0move         \u00A0       : {0} {1}", WaitAfterMove, UnitTimePreset.UnitInBrackets));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Measurement\u00A0time                :\u00A0{0} {1}", MeasurementTime, UnitTimePreset.UnitInBrackets));
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Measurement\u00A0tolerance\u00A0[of\u00A0range]:\u00A0{0} [%]", MeasurementTolerance));

			// Touchdown lines, including jig height, are printed only when touchdown parameters
			// exist.
			if (TouchdownParameters != null)
			{
				// Touchdown parameters
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing force                   :\u00A0{0} {1}", fspf.Convert(TouchdownParameters.LandingForce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max. landing distance           :\u00A0{0} {1}", flpf.Convert(TouchdownParameters.MaxDistanceFindSurface, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing speed                   :\u00A0{0} [{1}/{2}]", flpf.Convert(TouchdownParameters.LandingSpeed, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Jig\u00A0height\u00A0                     :\u00A0{0} {1}", flpf.Convert(JigHeight, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
			}

			// Lift detection
			str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Enable\u00A0lift\u00A0detection           :\u00A0{0}", EnableLiftDetection));
			// Lift settings are listed only when lift detection is on.
			if (EnableLiftDetection)
			{
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Move\u00A0after\u00A0lift\u00A0detection\u00A0      :\u00A0{0} {1}", flpf.Convert(MoveAfterLiftDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
				str.AppendLine(string.Format(CultureInfo.InvariantCulture, "Tool\u00A0free\u00A0distance\u00A0             :\u00A0{0}\u00A0{1}", flpf.Convert(MoveToolFreeDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));

				if (LiftDetection != null)
				{
					str.AppendLine(LiftDetection.ToString());
				}
			}

			return str.ToString();
		}
		#endregion

		/// <summary>
		/// Null tolerance in AD counts or newtons, set in MyExec and written only to the trace.
		/// </summary>
		private double nullToleranceForce;
		/// <summary>
		/// Limit that DetermineMeasurement checks the spread against. MyExec sets it before calling
		/// DetermineMeasurement, and the value left from the previous run stays in place otherwise.
		/// </summary>
		private double measurementToleranceForce;

		/// <summary>
		/// Returns a MeasurementForce, the same type MyExec records into, with no samples.
		/// </summary>
		public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
		{
			return new MeasurementForce(tester, method, axes, startdatetime);
		}

		// Shared methods

		internal static MethodJigShearCalibration GetSampleMethod_s(string name, double force)
		{
			// Maps the force to a sensor body and returns that body's preset; bodies without a
			// case throw SharedClassesException.
			SensorBodies body = BaseMethod.Force2SensorBody(force);
			switch (body)
			{
				// Apollo and Atlas share one preset, which differs from Gaia only in
				// MoveAfterLiftDistance (0.2e-3 m against 0.1e-3 m). At 0.2e-3 m/s, the run-on
				// after detection therefore lasts 1 s here and 0.5 s for Gaia.
				case SensorBodies.Apollo:
				case SensorBodies.Atlas:
					return new MethodJigShearCalibration
					{
						Name = name,
						LimitForce = force,
						Destructive = false,
						EnableReturnToStartPosition = true,
						ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = true, MovementSpeed = 0.2e-3 },
						NullTime = 5,
						NullTolerance = 1.5,
						NrOfRetriesForNull = 1,
						MoveVelocity = 0.2e-3,
						MaxMoveDistance = 2.5e-3,
						WaitAfterMove = 5,
						MeasurementTime = 5,
						MeasurementTolerance = 1.5,
						EnableLiftDetection = true,
						MoveAfterLiftDistance = 0.2e-3,
						MoveToolFreeDistance = 0.5e-3,
						TouchdownParameters = new TouchdownParameters()
						{
							MaxDistanceFindSurface = 2.0e-3,
							LandingSpeed = 0.1e-3,
							LandingForce = SiUnitsBase.FromGramForce(10)
						},

						JigHeight = 0.05e-3,
						LiftDetection = new LiftDetectionParameters()
						{
							StartThresholdInCounts = 15,
							TimeAboveStartThreshold = 0.1,
							EndThresholdInCounts = 15,
							TimeBelowEndThreshold = 0.1,
						},
					};
				case SensorBodies.Gaia:
					return new MethodJigShearCalibration
					{
						Name = name,
						LimitForce = force,
						Destructive = false,
						EnableReturnToStartPosition = true,
						ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = true, MovementSpeed = 0.2e-3 },
						NullTime = 5,
						NullTolerance = 1.5,
						NrOfRetriesForNull = 1,
						MoveVelocity = 0.2e-3,
						MaxMoveDistance = 2.5e-3,
						WaitAfterMove = 5,
						MeasurementTime = 5,
						MeasurementTolerance = 1.5,
						EnableLiftDetection = true,
						MoveAfterLiftDistance = 0.1e-3,
						MoveToolFreeDistance = 0.5e-3,
						TouchdownParameters = new TouchdownParameters()
						{
							MaxDistanceFindSurface = 2.0e-3,
							LandingSpeed = 0.1e-3,
							LandingForce = SiUnitsBase.FromGramForce(10)
						},
						JigHeight = 0.05e-3,
						LiftDetection = new LiftDetectionParameters()
						{
							StartThresholdInCounts = 15,
							TimeAboveStartThreshold = 0.1,
							EndThresholdInCounts = 15,
							TimeBelowEndThreshold = 0.1,
						},
					};
				// Libra differs from Jupiter and Mars in its tighter null and measurement
				// tolerances (0.3 % against 0.5 %) and its lower landing force (30 against 200
				// gram-force).
				case SensorBodies.Libra:
					return new MethodJigShearCalibration
					{
						Name = name,
						LimitForce = force,
						Destructive = false,
						EnableReturnToStartPosition = true,
						ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = true, MovementSpeed = 0.3e-3 },
						NullTime = 3,
						NullTolerance = 0.3,
						NrOfRetriesForNull = 1,
						MoveVelocity = 0.3e-3,
						MaxMoveDistance = 10e-3,
						WaitAfterMove = 3,
						MeasurementTime = 3,
						MeasurementTolerance = 0.3,
						EnableLiftDetection = true,
						MoveAfterLiftDistance = 0.1e-3,
						MoveToolFreeDistance = 1.0e-3,
						TouchdownParameters = new TouchdownParameters()
						{
							MaxDistanceFindSurface = 2.0e-3,
							LandingSpeed = 0.1e-3,
							LandingForce = SiUnitsBase.FromGramForce(30)
						},

						JigHeight = 0.05e-3,
						LiftDetection = new LiftDetectionParameters()
						{
							StartThresholdInCounts = 3,
							TimeAboveStartThreshold = 0.3,
							EndThresholdInCounts = 3,
							TimeBelowEndThreshold = 0.1,
						},
					};
				case SensorBodies.Jupiter:
				case SensorBodies.Mars:
					return new MethodJigShearCalibration
					{
						Name = name,
						LimitForce = force,
						Destructive = false,
						EnableReturnToStartPosition = true,
						ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = true, MovementSpeed = 0.3e-3 },
						NullTime = 3,
						NullTolerance = 0.5,
						NrOfRetriesForNull = 1,
						MoveVelocity = 0.3e-3,
						MaxMoveDistance = 10e-3,
						WaitAfterMove = 3,
						MeasurementTime = 3,
						MeasurementTolerance = 0.5,
						EnableLiftDetection = true,
						MoveAfterLiftDistance = 0.1e-3,
						MoveToolFreeDistance = 1.0e-3,
						TouchdownParameters = new TouchdownParameters()
						{
							MaxDistanceFindSurface = 2.0e-3,
							LandingSpeed = 0.1e-3,
							LandingForce = SiUnitsBase.FromGramForce(200)
						},

						JigHeight = 0.05e-3,
						LiftDetection = new LiftDetectionParameters()
						{
							StartThresholdInCounts = 3,
							TimeAboveStartThreshold = 0.3,
							EndThresholdInCounts = 3,
							TimeBelowEndThreshold = 0.1,
						},
					};
				default:
					throw new SharedClassesException(
						WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(GetSampleMethod_s))
						+ " does not yet take body '" + body + "' into account",
						SharedClassesApplicationErrors.MethodGetSampleMethodReturnsErrorWhileRetrievingSampleMethod
					);
			}
		}

		#region IMethodCalibration
		/// <summary>
		/// Explicit interface members forward to the base class implementations.
		/// </summary>
		void IMethodCalibration.SetParentWindow(Window parent)
		{
			base.SetParentWindow(parent);
		}
		void IMethodCalibration.Prepare(string weightset, double setpoint, double factor)
		{
			base.Prepare(weightset, setpoint, factor);
		}
		void IMethodCalibration.GetComparerAndWeighset(out double comparer, out string weighset, out double factor)
		{
			base.GetComparerAndWeighset(out comparer, out weighset, out factor);
		}
		/// <summary>
		/// These expose the values that DetermineMeasurement stored in the base class.
		/// </summary>
		double? IMethodContainsCalibrationMeasurements.MeasurementValue => base.MeasurementValue;
		double? IMethodContainsCalibrationMeasurements.MeasurementADCValue => base.MeasurementADCValue;
		double? IMethodContainsCalibrationMeasurements.TemperatureADCValue => base.TemperatureADCValue;

		#endregion
	}
}
