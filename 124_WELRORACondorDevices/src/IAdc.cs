/*
 * Declares what a force-measuring ADC must offer. This covers setup before a measurement, starting
 * and stopping sampling, and reading back force samples, events and peak or end values. It also
 * covers nulling, and the tool-protection and difference-detection limits. Progress is reported
 * through ProgressChanged.
 */
namespace WELRORA.CondorDevices
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using WELRORA.Lib;

	public interface IAdc
	{
		event ProgressChangedEventHandler ProgressChanged;

		void Initialize();
		void UpdateState();
		/// <summary>
		/// The requested sampleFreq and the rate actually used come back separately, so code that
		/// needs the true rate must read realizedSampleFrequency.
		/// </summary>
		void InitializeADCForMeasurement(
			SensorInfo si,
			CalibrationInfoBase calibrationInfoBase,
			AdcSettings adcSettings,
			double sampleFreq, out double realizedSampleFrequency,
			double expectedForceRange,
			int sizeMovingAverageFilter, 
      bool nullAdcBeforeTest);
		void GetForceData(out List<ForceResults> measurementData, out List<MeasurementEvent> measurementEvents);
		void GetMeasurementValues(out int peakValue, out int endValue, out double peakForce, out double endForce);
		void NullADConverter();
		double GetCurrentForce(out int ADCounts);

		void ClearToolProtectionError();
		void DisableToolProtection();
		void SetToolProtectionLimitMax();
    void SetToolProtectionLimit(double forceLimit);
		void SetToolProtectionLimitRating(double sensitivity);
		void SetToolProtectionLimitToNextHigherLevel();
		/// <summary>
		/// Unlike the void SetToolProtectionLimit, this reports through its return value whether
		/// the limit was taken.
		/// </summary>
		bool TrySetToolProtectionLimit(double forceLimit);
		string GetToolProtectionLimit(out double limitInNewton);
		bool ToolProtectionActive { get; }
		void DisableDifferenceDetection();
    void SetDifferenceDetection(double valueNewton, double overtravelTime);
		void SetDifferenceDetectionRatingRelativeToCurrent(double sensitivity);
    bool IsDifferenceDetected();
    
		void StartStoringSamples();
		void StopSampling();
    void ReleaseResourcesNoLongerNeededAfterMeasurementDataRetrieved();

		void InsertCheckmarkInMeasurementData(Checkmark checkmark);

	  void RamTrigOn();
	  void RamTrigOff();
	}
}
