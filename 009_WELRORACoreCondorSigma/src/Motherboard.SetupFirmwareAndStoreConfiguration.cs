/*
 * Drives the tester's connection lifecycle from this part of the Motherboard class. Setup attaches
 * the channel and reads the firmware version. It then sends a sequence of configuration,
 * subscription and initialization commands, many of them only when the firmware is new enough.
 * TearDown disposes the channels and clears deviceAttached so that Setup can run in full again.
 * Many calls send a request and block until the matching reply event arrives or a timeout expires;
 * a timeout is then retried, reported as expected, or left to end setup. XY table map data goes
 * out as a start/values/stop transmission, either once or once per stage position depending on
 * UseMultipleXYTableMapValues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using WELRORA.TesterInterface;
using WELRORA.SharedClasses;
using System.IO;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics.CodeAnalysis;
using WELRORA.SigmaInterfaces;
using WELRORA.PluggableDeviceFactory;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using System.Windows.Ink;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// This is the main class for accessing the Condor Sigma tester.
    /// </summary>
    public partial class Motherboard
        : SimpleINotifyPropertyChangedImplementation
        , IDataSender, IPluggableDevice
    {
        /// <summary>
        /// Returns the axis position after ClipPosition. With updateNowAndWait false it uses the
        /// cached AbsPosition and sends nothing to the device. Otherwise it first requests a fresh
        /// PositionLinear event and waits with a timeout value of 1.5.
        /// </summary>
        private double LinearAxisGetPosition(BaseAxisLinear axisLinear, bool updateNowAndWait)
        {
            if (!updateNowAndWait)
            {
                return axisLinear.ClipPosition(axisLinear.AbsPosition);
            }

            // Counts timeouts so the request is tried at most twice. The first timeout makes
            // nofTries 1, which is below 2, so it is reported as expected and the loop repeats.
            // The second timeout makes it 2 and is thrown to the caller.
            int nofTries = 0;
            for (; ; )
            {
                try
                {
                    // Once a timeout has set logGetPosition, every later request through this
                    // method is traced with the calling function and axis name.
                    if (logGetPosition)
                    {
                        Trace.WriteLine(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("LinearAxisGetPosition"), axisLinear.Name));
                    }
                    SendCommandMotionSendEventOnceSync(axisLinear.AxisId, eventGroupMotion.PositionLinear, axisLinear.WaitReadyGetPosition, "WaitReadyGetPosition", 1.5);
                    // AbsPosition is read only after the synchronous wait has returned without a
                    // timeout.
                    return axisLinear.ClipPosition(axisLinear.AbsPosition);
                }
                catch (ApplicationTimeoutException ex)
                {
                    // suppress consecutive messageboxes
                    logGetPosition = true;
                    string msg = String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("LinearAxisGetPosition"), axisLinear.Name);
                    if (++nofTries < 2)
                    {
                        // The first timeout is passed to the expected-exception handler instead of
                        // being thrown, and then the loop sends the request again.
                        Utils.HandleExpectedException(new ApplicationTimeoutException(msg, ex), false, false);
                        // now retry
                        continue;
                    }
                    // double time-out -> propagate error
                    throw new ApplicationTimeoutException(msg, ex);
                }
            }
        }

        /// <summary>
        /// Requests the current sample index and blocks on waitCurrentSampleIndex, then returns the
        /// _currentSampleIndex field as it stands once that wait has completed.
        /// </summary>
        public uint GetCurrentIndex()
        {
            SendCommandForceMeasurementSendEventOnceSync(eventGroupForceMeasurements.CurrentIndex, waitCurrentSampleIndex, "waitCurrentSampleIndex");
            return _currentSampleIndex;
        }

        /// <summary>
        /// Asks the device to flush its force measurements, then replaces the force graph list and
        /// the measurement event list with empty ones. A flush timeout is only reported as
        /// expected, so the lists are still cleared.
        /// </summary>
        public void ForceGraphDataClear()
        {
            Utils45.LogFunctionCall(this, "ForceGraphDataClear");
            try
            {
                SendCommandForceMeasurementsFlushSync();
            }
            catch (ApplicationTimeoutException ex)
            {
                Utils.HandleExpectedException(ex, false, false);
            }

            // Firmware at or above minimumVersionAutoResetIndex gets no explicit index reset here.
            // Older firmware is sent SendCommandForceMeasurementsResetIndex between logging the
            // old sample count and replacing the lists.
            if (VersionFirmware >= minimumVersionAutoResetIndex)
            {
                // Both lists are replaced inside syncObjectForceGraphData, so code taking the same
                // lock sees either the old pair or the new pair, never one of each.
                lock (syncObjectForceGraphData)
                {
                    if (ForceGraphDatas != null)
                    {
                        Trace.WriteLine(String.Format("{0} measurement samples", ForceGraphDatas.Count));
                    }
                    else
                    {
                        Trace.WriteLine("measurement samples = null");
                    }

                    // create new instance, so that controls observing the property can refresh (INotifyPropertyChange is not used)
                    ForceGraphDatas = new List<ForceGraphData>();
                    MeasurementEvents = new List<IMeasurementEvent>();
                }
            }
            else
            {
                lock (syncObjectForceGraphData)
                {
                    if (ForceGraphDatas != null)
                    {
                        Trace.WriteLine(String.Format("{0} measurement samples", ForceGraphDatas.Count));
                    }
                    else
                    {
                        Trace.WriteLine("measurement samples = null");
                    }
                }

                // The reset is sent outside the lock, so samples may still be added while it is in
                // flight. The lock block below replaces the lists afterwards and drops anything
                // added before the reset finished.
                SendCommandForceMeasurementsResetIndex();
                // the program must detect the reset, in case a sample has been stored in the meanwhile
                lock (syncObjectForceGraphData)
                {
                    // create new instance, so that controls observing the property can refresh (INotifyPropertyChange is not used)
                    ForceGraphDatas = new List<ForceGraphData>();
                    MeasurementEvents = new List<IMeasurementEvent>();
                }
            }
        }

        /// <summary>
        /// Runs the whole device initialization under syncObjectSetup and returns at once if
        /// deviceAttached is already set, so repeated calls do nothing until TearDown clears the
        /// flag. Cancellation is checked between the major phases. A TimeoutException marks the
        /// communication as failed and is reported rather than thrown.
        /// </summary>
        public virtual void Setup(CancellationToken cancellationToken, bool deviceDetected)
        {
            lock (syncObjectSetup)
            {
                try
                {
                    if (deviceAttached)
                    {
                        return; // already initialized
                    }
                    // Data structures and digital IO are prepared before the channel is attached.
                    // deviceAttached is set only after AttachChannel returns, so a failure in
                    // these first steps leaves it false and a later call starts again from the
                    // beginning.
                    InitDataStructs();
                    cancellationToken.ThrowIfCancellationRequested(); ;
                    InitializeDigitalIO();

                    AttachChannel(deviceDetected);
                    deviceAttached = true;

                    // Asynchronous head-attached messages are ignored for the rest of setup. The
                    // finally block clears the flag on every exit path, including the early return
                    // after a firmware update.
                    ignoreAsyncHeadAttachedMessages = true;

                    // The watchdog timer is created only once per instance and is reused by later
                    // Setup runs.
                    if (communicationWatchdogTimer == null)
                    {
                        // The callback raises CommunicationErrorNoDataFromDsp only while
                        // SampleFrequency is above 0.4, so at lower frequencies a firing timer
                        // reports nothing. Exceptions are handled inside because an exception
                        // escaping a System.Threading.Timer callback would be unhandled on a
                        // thread-pool thread.
                        communicationWatchdogTimer = new Timer((o) =>
                        {
                            try
                            {
                                if (SampleFrequency > 0.4)
                                {
                                    CommunicationErrorNoDataFromDsp = true; // will get this notification if we have samples enabled
                                }
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        });
                    }
                    // Arms the timer as a one-shot: it fires once after communicationTimeoutTime
                    // seconds, and the infinite period means it does not repeat unless Change is
                    // called again.
                    communicationWatchdogTimer.Change(TimeSpan.FromSeconds(communicationTimeoutTime), Timeout.InfiniteTimeSpan);

                    const string prefix = "Setup ";
                    // progress numbers the reported steps in order. A step skipped by a version or
                    // setting check uses no number, so the same step can carry different numbers
                    // on different devices.
                    long progress = 0;
                    // Only protocol versions above 2 request a switch. The setting is split into
                    // its high and low 16-bit halves, so a value of 0x00030001 is sent as 3 and 1.
                    // A timeout is swallowed and setup continues on the current protocol.
                    if (Settings.Default.ProtocolVersion > 2)
                    {
                        // switch to newer protocol (no error if that protocol is not available)
                        try
                        {
                            Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Change protocol");
                            SendCommandConfigurationSwitchProtocolVersionSync(0, 2, (ushort)(Settings.Default.ProtocolVersion >> 16), (ushort)(Settings.Default.ProtocolVersion));
                        }
                        catch (ApplicationTimeoutException)
                        {
                        }
                    }

                    // get communication link running

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Requesting firmware version");
                    // everying that depends on the firmware version must be after this function call
                    VersionFirmware = GetVersionAsVersion();

                    // These feature requests depend on VersionFirmware having been set just above;
                    // each one is sent only when the firmware meets its own minimum.
                    if (VersionFirmware >= minimumVersionGetTimeSinceStartEtc)
                    {
                        SendCommandGenericGetTimeSinceStart();
                    }

                    if (VersionFirmware >= minimumVersionGetSigmaConfigurationFlags)
                    {
                        SendCommandGenericGetSigmaConfigurationFlagsSync();
                    }

                    // Firmware that is too old only produces a reported error here; setup carries
                    // on.
                    if (VersionFirmware < minimumVersionForTemperatureCompensation)
                    {
                        Utils.ReportError(new CoreCondorSigmaException(String.Format("Temperature compensation requires {0}", minimumVersionForTemperatureCompensation), ApplicationErrors.VersionException));
                    }

                    // default is USB_DRIVER_ST (actually this field was never initialized by legacy code)
                    usbDriverVersion = UsbDriverVersion.Unknown;
                    // usbDriverVersion was reset to Unknown just above and stays Unknown when the
                    // firmware is too old or the request times out.
                    if (VersionFirmware >= minimumVersionReportUsbDriver)
                    {
                        try
                        {
                            // update int to usbDriverVersion
                            SendCommandConfigurationSendEventOnceSync(eventGroupConfiguration.UsbDriverVersion, 1, 1);
                        }
                        catch (ApplicationTimeoutException ex)
                        {
                            Utils.HandleExpectedException(ex, false, false);
                        }
                    }

                    // reduce data traffic before sending any configuration settings as these trigger events as well
                    // we're not interested in it

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Reduce data traffic by minimizing sample frequency");
                    // Sampling is set to 0 before any configuration command to keep event traffic
                    // low. It is raised to SampleFrequencyScreenUpdate near the end of setup.
                    SetSampleFrequency(0);

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Reduce data traffic by unsubscribing to certain events");
                    SendCommandGenericSubscribeToEvent(eventGroupGeneric.Led, false);

                    if (InitializeOutputsAtStartupOrExit)
                    {
                        Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Switch off output ports");
                        SwitchOffAllOutputPorts();
                    }

                    // disable joystick update because it'll increase data traffic
                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Disable joysticks");
                    EnableJoysticks(false, false);

                    cancellationToken.ThrowIfCancellationRequested(); ;

                    // obtain/set global values that affect subsequent motions (Condor Sigma only)

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Retrieve configuration");

                    // SetConfiguration and GetAndCheckFunctionalityLimits each have their own
                    // catch, so a failure in one is reported and the other still runs.
                    try
                    {
                        SetConfiguration();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }

                    try
                    {
                        GetAndCheckFunctionalityLimits();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }

                    cancellationToken.ThrowIfCancellationRequested(); ;

                    // enable safety switches if required (Condor Sigma only)
                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Enable/disable safety switches");
                    // Each of the three safety switches is sent with its own setting. Firmware
                    // below minimumVersionEnableSafetySwitches receives no safety switch command
                    // at all.
                    if (VersionFirmware >= minimumVersionEnableSafetySwitches)
                    {
                        SendCommandGenericEnableSafetySwitch(1, EnableSafetySwitch1);
                        SendCommandGenericEnableSafetySwitch(2, EnableSafetySwitch2);
                        SendCommandGenericEnableSafetySwitch(3, EnableSafetySwitch3);
                    }

                    // initialize tester (Condor Sigma only)
                    if (VersionFirmware >= version_5_3)
                    {
                        // Version 5.3 and later use the extended initialization, which carries
                        // MotionControl. Only the older path reports a progress step.
                        SendCommandConfigurationInitializeExtendedSync(MotionControl);
                    }
                    else
                    {
                        Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Initalizing tester");
                        SendCommandConfigurationInitializeSync(3);
                    }

                    if (VersionFirmware >= version_5_1)
                    {
                        // The running application details are requested only while the image
                        // location or the application kind is still Unknown, so values already
                        // received are not asked for again.
                        if (ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.Unknown ||
                            KindOfCurrentlyRunningDspFirmware == ApplicationId.Unknown)
                        {
                            // retrieve firmware information string
                            SendCommandConfigurationSendEventOnceSync(eventGroupConfiguration.CurrentlyRunningApplication, 2, 1);
                        }
                    }

                    // Runs after initialization, so VersionFirmware is final here. Its own catch
                    // handles any failure without stopping setup.
                    CheckFirmwareVersion();

                    // Settings the firmware cannot support are reported and then downgraded.
                    // Multiple XY table maps are switched off, and ClosedLoopFeedForwardAndPID
                    // falls back to ClosedLoopSpeedControl, so later commands use the reduced
                    // mode.
                    if (UseMultipleXYTableMapValues && VersionFirmware < minimumVersionMultipleAxisXYTableMapEx)
                    {
                        Utils.ReportError(new CoreCondorSigmaException(String.Format("Disable '{0}' because DSP s.w. version '{1}' does not support it", nameof(UseMultipleXYTableMapValues), VersionFirmware), ApplicationErrors.UseMultipleXYTableMapValuesNoSupportedByThisVersion));
                        UseMultipleXYTableMapValues = false;
                    }

                    if (MotionControl == MotionControl.ClosedLoopFeedForwardAndPID && VersionFirmware < minimumVersionMotionControlExternalMotionPlatform)
                    {
                        Utils.ReportError(new CoreCondorSigmaException(String.Format("Cannot use '{0}' because DSP s.w. version '{1}' does not support it", nameof(MotionControl.ClosedLoopFeedForwardAndPID), VersionFirmware), ApplicationErrors.VersionException));
                        MotionControl = MotionControl.ClosedLoopSpeedControl;
                    }

                    // display summary of settings

                    Trace.WriteLine(GetSummaryOfMachine());

                    // automatic update in this case does not open the service screen...
                    if (CheckSoftwareVersion(5, 1) && !RunningCorrectFirmware())
                    {
                        // Two outcomes are possible when the wrong firmware is running. If
                        // ProgramAll3ImagesWhenRunningFromBootloaderLocation is set and
                        // RunningFromEmulator is true, the user may choose to program the
                        // firmware, after which the application shuts down; answering No lets
                        // setup continue. If that condition is false, the else branch below
                        // applies.
                        if (Settings.Default.ProgramAll3ImagesWhenRunningFromBootloaderLocation && RunningFromEmulator())
                        {
                            if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow("Program the firmware?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No))
                            {
                                InitiallyProgramFirmware();
                                var str = new System.Text.StringBuilder();
                                str.AppendLine("The Sigma firmware update has been completed");
                                str.AppendLine("Please power cycle the Sigma. ");
                                str.AppendLine("This application will now shutdown as well.");
                                Utils.MessageBoxImpl.MessageBoxShow(str.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                                WpfControlExtensions.ShutDownInUIThread();
                            }
                        }
                        else
                        {
                            // The user is told an update will run. OK starts it through the
                            // one-argument UpdateFirmware and returns from Setup with the
                            // remaining steps undone. Cancel lets setup continue on the current
                            // firmware.
                            var str = new System.Text.StringBuilder();
                            str.AppendLine(String.Format("Running from {0}", ImageLocationCurrentlyRunningDspFirmware));
                            str.Append("The firmware update will now be completed first. Please wait");
                            if (MessageBoxResult.OK == Utils.MessageBoxImpl.MessageBoxShow(str.ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK))
                            {
                                // null -> there is currently no dialog created
                                UpdateFirmware(null);
                                return;
                            }
                        }
                    }

                    // The bulk port is set up only when it is required and the protocol uses a
                    // separate bulk channel. A SerialPortException is reported either way and
                    // setup continues. From minimumVersionOneComport on it is treated as expected,
                    // and the new exception carries the original's inner exception.
                    if (IsBulkportRequired() && communicationprotocolSeparateChannelForBulk)
                    {
                        try
                        {
                            SetupBulkPort();
                        }
                        catch (WELRORA.SharedClasses.SerialPortException spe)
                        {
                            if (VersionFirmware >= minimumVersionOneComport)
                            {
                                Utils.HandleExpectedException(new WELRORA.SharedClasses.SerialPortException($"No bulk port available. " +
                                    $"That may be OK if the firmware uses the non-composite driver (usb driver version = 3) or the " +
                                    $"composite driver with just one comport (usb driver version = 3) (firmware >= {minimumVersionOneComport})",
                                    spe.InnerException));
                            }
                            else
                            {
                                Utils.HandleException(spe);
                            }
                        }
                    }

                    // Waits for the user data event before the configuration parameters are
                    // applied. A second user data request, without waiting, is sent after the head
                    // type has been read.
                    SendCommandGenericSendEventOnceSync(eventGroupGeneric.UserData, waitReadyUserData, nameof(waitReadyUserData));

                    // Which setting specific DSP commands in the sense that they actually send something
                    // Use all MachineParameters as much possible
                    InitializeWithConfigurationParameters();
                    // OnSetupChanged(true) is raised before the event subscriptions below;
                    // TearDown raises the false counterpart.
                    OnSetupChanged(true);

                    if (VersionFirmware >= minimumVersionEmergencySwitchEvents)
                    {
                        Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Subscribe to emergency switch events");
                        SubscribeToEmergencySwitchEvents();
                    }

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Subscribe to generic input events");
                    SubscribeToGenericInputEvents();

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Subscribe to motion events");
                    SubscribeToMotionEvents();

                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Retrieving current state");
                    SendCommandConfigurationSendEventOnce(eventGroupConfiguration.CurrentlyRunningMotionControl);

                    // For each linear axis, a position event is requested without waiting, and the
                    // axis's homing-state changes are routed to Axis_HomingStateChanged.
                    if (LinearAxes != null)
                    {
                        foreach (var axis in LinearAxes)
                        {
                            SendCommandMotionSendEventOnce(axis.AxisId, eventGroupMotion.PositionLinear);
                            axis.HomingStateChanged += Axis_HomingStateChanged;
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested(); ;

                    // Z gets its own position request outside the LinearAxes loop. The XY table
                    // map is sent as disabled here.
                    SendCommandMotionSendEventOnce(MotionAxes.Z, eventGroupMotion.PositionLinear);
                    SendCommandMotionEnableXYTableMap(false); // do not initially enable the XY Table Map
                    SendCommandMotionEnableDebugLoggingToPc(EnableDebugLoggingToPc);

                    // get type of head (if head still connected, e.g. attach event will not be sent)
                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", See if a measurement unit is attached, get its configuration");
                    // The synchronous wait means HeadMounted, read on the next line, already
                    // reflects the device's reply to this request.
                    SendCommandMeasurementUnitControlSendEventOnceSync(eventGroupMeasurementUnitControl.HeadAttached, waitReadyHeadAttached, "waitReadyHeadAttached");

                    if (HeadMounted)
                    {
                        UserData_WriteHeadHasBeenAttachedAtLeastOnce();
                    }

                    // SafeRetrieveMuType receives the cancellation token and the HeadMounted value
                    // that was just read.
                    SafeRetrieveMuType(cancellationToken, HeadMounted);
                    SendCommandGenericSendEventOnce(eventGroupGeneric.UserData);
                    Utils.ReportProgress(prefix + "step " + (++progress).ToString() + ", Increase sample frequency (for screen update)");
                    // If SampleFrequencyScreenUpdate is above 0.4, this also lets the watchdog
                    // callback report missing data from now on.
                    SetSampleFrequency(SampleFrequencyScreenUpdate);

                    // LED events, which were unsubscribed at the start of setup, are subscribed
                    // again only when ActivateLEDS is set.
                    if (Settings.Default.ActivateLEDS)
                    {
                        SendCommandGenericSubscribeToEvent(eventGroupGeneric.Led, true);
                    }
                    Utils.ReportProgress("Sigma setup finished");
                }
                catch (TimeoutException ex)
                {
                    // Only TimeoutException and its subclasses arrive here. Setup then returns
                    // normally, with deviceAttached already true if the timeout came after
                    // AttachChannel.
                    CommunicationErrorNoDataFromDsp = true;

                    Utils.ReportError(new ApplicationTimeoutException("Timeout while setting up tester", ex), true, false);
                }
                finally
                {
                    ignoreAsyncHeadAttachedMessages = false;
                }
            }
        }

        /// <summary>
        /// Raises a change notification for MustBeHomed whenever any subscribed axis changes its
        /// homing state.
        /// </summary>
        private void Axis_HomingStateChanged(object sender, HomingStateEventArgs e)
        {
            OnPropertyChanged(nameof(MustBeHomed));
        }

        /// <summary>
        /// Checks whether homing is needed. Depending on ResolveErrorsAndHomingAfterInitialization,
        /// it either reports a resolvable error or asks the user directly. XY table map values are
        /// sent only in the second mode, and only when no homing is needed.
        /// </summary>
        protected void DoHomingAndTableMapInitialization(CancellationToken cancellationToken)
        {
            int steps = 0;
            cancellationToken.ThrowIfCancellationRequested(); ;
            if (SystemWideOptions.ResolveErrorsAndHomingAfterInitialization)
            {
                Utils.ReportProgress(prefix + "step " + (++steps).ToString() + ", Check homing state");
                if (MustBeHomed || MeasurementUnitMustbeHomed())
                {
                    // The resolve action starts homing asynchronously and returns true
                    // immediately, without waiting for homing to finish.
                    Utils.ReportError(new ResolvableException("The Sigma should be homed", ResolvableExceptionErrors.MustBeHomed, parent =>
                    {
                        PerformHomingActionAsync(cancellationToken, false, false);
                        return true;
                    }));
                }
            }
            else
            {
                try
                {
                    Utils.ReportProgress(prefix + "step " + (++steps).ToString() + ", Check homing state");
                    if (MustBeHomed || MeasurementUnitMustbeHomed())
                    {
                        // Yes runs homing synchronously. No leaves the tester unhomed, and the
                        // table map is not sent because that happens only in the else branch.
                        string msg = Resources.TheSigmaShouldBeHomedProceed;
                        MessageBoxResult result = Utils.MessageBoxImpl.MessageBoxShow(msg, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        if (result == MessageBoxResult.Yes)
                        {
                            PerformHomingAction(cancellationToken, false, false);
                        }
                    }
                    else
                    {
                        // A table map failure is reported without ending the method. A
                        // HomingException from the homing call is caught separately below.
                        try
                        {
                            SendXYTableMapValuesIfApplicable();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }
                catch (HomingException hex)
                {
                    Utils.HandleException(hex, false);
                }
            }

            if (!MustBeHomed)
            {
                bool temp = JoysticksEnabled; // include log
            }
        }

        private void SendLinearStageScalingFactors()
        {
            // Only factors other than exactly 1.0 are sent, so an axis with a factor of 1.0
            // produces no command.
            foreach (BaseAxisLinear ax in LinearAxes)
            {
                if (ax.ScalingFactor != 1.0)
                {
                    SetLinearStageScalingFactorAxis(ax, ax.ScalingFactor);
                }
            }
        }

        /// <summary>
        /// Transfers the xytable map values stored in the given file
        /// </summary>
        public void SendXYTableMapValues(string pathXYTableMapData)
        {
            // Associate file in machine parameter for automatic sending of xytablemap
            string filename = Path.GetFileName(pathXYTableMapData);
            // The name is stored before the empty check and without its directory part. An empty
            // path therefore stores an empty name, and a null path stores null.
            if (LocationXYTableMapData != filename)
            {
                LocationXYTableMapData = filename;
            }

            if (string.IsNullOrEmpty(pathXYTableMapData))
            {
                // that doesn't exist -> leave alone.
                return;
            }

            // A missing file throws. An existing file is routed by extension, using plain string
            // equality, so a difference in letter case sends the file down the default path.
            if (!File.Exists(pathXYTableMapData))
            {
                throw new CoreCondorSigmaException(String.Format("TableMapDatafile: '{0}' not found", pathXYTableMapData), ApplicationErrors.XYTableMapException);
            }

            string ext = Path.GetExtension(pathXYTableMapData);
            if (ext == MultipleXYTableMapValuesFileExtension)
            {
                var xyTableMapWithStagePositionEntries = XYTableMapWithStagePositionEntriesHelper.FromFile(pathXYTableMapData);
                // When the helper returns null, nothing is sent and
                // PathXYTableMapDataCurrentlyLoaded keeps its previous value.
                if (xyTableMapWithStagePositionEntries != null)
                {
                    SendMultipleXYTableMapValues(xyTableMapWithStagePositionEntries);
                    PathXYTableMapDataCurrentlyLoaded = pathXYTableMapData;
                }
            }
            else
            {
                // default extension
                XYTableMapValues xyTableMapValues = XYTableMapValues.FromFile(pathXYTableMapData);
                SendXYTableMapValues(xyTableMapValues);
                // The loaded path is recorded only after the transmission has returned without an
                // exception.
                PathXYTableMapDataCurrentlyLoaded = pathXYTableMapData;
            }
        }

        /// <summary>
        /// Sends one complete start/values/stop transmission per dictionary entry, each tagged with
        /// that entry's stage position. A null dictionary sends nothing.
        /// </summary>
        internal void SendMultipleXYTableMapValues(IDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
        {
            if (xyTableMapWithStagePositionEntries != null)
            {
                foreach (var kvp in xyTableMapWithStagePositionEntries)
                {
                    SendXYTableMapValues(kvp.Value, kvp.Key);
                }
            }
        }

        /// <summary>
        /// In multiple-map mode a real stage position is required, and the check throws before
        /// anything is sent. In single-map mode the stage position is ignored.
        /// </summary>
        private void SendXYTableMapValues(XYTableMapValues xyTableMapValues, StagePosition stagePositionTo = StagePosition.StagePositionNone)
        {
            if (UseMultipleXYTableMapValues)
            {
                if (stagePositionTo == StagePosition.StagePositionNone)
                {
                    throw new MotherboardException($"SendXYTableMapValues was called for {nameof(UseMultipleXYTableMapValues)}, without a valid stagePositionTo");
                }
                SendCommandMotionStartTransmissionOfXYTableMapValuesEx(xyTableMapValues.Columns, xyTableMapValues.Rows, stagePositionTo);
            }
            else
            {
                SendCommandMotionStartTransmissionOfXYTableMapValues(xyTableMapValues.Columns, xyTableMapValues.Rows);
            }
            var offsets = xyTableMapValues.PositionOffsets;
            if (offsets != null)
            {
                foreach (var offset in offsets)
                {
                    // Each entry sends its column and row, the table position x and y, and then
                    // the offset X and Y.
                    SendCommandMotionSetXYTableMapValue(offset.Column, offset.Row, offset.Position.x, offset.Position.y, offset.Offset.X, offset.Offset.Y);
                }
            }

            // The stop command follows the start command even when PositionOffsets is null and no
            // values were sent.
            SendCommandMotionStopTransmissionOfXYTableMapValues();
        }

        /// <summary>
        /// enables or disables the use contents of Xytable (UseMapData)
        /// </summary>
        /// <param name="enable">true to use otherwise disabled</param>
        public void SendEnableXYTableMapValues(bool enable)
        {
            if (UseMultipleXYTableMapValues)
            {
                // In multiple-map mode, the enable or disable applies only to the map of
                // CurrentStagePosition.
                SendCommandMotionEnableXYTableMapEx(enable, CurrentStagePosition);
            }
            else
            {
                SendCommandMotionEnableXYTableMap(enable);
            }
        }
        /// <summary>
        /// Fills the software version and the build time with two synchronous requests, using
        /// timeout values 3 and 1.5, and then combines them into a Version.
        /// </summary>
        private Version GetVersionAsVersion()
        {
            // This command may trigger more events than it receives as a response
            // These events may trigger other commands which may lead to even more event.
            SendCommandConfigurationSendEventOnceSync(eventGroupConfiguration.SoftwareVersionInfo, 3, 2);
            SendCommandConfigurationSendEventOnceSync(eventGroupConfiguration.BuildTime, 1.5, 1);

            return GetVersionFirmwareFromSoftwareVersionAndBuildTime();
        }

        /// <summary>
        /// Major and minor come from the received software version fields. Build and revision are
        /// derived from BuildTime by DateTimeToBuildAndRevisionNumber. The method also assigns
        /// VersionFirmware itself, not only returning it.
        /// </summary>
        private Version GetVersionFirmwareFromSoftwareVersionAndBuildTime()
        {
            int buildNumber;
            int revisionNumber;

            Utils.DateTimeToBuildAndRevisionNumber(BuildTime, out buildNumber, out revisionNumber);

            VersionFirmware = new Version(_softwareVersionMajor, _softwareVersionMinor, buildNumber, revisionNumber);
            return VersionFirmware;
        }

        private void CheckFirmwareVersion()
        {
            try
            {
                // A separate base file name is used when HasExternalMotionPlatform is true.
                string filename = HasExternalMotionPlatform() ?
                    baseFilenameDspAppHF
                    : baseFilenameDspApp;

                // Finds the newest shipped image for that base name in firmwareDir. Its full path
                // is kept in pathNewestDspApp for the resolve action below.
                VersionShipped = SoftwareVersionMatcher_Major_Minor_Build_Revision.GetNewestVersion(firmwareDir, filename, out string newestShipped);
                pathNewestDspApp = Path.Combine(firmwareDir, newestShipped);

                // Any difference is reported, whether newer or older. For example, shipped 5.3
                // against running 5.1 gives "upgrading", and the reverse gives "downgrading";
                // equal versions report nothing.
                if (VersionShipped != VersionFirmware)
                {
                    Utils.ReportError(new ResolvableException(
                        $"The current firmware version of the Sigma is '{VersionFirmware}'. The software was originally shipped with version " +
                        $"'{VersionShipped}'. Consider " + ((VersionShipped > VersionFirmware) ? "upgrading" : "downgrading"),
                        ResolvableExceptionErrors.UpdateSigmaFirmware,
                        (parent) =>
                        {
                            // The action reads the field pathNewestDspApp when it runs, not when
                            // the error was created.
                            UpdateFirmware(parent, pathNewestDspApp);
                            return true;
                        }
                        ));
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup or the comparison are handled here and never stop Setup.
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Flashes the firmware of the device after showing a progress screen
        /// </summary>
        private void UpdateFirmware(Window parent, string path)
        {
            var dlg = new WindowModalPleaseWait(parent, Resources.Please_wait_until_the_firmware_has_been_transferred_to_the_Sigma, null);
            dlg.UpdateSubTitle(Resources.Do_not_switch_the_Sigma_off_while_still_updating);
            Exception exOuter = null;
            // The flashing work runs inside dlg.doAction. Exceptions are caught into exOuter
            // instead of leaving the action, and are rethrown after doAction returns.
            dlg.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Send Sigma firmware image");

                try
                {
                    try
                    {
                        // A failure to enter calibration mode is reported, and the update still
                        // goes ahead.
                        EnableCalibrationMode(true, true);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }

                    UpdateValidityProperties();

                    bool safe;
                    // Flashing needs both the return value and the out value to be true. Otherwise
                    // the update is refused with an exception, which the general catch below
                    // reports and stores.
                    if (IsUpdateFirmwareSafe(out safe) && safe)
                    {
                        // Writes the image at the given path to the BootLoader location. After
                        // that the user is asked to power cycle the device and the application
                        // shuts down.
                        FlashDspFirmwareImage(FlashImageLocation.BootLoader, path);

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.AppendLine(Resources.The_Sigma_firmware_update_has_been_completed);
                        sb.AppendLine(Resources.Please_power_cycle_the_Sigma);
                        sb.AppendLine(Resources.This_application_will_now_shutdown_as_well);
                        Utils.MessageBoxImpl.MessageBoxShow(parent, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                        WpfControlExtensions.ShutDownInUIThread();
                    }
                    else
                    {
                        throw new CoreCondorSigmaException("Automated update not safe. Please update the DSP firmware from the service screen", ApplicationErrors.AutomatedUpdateDspSoftwareNotSafe);
                    }
                }
                catch (TimeoutException ex)
                {
                    // Timeouts get a flashing-specific error and other exceptions go to the
                    // generic handler; both are then stored in exOuter.
                    Utils.ReportError(new CoreCondorSigmaException("Timeout while flashing Sigma firmware", ApplicationErrors.TimeoutWhileFlashing, ex));
                    exOuter = ex;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                    exOuter = ex;
                }
            });

            // The failure has already been reported inside the action, and it is thrown again here
            // so the caller also sees it.
            if (exOuter != null)
            {
                throw exOuter;
            }
        }

        /// <summary>
        /// Marks all axis of tester with ResetRelPosition
        /// </summary>
        public void ResetRelativePositions()
        {
            // A null Axes collection or a null axis is skipped. The measurement unit is reset as
            // well when one is present.
            if (Axes != null)
            {
                foreach (IAxis axis in Axes)
                {
                    axis?.ResetRelPosition();
                }
            }
            MeasurementUnit?.ResetRelativePositions();
        }


        #region Store configuration
        /// <summary>
        /// Writes the current configuration to the device. It refuses with an exception marked
        /// ShowInMessageBox when SerialNumber is null. The write itself runs inside
        /// WrapAroundJoyStick with true.
        /// </summary>
        public void StoreConfiguration()
        {
            Trace.WriteLine("Storing configuraton in Sigma");

            if (SerialNumber == null)
            {
                throw new CoreCondorSigmaEepromConfigurationException("The configuration to be written is invalid (no serial number). Has the eeprom been cleared? Else try restarting the application and try again", ApplicationErrors.AboutToWriteInvalidConfiguration){ShowInMessageBox = true};
            }

            WrapAroundJoyStick(() =>
            {
                StoreConfigurationUnconditionally();
            }, true);
        }

        /// <summary>
        /// The backup is written before Store is called, so if the backup throws, the device
        /// configuration is left untouched. After storing at offset 0,
        /// InitializeWithConfigurationParameters sends the new values to the device.
        /// </summary>
        protected void StoreConfigurationUnconditionally()
        {
            byte[] bytes = GetConfigAsBytes();

            var configurationImageStore = GetConfigurationImageStore();

            MkBackup(bytes, configurationImageStore.Name);

            configurationImageStore.Store(bytes, 0);

            Utils.ReportProgress("Initialize Sigma with new configuration");
            InitializeWithConfigurationParameters(); // that'll transfer the values..

            Utils.ReportProgress("Sigma has been re-initialized");
        }

        /// <summary>
        /// Builds the backup path from SuggestFilename with the date and time inserted, under
        /// AutomaticBackupsDir, and creates that directory first if it is missing.
        /// </summary>
        private void MkBackup(byte[] bytes, string name)
        {
            // Create backup
            string origPath = SuggestFilename();
            origPath = Utils.InsertDateTime(origPath);
            string baseDir = MachineParameters.AutomaticBackupsDir;
            Utils.CreateDirectories(baseDir);
            string backupPath = Path.Combine(baseDir, origPath);

            MkBackup(backupPath, bytes, name);
        }

        private void MkBackup(string path, byte[] bytes, string name)
        {
            Utils.ReportProgress(string.Format("Backing up '{0}' to file '{1}'", name, Path.GetFileName(path)));

            // File.WriteAllBytes creates the file or overwrites an existing file of the same name.
            // The progress messages show only the file name, not the full path.
            File.WriteAllBytes(path, bytes);

            Utils.ReportProgress(string.Format("'{0}' has been backed up to file '{1}'", name, Path.GetFileName(path)));
        }

        #endregion

        #region Tear down
        /// <summary>
        /// Marks the tester disconnected, disposes both channels, drops the references and sets
        /// CommunicationErrorNoChannel. deviceAttached is cleared last, so the next Setup call
        /// performs the full initialization again.
        /// </summary>
        public void TearDown()
        {
            IsConnected = false;
            Utils.SafeDispose(channel as IDisposable, channelBulk as IDisposable);
            channel = null;
            channelBulk = null;
            CommunicationErrorNoChannel = true;

            OnSetupChanged(false);
            deviceAttached = false;
        }
        #endregion
    }
}
