/*
 * Drives the motherboard's linear axes through blocking move commands, and switches the force
 * controller's non-destructive and fallback modes on and off. Each move takes the shared
 * syncObjectMachineMoving lock, resets its wait handles and sends its commands. It then blocks in
 * WaitAny on the disposal, abort, touchdown, tool-protection, overload, end-of-test and completion
 * events, and turns most of these into exceptions unless waitingForTouchdown makes a touchdown or
 * abort set SurfaceDetectedLatch instead. Move timeouts come from CalculateTimeoutTime, which
 * EnableNonDestructive stretches through positionTimeoutMultiplicatonFactorDueToPid and
 * DisableNonDestructive resets to 1.
 */
using System;

using System.Linq;
using System.Runtime.Remoting.Activation;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;

using System.Globalization;

using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.MoveApi;
using WELRORA.TesterInterface;
using System.Threading.Tasks;
using System.Diagnostics.Contracts;
using WELRORA.BridgeInterfaces;
using System.Collections.Concurrent;
using WELRORA.PluggableDeviceFactory;

namespace WELRORA.CoreCondorSigma {
	using static WELRORA.UtilsManaged45.Utils45;
	using static WELRORA.UtilsManaged.SiUnitsBase;
	using SigmaInterfaces;
	using System.Diagnostics.Contracts;
	using WELRORA.Wpf.ControlLibrary;

