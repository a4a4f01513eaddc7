/*
 * Holds the clamping, touchdown and tool-protection control of the measurement unit, the
 * per-sensor setup of touchdown and P-axis hardware, and the full unit start-up sequence. Most
 * touchdown methods first check HasTDSensor, then use UseExternalTouchdownProvider to pick a path:
 * either they delegate to externalTouchdownProvider, throwing MeasurementUnitException when it is
 * null, or they send SendCommandMU... commands directly. The providers therefore have to be set
 * through SetExternalTouchdownProvider and SetExternalClampingProvider before any externally
 * routed call. Clamp state is shared through _lastClampSent and ToolClamped, homing through
 * MustBeHomed and UserData, and temperature monitoring through a timer created in Initialize.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.BaseClasses;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController,
                             IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration,
                             ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl,
                             IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator,
                             ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        /// <summary>
        /// Both directions ask for confirmation first. True moves between sensors and false moves
        /// back to the sensor position. Only the move back may clamp again, and with the workaround
        /// setting on, the call blocks about two extra seconds.
        /// </summary>
        public void OptimizeForCameraPosition(bool optimize)
        {
            Utils45.LogFunctionCall($"{nameof(optimize)}: {optimize}");

            AskConfirmationPriorToSensorSelectionIfNeeded();

            if (optimize)
                SendCommandMUMoveBetweenSensorsPositionSync();
            else
            {
                SendCommandMUMoveBackToSensorPositionSync();

                if (Settings.Default.UseWorkAroundForClampingAfterMoveBetween2Sensors)
                {
                    // The head rotation clamp is released and then re-engaged, with one second
                    // after each command, so the clamp is set again after the move back.
                    SendCommandMUClampHeadRotation(false);
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));
                    SendCommandMUClampHeadRotation(true);
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));
                }
            }
        }

        /// <summary>
        /// Acts only when the setting is on, an active sensor assembly exists and its sensor
        /// implements IHasPAxis. Then optimize true disables the P axis and false enables it again.
        /// In every other case nothing is sent.
        /// </summary>
        public void OptimizeForCalibration(bool optimize)
        {
            Utils45.LogFunctionCall($"{nameof(optimize)}: {optimize}");
            if (Settings.Default.WhenOptimizingForCalibrationSwitchOffPAxis)
            {
                if (ActiveSensorAssembly != null)
                {
                    var hasRotationAxis = ActiveSensorAssembly.Sensor as IHasPAxis;
                    if (hasRotationAxis != null)
                    {
                        if (optimize)
                            SendCommandMUEnableAxis(MuMotionAxes.P, false);
                        else
                            SendCommandMUEnableAxis(MuMotionAxes.P, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the P-axis limits already corrected for rotational offset. A null sensor or a null
        /// Axis throws MeasurementUnitException with NotSpecified. Here it is only called from
        /// SendSensorSpecificInitialization when LimitWorkArea is set.
        /// </summary>
        private void SetWorkArea(IHasPAxis sensorWithPAxis)
        {
            if ((sensorWithPAxis != null) && (sensorWithPAxis.Axis != null))
            {
                SendCommandMUSetWorkArea(MuMotionAxes.P, sensorWithPAxis.WorkAreaMinCorrectedForRotationalOffset, sensorWithPAxis.WorkAreaMaxCorrectedForRotationalOffset);
            }
            else
            {
                throw new MeasurementUnitException(string.Format("{0}() No rotational axis set.", Utils45.GetNameOfCallingFunction()), ApplicationErrors.NotSpecified);
            }
        }

        /// <summary>
        /// Sets up one sensor slot in a fixed order: test pin, then touchdown circuit, then P-axis
        /// circuit. Progress is reported as numbered steps. If the mount reports any state other
        /// than NoError, or the assembly is disabled, the method only traces and returns, so
        /// nothing is sent.
        /// </summary>
        internal void SendSensorSpecificInitialization(ISensorAssembly sensorAssembly, int index, bool delay = false)
        {
            // make sure MU is initialized for validity of sensor, don't do this otherwise because it may cause an extra call to FE otherwise
            Utils45.LogFunctionCallWithoutTimeStamp(this);

            // The index goes through a byte cast, so values above 255 wrap; for example 257
            // becomes sensor 1.
            var sensorId = (SensorId)(byte)index;
            if (SendCommandMURetrieveSensorStateSync(sensorId) != SensorState.NoError)
            {
                Trace.WriteLine("No sensor mount!");
                return;
            }

            if (sensorAssembly.Disabled)
            {
                Trace.WriteLine("This sensor has been disabled");
                return;
            }

            // i counts the main steps, and k and j count sub-steps. Traced: the FE step is "step
            // 1"; the touchdown sub-steps read "1-1" to "1-4", then "2-5"; the P-axis heading is
            // "step 3" and its first sub-step is "4-1".
            var i = 0;

            var sensor = sensorAssembly.Sensor;
            const string prefix = "MU: Sensor (or its settings) changed, ";

            // With delay true, each pause is 5 s. A full internal touchdown path plus a P axis
            // with a limited work area sleeps 11 times, about 55 s in total.
            if (delay)
                Thread.Sleep(TimeSpan.FromSeconds(5.0));

            Utils.ReportProgress($"{prefix}step {++i}, initializing FE");
            // reset test-pin if low and place it in a known state. On some systems with external I2t generator and touchdown device, the test pin may be asserted
            // but the external I2t module may also control a sensor if it fails/test outputs go wrong, so this should be done first
            SetTestPin(false, "FE Initialisation");

            // Touchdown setup needs both the unit's HasTDSensor flag and a sensor that implements
            // IHasTDSensor. Otherwise this block is skipped without a trace.
            if (HasTDSensor)
            {
                
                if (sensor is IHasTDSensor hasTdSensor)
                {
                    // The external path needs both providers to be set. Either one missing throws
                    // before any calibration data is sent.
                    if (UseExternalTouchdownProvider())
                    {
                        if (externalTouchdownProvider == null)
                        {
                            throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()} external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                        }
                        if (externalClampingProvider == null)
                        {
                            throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()} external touchdown provider required but not defined", ApplicationErrors.NoExternalClampingProvider);
                        }

                        double f0, f1, f2, f3;

                        hasTdSensor.GetCalibrationDataTouchdownSensor(out f0, out f1, out f2, out f3);
                        Utils.ReportProgress($"{prefix}" + string.Format(CultureInfo.InvariantCulture,  "Send external touchdown parameters: '{0}', '{1}' ,'{2}', '{3}' to external TD-device", f3, f2, f1, f0));
                        // The four calibration values are read in f0..f3 order but handed to the
                        // provider reversed, as f3, f2, f1, f0. The progress text uses the same
                        // order.
                        externalTouchdownProvider.SetTouchdownCalibrationData(f3, f2, f1, f0);
                        // The clamping provider is passed by ref, so the touchdown provider may
                        // replace the reference held in externalClampingProvider.
                        externalTouchdownProvider.SetClampingProvider(ref externalClampingProvider);
                    }
                    else       // internal
                    {
                        // A sensor with a non-internal provider type is rejected here, unless the
                        // DisablableInternalTouchdownAndLightControl setting allows it.
                        if (sensor.TouchdownProviderType != TouchdownProviderType.Internal && Settings.Default.DisablableInternalTouchdownAndLightControl == false)
                        {
                            throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()} unexpected touchdown provider for sensor - not defined?", ApplicationErrors.ConfigurationErrorWrongTouchdownProvider);
                        }

                        var k = 0;

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {i}, initializing touchdown circuit");

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {i}-{++k}, null the touchdown sensor");

                        // The sensor is nulled before calibration is sent. Detection is then left
                        // off and stays off until EnableTouchdownDetection(true) is called.
                        SendCommandMUNullTouchdownSensor();

                        double vmin, vmax, imin, imax;
                        // The same getter as on the external path is used, and here its four
                        // outputs are forwarded in the order they are read.
                        hasTdSensor.GetCalibrationDataTouchdownSensor(out vmin, out vmax, out imin, out imax);

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {i}-{++k}, set calibration parameters for the touchdown sensor");
                        SendCommandMUSetTouchdownSensorCalibrationParams(vmin, vmax, imin, imax);

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {i}-{++k}, disable touchdown detection");
                        SendCommandMUEnableTouchdownDetection(false);

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {i}-{++k}, set current for clamping the shearheight");
                        SendCommandMUSetShearHeightClampCurrent(hasTdSensor.ShearHeightClampCurrent);

                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        // This request waits for the range reply and closes the touchdown
                        // sub-steps.
                        Utils.ReportProgress($"{prefix}step {++i}-{++k}, request touchdown sensor range");
                        SendCommandMUSendTouchdownSensorRangeSync();
                        
                    }
                }

            }

            // P-axis setup needs both HasPAxis on the unit and a sensor that implements IHasPAxis.
            if (HasPAxis)
            {
                var sensorWithPAxis = sensor as IHasPAxis;

                if (sensorWithPAxis != null)
                {
                    var j = 0;

                    if (delay)
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));

                    Utils.ReportProgress($"{prefix}step {++i}, initalizing P-axis circuit");

                    var calibrationValue = sensorWithPAxis.PAxisCalibrationValueInDegreesPerPulse;

                    if (delay)
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));

                    Utils.ReportProgress($"{prefix}step {++i}-{++j}, set calibration value for position P-axis");
                    // The degrees-per-pulse calibration is stored as a property of this sensor id,
                    // not as a global unit setting.
                    SendCommandMUSetSensorProperty(sensorId, SensorProperty.DegreesPerPulse, calibrationValue);

                    if (sensorWithPAxis.LimitWorkArea)
                    {
                        if (delay)
                            Thread.Sleep(TimeSpan.FromSeconds(5.0));

                        Utils.ReportProgress($"{prefix}step {++i}-{++j}, limit workarea");
                       
                        // Can throw when the sensor has no Axis, and that aborts the remaining
                        // P-axis steps.
                        SetWorkArea(sensorWithPAxis);
                    }

                    if (delay)
                        Thread.Sleep(TimeSpan.FromSeconds(5.0));

                    Utils.ReportProgress($"{prefix}step {++i}-{++j}, limit max rotational velocity");
                    SendCommandMUSetMaxVelocityInDegreesPerSecond(sensorId, sensorWithPAxis.MaxSpeed);

                    // always force these settings
                    SetHomingSensorType(sensorId, sensorWithPAxis.HomingSensorType);
                    // One rotational position event is requested once the new calibration, limits
                    // and homing type have been sent.
                    SendCommandMUSendEventOnce(eventGroupMU.PositionRotational);
                }
            }

            Utils.ReportProgress($"{prefix}changes applied");
        }
        
        /// <summary>
        /// Skips every check and the skip optimization. _lastClampSent is only updated once the
        /// synchronous send returns, so after a throw it keeps its previous value.
        /// </summary>
        internal void ClampToolUnconditionally(bool clamp)
        {
            var functionName = Utils45.GetNameOfCallingFunction();

            Trace.WriteLine($"{functionName}({clamp})");
            SendCommandMUClampToolSync(clamp);
            _lastClampSent = clamp;
        }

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
        /// Without a touchdown sensor the call is only traced. On the external path it is
        /// delegated. On the internal path the command is sent only when the request differs from
        /// the last sent value or from the reported ToolClamped state.
        /// </summary>
        public void ClampTool(bool clamp)
        {
            var functionName = Utils45.GetNameOfCallingFunction();

            Trace.WriteLine($"{functionName}({clamp})");

            if (HasTDSensor)
            {
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{functionName}({clamp}) external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.ClampTool(clamp);
                }
                else
                {
                    // The force-exceeded error is cleared on every unclamp request, even when the
                    // unclamp itself is skipped below.
                    if (!clamp)
                        SendCommandMUClearError(MUerrorEnums.MUTouchdownForceExceeded);


                    // Example: if _lastClampSent and ToolClamped are both true, a clamp(true)
                    // request is skipped. If ToolClamped reads false while _lastClampSent is true,
                    // the request is sent again.
                    if (_lastClampSent != clamp || ToolClamped != clamp)
                    {
                        try
                        {
                            ClampToolUnconditionally(clamp);

                        }
                        catch (Exception)
                        {
                            // A failed clamp triggers an attempt to release. If that release also
                            // throws, its exception propagates in place of the original one.
                            if (clamp)
                                ClampToolUnconditionally(false);

                            throw;
                        }
                    }
                    else
                        Trace.WriteLine("  .. skipped this clamp request (optimization)");

                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        /// <summary>
        /// Unlike ClampTool, this does not check HasTDSensor. On the internal path the correction
        /// is always 0.0.
        /// </summary>
        public double GetClampDistanceCorrection()
        {
            if (UseExternalTouchdownProvider())
            {
                if (externalTouchdownProvider == null)
                {
                    throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()}() external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                }
                return externalTouchdownProvider.GetClampDistanceCorrection();
            }
            else
                return 0.0;
        }

        /// <summary>
        /// Same routing as GetClampDistanceCorrection: on the internal path it returns 0.0, and on
        /// the external path a missing provider throws.
        /// </summary>
        public double GetCurrentClampDistance()
        {
            if (UseExternalTouchdownProvider())
            {
                if (externalTouchdownProvider == null)
                {
                    throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()}() external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                }
                return externalTouchdownProvider.GetCurrentClampDistance();
            }

            else
                return 0.0;


        }

        /// <summary>
        /// Ignores all four values and only writes a trace line.
        /// </summary>
        public void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}: Not implemented for MU.");
        }


        /// <summary>
        /// forceLimit is in newtons; the trace also shows it in gram-force, dividing by
        /// NewtonPerGramForce. wait picks the synchronous or the fire-and-forget variant of the
        /// range and limit commands.
        /// </summary>
        public void SetToolprotectForceLimit(double forceLimit, bool wait)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F4} [N] (= {2:F2} [gf]))", Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this), forceLimit, forceLimit / SiUnitsBase.NewtonPerGramForce));
            if (HasTDSensor)
            {
                // For a disabled active sensor nothing is sent on either path.
                if (ActiveSensorAssembly != null && ActiveSensorAssembly.Disabled)
                {
                    Trace.WriteLine("  .. ignored (sensor has been disabled)");
                    return;
                }

                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()}({forceLimit}) external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.SetTouchdownForceLimit(forceLimit);
                }
                else
                {
                    try
                    {
                        // Only ToolTouchingTestPiece is recovered, by requesting the range again.
                        // Any other exception leaves the sensors un-nulled and no limit sent.
                        CheckTouchdownSensor(true);
                    }
                    catch (MeasurementUnitException ex) when (ex.ErrorNumber == (int)ApplicationErrors.ToolTouchingTestPiece)
                    {
                        // should start normal testrun now
                        Trace.WriteLine("Recover from error in touchdown sensor range by re-requesting it after we moved away from the 'tool-touching-testpiece' situation");
                        if (wait)
                            SendCommandMUSendTouchdownSensorRangeSync();
                        else
                            SendCommandMUSendEventOnce(eventGroupMU.TouchdownSensorRange);
                    }

                    // Sensors are nulled before the new upper limit. Protection is then switched
                    // on through EnableToolprotection, which checks HasTDSensor and the disabled
                    // state again.
                    NullSensors();

                    if (wait)
                        SendCommandMUSetToolProtectUpperLimitSync(forceLimit);
                    else
                        SendCommandMUSetToolProtectUpperLimit(forceLimit);

                    EnableToolprotection(true);
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        /// <summary>
        /// On the internal path, enabling first verifies the sensor's provider type and switches
        /// tool protection off. Disabling also fires a touchdown event with both flags false, so
        /// listeners no longer see a touchdown.
        /// </summary>
        public void EnableTouchdownDetection(bool enable)
        {
            
            if (HasTDSensor)
            {
                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()}({enable}) external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.EnableTouchdownDetection(enable);
                }
                else
                {
                    if (enable)
                    {
                        VerifyTouchdownProvider(ActiveSensorAssembly?.Sensor);
                        // Tool protection is switched off here but never switched back on when
                        // detection is disabled; that is left to EnableToolprotection.
                        SendCommandMUEnableToolProtect(false);
                    }
                   
                    SendCommandMUEnableTouchdownDetection(enable);

                    // switching off surely means that touchdown is no longer relevant
                    if (!enable)
                        FireTouchdownSensorEvent(false, false);
                }
            } 
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        /// <summary>
        /// Enabling is skipped silently for a disabled active sensor, while disabling still goes
        /// through. Without a touchdown sensor this method, unlike its siblings, writes no trace.
        /// </summary>
        public void EnableToolprotection(bool enable)
        {
            if (HasTDSensor)
            {
                if (enable && ActiveSensorAssembly != null && ActiveSensorAssembly.Disabled)
                {
                    return;
                }

                if (UseExternalTouchdownProvider())
                {
                    if (externalTouchdownProvider == null)
                    {
                        throw new MeasurementUnitException($"{Utils45.GetNameOfCallingFunction()}({enable}) external touchdown provider required but not defined", ApplicationErrors.NoExternalTouchdownProvider);
                    }
                    externalTouchdownProvider.EnableToolProtection(enable);
                }
                else
                {
                    SendCommandMUEnableToolProtect(enable);
                }
            }
        }

        /// <summary>
        /// The software version is fetched synchronously first, because CheckSoftwareVersion is
        /// evaluated right after.
        /// </summary>
        public DeviceType GetDeviceType()
        {
            SendCommandMURetrieveSoftwareVersionSync();

            // GetDeviceType does not exist before version 05.01, default to 'OnePoint'
            if (!CheckSoftwareVersion(5, 1))   // backwards compatible
            {
                // Firmware older than 5.1 is not asked for its type. DeviceType is set to RMU and
                // returned.
                DeviceType = DeviceType.RMU;
                Trace.WriteLine($"assume DeviceType = {DeviceType}");
                return DeviceType;
            }

            return SendCommandMUGetDeviceTypeSync();
        }

        /// <summary>
        /// All motion is aborted before any wait handle is signalled.
        /// </summary>
        public void Abort()
        {
            SendCommandMUAbortAllMotion();
            eventMotionAborted?.Set();
            if (genericErrorHandle != null)
            {
                // The message is stored before the handle is set, so code woken by the handle can
                // already read "Manual abort".
                lastMsgRelatedToGenericErrorHandle = "Manual abort";
                genericErrorHandle.Set();
            }
        }

        /// <summary>
        /// newState true means homed. Example: true sets MustBeHomed to false, UpdateHomedState
        /// receives true, and the updated UserData is sent to the unit.
        /// </summary>
        public void SetHomingState(bool newState)
        {
            MustBeHomed = !newState;
            UpdateHomedState(!MustBeHomed); // user data must be set always
            SendCommandMUSetUserData((uint)UserData);
        }

        /// <summary>
        /// Runs start-up in a fixed order: sensor properties, unit init, version and build time,
        /// firmware check, state and config, active sensor index, head rotation references, lights,
        /// bearing settings, then the temperature timer. A cancelled token throws
        /// OperationCanceledException at each checkpoint, leaving the steps already done in place.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken, string backupDirectory, string firmwareDir) 
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);

            // A converter from an earlier call is only traced and then replaced, so every
            // Initialize creates a new one.
            if (temperatureConverterExternalDiode != null)
            {
                Trace.WriteLine($"temperatureConverterExternalDiode = '{temperatureConverterExternalDiode}'");
            }
            temperatureConverterExternalDiode = new TemperatureConverterLinear(-0.005788752, 163.3571193, this);

                SetSensorProperties();

            cancellationToken.ThrowIfCancellationRequested();

            const string prefix = "Initialize measurement unit ";

            var i = 0;

            Utils.ReportProgress(prefix + $"step {++i}, Initialize");
            SendCommandMUInitializeSync();

            cancellationToken.ThrowIfCancellationRequested();

            // Version and build time are requested before
            // GetVersionFirmwareFromSoftwareVersionAndBuildTime. VersionFirmware, derived there,
            // is later compared against MinimumVersionRotationBearing.
            SendCommandMUSendEventOnce(eventGroupMU.SoftwareVersionInfo);
            SendCommandMUSendBuildTimeEventSync();

            cancellationToken.ThrowIfCancellationRequested();

            GetVersionFirmwareFromSoftwareVersionAndBuildTime();

            CheckFirmwareVersion(firmwareDir);

            SendCommandMUSendEventOnce(eventGroupMU.ToolClamped);
            SendCommandMUSendEventOnce(eventGroupMU.AmbientSensorTemperature);

            Utils.ReportProgress(prefix + $"step {++i}, Get state");
            SendCommandMUSendEventOnce(eventGroupMU.State);

            Utils.ReportProgress(prefix + $"step {++i}, Get config");
            RetrieveConfig(cancellationToken, backupDirectory);

            // RetrieveConfig has run by this point. A count of zero skips the active sensor
            // update.
            if (MaxNrOfAssemblies > 0)
            {
                Utils.ReportProgress(prefix + $"step {++i}, Update position index active sensor");
                UpdatePositionIndexActiveSensor();
            }

            cancellationToken.ThrowIfCancellationRequested();

            Utils.ReportProgress(prefix + $"step {++i}, Sending reference segments (for the measurement unit rotation)");

            // References are sent only with head rotation and at least five segments, and only the
            // first five BoundValues are used. Null or fewer than five segments only produce a
            // trace and leave referenced unchanged.
            if (HasHeadRotation)
            {
                if (ReferenceSegments != null)
                {
                    if (ReferenceSegments.Count >= 5)
                    {
                        SendCommandMUSendHeadRotationReferencePositions(ReferenceSegments[0].BoundValue, ReferenceSegments[1].BoundValue, ReferenceSegments[2].BoundValue, ReferenceSegments[3].BoundValue, ReferenceSegments[4].BoundValue);

                        // Hysteresis compensation needs firmware 5.1 plus a minimum build. A zero
                        // value is not sent; the user is asked to recalibrate instead, and
                        // referenced is still set to true.
                        if (CheckSoftwareVersionAndBuildTime(5, 1, minimumBuildHysterisCompensation))
                        {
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

            // Both light channels are switched on at every start-up.
            EnableLight(LightChannel.Light_0, true);
            EnableLight(LightChannel.Light_1, true);

            // Position detect flag, bearing type and the I2t clamp current limit are only sent to
            // firmware at or above MinimumVersionRotationBearing.
            if (VersionFirmware >= MinimumVersionRotationBearing)
            {
                SendCommandMUSetTypeHeadRotationPositionDetectFlag(HeadRotationPositionDetectFlag);
                SendCommandMUSetTypeHeadRotationBearing(HeadRotationBearing);
                SendCommandMUSetI2tShearHeightClampMotorCurrentLimit(MaxI2tClampCurrent);
            }

            // The timer first fires after 1 s, then every MonitorTemperatureImpl.Interval seconds
            // on a thread-pool thread. MonitorTemperature is read on each tick. Any exception
            // stops all further ticks: timeouts are logged as expected and other exceptions
            // through the general handler.
            monitorTemperatureTimer = new Timer((o) =>
            {
                try
                {
                    if (MonitorTemperature)
                        DoMonitorTemperature();
                }
                catch (ApplicationTimeoutException ex)
                {
                    Utils.HandleExpectedException(ex, false, false);
                    monitorTemperatureTimer?.Change(Timeout.Infinite, Timeout.Infinite); // no further temperature checks
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                    monitorTemperatureTimer?.Change(Timeout.Infinite, Timeout.Infinite); // no further temperature checks
                }
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(MonitorTemperatureImpl.Interval));
            // Temperature state changes from the monitor are forwarded to
            // MonitorTemperature_TemperatureStateChanged.
            MonitorTemperatureImpl.TemperatureStateChanged += MonitorTemperature_TemperatureStateChanged;

            // If the P axis cannot report its homing status, MustBeHomed is forced to true. This
            // is the last step, after the config has been read.
            if (AxisP != null)
            {
                if (!AxisP.CanHomingStatusBeRetrieved)
                    MustBeHomed = true;
            }

            Utils.ReportProgress("MU Initialization finished");
        }
    }
}
