/*
 * Derives touchdown-sensor and P-axis capabilities from a sensor assembly, sets the touchdown
 * force limit, homes the P axis and chooses a sensor position after parking. EvaluateCapabilities
 * resets HasTDSensor, HasPAxis and AxisP and may clear MustBeHomed, and Home then reads
 * MustBeHomed and AxisP. So capabilities should be evaluated for the current assembly before
 * homing. SetTouchdownForceLimit sends its commands either to an external touchdown provider or to
 * the MU itself, depending on the sensor's provider type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using SiUnitsBase = WELRORA.UtilsManaged.SiUnitsBase;
using Utils = WELRORA.UtilsManaged45.Utils45;


namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU :BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit,
                            IMuCommandParser, ISupportsReportConfiguration,
                            ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl,
                            IXmlSerializable, IEquatable<MU>,
                            IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature,
                            IAngleProvider
    {
        /// <summary>
        /// Fills in placeholder identity values; ManufacturingDate takes the current local time, so
        /// each call yields a different date.
        /// </summary>
        internal void GenerateDefaultConfig()
        {
            Name = "MU";
            SerialNumber = "0";
            ManufacturingDate = DateTime.Now;

            HeadRotationBearing = HeadRotationBearing.Cylindrical;
            HeadRotationPositionDetectFlag = HeadRotationPositionDetectFlag.Small;

        }

        private void EvaluateCapabilities(ISensorAssembly sensorAssembly)
        {
            // Flags and AxisP are reset first so that a sensor lacking a capability does not keep
            // values left over from a previously evaluated assembly.
            HasPAxis = false;
            HasTDSensor = false;

            AxisP = null;

            if (sensorAssembly != null)
            {
                var sensor = sensorAssembly.Sensor;

                if (sensor is IHasTDSensor)
                {
                    HasTDSensor = true;
                }

                // MustBeHomed is only ever cleared here, never set; with a P axis it keeps
                // whatever value it already had.
                if (sensor is IHasPAxis sensorWithPAxis)
                {
                    HasPAxis = true;
                    AxisP = sensorWithPAxis.Axis;
                }
                else
                {
                    MustBeHomed = false;
                }
            }
            else
            {
                // No sensor module, no position encoder, no homing needed
                MustBeHomed = false;
            }
        }

        #region Touchdown sensor related methods

        /// <summary>
        /// Returns false when there is no active assembly or sensor; otherwise only one provider
        /// type counts as external.
        /// </summary>
        public bool UseExternalTouchdownProvider()
        {
            var sensor = ActiveSensorAssembly?.Sensor;
            if (sensor == null)
            {
                return false;
            }

            return sensor.TouchdownProviderType == TouchdownProviderType.Beckhoff;
        }

        public void SetTouchdownForceLimit(double forceLimit)
        {
            Trace.WriteLine(FormattableString.Invariant($"{Utils.GetFunctionCallDescriptionWithoutTimeStamp(this)}({forceLimit:F4} [N] (= {forceLimit/SiUnitsBase.NewtonPerGramForce:F2} [gf]))"));
            if (HasTDSensor)
            {
                // This check runs before any command is sent, so a missing provider fails without
                // nulling the sensor.
                if (UseExternalTouchdownProvider() && (externalTouchdownProvider == null))
                {
                    throw new MeasurementUnitException($"{Utils.GetNameOfCallingFunction()}({forceLimit}) external touchdown provider required but not defined",
                                                       ApplicationErrors.NoExternalTouchdownProvider);
                }
                // The counter only numbers the trace lines: step 1 is nulling, step 2 is setting
                // the limit.
                int step = 0;
                Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: null sensor");
                // Both paths null the sensor before setting the limit.
                if (UseExternalTouchdownProvider())
                {
                    externalTouchdownProvider.NullTouchdownSensor();
                }
                else
                {
                    SendCommandMUNullTouchdownSensor();
                }

                if (UseExternalTouchdownProvider())
                {
                    Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: set limit");
                    externalTouchdownProvider.SetTouchdownForceLimit(forceLimit);
                }
                else
                {
                    Trace.WriteLine("MU SetTouchdownForceLimit " + $"step {++step}: set limit");
                    SendCommandMUSetTouchdownDetectionLimitSync(forceLimit);
                    // On the MU path, the overtravel-counts error is cleared after the new limit
                    // is set.
                    SendCommandMUClearError(MUerrorEnums.MUToolProtectOvertravelCountsExceeded);
                }
            }
            else
            {
                Trace.WriteLine("  .. ignored (no touchdown sensor in sensor module)");
            }
        }

        #endregion

        /// <summary>
        /// This method is called to sent the homing command to the measurement unit
        /// </summary>
        public void Home(bool unconditionally)
        {
            // Passing true forces homing even when MustBeHomed is false. If the sensor has no P
            // axis, the try block does nothing and the unit is still reported as homed.
            if (MustBeHomed || unconditionally)
            {
                try
                {
                    if (ActiveSensorAssembly is { Sensor: IHasPAxis sensorWithP })
                    {
                        const MuMotionAxes axis = MuMotionAxes.P;

                        SendCommandMUClearWorkArea(axis);
                        SendCommandMUStartHomingSync(axis);
                        MustBeHomed = false;

                        //Move to position 0 to compensate for hardstops.
                        if (AxisP != null)
                        {
                            // Moves to the encoder position that maps to position 0, at the
                            // sensor's maximum speed.
                            SendCommandMUMoveAbsPositionRotationalSync(axis, AxisP.PositionToEncoderPosition(0), sensorWithP.MaxSpeed);

                            // The work area is cleared before homing and only restored here when
                            // the sensor limits it and AxisP exists.
                            if (sensorWithP.LimitWorkArea)
                            {
                                SetWorkArea(sensorWithP);
                            }
                        }

                        SendCommandMUSendEventOnce(eventGroupMU.HomingResult);
                    }
                }
                catch (Exception)
                {
                    // A failure marks the unit as needing homing, reports it as not homed and
                    // rethrows; user data is then not sent.
                    MustBeHomed = true;
                    UpdateHomedState(!MustBeHomed);
                    throw;
                }
                MustBeHomed = false;
            }

            // Reached whether or not homing ran, so the homed state and user data are re-sent on
            // every call that does not throw.
            UpdateHomedState(!MustBeHomed);
            SendCommandMUSetUserData((uint)UserData);
        }

        /// <summary>
        /// Returns the sensor position index to end up at. For example, with the current position 2
        /// and SensorPositionAfterPark 0, it returns 0. If both are 2, it returns 2. It returns -1
        /// when no assembly is active.
        /// </summary>
        public int Park()
        {
            // The position is captured before OptimizeForCameraPosition runs, so the comparisons
            // below use the position held on entry.
            var backupActiveSensor = (int)sensorPosition;

            if (InBetween2Sensors)
            {
                OptimizeForCameraPosition(false);
            }

            if (EnableRotateToSetSensorPositionAfterPark)
            {
                if (ActiveSensorAssembly == null)
                {
                    Trace.WriteLine("No sensor assembly active, assume this is a good park position");
                    return -1;
                }

                if (backupActiveSensor != SensorPositionAfterPark)
                {
                    return SensorPositionAfterPark;
                }
                else
                {
                    Trace.WriteLine("Already in best park position");
                    return backupActiveSensor;
                }
            }

            return backupActiveSensor;
        }
    }
}