	/// <summary>
	/// The command interpreter that turns requests from the syncronous
	/// actions into commands send to the motherboard and receives
	/// responses on asynchroneous events.
	/// </summary>
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IXmlSerializableConfiguration, IDeviceWithCommandsForFlashingEeprom, INameProvider, ISensorController, IXmlSerializable, IEquatable<Motherboard>, IClampingProvider, IDisposable {

		/// <summary>
		/// Moves X, Y and Z together so that every moving axis arrives at the same time. It waits
		/// up to 3 s for the move lock and throws a recoverable exception if another move still
		/// holds it. It returns early without moving when no axis qualifies or every distance is
		/// below the tolerance. Otherwise it returns only after completion, end of test or a
		/// latched surface detection, and throws on every other outcome.
		/// </summary>
		protected void GotoPositionMultipleAxesSimultanouslyPELVILIAOnly(in PositionWithEnabledAxes targetPosition, in Position currentPos, in Velocity velocityIn ) {
			Debug.WriteLine($"{Utils45.GetNameOfCallingFunction()}({targetPosition}, {velocityIn})");

			AssertWorkArea(targetPosition);

			// Holds the per-axis ready handles of the axes that really move; the finally block
			// also reads it to release the background waiter.
			var waitHandlesComposed = new List<EventWaitHandle>();

			if (System.Threading.Monitor.TryEnter(syncObjectMachineMoving, 3000)) {
				try {
					MachineMoving = true;

					// Order matters here: WaitAny returns the lowest signalled index, so disposal
					// and abort win over completion, and the switch below depends on these exact
					// positions.
					var waitHandles = new EventWaitHandle[] {
						eventDisposing,
						motionAbortEvent,
						touchdownEvent,
						toolprotectFromTouchdownSensorEvent,
						toolprotectFromForceSensorEvent,
						forceSensorOverloadEvent,
						endOfTestEvent,
						waitReadyPositioningComposed
					 };

					double xt = 0, yt = 0, zt = 0;

					// clip speeds to grid velocity if enabled  (NGM-8034)
					Velocity clippedVelocity = new Velocity(velocityIn);
					// Slow speed mode limits each component separately, so the direction of the
					// velocity vector can change when only some components exceed the limit.
					if( !(this.slowSpeedModeProvider is null) && this.slowSpeedModeProvider.SlowSpeedModeEnabled ) {
						clippedVelocity.x = slowSpeedModeProvider.LimitLinearVelocityIfSlowSpeedMode(velocityIn.x);
						clippedVelocity.y = slowSpeedModeProvider.LimitLinearVelocityIfSlowSpeedMode(velocityIn.y);
						clippedVelocity.z = slowSpeedModeProvider.LimitLinearVelocityIfSlowSpeedMode(velocityIn.z);
					}

					// An axis counts only when the target enables it and its speed magnitude
					// exceeds 1e-8; a zero speed would make the time division below meaningless.
					bool xMove = targetPosition.MoveX && Math.Abs(clippedVelocity.x) > 1e-8;
					bool yMove = targetPosition.MoveY && Math.Abs(clippedVelocity.y) > 1e-8;
					bool zMove = targetPosition.MoveZ && Math.Abs(clippedVelocity.z) > 1e-8;
					if( !(xMove || yMove || zMove) ) {
						Utils.ReportError(
							new CoreCondorSigmaException(String.Format(CultureInfo.InvariantCulture,
								"No axes have been selected for moving or their velocity is below {0} [nm/s]",
								10.0), ApplicationErrors.NoAxesSelected));
						return;
					}

					// Per-axis distances shorter than this tolerance are not commanded, e.g. an X
					// offset of 2e-7 drops X from the move. Under closed-loop feed-forward-and-PID
					// the tolerance is 0, so no distance is dropped.
					double tolerance = 3.6e-7;
					if( MotionControl == TesterInterface.MotionControl.ClosedLoopFeedForwardAndPID ) {
						tolerance = 0; // NGM-18251 MOT-4313 Moves smaller than 0.36 nm with non-Ti drivers result in 'Timeout' in X or Y-axis / interpreted as stall
					}

					if( xMove ) {
						double xDistance = targetPosition.x - currentPos.x;
						if( Math.Abs(xDistance) >= tolerance ) {
							// This is the time the axis would need alone at its own speed, e.g. a
							// distance of 1e-5 at 1e-4 per second gives 0.1 s.
							xt = Math.Abs(xDistance / clippedVelocity.x);
						}
						else {
							xMove = false;
						}
					}
					if( yMove ) {
						double yDistance = targetPosition.y - currentPos.y;
						if( Math.Abs(yDistance) >= tolerance ) {
							yt = Math.Abs(yDistance / clippedVelocity.y);
						}
						else {
							yMove = false;
						}
					}
					if( zMove ) {
						double zDistance = targetPosition.z - currentPos.z;
						if( Math.Abs(zDistance) >= tolerance ) {
							zt = Math.Abs(zDistance / clippedVelocity.z);
						}
						else {
							zMove = false;
						}
					}

					if( !(xMove || yMove || zMove) ) { // NGM-18251 MOT-4313 Moves smaller than 0.36 nm do not cause timeouts in X or Y-axis / interpreted as stall
						Trace.WriteLine(FormattableString.Invariant($"The requested move is smaller than the tolerance of {tolerance*1e6} [µm]"));
						return;
					}
					
					// vmove = dmove / t        =>      timeout time's proportional to distance / velocity
					// The move takes max(xt, yt)
					// The increase (factor) speed)(x) = (distance moved in x / distance moved in xy) * xVelocity
					// etc.
					double t = Max(xt, yt, zt); // time over which we plan to finish the vector
					Velocity speed = new Velocity {
						x = clippedVelocity.x,
						y = clippedVelocity.y,
						z = clippedVelocity.z,
						p = clippedVelocity.p
					};
					// Each speed is scaled by the axis's share of the longest time, so all axes
					// finish together. With xt = 0.1 s and yt = 0.05 s, X keeps its full speed and
					// Y runs at half, and both arrive after 0.1 s. Axes whose time is 0 get speed
					// 0. When t is 0, the clipped speeds are kept unchanged.
					if( t != 0 ) {
						speed.x = (xt / t) * clippedVelocity.x;
						speed.y = (yt / t) * clippedVelocity.y;
						speed.z = (zt / t) * clippedVelocity.z;
					}

					speed = SkipVelocityImpl.FilterVelocity(targetPosition, LinearAxes, speed);

					if( xMove ) {
						var motionAxis = TesterInterface.MotionAxes.X;

						// Subtracting MotionAxes.X turns the axis enum into its offset, which is
						// the index into LinearAxes.
						var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X];
						waitHandlesComposed.Add(axis.WaitReadyPositioning);
					}
					if( yMove ) {
						var motionAxis = TesterInterface.MotionAxes.Y;

						var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X];
						waitHandlesComposed.Add(axis.WaitReadyPositioning);
					}
					if( zMove ) {
						var motionAxis = TesterInterface.MotionAxes.Z;

						var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X];
						waitHandlesComposed.Add(axis.WaitReadyPositioning);
					}


					// The timeout for the whole vector is based on the common time t, e.g. 0.1 s
					// gives (2 * 0.1 + 6) s times the settings factor when the PID factor is 1.
					var timeoutTime = CalculateTimeoutTime(t);

					// Clearing the latch and every event before any command is sent keeps a signal
					// left from an earlier move from ending this wait at once.
					SurfaceDetectedLatch = false;
					foreach( var waitHandle in waitHandles ) {
						waitHandle.Reset();
					}

					// The per-axis commands below are sent after this prepare call and before
					// SendCommandMotionExecuteMoves.
					SendCommandMotionPrepareMoves(prepare: true);
					if( xMove ) {

						if( MotionControl == TesterInterface.MotionControl.ClosedLoopFeedForwardAndPID ) {
							Trace.WriteLine("Using ClosedLoopFeedForwardAndPID, SendCommandMotionMaxAccelerationMaxDeceleration X");
							// Lower Max acceleration and deceleration if we are not moving exactly along x-direction.
							// Only works for HG because partly makes use of GemLinearAxis / GemLinearAxisTi

							TesterInterface.MotionAxes motionAxis = MotionAxes.X;
							var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X] as IHasTechnosoftMotorDriver;
							if( !(axis is null) ) {
								// Acceleration and deceleration limits are scaled by the X speed's
								// share of the velocity's Length, e.g. a ratio of 0.5 halves both.
								// This is done only when the axis exposes its motor driver limits,
								// and the finally block restores them.
								double xratio = speed.x / clippedVelocity.Length;
								double adjustedMaxAcceleration = axis.MaxAcceleration * xratio;
								double adjustedMaxDeceleration = axis.MaxDeceleration * xratio;
								SendCommandMotionMaxAccelerationMaxDeceleration(motionAxis, adjustedMaxAcceleration, adjustedMaxDeceleration);
							}
						}


						TesterInterface.MotionAxes motionAxis1 = TesterInterface.MotionAxes.X;
						SendCommandMotionMoveAbsPositionLinear(in motionAxis1, targetPosition.x, speed.x);
					}

