/*
 * Chooses clamp-current calibration settings for a sensor from its maximum value by comparing it
 * against thresholds converted from kilogram-force. Every return path builds a new instance, so a
 * caller may change the result without affecting others.
 */
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits {
	public class ShearheightClampCurrentCalibrationProcessParameters : SimpleINotifyPropertyChangedImplementation {
		public double InitialClampCurrent { get; set; }
		public double MaxClampCurrent { get; set; }
		public double CurrentStep { get; set; }
		public double CurrentSafetyMargin { get; set; }
		public int MaxDifferenceTouchdownSensorOutput { get; set; }
		public double TouchdownForceLimitAsFractionOfMaxValue { get; set; }

		/// <summary>
		/// Bands are tested from smallest upward and the first match wins, so their order matters.
		/// For example, 150 kgf fails the 100 kgf test and takes the 200 kgf band: max current 1.8,
		/// margin 0.25, touchdown fraction 0.04.
		/// </summary>
		public static ShearheightClampCurrentCalibrationProcessParameters GetParameters(double maxValue) {
			// Only this boundary is inclusive: exactly 1 kgf lands here, while exactly 10, 100 or
			// 200 kgf each fall to the next band.
			if (maxValue <= SiUnitsBase.FromKiloGramForce(1)) {
				return new ShearheightClampCurrentCalibrationProcessParameters {
					InitialClampCurrent = 0.15, 
					MaxClampCurrent = 0.8, 
					CurrentStep = 0.05, 
					CurrentSafetyMargin = 0.1, 
					MaxDifferenceTouchdownSensorOutput = 9, 
					TouchdownForceLimitAsFractionOfMaxValue = 0.2
				};
			}
			
			// Returns the same values as the band above; only the upper bound differs.
			if (maxValue < SiUnitsBase.FromKiloGramForce(10)) {
				return new ShearheightClampCurrentCalibrationProcessParameters {
					InitialClampCurrent = 0.15, 
					MaxClampCurrent = 0.8, 
					CurrentStep = 0.05, 
					CurrentSafetyMargin = 0.1, 
					MaxDifferenceTouchdownSensorOutput = 9, 
					TouchdownForceLimitAsFractionOfMaxValue = 0.2
				};
			}
			
			if (maxValue < SiUnitsBase.FromKiloGramForce(100)) {
				return new ShearheightClampCurrentCalibrationProcessParameters {
					InitialClampCurrent = 0.2, 
					MaxClampCurrent = 1.5, 
					CurrentStep = 0.05, 
					CurrentSafetyMargin = 0.1, 
					MaxDifferenceTouchdownSensorOutput = 9, 
					TouchdownForceLimitAsFractionOfMaxValue = 0.2
				};
			}
			if (maxValue < SiUnitsBase.FromKiloGramForce(200)) {
				return new ShearheightClampCurrentCalibrationProcessParameters {
					InitialClampCurrent = 0.2, 
					MaxClampCurrent = 1.8, 
					CurrentStep = 0.05, 
					CurrentSafetyMargin = 0.25, 
					MaxDifferenceTouchdownSensorOutput = 11, 
					TouchdownForceLimitAsFractionOfMaxValue = 0.04
				};
			}
			
			// Every value of 200 kgf and above gets the highest current ceiling, the widest safety
			// margin and the smallest touchdown fraction.
			return new ShearheightClampCurrentCalibrationProcessParameters {
				InitialClampCurrent = 0.2, 
				MaxClampCurrent = 2, 
				CurrentStep = 0.05, 
				CurrentSafetyMargin = 0.3, 
				MaxDifferenceTouchdownSensorOutput = 13, 
				TouchdownForceLimitAsFractionOfMaxValue = 0.025
			};
		}
	}
}
