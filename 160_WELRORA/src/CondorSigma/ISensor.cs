/*
 * Declares what the program reads and sets on a force sensor: identity, ADC level limits, force
 * limits, the calibration and temperature calibration objects, and counters. It also covers the
 * DSP filters, screen factories and checks. Most filters are set as an enable flag plus a name for
 * each purpose. The measurement filter is also held as an IDspFilter object. Nearly every member
 * is read-write, so callers can change a sensor's configuration through this interface.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A force sensor of a sensor assembly: its identity, ranges, calibration and the filters the
    /// DSP loads for it. Forces are in newton, speeds in newton per second.
    /// </summary>
    public interface ISensor
    {
        string Name { get; set; }
        string SerialNumber { get; set; }
        /// <summary>
        /// The ADC limits are whole counts, unlike the force values below.
        /// </summary>
        int AdcLevelMin { get; set; }
        int AdcLevelMax { get; set; }
        double MaxValue { get; set; }
        /// <summary>
        /// Nullable, unlike MaxValue, so "no value set" can be told apart from zero.
        /// </summary>
        double? MaxCalValue { get; set; }
        double MaxLandingSpeed { get; set; }
        ICalibrationData CalibrationData { get; set; }
        ITemperatureCalibrationData TemperatureCalibrationData { get; set; }
        double CorrelationFactor { get; set; }
        double DeflectionConstant { get; set; }
        bool EnableFilterNullTracking { get; set; }
        string NameFilterNullTracking { get; set; }
        bool EnableFilterScreenUpdate { get; set; }
        string NameFilterScreenUpdate { get; set; }
        bool EnableFilterToolProtectAndTouchdownDetection { get; set; }
        string NameFilterToolProtectAndTouchdownDetection { get; set; }
        bool EnableFilterMeasurement { get; set; }
        /// <summary>
        /// The measurement filter is the only one held both as a filter object and by name.
        /// </summary>
        IDspFilter FilterMeasurement { get; set; }
        string NameFilterMeasurement { get; set; }
        string NameFilterCalibration { get; set; }
        /// <summary>
        /// Read-only, unlike the neighbouring limits, so callers cannot change it through this
        /// interface.
        /// </summary>
        double DefaultCollisionDetectForce { get; }
        double XTraGain { get; set; }
        TouchdownProviderType TouchdownProviderType { get; set; }
        DateTime ManufacturingDate { get; set; }
        int NrOfTests { get; set; }

        Type GetSensorType();
        /// <summary>
        /// The two sample frequencies are derived from the measurement and the calibration filter
        /// names respectively.
        /// </summary>
        double GetSampleFrequencyFromMeasurementFilterName();
        double GetSampleFrequencyFromCalibrationFilterName();
        UIElement GetUIElementSensorInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true);
        UIElement GetUIElementSensorEditProperties(IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters);
        UIElement GetUIElementSimpleCalibrationScreen(ISensorController sensorController);
        /// <summary>
        /// Returns a whole Window, not a UIElement, and receives the tester, unit, assembly and
        /// extra controls it needs from the caller.
        /// </summary>
        Window GetWindowChangeTool(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, List<UserControl> toolToCameraControls, UIElement changeTweezerControl, IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard);
        bool IsSuitableForForce(double forceLimit);
        bool IsSuitableForForceRange(double forcerange);
        /// <summary>
        /// As the parameter name says, the array starts with the lowest-order coefficient.
        /// </summary>
        void SetCalibrationValues(double[] calibrationValuesLowerOrderFirst);
        void SanityCheck(bool hasTweezer);
    }
}
