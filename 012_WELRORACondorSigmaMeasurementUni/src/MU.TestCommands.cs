/*
 * Hardware test and maintenance commands for the measurement unit. They read the power supply
 * voltages and sensor temperatures, load default sensor assemblies into the image stores, run
 * electrical and mechanical touchdown sensor tests, and offer a set of TestOkCallable commands
 * that drive hardware and return a readable result string. The touchdown tests save tooBusy on
 * entry and restore it in finally. The mechanical test shares monitorTouchdownSensorOutput and a
 * sample list with a background monitoring loop. The opto readers and the temperature read share
 * SensorStateClasses: the opto readers first send the all-digital output command and then read the
 * per-assembly fields.
 */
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
using WELRORA.CondorSigmaSensor;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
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
		/// <summary>
		/// Copies _lastSensorOutputAnalog into PowerSupply12V, so it relies on the synchronous
		/// analog command having refreshed that field before it returns.
		/// </summary>
		private void UpdatePowerSupply12V_Voltage()
		{
			SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.Powersupply12V);
			PowerSupply12V = _lastSensorOutputAnalog;
		}
		/// <summary>
		/// Same pattern as the 12 V reader, for the 48 V supply.
		/// </summary>
		private void UpdatePowerSupply48V_Voltage()
		{
			SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana.Powersupply48V);
			PowerSupply48V = _lastSensorOutputAnalog;
		}

		/// <summary>
		/// Returns degrees Celsius and also hands back the raw AD count through the out parameter.
		/// It throws BogusTemperatureMeasurementException, without reading register 0, when
		/// register 6 does not have its continuous-mode bit set.
		/// </summary>
		private double RetrieveSensorTemperature(SensorId sensorId, out ushort temperatureInADCounts)
		{
			double temperature;
			// Both register reads run under syncObjectFECommunication, so other code that takes
			// the same lock cannot slip between the mode check and the temperature read.
			lock(syncObjectFECommunication)
			{
				ushort registerValueConfigurationMode = RetrieveRegisterValue(sensorId, 6);

				const int ContModeBit = 10;
				if(!WELRORA.NuGet.BinaryUtilities.UtilsBitRanges.ExtractBit(registerValueConfigurationMode, ContModeBit))
				{
					throw new BogusTemperatureMeasurementException(string.Format("Register 6 of {0} should be configured in continuous temperature conversion mode", sensorId), SigmaInterfaceApplicationErrors.TemperatureMeasurement);
				}
 
				ushort registerValue = RetrieveRegisterValue(sensorId, 0);
				temperatureInADCounts = registerValue;
			}
			// The conversion and the cache update run after the lock is released, because they
			// need no front-end traffic.
			temperature = TemperatureConverter.ADCountsToDegreesCelsius(temperatureInADCounts);
			// Only ids that index into SensorStateClasses get the cached temperature. With 4
			// entries, id 5 skips the cache but still returns its temperature.
			if((0 <= (int)sensorId) && ((int)sensorId < SensorStateClasses.Length))
			{
				SensorStateClasses[(int)sensorId].Temperature = temperature;
			}
			return temperature;
		}
		/// <summary>
		/// Reads register 0 through the single-argument overload with no continuous-mode check and
		/// no cache update, then converts through the other overload.
		/// </summary>
		public double RetrieveSensorTemperatureInCelsius()
		{
			ushort temperatureInADCounts = RetrieveRegisterValue(0);
			return RetrieveSensorTemperatureInCelsius(temperatureInADCounts);
		}
		/// <summary>
		/// Loads the example assemblies and trims them to MaxNrOfSensorAssemblies. For each one it
		/// writes the config bytes at offset 0 of the image store with the same index, followed by
		/// default front-end EEPROM data. A null entry leaves its store untouched and does not
		/// shift later assemblies to other stores.
		/// </summary>
		private void InitializeSensors(string directoryWithDefaultSensors)
		{
			List<SensorAssembly> defaultSensorAssemblies = GetExampleSensorAssemblies(directoryWithDefaultSensors);
			defaultSensorAssemblies = PickANumber(defaultSensorAssemblies, MaxNrOfSensorAssemblies);
			for(int i = 0; i < defaultSensorAssemblies.Count; i++)
			{
				SensorAssembly sensorAssembly = defaultSensorAssemblies[i];
				if(sensorAssembly != null)
				{
					// Only sensors that are BaseSensor get a fresh random serial number; other
					// sensor types keep the one already stored in their config.
					BaseSensor baseSensor = sensorAssembly.Sensor as BaseSensor;
					if(baseSensor != null)
					{
						baseSensor.SerialNumber = BaseTester.GetRandowSerialNumber();
					}

					ImageStoreForSensorAssembly imageStoreForSensorAssembly = GetImageStoreForSensorAssembly(i);

					byte[] sensorAssemblyBytes = sensorAssembly.GetConfigAsBytes();
					imageStoreForSensorAssembly.Store(sensorAssemblyBytes, 0);

					// Every assembly gets the same default front-end EEPROM, built from the fixed
					// arguments 4.096 and 1.
					var defaultAdcFrontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, 1);
					byte[] sensorFrontEndData = defaultAdcFrontEndEeprom.ToBytes();
					imageStoreForSensorAssembly.StoreFrontEndData(sensorFrontEndData);
				}
			}
		}

		/// <summary>
		/// Electrical test: reads the touchdown AD count, drives the test pin low, waits 0.1 s and
		/// reads again. The relative drop must be at least 5 %. Example: 2000 then 1880 gives 6.00
		/// % and passes; 2000 then 1950 gives 2.50 % and throws. A reading that rises gives a
		/// negative percentage and fails.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void ManipulateTestPinTouchdownSensor(CancellationToken cancellationToken)
		{
			const double MovingThresholdPercent = 5.0;
			// The previous tooBusy value is restored in finally, so a caller that had already set
			// it still finds it set afterwards.
			bool alreadyTooBusy = tooBusy;
			tooBusy = true;
			try
			{
				Utils.ReportProgress("Electrical test started");
				ushort valueOut = UpdateTouchdownSensorADCount();
				SendCommandMUSetTouchdownFunctionalityTestPinValue(false);

				const double ReactionTimeSec = 0.1;
				// The wait ends early on cancellation. The throw that follows still runs the
				// finally block, which puts the test pin back high.
				cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(ReactionTimeSec));
				cancellationToken.ThrowIfCancellationRequested();

				ushort valueWithTestPinLow = UpdateTouchdownSensorADCount();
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
				// Restores the flag and drives the test pin high again on success, failure or
				// cancellation alike.
				tooBusy = alreadyTooBusy;
				SendCommandMUSetTouchdownFunctionalityTestPinValue(true);
			}
		}

		/// <summary>
		/// Appends one touchdown AD count about every 0.1 s until another thread clears
		/// monitorTouchdownSensorOutput or the token is cancelled. The list has no locking, so the
		/// caller must read it only after the task has ended.
		/// </summary>
		private void MonitorTouchdownSensorOutput(List<ushort> valueList, CancellationToken cancellationToken)
		{
			monitorTouchdownSensorOutput = true;
			while(monitorTouchdownSensorOutput)
			{
				valueList.Add(UpdateTouchdownSensorADCount());

				const double ReactionTimeSec = 0.1;
				cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(ReactionTimeSec));
				cancellationToken.ThrowIfCancellationRequested();
			} // while
		}

		/// <summary>
		/// Mechanical test: a background task samples the sensor while Z moves down by the given
		/// distance and back up at the test speed. The spread max minus min must reach threshold.
		/// Example: threshold 50, min 1000, max 1040 gives 40 &lt; 50, so the test fails.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void ExecuteTouchdownSensorMechanicalTest1(IMoveZWithTDDetection moveZWithTDDetection, double touchdownSensorMoveDownInTheAirDistance, double touchdownSensorMoveDownInTheAirTestSpeed, int threshold, CancellationToken cancellationToken)
		{
			Utils.ReportProgress("Mechanical test started");

			// A negative threshold is rejected before the flags change or anything moves.
			if(threshold < 0)
			{
				throw new ArgumentException("threshold");
			}
			bool alreadyTooBusy = tooBusy;
			tooBusy = true;
			List<ushort> listOfTouchdownOutputValues = new List<ushort>();
			// Exceptions from the monitor, cancellation included, are handled inside the task.
			// Task.Wait therefore does not rethrow them, and the check then runs on whatever
			// samples were collected.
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
				// has 3 s to finish, more than one loop pass (0.1 s wait and a read of up to two
				// 1 s tries), or the test fails with a timeout.
				monitorTouchdownSensorOutput = false;
				if(!task.Wait(TimeSpan.FromSeconds(3)))
				{
					throw new MaintenanceTaskException("'" + GetType().Name + "' failed, timeout");
				}
				ushort min;
				ushort max;
				GetMinMax(listOfTouchdownOutputValues, out min, out max);

				string messageSucceeded = string.Format("The AD Count of the touchdown sensor has been measured {0} times. The minimum value is {1} [ADCounts] and the maximum value is {2} [ADCounts]. The difference should be > {3} [ADCounts]", listOfTouchdownOutputValues.Count, min, max, threshold);
				if((max - min) < threshold)
				{
					throw new MaintenanceTaskException("'" + GetType().Name + "' failed. " + messageSucceeded);
				}
				Trace.WriteLine("'" + GetType().Name + "' succeeded. " + messageSucceeded);
				Utils.ReportProgress("Mechanical test finished");
			}
			finally
			{
				// Clearing the flag here also stops the background loop when a move throws before
				// the normal stop.
				tooBusy = alreadyTooBusy;
				monitorTouchdownSensorOutput = false;
			}
		}
		/// <summary>
		/// Moves to the touchdown start position and runs FindSurface only when the controller
		/// implements ITouchdownExecution. If it does not, the pass or fail depends on
		/// SurfaceDetectedLatch alone.
		/// </summary>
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

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetVersion()
		{
			SendCommandMUSendEventOnce(eventGroupMU.SoftwareVersionInfo);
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
			// Tests the EEPROM chip that holds the MU configuration, through the overload that
			// takes a chip.
			return TestEeprom(MuChip.EepromAssignedToMuConfiguration);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorHeadRotation()
		{
			// Starts a head rotation calibration run, lets it turn for 1 s, then stops it with
			// Abort. The duration in the message is fixed text, not a measured time.
			SendCommandMUHeadRotationStartCalibrationRun();
			Thread.Sleep(TimeSpan.FromSeconds(1));
			Abort();
			return string.Format(CultureInfo.InvariantCulture, "Rotated Measurement Unit during {0} [s]", 1.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorHeadRotationClamp()
		{
			// Clamps head rotation for 1 s and then releases it.
			SendCommandMUClampHeadRotation(true);
			Thread.Sleep(TimeSpan.FromSeconds(1));
			SendCommandMUClampHeadRotation(false);
			return string.Format(CultureInfo.InvariantCulture, "Applied Measurement Unit rotation clamp during {0} [s]", 1.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorShearheightClamp()
		{
			// The clamp current is set before clamping. The message reports this 0.2 value as
			// 200.0 mA.
			SendCommandMUSetShearHeightClampCurrent(0.2);
			SendCommandMUClampTool(true);
			Thread.Sleep(TimeSpan.FromSeconds(1));
			SendCommandMUClampTool(false);
			return string.Format(CultureInfo.InvariantCulture, "Applied shear height clamp during {0} [s] with {1:F1} [mA]", 1.0, 200.0);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestSelectSensorWithoutRotating(string sensorIndexString)
		{
			// int.Parse throws on non-numeric input. There is no range check before the cast to
			// SensorId, and PositionIndexActiveSensor changes only after the select command
			// returns.
			int sensorIndex = int.Parse(sensorIndexString);
			SendCommandMUManualSelectSensorSync((SensorId)sensorIndex);
			PositionIndexActiveSensor = sensorIndex;
			return string.Format(CultureInfo.InvariantCulture, "sensor {0} selected", sensorIndex);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string TestMotorPaxis(string sensorIndexString)
		{
			// Passes 270.0 to the two-argument TestMotorPaxis; the reverse command below differs
			// only in the sign.
			return TestMotorPaxis(sensorIndexString, 270.0);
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
			// Refreshes both supplies first so the formatted properties hold current readings.
			UpdatePowerSupply12V_Voltage();
			UpdatePowerSupply48V_Voltage();
			return string.Format(CultureInfo.InvariantCulture, "12V = {0:F2} [V], 48V = {1:F2} [V]", PowerSupply12V, PowerSupply48V);
		}

		[TestOkCallableFunctionAttribute(TestOkGroups.HardwarePartD)]
		public string GetOptoCouplersHomingPAxes()
		{
			// One digital output request refreshes every opto state. The loop then lists them as
			// "0 = a, 1 = b, …" for MaxNrOfAssemblies entries.
			SendCommandMUGetSensorOutput_AllDigitalSync();
			StringBuilder sb = new StringBuilder();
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
				// The assembly index is cast straight to SensorOutput_Ana, so touchdown output i
				// must be enum value i. The returned value is used directly here.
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
			// Both light channels are enabled, the master light is applied as 0, then after 0.5 s
			// as 1, and the channels are switched off.
			EnableLight(LightChannel.Light_0, true);
			EnableLight(LightChannel.Light_1, true);
			ApplyMasterLight(0);
			Thread.Sleep(TimeSpan.FromSeconds(0.5));
			ApplyMasterLight(1);
			EnableLight(LightChannel.Light_0, false);
			EnableLight(LightChannel.Light_1, false);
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
			// The test pin is set first, as its message says, so the voltage can be driven
			// directly. double.Parse uses the current culture. The voltage goes to the sensor at
			// PositionIndexActiveSensor, which TestSelectSensorWithoutRotating sets.
			SetTestPin(true, "to be able to directly manipulate the output voltage");
			double voltage = double.Parse(voltageAsString);
			SensorId sensorId = IndexToSensorId(PositionIndexActiveSensor);
			SetOutputVoltage(sensorId, voltage);
			return string.Format("Front end voltage set to {0} [V]", voltage);
		}
	}
}
