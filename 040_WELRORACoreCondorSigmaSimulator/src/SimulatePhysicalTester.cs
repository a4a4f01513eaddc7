/*
 * Simulates a physical tester by handling generic and motion commands. Each handler first logs the
 * call via LogReceive, naming the calling function. It then either updates the simulator state
 * (user data, light, vacuum flags, configuration flags, axis limits and targets) or replies at
 * once through a Send… event method. Motion handlers turn an axis into an index in simulatedAxes
 * by subtracting MotionAxes.X. An absolute move only stores a clamped target and a signed speed on
 * that axis and does not move it here. Longer sequences (wafer pins, homing, calibration runs) run
 * on background tasks with Thread.Sleep pauses, and their exceptions go to Utils.HandleException
 * rather than to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.TesterInterface;
using LightChannel = WELRORA.TesterInterface.LightChannel;
using WELRORA.MeasurementUnitInterface;
using WELRORA.FrontEnd;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.IO.Pipes;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {
        private FilterParameters filterParameters;
        /// <summary>
        /// Static, so the LED index and the ledOn flag below are shared by every instance of the
        /// simulator.
        /// </summary>
        private static int ledIndex;
        private static bool ledOn;
        private MotionControl motionControl;
        /// <summary>
        /// One flag for all input ports, set by HandleCommandGenericEnableEventOnInputChange. The
        /// last call wins, whichever port it named.
        /// </summary>
        private bool clientSubscribedToInputChangeEvents;

        protected static TraceSwitch tsStorage;
        private const int inBufferSize = 1024;
        private const int outBufferSize = 1024;
        private readonly NamedPipeServerStream streamToSigmaApplication;
        private readonly NamedPipeServerStream streamToWaferLoaderSimulator;
        private readonly String eepromImageDir;
        /// <summary>
        /// 10e3 is 10 000 (ten times one thousand), not ten to the tenth.
        /// </summary>
        private const double maxSampleFrequency = 10e3;
        private SimulatedRMU backupSimulatedMeasurementUnit;
        private ICommandParser commandParserMeasurementUnitOrBootloader;
        private DateTime manufacturingTime;
        /// <summary>
        /// Volatile, so a flag set on one thread is read fresh by code running on another thread,
        /// such as the background tasks started in this class.
        /// </summary>
        private volatile bool abortMotionRequested, abortSimulationRequested;
        private UInt16 messageIndex;
        private readonly SimulatedAxisLinear motorX;
        private readonly SimulatedAxisLinear motorY;
        private readonly SimulatedAxisLinear motorZ;
        private readonly IStore eepromStoreConfigurationImage;
        private readonly IStore flashStoreConfigurationImage;
        private readonly IStore eepromStoreDspFirmwareImage;
        private readonly IStore eepromStoreMotorDriverImage;
        private readonly Dictionary<DspChip, IStore> stores;
        private readonly string fileSimulatorState;
        private CalibrationParameters calibrationParameters;
        private bool movesAreBeingPrepared;
        private bool tdEventHasBeenSent;
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Holds one axis per entry, indexed by axis minus MotionAxes.X. The motion handlers depend
        /// on the order X, Y, Z.
        /// </summary>
        private readonly List<SimulatedAxisLinear> simulatedAxes;
        /// <summary>
        /// In SimulateWaferPins a false state on this port, or on liftWaferPinUpInverted, means the
        /// pins are at that position, and true means they are not.
        /// </summary>
        private readonly GPIN_port liftWaferPinDownInverted;
        /// <summary>
        /// status of Sigma Application
        /// </summary>
        private bool _sigmaApplicationOnline;

        /// <summary>
        /// Simulated waferloader handling is on-line
        /// </summary>
        private bool _waferloaderOnline;

        private bool _wafer08InchPresent;

        private bool _wafer12InchPresent;

        //Simulation tool protection for tip force limit in case the target area in tool protection region
        private double _toolProtectionForceLimit;

        private double _temporaryForceLimitADCCounts;
        private int _sensorOverloadValue;
        private double _sampleFrequency;
        private double _requestedSampleFrequency;
        private UInt32 _userdata;
        private double _lightIntensity;
        private bool _vacuum0;
        private bool _vacuum1;
        private int _protocolVersion;
        private int _softwareVersion;
        private Thread simulateMotionThread;
        private bool _disposed = false;

        /// <summary>
        /// Only logs the request. No subscription state is kept, so enabling or disabling here does
        /// not change which events are sent.
        /// </summary>
        private void HandleCommandGenericSubscribeToEvent(eventGroupGeneric evnt, bool enabled)
        {
            LogReceive(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), evnt, enabled));
        }

        /// <summary>
        /// ErrorOccurred replies with a CommandNotImplemented error that carries the event name.
        /// UserData replies with the current UserData value. Any other event is only logged and
        /// gets no reply.
        /// </summary>
        private void HandleCommandGenericSendEventOnce(eventGroupGeneric evnt)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));
            switch (evnt)
            {
                case eventGroupGeneric.ErrorOccurred:
                    SendGenericEventErrorOccurred(errorEnums.CommandNotImplemented, evnt.ToString()); // just to test the error event - normally you couldn't subscribe to this event  
                    break;
                case eventGroupGeneric.UserData:
                    SendGenericEventUserData(UserData);
                    break;
            }
        }

        private void HandleCommandGenericSetUserData(UInt32 userdata)
        {
            // X4 prints hex with at least four digits. A value above 0xFFFF simply prints more,
            // e.g. 0x12345 logs as 12345.
            LogReceive(String.Format("{0}({1:X4})", Utils45.GetNameOfCallingFunction(), userdata));
            UserData = userdata;
        }

        private void HandleCommandGenericSetLight(double lightIntensity)
        {
            // InvariantCulture keeps the decimal point a dot in the log, so 0.5 logs as 0.5 on
            // every locale, never 0,5.
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), lightIntensity));
            LightIntensity = lightIntensity;
        }

        /// <summary>
        /// The channel is logged but otherwise ignored. Every channel writes the same
        /// LightIntensity, so the last call wins.
        /// </summary>
        private void HandleCommandGenericSetLightChannel(LightChannel channel, double lightIntensity)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F2})", Utils45.GetNameOfCallingFunction(), channel, lightIntensity));
            LightIntensity = lightIntensity;
        }

        /// <summary>
        /// Only Vacuum0 and Vacuum1 change state; any other switch is just logged.
        /// </summary>
        private void HandleCommandGenericSwitch(OnOffSwitch @switch, bool enable)
        {
            LogReceive(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), @switch, enable));

            switch (@switch)
            {
                case OnOffSwitch.Vacuum0:
                    Vacuum0 = enable;
                    break;
                case OnOffSwitch.Vacuum1:
                    Vacuum1 = enable;
                    break;
            }
        }

        /// <summary>
        /// Replies with a fixed temperature for each of the four known sensors. Any other sensor id
        /// throws SimulatorException out of the handler, and no event is sent.
        /// </summary>
        private void HandleCommandGenericGetTemperature(TemperatureSensorId temperatureSensorId)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), temperatureSensorId));

            switch (temperatureSensorId)
            {
                case TemperatureSensorId.X_Axis:
                    SendGenericEventTemperature(temperatureSensorId, 25.3);
                    break;
                case TemperatureSensorId.Y_Axis:
                    SendGenericEventTemperature(temperatureSensorId, 26.2);
                    break;
                case TemperatureSensorId.Z_Axis:
                    SendGenericEventTemperature(temperatureSensorId, 27.312);
                    break;
                case TemperatureSensorId.DSP_Board:
                    SendGenericEventTemperature(temperatureSensorId, 28.1234);
                    break;
                default:
                    throw new SimulatorException(String.Format("{0} is not handled", temperatureSensorId));
            }
        }

        /// <summary>
        /// On enable, the current state of the port is sent at once with timestamp 0, so the client
        /// starts from a known value. On disable nothing is sent.
        /// </summary>
        private void HandleCommandGenericEnableEventOnInputChange(GPIN_port gpIn_port, bool enable)
        {
            LogReceive(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), gpIn_port, enable));

            clientSubscribedToInputChangeEvents = enable;
            if (enable)
            {
                uint timestamp = 0;
                // The port enum is cast straight to an index into InPortStates, so each port value
                // must be a valid index there.
                SendGenericEventExternalInputChanged(timestamp, gpIn_port, InPortStates[(int)gpIn_port]);
            }
        }

        private void HandleCommandGenericGetExternalInput(GPIN_port gpIn_port)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), gpIn_port));
            // Replies with the state the input holds right now; no subscription is needed.
            SendGenericEventExternalInput(gpIn_port, InPortStates[(int)gpIn_port]);
        }

        /// <summary>
        /// Placing a wafer sets only the sensors whose size flag is true: both flags set turns both
        /// inputs on, and neither set changes nothing. Removing a wafer clears both sensors
        /// whatever the flags.
        /// </summary>
        private void SimulateWaferOnTable(bool onTable)
        {
            if (onTable)
            {
                if (Wafer08InchPresent)
                    SimulateInputChange((int)waferOnWorkholder08Inch, true);
                if (Wafer12InchPresent)
                    SimulateInputChange((int)waferOnWorkholder12Inch, true);

            }
            else
            {
                SimulateInputChange((int)waferOnWorkholder08Inch, false);
                SimulateInputChange((int)waferOnWorkholder12Inch, false);
            }
        }

        /// <summary>
        /// The input is driven with the negation of safe, so safe = true writes false to the port.
        /// </summary>
        private void IndicateWaferHandleSafe(bool safe)
        {
            GPIN_port port = waferHandleSafeForLoaderInverted;
            SimulateInputChange((int)port, !safe);
        }

        /// <summary>
        /// Always uses the 12-inch sensor, whatever the wafer size flags say.
        /// </summary>
        private void IndicateWaferOnWorkholder(bool wafer)
        {
            GPIN_port port = waferOnWorkholder12Inch;
            SimulateInputChange((int)port, wafer);
        }

        /// <summary>
        /// Simulates the lift pins moving through the two pin inputs, where false means the pins
        /// have arrived. To eject: if the up input is already false, nothing moves. Otherwise the
        /// down input goes true (pins leave the bottom), then after one second the up input goes
        /// false (pins are up). Lowering mirrors this. Called from a background task in
        /// HandleCommandGenericSetExternalOutput.
        /// </summary>
        private void SimulateWaferPins(bool eject)
        {
            Trace.WriteLine(String.Format("{0}(eject: {1})", Utils45.GetNameOfCallingFunction(), eject));

            if (eject)
            {
                if (!InPortStates[(int)liftWaferPinUpInverted])
                {
                    Trace.WriteLine("Pins are already up");
                }
                else
                {
                    SimulateInputChange((int)liftWaferPinDownInverted, true);
                    // Blocks the current thread for one second to stand for the travel time. The
                    // caller runs this method on a task, so the command handler itself does not
                    // wait.
                    Thread.Sleep(TimeSpan.FromSeconds(1));

                    SimulateInputChange((int)liftWaferPinUpInverted, false);
                }
                // Runs even when the pins were already up, so the wafer sensors are cleared in
                // both cases.
                SimulateWaferOnTable(false);
            }
            else
            {
                if (!InPortStates[(int)liftWaferPinDownInverted])
                {
                    Trace.WriteLine("Pins are already down");
                }
                else
                {
                    SimulateInputChange((int)liftWaferPinUpInverted, true);
                    Thread.Sleep(TimeSpan.FromSeconds(1));

                    SimulateInputChange((int)liftWaferPinDownInverted, false);
                }
                // Runs even when the pins were already down, so the wafer sensors are set from the
                // size flags in both cases.
                SimulateWaferOnTable(true);

            }
        }

        /// <summary>
        /// Ports 0 and 1 drive the vacuum flags, and any nonzero fraction counts as on (e.g. 0.01
        /// turns the vacuum on). Ports 2 and 3 and any others do nothing here. After that, if
        /// wafer-loader hardware is simulated and the port is liftWaferPins, the pin sequence
        /// starts in the background.
        /// </summary>
        private void HandleCommandGenericSetExternalOutput(GPOUT_port gpOut_port, double fraction)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), gpOut_port, fraction));

            switch (gpOut_port)
            {
                case GPOUT_port.port_0:
                    Vacuum0 = (fraction != 0);
                    break;
                case GPOUT_port.port_1:
                    Vacuum1 = (fraction != 0);
                    break;
                case GPOUT_port.port_2:
                    break;
                case GPOUT_port.port_3:
                    break;
                default:
                    break;
            }

            // This check runs after the switch, so a port that is both a vacuum port and
            // liftWaferPins gets both effects.
            if (simulateWaferLoaderRelatedHardware && (gpOut_port == liftWaferPins))
            {
                Task.Factory.StartNew(() =>
                {
                    // The direction comes from the fraction the lambda captured: 0.6 ejects (pins
                    // up), while exactly 0.5 or 0 lowers them.
                    bool eject = fraction > 0.5;
                    Utils45.LogStartBackgroundTask(String.Format("Simulate wafer pins going {0}", eject ? "up" : "down"), Utils45.GetNameOfCallingFunction());
                    try
                    {
                        SimulateWaferPins(eject);
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps a failed pin sequence from ending as an exception on
                        // the task that nobody observes.
                        Utils.HandleException(ex, false);
                    }
                });
            }
        }

        /// <summary>
        /// Always reports 1, whatever value was last set on the port.
        /// </summary>
        private void HandleCommandGenericGetExternalOutput(GPOUT_port gpOut_port)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), gpOut_port));
            SendGenericEventExternalOutput(gpOut_port, 1);
        }

        private void HandleCommandGenericEnableUsb(bool enable)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));
        }

        private void HandleCommandGenericGetTimeSinceStart()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            // Measured from process start, not from when this simulator was created. Both sides
            // are local times, e.g. 90 s after launch sends 90.0.
            TimeSpan timeSinceStart = DateTime.Now - Process.GetCurrentProcess().StartTime;
            SendGenericEventTimeSinceStart(timeSinceStart.TotalSeconds);
        }

        private void HandleCommandGenericInsertIntoLog(string msg)
        {
            LogReceive(String.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), msg));
        }

        private void HandleCommandGenericGetSigmaConfigurationFlags()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            SendGenericEventSigmaConfigurationFlags(sigmaConfigurationFlags);
        }

        private void HandleCommandGenericSetSigmaConfigurationFlags(SigmaConfigurationFlags flags)
        {
            LogReceive(String.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), flags));
            // The flags are ORed in, so this command can set flags but never clear them. With A
            // already set, sending B gives A|B, and sending no flags changes nothing.
            sigmaConfigurationFlags |= flags;
        }

        private void HandleCommandGenericEnableSafetySwitch(byte switchnr, bool enable)
        {
            LogReceive(String.Format("{0}(switchnr: {1}, enable: {2})", Utils45.GetNameOfCallingFunction(), switchnr, enable));
        }


        private void HandleCommandGenericEnableSensorOverHeatedProtection(bool enable)
        {
            LogReceive(String.Format("{0}(enable: {1})", Utils45.GetNameOfCallingFunction(), enable));
        }

        /// <summary>
        /// Only logs. Motion events are sent whether or not anything subscribed.
        /// </summary>
        private void HandleCommandMotionSubscribeToEvent(MotionAxes motionAxis, eventGroupMotion evnt, bool enabled)
        {
            LogReceive(String.Format("{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction(), motionAxis, evnt, enabled));
        }

        /// <summary>
        /// For PositionLinear and MotionStatus, All sends one event per axis in order X, Y, Z, and
        /// a single axis sends just its own. Any other event group answers with a
        /// CommandNotImplemented error.
        /// </summary>
        private void HandleCommandMotionSendEventOnce(MotionAxes motionAxis, eventGroupMotion evnt)
        {
            LogReceive(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, evnt));
            switch (evnt)
            {
                case eventGroupMotion.PositionLinear:
                    if (motionAxis == MotionAxes.All)
                    {
                        // Assumes the axis enum values from X to Z are consecutive and that
                        // simulatedAxes holds one entry per axis in that same order. The axis
                        // minus X is the list index.
                        for (MotionAxes axis = MotionAxes.X; axis <= MotionAxes.Z; axis += 1)
                        {
                            SimulatedAxisLinear simulatedAxis = simulatedAxes[(int)(axis - MotionAxes.X)];
                            SendMotionEventPositionLinear(axis, simulatedAxis.Position);
                        }
                    }
                    else
                    {
                        SimulatedAxisLinear simulatedAxis = simulatedAxes[(int)(motionAxis - MotionAxes.X)];
                        SendMotionEventPositionLinear(motionAxis, simulatedAxis.Position);
                    }
                    break;
                case eventGroupMotion.MotionStatus:
                    if (motionAxis == MotionAxes.All)
                    {
                        for (MotionAxes axis = MotionAxes.X; axis <= MotionAxes.Z; axis += 1)
                        {
                            SimulatedAxisLinear simulatedAxis = simulatedAxes[(int)(axis - MotionAxes.X)];
                            SendMotionEventState(axis, simulatedAxis.MotionState);
                        }
                    }
                    else
                    {
                        SimulatedAxisLinear simulatedAxis = simulatedAxes[(int)(motionAxis - MotionAxes.X)];
                        SendMotionEventState(motionAxis, simulatedAxis.MotionState);
                    }
                    break;
                default:
                    SendGenericEventErrorOccurred(errorEnums.CommandNotImplemented, evnt.ToString()); // just to test the error event - normally you couldn't subscribe to this event  
                    break;
            }
        }

        /// <summary>
        /// Aborts every axis with the Emergency reason first. Then it sends a single MotionAborted
        /// error event naming All.
        /// </summary>
        private void HandleCommandMotionAbort()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            // Simulate immediate stop of all axes
            for (MotionAxes axis = MotionAxes.X; axis <= MotionAxes.Z; axis += 1)
            {
                simulatedAxes[axis - MotionAxes.X].Abort(AbortReason.Emergency);
            }
            SendGenericEventErrorOccurred(errorEnums.MotionAborted, String.Format("Abort request received for '{0}'", MotionAxes.All));
        }

        private void HandleCommandMotionStop(MotionAxes motionAxis)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            // Passes the requested axis to StopMotion, which does the stopping.
            StopMotion(motionAxis);
        }

        private void HandleCommandMotionClearPosition(MotionAxes motionAxis)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            // The step counter and the position are both zeroed so they stay consistent. Target
            // position and target speed are left untouched.
            simulatedAxes[motionAxis - MotionAxes.X].PositionSteps = 0;
            simulatedAxes[motionAxis - MotionAxes.X].Position = 0;
            Trace.WriteLine(String.Format("ClearPosition('{0}')", motionAxis));
        }

        /// <summary>
        /// Position is in metres and speed in metres per second; the log shows µm and mm/s. The
        /// position is clamped into [WorkAreaMin, WorkAreaMax] and the speed magnitude to MaxSpeed.
        /// Then the target and a signed speed are stored on the axis. If the axis is already at the
        /// clamped position, ReadyPositioning is sent at once and no target is set.
        /// </summary>
        public void HandleCommandMotionMoveAbsPositionLinear(MotionAxes motionAxis, double position /* in [m] */, double speed /* in [m/s] */)
        {

            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, position = {2:F3} [µm], speed = {3} [mm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * position, 1e3 * speed));

            SimulatedAxisLinear simulatedAxis = simulatedAxes[motionAxis - MotionAxes.X];

            double linearSpeed;

            if (position > simulatedAxis.WorkAreaMax)
            {
                position = simulatedAxis.WorkAreaMax;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Clipping position to WorkAreaMax = {0} [µm]", 1e6 * simulatedAxis.WorkAreaMax));
            }
            else if (position < simulatedAxis.WorkAreaMin)
            {
                position = simulatedAxis.WorkAreaMin;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Clipping position to WorkAreaMin = {0} [µm]", 1e6 * simulatedAxis.WorkAreaMin));
            }

            if (Math.Abs(speed) > simulatedAxis.MaxSpeed)
            {
                // Keeps the sign of the request: with MaxSpeed = 0.02, a speed of -0.05 becomes
                // -0.02.
                speed = Math.Sign(speed) * simulatedAxis.MaxSpeed;
                // Logs the value after clipping, so a negative request shows a negative speed
                // here.
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Clipping speed to MaxSpeed = {0} [mm/s]", 1e3 * speed));
            }

            linearSpeed = speed;
            // An exact double comparison, so a position that differs only in the last bit still
            // counts as a move.
            if (simulatedAxis.Position == position)
            {
                SendMotionEventReadyPositioning(motionAxis);
                return;
            }

            simulatedAxis.TargetPosition = position;
            // Only the magnitude of the speed is used; the sign comes from the direction of
            // travel. E.g. at 0.015 m with target 0.010 m and speed 0.005 gives TargetSpeed
            // -0.005. A speed of 0 stores the target with TargetSpeed 0.
            simulatedAxis.TargetSpeed = Math.Sign(position - simulatedAxis.Position) * Math.Abs(linearSpeed);
        }

        /// <summary>
        /// A zero distance or zero speed returns without a reply event. A negative speed flips the
        /// direction of relPosition: at 0.010 m, relPosition 0.002 with speed -0.001 gives target
        /// 0.008 m. The absolute handler then takes only the magnitude of the speed.
        /// </summary>
        private void HandleCommandMotionMoveRelPositionLinear(MotionAxes motionAxis, double relPosition /* in [m] */, double speed /* in [m/s] */)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, position = {2} [µm], speed = {3} [mm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * relPosition, 1e3 * speed));

            if (relPosition == 0)
                return;
            if (speed == 0)
                return;

            SimulatedAxisLinear simulatedAxis = simulatedAxes[motionAxis - MotionAxes.X];
            double position;
            if (speed > 0)
                position = simulatedAxis.Position + relPosition;
            else
                position = simulatedAxis.Position - relPosition;
            HandleCommandMotionMoveAbsPositionLinear(motionAxis, position, speed);
        }

        private void HandleCommandMotionStartHoming(MotionAxes motionAxis)
        {
            // The handler name is read before Task.Run and handed to the task for its log entry.
            string method = Utils45.GetNameOfCallingFunction();
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1})", method, motionAxis));

            // The axis position is not changed. After half a second the task reports
            // HomingResult.Ready.
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, String.Format("Homing {0}", motionAxis), method);
                try
                {
                    Thread.Sleep(TimeSpan.FromSeconds(0.5)); // Simulate homing duration
                    SendMotionEventHomingResult(motionAxis, HomingResult.Ready);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Only maxSpeed and the work area are stored. motorType and meterPerSpindleRevolution are
        /// only logged. Axes whose index lies past the end of simulatedAxes are only traced.
        /// </summary>
        private void HandleCommandMotionSetPropertiesLinear(MotionAxes motionAxis, double maxSpeed, double workAreaMin, double workAreaMax, MotorType motorType, double meterPerSpindleRevolution)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, maxSpeed={2} [mm/s], workAreaMin={3} [µm], workAreaMax={4} [µm], motorType={5}, meterPerSpindleRevolution={6} [mm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e3 * maxSpeed, 1e6 * workAreaMin, 1e6 * workAreaMax, motorType, 1e3 * meterPerSpindleRevolution));

            int index = motionAxis - MotionAxes.X;
            if (index < simulatedAxes.Count)
            {
                SimulatedAxisLinear simulatedAxis = simulatedAxes[index];
                simulatedAxis.MaxSpeed = maxSpeed;
                simulatedAxis.WorkAreaMin = workAreaMin;
                simulatedAxis.WorkAreaMax = workAreaMax;
            }
            else
            {
                Trace.WriteLine(String.Format("{0} not yet supported", motionAxis));
            }
        }

        /// <summary>
        /// Only logs. Acceleration and deceleration are not modelled, so moves ignore these values.
        /// </summary>
        private void HandleCommandMotionSetMaxAccelerationMaxDeceleration(MotionAxes motionAxis, double maxAcceleration, double maxDeceleration)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, maxAcceleration={2} [mm/s²], maxDeceleration={3} [mm/s²])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e3 * maxAcceleration, 1e3 * maxDeceleration));
        }

        /// <summary>
        /// The new limits take effect on the next move command, which clamps against them. A target
        /// already stored is not clamped again.
        /// </summary>
        private void HandleCommandMotionSetPropertiesLinearWorkArea(MotionAxes motionAxis, double workAreaMin, double workAreaMax)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, workAreaMin={2} [µm], workAreaMax={3} [µm])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * workAreaMin, 1e6 * workAreaMax));

            int index = motionAxis - MotionAxes.X;
            if (index < simulatedAxes.Count)
            {
                SimulatedAxisLinear simulatedAxis = simulatedAxes[index];
                simulatedAxis.WorkAreaMin = workAreaMin;
                simulatedAxis.WorkAreaMax = workAreaMax;
            }
            else
            {
                Trace.WriteLine(String.Format("{0} not yet supported", motionAxis));
            }
        }

        /// <summary>
        /// Runs on a background task, so the handler returns at once. The task sends 11 segment
        /// positions 1 mm apart, 0.3 s apart, offset by a random start. After another 0.5 s it
        /// reports the work area and then completion, about 3.8 s in all. E.g. startPos = 0.0004 m
        /// puts segment 0 at 0.0014 m and segment 10 at 0.0114 m.
        /// </summary>
        private void HandleCommandMotionStartCalibrationRun(MotionAxes motionAxis)
        {
            string method = Utils45.GetNameOfCallingFunction();
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1})", method, motionAxis));

            // Seeded from the clock, so each run gives a different offset, up to 1 mm.
            Random rndGen = new Random((int)DateTime.Now.Ticks);
            double startPos = rndGen.NextDouble() * 1e-3; // random offset simulating random laser position

            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Simulate calibration run", method);
                try
                {
                    // First simulate the segment positions
                    foreach (var defn in new[]
                            {
                                new { Index = 0u, Width = 8.0e-6, Position = startPos + 1e-3, BlackToWhiteTransition = false, AngleFlag = false },
                                new { Index = 1u, Width = 8.1e-6, Position = startPos + 2e-3, BlackToWhiteTransition = true, AngleFlag = false },
                                new { Index = 2u, Width = 7.9e-6, Position = startPos + 3e-3, BlackToWhiteTransition = false, AngleFlag = true },
                                new { Index = 3u, Width = 8.2e-6, Position = startPos + 4e-3, BlackToWhiteTransition = true, AngleFlag = true },
                                new { Index = 4u, Width = 8.1e-6, Position = startPos + 5e-3, BlackToWhiteTransition = false, AngleFlag = true },
                                new { Index = 5u, Width = 8.3e-6, Position = startPos + 6e-3, BlackToWhiteTransition = true, AngleFlag = true },
                                new { Index = 6u, Width = 8.1e-6, Position = startPos + 7e-3, BlackToWhiteTransition = false, AngleFlag = true },
                                new { Index = 7u, Width = 7.9e-6, Position = startPos + 8e-3, BlackToWhiteTransition = true, AngleFlag = true },
                                new { Index = 8u, Width = 8.3e-6, Position = startPos + 9e-3, BlackToWhiteTransition = false, AngleFlag = true },
                                new { Index = 9u, Width = 8.2e-6, Position = startPos + 10e-3, BlackToWhiteTransition = true, AngleFlag = true },
                                new { Index = 10u, Width = 8.0e-6, Position = startPos + 11e-3, BlackToWhiteTransition = false, AngleFlag = true }
                            })
                    {
                        // Index is typed uint in the anonymous records to match the UInt32
                        // parameter. BlackToWhiteTransition alternates starting with false.
                        // AngleFlag is false for the first two segments and true after that.
                        SendMotionEventSegmentPosition(motionAxis, defn.Index, defn.Width, defn.Position, defn.BlackToWhiteTransition, defn.AngleFlag);
                        Thread.Sleep(TimeSpan.FromSeconds(0.3));
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(0.5)); // Simulate calibration duration

                    // Don't forget to simulate workAreaMax property change, otherwise calibration result would be detected as erroneous
                    double workAreaMaxAfterCalibration = (motionAxis == MotionAxes.X) ? (0.374 - 0.004) : (0.174 - 0.006);
                    // Only reported to the client; the simulator's own WorkAreaMax for the axis is
                    // not changed here.
                    SendMotionEventPropertiesLinearWorkArea(motionAxis, 0, workAreaMaxAfterCalibration);

                    // Finally simulate successfully terminated calibration run
                    SendMotionEventCalibrationRunCompleted(motionAxis);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        private void HandleCommandMotionSetSegmentPosition(MotionAxes motionAxis, UInt32 index, double width, double position, bool blackToWhiteTransition, bool angleFlag)
        {
            // {2,2} right-aligns the index in two columns, and {5,-5}/{6,-5} left-align the
            // booleans in five, so True and False line up.
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, index = {2,2}, width = {3,4:F1} [µm], position = {4,8:F1} [µm], blackToWhiteTransition = {5,-5}, angleFlag = {6,-5})", Utils45.GetNameOfCallingFunction(), motionAxis, index, 1e6 * width, 1e6 * position, blackToWhiteTransition, angleFlag));
        }

        /// <summary>
        /// Only logs; the reference position is not stored on the axis.
        /// </summary>
        private void HandleCommandMotionSetMachineReferencePosition(MotionAxes motionAxis, double position)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1}, position = {2} [µm])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * position));
        }

        private void HandleCommandMotionGetDriverFirmwareVersion(MotionAxes motionAxis)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            // The version comes from IPosDriverHelper for the given axis and is sent back
            // unchanged.
            string version = IPosDriverHelper.GetDriverFirmwareVersion(motionAxis);
            SendMotionEventDriverFirmwareVersion(motionAxis, version);
        }


        private void HandleCommandMotionGetDriverApplicationID(MotionAxes motionAxis)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            // The application ID sent back is the value from GetConfigurationFileVersion for the
            // axis.
            string appID = IPosDriverHelper.GetConfigurationFileVersion(motionAxis);
            SendMotionEventDriverApplicationID(motionAxis, appID);
        }

        /// <summary>
        /// Only logs; the axes keep their state.
        /// </summary>
        private void HandleCommandMotionResetMotorDrivers()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
        }

        private void HandleCommandMotionSetPositionDataType(PositionDataType positionDataType)
        {
            LogReceive(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), positionDataType));
        }

        /// <summary>
        /// Only logs, as does the per-axis variant below; no control loop uses these gains.
        /// </summary>
        private void HandleCommandMotionSetPidParams(double kp, double ki, double kd, double threshold)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}(kp={1}, ki={2}, kd={3}, threshold={4})", Utils45.GetNameOfCallingFunction(), kp, ki, kd, threshold));
        }

        private void HandleCommandMotionSetPidParamsPerAxis(MotionAxes motionAxis, double kp, double ki, double kd, double threshold)
        {
            LogReceive(String.Format(CultureInfo.InvariantCulture, "{0}(axis={1}, kp={2}, ki={3}, kd={4}, threshold={5})", Utils45.GetNameOfCallingFunction(), motionAxis, kp, ki, kd, threshold));
        }
    }
}
