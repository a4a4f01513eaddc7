/*
 * Handles commands received by the simulated physical tester. Most handlers only log the command
 * and its arguments through LogReceive, converting SI values to µm, mm/s or µm/s so they are easy
 * to read. A few also change simulator state: the move-preparation flag, the force limits, the
 * message index, the sample frequency, the motion control and a filter being assembled. Others
 * answer at once with simulated events, or with an error event when a requested event group is not
 * simulated. Filter coefficients arrive in order: a start command creates a FilterParameters
 * holder, chunk commands fill it, and the end command traces it and drops it.
 */
namespace WELRORA.CoreCondorSigmaSimulator
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using System.Xml.Serialization;

    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.TesterInterface;
    using ApplicationId = WELRORA.TesterInterface.ApplicationId;
    using System.Timers;
    using Timer = System.Timers.Timer;

    #region --- //////////// SimulateCondor:: - class ---

    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable // Physical tester simulation
    {
        #region --- //////////// SimulateCondor:: - private members ---

        #region ....____ SimulateCondor:: - private members motion ___....

        /// <summary>
        /// Only logs the axis and factor, so the simulated encoder is left unchanged. The invariant
        /// culture keeps '.' as the decimal separator whatever the machine's locale is.
        /// </summary>
        private void HandleCommandMotionApplyEncoderCalibrationFactor(MotionAxes motionAxis, double calibrationFactor)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "({0}, calibrationFactor = {1})", motionAxis, calibrationFactor));
        }

        /// <summary>
        /// Only logs the feed-forward gains; no motion parameter is stored.
        /// </summary>
        private void HandleCommandMotionSetFeedForwardParamsPerAxis(MotionAxes motionAxis, double accelerationGain, double velocityGain)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(axis = {0}, accelerationGain = {1}, velocityGain = {2})", motionAxis, accelerationGain, velocityGain));
        }

        /// <summary>
        /// Only logs the table size. No map is allocated here, so the later SetXYTableMapValue
        /// calls are logged but not collected.
        /// </summary>
        private void HandleCommandMotionStartTransmissionOfXYTableMapValues(uint columns, uint rows)
        {
            LogReceive(string.Format(Utils45.GetNameOfCallingFunction() + "(rows: {0}, columns: {1})", columns, rows));
        }
        private void HandleCommandMotionStartTransmissionOfXYTableMapValuesEx(uint columns, uint rows, uint index)
        {
            LogReceive(string.Format(Utils45.GetNameOfCallingFunction() + "(rows: {0}, columns: {1}, index: {2})", columns, rows, index));
        }

        /// <summary>
        /// Positions and offsets are given in metres and logged in µm with one decimal, e.g. an
        /// xPos of 0.0000123 m is shown as 12.3.
        /// </summary>
        private void HandleCommandMotionSetXYTableMapValue(uint column, uint row, double xPos, double yPos, double xOffset, double yOffset)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(row: {0}, columns {1}, xPos: {2:F1} [µm], yPos: {3:F1} [µm], xOffset: {4:F1} [µm], yOffset: {5:F1} [µm])", column, row, xPos * 1e6, yPos * 1e6, xOffset * 1e6, yOffset * 1e6));
        }

        private void HandleCommandMotionStopTransmissionOfXYTableMapValues()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
        }

        private void HandleCommandMotionEnableXYTableMap(bool enable)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable: {0})", enable));
        }
        private void HandleCommandMotionEnableStageCalibrationMapEx(bool enable, uint index)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable: {0}, index: {1})", enable, index));
        }

        /// <summary>
        /// Only logs the request; no debug data is produced in response.
        /// </summary>
        private void HandleCommandMotionEnableDebugLoggingToPc(bool enable)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable: {0})", enable));
        }

        /// <summary>
        /// Currents are logged in amperes with two decimals and are not stored.
        /// </summary>
        private void HandleCommandMotionSetMotorCurrentStages(double currentXaxis, double currentYaxis, double currentZaxis)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(" + "currentXaxis = {0:F2} [A], currentYaxis = {1:F2} [A], currentZaxis = {2:F2} [A])", currentXaxis, currentYaxis, currentZaxis));
        }

        private void HandleCommandMotionSetStandbyMotorCurrentStages(double currentXaxis, double currentYaxis, double currentZaxis)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(" + "currentXaxis = {0:F2} [A], currentYaxis = {1:F2} [A], currentZaxis = {2:F2} [A])", currentXaxis, currentYaxis, currentZaxis));
        }

        private void HandleCommandMotionEnableRolloutDistance(bool enable, double rolloutDistance, double rolloutSpeed)
        {
            // The distance is given in metres and logged in µm, and the speed is given in m/s and
            // logged in mm/s; e.g. 0.002 m/s is shown as 2.
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(" + "enable = {0}, rolloutDistance = {1} [µm], rolloutSpeed = {2} [mm/s])", enable, rolloutDistance * 1e6, rolloutSpeed * 1e3));
        }

        /// <summary>
        /// Puts the simulator into or out of the move-preparation phase. ExecuteMoves ends that
        /// phase.
        /// </summary>
        private void HandleCommandMotionPrepareMoves(bool prepare)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(" + "prepare = {0})", prepare));
            this.movesAreBeingPrepared = prepare;
        }

        private void HandleCommandMotionExecuteMoves()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            // Executing ends preparation, so the flag is cleared even when PrepareMoves(true) was
            // never received.
            this.movesAreBeingPrepared = false;
        }

        #endregion    //////////  SimulateCondor:: - private members motion  ///////////

        #region ....____ SimulateCondor:: - private members joysticks ___....

        /// <summary>
        /// Only logs the request; no subscription is recorded, so no joystick events follow from
        /// it.
        /// </summary>
        private void HandleCommandJoysticksSubscribeToEvent(JoystickAxes joystickAxis, eventGroupJoysticks evnt, bool enabled)
        {
            LogReceive(string.Format("{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction(), joystickAxis, evnt, enabled));
        }

        private void HandleCommandJoysticksSendEventOnce(JoystickAxes joystickAxis, eventGroupJoysticks evnt)
        {
            // No joystick event group is answered on request, so every call ends in an
            // ErrorEventRequestedNotImplemented event that carries the group name.
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), joystickAxis, evnt));

            // --- ICD:
            // --- 5 = NO_EVTS = 0x0005000n channel not available (wrong request)
            SendGenericEventErrorOccurred(errorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
        }

        private void HandleCommandJoysticksSetZeroPointJoystick(JoystickAxes joystickAxis, ushort zeroPointInADCounts)
        {
            LogReceive(string.Format("{0}({1}, zeroPoint = {2} [AD Counts])", Utils45.GetNameOfCallingFunction(), joystickAxis, zeroPointInADCounts));
        }

        /// <summary>
        /// Calibration is simulated by reporting fixed zero points at once, 1000 to 1003 for the
        /// four axes. This happens whether start is true or false.
        /// </summary>
        private void HandleCommandJoysticksCalibrateAll(bool start)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), start));
            SendJoysticksEventZeroPoint(JoystickAxes.RightJoystick_LeftRight, 1000);
            SendJoysticksEventZeroPoint(JoystickAxes.LeftJoystick_LeftRight, 1001);
            SendJoysticksEventZeroPoint(JoystickAxes.LeftJoystick_DownUp, 1002);
            SendJoysticksEventZeroPoint(JoystickAxes.RightJoystick_DownUp, 1003);
        }

        private void HandleCommandJoysticksSimulateButtonPress(JoystickButtons btns)
        {
            LogReceive(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), btns));
            // Only a press is reported; no release event follows.
            SendJoystickBtnsPressed(btns);
        }

        private void HandleCommandJoysticksSimulateButtonPressOrRelease(JoystickButtons btns, bool pressed)
        {
            LogReceive(string.Format("{0}('{1}', pressed={2})", Utils45.GetNameOfCallingFunction(), btns, pressed));
            // Chooses between the pressed and the released event for the same button set.
            if (pressed)
            {
                SendJoystickBtnsPressed(btns);
            }
            else
            {
                SendJoystickBtnsReleased(btns);
            }
        }

        /// <summary>
        /// Only logs the profile; the zero point, dead zone and the polynomial factors f3..f0 are
        /// not stored.
        /// </summary>
        private void HandleCommandSetProfileParameters(JoystickAxes joystickAxis, ushort zeroPoint, double deadZoneFractionOfJoystickAxisRange,
                                      double f3, double f2, double f1, double f0)
        {
            LogReceive(string.Format("{0}({1}, zeroPoint = {2} [AD Counts], deadZone = {3}, {4}, {5}, {6}, {7} [fraction of joystickAxis range])"
                , Utils45.GetNameOfCallingFunction(), joystickAxis, zeroPoint, deadZoneFractionOfJoystickAxisRange, f3, f2, f1, f0));
        }

        #endregion    //////////  SimulateCondor:: - private members joysticks  ///////////

        #region ....____ SimulateCondor:: - private members messages/forces ___....

        /// <summary>
        /// Only logs the request; subscriptions are not recorded.
        /// </summary>
        private void HandleCommandForceMeasurementsSubscribeToEvent(eventGroupForceMeasurements evnt, bool enabled)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), evnt, enabled));
        }

        private void HandleCommandForceMeasurementsSendEventOnce(eventGroupForceMeasurements evnt)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));

            // Only CurrentIndex is answered, with the current messageIndex. Every other group gets
            // the not-implemented error event.
            switch (evnt)
            {
                case eventGroupForceMeasurements.CurrentIndex: SendForceMeasurementsEventCurrentIndex(messageIndex); break;
                default:
                    // --- ICD:
                    // --- 5 = NO_EVTS = 0x0005000n channel not available (wrong request)
                    SendGenericEventErrorOccurred(errorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
                    break;
            }
        }

        /// <summary>
        /// Stores the tool-protection limit and derives the temporary limit as 10% higher, e.g.
        /// 2000 counts gives 2200. It then confirms the new limit with an event whose second
        /// argument is 0.
        /// </summary>
        private void HandleCommandForceMeasurementsSetForceLimitADCCounts(double forceLimitADCCounts)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "({0} [ADC counts])", forceLimitADCCounts));
            this.ToolProtectionForceLimitADCCounts = forceLimitADCCounts;
            this.TemporaryForceLimitADCCounts = this.ToolProtectionForceLimitADCCounts * 1.1; 

            this.SendForceMeasurementsEventMeasurementUnitForceLimitSetADCCounts(ToolProtectionForceLimitADCCounts, 0);
        }

        private void HandleCommandForceMeasurementsResetIndex()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            // The next simulated sample events count from 0 again.
            this.messageIndex = 0;
        }

        private void HandleCommandForceMeasurementsEnableFilter(FilteredSignal filteredSignal, bool enable)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), filteredSignal, enable));
        }

        /// <summary>
        /// Both lists must be non-null, because their counts are read for the log. The
        /// FilterParameters built here are only traced and are not kept.
        /// </summary>
        private void HandleCommandForceMeasurementsSetFilterCoefficient(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, IList<double> nullPoints, IList<double> poles)
        {
            LogReceive(string.Format("{0}({1}, {2}, {3} null points, {4} poles)", Utils45.GetNameOfCallingFunction(), filteredSignal, dspFilterDefinedByCoefficientsType, nullPoints.Count, poles.Count));
            Trace.WriteLine(new FilterParameters(filteredSignal, dspFilterDefinedByCoefficientsType, nullPoints, poles).ToString());
        }

        /// <summary>
        /// Starts a chunked coefficient transfer. It allocates a holder for the announced counts
        /// and replaces any transfer that was not finished.
        /// </summary>
        void HandleCommandForceMeasurementsStartTransmittingFilterCoefficients(FilteredSignal filteredSignal, DspFilterDefinedByCoefficientsType dspFilterDefinedByCoefficientsType, int nrOfNumeratorCoefficients, int nrOfDenominatorCoefficients)
        {
            LogReceive(string.Format("{0}({1}, {2}, {3} null points, {4} poles)", Utils45.GetNameOfCallingFunction(), filteredSignal, dspFilterDefinedByCoefficientsType, nrOfNumeratorCoefficients, nrOfDenominatorCoefficients));
            filterParameters = new FilterParameters(filteredSignal, dspFilterDefinedByCoefficientsType, nrOfNumeratorCoefficients, nrOfDenominatorCoefficients);
        }

        /// <summary>
        /// Copies one chunk into the numerator array, starting at index first. Chunks are ignored
        /// when no transfer was started or the last one was already ended.
        /// </summary>
        void HandleCommandForceMeasurementsSendingFilterNumeratorCoefficients(IList<double> coefficients, int first, int size)
        {
            LogReceive(string.Format("{0}(first = {1}, size = {2})", Utils45.GetNameOfCallingFunction(), first, size));
            if (filterParameters == null) return;
            for (int i = 0; i < size; ++i)
            {
                // Writes stop at the announced count. For example, with 5 numerator coefficients,
                // first = 3 and size = 4, only indices 3 and 4 are written before returning.
                // Coefficients must hold at least as many entries as are written.
                if (i + first >= filterParameters.nrNumeratorCoefs) return;
                filterParameters.numeratorCoefs[i + first] = coefficients[i];
            }
        }

        /// <summary>
        /// Works like the numerator handler, but fills the denominator array and is bounded by
        /// nrDenominatorCoefs.
        /// </summary>
        void HandleCommandForceMeasurementsSendingFilterDenominatorCoefficients(IList<double> coefficients, int first, int size)
        {
            LogReceive(string.Format("{0}(first = {1}, size = {2})", Utils45.GetNameOfCallingFunction(), first, size));
            if (filterParameters == null) return;
            for (int i = 0; i < size; ++i)
            {
                // Stops at the announced denominator count, so extra entries in the chunk are
                // dropped.
                if (i + first >= filterParameters.nrDenominatorCoefs) return;
                filterParameters.denominatorCoefs[i + first] = coefficients[i];
            }
        }

        /// <summary>
        /// Finishes the transfer by tracing the collected coefficients. Chunks that arrive
        /// afterwards are ignored until a new start command.
        /// </summary>
        void HandleCommandForceMeasurementsEndTransmittingFilterCoefficients()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            if (filterParameters != null)
            {
                Trace.WriteLine(filterParameters.ToString());
                // Clearing the holder makes a repeated end command do nothing.
                filterParameters = null;
            }
        }

        /// <summary>
        /// Only logs the gain.
        /// </summary>
        private void HandleCommandForceMeasurementsSetNullTrackingFeedbackGain(double gain)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), gain));
        }

        private void HandleCommandForceMeasurementsEnableNullTrackingMovingAverage(bool enable)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), enable));
        }

        private void HandleCommandForceMeasurementsPrimeFilter(FilteredSignal filteredSignal)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), filteredSignal));
        }

        /// <summary>
        /// Only logs the margin fraction and the enable flag.
        /// </summary>
        private void HandleCommandForceMeasurementsSetNullTrackingMargin(double fraction, bool enable)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "({0}, {1})", fraction, enable));
        }

        /// <summary>
        /// Whether enable is true or false, a lift is reported at once at the current messageIndex
        /// with all measured values zero. The threshold has no effect on it.
        /// </summary>
        private void HandleCommandForceMeasurementsEnableLiftDetection(bool enable, double threshold)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, threshold = {1} [ADCounts/s])", enable, threshold));
            SendForceMeasurementsEventLiftDetected(messageIndex, true, 0, 0, 0, 0, 0);
        }

        private void HandleCommandForceMeasurementsEnableLiftDetectionExtended(bool enable, double startThresholdInCounts, double minTimeAboveStartThresholdInS, double endThresholdInCounts, double minTimeBelowEndThresholdInS)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, startThreshold = {1} [ADCounts], minTimeAboveStartThreshold = {2} [s], endThresholdInCounts = {3} [ADCounts], minTimeBelowEndThreshold = {4} [s])", enable, startThresholdInCounts, minTimeAboveStartThresholdInS, endThresholdInCounts, minTimeBelowEndThresholdInS));
            // Like the simple variant, this reports a lift at once; none of the thresholds or
            // minimum times are checked.
            SendForceMeasurementsEventLiftDetected(messageIndex, true, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// All axes are stopped first, so the end-of-test event is sent only after the stop command
        /// has been handled.
        /// </summary>
        private void HandleCommandStopMeasurementGracefully()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            this.HandleCommandMotionStop(MotionAxes.All);
            this.SendForceMeasurementsEventEndOfTest(this.messageIndex);
        }

        private void HandleCommandForceMeasurementsEnableNonDestructiveADCCounts(bool enable, double holdForceADCCounts)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, holdForce={1} [ADC Counts])", enable, holdForceADCCounts));
        }

        private void HandleCommandForceMeasurementsEnableFallback(bool enable, double forceThreshold)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, forceThreshold={1} [N])", enable, forceThreshold));
        }

        private void HandleCommandForceMeasurementsEnableFallbackADCCounts(bool enable, double forceThresholdADCCounts, bool expectNegativeForces)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, forceThreshold={1} [ADC Counts], expectNegativeForces = {2})", enable, forceThresholdADCCounts, expectNegativeForces));
        }

        /// <summary>
        /// Sends one calibrated sample with every value at its type's maximum. The post-increment
        /// uses the current messageIndex for this sample and then advances it by one.
        /// </summary>
        private void HandleCommandForceMeasurementsFlush()
        {
            LogReceive(Utils45.GetNameOfCallingFunction());
            SendForceMeasurementsEventSampleCalibrated(messageIndex++, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, float.MaxValue);
        }

        /// <summary>
        /// Only logs the PID parameters; no controller is simulated.
        /// </summary>
        private void HandleForceMeasurementsNonDestructivePidSetParams(double p, double i, double d, double threshold)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(p = {0}, i = {1}, d = {2}, threshold = {3} [N])", p, i, d, threshold));
        }

        private void HandleForceMeasurementsNonDestructivePidEnable(bool enable, double forceTarget, double forceMargin, bool oneShot)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, Utils45.GetNameOfCallingFunction() + "(enable = {0}, forceTarget = {1} [ADC counts], forceMargin = {2} [ADC counts], oneShot = {3})", enable, forceTarget, forceMargin, oneShot));
            // Echoes the enable state back with a first argument of 0, whatever the target, margin
            // or one-shot values are.
            SendForceMeasurementsEventNonDestructivePidEnabled(0, enable);
        }
        #endregion    //////////  SimulateCondor:: - private members messages/forces  ///////////

        #region ....____ SimulateCondor:: - private members configuration ___....

        /// <summary>
        /// Only logs the request; no subscription is stored.
        /// </summary>
        private void HandleCommandConfigurationSubscribeToEvent(eventGroupConfiguration evnt, bool enabled)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), evnt, enabled));
        }

        private void HandleCommandConfigurationSendEventOnce(eventGroupConfiguration evnt)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), evnt));

            // Answers a one-time request for a configuration event. Groups not listed get the
            // not-implemented error event.
            switch (evnt)
            {
                case eventGroupConfiguration.ProtocolVersionInfo:
                    // The 32-bit version is split into its high and low 16-bit halves. For
                    // example, 0x00020005 is sent as (2, 5). The ushort cast keeps only the low
                    // half.
                    SendConfigurationEventProtocolVersionInfo((ushort)(ProtocolVersion >> 16), (ushort)ProtocolVersion); break;
                case eventGroupConfiguration.SoftwareVersionInfo:
                    SendConfigurationEventSoftwareVersionInfo((ushort)(SoftwareVersion >> 16), (ushort)SoftwareVersion); break;
                case eventGroupConfiguration.SampleFrequency:
                    SendConfigurationEventSampleFrequency(this.SampleFrequency); break;
                case eventGroupConfiguration.EepromConfig:
                    // Delegates to the EEPROM handler for the chip that holds the tester
                    // configuration. That handler writes its own log line as well.
                    this.HandleCommandConfigurationGetEepromConfig(DspChip.EepromAssignedToTesterConfiguration); break;
                case eventGroupConfiguration.BuildTime: 
                    this.HandleCommandConfigurationGetBuildTime(); break;
                case eventGroupConfiguration.JoystickMappingEnabled:
                    this.HandleCommandConfigurationGetJoystickMappingEnabled(); break;
                case eventGroupConfiguration.CurrentlyRunningApplication:
                    // Always reports that the DSP application image is running.
                    SendConfigurationEventCurrentlyRunningApplication(FlashImageLocation.DspApp, ApplicationId.Application); break;
                case eventGroupConfiguration.CurrentlyRunningMotionControl:
                    SendConfigurationEventCurrentlyRunningMotionControl(this.motionControl); break;
                case eventGroupConfiguration.UsbDriverVersion:
                    // Always reports USB driver version 1.
                    SendConfigurationEventUsbDriverVersion(1); break;
                default:
                    // --- ICD:
                    // --- 5 = NO_EVTS = 0x0005000n channel not available (wrong request)
                    SendGenericEventErrorOccurred(errorEnums.ErrorEventRequestedNotImplemented, evnt.ToString());
                    break;
            }
        }

        /// <summary>
        /// Executed when GUI is started and connects to a physical tester. Sends the reply to the initialization
        /// request and starts or resumes the motion simulation.
        /// </summary>
        private void HandleCommandConfigurationInitialize() // RE-INIT
        {
            LogReceive(Utils45.GetNameOfCallingFunction());

            // The initialize reply goes out before the motion simulation starts or resumes.
            SendInitializeReply();

            StartOrResumeMotionSimulation();
        }

        /// <summary>
        /// Same as HandleCommandConfigurationInitialize, but also sets the motion control and reports it back.
        /// </summary>
        private void HandleCommandConfigurationInitializeExtended(MotionControl motionControl)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), motionControl));
            // Stored before anything is sent, so the CurrentlyRunningMotionControl event below and
            // later one-time requests for that group report the new value.
            this.motionControl = motionControl;

            SendInitializeReply();

            StartOrResumeMotionSimulation();

            // The chosen motion control is confirmed after the initialize reply.
            SendConfigurationEventCurrentlyRunningMotionControl(this.motionControl);
        }
        
        private void HandleCommandConfigurationExiting()
        {
            // Only logs the exit notice; the simulation keeps its state.
            LogReceive(Utils45.GetNameOfCallingFunction());
        }

        private void HandleCommandConfigurationSetSampleFrequency(double requestedSampleFrequency)
        {
            // The invariant culture keeps '.' as the decimal separator in the logged frequency.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), requestedSampleFrequency));
            RequestedSampleFrequency = requestedSampleFrequency;
            // The requested value is kept, but the frequency in use is capped at
            // maxSampleFrequency. For example, with a maximum of 10000, a request of 20000 sets
            // and reports 10000, while a request of 5000 is used unchanged.
            SampleFrequency = requestedSampleFrequency > maxSampleFrequency ? maxSampleFrequency : requestedSampleFrequency;
            SendConfigurationEventSampleFrequency(SampleFrequency);
            // The message index restarts at 0, so samples at the new rate are numbered from 0.
            this.messageIndex = 0;
        }

        private void HandleCommandConfigurationWorkAreaLimitsProfileParameters(MotionAxes motionAxis, double startDistanceAwayFromWorkareaLimit,
            double f3, double f2, double f1, double f0)
        {
            // The start distance is given in metres and logged in µm. The polynomial factors are
            // logged unchanged.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [µm], {3}, {4}, {5}, {6})", Utils45.GetNameOfCallingFunction(), motionAxis,
                startDistanceAwayFromWorkareaLimit * 1e6, f3, f2, f1, f0));
        }

        private void HandleCommandConfigurationSetMaxVelocityJoystick(MotionAxes motionAxis, double maxVelocity)
        {
            // The velocity is given in m/s and logged in whole µm/s.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F0} [µm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, maxVelocity * 1e6));
        }

        private void HandleCommandConfigurationSetJoystickMoveSkipVelocities(MotionAxes motionAxis, double startSkipVelocity, double endSkipVelocity)
        {
            // Both skip velocities are converted from m/s to whole µm/s for the log only.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F0} [µm/s], {3:F0} [µm/s])", Utils45.GetNameOfCallingFunction(), motionAxis, startSkipVelocity * 1e6, endSkipVelocity * 1e6));
        }

        private void HandleCommandConfigurationLimitJoystickMoveXYaxisIfZaxisIsInSpeedLimitZone(bool enable)
        {
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1})", Utils45.GetNameOfCallingFunction(), enable));
        }

        private void HandleCommandConfigurationSetJoystickWorkAreaLimits(MotionAxes motionAxis, double joystickWorkAreaMin, double joystickWorkAreaMax)
        {
            // The work-area limits are given in metres and logged in µm with one decimal.
            LogReceive(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2:F1} [µm], {3:F1} [µm])", Utils45.GetNameOfCallingFunction(), motionAxis, joystickWorkAreaMin * 1e6, joystickWorkAreaMax * 1e6));
        }

        /// <summary>
        /// Looks up the simulated store for a chip. Any exception from the lookup is passed to
        /// Utils.HandleException, and then a warning with the chip number is sent. Callers must
        /// then handle the null result.
        /// </summary>
        private IStore GetEepromSimulator(DspChip chip)
        {
            try
            {
                // A successful lookup returns here, so the warning below is sent only after a
                // failed lookup.
                return stores[chip];
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            SendMessageOneInteger(MessageTypes.Warning, errorEnums.ErrorNotYetCategorized, (int)chip, "GetEepromSimulator: DspChip %d not supported");
            return null;
        }

        /// <summary>
        /// The store is cleared only when the chip has one, but the cleared event is sent in both
        /// cases.
        /// </summary>
        private void HandleCommandConfigurationClearEeprom(DspChip chip)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
            var eeprom = GetEepromSimulator(chip);
            if (eeprom != null) eeprom.Clear();
            SendConfigurationEventEepromCleared(chip);
        }

        /// <summary>
        /// Reports CRCs, size and valid flag from the chip's store. A chip without a store is
        /// reported with every field 0.
        /// </summary>
        private void HandleCommandConfigurationGetEepromConfig(DspChip chip)
        {
            LogReceive(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), chip));
            var eeprom = GetEepromSimulator(chip);

            if (eeprom != null)
            {
                uint crcCalculated;
                uint crcRead;
                uint size;
                byte valid;
                eeprom.GetConfig(out crcCalculated, out crcRead, out size, out valid);
                // The event takes size before crcRead, which is a different order than GetConfig
                // returns them in.
                SendConfigurationEventEepromConfig(chip, crcCalculated, size, crcRead, valid);
            }
            else
            {
                SendConfigurationEventEepromConfig(chip, 0, 0, 0, 0);
            }
        }
        #endregion    //////////  SimulateCondor:: - private members configuration  ///////////

        #endregion    //////////  SimulateCondor:: - private members  ///////////
    }

    #endregion    //////////  SimulateCondor:: - class  ///////////
}
