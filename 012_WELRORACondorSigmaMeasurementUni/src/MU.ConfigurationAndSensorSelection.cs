/*
 * The partial MU class moves the P rotating axis across a work area and selects the active sensor
 * assembly. It also reads, backs up and stores configuration for the unit and for each sensor
 * assembly slot. RetrieveConfig is the main load path: it reads the unit's own config image, scans
 * each slot's sensor and EEPROM state, rebuilding caches where needed, then builds
 * SensorAssemblies from the per-slot image stores and writes factory backup files. Shear sensors
 * in changed slots, and all shear sensors before the bootloader starts, get
 * ClampCalibrationRequired set and stored. Most store and read errors are reported or handled
 * rather than rethrown, and sensor selection and assembly updates hold tooBusy for their duration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;
using MuSensorState = WELRORA.MeasurementUnitInterface.SensorState;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged45;
using System.Windows;
using WELRORA.ByteDataStore;
using System.Windows.Threading;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU : BaseMU, BaseClasses.IHasMaintenanceTasks, ILightController, CondorSigma.IMeasurementUnit, IMuCommandParser,
        ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>,
        IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
    {
        /// <summary>
        /// Sweeps the P axis from minPosition to maxPosition, first clipping the targets to the
        /// work area and the speed to MaxSpeed. The positioning move to minPosition always runs at
        /// the axis maximum speed, so only the sweep itself uses the requested speed.
        /// </summary>
        public void RotateSlowlyAlongWorkArea(double minPosition, double maxPosition, double speed)
        {
            Trace.WriteLine(string.Format("{0}(minPosition: {1:F1} [°], maxPosition: {2:F1} [°], speed: {3:F2} [°/s])", Utils45.GetNameOfCallingFunction(),
                minPosition, maxPosition, speed));

            // If there is no active assembly, or its sensor does not implement IHasPAxis, axisP is
            // null and the whole method returns without moving or reporting anything.
            var axisP = ActiveSensorAssembly?.Sensor as IHasPAxis;
            if (!(axisP is null))
            {
                // Positions are only clipped when the axis limits its work area. Each clip is
                // passed to Utils.ReportError, and the clipped value is used for the rest of the
                // method.
                if (axisP.LimitWorkArea)
                {
                    if (minPosition < axisP.WorkAreaMin)
                    {
                        Utils.ReportError(new BaseMuException(string.Format("Clipping {0} [°] to min work area ({1} [°])", minPosition, axisP.WorkAreaMin), BaseMuApplicationErrors.FirstSensorReadTooSoon));
                        minPosition = axisP.WorkAreaMin;
                    }
                    if (maxPosition > axisP.WorkAreaMax)
                    {
                        Utils.ReportError(new BaseMuException(string.Format("Clipping {0} [°] to max work area ({1} [°])", maxPosition, axisP.WorkAreaMax), BaseMuApplicationErrors.InvalidSizeOfPattern));
                        maxPosition = axisP.WorkAreaMax;
                    }
                }

                // Speed is clipped only from above. Zero or negative values are passed on to the
                // axis commands unchanged.
                if (speed > axisP.MaxSpeed)
                {
                    Utils.ReportError(new BaseMuException(string.Format("Clipping {0} [°/s] to max speed ({1} [°/s])", speed, axisP.MaxSpeed), BaseMuApplicationErrors.FirstSensorReadTooSoon));
                    speed = axisP.MaxSpeed;
                }

                // The range is computed after clipping, so it reflects the clipped limits. For
                // example, a minimum of 10 and a maximum of 250 give a range of 240.
                var range = maxPosition - minPosition;
                const double halfRange = 180.0;

                SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, minPosition, axisP.MaxSpeed);
                // On firmware older than minimumVersionSolvedRmuReadPositioningTwice, the code
                // waits 0.33 s after the positioning move and before the sweep commands are sent.
                if (VersionFirmware < minimumVersionSolvedRmuReadPositioningTwice)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(0.33));
                }

                // Because mode is the constant 2, the switch always takes the split-sweep branch.
                const int mode = 2;
                switch (mode)
                {
                    case 0:
                        SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P, range, speed);
                        break;

                    case 1:
                        SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, maxPosition, speed);
                        break;

                    case 2:
                        // Ranges of up to 180 degrees are swept in one absolute move. Larger
                        // ranges go through three intermediate targets at quarter steps. For
                        // example, min 10 and max 250 (range 240) give targets 70, 130, 190, then
                        // 250.
                        if (range <= halfRange)
                        {
                            SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, maxPosition, speed);
                        }
                        else
                        {
                            SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, minPosition + 1d * range / 4, speed);
                            SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, minPosition + 2d * range / 4, speed);
                            SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, minPosition + 3d * range / 4, speed);
                            SendCommandMUMoveAbsPositionRotationalSync(MuMotionAxes.P, maxPosition, speed);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing when HasPAxis is false or AxisP is null.
        /// </summary>
        public void ResetRelativePositions()
        {
            if (HasPAxis)
            {
                AxisP?.ResetRelativePosition();
            }
        }

        /// <summary>
        /// Marks a shear sensor assembly as needing clamp calibration and stores its configuration
        /// bytes into the given image store. It acts only when the store is non-null, the assembly
        /// is valid, the flag is not yet set and the sensor is an IShearSensor. With an owner
        /// window, the store runs inside a modal please-wait window; without one, progress is
        /// reported and the store runs directly. Store exceptions are handled, not rethrown, so the
        /// flag can stay set in memory even when storing failed.
        /// </summary>
        internal void SetClampCalibrationRequiredForShearSensor(Window owner, SensorAssembly sensorAssembly,
            ImageStoreForSensorAssembly imageStore)
        {
            Utils45.LogFunctionCall(this);
            if (!(imageStore is null))
            {
                // A null assembly counts as invalid. An assembly that is already flagged is
                // skipped, so repeated calls do not store it again.
                if ((sensorAssembly?.IsValid()??false) && !sensorAssembly.ClampCalibrationRequired)
                {
                    if (sensorAssembly.Sensor is IShearSensor)
                    {
                        sensorAssembly.ClampCalibrationRequired = true;
                        if (owner != null)
                        {
                            (new WindowModalPleaseWait(owner, $"Storing shear sensor assembly with serial number {sensorAssembly.GetSensorSerialNumber()}.",
                                null)).doAction(() =>
                            {
                                try
                                {
                                    var bytes = sensorAssembly.GetConfigAsBytes();
                                    imageStore.StoreSensorConfigurationData(bytes);
                                }
                                catch (Exception e)
                                {
                                    Utils.HandleException(e);
                                }

                            }
                            );
                        }
                        else
                        {
                            Utils.ReportProgress(0,
                                $"MU set CalibrationRequired and storing configuration for sensor assembly with serial number {sensorAssembly.GetSensorSerialNumber()}.");
                            try
                            {
                                var bytes = sensorAssembly.GetConfigAsBytes();
                                imageStore.StoreSensorConfigurationData(bytes);
                            }
                            catch (Exception e)
                            {
                                Utils.HandleException(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher and pairs SensorAssemblies[i] with imageStoreSensorAssemblies[i]
        /// by index, so both arrays must use the same slot order. Nothing happens if either array
        /// is null.
        /// </summary>
        internal void SetClampCalibrationRequiredForShearSensorsBeforeFirmwareUpdate(Window owner)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                if (imageStoreSensorAssemblies != null)
                {
                    if (SensorAssemblies != null)
                    {
                        for (int i = 0; i < SensorAssemblies.Length; i++)
                        {
                            var sensorAssembly = SensorAssemblies[i];
                            var imageStore = imageStoreSensorAssemblies[i];
                            SetClampCalibrationRequiredForShearSensor(owner, sensorAssembly, imageStore);
                        }
                    }
                }
            }
            , nameof(SetClampCalibrationRequiredForShearSensorsBeforeFirmwareUpdate));
        }

        /// <summary>
        /// Order matters here. Shear sensors are flagged and stored first, then the user is warned,
        /// the sensor is deselected on newer firmware, and the bootloader is started. A background
        /// task then raises the appearance change after one second.
        /// </summary>
        internal void StartBootloader(Window owner)
        {
            Trace.WriteLine(Utils45.GetNameOfCallingFunction());

            SetClampCalibrationRequiredForShearSensorsBeforeFirmwareUpdate(owner);

            // The warning covers every valid shear sensor whose flag is set, including ones
            // flagged before this call, not only those flagged just now.
            if (SensorAssemblies?.Any(s => s != null && s.IsValid() && s.ClampCalibrationRequired && s.Sensor is IShearSensor) ?? false)
            {
                TaskServices.PerformInvokeDispatcherAction(() => Utils.MessageBoxImpl.MessageBoxShow(owner, Resources.MU_Firmware_Update_Shear_ClampCalcibrationMessage, false), nameof(StartBootloader));
            }

            if (VersionFirmware >= version_5_3)
            {
                // Selecting SensorId.UnKnown before starting the bootloader happens only on
                // firmware version_5_3 or later.
                SendCommandMUSelectSensorByPosition(SensorId.UnKnown);
            }
            SendCommandMUStartBootloader();

            // The one-second delay runs on a separate task, so StartBootloader returns without
            // waiting for OnAppearanceHasChanged.
            TaskServices.RunTask($"{nameof(MU)}.{nameof(StartBootloader)}, wait {1d} [s]", () =>
            {
                Thread.Sleep(TimeSpan.FromSeconds((double)1));
                OnAppearanceHasChanged();
            });
        }

        /// <summary>
        /// Converts a zero-based slot index to a SensorId through a byte cast, so index 3 becomes
        /// SensorId value 3.
        /// </summary>
        private static SensorId IndexToSensorId(int index)
        {
            return (SensorId)(byte)index;
        }

        /// <summary>
        /// End-user numbering is one-based: a SensorId with value 2 is shown as sensor 3.
        /// </summary>
        private static int SensorIdToEndUserIndex(SensorId sensorId)
        {
            return IndexToEndUserIndex((int)sensorId);
        }

        private static int IndexToEndUserIndex(int index)
        {
            return index + 1;
        }

        /// <summary>
        /// Walks every slot from 0 to MaxNrOfAssemblies - 1. For each slot it asks the unit for the
        /// sensor state and, when that is NoError, the EEPROM state. Slots in MustBeSynchronized
        /// are collected and, outside FactoryMode, have their cache rebuilt. The returned list
        /// holds zero-based indexes whether or not a rebuild happened. Exceptions are handled per
        /// slot, so one failing slot does not stop the scan of the others.
        /// </summary>
        internal IEnumerable<int> RetrieveSensorAssemblyStatesAndRebuildCache()
        {
            var list = new List<int>();

            for (var i = 0; i < MaxNrOfAssemblies; i++)
            {
                try
                {
                    // Slots are queried only when the unit's BuildTime is at or after this fixed
                    // threshold. Otherwise no command is sent and the returned list stays empty.
                    var requireRebuildTime = new DateTime(2012, 5, 11, 13, 18, 29);
                    if (BuildTime >= requireRebuildTime)
                    {
                        var sensorId = IndexToSensorId(i);
                        var sensorState = SendCommandMURetrieveSensorStateSync(sensorId);

                        if (MuSensorState.NoError == sensorState)
                        {
                            var eepromState = SendCommandMURetrieveSensorEepromStateSync(sensorId);
                            if (eepromState == MuEepromState.MustBeSynchronized)
                            {
                                // The index is added before the FactoryMode check, so
                                // RetrieveConfig flags shear sensors in these slots even when the
                                // cache was not rebuilt.
                                list.Add(i);

                                if (FactoryMode)
                                {
                                    Utils.ReportError(new MeasurementUnitException(string.Format("MU: The cache of sensor {0} should be rebuild, the sensor has been changed. This would be done automatically if MuFactoryMode were not set", i + 1), ApplicationErrors.CacheMustBeRebuild));
                                    // When example we plug-in the wrong cable on the wrong sensor, not checking the 'MUFactoryMode' would be bad,
                                    // because the cache of that sensor should'nt be rebuild, because he would than have received the wrong calibration.
                                }
                                else
                                {
                                    ResolveMustBeSynchronizedErrorByRebuildingTheCacheAndBackingUp(sensorId);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
            return list;
        }

        /// <summary>
        /// On firmware 5.3.5030 or later, the chip's memory area is read first. If
        /// Utils.RepresentsProgrammedEeprom accepts it, the data is saved to a temp .bin file and
        /// kept for a possible restore. The cache is then rebuilt and the image store re-read until
        /// it succeeds. Older firmware only rebuilds the cache, with no backup and no read-back.
        /// </summary>
        private void ResolveMustBeSynchronizedErrorByRebuildingTheCacheAndBackingUp(SensorId sensorId)
        {
            Utils45.LogFunctionCall(this);

            // The zero-based slot index, measured from SENSOR0, is used for both the backup file
            // name and the image store lookup.
            var sensorIndex = (byte)(sensorId - SensorId.SENSOR0);

            var muChip = IndexToMuChip(SensorIdToIndex(sensorId));

            Version versionWhereReadingSensorDataWorks = new Version(5, 3, 5030);
            if (VersionFirmware >= versionWhereReadingSensorDataWorks)
            {
                byte[] dataInMemory = ReadMemoryArea(muChip);

                // Data that Utils.RepresentsProgrammedEeprom rejects is neither written to a file
                // nor written back to memory on failure.
                var mustRestoreSensorData = false;
                if (Utils.RepresentsProgrammedEeprom(dataInMemory))
                {
                    mustRestoreSensorData = true;
                }
                if (mustRestoreSensorData)
                {
                    // The name combines the slot index and the current time, so repeated rebuilds
                    // of the same slot produce separate files.
                    var path = Path.Combine(Utils.GetTempDirectory(), $"sensorAssembly{sensorIndex}_{Utils.FormatDateTimeForFileName(DateTime.Now)}.bin");
                    Utils.ReportProgress($"Backing up sensor data to '{path}'");
                    File.WriteAllBytes(path, dataInMemory);
                }

                Utils.ReportProgress($"Rebuilding the cache for sensor {SensorIdToEndUserIndex(sensorId)}");
                SendCommandMURebuildCacheSync(muChip);
                try
                {
                    // Counts failed Retrieve calls. The loop throws once the count exceeds 3,
                    // which allows four attempts in total: a retriable failure on attempts 1, 2
                    // and 3 is retried, and the fourth failure is rethrown.
                    var getImageStoreData2Times = 0;

                    while (true)
                    {
                        try
                        {
                            ((ImageStoreImpl.ImageStoreImpl)GetImageStoreForSensorAssembly(sensorIndex)).Retrieve();
                            break;
                        }
                        catch (InvalidDataStructureRetriableException ex)
                        {
                            getImageStoreData2Times += 1;

                            if (getImageStoreData2Times > 3)
                            {
                                throw;
                            }

                            Utils.HandleException(ex);
                            // An extra cache rebuild is sent after every second failure. With the
                            // limit above, that means once, after the second failed read.
                            if (getImageStoreData2Times % 2 == 0)
                            {
                                Utils.ReportProgress($"Retry rebuilding the cache for sensor {SensorIdToEndUserIndex(sensorId)}");
                                SendCommandMURebuildCacheSync(muChip);
                            }

                            Trace.WriteLine($"Retry reading sensor data from cache for the {getImageStoreData2Times}-time");
                        }
                    }
                }
                catch (ApplicationException e)
                {
                    // ApplicationException failures from the rebuild or the reads lead to the
                    // saved bytes being written back with WriteMemoryArea, but only outside
                    // FactoryMode and only when a backup was taken. Other exceptions fall to the
                    // general handler without any restore.
                    Utils.HandleExpectedException(e, true);

                    if (mustRestoreSensorData)
                    {
                        if (!FactoryMode)
                        {
                            Utils.ReportProgress("Restoring sensor data from memory (i.e. RMU's cached sensor data)");
                            WriteMemoryArea(muChip, dataInMemory);
                        }
                        else
                        {
                            Utils.ReportProgress("FactoryMode: Not restoring sensor data from cache");
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
            else
            {
                Trace.WriteLine($"Firmware version '{VersionFirmware}' does not support retrieving sensor data in case 'the cache must be rebuild'");
                SendCommandMURebuildCacheSync(muChip);
            }
        }

        /// <summary>
        /// Unlike the restore path above, which writes saved bytes with WriteMemoryArea, this asks
        /// the unit to push its own cached EEPROM data to the given chip.
        /// </summary>
        internal void Cache2Sensor(MuChip muChip)
        {
            Utils45.LogFunctionCall(this);

            Utils.ReportProgress("Restoring sensor data from memory (i.e. RMU's cached sensor data)");
            SendCommandMUPushEepromDataSync(muChip);
        }

        /// <summary>
        /// sensorIndex selects the image store and appears in the progress text exactly as given,
        /// without the one-based conversion used elsewhere.
        /// </summary>
        internal void StoreSensorConfiguration(byte[] bytes, int sensorIndex)
        {
            Utils.ReportProgress($"Storing configuration for sensor {sensorIndex}");
            var imageStore = GetImageStoreForSensorAssembly(sensorIndex);
            imageStore.StoreSensorConfigurationData(bytes);
        }

        /// <summary>
        /// The timestamped backup file is written before the image store is updated. If writing the
        /// backup throws, Store is never reached.
        /// </summary>
        internal void StoreConfiguration()
        {
            var configurationImageStore = imageStoreConfigImage;
            var bytes = GetConfigAsBytes();
            MkBackup(bytes, configurationImageStore.Name);
            configurationImageStore.Store(bytes);
        }

        /// <summary>
        /// Builds the file name from SuggestFilename with a date-time inserted and places it under
        /// BaseDir\AutomaticBackups, creating that directory if needed.
        /// </summary>
        private void MkBackup(byte[] bytes, string name)
        {
            var filename = SuggestFilename();
            filename = Utils.InsertDateTime(filename);
            var dir = Path.Combine(Utils.BaseDir, "AutomaticBackups");
            Utils.CreateDirectories(dir);
            var path = Path.Combine(dir, filename);
            MkBackup(path, bytes, name);
        }

        /// <summary>
        /// Progress is reported before and after the write, so a failed File.WriteAllBytes leaves
        /// only the first message.
        /// </summary>
        private void MkBackup(string path, byte[] bytes, string name)
        {
            Utils.ReportProgress($"Backing up '{name}' to file '{Path.GetFileName(path)}'");
            File.WriteAllBytes(path, bytes);
            Utils.ReportProgress($"'{name}' has been backed up to file '{Path.GetFileName(path)}'");
        }

        /// <summary>
        /// Cancellation is checked before the unit config is read, before the sensor scan, and for
        /// each slot while the assemblies are read.
        /// </summary>
        public void RetrieveConfig(CancellationToken cancellationToken, string backupDirectory)
        {
            Utils45.LogFunctionCallWithoutTimeStamp(this);
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var bytes = imageStoreConfigImage.Retrieve();

                SetConfigFromBytes(bytes);
                Utils.ReportProgress(0, "MU configuration retrieved");
            }
            catch (InvalidDataStructureException e)
            {
                var exception = new BaseMuException("Problem with measurement unit's eeprom?", BaseMuApplicationErrors.Reset, e)
                {
                    ErrorSeverity = ErrorSeverity.Exception
                };
                Utils.ReportError(exception, true, false);
            }
            catch (NotInitializedException e)
            {
                var exception = new BaseMuException("This measurement unit probably has not yet been configured.", BaseMuApplicationErrors.Reset, e)
                {
                    ErrorSeverity = ErrorSeverity.Exception
                };
                Utils.ReportError(exception, true, false);
            }
            catch (InvalidDataException e)
            {
                var exception = new BaseMuException("This measurement unit probably has not yet been configured.", BaseMuApplicationErrors.Reset, e)
                {
                    ErrorSeverity = ErrorSeverity.Exception
                };
                Utils.ReportError(exception, true, false);
            }
            catch (NoBytesRetrievedException e)
            {
                var exception = new BaseMuException("This measurement unit probably has not yet been configured (or has no eeprom).", BaseMuApplicationErrors.Reset, e)
                {
                    ErrorSeverity = ErrorSeverity.Exception
                };
                Utils.ReportError(exception, true, false);
            }

            Trace.WriteLine(GetSummaryOfMeasurementUnit());

            cancellationToken.ThrowIfCancellationRequested();
            // Cache rebuilds for changed sensors happen before the per-slot images are read, so a
            // rebuilt slot is read from its fresh cache.
            var indexesOfNewSensors = RetrieveSensorAssemblyStatesAndRebuildCache();

            SensorAssemblies = RetrieveConfigSensorAssemblies(cancellationToken, backupDirectory);

            // The indexes are zero-based and address both SensorAssemblies and
            // imageStoreSensorAssemblies. Passing a null owner makes the store run without a
            // dialog.
            if ((indexesOfNewSensors != null) && (indexesOfNewSensors.Count() != 0))
            {
                foreach (int indexOfNewSensor in indexesOfNewSensors)
                {
                    var sensorAssembly = SensorAssemblies[indexOfNewSensor];
                    var imageStore = imageStoreSensorAssemblies[indexOfNewSensor];
                    SetClampCalibrationRequiredForShearSensor(null, sensorAssembly, imageStore);
                }
            }
            // configurationRead is set before SanityCheck, including the case where the unit
            // config failed to load.
            configurationRead = true;
            SanityCheck();
        }

        /// <summary>
        /// Returns DateTime.MinValue when the assembly, sensor, calibration data or time is
        /// missing. With an existing backup file, that makes WriteSensorBackupFile return false,
        /// because no write time is earlier than MinValue.
        /// </summary>
        static DateTime GetCalibrationTime(SensorAssembly sensorAssembly)
        {
            var calibrationTime = (sensorAssembly?.Sensor)?.CalibrationData?.LastCalibrationTime ?? DateTime.MinValue;
            return calibrationTime;
        }
        /// <summary>
        /// Returns true when the file is missing or was last written before dateTime. For example,
        /// a file written before the latest calibration is overwritten, while one written after it
        /// is kept.
        /// </summary>
        static bool WriteSensorBackupFile(string path, DateTime dateTime)
        {
            if (!File.Exists(path))
            {
                return true;
            }

            var fileInfo = new FileInfo(path);
            if (fileInfo.LastWriteTime < dateTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes up to three files under backupDirectory\FactoryDefaults: the whole EEPROM as
        /// .bin, the assembly config under its suggested name, and the front-end EEPROM as .fe.xml.
        /// Each file is written only when WriteSensorBackupFile allows it for the calibration time.
        /// </summary>
        private void BackItAllUp(string backupDirectory, int sensorIndex, byte[] wholeEeprom, SensorAssembly sensorAssembly, ADCFrontEndEeprom adcCFrontEndEeprom)
        {
            var backupDirectoryFactory = Path.Combine(backupDirectory, "FactoryDefaults");
            Utils.CreateDirectories(backupDirectoryFactory);

            var calibrationTime = GetCalibrationTime(sensorAssembly);

            string basename = null;

            if (sensorAssembly != null)
            {
                basename = sensorAssembly.SuggestFilename();

                if (wholeEeprom != null)
                {
                    var filenameBase = Path.GetFileNameWithoutExtension(basename);
                    var path = Path.Combine(backupDirectoryFactory, filenameBase);
                    // The .bin path takes the assembly's suggested name, drops its extension and
                    // adds .bin.
                    path = Path.ChangeExtension(path, ".bin");

                    if (WriteSensorBackupFile(path, calibrationTime))
                    {
                        Trace.WriteLine($"Writing '{path}'");
                        File.WriteAllBytes(path, wholeEeprom);
                    }
                }

                var sensorAssemblyPath = Path.Combine(backupDirectoryFactory, basename);
                if (WriteSensorBackupFile(sensorAssemblyPath, calibrationTime))
                {
                    var bytes = sensorAssembly.GetConfigAsBytes();
                    Trace.WriteLine($"Writing '{sensorAssemblyPath}'");
                    File.WriteAllBytes(sensorAssemblyPath, bytes);
                }
            }
            if (adcCFrontEndEeprom != null)
            {
                // Without an assembly name, the front-end file falls back to a one-based name, so
                // slot 0 becomes sensor1.
                if (string.IsNullOrEmpty(basename))
                {
                    basename = $"sensor{1 + sensorIndex}";
                }
                string frontEndPath = Utils.ChangeMultipleExtensions(basename, ".fe.xml");
                var frontEndPath2 = Path.Combine(backupDirectoryFactory, frontEndPath);
                if (WriteSensorBackupFile(frontEndPath2, calibrationTime))
                {
                    adcCFrontEndEeprom.mkBackup(frontEndPath2);
                }
            }
        }

        private SensorAssembly[] RetrieveConfigSensorAssemblies(CancellationToken cancellationToken, string backupDirectory)
        {
            // Every slot gets an entry except NoError slots whose EEPROM is MustBeSynchronized.
            // Those stay null and are reported only as an expected exception.
            var sensorAssemblies = new SensorAssembly[MaxNrOfAssemblies];

            for (var i = 0; i < sensorAssemblies.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var sensorStateClass = SensorStateClasses[i];

                if (sensorStateClass.SensorState == MuSensorState.NoError)
                {
                    if (sensorStateClass.MuEepromState != MuEepromState.MustBeSynchronized)
                    {
                        Trace.WriteLine($"Reading configuration of sensor {i}");

                        SensorAssembly sensorAssembly = null;
                        ADCFrontEndEeprom adcFrontEndEeprom = null;
                        try
                        {
                            // Read returns the whole EEPROM and fills the assembly and front-end
                            // outputs. The backup step runs only when Read returns without
                            // throwing.
                            var wholeEeprom = GetImageStoreForSensorAssembly(i).Read(i, out sensorAssembly, out adcFrontEndEeprom);

                            BackItAllUp(backupDirectory, i, wholeEeprom, sensorAssembly, adcFrontEndEeprom);
                        }
                        catch (InvalidDataStructureRetriableException e)
                        {
                            Utils.ReportError(new ErrorReadingSensorDataException($"Sensor {1 + i} should be configured", e), true, false);
                            var serialNumber = FlashGetSerialNumber((MuChip)(0xa + i));
                            Trace.WriteLine($"Try to restore with a backup file of sensor with serialnumber '{serialNumber}'");
                        }
                        catch (InvalidDataStructureException e)
                        {
                            Utils.ReportError(new ErrorReadingSensorDataException($"Sensor {1 + i} should be configured", e), true, false);
                            var serialNumber = FlashGetSerialNumber((MuChip)(0xa + i));
                            Trace.WriteLine($"Try to restore with a backup file of sensor with serialnumber '{serialNumber}'");
                        }
                        catch (InvalidDataException e)
                        {
                            Utils.ReportError(new ErrorReadingSensorDataException($"Sensor {1 + i} should be rightly configured", e), true, false);
                        }
                        catch (NotInitializedException e)
                        {
                            Utils.ReportError(new ErrorReadingSensorDataException($"sensor {1 + i} probably has not yet been configured", e), true, false);
                        }
                        catch (NoBytesRetrievedException e)
                        {
                            Utils.ReportError(new ErrorReadingSensorDataException($"sensor {1 + i} probably has not yet been configured", e), true, false);
                        }

                        // A failed read still leaves a blank assembly in the slot, so later code
                        // indexing SensorAssemblies gets an object for this slot.
                        if (sensorAssembly == null)
                        {
                            sensorAssembly = new SensorAssembly();
                        }

                        // A missing front-end EEPROM is replaced by the default, built with the
                        // sensor's XTraGain. The gain is 1.0 when the sensor is null.
                        if (adcFrontEndEeprom == null)
                        {
                            var sensor = sensorAssembly.Sensor;
                            double XTraGain = sensor?.XTraGain ?? 1.0;
                            adcFrontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, XTraGain);
                        }
                        // Index, front end, store association and sensor state are set on both
                        // read and blank assemblies, so UpdateSensorAssembly can later find the
                        // right store.
                        sensorAssembly.Index = i;
                        sensorAssembly.FrontEndEeprom = adcFrontEndEeprom;
                        sensorAssembly.AssociateStore(GetImageStoreForSensorAssembly(i));

                        sensorAssembly.SensorState = SensorStateClasses[i].SensorState;
                        sensorAssemblies[i] = sensorAssembly;
                    }
                    else
                    {
                        Utils.HandleExpectedException(new ErrorReadingSensorDataException($"The eeprom of sensor {1 + i} cannot be read (eeprom state = {sensorStateClass.MuEepromState})"));
                    }
                }
                else
                {
                    // Slots whose sensor state is not NoError get an empty assembly that carries
                    // only its index.
                    sensorAssemblies[i] = new SensorAssembly { Index = i };
                }
            }

            return sensorAssemblies;
        }

        /// <summary>
        /// Implementations that are not SensorAssembly become null through the as cast, so nothing
        /// is stored.
        /// </summary>
        internal void UpdateSensorAssembly(CondorSigma.ISensorAssembly iSensorAssembly)
        {
            UpdateSensorAssembly(iSensorAssembly as SensorAssembly);
        }

        private void UpdateSensorAssembly(SensorAssembly sensorAssembly)
        {
            Utils45.LogFunctionCall($"sensorAssembly: '{sensorAssembly?.Name}'");
            // tooBusy is set before the null check, so the finally clears it on the early return
            // too.
            tooBusy = true;
            try
            {
                if (sensorAssembly is null)
                {
                    return;
                }

                var bytes = sensorAssembly.GetConfigAsBytes();

                var stor = (ImageStoreImpl.ImageStoreImpl)GetImageStoreForSensorAssembly(sensorAssembly);
                stor.Store(bytes);
            }
            finally
            {
                tooBusy = false;
            }
        }

        // A rotating axis servo that is powered off while the arm is e.g. in the frogear.
        // It is pretty low because the t-axis electromechanical break is released an axis servo.
        // When the axis servo is powered off, every external force might push the arm.
        // When another sensor assembly is selected during the tip rests on something,
        // the RMU loses track of its position.
        // This is bad, since it will not longer know how far it is allowed to bend.
        private void AskConfirmationPriorToSensorSelectionIfNeeded()
        {
            // No question is asked when confirmation is disabled or when running in automation.
            if (!AskConfirmationPriorToSensorSelection)
            {
                return;
            }

            if (RunningInAutomation)
            {
                return;
            }

            bool? confirmed = null;
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // The dialog runs on the dispatcher and uses the active window as owner. With no
                // active window, confirmed stays null.
                var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

                if (window is null)
                {
                    return;
                }

                if (Utils.MessageBoxImpl.MessageBoxShow(window,
                        Resources.The_head_will_rotate_to_select_another_sensor_make_sure_it_is_safe_to_do_so,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question,
                        MessageBoxResult.Cancel,
                        false
                ) == MessageBoxResult.OK)
                {
                    confirmed = true;
                }
                else
                {
                    confirmed = false;
                }

            }, nameof(AskConfirmationPriorToSensorSelectionIfNeeded));

            // Only an explicit refusal aborts. A null result, meaning no active window was found,
            // lets the selection go ahead.
            if (confirmed == false)
            {
                throw new UserAbortException("The user cancelled the sensor selection");
            }
        }

        /// <summary>
        /// position is zero-based: it is cast directly to SensorId and shown as 1 + position. The
        /// confirmation is asked before tooBusy is set, so a cancel throws without touching that
        /// flag.
        /// </summary>
        public void SelectSensorByPosition(int position)
        {
            AskConfirmationPriorToSensorSelectionIfNeeded();

            tooBusy = true;

            try
            {
                var sensorId = (SensorId)position;
                var name = "-";
                if (SensorAssemblies != null)
                {
                    var sensorAssembly = SensorAssemblies[position];
                    if (null != sensorAssembly)
                    {
                        name = sensorAssembly.Name;
                    }
                }
                Utils.ReportProgress($"Selecting sensor {1 + position} ('{name}')");

                if (ActiveSensorAssembly != null)
                {
                    var axisP = ActiveSensorAssembly.Sensor as IHasPAxis;
                    if ((axisP != null) && axisP.HomeBeforeChangingSensor)
                    {
                        // AxisP is replaced by the current sensor's axis before homing, so the
                        // homing applies to the sensor being deselected.
                        AxisP = axisP.Axis;
                        if (AxisP != null)
                        {
                            // Before changing sensor, home the p-axis, 
                            // to align the tool
                            Trace.WriteLine("Before changing sensor, home the p-axis, to align the tool");
                            Home(true);

                            const eventGroupMU eventGroup = eventGroupMU.HomingResult;
                            // After the pre-change homing, a one-time HomingResult event is
                            // requested from the unit.
                            SendCommandMUSendEventOnce(eventGroup);
                        }
                    }
                }
                // Tool protection is switched off here and is not re-enabled anywhere in this
                // method.
                EnableToolprotection(false);
                // Tool protection must be disabled since it interferes 
                // with the tool in the frogear
                if (AxisP?.CanHomingStatusBeRetrieved != true)
                {
                    // A null AxisP also ends up here, because the null-conditional comparison with
                    // true is then false.
                    MustBeHomed = true;
                    // When the p-axis is still locked before selecting the sensor,
                    // the axis can't be moved by gravity, because 
                    // otherwise the RMU can't know the exact location of the axis.
                    // After the sensor is selected, the axis MUST be considered to be moved
                    // by an external force (gravity) and therefore MustBeHomed should be true.
                }

                // The selection command is synchronous, and the axis is homed again after every
                // selection, whether or not it was homed before.
                SendCommandMUSelectSensorByPositionSync(sensorId);
                Home(true);

                Utils.ReportProgress($"Sensor {1 + position} ('{name}') selected");
            }
            finally
            {
                tooBusy = false;
            }
        }
    }
}
