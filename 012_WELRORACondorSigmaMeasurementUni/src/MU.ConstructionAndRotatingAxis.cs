/*
 * Part of the measurement unit class: it sets up the unit's state after construction, checks the
 * loaded firmware and tweezer mapping, and drives the rotating Phi axis. Construction runs in
 * steps. The base completion hook runs first. Then the wait handles are created, then one
 * sensor-state slot, one sensor assembly and one EEPROM image store per possible assembly,
 * alongside a configuration image store. Problems found at runtime, such as a firmware mismatch or
 * an unmapped tweezer, are not thrown. They go to Utils.ReportError as resolvable errors, each
 * with a callback that asks the user and then acts, for example by starting the bootloader or
 * detaching a tweezer. Rotational calls act only when the P axis exists and the Phi axis is asked
 * for. They send move commands to the unit and read positions back from AxisP.
 */
namespace WELRORA.CondorSigmaMeasurementUnits
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    using WELRORA.BaseClasses;
    using WELRORA.CondorSigma;
    using WELRORA.ImageStoreImpl;
    using WELRORA.MeasurementUnitInterface;
    using WELRORA.SensorAssemblies;
    using WELRORA.SigmaInterfaces;
    using WELRORA.SharedClasses;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, System.Xml.Serialization.IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        #region constructor
        /// <summary>
        /// Puts the reference and reporting state back to "nothing known yet" and builds a fresh,
        /// empty reference segment collection. It also creates the five touchdown sensor
        /// maintenance tests, each holding this unit.
        /// </summary>
        private void DeferredCtor()
            {
                this.referenced = false;
                // -1 lies below every valid array index, so it cannot equal any real sensor
                // position index.
                this._lastSensorPositionIndexReportedToUpperLayers = -1;
                this._lastClampSent = null;

                this.ReferenceSegments = new ObservableCollection<MuReferenceSegment>();

                this.MaintenanceTouchdownSensorElectricalTest1 = new MaintenanceTouchdownSensorElectricalTest1(this);
                this.MaintenanceTouchdownSensorElectricalTest2 = new MaintenanceTouchdownSensorElectricalTest2(this);
                this.MaintenanceTouchdownSensorMechanicalTest1 = new MaintenanceTouchdownSensorMechanicalTest1(this);
                this.MaintenanceTouchdownSensorMechanicalTest2 = new MaintenanceTouchdownSensorMechanicalTest2(this);
                this.MaintenanceTouchdownSensorMechanicalTest3 = new MaintenanceTouchdownSensorMechanicalTest3(this);
            }
        #endregion

        #region methods

        #region to split later

        /// <summary>
        /// Copies only the name from the active assembly. With no active assembly, ActiveSensorName
        /// keeps whatever value it had before.
        /// </summary>
        private void SetSensorProperties()
        {
            if(this.ActiveSensorAssembly == null)
            {
                return;
            }

            this.ActiveSensorName         = this.ActiveSensorAssembly.Name;
        }

        #endregion

        #region methods


        /// <summary>
        /// GetNewestVersion looks in firmwareDir for the newest file matching the base firmware
        /// name and returns its file name through baseFile. Any difference from the loaded version,
        /// newer or older, raises one resolvable error. Any exception, including one from the
        /// directory scan, goes to Utils.HandleException, so this method does not throw.
        /// </summary>
        private void CheckFirmwareVersion(string firmwareDir)
        {
            try
            {
                string baseFile;

                this.versionShipped = SoftwareVersionMatcher_Major_Minor_Build_Revision.GetNewestVersion(firmwareDir, MU.baseFilenameFirmware, out baseFile);

                // Both directions count as a mismatch. Only the message text depends on which side
                // is newer.
                if (this.versionShipped != this.VersionFirmware)
                {
                    string msg = this.versionShipped > this.VersionFirmware 
                        ? String.Format(Resources.F2_Found_new_mu_firmware_currently_loaded_is, this.VersionFirmware, this.versionShipped)
                        : String.Format(Resources.F2_Originally_shipped_with_older_mu_firmware_currently_loaded_is, this.VersionFirmware, this.versionShipped);

                    // Stored in a field, not a local. The resolver reads this.pathNewestFirmware
                    // when the user resolves the error, so it uses whatever path was stored last.
                    this.pathNewestFirmware = Path.Combine(firmwareDir, baseFile);
                    
                    Utils.ReportError(
                        new ResolvableException(
                            msg,
                            ResolvableExceptionErrors.UpdateMeasurementUnitFirmware,
                                    delegate(Window parent)
                        {
                            // The dialog defaults to Cancel, and only an explicit OK starts the
                            // update. The resolver returns true after starting the bootloader and
                            // false when the user declines.
                            if (Utils.MessageBoxImpl.MessageBoxShow(parent, Resources.Warning_update_firmware, Resources.Title_update_firmware, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel, false) == MessageBoxResult.OK)
                            {
                                this.LastLocationMuFirmwareImage = this.pathNewestFirmware;
                                this.StartBootloader(parent);
                                return true;
                            }

                            return false;
                        } )
                    );
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion

        #region tweezer assignment

        /// <summary>
        /// Gets called when we read tweezer info from the MU.
        /// </summary>
        /// <param name="tweezerSerialNumbers">all connected tweezers</param>
        private void CheckWhetherAllTweezersHaveBeenMapped(IEnumerable<string> tweezerSerialNumbers)
        {
            // A null list is ignored silently. An empty list reports nothing.
            if(tweezerSerialNumbers == null)
            {
                return;
            }

            // Each unmapped serial number raises its own resolvable error. Because the foreach
            // variable is a new variable for each pass, each resolver captures its own tweezer
            // serial number.
            foreach (var tweezerSerialNumber in tweezerSerialNumbers)
            {
                if (!HasTweezerSerialNumberBeenMapped(tweezerSerialNumber))
                {
                    var msg = String.Format(Resources.F1_Tweezer_with_serial_number_has_not_yet_been_mapped, tweezerSerialNumber);

                    Utils.ReportError(new ResolvableException(
                                          msg,
                                          ResolvableExceptionErrors.TweezerMappingError,
                                          delegate(Window parent)
                                          {
                                              return AskUserToAssignTweezerToSensorAssembly(parent, tweezerSerialNumber);
                                          }));
                }
            }
        }

        /// <summary>
        /// The dialog defaults to No. When the user answers Yes, the detach runs on a background
        /// task that is not awaited, so true means the user agreed, not that the detach has
        /// finished. Errors inside the task are handled there and never reach the caller.
        /// </summary>
        private bool AskUserToRemoveTweezerFromSensorAssembly(Window parent, ISensorAssembly sensorAssembly)
        {
            var answer = Utils.MessageBoxImpl.MessageBoxShow(parent, Resources.Resolve_this_error_by_detaching_the_tweezer_from_its_sensor_assembly, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false);
            if (answer == MessageBoxResult.Yes)
            {
                var task = Task.Run(() =>
                                    {
                                        Utils45.LogStartBackgroundTask(functionName: "AskUserToRemoveTweezerFromSensorAssembly");
                                        try
                                        {
                                            this.DetachTweezerFromSensorAssembly(sensorAssembly);
                                            // The work area on the P axis is cleared only after
                                            // the assembly has been detached and updated.
                                            this.SendCommandMUClearWorkArea(MuMotionAxes.P);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.HandleException(ex, false);
                                        }
                                    });

                return true;
            }

            return false;
        }


        /// <summary>
        /// sensorAssembly must not be null, because its Name is read in the first trace line.
        /// UpdateSensorAssembly runs at the end in every case, even when neither the tool cast nor
        /// the sensor cast matches.
        /// </summary>
        private void DetachTweezerFromSensorAssembly(ISensorAssembly sensorAssembly)
        {
            Trace.WriteLine(String.Format(@"{0}('{1}')", Utils45.GetNameOfCallingFunction("DetachTweezerFromSensorAssembly"), sensorAssembly.Name));

            var t = sensorAssembly.Tool as ToolWithTweezerInfo;

            if (t != null)
            {
                var sensAssembly = sensorAssembly as SensorAssembly;

                if (sensAssembly != null)
                {
                    // A BaseTool built from the tweezer tool takes its place, which changes the
                    // tool's type so that it no longer carries tweezer info. This is done only for
                    // the concrete SensorAssembly type, because only it lets the code assign the
                    // Tool here.
                    sensAssembly.Tool = new BaseTool(t);
                    Trace.WriteLine(String.Format(@"Changed the tool's type to '{0}' (this removes the serial number)", sensAssembly.Tool.GetType()));
                }
            }

            {
                var sensor = sensorAssembly.Sensor as WELRORA.CondorSigmaSensor.PullSensor;

                if (sensor != null)
                {
                    var axis = sensor.Axis;

                    // Only the limit flag is cleared. WorkAreaMin and WorkAreaMax keep their
                    // values and are just logged.
                    axis.LimitWorkArea = false;

                    Trace.WriteLine(string.Format(@"axis: LimitWorkArea = {0}, WorkAreaMin = {1} [°], WorkAreaMax = {2} [°]", axis.LimitWorkArea, axis.WorkAreaMin, axis.WorkAreaMax));
                }
            }

            this.UpdateSensorAssembly(sensorAssembly);
        }

        #endregion

        #region concurrency support

        /// <summary>
        /// Indexes the array directly, so an index outside 0 to MaxNrOfAssemblies - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal ImageStoreForSensorAssembly GetImageStoreForSensorAssembly(int index)
        {
            return this.imageStoreSensorAssemblies[index];
        }

        internal ImageStoreForSensorAssembly GetImageStoreForSensorAssemblyBySensorSerialNumber(string serialNumber)
        {
            int index = this.GetIndexOfSensorAssembly(serialNumber);
            return this.GetImageStoreForSensorAssembly(index);
        }

        /// <summary>
        /// Returns null when the assembly has no sensor. Otherwise it looks up the store by the
        /// sensor's serial number.
        /// </summary>
        private ImageStoreForSensorAssembly GetImageStoreForSensorAssembly(SensorAssembly sensorAssembly)
        {
            var sensor = sensorAssembly.Sensor;

            if (sensor != null)
            {
                int index = this.GetIndexOfSensorAssembly(sensor.SerialNumber);

                return this.GetImageStoreForSensorAssembly(index);
            }

            return null;
        }

        /// <summary>
        /// The configuration EEPROM gets a fixed name. Sensor EEPROMs are numbered from 1 by their
        /// offset from EepromSensor0, which relies on the six values being consecutive. Any other
        /// chip throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetUserFriendlyName(MuChip muChip)
        {
            switch (muChip)
            {
                case MuChip.EepromAssignedToMuConfiguration:

                    return @"Configuration RMU";

                case MuChip.EepromSensor0:
                case MuChip.EepromSensor1:
                case MuChip.EepromSensor2:
                case MuChip.EepromSensor3:
                case MuChip.EepromSensor4:
                // Example: EepromSensor2 is 12, and 1 + 12 - 10 = 3, giving "Eeprom sensor no 3".
                case MuChip.EepromSensor5:
                {
                    // values are 10, 11, 12, 13, 14, 15

                    return string.Format(@"Eeprom sensor no {0}", 1 + (byte) muChip - (byte) MuChip.EepromSensor0);
                }
            }

            throw new ArgumentOutOfRangeException(muChip.ToString());
        }

        #endregion

        #region IMeasurementUnit methods

		#endregion

		#region BaseMU overrides

		/// <summary>
		/// Each event stays signaled until it is explicitly reset and then releases every waiter.
		/// All start unsignaled except waitReadyGeneric and waitReadyGetPosition, which start
		/// signaled.
		/// </summary>
		private void CreateWaitHandles()
        {
            // Initialized to signaled=false (MSDN recommends we to use a manual reset event for one to many signalling; 
            this.eventMotionAborted = new ManualResetEvent(false);
            this.waitReadyReceivedPositionIndexActiveSensor = new ManualResetEvent(false);
            this.waitReadyInitialize = new ManualResetEvent(false);
            this.waitReadyToolProtectUpperLimit = new ManualResetEvent(false);
            this.waitReadyBuildTimeEventReceived = new ManualResetEvent(false);
            this.waitReadyToolClamped = new ManualResetEvent(false);
            this.waitReadyHoming = new ManualResetEvent(false);
            this.waitReadyMoveAbsPositionRotational = new ManualResetEvent(false);
            this.waitReadyReceivedSensorState = new ManualResetEvent(false);

            this.waitReadyPushEepromData = new ManualResetEvent(false);
            this.waitReadyRebuildCache = new ManualResetEvent(false);
            this.waitReadyReceivedEepromState = new ManualResetEvent(false);
            this.waitReadyReceivedFrontEndRegisterValue = new ManualResetEvent(false);
            this.waitReadyReceivedSensorTemperature = new ManualResetEvent(false);
            this.waitReadyCalibrationRun = new ManualResetEvent(false);
            this.waitReadyTouchdownSensorADC = new ManualResetEvent(false);
            this.waitReadySensorOutputAnalog = new ManualResetEvent(false);
            this.waitReadySensorOutputDigital = new ManualResetEvent(false);
            this.waitReadyGetTestPin = new ManualResetEvent(false);
            this.waitReadyGetShearHeightClampEncoderCounter = new ManualResetEvent(false);
            this.waitReadyGetTouchdownSensorRange = new ManualResetEvent(false);
            this.waitReadyGeneric = new ManualResetEvent(true);
            this.waitReadyGetPosition = new ManualResetEvent(true);
        }


        /// <summary>
        /// Every slot is filled, so SensorStateClasses never holds a null entry within its
        /// MaxNrOfAssemblies length.
        /// </summary>
        private void CreatePlaceHoldersForSensorInfo()
        {
            this.SensorStateClasses = new SensorStateClass[MaxNrOfAssemblies];

            for (int i = 0; i < SensorStateClasses.Length; i++)
            {
                SensorStateClasses[i] = new SensorStateClass();
            }
        }

        /// <summary>
        /// The base hook runs first. The wait handles are then created before any image store or
        /// assembly object receives this unit.
        /// </summary>
        protected override void ThingsToDoWhenObjectIsCompletelyConstructed()
        {
            base.ThingsToDoWhenObjectIsCompletelyConstructed();

            this.CreateWaitHandles();
            this.CreatePlaceHoldersForSensorInfo();

            this.imageStores = new List<ImageStoreImpl>();

            #region eeproms
            // The configuration image store is added first, so imageStores lists it before the
            // sensor stores, which follow in assembly index order.
            this.imageStoreConfigImage = new ImageStoreForConfigurationData(@"MU", 0, this);
            this.imageStores.Add(this.imageStoreConfigImage);

            this.SensorAssemblies = new SensorAssembly[MaxNrOfAssemblies];
            for (int i = 0; i < this.SensorAssemblies.Length; i++)
            {
                // Each assembly records its own slot number, so the assembly in slot i has Index
                // i.
                this.SensorAssemblies[i] = new SensorAssembly{ Index = i };
            }


            // Slot i gets chip EepromSensor0 + i. This holds only while MaxNrOfAssemblies is at
            // most six, because any later chip value makes GetUserFriendlyName throw.
            this.imageStoreSensorAssemblies = new ImageStoreForSensorAssembly[MaxNrOfAssemblies];
            var muChip = MuChip.EepromSensor0;
            for (int i = 0; i < this.imageStoreSensorAssemblies.Length; i++)
            {
                // ReSharper disable once PossibleInvalidCastException
                var imageStore = new ImageStoreForSensorAssembly(GetUserFriendlyName(muChip), (int)muChip, this);

                this.imageStoreSensorAssemblies[i] = imageStore;

                muChip = (MuChip)( (byte) muChip + 1);
            }

            this.imageStores.AddRange(this.imageStoreSensorAssemblies);

            #endregion eeproms

            // -1 marks "no active sensor position", and the error state starts cleared.
            this.PositionIndexActiveSensor  = -1;
            this.LastError      = MUerrorEnums.NoError;
            this.LastErrorMsg   = null;
        }

        #endregion

        #region IRotatingAxisControl methods

        /// <summary>
        /// Only Phi is handled. Any other axis returns 0 without talking to the unit. With
        /// updateNowAndWait, it asks the unit for one position event and waits up to 1 s on
        /// waitReadyGetPosition. A timeout is handled as an expected exception, and the cached
        /// AxisP.AbsPosition is still returned.
        /// </summary>
        public double GetPositionRotational(RotationalAxis rotationalAxis, bool updateNowAndWait)
        {
            if (rotationalAxis == RotationalAxis.Phi)
            {
                if (updateNowAndWait)
                {
                    try
                    {
                        const double nTimeoutSeconds = 1.0;
                        var nameOfCallingMethod = Utils45.GetNameOfCallingFunction("GetPositionRotational");

                        base.SendCommandSync(() =>
                                                 {
                                                     SendCommandMUSendEventOnce(eventGroupMU.PositionRotational);
                                                 },
                                             nameOfCallingMethod,
                                             this.waitReadyGetPosition,
                                             @"waitReadyGetPosition", nTimeoutSeconds, tsMuCommunication.TraceVerbose, 2, true);

                    }
                    catch (ApplicationTimeoutException fte)
                    {
                        Utils.HandleExpectedException(fte, true, false);
                    }
                }

                // Without a P axis the result is 0, even after a successful refresh.
                if (this.HasPAxis && this.AxisP != null)
                {
                    return this.AxisP.AbsPosition;
                }

            }

            return 0;
        }

        /// <summary>
        /// Returns the cached relative position and never refreshes it. The result is 0 when there
        /// is no P axis.
        /// </summary>
        public double GetRelativePosition()
        {
            if (this.HasPAxis && this.AxisP != null)
            {
                return this.AxisP.RelPosition;
            }


            return 0;
        }


        /// <summary>
        /// Returns 0 for any axis other than Phi and when there is no P axis.
        /// </summary>
        public double GetMaxRotationalAxisSpeed(RotationalAxis rotationalAxis)
        {
            if (rotationalAxis == RotationalAxis.Phi && this.HasPAxis && this.AxisP != null)
            {
                return this.AxisP.MaxSpeed;
            }

            return 0;
        }

        /// <summary>
        /// Calls for other axes, or when there is no P axis, return silently without moving.
        /// </summary>
        public void GotoAbsPositionRotational(RotationalAxis rotationalAxis, double positionInDegrees, double speedInDegreesPerSec)
        {
            if (rotationalAxis == RotationalAxis.Phi && this.HasPAxis && this.AxisP != null)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                              @"{0}({1:F2} [°], {2:F1} [°/s])",
                                              Utils45.GetNameOfCallingFunction("GotoAbsPositionRotational"),
                                              positionInDegrees,
                                              speedInDegreesPerSec));

                // When the axis controller normalises the angle itself, the raw encoder position
                // is sent and no direction is chosen here.
                if (this.AxisP.AngleNormalisationDoneByAxisController)
                {
                    this.SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P,
                                                                    this.AxisP.PositionToEncoderPosition(positionInDegrees),
                                                                    speedInDegreesPerSec);
                }
                else
                {
                    RotationalDirection direction;
                    // GetOptimalPosition takes the current absolute position and may change the
                    // target, and it also chooses the direction of rotation.
                    positionInDegrees = this.GetOptimalPosition(this.AxisP.AbsPosition, positionInDegrees, out direction);

                    // The encoder position is passed through
                    // Utils.NormateBetweenMinus180InclusiveAnd180 before it is sent to the axis
                    // controller.
                    var positionForAxisController =
                            Utils.NormateBetweenMinus180InclusiveAnd180(this.AxisP.PositionToEncoderPosition(positionInDegrees));

                    // The comparison is strict, so firmware equal to
                    // minimumVersionMoveAbsPositionExtended still gets the plain command, and then
                    // the chosen direction is not sent.
                    if (this.VersionFirmware > this.minimumVersionMoveAbsPositionExtended)
                    {
                        this.SendCommandMUMoveAbsPositionRotationalExtendedSync(MuMotionAxes.P,
                                                                                positionForAxisController,
                                                                                speedInDegreesPerSec,
                                                                                direction);
                    }
                    else
                    {
                        this.SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P,
                                                                        positionForAxisController,
                                                                        speedInDegreesPerSec);
                    }
                }
            }
        }


        /// <summary>
        /// Only HasPAxis is checked. There is no axis argument, and AxisP is not checked for null
        /// here.
        /// </summary>
        public void GotoRelPosition(double distanceInDegrees, double speedInDegreesPerSec, bool async)
        {
            if (this.HasPAxis)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                              @"{0}({1:F2} [°], {2:F1} [°/s])",
                                              Utils45.GetNameOfCallingFunction("GotoRelPosition"),
                                              distanceInDegrees,
                                              speedInDegreesPerSec));

                if(async)
                {
                    // The async path does not refresh the cached position afterwards.
                    SendCommandMUMoveRelPositionRotationalSyncAsync(MuMotionAxes.P,
                                                                   distanceInDegrees,
                                                                   speedInDegreesPerSec,
                                                                   true);
                }
                else
                {
                    this.SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P,
                                                                    distanceInDegrees,
                                                                    speedInDegreesPerSec);

                    // After a synchronous move, the position is requested and waited for, so
                    // AxisP.AbsPosition reflects where the axis stopped.
                    this.GetPositionRotational(RotationalAxis.Phi, true);
                }

            }
        }

        #endregion
    }
        #endregion
}
