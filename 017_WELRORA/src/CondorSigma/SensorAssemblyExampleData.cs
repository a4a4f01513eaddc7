/*
 * Builds a fixed list of six sample sensor assemblies, each pairing a tool, a sensor and an ADC
 * front-end EEPROM record. GetSampleRmuSensorAssemblies first prepares one pull calibration record
 * and one front-end EEPROM record. It then calls the builder for each kind of assembly, which in
 * turn calls the tool and sensor builders. New objects are created on every call, and
 * manufacturing and calibration time stamps come from DateTime.Now at that moment.
 */
using System;
using System.Collections.Generic;
using WELRORA.CondorSigmaSensor;
using WELRORA.FrontEnd;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
  public static class SensorAssemblyExampleData
  {
		#region private methods
		/// <summary>
		/// Derives the collision detection force from maxForce using ShearSensor's default, whereas
		/// the pull and tweezer tools use PullSensor's default.
		/// </summary>
		static BaseTool GetShearTool(double minForce, double maxForce)
		{
			return new BaseTool
			{
				Name = "Chisel",
				MaxValue = maxForce,
				CollisionDetectForce = ShearSensor.GetDefaultCollisionDetectForce(maxForce)
			}; 
		}

		static BaseTool GetPullTool(double minForce, double maxForce)
		{
			return new BaseTool
			{
				Name = "Hook",
				MaxValue = maxForce,
				CollisionDetectForce = PullSensor.GetDefaultCollisionDetectForce(maxForce)
			}; 
		}

		/// <summary>
		/// Like the pull tool but of the tweezer tool type, which also records the serial number of
		/// the matching tweezer passed in.
		/// </summary>
		static ToolWithTweezerInfo GetToolWithTweezer(double minForce, double maxForce, string serialNoCorrespondingTweezer)
		{
			return new ToolWithTweezerInfo
			{
				Name = "Tweezer",
				MaxValue = maxForce,
				CollisionDetectForce = PullSensor.GetDefaultCollisionDetectForce(maxForce),
				SerialNoCorrespondingTweezer = serialNoCorrespondingTweezer
			}; 
		}

		/// <summary>
		/// Builds a shear sensor with sample calibration, new coefficient filters for measurement
		/// and touchdown, and a correlation factor of 1. Its touchdown calibration has only a
		/// linear factor; all other factors are zero.
		/// </summary>
		static ShearSensor GetShearSensor(string name, string serialNumber, double minForce, double maxForce)
		{
			return new ShearSensor
			{
				Name = name,
				SerialNumber = serialNumber,
				ManufacturingDate = DateTime.Now,
				MaxValue = maxForce,
				MaxLandingSpeed = 1.0e-3,
				CalibrationData = SensorCalibrationData.GetSampleSensorCalibrationData(),
				FilterMeasurement = new DspFilterDefinedByCoefficients(),
				CorrelationFactor = 1.0,
				CalibrationDataTouchdownSensor = new BaseCalibrationData
				{
					Factor3 = 0,
					Factor2 = 0,
					Factor1 = 0.00146478873239436619,
					Factor0 = 0,
					LastCalibrationTime = DateTime.Now
				},
				FilterTouchdownSensor_ToolprotectionAndTouchdownDetection = new DspFilterDefinedByCoefficients()
			}; 
		}

		/// <summary>
		/// Matches the plain shear sensor except for its type and the added Axis, which is built
		/// from maxForce with false and true, where the pull sensor passes hasTweezer and false.
		/// </summary>
		static RotatingShearSensor GetRotatingShearSensor(string name, string serialNumber, double minForce, double maxForce)
		{
			return new RotatingShearSensor
			{
				Name = name,
				SerialNumber = serialNumber,
				ManufacturingDate = DateTime.Now,
				MaxValue = maxForce,
				MaxLandingSpeed = 1.0e-3,
				CalibrationData = SensorCalibrationData.GetSampleSensorCalibrationData(),
				FilterMeasurement = new DspFilterDefinedByCoefficients(),
				CorrelationFactor = 1.0,
				CalibrationDataTouchdownSensor = new BaseCalibrationData
				{
					Factor3 = 0,
					Factor2 = 0,
					Factor1 = 0.00146478873239436619,
					Factor0 = 0,
					LastCalibrationTime = DateTime.Now
				},
				FilterTouchdownSensor_ToolprotectionAndTouchdownDetection = 
					new DspFilterDefinedByCoefficients(),
				Axis =
					RotationalAxisMeasurementUnit.GetRotationalAxisMeasurementUnit(maxForce,false, true)
			}; 
		}

		/// <summary>
		/// Unlike the shear sensors, it sets no touchdown calibration or touchdown filter. A null
		/// calibration argument falls back to a new sample calibration; otherwise the given object
		/// is assigned.
		/// </summary>
		static PullSensor GetPullSensor(string name, string serialNumber, double minForce, double maxForce, SensorCalibrationData sensorCalibrationData, bool hasTweezer)
		{
			return new PullSensor
			{
				Name = name,
				SerialNumber = serialNumber,
				ManufacturingDate = DateTime.Now,
				MaxValue = maxForce,
				MaxLandingSpeed = 1.0e-3,
				CalibrationData = sensorCalibrationData ?? SensorCalibrationData.GetSampleSensorCalibrationData(),
				FilterMeasurement = new DspFilterDefinedByCoefficients(),
				Axis =
					RotationalAxisMeasurementUnit.GetRotationalAxisMeasurementUnit(maxForce, hasTweezer,false),
				CorrelationFactor = 1.0
			}; 
		}


		static SensorAssembly GetSensorAssemblyShear(string name, string serialNumber, double minForce, double maxForce, ADCFrontEndEeprom frontEndEeprom)
		{
			return new SensorAssembly
			{
				Tool = GetShearTool(minForce, maxForce),
				Sensor = GetShearSensor(name, serialNumber, minForce, maxForce),
				FrontEndEeprom = frontEndEeprom
			};
		}

		/// <summary>
		/// This is the only sample assembly created with Disabled set to true.
		/// </summary>
		static SensorAssembly GetSensorAssemblyRotatingShear(string name, string serialNumber, double minForce, double maxForce, ADCFrontEndEeprom frontEndEeprom)
		{
			return new SensorAssembly
			{
				Disabled = true,
				Tool = GetShearTool(minForce, maxForce),
				Sensor = GetRotatingShearSensor(name, serialNumber, minForce, maxForce),
				FrontEndEeprom = frontEndEeprom
			};
		}

		static SensorAssembly GetSensorAssemblyPull(string name, string serialNumber, double minForce, double maxForce, SensorCalibrationData sensorCalibrationData, ADCFrontEndEeprom frontEndEeprom)
		{
			return new SensorAssembly
			{
				Tool = GetPullTool(minForce, maxForce),
				Sensor = GetPullSensor(name, serialNumber, minForce, maxForce, sensorCalibrationData, false),
				FrontEndEeprom = frontEndEeprom
			};
		}

		/// <summary>
		/// Uses the tweezer tool and passes hasTweezer as true to the pull sensor, and so to its
		/// axis builder.
		/// </summary>
		static SensorAssembly GetSensorAssemblyPullWithTweezer(string name, string serialNumber, double minForce, double maxForce, SensorCalibrationData sensorCalibrationData, ADCFrontEndEeprom frontEndEeprom, string serialNoCorrespondingTweezer)
		{
			return new SensorAssembly
			{
				Tool = GetToolWithTweezer(minForce, maxForce, serialNoCorrespondingTweezer),
				Sensor = GetPullSensor(name, serialNumber, minForce, maxForce, sensorCalibrationData, true),
				FrontEndEeprom = frontEndEeprom
			};
		}
		#endregion

		public static List<SensorAssembly> GetSampleRmuSensorAssemblies()
		{
			// One calibration object is created here, adjusted below and then handed to all three
			// pull assemblies.
			SensorCalibrationData sensorCalibrationDataPull = SensorCalibrationData.GetSampleSensorCalibrationData();

			ADCFrontEndEeprom frontEndEeprom;
			double minForce;

			// This first minForce serves only the calibration arithmetic below; it is reset to
			// zero before the assemblies are built.
			minForce = SiUnitsBase.FromGramForce(100.0);
			const double factorCounts2MeasurementValue_20100gf = -1.2883432e+07;
			// Numerator and constant are both negative, so factor1 is positive: minForce divided
			// by 1.2883432e+07.
			double factor1 = (0 - minForce) / factorCounts2MeasurementValue_20100gf;
			// factor0 is set so that factor1 * 3.205392e+06 + factor0 equals zero.
			double factor0 = 0 - factor1 * 3.205392e+06; // factors die vom Rechner stammen, wurden so festgelegt, dass sich f√ºr die ADC Werte der SW1040 elektronik (Nenngeber) die Messwerte von 100g bzw 20 kg ergeben
			sensorCalibrationDataPull.Factor1 = factor1;
			sensorCalibrationDataPull.Factor0 = factor0;

			// A single front-end EEPROM record is passed to all six assemblies.
			frontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, 1.0);

			minForce = 0.0;
			// Each MaxValue is 1.2 times the nominal force in the name; for example, the Pull 1
			// kgf entry gets 1.2 * FromKiloGramForce(1.0). Every entry gets a minimum force of
			// zero.
			return new List<SensorAssembly>
			{
				GetSensorAssemblyShear("Shear 100 gf", "SA", minForce, 1.2*SiUnitsBase.FromGramForce(100.0), frontEndEeprom),
				GetSensorAssemblyPull("Pull 100 gf", "S9", minForce, 1.2*SiUnitsBase.FromGramForce(100.0), sensorCalibrationDataPull, frontEndEeprom),

				GetSensorAssemblyRotatingShear("Rotating Shear 10 kgf", "012345678", minForce, 1.2*SiUnitsBase.FromKiloGramForce(10.0), frontEndEeprom),
				GetSensorAssemblyPullWithTweezer("Pull 1 kgf", "S6", minForce, 1.2*SiUnitsBase.FromKiloGramForce(1.0), sensorCalibrationDataPull, frontEndEeprom, "S1234567"),
				GetSensorAssemblyShear("Shear 200 kgf", "S7", minForce, 1.2*SiUnitsBase.FromKiloGramForce(200.0), frontEndEeprom),
				GetSensorAssemblyPull("Pull 10 kgf", "S5", minForce, 1.2*SiUnitsBase.FromKiloGramForce(10.0), sensorCalibrationDataPull, frontEndEeprom)
			};
		}
	}
}
