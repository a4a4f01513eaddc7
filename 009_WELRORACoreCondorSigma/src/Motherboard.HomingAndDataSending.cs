/*
 * Homes and references the motion axes, records their homed state in the user-data word kept on
 * the DSP, and sends every outgoing byte array through a shared write lock. Homing and referencing
 * both call PrepareStages(…, true) before moving and PrepareStages(…, false) afterwards. Before
 * each homing or calibration run they send the axis's unhomed work-area limits, and after it they
 * send its set limits. When a measurement unit is attached or detached, its event handlers are
 * hooked or unhooked and it is initialized. Its touchdown events then update the tool-protection
 * and touchdown flags that other code waits on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService;
using WELRORA.CondorSigma;
using WELRORA.Mock.BarcodeScanner;
using WELRORA.Mock.BarcodeScanner.UI;
using WELRORA.Mock.LeadframeLoader.UI;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaOptions;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WorkholderForLeadframesAutoAdjustable;

namespace WELRORA.CoreCondorSigma
{
	public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom
	{
		#region Homing

		/// <summary>
		/// Homes Z, X and Y in that order when MustBeHomed or unconditionally is true, then homes
		/// the measurement unit's P axis whenever one exists. Progress starts at 10. Z reports 10
		/// and ends at 22. X and Y each add 12 before reporting and 12 after, so X reports 34 and Y
		/// reports 58. An axis skipped with continue adds nothing. The P step's extra 10 is never
		/// reported; the run always ends by reporting 100.
		/// </summary>
		internal void PerformHomingAction(CancellationToken cancellationToken, bool unconditionally, bool pAxisUnconditionallyIfNoEncoder)
		{
			const int reportedPercentageDone = 10;

			int newreportedPercentageDone = reportedPercentageDone;
			// The whole run is refused up front, before anything moves, when axis control is
			// flagged unsafe.
			if (axisControlUnsafe)
			{
				throw new HomingException("AxisControl is not safe, Homing aborted.",
					ApplicationErrors.HomingProblem);
			}

			if (MustBeHomed || unconditionally)
			{
				// Table mapping is switched off while the axes are homed and is sent again by
				// SendXYTableMapValuesIfApplicable once every axis is done.
				SendCommandMotionEnableXYTableMap(false);

				SetToolProtectionLimits(true, true, "About to start homing");
				Utils.ReportProgress("Preparing the stages prior to homing");

				// Paired with PrepareStages(0d, null, false) after the loop. A failure inside the
				// loop leaves the stages in this prepared state.
				PrepareStages(0d, null, true);


				#region Home PELVILIA-Axes


				// Z comes first, so by the time X and Y are homed the Z position read below, used
				// to raise the unit out of the way, comes from a homed axis whenever Z needed
				// homing.
				foreach (var axis in new[] { MotionAxes.Z, MotionAxes.X, MotionAxes.Y })
				{
					cancellationToken.ThrowIfCancellationRequested();
					if (AbortInProgress)
					{
						throw new AbortedException("Aborted while homing", SharedClassesApplicationErrors.AbortedWhileHoming);
					}
					// The slot index is the axis's offset from X. The assert checks that the slot
					// holds that axis, and slot 2 is read as the Z axis further down.
					var moduleAxis = LinearAxes[(int)axis - (int)MotionAxes.X];

					if (moduleAxis == null)
					{
						continue;
					}
					Trace.Assert(moduleAxis.AxisId == axis);

					// Already homed axes are skipped unless homing is forced, so repeated calls
					// only redo the axes whose state was lost.
					if (moduleAxis.Homed && !unconditionally)
					{
						continue;
					}

					if (axis == MotionAxes.X || axis == MotionAxes.Y)
					{
						var zAxis = LinearAxes[2];
						// Z is raised to its lower work-area limit only when it is more than 2e-05
						// away from it. An axis already sitting at the limit causes no move.
						if (Math.Abs(zAxis.AbsPosition - zAxis.WorkAreaMin) > 2e-05)
						{
							Utils.ReportProgress(newreportedPercentageDone, "Moving Measurement Unit up to clear the path for homing the x and y axes");
							LinearAxisMoveAbsolute(MotionAxes.Z,
								zAxis.WorkAreaMin,
								zAxis.AbsPosition,
								zAxis.MaxSpeedUser,
								false,
								false);
						}

						newreportedPercentageDone += 12;
					}

					cancellationToken.ThrowIfCancellationRequested();

					// While the homing search runs, the axis uses its unhomed work-area limits.
					// The set limits are restored after homing, before the axis is marked homed.
					SendCommandMotionSetPropertiesLinearWorkArea(moduleAxis.AxisId, moduleAxis.WorkAreaMinUnhomed,
						moduleAxis.WorkAreaMaxUnhomed);

					Utils.ReportProgress(newreportedPercentageDone, $"Homing the {axis}-axis");
					SendCommandMotionStartHomingSync(moduleAxis.AxisId);

					// With a preferred homing position, the axis is homed a second time at a
					// chosen reference segment. It then returns to the position it held before
					// that move. Tool protection is relaxed for each move and re-armed before each
					// homing command.
					if (moduleAxis is AxisLinear axisLinear && axisLinear.UsePreferredHomingPosition && moduleAxis is IHasReferenceSegments hasReferenceSegments && hasReferenceSegments.ReferenceSegments != null)
					{
						try
						{
							// get preferred position for homing-procedure
							var preferredReferenceSegment =
								hasReferenceSegments.ReferenceSegments.First(r => r.Index == axisLinear.PreferredHomingPositionIndex);


							SetToolProtectionLimits(false, true, "Move to preferred homing position");
							double oldPosition = LinearAxisGetPosition(axis, true);

							double target = preferredReferenceSegment.Position;
							// The target is offset past the segment so the second homing starts on
							// a known side of it. For a segment at 25.0 the target is 25.0001, or
							// 24.9999 when the homing direction is inverted and the firmware
							// supports that.
							double homingDirTestMargin = 0.0001;
							if (axisLinear.InverseHomingDirection && VersionFirmware >= minimumVersionInverseHomingDirection)
							{
								homingDirTestMargin = -homingDirTestMargin;
							}

							target += homingDirTestMargin;
							LinearAxisMoveAbsolute(moduleAxis.AxisId, target, moduleAxis.AbsPosition,
								moduleAxis.MaxSpeedUser, false, false);

							SetToolProtectionLimits(true, true, "About to start homing at preferred position");

							Utils.ReportProgress(newreportedPercentageDone, $"Homing the {axis}-axis again, now at a predefined location");
							SendCommandMotionStartHomingSync(moduleAxis.AxisId);

							SetToolProtectionLimits(false, true, "Move to remembered start-position");
							LinearAxisMoveAbsolute(moduleAxis.AxisId, oldPosition, moduleAxis.AbsPosition,
								moduleAxis.MaxSpeedUser, false, false);
							SetToolProtectionLimits(true, true, "Returned to remembered start-position");
						}
						catch (InvalidOperationException)
						{
							throw new HomingException(
								$"{moduleAxis.AxisId}-axis: Preferred homing segment at index {axisLinear.PreferredHomingPositionIndex} was not found.",
								ApplicationErrors.HomingProblem);
						}
					}

					SendCommandMotionSetPropertiesLinearWorkArea(moduleAxis.AxisId, moduleAxis.WorkAreaSetMin, moduleAxis.WorkAreaSetMax);

					moduleAxis.Homed = true;

					newreportedPercentageDone += 12;
				}

				// The homed flags are written to the DSP once, after the loop, rather than per
				// axis.
				UserData_WriteHomedState();
				#endregion Home PELVILIA-Axes

				// Failures in restoring the stages or sending the table map are handled here and
				// not rethrown, so P homing still runs and 100 is still reported.
				try
				{
					PrepareStages(0d, null, false);
					SendXYTableMapValuesIfApplicable();
				}
				catch (Exception ex)
				{
					ex.HandleException();
				}

			}
			// This block does not depend on MustBeHomed; the P axis is asked to home whenever a
			// measurement unit is present.
			if (MeasurementUnit != null)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// When the P axis cannot report whether it is homed, the caller's
				// pAxisUnconditionallyIfNoEncoder flag decides. Otherwise the same unconditional
				// flag as for PELVILIA is used.
				var newunconditionally = pAxisUnconditionallyIfNoEncoder;
				if (CurrentlyActiveSensorAssembly != null
				&& CurrentlyActiveSensorAssembly.Sensor is IHasPAxis hasPAxis
				&& hasPAxis.Axis != null && hasPAxis.Axis.CanHomingStatusBeRetrieved)
				{
					newunconditionally = unconditionally;
				}
				MeasurementUnit.Home(newunconditionally);
				newreportedPercentageDone += 10;
			}

			Utils.ReportProgress(100, "Finished homing");
		}

        /// <summary>
        /// A must-be-homed error on P aborts the measurement unit. Any other axis clears the homed
        /// state of all PELVILIA axes, so the next homing run covers them again. Both cases then wake
        /// waiters with the reason.
        /// </summary>
        protected void HandleMustBeHomedException(ExternalMotionPlatformMotionAxes motionAxis)
		{
			if (motionAxis == ExternalMotionPlatformMotionAxes.P)
			{
				MeasurementUnit?.Abort();
			}
			else
            {
	            SetHomingStatePELVILIA(false);
            }

			SetMotionAbortedEvent("Must be homed");
		}

        /// <summary>
        /// The reason is stored before the event is set, so a waiter woken by the event reads the
        /// reason for this abort.
        /// </summary>
        protected void SetMotionAbortedEvent(string reason)
		{
			reasonMotionAborted = reason;
			motionAbortEvent?.Set();
		}

		#endregion Homing

		#region Home Axes Helpers

		/// <summary>
		/// Sets the same state on every present linear axis, then sends it to the DSP. Setting
		/// false makes the next homing run treat all of them as unhomed.
		/// </summary>
		internal void SetHomingStatePELVILIA(bool newState)
		{
			foreach (var moduleAxis in LinearAxes)
			{
				if (moduleAxis != null)
				{
					moduleAxis.Homed = newState;
				}
			}

			UserData_WriteHomedState();
		}

		internal void SetHomingStateP(bool newState)
		{
			MeasurementUnit?.SetHomingState(newState);
		}

		/// <summary>
		/// Does nothing unless the map is enabled and the firmware passes the version check.
		/// Otherwise it sends the map file, then the scaling factors, and only then enables
		/// mapping.
		/// </summary>
		private void SendXYTableMapValuesIfApplicable()
		{
			Utils45.LogFunctionCall(this);

			if (!EnableXYTableMap)
			{
				Trace.WriteLine(string.Format("  EnableXYTableMap = {0} (so not sending the map)", EnableXYTableMap));
				return;
			}


			if (CheckSoftwareVersion(minimumVersionMultipleAxisXYTableMap, false, true,
				"Send xy table map values"))
			{
				var fileName = Path.Combine(MachineParameters.XYTableMapDataDir, LocationXYTableMapData);

				SendXYTableMapValues(fileName);
				SendLinearStageScalingFactors();
				SendEnableXYTableMapValues(true);
			}
		}

		/// <summary>
		/// A command is sent only when the requested state differs from the cached one, so repeated
		/// calls with the same value cause no traffic.
		/// </summary>
		public void UseTableMap(bool enable)
		{
			if (XYTableMapEnabled != enable)
			{
				XYTableMapEnabled = enable;
				SendEnableXYTableMapValues(enable);
			}
		}
		#endregion Home Axes Helpers

		#region Referencing
		/// <summary>
		/// Re-records an axis's reference segments by running a firmware calibration pass with an
		/// encoder calibration factor of 1. The previous segments are kept aside and put back if
		/// anything fails. The finally block always clears IsReferencing, re-enables table mapping
		/// if it was on, restores the set work area and undoes PrepareStages.
		/// </summary>
		internal void ReferenceAxis(BaseAxisLinear axis)
		{
			// exit if axis not supports reference segments
			if (!(axis is IHasReferenceSegments hasReferenceSegments))
			{
				return;
			}

			bool currentXYTableMapState = XYTableMapEnabled;
			ReferenceSegment[] savedReferenceSegments = null;
			try
			{
				Utils.ReportProgress("Preparing stages for homing-functionality");
				PrepareStages(0, null, true);

				if (currentXYTableMapState)
				{
					Utils.ReportProgress("Disable table mapping");
					SendEnableXYTableMapValues(false);
				}

				// Homed is false during the run and set true again only after the calibration pass
				// returns. An exception before that leaves the axis unhomed.
				axis.Homed = false;
				hasReferenceSegments.IsReferencing = true;

				Utils.ReportProgress("Clearing existing reference segments");

				// The segments are copied before clearing so the catch block can restore them.
				// While this stays null, a failure has nothing to restore.
				savedReferenceSegments = new ReferenceSegment[hasReferenceSegments.ReferenceSegments.Count];
				hasReferenceSegments.ReferenceSegments.CopyTo(savedReferenceSegments, 0);
				hasReferenceSegments.ClearReferenceSegments();

				//first pass no calibrationfactor (=1)
				SendCommandMotionApplyEncoderCalibrationFactor(axis.AxisId, 1d);
				SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, axis.WorkAreaMinUnhomed,
					axis.WorkAreaMaxUnhomed);

				Utils.ReportProgress($"Starting first pass of calibration run {axis.AxisId}, please wait");

				// start a synchronous first calibration run
				// during a calibration run no X/Y/P moves are possible
				SendCommandMotionStartCalibrationRunSync(axis.AxisId);


				//restore original properties
				Trace.WriteLine("Restoring work area");
				axis.Homed = true; // otherwise the following command returns an error
				SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, axis.WorkAreaSetMin, axis.WorkAreaSetMax);

				// obtain at least one reference segment
				if (hasReferenceSegments.ReferenceSegments.IsNullOrEmpty())
				{
					throw new ReferencingException(
						$"Error while referencing the {axis.AxisId}-axis. No reference segments have been recorded!",
						ApplicationErrors.NoReferenceSegmentsHaveBeenRecorded)
						{ ShowInMessageBox = true };
				}


				Trace.WriteLine(
					"For better accuracy, the machine should call InitializeAxes, which sets CalibrationFactor right and adjusts workarea and reference segment positions accordingly");
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("Exception occurred: " + ex.Message + ". Restoring the previous list of segments (if any)");
				if (savedReferenceSegments != null)
				{
					try
					{
						hasReferenceSegments.ClearReferenceSegments();
						// A failure while restoring is only traced, so the original exception is
						// the one rethrown.
						hasReferenceSegments.AddReferenceSegmentRange(savedReferenceSegments);
					}
					catch (Exception ex2)
					{
						Trace.WriteLine("Exception occurred during restoring the reference segments: " + ex2.Message + ".");
					}
				}
				throw;
			}
			finally
			{
				hasReferenceSegments.IsReferencing = false;
				if (currentXYTableMapState)
				{
					SendEnableXYTableMapValues(true);
				}
				// This repeats the work-area restore done in the try, so the set limits also come
				// back when the run failed before reaching it.
				SendCommandMotionSetPropertiesLinearWorkArea(axis.AxisId, axis.WorkAreaSetMin, axis.WorkAreaSetMax);
				PrepareStages(0, null, false);
			}
		}
		
		internal void CalibrationRunAllAxes(Window owner)
		{
			CalibrationRunAllAxes(owner, LinearAxes);
		}

		/// <summary>
		/// References each axis in turn inside a modal wait window; cancelling the window calls
		/// Abort. An attempt is retried only when homingFatalError is set or the exception is
		/// ErrorWhileExecutingException. On the fourth such failure a ReferencingException is
		/// thrown, and all other exceptions propagate at once. Configuration is stored only after
		/// every axis succeeds.
		/// </summary>
		private void CalibrationRunAllAxes(Window owner, IEnumerable<BaseAxisLinear> axes)
		{
			using (var cts = new CancellationTokenSource())
			{
				var pleaseWait = new WindowModalPleaseWait(owner, @"Please wait until all axes have been referenced",
					cts, null);
				pleaseWait.Cancel += (s, e) => { Abort(); };
				pleaseWait.doAction(() =>
				{
					try
					{
						WrapAroundJoyStick(() =>
						{
							Utils.ReportProgress("Preparing the stages prior to referencing");

							CancellationToken cancellationToken = cts.Token;

							int newreportedPercentageDone = 10;

							foreach (var axis in axes)
							{
								int referencingRetries = 0;
								bool referencingSuccessful = false;
								// The progress value grows by 25 per axis before its first
								// attempt: 35, 60 and 85 for three axes. Retries do not change it.
								newreportedPercentageDone += 25;
								while (!referencingSuccessful)
								{
									cancellationToken.ThrowIfCancellationRequested();
									try
									{
										// The flag is cleared before each attempt, so only a fatal
										// error raised during this attempt makes it eligible for a
										// retry.
										homingFatalError = false;
										Utils.ReportProgress(newreportedPercentageDone, $"Referencing the {axis.AxisId}-axis");
										ReferenceAxis(axis);
										referencingSuccessful = true;
									}
									catch (Exception ex)
									{
										if (homingFatalError || ex is ErrorWhileExecutingException)
										{
											// The pre-increment allows three retries. Failures one
											// to three are handled and retried, and failure four
											// throws, so there are at most four attempts per axis.
											if (++referencingRetries > 3)
											{
												throw new ReferencingException($"Error while referencing the {axis.AxisId}-axis", ex);
											}
											ex.HandleException();
											Trace.WriteLine($"Retry attempt {referencingRetries} of {3} referencing of the {axis.AxisId}-axis");
										}
										else
										{
											throw;
										}
									}
								}
							}

							Utils.ReportProgress(100, "Finished referencing");

							StoreConfiguration();

							Utils.MessageBoxImpl.MessageBoxShow(owner,
								@"Make sure to close the software and powercycle the Sigma tester after a calibration run.");
						});
					}
					catch (System.Exception ex)
					{
						ex.HandleException();
					}
				});
			}
		}
		#endregion


		/// <summary>
		/// Returns true with certainty only when both the service app and the bootloader are valid.
		/// If not, it returns false once the user-data word records that a head was ever attached,
		/// and otherwise true without certainty.
		/// </summary>
		internal bool IsUpdateFirmwareSafe(out bool oneHundredPercentSureSafe)
		{
			if (ServiceAppValid && BootloaderAppValid)
			{
				Trace.WriteLine(
					$"{Utils45.GetNameOfCallingFunction()}: Yes, we have a valid bootloader and a valid service app");
				oneHundredPercentSureSafe = true;
				return true;
			}

			oneHundredPercentSureSafe = false;

			if (UserData_ReadHeadHasBeenAttachedAtLeastOnce())
			{
				Trace.WriteLine(
					$"{Utils45.GetNameOfCallingFunction()}: No, Measurement Unit has been attached at least once");
				return false;
			}

			Trace.WriteLine(
				$"{Utils45.GetNameOfCallingFunction()}: Likely yes, unless the measurement unit had been removed after power up, but before the PC application had been started");
			return true;
		}

		#region UserData

		/// <summary>
		/// Read-modify-write of the cached user-data word. The other bits are kept, and the whole
		/// word is sent to the DSP.
		/// </summary>
		private void UserData_WriteHeadHasBeenAttachedAtLeastOnce()
		{
			var userData = (EnSigmaUserData)UserData;
			userData |= EnSigmaUserData.HeadHasBeenAttachedAtLeastOnce;
			UserData = (uint)userData;
			SendCommandGenericSetUserData(UserData);
		}

		private bool UserData_ReadHeadHasBeenAttachedAtLeastOnce()
		{
			const uint mask = (uint)EnSigmaUserData.HeadHasBeenAttachedAtLeastOnce;
			return (UserData & mask) == mask;
		}

		/// <summary>
		/// Only axes whose homing state is cached in the DSP change their bit. For example, a homed
		/// Z with HomingStateCachedInDsp sets the Z bit, while an uncached X leaves the X bit as it
		/// was. Nothing is sent when there are no linear axes.
		/// </summary>
		private void UserData_WriteHomedState()
		{
			if (LinearAxes.IsNullOrEmpty())
			{
				return;
			}

			var userData = (EnSigmaUserData)UserData;
			foreach (var axis in LinearAxes)
			{
				if (axis == null || !axis.HomingStateCachedInDsp)
				{
					continue;
				}

				switch (axis.AxisId)
				{
					case MotionAxes.Z:
						if (axis.Homed)
						{
							userData |= EnSigmaUserData.Z_axis_Homed;
						}
						else
						{
							userData &= (~EnSigmaUserData.Z_axis_Homed);
						}
						break;

					case MotionAxes.X:
						if (axis.Homed)
						{
							userData |= EnSigmaUserData.X_axis_Homed;
						}
						else
						{
							userData &= (~EnSigmaUserData.X_axis_Homed);
						}

						break;

					case MotionAxes.Y:
						if (axis.Homed)
						{
							userData |= EnSigmaUserData.Y_axis_Homed;
						}
						else
						{
							userData &= (~EnSigmaUserData.Y_axis_Homed);
						}

						break;
				}
			}

			UserData = (uint)userData;
			SendCommandGenericSetUserData(UserData);
		}

		#endregion userData

		#region Measurement Unit Api

		protected bool MeasurementUnitMustbeHomed()
		{
			if (MeasurementUnit != null && MeasurementUnit.MustBeHomed)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The Conditional attribute removes calls to this method from builds without DEBUG
		/// defined. The loop keeps sending the same two commands until the object is disposed. It
		/// adds 3 to the counter per pass and traces the counter and a per-second rate from the
		/// elapsed milliseconds.
		/// </summary>
		[Conditional("DEBUG")]
		internal void SendCommandsContinuously()
		{
			Utils45.LogFunctionCallWithoutTimeStamp(this);

			var numberOfBytesTransferred = default(int);

			var stopwatch = new Stopwatch();
			stopwatch.Start();

			while (!_disposed)
			{
				SendCommandConfigurationInitializeSync(1);
				SendCommandMeasurementUnitControlSendEventOnceSync(eventGroupMeasurementUnitControl.HeadAttached, waitReadyHeadAttached,
					"waitReadyHeadAttached");

				numberOfBytesTransferred += 3;
				Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:D6}: {1:F0} packages/sec", numberOfBytesTransferred, 1000d * numberOfBytesTransferred / stopwatch.ElapsedMilliseconds));
			}
			stopwatch.Stop();
		}

		#endregion

		#region IDataSender

		/// <summary>
		/// After disposal, writes are silently dropped; a null channel throws. The lock keeps
		/// writes from different threads from interleaving. An IOException sets the no-data flag,
		/// and a TimeoutException sets the no-channel flag, before each is rethrown as its own
		/// exception type.
		/// </summary>
		private void SendData(IDataSender channel, byte[] bytes)
		{
			if (_disposed)
			{
				return;
			}

			if (channel == null)
			{
				throw new SerialPortException("Sigma not connected, cannot communicate");
			}

			try
			{
				lock (syncObjectWriteDataToDsp)
				{
					if (communicationprotocolUseWriteDelay)
					{
						// The delay is a fixed 100 ms, not the remainder. A write 30 ms after the
						// previous one waits 100 ms, giving a 130 ms gap. lastSent is only updated
						// on this path.
						if (DateTime.Now - lastSent < TimeSpan.FromMilliseconds(100))
						{
							Thread.Sleep(100);
						}

						channel?.WriteFile(bytes);
						lastSent = DateTime.Now;
					}
					else
					{
						channel?.WriteFile(bytes);
					}
				}
			}
			catch (IOException ex)
			{
				CommunicationErrorNoDataFromDsp = true;
				throw new SigmaDoesNotSeemToRespondException(
					"The tester no longer seems to listen to commands (Check the motherboard)", ex);
			}
			catch (TimeoutException ex)
			{
				CommunicationErrorNoChannel = true;
				throw new TesterDisconnectedException(
					"The tester no longer seems to listen to commands (Timeout while sending data to tester)", ex);
			}
		}

		/// <summary>
		/// IDataSender writes and the List overloads below go to the command channel. SendBulkData
		/// uses the separate bulk channel.
		/// </summary>
		public void WriteFile(byte[] bytes)
		{
			SendData(channel, bytes);
		}

		internal void SendBulkData(byte[] bytes)
		{
			SendData(channelBulk, bytes);
		}

		protected void SendData(List<byte> bytes)
		{
			WriteFile(bytes.ToArray());
		}

		protected void SendFromExternalMotionPlatformDataToDsp(List<byte> bytes)
		{
			SendData(bytes);
		}
        #endregion IDataSender

        /// <summary>
        /// Swaps in a new measurement unit or bootloader. The previous one is unhooked and disposed
        /// before the new one is stored and hooked. On attach, events and providers are wired and
        /// the unit is initialized. Timeouts and other errors are only reported, so MuChanged is
        /// still raised. On detach, handlers are removed from whatever MeasurementUnit returns
        /// after the new value has been stored.
        /// </summary>
        private void OnMuChanged(CancellationToken cancellationToken,
            IMuCommandParser measurementUnitOrBootLoader, bool attached)
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);
            int newreportedPercentageDone = 0;

            if (MeasurementUnitOrBootLoader != null)
            {
                MeasurementUnitOrBootLoader.AppearanceHasChanged -= MeasurementUnitOrBootLoader_AppearanceHasChanged;
            }

            var muOrBootLoader = MeasurementUnitOrBootLoader;
            Utils.SafeDispose(muOrBootLoader as IDisposable);

            MeasurementUnitOrBootLoader = measurementUnitOrBootLoader;

            if (MeasurementUnitOrBootLoader != null)
            {
                MeasurementUnitOrBootLoader.AppearanceHasChanged += MeasurementUnitOrBootLoader_AppearanceHasChanged;
            }

            var measurementUnit = MeasurementUnit;
            if (measurementUnit != null)
            {
                if (attached)
                {
                    measurementUnit.ActiveSensorAssemblyChanged +=
                        MeasurementUnit_ActiveSensorAssemblyChanged;
                    measurementUnit.TouchdownOccurred += MeasurementUnit_TouchdownOccurred;
                    measurementUnit.StateChanged += MeasurementUnit_StateChanged;
                    measurementUnit.SensorMayMoveDownStateChanged +=
                        MeasurementUnit_SensorMayMoveDownStateChanged;

                    if (externalTouchdownProvider != null)
                    {
                        measurementUnit.SetExternalTouchdownProvider(externalTouchdownProvider);
                        // The clamping provider is passed by reference, and only when an external
                        // touchdown provider is configured.
                        IClampingProvider motherboard = this;
                        measurementUnit.SetExternalClampingProvider(ref motherboard);
                    }

                    if (slowSpeedModeProvider != null)
                    {
                        measurementUnit.SetSlowSpeedModeProvider(slowSpeedModeProvider);
                    }

                    Utils.ReportProgress(
                        $"Measurement Unit attached / changed step {++newreportedPercentageDone}, retrieve configuration");

                    //this last step locks the ui when user is asked anything, e.g. head with different type inserted
                    try
                    {
                        measurementUnit.Initialize(cancellationToken, MachineParameters.SensorDir, firmwareDir);
                    }
                    catch (TimeoutException tex)
                    {
                        Utils.ReportError(new ApplicationTimeoutException("Timeout while initializing Measurement Unit", tex));
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                    
                    Trace.WriteLine("MeasurementUnit = " + MeasurementUnit);
                }
                else
                {
                    measurementUnit.SensorMayMoveDownStateChanged -=
                        MeasurementUnit_SensorMayMoveDownStateChanged;
                    measurementUnit.StateChanged -= MeasurementUnit_StateChanged;
                    measurementUnit.TouchdownOccurred -= MeasurementUnit_TouchdownOccurred;
                    measurementUnit.ActiveSensorAssemblyChanged -= MeasurementUnit_ActiveSensorAssemblyChanged;
                }
            }

            OnMuChanged(new MuChangedEventArgs(measurementUnitOrBootLoader, attached));

            // The camera-on-unit position is assumed only when no unit or bootloader remains.
            cameraOnMuPositionAssumed = _measurementUnitOrBootLoader == null;
        }

        /// <summary>
        /// Ignored unless a head is mounted. The type lookup runs on a background task with no
        /// cancellation, and a property change is raised when it finishes.
        /// </summary>
        private void MeasurementUnitOrBootLoader_AppearanceHasChanged(object sender, EventArgs e)
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);
            if (!HeadMounted)
            {
                Trace.WriteLine($"Not expecting HeadMounted = {HeadMounted}");
                return;
            }

            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Determine type of measurementUnit", "MeasurementUnitOrBootLoader_AppearanceHasChanged");

                SafeRetrieveMuType(default(CancellationToken), HeadMounted);
                OnPropertyChanged(nameof(MeasurementUnitOrBootLoader));
            });
        }

        public void ClampTouchdownTool(bool clampOn)
        {
            Utils45.LogFunctionCall(clampOn.ToString());
            //send output 1
            SendCommandGenericSetExternalOutput(GPOUT_port.port_0, clampOn ? 0 : 1);
            if (autoClamper != null)
            {
                if (clampOn)
                {
                    autoClamper.Clamp(CancellationToken.None);
                }
                else
                {
                    autoClamper.Unclamp(CancellationToken.None);
                }
            }
        }

        private void OnNullingOrCalibrationChanged()
        {
            // Subscribers receive null as the event arguments.
            NullingOrCalibrationChanged?.Invoke(this, null);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Events

        private void OnMuChanged(MuChangedEventArgs e)
        {
            MuChanged?.Invoke(this, e);
        }

        private void MeasurementUnit_StateChanged(object sender, MuStateChangedChangedEventArgs e)
        {
            Trace.WriteLine(
                $@"{Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this)}({e})");

            OnPropertyChanged(nameof(MeasurementUnitOrBootLoader));
            OnPropertyChanged(nameof(TesterState));
        }

        protected void MeasurementUnit_TouchdownOccurred(object sender, TouchdownSensorFiredEventArgs e)
        {
            Trace.WriteLine(
                $@"{Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this)}({e})");

            HandleEventTouchdownOccurred(e);
        }

        /// <summary>
        /// Tool-protect events copy the On state into ToolProtectionErrorTDSensor but signal the
        /// waiting event only on On. For plain touchdowns, On cancels any pending clear, signals
        /// the event and sets the detected flag. Off arms a one-shot timer that clears the flag 0.5
        /// s later. An Off followed by an On after 0.3 s therefore leaves the flag set.
        /// </summary>
        protected void HandleEventTouchdownOccurred(TouchdownSensorFiredEventArgs touchdownSensorFiredEventArgs)
        {
            if (touchdownSensorFiredEventArgs.Toolprotect)
            {
                ToolProtectionErrorTDSensor = touchdownSensorFiredEventArgs.On;
                if (touchdownSensorFiredEventArgs.On)
                {
                    toolprotectFromTouchdownSensorEvent?.Set();
                }
            }
            else
            {
                if (touchdownSensorFiredEventArgs.On)
                {
                    touchdownDelayTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    touchdownEvent?.Set();

                    TDDetectedTDSensor = true;
                }
                else
                {
                    if (touchdownDelayTimer == null)
                    {
                        // The timer is created once without a due time and reused. Each Off
                        // re-arms it through Change.
                        touchdownDelayTimer = new System.Threading.Timer(_ =>
                        {
                            try
                            {
                                TDDetectedTDSensor = false;
                            }
                            catch (Exception ex)
                            {
                                ex.HandleException();
                            }
                        });
                    }

                    touchdownDelayTimer.Change(TimeSpan.FromSeconds(0.5), Timeout.InfiniteTimeSpan);
                }
            }
        }


        /// <summary>
        /// Consumers of ActiveSensorAssemblyChanged are notified first. Graph data is then cleared
        /// and a garbage collection requested.
        /// </summary>
        private void OnActiveSensorAssemblyChanged(ActiveSensorAssemblyChangedEventArgs e)
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);
            ActiveSensorAssemblyChanged?.Invoke(this, e);
            OnPropertyChanged(nameof(MeasurementUnitOrBootLoader));

            ForceGraphDataClear();

            Utils.CollectGarbage();
        }

		/// <summary>
		/// The stored input is updated only when the input list exists, and the event is raised
		/// either way. Any exception, such as an index outside the list, is handled here rather
		/// than passed to the caller.
		/// </summary>
		private void OnDigitalInputChanged(int index, bool value)
		{
			try
			{
				if (DigitalInputs != null)
				{
					DigitalInputs[index].Value = value;
				}

				AnyDigitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(index, value));
			}
			catch (Exception ex)
			{
				ex.HandleException();
			}
		}

        #endregion Events
    }
}
