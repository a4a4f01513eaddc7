namespace WELRORA.NuGet.Lights.Common
{
    /// <summary>
    /// Where a light sits on a camera: the coaxial light shines through the lens, the dome light
    /// around the object.
    /// </summary>
    public enum LightType
    {
        Coaxial,
        Dome,
    }

    /// <summary>
    /// A camera light that can be switched; a dimmable one also has a dimmer (else null).
    /// </summary>
    public interface ILight
    {
        string GetId();
        LightType GetLightType();
        bool IsOn();
        void TurnOn();
        void TurnOff();
        IDimmer GetDimmer();

        /// <summary>
        /// Writes the light's <see cref="LightSettingsModel"/> to the file.
        /// </summary>
        void SaveSettings(string filePath);
    }

    /// <summary>
    /// The brightness of a dimmable light as a factor from 0 (off) to 1 (full). With calibration
    /// enabled the factor is multiplied by the brightness calibration factor, so that lights of
    /// different strength give the same target intensity.
    /// </summary>
    public interface IDimmer
    {
        void Dim(double brightnessFactor);
        double GetCurrentBrightnessFactor();
        void EnableCalibration();
        void DisableCalibration();
        bool IsCalibrationEnabled();
        void SetBrightnessCalibrationFactor(double brightnessCalibrationFactor);
        void SetCalibrationTargetLightIntensity(double targetLightIntensity);
        double GetCalibrationTargetLightIntensity();
    }

    /// <summary>
    /// The stored state of a light.
    /// </summary>
    public class LightSettingsModel
    {
        public string Id { get; set; }
        public LightType LightType { get; set; }
        public bool HasDimmer { get; set; }
        public bool IsOn { get; set; }
        public double CurrentDimmerBrightnessFactor { get; set; }
        public double CurrentBrightnessCalibrationFactor { get; set; } = 1.0;
        public double CalibrationTargetLightIntensity { get; set; }
    }
}
