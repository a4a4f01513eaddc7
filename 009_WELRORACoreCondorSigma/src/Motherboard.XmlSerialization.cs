/*
 * Handles two parts of the Motherboard's life: an orderly shutdown in Dispose and the round trip
 * of its configuration through XML. While a channel is open, Dispose first steps the tester into a
 * quiet state: it disables joystick mapping, aborts, switches off position monitoring, cuts stage
 * power and light, reduces streaming, optionally switches off outputs and sends the exit command.
 * After that it releases the measurement unit, channels, axes, timers and wait handles. ReadXml
 * walks the reader node by node and hands each non-empty element to the virtual ReadXMLElement
 * until the closing Tester element; container elements create empty lists that their child
 * elements then fill. WriteXml emits the same element names, and FinishReadXml afterwards builds
 * Axes and LinearAxisY from the loaded LinearAxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;
using WELRORA.SharedClasses;
using WELRORA.TesterInterface;
using WELRORA.PluggableDeviceFactory;
using WELRORA.MoveApi;
using System.Reflection;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using System.Diagnostics;
using WELRORA.BridgeInterfaces;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using WELRORA.LeadframeDatastructures;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// general low level handling of the Motherboard
    /// </summary>
    /// <seealso cref="WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation" />
    /// <seealso cref="WELRORA.UtilsManaged.IDataSender" />
    /// <seealso cref="WELRORA.PluggableDeviceFactory.IPluggableDevice" />
    /// <seealso cref="WELRORA.SigmaInterfaces.IBasicPluggableDeviceClass" />
    /// <seealso cref="WELRORA.SigmaInterfaces.IDeviceWithCommandsForFlashingEeprom" />
    /// <seealso cref="WELRORA.SigmaInterfaces.IXmlSerializableConfiguration" />
    /// <seealso cref="WELRORA.SigmaInterfaces.INameProvider" />
    /// <seealso cref="System.Xml.Serialization.IXmlSerializable" />
    /// <seealso cref="System.IEquatable{WELRORA.CoreCondorSigma.Motherboard}" />
    /// <seealso cref="WELRORA.SigmaInterfaces.ISensorController" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="WELRORA.SigmaInterfaces.IClampingProvider" />
    /// <seealso cref="System.IDisposable" />
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, because _disposed is set only at the very end,
            // after both the managed cleanup and the cleanup that runs unconditionally.
            if (!_disposed)
            {
                // Only the disposing path talks to the tester and disposes managed objects.
                // Clearing the channel references and closing testerClaimed further down happen on
                // both paths.
                if (disposing)
                {
                    // The creep-recording helper is released and cleared before any shutdown
                    // command is sent to the tester.
                    helperClassForRecordingCreep?.Dispose();
                    helperClassForRecordingCreep = null;

                    // Settings are saved before the hardware shutdown starts, so this happens even
                    // when no channel exists.
                    Settings.Default.Save();

                    // The counter is pre-incremented, so the first message reads "Dispose step 1".
                    // Steps are numbered consecutively: with InitializeOutputsAtStartupOrExit
                    // false, the exit command is reported as step 5 instead of step 6.
                    int stepDispose = 0;

                    // Every command in this block needs the open channel. With channel null the
                    // whole tester shutdown is skipped and only local objects are released.
                    if (channel != null)
                    {
                        Utils.ReportProgress("Dispose step " + ++stepDispose + ", Disable and unmap joysticks");

                        // Joystick mapping is disabled in the tester before the axes are unmapped,
                        // and the axes are unmapped only when joysticks are configured as
                        // connected. Both steps come before Abort.
                        SendCommandConfigurationEnableJoystickMapping(false);
                        if (JoysticksConnected)
                        {
                            MapJoyStickAxes(false);
                        }

                        Utils.ReportProgress("Dispose step " + ++stepDispose + ", Abort tester");

                        // Abort runs before position monitoring is switched off below.
                        Abort(false);

                        // Position monitoring is switched off only in the two absolute
                        // motion-control modes, and only for firmware at or above
                        // minimumVersionPositionMonitoring. Older firmware is never sent this
                        // command.
                        if (MotionControl == MotionControl.Abs || MotionControl == MotionControl.AbsBecausePosMonRequestIgnoredR)
                        {
                            if (VersionFirmware >= minimumVersionPositionMonitoring)
                            {
                                SendCommandMotionEnablePositionMonitoring(false, PositionMonitoringMargin);   // switch off Position Monitoring, abort() causes motion error in mut
                            }
                        }

                        Utils.ReportProgress("Dispose step " + ++stepDispose + ", Reduce power to the stages");

                        // Runs after the abort, so stage power and master light are brought to 0
                        // only after motion has been stopped.
                        PrepareStages(0, null, false);
                        ApplyMasterLight(0);

                        Utils.ReportProgress("Dispose step " + ++stepDispose + ", Reduce data traffic");

                        // Stops sample streaming and event traffic before the final commands; see
                        // MinimizeDataTraffic.
                        MinimizeDataTraffic();

                        // Outputs are forced off at exit only when the configuration asks for
                        // output initialization.
                        if (InitializeOutputsAtStartupOrExit)
                        {
                            Utils.ReportProgress("Dispose step " + ++stepDispose + ", Switch off all IO ports");

                            SwitchOffAllOutputPorts();
                        }

                        Utils.ReportProgress("Dispose step " + ++stepDispose + ", Send exit command to tester");

                        // The exit command goes last, while channel is still alive; the channel
                        // itself is disposed further down.
                        SendCommandConfigurationExiting();
                    }

                    // eventDisposing is signalled before the channels and wait handles are
                    // disposed, so anything waiting on it is released while those objects still
                    // exist.
                    eventDisposing?.Set();

                    // TOUCHDOWN SENSORS: Unregister Event in case Motherboard is disposed before the Sensor.
                    if (SelectedTweezer != null) SelectedTweezer.SensorMayMoveDownStateChanged -= SelectedTweezer_TweezerMayMoveDownStateChanged;

                    // The as casts let objects that do not implement IDisposable go into the array
                    // as null entries instead of causing a cast exception.
                    Utils.SafeDispose(new[] { MeasurementUnitOrBootLoader as IDisposable, channel as IDisposable, channelBulk as IDisposable });

                    if (LinearAxes != null)
                    {
                        // Each axis object is disposed, but the LinearAxes list itself is kept.
                        foreach (BaseAxisLinear axis in LinearAxes)
                        {
                            axis.Dispose();
                        }
                    }

                    // touchdownDelayTimer
                    if (touchdownDelayTimer != null)
                    {
                        // Both timers are disposed and then cleared, so later code can test these
                        // fields for null.
                        touchdownDelayTimer.Dispose();
                        touchdownDelayTimer = null;
                    }
                    // communicationWatchdogTimer
                    if (communicationWatchdogTimer != null)
                    {
                        communicationWatchdogTimer.Dispose();
                        communicationWatchdogTimer = null;
                    }

                    // All remaining wait handles and events are disposed only when eventDisposing
                    // is non-null; if it was already null, none of them is disposed here.
                    if (eventDisposing != null)
                    {
                        eventDisposing.Dispose();
                        // critical section objects
                        waitReadyEeprom.Dispose();
                        waitReadyInitialisation.Dispose();
                        waitReadyMotionControl.Dispose();
                        waitReadyCalibrationRun.Dispose();
                        waitReadyHoming.Dispose();
                        waitReadyUserData.Dispose();
                        waitReadyHeadAttached.Dispose();
                        waitReadyEchoData.Dispose();
                        waitReadyFlashing.Dispose();
                        waitReadyPositioningComposed.Dispose();
                        waitReadyEnableJoystickMapping.Dispose();

                        waitSensorNulled.Dispose();
                        waitSamplesArrivedOrNothingToFlush.Dispose();
                        waitCurrentSampleIndex.Dispose();

                        waitValidityFlashImageLocation.Dispose();
                        waitProtocolVersion.Dispose();

                        motionAbortEvent.Dispose();
                        abortWaitJoystickEvent.Dispose();
                        touchdownEvent.Dispose();
                        toolprotectFromTouchdownSensorEvent.Dispose();
                        toolprotectFromForceSensorEvent.Dispose();

                        forceSensorOverloadEvent.Dispose();
                        endOfTestEvent.Dispose();
                        liftDetectedEvent.Dispose();
                        joystickButtonPressedEvent.Dispose();

                        nullingErrorReportedEvent.Dispose();
                        abortRequestedEvent.Dispose();

                        iposVersionEvent.Dispose();

                        waitHandleIposApplicationId.Dispose();

                        genericWaitHandle.Dispose();
                        genericErrorHandle.Dispose();

                        waitTemperature.Dispose();
                        waitConcCorrVelFactor.Dispose();
                        waitReadyGetExternalInput.Dispose();
                        waitReadyRevokeForceLimit.Dispose();
                    }
                }

                // These references are dropped on both paths, also when the disposing branch did
                // not dispose them.
                channel = null;
                channelBulk = null;
                eventDisposing = null;

                // testerClaimed is closed and cleared even for disposing false, so it is released
                // on every first call.
                if (testerClaimed != null)
                {
                    testerClaimed.Close();
                    testerClaimed = null;
                }

                // Set last, after all cleanup, so the guard above only blocks calls once
                // everything has run.
                _disposed = true;
            }
        }

        /// <summary>
        /// reduce communication overhead for close shutdown of communication
        /// </summary>
        internal void MinimizeDataTraffic()
        {
            // A sample frequency of 0 and unsubscribing the LED event group cut the periodic
            // traffic before Dispose sends its last commands.
            SetSampleFrequency(0);
            // the stop command shall always arrive
            SendCommandGenericSubscribeToEvent(WELRORA.TesterInterface.eventGroupGeneric.Led, false);

            // The measurement unit is told to exit only when one is present.
            if (MeasurementUnit != null) MeasurementUnit.Exit();
        }

        /// <summary>
        /// Gets the functionality limits.
        /// </summary>
        public virtual void GetAndCheckFunctionalityLimits()
        {
        }

        /// <summary>
        /// Determines whether [has external motion platform].
        /// </summary>
        public virtual bool HasExternalMotionPlatform() => sigmaConfigurationFlags.HasFlag(SigmaConfigurationFlags.HighForce);
        /// <summary>
        /// High-force suitability comes straight from the HighForce configuration flag.
        /// </summary>
        protected bool HardwareSuitableForHighForce() => sigmaConfigurationFlags.HasFlag(SigmaConfigurationFlags.HighForce);
        /// <summary>
        /// Follows the virtual HasExternalMotionPlatform, so a derived class that overrides that
        /// method changes this result as well.
        /// </summary>
        protected bool HardwareSuitableForHighSpeed() => HasExternalMotionPlatform();

        #region ISerializableConfiguration Members
        /// <summary>
        /// This method is reserved and should not be used. When implementing the
        /// IXmlSerializable interface, you should return null (Nothing in Visual Basic)
        /// from this method, and instead, if specifying a custom schema is required, apply
        /// the System.Xml.Serialization.XmlSchemaProviderAttribute to the class.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null as IXmlSerializable expects.
            return null;
        }

        /// <summary>
        ///  Reads an element from the xml file
        /// </summary>
        protected virtual bool ReadXMLElement(string elementName, System.Xml.XmlReader reader)
        {
            // Each case consumes its element's content and returns true. Unknown names go to
            // default and return false, which ReadXml ignores. Cases that read nothing leave the
            // reader on the start tag, so the ReadXml loop steps into their children next.
            switch (elementName)
            {
                case "AssemblyVersion":
                    // The stored version is consumed and discarded; WriteXml always writes the
                    // version of the running assembly instead.
                    reader.ReadString();
                    break;
                case "Name":
                    Name = reader.ReadString();
                    break;
                case "SerialNumber":
                    SerialNumber = reader.ReadString();
                    break;
                case "BuildTime":
                    // RoundtripKind matches the "o" format that WriteXml uses and keeps the
                    // DateTimeKind of the stored value. The text is parsed even when it is not
                    // stored, so the reader moves past it in both cases.
                    DateTime t = DateTime.Parse(reader.ReadString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                    // While a machine configuration is being restored, the live BuildTime is kept
                    // and the stored one is dropped.
                    if (!restoreMachineConfigInProgress) BuildTime = t;
                    break;
                case "ManufacturingDate":
                    ManufacturingDate = DateTime.Parse(reader.ReadString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                    break;
                case "ProtocolVersion":
                    string version = reader.ReadString();
                    // Protocol and software version strings follow the same rule: they are read
                    // always but kept only outside a machine configuration restore.
                    if (!restoreMachineConfigInProgress) ProtocolVersionAsString = version;
                    break;
                case "SoftwareVersion":
                    version = reader.ReadString();
                    if (!restoreMachineConfigInProgress) _softwareVersionAsString = version;
                    break;
                // ADCs is only a container, so the loop reaches each child ADC element through the
                // next case.
                case "ADCs":
                    break;
                case "ADC":
                    LocalXmlUtils.Read<BaseADC>(reader);
                    break;
                case "Axes":
                    // A fresh list replaces any earlier axes, and each following Axis element is
                    // appended in document order. A repeated Axes element discards the axes read
                    // before it. An Axis before any Axes element finds a null list, and the
                    // exception is caught in ReadXml.
                    LinearAxes = new List<BaseAxisLinear>();
                    break;
                case "Axis":
                    LinearAxes.Add(LocalXmlUtils.Read<BaseAxisLinear>(reader));
                    break;
                case "MotionControl":
                    // Enum.Parse is case-sensitive here and accepts the names that
                    // MotionControl.ToString writes, such as "Abs". An unknown name throws an
                    // ArgumentException, which is caught in ReadXml, and MotionControl keeps its
                    // previous value.
                    MotionControl = (MotionControl)Enum.Parse(typeof(MotionControl), reader.ReadString());
                    break;
                case "IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell":
                    // bool.Parse accepts "True" or "False" in any letter case, which covers what
                    // WriteXml writes. Any other text throws a FormatException, caught in ReadXml.
                    IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell = bool.Parse(reader.ReadString());
                    break;
                case "AbsPositionRmuRotation":
                    AbsPositionRmuRotation = PositionWithEnabledAxes.FromXml(reader);
                    // ApplyConcentricityCorrection is forced to false on every loaded absolute
                    // position, whatever the stored element contained.
                    AbsPositionRmuRotation.ApplyConcentricityCorrection = false;
                    break;
                case "ReferencePoint":
                    ReferencePoint = Position.FromXml(reader);
                    break;
                case "AbsPositionPark":
                    AbsPositionPark = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionPark.ApplyConcentricityCorrection = false;
                    break;
                case "AbsPositionWaferLoadUnload":
                // Both names load into AbsPositionRobotLoadUnload. WriteXml writes only the second
                // name, so a file read and saved again ends up using it.
                case "AbsPositionRobotLoadUnload":
                    AbsPositionRobotLoadUnload = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionRobotLoadUnload.ApplyConcentricityCorrection = false;
                    break;
                case "AbsPositionWaferCleanerStart":
                    AbsPositionWaferCleanerStart = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionWaferCleanerStart.ApplyConcentricityCorrection = false;
                    break;
                case "AbsPositionWaferCleanerEnd":
                    AbsPositionWaferCleanerEnd = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionWaferCleanerEnd.ApplyConcentricityCorrection = false;
                    break;
                case "AbsPositionWaferPusher":
                    AbsPositionWaferPusher = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionWaferPusher.ApplyConcentricityCorrection = false;
                    break;
                case "AbsPositionRotationTableSafe":
                    AbsPositionRotationTableSafe = PositionWithEnabledAxes.FromXml(reader);
                    AbsPositionRotationTableSafe.ApplyConcentricityCorrection = false;
                    break;
                case "DefaultOffsetFromToolToCameraLeft":
                    // The camera offsets are parsed by BaseXYZPVector.FromXml and are written back
                    // under the same names when they are non-null.
                    DefaultOffsetFromToolToCameraLeft = BaseXYZPVector.FromXml(reader);
                    break;
                case "DefaultOffsetFromToolToCameraRight":
                    DefaultOffsetFromToolToCameraRight = BaseXYZPVector.FromXml(reader);
                    break;
                case "DefaultOffsetFromToolToCameraLeftLeft":
                    DefaultOffsetFromToolToCameraLeftLeft = BaseXYZPVector.FromXml(reader);
                    break;
                case "DefaultOffsetFromToolToCameraRightRight":
                    DefaultOffsetFromToolToCameraRightRight = BaseXYZPVector.FromXml(reader);
                    break;
                case "OffsetFromMuCameraToCameraLeft":
                    OffsetFromMuCameraToCameraLeft = BaseXYZPVector.FromXml(reader);
                    break;
                case "OffsetFromMuCameraToCameraRight":
                    OffsetFromMuCameraToCameraRight = BaseXYZPVector.FromXml(reader);
                    break;
                case "OffsetFromMuCameraToCameraLeftLeft":
                    OffsetFromMuCameraToCameraLeftLeft = BaseXYZPVector.FromXml(reader);
                    break;
                case "OffsetFromMuCameraToCameraRightRight":
                    OffsetFromMuCameraToCameraRightRight = BaseXYZPVector.FromXml(reader);
                    break;
                case "SpeedToStepbackHeight":   // Upwards compatibility
                case "SpeedToShearHeight":
                    // Invariant culture makes "12.5" parse as 12.5 on any machine locale. Both
                    // element names fill the same property, and WriteXml uses only
                    // SpeedToShearHeight.
                    SpeedToShearHeight = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                // Tester is the enclosing element. Nothing is read here, so its children are
                // dispatched one by one, and ReadXml returns on its end tag.
                case "Tester":
                    break;
                case "JoystickButtonMappings":
                    // Container for button mappings; each JoystickButtonMapping that follows is
                    // appended to this new list.
                    JoystickButtonMappings = new List<JoystickButtonMapping>();
                    break;
                case "JoystickButtonMapping":
                    JoystickButtonMappings.Add(JoystickButtonMapping.FromXml(reader));
                    break;
                case "JoysticksConnected":
                    JoysticksConnected = bool.Parse(reader.ReadString());
                    break;
                case "JoystickParametersList":
                    // WriteXml writes this list only while JoysticksConnected is true, so a file
                    // saved without joysticks leaves any existing list untouched on read.
                    JoystickParametersList = new List<JoystickParameters>();
                    break;
                case "JoystickParameters":
                    JoystickParametersList.Add(JoystickParameters.FromXml(reader));
                    break;
                case "FilterMotionPosition":
                    LocalXmlUtils.Read<WELRORA.CondorSigma.IDspFilter>(reader);
                    break;
                case "FilterMotionVelocity":
                    LocalXmlUtils.Read<WELRORA.CondorSigma.IDspFilter>(reader);
                    break;

                case "AbsPositionMuChange":
                    {
                        // obsolete Dependency to MU
                        PositionWithEnabledAxes.FromXml(reader);
                    }
                    break;
                case "AbsPositionToolChange":
                    {
                        // obsolete Dependency to Tool
                        PositionWithEnabledAxes.FromXml(reader);
                    }
                    break;

                case "RelPositionFromCameraToApplication":
                case "RelPositionFromCameraToTool":
                    {
                        // obsolete Dependency to Tool
                        PositionWithEnabledAxes.FromXml(reader);
                    }
                    break;

                // These obsolete offsets are parsed only to move the reader past them; nothing is
                // stored.
                case "DefaultOffsetFromCameraToTool":
                case "DefaultOffsetFromToolToCamera":
                    BaseXYZPVector.FromXml(reader);
                    break;

                // handle deprecated elements
                case "FlyHeight":
                    reader.ReadString();
                    break;
                case "MaxCurrentForLights":
                case "LedBrightness":
                case "LightIntensity":
                    reader.ReadString();
                    break;
                case "EnableNonDestructivePID":
                    EnableNonDestructivePID = bool.Parse(reader.ReadString());
                    break;
                case "NonDestructParameters":
                    // Both parameter sets use NonDestructParameters.FromXml and are written back
                    // only when non-null.
                    NonDestructParameters = NonDestructParameters.FromXml(reader);
                    break;
                case "NonDestructParametersOtherTests":
                    NonDestructParametersOtherTests = NonDestructParameters.FromXml(reader);
                    break;
                case "MotionPidParameters":
                    MotionPidParameters = PIDParameters.FromXml(reader);
                    break;
                case "MotionPidParametersRestructuredMotorDrivers":
                    PIDParameters.FromXml(reader);
                    break;
                case "LightChannels":
                    // Container for light channels; each LightChannelClass element that follows is
                    // appended to this new list.
                    LightChannels = new List<LightChannelClass>();
                    break;
                case "LightChannelClass":
                    LightChannels.Add(LightChannelClass.FromXml(reader));
                    break;
                // Both port containers carry nothing of their own, so the loop steps into the
                // single port elements.
                case "InputPorts":  //ohne Inhalt
                case "OutputPorts":
                    break;
                case "InputPort":
                case "OutputPort":
                    // ReadOuterXml consumes each whole port element with its children and leaves
                    // the reader after it, so the port contents never reach this switch.
                    reader.ReadOuterXml();
                    break;
                case "EnableXYTableMap":
                    EnableXYTableMap = bool.Parse(reader.ReadString());
                    break;
                case "UseMultipleXYTableMapValues":
                    UseMultipleXYTableMapValues = bool.Parse(reader.ReadString());
                    break;
                case "MultipleXYTableMapData":
                    {
                        SerializableDictionary<StagePosition, XYTableMapValues> dictionary = new SerializableDictionary<StagePosition, XYTableMapValues>();
                        dictionary.ReadXml(reader);
                    }
                    break;
                case "EnableToolCameraOffsetMap":
                    EnableToolCameraOffsetMap = bool.Parse(reader.ReadString());
                    break;
                case "LocationXYTableMapData":
                    // The location is kept as the raw string from the file, with no parsing or
                    // checks.
                    LocationXYTableMapData = reader.ReadString();
                    break;
                case "AllowVeryLowSpeeds":
                    AllowVeryLowSpeeds = bool.Parse(reader.ReadString());
                    break;
                case "EnableDebugLoggingToPc":
                    EnableDebugLoggingToPc = bool.Parse(reader.ReadString());
                    break;
                case "SkipResonatingSpeeds":
                    SkipResonatingSpeeds = bool.Parse(reader.ReadString());
                    break;
                case "EnablePositionMonitoring":
                    EnablePositionMonitoring = bool.Parse(reader.ReadString());
                    break;
                case "PositionMonitoringMargin":
                    // The margin is parsed with the invariant culture. Dispose passes it along
                    // when it switches position monitoring off.
                    PositionMonitoringMargin = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "EnableSafetySwitch1":
                    EnableSafetySwitch1 = bool.Parse(reader.ReadString());
                    break;
                case "EnableSafetySwitch2":
                    EnableSafetySwitch2 = bool.Parse(reader.ReadString());
                    break;
                case "EnableSafetySwitch3":
                    EnableSafetySwitch3 = bool.Parse(reader.ReadString());
                    break;
                case "AbortOnVacuumDetectFailureOnSafetySwitch3":
                    AbortOnVacuumDetectFailureOnSafetySwitch3 = bool.Parse(reader.ReadString());
                    break;
                case "NoStartOfTestOnSafetySwitch3":
                    NoStartOfTestOnSafetySwitch3 = bool.Parse(reader.ReadString());
                    break;
                default:
                    // Unknown elements are passed to XmlUtils.HandleUnhandledElement and reported
                    // as not handled through the false result.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                    return false;
            }
            // Reached only by recognized names, after their content has been consumed or their
            // container has been entered.
            return true;
        }

        /// <summary>
        /// parse from Xml file and create Object
        /// </summary>
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads node by node until the closing Tester tag. Without that tag, the loop runs
            // until the reader has no more nodes.
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            // Empty elements are skipped, so <Name/> leaves Name unchanged and
                            // <Axes/> does not reset the axis list.
                            if (!reader.IsEmptyElement)
                            {
                                // The name is taken before ReadXMLElement reads on, because
                                // reading moves the reader to other nodes.
                                string readNodeName = reader.Name;
                                ReadXMLElement(readNodeName, reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Only the Tester end tag stops reading. The end tags of containers
                            // such as Axes are passed over.
                            if (reader.Name == "Tester")
                            {
                                return;
                            }
                            break;
                    }
                }
                catch (ArgumentException ae)
                {
                    // Exceptions are caught per node and passed to Utils.HandleException with
                    // false. When that returns, the loop moves on to the next node, and the
                    // failing property keeps its previous value.
                    Utils.HandleException(ae, false);
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            }
        }

        /// <summary>
        /// write to Xml file
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            // GetType yields the runtime type, so for a derived class the version comes from the
            // assembly that defines that class.
            writer.WriteElementString("AssemblyVersion", Assembly.GetAssembly(GetType()).GetName().Version.ToString());
            // Null strings are left out rather than written empty. On read, the missing element
            // leaves the current value in place.
            if (Name != null) writer.WriteElementString("Name", Name);
            if (SerialNumber != null) writer.WriteElementString("SerialNumber", SerialNumber);
            // The "o" round-trip format keeps full precision and the DateTimeKind, matching the
            // RoundtripKind parse in ReadXMLElement.
            writer.WriteElementString("ManufacturingDate", ManufacturingDate.ToString("o"));
            // When the configuration is written for storage in the machine, build time and version
            // strings are left out; this is the write side of the restore flag checked on read.
            if (!writeConfigForStorageInMachineInProgress)
            {
                writer.WriteElementString("BuildTime", BuildTime.ToString("o"));
                if (ProtocolVersionAsString != null) writer.WriteElementString("ProtocolVersion", ProtocolVersionAsString);
                if (_softwareVersionAsString != null) writer.WriteElementString("SoftwareVersion", _softwareVersionAsString);
            }
            writer.WriteElementString("MotionControl", MotionControl.ToString());
            writer.WriteElementString("IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell", IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell.ToString());
            // Each non-null position is wrapped in an element whose name matches its case in
            // ReadXMLElement, and the object writes its own content inside. Null positions are
            // omitted, so reading the file later leaves them unchanged.
            if (AbsPositionRmuRotation != null) { writer.WriteStartElement("AbsPositionRmuRotation"); AbsPositionRmuRotation.WriteXml(writer); writer.WriteEndElement(); }
            if (ReferencePoint != null) { writer.WriteStartElement("ReferencePoint"); ReferencePoint.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionPark != null) { writer.WriteStartElement("AbsPositionPark"); AbsPositionPark.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionRobotLoadUnload != null) { writer.WriteStartElement("AbsPositionRobotLoadUnload"); AbsPositionRobotLoadUnload.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionWaferCleanerStart != null) { writer.WriteStartElement("AbsPositionWaferCleanerStart"); AbsPositionWaferCleanerStart.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionWaferCleanerEnd != null) { writer.WriteStartElement("AbsPositionWaferCleanerEnd"); AbsPositionWaferCleanerEnd.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionWaferPusher != null) { writer.WriteStartElement("AbsPositionWaferPusher"); AbsPositionWaferPusher.WriteXml(writer); writer.WriteEndElement(); }
            if (AbsPositionRotationTableSafe != null) { writer.WriteStartElement("AbsPositionRotationTableSafe"); AbsPositionRotationTableSafe.WriteXml(writer); writer.WriteEndElement(); }
            if (DefaultOffsetFromToolToCameraLeft != null) { writer.WriteStartElement("DefaultOffsetFromToolToCameraLeft"); DefaultOffsetFromToolToCameraLeft.WriteXml(writer); writer.WriteEndElement(); }
            if (DefaultOffsetFromToolToCameraRight != null) { writer.WriteStartElement("DefaultOffsetFromToolToCameraRight"); DefaultOffsetFromToolToCameraRight.WriteXml(writer); writer.WriteEndElement(); }
            if (DefaultOffsetFromToolToCameraLeftLeft != null) { writer.WriteStartElement("DefaultOffsetFromToolToCameraLeftLeft"); DefaultOffsetFromToolToCameraLeftLeft.WriteXml(writer); writer.WriteEndElement(); }
            if (DefaultOffsetFromToolToCameraRightRight != null) { writer.WriteStartElement("DefaultOffsetFromToolToCameraRightRight"); DefaultOffsetFromToolToCameraRightRight.WriteXml(writer); writer.WriteEndElement(); }
            if (OffsetFromMuCameraToCameraLeft != null) { writer.WriteStartElement("OffsetFromMuCameraToCameraLeft"); OffsetFromMuCameraToCameraLeft.WriteXml(writer); writer.WriteEndElement(); }
            if (OffsetFromMuCameraToCameraRight != null) { writer.WriteStartElement("OffsetFromMuCameraToCameraRight"); OffsetFromMuCameraToCameraRight.WriteXml(writer); writer.WriteEndElement(); }
            if (OffsetFromMuCameraToCameraLeftLeft != null) { writer.WriteStartElement("OffsetFromMuCameraToCameraLeftLeft"); OffsetFromMuCameraToCameraLeftLeft.WriteXml(writer); writer.WriteEndElement(); }
            if (OffsetFromMuCameraToCameraRightRight != null) { writer.WriteStartElement("OffsetFromMuCameraToCameraRightRight"); OffsetFromMuCameraToCameraRightRight.WriteXml(writer); writer.WriteEndElement(); }
            // The "R" format round-trips the double: 0.1 is written as "0.1" and parses back to
            // exactly the same value.
            writer.WriteElementString("SpeedToShearHeight", SpeedToShearHeight.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            // The container is written before its children, which is the order ReadXMLElement
            // needs to create the list before appending to it.
            if (LinearAxes != null)
            {
                writer.WriteStartElement("Axes");
                foreach (BaseAxisLinear axis in LinearAxes)
                {
                    // Each axis is written as an Axis element through XmlWriteWithTypeInfo, and
                    // ReadXMLElement reads it back through LocalXmlUtils.Read<BaseAxisLinear>.
                    XmlUtils.XmlWriteWithTypeInfo(writer, "Axis", axis);
                }
                writer.WriteEndElement();
            }
            if (JoystickButtonMappings != null)
            {
                writer.WriteStartElement("JoystickButtonMappings");
                foreach (JoystickButtonMapping jb in JoystickButtonMappings)
                {
                    writer.WriteStartElement("JoystickButtonMapping");
                    jb.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // JoysticksConnected is always written, but the parameter list only when joysticks are
            // connected and a list exists.
            writer.WriteElementString("JoysticksConnected", JoysticksConnected.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (JoysticksConnected && JoystickParametersList != null)
            {
                writer.WriteStartElement("JoystickParametersList");
                foreach (JoystickParameters jp in JoystickParametersList)
                {
                    writer.WriteStartElement("JoystickParameters");
                    jp.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteElementString("EnableNonDestructivePID", EnableNonDestructivePID.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (NonDestructParameters != null)
            {
                writer.WriteStartElement("NonDestructParameters");
                NonDestructParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (NonDestructParametersOtherTests != null)
            {
                writer.WriteStartElement("NonDestructParametersOtherTests");
                NonDestructParametersOtherTests.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (MotionPidParameters != null)
            {
                writer.WriteStartElement("MotionPidParameters");
                MotionPidParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (LightChannels != null)
            {
                writer.WriteStartElement("LightChannels");
                foreach (LightChannelClass lightChannel in LightChannels)
                {
                    writer.WriteStartElement("LightChannelClass");
                    lightChannel.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Bool values written with the invariant culture come out as "True" or "False", which
            // bool.Parse reads back.
            writer.WriteElementString("EnableXYTableMap", EnableXYTableMap.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("UseMultipleXYTableMapValues", UseMultipleXYTableMapValues.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (LocationXYTableMapData != null) writer.WriteElementString("LocationXYTableMapData", LocationXYTableMapData);
            writer.WriteElementString("EnableToolCameraOffsetMap", EnableToolCameraOffsetMap.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("AllowVeryLowSpeeds", AllowVeryLowSpeeds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableDebugLoggingToPc", EnableDebugLoggingToPc.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("SkipResonatingSpeeds", SkipResonatingSpeeds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("EnablePositionMonitoring", EnablePositionMonitoring.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Written with the invariant culture but without "R", unlike SpeedToShearHeight.
            writer.WriteElementString("PositionMonitoringMargin", PositionMonitoringMargin.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableSafetySwitch1", EnableSafetySwitch1.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableSafetySwitch2", EnableSafetySwitch2.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableSafetySwitch3", EnableSafetySwitch3.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("AbortOnVacuumDetectFailureOnSafetySwitch3", AbortOnVacuumDetectFailureOnSafetySwitch3.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("NoStartOfTestOnSafetySwitch3", NoStartOfTestOnSafetySwitch3.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// Builds the derived axis members from LinearAxes after loading. ReadXml does not call
        /// this method, so it has to be called separately once reading has finished.
        /// </summary>
        protected void FinishReadXml()
        {
            // When no Axes element was read, LinearAxes stays null, and Axes and LinearAxisY keep
            // whatever they held before.
            if (LinearAxes != null)
            {
                // The loaded axes are passed to InitializeNewlyIntroducedParameters before Axes is
                // built from them.
                InitializeNewlyIntroducedParameters(LinearAxes);

                // initialize new Version 5.0 variables
                Axes = new List<IAxis>();
                // Axes becomes a new list holding the same axis objects, replaced on every call.
                // LinearAxisY then takes the second entry: with three axes it is LinearAxes[1],
                // and with a single axis it is null.
                Axes.AddRange(LinearAxes);

                // and set LinearAxisY
                if (1 < LinearAxes.Count) LinearAxisY = LinearAxes[1]; else LinearAxisY = null;
            }
        }
        #endregion
    }
}
