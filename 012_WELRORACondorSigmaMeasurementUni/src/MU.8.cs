using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.BaseClasses;
using WELRORA.MeasurementUnitInterface;
using WELRORA.ImageStoreImpl;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public sealed partial class MU
    {
        #region auxilary

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            StackPanel theStackPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            Binding theBinding;

            // name
            TextBlock nameBlock = new TextBlock();
            theBinding = new Binding("Name");
            theBinding.Source = this;
            theBinding.Mode = BindingMode.OneWay;
            nameBlock.SetBinding(TextBlock.TextProperty, theBinding);
            theStackPanel.Children.Add(nameBlock);

            theStackPanel.Children.Add(new TextBlock() { Text = " (" });
            TextBlock deviceTypeBlock = new TextBlock();
            theBinding = new Binding("DeviceType");
            theBinding.Source = this;
            theBinding.Mode = BindingMode.OneWay;
            deviceTypeBlock.SetBinding(TextBlock.TextProperty, theBinding);
            theStackPanel.Children.Add(deviceTypeBlock);
            theStackPanel.Children.Add(new TextBlock() { Text = ")" });

            theStackPanel.Children.Add(new TextBlock() { Text = " (v" });
            TextBlock versionBlock = new TextBlock();
            theBinding = new Binding("VersionFirmware");
            theBinding.Source = this;
            theBinding.Mode = BindingMode.OneWay;
            versionBlock.SetBinding(TextBlock.TextProperty, theBinding);
            theStackPanel.Children.Add(versionBlock);
            theStackPanel.Children.Add(new TextBlock() { Text = ")" });

            theStackPanel.Children.Add(new TextBlock() { Text = " (S/N " });
            TextBlock serialNumberBlock = new TextBlock();
            theBinding = new Binding("SerialNumber");
            theBinding.Source = this;
            theBinding.Mode = BindingMode.OneWay;
            serialNumberBlock.SetBinding(TextBlock.TextProperty, theBinding);
            theStackPanel.Children.Add(serialNumberBlock);
            theStackPanel.Children.Add(new TextBlock() { Text = ")" });

            TreeViewItem theTreeViewItemForMU = new TreeViewItem { Header = theStackPanel, Tag = this };

            if (this.SensorAssemblies != null)
            {
                TreeViewItem theTreeViewItemForHeads = new TreeViewItem() { Header = "Sensors" };

                foreach (SensorAssembly sensorAssembly in this.SensorAssemblies)
                {
                    if (sensorAssembly != null)
                    {
                        theTreeViewItemForHeads.Items.Add(sensorAssembly.GetOverView(userRightsEvaluator));
                    }
                }

                theTreeViewItemForMU.Items.Add(theTreeViewItemForHeads);
            }

            return theTreeViewItemForMU;
        }

        #endregion

        #region methods also useful in the product

        /// <summary>
        /// Used in manipulate test pin of touchdown sensor to update ADCount
        /// </summary>
        internal ushort UpdateTouchdownSensorADCount()
        {
            SendCommandMURetrieveTouchdownSensorADCSync();
            TouchdownSensorADCount = _lastSensorOutputADCount;
            return _lastSensorOutputADCount;
        }

        /// <summary>
        /// Used in manipulate test pin of touchdown sensor and update the objects
        /// </summary>
        private void UpdateTouchdownSensorVoltage()
        {
            SendCommandMUGetSensorOutput_AnalogSync((SensorOutput_Ana)(byte)PositionIndexActiveSensor);
            TouchdownSensorVoltage = _lastSensorOutputAnalog;
        }

        /// <summary>
        /// There is no 12V_Voltage in simulation, immediately update the objects
        /// </summary>
        private void UpdatePowerSupply12V_Voltage()
        {
            SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.In12V);
            PowerSupply12V = _lastSensorOutputAnalog;
        }

        /// <summary>
        /// There is no 48V_Voltage in simulation, immediately update the objects
        /// </summary>
        private void UpdatePowerSupply48V_Voltage()
        {
            SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.In48V);
            PowerSupply48V = _lastSensorOutputAnalog;
        }

        internal double RetrieveSensorTemperature()
        {
            ushort temperatureInADCounts;
            return RetrieveSensorTemperature(out temperatureInADCounts);
        }

        /// <summary>
        /// Retrieves sensor temperature, and stores it in the corresponding SensorStateClass
        /// </summary>
        /// <param name="temperatureInADCounts">The measurement result in the native format</param>
        /// <returns></returns>
        public double RetrieveSensorTemperature(out ushort temperatureInADCounts)
        {
            return RetrieveSensorTemperature((SensorId)(byte)PositionIndexActiveSensor, out temperatureInADCounts);
        }

        /// <summary>
        /// Retrieves sensor temperature, and stores it in the corresponding SensorStateClass
        /// </summary>
        /// <param name="temperatureInADCounts">The measurement result in the native format</param>
        /// <returns></returns>
        private double RetrieveSensorTemperature(SensorId sensorId, out ushort temperatureInADCounts)
        {
            double temperatureInDegreesCelsius;

            // Both register reads stay under the front-end communication lock, so the mode check
            // and the temperature read are not split by another command.
            lock (syncObjectFECommunication)
            {
                // Bit 10 of the conversion-mode register must be set; otherwise the temperature
                // register holds no continuous conversion result and its value would be
                // meaningless.
                if (!UtilsBitRanges.extractBit(RetrieveRegisterValue(sensorId, ADCRegisterId.ConversionMode), 10))
                {
                    throw new BogusTemperatureMeasurementException(string.Format("Register 6 of {0} should be configured in continuous temperature conversion mode", sensorId), SigmaInterfaceApplicationErrors.BogusTemperatureMeasurement);
                }

                ushort value = RetrieveRegisterValue(sensorId, ADCRegisterId.LSBsOfTemperature);
                temperatureInADCounts = value;
            }

            temperatureInDegreesCelsius = this.TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);

            // store the temperature
            if ((0 <= (int)sensorId) && ((int)sensorId < SensorStateClasses.Length))
            {
                SensorStateClasses[(int)sensorId].Temperature = temperatureInDegreesCelsius;
            }

            return temperatureInDegreesCelsius;
        }

        /// <summary>
        /// Reads the register through the overload without a sensor id and does not update any
        /// SensorStateClass.
        /// </summary>
        public double RetrieveSensorTemperatureInCelsius()
        {
            ushort temperatureInADCounts = RetrieveRegisterValue(ADCRegisterId.LSBsOfTemperature);
            return RetrieveSensorTemperatureInCelsius(temperatureInADCounts);
        }

        public double RetrieveSensorTemperatureInCelsius(ushort temperatureInADCounts)
        {
            double temperatureInDegreesCelsius = this.TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);
            return temperatureInDegreesCelsius;
        }

        #endregion

        #region ILightController Members

        public void ApplyMasterLight(double masterLightIntensity)
        {
            // The master factor multiplies this unit's own LightIntensity. Example: master 0.5
            // with intensity 0.8 sends 0.4.
            SendCommandMUSetLight(masterLightIntensity * this.LightIntensity);
        }

        public UIElement GetUIElementLight(IMasterLightProvider masterLightProvider)
        {
            return new UserControlLights(this, masterLightProvider);
        }

        public string LightControllerDescription
        {
            get { return "Measurement unit"; }
        }

        #endregion

        #region initialization for (Debug)Simulator mode

        private static List<SensorAssembly> GetExampleSensorAssemblies(string directory)
        {
            List<SensorAssembly> result = new List<SensorAssembly>();
            DirectoryInfo theDirectoryInfo;
            theDirectoryInfo = new DirectoryInfo(directory);

            // Every file in the directory is parsed as a sensor assembly XML, so any other file
            // there makes the read fail.
            FileInfo[] allFiles = theDirectoryInfo.GetFiles();
            foreach (FileInfo theFileInfo in allFiles)
            {
                SensorAssembly sensorAssembly = new SensorAssembly();
                using (XmlReader reader = XmlReader.Create(theFileInfo.FullName))
                {
                    sensorAssembly.ReadXml(reader);
                }

                result.Add(sensorAssembly);
            }

            return result;
        }

        private static List<T> PickANumber<T>(IList<T> objectsIn, int n)
        {
            List<T> objectsOut = new List<T>();

            // When fewer objects are given than asked for, all are returned in order.
            if (objectsIn.Count < n)
            {
                for (int i = 0; i < objectsIn.Count; i++)
                {
                    objectsOut.Add(objectsIn[i]);
                }

                return objectsOut;
            }

            // Stride for spreading the picks over the list. Example: 10 items, n = 3 gives stride
            // 3 and picks indices 0, 3, 6. n must be positive: 0 throws DivideByZeroException.
            int difference = objectsIn.Count / n;

            for (int i = 0; i < objectsIn.Count; i += difference)
            {
                objectsOut.Add(objectsIn[i]);

                if (objectsOut.Count >= n)
                {
                    break;
                }
            }

            return objectsOut;
        }

        /// <summary>
        /// This will use the first N sensor assemblies of the dummy stock for simulation.
        /// </summary>
        /// <param name="directoryWithDefaultSensors">Where are the xml files to read the example sensor assemblies from?</param>
        public void InitializeRMUWithDefaultsForSimulation(string directoryWithDefaultSensors)
        {
            this.SerialNumber = BaseTester.GetRandowSerialNumber();

            StoreConfiguration();
            InitializeSensors(directoryWithDefaultSensors);
        }

        private void InitializeSensors(string directoryWithDefaultSensors)
        {
            List<SensorAssembly> listOfSensors = GetExampleSensorAssemblies(directoryWithDefaultSensors);

            // we can have at most this many sensors
            listOfSensors = PickANumber(listOfSensors, this.MaxNrOfSensorAssemblies);

            // give the sensor assemblies unique serial numbers and copy every sensor assembly to the image.
            for (int i = 0; i < listOfSensors.Count; i++)
            {
                SensorAssembly sensorAssembly = listOfSensors[i];
                if (sensorAssembly != null)
                {
                    BaseSensor baseSensor = sensorAssembly.Sensor as BaseSensor;
                    if (baseSensor != null)
                    {
                        baseSensor.SerialNumber = BaseTester.GetRandowSerialNumber();
                    }

                    ImageStoreForSensorAssembly imageStoreForSensorAssembly = GetImageStoreForSensorAssembly(i);

                    // sensor
                    var arrBytes = sensorAssembly.GetConfigAsBytes();
                    imageStoreForSensorAssembly.Store(arrBytes, 0);

                    // adc frontend
                    byte[] bytesAdcFrontEnd = CondorSigma.SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, 1.0).ToBytes();
                    imageStoreForSensorAssembly.StoreFrontEndData(bytesAdcFrontEnd);
                }
            }
        }

        #endregion

        #region explicit ISelfStorable Members

        void ISelfStorable.Store()
        {
            // Without a config image nothing can be written, and this is reported as an eeprom
            // write error.
            if (this.imageStoreConfigImage == null)
            {
                throw new MeasurementUnitException("Could not store measurement unit data in eeprom", ApplicationErrors.EepromWriteError);
            }

            Utils.ReportProgress(string.Format("Storing configuration of {0}", this.imageStoreConfigImage.Name));

            Byte[] theArray = base.GetConfigAsBytes();

            this.imageStoreConfigImage.Store(theArray, 0);

            Utils.ReportProgress(string.Format("Configuration of {0} has been stored", this.imageStoreConfigImage.Name));
        }

        #endregion

        #region main tasks

        public List<MaintenanceTaskWithDuration> GetMaintenanceTasks()
        {
            return MaintenanceTasksWithDuration;
        }

        #endregion

        #region main testing functions

        /// <summary>
        /// testting by manipulating the test pin of the touchdown sensor (only touchdown sensor, no head sensors).
        /// This is executed by the BaseTester class.
        /// </summary>
        internal void ManipulateTestPinTouchdownSensor(CancellationToken cancellationToken)
        {
            bool wasTooBusy = tooBusy;
            tooBusy = true;
            try
            {

                Utils.ReportProgress("Electrical test started");
                ushort before = this.UpdateTouchdownSensorADCount();

                SendCommandMUSetTouchdownFunctionalityTestPinValue(false);

                // The 0.1 s wait lets the sensor output settle after the pin change before the
                // second reading, and it returns early when cancellation is requested.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.1));
                cancellationToken.ThrowIfCancellationRequested();

                ushort after = this.UpdateTouchdownSensorADCount();
                // Percentage drop of the AD count when the test pin goes low, relative to the
                // reading with the pin high. Example: before = 2000, after = 1850 gives 100 * 150
                // / 2000 = 7.5 %, which passes the 5 % limit. The subtraction is done in int, so a
                // rise gives a negative percentage and fails the test.
                double diffPercent = (100.0 * (before - after)) / before;

                string debugMessage = string.Format(CultureInfo.InvariantCulture, "Electrical test: sensor output = {0} [AD Counts]. {1} [AD Counts] with testpin low. The difference is {2:F2} %, it should be >= {3:F2}", before, after, diffPercent, 5.0);

                // The 5 % limit is also written into the message above; both literals must change
                // together.
                if (diffPercent < 5.0)
                {
                    throw new MaintenanceTaskException("'" + GetType().Name + "' failed. " + debugMessage);
                }
                else
                {
                    Trace.WriteLine("'" + GetType().Name + "' succeeded. " + debugMessage);
                }

                Utils.ReportProgress("Electrical test finished");
            }
            finally
            {
                // Restoring the busy flag and driving the test pin high again happen in finally,
                // so a cancellation or a failed check still leaves the pin in its normal high
                // state.
                tooBusy = wasTooBusy;

                SendCommandMUSetTouchdownFunctionalityTestPinValue(true);
            }
        }

        /// <summary> 
        /// Endless loop until monitorTouchdownSensorOutput == false or exception, it will fill some with results from UpdateTouchdownSensorADCount. 
        /// This is to be run in a background task. 
        /// </summary> 
        private void MonitorTouchdownSensorOutput(
            List<ushort> valueList,
            System.Threading.CancellationToken cancellationToken)
        {
            // The flag is set here, inside the background task, so the caller's reset to false can
            // be overwritten if this task starts late; the cancellation token is the other way out
            // of the loop.
            monitorTouchdownSensorOutput = true;
            while (monitorTouchdownSensorOutput)
            {
                // Each sample goes through UpdateTouchdownSensorADCount, so the
                // TouchdownSensorADCount property follows the monitoring as well.
                valueList.Add(UpdateTouchdownSensorADCount());

                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.1));
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// A single element gives min == max. The else-if is enough because max starts at the first
        /// element and any value that lowers min cannot also raise max.
        /// </summary>
        private static void GetMinMax(IList<ushort> list, out ushort min, out ushort max)
        {
            if (list.Count < 1)
            {
                throw new System.ArgumentException("list");
            }

            min = max = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                var element = list[i];
                if (min > element)
                {
                    min = element;
                }
                else if (max < element)
                {
                    max = element;
                }
            }
        }

        /// <summary>
        /// Touchdown sensor is checked by monitoring the output of the sensor, while stepping in the air.
        /// This is executed by the GUI of BaseTester class.
        /// </summary>
        internal void ExecuteTouchdownSensorMechanicalTest1(
            IMoveZWithTDDetection moveZWithTDDetection,
            double touchdownSensorMoveDownInTheAirDistance,
            double touchdownSensorMoveDownInTheAirTestSpeed,
            int threshold,
            System.Threading.CancellationToken cancellationToken)
        {
            Utils.ReportProgress("Mechanical test started");

            // A negative threshold would make every spread pass, so it is rejected before anything
            // moves.
            if (threshold < 0)
            {
                throw new System.ArgumentException("threshold");
            }

            bool wasTooBusy = tooBusy;
            tooBusy = true;



            // start taking samples from the touchdown sensor, while stepping in the air.

            List<ushort> listOfTouchdownOutputValues = new List<ushort>();

            // Sampling runs in parallel with the Z motion; exceptions are logged and swallowed in
            // the task, so a monitor failure shows up only as too few or flat samples.
            var moniotarTouchdownSensorOutput = Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Monitor output of touchdown sensor", "ExecuteTouchdownSensorMechanicalTest1");
                try
                {
                    MonitorTouchdownSensorOutput(listOfTouchdownOutputValues, cancellationToken);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });

            try
            {
                moveZWithTDDetection.MoveToStartPositionTouchdownTest();

                // step up and down while monitoring the sensor output.
                double zPosition = moveZWithTDDetection.GetZPosition();

                // Moves down by the configured distance at the default speed, then returns up to
                // the start height at the test speed; the samples taken during the return must
                // show the output change.
                moveZWithTDDetection.MoveZ(zPosition - touchdownSensorMoveDownInTheAirDistance);
                moveZWithTDDetection.MoveZ(zPosition, touchdownSensorMoveDownInTheAirTestSpeed);

                // Ends the monitor loop after the upward move; the loop notices it only after its
                // current 0.1 s wait, which is why the wait below allows just that long.
                this.monitorTouchdownSensorOutput = false;

                // If the monitor is still running after 0.1 s the list may still be growing, so it
                // is not evaluated and the test fails with a timeout.
                if (!moniotarTouchdownSensorOutput.Wait(TimeSpan.FromSeconds(0.1)))
                {
                    throw new MaintenanceTaskException("'" + GetType().Name + "' failed, timeout");
                }

                // determine highest and lowest sensor value. it differs if the sensor works because it is moved away from the surface

                ushort min, max;
                // Throws ArgumentException when no sample was taken, for example when the monitor
                // task failed before its first reading.
                GetMinMax(listOfTouchdownOutputValues, out min, out max);

                string debugMessage = string.Format("The AD Count of the touchdown sensor has been measured {0} times. The minimum value is {1} [ADCounts] and the maximum value is {2} [ADCounts]. The difference should be > {3} [ADCounts]", listOfTouchdownOutputValues.Count, min, max, threshold);

                // Passes when the spread is at least the threshold, although the message says ">
                // threshold". Example: min 1000, max 1040, threshold 30 gives 40, which passes.
                if (max - min < threshold)
                {
                    throw new MaintenanceTaskException("'" + GetType().Name + "' failed. " + debugMessage);
                }
                else
                {
                    Trace.WriteLine("'" + GetType().Name + "' succeeded. " + debugMessage);
                }

                Utils.ReportProgress("Mechanical test finished");
            }
            finally
            {
                tooBusy = wasTooBusy;
                this.monitorTouchdownSensorOutput = false;
            }
        }

        /// <summary>
        /// triggers touchdown and verifies the touchdown detection, only to be executed in the GUI context.
        /// for the Condor RGB, move to the starting position (the starting position in the air is comparable to the position 
        /// where the senso will intentionally miss the surface. For this the machine need to be up. 
        /// but other machines might have different criteria);
        /// </summary>
        internal void ExecuteTouchdownSensorMechanicalTest2(
            ISensorController sensorController,
            IMoveZWithTDDetection moveZWithTDDetection,
            TouchdownParameters touchdownParameters,
            System.Threading.CancellationToken cancellationToken)
        {
            moveZWithTDDetection.MoveToStartPositionTouchdownTest();

            Utils.ReportProgress("Touchdown started");
            ITouchdownExecution touchdownExecution = sensorController as ITouchdownExecution;
            // When the sensor controller does not implement ITouchdownExecution no touchdown is
            // run, and the test then fails only if the latch is not already set.
            touchdownExecution?.FindSurface(touchdownParameters, cancellationToken);

            // The result comes only from the surface-detected latch, not from any return value of
            // FindSurface.
            if (!this.SurfaceDetectedLatch)
            {
                throw new MaintenanceTaskException("'" + GetType().Name + "' failed, touchdown not detected");
            }

            Utils.ReportProgress("Touchdown finished (positioned at surface)");
        }

        #endregion

        #region main production cell emulation functions

        /// <summary>
        /// This is a hack to deal with the situation where the sensor controller does not have a specific MU (yet)
        /// It creates stuff similar to "InitializeRMU...".
        /// Only in Production. Do not use this while DebugSimulatorMode == true.
        /// </summary>
        internal void PrepareForProductionAid()
        {
            Utils45.LogFunctionCall(this, "PrepareForProductionAid");
            this.inProductionMode = true;
            // Production mode must be set before the construction step runs, because that step is
            // called with the flag already on.
            ThingsToDoWhenObjectIsCompletelyConstructed();

            this.HasPAxis = true;
            this.HasTDSensor = true;
            // The dummy P axis is never homed; work-area limits are off and homing before a sensor
            // change is off as well.
            this.MustBeHomed = false;
            this.AxisP = GetDummpyPAxis();
        }

        private static IAxisRotational GetDummpyPAxis()
        {
            double maxSpeedInDegreesPerSec = CondorSigmaSensor.RotationalAxisMeasurementUnit.SuggestMaxSpeedInDegreesPerSec(0.2);
            CondorSigmaSensor.RotationalAxisMeasurementUnit dummyAxisP = new CondorSigmaSensor.RotationalAxisMeasurementUnit()
            {
                AxisId = MuMotionAxes.P,
                MaxSpeed = maxSpeedInDegreesPerSec,
                GearboxRatio = 0.2, // dito Axis_R,
                DegreesPerStep = 18, // dito hex board
                PulsesPerStep = 8, // dito hex board
                LimitWorkArea = false,
                WorkAreaMin = 0,
                WorkAreaMax = 360,
                HomingSensorType = HomingSensorType.Opto,
                HomeBeforeChangingSensor = false
            };
            return dummyAxisP;
        }

        /// <summary>
        /// called by SendCommandMURetrieveRegisterValueSync
        /// </summary>
        bool IMuCommandParser.IsPullupResistorSensorEnabled(SensorId sensorId, ADCRegisterId adcRegister)
        {
            // A pull-up can only be reported for the EDS output data register; every other
            // register reads as no pull-up.
            if (adcRegister == ADCRegisterId.EDSOutputData)
            {
                return GetSensorStateClassOfSensorId(sensorId).IsPullupResistorADCOutputEnabled;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region command parsing

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetVersion()
        {
            // Asking for the build-time event once and then waiting for it synchronously fills in
            // the build time before the version is composed.
            SendCommandMUSendEventOnce(eventGroupMU.SendBuildTime);
            SendCommandMUSendBuildTimeEventSync();  // updates the member version time

            Version theVersion = GetVersionFirmwareFromSoftwareVersionAndBuildTime();
            string result = theVersion.ToString();
            if (result == null)
            {
                throw new MuProductionTestException("No hexagon board or hexagon board not programmed", ApplicationErrors.ProductionTestException);
            }

            // A version string without exactly four dot-separated parts is taken as a missing or
            // unprogrammed hexagon board.
            if (result.Split('.').Length != 4)
            {
                throw new MuProductionTestException(string.Format("No hexagon board? Version = '{0}' seems not right", theVersion), ApplicationErrors.ProductionTestException);
            }

            return result.ToString();
        }

        /// <summary>
        /// write eeprom on hexagon board with customer stuff, test
        /// </summary>
        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestEeprom()
        {
            return TestEeprom(MuChip.MetadataEeprom);
        }

        private string TestEeprom(MuChip chip)
        {
            // store the customer data that is already in the Meta data
            byte[] dataOriginal = { 0, 0x55, 0xAA, 0xFF };
            // The first bytes are saved so they can be written back after the test pattern; only
            // dataOriginal.Length (4) bytes are touched.
            byte[] valueReadOriginal = ReadMemoryArea(chip, 0, dataOriginal.Length);

            // write & read different data
            byte[] valueToWrite = { 0, 0x55, 0xAA, 0xFF };
            WriteMemoryArea(chip, 0, valueToWrite);
            byte[] valueRead = ReadMemoryArea(chip, 0, valueToWrite.Length);

            if (!Utils.Compare(valueToWrite, valueRead))
            {
                throw new MuProductionTestException("Eeprom read/write cycle failed", ApplicationErrors.ProductionTestException);
            }

            // store the customer data that was already in the Meta data
            WriteMemoryArea(chip, 0, valueReadOriginal);

            // check restored data
            valueRead = ReadMemoryArea(chip, 0, dataOriginal.Length);

            if (!Utils.Compare(valueReadOriginal, valueRead))
            {
                throw new MuProductionTestException("Re-writing eeprom with original data failed", ApplicationErrors.ProductionTestException);
            }

            return "The eeprom was tested succesfully";
        }

        /// <summary>
        /// head rotation calibration (will spin while waiting for results), must abort
        /// </summary>
        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestMotorHeadRotation()
        {
            SendCommandMUHeadRotationStartCalibrationRun();

            // The calibration run keeps spinning until Abort stops it, so the 1 s sleep sets how
            // long the head rotates.
            Thread.Sleep(TimeSpan.FromSeconds(1.0D));

            Abort();

            return string.Format(CultureInfo.InvariantCulture, "Rotated Measurement Unit during {0} [s]", 1.0D);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestMotorHeadRotationClamp()
        {
            SendCommandMUClampHeadRotation(true);

            Thread.Sleep(TimeSpan.FromSeconds(1.0));

            SendCommandMUClampHeadRotation(false);

            return string.Format(CultureInfo.InvariantCulture, "Applied Measurement Unit rotation clamp during {0} [s]", 1.0);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestMotorShearheightClamp()
        {
            // A clamp current of 0.2 is reported as 200 mA in the result text, which assumes the
            // unit is amperes.
            SendCommandMUSetShearHeightClampCurrent(0.2);
            SendCommandMUClampTool(true);

            Thread.Sleep(TimeSpan.FromSeconds(1.0));

            SendCommandMUClampTool(false);

            // The 1.0 s and 200.0 mA in the text are literals and must follow the sleep and the
            // current set above.
            return string.Format(CultureInfo.InvariantCulture, "Applied shear height clamp during {0} [s] with {1:F1} [mA]", 1.0, 200.0);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestSelectSensorWithoutRotating(string sensorIndexString)
        {
            int sensorIndex = int.Parse(sensorIndexString);
            // The index is cast to a byte-sized SensorId without a range check; the string must
            // parse as an int or int.Parse throws.
            SendCommandMUManualSelectSensorSync((SensorId)(byte)sensorIndex);
            this.PositionIndexActiveSensor = sensorIndex;
            return string.Format(CultureInfo.InvariantCulture, "sensor {0} selected", sensorIndex);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestMotorPaxis(string sensorIndexString)
        {
            return TestMotorPaxis(sensorIndexString, 270.0);
        }

        private string TestMotorPaxis(string sensorIndexString, double angleInDegrees)
        {
            // select the sensor to test
            int sensorIndex = int.Parse(sensorIndexString);
            SendCommandMUManualSelectSensorSync((SensorId)(byte)sensorIndex);

            // move it
            SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P, angleInDegrees, Math.Abs(angleInDegrees / 3.0F));

            Thread.Sleep(TimeSpan.FromSeconds(3.0));

            Abort();

            return string.Format(CultureInfo.InvariantCulture, "Rotated p-axis {0} during {1} [s]", sensorIndex, 3.0D);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestMotorPaxisReverse(string sensorIndexString)
        {
            return TestMotorPaxis(sensorIndexString, -270.0);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetShearHeightClampEncoderCounter()
        {
            int counter = SendCommandMUGetShearHeightClampEncoderCounterSync();
            return string.Format("ClampEncoder = {0} [Counts]", counter);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetAllVoltages()
        {
            UpdatePowerSupply12V_Voltage();
            UpdatePowerSupply48V_Voltage();

            return string.Format(CultureInfo.InvariantCulture, "12V = {0:F2} [V], 48V = {1:F2} [V]", PowerSupply12V, PowerSupply48V);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetOptoCouplersHomingPAxes()
        {
            SendCommandMUGetSensorOutput_AllDigitalSync();

            StringBuilder sb = new StringBuilder();

            // Assumes SensorStateClasses has at least MaxNrOfAssemblies entries; each state is
            // filled in by the all-digital read above.
            for (int i = 0; i < base.MaxNrOfAssemblies; i++)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }

                sb.AppendFormat("{0} = {1}", i, SensorStateClasses[i].P_AxisHomingOpto);
            }

            return sb.ToString();
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetOptoCouplersHeadPosition()
        {
            SendCommandMUGetSensorOutput_AllDigitalSync();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < base.MaxNrOfAssemblies; i++)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }

                sb.AppendFormat("{0} = {1}", i, SensorStateClasses[i].HeadPositionOpto);
            }

            return sb.ToString();
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetOptoCouplerShearHeightClamp()
        {
            SendCommandMUGetSensorOutput_AllDigitalSync();
            return string.Format("{0}", ShearHeightClampOpto);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetOptoCouplerHeadRotationClamp()
        {
            SendCommandMUGetSensorOutput_AllDigitalSync();
            return string.Format("{0}", HeadRotationClampOpto);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string GetTouchdownSensorOutput()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < base.MaxNrOfAssemblies; i++)
            {
                // The loop index is cast straight to the analog output channel, so channels 0 to
                // MaxNrOfAssemblies-1 must be the per-sensor touchdown outputs.
                double value = SendCommandMUGetSensorOutput_AnalogSync((SensorOutput_Ana)(byte)i);
                if (i != 0)
                {
                    sb.Append(", ");
                }

                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1:F2} [V]", i, value);
            }
            return sb.ToString();
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestLights()
        {
            EnableLight(LightChannel.Channel0, true);
            EnableLight(LightChannel.Channel1, true);

            // Master light 0 then 1 scales the intensity through ApplyMasterLight; it ends at full
            // intensity with both channels disabled.
            ApplyMasterLight(0.0);

            Thread.Sleep(TimeSpan.FromSeconds(0.5));

            ApplyMasterLight(1.0);

            EnableLight(LightChannel.Channel0, false);
            EnableLight(LightChannel.Channel1, false);

            return string.Format(CultureInfo.InvariantCulture, "Switched 2 lights on during {0} [s] and off again", 0.5D);
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string TestIoToPc()
        {
            throw new ApplicationNotImplementedException(WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(TestIoToPc)));
        }

        [TestOkCallableFunction(TestOkGroups.Main)]
        public string SetVoltageFrontEnd(string voltageAsString)
        {
            // The test pin is set first so the output voltage can be driven directly; it is not
            // reset here.
            SetTestPin(true, "to be able to directly manipulate the output voltage");
            // double.Parse uses the current culture, so the decimal separator of the input must
            // match it.
            double voltage = double.Parse(voltageAsString);
            SensorId sensorId = IndexToSensorId(this.PositionIndexActiveSensor);
            SetOutputVoltage(sensorId, voltage);
            return string.Format("Front end voltage set to {0} [V]", voltage);
        }

        #endregion
    }
}
