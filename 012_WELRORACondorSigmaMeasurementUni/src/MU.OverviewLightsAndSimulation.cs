/*
 * Adds to the measurement unit its tree overview for the user interface, light control, simulator
 * set-up, configuration storage and production test helpers. The overview puts a header bound to
 * the unit's own properties above one child node per sensor assembly. Several helpers send a
 * synchronous command and then copy a value from a field such as _lastSensorOutputADCount or
 * _lastSensorOutputAnalog. The production tests run in a fixed order: the EEPROM test saves the
 * original bytes before writing its pattern and puts them back afterwards, and the motor test
 * selects a sensor, moves the P axis, waits and then aborts.
 */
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
            // The header reads "Name (DeviceType) (vFirmware) (S/N serial)". It is built from
            // bound TextBlocks joined by fixed literal TextBlocks, laid out side by side.
            StackPanel theStackPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            Binding theBinding;

            // name
            TextBlock nameBlock = new TextBlock();
            theBinding = new Binding("Name");
            // Each binding uses this unit as its explicit source and is OneWay, so the header is
            // display only and follows the property values rather than a DataContext.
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

            // Tag holds the unit itself, so code that gets the selected TreeViewItem can reach the
            // MU behind it.
            TreeViewItem theTreeViewItemForMU = new TreeViewItem { Header = theStackPanel, Tag = this };

            // The "Sensors" node is added only when the collection exists. An empty collection
            // still gives an empty "Sensors" node, and null entries are skipped.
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
            // The count is read from _lastSensorOutputADCount after the synchronous command
            // returns, so these two steps must stay in this order.
            SendCommandMURetrieveTouchdownSensorADCSync();
            TouchdownSensorADCount = _lastSensorOutputADCount;
            return _lastSensorOutputADCount;
        }

        /// <summary>
        /// Used in manipulate test pin of touchdown sensor and update the objects
        /// </summary>
        private void UpdateTouchdownSensorVoltage()
        {
            // PositionIndexActiveSensor is cast through byte into the analog output selector, so
            // the active position index picks which output is read.
            SendCommandMUGetSensorOutput_AnalogSync((SensorOutput_Ana)(byte)PositionIndexActiveSensor);
            TouchdownSensorVoltage = _lastSensorOutputAnalog;
        }

        internal double RetrieveSensorTemperature()
        {
            ushort temperatureInADCounts;
            // Calls the overload that also returns the raw reading and throws that reading away.
            return RetrieveSensorTemperature(out temperatureInADCounts);
        }

        /// <summary>
        /// Retrieves sensor temperature, and stores it in the corresponding SensorStateClass
        /// </summary>
        /// <param name="temperatureInADCounts">The measurement result in the native format</param>
        /// <returns></returns>
        public double RetrieveSensorTemperature(out ushort temperatureInADCounts)
        {
            // Measures the sensor at PositionIndexActiveSensor by turning the index into a
            // SensorId.
            return RetrieveSensorTemperature((SensorId)(byte)PositionIndexActiveSensor, out temperatureInADCounts);
        }

        public double RetrieveSensorTemperatureInCelsius(ushort temperatureInADCounts)
        {
            // Only converts an AD count already read. No command is sent to the unit.
            double temperatureInDegreesCelsius = this.TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);
            return temperatureInDegreesCelsius;
        }

        #endregion

        #region ILightController Members

        public void ApplyMasterLight(double masterLightIntensity)
        {
            // The master value scales this unit's own LightIntensity. For example, master 0.5
            // times LightIntensity 0.8 sends 0.4.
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

            // Each file in the directory is read as XML into one SensorAssembly, in the order
            // GetFiles returns them. The list is built with no filtering.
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

        /// <summary>
        /// Picks up to n items spread evenly across the input. When fewer than n exist, all of them
        /// are copied.
        /// </summary>
        private static List<T> PickANumber<T>(IList<T> objectsIn, int n)
        {
            List<T> objectsOut = new List<T>();

            if (objectsIn.Count < n)
            {
                for (int i = 0; i < objectsIn.Count; i++)
                {
                    objectsOut.Add(objectsIn[i]);
                }

                return objectsOut;
            }

            // The step is Count / n with integer division. For example, 10 items and n = 3 give
            // step 3, so indices 0, 3 and 6 are taken and the loop stops at three items. With
            // Count == n the step is 1 and every item is taken.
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
            // The random serial number is set before StoreConfiguration, so the stored
            // configuration includes it. Sensor set-up from the directory comes after that.
            this.SerialNumber = BaseTester.GetRandowSerialNumber();

            StoreConfiguration();
            InitializeSensors(directoryWithDefaultSensors);
        }

        #endregion

        #region explicit ISelfStorable Members

        void ISelfStorable.Store()
        {
            // Without a configuration image there is nowhere to write, so this is reported as an
            // EEPROM write error.
            if (this.imageStoreConfigImage == null)
            {
                throw new MeasurementUnitException("Could not store measurement unit data in eeprom", ApplicationErrors.EepromWriteError);
            }

            Utils.ReportProgress(string.Format("Storing configuration of {0}", this.imageStoreConfigImage.Name));

            // The whole configuration is turned into bytes by the base class and written from
            // offset 0 of the image. Progress messages are sent before and after the write.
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
        /// Throws for an empty list. Otherwise it scans once from the first element. For example,
        /// {5, 2, 9} starts at min = max = 5, then 2 lowers min and 9 raises max, giving 2 and 9.
        /// The else-if holds because min never exceeds max.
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
            // The production flag is set before the construction steps run. After that the unit is
            // given a P axis and a touchdown sensor, and it is marked as not needing homing.
            this.inProductionMode = true;
            ThingsToDoWhenObjectIsCompletelyConstructed();

            this.HasPAxis = true;
            this.HasTDSensor = true;
            this.MustBeHomed = false;
            this.AxisP = GetDummpyPAxis();
        }

        private static IAxisRotational GetDummpyPAxis()
        {
            // The suggested speed comes from the same gearbox ratio of 0.2 that is given to
            // GearboxRatio below.
            double maxSpeedInDegreesPerSec = CondorSigmaSensor.RotationalAxisMeasurementUnit.SuggestMaxSpeedInDegreesPerSec(0.2);
            // The work area runs from 0 to 360 degrees, but LimitWorkArea is false, so those
            // bounds are not switched on.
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
                HomingSensorType = HomingSensorType.Disc,
                HomeBeforeChangingSensor = false
            };
            return dummyAxisP;
        }

        #endregion

        #region command parsing

        private string TestEeprom(MuChip chip)
        {
            // store the customer data that is already in the Meta data
            byte[] dataOriginal = { 0, 0x55, 0xAA, 0xFF };
            // Saves the first four bytes at address 0, so they can be written back after the test
            // pattern has overwritten them.
            byte[] valueReadOriginal = ReadMemoryArea(chip, 0, dataOriginal.Length);

            // write & read different data
            byte[] valueToWrite = { 0, 0x55, 0xAA, 0xFF };
            WriteMemoryArea(chip, 0, valueToWrite);
            byte[] valueRead = ReadMemoryArea(chip, 0, valueToWrite.Length);

            // A mismatch between the written pattern and its read-back stops the test with a
            // production test exception. In that case the saved bytes are not written back.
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

        private string TestMotorPaxis(string sensorIndexString, double angleInDegrees)
        {
            // select the sensor to test
            int sensorIndex = int.Parse(sensorIndexString);
            // int.Parse throws on text that is not a number, before any command reaches the unit.
            SendCommandMUManualSelectSensorSync((SensorId)(byte)sensorIndex);

            // move it
            SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P, angleInDegrees, Math.Abs(angleInDegrees / 3.0F));

            // After the three-second wait, Abort stops any movement still under way, so the test
            // never runs longer than the wait.
            Thread.Sleep(TimeSpan.FromSeconds(3.0));

            Abort();

            // The invariant culture keeps the number format the same whatever the machine's
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "Rotated p-axis {0} during {1} [s]", sensorIndex, 3.0D);
        }

        #endregion
    }
}
