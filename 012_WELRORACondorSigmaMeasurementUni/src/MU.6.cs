using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.CondorSigmaMeasurementUnits.BaseClasses;
using WELRORA.CondorSigmaSensor;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using WELRORA.MuCommands;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Thread = System.Threading.Thread;

namespace WELRORA.CondorSigmaMeasurementUnits
{
	public sealed partial class MU : BaseMU, IHasMaintenanceTasks, ILightController, IMeasurementUnit, IMuCommandParser, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, IXmlSerializable, IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
	{
		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			var stackPanelDescription = new StackPanel { Orientation = Orientation.Horizontal };

			var textBlockName = new TextBlock();
			// OneWay bindings keep the header text in step with this unit's property changes.
			var bindingName = new Binding("Name") { Source = this, Mode = BindingMode.OneWay };
			textBlockName.SetBinding(TextBlock.TextProperty, bindingName);
			stackPanelDescription.Children.Add(textBlockName);
			stackPanelDescription.Children.Add(new TextBlock { Text = " (" });

			var textBlockDeviceType = new TextBlock();
			var bindingDeviceType = new Binding("DeviceType") { Source = this, Mode = BindingMode.OneWay };
			textBlockDeviceType.SetBinding(TextBlock.TextProperty, bindingDeviceType);
			stackPanelDescription.Children.Add(textBlockDeviceType);
			stackPanelDescription.Children.Add(new TextBlock { Text = ")" });

			stackPanelDescription.Children.Add(new TextBlock { Text = " (v" });
			var textBlockVersionFirmware = new TextBlock();
			var bindingVersion = new Binding("VersionFirmware") { Source = this, Mode = BindingMode.OneWay };
			textBlockVersionFirmware.SetBinding(TextBlock.TextProperty, bindingVersion);
			stackPanelDescription.Children.Add(textBlockVersionFirmware);
			stackPanelDescription.Children.Add(new TextBlock { Text = ")" });

			stackPanelDescription.Children.Add(new TextBlock { Text = " (S/N " });
			var textBlockSerialNumber = new TextBlock();
			var bindingSerialNumber = new Binding("SerialNumber") { Source = this, Mode = BindingMode.OneWay };
			textBlockSerialNumber.SetBinding(TextBlock.TextProperty, bindingSerialNumber);
			stackPanelDescription.Children.Add(textBlockSerialNumber);
			stackPanelDescription.Children.Add(new TextBlock { Text = ")" });
			var treeViewItemMU = new TreeViewItem
			                     {
				                     Header = stackPanelDescription,
				                     Tag = this
			                     };

			// Assemblies that are null are left out of the tree. The Sensors node is added only
			// when the collection exists.
			if (SensorAssemblies != null)
			{
				TreeViewItem treeViewItemSensors = new TreeViewItem { Header = "Sensors" };
				foreach (SensorAssembly sensorAssembly in SensorAssemblies)
				{
					if (sensorAssembly != null)
					{
						treeViewItemSensors.Items.Add(sensorAssembly.GetOverView(userRightsEvaluator));
					}
				}
				treeViewItemMU.Items.Add(treeViewItemSensors);

			}
			return treeViewItemMU;
		}

