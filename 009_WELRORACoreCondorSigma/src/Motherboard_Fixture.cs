/*
 * Extends the partial Motherboard class with joystick setup and button translation, position
 * checks, trigger fan-out, axis type conversion and a set of production-test entry points.
 * Joystick axes are mapped and given profile parameters from JoystickParametersList. Physical
 * button bit masks are turned into virtual buttons through JoystickButtonMappings, or through a
 * fixed default table when no mappings are set. PrepareForProductionAid fills in the image stores,
 * wait handles, default linear axes and joystick parameters that the Test* methods marked with
 * TestOkCallableFunction then rely on. Several of those tests switch the position data type and
 * sample frequency, wait up to one second for fresh samples, and restore the previous settings in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.ImageStoreImpl;

using PhysicalJoystickButtons = WELRORA.TesterInterface.JoystickButtons;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard
    {
        /// <summary>
        /// Sets up the joysticks in a fixed order: it first maps the X, Y and Z motion axes, then
        /// sends the profile parameters of every entry in JoystickParametersList. When
        /// JoysticksConnected is false, nothing is sent at all.
        /// </summary>
        private void InitializeJoysticks(
            )
        {
            Utils45.LogFunctionCall(this);

            // With verbose tracing on, the button mapping table is written to the trace before any
            // command is sent, so a wrong mapping can be spotted even when no joystick is
            // connected.
            if (tsTesterConfiguration.TraceVerbose)
            {
                System.Diagnostics.Trace.WriteLine("Mapping of joystick buttons");
                System.Diagnostics.Trace.WriteLine(JoystickButtonMapping.GetMapping(JoystickButtonMappings));
            }

            if (JoysticksConnected)
            {
                Utils.ReportProgress("Map joysticks axes");
                // Only X, Y and Z are mapped here. An entry whose mapping is MotionAxis_P, such as
                // the right joystick's left/right entry in the default list, still gets its
                // profile parameters below but is not mapped by this method.
                this.MapJoyStickAxis(JoystickMapping.MotionAxis_X, true);
                this.MapJoyStickAxis(JoystickMapping.MotionAxis_Y, true);
                this.MapJoyStickAxis(JoystickMapping.MotionAxis_Z, true);

                Utils.ReportProgress("Sending profile parameters to joysticks");
                if (this.JoystickParametersList != null)
                {
                    foreach (JoystickParameters item in this.JoystickParametersList)
                    {
                        // Each entry passes its own physical axis, ZeroPoint, dead-zone fraction
                        // and the four values f3 to f0 unchanged. A null list skips this step
                        // without an error.
                        this.SendCommandJoysticksSetProfileParameters(
                            item.JoystickAxis,
                            item.ZeroPoint,
                            item.DeadZoneFractionOfJoystickAxisRange,
                            item.f3,
                            item.f2,
                            item.f1,
                            item.f0);
                    }
                }

                Utils.ReportProgress("Joysticks have been initialized");
            }
        }

        /// <summary>
        /// Maps or unmaps every entry in JoystickParametersList. With map true each physical axis
        /// is sent its configured motion axis; with map false it is sent MotionAxis_None. This
        /// method does not check JoysticksConnected, and a null list sends nothing.
        /// </summary>
        private void MapJoyStickAxes(
            bool map)
        {
            if (this.JoystickParametersList != null)
            {
                foreach (JoystickParameters item in this.JoystickParametersList)
                {
                    this.SendCommandConfigurationMapJoystick(
                        item.JoystickAxis,
                        map ? item.JoystickMapping : JoystickMapping.MotionAxis_None,
                        item.UpAndRightIncrements);
                }
            }
        }

        /// <summary>
        /// Maps or unmaps only the first entry whose JoystickMapping equals axisToMap. It does
        /// nothing when no joystick is connected, when the list is null, or when no entry uses that
        /// motion axis.
        /// </summary>
        private void MapJoyStickAxis(
            JoystickMapping axisToMap,
            bool map)
        {
            if (this.JoysticksConnected && this.JoystickParametersList != null)
            {
                foreach (JoystickParameters item in this.JoystickParametersList)
                {
                    if (item.JoystickMapping == axisToMap)
                    {
                        this.SendCommandConfigurationMapJoystick(
                            item.JoystickAxis,
                            map ? item.JoystickMapping : JoystickMapping.MotionAxis_None,
                            item.UpAndRightIncrements);
                        // Returning here means that if two entries name the same motion axis, only
                        // the earlier one in the list is configured.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds four fresh entries: the left stick drives Y (down/up) and X (left/right), and the
        /// right stick drives Z (down/up) and P (left/right). Every entry has zero dead zone, f3 =
        /// 1 and f2, f1, f0 = 0. ZeroPoint is not set, so it keeps the default of its type. The two
        /// right-stick entries have UpAndRightIncrements false, while the left-stick entries have
        /// it true.
        /// </summary>
        internal static List<JoystickParameters> GetDefaultJoystickAxisParameters(
            )
        {
            // this seems to be a reasonable default too
            return new List<JoystickParameters> {
                    new JoystickParameters
                    {
                        // For example, with this entry, pushing the left joystick up increments Y,
                        // because UpAndRightIncrements is true.
                        JoystickAxis = JoystickAxes.LeftJoystick_DownUp,
                        JoystickMapping = JoystickMapping.MotionAxis_Y,
                        UpAndRightIncrements = true,
                        DeadZoneFractionOfJoystickAxisRange = 0.0d,
                        f3 = 1.0d,
                        f2 = 0.0d,
                        f1 = 0.0d,
                        f0 = 0.0d,
                    },
                    new JoystickParameters
                    {
                        JoystickAxis = JoystickAxes.LeftJoystick_LeftRight,
                        JoystickMapping = JoystickMapping.MotionAxis_X,
                        UpAndRightIncrements = true,
                        DeadZoneFractionOfJoystickAxisRange = 0.0d,
                        f3 = 1.0d,
                        f2 = 0.0d,
                        f1 = 0.0d,
                        f0 = 0.0d,
                    },

                    new JoystickParameters
                    {
                        JoystickAxis = JoystickAxes.RightJoystick_DownUp,
                        JoystickMapping = JoystickMapping.MotionAxis_Z,
                        UpAndRightIncrements = false,
                        DeadZoneFractionOfJoystickAxisRange = 0.0d,
                        f3 = 1.0d,
                        f2 = 0.0d,
                        f1 = 0.0d,
                        f0 = 0.0d,
                    },

                    new JoystickParameters
                    {
                        JoystickAxis = JoystickAxes.RightJoystick_LeftRight,
                        JoystickMapping = JoystickMapping.MotionAxis_P,
                        UpAndRightIncrements = false,
                        DeadZoneFractionOfJoystickAxisRange = 0.0d,
                        f3 = 1.0d,
                        f2 = 0.0d,
                        f1 = 0.0d,
                        f0 = 0.0d
                    },
                };
        }

        /// <summary>
        /// Translates a single physical button. When JoystickButtonMappings is null, the fixed
        /// default table is used. Otherwise the configured list is searched, and a button without
        /// an entry in a non-null list throws JoystickButtonNotMapped.
        /// </summary>
        private VirtualJoystickButtons PhysicalJoystickButtonToVirtualJoystickButton(
            PhysicalJoystickButtons physicalButton)
        {
            if (this.JoystickButtonMappings == null)
            {
                // use physical = virtual buttons
                return PhysicalJoystickButtonToDefaultVirtualJoystickButton(physicalButton);
            }
            else
            {
                // Entries are scanned in list order, so if a physical button appears twice, the
                // first entry decides.
                foreach (JoystickButtonMapping mapping in this.JoystickButtonMappings)
                {
                    if (physicalButton == mapping.PhysicalButton)
                    {
                        // The comparison calls the default table, which throws ArgumentException
                        // for a physical button that has no case there. A configured entry must
                        // therefore name one of the twelve buttons listed in that switch. A
                        // differing result is only traced and does not change the returned value.
                        if (PhysicalJoystickButtonToDefaultVirtualJoystickButton(mapping.PhysicalButton) != mapping.VirtualButton)
                        {
                            Trace.WriteLine(string.Format("physical button '{0}' has been mapped to '{1}'", mapping.PhysicalButton, mapping.VirtualButton));
                        }

                        return mapping.VirtualButton;
                    }
                }
            }

            throw new CoreCondorSigmaException(string.Format("Joystick button '{0}' has not been mapped", physicalButton), ApplicationErrors.JoystickButtonNotMapped);
        }

        /// <summary>
        /// Translate a physical joystick button to its default virtual counterpart
        /// </summary>
        /// <param name="physicalButton"></param>
        /// <returns></returns>
        private static VirtualJoystickButtons PhysicalJoystickButtonToDefaultVirtualJoystickButton(
            PhysicalJoystickButtons physicalButton)
        {
            // Holds a fixed one-to-one table of twelve physical buttons; any other value throws
            // ArgumentException. GetJoystickMappingDefault relies on this same table, so the two
            // must list the same buttons.
            switch (physicalButton)
            {
                case PhysicalJoystickButtons.Grade_1: return VirtualJoystickButtons.VirtualSigmaStage1;
                case PhysicalJoystickButtons.Grade_2: return VirtualJoystickButtons.VirtualSigmaStage2;
                case PhysicalJoystickButtons.LowerLimit: return VirtualJoystickButtons.VirtualSigmaStageDown;
                case PhysicalJoystickButtons.Grade_3: return VirtualJoystickButtons.VirtualSigmaStageUp;
                case PhysicalJoystickButtons.DoTest: return VirtualJoystickButtons.VirtualTriggerStartTestingGood;
                case PhysicalJoystickButtons.Delete: return VirtualJoystickButtons.VirtualTriggerStopTesting;
                case PhysicalJoystickButtons.Grading: return VirtualJoystickButtons.VirtualFanNext;
                case PhysicalJoystickButtons.Park: return VirtualJoystickButtons.VirtualMoveToIdlePosition;
                case PhysicalJoystickButtons.SpecialFunction: return VirtualJoystickButtons.VirtualSpecialWaitForTrigger;
                case PhysicalJoystickButtons.ApplyVacuum: return VirtualJoystickButtons.VirtualSpecialTestingStarted;
                case PhysicalJoystickButtons.NewSample: return VirtualJoystickButtons.VirtualSpecialTestingCompleted;
                case PhysicalJoystickButtons.Null: return VirtualJoystickButtons.VirtualTriggerStartTestingBad;

                default:
                    throw new ArgumentException(string.Format("No default for '{0}'", physicalButton));
            }
        }

        /// <summary>
        /// Multiple event had been detected on the physical buttons.
        /// We use one event at a time.
        /// </summary>
        /// <param name="pressedButtons">Button nominally pressed.</param>
        /// <returns></returns>
        private VirtualJoystickButtons PhysicalJoystickButtons2VirtualJoystickButtons(
            PhysicalJoystickButtons pressedButtons)
        {
            // Used when a button event mask may carry several pressed buttons at once; only one of
            // them is translated per call.
            var virtualButtons = VirtualJoystickButtons.None;
            // Enum.GetValues returns members sorted by their underlying value. If the mask
            // contains two member values, the smaller one is translated and the other is ignored.
            foreach (PhysicalJoystickButtons btn in Enum.GetValues(typeof(PhysicalJoystickButtons)))
            {
                // The test works on the low 16 bits of both values. A member whose value is zero
                // can never match, because the AND with it is always zero.
                if (0 != ((ushort)pressedButtons & (ushort)btn))
                {
                    return this.PhysicalJoystickButtonToVirtualJoystickButton(btn);
                }
            }

            // Reached when no member bit is set in the mask, for example with a zero mask. A
            // matching but unmapped button throws inside the call above instead of reaching this
            // line.
            return virtualButtons;
        }

        /// <summary>
        /// Mapping from physical joystick buttons to their default meaning
        /// </summary>
        /// <returns></returns>
        private static List<JoystickButtonMapping> GetJoystickMappingDefault()
        {
            // These are the twelve buttons that have a case in
            // PhysicalJoystickButtonToDefaultVirtualJoystickButton, so building the list below
            // never throws.
            var physicalButtons = new PhysicalJoystickButtons[] {
                PhysicalJoystickButtons.Grade_1,
                PhysicalJoystickButtons.Grade_2,
                PhysicalJoystickButtons.LowerLimit,
                PhysicalJoystickButtons.Grade_3,
                PhysicalJoystickButtons.DoTest,
                PhysicalJoystickButtons.Delete,
                PhysicalJoystickButtons.Grading, // 2016-09-08
                PhysicalJoystickButtons.Park, // 2017-05-02
                PhysicalJoystickButtons.SpecialFunction, // 2017-05-09
                PhysicalJoystickButtons.ApplyVacuum, // 2017-05-09
                PhysicalJoystickButtons.NewSample, // 2017-05-09
                PhysicalJoystickButtons.Null, // 2017-06-16
             };
            var result = new List<JoystickButtonMapping>();

            foreach (var physicalButton in physicalButtons)
            {
                // Each entry pairs a button with its default virtual button, so using this list
                // gives the same results as a null JoystickButtonMappings.
                result.Add(new JoystickButtonMapping() { PhysicalButton = physicalButton, VirtualButton = Motherboard.PhysicalJoystickButtonToDefaultVirtualJoystickButton(physicalButton) });
            }
            return result;
        }

        /// <summary>
        /// Firmware at or above version_5_3 gets a combined press/release command. Older firmware
        /// only has a press command, so a release request (press false) sends nothing there.
        /// </summary>
        internal void SimulateJoystickButtonPressOrRelease(
            PhysicalJoystickButtons btns,
            bool press)
        {
            if (this.VersionFirmware >= version_5_3)
            {
                this.SendCommandJoysticksSimulateButtonPressOrRelease(
                    btns,
                    press);
            }
            else if (press)
            {
                this.SendCommandJoysticksSimulateButtonPress(btns);
            }
        }

        /// <summary>
        /// Compare the (linear) position of a move to the current position.
        /// </summary>
        /// <param name="currentPos">The current position of all axes</param>
        /// <param name="position">The position of the requested move +  which axes are involved</param>
        /// <param name="acceptableError">The error in a <see cref="double"/> value that we consider to be "at" the required position.</param>
        /// <returns>True if all axes in <paramref name="position"/> are at the specified position, false otherwise.</returns>
        protected static bool AreWeThereYet(
            Position currentPos,
            PositionWithEnabledAxes position,
            double acceptableError)
        {
            // The XY flag from the full overload is discarded. acceptableError becomes the linear
            // tolerance, and the rotational tolerance stays at its default of 0.01.
            bool moveXYRequired;
            return AreWeThereYet(
                currentPos,
                position,
                out moveXYRequired,
                acceptableError);
        }

        /// <summary>
        /// Determine whether the tool has reached the required position.
        /// </summary>
        /// <param rname="currentPos">Current position.</param>
        /// <param rname="position">Required position plus a list of axes.</param>
        /// <param rname="moveXYRequired"></param>
        /// <param rname="acceptableError">In µm for the linear axes.</param>
        /// <param rname="acceptableRotationalError">In degree for the rotational axes.</param>
        /// <returns></returns>
        protected static bool AreWeThereYet(
            Position currentPos,
            PositionWithEnabledAxes position,
            out bool moveXYRequired,
            double acceptableLinearError = 3.6e-7,
            double acceptableRotationalError = 0.01)
        {
            // moveXYRequired is true on any false result caused by X or Y, and false once both X
            // and Y are within tolerance. A false return with moveXYRequired false therefore means
            // only Z or P is off.
            moveXYRequired = true;
            // Axes whose Move flag is off are ignored entirely. A difference exactly equal to the
            // tolerance counts as not arrived, because the test uses >=. For example, with the
            // default 3.6e-7, a target x of 0.0100000 against a current x of 0.0100004 gives a
            // difference of 4e-7, so the result is false and moveXYRequired is true.
            if (position.MoveX && Math.Abs(position.x - currentPos.x) >= acceptableLinearError)
            {
                return false;
            }

            if (position.MoveY && Math.Abs(position.y - currentPos.y) >= acceptableLinearError)
            {
                return false;
            }

            // From here on, a false result can only come from Z or P.
            moveXYRequired = false;
            if (position.MoveZ && Math.Abs(position.z - currentPos.z) >= acceptableLinearError)
            {
                return false;
            }

            // P uses the separate rotational tolerance, so a P difference of 0.005 passes with the
            // default 0.01, even though it would fail the linear tolerance.
            if (position.MoveP && Math.Abs(position.p - currentPos.p) >= acceptableRotationalError)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the tool-to-camera offset map into the XY table map data directory, under the
        /// file name held in FileToolToCameraOffsetMap.
        /// </summary>
        internal void SaveToolToCameraOffsets()
        {
            string toolToCameraOffsetMapPath = Path.Combine(MachineParameters.XYTableMapDataDir, FileToolToCameraOffsetMap);
            this.MapOfCameraOffsets.ToFile(toolToCameraOffsetMapPath);
        }

        /// <summary>
        /// Forwards the same trigger to each IDoTrigger in enumeration order. A null collection or
        /// a null element is skipped without error, and an exception thrown by one trigger stops
        /// the remaining ones. The other SendTrigger* helpers below follow the same pattern and
        /// differ only in the trigger method they call.
        /// </summary>
        protected static void SendTriggerStartTesting(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerStartTesting(cancellationToken);
            }
        }
        protected static void SendTriggerStopTesting(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerStopTesting(cancellationToken);
            }
        }

        private static void SendTriggerForceExceeded(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerForceExceeded(cancellationToken);
            }
        }

        protected static void SendTriggerStopSignalReceived(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerStopSignalReceived(cancellationToken);
            }
        }

        private static void SendTriggerSensorTemperatureTooHigh(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerSensorTemperatureTooHigh(cancellationToken);
            }
        }

        private static void SendTriggerSensorTemperatureOk(
            IEnumerable<IDoTrigger> doTriggers,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (doTriggers == null)
            {
                return;
            }
            foreach (var dotrigger in doTriggers)
            {
                dotrigger?.SendTriggerSensorTemperatureOk(cancellationToken);
            }
        }

        /// <summary>
        /// The base class always throws, so a derived board that has rotational axes must override
        /// this method to return their control.
        /// </summary>
        public virtual IRotatingAxisControl GetRotationalAxisControl(
            RotationalAxis rotationalAxis)
        {
            throw new NotImplementedException(string.Format("{0} ({1})should be overridden.", Utils45.GetNameOfCallingFunction(), rotationalAxis));
        }

        /// <summary>
        /// Brings every linear axis into line with the current motion mode. With an external motion
        /// platform, each plain AxisLinear is replaced by an AxisLinearHighForceAssembly built from
        /// it. Without one, the conversion runs the other way.
        /// </summary>
        internal void ConvertAxes(
            )
        {
            var highForceMode = this.HasExternalMotionPlatform();

            // An index loop is used because the list slots are replaced in place, which a foreach
            // over the same list would not allow.
            for (int k = 0; k < LinearAxes.Count; k++)
            {
                var a = this.LinearAxes[k];
                if (highForceMode)
                {
                    if (a is AxisLinear)
                    {
                        Trace.WriteLine(string.Format("Converting {0}-axis to {1}", a.AxisId, typeof(AxisLinearHighForceAssembly).Name));
                        // The new axis is constructed from the old one, and the old object is
                        // dropped from LinearAxes.
                        var newAxis = new AxisLinearHighForceAssembly(a);
                        this.LinearAxes[k] = newAxis;
                    }
                }
                else
                {
                    if (a is AxisLinearHighForceAssembly)
                    {
                        Trace.WriteLine(string.Format("Converting {0}-axis to {1}", a.AxisId, typeof(AxisLinear).Name));
                        var newAxis = new AxisLinear(a);
                        this.LinearAxes[k] = newAxis;
                    }
                }
            }

            // MotionControl is set on every call, even when no axis needed converting.
            this.MotionControl = highForceMode ? MotionControl.ExternalMotionPlatform : MotionControl.ClosedLoopSpeedControl;
        }

        /// <summary>
        /// Uses the same type tests as ConvertAxes and returns true at the first axis that
        /// ConvertAxes would replace. A null LinearAxes returns false.
        /// </summary>
        internal bool CheckWhetherOneOrMoreAxesMustBeConverted(
            )
        {
            if (this.LinearAxes == null)
            {
                return false;
            }

            var highForceMode = this.HasExternalMotionPlatform();
            foreach (var a in this.LinearAxes)
            {
                if (highForceMode)
                {
                    if (a is AxisLinear)
                    {
                        return true;
                    }
                }
                else
                {
                    if (a is AxisLinearHighForceAssembly)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Converts a target force in N to ADC counts in two steps. The force calibration is
        /// inverted first, and that result is then passed through the inverted temperature
        /// calibration at the force sensor's current temperature. It returns 0 when there is no
        /// active sensor or when either calibration is missing.
        /// </summary>
        private double GetForceInADCCounts(
            double forceTargetInN)
        {
            var sensor = this.CurrentlyActiveSensor;
            if (sensor != null)
            {
                var forceCalib = sensor.CalibrationData;
                var tempForceCalib = sensor.TemperatureCalibrationData;
                if ((forceCalib != null) && (tempForceCalib != null))
                {
                    var forceTargetDacDcEq = forceCalib.InverseCalibration(forceTargetInN);

                    ushort sensorTemperature;
                    uint pollIntervalMilliSeconds;
                    // The poll interval is read only because the call requires it; only the
                    // temperature is used.
                    this.GetTemperatureOfForceSensor(out sensorTemperature, out pollIntervalMilliSeconds);
                    return tempForceCalib.InverseCalibration(forceTargetDacDcEq, sensorTemperature);
                }
            }
            return 0;
        }

        /// <summary>
        /// Readies the board for production testing. It stores the machine parameters, creates the
        /// two image stores, and fills in wait handles, default linear axes and default joystick
        /// parameters only where they are missing. Finally it sets inProductionMode.
        /// </summary>
        internal void PrepareForProductionAid(
            IMachineParameters machineParameters)
        {
            Utils45.LogFunctionCall(this);

            this.MachineParameters = machineParameters;

            // The configuration store is capped at the size of the configuration EEPROM area and
            // uses index 0, while the raw DSP firmware store uses index 2.
            imageStoreConfigImageEeprom = new ImageStoreForConfigurationDataLimitedCapacity(
                "Tester",
                0,
                this,
                memoryAreaConfigEeprom.size);
            imageStoreDspFirmwareImage = new ImageStoreForRawData("DspFirmwareImage", 2, this);
            imageStores = new WELRORA.ImageStoreImpl.ImageStoreImpl[]
            {
                imageStoreConfigImageEeprom,
                imageStoreDspFirmwareImage,
            };
            // Wait handles are created only once; a second call keeps the existing ones.
            if (this.genericWaitHandle == null)
            {
                InitializeWaitHandles();
            }

            // When no axes are configured, X, Y and Z plain linear axes are created, and Axes is
            // rebuilt to hold the same objects. An existing LinearAxes leaves Axes untouched.
            if (this.LinearAxes == null)
            {
                this.LinearAxes = new List<BaseAxisLinear>() {
                        new AxisLinear() { AxisId = MotionAxes.X},
                        new AxisLinear() { AxisId = MotionAxes.Y},
                        new AxisLinear() { AxisId = MotionAxes.Z},
                };
                this.Axes = new List<IAxis>();
                this.Axes.AddRange(LinearAxes);
            }

            // This runs for configured and freshly created axes alike, so every axis has its wait
            // handles before any test waits on them.
            foreach (var axis in this.LinearAxes)
            {
                axis.InitializeWaitHandles();
            }

            // Existing joystick parameters are kept; the defaults only fill a null list.
            if (this.JoystickParametersList == null)
            {
                this.JoystickParametersList = GetDefaultJoystickAxisParameters();
            }

            inProductionMode = true;
        }

        /// <summary>
        /// Get the version of the firmware that is currently running.
        /// </summary>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string GetVersion()
        {
            // Returns the text form of the version object from GetVersionAsVersion.
            return this.GetVersionAsVersion().ToString();
        }

        /// <summary>
        /// Offers to program the DSP firmware when the running firmware is not the expected one.
        /// yes stays null, so nothing is programmed, when the software version check fails, when
        /// the correct firmware is running, or when the user answers anything but Yes.
        /// </summary>
        internal void AskToInitiallyProgramFirmware()
        {
            bool? yes = null;
            if (this.CheckSoftwareVersion(5, 1))
            {
                if (this.ImageLocationCurrentlyRunningDspFirmware == FlashImageLocation.Unknown
                    || this.KindOfCurrentlyRunningDspFirmware == ApplicationId.Unknown)
                {
                    // If the running image location or application kind is still unknown, software
                    // version info is requested once with the arguments 2.0 and 1. This gives
                    // RunningCorrectFirmware current data to judge.
                    this.SendCommandConfigurationSendEventOnceSync(
                        eventGroupConfiguration.SoftwareVersionInfo,
                        2.0,
                        1);
                }

                if (!this.RunningCorrectFirmware())
                {
                    // The dialog's default result is No, so dismissing it does not program
                    // anything.
                    var mbResult = Utils.MessageBoxImpl.MessageBoxShow("Program the firmware?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
                    yes = MessageBoxResult.Yes == mbResult;
                }
            }
            if (yes == true)
            {
                // The firmware version is checked before programming. The closing message asks for
                // a power cycle and restart; this method does neither itself.
                this.CheckFirmwareVersion();
                this.InitiallyProgramFirmware();
                var sb = new StringBuilder();
                sb.AppendLine("The Sigma firmware update has been completed");
                sb.AppendLine("Please power cycle the Sigma and restart this application to test");
                Utils.MessageBoxImpl.MessageBoxShow(sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Check the output of all joystick's analog axes.
        /// </summary>
        /// <returns>The joystick output at rest.</returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestJoysticks()
        {
            // All joysticks are calibrated first, and the 250 ms pause gives that time to take
            // effect before the zero points are read.
            this.SendCommandJoysticksCalibrateAll(true);
            Thread.Sleep(TimeSpan.FromSeconds(0.25));

            var values = new List<string>();
            // This check comes after the calibration command, so the calibration has already been
            // sent when a null list throws.
            if (this.JoystickParametersList == null)
            {
                throw new ProductionTestException("Not completely implemented (no JoystickParametersList)", ApplicationErrors.ProductionTestException);
            }

            foreach (var item in this.JoystickParametersList)
            {
                // Each axis appears as "Axis: ZeroPoint", and the entries are joined with commas
                // after a "ZeroPoints: " prefix.
                values.Add(string.Format("{0}: {1}", item.JoystickAxis.ToString(), item.ZeroPoint));
            }

            return string.Format("ZeroPoints: {0}", string.Join(",", values));
        }

        /// <summary>
        /// Returns a string representation of the left joystick.
        /// </summary>
        /// <returns>The pressed state of the left joystick's buttons.</returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestLeftJoystickButtons()
        {
            var sb = new StringBuilder();
            // Prints the six left-button pressed flags in order 1 to 6. TestRightJoystickButtons
            // below does the same for the right buttons.
            sb.AppendFormat("Left: {0}, {1}, {2}, {3}, {4}, {5}", LeftButton1Pressed, LeftButton2Pressed, LeftButton3Pressed, LeftButton4Pressed, LeftButton5Pressed, LeftButton6Pressed);
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string representation of the right joystick.
        /// </summary>
        /// <returns>The pressed state of the right joystick's buttons.</returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestRightJoystickButtons()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Right: {0}, {1}, {2}, {3}, {4}, {5}", RightButton1Pressed, RightButton2Pressed, RightButton3Pressed, RightButton4Pressed, RightButton5Pressed, RightButton6Pressed);
            return sb.ToString();
        }

        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestDoorSwitches()
        {
            var sb = new StringBuilder();
            // Reports the three GPSafetySwitch values in order, separated by commas.
            sb.AppendFormat("{0}, {1}, {2}", this.GPSafetySwitch1, this.GPSafetySwitch2, this.GPSafetySwitch3);
            return sb.ToString();
        }

        /// <summary>
        /// Test the eeprom by writing, reading and re-wrting it with the original values
        /// </summary>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestEeprom()
        {
            // Exercises the first four bytes of the tester configuration EEPROM. It saves their
            // contents, writes the pattern, reads it back and compares, then writes the saved
            // bytes back and verifies them.
            const DspChip dsp = DspChip.EepromAssignedToTesterConfiguration;
            // The pattern holds all-zero and all-one bytes plus 0x55 and 0xAA, which are bitwise
            // complements, so each bit is written as both 0 and 1.
            var writeData = new byte[4] { 0x00, 0x55, 0xAA, 0xFF };

            // The original bytes are read before anything is written, so they can be restored at
            // the end.
            var readDataBefore = this.ReadMemoryArea(dsp, 0, writeData.Length);
            this.WriteMemoryArea(dsp, 0, writeData);
            var readData = this.ReadMemoryArea(dsp, 0, writeData.Length);
            if (!Utils.Compare(writeData, readData))
            {
                throw new ProductionTestException("Eeprom read/write cycle failed", ApplicationErrors.ProductionTestException);
            }

            // The restore is verified too, and a mismatch there throws a separate error.
            this.WriteMemoryArea(dsp, 0, readDataBefore);
            readData = this.ReadMemoryArea(dsp, 0, writeData.Length);
            if (!Utils.Compare(readDataBefore, readData))
            {
                throw new ProductionTestException("Re-writing eeprom with original data failed", ApplicationErrors.ProductionTestException);
            }

            return "The eeprom was tested successfully";
        }

        /// <summary>
        /// Read a highpass filter from the entry assembly's embedded resources and send it
        /// </summary>
        /// <param name="resourceNameFilter">This assemblies resource is used if it exists, otherwise the available resources are traced</param>
        private void SendFilterFromResource(
            string resourceNameFilter)
        {
            // Looks the resource up by its exact manifest name in the entry assembly, not in this
            // assembly.
            var assembly = Assembly.GetEntryAssembly();
            var embeddedResourceStream = assembly.GetManifestResourceStream(resourceNameFilter);
            // When found, the filter definition is sent for the force sensor measurement signal,
            // labeled with the resource name.
            if (embeddedResourceStream != null)
            {
                var filter = DspFilterDefinedByCoefficients.ReadFilterDefinition(embeddedResourceStream);
                SendFilterParametersForceMeasurement(FilteredSignal.ForceSensor_Measurement, true, resourceNameFilter, filter);
                return;
            }

            {
                // When the name is not found, both the WPF resource list and the raw manifest
                // resource names are traced, so the correct name can be looked up.
                var resources = Utils.GetListOfWpfResources(assembly, "Resources");
                Trace.WriteLine(string.Format("All resources in '{0}': {1}", assembly.GetName().Name, string.Join(", ", resources)));
                Trace.WriteLine(string.Format("All resources in '{0}': {1}", assembly.GetName().Name, string.Join(", ", assembly.GetManifestResourceNames())));
            }
        }

        /// <summary>
        /// Test the AD converters (at 10 kHz).
        /// </summary>
        /// <returns>The AD values of the stages and the force in AD counts.</returns>
        [Obsolete]
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestAdc()
        {
            // filterHasBeenSent makes the filter upload happen once per instance; TestAdcForce
            // uses the same flag.
            if (!filterHasBeenSent)
            {
                this.SendFilterFromResource(resourceNameFilterBuildActionContent);
                filterHasBeenSent = true;
            }

            var sb = new StringBuilder();
            sb.Append(this.TestAdcStages());
            // Appends the stage readings and then the un-nulled force count, rounded to a whole
            // number, for example "..., force = 12345".
            sb.AppendFormat(", force = {0:F0}", this.CurrentForceCountUnNulled);
            return sb.ToString();
        }

        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestAdcStages()
        {
            // The sample frequency is saved so the finally block can restore it, whatever
            // exception the test throws.
            var sampleFrequencySaved = this.SampleFrequency;
            try
            {
                // Raw position data is requested so the axes expose their sin/cos readings instead
                // of positions in metres.
                this.SendCommandMotionSetPositionDataType(PositionDataType.SendRawPositionData);
                this.MaxSampleFrequency = 10000.0;
                this.SetSampleFrequency(this.MaxSampleFrequency);

                // Wait for 1 second
                this.waitSamplesArrivedOrNothingToFlush.Reset();
                // The handle is reset first so that only samples arriving after the frequency
                // change count. With a single handle, WaitAny returns either 0 or WaitTimeout
                // after one second.
                int k = EventWaitHandle.WaitAny(new WaitHandle[] { this.waitSamplesArrivedOrNothingToFlush }, TimeSpan.FromSeconds(1.0));
                if (k == WaitHandle.WaitTimeout)
                {
                    throw new ApplicationTimeoutException(Utils45.GetNameOfCallingFunction());
                }
                else if (k == 0)
                {
                    if (this.LinearAxes == null)
                    {
                        throw new ProductionTestException("LinearAxes = null", ApplicationErrors.ConfigurationError);
                    }

                    // At least three axes are required, because the loop below reads indexes 0 to
                    // 2 directly.
                    if (this.LinearAxes.Count < 3)
                    {
                        throw new ProductionTestException(string.Format("LinearAxes.Count = {0}", this.LinearAxes.Count), ApplicationErrors.ConfigurationError);
                    }

                    var sb = new List<string>();
                    for (int i = 0; i < 3; i++)
                    {
                        // Axes that are not plain AxisLinear, for example converted high-force
                        // assemblies, are skipped and leave no entry in the output.
                        var axisLinear = this.LinearAxes[i] as AxisLinear;
                        if (axisLinear != null)
                        {
                            // Index 0, 1 and 2 become 'x', 'y' and 'z', which gives output such as
                            // "xSin = a, xCos = b, ySin = ...".
                            var c = (char)((int)'x' + i);
                            sb.Add(string.Format("{0}Sin = {1}, {2}Cos = {3}", c, axisLinear.posSin, c, axisLinear.posCos));
                        }
                    }

                    return string.Join(", ", sb);
                }
                else
                {
                    throw new ProductionTestException("Unkown handle", ApplicationErrors.ConfigurationError);
                }
            }
            finally
            {
                // Real positions in metres and the saved frequency are always restored here.
                // MaxSampleFrequency keeps the 10000 set above.
                this.SendCommandMotionSetPositionDataType(PositionDataType.SendRealPositionInM);
                this.SetSampleFrequency(sampleFrequencySaved);
            }
        }

        /// <summary>
        /// Test the homing opto sensor of all axes.
        /// </summary>
        /// <returns>The state of the homing opto of all axes.</returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestHomingOptos()
        {
            if (this.LinearAxes == null)
            {
                throw new ProductionTestException("LinearAxes = null", ApplicationErrors.ConfigurationError);
            }

            var res = new List<string>();
            // all axes must be supported by the read method (including the home sensor function of the bridge assembly)
            foreach (var axis in this.LinearAxes)
            {
                // Only plain AxisLinear axes are queried; others add nothing to the result.
                var axisLinear = axis as AxisLinear;
                if (axisLinear != null)
                {
                    // Each axis's homing opto state is requested synchronously through that axis's
                    // WaitReadyHomingOpto handle, with 3.0 as the last argument, before HomingOpto
                    // is read.
                    this.SendCommandMotionSendEventOnceSync(
                        axis.AxisId,
                        eventGroupMotion.HomingOpto,
                        axisLinear.WaitReadyHomingOpto,
                        "WaitReadyHomingOpto",
                        3.0);
                    res.Add(axisLinear.HomingOpto.ToString());
                }
            }
            return string.Format("Homing optos = {0}", string.Join(", ", res));
        }

        /// <summary>
        /// Test the AD conversion of a load applied during productio test.
        /// </summary>
        /// <returns>The load in AD counts.</returns>
        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestAdcForce()
        {
            if (!filterHasBeenSent)
            {
                this.SendFilterFromResource(resourceNameFilterBuildActionContent);
                filterHasBeenSent = true;
            }

            var sampleFrequencySaved = this.SampleFrequency;
            try
            {
                // Undoing the sensor nulling makes the reading the raw sensor output rather than
                // an offset-corrected value.
                this.SendCommandADCUndoNullSensor();

                this.SendCommandMotionSetPositionDataType(PositionDataType.SendRawPositionData);

                this.MaxSampleFrequency = 10000.0;
                this.SetSampleFrequency(this.MaxSampleFrequency);

                var sb = new StringBuilder();

                // Wait for 1 second
                this.waitSamplesArrivedOrNothingToFlush.Reset();
                // As in TestAdcStages, the handle is reset before waiting so that only new samples
                // end the wait.
                int k = EventWaitHandle.WaitAny(new WaitHandle[] { this.waitSamplesArrivedOrNothingToFlush }, TimeSpan.FromSeconds(1.0));

                if (k == WaitHandle.WaitTimeout)
                {
                    throw new ApplicationTimeoutException(Utils45.GetNameOfCallingFunction());
                }
                else if (k == 0)
                {
                    var forceCountUnnulled = this.CurrentForceCount;
                    // The count is scaled by 4.096 over 8388607, which is (1 << 23) - 1. For
                    // example, a count of 4194303 gives about 2.048 V.
                    var forceVoltsUnnulled = (forceCountUnnulled * 4.096) / ((1 << 23) - 1);
                    // The trace shows the count in decimal and as six hex digits, its share of
                    // 8388607 as a percentage, and the voltage; the count 4194303 traces as 50.0 %
                    // and 2.0 V.
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Output force ADC = {0} [AD Counts] (0x{0:X6}), {1:F1} %, {2:F1} [V]", (int)forceCountUnnulled, forceCountUnnulled * 100.0 / ((1 << 23) - 1), forceVoltsUnnulled));
                    // The count is read a second time for the returned string, so it can differ
                    // from the value traced just above.
                    return string.Format(CultureInfo.InvariantCulture, "Force = {0:F0} [AD Counts] = {1:F1} [V]", this.CurrentForceCount, forceVoltsUnnulled);
                }
                else
                {
                    throw new ProductionTestException("Unkown handle", ApplicationErrors.ConfigurationError);
                }
            }
            finally
            {
                this.SendCommandMotionSetPositionDataType(PositionDataType.SendRealPositionInM);
                this.SetSampleFrequency(sampleFrequencySaved);
            }
        }

        [TestOkCallableFunction(TestOkGroups.FirmwareNeedsToBeRunning)]
        public string TestMotorDriver(
            string axis)
        {
            MotionAxes axisId;

            // The axis name is matched case-insensitively against x, y and z; any other text
            // throws ApplicationNotImplementedException.
            switch (axis.ToLower())
            {
                case "x": axisId = MotionAxes.X; break;
                case "y": axisId = MotionAxes.Y; break;
                case "z": axisId = MotionAxes.Z; break;
                default:
                    throw new ApplicationNotImplementedException(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), axis));
            }

            // The direction is always true, so the returned message always asks the tester to
            // check for CCW rotation.
            var dir = true;
            this.SigmaTester_TestMotordriver(axisId, dir);
            return string.Format("Please check whether the {0}-axis has turned {1}", axisId, dir ? "CCW" : "CW");
        }
    }
}
