/*
 * Receives motion, joystick and force-sensor events for the Motherboard and copies their data into
 * axis objects, bindable properties and shared fields. Most handlers log through LogReceive and
 * resolve the reported axis with AxisIndexToAxis, dropping the event when no axis matches. Many
 * handlers then set a wait handle (homing, positioning, calibration run, firmware version, sample
 * flush, force limit), which releases code waiting for that reply. Joystick buttons update twelve
 * change-notifying properties and, unless IgnoreJoystickButtons is set, go on to a singleton
 * handler. Force samples are calibrated, shown and appended with AddForceGraphData, and several
 * handlers set configIsDirty so the configuration is treated as changed.
 */
namespace WELRORA.CoreCondorSigma
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml.Serialization;
    using WELRORA.PluggableDeviceFactory;
    using WELRORA.CondorSigma;
    using WELRORA.MoveApi;
    using WELRORA.TesterInterface;
    using WELRORA.UtilsManaged;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaOptions;
    using WELRORA.UtilsManaged45;
    using WELRORA.MeasurementUnitInterface;
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Stores the reported speed on the axis unscaled. The log multiplies by 1000 to show mm/s,
        /// so the value is in m/s: 0.005 is logged as 5 mm/s.
        /// </summary>
        void HandleMotionEventVelocityLinear(MotionAxes motionAxis, double speed)
        {
            // Logged before the axis lookup, so events for unknown axes still appear in the log.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [mm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, 1000 * speed));
            var axis = AxisIndexToAxis(motionAxis);
            if (axis == null) { return; }
            axis.Speed = speed;
        }

        /// <summary>
        /// Records the new motion state on the axis and turns the three abort states into abort
        /// notifications.
        /// </summary>
        void HandleMotionEventState(MotionAxes motionAxis, MotionState motionState)
        {
            // Every state is logged at verbose tracing; otherwise only the three abort states are
            // logged, which keeps routine state changes out of the log.
            if (tsLogTesterCommandsAndEvents.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, motionState));
            }
            else if ((motionState == MotionState.Aborted) ||
                     (motionState == MotionState.AbortedBecauseForceLimitExceeded) ||
                     (motionState == MotionState.AbortedBecauseOfTouchdown) )
            {
                LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, motionState));
            }

            // Crimp and CrimpBis states are not stored on any axis object, but their aborts still
            // reach the abort handling below.
            switch (motionAxis)
            {
                case MotionAxes.Crimp:
                case MotionAxes.CrimpBis:
                    break;
                default:
                    var axis = AxisIndexToAxis(motionAxis);
                    if (axis != null) { axis.MotionState = motionState; }
                    break;
            }

            // Each abort state gets different handling: a plain abort sets the abort event with no
            // message, a force-limit abort sets it with a message and runs the force-limit
            // handler, and a touchdown abort runs only its own handler without setting the abort
            // event.
            switch (motionState)
            {
                default:
                    break;
                case MotionState.Aborted:
                    SetMotionAbortedEvent(null);
                    break;
                case MotionState.AbortedBecauseForceLimitExceeded:
                    SetMotionAbortedEvent("Motion aborted because force has exceeded the force limit");
                    HandleStatusAbortedBecauseOfForceLimitExceeded();
                    break;
                case MotionState.AbortedBecauseOfTouchdown:
                    HandleStatusAbortedBecauseOfTouchdown();
                    break;
            }
        }

        /// <summary>
        /// Only logs, and only when info-level tracing is on; the enabled flag is not stored
        /// anywhere here.
        /// </summary>
        void HandleMotionEventAxisEnabled(MotionAxes motionAxis, MotionDirection motionDirection, bool isEnabled)
        {
            if (tsLogTesterCommandsAndEvents.TraceInfo)
            {
                LogReceive(string.Format("{0}({1}, {2}, {3})", new Object[] { Utils45.GetNameOfCallingFunction(), motionAxis, motionDirection, isEnabled }));
            }
        }

        /// <summary>
        /// Stores the homing result on the axis. Homed is set to true only for HomingResult.Ready
        /// and is never cleared here, so a later failed result leaves an earlier Homed flag in
        /// place.
        /// </summary>
        void HandleMotionEventHomingResult(MotionAxes motionAxis, HomingResult homingResult)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, homingResult));
            var axis = AxisIndexToAxis(motionAxis);
            if (axis != null) { axis.HomingResult = homingResult; if (homingResult == HomingResult.Ready) { axis.Homed = true; } }
            // Signalled whatever the result and even when the axis is unknown, so a waiter must
            // read HomingResult to see whether homing succeeded.
            waitReadyHoming?.Set();
        }

        void HandleMotionEventBlockWithDetailedPositionInformation(
            MotionAxes motionAxis,
            UInt16 totalNrOfPackages,
            UInt16 index,
            UInt16 nrOfPackages,
            byte[] data,
            int i)
        {
        }

        /// <summary>
        /// The work-area limits are stored in metres; the log multiplies by 1e6 to show
        /// micrometres, so 0.0125 appears as 12500 µm.
        /// </summary>
        void HandleMotionEventPropertiesLinearWorkArea(MotionAxes motionAxis, double workAreaMin, double workAreaMax)
        {
            LogReceive(string.Format("{0}({1}, workAreaMin = {2} [µm], workAreaMax = {3} [µm])", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * workAreaMin, 1e6 * workAreaMax));
            var axis = AxisIndexToAxis(motionAxis);
            if (axis == null) { return; }
            axis.WorkAreaMin = workAreaMin;
            axis.WorkAreaMax = workAreaMax;
        }

        /// <summary>
        /// Releases whoever waits for this axis to finish positioning. It is the shared tail of
        /// both logging variants below and can be called directly when a log line per move is not
        /// wanted.
        /// </summary>
        void HandleMotionEventReadyPositioningNoLogging(MotionAxes motionAxis)
        {
            var axis = AxisIndexToAxis(motionAxis);
            if (axis != null) { axis.WaitReadyPositioning?.Set(); }
        }

        void HandleMotionEventReadyPositioning(MotionAxes motionAxis)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            HandleMotionEventReadyPositioningNoLogging(motionAxis);
        }

        /// <summary>
        /// Position and reason are only logged, with position converted from metres to µm at one
        /// decimal; the axis is updated through the same path as the shorter variant.
        /// </summary>
        void HandleMotionEventReadyPositioning2(MotionAxes motionAxis, double position, UInt32 reason)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [µm], reason: {3})", Utils45.GetNameOfCallingFunction(), motionAxis, 1e6 * position, reason));
            HandleMotionEventReadyPositioningNoLogging(motionAxis);
        }

        /// <summary>
        /// Only logs the sample; the temperature is not stored.
        /// </summary>
        void HandleMotionEventTemperature(MotionAxes motionAxis, uint sampleIndex, double temperature)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction(), motionAxis, sampleIndex, temperature));
        }


        void HandleMotionEventLocationFromReference(MotionAxes motionAxis, LocationFromReference locationFromReference)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, locationFromReference));
        }

        /// <summary>
        /// Signals the waiting calibration code and marks the configuration dirty, since the run
        /// produces data that must be saved.
        /// </summary>
        void HandleMotionEventCalibrationRunCompleted(MotionAxes motionAxis)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionAxis));
            Utils.ReportProgress(string.Format("Calibration run of the {0}-axis completed", motionAxis));

            waitReadyCalibrationRun?.Set();
            configIsDirty = true;
        }

        /// <summary>
        /// Builds one formatted description of the segment and uses it for both the log and the
        /// progress report, with width and position converted from metres to µm.
        /// </summary>
        void HandleMotionEventSegmentPosition(MotionAxes motionAxis, UInt32 index, Double width, Double position, bool blackToWhiteTransition, bool angleFlag)
        {
            var s = string.Format(
                                CultureInfo.InvariantCulture,
                                "index: {0}, width: {1:F2} [µm], position: {2:F2} [µm], blackToWhiteTransition: {3}, angleFlag: {4}",
                                index,
                                1e6 * width,
                                1e6 * position,
                                blackToWhiteTransition,
                                angleFlag
                                );

            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, s));

            // Only axes that support reference segments and are currently referencing collect the
            // segment; at any other time the event is logged and dropped.
            var ax = AxisIndexToAxis(motionAxis) as IHasReferenceSegments;
            if (ax != null)
            {
                if (ax.IsReferencing)
                {
                    Utils.ReportProgress(s);
                    ax.AddReferenceSegment(index, width, position, blackToWhiteTransition, angleFlag);
                    // A recorded segment changes the stored configuration, so it must be saved
                    // again.
                    configIsDirty = true;
                }
            }
        }

        /// <summary>
        /// Stores the motor driver firmware version on axes that have such a driver, checks it,
        /// then signals the waiter.
        /// </summary>
        void HandleMotionEventDriverFirmwareVersion(MotionAxes motionAxis, string version)
        {
            LogReceive(string.Format("{0}({1}, '{2}')", Utils45.GetNameOfCallingFunction(), motionAxis, version));
            var ax = AxisIndexToAxis(motionAxis) as IHasTechnosoftMotorDriver;
            if (ax != null) { ax.MotorDriverFirmareVersion = version; }

            // The last character of the version is compared against 'E'. An empty string is not
            // compared, and the error is reported after the version has been stored.
            if (version.Length > 0 && version[version.Length - 1] > 'E')
            {
                Utils.ReportError(new MotherboardException("Technosoft firmware version '" + version + "' does not seem appropriate", ApplicationErrors.ConfigurationErrorTechnosoftDriversWrongFirmware));
            }
            // Signalled even when the version was reported as an error, so the waiter does not
            // block on a rejected version.
            iposVersionEvent?.Set();
        }

        /// <summary>
        /// Stores the driver configuration version on axes that have a motor driver and signals the
        /// waiter, also when the axis does not match.
        /// </summary>
        void HandleMotionEventDriverConfigurationVersion(MotionAxes motionAxis, string versionConfiguration)
        {
            LogReceive(string.Format("{0}({1}, '{2}')", Utils45.GetNameOfCallingFunction(), motionAxis, versionConfiguration));
            var ax = AxisIndexToAxis(motionAxis) as IHasTechnosoftMotorDriver;
            if (ax != null) { ax.MotorDriverVersionConfiguration = versionConfiguration; }
            waitHandleIposApplicationId?.Set();
        }

        /// <summary>
        /// Records the direction the joystick is currently moving the axis; unknown axes are
        /// ignored.
        /// </summary>
        void HandleMotionEventJoystickMotionStateChanged(MotionAxes motionAxis, MotionDirection motionDirection)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, motionDirection));
            var axisLinear = AxisIndexToAxis(motionAxis);
            if (axisLinear == null) { return; }
            axisLinear.MotionDirection = motionDirection;
        }

        /// <summary>
        /// Stores the homing opto-sensor state and then releases the axis's own waiter, so the
        /// waiter always sees the new value.
        /// </summary>
        void HandleMotionEventHomingOpto(MotionAxes motionAxis, bool on)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), motionAxis, on));
            var ax = AxisIndexToAxis(motionAxis) as IHasTechnosoftMotorDriver;
            if (ax != null)
            {
                ax.HomingOpto = on;
                ax.WaitReadyHomingOpto?.Set();
            }
        }

        /// <summary>
        /// Only logs the map index and state; nothing is stored.
        /// </summary>
        void HandleMotionEventStageCalibrationMapEnabled(int mapIndex, bool on)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), mapIndex, on));
        }

        /// <summary>
        /// Clears the lower limit upon the press of a joystick button and re-acquires the lower limit
        /// upon the subsequent release. The re-acquisition is skipped if the alt-key was pressed
        /// (or clearing was requested) during the initial press.
        /// </summary>
        protected void LocallyHandleLowerLimitButtonPress(bool pressed, bool clearLowerLimit)
        {
            // Only the Z axis is involved; without one the button has no effect.
            var zAxis = AxisIndexToAxis(MotionAxes.Z);
            if (zAxis == null) { return; }

            // The lower limit can only be changed on a homed axis. The check comes before
            // clearLowerLimitPending is touched, so a rejected press leaves the pending flag as it
            // was.
            if (!zAxis.Homed)
            {
                Utils.ReportError(new WELRORA.CondorSigma.MustBeHomedException("Ignoring attempt to set lower limit (because z-axis has not yet been homed)"));
                return;
            }

            // Checked on every call, so holding Alt at release also skips re-acquisition. Trace:
            // press with Alt sets pending and clears the limit; the release then resets pending
            // and returns without SetLowerlimit.
            if (UtilsKeys.IsAltKeyPressed() || clearLowerLimit) { clearLowerLimitPending = true; }

            if (pressed)
            {
                ClearLowerLimit();
                return;
            }

            // The pending flag is consumed here, so the next press-release pair without Alt again
            // re-acquires the limit.
            if (clearLowerLimitPending)
            {
                clearLowerLimitPending = false;
                return;
            }

            // Reached only on a release with nothing pending: a plain press clears the limit, and
            // its release sets it again.
            SetLowerlimit();
        }

        #region  Button states for MainWindowTest2

        /// <summary>
        /// Each of the twelve button properties raises PropertyChanged only when its value really
        /// changes, so repeated press or release events do not cause extra GUI updates.
        /// </summary>
        public bool LeftButton1Pressed
        {
            get
            {
                return _leftButton1Pressed;
            }
            set
            {
                if (_leftButton1Pressed != value)
                {
                    _leftButton1Pressed = value;
                    OnPropertyChanged("LeftButton1Pressed");
                }
            }
        }

        public bool LeftButton2Pressed
        {
            get
            {
                return _leftButton2Pressed;
            }
            set
            {
                if (_leftButton2Pressed != value)
                {
                    _leftButton2Pressed = value;
                    OnPropertyChanged("LeftButton2Pressed");
                }
            }
        }

        public bool LeftButton3Pressed
        {
            get
            {
                return _leftButton3Pressed;
            }
            set
            {
                if (_leftButton3Pressed != value)
                {
                    _leftButton3Pressed = value;
                    OnPropertyChanged("LeftButton3Pressed");
                }
            }
        }

        public bool LeftButton4Pressed
        {
            get
            {
                return _leftButton4Pressed;
            }
            set
            {
                if (_leftButton4Pressed != value)
                {
                    _leftButton4Pressed = value;
                    OnPropertyChanged("LeftButton4Pressed");
                }
            }
        }

        public bool LeftButton5Pressed
        {
            get
            {
                return _leftButton5Pressed;
            }
            set
            {
                if (_leftButton5Pressed != value)
                {
                    _leftButton5Pressed = value;
                    OnPropertyChanged("LeftButton5Pressed");
                }
            }
        }

        public bool LeftButton6Pressed
        {
            get
            {
                return _leftButton6Pressed;
            }
            set
            {
                if (_leftButton6Pressed != value)
                {
                    _leftButton6Pressed = value;
                    OnPropertyChanged("LeftButton6Pressed");
                }
            }
        }

        public bool RightButton1Pressed
        {
            get
            {
                return _rightButton1Pressed;
            }
            set
            {
                if (_rightButton1Pressed != value)
                {
                    _rightButton1Pressed = value;
                    OnPropertyChanged("RightButton1Pressed");
                }
            }
        }

        public bool RightButton2Pressed
        {
            get
            {
                return _rightButton2Pressed;
            }
            set
            {
                if (_rightButton2Pressed != value)
                {
                    _rightButton2Pressed = value;
                    OnPropertyChanged("RightButton2Pressed");
                }
            }
        }

        public bool RightButton3Pressed
        {
            get
            {
                return _rightButton3Pressed;
            }
            set
            {
                if (_rightButton3Pressed != value)
                {
                    _rightButton3Pressed = value;
                    OnPropertyChanged("RightButton3Pressed");
                }
            }
        }

        public bool RightButton4Pressed
        {
            get
            {
                return _rightButton4Pressed;
            }
            set
            {
                if (_rightButton4Pressed != value)
                {
                    _rightButton4Pressed = value;
                    OnPropertyChanged("RightButton4Pressed");
                }
            }
        }

        public bool RightButton5Pressed
        {
            get
            {
                return _rightButton5Pressed;
            }
            set
            {
                if (_rightButton5Pressed != value)
                {
                    _rightButton5Pressed = value;
                    OnPropertyChanged("RightButton5Pressed");
                }
            }
        }

        public bool RightButton6Pressed
        {
            get
            {
                return _rightButton6Pressed;
            }
            set
            {
                if (_rightButton6Pressed != value)
                {
                    _rightButton6Pressed = value;
                    OnPropertyChanged("RightButton6Pressed");
                }
            }
        }

        /// <summary>
        /// Returns the state of the first button in the mask, checked in order from left 1 to 6 and
        /// then right 1 to 6. LeftButton_2 | RightButton_1 returns LeftButton2Pressed. A mask with
        /// no known button returns false.
        /// </summary>
        public bool GetJoyStickProperty(TesterInterface.JoystickButtons btns)
        {
            TesterInterface.JoystickButtons btns2 = btns;
            // The numeric button values are cast to JoystickButtons and used as bit masks; a match
            // needs every bit of that button to be set in the argument.
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_1)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_1)) return LeftButton1Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_2)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_2)) return LeftButton2Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_3)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_3)) return LeftButton3Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_4)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_4)) return LeftButton4Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_5)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_5)) return LeftButton5Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_6)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_6)) return LeftButton6Pressed;

            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_1)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_1)) return RightButton1Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_2)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_2)) return RightButton2Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_3)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_3)) return RightButton3Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_4)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_4)) return RightButton4Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_5)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_5)) return RightButton5Pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_6)) == ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_6)) return RightButton6Pressed;

            return false;
        }

        /// <summary>
        /// Unlike the getter, every button whose bits overlap the mask is set, so one call can
        /// update several properties.
        /// </summary>
        private void SetJoyStickProperty(TesterInterface.JoystickButtons btns, bool pressed)
        {
            TesterInterface.JoystickButtons btns2 = btns;
            if ((btns & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_1)) != 0) LeftButton1Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_2)) != 0) LeftButton2Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_3)) != 0) LeftButton3Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_4)) != 0) LeftButton4Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_5)) != 0) LeftButton5Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.LeftButton_6)) != 0) LeftButton6Pressed = pressed;

            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_1)) != 0) RightButton1Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_2)) != 0) RightButton2Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_3)) != 0) RightButton3Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_4)) != 0) RightButton4Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_5)) != 0) RightButton5Pressed = pressed;
            if ((btns2 & ((TesterInterface.JoystickButtons)TesterInterface.JoystickButtonsNumerical.RightButton_6)) != 0) RightButton6Pressed = pressed;
        }


        #endregion

        #region Implementation of joystick buttons 

        /// <summary>
        /// Press handling runs in this order: the virtual button mapping is stored before the event
        /// is signalled, so a waiter woken by joystickButtonPressedEvent reads the new value; then
        /// the functional handler runs, and BtnPressed subscribers are called last.
        /// </summary>
        void HandleJoysticksEventButtonPressed(TesterInterface.JoystickButtons btn)
        {
            string meth = Utils45.GetNameOfCallingFunction();
            LogReceive(string.Format("{0}('{1}')", meth, btn));

            if (!IgnoreJoystickButtons)
            {
                lastVirtualJoystickBtnsPressed = PhysicalJoystickButtons2VirtualJoystickButtons(btn);
                joystickButtonPressedEvent?.Set();
                JoystickButtonFunctionalityHandlerSingleton.Instance.HandleJoystickButtonPressedCommand(btn);
                BtnPressed?.Invoke(this, new WELRORA.CondorSigma.BtnPressedEventArgs(btn));
            }

            // Update the GUI even if ignoring the events.
            SetJoyStickProperty(btn, true);
        }

        /// <summary>
        /// The GUI state is updated before the ignore check, so the display follows the hardware
        /// even while button functions are turned off.
        /// </summary>
        void HandleJoysticksEventButtonReleased(TesterInterface.JoystickButtons btn)
        {
            string meth = Utils45.GetNameOfCallingFunction();
            LogReceive(string.Format("{0}('{1}')", meth, btn));

            // Update the GUI even if ignoring the events.
            SetJoyStickProperty(btn, false);

            if (IgnoreJoystickButtons) return;
            JoystickButtonFunctionalityHandlerSingleton.Instance.HandleButtonReleasedCommand(btn);
        }

        /// <summary>
        /// Updates the zero point of every parameter entry for this joystick axis, including
        /// duplicates.
        /// </summary>
        void HandleJoysticksEventZeroPoint(JoystickAxes joystickAxis, ushort zeroPointInADCounts)
        {
            string meth = Utils45.GetNameOfCallingFunction();
            LogReceive(string.Format("{0}({1}, {2} [AD Counts])", meth, joystickAxis, zeroPointInADCounts));

            if (JoystickParametersList != null)
            {
                foreach (var item in JoystickParametersList)
                {
                    if (item.JoystickAxis == joystickAxis)
                    {
                        item.ZeroPoint = zeroPointInADCounts;
                    }
                }
                // Marked dirty whenever the list exists, even if no entry matched the axis.
                configIsDirty = true;
            }

        }

        void HandleJoysticksEventJoystickValue(JoystickAxes joystickAxis, double value)
        {
        }

        #endregion


        #region Implementation of the force sensor

        /// <summary>
        /// Writes positions and force values into the bindable state. The positions apply only when
        /// at least three linear axes exist, with entries 0, 1 and 2 taken as X, Y and Z.
        /// </summary>
        void UpdateScreen(double xPos, double yPos, double zPos, double force, double forceCounts)
        {
            if (LinearAxes != null && LinearAxes.Count >= 3)
            {
                bool posChanged = true;
                byte i = 0;
                if (Math.Abs(LinearAxes[i].AbsPosition - xPos) > 0.00001) posChanged = true;
                LinearAxes[i].AbsPosition = xPos;

                i = 1;  if (Math.Abs(LinearAxes[i].AbsPosition - yPos) > 0.00001) posChanged = true;
                LinearAxes[i].AbsPosition = yPos;

                i = 2;  if (Math.Abs(LinearAxes[i].AbsPosition - zPos) > 0.00001) posChanged = true;
                LinearAxes[i].AbsPosition = zPos;

                // Listeners receive a freshly built position from GetPosition rather than the raw
                // arguments.
                if (posChanged) PositionChanged?.Invoke(this, new PositionChangedEventArgs(GetPosition(false, true)));
            }

            // Force values are updated even when there are too few axes to take the positions.
            CurrentForce = force;
            CurrentForceCount = forceCounts;
        }

        /// <summary>
        /// Turns one filtered force sample into a ForceGraphData record: rounds if low accuracy is
        /// on, applies the active sensor's calibration, updates the screen if asked, then stores
        /// the record and feeds the creep recorder.
        /// </summary>
        void HandleForceMeasurementsEventSampleCalibrated(UInt32 sampleIndex, double time, double xPos, double yPos, double zPos, double dFdt, float filteredForceCounts, bool updateScreen)
        {
            // A count above Int32.MaxValue is not a real sample; it only tells waiters that all
            // samples have arrived or that there was nothing to flush, so it is neither recorded
            // nor indexed.
            if (filteredForceCounts > Int32.MaxValue)
            {
                LogReceive(string.Format("{0}(Flush sentinel)", Utils45.GetNameOfCallingFunction()));
                waitSamplesArrivedOrNothingToFlush?.Set();

                return;
            }

            // Snaps the count to the middle of its 256-count bucket, truncating toward zero. 1000
            // gives 3 × 256 + 128 = 896; -1000 gives -896. Zero takes the else branch and becomes
            // -128.
            if (loAccuracy)
            {
                if (filteredForceCounts > 0) { filteredForceCounts = (int)(filteredForceCounts/256) * 256 + 128; }
                else { filteredForceCounts = (int)(filteredForceCounts/256) * 256 - 128; }
            }

            // Updated before the record is built, so it moves on even if storing the sample later
            // fails for lack of memory.
            lastForceSampleIndex = sampleIndex;

            try
            {
                var forceGraphData = new ForceGraphData()
                {
                    Index = sampleIndex,
                    Time = time,
                    xPos = xPos,
                    yPos = yPos,
                    zPos = zPos,
                    dFdt = dFdt,
                    RawForceCounts = filteredForceCounts,
                };

                mockLeadframeHandlingModule?.UpdateXPos(xPos);
                

                // Without an active sensor no calibration is applied, and Force keeps whatever
                // value a new ForceGraphData has.
                if (CurrentlyActiveSensor != null)
                {
                    var calibrationData = CurrentlyActiveSensor.CalibrationData;
                    var temperatureCalibrationData = CurrentlyActiveSensor.TemperatureCalibrationData;
                    if (temperatureCalibrationData != null)
                    {
                        // Temperature correction comes first, using the last known sensor
                        // temperature in AD counts; the main calibration is then applied to the
                        // corrected value.
                        var forceAfterTemperatureCorrection = temperatureCalibrationData.ApplyCalibration(filteredForceCounts, temperatureOfForceSensorInAdCounts);
                        forceGraphData.ForceWithoutCorrelationFactor = calibrationData.ApplyCalibration(forceAfterTemperatureCorrection);
                        forceGraphData.TemperatureOfForceSensorInAdCounts = temperatureOfForceSensorInAdCounts;
                    }
                    else
                    {
                        forceGraphData.ForceWithoutCorrelationFactor = calibrationData.ApplyCalibration(filteredForceCounts);
                    }

                    // Force is set equal to the uncorrelated force here; no correlation factor is
                    // applied in this path.
                    forceGraphData.Force = forceGraphData.ForceWithoutCorrelationFactor;
                }

                if (updateScreen) UpdateScreen(xPos, yPos, zPos, forceGraphData.Force, filteredForceCounts);

                AddForceGraphData(forceGraphData);
                // The creep recorder receives each stored sample together with the current sample
                // frequency.
                helperClassForRecordingCreep?.Update(forceGraphData, SampleFrequency);
            }
            catch (OutOfMemoryException ex)
            {
                // Logs the capacity and count of the sample list to show how large it had grown
                // when memory ran out; the sample is lost and processing goes on.
                Trace.WriteLine(string.Format("Memory shortage when adding a sample to a list with capacity {0} containing {1} entries", ForceGraphDatas.Capacity, ForceGraphDatas.Count));
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Raw samples take the same path as calibrated ones when positions arrive as encoder data.
        /// </summary>
        void HandleForceMeasurementsEventSampleRawPositionRaw(UInt32 sampleIndex, double time, int xPosCount, short xPosSin, short xPosCos, int yPosCount, short yPosSin, short yPosCos, int zPosCount, short zPosSin, short zPosCos, double dFdt, float rawForceCounts, bool updateScreen)
        {
            HandleForceMeasurementsEventSampleCalibratedPositionRaw(sampleIndex, time, xPosCount, xPosSin, xPosCos, yPosCount, yPosSin, yPosCos, zPosCount, zPosSin, zPosCos, dFdt, rawForceCounts, updateScreen);
        }


        /// <summary>
        /// Converts raw encoder data (count plus sine and cosine) into X, Y and Z positions with
        /// each axis's CalcPosition, updates the screen and stores an extended record that keeps
        /// the raw encoder values.
        /// </summary>
        void HandleForceMeasurementsEventSampleCalibratedPositionRaw(UInt32 sampleIndex, double time, int xPosCount, short xPosSin, short xPosCos, int yPosCount, short yPosSin, short yPosCos, int zPosCount, short zPosSin, short zPosCos, double dFdt, float rawForceCounts, bool updateScreen)
        {
            // Logs only one sample in every 1000 unless verbose tracing is on: index 3000 is
            // logged, 3001 is not.
            if (tsLogTesterCommandsAndEvents.TraceVerbose || (0 == unchecked(sampleIndex % 1000)))
            {
                LogReceive(string.Format("{0}(sampleIndex = {1})", Utils45.GetNameOfCallingFunction(), sampleIndex));
            }

            lastForceSampleIndex = sampleIndex;

            if (LinearAxes != null && LinearAxes.Count >= 3)
            {
                // The first three linear axes must be AxisLinear instances, otherwise the cast
                // throws InvalidCastException.
                var ax = (AxisLinear)LinearAxes[0];
                var ay = (AxisLinear)LinearAxes[1];
                var az = (AxisLinear)LinearAxes[2];

                double xPos = ax.CalcPosition(xPosCount, xPosSin, xPosCos);
                double yPos = ay.CalcPosition(yPosCount, yPosSin, yPosCos);
                double zPos = az.CalcPosition(zPosCount, zPosSin, zPosCos);
                UpdateScreen(xPos, yPos, zPos, dFdt, rawForceCounts);

                try
                {
                    var forceGraphData = new ForceGraphDataExtended()
                    {
                        Index = sampleIndex,
                        Time = time,
                        xPos = xPos,
                        yPos = yPos,
                        zPos = zPos,
                        dFdt = dFdt,

                        XPosCount = xPosCount,
                        XPosSin = xPosSin,
                        XPosCos = xPosCos,

                        YPosCount = yPosCount,
                        YPosSin = yPosSin,
                        YPosCos = yPosCos,

                        ZPosCount = zPosCount,
                        ZPosSin = zPosSin,
                        ZPosCos = zPosCos
                    };
                    AddForceGraphData(forceGraphData);
                }
                catch (OutOfMemoryException ex)
                {
                    Utils.HandleException(ex, false);
                }

                // Inside the axis branch, so the flush waiter is only released when the positions
                // could be processed.
                waitSamplesArrivedOrNothingToFlush?.Set();
            }
        }

        /// <summary>
        /// Logs the exceeded limit and the measured force as counts, as newtons (the value
        /// GetForceFromADCCounts returns) and as gram-force (that value divided by
        /// NewtonPerGramForce), then raises the tool-protection flag and signals its waiter.
        /// </summary>
        void HandleForceMeasurementsEventForceLimitExceededADCCounts(UInt32 sampleIndex, double limitADCCounts, double forceMUSensorADCCounts)
        {
            var limitMilliGramFarce = GetForceFromADCCounts(limitADCCounts);
            var maxForceMilliGramFarce = GetForceFromADCCounts(forceMUSensorADCCounts);

            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, forceLimit = {2:F0} [ADC counts] (= {3:F4} [N]) (= {4:F2} [gf]), maxForce = {5:F0} [ADC counts] (= {6:F4} [N]) (= {7:F2} [gf]))", Utils45.GetNameOfCallingFunction(), sampleIndex, limitADCCounts, limitMilliGramFarce, limitMilliGramFarce / SiUnitsBase.NewtonPerGramForce, forceMUSensorADCCounts, maxForceMilliGramFarce, maxForceMilliGramFarce / SiUnitsBase.NewtonPerGramForce));

            ToolProtectionErrorForceSensor = true;
            toolprotectFromForceSensorEvent?.Set();
        }

        /// <summary>
        /// Clears the tool-protection flag set when the force limit was exceeded and releases the
        /// code waiting for the revocation.
        /// </summary>
        void HandleForceMeasurementsEventForceLimitExceededRevokedADCCounts(UInt32 sampleIndex, double limitADCCounts, double forceADCCounts)
        {
            var limitMilliGramFarce = GetForceFromADCCounts(limitADCCounts);
            var maxForceMilliGramFarce = GetForceFromADCCounts(forceADCCounts);
            // A reported limit equal to this special value means no limit is active, so the log
            // shows "<unlimited>" instead of a converted number.
            if (limitADCCounts == forceLimitUnlimitedAsReportedBackByEventForceLimitExceededRevoked)
            {
                LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, forceLimit = <unlimited>, maxForce = {2:F0} [ADC counts] (= {3:F2} [N]) (= {4:F2} [gf]))", Utils45.GetNameOfCallingFunction(), sampleIndex, forceADCCounts, maxForceMilliGramFarce, maxForceMilliGramFarce / SiUnitsBase.NewtonPerGramForce));
            }
            else
            {
                LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}(sampleIndex = {1}, forceLimit = {2:F0} [ADC counts] (= {3:F2} [N]) (= {4:F0} [gf]), maxForce = {5:F0} [ADC counts] (= {6:F2} [N]) (= {7:F2} [gf]))", Utils45.GetNameOfCallingFunction(), sampleIndex, limitADCCounts, limitMilliGramFarce, limitMilliGramFarce / SiUnitsBase.NewtonPerGramForce, forceADCCounts, maxForceMilliGramFarce, maxForceMilliGramFarce / SiUnitsBase.NewtonPerGramForce));
            }

            ToolProtectionErrorForceSensor = false;
            waitReadyRevokeForceLimit.Set();
        }
        #endregion
    }
}