		internal ushort UpdateTouchdownSensorADCount()
		{
			// The synchronous command updates _lastSensorOutputADCount, which is then copied to
			// the property and returned.
			SendCommandMURetrieveTouchdownSensorADCSync();
			TouchdownSensorADCount = _lastSensorOutputADCount;
			return _lastSensorOutputADCount;
		}
		private void UpdateTouchdownSensorVoltage()
		{
			// The sensor position index is cast directly to SensorOutput_Ana, so the first enum
			// values must line up with sensor positions. The same holds for the loop in
			// GetTouchdownSensorOutput.
			SendCommandMUGetSensorOutput_AnalogSync((SensorOutput_Ana)PositionIndexActiveSensor);
			TouchdownSensorVoltage = _lastSensorOutputAnalog;
		}
		private void UpdatePowerSupply12V_Voltage()
		{
			SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.Voltage_Supply_12V);
			PowerSupply12V = _lastSensorOutputAnalog;
		}
		private void UpdatePowerSupply48V_Voltage()
		{
			SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.Voltage_Supply_48V);
			PowerSupply48V = _lastSensorOutputAnalog;
		}

		internal double RetrieveSensorTemperature()
		{
			ushort adCounts;
			return RetrieveSensorTemperature(out adCounts);
		}

		public double RetrieveSensorTemperature(out ushort temperatureInADCounts)
		{
			return RetrieveSensorTemperature((SensorId)PositionIndexActiveSensor, out temperatureInADCounts);
		}
		private double RetrieveSensorTemperature(SensorId sensorId, out ushort temperatureInADCounts)
		{
			double temperature;
			// Both register reads sit under the front-end lock, so no other front-end command can
			// run between the mode check and the temperature read.
			lock(syncObjectFECommunication)
			{
				// Register 6 is checked first, so a value from register 0 is only returned when
				// bit 10 (continuous conversion) is set. Otherwise the call throws before any
				// temperature is produced.
				ushort registerValueConfigurationMode = RetrieveRegisterValue(sensorId, 6);

				const int ContModeBit = 10;
				if(!UtilsBitRanges.extractBit(registerValueConfigurationMode, ContModeBit))
				{
					throw new BogusTemperatureMeasurementException(string.Format("Register 6 of {0} should be configured in continuous temperature conversion mode", sensorId), SigmaInterfaceApplicationErrors.TemperatureMeasurement);
				}
 
				ushort registerValue = RetrieveRegisterValue(sensorId, 0);
				temperatureInADCounts = registerValue;
			}
			temperature = TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);
			// The temperature is cached only when the sensor id is a valid index into
			// SensorStateClasses. Otherwise it is still returned, just not stored.
			if((0 <= (int)sensorId) && ((int)sensorId < SensorStateClasses.Length))
			{
				SensorStateClasses[(int)sensorId].Temperature = temperature;
			}
			return temperature;
		}
		public double RetrieveSensorTemperatureInCelsius()
		{
			// This overload reads register 0 directly, without the continuous-mode check or the
			// lock used by the sensor-specific overload.
			ushort temperatureInADCounts = RetrieveRegisterValue(0);
			return RetrieveSensorTemperatureInCelsius(temperatureInADCounts);
		}
		public double RetrieveSensorTemperatureInCelsius(ushort temperatureInADCounts)
		{
			return TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);
		}

		public void ApplyMasterLight(double masterLightIntensity)
		{
			// The master level scales this unit's own intensity. For example, master 0.5 with
			// LightIntensity 80 sends 40.
			SendCommandMUSetLight(masterLightIntensity * LightIntensity);
		}

		public UIElement GetUIElementLight(IMasterLightProvider masterLightProvider)
		{
			return new UserControlLights(this, masterLightProvider);
		}

		public string LightControllerDescription { get { return "Measurement unit"; } }

		private static List<SensorAssembly> GetExampleSensorAssemblies(string directory)
		{
			List<SensorAssembly> newSensorAssemblies = new List<SensorAssembly>();
			DirectoryInfo dirInfo = new DirectoryInfo(directory);
			foreach(FileInfo fileInfo in dirInfo.GetFiles())
			{
				SensorAssembly sensorAssembly = new SensorAssembly();
				using(XmlReader xmlReader = XmlReader.Create(fileInfo.FullName))
				{
					sensorAssembly.ReadXml(xmlReader);
				}
				newSensorAssemblies.Add(sensorAssembly);
			}
			return newSensorAssemblies;
		}

		private static List<T> PickANumber<T>(IList<T> objectsIn, int n)
		{
			List<T> result = new List<T>();
			// With fewer items than requested, all of them are returned in their original order.
			if(objectsIn.Count < n)
			{
				for(int i = 0; i < objectsIn.Count; i++)
				{
					result.Add(objectsIn[i]);
				}
				return result;
			}

			// Samples evenly across the list. For example, 10 items with n = 3 gives step 3 and
			// picks indices 0, 3 and 6. When Count equals n, step is 1 and every item is returned.
			int step = objectsIn.Count / n;
			for(int i = 0; i < objectsIn.Count; i += step)
			{
				result.Add(objectsIn[i]);
				if(result.Count >= n)
				{
					break;
				}
			}
			return result;
		}

		public void InitializeRMUWithDefaultsForSimulation(string directoryWithDefaultSensors)
		{
			// The unit gets a random serial number and its configuration is stored before any
			// sensor images are written.
			SerialNumber = BaseTester.GetRandowSerialNumber();
			StoreConfiguration();

			InitializeSensors(directoryWithDefaultSensors);
		}

		private void InitializeSensors(string directoryWithDefaultSensors)
		{
			List<SensorAssembly> defaultSensorAssemblies = GetExampleSensorAssemblies(directoryWithDefaultSensors);
			// Caps the loaded assemblies at MaxNrOfSensorAssemblies, spread across the directory
			// listing. Position i in the result selects image store i.
			defaultSensorAssemblies = PickANumber(defaultSensorAssemblies, MaxNrOfSensorAssemblies);
			for(int i = 0; i < defaultSensorAssemblies.Count; i++)
			{
				SensorAssembly sensorAssembly = defaultSensorAssemblies[i];
				if(sensorAssembly != null)
				{
					BaseSensor baseSensor = sensorAssembly.Sensor as BaseSensor;
					if(baseSensor != null)
					{
						baseSensor.SerialNumber = BaseTester.GetRandowSerialNumber();
					}

					ImageStoreForSensorAssembly imageStoreForSensorAssembly = GetImageStoreForSensorAssembly(i);

					// Each assembly's configuration is stored at offset 0 of its own image store.
					// The front-end data goes through a separate store call.
					byte[] sensorAssemblyBytes = sensorAssembly.GetConfigAsBytes();
					imageStoreForSensorAssembly.Store(sensorAssemblyBytes, 0);

					var defaultAdcFrontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, 1);
					byte[] sensorFrontEndData = defaultAdcFrontEndEeprom.ToBytes();
					imageStoreForSensorAssembly.StoreFrontEndData(sensorFrontEndData);
				}
			}
		}

		void ISelfStorable.Store()
		{
			Utils.ReportProgress(string.Format("Storing configuration of {0}", imageStoreConfigImage.Name));

			byte[] thisAsBytes = GetConfigAsBytes();

			if(imageStoreConfigImage == null)
			{
				throw new MeasurementUnitException("Could not store measurement unit data in eeprom", ApplicationErrors.EepromWriteError);
			}

			imageStoreConfigImage.Store(thisAsBytes, 0);

			Utils.ReportProgress(string.Format("Configuration of {0} has been stored", imageStoreConfigImage.Name));
		}

		public List<MaintenanceTaskWithDuration> GetMaintenanceTasks()
		{
			return MaintenanceTasksWithDuration;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void ManipulateTestPinTouchdownSensor(CancellationToken cancellationToken)
		{
			const double MovingThresholdPercent = 5.0;
			bool alreadyTooBusy = tooBusy;
			tooBusy = true;
			try
			{
				Utils.ReportProgress("Electrical test started");
				ushort valueOut = UpdateTouchdownSensorADCount();
				SendCommandMUSetTouchdownFunctionalityTestPinValue(false);

				const double ReactionTimeSec = 0.1;
				// Gives the sensor 0.1 s to react. Cancellation wakes the wait early, and the next
				// line then throws.
				cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(ReactionTimeSec));
				cancellationToken.ThrowIfCancellationRequested();

				ushort valueWithTestPinLow = UpdateTouchdownSensorADCount();
				// Percentage drop relative to the reading with the test pin high. For example,
				// 1000 counts falling to 900 gives 10 %, which passes the 5 % threshold. An output
				// that rises with the pin low gives a negative percentage and fails.
				double percent = 100.0 * (valueOut - valueWithTestPinLow) / valueOut;
				string messageSucceeded = string.Format(CultureInfo.InvariantCulture,
				                                        "Electrical test: sensor output = {0} [AD Counts]. {1} [AD Counts] with testpin low. The difference is {2:F2} %, it should be >= {3:F2}",
				                                        valueOut, valueWithTestPinLow,
				                                        percent, MovingThresholdPercent);

				if(percent < MovingThresholdPercent)
				{
					throw new MaintenanceTaskException("'" + GetType().Name + "' failed. " + messageSucceeded);
				}

				Trace.WriteLine("'" + GetType().Name + "' succeeded. " + messageSucceeded);
				Utils.ReportProgress("Electrical test finished");
			}
			finally
			{
				tooBusy = alreadyTooBusy;
				SendCommandMUSetTouchdownFunctionalityTestPinValue(true);
			}
		}

		private void MonitorTouchdownSensorOutput(List<ushort> valueList, CancellationToken cancellationToken)
		{
			// The loop sets its own flag, so it runs until another thread clears
			// monitorTouchdownSensorOutput or the token is cancelled.
			monitorTouchdownSensorOutput = true;
			while(monitorTouchdownSensorOutput)
			{
				valueList.Add(UpdateTouchdownSensorADCount());

				const double ReactionTimeSec = 0.1;
				cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(ReactionTimeSec));
				cancellationToken.ThrowIfCancellationRequested();
			} // while
		}

		private static void GetMinMax(IList<ushort> list, out ushort min, out ushort max)
		{
			// An empty list throws. With at least one element, min and max both start at the first
			// value.
			if(list.Count < 1)
			{
				throw new ArgumentException("list");
			}
			// An else-if is enough, because after that start a single value cannot be both a new
			// minimum and a new maximum.
			min = max = list[0];
			for(int i = 1; i < list.Count; i++)
			{
				ushort x = list[i];
				if(min > x)
				{
					min = x;
				}
				else if(max < x)
				{
					max = x;
				}
			}
		}
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void ExecuteTouchdownSensorMechanicalTest1(IMoveZWithTDDetection moveZWithTDDetection, double touchdownSensorMoveDownInTheAirDistance, double touchdownSensorMoveDownInTheAirTestSpeed, int threshold, CancellationToken cancellationToken)
		{
			Utils.ReportProgress("Mechanical test started");

			if(threshold < 0)
			{
				throw new ArgumentException("threshold");
			}
			bool alreadyTooBusy = tooBusy;
			tooBusy = true;
			List<ushort> listOfTouchdownOutputValues = new List<ushort>();
			// Readings are collected in the background during both Z moves below, so the list
			// covers the whole down and up travel.
			Task task = Task.Run(() =>
			                     {
				                     Utils45.LogStartBackgroundTask(this, "Monitor output of touchdown sensor", "ExecuteTouchdownSensorMechanicalTest1");
				                     try
				                     {
					                     MonitorTouchdownSensorOutput(listOfTouchdownOutputValues, cancellationToken);
				                     }
				                     catch(Exception e)
				                     {
					                     Utils.HandleException(e);
				                     }
			                     });
			try
			{
				moveZWithTDDetection.MoveToStartPositionTouchdownTest();
				double zBeforeMovingUp = moveZWithTDDetection.GetZPosition();
				moveZWithTDDetection.MoveZ(zBeforeMovingUp - touchdownSensorMoveDownInTheAirDistance);
				moveZWithTDDetection.MoveZ(zBeforeMovingUp, touchdownSensorMoveDownInTheAirTestSpeed);
				// The flag is cleared before waiting so the monitor loop can leave. The task then
				// has only 0.1 s to finish, or the test fails with a timeout.
				monitorTouchdownSensorOutput = false;
				if(!task.Wait(TimeSpan.FromSeconds(0.1)))
				{
					throw new MaintenanceTaskException("'" + GetType().Name + "' failed, timeout");
				}
				ushort min;
				ushort max;
				GetMinMax(listOfTouchdownOutputValues, out min, out max);

				string messageSucceeded = string.Format("The AD Count of the touchdown sensor has been measured {0} times. The minimum value is {1} [ADCounts] and the maximum value is {2} [ADCounts]. The difference should be > {3} [ADCounts]", listOfTouchdownOutputValues.Count, min, max, threshold);
				// Passes when the spread is at least the threshold. For example, min 2000 and max
				// 2150 with a threshold of 100 gives 150, which passes.
				if((max - min) < threshold)
				{
					throw new MaintenanceTaskException("'" + GetType().Name + "' failed. " + messageSucceeded);
				}
				Trace.WriteLine("'" + GetType().Name + "' succeeded. " + messageSucceeded);
				Utils.ReportProgress("Mechanical test finished");
			}
			finally
			{
				// The finally block clears the flag even when a move or a check throws, so the
				// monitor task never keeps polling after the test.
				tooBusy = alreadyTooBusy;
				monitorTouchdownSensorOutput = false;
			}
		}
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void ExecuteTouchdownSensorMechanicalTest2(ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection, TouchdownParameters touchdownParameters, CancellationToken cancellationToken)
		{
			moveZWithTDDetection.MoveToStartPositionTouchdownTest();
			Utils.ReportProgress("Touchdown started");
			(sensorController as ITouchdownExecution)?.FindSurface(touchdownParameters, cancellationToken);
			if(!SurfaceDetectedLatch)
			{
				throw new MaintenanceTaskException("'" + GetType().Name + "' failed, touchdown not detected");
			}
			Utils.ReportProgress("Touchdown finished (positioned at surface)");
		}

		internal void PrepareForProductionAid()
		{
			Utils45.LogFunctionCall(this);
			inProductionMode = true;
			// Construction-time setup runs first. The flags and the P axis set after it replace
			// whatever that setup chose, so production tests run with a P axis, a touchdown sensor
			// and no homing requirement.
			ThingsToDoWhenObjectIsCompletelyConstructed();
			HasPAxis = true;
			HasTDSensor = true;
			MustBeHomed = false;
			AxisP = GetDummpyPAxis();
		}

		private static IAxisRotational GetDummpyPAxis()
		{
			// The speed suggestion uses the same 0.2 as GearboxRatio below, so keep the two values
			// equal.
			double maxSpeed = RotationalAxisMeasurementUnit.SuggestMaxSpeedInDegreesPerSec(0.2);
			RotationalAxisMeasurementUnit result = new RotationalAxisMeasurementUnit
			                                       {
				                                       AxisId = MuMotionAxes.P,
				                                       MaxSpeed = maxSpeed,
				                                       GearboxRatio = 0.2,
				                                       DegreesPerStep = 18,
				                                       PulsesPerStep = 8,
				                                       LimitWorkArea = false,
				                                       WorkAreaMin = 0,
				                                       WorkAreaMax = 360,
				                                       HomingSensorType = HomingSensorType.HomingOPTO,
				                                       HomeBeforeChangingSensor = false
			};
			return result;
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetVersion()
		{
			SendCommandMUSendEventOnce(eventGroupMU.MU_SEND_SW_VERSION);
			SendCommandMUSendBuildTimeEventSync();
			Version buildTime = GetVersionFirmwareFromSoftwareVersionAndBuildTime();
			string string1 = buildTime.ToString();
			if(string1 == null)
			{
				throw new MuProductionTestException("No hexagon board or hexagon board not programmed", ApplicationErrors.ProductionTestException);
			}
			string[] strings = string1.Split('.');
			if(strings.Length != 4)
			{
				throw new MuProductionTestException(string.Format("No hexagon board? Version = '{0}' seems not right", buildTime), ApplicationErrors.ProductionTestException);
			}
			return string1.ToString();
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestEeprom()
		{
			return TestEeprom(MuChip.Eeprom);
		}

		private string TestEeprom(MuChip chip)
		{
			byte[] toBeWritten = { 0x00, 0x55, 0xAA, 0xFF };
			// The current four bytes are saved before the pattern overwrites them, so they can be
			// written back afterwards.
			byte[] currentValues = ReadMemoryArea(chip, 0, toBeWritten.Length);

			WriteMemoryArea(chip, 0, toBeWritten);

			byte[] readBack = ReadMemoryArea(chip, 0, toBeWritten.Length);
			// The original bytes are restored only after a successful pattern read-back. If this
			// check throws, the pattern stays in the first four bytes.
			if(!Utils.Compare(toBeWritten, readBack))
			{
				throw new MuProductionTestException("Eeprom read/write cycle failed", ApplicationErrors.ProductionTestException);
			}
			else
			{
				// restore eeprom data
				WriteMemoryArea(chip, 0, currentValues);

				readBack = ReadMemoryArea(chip, 0, toBeWritten.Length);
				if(!Utils.Compare(currentValues, readBack))
				{
					throw new MuProductionTestException("Re-writing eeprom with original data failed", ApplicationErrors.ProductionTestException);
				}
			}
			return "The eeprom was tested succesfully";
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorHeadRotation()
		{
			SendCommandMUHeadRotationStartCalibrationRun();
			Thread.Sleep(TimeSpan.FromSeconds(1));
			// Stops the calibration run after one second.
			Abort();
			return string.Format(CultureInfo.InvariantCulture, "Rotated Measurement Unit during {0} [s]", 1.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorHeadRotationClamp()
		{
			SendCommandMUClampHeadRotation(true);
			Thread.Sleep(TimeSpan.FromSeconds(1));
			SendCommandMUClampHeadRotation(false);
			return string.Format(CultureInfo.InvariantCulture, "Applied Measurement Unit rotation clamp during {0} [s]", 1.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorShearheightClamp()
		{
			// 0.2 here corresponds to the 200.0 mA in the returned message, so change both
			// together.
			SendCommandMUSetShearHeightClampCurrent(0.2);
			SendCommandMUClampTool(true);
			Thread.Sleep(TimeSpan.FromSeconds(1));
			SendCommandMUClampTool(false);
			return string.Format(CultureInfo.InvariantCulture, "Applied shear height clamp during {0} [s] with {1:F1} [mA]", 1.0, 200.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestSelectSensorWithoutRotating(string sensorIndexString)
		{
			// int.Parse uses the current culture and throws on non-numeric input. The number is
			// cast straight to SensorId without a range check.
			int sensorIndex = int.Parse(sensorIndexString);
			SendCommandMUManualSelectSensorSync((SensorId)sensorIndex);
			PositionIndexActiveSensor = sensorIndex;
			return string.Format(CultureInfo.InvariantCulture, "sensor {0} selected", sensorIndex);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorPaxis(string sensorIndexString)
		{
			return TestMotorPaxis(sensorIndexString, 270.0);
		}

		private string TestMotorPaxis(string sensorIndexString, double angleInDegrees)
		{
			int sensorIndex = int.Parse(sensorIndexString);
			SendCommandMUManualSelectSensorSync((SensorId)sensorIndex);
			// The speed is a third of the angle, so the move takes about 3 s. For example, 270° at
			// 90°/s takes 3 s, matching the sleep below. Abort stops the axis either way.
			SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes.P, angleInDegrees, Math.Abs(angleInDegrees / 3));

			Thread.Sleep(TimeSpan.FromSeconds(3));
			Abort();
			return string.Format(CultureInfo.InvariantCulture, "Rotated p-axis {0} during {1} [s]", sensorIndex, 3.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorPaxisReverse(string sensorIndexString)
		{
			return TestMotorPaxis(sensorIndexString, -270.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetShearHeightClampEncoderCounter()
		{
			int encoderCounterClampMotor = SendCommandMUGetShearHeightClampEncoderCounterSync();
			return string.Format("ClampEncoder = {0} [Counts]", encoderCounterClampMotor);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetAllVoltages()
		{
			UpdatePowerSupply12V_Voltage();
			UpdatePowerSupply48V_Voltage();
			return string.Format(CultureInfo.InvariantCulture, "12V = {0:F2} [V], 48V = {1:F2} [V]", PowerSupply12V, PowerSupply48V);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetOptoCouplersHomingPAxes()
		{
			SendCommandMUGetSensorOutput_AllDigitalSync();
			StringBuilder sb = new StringBuilder();
			// Assumes SensorStateClasses has at least MaxNrOfAssemblies entries, refreshed by the
			// digital read above.
			for(int index = 0; index < MaxNrOfAssemblies; index++)
			{
				if(index != 0)
				{
					sb.Append(", ");
				}
				sb.AppendFormat("{0} = {1}", index, SensorStateClasses[index].P_AxisHomingOpto);
			}
			return sb.ToString();
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetOptoCouplersHeadPosition()
		{
			SendCommandMUGetSensorOutput_AllDigitalSync();
			StringBuilder sb = new StringBuilder();
			for(int index = 0; index < MaxNrOfAssemblies; index++)
			{
				if(index != 0)
				{
					sb.Append(", ");
				}
				sb.AppendFormat("{0} = {1}", index, SensorStateClasses[index].HeadPositionOpto);
			}
			return sb.ToString();
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetOptoCouplerShearHeightClamp()
		{
			SendCommandMUGetSensorOutput_AllDigitalSync();
			return string.Format("{0}", ShearHeightClampOpto);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetOptoCouplerHeadRotationClamp()
		{
			SendCommandMUGetSensorOutput_AllDigitalSync();
			return string.Format("{0}", HeadRotationClampOpto);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetTouchdownSensorOutput()
		{
			StringBuilder sb = new StringBuilder();
			for(int index = 0; index < MaxNrOfAssemblies; index++)
			{
				double value = SendCommandMUGetSensorOutput_AnalogSync((SensorOutput_Ana)index);
				if(index != 0)
				{
					sb.Append(", ");
				}
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1:F2} [V]", index, value);
			}
			return sb.ToString();
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestLights()
		{
			EnableLight(LightChannel.Illumination, true);
			EnableLight(LightChannel.IlluminationCoaxial, true);
			// Master 0 sends 0. After the pause, master 1 sends LightIntensity unchanged.
			ApplyMasterLight(0);
			Thread.Sleep(TimeSpan.FromSeconds(0.5));
			ApplyMasterLight(1);
			EnableLight(LightChannel.Illumination, false);
			EnableLight(LightChannel.IlluminationCoaxial, false);
			return string.Format(CultureInfo.InvariantCulture, "Switched 2 lights on during {0} [s] and off again", 0.5);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestIoToPc()
		{
			throw new ApplicationNotImplementedException(Utils45.GetNameOfCallingFunction());
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string SetVoltageFrontEnd(string voltageAsString)
		{
			// The test pin is set before the voltage is written, as stated in the reason passed to
			// SetTestPin.
			SetTestPin(true, "to be able to directly manipulate the output voltage");
			// double.Parse uses the current culture, so the decimal separator of the input must
			// match it.
			double voltage = double.Parse(voltageAsString);
			SensorId sensorId = IndexToSensorId(PositionIndexActiveSensor);
			SetOutputVoltage(sensorId, voltage);
			return string.Format("Front end voltage set to {0} [V]", voltage);
		}
	}
}
