/*
 * Keeps a light's on state, brightness factor and calibration settings in fields, and after each
 * change Apply pushes the resulting brightness to an I2C LED driver. Initialize must run first,
 * because Apply writes to the driver it receives there. The calibration target intensity is only
 * stored, returned and saved; it never reaches the driver. SaveSettings writes a JSON snapshot of
 * the fields.
 */
using System;
using WELRORA.Lights.DimmableLightDriver.ServiceUI;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.Lights.DimmableLight.ServiceUI
{
    /// <summary>
    /// A camera light dimmed by an LED driver on the camera's I2C bus.
    /// </summary>
    public interface II2CDimmableLightServiceUi : ILight
    {
        void Initialize(string id, LightType lightType, II2CLedDriverServiceUi ledDriver);
    }

    /// <summary>
    /// The dome light hangs on driver channel 0, the coaxial light on channel 1. While the light
    /// is on, the driver gets the brightness factor, multiplied by the calibration factor when
    /// calibration is enabled; when it is off, the driver gets 0.
    /// </summary>
    public class I2CDimmableLightServiceUi : II2CDimmableLightServiceUi, IDimmer
    {
        private string _id;
        private LightType _lightType;
        private II2CLedDriverServiceUi _ledDriver;
        private bool _isOn;
        /// <summary>
        /// Both factors start at 1, so a light turned on before any Dim or calibration call runs at
        /// full brightness.
        /// </summary>
        private double _brightnessFactor = 1.0;
        private double _brightnessCalibrationFactor = 1.0;
        private double _calibrationTargetLightIntensity;
        private bool _isCalibrationEnabled;

        public void Initialize(string id, LightType lightType, II2CLedDriverServiceUi ledDriver)
        {
            _id = id;
            _lightType = lightType;
            _ledDriver = ledDriver;
        }

        public string GetId() => _id;
        public LightType GetLightType() => _lightType;
        public bool IsOn() => _isOn;
        public IDimmer GetDimmer() => this;

        public void TurnOn()
        {
            _isOn = true;
            Apply();
        }

        public void TurnOff()
        {
            _isOn = false;
            Apply();
        }

        public void Dim(double brightnessFactor)
        {
            // Clamped to 0..1 first, so 1.3 is stored as 1 and -0.2 as 0.
            _brightnessFactor = Math.Max(0, Math.Min(1, brightnessFactor));
            Apply();
        }

        public double GetCurrentBrightnessFactor() => _brightnessFactor;

        public void EnableCalibration()
        {
            _isCalibrationEnabled = true;
            Apply();
        }

        public void DisableCalibration()
        {
            _isCalibrationEnabled = false;
            Apply();
        }

        public bool IsCalibrationEnabled() => _isCalibrationEnabled;

        public void SetBrightnessCalibrationFactor(double brightnessCalibrationFactor)
        {
            // Not clamped here: a product above 1 is limited only by the driver, e.g. 0.8 times
            // 1.5 gives 1.2, which the driver sends as 255.
            _brightnessCalibrationFactor = brightnessCalibrationFactor;
            Apply();
        }

        public void SetCalibrationTargetLightIntensity(double targetLightIntensity)
        {
            _calibrationTargetLightIntensity = targetLightIntensity;
        }

        public double GetCalibrationTargetLightIntensity() => _calibrationTargetLightIntensity;

        public void SaveSettings(string filePath)
        {
            var serializer = new SerializationServiceUi();
            serializer.Initialize(SerializationType.Json);
            // HasDimmer is always saved as true, and IsOn is the stored flag, not a reading from
            // the driver.
            serializer.Serialize(filePath, new LightSettingsModel
            {
                Id = _id,
                LightType = _lightType,
                HasDimmer = true,
                IsOn = _isOn,
                CurrentDimmerBrightnessFactor = _brightnessFactor,
                CurrentBrightnessCalibrationFactor = _brightnessCalibrationFactor,
                CalibrationTargetLightIntensity = _calibrationTargetLightIntensity,
            });
        }

        private void Apply()
        {
            // Off gives 0 whatever the factors. On with calibration enabled, brightness 0.5 and
            // calibration factor 1.2 give 0.6, which the driver turns into PWM byte 153.
            double factor = !_isOn ? 0 : _isCalibrationEnabled ? _brightnessFactor * _brightnessCalibrationFactor : _brightnessFactor;
            // Dome maps to channel 0 and every other light type to channel 1. The driver's
            // returned flag is not checked, so the fields keep their new values whatever the
            // driver answers.
            _ledDriver.SetBrightness(_lightType == LightType.Dome ? 0 : 1, factor);
        }
    }
}
