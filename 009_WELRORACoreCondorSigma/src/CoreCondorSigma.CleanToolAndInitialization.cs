/*
 * Gathers the machine's light controllers, backs the tool away from a heat source, maps between
 * axis enums, runs long actions behind a modal wait dialog, cleans the tool at a clean position
 * and wires up IO after injection. Tool cleaning runs a P-axis rotation task and a Z up/down task
 * in parallel each cycle, and both write into one progress array under
 * _syncObjectCleanToolProcedureParameters. Abort cancels every CancellationTokenSource held in
 * registeredCancellationTokenSources, so long actions that register a source stop with the
 * machine. InitializeAfterInjection must run before the digital IO function lists are used,
 * because it builds the connections and then fills AllDigitalInputFunctions and
 * AllDigitalOutputFunctions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.ImageStoreImpl;
using WELRORA.Methods;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;

#pragma warning disable 1591
namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : Motherboard,
        ITester,
        IFiducialSink,
        IEquatable<CoreCondorSigma>
    {
        #region IOConnectionRules

        /// <summary>
        /// Builds the list in a fixed order: this instance first, then the measurement unit, then
        /// the tweezer of the active sensor assembly's tool. Each part that is missing or does not
        /// implement ILightController is skipped without an error, so the list always holds at
        /// least this instance.
        /// </summary>
        private List<ILightController> GetAllLightControllers()
        {
            var result = new List<ILightController> {this};
            if (MeasurementUnit != null && MeasurementUnit is ILightController)
            {
                result.Add(MeasurementUnit as ILightController);
            }

            // Read once into a local so that the null test and the Tool access see the same
            // assembly.
            var sensorAssembly = CurrentlyActiveSensorAssembly;
            if (sensorAssembly != null)
            {
                var hasTweezer = sensorAssembly.Tool as IHasTweezer;
                if (hasTweezer != null)
                {
                    var tweezer = GetTweezer(hasTweezer);
                    if (tweezer is ILightController)
                    {
                        result.Add(tweezer as ILightController);
                    }
                }
            }

            return result;
        }
        #endregion IOConnectionRules

        #region Go to Park and robot loader

        internal void GotoRobotUnloadPosition()
        {
            // One named special position serves both robot loading and unloading.
            GotoNamedSpecialPosition(SpecialPositionRobotLoadUnload);
        }

        /// <summary>
        /// Tried to move the tweezer/sensor away if needed (MoveUpAutomaticallyWhenTweezerOrSensorTooHot must be set to true)
        /// </summary>
        protected override void MoveAwayFromHeatSource(bool mayMoveDown)
        {
            try
            {
                // A failure in the base move is reported and not rethrown, so the overheat
                // protection steps below still run.
                base.MoveAwayFromHeatSource(mayMoveDown);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            // When moving down is allowed, the controller's overheat protection is switched off
            // and nothing else is done.
            if (mayMoveDown)
            {
                SendCommandGenericEnableSensorOverHeatedProtection(false);
                return;
            }

            if (BlockMovingDownWhenTweezerOrSensorTooHot)
            {
                SendCommandGenericEnableSensorOverHeatedProtection(true);
            }

            if (MoveUpAutomaticallyWhenTweezerOrSensorTooHot)
            {
                // An unhomed system cannot be moved automatically, so the user is asked to move
                // the tool by hand.
                if (MustBeHomed)
                {
                    throw new CoreCondorSigmaException("Please move sensor/tweezer away from heatsource, we could not do this automatically (system must be homed first)", ApplicationErrors.MoveTweezerAwayFromHeatSource)
                    {
                        ShowInMessageBox = true
                    };
                }
                // busyParking limits parking to one background run at a time. It is set here and
                // cleared in the task's finally block, so a failed run does not block later runs.
                if (!busyParking)
                {
                    busyParking = true;
                    // Fire and forget: this method returns at once, and exceptions inside the task
                    // are passed to HandleException instead of reaching the caller.
                    Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Parking", "MoveAwayFromHeatSource");
                        try
                        {
                            int nrRetries = 0;
                            // Retries while ParkingMakesSense still holds. nrRetries reaches 6 on
                            // the sixth pass and throws, so at most five park attempts run. The
                            // exception is caught below and reported.
                            while (ParkingMakesSense())
                            {
                                nrRetries++;
                                if (nrRetries > 5)
                                {
                                    throw new CoreCondorSigmaException("The sensor/tweezer is getting overheated, please move it away from any heatsource ", ApplicationErrors.MoveTweezerAwayFromHeatSource)
                                    {
                                        ShowInMessageBox = true
                                    };
                                }
                                WrapAroundJoyStick(() =>
                                {
                                    try
                                    {
                                        SelectedTweezer?.OpenTweezer();
                                        // Abort here is this class's override, so it also aborts
                                        // the leadframe loader and cancels every registered token
                                        // source before the park move.
                                        Abort(false); //move away from heatsource
                                    }
                                    catch (Exception e)
                                    {
                                        Utils.HandleException(e);
                                    }

                                    // Cleared after Abort so that the park move below does not
                                    // start in an aborted state.
                                    AbortInProgress = false; //prevent override of abortInProgress

                                    try
                                    {
                                        // A failed park move is only reported; the loop then
                                        // checks ParkingMakesSense again and retries.
                                        GotoPositionMaxSpeed(AbsPositionPark);
                                    }
                                    catch (Exception e)
                                    {
                                        Utils.HandleException(e);
                                    }
                                }, true, true, false);
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                        finally
                        {
                            busyParking = false;
                        }
                    });
                }
            }
        }
        #endregion

        #region Macros and longduring functions with slow speed
        /// <summary>
        /// Returns the first algorithm whose Name equals the requested name using ordinal,
        /// case-sensitive string equality. If none matches, it falls back to the first entry. For
        /// names ["A","B"], a request for "b" returns "A". A null list throws ArgumentNullException
        /// and an empty list throws ArgumentException, so a result is always returned otherwise.
        /// </summary>
        private static IFindzPosOptimalFocus SelectFocusAlgorithmByName(in IList<IFindzPosOptimalFocus> focusAlgorithms,
            string nameSelectedFocusAlgorithm)
        {
            Utils45.LogFunctionCall($"nameSelectedFocusAlgorithm: '{nameSelectedFocusAlgorithm}'",
                "SelectFocusAlgorithmByName");
            if (focusAlgorithms == null)
            {
                throw new ArgumentNullException(nameof(focusAlgorithms));
            }

            if (focusAlgorithms.Count < 1)
            {
                throw new ArgumentException(@"Must have at least one focus algorithm", nameof(focusAlgorithms));
            }

            foreach (var focusAlgorithm in focusAlgorithms)
            {
                if (focusAlgorithm.Name == nameSelectedFocusAlgorithm)
                {
                    return focusAlgorithm; //found!
                }
            }

            return focusAlgorithms[0];
        }
        #endregion

        #region Bridge & stage control
        /// <summary>
        /// The machine counts as busy when any one of the three flags is set. With log set, the
        /// flags are read again for tracing, so the logged values can differ from the result if
        /// they change in the meantime.
        /// </summary>
        private bool SigmaBusy(bool log = false)
        {
            var result = MachineBusy || MachineMoving || RunningAutomation;

            if (log)
            {
                Trace.WriteLine($"  {nameof(MachineBusy)}            = {MachineBusy}");
                Trace.WriteLine($"  {nameof(MachineMoving)}          = {MachineMoving}");
                Trace.WriteLine($"  {nameof(RunningAutomation)}      = {RunningAutomation}");
            }
            return result;
        }
        /// <summary>
        /// Unknown values, including LINEAR_AXIS_NONE, fall back to X.
        /// </summary>
        private static MotionAxes LinearAxis2MotionAxes(LinearAxis axis)
        {
            switch (axis)
            {
                case LinearAxis.LINEAR_AXIS_X: return MotionAxes.X;
                case LinearAxis.LINEAR_AXIS_Y: return MotionAxes.Y;
                case LinearAxis.LINEAR_AXIS_Z: return MotionAxes.Z;
                default: return MotionAxes.X;
            }
        }
        #endregion

        /// <summary>
        /// P has no linear counterpart, so it maps to LINEAR_AXIS_NONE. Any other unknown value
        /// falls back to LINEAR_AXIS_X.
        /// </summary>
        internal static LinearAxis MotionAxis2LinearAxes(MotionAxes axis)
        {
            switch (axis)
            {
                case MotionAxes.X: return LinearAxis.LINEAR_AXIS_X;
                case MotionAxes.Y: return LinearAxis.LINEAR_AXIS_Y;
                case MotionAxes.Z: return LinearAxis.LINEAR_AXIS_Z;
                case MotionAxes.P: return LinearAxis.LINEAR_AXIS_NONE;
                default:
                    return LinearAxis.LINEAR_AXIS_X;
            }
        }

        #region Commands

        /// <summary>
        /// Ignores the request while MachineBusy is set. Otherwise the work is handed to
        /// QueueInvoke, which shows a modal wait dialog and passes the dialog's cancellation token
        /// to PerformAction.
        /// </summary>
        private void GenericLongduringActionWithDialog(Window owner, Action action, string descriptionOfAction,
            Action actionWhenFinished = null)
        {
            if (MachineBusy)
            {
                Utils45.LogFunctionCall(this, "GenericLongduringActionWithDialog");
                Utils.ReportProgress("Machine busy, ignoring ...");
                return;
            }
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    if (owner == null)
                    {
                        // With no owner given, the main window of the application owns the dialog.
                        owner = Application.Current.MainWindow;
                    }
                    // The token source lives only for the doAction call and is disposed once it
                    // returns.
                    using (var cancellationTokenSource = new CancellationTokenSource())
                    {
                        new WindowModalPleaseWait(owner, descriptionOfAction, cancellationTokenSource)
                            .doAction(() =>
                            {
                                PerformAction(action, cancellationTokenSource.Token);
                                // The follow-up action runs only if PerformAction completes
                                // without throwing.
                                actionWhenFinished?.Invoke();
                            });
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }
        #endregion

        internal void InitializeSigmaWithDefaultsForSimulation()
        {
            // The configuration is stored before the measurement unit check, so the random serial
            // number is kept even when no measurement unit exists.
            SerialNumber = BaseTester.GetRandowSerialNumber();
            StoreConfiguration();
            if (MeasurementUnit == null)
            {
                return;
            }
            var subDirForSensors = Path.Combine(MachineParameters.ResourceDir, "Sensors");
            // Sensor defaults are read from the Sensors folder under the resource directory.
            MeasurementUnit.InitializeRMUWithDefaultsForSimulation(subDirForSensors);
            Utils.ReportProgress("Sigma has been initialized with defaults for simulation");
        }

        /// <summary>
        /// Only indexes 0 to 3 exist; for example, index 4 throws ArgumentException.
        /// </summary>
        private static GPOUT_port IndexToGPOUT_port(int index)
        {
            switch (index)
            {
                case 0:
                    return GPOUT_port.port_0;
                case 1:
                    return GPOUT_port.port_1;
                case 2:
                    return GPOUT_port.port_2;
                case 3:
                    return GPOUT_port.port_3;
                default:
                    throw new ArgumentException($@"General purpose output {index} does not exist on this machine");
            }
        }

        public void SetGeneralPurposeOutput(int index, double outputValue)
        {
            // The index is validated first, so an invalid index throws before any command is sent.
            var axis = IndexToGPOUT_port(index);
            SendCommandGenericSetExternalOutput(axis, outputValue);
        }
        private void OnMeasurementFinished()
        {
            // Raised with null event arguments.
            MeasurementFinished?.Invoke(this, null);
        }

        /// <inheritdoc />
        public void MoveToSensorSpecificPosition(BasePELVILIAVector vector, string positionName)
        {
            Utils.ReportProgress("Moving to " + positionName);
            try
            {
                // The real P axis is used for this move.
                SwitchToVirtualPAxis(false);
                GotoPositionWithFlyHeight(new Position(vector), AbsPositionPark.z, null);
                Utils.ReportProgress("At " + positionName);
            }
            finally
            {
                // Cleared even when the move fails, so an abort raised during this move does not
                // stay set for later commands.
                AbortInProgress = false;
            }
        }

        /// <summary>
        /// Without a HeatedCleaner the error is reported but the procedure still runs, only without
        /// heater and air.
        /// </summary>
        private void PerformCleanToolProcess(BasePELVILIAVector vector,
            CleanToolProcedureParameters cleanToolProcedureParameters)
        {
            Trace.WriteLine(Utils45.GetNameOfCallingFunction());
            const string whereAreWe = "Clean position";
            if (HeatedCleaner == null)
            {
                Utils.ReportError(new DigitalIOException(
                    "No contactless jaw cleaner defined", ApplicationErrors.NoContactLessJawCleaner));
            }

            var position = GetPosition(false);
            var targetPosition = new Position(vector);

            // If the tool is farther than 0.0025 from the clean position, the current position is
            // remembered. A repeated clean that starts at the clean position keeps the earlier
            // remembered position instead of overwriting it.
            if (!AreWeThereYet(position, new PositionWithEnabledAxes(targetPosition), 0.0025))
            {
                LastKnownToolOrMuCameraPosition = position;
            }
            else
            {
                Utils.ReportProgress("Already at " + whereAreWe + ". Cleaning again");
            }

            Utils.ReportProgress("Moving to " + whereAreWe);

            try
            {
                if (HeatedCleaner != null)
                {
                    // The heater is switched on before the move, so it can warm up during travel.
                    HeatedCleaner.ApplyHeater(true);
                }
                GotoPositionWithFlyHeight(targetPosition, AbsPositionPark.z, null);
                Utils.ReportProgress("At " + whereAreWe);
                SelectedTweezer?.OpenTweezer();

                //prepare

                if (cleanToolProcedureParameters == null)
                {
                    // With no parameters given, defaults are used. MinPosition, MaxPosition and
                    // RotationSpeed are then taken from the measurement unit; its fourth output is
                    // discarded.
                    cleanToolProcedureParameters = CleanToolProcedureParameters.GetDefault();
                    if (MeasurementUnit != null)
                    {
                        MeasurementUnit.GetDefaultParametersCleanToolProcedure(
                            out double minPosition,
                            out double maxPosition,
                            out double rotationSpeed,
                            out double _);
                        cleanToolProcedureParameters.MinPosition = minPosition;
                        cleanToolProcedureParameters.MaxPosition = maxPosition;
                        cleanToolProcedureParameters.RotationSpeed = rotationSpeed;
                    }
                }

                // The P sweep of one cycle. For example, Min 0 and Max 180 at RotationSpeed 30
                // give a sweep of 180 and a cycle of 6 s.
                var maxDeltaPAngle = Math.Abs(cleanToolProcedureParameters.MaxPosition - cleanToolProcedureParameters.MinPosition);

                var timeOneCycle = maxDeltaPAngle / cleanToolProcedureParameters.RotationSpeed;

                double updownSpeed = 0;
                double timeoutWaitAfterMovingUpDownDevice = 2;

                if (cleanToolProcedureParameters.MoveUpDown &&
                    cleanToolProcedureParameters.MovingDistance != 0 &&
                    maxDeltaPAngle != 0)
                {

                    // The up and down moves together cover twice MovingDistance within one cycle.
                    // For example, distance 3 with a 6 s cycle gives a speed of 2*3/6 = 1. If
                    // either value is zero, updownSpeed stays 0.
                    updownSpeed = 2 * cleanToolProcedureParameters.MovingDistance / timeOneCycle;
                }
                // The measurement unit is homed before the first rotation.
                MeasurementUnit?.Home(false);

                //clean
                //enable airvalve
                if (HeatedCleaner != null)
                {
                    HeatedCleaner.ApplyAir(true);
                }


                // The Z axis is looked up in LinearAxes by its offset from MotionAxes.X.
                var motionAxis = MotionAxes.Z;
                //retrieve Zaxis
                var axis = LinearAxes[(byte)(motionAxis - MotionAxes.X)];

                // Each cycle starts a rotation task and, when enabled, an up/down task. With zero
                // cycles no motion happens, but the finally block still switches air and heater
                // off.
                for (var cycle = 1; cycle <= cleanToolProcedureParameters.NumberOfCycles; cycle++)
                {
                    // Holds the cycle number, the rotation status and the up/down status. Each
                    // task writes only its own slot, under the lock, and prints the whole array.
                    Utils.ReportProgress($"{cycle}: Cleaning started");
                    //fill in the blanks
                    var doubleProgressInfo = new[] {$"{cycle}", "", ""};
                    //rotate the float (start task)
                    var taskRotate = Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, $"{cycle}: Rotation task");
                        try
                        {
                            if (MeasurementUnit != null)
                            {
                                lock (_syncObjectCleanToolProcedureParameters)
                                {
                                    doubleProgressInfo[1] = "Rotating tool for cleaning";
                                    ReportProgress(doubleProgressInfo);
                                }

                                MeasurementUnit.RotateSlowlyAlongWorkArea(cleanToolProcedureParameters.MinPosition,
                                    cleanToolProcedureParameters.MaxPosition,
                                    cleanToolProcedureParameters.RotationSpeed);
                                lock (_syncObjectCleanToolProcedureParameters)
                                {
                                    doubleProgressInfo[1] = "Rotation finished";
                                    ReportProgress(doubleProgressInfo);
                                }
                            }
                            else
                            {
                                // Without a measurement unit the task sleeps for one cycle time,
                                // so the timing of the cycle is kept.
                                Thread.Sleep(TimeSpan.FromSeconds(timeOneCycle));
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                    });
                    //move up/down device (start task)
                    Task taskMoveUpDown;
                    if (cleanToolProcedureParameters.MoveUpDown)
                    {
                        taskMoveUpDown = Task.Run(() =>
                        {
                            Utils45.LogStartBackgroundTask(this, $"{cycle}: Move up/down task");
                            try
                            {
                                if (axis != null)
                                {
                                    double zPositionBegin;
                                    lock (_syncObjectCleanToolProcedureParameters)
                                    {
                                        doubleProgressInfo[2] = "Moving up";
                                        ReportProgress(doubleProgressInfo);
                                    }

                                    // "Up" lowers the Z value by MovingDistance; the second move
                                    // returns Z to the value read at the start.
                                    zPositionBegin = axis.AbsPosition;
                                    LinearAxisMoveAbsolute(motionAxis,
                                        zPositionBegin - cleanToolProcedureParameters.MovingDistance,
                                        axis.AbsPosition, updownSpeed);
                                    lock (_syncObjectCleanToolProcedureParameters)
                                    {
                                        doubleProgressInfo[2] = "Moving down";
                                        ReportProgress(doubleProgressInfo);
                                    }

                                    LinearAxisMoveAbsolute(motionAxis,
                                        zPositionBegin,
                                        axis.AbsPosition, updownSpeed);

                                    lock (_syncObjectCleanToolProcedureParameters)
                                    {
                                        doubleProgressInfo[2] = "Moving up/down finished";
                                        ReportProgress(doubleProgressInfo);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex);
                            }
                        });

                        //wait for both tasks to finish

                        Task.WaitAll(new[] {taskRotate, taskMoveUpDown},
                            TimeSpan.FromSeconds(timeOneCycle + timeoutWaitAfterMovingUpDownDevice));
                    }
                    else
                    {
                        taskRotate.Wait(TimeSpan.FromSeconds(timeOneCycle + timeoutWaitAfterMovingUpDownDevice));
                    }

                    Utils.ReportProgress($"{cycle}: Cleaning finished");
                }
            }
            finally
            {
                // Air and heater are switched off whether cleaning succeeded or failed. Errors
                // here are reported so they do not replace the original exception.
                try
                {
                    if (HeatedCleaner != null)
                    {
                        HeatedCleaner.ApplyAir(false);
                        HeatedCleaner.ApplyHeater(false);
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }


        /// <inheritdoc />
        public void PerformCleanToolProcess(BasePELVILIAVector vector, CleanToolProcedureParameters cleanToolProcedureParameters,
            PinchParameters pinchParameters)
        {
            // Saves the position, cleans, then restores P with a rotational move before the
            // fly-height move back to the saved position.
            Utils45.LogFunctionCall(this, nameof(PerformCleanToolProcess));
            SwitchToVirtualPAxis(false);
            var positionBeforeCleaning = GetPosition(false, false);
            PerformCleanToolProcess(vector, cleanToolProcedureParameters);
            Utils.ReportProgress(
                $@"Restoring position of p-axis to {positionBeforeCleaning.p.ToString("F0", CultureInfo.InvariantCulture)}°");
            RotationalAxisMoveAbsolute(positionBeforeCleaning.p);
            GotoPositionWithFlyHeight(positionBeforeCleaning, AbsPositionPark.z, null);
            // The tweezer is toggled twice: the first toggle closes it, the second opens it again
            // with the given pinch parameters.
            if (pinchParameters != null)
            {
                Utils.ReportProgress("Closing tweezer");
                ToggleTweezer(pinchParameters);
                Utils.ReportProgress("Opening tweezer with method parameters");
                if (pinchParameters != null)
                {
                    ToggleTweezer(pinchParameters);
                }
                Utils.ReportProgress("Tweezer opened");
            }
        }

        /// <inheritdoc />
        public void PerformCleanToolProcess(ISensor sensor, PinchParameters pinchParameters)
        {
            // Both the clean position and the procedure parameters come from the sensor's specific
            // info, looked up by serial number.
            var sensorSpecificInfo = MachineParameters?.GetSensorSpecificInfo(sensor.SerialNumber);
            var cleanPosition = sensorSpecificInfo.CleanPosition;

            if (cleanPosition.Enabled)
            {
                PerformCleanToolProcess(cleanPosition.Vector, sensorSpecificInfo.CleanToolProcedureParameters,
                    pinchParameters);
            }
            else
            {
                // A clean position that is not enabled is reported as an error and no motion
                // happens.
                Utils.ReportError(new CoreCondorSigmaException(
                    $@"Clean position has not been enabled for sensor '{sensor.SerialNumber}'", ApplicationErrors.CleanPositionHasNotBeenEnabled));
            }
        }

        public void CleanTool(CancellationToken cancellationToken)
        {
            if (ToolCleaner != null)
            {
                // Blows air for the configured duration after each measurement, and the caller's
                // token can stop it early.
                ToolCleaner.BlowDebrisFromSurface(DurationAirValveAfterEachMeasurement, cancellationToken);
            }
            else
            {
                // Accumulate is set on the reported exception.
                Utils.ReportError(new IOPortNotAssignedException(
                    "Tool cleaner has not been configured") {Accumulate = true});
            }
        }

        private void ReportProgress(in string[] doubleProgressInfo)
        {
            // For example, ["2","Rotating tool for cleaning",""] prints "2: Rotating tool for
            // cleaning, ".
            Utils.ReportProgress($"{doubleProgressInfo[0]}: {doubleProgressInfo[1]}, {doubleProgressInfo[2]}");
        }

        public void RegisterCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            // A source registered twice is added twice, and Abort then cancels it twice.
            lock (registeredCancellationTokenSources)
            {
                registeredCancellationTokenSources.Add(cancellationTokenSource);
            }
        }

        public void DeregisterCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            // List.Remove removes only the first matching entry. Deregistering before disposing
            // the source keeps Abort from calling Cancel on a disposed source, which throws
            // ObjectDisposedException.
            lock (registeredCancellationTokenSources)
            {
                registeredCancellationTokenSources.Remove(cancellationTokenSource);
            }
        }

        public override void Abort(bool userAbort = false)
        {
            // The base abort runs first; the loader and the registered tokens are then stopped in
            // that order.
            base.Abort(userAbort);
            try
            {
                if (LeadframeLoader is IAbortable abortable)
                {
                    abortable.Abort(false);
                }

                lock (registeredCancellationTokenSources)
                {
                    // The lock keeps Register and Deregister from changing the list while it is
                    // being enumerated.
                    foreach (var cts in registeredCancellationTokenSources)
                    {
                        cts.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported, so Abort never throws from this part.
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Null entries and devices that do not need homing are dropped. The result is a new list
        /// that holds references to the same devices.
        /// </summary>
        private static List<IMustBeHomed> FilterDevicesThatMustBeHomed(in IEnumerable<IMustBeHomed> devicesThatMustPotentialBeHomed)
        {
            var resultWithReferenceToDevicesThatMustBeHomed = new List<IMustBeHomed>();
            foreach (var device in devicesThatMustPotentialBeHomed)
            {
                if (device != null && device.MustBeHomed)
                {
                    resultWithReferenceToDevicesThatMustBeHomed.Add(device);
                }
            }

            return resultWithReferenceToDevicesThatMustBeHomed;
        }

        /// <summary>
        /// Null entries are skipped. For example, two devices named "X" and "Y" give "X, Y", and an
        /// empty input gives "".
        /// </summary>
        private static string GetNamesOfDevicesThatMustBeHomed(in IEnumerable<IMustBeHomed> devicesThatMustBeHomed)
        {
            var list = new List<string>();
            foreach (var device in devicesThatMustBeHomed)
            {
                if (device != null)
                {
                    list.Add(device.Name);
                }
            }

            return string.Join(", ", list);
        }

        /// <summary>
        /// this function eventual call MkConnections()
        /// </summary>
        public void InitializeAfterInjection(Window parentWindow,
            bool configurationOfPeripheralsMayHaveToBeReconstructedFromIOConnectionRules,
            CancellationToken cancellationToken)
        {
            try
            {
                if (WaferTable != null)
                {
                    // The event handler is added with +=, so calling this method twice subscribes
                    // it twice.
                    WaferTable.RegisterVacuumDetectSwitchActionProvider(this);
                    WaferTable.IOStatusChanged += WaferTable_IOStatusChanged;
                }
                AirValveImpl?.RegisterVacuumDetectSwitchActionProvider(this);
                if (IOConnectionRules != null)
                {
                    Trace.WriteLine($"IOConnectionRules{Environment.NewLine}{IOConnectionRule.ToString(IOConnectionRules)}");
                    try
                    {
                        // The configuration is rebuilt only when the caller allows it and rules
                        // exist, and it is stored only when something was rebuilt.
                        if (configurationOfPeripheralsMayHaveToBeReconstructedFromIOConnectionRules)
                        {
                            if (DetermineConfigFromIoConnectionRules(IOConnectionRules))
                            {
                                StoreConfigurationUnconditionally();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed rebuild is reported without leaving the outer try, so
                        // MkConnections still runs.
                        Utils.HandleException(e);
                    }
                }
                else
                {
                    Trace.WriteLine("IOConnectionRules: null");
                }

                // Runs even when IOConnectionRules is null.
                MkConnections(IOConnectionRules);
                MatchAnalogIO(analogOutputConsumers, IOConnectionRulesAnalog);
            }
            catch (IOConnectionRuleException ioConnectionRuleException)
            {
                Utils.HandleException(ioConnectionRuleException);
            }
            catch (DigitalIOException digitalIOException)
            {
                Utils.HandleException(digitalIOException);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            // A separate try, so the function lists are still built and traced when the connection
            // step failed.
            try
            {
                AllDigitalInputFunctions = GetAllInputFunctions();
                AllDigitalOutputFunctions = GetAllOutputFunctions();


                Trace.WriteLine(DigitalIOAssignment2a(GetAllDigitalIOProviders()));
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }

        public IEnumerable<string> GetNamesDigitalIOConsumersFromIOConnectionRules()
        {
            // Returns the consumer names from the rules in lower case.
            return IOConnectionRule.GetLowerCaseNamesDigitalIOConsumers(IOConnectionRules);
        }

        /// <summary>
        /// For AirValveImpl and WaferPusher, when they implement ISupportsConfigFromFunction, each
        /// rule whose Consumer exactly equals the property name (for example "AirValveImpl") is
        /// passed on in rule order. The method returns true when at least one rule matched, whether
        /// or not the device's configuration actually changed.
        /// </summary>
        private bool DetermineConfigFromIoConnectionRules(IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            Utils45.LogFunctionCall(this, nameof(DetermineConfigFromIoConnectionRules));

            var configChanged = false;
            if (AirValveImpl is ISupportsConfigFromFunction airValveImplementingConfigFromFunction)
            {
                foreach (var ioConnection in ioConnectionRules)
                {
                    {
                        if (ioConnection.Consumer == nameof(AirValveImpl))
                        {
                            airValveImplementingConfigFromFunction.ReconstructConfigFromFunction(ioConnection.Consumer,
                                ioConnection.Function);
                            configChanged = true;
                        }
                    }
                }
            }

            if (WaferPusher is ISupportsConfigFromFunction waferPusherImplementingConfigFromFunction)
            {
                foreach (var ioConnection in ioConnectionRules)
                {
                    {
                        if (ioConnection.Consumer == nameof(WaferPusher))
                        {
                            waferPusherImplementingConfigFromFunction.ReconstructConfigFromFunction(ioConnection.Consumer,
                                ioConnection.Function);
                            configChanged = true; //stored afterwards
                        }
                    }
                }
            }

            return configChanged;
        }
    }
}
