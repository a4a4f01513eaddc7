/*
 * Configures the motion axes of the tester board and reports its configuration and state as text.
 * Default axes come from GenerateDefaultConfig, which then applies embedded XML resources on top
 * of them. InitializeWithConfigurationParameters calls InitializeAxes, which pushes each axis's
 * stored settings to the firmware. Each command is sent only if VersionFirmware is at or above the
 * minimum version for that feature. The setters for scaling and calibration factors update the
 * axis object first and send the value to the firmware only when it supports it. The remaining
 * helpers format settings and firmware-image state for logs, switch force-data recording on and
 * off, and start homing on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.ByteDataStore;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.CondorSigma;
using WELRORA.LeadframeDatastructures;
using WELRORA.LightCurtain;
using WELRORA.Mock.BarcodeScanner;
using WELRORA.Mock.BarcodeScanner.UI;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.Mock.LeadframeLoader.UI;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaOptions;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDisposable, IXmlSerializableConfiguration, IPluggableDevice, INameProvider, ISensorController, IClampingProvider, IDataSender, IDeviceWithCommandsForFlashingEeprom,
                               IBasicPluggableDeviceClass, IEquatable<Motherboard>
    {
        #region public methods

        /// <summary>
        /// Sets a linear stage's scaling factor after a range check. The factor is stored on the
        /// axis object before any firmware call, so older firmware that cannot take the command
        /// still keeps the value in the configuration.
        /// </summary>
        public void SetLinearStageScalingFactorAxis(IAxisLinear axis, double scalingFactor)
        {
            // The allowed range is 0.8 to 1.1 inclusive. For example, 0.75 and 1.15 are rejected,
            // while 1.05 passes. On rejection the exception is thrown before the assignment, so
            // the axis keeps its previous factor.
            if (scalingFactor < 0.8 || scalingFactor > 1.1)
            {
                throw new CoreCondorSigmaException(
                    string.Format(CultureInfo.InvariantCulture, "Attempt to set scaling factor for '{0}'-axis to {1:F2} will be ignored", axis, scalingFactor),
                    ApplicationErrors.ConfigurationErrorScalingFactorBeyondReasonableLimits);
            }

            // Stored before the firmware check, so the value is kept even when the command below
            // is not sent.
            axis.ScalingFactor = scalingFactor;

            // ReSharper disable once SuspiciousTypeConversion.Global
            var baseAxisLinear = axis as BaseAxisLinear;

            // The firmware is only told when it is new enough to support linear stage scaling; the
            // axis id comes from the BaseAxisLinear view of the axis.
            if (VersionFirmware >= minimumVersionSupportingLinearScalingOfStages)
            {
                SendCommandMotionApplyLinearStageScalingFactor(baseAxisLinear.AxisId, scalingFactor);
            }
        }

        /// <summary>
        /// only called by GUI code
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="scalingFactor"></param>
        internal void SetLinearStageScalingFactorAxis(LinearAxis axis, double scalingFactor)
        {
            // Maps the enum value to a list index by its distance from XAxis, so LinearAxes must
            // be in the same order as the LinearAxis enum. For example, the member two places
            // after XAxis selects LinearAxes[2].
            var baseAxisLinear = LinearAxes[axis - LinearAxis.XAxis];
            // Delegates to the interface overload, so the range check and the firmware version
            // gate apply to GUI calls too.
            SetLinearStageScalingFactorAxis(baseAxisLinear, scalingFactor);
        }

        /// <summary>
        /// Sets calibration factor for a linear axis.
        /// </summary>
        /// <param name="axis">axis to set the value for</param>
        /// <param name="calibrationFactor">new calibration factor</param>
        public void SetCalibrationFactorAxis(LinearAxis axis, double calibrationFactor)
        {
            // Same enum-to-index mapping as the GUI scaling overload: list order has to follow the
            // enum order starting at XAxis.
            var motherboardAxis = LinearAxes[axis - LinearAxis.XAxis];
            // Always stored on the axis. InitializeAxes later sends the stored CalibrationFactor
            // again and also uses it to scale reference-segment positions.
            motherboardAxis.CalibrationFactor = calibrationFactor;
            // The calibration command is sent only when the firmware supports encoder calibration;
            // otherwise only the local value changes.
            if (VersionFirmware >= minimumVersionSupportingCalibrationOfPositionEncoder)
            {
                SendCommandMotionApplyEncoderCalibrationFactor(motherboardAxis.AxisId, calibrationFactor);
            }
        }

        /// <summary>
        /// Is also run at start of application.
        /// </summary>
        /// <param name="checkAlways">if true then run also if already checked</param>
        internal bool AnyOfTheMotorDrivesMustBeUpdated(bool checkAlways)
        {
            // Result is the OR of every checked axis's update decision, so it stays false when no
            // axis qualifies, when all checks are skipped, or when every check fails.
            var runReferencing = false;
            foreach (var baseAxisLinear in LinearAxes)
            {
                // Only axes that carry the motor-driver interface have a drive whose configuration
                // can be queried; the other linear axes are skipped entirely.
                var motherboardAxis = baseAxisLinear as IHasTechnosoftMotorDriver;
                if (motherboardAxis != null)
                {
                    var axisId = baseAxisLinear.AxisId;
                    // Strictly greater than version_5_3, so firmware at exactly that version skips
                    // all driver queries and the method returns false.
                    if (VersionFirmware > version_5_3)
                    {
                        // A timeout on one axis is logged and the loop moves on to the next axis
                        // rather than aborting the whole check.
                        try
                        {
                            // Converts the axis id to a zero-based slot in
                            // versionConfigurationHasBeenChecked, with X at index 0; CheckIndex
                            // validates it before the array is read.
                            var index = axisId - MotionAxes.X;
                            CheckIndex(index, axisId);
                            // Without checkAlways, an axis whose flag is already set is not
                            // queried again. This method reads the flag but never sets it.
                            if (checkAlways || !versionConfigurationHasBeenChecked[index])
                            {
                                // Both queries are synchronous round trips to the firmware and can
                                // raise the timeout caught by the outer handler.
                                var driverFirmwareVersionOnChip = SendCommandMotionGetDriverFirmwareVersionSync(axisId);
                                var driverApplicationId = SendCommandMotionGetDriverApplicationIDSync(axisId);
                                // A separate handler so that a failure while deciding about the
                                // update is reported without being mistaken for a communication
                                // timeout.
                                try
                                {
                                    // The compound OR keeps a true from an earlier axis even if a
                                    // later axis returns false.
                                    runReferencing |= MotorDriveConfigurationMustBeUpdated(axisId, driverApplicationId, checkAlways);
                                }
                                catch (Exception exception1)
                                {
                                    Utils.HandleException(exception1, false);
                                }
                            }
                        }
                        catch (ApplicationTimeoutException timeoutException)
                        {
                            Utils.HandleException(timeoutException, false);
                        }
                    }
                }
            }

            return runReferencing;
        }

        /// <summary>
        /// It will never exit normally (by a break or return statement).
        /// It will be stopped by a thread abort.
        /// Do not pass XYInterface to it because it makes the override
        /// a mess because it doesn't function in override
        /// </summary>
        internal void InitializeAxes()
        {
            // Global motion settings come first, before the per-axis loop sends axis-specific
            // limits and parameters.
            Utils45.LogFunctionCall(this);

            // PID gains are sent as one global set only in closed-loop mode, and only with
            // firmware that supports the configuration flags query.
            if (MotionControl == MotionControl.ClosedLoopFeedForwardAndPID && VersionFirmware >= minimumVersionGetSigmaConfigurationFlags)
            {
                SendCommandMotionSetPidParams(MotionPidParameters.pGain, MotionPidParameters.iGain, MotionPidParameters.dGain, 1e12);
            }

            // Position monitoring applies to both closed-loop and advanced open-loop control, but
            // still needs its own firmware minimum.
            if (MotionControl == MotionControl.ClosedLoopFeedForwardAndPID || MotionControl == MotionControl.OpenAdvanced)
            {
                if (VersionFirmware >= minimumVersionPositionMonitoring)
                {
                    SendCommandMotionEnablePositionMonitoring(EnablePositionMonitoring, PositionMonitoringMargin);
                }
            }

            // With no linear axes, both velocity structures and the reference check are skipped;
            // ClearLowerLimit still runs at the end.
            if (LinearAxes != null)
            {
                // Each component is filled only if the list has enough axes, in X, Y, Z order by
                // list position; missing axes get 0.0. For example, a two-axis list gives z = 0.0.
                maxVelocityWhileTesting = new Velocity
                                          {
                                              x = LinearAxes.Count >= 1 ? LinearAxes[0].MaxSpeedWhileTesting : 0.0,
                                              y = LinearAxes.Count >= 2 ? LinearAxes[1].MaxSpeedWhileTesting : 0.0,
                                              z = LinearAxes.Count >= 3 ? LinearAxes[2].MaxSpeedWhileTesting : 0.0,
                                              // p-axis not relevant for joystick motions
                                              p = 360 * 100 //  6000 rpm = 36000 deg/s
                                          };

                maxVelocityUser = new Velocity
                                  {
                                      x = LinearAxes.Count >= 1 ? LinearAxes[0].MaxSpeedUser : 0.0,
                                      y = LinearAxes.Count >= 2 ? LinearAxes[1].MaxSpeedUser : 0.0,
                                      z = LinearAxes.Count >= 3 ? LinearAxes[2].MaxSpeedUser : 0.0,
                                      // p-axis not relevant for joystick motions
                                      p = 360 * 100 //  6000 rpm = 36000 deg/s
                                  };

                // Collects axes that support reference segments but have none configured, so that
                // a single combined error can be raised after the loop.
                var axesWithoutReferenceList = new List<MotionAxes>();

                // The boolean result is not used here; the call only refreshes drives whose flag
                // is still unset.
                AnyOfTheMotorDrivesMustBeUpdated(false);

                foreach (var baseAxisLinear in LinearAxes)
                {
                    // The control mode is copied onto the axis before EnforceNaturalLimits, so the
                    // limit logic sees the mode that is in effect.
                    baseAxisLinear.MotionControlMode = MotionControl;
                    baseAxisLinear.EnforceNaturalLimits();
                    var axisId = baseAxisLinear.AxisId;
                    // Wait handles are created per axis during initialization, before any command
                    // for this axis is sent.
                    baseAxisLinear.InitializeWaitHandles();

                    if (VersionFirmware >= minimumVersionSupportingCalibrationOfPositionEncoder)
                    {
                        // Resends the stored calibration factor on every initialization, so values
                        // set earlier through SetCalibrationFactorAxis reach the firmware again
                        // after a restart.
                        SendCommandMotionApplyEncoderCalibrationFactor(axisId, baseAxisLinear.CalibrationFactor);
                    }

                    // Stays 0.0 for axes without the motor-driver interface, and that zero is what
                    // gets sent in the linear properties command.
                    var meterPerSpindleRevolution = 0.0;
                    var technosoftAxis = baseAxisLinear as IHasTechnosoftMotorDriver;
                    if (technosoftAxis != null)
                    {
                        meterPerSpindleRevolution = technosoftAxis.MeterPerSpindleRevolution;
                        if (VersionFirmware >= minimumVersionPidFeedForwardParameters)
                        {
                            SendCommandMotionMaxAccelerationMaxDeceleration(axisId, technosoftAxis.MaxAcceleration, technosoftAxis.MaxDeceleration);
                        }
                    }

                    // In advanced open-loop mode each axis gets its own PID, feed-forward and
                    // settling parameters instead of the global PID set.
                    if (MotionControl == MotionControl.OpenAdvanced)
                    {
                        // A default parameter object is created when none was configured, so the
                        // per-axis commands always have an object to read from.
                        if (baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters == null)
                        {
                            baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters = new ClosedLoopFeedForwardAndPIDParameters();
                        }

                        // CheckSoftwareVersion also receives a caller name, unlike the plain
                        // version comparisons used elsewhere in this method.
                        if (CheckSoftwareVersion(minimumVersionPidFeedForwardParameters, true, "InitializeAxes"))
                        {
                            SendCommandMotionSetPidParamsPerAxis(baseAxisLinear.AxisId, baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.AxisPidParameters);
                            SendCommandMotionSetFeedForwardParamsPerAxis(baseAxisLinear.AxisId, baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.AccelerationGain ?? 0, baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.VelocityGain ?? 0);
                            // A null or non-positive SettlingTime compares as false, so settling
                            // parameters are sent only when a positive time is configured.
                            if (baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.SettlingTime > 0)
                            {
                                SendCommandMotionSetSettlingParamsPerAxis(baseAxisLinear.AxisId, baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.SettlingMargin ?? 0, baseAxisLinear.ClosedLoopFeedForwardAndPIDParameters?.SettlingTime ?? 0);
                            }
                        }
                    }

                    // An axis that has not been homed gets the unhomed work-area bounds; after
                    // homing, the configured set limits are used instead.
                    if (!baseAxisLinear.Homed)
                    {
                        SendCommandMotionSetPropertiesLinear(axisId, baseAxisLinear.MaxSpeedUser, baseAxisLinear.WorkAreaMinUnhomed, baseAxisLinear.WorkAreaMaxUnhomed, MotorType.Stepper2Phase, meterPerSpindleRevolution);
                    }
                    else
                    {
                        SendCommandMotionSetPropertiesLinear(axisId, baseAxisLinear.MaxSpeedUser, baseAxisLinear.WorkAreaSetMin, baseAxisLinear.WorkAreaSetMax, MotorType.Stepper2Phase,
                            meterPerSpindleRevolution);
                    }

                    // Joystick-related configuration needs firmware 5.4 or later.
                    if (VersionFirmware >= version_5_4)
                    {
                        // This setting takes no axis id, so the same value is sent again on each
                        // pass through the loop.
                        SendCommandConfigurationLimitJoystickMoveXYaxesIfZaxisIsInSpeedLimitZone(IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell);

                        // Called again after the unhomed/homed properties have been sent, so the
                        // limits are re-enforced before the joystick settings that follow.
                        baseAxisLinear.EnforceNaturalLimits();

                        // The limit profile is sent only when a profile distance is set and at
                        // least one of the four coefficients is nonzero; an all-zero profile is
                        // never sent.
                        if (baseAxisLinear.DistanceJoystickProfile != 0)
                        {
                            if (baseAxisLinear.JoystickProfileF3 != 0 || baseAxisLinear.JoystickProfileF2 != 0 || baseAxisLinear.JoystickProfileF1 != 0 || baseAxisLinear.JoystickProfileF0 != 0)
                            {
                                SendCommandConfigurationWorkareaLimitsProfileParameters(axisId, baseAxisLinear.DistanceJoystickProfile, baseAxisLinear.JoystickProfileF3, baseAxisLinear.JoystickProfileF2,
                                    baseAxisLinear.JoystickProfileF1, baseAxisLinear.JoystickProfileF0);
                            }
                        }

                        // The joystick velocity limit uses the operator speed level from
                        // MachineParameters for every axis.
                        SendCommandConfigurationSetMaxVelocityJoystick(baseAxisLinear, MachineParameters.OperatorJoystickSpeedLevel, OperatorJoystickSpeedRequestLevel.UseOperatorLevel);

                        // A skip band is sent only when at least one bound is nonzero; both bounds
                        // at zero means no skip range is configured.
                        if (baseAxisLinear.SkipVelocityMin != 0 || baseAxisLinear.SkipVelocityMax != 0)
                        {
                            SendCommandConfigurationSetJoystickMoveSkipVelocities(axisId, baseAxisLinear.SkipVelocityMin, baseAxisLinear.SkipVelocityMax);
                        }
                    }

                    if (VersionFirmware >= minimumVersionHomePositionOffset)
                    {
                        SendCommandMotionSetHomePositionOffset(axisId, baseAxisLinear.HomePositionOffset);
                    }

                    // ReSharper disable once SuspiciousTypeConversion.Global
                    var linearAxis = baseAxisLinear as AxisLinear;
                    // Only AxisLinear instances have an InverseHomingDirection setting; other
                    // BaseAxisLinear subtypes skip this command.
                    if (linearAxis != null && VersionFirmware >= minimumVersionInverseHomingDirection)
                    {
                        SendCommandMotionSetEnableInverseHomingDirection(axisId, linearAxis.InverseHomingDirection);
                    }

                    // ReSharper disable once SuspiciousTypeConversion.Global
                    if (baseAxisLinear is IHasReferenceSegments motherboardAxis)
                    {
                        // A null list and an empty list are treated the same way: the axis is
                        // recorded as having no reference segments.
                        var referenceSegments = motherboardAxis.ReferenceSegments;
                        if (referenceSegments != null && referenceSegments.Count > 0)
                        {
                            // Fewer than 10 segments raises a reported error, but the segments
                            // that exist are still sent below.
                            if (referenceSegments.Count < 10)
                            {
                                Utils.ReportError(
                                    new ReferencingException(string.Format("{0} reference segments for {1}-axis is less as expected", referenceSegments.Count, axisId),
                                        ApplicationErrors.LessReferenceSegmentsThenExpected));
                            }

                            // Positions are divided by the calibration factor before sending. For
                            // example, 0.1 with a factor of 1.02 is sent as about 0.098039.
                            foreach (var referenceSegment in referenceSegments)
                            {
                                SendCommandMotionSetSegmentPosition(axisId, referenceSegment.Index, referenceSegment.Width,
                                    referenceSegment.Position / baseAxisLinear.CalibrationFactor, referenceSegment.BlackToWhiteTransition, referenceSegment.AngleFlag);
                            }
                        }
                        else
                        {
                            axesWithoutReferenceList.Add(axisId);
                        }
                    }
                }

                // One report covers all axes lacking segments. Its callback runs calibration on
                // every axis and returns true.
                if (axesWithoutReferenceList.Count > 0)
                {
                    Utils.ReportError(
                        new AxesNotReferencedException(axesWithoutReferenceList,
                            parent =>
                            {
                                CalibrationRunAllAxes(parent);
                                return true;
                            }));

                    // The flag is recomputed on every initialization, so it clears as soon as all
                    // axes that support segments have some.
                    OneOrMoreAxesNotReferenced = true;
                }
                else
                {
                    OneOrMoreAxesNotReferenced = false;
                }
            }

            // Runs whether or not LinearAxes was present.
            ClearLowerLimit();
        }

        public virtual void InitializeWithConfigurationParameters()
        {
            // Entry point for applying a loaded configuration to the hardware.
            Utils45.LogFunctionCall(this);

            try
            {
                // Any exception from axis setup is handled without rethrowing, so the joystick
                // initialization below always runs.
                InitializeAxes();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            InitializeJoysticks();
        }

        internal void GenerateDefaultConfig(double maxSpeed)
        {
            // Fixed defaults for identity fields; ManufacturingDate takes the current local time
            // at the moment of the call.
            Name = "WELRORA Condor Sigma";
            SerialNumber = "0";
            ManufacturingDate = DateTime.Now;
            // Three default axes in X, Y, Z order, matching the index arithmetic used with
            // LinearAxes elsewhere. Only Z moves the head and shows hysteresis in the UI, and it
            // has a lower deceleration (0.17) than X and Y (0.2).
            LinearAxes = new List<BaseAxisLinear>
                         {
                             new AxisLinear
                             {
                                 AxisId = MotionAxes.X,
                                 WorkAreaMin = 0.0,
                                 WorkAreaMax = 0.370,
                                 MaxSpeedMachine = maxSpeed,
                                 MaxSpeedUser = maxSpeed,
                                 MaxSpeedWhileTesting = AxisLinear.DefaultMaxSpeedWhileTesting,
                                 MeterPerSpindleRevolution = 0.002,
                                 MovesHead = false,
                                 MotionControlMode = MotionControl,
                                 MaxAcceleration = 0.7,
                                 MaxDeceleration = 0.2
                             },
                             new AxisLinear
                             {
                                 AxisId = MotionAxes.Y,
                                 WorkAreaMin = 0.0,
                                 WorkAreaMax = 0.168,
                                 MaxSpeedMachine = maxSpeed,
                                 MaxSpeedUser = maxSpeed,
                                 MaxSpeedWhileTesting = AxisLinear.DefaultMaxSpeedWhileTesting,
                                 MeterPerSpindleRevolution = 0.002,
                                 MovesHead = false,
                                 MotionControlMode = MotionControl,
                                 MaxAcceleration = 0.7,
                                 MaxDeceleration = 0.2
                             },
                             new AxisLinear
                             {
                                 AxisId = MotionAxes.Z,
                                 WorkAreaMin = 0.0,
                                 WorkAreaMax = 0.168,
                                 MaxSpeedMachine = maxSpeed,
                                 MaxSpeedUser = maxSpeed,
                                 MaxSpeedWhileTesting = AxisLinear.DefaultMaxSpeedWhileTesting,
                                 HysteresisDown = 0,
                                 ShowHysteresisInUI = true,
                                 MeterPerSpindleRevolution = 0.002,
                                 MovesHead = true,
                                 MotionControlMode = MotionControl,
                                 MaxAcceleration = 0.7,
                                 MaxDeceleration = 0.17
                             }
                         };

            // Axes is rebuilt from LinearAxes, so any earlier Axes content is discarded.
            Axes = new List<IAxis>();
            Axes.AddRange(LinearAxes);
            // Embedded XML resources are read after the defaults are assigned, so values they
            // contain are applied on top of the defaults above.
            ReadAdditionalConfiguration(Assembly.GetAssembly(GetType()), "Resources");
            // Overridable hook that runs last, after the XML resources have been read.
            ConfigurePeripherals();
        }

        /// <summary>
        /// Empty in this class; derived classes override it to add peripheral configuration.
        /// </summary>
        protected virtual void ConfigurePeripherals()
        {
        }

        /// <summary>
        /// Reads every WPF resource under the given directory whose file name ends with the config
        /// suffix. Each match is read in the order the resource list returns it.
        /// </summary>
        private void ReadAdditionalConfiguration(Assembly assembly, string resourceDir)
        {
            var assemblyPrefix = Utils.TypeToResourceDirectoryInPackNotation(assembly);
            var resourcesInThisAssembly = Utils.GetListOfWpfResources(assembly, resourceDir);

            foreach (var resourcesPath in resourcesInThisAssembly)
            {
                // EndsWith with a string argument is case-sensitive, so a name that differs only
                // in letter case is not picked up.
                if (Path.GetFileName(resourcesPath).EndsWith("sigmaconfig.xml"))
                {
                    // The assembly's pack-notation prefix plus the resource path gives the URI
                    // that Application.GetResourceStream resolves.
                    var resourceUri = new Uri(assemblyPrefix + resourcesPath, UriKind.RelativeOrAbsolute);
                    ReadXmlFromEmbeddedResource(resourceUri);
                }
            }
        }

        /// <summary>
        /// Opens one embedded resource and feeds it to ReadXml. Both the stream and the reader are
        /// disposed when the using blocks end.
        /// </summary>
        private void ReadXmlFromEmbeddedResource(Uri uri)
        {
            using (var stream = Application.GetResourceStream(uri).Stream)
            {
                using (var reader = XmlReader.Create(stream))
                {
                    // The flag is true only while ReadXml runs, so code that checks it can tell a
                    // configuration restore is in progress.
                    restoreMachineConfigInProgress = true;
                    ReadXml(reader);
                    restoreMachineConfigInProgress = false;
                }
            }
        }

        // instance method not static, because is overridden in derived classes
        public virtual void ReportConfiguration(XmlWriter writer)
        {
            // Writes identity, build time, manufacturing date and firmware version as child
            // elements of whatever element the caller has opened.
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("BuildTime", BuildTime.ToString("yyyy-MM-dd HH:mm:ss"));
            writer.WriteElementString("ManufacturingDate", ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss"));
            writer.WriteElementString("SoftwareVersion", VersionFirmware.ToString());

            // The measurement unit gets its own element with its full type name as an attribute,
            // and then writes its own content inside that element.
            if (MeasurementUnit != null)
            {
                writer.WriteStartElement("MeasurementUnit");
                writer.WriteAttributeString("type", MeasurementUnit.GetType().FullName);
                ((ISupportsReportConfiguration)MeasurementUnit).ReportConfiguration(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region private and internal methods

        /// <summary>
        /// Builds a multi-line dump of the application settings, one per line, with names
        /// left-aligned in a 47-character column.
        /// </summary>
        private static string GetAppConfig()
        {
            var settings = Settings.Default;

            var stringBuilder = new StringBuilder();
            // fmt3 quotes the value, fmt2 adds a micrometre unit and fmt4 a seconds unit. Only
            // some lines pass the invariant culture, so the others format numbers with the current
            // culture.
            var fmt = "{0,-47}: {1}";
            var fmt3 = "{0,-47}: '{1}'";
            var fmt2 = "{0,-47}: {1} [µm]";
            var fmt4 = "{0,-47}: {1} [s]";
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "MaxSampleFrequency", settings.MaxSampleFrequency));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "SampleFrequencyScreenUpdate", settings.SampleFrequencyScreenUpdate));
            stringBuilder.AppendLine(string.Format(fmt, "useSerialPort", settings.useSerialPort));
            stringBuilder.AppendLine(string.Format(fmt, "SerialPortControl", settings.SerialPortControl));
            stringBuilder.AppendLine(string.Format(fmt, "SerialPortBulk", settings.SerialPortBulk));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "TimeoutFactorLinearMovements", settings.TimeoutFactorLinearMovements));
            stringBuilder.AppendLine(string.Format(fmt, "ActivateLEDS", settings.ActivateLEDS));
            stringBuilder.AppendLine(string.Format(fmt, "MinimizeMessageBoxes", settings.MinimizeMessageBoxes));
            stringBuilder.AppendLine(string.Format(fmt, "maxBytesReservedForSampleData", settings.maxBytesReservedForSampleData));
            stringBuilder.AppendLine(string.Format(fmt, "MoveMultipleAxesSimultanously", settings.MoveMultipleAxesSimultanously));
            stringBuilder.AppendLine(string.Format(fmt, "FactoryMode", settings.FactoryMode));
            stringBuilder.AppendLine(string.Format(fmt, "ProtocolVersion", settings.ProtocolVersion));
            stringBuilder.AppendLine(string.Format(fmt3, "LastLocationDspFirmwareImage", settings.LastLocationDspFirmwareImage));
            // These two flags are listed only when set, so the dump stays shorter in the usual
            // case.
            if (settings.TestHexagonWithoutHeadAttachedSignal)
            {
                stringBuilder.AppendLine(string.Format(fmt, "TestHexagonWithoutHeadAttachedSignal", settings.TestHexagonWithoutHeadAttachedSignal));
            }

            if (settings.ProgramAll3ImagesWhenRunningFromBootloaderLocation)
            {
                stringBuilder.AppendLine(string.Format(fmt, "ProgramAll3ImagesWhenRunningFromBootloaderLocation", settings.ProgramAll3ImagesWhenRunningFromBootloaderLocation));
            }

            stringBuilder.AppendLine(string.Format(fmt, "ApplyAirValveAfterEachMeasurement", settings.ApplyAirValveAfterEachMeasurement));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt4, "DurationAirValveAfterEachMeasurement", settings.DurationAirValveAfterEachMeasurement));
            // Converts metres to micrometres for display. For example, a setting of 0.005 prints
            // as 5000 [µm].
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt2, "SafeZHeightForRelativeMoves", 1e6 * settings.SafeZHeightForRelativeMoves));
            stringBuilder.AppendLine(string.Format(fmt, "ReverseXForRelativeMoves", settings.ReverseXForRelativeMoves));
            stringBuilder.AppendLine(string.Format(fmt, "ReverseYForRelativeMoves", settings.ReverseYForRelativeMoves));
            stringBuilder.AppendLine(string.Format(fmt, "BreakValueExternalTrigger", settings.BreakValueExternalTrigger));
            stringBuilder.AppendLine(string.Format(fmt, "ResetRelativePositionsBeforeEachTest", settings.ResetRelativePositionsBeforeEachTest));
            stringBuilder.AppendLine(string.Format(fmt, "ShowForce", settings.ShowForce));
            stringBuilder.AppendLine(string.Format(fmt, "ShowMemoryUsage", settings.ShowMemoryUsage));
            stringBuilder.AppendLine(string.Format(fmt, "ShowMemoryUsageAllIndicators", settings.ShowMemoryUsageAllIndicators));

            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "PrivateBytesLowerlimitCriticalInMByte", settings.PrivateBytesLowerlimitCriticalInMByte));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "PrivateBytesLowerlimitWarningInMByte", settings.PrivateBytesLowerlimitWarningInMByte));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt, "PrivateBytesLowerlimitIncreasingInMByte", settings.PrivateBytesLowerlimitIncreasingInMByte));

            stringBuilder.AppendLine(string.Format(fmt3, "PreferredFiducialRecognitionImplementation", settings.PreferredFiducialRecognitionImplementation));

            stringBuilder.AppendLine(string.Format(fmt, "CameraMovesControlXYSimultanously", settings.CameraMovesControlXYSimultanously));
            // The appended text is part of the format string, so it is printed after the value on
            // the same line.
            stringBuilder.AppendLine(string.Format(fmt + " (= InitializeOutputsAtStartupOrExit)", "InitializeOutputsAtPowerDownOrPowerUp", settings.InitializeOutputsAtPowerDownOrPowerUp));
            stringBuilder.AppendLine(string.Format(fmt, "LeadFrameDefaultSlotNumber", settings.LeadFrameDefaultSlotNumber));
            stringBuilder.AppendLine(string.Format(fmt, "NrOfTests", settings.NrOfTests));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, fmt2, "TargetPositionXLeadframe", 1e6 * settings.TargetPositionXLeadframe));
            stringBuilder.AppendLine(string.Format(fmt, "ShowInputs", settings.ShowInputs));
            stringBuilder.AppendLine(string.Format(fmt, "ShowOutputs", settings.ShowOutputs));
            stringBuilder.AppendLine(string.Format(fmt, "DebugAutoFocus", settings.DebugAutoFocus));

            stringBuilder.AppendLine(string.Format(fmt, "EnableDeepAccessTest", settings.EnableDeepAccessTest));
            stringBuilder.AppendLine(string.Format(fmt, "PositionDataType", settings.PositionDataType));
            stringBuilder.AppendLine(string.Format(fmt, "NoiseInjectionGain", settings.NoiseInjectionGain));

            stringBuilder.AppendLine(string.Format(fmt, "LeadframeMagazineMoveInDirectlyAfterBarcodeScan", settings.LeadframeMagazineMoveInDirectlyAfterBarcodeScan));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Short block between two separator lines. A null Name or SerialNumber prints as (Null)
        /// instead of an empty field.
        /// </summary>
        private string GetSummaryOfMachine()
        {
            var stringBuilder = new StringBuilder();
            var fmt = "{0,-20}: '{1}'";
            stringBuilder.AppendLine(Utils.Separator2);
            stringBuilder.AppendLine("Tester summary");
            stringBuilder.AppendLine(string.Format(fmt, "Name", Name ?? "(Null)"));
            stringBuilder.AppendLine(string.Format(fmt, "SerialNumber", SerialNumber ?? "(Null)"));
            stringBuilder.AppendLine(string.Format(fmt, "Manufacturing time", ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss")));
            stringBuilder.AppendLine(string.Format(fmt, "Software build time", BuildTime.ToString("yyyy-MM-dd HH:mm:ss")));
            stringBuilder.AppendLine(string.Format(fmt, "Software version", VersionFirmware));
            stringBuilder.AppendLine(string.Format(fmt, "Running since", SigmaStartTime.ToString("yyyy-MM-dd HH:mm:ss")));
            stringBuilder.AppendLine(string.Format("{0,-20}: {1}", "Configuration flags", sigmaConfigurationFlags));
            stringBuilder.AppendLine(string.Format("{0,-20}: {1}", "Motion control", MotionControl));
            stringBuilder.AppendLine(Utils.Separator2);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Two-line indented description of which firmware image is running and from where; the
        /// three predicates below trace it before they decide.
        /// </summary>
        private string ImageInfoInfo2String()
        {
            var stringBuilder = new StringBuilder();
            var fmt = "  {0,-41}: '{1}'";
            stringBuilder.AppendLine(string.Format(fmt, "ImageLocationCurrentlyRunningDspFirmware", ImageLocationCurrentlyRunningDspFirmware));
            stringBuilder.AppendLine(string.Format(fmt, "KindOfCurrentlyRunningDspFirmware", KindOfCurrentlyRunningDspFirmware));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// True only for the service app running from the bootloader location; any other location
        /// or application kind gives false.
        /// </summary>
        private bool ServiceAppInBootloaderLocation()
        {
            Utils45.LogFunctionCall(this);

            Trace.WriteLine(ImageInfoInfo2String());

            if (ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.BootLoader)
            {
                if (KindOfCurrentlyRunningDspFirmware == ApplicationId.ServiceApp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the normal application runs from either the bootloader or the emulator
        /// location.
        /// </summary>
        private bool RunningFromEmulator()
        {
            Utils45.LogFunctionCall(this);

            Trace.WriteLine(ImageInfoInfo2String());
            if (ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.BootLoader || ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.Emulator)
            {
                if (KindOfCurrentlyRunningDspFirmware == ApplicationId.Application)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the normal application runs from the DSP application location or the emulator.
        /// An application running on the emulator therefore also satisfies RunningFromEmulator.
        /// </summary>
        private bool RunningCorrectFirmware()
        {
            Utils45.LogFunctionCall(this);

            Trace.WriteLine(ImageInfoInfo2String());
            if (ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.DspApp || ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.Emulator)
            {
                if (KindOfCurrentlyRunningDspFirmware == ApplicationId.Application)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Switches recording of force data to a timestamped CSV file. RecordingForceData is
        /// assigned last, after the helper has been created or released.
        /// </summary>
        internal void RecordForceData4MeasuringCreep(bool enable)
        {
            Utils45.LogFunctionCall($"enable: {enable}");

            if (enable)
            {
                // A new file name is generated from the current local time on each enable, in the
                // configured results directory.
                var now = DateTime.Now;
                var filepath = Path.Combine(MachineParameters.ResultsDir, "RecordedForceData4MeasuringCreep_" + Utils.FormatDateTimeForFileName(now) + ".csv");

                helperClassForRecordingCreep = new HelperClassForRecordingCreep(filepath);
            }
            else
            {
                // Disposing before dropping the reference closes the file before a later enable
                // creates a new helper.
                helperClassForRecordingCreep.Dispose();
                helperClassForRecordingCreep = null;
            }

            RecordingForceData = enable;
        }

        /// <summary>
        /// Runs PerformHomingAction on its own long-running task, so the caller's thread is not
        /// blocked while homing.
        /// </summary>
        private async void PerformHomingActionAsync(CancellationToken cancellationToken, bool unconditionally, bool pAxisUnconditionallyIfNoEncoder)
        {
            // LongRunning hints the scheduler to use a dedicated thread. The token is also passed
            // to StartNew, so a token that is already cancelled prevents the homing work from
            // starting at all.
            await Task.Factory.StartNew(() =>
                                        {
                                            Utils45.LogStartBackgroundTask(this, "Homing");
                                            PerformHomingAction(cancellationToken, unconditionally, pAxisUnconditionallyIfNoEncoder);
                                        }, cancellationToken, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
        }

        #endregion private and internal methods
    }
}
