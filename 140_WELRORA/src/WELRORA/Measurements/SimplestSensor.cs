using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Measurements
{
    /// <summary>
    /// Do nothing sensor(the cheapest) for force measurement testcases.
    /// </summary>    
    internal class SimplestSensor : ISensor, ISupportsReportConfiguration
    {

        #region ISensor Members - settables
        /// <summary>
        /// name of the sensor. E.g. 15SS.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Serial number of the sensor if available.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The minimum adc level value that can be registered by the adc.
        /// </summary>
        public int AdcLevelMin { get; set; }
        /// <summary>
        /// The maximum adc level value that can be registered by the adc.
        /// </summary>
        public int AdcLevelMax { get; set; }

        /// <summary>
        /// The maximum value of the sensor (SVI)
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// The maximum value of the sensor that is recommended to be used for calibration (SCAL)
        /// </summary>
        public double? MaxCalValue { get; set; }

        /// <summary>
        /// The maximum allowed velocity when landing onto a sample. Used by the touchdown detection(SVEL)
        /// </summary>
        public double MaxLandingSpeed { get; set; }

        /// <summary>
        /// Data that handles the calibration of an ADC tag to a net force. (SCALIBRATION)
        /// </summary>
        public ICalibrationData CalibrationData { get; set; }

        /// <summary>
        /// Temperature Calibration Data, describes slopes and offsets for INT temperature.
        /// </summary>
        public ITemperatureCalibrationData TemperatureCalibrationData { get; set; }

        /// <summary>
        /// Experimental value regarding UPWARD deflection, when converting Adc<->Fn, v different channels.
        /// </summary>
        public double CorrelationFactor { get; set; }

        /// <summary>
        /// The constant that multiply the force signal to get deflection, only needed in calibration.
        /// For CVL sensors always 1.
        /// </summary>
        public double DeflectionConstant { get; set; }

        /// <summary>
        /// Is the null tracking filter enabled?
        /// </summary>
        public bool EnableFilterNullTracking { get; set; }

        /// <summary>
        /// Name of filter to load as the null tracking filter.
        /// </summary>
        public string NameFilterNullTracking { get; set; }

        /// <summary>
        /// Is the screenupdate filter enabled?
        /// </summary>
        public bool EnableFilterScreenUpdate { get; set; }

        /// <summary>
        /// Name of filter to load as the screenupdate filter.
        /// </summary>
        public string NameFilterScreenUpdate { get; set; }
        
        /// <summary>
        /// Is the Tool protect and touchdown filter enabled?
        /// </summary>
        public bool EnableFilterToolProtectAndTouchdownDetection { get; set; }
        
        /// <summary>
        /// Name of filter to load as the Tool protect and touchdown filter.
        /// </summary>
        public string NameFilterToolProtectAndTouchdownDetection { get; set; }

        /// <summary>
        /// Is the measurement filter enabled?
        /// </summary>
        public bool EnableFilterMeasurement { get; set; }
        
        /// <summary>
        /// The measurement filter
        /// </summary>
        public IDspFilter FilterMeasurement { get; set; }

        /// <summary>
        /// name of the DSP compatible filter for Measurement
        /// </summary>
        public string NameFilterMeasurement { get; set; }

        /// <summary>
        /// name of the DSP compatible filter for calibration filter.
        /// </summary>
        public string NameFilterCalibration { get; set; }

        /// <summary>
        /// Default collision detection force
        /// </summary>
        public double DefaultCollisionDetectForce { get; set; }

        /// <summary>
        /// Experimental value regarding position jump analysis.
        /// </summary>
        public double XTraGain { get; set; }

        /// <summary>
        /// which logic will be used to calculate touchdown detection
        /// </summary>
        public TouchdownProviderType TouchdownProviderType { get; set; }
        
        /// <summary>
        /// date and time in UTC that the sensor is manufactured
        /// </summary>
        public DateTime ManufacturingDate { get; set; }

        public int NrOfTests { get; set; }

        #endregion

        #region ISensor Members - mandatory. But will not be used.

        /// <summary>
        /// Always throws NotImplementedException, so a test using this sensor must never reach it.
        /// </summary>
        public Type GetSensorType()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws; a test that needs a sample frequency cannot use this sensor.
        /// </summary>
        public double GetSampleFrequencyFromMeasurementFilterName()
        {
            throw new NotImplementedException();
        }

        public double GetSampleFrequencyFromCalibrationFilterName()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws; the default allowEditing value has no effect here.
        /// </summary>
        public UIElement GetUIElementSensorInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
        {
            throw new NotImplementedException();
        }

        public UIElement GetUIElementSensorEditProperties(IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters)
        {
            throw new NotImplementedException();
        }

        public UIElement GetUIElementSimpleCalibrationScreen(ISensorController sensorController)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException whatever arguments are passed, including null.
        /// </summary>
        public Window GetWindowChangeTool(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, List<UserControl> toolToCameraControls, UIElement changeTweezerControl, IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The force-limit check always throws, unlike IsSuitableForForceRange below, so a test
        /// must choose which of the two checks it calls.
        /// </summary>
        public bool IsSuitableForForce(double forceLimit)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Always throws, so CalibrationData can be changed only through its setter.
        /// </summary>
        public void SetCalibrationValues(double[] calibrationValuesLowerOrderFirst)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Required by ISupportsReportConfiguration, but it always throws and writes nothing to the
        /// writer.
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws for both values of hasTweezer.
        /// </summary>
        public void SanityCheck(bool hasTweezer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always returns true, so this sensor passes any force-range check, including zero,
        /// negative and NaN ranges.
        /// </summary>
        public bool IsSuitableForForceRange(double forcerange)
        {
            return true;
        }
        #endregion
    }
}
