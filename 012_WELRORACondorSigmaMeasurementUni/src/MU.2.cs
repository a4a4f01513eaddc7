using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaInterfaces.Communication;
using WELRORA.SigmaShared;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.Events;
using WELRORA.UtilsManaged.ExceptionTracers;
using WELRORA.UtilsManaged.Incubator;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged45.Communication;
using SiUnitsBase = WELRORA.UtilsManaged.SiUnitsBase;
using Utils = WELRORA.UtilsManaged45.Utils45;
using ErrorEvent = WELRORA.MeasurementUnitInterface.ErrorEvent;

using Log = WELRORA.UtilsManaged45.ConditionalTraceClassLogger;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU :BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit,
                            IMuCommandParser, ISupportsReportConfiguration,
                            ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl,
                            IXmlSerializable, IEquatable<MU>,
                            IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature,
                            IAngleProvider
    {
        public void OptimizeForCameraPosition(bool optimize)
        {
            Utils.LogFunctionCall($"{nameof(optimize)}: {optimize}");
            // Confirmation is asked before moving in either direction.
            AskConfirmationPriorToSensorSelectionIfNeeded();
            if (optimize)
            {
                SendCommandMUMoveBetweenSensorsPositionSync();
            }
            else
            {
                SendCommandMUMoveBackToSensorPositionSync();
                // The release and re-clamp add about 2 s of blocking on the calling thread.
                if (Settings.Default.UseWorkAroundForClampingAfterMoveBetween2Sensors)
                {
                    SendCommandMUClampHeadRotation(false);
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));

                    SendCommandMUClampHeadRotation(true);
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));
                }
            }
        }

        public void OptimizeForCalibration(bool optimize)
        {
            Utils.LogFunctionCall($"{nameof(optimize)}: {optimize}");
            // This is a no-op unless the setting is on and the active sensor has a P-axis. The
            // sheet rotation axis is off while optimised and back on afterwards.
            if (Settings.Default.WhenOptimizingForCalibrationSwitchOffPAxis &&
                (ActiveSensorAssembly != null) &&
                (ActiveSensorAssembly.Sensor is IHasPAxis))
            {
                if (optimize)
                {
                    SendCommandMUEnableAxis(MuMotionAxes.SheetRotation, false);
                }
                else
                {
                    SendCommandMUEnableAxis(MuMotionAxes.SheetRotation, true);
                }
            }
        }

        /// <summary>
        /// These head options reach the firmware during Initialize only when VersionFirmware is at
        /// least MinimumVersionRotationBearing.
        /// </summary>
        internal void GenerateDefaultConfig()
        {
            Name = "MU";
            SerialNumber = "0";
            ManufacturingDate = DateTime.Now;

            HeadRotationBearing = HeadRotationBearing.HasHeadRotationBearing;
            HeadRotationPositionDetectFlag = HeadRotationPositionDetectFlag.HasHeadRotationPositionDetectFlag;

        }

        /// <summary>
        /// Flags and AxisP are reset on every call so a previous sensor's capabilities do not
        /// remain. MustBeHomed is only cleared here, never set.
        /// </summary>
        private void EvaluateCapabilities(ISensorAssembly sensorAssembly)
        {
            HasPAxis = false;
            HasTDSensor = false;

            AxisP = null;

            if (sensorAssembly != null)
            {
                var sensor = sensorAssembly.Sensor;

                if (sensor is IHasTDSensor)
                {
                    HasTDSensor = true;
                }

                if (sensor is IHasPAxis sensorWithPAxis)
                {
                    HasPAxis = true;
                    AxisP = sensorWithPAxis.Axis;
                }
                else
                {
                    MustBeHomed = false;
                }
            }
            else
            {
                // No sensor module, no position encoder, no homing needed
                MustBeHomed = false;
            }
        }

        /// <summary>
        /// Throws when there is no sensor or axis. The limits used are corrected for the rotational
        /// offset.
        /// </summary>
        private void SetWorkArea(IHasPAxis sensorWithPAxis)
        {
            if ((sensorWithPAxis != null) && (sensorWithPAxis.Axis != null))
            {
                SendCommandMUSetWorkArea(
                    MuMotionAxes.SheetRotation,
                    sensorWithPAxis.WorkAreaMinCorrectedForRotationalOffset,
                    sensorWithPAxis.WorkAreaMaxCorrectedForRotationalOffset);
            }
            else
            {
                throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() No rotational axis set.", ApplicationErrors.NotSpecified);
            }
        }

        internal void SendSensorSpecificInitialization(ISensorAssembly sensorAssembly, int index, bool delay = false)
        {
            Utils.LogFunctionCallWithoutTimeStamp(this);

            // The index goes through byte, so only its low 8 bits select the slot. For example,
            // 257 becomes slot 1.
            var slot = (SensorId)(byte)index;

            // An empty slot or a disabled assembly returns silently without sending any setting.
            if (SendCommandMURetrieveSensorStateSync(slot) != SensorState.SensorPresent)
            {
                Trace.WriteLine("No sensor mount!");
                return;
            }

            if (sensorAssembly.Disabled)
            {
                Trace.WriteLine("This sensor has been disabled");
                return;
            }

            int step = 0;
            var sensor = sensorAssembly.Sensor;

            const string msg = "MU: Sensor (or its settings) changed, ";
            // With delay set, every step is preceded by a 5 s blocking pause on the calling
            // thread.
            if (delay)
            {
                Thread.Sleep(TimeSpan.FromSeconds(5.0));
            }
            Utils.ReportProgress(msg + "step " + step + ", initializing FE");
            step++;
            SetTestPin(false, "FE Initialisation");

            // HasTDSensor and HasPAxis describe the assembly last passed to EvaluateCapabilities,
            // while sensor is this assembly's. A block runs only when both agree.
            if (HasTDSensor)
            {
                if (sensor is IHasTDSensor withTdSensor)
                {
                    // This decision looks at the active assembly's provider type, not at
                    // sensorAssembly.
                    if (UseExternalTouchdownProvider())
                    {
                        // Both external providers must be set before anything is sent to the
                        // external device.
                        if (externalTouchdownProvider == null)
                        {
                            throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() external touchdown provider required but not defined",
                                                               ApplicationErrors.NoExternalTouchdownProvider);
                        }

                        if (externalClampingProvider == null)
                        {
                            throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() external clamping provider required but not defined",
                                                               ApplicationErrors.NoExternalClampingProvider);
                        }
                        // The coefficients arrive as f0..f3 but are handed to the external device
                        // in reverse order, f3..f0. The head path below sends them as f0..f3.
                        withTdSensor.GetCalibrationDataTouchdownSensor(out double f0, out double f1, out double f2, out double f3);
                        Utils.ReportProgress(msg + $"Send external touchdown parameters: '{f3}', '{f2}' ,'{f1}', '{f0}' to external TD-device");
                        externalTouchdownProvider.SetTouchdownCalibrationData(f3, f2, f1, f0);
                        // Passed by ref, so the provider may reassign this MU's
                        // externalClampingProvider field.
                        externalTouchdownProvider.SetClampingProvider(ref externalClampingProvider);
                    }
                    else
                    {
                        // Any provider type other than the head's own is rejected here instead of
                        // being silently ignored.
                        if (sensor.TouchdownProviderType != TouchdownProviderType.Sigma)
                        {
                            throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() unexpected touchdown provider for sensor - not defined?",
                                                               ApplicationErrors.ConfigurationErrorWrongTouchdownProvider);
                        }
                        int subStep = 0;
                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + "step " + step + ", initializing touchdown circuit");
                        step++;
                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + "step " + step + "-" + subStep + ", null the touchdown sensor");
                        subStep++;

                        // The sensor is nulled before its calibration is sent. Detection is then
                        // switched off, so this initialisation leaves touchdown detection
                        // disabled.
                        SendCommandMUNullTouchdownSensor();
                        withTdSensor.GetCalibrationDataTouchdownSensor(out double f0, out double f1, out double f2, out double f3);

                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + "step " + step + "-" + subStep + ", set calibration parameters for the touchdown sensor");
                        subStep++;
                        SendCommandMUSetTouchdownSensorCalibrationParams(f0, f1, f2, f3);
                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }

                        Utils.ReportProgress(msg + "step " + step + "-" + subStep + ", disable touchdown detection");
                        subStep++;
                        SendCommandMUEnableTouchdownDetection(false);

                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + $"step " + step + "-" + subStep + ", set current for clamping the shearheight");
                        subStep++;
                        SendCommandMUSetShearHeightClampCurrent(withTdSensor.ShearHeightClampCurrent);

                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + "step " + ++step + "-" + subStep + ", request touchdown sensor range");
                        SendCommandMUSendTouchdownSensorRangeSync();
                    }
                }
            }
            if (HasPAxis)
            {
                if (sensor is IHasPAxis sensorWithPAxis)
                {
                    int subStep = 0;

                    if (delay)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));
                    }
                    Utils.ReportProgress(msg + "step " + ++step + ", initializing P-axis circuit");

                    double calibrationValue = sensorWithPAxis.PAxisCalibrationValueInDegreesPerPulse;

                    if (delay)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));
                    }
                    Utils.ReportProgress(msg + "step " + ++step + "-" + ++subStep +
                                         ", set calibration value for position P-axis");
                    SendCommandMUSetSensorProperty(slot, SensorProperty.HomeCalibrationOffsetInDegrees, calibrationValue);
                    if (sensorWithPAxis.LimitWorkArea)
                    {
                        if (delay)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));
                        }
                        Utils.ReportProgress(msg + "step " + ++step + "-" + ++subStep + ", limit workarea");
                        SetWorkArea(sensorWithPAxis);
                    }
                    if (delay)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));
                    }
                    Utils.ReportProgress(msg + "step " + ++step + "-" + ++subStep + ", limit max rotational velocity");
                    SendCommandMUSetMaxVelocityInDegreesPerSecond(slot, sensorWithPAxis.MaxSpeed);
                    SetHomingSensorType(slot, sensorWithPAxis.HomingSensorType);
                    SendCommandMUSendEventOnce(eventGroupMU.AxesGetEventHomingStatus);
                }
            }

            Utils.ReportProgress(msg + "changes applied");
        }

        /// <summary>
        /// This bypasses the skip check and the external provider and always commands the head.
        /// </summary>
        internal void ClampToolUnconditionally(bool clamp)
        {
            Trace.WriteLine($"{Utils.GetNameOfCallingFunction()}({clamp})");
            SendCommandMUClampToolSync(clamp);
            // This is recorded only after the synchronous send returns. A failing send keeps the
            // previous value, so a repeat of the same request is not skipped.
            _lastClampSent = clamp;
        }

        #region Touchdown sensor related methods

        /// <summary>
        /// This depends only on the active sensor's provider type. With no active assembly or
        /// sensor it returns false, and callers use head commands.
        /// </summary>
        public bool UseExternalTouchdownProvider()
        {
            var sensor = ActiveSensorAssembly?.Sensor;
            if (sensor == null)
            {
                return false;
            }

            return sensor.TouchdownProviderType == TouchdownProviderType.Beckhoff;
        }

        /// <summary>
        /// Null is accepted here; external-provider calls then throw MeasurementUnitException
        /// instead of dereferencing it.
        /// </summary>
        public void SetExternalTouchdownProvider(IExternalTouchdownProvider externalTouchdownProvider)
        {
            this.externalTouchdownProvider = externalTouchdownProvider;
        }

        public void SetExternalClampingProvider(in IClampingProvider clampingProvider)
        {
            externalClampingProvider = clampingProvider;
        }

        public void SetSlowSpeedModeProvider(ISlowSpeedModeProvider slowSpeedModeProvider)
        {
            this.slowSpeedModeProvider = slowSpeedModeProvider;
        }

        /// <summary>
        /// Clamp or release Oil shear force
        /// </summary>
        /// <remarks>ClampTool means in fact: Clamp OilShearHeight</remarks>
        public void ClampTool(bool clamp)
        {
            Trace.WriteLine($"{Utils.GetNameOfCallingFunction()}({clamp})");
            if (HasTDSensor)
            {
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({clamp}) external touchdown provider required but not defined",
                                                           ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.ClampTool(clamp);
                }
                else
                {
                    // Clear error that claims something has touched down unexpected
                    // (because during release nothing has touched)
                    if (!clamp)
                    {
                        SendCommandMUClearError(MUerrorEnums.ToolProtectTouchDown);
                    }
                    // The clamp command is skipped only when both the last command sent and the
                    // reported ToolClamped state equal the request. If either differs, it is sent
                    // again. The tool-protect error above is cleared on release even when the
                    // command is then skipped.
                    if ((_lastClampSent != clamp) || (ToolClamped != clamp))
                    {
                        try
                        {
                            ClampToolUnconditionally(clamp);
                        }
                        catch (Exception)
                        {
                            // A failed clamp is followed by a release command before rethrowing.
                            // If that release also throws, its exception replaces the original
                            // one.
                            if (clamp)
                            {
                                ClampToolUnconditionally(false);
                            }

                            throw;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("  .. skipped this clamp request (optimization)");
                    }
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        /// <summary>
        /// Without an external provider the result is 0.0, meaning no correction.
        /// </summary>
        public double GetClampDistanceCorrection()
        {
            if (UseExternalTouchdownProvider())
            {
                if (externalTouchdownProvider == null)
                {
                    throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() external touchdown provider required but not defined",
                                                       ApplicationErrors.NoExternalTouchdownProvider);
                }

                return externalTouchdownProvider.GetClampDistanceCorrection();
            }

            return 0.0;
        }

        public double GetCurrentClampDistance()
        {
            if (UseExternalTouchdownProvider())
            {
                if (externalTouchdownProvider == null)
                {
                    throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}() external touchdown provider required but not defined",
                                                       ApplicationErrors.NoExternalTouchdownProvider);
                }

                return externalTouchdownProvider.GetCurrentClampDistance();
            }

            return 0.0;
        }

        /// <summary>
        /// This only traces. Head touchdown calibration is sent during
        /// SendSensorSpecificInitialization.
        /// </summary>
        public void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3)
        {
            Trace.WriteLine($"{Utils.GetNameOfCallingFunction()}: Not implemented for MU.");
        }

        public void SetTouchdownForceLimit(double forceLimit)
        {
            Trace.WriteLine(FormattableString.Invariant($"{Utils.GetFunctionCallDescriptionWithoutTimeStamp(this)}({forceLimit:F4} [N] (= {forceLimit/SiUnitsBase.NewtonPerGramForce:F2} [gf]))"));
            if (HasTDSensor)
            {
                // This is checked up front, so a missing provider throws before the sensor is
                // nulled.
                if (UseExternalTouchdownProvider() && (externalTouchdownProvider == null))
                {
                    throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({forceLimit}) external touchdown provider required but not defined",
                                                       ApplicationErrors.NoExternalTouchdownProvider);
                }
                int step = 0;
                Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: null sensor");
                if (UseExternalTouchdownProvider())
                {
                    externalTouchdownProvider.NullTouchdownSensor();
                }
                else
                {
                    SendCommandMUNullTouchdownSensor();
                }

                if (UseExternalTouchdownProvider())
                {
                    Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: set limit");
                    externalTouchdownProvider.SetTouchdownForceLimit(forceLimit);
                }
                else
                {
                    Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: set limit");
                    SendCommandMUSetTouchdownDetectionLimitSync(forceLimit);
                    // Only the head path clears a pending tool-protect touchdown error after the
                    // new limit.
                    SendCommandMUClearError(MUerrorEnums.ToolProtectTouchDown);
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        public void SetToolprotectForceLimit(double forceLimit, bool wait)
        {
            Trace.WriteLine(FormattableString.Invariant($"{Utils.GetFunctionCallDescriptionWithoutTimeStamp(this)}({forceLimit:F4} [N] (= {forceLimit/SiUnitsBase.NewtonPerGramForce:F2} [gf]))"));
            if (HasTDSensor)
            {
                // A disabled sensor makes the whole call a no-op, including the external provider
                // path.
                if (ActiveSensorAssembly is { Disabled: true })
                {
                    Trace.WriteLine("  .. ignored (sensor has been disabled)");
                    return;
                }
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({forceLimit}) external touchdown provider required but not defined",
                                                           ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    // The external path only sets the limit; there is no nulling, and tool
                    // protection is not enabled here.
                    externalTouchdownProvider.SetTouchdownForceLimit(forceLimit);
                }
                else
                {
                    try
                    {
                        CheckTouchdownSensor(true);
                    }
                    catch (MeasurementUnitException e) when (e.ErrorNumber == 14)
                    {
                        Trace.WriteLine("Recover from error in touchdown sensor range by re-requesting it after we moved away from the 'tool-touching-testpiece' situation");
                        if (wait)
                        {
                            SendCommandMUSendTouchdownSensorRangeSync();
                        }
                        else
                        {
                            SendCommandMUSendEventOnce(eventGroupMU.TouchdownSensorGetEventRange);
                        }
                    }

                    // Null sensor before limiting to compensate for droop.
                    NullSensors();
                    if (wait)
                    {
                        SendCommandMUSetToolProtectUpperLimitSync(forceLimit);
                    }
                    else
                    {
                        SendCommandMUSetToolProtectUpperLimit(forceLimit);
                    }
                    // Tool protection is enabled on both wait paths, after the limit command has
                    // been issued.
                    EnableToolprotection(true);
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        /// <summary>
        /// Method to Enable or Disable touchdown sensor.
        /// </summary>
        /// <remarks>This method also fires an Event (via the FrontEndClasses).</remarks>
        public void EnableTouchdownDetection(bool enable)
        {
            if (HasTDSensor)
            {
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({enable}) external touchdown provider required but not defined",
                                                           ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.EnableTouchdownDetection(enable);
                }
                else
                {
                    if (enable)
                    {
                        // The provider type is verified only when enabling, so disabling works
                        // even with a mismatched configuration.
                        VerifyTouchdownProvider(ActiveSensorAssembly?.Sensor);
                        // Touchdown detection is supposed to work only on tool protect mode.
                        // Below visually confirmed.
                        SendCommandMUEnableToolProtect(false);
                    }
                    // Enabling or disabling touchdown detection will result in event being fired.
                    SendCommandMUEnableTouchdownDetection(enable);
                    if (!enable)
                    {
                        // Work-around because events are not enabled on next line, bug #2779
                        FireTouchdownSensorEvent(false, false);
                    }
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        public void EnableToolprotection(bool enable)
        {
            if (HasTDSensor)
            {
                // Only enabling is suppressed for a disabled sensor; disabling is still passed
                // through.
                if (enable && (ActiveSensorAssembly is { Disabled: true }))
                {
                    return;
                }
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({enable}) external touchdown provider required but not defined",
                                                           ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.EnableToolProtection(enable);
                }
                else
                {
                    SendCommandMUEnableToolProtect(enable);
                }
            }
        }

        #endregion

        public DeviceType GetDeviceType()
        {
            SendCommandMURetrieveSoftwareVersionSync();
            // Firmware older than 5.1 cannot be asked; the type is assumed Default and stored. The
            // version is fetched first so this check uses the connected firmware.
            if (!CheckSoftwareVersion(5, 1))
            {
                DeviceType = DeviceType.Default;
                Trace.WriteLine($"assume DeviceType = {DeviceType}");
                return DeviceType;
            }

            return SendCommandMUGetDeviceTypeSync();
        }

        public void Abort()
        {
            // Motion is aborted before waiters are released. The message is set before the handle
            // is signalled, so a released waiter sees "Manual abort".
            SendCommandMUAbortAllMotion();
            eventMotionAborted?.Set();
            if (genericErrorHandle != null)
            {
                lastMsgRelatedToGenericErrorHandle = "Manual abort";
                genericErrorHandle.Set();
            }
        }

        /// <summary>
        /// API function for initializing the class to get it prepared
        /// </summary>
        /// <remarks>This method might not be run on the GUI-thread (as some older methods did...)</remarks>
        public void Initialize(CancellationToken cancellationToken, string backupDirectory, string firmwareDir)
        {
            Utils.LogFunctionCallWithoutTimeStamp(this);
            if (temperatureConverterExternalDiode != null)
            {
                Trace.WriteLine($"temperatureConverterExternalDiode = '{temperatureConverterExternalDiode}'");
            }
            // The converter is rebuilt on every call; an existing one is only logged.
            temperatureConverterExternalDiode = new TemperatureConverterLinear(
                -0.005788752,
                163.3571193,
                this);

            SetSensorProperties();

            // Cancellation is checked between phases. Cancelling after SendCommandMUInitializeSync
            // leaves the head initialised but its config not retrieved.
            cancellationToken.ThrowIfCancellationRequested();

            const string msg = "Initialize measurement unit ";
            int step = 0;

            Utils.ReportProgress(msg + $"step {++step}, Initialize");
            SendCommandMUInitializeSync();

            cancellationToken.ThrowIfCancellationRequested();

            SendCommandMUSendEventOnce(eventGroupMU.mcGetDeviceState);
            SendCommandMUSendBuildTimeEventSync();
            
            cancellationToken.ThrowIfCancellationRequested();

            // The firmware version must be known before the version-gated commands below for
            // hysteresis and the rotation bearing.
            GetVersionFirmwareFromSoftwareVersionAndBuildTime();
            CheckFirmwareVersion(firmwareDir);

            SendCommandMUSendEventOnce(eventGroupMU.GetSelectedPosition);
            SendCommandMUSendEventOnce(eventGroupMU.DoorGetState);

            Utils.ReportProgress(msg + $"step {++step}, Get state");
            SendCommandMUSendEventOnce(eventGroupMU.mcGetState);

            Utils.ReportProgress(msg + $"step {++step}, Get config");
            RetrieveConfig(cancellationToken, backupDirectory);

            if (MaxNrOfAssemblies > 0)
            {
                Utils.ReportProgress(msg + $"step {++step}, Update position index active sensor");
                UpdatePositionIndexActiveSensor();
            }

            cancellationToken.ThrowIfCancellationRequested();

            Utils.ReportProgress(msg + $"step {++step}, Sending reference segments (for the measurement unit rotation)");
            if (HasHeadRotation)
            {
                if (ReferenceSegments != null)
                {
                    // Only the first five segments are sent, and extra ones are ignored. With
                    // fewer than five, nothing is sent and referenced stays unchanged.
                    if (ReferenceSegments.Count >= 5)
                    {
                        SendCommandMUSendHeadRotationReferencePositions(
                            ReferenceSegments[0].BoundValue,
                            ReferenceSegments[1].BoundValue,
                            ReferenceSegments[2].BoundValue,
                            ReferenceSegments[3].BoundValue,
                            ReferenceSegments[4].BoundValue);
                        if (CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildHysterisCompensation))
                        {
                            // A compensation of zero is treated as uncalibrated: nothing is sent
                            // and the user is asked to recalibrate. referenced is still set.
                            if (HysteresisCompensation != 0)
                            {
                                SendCommandMUSendHeadRotationHysteresisCompensation(HysteresisCompensation);
                            }
                            else
                            {
                                Utils.MessageBoxImpl.MessageBoxShow("Please re start a calibration run (for the measurement unit rotation) and store the result", false);
                            }
                        }

                        referenced = true;
                    }
                    else
                    {
                        Trace.WriteLine($"Only {ReferenceSegments.Count} reference segments available");
                    }
                }
                else
                {
                    Trace.WriteLine("No reference segments available");
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            EnableLight(LightChannel.LeftSensor, true);
            EnableLight(LightChannel.RightSensor, true);

            if (VersionFirmware >= MinimumVersionRotationBearing)
            {
                SendCommandMUSetTypeHeadRotationPositionDetectFlag(HeadRotationPositionDetectFlag);
                SendCommandMUSetTypeHeadRotationBearing(HeadRotationBearing);
                SendCommandMUSetI2tShearHeightClampMotorCurrentLimit(MaxI2tClampCurrent);
            }

            // The first run is after 1 s, then every MonitorTemperatureImpl.Interval seconds. Any
            // exception stops the timer for good until Initialize creates a new one.
            monitorTemperatureTimer = new Timer(
                o =>
                {
                    try
                    {
                        if (MonitorTemperature)
                        {
                            DoMonitorTemperature();
                        }
                    }
                    catch (ApplicationTimeoutException e)
                    {
                        Utils.HandleExpectedException(e, false, false);
                        monitorTemperatureTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                        monitorTemperatureTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                },
                null,
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(MonitorTemperatureImpl.Interval));
            MonitorTemperatureImpl.TemperatureStateChanged += MonitorTemperature_TemperatureStateChanged;

            if (AxisP != null)
            {
                // In case we use another encoder we can loos ist homing state (when not powered).
                if (!AxisP.CanHomingStatusBeRetrieved)
                {
                    MustBeHomed = true;
                }
            }

            Utils.ReportProgress("MU Initialization finished");
        }

        /// <summary>
        /// This method is called to sent the homing command to the measurement unit
        /// </summary>
        public void Home(bool unconditionally)
        {
            if (MustBeHomed || unconditionally)
            {
                try
                {
                    // Without a P-axis sensor nothing moves, yet MustBeHomed is still cleared
                    // after the try block.
                    if (ActiveSensorAssembly is { Sensor: IHasPAxis sensorWithP })
                    {
                        const MuMotionAxes axis = MuMotionAxes.SheetRotation;

                        // The work area is cleared before homing and re-applied only after the
                        // move to 0 when LimitWorkArea is set. Without AxisP it stays cleared.
                        SendCommandMUClearWorkArea(axis);
                        SendCommandMUStartHomingSync(axis);
                        MustBeHomed = false;

                        //Move to position 0 to compensate for hardstops.
                        if (AxisP != null)
                        {
                            // Position 0 is converted to encoder units by AxisP before the move.
                            SendCommandMUMoveAbsPositionRotationalSync(axis, AxisP.PositionToEncoderPosition(0), sensorWithP.MaxSpeed);

                            if (sensorWithP.LimitWorkArea)
                            {
                                SetWorkArea(sensorWithP);
                            }
                        }

                        SendCommandMUSendEventOnce(eventGroupMU.AxesGetEventHomingStatus);
                    }
                }
                catch (Exception)
                {
                    // On failure the axis is marked unhomed and reported, but user data is not
                    // sent.
                    MustBeHomed = true;
                    UpdateHomedState(!MustBeHomed);
                    throw;
                }
                MustBeHomed = false;
            }

            UpdateHomedState(!MustBeHomed);
            SendCommandMUSetUserData((uint)UserData);
        }

        public void SetHomingState(bool newState)
        {
            // newState true means homed. Nothing is sent to the axis; only the state and user data
            // change.
            MustBeHomed = !newState;
            UpdateHomedState(!MustBeHomed);
            SendCommandMUSetUserData((uint)UserData);
        }

        /// <summary>
        /// This returns the sensor position to rotate to, or -1 when no assembly is active. The
        /// caller performs the rotation.
        /// </summary>
        public int Park()
        {
            // The position is captured before leaving the between-sensors position.
            var backupActiveSensor = (int)sensorPosition;

            if (InBetween2Sensors)
            {
                OptimizeForCameraPosition(false);
            }

            if (EnableRotateToSetSensorPositionAfterPark)
            {
                if (ActiveSensorAssembly == null)
                {
                    Trace.WriteLine("No sensor assembly active, assume this is a good park position");
                    return -1;
                }

                // Already at SensorPositionAfterPark, the current position is returned unchanged.
                if (backupActiveSensor != SensorPositionAfterPark)
                {
                    return SensorPositionAfterPark;
                }
                else
                {
                    Trace.WriteLine("Already in best park position");
                    return backupActiveSensor;
                }
            }

            return backupActiveSensor;
        }
    }
}
