/*
 * Handles the messages the measurement unit firmware sends back, either as replies to commands or
 * on its own. Most HandleMUEvent methods log the message with LogReceive, copy its payload into MU
 * state (properties, axis values, SensorStateClasses entries or the register cache), and then set
 * a waitReady event so that a thread blocked in a synchronous send can continue. Firmware errors
 * are handed to Utils.ReportError rather than thrown, while touchdown and tool-protect messages
 * set SurfaceDetectedLatch and raise TouchdownOccurred. The public methods here send front-end
 * commands only while holding syncObjectFECommunication, and their results come back through these
 * handlers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


using WELRORA.SigmaInterfaces;

using WELRORA.CondorSigma;

using WELRORA.BaseClasses;

using WELRORA.MeasurementUnitInterface;

using WELRORA.TesterInterface;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        #region Event Handlers

        /// <summary>
        /// Reads one front-end register of a sensor through a synchronous command and returns its
        /// value. HandleMUEventSensorSpecialRegisterValue stores the reply and sets
        /// waitReadyReceivedFrontEndRegisterValue.
        /// </summary>
        private ushort RetrieveRegisterValue(SensorId sensorId, int registerIndex)
        {
            // In production mode this guard is skipped whichever sensor is asked for. Otherwise
            // the sensor's enum value must equal PositionIndexActiveSensor, or the call throws
            // before anything is sent.
            if ((!inProductionMode) && ((int) sensorId != PositionIndexActiveSensor)) // second condition: measurement is reliable only if the sensor that is selected on the RMU is the sensors for which we are retrieving the register
            {
                throw new MeasurementUnitException(
                    string.Format("{0}({1}, {2}) for sensor that is the currently active sensor makes sensor unreliable (powercycle required)!",
                                  Utils45.GetNameOfCallingFunction("RetrieveRegisterValue"),
                                  sensorId,
                                  registerIndex),
                    ApplicationErrors.NotSpecified);
            }
            // Only one thread at a time can send a front-end command and wait for its reply; every
            // sender in this file takes this same lock.
            lock (syncObjectFECommunication)
            {
                // The index is cast to byte before it becomes a FrontEndRegister, so in the
                // default unchecked context only its low 8 bits survive: 257 becomes register 1.
                return SendCommandMURetrieveSensorSpecialRegisterValueSync(sensorId,
                                                                           (FrontEndRegister)
                                                                           ((byte) registerIndex));
            }
        }

        /// <summary>
        /// Firmware built before BuildTimeGetTestPin cannot report the pin, so the cached TestPin
        /// is returned unchanged; on such firmware it holds the value SetTestPin last wrote.
        /// BuildTime comes from HandleMUEventBuildTime.
        /// </summary>
        public bool GetTestPin()
        {
            if (BuildTime < BuildTimeGetTestPin)
            {
                return TestPin;
            }
            lock (syncObjectFECommunication)
            {
                // On return the reply has been handled by HandleMUEventTestPinState, which
                // refreshes TestPin before releasing waitReadyGetTestPin.
                SendCommandMUGetTestPinSync();
            }
            return TestPin;
        }

        /// <summary>
        /// Switches the front end's test pin and keeps TestPin in step. On older firmware TestPin
        /// is written directly. On newer firmware an asynchronous query is sent, and TestPin
        /// changes only when HandleMUEventTestPinState receives the reply.
        /// </summary>
        public void SetTestPin(bool enable, string description /* e.g. "Activating pin ... for tap detection" */)
        {
            // The caller's name is used only as the prefix of the trace line.
            var msg = Utils45.GetNameOfCallingFunction("SetTestPin");
            Trace.WriteLine(string.Format("{0}({1}, '{2}')", msg, enable, description));
            if (enable)
            {
                Trace.WriteLine("  FE operates in test mode, registers may be controlled manually");
            }
            else
            {
                Trace.WriteLine("  FE operates in regular mode, registers are copied from eeprom");
            }

            lock (syncObjectFECommunication)
            {
                SendCommandMUEnableFrontEndTestPin(enable);
                // The same BuildTime gate as GetTestPin: old firmware has no get-test-pin command,
                // so the requested state is trusted.
                if (BuildTime < BuildTimeGetTestPin)
                {
                    TestPin = enable;
                    return;
                }
                // This is the non-Sync variant, so the method returns without waiting and TestPin
                // may briefly keep its previous value.
                SendCommandMUGetTestPin();
            }
        }

        /// <summary>
        /// Verify whether the actual temperature reading makes sense.
        /// In our situation, the temperature may not be zero.
        /// </summary>
        public void SanityCheckTemperature(int temperatureInAdCounts)
        {
            // Only an exact zero is rejected; any other count, negative ones included, passes
            // without a message.
            if (temperatureInAdCounts == 0)
            {
                throw new BogusTemperatureMeasurementException(string.Format(CultureInfo.InvariantCulture,
                                                                             "Temperature of sensor {0} = 0 [AD Counts]",
                                                                             HumanPositionIndexActiveSensor),
                                                               SigmaInterfaceApplicationErrors.
                                                                   BogusTemperatureMeasurement);
            }
        }

        /// <summary>
        /// Verify whether the actual temperature reading makes sense.
        /// </summary>
        public void SanityCheckTemperature(double temperatureInDegreesCelsius)
        {
            // Values above 100 °C are traced, not thrown. The bound is strict, so 100.0 passes and
            // 100.01 is traced, and there is no lower bound.
            if (temperatureInDegreesCelsius > 100)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                              "Temperature of sensor {0} out of range (Measuring = {1,6:F2} [°C])",
                                              HumanPositionIndexActiveSensor,
                                              temperatureInDegreesCelsius));
            }
        }

        /// <summary>
        /// Always yields the external-diode converter.
        /// </summary>
        private ITemperatureConverter TemperatureConverter
        {
            get { return temperatureConverterExternalDiode; }
        }

        /// <summary>
        /// Raises TouchdownOccurred. The four flag pairs used in this file are: tool-protect
        /// overtravel exceeded (true, true) or revoked (true, false), and touchdown force limit
        /// exceeded (false, true) or external limit revoked (false, false).
        /// </summary>
        private void FireTouchdownSensorEvent(bool toolprotect, bool on)
        {
            // The compiler will probably optimize this local variable away,
            // see http://stackoverflow.com/questions/2268066/i-if-event-null-tempeventhandler-tempeventhandler-eventh.
            // The race condition that is addressed by this code, certainly exists
            // theoretically. Nevertheless I think it is acceptable to ignore as the
            // important thing is that the code is (believed to be) thread safe.
            var tempEventHandler = TouchdownOccurred;
            if (tempEventHandler != null)
            {
                tempEventHandler(this, new TouchdownSensorFiredEventArgs(toolprotect, on));
            }
        }

        /// <summary>
        /// Uses the same local-copy pattern as FireTouchdownSensorEvent and passes mustBeHomed to
        /// StateChanged subscribers.
        /// </summary>
        private void FireStateChangedEvent(bool mustBeHomed)
        {
            var tempEventHandler = StateChanged;
            if (tempEventHandler != null)
            {
                tempEventHandler(this, new MuStateChangedChangedEventArgs(mustBeHomed));
            }
        }

        /// <summary>
        /// Sends the null-touchdown command only when there is an active sensor assembly whose
        /// sensor implements IHasTDSensor. In every other case it returns silently.
        /// </summary>
        public void NullSensors()
        {
            // The property is read once, so the null check and the Sensor access act on the same
            // assembly.
            var sas = ActiveSensorAssembly;
            if (sas != null)
            {
                var sensor = sas.Sensor;
                if (sensor is IHasTDSensor)
                {
                    SendCommandMUNullTouchdownSensor();
                }
            }
        }

        #region Parameters for the Force-Polynomial

        /// <summary>
        /// Stores the minimum and maximum touchdown force in newtons; the gram-force figures appear
        /// only in the log. With the standard 0.00980665 N per gram-force, 0.0981 N is shown as
        /// 10.00 gf.
        /// </summary>
        private void HandleMUEventTouchdownSensorRange(double touchdownSensorForceMin, double touchdownSensorForceMax)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}(Min = {1:F4} [N] (= {2:F2} [gf]), Max = {3:F4} [N] (= {4:F2} [gf]))",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventTouchdownSensorRange"),
                                     touchdownSensorForceMin,
                                     touchdownSensorForceMin/SiUnitsBase.NewtonPerGramForce,
                                     touchdownSensorForceMax,
                                     touchdownSensorForceMax/SiUnitsBase.NewtonPerGramForce));

            TouchdownSensorForceMin = touchdownSensorForceMin;
            TouchdownSensorForceMax = touchdownSensorForceMax;

            // The event field is copied to a local so the null check and Set act on the same
            // instance even if another thread replaces the field. When it is null, nothing is
            // signalled.
            var waitReadyForEvent = waitReadyGetTouchdownSensorRange;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        #endregion

        #region  Receipt of Error command

        /// <summary>
        /// Stores the firmware user-data flags. MustBeHomed is derived from them only when there is
        /// no P axis, or the axis cannot report its own homing status; otherwise the axis remains
        /// the source.
        /// </summary>
        private void HandleMUEventUserData(uint userdata)
        {
            LogReceive(string.Format("{0}({1:X4})", Utils45.GetNameOfCallingFunction("HandleMUEventUserData"), userdata));

            // The uint is cast straight to the flags enum, so bits without a named member are
            // kept.
            UserData = (EnRmuUserData)userdata;
            if ((AxisP == null) || (! AxisP.CanHomingStatusBeRetrieved))
            {
                // Example: when the Homed bit is set, MustBeHomed becomes false; when it is clear,
                // MustBeHomed becomes true.
                MustBeHomed = !UserData.HasFlag(EnRmuUserData.Homed);
            }
        }

        private void HandleMUEventSensorSpecialRegisterValue(SensorId sensorId, FrontEndRegister reg, ushort value)
        {
            // Registers for which RegisterTooOftenReadOrWrittenToLog returns true are logged only
            // when verbose tracing is on; the value is stored either way.
            if (tsMuCommunication.TraceVerbose || ! RegisterTooOftenReadOrWrittenToLog(reg))
            {
                LogReceive(string.Format("{0}({1}, {2}, {3:X4} (= {3}))",
                                         Utils45.GetNameOfCallingFunction("HandleMUEventSensorSpecialRegisterValue"),
                                         sensorId,
                                         reg,
                                         value));
            }

            // The cache is indexed by register number alone, so a value for the same register from
            // another sensor overwrites the earlier one.
            _lastFrontEndRegisterValuesReceived[(int) reg] = value;

            var waitReadyForEvent = waitReadyReceivedFrontEndRegisterValue;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventAmbientSensorTemperature(SensorId sensorId, double temperatureInDegreesCelsius)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, {2} [°C])",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventAmbientSensorTemperature"),
                                     sensorId,
                                     temperatureInDegreesCelsius));

            // The index is the sensor's offset from SENSOR0, with no bounds check here; an id
            // outside SensorStateClasses throws IndexOutOfRangeException before the waiter is
            // released.
            SensorStateClasses[(byte) (sensorId) - (byte) (SensorId.SENSOR0)].Temperature =
                temperatureInDegreesCelsius;

            var waitReadyForEvent = waitReadyReceivedSensorTemperature;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        /// <summary>
        /// Records the firmware error, releases waiters when StopWaitingForEventsIfApplicable
        /// decides to, and for a real error reports it and asks the unit to clear it.
        /// </summary>
        private void HandleMUEventErrorOccurred(MUerrorEnums muError, string msg)
        {
            LogReceive(string.Format("{0}(error = {1}, msg = '{2}')",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventErrorOccurred"),
                                     muError,
                                     msg));

            // LastError and LastErrorMsg are set before waiters are released, so any code released
            // below can already read them.
            LastError = muError;
            LastErrorMsg = msg;

            // Called for NoError as well; the check for a real error comes after it.
            StopWaitingForEventsIfApplicable(muError);

            if (muError != MUerrorEnums.NoError)
            {
                Utils.ReportError(new MuFirmwareException(string.Format("{0} ({1})", msg, CustomEnumTypeConverter<MUerrorEnums>.GetDescription(muError)))
                                      {
                                          // The error number is 0x40000000 plus the firmware code,
                                          // so code 5 becomes 0x40000005. A message box is
                                          // requested only while initializing and only when
                                          // ShowInMessageBox agrees.
                                          ErrorSeverity = ErrorSeverity.Severe /* Don't know */,
                                          ErrorNumber = 0x40000000 + (int) muError,
                                          ShowInMessageBox = initializing ? ShowInMessageBox(muError) : false
                                      },
                                  true,
                                  false);

                // The clear command is skipped whenever PreventMultipleMessages returns true for
                // this error.
                if (!PreventMultipleMessages(muError))
                {
                    SendCommandMUClearError(muError);
                }
            }
        }

        private void HandleMUEventCommandNotImplemented(byte commandGroup, byte command)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}(commandGroup = {1}, command = '{2}')",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventCommandNotImplemented"),
                                     commandGroup,
                                     command));

            // The minor byte is shown through commandByte2a for the given group, not as a raw
            // number.
            var msg = string.Format
                ("Command (major, minor) = ({0}, {1}) is not implemented (By Measurement Unit)",
                 commandGroup, InterfaceCoreHelper.commandByte2a((commandGroups) commandGroup, command));
            Utils.ReportError(new MuFirmwareException(string.Format("{0} ({1})", msg, MUerrorEnums.CommandNotImplemented)),
                              false);
        }

        private void HandleMUEventSensorSpecificErrorOccurred(SensorSpecificError sensorSpecificError)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventSensorSpecificErrorOccurred"), sensorSpecificError));

            // Every sensor-specific error is reported at IntolerableFault severity with the
            // possible-tool-damage code; nothing else changes here.
            var ex = new BaseMuException(sensorSpecificError.ToString(), BaseMuApplicationErrors.MUIntToolPossibleDamage)
                         {ErrorSeverity = ErrorSeverity.IntolerableFault};
            Utils.ReportError(ex);
        }

        #endregion

        private void HandleMUEventInitialized()
        {
            LogReceive(Utils45.GetNameOfCallingFunction("HandleMUEventInitialized"));

            var waitReadyForEvent = waitReadyInitialize;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        /// <summary>
        /// Stores the parsed firmware build time. GetTestPin and SetTestPin compare it with
        /// BuildTimeGetTestPin to decide which protocol to use.
        /// </summary>
        private void HandleMUEventBuildTime(string dateTime)
        {
            LogReceive(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("HandleMUEventBuildTime"), dateTime));

            BuildTime = Utils.CompilerDateTimeToDateTime(dateTime);

            var waitReadyForEvent = waitReadyBuildTimeEventReceived;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventHomingResult(MuMotionAxes motionAxis, bool Ok)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("HandleMUEventHomingResult"),
                                     motionAxis, Ok));

            // A failed homing is reported and MustBeHomed is left as it was; only success clears
            // it.
            if (!Ok)
            {
                var ex = new BaseMuException("Homing the P-axis failed", BaseMuApplicationErrors.HomingFailed)
                             {ErrorSeverity = ErrorSeverity.IntolerableFault /* Don't know */};
                Utils.ReportError(ex);
            }
            else
            {
                MustBeHomed = false;
            }

            // The waiter is released on both success and failure, so it must check MustBeHomed or
            // the reported error to know which happened.
            var waitReadyForEvent = waitReadyHoming;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventReadyPositioning(MuMotionAxes motionAxis)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventReadyPositioning"), motionAxis));

            // Released for any axis; the axis value is only logged.
            var waitReadyForEvent = waitReadyMoveAbsPositionRotational;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventNoHardwareAvailableToDriveMotor()
        {
            LogReceive(Utils45.GetNameOfCallingFunction("HandleMUEventNoHardwareAvailableToDriveMotor"));

            // Reported only; no state changes and no waiter is released.
            Utils.ReportError(new MuFirmwareException ("MU: No hardware available to drive motor"));
        }

        private void HandleMUEventPositionCannotBeReached(MuMotionAxes motionAxis)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventPositionCannotBeReached"), motionAxis));

            // The text is stored before genericErrorHandle is set, so the released waiter can read
            // why it was woken.
            lastMsgRelatedToGenericErrorHandle = string.Format("MU: Position of {0}-axis cannot be reached, possibly because of work area limitations", motionAxis);

            Utils.ReportError(new MuFirmwareException(lastMsgRelatedToGenericErrorHandle));

            var ev = genericErrorHandle;
            if (ev != null)
            {
                ev.Set();
            }
        }

        private void HandleMUEventTouchdownsensorADC(ushort ADC_value)
        {
            // Logged only when verbose tracing is on.
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventTouchdownsensorADC"), ADC_value));
            }

            // Keeps the raw ADC count; any conversion to force happens elsewhere.
            _lastSensorOutputADCount = ADC_value;

            var waitReadyForEvent = waitReadyTouchdownSensorADC;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        #region Receipt of Position command

        private void HandleMUEventPositionRotational(MuMotionAxes motionAxis, double value)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format(CultureInfo.InvariantCulture,
                                         "{0}({1}, {2:F2} [°])",
                                         Utils45.GetNameOfCallingFunction("HandleMUEventPositionRotational"),
                                         motionAxis, value));
            }

            // The position, in degrees as the log format shows, is stored only when HasPAxis is
            // true and AxisP exists. The waiter below is released either way, so it may read an
            // older EncoderPosition.
            if (HasPAxis && (AxisP != null))
            {
                AxisP.EncoderPosition = value;
            }

            var waitReadyForEvent = waitReadyGetPosition;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        #endregion  // Receipt of Position command

        #region Receipt of Velocity command

        private void HandleMUEventVelocityRotational(MuMotionAxes motionAxis, double value)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, {2:F3} [°/sec])",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventVelocityRotational"),
                                     motionAxis, value));

            // Only AxisP being non-null is checked here, not HasPAxis; no waiter is released.
            if (AxisP != null)
            {
                AxisP.Speed = value;
            }
        }

        #endregion  // Receipt of Velocity command

        #region Receipt of ToolClamped command

        private void HandleMUEventToolClamped(bool clamped, double clampCurrent)
        {
            // The log multiplies by 1000 to show mA, so clampCurrent arrives in amperes: 0.25 is
            // logged as 250.0 mA.
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}(clamped = {1}, clampCurrent (setpoint) = {2:F1} [mA])",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventToolClamped"),
                                     clamped,
                                     1000.0 * clampCurrent));

            ToolClamped = clamped;
            if (clamped)
            {
                // When unclamped, the stored setpoint is forced to 0 whatever current was
                // reported.
                ShearHeightClampCurrent = clampCurrent;
            }
            else
            {
                ShearHeightClampCurrent = 0;
            }

            var waitReadyForEvent = waitReadyToolClamped;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        #endregion  // Receipt of ToolClamped command

        #region Receipt of ToolProtectiveModeToggled command

        private void HandleMUEventToolProtectOvertravelForceLimitExceeded(
            SensorId sensorId, double limit, double force)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, limit = {2:F4} [N] (= {3:F2} [gf]), force = {4:F4} [N] (= {5:F2} [gf]))",
                                     Utils45.GetNameOfCallingFunction(
                                         "HandleMUEventToolProtectOvertravelForceLimitExceeded"), sensorId,
                                     limit, limit / SiUnitsBase.NewtonPerGramForce,
                                     force, force / SiUnitsBase.NewtonPerGramForce));

            // Sets the latch on the first report. A repeat report only traces, and the event below
            // still fires in both cases.
            if (!SurfaceDetectedLatch)
            {
                SurfaceDetectedLatch = true;
            }
            else
            {
                // Just as extra debug info: we should not be in here!
                Trace.WriteLine
                    ("Touchdown sensor fired, because force limits that were set to protect the tool have been exceeded");
            }

            // toolprotect = true marks this as a tool-protect trigger rather than an ordinary
            // touchdown.
            FireTouchdownSensorEvent(true, true);
        }

        #endregion  // Receipt of ToolProtectiveModeToggled command

        #region Receipt of Touchdown event

        private void HandleMUEventTouchdownForceLimitExceeded(SensorId sensorId, double limit, double force)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, limit = {2:F4} [N] (= {3:F2} [gf]), force = {4:F4} [N] (= {5:F2} [gf]))",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventTouchdownForceLimitExceeded"),
                                     sensorId,
                                     limit, limit / SiUnitsBase.NewtonPerGramForce,
                                     force, force / SiUnitsBase.NewtonPerGramForce));

            // Internal and external force-limit reports share the same latch-and-fire path.
            HandleTouchdownForceLimitExceeded();
        }

        private void HandleMUEventExternalTouchdownForceLimitExceeded()
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}()",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventExternalTouchdownForceLimitExceeded")));

            HandleTouchdownForceLimitExceeded();
        }

        /// <summary>
        /// Sets SurfaceDetectedLatch and raises the touchdown event with toolprotect = false, on =
        /// true.
        /// </summary>
        private void HandleTouchdownForceLimitExceeded()
        {
            if (!SurfaceDetectedLatch)
            {
                SurfaceDetectedLatch = true;
            }
            FireTouchdownSensorEvent(false, true);
        }

        #endregion  // Receipt of Touchdown event

        #region Receipt of TouchDown1NearBy command

        private void HandleMUEventExternalTouchdownForceLimitRevoked()
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}()",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventExternalTouchdownForceLimitRevoked")));

            // Raises the event as off, but SurfaceDetectedLatch is not cleared here.
            FireTouchdownSensorEvent(false, false);
        }

        #endregion  // Receipt of TouchDown1NearBy command

        #region Receipt of ToolProtectiveModeRevoked command

        private void HandleMUEventToolProtectOvertravelRevoked(SensorId sensorId)
        {
            LogReceive(string.Format("{0}({1})",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventToolProtectOvertravelRevoked"),
                                     sensorId));

            // Raises the tool-protect event as off and leaves SurfaceDetectedLatch unchanged.
            FireTouchdownSensorEvent(true, false);
        }

        #endregion  // Receipt of ToolProtectiveModeRevoked command

        #region Receipt of NullOvertravelRejectedBecauseOfToolProtect command

        private void HandleMUEventNullOvertravelRejectedBecauseOfToolProtect(SensorId sensorId)
        {
            LogReceive(string.Format("{0}({1})",
                                     Utils45.GetNameOfCallingFunction(
                                         "HandleMUEventNullOvertravelRejectedBecauseOfToolProtect"), sensorId));

            // The message shows the end-user sensor number from SensorIdToEndUserIndex, not the
            // raw enum value.
            var ex = new TouchdownCircuitRelatedException(
                string.Format("Nulling of touchdown sensor rejected because of tool protection error (Sensor {0})",
                              SensorIdToEndUserIndex(sensorId)));
            Utils.ReportError(ex);
        }

        #endregion  // Receipt of NullOvertravelRejectedBecauseOfToolProtect command

        private void HandleMUEventTestTouchdownFunctionalityResult(bool Ok)
        {
            LogReceive(string.Format("{0}({1})",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventTestTouchdownFunctionalityResult"),
                                     Ok));

            // Only a failed self-test is reported; a pass is just logged, and no waiter is
            // released.
            if (!Ok)
            {
                var ex = new TouchdownCircuitRelatedException("Built-in test of touchdown circuitry failed");
                Utils.ReportError(ex);
            }
        }

        private void HandleMUEventWrongCalibrationParams(commandGroupMU cmdGroup)
        {
            LogReceive(string.Format("{0}(cmdGroup = {1})", Utils45.GetNameOfCallingFunction("HandleMUEventWrongCalibrationParams"), cmdGroup));

            var ex =
                new TouchdownCircuitRelatedException(string.Format("Wrong calibration parameters reported for cmd = {0}",
                                                                   cmdGroup));
            Utils.ReportError(ex);  // assume that we are not initializing but only after a while
        }

        private void HandleMUEventTestPinState(bool enabled)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(enabled = {1})",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventTestPinState"), enabled));

            // TestPin is written before the waiter is released, so GetTestPin reads the new value
            // as soon as its synchronous call returns.
            TestPin = enabled;

            var waitReadyForEvent = waitReadyGetTestPin;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventCurrentTouchdownOvertravelLimit(SensorId sensorId, double touchdownLimitIstWert)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, {2:F4} [N] (= {3:F2} [gf]))",
                                     Utils45.GetNameOfCallingFunction("HandleMUEventCurrentTouchdownOvertravelLimit"),
                                     sensorId,
                                     touchdownLimitIstWert, touchdownLimitIstWert/SiUnitsBase.NewtonPerGramForce));

            // The flag is set when the reported limit is not within the relative tolerance
            // maxDifferenceTouchdownSensorLimit of the requested touchdownLimitSollWert. The
            // reported value is stored after the comparison.
            TouchdownLimitIstWertDiffersTooMuchFromSollWert = ! touchdownLimitSollWert.AlmostEqualsRelative
                (touchdownLimitIstWert, maxDifferenceTouchdownSensorLimit);
            TouchdownLimitIstWert = touchdownLimitIstWert;

            // This releases the same waitReadyToolProtectUpperLimit event as
            // HandleMUEventCurrentToolProtectUpperLimit, so a waiter on it is woken by either
            // reply.
            var waitReadyForEvent = waitReadyToolProtectUpperLimit;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventCurrentToolProtectUpperLimit(SensorId sensorId, double toolProtectUpperLimitIstWert)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture,
                                     "{0}({1}, {2:F4} [N] (= {3:F2} [gf]))",
                                     Utils45.GetNameOfCallingFunction
                                         ("HandleMUEventCurrentToolProtectUpperLimit"),
                                     sensorId, toolProtectUpperLimitIstWert,
                                     toolProtectUpperLimitIstWert/SiUnitsBase.NewtonPerGramForce));

            // Same comparison as for the touchdown limit, but against
            // toolProtectUpperLimitSollWert, using the same tolerance.
            ToolProtectUpperLimitIstWertDiffersTooMuchFromSollWert = ! toolProtectUpperLimitSollWert.AlmostEqualsRelative
                (toolProtectUpperLimitIstWert, maxDifferenceTouchdownSensorLimit);
            ToolProtectUpperLimitIstWert = toolProtectUpperLimitIstWert;

            var waitReadyForEvent = waitReadyToolProtectUpperLimit;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventCurrentSensor(SensorId sensorPosition)
        {
            var msg = Utils45.GetNameOfCallingFunction("HandleMUEventCurrentSensor");
            LogReceive(string.Format("{0}(sensorPosition = {1} (of [SENSOR0 .. SENSOR5]))",
                                     msg, sensorPosition));

            // A reported current sensor means the head sits at that sensor, so the in-between
            // state is cleared before the waiter is released.
            this.sensorPosition = sensorPosition;
            InBetween2Sensors = false;
            var waitReadyForEvent = waitReadyReceivedPositionIndexActiveSensor;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventState(RMUState rmuState)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventState"), rmuState));
            // Stores the state only; no waiter is released.
            RMUState = rmuState;
        }

        private void HandleMUEventSensorState(SensorId sensorId, SensorState state)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("HandleMUEventSensorState"), sensorId, state));

            // Indexes with the raw enum value. An out-of-range id is only traced, and the waiter
            // is still released.
            if ((0 <= sensorId) && (sensorId < (SensorId)(SensorStateClasses.Length)))
            {
                SensorStateClasses[(int)sensorId].SensorState = state;
            }
            else
            {
                Trace.WriteLine(string.Format("Attempt to address sensor with index {0} of [0 .. 5]", sensorId));
            }

            var waitReadyForEvent = waitReadyReceivedSensorState;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        /// <summary>
        /// Returns null for an index outside SensorStateClasses; every caller in this file then
        /// skips the update.
        /// </summary>
        private SensorStateClass SensorStateClassFromId(int id)
        {
            if (id >= 0 && id < SensorStateClasses.Length)
            {
                return SensorStateClasses[id];
            }
            return null;
        }

        /// <summary>
        /// Maps by offset from SENSOR0: the enum two above SENSOR0 gives index 2.
        /// </summary>
        private SensorStateClass SensorStateClassFromSensorId(SensorId sensorId)
        {
            return SensorStateClassFromId((byte) sensorId - (byte) SensorId.SENSOR0);
        }

        private SensorStateClass SensorStateClassFromMuChip(MuChip muChip)
        {
            // The bytes are promoted to int, so a chip enumerated before EepromSensor0 gives a
            // negative index and therefore null, as does one past the last sensor. For such chips
            // only progress reporting and waiters are affected.
            return SensorStateClassFromId((byte) muChip - (byte) MuChip.EepromSensor0);
        }

        private void HandleMUEventSensorEepromState(SensorId sensorId, MuEepromState eepromState)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("HandleMUEventSensorEepromState"), sensorId, eepromState));

            var sensorStateClass = SensorStateClassFromSensorId(sensorId);
            if (sensorStateClass != null)
            {
                sensorStateClass.MuEepromState = eepromState;
            }

            var waitReadyForEvent = waitReadyReceivedEepromState;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }


        private void HandleMUEventMoveBetweenSensorsPosition(bool ok)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventMoveBetweenSensorsPosition"), ok));
            // The flag changes only on success; on failure the previous value stays and the waiter
            // is still released.
            if (ok)
            {
                InBetween2Sensors = true;
            }

            // waitReadyGeneric is shared with HandleMUEventMoveBackToSensorPosition, so either
            // move result wakes the same waiter.
            var waitReadyForEvent = waitReadyGeneric;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventMoveBackToSensorPosition(bool ok)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventMoveBackToSensorPosition"), ok));
            // Mirrors the move-between handler: InBetween2Sensors is cleared only when the move
            // back succeeded.
            if (ok)
            {
                InBetween2Sensors = false;
            }

            var waitReadyForEvent = waitReadyGeneric;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventEepromPushed(MuChip muChip, MuEepromState muEepromState)
        {
            LogReceive(string.Format("{0}({1}, eepromState = {2})", Utils45.GetNameOfCallingFunction("HandleMUEventEepromPushed"), muChip, muEepromState));

            var sensorStateClass = SensorStateClassFromMuChip(muChip);
            if (sensorStateClass != null)
            {
                sensorStateClass.MuEepromState = muEepromState;
            }

            // The "completed" progress line appears only on success; waitReadyPushEepromData is
            // released in every case.
            if (muEepromState == MuEepromState.NoError)
            {
                Utils.ReportProgress(0, string.Format("Flashing {0} completed", GetFriendlyName(muChip)));
            }

            var waitReadyForEvent = waitReadyPushEepromData;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        /// <summary>
        /// Updates the chip's sensor EEPROM state, when one maps to it, and releases
        /// waitReadyRebuildCache whatever state was reported.
        /// </summary>
        private void HandleMUEventRebuildCacheReady(MuChip muChip, MuEepromState muEepromState)
        {
            LogReceive(string.Format("{0}(chip = {1}, muEepromState = {2})", Utils45.GetNameOfCallingFunction("HandleMUEventRebuildCacheReady"), muChip, muEepromState));

            var sensorStateClass = SensorStateClassFromMuChip(muChip);
            if (sensorStateClass != null)
            {
                sensorStateClass.MuEepromState = muEepromState;
            }

            var waitReadyForEvent = waitReadyRebuildCache;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }

        private void HandleMUEventEepromProgress(MuChip muChip, byte progressValue, MuEepromState muEepromState)
        {
            LogReceive(string.Format("{0}({1}, progressValue = {2,2}, eepromState = {3})", Utils45.GetNameOfCallingFunction("HandleMUEventEepromProgress"), muChip, progressValue, muEepromState));

            var sensorStateClass = SensorStateClassFromMuChip(muChip);
            if (sensorStateClass != null)
            {
                sensorStateClass.MuEepromState = muEepromState;
            }

            // Any error state releases the push waiter at once instead of letting it wait for
            // completion, and skips progress reporting.
            if (muEepromState != MuEepromState.NoError)
            {
                var waitReadyForEvent = waitReadyPushEepromData;
                if (waitReadyForEvent != null)
                {
                    waitReadyForEvent.Set();
                }
                return;
            }

            // The progress text depends on which EEPROM operation was started last: a push is
            // described as copying into the RMU cache, anything else as flashing.
            if (lastOperationOnEeprom == commandGroupMU.PushEepromData)
            {
                Utils.ReportProgress(progressValue, string.Format("Copying contents of {0} to RMU cache memory (which is faster) ...", GetFriendlyName(muChip)));
            }
            else
            {
                Utils.ReportProgress(progressValue, string.Format("Flashing {0} ...", GetFriendlyName(muChip)));
            }
        }

        private void HandleMUEventHeadRotationClamped(bool clamped)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventHeadRotationClamped"), clamped));

            // Stored only; no waiter is released.
            HeadClamped = clamped;
        }

        private void HandleMUEventHeadRotationHysteresisCompensation(UInt16 hysteresisCompensation)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventHeadRotationHysteresisCompensation"), hysteresisCompensation));

            // Stored as reported; no range check is applied.
            HysteresisCompensation = hysteresisCompensation;
        }

        private void HandleMUEventHeadRotationInitializationRunCompleted(bool successful)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("HandleMUEventHeadRotationInitializationRunCompleted"), successful));

            // A failed run never clears referenced; only success sets it.
            if (successful)
            {
                referenced = true;
            }
            // else keep referenced property unchanged, sensor may have been referenced earlier but not now

            Utils.ReportProgress(string.Format("Measurement Unit rotation referenced {0}", successful ? "successfully" : "unsuccessfully"));

            // Marked dirty after every run, successful or not.
            ConfigIsDirty = true;

            // The waiter is released after the referenced flag and the dirty flag are updated.
            var waitReadyForEvent = waitReadyCalibrationRun;
            if (waitReadyForEvent != null)
            {
                waitReadyForEvent.Set();
            }
        }
    }
    #endregion  // Event Handlers
}
