/*
 * Wraps the asynchronous command senders of the motion and measurement controller so that each
 * call blocks until a matching reply event is signalled. Each synchronous wrapper builds a label
 * from its caller's name and arguments. It passes a send action, a success wait handle, an
 * optional error wait handle and a timeout to SendCommandSync. SendCommandSync serialises all of
 * this on one lock and retries on timeouts. After the success event, several wrappers read a field
 * that was filled in while the reply was handled. The rest of the file holds change-notifying
 * configuration and UI properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.TesterInterface;
using WELRORA.Wpf.ControlLibrary;
using System.Globalization;
using System.Diagnostics;
using WELRORA.BaseClasses;
using System.Collections;
using System.ComponentModel;
using WELRORA.SecsGemUsingFabLink;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.SigmaInterfaces;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.ImageStoreImpl;
using System.Linq;
using WELRORA.Calibration;
using WELRORA.Wpf.MVVM;
using WELRORA.PluggableDeviceFactory;

namespace WELRORA.CoreCondorSigma
{
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, WELRORA.SigmaInterfaces.INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
	{
		/// <summary>
		/// Appended to the homing error messages built below, except in the message used when an
		/// abort was already in progress.
		/// </summary>
		private const string HomingPossibleReasons = "Possible reasons: 1) User abort; 2) Emergency switch; 3) The sensor detects a force while homing; 4) The sensor clips to its maximum value; 5) The encoder strips or sensor are dirty;";

		/// <summary>
		/// Ensures that only one operation at the same time generates command to be send
		/// Supports 'maxTries' attempts in case of timeout
		/// Only commands to 'Semi-personality', 'Tester' and 'MotorControl' should go thru this method
		/// </summary>
		/// <param name="action">generates the command and send it</param>
		/// <param name="function">Short name of what the method is going to do</param>
		/// <param name="evt">The API event that should be triggered to signal success of this command</param>
		/// <param name="evtName">Name of success event</param>
		/// <param name="errorEvt">In case Sigma acknowledges receipt of the command but does not complete, this is the event from the ACK that signals what has happened</param>
		/// <param name="errorEvtName">Name of the error event</param>
		/// <param name="timeoutTime">Initial timeout value, seconds</param>
		/// <param name="maxTries">In case of timeout retry this command this many times on timeout</param>
		private void SendCommandSync(Action action, string function, EventWaitHandle evt, string evtName, EventWaitHandle errorEvt, string errorEvtName,
			double timeoutTime, bool log, int maxTries = 1)
		{
			// The whole retry loop runs under this lock, so a retry cannot interleave with another
			// thread's command. The same lock is entered again in SendCommandSyncOnce, which works
			// because C# monitor locks are re-entrant for the owning thread.
			lock (syncObjectWriteDataToDspSync)
			{
				// Counts failed attempts. For example, with maxTries 3 the third timeout makes it
				// 3, which meets the limit and rethrows. With maxTries 1, or any value of 0 or
				// below, the first timeout rethrows, so at least one attempt is always made.
				int retryCounter = 0;
				// Leaves only through the return on success or through a rethrow.
				// ErrorWhileExecutingException and DisposingException are not caught here, so they
				// end the loop at once without a retry.
				while (true)
				{
					try
					{
						// Each attempt resets the handles and calls the send action again, so a
						// retry resends the whole command.
						this.SendCommandSyncOnce(action, function, evt, evtName, errorEvt, errorEvtName, timeoutTime, log);
						return;
					}
					// Timeout
					catch (ApplicationTimeoutException e)
					{
						// not enough retries?
						if (++retryCounter >= maxTries)
						{
							// then give up (up to caller to decide whether this is fatal or not)
							throw;
						}
						else
						{
							// otherwise retry
							Utils.HandleExpectedException(e, false);
						}
					}
					// Timeout on thread lock
					catch (TimeoutException e)
					{
						// Same retry accounting as for ApplicationTimeoutException, applied to
						// TimeoutException from a lock wait inside the send path.
						if (++retryCounter >= maxTries)
						{
							throw;
						}
						else
						{
							// Reports the exception as expected and falls through to the progress
							// report, then loops for another attempt.
							Utils.HandleExpectedException(e, false);
						}
					}

					// Runs only after a caught timeout that still has tries left; retryCounter
					// here is the number of failed attempts so far.
					Utils.ReportProgress($@"Retry attempt no {retryCounter} for '{function}'");
				}
			}
		}

		private void SendCommandSyncOnce(Action action, string function, EventWaitHandle evt, string evtName, EventWaitHandle errorEvt, string errorEvtName,
			double timeoutTime, bool log)
		{
			// Takes the same lock as SendCommandSync, so this method is also serialised when it is
			// called directly.
			lock (syncObjectWriteDataToDspSync)
			{
				// The success handle goes first so that it ends up at index 0 of the wait array,
				// which is what the index checks below rely on.
				var events = new List<EventWaitHandle> { evt };
				if (errorEvt != null)
				{
					events.Add(errorEvt);
				}

				foreach (var waitEvent in events)
				{
					// Reset happens before the command is sent. A signal left over from an earlier
					// command therefore cannot satisfy this wait, and a fast reply arriving after
					// the send is not wiped out.
					waitEvent.Reset();
				}

				var handles = new List<WaitHandle>();
				handles.AddRange(events);
				// The disposing handle is always last. With an error handle the array is [evt,
				// errorEvt, disposing]; without one it is [evt, disposing], so the disposing
				// handle sits at Count - 1 in both cases.
				handles.Add(this.eventDisposing);

				// The action only sends the command; the reply arrives elsewhere and signals one
				// of the handles.
				action();

				// When several handles are signalled, WaitAny returns the lowest index, so success
				// wins over an error or disposal that is signalled at the same time.
				int index = WaitHandle.WaitAny(handles.ToArray(), TimeSpan.FromSeconds(timeoutTime));
				if (index == 0)
				{
					return;
				}

				// The timeout is in seconds. The message shows it with one decimal, for example
				// 0.5 becomes "0.5 [s]".
				if (index == WaitHandle.WaitTimeout)
				{
					throw new ApplicationTimeoutException(string.Format(CultureInfo.InvariantCulture, "Timeout in {0}, after {1:F1} [s]", function, timeoutTime));
				}

				// Checked before the error case because without an error handle index 1 is the
				// disposing handle, not an error.
				if (index == handles.Count - 1)
				{
					throw new DisposingException($@"Disposed when executing {Utils45.GetNameOfCallingFunction()}({function})");
				}

				// Only reachable with index 1 when an error handle was supplied, that is, the
				// controller reported the error event instead of completion.
				throw new ErrorWhileExecutingException($@"Error '{errorEvtName}' while executing {function}", ApplicationErrors.ExpectingAnAnswer);
			}
		}


		/// <summary>
		/// Make sure homing cannot be aborted.
		/// </summary>
		/// <param name="motionAxis"></param>
		private void SendCommandMotionStartCalibrationRunSync(MotionAxes motionAxis)
		{
			// The label includes the axis so that timeout, error and retry messages identify which
			// axis was being calibrated.
			string function = $@"{Utils45.GetNameOfCallingFunction()}({motionAxis})";

			// Cleared before the run starts, so a value set by an earlier run does not apply to
			// this one.
			this.homingFatalError = false;	// Reset sentry

			// Waits up to 30 * 60 = 1800 seconds with one attempt. The motion abort event is the
			// error handle, so an abort ends the wait as ErrorWhileExecutingException.
			this.SendCommandSync(action: () =>
			{
				this.SendCommandMotionStartCalibrationRun(motionAxis);
			},
			function: function, evt: this.waitReadyCalibrationRun, evtName: nameof(this.waitReadyCalibrationRun),
			errorEvt: this.motionAbortEvent, errorEvtName: nameof(this.motionAbortEvent), timeoutTime: 30 * 60, log: false);
		}

		/// <summary>
		/// The timeout defaults to 1 second and nMaxTries to one attempt. The wait uses
		/// genericWaitHandle, which SendCommandGenericGetSigmaConfigurationFlagsSync also waits on;
		/// the shared lock keeps the two from overlapping.
		/// </summary>
		internal void SendCommandConfigurationSendEventOnceSync(eventGroupConfiguration evnt, double timeoutTime = 1d, int nMaxTries = 1)
		{
			string function = $@"{Utils45.GetNameOfCallingFunction()}({evnt})";

			this.SendCommandSync(action: () =>
			{
				SendCommandConfigurationSendEventOnce(evnt);
			},
			function: function, evt: this.genericWaitHandle, evtName: nameof(this.genericWaitHandle), errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: nMaxTries);
		}

		/// <summary>
		/// A timeout here is handled and swallowed, so the caller continues as if the mapping
		/// change succeeded. Any other exception still propagates.
		/// </summary>
		private void SendCommandConfigurationEnableJoystickMappingSync(bool enabled)
		{
			try
			{
				string function = $@"{Utils45.GetNameOfCallingFunction()}({enabled})";

				this.SendCommandSync(action: () =>
				{
					this.SendCommandConfigurationEnableJoystickMapping(enabled);
				},
				function: function, evt: this.waitReadyEnableJoystickMapping, evtName: nameof(this.waitReadyEnableJoystickMapping), errorEvt: null, errorEvtName: null,
				timeoutTime: this.timeOutForSimpleCommands, log: false);
			}
			catch (ApplicationTimeoutException ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Allows 5 seconds per attempt, and the caller chooses how many attempts.
		/// </summary>
		internal void SendCommandConfigurationInitializeSync(int maxTries)
		{
			string function = Utils45.GetNameOfCallingFunction();

			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationInitialize();
			},
			function: function, evt: this.waitReadyInitialisation, evtName: nameof(this.waitReadyInitialisation), errorEvt: null, errorEvtName: null,
			timeoutTime: 5d, log: true, maxTries: maxTries);
		}

		/// <summary>
		/// Sends the extended initialisation with the chosen motion-control mode and waits on
		/// waitReadyMotionControl for 5 seconds, with a single attempt.
		/// </summary>
		private void SendCommandConfigurationInitializeExtendedSync(MotionControl motionControl)
		{
			string function = Utils45.GetNameOfCallingFunction();

			// The override applies only when firmware is strictly newer than
			// lastVersionSupportingMultipleMotionControlAlgorithms and strictly older than
			// minimumVersionMotionControlExternalMotionPlatform. Firmware at either boundary keeps
			// the requested mode.
			if ((motionControl != MotionControl.ClosedLoopSpeedControl) && (this.lastVersionSupportingMultipleMotionControlAlgorithms < this.VersionFirmware && this.VersionFirmware < minimumVersionMotionControlExternalMotionPlatform))
			{
				Trace.WriteLine($@"Software version '{this.VersionFirmware}' does not support {motionControl}. Forced to '{MotionControl.ClosedLoopSpeedControl}'");
				motionControl = MotionControl.ClosedLoopSpeedControl;
			}

			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationInitializeExtended(motionControl);
			},
			function: function, evt: this.waitReadyMotionControl, evtName: nameof(this.waitReadyMotionControl), errorEvt: null, errorEvtName: null,
			timeoutTime: 5, log: true, maxTries: 1);
		}

		/// <summary>
		/// Make sure homing command can be aborted. However, sometimes the connection gets timed out due to Drivers or 
		/// encoders head toward their limit leading to a case of non-availability of any feedback report.
		/// CF1536
		/// </summary>
		/// <param name="motionAxis"></param>
		private void SendCommandMotionStartHomingSync(MotionAxes motionAxis)
		{
			try
			{
				// Converts the axis enum to a zero-based index into LinearAxes by subtracting
				// MotionAxes.X, so X maps to 0.
				var axisIndex = (byte)((byte)motionAxis - (byte)MotionAxes.X);
				// If LinearAxes does not hold enough entries for this index, homing is skipped
				// silently without sending anything or throwing.
				if (!Utils.HasMinimalElements(LinearAxes, 1 + axisIndex))
				{
					return;
				}

				var axis = LinearAxes[axisIndex];
				// Cleared before sending, so the check after the wait sees only the result
				// reported for this homing run.
				axis.HomingResult = HomingResult.Unknown; // undefined
				// Allows extra time that scales inversely with the axis speed setting. For
				// example, MaxSpeedUser 5 gives 50 / 5 = 10 seconds, and the timeout becomes 30 +
				// 10 = 40 seconds.
				var timeHomingInSeconds = 50 / axis.MaxSpeedUser;
				var timeOutTimeInSeconds = 30 + timeHomingInSeconds; // On very slow machines homing may take some time so allow some extra time before timing out

				var function = $@"{Utils45.GetNameOfCallingFunction()}({motionAxis})";

				// There is one attempt, so a timeout leaves this method as
				// ApplicationTimeoutException, which the catch below does not convert. The motion
				// abort event is the error handle.
				SendCommandSync(action: () =>
				{
					SendCommandMotionStartHoming(motionAxis);
				},
				function: function, evt: this.waitReadyHoming, evtName: nameof(this.waitReadyHoming), errorEvt: this.motionAbortEvent,
				errorEvtName: nameof(this.motionAbortEvent), timeoutTime: timeOutTimeInSeconds, log: true, maxTries: 1);

				// The ready event alone does not mean success; the result stored on the axis while
				// the reply was handled must also be Ready.
				if (axis.HomingResult != HomingResult.Ready)
				{
					throw new HomingException($@"Homing result for {motionAxis}-axis = {axis.HomingResult} ({HomingPossibleReasons})");
				}
			}
			catch (ErrorWhileExecutingException ex)
			{
				// The error handle fired, meaning motion was aborted. The list of possible reasons
				// is left out of the message when an abort was already known to be in progress.
				if (this.AbortInProgress)
				{
					throw new HomingException($@"Motion aborted while homing {motionAxis}-axis)", ex);
				}
				else
				{
					throw new HomingException($@"Motion aborted while homing {motionAxis}-axis ({HomingPossibleReasons})", ex);
				}
			}
		}

		/// <summary>
		/// Requests the EEPROM configuration of the given chip and waits on waitReadyEeprom for the
		/// simple-command timeout, with a single attempt.
		/// </summary>
		private void SendCommandConfigurationGetEepromConfigSync(DspChip chip)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({chip})";

			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationGetEepromConfig(chip);
			},
			function: function, evt: this.waitReadyEeprom, evtName: nameof(this.waitReadyEeprom), errorEvt: null, errorEvtName: null,
			timeoutTime: this.timeOutForSimpleCommands, log: true, maxTries: 1);
		}

		/// <summary>
		/// Shares waitReadyEeprom with the other EEPROM wrappers; the lock keeps them apart. Unlike
		/// the others, it also watches genericErrorHandle, so a reported error ends the wait early
		/// as ErrorWhileExecutingException.
		/// </summary>
		private void SendCommandConfigurationRetrieveEepromDataSync(DspChip chip, uint n, uint destAddress)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({chip})";

			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationRetrieveEepromData(chip, n, destAddress);
			},
			function: function, evt: this.waitReadyEeprom, evtName: nameof(this.waitReadyEeprom), errorEvt: this.genericErrorHandle, errorEvtName: nameof(this.genericErrorHandle),
			timeoutTime: this.timeOutForSimpleCommands, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}

		/// <summary>
		/// Sends n bytes of data with source and destination addresses, and waits on
		/// waitReadyEeprom with one attempt and no error handle.
		/// </summary>
		private void SendCommandConfigurationStoreEepromDataSync(DspChip chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({chip})";

			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationStoreEepromData(chip, sourceAddress, destAddress, n, data);
			},
			function: function, evt: this.waitReadyEeprom, evtName: nameof(this.waitReadyEeprom), errorEvt: null, errorEvtName: null,
			timeoutTime: this.timeOutForSimpleCommands, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}

		/// <summary>
		/// The caller supplies the timeout. This is one of the few wrappers that retries: up to 3
		/// attempts on timeout, each resending the flash command.
		/// </summary>
		private void SendCommandConfigurationFlashSync(DspChip chip, double timeoutTime)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({chip})";

			SendCommandSync(action: () =>
			{
				SendCommandConfigurationFlash(chip);
			},
			function: function, evt: this.waitReadyFlashing, evtName: nameof(this.waitReadyFlashing), errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: true, maxTries: 3);
		}

		#region SendCommandGenericSendEventOnceSync

		/// <summary>
		/// For commands of type '2' (until '2026' at the time of writing)
		/// </summary>
		/// <param name="evnt"></param>
		/// <param name="evt"></param>
		/// <param name="evtName"></param>
		private void SendCommandGenericSendEventOnceSync(eventGroupGeneric evnt, EventWaitHandle evt, string evtName)
		{
			// The label includes the event so that timeout and retry messages identify it.
			var function = $@"{Utils45.GetNameOfCallingFunction()}({evnt})";

			// This is currently never used with timeout but may be in future. Until then set to 1 seconds
			const double timeoutTime = 1;

			// The caller supplies which wait handle marks completion for this event, so one
			// wrapper serves several event kinds.
			this.SendCommandSync(action: () =>
			{
				this.SendCommandGenericSendEventOnce(evnt);
			},
			function: function, evt: evt, evtName: evtName, errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}
		#endregion

		#region SendCommandMeasurementUnitControlSendEventOnce

		private void SendCommandMeasurementUnitControlSendEventOnceSync(eventGroupMeasurementUnitControl evnt, EventWaitHandle evt, string evtName)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({evnt})";

			// With the test setting on, a HeadAttached request sends nothing. It calls the
			// head-attached handler directly with attached set to true and returns.
			if (Settings.Default.TestHexagonWithoutHeadAttachedSignal && evnt == eventGroupMeasurementUnitControl.HeadAttached)
			{
				this.HandleMeasurementUnitControlEventHeadAttached(attached: true);
				return;
			}

			// Waits up to 5 seconds on the handle the caller passed, with one attempt.
			this.SendCommandSync(action: () =>
			{
				this.SendCommandMeasurementUnitControlSendEventOnce(evnt);
			},
			function: function, evt: evt, evtName: evtName, errorEvt: null, errorEvtName: null,
			timeoutTime: 5, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}
		#endregion

		#region SendCommandMotionSendEventOnceSync



		/// <summary>
		/// The timeout defaults to 1 second. The caller chooses the completion handle, which lets
		/// different motion events wait on different replies.
		/// </summary>
		private void SendCommandMotionSendEventOnceSync(MotionAxes axis, eventGroupMotion evnt, EventWaitHandle eventWaitHandle, string evtName, double timeoutTime = 1)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({axis}, {evnt})";

			this.SendCommandSync(action: () =>
			{
				this.SendCommandMotionSendEventOnce(axis, evnt);
			},
			function: function, evt: eventWaitHandle, evtName: evtName, errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}

		#endregion

		/// <summary>
		/// Waits 3 seconds for the echo reply.
		/// </summary>
		internal void SendCommandTestBulkEchoDataSync(uint index, byte[] data)
		{
			try
			{
				var function = Utils45.GetNameOfCallingFunction();

				SendCommandSync(action: () =>
				{
					SendCommandTestBulkEchoData(index, data);
				},
				function: function, evt: waitReadyEchoData, evtName: nameof(waitReadyEchoData), errorEvt: null, errorEvtName: null,
				timeoutTime: 3, log: true, maxTries: 1);
			}
			catch (ApplicationTimeoutException ex)
			{
				// On a timeout the user is shown a message box first. The timeout is then rethrown
				// wrapped in VerifySerialPortsException with the serial-port error code, keeping
				// the original as the inner exception.
				var message = "There are communication problems with the Sigma. Measurement data will not be recorded. Please power cycle the Sigma";
				Utils.MessageBoxImpl.MessageBoxShow(message, false);

				var ex2 = new VerifySerialPortsException(message, ApplicationErrors.SerialPortProblem, ex);
				throw ex2;
			}
		}

		/// <summary>
		/// Unlike the bulk variant, a timeout here propagates unchanged as
		/// ApplicationTimeoutException.
		/// </summary>
		internal void SendCommandTestControlEchoDataSync(uint index, byte[] data)
		{
			var function = Utils45.GetNameOfCallingFunction();

			SendCommandSync(action: () =>
			{
				SendCommandTestControlEchoData(index, data);
			},
			function: function, evt: waitReadyEchoData, evtName: nameof(waitReadyEchoData), errorEvt: null, errorEvtName: null,
			timeoutTime: this.timeOutForSimpleCommands, log: true, maxTries: 1);
		}


		/// <summary>
		/// Little helper that returns the Nulling value, in contrast to the other member functions that fire events.
		/// </summary>
		/// <returns></returns>
		private double SendCommandADCNullSensorSync()
		{
			// Nulls the sensor and returns the averaged ADC counts stored while the nulled reply
			// was handled.
			var function = Utils45.GetNameOfCallingFunction();

			// This limit applies to each attempt. With maxTries 2 below, two consecutive timeouts
			// can wait about 2 seconds in total before the timeout propagates.
			const double timeoutTime = 1.000;

			try // locking is done by SendCommandSync
			{
				this.SendCommandSync(action: () =>
				{
					this.SendCommandADCNullSensor();
				},
				function: function, evt: this.waitSensorNulled, evtName: nameof(this.waitSensorNulled),
				errorEvt: this.nullingErrorReportedEvent, errorEvtName: nameof(this.nullingErrorReportedEvent),
				timeoutTime: timeoutTime, log: true, maxTries: 2);

				// Read only after the success event, so it holds the value stored while the nulled
				// reply was handled.
				return NulledValueAveragedADCounts;
			}
			catch (ErrorWhileExecutingException ex)
			{
				// Only the error event is converted into NullingException. Timeouts leave as
				// ApplicationTimeoutException.
				throw new NullingException(string.Format(CultureInfo.InvariantCulture, "Sigma cannot null the force sensor within {0} [s]", timeoutTime), ex);
			}
		}

		/// <summary>
		/// Runs a timed nulling and returns the resulting averaged ADC counts.
		/// </summary>
		private double SendCommandADCNullSensorTimedSync(double timespan, double maxPeakFraction)
		{
			var function = Utils45.GetNameOfCallingFunction();

			try
			{
				// The timeout is the nulling span plus 1.5 seconds. For example, timespan 2 gives
				// 3.5 seconds, with a single attempt.
				this.SendCommandSync(action: () =>
				{
					this.SendCommandADCNullSensorTimed(timespan, maxPeakFraction);
				},
				function: function, evt: this.waitSensorNulled, evtName: nameof(this.waitSensorNulled),
				errorEvt: this.nullingErrorReportedEvent, errorEvtName: nameof(this.nullingErrorReportedEvent),
				timeoutTime: timespan + 1.5, log: true, maxTries: 1);

				return NulledValueAveragedADCounts;
			}
			catch (ErrorWhileExecutingException ex)
			{
				// Fractions are shown as percentages. For example, maxPeakFraction 0.05 is shown
				// as "5.000%", next to the measured peak stored in maxPeakFractionNulling.
				throw new NullingException(string.Format(CultureInfo.InvariantCulture, "Sigma cannot null the force sensor within {0} [s]. max tolerable peak = {1:F3}%, measured peak = {2:F3}%", timespan, 100 * maxPeakFraction, 100 * maxPeakFractionNulling), ex);
			}
		}

		/// <summary>
		/// Flush out any measurement data remaining after a measurement.
		/// </summary>
		private void SendCommandForceMeasurementsFlushSync()
		{
			// The send is logged at info trace level before the firmware check, so it is logged
			// even when the flush is then skipped.
			if (tsLogTesterCommandsAndEvents.TraceInfo) { LogSendSmartNoParams(nameof(this.SendCommandForceMeasurementsFlushSync)); }

			// Firmware older than the required version and build time skips the flush silently.
			if (!CheckSoftwareVersionAndBuildTime(5, 1, new DateTime(2013, 3, 11))) return;

			var function = Utils45.GetNameOfCallingFunction();

			// Completion is either the arrival of the remaining samples or a reply that there is
			// nothing to flush. The wait is 0.5 seconds with one attempt.
			SendCommandSync(action: () =>
			{
				SendCommandForceMeasurementsFlush();
			},
			function: function, evt: waitSamplesArrivedOrNothingToFlush, evtName: nameof(waitSamplesArrivedOrNothingToFlush),
			errorEvt: null, errorEvtName: null, timeoutTime: 0.5, log: true, maxTries: 1);
		}


		/// <summary>
		/// Uses a fixed 1-second timeout and one attempt, and waits on the handle the caller
		/// passes.
		/// </summary>
		private void SendCommandForceMeasurementSendEventOnceSync(eventGroupForceMeasurements evnt, EventWaitHandle evt, string evtName)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({evnt})";

			const double timeoutTime = 1; // Seconds;

			SendCommandSync(action: () =>
			{
				SendCommandForceMeasurementsSendEventOnce(evnt);
			},
			function: function, evt: evt, evtName: evtName, errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);
		}

		protected bool SendCommandConfigurationCheckFlashImageProgramLocationSync(FlashImageLocation flashImageLocation)
		{
			// Firmware below 5.1 returns false without sending anything, so callers cannot tell
			// this apart from a location reported as invalid.
			if (!CheckSoftwareVersion(5, 1))
			{
				Trace.WriteLine($@"{Utils45.GetNameOfCallingFunction()} not supported by firmware version < 5.1");
				return false;
			}

			var function = $@"{Utils45.GetNameOfCallingFunction()}({flashImageLocation})";

			// Waits up to 30 seconds for the validity reply.
			this.SendCommandSync(action: () =>
			{
				this.SendCommandConfigurationCheckFlashImageProgramLocation(flashImageLocation);
			},
			function: function, evt: this.waitValidityFlashImageLocation, evtName: nameof(this.waitValidityFlashImageLocation), errorEvt: null, errorEvtName: null,
			timeoutTime: 30, log: tsLogTesterCommandsAndEvents.TraceVerbose, maxTries: 1);

			// Read after the reply event, so it is the validity stored while that reply was
			// handled.
			return this._lastValidityFlashImageLocation;
		}

		/// <summary>
		/// Switches the protocol version from the old major/minor pair to the new one, with a short
		/// 0.7-second wait and no retry.
		/// </summary>
		private void SendCommandConfigurationSwitchProtocolVersionSync(ushort majorOld, ushort minorOld, ushort majorNew, ushort minorNew)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({majorOld}, {minorOld}, {majorNew}, {minorNew})";

			this.SendCommandSync(action: () =>
			{
				SendCommandConfigurationSwitchProtocolVersion(majorOld, minorOld, majorNew, minorNew);
			},
			function: function, evt: waitProtocolVersion, evtName: nameof(waitProtocolVersion), errorEvt: null, errorEvtName: null,
			timeoutTime: 0.7, log: false, maxTries: 1);
		}

		/// <summary>
		/// Returns the temperature stored while the reply was handled. It is read only after
		/// waitTemperature is signalled within 1 second.
		/// </summary>
		private double SendCommandGenericGetTemperatureSync(TemperatureSensorId temperatureSensorId)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({temperatureSensorId})";

			this.SendCommandSync(action: () =>
			{
				this.SendCommandGenericGetTemperature(temperatureSensorId);
			},
			function: function, evt: this.waitTemperature, evtName: nameof(this.waitTemperature), errorEvt: null, errorEvtName: null,
			timeoutTime: 1, log: false, maxTries: 1);

			return this._lastTemperatureReceived;
		}

		private string SendCommandMotionGetDriverFirmwareVersionSync(MotionAxes motionAxis)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({motionAxis})";

			// An axis that cannot be resolved is an error. An axis without the motor-driver
			// interface is not an error and gets "N.A." instead.
			var axis = this.AxisIndexToAxis(motionAxis);
			if (axis == null)
				throw new CoreCondorSigmaException(function, ApplicationErrors.AxisNotAvailable);

			var axisHasIpos = axis as IHasTechnosoftMotorDriver;
			// No command is sent in this case.
			if (axisHasIpos == null)
				return "N.A.";

			const double timeoutTime = 0.5;

			SendCommandSync(action: () =>
			{
				SendCommandMotionGetDriverFirmwareVersion(motionAxis);
			},
			function: function, evt: this.iposVersionEvent, evtName: nameof(this.iposVersionEvent), errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: false, maxTries: 1);

			// Set while the version reply was handled, and read after iposVersionEvent has been
			// signalled.
			return axisHasIpos.MotorDriverFirmareVersion;

		}

		/// <summary>
		/// Follows the same steps as the firmware-version query but waits on
		/// waitHandleIposApplicationId. It returns MotorDriverVersionConfiguration from the axis,
		/// or "N.A." for axes without the driver interface.
		/// </summary>
		private string SendCommandMotionGetDriverApplicationIDSync(MotionAxes motionAxis)
		{
			var function = $@"{Utils45.GetNameOfCallingFunction()}({motionAxis})";

			var axis = this.AxisIndexToAxis(motionAxis);
			if (axis == null)
				throw new CoreCondorSigmaException(function, ApplicationErrors.AxisNotAvailable);

			var axisHasIpos = axis as IHasTechnosoftMotorDriver;

			if (axisHasIpos == null)
				return "N.A.";

			const double timeoutTime = 0.5;

			SendCommandSync(action: () =>
			{
				SendCommandMotionGetDriverApplicationID(motionAxis);
			},
			function: function, evt: this.waitHandleIposApplicationId, evtName: nameof(this.waitHandleIposApplicationId), errorEvt: null, errorEvtName: null,
			timeoutTime: timeoutTime, log: false, maxTries: 1);

			return axisHasIpos.MotorDriverVersionConfiguration;
		}

		/// <summary>
		/// Returns nothing. The flags are expected to be stored by whatever handles the reply that
		/// signals genericWaitHandle within 0.5 seconds.
		/// </summary>
		private void SendCommandGenericGetSigmaConfigurationFlagsSync()
		{
			string function = Utils45.GetNameOfCallingFunction();

			SendCommandSync(action: () =>
			{
				this.SendCommandGenericGetSigmaConfigurationFlags();
			},
			function: function, evt: this.genericWaitHandle, evtName: nameof(this.genericWaitHandle), errorEvt: null, errorEvtName: null,
			timeoutTime: 0.5, log: false, maxTries: 1);
		}

		public IList<IDoTrigger> DoTriggers { get; protected set; }

		public event EventHandler<PositionChangedEventArgs> PositionChanged;

		public int Vid { get { return 0x1D70; } }
		public int Pid { get { return 0xE007; } }

		private string[] debugValues { get; set; }

		/// <summary>
		/// Firmware at or above minimumVersionTesterConfigInFlash uses the flash image store; older
		/// firmware uses the EEPROM image store.
		/// </summary>
		internal WELRORA.ImageStoreImpl.ImageStoreImpl GetConfigurationImageStore()
		{
			if (this.VersionFirmware >= minimumVersionTesterConfigInFlash)
			{
				return this.imageStoreConfigImageFlash;
			}
			else
			{
				return this.imageStoreConfigImageEeprom;
			}
		}

		public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

		public event EventHandler<PluggableDeviceSetupChanged> SetupChanged;


		/// <summary>
		/// SafetySwitch1CausesAbort[4] determines whether a signal on this input
		/// causes the Sigma command structure to abort and return to idle. Notice
		/// that this has absolutely no implication on the level of the danger this
		/// switch represents to the machinery (i.e. a safety switch with high danger
		/// level should always abort the Sigma state machine) - in other words:
		/// this is for tester-specific application.
		/// </summary>
		public bool SafetySwitch1CausesAbort
		{
			// This and the following settable properties share one pattern: the setter stores the
			// value and raises PropertyChanged only when the value actually differs, so assigning
			// the same value raises nothing.
			get
			{
				return this._safetySwitch1CausesAbort;
			}

			set
			{
				if (this._safetySwitch1CausesAbort != value)
				{
					this._safetySwitch1CausesAbort = value;
					base.OnPropertyChanged(nameof(SafetySwitch1CausesAbort));
				}
			}
		}

		public bool SafetySwitch2CausesAbort
		{
			get
			{
				return this._safetySwitch2CausesAbort;
			}

			set
			{
				if (this._safetySwitch2CausesAbort != value)
				{

					this._safetySwitch2CausesAbort = value;
					base.OnPropertyChanged(nameof(SafetySwitch2CausesAbort));
				}
			}
		}

		public bool SafetySwitch3CausesAbort
		{
			get
			{
				return this._safetySwitch3CausesAbort;
			}

			set
			{
				if (this._safetySwitch3CausesAbort != value)
				{
					this._safetySwitch3CausesAbort = value;
					base.OnPropertyChanged(nameof(SafetySwitch3CausesAbort));
				}
			}
		}

		#region UI interface

		public bool SigmaDoesMotionControl
		{
			get
			{
				return this._sigmaDoesMotionControl;
			}

			// Private setter, so only code inside this class changes this flag.
			private set
			{
				if (this._sigmaDoesMotionControl != value)
				{
					this._sigmaDoesMotionControl = value;
					base.OnPropertyChanged(nameof(SigmaDoesMotionControl));
				}
			}
		}


		/// <summary> This is necessary for mocking, otherwise we cannot mock this class, which causes test failures </summary>
		public string TypeName
		{
			// Returns the runtime type's name, which differs from Motherboard when a derived type
			// is used.
			get
			{
				return this.GetType().Name;
			}
		}

		public CalibrationProperties CalibrationProperties { get; set; }

		public IReportGenerator ReportGenerator { get; set; }

		public ITweezer SelectedTweezer
		{
			get
			{
				return this._selectedTweezer;
			}

			// Compares by reference, so assigning a different object that compares equal still
			// counts as a change and notifies.
			protected set
			{
				if (!ReferenceEquals(this._selectedTweezer, value))
				{
					this._selectedTweezer = value;
					base.OnPropertyChanged(nameof(SelectedTweezer));
				}
			}
		}

		public bool XYTableMapEnabled
		{
			get
			{
				return _xyTableMapEnabled;
			}
			// Private setter; only this class changes the map-enabled state shown in the UI.
			private set

			{
				if (_xyTableMapEnabled != value)
				{
					_xyTableMapEnabled = value;
					OnPropertyChanged(nameof(XYTableMapEnabled));
				}
			}
		}

		public StagePosition ActiveTableMap
		{
			get
			{
				return _activeTableMap;
			}
			private set
			{
				// Uses the != operator on StagePosition to decide whether anything changed.
				if (_activeTableMap != value)
				{
					_activeTableMap = value;
					OnPropertyChanged(nameof(ActiveTableMap));
				}
			}
		}

		public IMachineParameters MachineParameters
		{
			get
			{
				return _machineParameters;
			}
			protected set
			{
				// Compares by reference, like SelectedTweezer, so any new instance notifies.
				if (!object.ReferenceEquals(_machineParameters, value))
				{
					_machineParameters = value;
					this.OnPropertyChanged(nameof(MachineParameters));
				}
			}
		}

		public StagePosition CurrentStagePosition
		{
			get
			{
				return _currentStagePosition;
			}
			protected set
			{
				// On a change the value is traced, then PropertyChanged is raised, then
				// StagePositionChanged. Binding listeners therefore see the new value before event
				// subscribers do.
				if (_currentStagePosition != value)
				{
					_currentStagePosition = value;
					Trace.WriteLine($"CurrentStagePosition = {value}");


					this.OnPropertyChanged(nameof(CurrentStagePosition));

					// The null-conditional call skips the event when nobody has subscribed.
					StagePositionChanged?.Invoke(this, new StagePositionChangedEventArgs(_currentStagePosition));
				}
			}
		}

		public event EventHandler<StagePositionChangedEventArgs> StagePositionChanged;

		/// <summary>
		/// Are we getting XY-positioning from a grid table (DragAndDrop Image, mouse or joystick)
		/// </summary>
		public bool EnableXYTableMap
		{
			get
			{
				return this._enableXYTableMap;
			}

			set
			{
				if (this._enableXYTableMap != value)
				{
					this._enableXYTableMap = value;
					base.OnPropertyChanged(nameof(EnableXYTableMap));
				}
			}
		}

		public bool UseMultipleXYTableMapValues
		{
			get
			{
				return this._useMultipleXYTableMapValues;
			}

			set
			{
				if (this._useMultipleXYTableMapValues != value)
				{
					this._useMultipleXYTableMapValues = value;
					base.OnPropertyChanged(nameof(UseMultipleXYTableMapValues));
				}
			}
		}

		public bool EnableToolCameraOffsetMap
		{
			get
			{
				return this._enableToolCameraOffsetMap;
			}

			set
			{
				if (this._enableToolCameraOffsetMap != value)
				{
					this._enableToolCameraOffsetMap = value;
					base.OnPropertyChanged(nameof(EnableToolCameraOffsetMap));
				}
			}
		}

		public bool EnableSafetySwitch1
		{
			get
			{
				return this._enableSafetySwitch1;
			}

			set
			{
				if (this._enableSafetySwitch1 != value)
				{
					this._enableSafetySwitch1 = value;
					base.OnPropertyChanged(nameof(EnableSafetySwitch1));
				}
			}
		}

		public bool EnableSafetySwitch2
		{
			get
			{
				return this._enableSafetySwitch2;
			}

			set
			{
				if (this._enableSafetySwitch2 != value)
				{
					this._enableSafetySwitch2 = value;
					base.OnPropertyChanged(nameof(EnableSafetySwitch2));
				}
			}
		}

		public bool EnableSafetySwitch3
		{
			get
			{
				return this._enableSafetySwitch3;
			}

			set
			{
				if (this._enableSafetySwitch3 != value)
				{
					this._enableSafetySwitch3 = value;
					base.OnPropertyChanged(nameof(EnableSafetySwitch3));
				}
			}
		}

		public bool AbortOnVacuumDetectFailureOnSafetySwitch3
		{
			get
			{
				return this._abortOnVacuumDetectFailureOnSafetySwitch3;
			}

			set
			{
				if (this._abortOnVacuumDetectFailureOnSafetySwitch3 != value)
				{
					this._abortOnVacuumDetectFailureOnSafetySwitch3 = value;
					base.OnPropertyChanged(nameof(AbortOnVacuumDetectFailureOnSafetySwitch3));
				}
			}
		}

		public bool NoStartOfTestOnSafetySwitch3
		{
			get
			{
				return this._noStartOfTestOnSafetySwitch3;
			}

			set
			{
				if (this._noStartOfTestOnSafetySwitch3 != value)
				{
					this._noStartOfTestOnSafetySwitch3 = value;
					base.OnPropertyChanged(nameof(NoStartOfTestOnSafetySwitch3));
				}
			}
		}

		/// <summary>
		/// Allows super slow motion, for example for ensuring that the key switch opens really fast
		/// This is a super special developers debug option, this then obviously completely 
		/// messes with the proper ramping algo in the controller
		/// </summary>
		public bool AllowVeryLowSpeeds { get; set; }

		/// <summary>
		/// Debug logging to proprietary log file on Sigma. However it will provide a log of the MOV command sent and point returned by the motor driver and 
		/// their respective difference (delta) after the move and at the end of some re-checking loops.
		/// Also, for each command sent or polled, the time required in microseconds will be written to the log file
		/// </summary>
		public bool EnableDebugLoggingToPc { get; set; }

		public string LocationXYTableMapData
		{
			get
			{
				return this._fileXYTableMapData;
			}

			set
			{
				// string.Equals compares ordinally and treats two nulls as equal, so setting null
				// again raises nothing.
				if (!string.Equals(this._fileXYTableMapData, value))
				{
					this._fileXYTableMapData = value;
					base.OnPropertyChanged(nameof(LocationXYTableMapData));
				}
			}
		}

		public bool EnablePositionMonitoring
		{
			get
			{
				return this._enablePositionMonitoring;
			}

			set
			{
				if (this._enablePositionMonitoring != value)
				{
					this._enablePositionMonitoring = value;
					base.OnPropertyChanged(nameof(EnablePositionMonitoring));
				}
			}
		}

		public double PositionMonitoringMargin
		{
			get
			{
				return this._positionMonitoringMargin;
			}

			set
			{
				// Exact double comparison; any different value, however small the difference,
				// notifies.
				if (this._positionMonitoringMargin != value)
				{
					this._positionMonitoringMargin = value;
					base.OnPropertyChanged(nameof(PositionMonitoringMargin));
				}
			}
		}

		public string PathXYTableMapDataCurrentlyLoaded
		{
			get
			{
				return this._pathXYTableMapDataCurrentlyLoaded;
			}
			set
			{
				// Same ordinal, null-tolerant comparison as LocationXYTableMapData.
				if (!string.Equals(this._pathXYTableMapDataCurrentlyLoaded, value))
				{
					this._pathXYTableMapDataCurrentlyLoaded = value;
					base.OnPropertyChanged(nameof(PathXYTableMapDataCurrentlyLoaded));
				}
			}
		}

		/// <summary>
		/// Dependency injection for UI
		/// </summary>
		public List<IAxisLinear> AxesLinear
		{
			get
			{
				// The copy is made lazily on the first read after LinearAxes is set. Until then
				// the getter returns null. After that the same list is returned, so later
				// additions or removals in LinearAxes are not reflected.
				if (_axesLinear == null && LinearAxes != null)
				{
					_axesLinear = new List<IAxisLinear>(LinearAxes);
				}
				return _axesLinear;
			}
		}

		#endregion
	}
}