					if( yMove ) {

						if( MotionControl == TesterInterface.MotionControl.ClosedLoopFeedForwardAndPID ) {
							Trace.WriteLine("Using ClosedLoopFeedForwardAndPID, SendCommandMotionMaxAccelerationMaxDeceleration Y");
							// Lower Max acceleration and deceleration if we are not moving exactly along y-direction.
							// Only works for HG because partly makes use of GemLinearAxis / GemLinearAxisTi

							TesterInterface.MotionAxes motionAxis = MotionAxes.Y;
							var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X] as IHasTechnosoftMotorDriver;
							if( !(axis is null) ) {
								// Y gets the same scaling as X; Z always keeps its limits
								// unchanged.
								double yratio = speed.y / clippedVelocity.Length;
								double adjustedMaxAcceleration = axis.MaxAcceleration * yratio;
								double adjustedMaxDeceleration = axis.MaxDeceleration * yratio;
								SendCommandMotionMaxAccelerationMaxDeceleration(motionAxis, adjustedMaxAcceleration, adjustedMaxDeceleration);
							}
						}
						
						TesterInterface.MotionAxes motionAxis2 = TesterInterface.MotionAxes.Y;
						SendCommandMotionMoveAbsPositionLinear(in motionAxis2, targetPosition.y, speed.y);
					}

					if( zMove ) {
						TesterInterface.MotionAxes motionAxis = TesterInterface.MotionAxes.Z;
						SendCommandMotionMoveAbsPositionLinear(in motionAxis, targetPosition.z, speed.z);
					}

					// while moving:
					foreach( var waitHandle in waitHandlesComposed ) {
						// The per-axis ready handles are reset only after every move command has
						// been sent, and just before the background waiter and the execute command
						// start.
						waitHandle.Reset();
					}
					
					if( waitHandlesComposed.Count > 0 ) {
						// A long-running task folds the per-axis ready handles into
						// waitReadyPositioningComposed, which is entry 7 of waitHandles, so the
						// single WaitAny below covers all moving axes. If its own WaitAll times
						// out, it only traces, and the main wait then times out as well.
						Task.Factory.StartNew(() => {
							if( tsTesterPositioningCommands.TraceVerbose ) {
								LogStartBackgroundTask(FormattableString.Invariant($"Waiting for readyPositioning of {waitHandlesComposed.Count} axes (timeoutTime = {timeoutTime:F2} [s])"));
							}
							var array = waitHandlesComposed.ToArray();
							if( System.Threading.WaitHandle.WaitAll(array, timeout: TimeSpan.FromSeconds(timeoutTime)) ) {
								waitReadyPositioningComposed?.Set();
							}
							else {
								Trace.WriteLine("Timeout while waiting for all axes to finish");
							}
						}, new CancellationToken(), TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
					}

					SendCommandMotionExecuteMoves();

					// Uses the same timeout as the background task; the returned index selects the
					// case below.
					int ev = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(timeoutTime));
					switch( ev ) {
						default:
							if( ev == WaitHandle.WaitTimeout ) {
								// On timeout the raw position goes into the message, Abort() is
								// called, and the caller receives ApplicationTimeoutException.
								var position = GetPositionRaw(false, true);

								string timeoutMessage = FormattableString.Invariant($"Timeout after {(1000 * timeoutTime):F0} [ms] while moving; now at {position}.");
								Trace.WriteLine(Utils45.GetNameOfCallingFunction() + ": " + timeoutMessage);

								// We will result in the same state as when a touchdown/surface detection causes us to
								// abort the move.
								Abort();
								throw new ApplicationTimeoutException(timeoutMessage);
							}

							Trace.WriteLine($"event with id {ev} causes this function to continue");
							break;

						case 0: // disposed
							throw new DisposingException("Disposed when executing " + Utils45.GetNameOfCallingFunction() + "()");

						case 1: // motionAbortEvent
							// When a touchdown is expected, an abort counts as surface detection:
							// the latch is set and the method returns normally.
							if( waitingForTouchdown ) {
								Trace.WriteLine("motionAbortEvent/touchdown");
								SurfaceDetectedLatch = true;
							}
							else {
								Trace.WriteLine("motionAbortEvent");
								throw new CondorSigma.AbortedException("Aborted while moving. " + reasonMotionAborted, CondorSigma.SharedClassesApplicationErrors.AbortedWhileMoving);
							}

							break;

						case 2: // touchdownEvent
							Trace.WriteLine($"{Utils.Timestamp} touchdownEvent");
							// A touchdown that was not expected is treated as a tool-protection
							// violation and thrown.
							if( waitingForTouchdown ) {
								SurfaceDetectedLatch = true;
							}
							else {
								Trace.WriteLine($"{Utils.Timestamp} {Utils45.GetNameOfCallingFunction()} unexpected touchdown is now (20200715) an exception");
								throw new SharedClasses.ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the touchdown limit (TD sensor)");
							}
							break;

						case 3: // tool protection touchdown
							Trace.WriteLine("toolprotectFromTouchdownSensorEvent");
							throw new SharedClasses.ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the tool protection limit (TD sensor)");
							//tool protection event
						case 4:
							Trace.WriteLine("toolprotectFromForceSensorEvent");
							throw new SharedClasses.ToolProtectionLimitExceededException("Vectored move aborted because the force exceeded the tool protection limit (force sensor)");

						case 5: // overload
							Trace.WriteLine("forceSensorOverloadEvent");
							throw new SharedClasses.SensorOverloadException("Vectored move aborted because of a force sensor overload");

						case 6: // end of test
							// End of test returns normally without setting the latch; callers can
							// tell it apart from completion through EndOfTestEventRaised.
							Trace.WriteLine("endOfTestEvent");
							break; // do not proceed

						case 7: // complete
							if( tsTesterPositioningCommands.TraceVerbose ) {
								Trace.WriteLine("waitReadyPositioningComposed");
							}
							break;

					}
				}
				finally {
					try {
						// If the composed handle is not set, the move ended early. Setting every
						// per-axis handle lets the background WaitAll finish instead of running
						// out its full timeout.
						if( !waitReadyPositioningComposed.WaitOne(0) ) {
							// Set all waithandles if waitReadyPositioningComposed has not yet been set
							foreach( var waitHandle in waitHandlesComposed ) {
								waitHandle?.Set();
							}
						}
					}
					catch( Exception ex ) {
						Utils.HandleException(ex);
					}

					// Restores the unscaled X and Y acceleration limits however the move ended,
					// since these are the only two axes scaled above.
					if( MotionControl == TesterInterface.MotionControl.ClosedLoopFeedForwardAndPID ) {
						Trace.WriteLine("ClosedLoopFeedForwardAndPID, Resetting MaxAccelerationMaxDeceleration Y");
						var axis1 = LinearAxes[0] as IHasTechnosoftMotorDriver;
						if( !(axis1 is null) ) {
							SendCommandMotionMaxAccelerationMaxDeceleration(MotionAxes.X, axis1.MaxAcceleration, axis1.MaxDeceleration);
						}
						TesterInterface.MotionAxes motionAxis = MotionAxes.Y;
						var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X] as IHasTechnosoftMotorDriver;
						if( !(axis is null) ) {
							SendCommandMotionMaxAccelerationMaxDeceleration(motionAxis, axis.MaxAcceleration, axis.MaxDeceleration);
						}
					}

					// The flag is cleared after every move, so each move that seeks a touchdown
					// needs it set again beforehand.
					waitingForTouchdown = false;

					MachineMoving = false;
					// Releasing the lock in finally means an exception from any case above does
					// not block later moves.
					System.Threading.Monitor.Exit(syncObjectMachineMoving);
				}
			}
			else {
				// Reached when the lock stayed busy for the whole 3 s wait; the exception is
				// marked Recoverable.
				throw new CoreCondorSigmaException(string.Format(CultureInfo.InvariantCulture, "Already handling another move command. Waited {0:F1} [s]. May happen when clicking a button while busy", 3), ApplicationErrors.AlreadyHandlingAnotherMoveCommand) {
					ErrorSeverity = ErrorSeverity.Recoverable
				};
			}
		}

		/// <summary>
		/// Turns off whichever non-destructive mode EnableNonDestructivePID selects and stops
		/// motion. It then resets the timeout factor so that later moves get normal timeouts.
		/// </summary>
		public void DisableNonDestructive() {
			if( EnableNonDestructivePID ) {
				SendEnableNonDestructivePid(false, 0, 0, false);
			} else {
				SendCommandForceMeasurementsEnableNonDestructiveADCCounts(false, 0);
			}
			StopMotion();
			positionTimeoutMultiplicatonFactorDueToPid = 1;
		}

		public void EnableNonDestructive(double maxSensorForce, double holdForce, double holdTime, bool isPullTest) {
			// Resets the end-of-test signal so a signal left from an earlier test does not end the
			// next move at once.
			endOfTestEvent?.Reset();

			// The hold force is compared by magnitude with the sensor maximum, e.g. -3 N on a 2 N
			// sensor throws a Warning-severity exception that gives both values in N and
			// gram-force.
			if( Math.Abs(holdForce) > maxSensorForce ) {
				throw new CoreCondorSigmaException(
					String.Format(CultureInfo.InvariantCulture, 
					"The non-destructive method attempts to set the force limit to {0:F2} [N] ({1:F0} [gf]). " +
					"to a sensor assembly with a maximum force of {2:F0} [N] ({3:F0} [gf]). " +
					"Either reduce the method's force limit, use another sensor, or increase the sensor's or tool's force limit if possible!",
					Math.Abs(holdForce),
					Math.Abs(holdForce) / NewtonPerGramForce,
					maxSensorForce,
					maxSensorForce / NewtonPerGramForce
					), ApplicationErrors.NonDestructHoldForceTooLargeForSensorAssembly) {
						ErrorSeverity = ErrorSeverity.Warning
				};
			}

			// Older firmware forces PID mode off. The property stays false after this call, so
			// later calls also take the ADC-count path.
			if(  VersionFirmware < version_5_3  ) {
				if( EnableNonDestructivePID ) {
					Trace.WriteLine("Forcing EnableNonDestructivePID to false, firmware version cannot handle it");
					EnableNonDestructivePID = false;
				}
			}

			if( EnableNonDestructivePID ) {

				// A hold time of exactly 0 selects a one-shot hold.
				bool oneShot = holdTime == 0;
				// Pull tests and all other tests use separate parameter sets.
				NonDestructParameters nondestructParameters = isPullTest ?
															NonDestructParameters :
															NonDestructParametersOtherTests;

				PIDParameters pid = nondestructParameters.PidParameters;

				// The gains and error threshold are sent before the enable command below.
				SendForceMeasurementsNonDestructivePidSetParams(pid.pGain, pid.iGain, pid.dGain, nondestructParameters.ErrorThreshold);

				if( LogPidEvents ) {
					SendCommandForceMeasurementsSubscribeToEvent(eventGroupForceMeasurements.NonDestructivePidEnabled, LogPidEvents);
					StartNewFilePidEvents(holdForce, nondestructParameters, holdTime, oneShot);
				}

				SendEnableNonDestructivePid(true, holdForce, nondestructParameters.ForceMarginFactor, oneShot);

				// Timeouts are stretched by 1/pGain, e.g. a pGain of 0.25 makes the factor 4, so a
				// 0.1 s move gets (2 * 4 * 0.1 + 6) s times the settings factor. With a pGain of 0
				// the previous factor stays.
				if( pid.pGain != 0.0 ) {
					this.positionTimeoutMultiplicatonFactorDueToPid = 1.0 / pid.pGain;
				}
			}
			else {
				// Without PID, the hold force is sent as a magnitude in ADC counts, and only when
				// the version check passes.
				if( CheckSoftwareVersion(minimumVersionNonDestructivePidWithADCCounts, true, true) ) {
					double holdForceInADC = GetForceInADCCounts(holdForce);
					SendCommandForceMeasurementsEnableNonDestructiveADCCounts(true, Math.Abs(holdForceInADC));
				}
			}
		}

		/// <summary>
		/// Converts the target force to ADC counts and derives the allowed margin from it;
		/// disabling sends a zero target and a zero margin.
		/// </summary>
		public void SendEnableNonDestructivePid(bool enable, double forceTargetInN, double forceMarginFactor, bool oneShot) {
			double forceTargetInADCCounts = 0;
			if(  enable ) {
				// The margin factor is checked only when enabling, since with a zero target the
				// margin is 0 anyway.
				if( forceMarginFactor <= 0.0 ) {
					throw new ArgumentOutOfRangeException(Utils45.GetNameOfCallingFunction() + ": forceMarginFactor should be > 0");
				}
				forceTargetInADCCounts = GetForceInADCCounts(forceTargetInN);
			}
			
			if( CheckSoftwareVersion(minimumVersionNonDestructivePidWithADCCounts, true, true) ) {
				// For example, a target of 1000 counts with a factor of 0.1 gives a margin of 100
				// counts.
				double forceMargin = forceTargetInADCCounts * forceMarginFactor;
				SendForceMeasurementsNonDestructivePidEnableADCCounts(enable, forceTargetInADCCounts, forceMargin, oneShot);
			}
		}

		public bool EndOfTestEventRaised() {
			// Polls without blocking; a null event reads as not raised.
			return endOfTestEvent?.WaitOne(0) ?? false;
		}

		public void DisableFallback() {
			SendCommandForceMeasurementsEnableFallbackADCCounts(false, 0, false);
		}

		/// <summary>
		/// Sends the threshold in ADC counts with its sign kept, unlike the non-destructive hold
		/// force, together with whether a negative force is expected. Nothing is sent when the
		/// version check fails.
		/// </summary>
		public void EnableFallback(double forceThreshold, bool expectNegativeForce) {
			if( CheckSoftwareVersion(minimumVersionNonDestructivePidWithADCCounts, true, true) ) {
				double forceThresholdInADC = GetForceInADCCounts(forceThreshold);
				SendCommandForceMeasurementsEnableFallbackADCCounts(true, forceThresholdInADC, expectNegativeForce);
			}
		}


		/// <summary>
		/// Reads a freshly updated position and moves to that position plus distance, with no
		/// work-area check and no clipping.
		/// </summary>
		private void LinearAxisMoveRelative(TesterInterface.MotionAxes axis, double distance, double speed) {
			double axisPosition = LinearAxisGetPosition(axis, true);
			Trace.WriteLine(FormattableString.Invariant($"{axis}-pos: {1e6 * axisPosition:F1} [µm]"));
			LinearAxisMoveAbsolute(axis, axisPosition + distance, axisPosition, speed, false, false);
		}

		/// <summary>
		/// Wraps the move command in a callback for the private overload, which handles locking,
		/// waiting and errors. Clipping happens inside the callback, so the work-area check, the
		/// timeout and the logged description all use the unclipped target.
		/// </summary>
		protected internal void LinearAxisMoveAbsolute(TesterInterface.MotionAxes motionAxis, double targetPosition, double currentPosition, double speed, bool assertWorkArea = false, bool clip = false) {
			LinearAxisMoveAbsolute(motionAxis, targetPosition, currentPosition, speed, adjustedSpeed => {
				if( clip ) {
					var axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X];
					targetPosition = axis.ClipPosition(targetPosition);
				}
				SendCommandMotionMoveAbsPositionLinear(in motionAxis, targetPosition, adjustedSpeed);
			}, assertWorkArea);
		}

		/// <summary>
		/// Allows twice the theoretical time, stretched by the PID factor, plus 6 s, all scaled by
		/// the settings factor. For example, 0.5 s with a PID factor of 1 and a settings factor of
		/// 1.5 gives (1 + 6) * 1.5 = 10.5 s.
		/// </summary>
		double CalculateTimeoutTime(double theoreticalTime) {
			double extraFactorDueToPid = positionTimeoutMultiplicatonFactorDueToPid;
			double timeoutTime = (2 * extraFactorDueToPid * theoreticalTime
								+ 6.0)
								* Settings.Default.TimeoutFactorLinearMovements;
			return timeoutTime;
		}

		/// <summary>
		/// Runs one single-axis move: it validates the request, adjusts the speed, takes the move
		/// lock without waiting, invokes the action with the final speed and then blocks until an
		/// event or a timeout.
		/// </summary>
		private void LinearAxisMoveAbsolute(TesterInterface.MotionAxes motionAxis, double targetPosition, double currentPosition, double speed, Action<double> action, bool assertWorkArea) {
			System.Diagnostics.Trace.WriteLineIf(tsTesterPositioningCommands.TraceVerbose, $"{Utils45.GetNameOfCallingFunction()}(motionAxis = {motionAxis}, targetPosition = {1e6 * targetPosition:F2} [µm], speed = {1e3 * speed} [mm/s], assertWorkArea = {assertWorkArea}");
			BaseAxisLinear axis = LinearAxes[motionAxis - TesterInterface.MotionAxes.X];
			

			if( assertWorkArea ) {
				axis.AssertWorkArea(targetPosition);
			}

			// A speed of 0 does nothing when the axis is already at the target; otherwise it
			// throws, since the move time and timeout would be infinite.
			if( speed == 0 ) {
				if( targetPosition == currentPosition ) {
					// The parameters were 0=0, so we cannot
					// move and we are already there, so do absolutely
					// nothing.
					return;
				}

				// The parameters were something else, and moving at speed 0 told us something was erroneous.
				throw new ArgumentException(nameof(speed));
			}

			// An abort already under way rejects the move before any command is sent.
			if( AbortInProgress ) {
				throw new CondorSigma.AbortedException("Aborted while moving. " + reasonMotionAborted, CondorSigma.SharedClassesApplicationErrors.AbortedWhileMoving);
			}

			double adjustedSpeed;
			// The speed may first be moved out of the axis's skipped band between SkipVelocityMin
			// and SkipVelocityMax; slow speed mode may then lower it further.
			if( SkipResonatingSpeeds ) {
				bool isClipped;
				speed = SkipVelocityImpl.ClipSpeed(speed, axis.SkipVelocityMin, axis.SkipVelocityMax, out isClipped);
			}

			adjustedSpeed = speed;

			// trip limit to GridFeedrate if enabled
			if( !(this.slowSpeedModeProvider is null) && this.slowSpeedModeProvider.SlowSpeedModeEnabled ) {
				adjustedSpeed = this.slowSpeedModeProvider.LimitLinearVelocityIfSlowSpeedMode(speed);
			}

			// Unlike the multi-axis move, this does not wait for the lock and throws at once if
			// the lock is held.
			if( System.Threading.Monitor.TryEnter(syncObjectMachineMoving) ) {
				try {
					MachineMoving = true;

					// Uses the same event order as the multi-axis move, with this axis's own ready
					// handle as the completion event at index 7.
					var waitHandles = new EventWaitHandle[]
					 {
							eventDisposing,
							motionAbortEvent,
							touchdownEvent,
							toolprotectFromTouchdownSensorEvent,
							toolprotectFromForceSensorEvent,
							forceSensorOverloadEvent,
							endOfTestEvent,
							axis.WaitReadyPositioning
					 };

					double distance = (targetPosition - currentPosition);
					// The timeout uses the final speed, e.g. a distance of 2e-5 at 1e-4 per second
					// gives a theoretical time of 0.2 s.
					double theoreticalTime = Math.Abs(distance / adjustedSpeed);
					var timeoutTime = CalculateTimeoutTime(theoreticalTime);

					string moveDescription = string.Format(CultureInfo.InvariantCulture, "moving from {0:F2} [µm] to {1:F2} [µm] at {2:F3} [mm/s] ({3}-axis)", 1e6 * currentPosition, 1e6 * targetPosition, 1e3 * adjustedSpeed, motionAxis);
					Trace.WriteLine(moveDescription);

					SurfaceDetectedLatch = false;
					foreach( var waitHandle in waitHandles ) {
						waitHandle.Reset();
					}

					// Submit move command (action) ---------------------------------
					action(adjustedSpeed);
					//-----------------------------------------------------------------

					// while moving:
					int ev = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(timeoutTime));
					switch( ev ) {
						default:
							if( ev == WaitHandle.WaitTimeout ) {
								var position = LinearAxisGetPosition(motionAxis, true);
								string timeoutMessage = FormattableString.Invariant($"Timeout after {(1000 * timeoutTime):F0} [ms] while {moveDescription}; now at {1e6 * position:0.00} [µm].");
								
								// If we did not move (because it was the same position) then we let the caller know.
								if( Math.Abs(position - currentPosition)< 3e-6 ) {
									timeoutMessage += " Machine hardly moved. Possible causes: (1) machine stalled (2) electrical failure";
								}
								Trace.WriteLine(Utils45.GetNameOfCallingFunction() + ": " + timeoutMessage);

								// We will result in the same state as when a touchdown/surface detection causes us to
								// abort the move.
								Abort();
								throw new ApplicationTimeoutException(timeoutMessage);
							}

							Trace.WriteLine($"event with id {ev} causes this function to continue");
							break;
						case 0: // disposed
							throw new DisposingException("Disposed when executing " + Utils45.GetNameOfCallingFunction() + "()");

						case 1: // motionAbortEvent
							if( waitingForTouchdown ) {
								Trace.WriteLine("motionAbortEvent/touchdown");
								SurfaceDetectedLatch = true;
							}
							else {
								Trace.WriteLine("motionAbortEvent");
								throw new AbortedException("Aborted while moving. " + reasonMotionAborted, SharedClassesApplicationErrors.AbortedWhileMoving);
							}

							break;

						case 2: // touchdownEvent
							Trace.WriteLine($"{Utils.Timestamp} touchdownEvent (ends motion)"); 
							if( waitingForTouchdown ) {
								SurfaceDetectedLatch = true;
							}
							else {
								throw new SharedClasses.ToolProtectionLimitExceededException("Move aborted because the force exceeded the tool protection limit (TD sensor)");
							}
							break;

						case 3: // tool protection touchdown
							Trace.WriteLine("toolprotectFromTouchdownSensorEvent");
							throw new SharedClasses.ToolProtectionLimitExceededException("Move aborted because the force exceeded the tool protection limit (TD sensor)");

						//tool protection event
						case 4:
							Trace.WriteLine("toolprotectFromForceSensorEvent");
							throw new SharedClasses.ToolProtectionLimitExceededException("Move aborted because the force exceeded the tool protection limit (force sensor)");

						case 5: // overload
							Trace.WriteLine("forceSensorOverloadEvent");
							throw new SharedClasses.SensorOverloadException("Move aborted because of a force sensor overload");

						case 6: // end of test
							Trace.WriteLine("endOfTestEvent");
							break; // do not proceed

						case 7: // complete
									// Check position to see if axis is where is supposed to be
							double actualAxisPosition = LinearAxisGetPosition(motionAxis, true);
							double deviation = targetPosition - actualAxisPosition;
							if( Math.Abs(deviation) > 1e-3 /* 1 millimeter */ )
								Trace.WriteLine(FormattableString.Invariant($"Failure in move command, requested position = {1e6 * targetPosition:F1} [µm], current position = {1e6 * actualAxisPosition:F1}, deviation = {1e6 * deviation:F1} [µm]"));

							break;
					}
				}
				finally {
					// Clears the touchdown flag and releases the lock on every exit path, as the
					// multi-axis move does.
					waitingForTouchdown = false;

					MachineMoving = false;
					System.Threading.Monitor.Exit(syncObjectMachineMoving);
				}
			}
			else {
				throw new CoreCondorSigmaException("Already handling another move command. May happen when clicking a button while busy", ApplicationErrors.AlreadyHandlingAnotherMoveCommand) { ErrorSeverity = ErrorSeverity.Recoverable };
			}
		}

		/// <summary>
		/// Turns the axis enum into an index and refreshes that axis through the BaseAxisLinear
		/// overload. It then returns the axis's AbsPosition passed through ClipPosition.
		/// </summary>
		protected internal double LinearAxisGetPosition(TesterInterface.MotionAxes axis, bool updateNowAndWait) {
			BaseAxisLinear virtualAxis = LinearAxes[axis - TesterInterface.MotionAxes.X];
			LinearAxisGetPosition(virtualAxis, updateNowAndWait);
			return virtualAxis.ClipPosition(virtualAxis.AbsPosition);
		}

		protected internal double LinearAxisGetPosition(LinearAxis axis, bool updateNowAndWait) {
			// Uses the enum's integer value directly as the LinearAxes index and returns the
			// BaseAxisLinear overload's result without clipping.
			BaseAxisLinear virtualAxis = LinearAxes[(int)axis];
			return LinearAxisGetPosition(virtualAxis, updateNowAndWait);
		}
	}
}
