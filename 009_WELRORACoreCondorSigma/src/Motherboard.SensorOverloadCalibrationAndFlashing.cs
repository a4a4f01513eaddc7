/*
 * Implements a Motherboard's equality, hash code and text form, and runs its sensor overload
 * handling, calibration mode, software nulling, calibration upload, joystick speed limits and
 * firmware flashing. Equals and GetHashCode cover the same set of identity, position, offset, list
 * and flag members, so equal boards hash alike. DisableSensorOverloadProtection drives the
 * overload path: it clamps or unclamps the tool, changes the ADC overload limits, sets the shared
 * disableNulling flag and switches EnableCalibrationMode. EnableCalibrationMode in turn goes
 * through SetWorkAreaMode, NullSensor and SetCalibrationParameters. The stored workAreaMode, the
 * disableNulling flag and two lock objects carry state between these calls, so the order of steps
 * matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.PluggableDeviceFactory;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The motherboard class is a container of all SIGMA objects
    /// </summary>
    public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
    {
        /// <summary>
        /// Compare 2 Motherboards based on their serial number
        /// </summary>
        /// <param name="other">Motherboard to compare</param>
        /// <returns>Are the two the same</returns>
        public bool Equals(Motherboard other)
        {
            // A null argument is never equal. ReferenceEquals tests the reference directly.
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            // Members are checked one at a time, and the first mismatch returns false. Scalars use
            // !=, single objects use Utils.Equals, and lists use Utils.CompareLists.
            if (this.Name != other.Name)
            {
                return false;
            }

            if (this.SerialNumber != other.SerialNumber)
            {
                return false;
            }

            if (this.BuildTime != other.BuildTime)
            {
                return false;
            }

            if (this.ManufacturingDate != other.ManufacturingDate)
            {
                return false;
            }

            if (this.ProtocolVersionAsString != other.ProtocolVersionAsString)
            {
                return false;
            }

            // Reads the backing field, the same member that GetHashCode and ToString use.
            if (this._softwareVersionAsString != other._softwareVersionAsString)
            {
                return false;
            }

            if (this.MotionControl != other.MotionControl)
            {
                return false;
            }

            if (this.IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell != other.IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell)
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionRmuRotation, other.AbsPositionRmuRotation))
            {
                return false;
            }

            if (!Utils.Equals(this.ReferencePoint, other.ReferencePoint))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionPark, other.AbsPositionPark))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionRobotLoadUnload, other.AbsPositionRobotLoadUnload))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionWaferCleanerStart, other.AbsPositionWaferCleanerStart))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionWaferCleanerEnd, other.AbsPositionWaferCleanerEnd))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionWaferPusher, other.AbsPositionWaferPusher))
            {
                return false;
            }

            if (!Utils.Equals(this.AbsPositionRotationTableSafe, other.AbsPositionRotationTableSafe))
            {
                return false;
            }

            if (!Utils.Equals(this.DefaultOffsetFromToolToCameraLeft, other.DefaultOffsetFromToolToCameraLeft))
            {
                return false;
            }

            if (!Utils.Equals(this.DefaultOffsetFromToolToCameraRight, other.DefaultOffsetFromToolToCameraRight))
            {
                return false;
            }

            if (!Utils.Equals(this.DefaultOffsetFromToolToCameraLeftLeft, other.DefaultOffsetFromToolToCameraLeftLeft))
            {
                return false;
            }

            if (!Utils.Equals(this.DefaultOffsetFromToolToCameraRightRight, other.DefaultOffsetFromToolToCameraRightRight))
            {
                return false;
            }

            if (!Utils.Equals(this.OffsetFromMuCameraToCameraLeft, other.OffsetFromMuCameraToCameraLeft))
            {
                return false;
            }

            if (!Utils.Equals(this.OffsetFromMuCameraToCameraRight, other.OffsetFromMuCameraToCameraRight))
            {
                return false;
            }

            if (!Utils.Equals(this.OffsetFromMuCameraToCameraLeftLeft, other.OffsetFromMuCameraToCameraLeftLeft))
            {
                return false;
            }

            if (!Utils.Equals(this.OffsetFromMuCameraToCameraRightRight, other.OffsetFromMuCameraToCameraRightRight))
            {
                return false;
            }

            if (this.SpeedToShearHeight != other.SpeedToShearHeight)
            {
                return false;
            }

            // Lists are compared by content through Utils.CompareLists. GetListContentHashCode
            // hashes them by content to match.
            if (!Utils.CompareLists(this.LinearAxes, other.LinearAxes))
            {
                return false;
            }

            if (!Utils.CompareLists(this.JoystickButtonMappings, other.JoystickButtonMappings))
            {
                return false;
            }

            if (this.JoysticksConnected != other.JoysticksConnected)
            {
                return false;
            }

            if (!Utils.CompareLists(this.JoystickParametersList, other.JoystickParametersList))
            {
                return false;
            }

            if (this.EnableNonDestructivePID != other.EnableNonDestructivePID)
            {
                return false;
            }

            if (!Utils.Equals(this.NonDestructParameters, other.NonDestructParameters))
            {
                return false;
            }

            if (!Utils.Equals(this.NonDestructParametersOtherTests, other.NonDestructParametersOtherTests))
            {
                return false;
            }

            if (!Utils.Equals(this.MotionPidParameters, other.MotionPidParameters))
            {
                return false;
            }

            if (!Utils.CompareLists(this.LightChannels, other.LightChannels))
            {
                return false;
            }

            if (this.EnableXYTableMap != other.EnableXYTableMap)
            {
                return false;
            }

            if (this.UseMultipleXYTableMapValues != other.UseMultipleXYTableMapValues)
            {
                return false;
            }

            if (this.EnableToolCameraOffsetMap != other.EnableToolCameraOffsetMap)
            {
                return false;
            }

            if (this.LocationXYTableMapData != other.LocationXYTableMapData)
            {
                return false;
            }

            if (this.AllowVeryLowSpeeds != other.AllowVeryLowSpeeds)
            {
                return false;
            }

            if (this.EnableDebugLoggingToPc != other.EnableDebugLoggingToPc)
            {
                return false;
            }

            if (this.SkipResonatingSpeeds != other.SkipResonatingSpeeds)
            {
                return false;
            }

            if (this.EnablePositionMonitoring != other.EnablePositionMonitoring)
            {
                return false;
            }

            if (this.PositionMonitoringMargin != other.PositionMonitoringMargin)
            {
                return false;
            }

            if (this.EnableSafetySwitch1 != other.EnableSafetySwitch1)
            {
                return false;
            }

            if (this.EnableSafetySwitch2 != other.EnableSafetySwitch2)
            {
                return false;
            }

            if (this.EnableSafetySwitch3 != other.EnableSafetySwitch3)
            {
                return false;
            }

            if (this.AbortOnVacuumDetectFailureOnSafetySwitch3 != other.AbortOnVacuumDetectFailureOnSafetySwitch3)
            {
                return false;
            }

            if (this.NoStartOfTestOnSafetySwitch3 != other.NoStartOfTestOnSafetySwitch3)
            {
                return false;
            }

            // Reached only when every listed member matched.
            return true;
        }

        /// <summary>
        /// Overrides the Equals Method to do a Motherboard Specific Equals
        /// </summary>
        /// <param name="other">Motherboard to compare</param>
        /// <returns>Are the two objects the same</returns>
        public override bool Equals(object other)
        {
            // A null argument fails the is test, so Equals(null) returns false without reaching
            // the typed overload.
            if (!(other is Motherboard))
            {
                return false;
            }

            // The cast cannot fail, because the is check above passed.
            return this.Equals((Motherboard)other);
        }

        /// <summary>
        /// Returns a custom Hashcode for the object
        /// </summary>
        /// <returns>HashCode based on object</returns>
        public override int GetHashCode()
        {
            // The hash starts from ManufacturingDate and XORs in each member that Equals compares.
            // A null reference adds nothing, so a null Name leaves result unchanged. XOR ignores
            // order, and equal hashes cancel: two true flags hash 1 ^ 1 = 0, the same as two false
            // flags. Equal boards still get equal hashes, which is what Dictionary and HashSet
            // need.
            int result = this.ManufacturingDate.GetHashCode();

            if (this.Name != null)
            {
                result = result ^ this.Name.GetHashCode();
            }

            if (this.SerialNumber != null)
            {
                result = result ^ this.SerialNumber.GetHashCode();
            }

            // BuildTime is hashed without a null check, like the other members hashed directly
            // below.
            result = result ^ this.BuildTime.GetHashCode();

            if (this.ProtocolVersionAsString != null)
            {
                result = result ^ this.ProtocolVersionAsString.GetHashCode();
            }

            if (this._softwareVersionAsString != null)
            {
                result = result ^ this._softwareVersionAsString.GetHashCode();
            }

            result = result ^ this.MotionControl.GetHashCode();
            result = result ^ this.IfZaxisInSpeedLimitZoneLimitXYaxesMovesAsWell.GetHashCode();

            if (!object.ReferenceEquals(this.AbsPositionRmuRotation, null))
            {
                result ^= this.AbsPositionRmuRotation.GetHashCode();
            }

            if (!object.ReferenceEquals(this.ReferencePoint, null))
            {
                result ^= this.ReferencePoint.GetHashCode();
            }

            if (!object.ReferenceEquals(this.AbsPositionPark, null))
            {
                result ^= this.AbsPositionPark.GetHashCode();
            }

            if (!object.ReferenceEquals(this.AbsPositionRobotLoadUnload, null))
            {
                result ^= this.AbsPositionRobotLoadUnload.GetHashCode();
            }

            if (!object.ReferenceEquals(this.AbsPositionWaferCleanerStart, null))
            {
                result ^= this.AbsPositionWaferCleanerStart.GetHashCode();
            }
           
            if (!object.ReferenceEquals(this.AbsPositionWaferCleanerEnd, null))
            {
                result ^= this.AbsPositionWaferCleanerEnd.GetHashCode();
            }
           
            if (!object.ReferenceEquals(this.AbsPositionWaferPusher, null))
            {
                result ^= this.AbsPositionWaferPusher.GetHashCode();
            }

            if (!object.ReferenceEquals(this.AbsPositionRotationTableSafe, null))
            {
                result ^= this.AbsPositionRotationTableSafe.GetHashCode();
            }

            if (!object.ReferenceEquals(this.DefaultOffsetFromToolToCameraLeft, null))
            {
                result ^= this.DefaultOffsetFromToolToCameraLeft.GetHashCode();
            }

            if (!object.ReferenceEquals(this.DefaultOffsetFromToolToCameraRight, null))
            {
                result ^= this.DefaultOffsetFromToolToCameraRight.GetHashCode();
            }

            if (!object.ReferenceEquals(this.DefaultOffsetFromToolToCameraLeftLeft, null))
            {
                result ^= this.DefaultOffsetFromToolToCameraLeftLeft.GetHashCode();
            }

            if (!object.ReferenceEquals(this.DefaultOffsetFromToolToCameraRightRight, null))
            {
                result ^= this.DefaultOffsetFromToolToCameraRightRight.GetHashCode();
            }

            if (!object.ReferenceEquals(this.OffsetFromMuCameraToCameraLeft, null))
            {
                result ^= this.OffsetFromMuCameraToCameraLeft.GetHashCode();
            }

            if (!object.ReferenceEquals(this.OffsetFromMuCameraToCameraRight, null))
            {
                result ^= this.OffsetFromMuCameraToCameraRight.GetHashCode();
            }

            if (!object.ReferenceEquals(this.OffsetFromMuCameraToCameraLeftLeft, null))
            {
                result ^= this.OffsetFromMuCameraToCameraLeftLeft.GetHashCode();
            }

            if (!object.ReferenceEquals(this.OffsetFromMuCameraToCameraRightRight, null))
            {
                result ^= this.OffsetFromMuCameraToCameraRightRight.GetHashCode();
            }

            // SpeedToShearHeight goes in directly, in the same relative order that Equals compares
            // it.
            result = result ^ this.SpeedToShearHeight.GetHashCode();

            // Lists contribute the hashes of their elements, matching the content comparison of
            // Utils.CompareLists in Equals.
            if (!object.ReferenceEquals(this.LinearAxes, null))
            {
                result = result ^ GetListContentHashCode(this.LinearAxes);
            }

            if (!object.ReferenceEquals(this.JoystickButtonMappings, null))
            {
                result = result ^ GetListContentHashCode(this.JoystickButtonMappings);
            }

            result = result ^ this.JoysticksConnected.GetHashCode();

            if (!object.ReferenceEquals(this.JoystickParametersList, null))
            {
                result = result ^ GetListContentHashCode(this.JoystickParametersList);
            }

            result = result ^ this.EnableNonDestructivePID.GetHashCode();

            if (!object.ReferenceEquals(this.NonDestructParameters, null))
            {
                result = result ^ this.NonDestructParameters.GetHashCode();
            }

            if (!object.ReferenceEquals(this.NonDestructParametersOtherTests, null))
            {
                result = result ^ this.NonDestructParametersOtherTests.GetHashCode();
            }

            if (!object.ReferenceEquals(this.MotionPidParameters, null))
            {
                result = result ^ this.MotionPidParameters.GetHashCode();
            }

            if (!object.ReferenceEquals(this.LightChannels, null))
            {
                result = result ^ GetListContentHashCode(this.LightChannels);
            }

            // These flags are XORed in a different order from Equals, but XOR is order
            // independent, so the result is the same.
            result = result ^ this.EnableXYTableMap.GetHashCode();
            result = result ^ this.UseMultipleXYTableMapValues.GetHashCode();
            if (!object.ReferenceEquals(this.LocationXYTableMapData, null))
            {
                result = result ^ this.LocationXYTableMapData.GetHashCode();
            }

            result = result ^ this.EnableToolCameraOffsetMap.GetHashCode();
            result = result ^ this.AllowVeryLowSpeeds.GetHashCode();
            result = result ^ this.EnableDebugLoggingToPc.GetHashCode();
            result = result ^ this.SkipResonatingSpeeds.GetHashCode();

            result = result ^ this.EnablePositionMonitoring.GetHashCode();
            result = result ^ this.PositionMonitoringMargin.GetHashCode();

            result = result ^ this.EnableSafetySwitch1.GetHashCode();
            result = result ^ this.EnableSafetySwitch2.GetHashCode();
            result = result ^ this.EnableSafetySwitch3.GetHashCode();
            result = result ^ this.AbortOnVacuumDetectFailureOnSafetySwitch3.GetHashCode();
            result = result ^ this.NoStartOfTestOnSafetySwitch3.GetHashCode();

            return result;
        }

        /// <summary>
        /// XORs the hash of each non-null element. An empty list gives 0, the same value a skipped
        /// null list contributes. Elements hashing to 5 and 3 give 5 ^ 3 = 6 in either order, and a
        /// repeated element cancels itself, so [a, a] gives 0.
        /// </summary>
        private static int GetListContentHashCode(System.Collections.IEnumerable list)
        {
            int result = 0;
            foreach (object item in list)
            {
                if (item != null)
                {
                    result ^= item.GetHashCode();
                }
            }

            return result;
        }

        /// <summary>
        /// Overrides the ToString Function
        /// </summary>
        /// <returns>String representation of object</returns>
        public override string ToString()
        {
            // Builds a semicolon-separated line: quoted name, quoted serial, build time,
            // manufacturing date, protocol version, software version and a closing semicolon. A
            // null Name or SerialNumber leaves its slot empty, so a board without a name starts
            // with ';'.
            StringBuilder sb = new StringBuilder();

            if (this.Name != null)
            {
                sb.AppendFormat("'{0}'", this.Name);
            }

            sb.Append(';');

            if (this.SerialNumber != null)
            {
                sb.AppendFormat("'{0}'", this.SerialNumber);
            }

            sb.Append(';');
            sb.Append(Utils.FormatDateTime(this.BuildTime));
            sb.Append(';');
            sb.Append(Utils.FormatDateTime(this.ManufacturingDate));
            sb.Append(';');
            // StringBuilder.Append of a null string adds nothing, so a missing version leaves an
            // empty slot between the separators.
            sb.Append(this.ProtocolVersionAsString);
            sb.Append(';');
            sb.Append(this._softwareVersionAsString);
            sb.Append(';');
            return sb.ToString();
        }

        /// <summary>
        /// Does nothing here. Derived classes can override it because it is virtual.
        /// </summary>
        public virtual void ToggleAirvalve(int index)
        {
        }

        /// <summary>
        /// NullSensor, NullSensorTimed, UndoNullSensor and the public SetCalibrationParameters each
        /// finish by calling OnNullingOrCalibrationChanged.
        /// </summary>
        public event EventHandler NullingOrCalibrationChanged;

        /// <summary>
        /// Enable or disable sensor overload protection
        /// </summary>
        /// <param name="disableSensorOverloadProtection">true will disable sensor overload protection</param>
        public void DisableSensorOverloadProtection(bool disableSensorOverloadProtection)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", nameof(disableSensorOverloadProtection), disableSensorOverloadProtection));

            if (disableSensorOverloadProtection)
            {
                // Overload path: clamp the tool, zero the overload limits through
                // DisableSensorOverLoad, block nulling, then switch calibration mode on.
                this.MeasurementUnit?.ClampTool(true);

                this.DisableSensorOverLoad();

                // enable calibration mode, this is illegal when normal mode is enabled
                // while sensor overload cannot be cleared
                this.disableNulling = true;
                // With enable true, EnableCalibrationMode restricts the work area on homed axes
                // and disables tool protection. It never nulls in that branch, so the
                // performNulling argument has no effect here.
                this.EnableCalibrationMode(true, true);
                // Removes the current software null. The command is only sent when a sensor is
                // active, but the change notification is raised either way.
                this.UndoNullSensor();
            }
            else
            {
                // Recovery path: unclamp the tool and restore overload limits from MinADCount and
                // MaxADCount.
                this.MeasurementUnit?.ClampTool(false);
                this.SendCommandADCSetSensorOverloadLimits(this.MinADCount, this.MaxADCount, true);
                // disableNulling must be cleared before EnableCalibrationMode(false, true).
                // Otherwise the NullSensor call inside it would log, return 0.0 and skip both the
                // null and the change notification.
                this.disableNulling = false;

                // If a sensor is active, this sends that sensor's AdcLevelMin and AdcLevelMax
                // after the limits above. It also reloads the sensor's calibration, nulls it and
                // restores tool protection limits.
                this.EnableCalibrationMode(false, true);

                // Check if the error still exists
                if (cMinThresholdSensorOverload <= this.CurrentForceCountUnNulled && this.CurrentForceCountUnNulled <= cMaxThresholdSensorOverload)
                {
                    // The error flag is cleared only when the raw count lies inside the inclusive
                    // threshold range. Outside that range, ForceSensorOverloadError keeps its
                    // current value.
                    this.ForceSensorOverloadError = false;
                }
            }
        }

        internal void DisableSensorOverLoad()
        {
            // Sends zero for both limits with the last flag false. Callers elsewhere send real
            // limits with true.
            this.SendCommandADCSetSensorOverloadLimits(0, 0, false);
        }

        /// <summary>
        /// clear sensor overload until SIGMA software version 4.4d1. From Sigma 4.4d2 onwards
        /// there is an internal mechanism that stops motion as soon as Sensor overloading is detected
        /// and is automatically cleared when one tries to move XY table or Z-Axis again.
        /// </summary>
        internal void ClearSensorOverloadOnOlderFirmwareVersions()
        {
            // Firmware at or above minimumVersionSupportingAutomaticClearSensorOverload returns
            // here without sending anything. Only older firmware gets the active sensor's limits
            // re-sent.
            if (this.VersionFirmware >= minimumVersionSupportingAutomaticClearSensorOverload)
            {
                return;
            }

            // this was introduced in case the user somehow enters sensor overload mode without any active sensor
            var sensor = this.CurrentlyActiveSensor;
            if (sensor != null)
            {
                // With no active sensor nothing is sent, so the overload state is left as it is.
                this.SendCommandADCSetSensorOverloadLimits(sensor.AdcLevelMin, sensor.AdcLevelMax, true);
            }
        }

        internal void SetWorkAreaMode(WorkAreaMode workAreaMode)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", nameof(workAreaMode), workAreaMode));

            // Only axes that are non-null and homed get the work area change. Unhomed axes keep
            // their current limits.
            if (this.LinearAxes != null)
            {
                foreach (var linearAxis in this.LinearAxes)
                {
                    if (linearAxis != null && linearAxis.Homed)
                    {
                        this.SetWorkAreaToMax(linearAxis, workAreaMode);
                    }
                }
            }

            // The mode is stored even when LinearAxes is null or no axis is homed, so
            // ReEnforceWorkAreaModeForCurrentSensor can reapply it later.
            this.workAreaMode = workAreaMode;
        }

        protected void ReEnforceWorkAreaModeForCurrentSensor()
        {
            // Only Restricted is reapplied. An Unrestricted mode leaves the axes untouched.
            if (this.workAreaMode == WorkAreaMode.Restricted)
            {
                this.SetWorkAreaMode(this.workAreaMode);
            }
        }

        public void EnableGRRMode(bool enable)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", nameof(enable), enable));
            // GRR mode and calibration mode both drive the same stored workAreaMode, so whichever
            // call runs last determines it.
            this.GrrModeActive = enable;
            this.SetWorkAreaMode(enable ? WorkAreaMode.Restricted : WorkAreaMode.Unrestricted);
        }

        /// <summary>
        /// Activates or deactivates calibration mode and changes the default work
        /// area and the ADC limits.
        /// 
        /// Restricted work area shortens the travel movement for the Z, theta axis. 
        /// Deadlock protection is also deactivated to force the calibration mode.
        /// 
        /// Calibration mode when enabled, changes the Sensor Overload Limits to a
        /// bigger value, meaning the module will not register a Sensor overload error.
        /// </summary>
        /// <param name="enable">Enable or disable Calibration mode</param>
        public void EnableCalibrationMode(bool enable, bool performNulling = true)
        {
            // The lock serializes enable and disable requests. A non-timeout exception from any
            // step leaves the lock and skips setting CalibrationModeActive, so the flag keeps its
            // previous value.
            lock (this.syncObjectCalibrationMode)
            {
                Utils45.LogFunctionCall(string.Format("{0}: {1}", nameof(enable), enable));
                // The work area changes first in both directions, before limits or tool protection
                // are touched.
                this.SetWorkAreaMode(enable ? WorkAreaMode.Restricted : WorkAreaMode.Unrestricted);
                if (enable)
                {
                    // Enabling only turns tool protection off. The ADC limits and calibration are
                    // not changed in this branch.
                    this.DisableToolProtection();
                }
                else
                {
                    ISensor activeSensor = this.CurrentlyActiveSensor;
                    if (activeSensor != null)
                    {
                        // Disable order: the sensor's own overload limits, its calibration data,
                        // the optional null, then tool protection limits.
                        this.SendCommandADCSetSensorOverloadLimits(activeSensor.AdcLevelMin, activeSensor.AdcLevelMax, true);
                        this.SetCalibrationParameters(activeSensor.CalibrationData);
                        try
                        {
                            // Even when nulling is requested, NullSensor returns 0.0 without
                            // nulling while disableNulling is set.
                            if (performNulling)
                            {
                                this.NullSensor();
                            }
                        }
                        catch (ApplicationTimeoutException applicationTimeoutException)
                        {
                            // A nulling timeout is handled here and not rethrown, so tool
                            // protection limits below are still restored.
                            Utils.HandleException(applicationTimeoutException, false);
                        }

                        this.SetToolProtectionLimits(false, true, "disabling calibration mode");
                    }
                    else
                    {
                        // Without a sensor, only the work area and CalibrationModeActive change.
                        // ADC limits and tool protection stay as they were.
                        Trace.WriteLine("No sensor");
                    }
                }

                this.CalibrationModeActive = enable;
            }
        }

        /// <summary>
        /// Does a software nulling of the sensor 
        /// </summary>
        /// <returns>Average value when nulling was done</returns>
        public double NullSensor()
        {
            // Returns 0.0 and raises no change notification while nulling is disabled, for example
            // during sensor overload handling.
            if (this.disableNulling)
            {
                Trace.WriteLine("NullSensor ignored, nulling has been disabled");
                return 0.0;
            }

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}. Current force = {1:F2} [N]", Utils45.GetNameOfCallingFunction(), this.CurrentForce));

            double avg = 0;

            // With no active sensor the result stays 0 but the notification is still raised. The
            // lock keeps synchronous null commands from overlapping.
            if (this.CurrentlyActiveSensor != null)
            {
                lock (this.syncObjectNullSensor)
                {
                    avg = this.SendCommandADCNullSensorSync();
                }
            }

            this.OnNullingOrCalibrationChanged();
            return avg;
        }

        /// <summary>
        /// Does a software nulling with a specified timeSpan 
        /// </summary>
        /// <param name="timespan">Time of the nulling</param>
        /// <param name="maxPeakFraction">Maximum peak value during the null sensor which will allow the nulling process to be completed. 
        /// This is given a value to cope with preload changes.</param>
        public void NullSensorTimed(double timespan, double maxPeakFraction)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}. Current force = {1:F2} [N]", Utils45.GetNameOfCallingFunction(), this.CurrentForce));
            if (this.CurrentlyActiveSensor != null)
            {
                // Only an active sensor is required here. timespan and maxPeakFraction are passed
                // to the timed null command unchanged.
                this.SendCommandADCNullSensorTimedSync(timespan, maxPeakFraction);
            }

            this.OnNullingOrCalibrationChanged();
        }

        /// <summary>
        /// Undo the software nulling
        /// </summary>
        public void UndoNullSensor()
        {
            if (this.CurrentlyActiveSensor != null)
            {
                this.SendCommandADCUndoNullSensor();
            }

            this.OnNullingOrCalibrationChanged();
        }

        public void SetCalibrationParameters(ICalibrationData calibrationData)
        {
            // Dispatch goes by runtime type: the polynomial interface first, then the
            // multi-segment class. Any other type throws NotImplementedException naming the type.
            // A null argument fails both casts, and the GetType call then throws
            // NullReferenceException. In either throwing case no change notification is raised.
            ICalibrationDataPolynominal calibrationDataPolynominal = calibrationData as ICalibrationDataPolynominal;
            if (calibrationDataPolynominal != null)
            {
                this.SetCalibrationParameters(calibrationDataPolynominal);
            }
            else
            {
                SensorCalibrationDataWithMultipleSegments multipleSegmentedCalibrationData = calibrationData as SensorCalibrationDataWithMultipleSegments;
                if (multipleSegmentedCalibrationData != null)
                {
                    this.SetCalibrationParameters(multipleSegmentedCalibrationData);
                }
                else
                {
                    throw new NotImplementedException(calibrationData.GetType().Name);
                }
            }

            this.OnNullingOrCalibrationChanged();
        }

        private static SensorCalibrationData ConvertToPolynominal(SensorCalibrationDataWithMultipleSegments calibrationData)
        {
            // Only the first segment's four factors and the calibration time are copied. Later
            // segments and the StartADCount/StopADCount range are dropped.
            SingleSensorCalibrationDataSegment segment = calibrationData.Segments[0];
            SensorCalibrationData result = new SensorCalibrationData();
            result.Factor3 = segment.Factor3;
            result.Factor2 = segment.Factor2;
            result.Factor1 = segment.Factor1;
            result.Factor0 = segment.Factor0;
            result.LastCalibrationTime = calibrationData.LastCalibrationTime;
            return result;
        }

        private void SetCalibrationParameters(SensorCalibrationDataWithMultipleSegments calibrationData)
        {
            Utils45.LogFunctionCall(this);
            // Builds at or before minimumBuildTimeMultiSegmentedCalibration get one polynomial
            // made from segment 0. Later builds get every segment with its AD count range.
            if (this.BuildTime <= minimumBuildTimeMultiSegmentedCalibration)
            {
                Trace.WriteLine(string.Format("Converting multi segment calibration values to conventional polynominal, required build verifying serial ports = {0}, this build is {1}", minimumBuildTimeMultiSegmentedCalibration, this.BuildTime));

                SensorCalibrationData converted = ConvertToPolynominal(calibrationData);
                this.SendCommandADCSetCalibrationParameters(converted.Factor3, converted.Factor2, converted.Factor1, converted.Factor0);
            }
            else
            {
                ushort segmentIndex = 0;
                foreach (SingleSensorCalibrationDataSegment segment in calibrationData.Segments)
                {
                    // segmentIndex is post-incremented, so three segments are sent with indices 0,
                    // 1 and 2 in list order.
                    this.SendCommandADCSetCalibrationSegmentParameters(segmentIndex++, segment.StartADCount, segment.StopADCount, segment.Factor3, segment.Factor2, segment.Factor1, segment.Factor0);
                }
            }
        }

        private void SetCalibrationParameters(ICalibrationDataPolynominal calibrationData)
        {
            // Sends the four polynomial factors from Factor3 down to Factor0, the same order as
            // the converted multi-segment case.
            this.SendCommandADCSetCalibrationParameters(calibrationData.Factor3, calibrationData.Factor2, calibrationData.Factor1, calibrationData.Factor0);
        }

        /// <summary>
        /// To call this function an active connection has to be established
        /// </summary>
        public void DisableToolProtection()
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);
            // The force limit is set to 0.0 before the measurement unit's protection is switched
            // off. With no measurement unit, only the force limit changes.
            this.SetForceLimit(0.0);
            this.MeasurementUnit?.EnableToolprotection(false);
        }

        public Window GetResolveSensorOverloadWindow(Window parent)
        {
            Utils45.LogFunctionCall(this);
            // Each call creates a new window bound to this motherboard.
            return new WindowResolveSensorOverload(parent, this);
        }

        /// <summary>
        /// Get a user control which displays/allows to parametrize the ADC values
        /// </summary>
        /// <returns>A UI Element</returns>
        public UIElement GetUiElementManualControlADC()
        {
            // Each call creates a new control bound to this motherboard.
            return new UserControlADC(this);
        }

        private void SetMaxJoyStickSpeed(BaseAxisLinear axisLinear, double maxSpeed)
        {
            var motionAxis = axisLinear.AxisId;

            // Firmware at version_5_4 or later has a dedicated joystick velocity command, and the
            // axis records the speed as currently active. Older firmware gets the full linear
            // motion properties instead, and MaxSpeedJoystickCurrentlyActive is not updated.
            if (this.VersionFirmware >= version_5_4)
            {
                this.SendCommandConfigurationSetMaxVelocityJoystick(motionAxis, maxSpeed);
                axisLinear.MaxSpeedJoystickCurrentlyActive = maxSpeed;
            }
            else
            {
                double meterPerSpindleRevolution = 0;
                // Axes that do not implement IHasTechnosoftMotorDriver are sent 0 for meters per
                // spindle revolution.
                IHasTechnosoftMotorDriver hasTechnosoftMotorDriver = axisLinear as IHasTechnosoftMotorDriver;
                if (hasTechnosoftMotorDriver != null)
                {
                    meterPerSpindleRevolution = hasTechnosoftMotorDriver.MeterPerSpindleRevolution;
                }

                // Unhomed axes use their unhomed work area. Homed axes use the set work area. Both
                // are sent with the stepper motor type.
                if (!axisLinear.Homed)
                {
                    this.SendCommandMotionSetPropertiesLinear(motionAxis, maxSpeed, axisLinear.WorkAreaMinUnhomed, axisLinear.WorkAreaMaxUnhomed, MotorType.Stepper2Phase, meterPerSpindleRevolution);
                }
                else
                {
                    this.SendCommandMotionSetPropertiesLinear(motionAxis, maxSpeed, axisLinear.WorkAreaSetMin, axisLinear.WorkAreaSetMax, MotorType.Stepper2Phase, meterPerSpindleRevolution);
                }
            }
        }

        public void WrapAroundSetMaxJoystickSpeed(double joystickspeed, Action action)
        {
            if (this.LinearAxes != null)
            {
                // Records each axis's active joystick speed by index, applies one speed to all
                // axes, runs the action, then restores the saved speeds. When LinearAxes is null,
                // the action is not run at all.
                List<double> joystickSpeeds = new List<double>();
                foreach (var linearAxis in this.LinearAxes)
                {
                    joystickSpeeds.Add(linearAxis.MaxSpeedJoystickCurrentlyActive);
                }

                try
                {
                    foreach (var linearAxis in this.LinearAxes)
                    {
                        this.SendCommandConfigurationSetMaxVelocityJoystick(linearAxis, joystickspeed);
                    }

                    action.Invoke();
                }
                finally
                {
                    // The restore is in finally, so the saved speeds return even if the action or
                    // a speed command throws. Index i matches the order the speeds were saved in.
                    for (int i = 0; i < this.LinearAxes.Count; i++)
                    {
                        this.SendCommandConfigurationSetMaxVelocityJoystick(this.LinearAxes[i], joystickSpeeds[i]);
                    }
                }
            }
        }

        public void SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
        {
            if (this.LinearAxes != null)
            {
                foreach (var linearAxis in this.LinearAxes)
                {
                    // Every axis gets the machine's configured operator speed level together with
                    // the requested level.
                    this.SendCommandConfigurationSetMaxVelocityJoystick(linearAxis, this.MachineParameters.OperatorJoystickSpeedLevel, operatorJoystickSpeedRequestLevel);
                }
            }
        }

        internal void EnterSensorOverloadMode()
        {
            // Unclamps first. DisableSensorOverloadProtection(true) then clamps the tool again
            // before clearing the limits.
            this.MeasurementUnit?.ClampTool(false);

            this.DisableSensorOverloadProtection(true);
        }

        internal void LeaveSensorOverloadMode()
        {
            // Runs the recovery path, which restores limits, re-enables nulling and leaves
            // calibration mode.
            this.DisableSensorOverloadProtection(false);
        }

        /// <summary>
        /// Flashes the given DSP
        /// </summary>
        /// <param name="chip">THe DSP Chip to Flash</param>
        /// <param name="timeoutTime">Time Out</param>
        /// <exception cref="TimeoutException"/>
        /// <exception cref="ApplicationTimeoutException"/>
        private void FlashImage(DspChip chip, double timeoutTime)
        {
            // The enum's description text is used in the progress messages, not the raw enum name.
            string dspChipFriendlyDescription = CustomEnumTypeConverter<DspChip>.GetDescription(chip);

            Utils.ReportProgress(string.Format("Flashing '{0}' ...", dspChipFriendlyDescription));
            try
            {
                // sync, because calling instance can only access EEPROM after flashing has finished
                this.SendCommandConfigurationFlashSync(chip, timeoutTime);
                // Reported only after the synchronous flash command returns without an exception.
                Utils.ReportProgress(string.Format("Flashing '{0}' finished", dspChipFriendlyDescription));
            }
            catch (ApplicationTimeoutException)
            {
                // A warning is shown only for a timeout on the DSP firmware image when
                // CheckSoftwareVersion(5, 1) returns false. In every case the timeout is rethrown
                // with throw, which keeps the original stack trace.
                if (chip == DspChip.DspFirmwareImage && !this.CheckSoftwareVersion(5, 1))
                {
                    Utils.MessageBoxImpl.MessageBoxShow("There is a problem flashing the firmware" + Environment.NewLine + "Please do NOT power down the Sigma: this will leave the machine unusable.", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

                throw;
            }
        }

        internal void FlashDspFirmwareImage(FlashImageLocation flashImageLocation, string location)
        {
            Trace.WriteLine(string.Format("{0}({1}, '{2}')", Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this), flashImageLocation, location));

            // DSP firmware uses imageStoreDspFirmwareImage. Motor driver configuration uses its
            // own store, but both go through FlashFirmwareImage.
            this.FlashFirmwareImage(this.imageStoreDspFirmwareImage, flashImageLocation, location);
        }

        internal void FlashMotorDriverConfiguration(FlashImageLocation flashImageLocation, string location, TesterInterface.MotionAxes motionAxis)
        {
            Trace.WriteLine(string.Format("{0}({1}, '{2}', {3})", Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this), flashImageLocation, location, motionAxis));
            // The axis is not used for flashing, only for the follow-up queries. Those run only
            // when VersionFirmware is strictly greater than version_5_3.
            this.FlashFirmwareImage(this.imageStoreMotorDriverConfiguration, flashImageLocation, location);

            // retrieve firmware details from the motor driver
            if (this.VersionFirmware > version_5_3)
            {
                // former versions must not receive this command because it will cause a parse error
                this.SendCommandMotionGetDriverFirmwareVersion(motionAxis);
                // Only the application ID query uses the synchronous variant. The firmware version
                // query before it does not.
                this.SendCommandMotionGetDriverApplicationIDSync(motionAxis);
            }
        }

        private static double GetTimeoutTime(FlashImageLocation flashImageLocation)
        {
            // The HAL locations return 10.0 and every other location returns 40.0. For example,
            // Hal9048 gives 10.0 and PegaECommand gives 40.0.
            switch (flashImageLocation)
            {
                case FlashImageLocation.Hal9048:
                case FlashImageLocation.HalLice:
                case FlashImageLocation.HalSigma:
                    return 10.0;
                default:
                    return 40.0;
            }
        }

        private static bool FlashingOnlyAllowedWhenHeadRemoved(FlashImageLocation flashImageLocation)
        {
            // Returns true only for the PegaE, PegaC and PegaR command locations. Every other
            // location returns false.
            switch (flashImageLocation)
            {
                case FlashImageLocation.PegaECommand:
                case FlashImageLocation.PegaCCommand:
                case FlashImageLocation.PegaRCommand:
                    return true;
                default:
                    return false;
            }
        }
    }
}
