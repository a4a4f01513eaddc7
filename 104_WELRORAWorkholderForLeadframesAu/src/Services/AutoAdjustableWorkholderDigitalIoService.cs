using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Models;

namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Services
{
    /// <summary>
    /// Service to access the IO
    /// </summary>
    public class AutoAdjustableWorkholderDigitalIoService : IAutoAdjustableWorkholderDigitalIoService
    {
        /// <summary>
        /// Service type name
        /// </summary>
        public string TypeName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Digital input and output models
        /// </summary>
        public DigitalIoModel DigitalIo { get; private set; }

        /// <summary>
        /// Handles to stop processes on a critical event
        /// </summary>
        private EventWaitHandle _leadframeDetectedChanged;

        /// <summary>
        /// Handles and indicates to stop the current process when an IO changes
        /// </summary>
        private EventHandler _ioChangedEventHandler;

        /// <summary>
        /// Initializes the IO service
        /// </summary>
        /// <param name="leadframeDetectedChanged">Event handle to indicate a leadframe change</param>
        public void Initialize(EventWaitHandle leadframeDetectedChanged)
        {
            // This handle is set only from the strip present handler, and only when the value
            // actually changes. It must be assigned before SetDigitalInputs runs, or the first
            // change event dereferences null.
            _leadframeDetectedChanged = leadframeDetectedChanged;

            // A new model drops all earlier input and output assignments without detaching their
            // handlers, so ClearDigitalInputs needs to run before this if inputs were already set.
            DigitalIo = new DigitalIoModel();
        }

        /// <summary>
        /// Adds the handler OnIoChanged as IO change handler
        /// </summary>
        /// <param name="onIoChanged">Handler to indicate a change in the IO</param>
        public void AddOnIoChangedHandler(EventHandler onIoChanged)
        {
            // Multicast delegate, so adding the same handler twice makes it run twice on each IO
            // change. Removing it takes away one instance at a time.
            _ioChangedEventHandler += onIoChanged;
        }

        /// <summary>
        /// Removes the handler OnIoChanged as IO change handler
        /// </summary>
        /// <param name="onIoChanged">Handler to indicate a change in the IO</param>
        public void RemoveOnIoChangedHandler(EventHandler onIoChanged)
        {
            _ioChangedEventHandler -= onIoChanged;
        }

        /// <summary>
        /// Returns list of supported functions
        /// </summary>
        /// <returns>List of supported functions</returns>
        public IEnumerable<string> GetAssociatedFunctions()
        {
            return new List<string>
            {
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderUp",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderDown",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputMaskAdjustingPosOK",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputVacuumStrip",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputStripPresent",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputXCylinderOut",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputGripperOpen",
                "WorkholderForLeadframesAutoAdjustableServiceUi.InputPositionCylinderOpen",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumStrip",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumFoil",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputFoilHomeCylinder",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputMoveAdjustingCylinderDown",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderOpen",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderClose",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputGripperCylinder",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderIn",
                "WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderOut"
            };
        }

        /// <summary>
        /// Returns list of digital inputs
        /// </summary>
        /// <returns>List of digital input names</returns>
        public IList<string> GetNamesOfInputs()
        {
            return new List<string>
            {
                "InputAdjustingCylinderUp",
                "InputAdjustingCylinderDown",
                "InputStripPresent",
                "InputXCylinderOut",
                "InputGripperOpen",
                "InputPositionCylinderOpen",
                "InputMaskAdjustingPosOK",
                "InputVacuumStrip"
            };
        }

        /// <summary>
        /// Returns list of digital outputs
        /// </summary>
        /// <returns>List of digital output names</returns>
        public IList<string> GetNamesOfOutputs()
        {
            return new List<string>
            {
                "OutputVacuumStrip",
                "OutputVacuumFoil",
                "OutputFoilHomeCylinder",
                "OutputMoveAdjustingCylinderDown",
                "OutputPositionCylinderOpen",
                "OutputPositionCylinderClose",
                "OutputGripperCylinder",
                "OutputXCylinderIn",
                "OutputXCylinderOut"
            };
        }

        /// <summary>
        /// Receives the input list and clears the input handler
        /// </summary>
        public void ClearDigitalInputs()
        {
            // Each input is checked for null because SetDigitalInputs only assigns the functions
            // that are actually present in the configuration.
            if (DigitalIo.InputAdjustingCylinderUp != null)
            {
                DigitalIo.InputAdjustingCylinderUp.DigitalInputChanged -= InputAdjustingCylinderUp_DigitalInputChanged;
            }

            if (DigitalIo.InputAdjustingCylinderDown != null)
            {
                DigitalIo.InputAdjustingCylinderDown.DigitalInputChanged -= InputAdjustingCylinderDown_DigitalInputChanged;
            }

            if (DigitalIo.InputMaskAdjustingPosOK != null)
            {
                DigitalIo.InputMaskAdjustingPosOK.DigitalInputChanged -= InputMaskAdjustingPosOK_DigitalInputChanged;
            }

            if (DigitalIo.InputVacuumStrip != null)
            {
                DigitalIo.InputVacuumStrip.DigitalInputChanged -= InputVacuumStrip_DigitalInputChanged;
            }

            if (DigitalIo.InputStripPresent != null)
            {
                DigitalIo.InputStripPresent.DigitalInputChanged -= InputStripPresent_DigitalInputChanged;
            }

            if (DigitalIo.InputXCylinderOut != null)
            {
                DigitalIo.InputXCylinderOut.DigitalInputChanged -= InputXCylinderOut_DigitalInputChanged;
            }

            if (DigitalIo.InputGripperOpen != null)
            {
                DigitalIo.InputGripperOpen.DigitalInputChanged -= InputGripperOpen_DigitalInputChanged;
            }

            if (DigitalIo.InputPositionCylinderOpen != null)
            {
                DigitalIo.InputPositionCylinderOpen.DigitalInputChanged -= InputPositionCylinderOpen_DigitalInputChanged;
            }
        }

        /// <summary>
        /// Receives the digital input list
        /// </summary>
        /// <param name="input">List of digital inputs</param>
        public void SetDigitalInputs(IList<IDigitalInput> input)
        {
            // Handlers are detached from the inputs assigned earlier before new ones are attached.
            // Without this, calling the method again would leave the old inputs still raising
            // events into this service.
            ClearDigitalInputs();

            foreach (var item in input)
            {
                SetDigitalInput(item);
            }
        }

        /// <summary>
        /// Receives the digital input from the function name
        /// </summary>
        /// <param name="di">Digital input</param>
        private void SetDigitalInput(IDigitalInput di)
        {
            // Each recognised input is stored, subscribed to, and its current value copied into
            // the model, so the model is correct before the first change event. Unknown input
            // functions are silently ignored, unlike unknown outputs, which throw.
            switch (di.Function)
            {
                case "InputAdjustingCylinderUp":
                    DigitalIo.InputAdjustingCylinderUp = di;
                    DigitalIo.InputAdjustingCylinderUp.DigitalInputChanged += InputAdjustingCylinderUp_DigitalInputChanged;
                    DigitalIo.AdjustingCylinderUp = DigitalIo.InputAdjustingCylinderUp.Value;
                    break;
                case "InputAdjustingCylinderDown":
                    DigitalIo.InputAdjustingCylinderDown = di;
                    DigitalIo.InputAdjustingCylinderDown.DigitalInputChanged += InputAdjustingCylinderDown_DigitalInputChanged;
                    DigitalIo.AdjustingCylinderDown = DigitalIo.InputAdjustingCylinderDown.Value;
                    break;
                case "InputMaskAdjustingPosOK":
                    DigitalIo.InputMaskAdjustingPosOK = di;
                    DigitalIo.InputMaskAdjustingPosOK.DigitalInputChanged += InputMaskAdjustingPosOK_DigitalInputChanged;
                    DigitalIo.MaskAdjustingPosOK = DigitalIo.InputMaskAdjustingPosOK.Value;
                    break;
                case "InputVacuumStrip":
                    DigitalIo.InputVacuumStrip = di;
                    DigitalIo.InputVacuumStrip.DigitalInputChanged += InputVacuumStrip_DigitalInputChanged;
                    DigitalIo.VacuumStripOn = DigitalIo.InputVacuumStrip.Value;
                    break;
                case "InputStripPresent":
                    DigitalIo.InputStripPresent = di;
                    DigitalIo.InputStripPresent.DigitalInputChanged += InputStripPresent_DigitalInputChanged;
                    DigitalIo.LeadframeDetected = DigitalIo.InputStripPresent.Value;
                    break;
                case "InputXCylinderOut":
                    DigitalIo.InputXCylinderOut = di;
                    DigitalIo.InputXCylinderOut.DigitalInputChanged += InputXCylinderOut_DigitalInputChanged;
                    DigitalIo.XCylinderOut = DigitalIo.InputXCylinderOut.Value;
                    break;
                case "InputGripperOpen":
                    DigitalIo.InputGripperOpen = di;
                    DigitalIo.InputGripperOpen.DigitalInputChanged += InputGripperOpen_DigitalInputChanged;
                    DigitalIo.GripperOpen = DigitalIo.InputGripperOpen.Value;
                    break;
                case "InputPositionCylinderOpen":
                    DigitalIo.InputPositionCylinderOpen = di;
                    DigitalIo.InputPositionCylinderOpen.DigitalInputChanged += InputPositionCylinderOpen_DigitalInputChanged;
                    DigitalIo.PositionCylinderOpen = DigitalIo.InputPositionCylinderOpen.Value;
                    break;
            }
        }

        /// <summary>
        /// Object InputMaskAdjustingPosOK DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputMaskAdjustingPosOK_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.MaskAdjustingPosOK = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputVacuumStrip DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputVacuumStrip_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.VacuumStripOn = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputStripPresent DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputStripPresent_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            // The previous state must be read before it is overwritten. Otherwise the comparison
            // below could never see a change.
            bool isLeadframeDetected = DigitalIo.LeadframeDetected;

            DigitalIo.LeadframeDetected = e.Value;

            // The wait handle is set only on a real transition, for example false to true. A
            // repeated event carrying the same value still raises the IO change but leaves the
            // handle untouched.
            if (isLeadframeDetected != e.Value)
            {
                _leadframeDetectedChanged.Set();
            }

            OnIoChanged();
        }

        /// <summary>
        /// Object InputXCylinderOut DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputXCylinderOut_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.XCylinderOut = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputGripperOpen DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputGripperOpen_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.GripperOpen = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputPositionCylinderOpen DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputPositionCylinderOpen_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.PositionCylinderOpen = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputAdjustingCylinderDown DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputAdjustingCylinderDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.AdjustingCylinderDown = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Object InputAdjustingCylinderUp DigitalInputChanged event-handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DigitalInputChangedEventArgs</param>
        private void InputAdjustingCylinderUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            DigitalIo.AdjustingCylinderUp = e.Value;
            OnIoChanged();
        }

        /// <summary>
        /// Receives the digital output list and evaluates the output function
        /// </summary>
        /// <param name="output">List of digital outputs</param>
        public void SetDigitalOutputs(IList<IDigitalOutput> output)
        {
            foreach (var item in output)
            {
                // An output function not in this list stops the loop with a configuration
                // exception. Outputs earlier in the list that were already assigned stay assigned.
                switch (item.Function)
                {
                    case "OutputVacuumStrip":
                        DigitalIo.OutputVacuumStrip = item;
                        break;
                    case "OutputVacuumFoil":
                        DigitalIo.OutputVacuumFoil = item;
                        break;
                    case "OutputFoilHomeCylinder":
                        DigitalIo.OutputFoilHomeCylinder = item;
                        break;
                    case "OutputMoveAdjustingCylinderDown":
                        DigitalIo.OutputMoveAdjustingCylinderDown = item;
                        break;
                    case "OutputPositionCylinderOpen":
                        DigitalIo.OutputPositionCylinderOpen = item;
                        break;
                    case "OutputPositionCylinderClose":
                        DigitalIo.OutputPositionCylinderClose = item;
                        break;
                    case "OutputGripperCylinder":
                        DigitalIo.OutputGripperCylinder = item;
                        break;
                    case "OutputXCylinderIn":
                        DigitalIo.OutputXCylinderIn = item;
                        break;
                    case "OutputXCylinderOut":
                        DigitalIo.OutputXCylinderOut = item;
                        break;
                    default:
                        throw new WorkholderException("Function '" + item.Function + "' unknown in '" + TypeName + "'", ApplicationErrors.ConfigurationErrorDigitalIO);
                }
            }
        }

        /// <summary>
        /// Executes the output function by name
        /// </summary>
        /// <param name="function">Output function to write</param>
        /// <param name="value">Output value</param>
        public void ExecuteOutputFunction(string function, bool value)
        {
            // The function names here must match those used in SetDigitalOutputs and
            // GetNamesOfOutputs. A name that is configured but unknown to this switch throws
            // instead of writing.
            switch (function)
            {
                case "OutputVacuumStrip":
                    SetOutput(DigitalIo.OutputVacuumStrip, value);
                    break;
                case "OutputVacuumFoil":
                    SetOutput(DigitalIo.OutputVacuumFoil, value);
                    break;
                case "OutputFoilHomeCylinder":
                    SetOutput(DigitalIo.OutputFoilHomeCylinder, value);
                    break;
                case "OutputMoveAdjustingCylinderDown":
                    SetOutput(DigitalIo.OutputMoveAdjustingCylinderDown, value);
                    break;
                case "OutputPositionCylinderOpen":
                    SetOutput(DigitalIo.OutputPositionCylinderOpen, value);
                    break;
                case "OutputPositionCylinderClose":
                    SetOutput(DigitalIo.OutputPositionCylinderClose, value);
                    break;
                case "OutputGripperCylinder":
                    SetOutput(DigitalIo.OutputGripperCylinder, value);
                    break;
                case "OutputXCylinderIn":
                    SetOutput(DigitalIo.OutputXCylinderIn, value);
                    break;
                case "OutputXCylinderOut":
                    SetOutput(DigitalIo.OutputXCylinderOut, value);
                    break;
                default:
                    throw new WorkholderException("Function '" + function + "' unknown in '" + TypeName + "'", ApplicationErrors.ConfigurationErrorDigitalIO);
            }
        }

        /// <summary>
        /// Checks the sensor by its detection status within a defined time to stabilize and allow the detection
        /// </summary>
        /// <param name="sensorName">Name of the sensor</param>
        /// <param name="sensorDetects">Object to check the detection</param>
        /// <param name="sensorCheckFrequency">Sensor update frequency</param>
        /// <param name="sensorStableTime">Time to define the detection status has been stable</param>
        /// <param name="timeout">Timeout to define when to stop the check if no detection status has been stable</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public void WaitForSensorDetection(string sensorName, Func<bool> sensorDetects, TimeSpan sensorCheckFrequency, TimeSpan sensorStableTime, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The first stopwatch measures the overall timeout. The second measures how long the
            // sensor has read true without interruption.
            Stopwatch stopwatch = new Stopwatch();
            Stopwatch detectionStopwatch = new Stopwatch();

            stopwatch.Start();

            bool detectonConfirmed = false;
            while (detectonConfirmed == false)
            {
                // The sensor is sampled twice per pass. If it flips between the two calls, both
                // the Start and the Reset can run in the same iteration. Start on an already
                // running stopwatch keeps the accumulated time, so stability is measured from the
                // first true sample of an unbroken run.
                if (sensorDetects())
                {
                    detectionStopwatch.Start();
                }

                if (sensorDetects() == false)
                {
                    // Reset stops the stopwatch and sets it to zero, so any false reading restarts
                    // the stable-time measurement from scratch.
                    detectionStopwatch.Reset();
                }

                // The timeout is checked before stability. When both are reached in the same pass,
                // the timeout exception wins.
                if (stopwatch.Elapsed.CompareTo(timeout) >= 0)
                {
                    throw new WorkholderException("Detection timeout for sensor " + sensorName + ".", ApplicationErrors.SensorDetectionTimeout);
                }
                else
                {
                    // Example: with a 50 ms check frequency and a 200 ms stable time, the sensor
                    // has to read true on every pass for at least 200 ms in a row before the loop
                    // ends.
                    if (detectionStopwatch.Elapsed.CompareTo(sensorStableTime) >= 0)
                    {
                        detectonConfirmed = true;
                    }
                }

                // Waiting on the token's handle lets a cancellation end the sleep early. Because
                // the wait and the cancellation check follow the stability check, even a confirmed
                // detection waits one more interval, and a cancellation arriving during it still
                // throws.
                cancellationToken.WaitHandle.WaitOne(sensorCheckFrequency);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Sets the output status from the received value and defined the output function to check
        /// and evaluate if there's any logic incompatibility
        /// </summary>
        /// <param name="output">Digital output</param>
        /// <param name="value">Output value</param>
        public void SetOutput(IDigitalOutput output, bool value)
        {
            // The requested value is placed on the output model only for the duration of
            // CheckInterlocks, so the checks see the state as it would be after this write. The
            // old value is restored before Write, so the model is never left showing a value the
            // hardware did not receive. If CheckInterlocks throws, line 487 is skipped and the
            // output model keeps the requested value even though Write was never called.
            bool outputOriginValue = output.Value;

            output.Value = value;
            // Throws WorkholderException on any conflict. The conflicting outputs are written low
            // before the throw, and the requested write below is then never executed.
            CheckInterlocks(output);
            output.Value = outputOriginValue;

            output.Write(value);

            // Listeners are notified only when the requested value differs from the model value
            // read before the write. Repeating the same value writes to the hardware but raises no
            // IO change.
            if (value != outputOriginValue)
            {
                OnIoChanged();
            }
        }

        /// <summary>
        /// Checks the output interlocks
        /// </summary>
        /// <param name="controlledOutput">Output to be checked</param>
        private void CheckInterlocks(IDigitalOutput controlledOutput)
        {
            // Check incompatible outputs x cylinder
            if (DigitalIo.OutputXCylinderIn.Value && DigitalIo.OutputXCylinderOut.Value)
            {
                DigitalIo.OutputXCylinderIn.Write(false);
                DigitalIo.OutputXCylinderOut.Write(false);
                throw new WorkholderException("Invalid movement: both outputs of the x cylinder have been set high.", ApplicationErrors.InterlockXCylinderBothOutputsHigh);
            }

            // Check incompatible outputs position cylinder
            if (DigitalIo.OutputPositionCylinderOpen.Value && DigitalIo.OutputPositionCylinderClose.Value)
            {
                DigitalIo.OutputPositionCylinderOpen.Write(false);
                DigitalIo.OutputPositionCylinderClose.Write(false);
                throw new WorkholderException("Invalid movement: both outputs of the position cylinder have been set high.", ApplicationErrors.InterlockPositionCylinderBothOutputsHigh);
            }

            // Check incompatible outputs x cylinder and position cylinder
            if (DigitalIo.OutputXCylinderIn.Value && DigitalIo.OutputPositionCylinderClose.Value)
            {
                DigitalIo.OutputXCylinderIn.Write(false);
                DigitalIo.OutputPositionCylinderClose.Write(false);
                throw new WorkholderException("Invalid movement: x cylinder is moved in and position cylinder is closed.", ApplicationErrors.InterlockXCylinderInPositionCylinderClose);
            }

            // Check incompatible outputs x cylinder in without position cylinder open sensor
            if (controlledOutput.Function.Equals("OutputXCylinderIn") && DigitalIo.OutputXCylinderIn.Value && DigitalIo.InputPositionCylinderOpen.Value == false)
            {
                DigitalIo.OutputXCylinderIn.Write(false);
                throw new WorkholderException("Invalid movement: x cylinder is moved in while position cylinder open is not detected.", ApplicationErrors.InterlockXCylinderInPositionCylinderOpenSensorFalse);
            }

            // Check incompatible outputs position cylinder close without x cylinder out sensor
            if (controlledOutput.Function.Equals("OutputPositionCylinderClose") && DigitalIo.OutputPositionCylinderClose.Value && DigitalIo.InputXCylinderOut.Value == false)
            {
                DigitalIo.OutputPositionCylinderClose.Write(false);
                throw new WorkholderException("Invalid movement: position cylinder is closed while x cylinder out is not detected.", ApplicationErrors.InterlockPositionCylinderCloseXCylinderOutSensorFalse);
            }

            // Check incompatible cylinders interlock
            if (controlledOutput.Function.Equals("OutputFoilHomeCylinder") && DigitalIo.OutputFoilHomeCylinder.Value && DigitalIo.OutputVacuumFoil.Value)
            {
                DigitalIo.OutputFoilHomeCylinder.Write(false);
                throw new WorkholderException("Invalid movement: foil cylinder pushes foil while the foil vacuum is on", ApplicationErrors.InterlockFoilHomeCylinderOutFoilVacuumOn);
            }

            // Check incompatible outputs x cylinder out with gripper closed and strip vacuum on
            if (controlledOutput.Function.Equals("OutputXCylinderOut") && DigitalIo.OutputXCylinderOut.Value && DigitalIo.OutputGripperCylinder.Value && DigitalIo.OutputVacuumStrip.Value)
            {
                DigitalIo.OutputXCylinderOut.Write(false);
                throw new WorkholderException("Invalid movement: x cylinder is moved out with the gripper closed while the strip vacuum is on", ApplicationErrors.InterlockXCylinderOutGripperClosedVacuumStripOn);
            }

            // Check incompatible outputs x cylinder in with gripper closed and strip vacuum on
            if (controlledOutput.Function.Equals("OutputXCylinderIn") && DigitalIo.OutputXCylinderIn.Value && DigitalIo.OutputGripperCylinder.Value && DigitalIo.OutputVacuumStrip.Value)
            {
                DigitalIo.OutputXCylinderIn.Write(false);
                throw new WorkholderException("Invalid movement: x cylinder is moved in with the gripper closed while the strip vacuum is on", ApplicationErrors.InterlockXCylinderInGripperClosedVacuumStripOn);
            }
        }

        /// <summary>
        /// IO change event handler
        /// </summary>
        private void OnIoChanged()
        {
            // The null-conditional invoke makes this call harmless when no handler is registered.
            // Handlers run synchronously on whichever thread raised the input event or called
            // SetOutput.
            _ioChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
