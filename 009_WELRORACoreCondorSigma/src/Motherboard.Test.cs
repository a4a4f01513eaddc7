/*
 * Provides production-test hooks for the Sigma motherboard, plus the logic that decides whether
 * and how a linear axis' motor driver configuration gets reflashed. Test functions parse operator
 * strings, send synchronous or fire-and-forget commands, and format a reply string. For motor
 * drivers, the application ID read from a driver is compared with the newest matching ".sw" file
 * in firmwareDir. That file is chosen first by the axis' work area and otherwise from the default
 * files. An outdated driver is either flashed directly or reported as a resolvable error whose
 * handler flashes it behind a wait window. A nested helper clips axis speeds that fall inside each
 * axis' skip-velocity band, keeping the ratio between paired axes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
    /// <summary>
    /// This class is the singleton representation of a 'motherboard'
    /// </summary>
    public partial class Motherboard {
        #region Test functions
        #region INPUT OUTPUT

        /// <summary>
        /// Test analog inputs on the measurement board
        /// </summary>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.General)]
        public string TestGpInput(string indexString) {
            // The index is parsed with the current culture and then narrowed to byte before the
            // enum cast, so in an unchecked context a value such as 257 wraps to port 1; a
            // non-numeric string throws FormatException.
            var index = int.Parse(indexString);
            var value = SendCommandGenericGetExternalInputSync((GPIN_port) (byte) index);
            return string.Format("InputPort{0} = {1}", index, value);
        }

        /// <summary>
        /// Test inputs on the mainboard
        /// </summary>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.General)]
        public string TestInput(string connector) {
            // Only CN13 is readable here; it reports the EmergencySwitchApplied property without
            // this method sending any command.
            if (connector == "CN13") {
                return string.Format("{0} = {1}", connector, EmergencySwitchApplied);
            }
            // CN14 gets its own message pointing the operator to the door switches; every other
            // connector falls through to the generic not-implemented exception below.
            if (connector == "CN14") {
                throw new ApplicationNotImplementedException(string.Format("{0}({1}). See door switches", Utils45.GetNameOfCallingFunction("TestInput"), connector));
            }
            throw new ApplicationNotImplementedException(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction("TestInput"), connector));
        }

        /// <summary>
        /// Test analog outputs on the measurement board
        /// For instance: '0 5' will make the light output of channel 0 to maximum.
        /// </summary>
        /// <param name="indexString"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.General)]
        public string TestGpOutput(string indexString, string valueString) {
            var index = int.Parse(indexString);
            // The value is parsed with the current culture while the reply uses the invariant
            // culture, so on a culture with a decimal comma the input "0,5" is echoed back as
            // "0.5"; the index is narrowed to byte as in TestGpInput.
            var value = double.Parse(valueString);
            SendCommandGenericSetExternalOutput((GPOUT_port) (byte) index, value);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} applied", index, value);
        }

        /// <summary>
        /// Test outputs on the mainboard
        /// </summary>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.General)]
        public string TestOutput(string connector, string valueString) {
            // The value is parsed before the connector is examined, so a malformed value throws
            // FormatException even for a connector that would be rejected.
            var value = double.Parse(valueString);
            switch (connector) {
                // The four CN16 pins are refused with a pointer to TestGpOutput, which addresses
                // outputs by numeric port index instead of connector name.
                case "CN16.01":
                case "CN16.03":
                case "CN16.05":
                case "CN16.07":
                    throw new ProductionTestException(string.Format("Use TestGpOutput instead of '{0}'", connector), ApplicationErrors.ProductionTestException);
                // Each supported connector maps to one light channel: CN27.01 to channel 0,
                // CN28.03 to channel 1 and CN29.05 to channel 2; anything else reaches the default
                // branch and throws.
                case "CN27.01":
                    SendCommandGenericSetLightChannel(LightChannel.LightChannel_0, value);
                    break;
                case "CN28.03":
                    SendCommandGenericSetLightChannel(LightChannel.LightChannel_1, value);
                    break;
                case "CN29.05":
                    SendCommandGenericSetLightChannel(LightChannel.LightChannel_2, value);
                    break;
                default:
                    throw new ProductionTestException(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("TestOutput"), connector), ApplicationErrors.ProductionTestException);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} applied", connector, value);
        }

        #endregion

        #region Other commands

        /// <summary>
        /// Read all currently active temperature sensors
        /// </summary>
        /// <returns></returns>
        [TestOkCallableFunction(TestOkGroups.General)]
        public string GetTemperatures() {
            // Sensors are read one after another with blocking calls in a fixed order, giving a
            // reply such as "DSP, 31.5, X, 28.0, Y, 27.9, Z, 30.2" with one decimal and a period
            // separator regardless of culture.
            var returnValue = new StringBuilder();
            double result;
            result = SendCommandGenericGetTemperatureSync(TemperatureSensorId.DSP_Board);
            returnValue.Append(string.Format(CultureInfo.InvariantCulture, "DSP, {0:F1}", result));
            result = SendCommandGenericGetTemperatureSync(TemperatureSensorId.X_Axis);
            returnValue.Append(string.Format(CultureInfo.InvariantCulture, ", X, {0:F1}", result));
            result = SendCommandGenericGetTemperatureSync(TemperatureSensorId.Y_Axis);
            returnValue.Append(string.Format(CultureInfo.InvariantCulture, ", Y, {0:F1}", result));
            result = SendCommandGenericGetTemperatureSync(TemperatureSensorId.Z_Axis);
            returnValue.Append(string.Format(CultureInfo.InvariantCulture, ", Z, {0:F1}", result));
            return returnValue.ToString();
        }

        #endregion

        #region BootLoader
        /// <summary>
        /// Nudges one axis briefly to check that its motor driver responds. The version and
        /// application ID are read synchronously on the caller's thread, then a long-running
        /// background task issues a small relative move, waits two seconds and aborts motion. The
        /// method returns as soon as the task is started, so the caller does not wait for the move.
        /// Failures on either thread go to Utils.HandleException rather than being thrown.
        /// </summary>
        internal void SigmaTester_TestMotordriver(MotionAxes motionAxis, bool ccw) {
            Utils45.OperatorLogSend(this, "SigmaTester_TestMotordriver");
            try {
                // Get versions, Force update of cached value
                SendCommandMotionGetDriverFirmwareVersionSync(motionAxis);
                SendCommandMotionGetDriverApplicationIDSync(motionAxis);
                Task.Factory.StartNew(() => {
                    Utils45.LogStartBackgroundTask(null, "SigmaTester_TestMotordriver");
                    try {
                        const double c_veryLowSpeed = 1000;
                        // 0.1 × 1e-3 gives a step of 1e-4 in the units of the move command; ccw
                        // flips its sign so the step runs the other way.
                        const double c_distanceSmallStep = .1 * 1e-3;
                        var moveDistance = (ccw ? -1 : 1) * c_distanceSmallStep;
                        SendCommandMotionMoveRelPositionLinear(motionAxis, moveDistance, c_veryLowSpeed);
                        // The abort follows a fixed two-second wait and ends the move whether or
                        // not it has finished, so the test motion never runs longer than that.
                        Thread.Sleep(TimeSpan.FromSeconds(2));
                        SendCommandMotionAbort();
                    }
                    catch (Exception exception) {
                        Utils.HandleException(exception);
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
            catch (Exception exception) {
                Utils.HandleException(exception);
            }
        }
        #endregion BootLoader

        #endregion

        /// <summary>
        /// Only the first character of the application ID decides the axis, case-insensitively:
        /// "x105" and "X105" both give MotionAxes.X, any other letter gives Unknown, and an empty
        /// string makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static MotionAxes VersionConfigurationToMotionAxis(string versionConfiguration) {
            switch (versionConfiguration.Substring(0, 1).ToLower()) {
                case "x":
                    return MotionAxes.X;
                case "y":
                    return MotionAxes.Y;
                case "z":
                    return MotionAxes.Z;
                default:
                    return MotionAxes.Unknown;
            }
        }

        /// <summary>
        /// Guards indexing into versionConfigurationHasBeenChecked: an offset past the array's last
        /// slot raises ProgramErrorException with the axis name instead of an
        /// IndexOutOfRangeException.
        /// </summary>
        private void CheckIndex(int index, MotionAxes motionAxis) {
            if (index < 0 || index > versionConfigurationHasBeenChecked.Length - 1) {
                throw new ProgramErrorException(string.Format("Cannot process configuration version ('application id') of {0}-axis", motionAxis));
            }
        }

        /// <summary>
        /// Nominal lengths are 372 × 1e-3 = 0.372 for X and 0.176 for Y and Z, in the same units as
        /// WorkAreaMax, which they are compared with; other axes throw.
        /// </summary>
        private static double GetStandardAxisLength(MotionAxes motionAxis) {
            switch (motionAxis) {
                case MotionAxes.X:
                    return 372 * 1e-3;
                case MotionAxes.Y:
                    return 176 * 1e-3;
                case MotionAxes.Z:
                    return 176 * 1e-3;
                default:
                    throw new CoreCondorSigmaException(string.Format("Standard axis length not defined for {0}-axis", motionAxis), ApplicationErrors.MotorDriverStandardAxisLengthNotDefined);
            }
        }

        /// <summary>
        /// Treats an axis as standard unless its WorkAreaMax exceeds the nominal length by more
        /// than 20 percent; for X the limit is 1.2 × 0.372 = 0.4464, so 0.44 still counts as
        /// standard and 0.45 does not.
        /// </summary>
        private bool AxisHasStandardLength(MotionAxes motionAxis) {
            // The enum value minus 120 is narrowed to byte and used directly as the list index, so
            // LinearAxes must hold at least offset + 1 entries for the lookup below.
            var offset = (byte) (motionAxis - 120) /* this is now the index and one based index */;
            if (!Utils.HasMinimalElements(LinearAxes, 1 + offset)) {
                throw new AxisConfigurationException("Linear axes not defined", ApplicationErrors.LinearAxisNotDefined);
            }
            var axisLinear = LinearAxes[offset];
            // A list of sufficient length can still hold a null slot for an axis, which gets its
            // own message.
            if (axisLinear == null) {
                throw new AxisConfigurationException(string.Format("System does not seem to have a {0}-axis", motionAxis), ApplicationErrors.LinearAxisNotDefined);
            }
            var standardAxisLength = GetStandardAxisLength(motionAxis);
            if (axisLinear.WorkAreaMax > 1.2 * standardAxisLength) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the driver's application ID reports a lower version than the best
        /// matching configuration file in firmwareDir. With checkAlways false, each axis is
        /// evaluated only once while its flag stays set, because the flag is set before any
        /// comparison, even when the check later returns false. UpdateAllMotordrives passes true to
        /// bypass this. A missing axis throws AxisConfigurationException before the flag is
        /// touched.
        /// </summary>
        private bool MotorDriveConfigurationMustBeUpdated(MotionAxes motionAxis, string versionConfiguration, bool checkAlways) {
            var offset = (byte) (motionAxis - 120) /* this is now the index and one based index */;
            if (!Utils.HasMinimalElements(LinearAxes, 1 + offset)) {
                throw new AxisConfigurationException("Linear axes not defined", ApplicationErrors.LinearAxisNotDefined);
            }
            var axisLinear = LinearAxes[offset];
            if (axisLinear == null) {
                throw new AxisConfigurationException(string.Format("System does not seem to have a {0}-axis", motionAxis), ApplicationErrors.LinearAxisNotDefined);
            }
            // Four NUL characters are traced as an unavailable version, and the axis-letter
            // cross-check below is skipped for them.
            if (versionConfiguration == "\0\0\0\0") {
                Trace.WriteLine(string.Format("Version number of configuration for axis {0} not available", motionAxis));
            }
            CheckIndex(offset, motionAxis);
            if (!checkAlways) {
                if (versionConfigurationHasBeenChecked[offset]) {
                    return false;
                }
                versionConfigurationHasBeenChecked[offset] = true;
            }
            // A mismatch between the queried axis and the letter in the ID is reported as a
            // non-accumulating warning and does not stop the version comparison.
            if (versionConfiguration != "\0\0\0\0") {
                var drivenAxis = VersionConfigurationToMotionAxis(versionConfiguration);
                if (motionAxis != drivenAxis) {
                    Utils.ReportError(new CoreCondorSigmaException(string.Format("The motor driver for the {0}-axis seems to be configured for a {1}-axis", motionAxis, drivenAxis), ApplicationErrors.WrongMotorDriverConfigurationFile) { ErrorSeverity = ErrorSeverity.Warning, Accumulate = false });
                }
            }
            // The file is chosen before the ID is parsed; if no file matches at all,
            // GetNewestFiles throws ArgumentException out of this method.
            var motorDriverConfigurationFile = GetBestMatchingMotorDriverConfigurationFile(axisLinear, firmwareDir);
            var version = -1;
            // Everything after the first character is the version: "x102" gives 102; if that part
            // is not an integer, no update is requested.
            if (!int.TryParse(versionConfiguration.Substring(1), out version)) {
                return false;
            }
            // Example: driver version 102 against file version 105 goes on to the update branch; a
            // driver at 105 or higher returns false.
            if (version >= motorDriverConfigurationFile.Version) {
                return false;
            }

            // From here the method returns true for any outdated driver, but a message is produced
            // only for file versions of 103 and up: a standard-length axis gets a resolvable error
            // offering to flash, while a longer axis gets only a trace line.
            try {
                var axisHasStandardLength = AxisHasStandardLength(motionAxis);
                if (motorDriverConfigurationFile.Version >= 103) {
                    var message = string.Format("Motor driver configuration for {0}-axis should be updated to version {1} (use '{2}')", motionAxis, motorDriverConfigurationFile.Version, Path.GetFileName(motorDriverConfigurationFile.Filename));
                    // The Z-axis note is appended to the message text before the message is used
                    // in either branch.
                    if (motionAxis == MotionAxes.Z) {
                        message += $".{Environment.NewLine}Powerdown and remove RMU first!, it will come down as drive loses power wile being reconfigured!";
                    }
                    if (axisHasStandardLength) {
                        InsertAutoResolveException(message, motionAxis, motorDriverConfigurationFile.Filename);
                    }
                    else {
                        Trace.WriteLine(message);
                    }
                }
                return true;
            }
            catch (AxisConfigurationException axisConfigurationException) {
                Utils.ReportError(axisConfigurationException);
            }

            return false;
        }

        /// <summary>
        /// Reports an error the operator can resolve. Its handler, given a parent window, opens a
        /// modal wait window, runs FlashMotorDriverConfiguration in the background through
        /// doAction, and then returns true. The flash location is computed before the closure is
        /// built, so an axis without one throws here rather than when the operator resolves it.
        /// Flash failures are handled inside the background action, so the handler returns true
        /// either way.
        /// </summary>
        private void InsertAutoResolveException(string msg, MotionAxes motionAxis, string locationMotorDriverConfiguration) {
            // Closure
            var imageLocationToFlash = Axis2FlashImageLocation(motionAxis);
            var exception = new ResolvableException(msg, ResolvableExceptionErrors.UpdateMotorDriverConfiguration, parent => {
                var pleaseWaitWindow = new WindowModalPleaseWait(parent, string.Format("Please wait while the configuration of the '{0}'-axis' motor driver is being updated", motionAxis));
                pleaseWaitWindow.UpdateSubTitle("Do not switch the Sigma off while still updating");
                pleaseWaitWindow.doAction(() => {
                    // This action is executed in background but will display the Wait window
                    Utils45.LogStartBackgroundTask(this, "update motor driver configuration");
                    try {
                        FlashMotorDriverConfiguration(imageLocationToFlash, locationMotorDriverConfiguration, motionAxis);
                    }
                    catch (Exception flashException) {
                        Utils.HandleException(flashException);
                    }
                });
                // Done doing the work and the pleaseWaitWindow will close
                return true;
            });
            Utils.ReportError(exception);
        }

        /// <summary>
        /// Forced pass over every configured axis: it reads each driver's application ID,
        /// re-evaluates with checkAlways true, and flashes the newest matching file directly
        /// without a wait window. For an outdated standard-length axis with a file version of 103
        /// or more, MotorDriveConfigurationMustBeUpdated also reports its resolvable error before
        /// this flash runs.
        /// </summary>
        internal void UpdateAllMotordrives() {
            if (LinearAxes == null) {
                return;
            }
            foreach (var axisLinear in LinearAxes) {
                var motionAxes = axisLinear.AxisId;
                var versionConfiguration = SendCommandMotionGetDriverApplicationIDSync(motionAxes);
                if (MotorDriveConfigurationMustBeUpdated(motionAxes, versionConfiguration, true)) {
                    var imageLocationToFlash = Axis2FlashImageLocation(motionAxes);
                    // The best matching file is looked up again with the same rule used inside the
                    // check.
                    var motorDriverConfigurationFile = GetBestMatchingMotorDriverConfigurationFile(axisLinear, firmwareDir);
                    FlashMotorDriverConfiguration(imageLocationToFlash, motorDriverConfigurationFile.Filename, motionAxes);
                }
            }
        }

        /// <summary>
        /// Only X, Y and Z have a flash image location; any other axis throws
        /// MotorDriverAxisDoesNotSupportUpdateFirmware.
        /// </summary>
        internal static FlashImageLocation Axis2FlashImageLocation(MotionAxes motionAxis) {
            switch (motionAxis) {
                case MotionAxes.X:
                    return FlashImageLocation.IPos_X_Axis;
                case MotionAxes.Y:
                    return FlashImageLocation.IPos_Y_Axis;
                case MotionAxes.Z:
                    return FlashImageLocation.IPos_Z_Axis;
                default:
                    throw new CoreCondorSigmaException(string.Format("Updating firmware for motor driver of {0} is not supported", motionAxis), ApplicationErrors.MotorDriverAxisDoesNotSupportUpdateFirmware);
            }
        }

        /// <summary>
        /// Parses names of the form axis_version_min_max: "X_105_0_450000.sw" gives version 105 and
        /// the range 0 to 450000 / 1e6 = 0.45, and the file is kept only when workArea lies in that
        /// range, bounds included. A name whose numbers do not parse is passed to
        /// Utils.HandleException and skipped, so one bad file does not stop the scan. Names with
        /// fewer than four parts are ignored silently.
        /// </summary>
        private static List<MotorDriverConfigurationFile> GetAllMotorDriverConfigurationFilesWithLimitedWorkArea(IEnumerable<FileInfo> fileInfos, double workArea) {
            if (fileInfos == null) {
                throw new ArgumentNullException("fileInfos");
            }
            var list = new List<MotorDriverConfigurationFile>();
            foreach (var fileInfo in fileInfos) {
                try {
                    var parts = Path.GetFileNameWithoutExtension(fileInfo.Name).Split('_');
                    if (parts.Length >= 4) {
                        var min = int.Parse(parts[2]) / 1e6;
                        var max = int.Parse(parts[3]) / 1e6;
                        if (min <= workArea && workArea <= max) {
                            list.Add(new MotorDriverConfigurationFile {
                                Filename = fileInfo.FullName,
                                Version = int.Parse(parts[1])
                            });
                        }
                    }
                }
                catch (Exception exception) {
                    Utils.HandleException(exception);
                }
            }
            return list;
        }

        /// <summary>
        /// Default files are those with exactly two name parts, such as "X_104.sw", and carry only
        /// a version; other part counts are skipped, and an unparsable version is handled and
        /// skipped as above.
        /// </summary>
        private static List<MotorDriverConfigurationFile> GetAllDefaultMotorDriverConfigurationFiles(IEnumerable<FileInfo> fileInfos) {
            if (fileInfos == null) {
                throw new ArgumentNullException("fileInfos");
            }
            var list = new List<MotorDriverConfigurationFile>();
            foreach (var fileInfo in fileInfos) {
                try {
                    var parts = Path.GetFileNameWithoutExtension(fileInfo.Name).Split('_');
                    if (parts.Length == 2) {
                        list.Add(new MotorDriverConfigurationFile {
                            Filename = fileInfo.FullName,
                            Version = int.Parse(parts[1])
                        });
                    }
                }
                catch (Exception exception) {
                    Utils.HandleException(exception);
                }
            }
            return list;
        }

        /// <summary>
        /// Linear scan for the highest Version; because the comparison is strict, the first of
        /// several equal versions wins. An empty list throws ArgumentException, which is how a
        /// directory with no usable file surfaces to callers.
        /// </summary>
        private static MotorDriverConfigurationFile GetNewestFiles(IList<MotorDriverConfigurationFile> motorDriverConfigurationFiles) {
            if (motorDriverConfigurationFiles == null) {
                throw new ArgumentNullException("motorDriverConfigurationFiles");
            }
            if (motorDriverConfigurationFiles.Count == 0) {
                throw new ArgumentException("motorDriverConfigurationFiles has no content");
            }
            var bestMatch = motorDriverConfigurationFiles[0];
            var maxVersion = bestMatch.Version;
            for (var i = 1; i < motorDriverConfigurationFiles.Count; i++) {
                if (maxVersion < motorDriverConfigurationFiles[i].Version) {
                    bestMatch = motorDriverConfigurationFiles[i];
                    maxVersion = bestMatch.Version;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Lists the top level of firmwareDir for files starting with the axis name and ending in
        /// .sw. Files whose work-area range covers axisLinear.WorkAreaMax take priority; only when
        /// none does are the two-part default files considered. In both cases the newest version of
        /// the chosen group is returned.
        /// </summary>
        private static MotorDriverConfigurationFile GetBestMatchingMotorDriverConfigurationFile(BaseAxisLinear axisLinear, string firmwareDir) {
            var directoryInfo = new DirectoryInfo(firmwareDir);
            var fileName = string.Format("{0}*.sw", axisLinear.AxisId);
            var fileInfos = directoryInfo.GetFiles(fileName, SearchOption.TopDirectoryOnly);
            List<MotorDriverConfigurationFile> motorDriverConfigurationFiles = GetAllMotorDriverConfigurationFilesWithLimitedWorkArea(fileInfos, axisLinear.WorkAreaMax);
            if (motorDriverConfigurationFiles == null || motorDriverConfigurationFiles.Count == 0) {
                motorDriverConfigurationFiles = GetAllDefaultMotorDriverConfigurationFiles(fileInfos);
            }
            return GetNewestFiles(motorDriverConfigurationFiles);
        }

        internal class LockClass {
        }

        #region MyClamping

        /// <summary>
        /// Each axis has a band from SkipVelocityMin to SkipVelocityMax; a speed strictly inside it
        /// is lowered to the band's lower edge.
        /// </summary>
        private static class SkipVelocityImpl {
            /// <summary>
            /// Example: band 0.01 to 0.02 and speed 0.015 gives 0.01, sets clipped and traces
            /// "Clipped speed to 10 [mm/s]"; speeds equal to either edge or outside the band come
            /// back unchanged.
            /// </summary>
            public static double ClipSpeed(double speed, double skipSpeedMin, double skipSpeedMax, out bool clipped) {
                if (skipSpeedMin < speed && speed < skipSpeedMax) {
                    clipped = true;
                    var clippedSpeed = skipSpeedMin;
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Clipped speed to {0} [mm/s]", 1e3 * clippedSpeed));
                    return clippedSpeed;
                }
                clipped = false;
                return speed;
            }

            /// <summary>
            /// Clips two axes while preserving the ratio between their speeds, which keeps the
            /// direction of a combined move. The axis clipped first scales the other by the same
            /// factor, which is then checked against its own band; if that one is clipped too, the
            /// first is scaled again without being rechecked. Example: bands 0.01–0.02 and
            /// 0.015–0.025, speeds 0.015 and 0.03. x becomes 0.01 (factor 2/3) and y becomes 0.02;
            /// that lies in y's band and drops to 0.015 (factor 0.75), so x ends at 0.0075.
            /// </summary>
            private static void ClipSpeed(double speed1, out double speedOut1, double skipSpeed1Min, double skipSpeed1Max,
                double speed2, out double speedOut2, double skipSpeed2Min, double skipSpeed2Max) {
                bool clipped1;
                speedOut1 = ClipSpeed(speed1, skipSpeed1Min, skipSpeed1Max, out clipped1);
                if (clipped1) {
                    speed2 = (speedOut1 / speed1) * speed2;
                    bool clipped2;
                    speedOut2 = ClipSpeed(speed2, skipSpeed2Min, skipSpeed2Max, out clipped2);
                    if (clipped2) {
                        speedOut1 = (speedOut2 / speed2) * speedOut1;
                    }
                }
                else {
                    // Mirror case: y is checked first, and x is scaled and checked only if y was
                    // clipped.
                    bool clipped2;
                    speedOut2 = ClipSpeed(speed2, skipSpeed2Min, skipSpeed2Max, out clipped2);
                    if (clipped2) {
                        speed1 = (speedOut2 / speed2) * speed1;
                        bool clipped;
                        speedOut1 = ClipSpeed(speed1, skipSpeed1Min, skipSpeed1Max, out clipped);
                        if (clipped) {
                            speedOut2 = (speedOut1 / speed1) * speedOut2;
                        }
                    }
                }
            }

            /// <summary>
            /// X and Y are clipped as a ratio-keeping pair while the third speed is clipped on its
            /// own, so a three-axis move may change its Z proportion relative to X and Y.
            /// </summary>
            private static void ClipSpeed(
                double speed1, out double speedOut1, double skipSpeed1Min, double skipSpeed1Max,
                double speed2, out double speedOut2, double skipSpeed2Min, double skipSpeed2Max,
                double speed3, out double speedOut3, double skipSpeed3Min, double skipSpeed3Max) {
                ClipSpeed(speed1, out speedOut1, skipSpeed1Min, skipSpeed1Max, speed2, out speedOut2, skipSpeed2Min, skipSpeed2Max);
                bool clipped; // irrelevant, ignore return value
                speedOut3 = ClipSpeed(speed3, skipSpeed3Min, skipSpeed3Max, out clipped);
            }

            /// <summary>
            /// Picks the clipping for the set of moving axes. Moving axes are clipped, as a pair
            /// when two or three move. Stationary axes and p keep their input values, and with no
            /// moving axis the input is returned unchanged.
            /// </summary>
            private static Velocity FilterVelocity(bool moveX, bool moveY, bool moveZ, in Velocity velocityIn,
                double skipSpeed1Min, double skipSpeed1Max, double skipSpeed2Min, double skipSpeed2Max, double skipSpeed3Min, double skipSpeed3Max) {
                if (moveX && moveY && moveZ) {
                    ClipSpeed(velocityIn.x, out var velocityOutX, skipSpeed1Min, skipSpeed1Max,
                        velocityIn.y, out var velocityOutY, skipSpeed2Min, skipSpeed2Max,
                        velocityIn.z, out var velocityOutZ, skipSpeed3Min, skipSpeed3Max);
                    return new Velocity {
                        x = velocityOutX, y = velocityOutY, z = velocityOutZ,
                        p = velocityIn.p
                    };
                }
                if (moveX && moveY) {
                    ClipSpeed(velocityIn.x, out var velocityOutX, skipSpeed1Min, skipSpeed1Max,
                        velocityIn.y, out var velocityOutY, skipSpeed2Min, skipSpeed2Max);
                    return new Velocity {
                        x = velocityOutX, y = velocityOutY, z = velocityIn.z,
                        p = velocityIn.p
                    };
                }
                // When moving Y and Z, Y is checked against the second-axis range (skipSpeed2).
                if (moveY && moveZ) {
                    ClipSpeed(velocityIn.y, out var velocityOutY, skipSpeed2Min, skipSpeed2Max,
                        velocityIn.z, out var velocityOutZ, skipSpeed3Min, skipSpeed3Max);
                    return new Velocity {
                        x = velocityIn.x, y = velocityOutY, z = velocityOutZ,
                        p = velocityIn.p
                    };
                }
                if (moveX && moveZ) {
                    ClipSpeed(velocityIn.x, out var velocityOutX, skipSpeed1Min, skipSpeed1Max,
                        velocityIn.z, out var velocityOutZ, skipSpeed3Min, skipSpeed3Max);
                    return new Velocity {
                        x = velocityOutX, y = velocityIn.y, z = velocityOutZ,
                        p = velocityIn.p
                    };
                }
                if (moveX) {
                    return new Velocity {
                        x = ClipSpeed(velocityIn.x, skipSpeed1Min, skipSpeed1Max, out var _),
                        y = velocityIn.y, z = velocityIn.z,
                        p = velocityIn.p
                    };
                }
                if (moveY) {
                    return new Velocity {
                        x = velocityIn.x,
                        y = ClipSpeed(velocityIn.y, skipSpeed2Min, skipSpeed2Max, out var _),
                        z = velocityIn.z,
                        p = velocityIn.p
                    };
                }
                if (moveZ) {
                    return new Velocity {
                        x = velocityIn.x, y = velocityIn.y,
                        z = ClipSpeed(velocityIn.z, skipSpeed3Min, skipSpeed3Max, out var _),
                        p = velocityIn.p
                    };
                }
                return velocityIn;
            }

            /// <summary>
            /// Needs at least three linear axes: entries 0, 1 and 2 supply the bands for x, y and
            /// z, and any further entries are ignored. The target position contributes only its
            /// MoveX, MoveY and MoveZ flags.
            /// </summary>
            public static Velocity FilterVelocity(in PositionWithEnabledAxes targetPosition, in IList<BaseAxisLinear> linearAxes, in Velocity velocityIn) {
                if (linearAxes.Count < 3) {
                    throw new ArgumentException("linearAxes");
                }
                var skipSpeed1Min = linearAxes[0].SkipVelocityMin;
                var skipSpeed1Max = linearAxes[0].SkipVelocityMax;
                var skipSpeed2Min = linearAxes[1].SkipVelocityMin;
                var skipSpeed2Max = linearAxes[1].SkipVelocityMax;
                var skipSpeed3Min = linearAxes[2].SkipVelocityMin;
                var skipSpeed3Max = linearAxes[2].SkipVelocityMax;
                return FilterVelocity(targetPosition.MoveX, targetPosition.MoveY, targetPosition.MoveZ, velocityIn, skipSpeed1Min, skipSpeed1Max, skipSpeed2Min, skipSpeed2Max, skipSpeed3Min, skipSpeed3Max);
            }
        }

        /// <summary>
        /// If the corresponding axis has a skip velocity range within the speed range then
        /// the corresponding axis speed is clipped
        /// </summary>
        /// <param name="targetPosition"></param>
        /// <param name="velocityIn"></param>
        /// <returns></returns>
        internal Velocity FilterVelocity(in PositionWithEnabledAxes targetPosition, in Velocity velocityIn) {
            // Limitation: Only PELVILIA filtered
            return SkipVelocityImpl.FilterVelocity(targetPosition, LinearAxes, velocityIn);
        }
        #endregion MyClamping
    }
}
