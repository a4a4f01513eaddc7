/*
 * Holds one fixed lookup from a camera parameter id to the kind of value that parameter takes,
 * built once when the class is first used. Callers look an id up to learn which kind a stored text
 * value has. An id missing from the map has no entry, so TryGetValue returns false for it and the
 * indexer throws KeyNotFoundException. Only four kinds appear as values: Integer, Float, Boolean
 * and Enumeration.
 */
using System.Collections.Generic;

namespace WELRORA.NuGet.GenICam
{
    /// <summary>
    /// The value type of the parameters a camera settings file may hold. Settings files store
    /// values as text; this map says how each is read back. Ids not listed are not restored.
    /// </summary>
    public static class GenICamParameterTypeMap
    {
        /// <summary>
        /// Each id may appear only once. The collection initializer calls Add, so a second entry
        /// for the same id throws ArgumentException while the static field is initialised, and that
        /// surfaces as a TypeInitializationException on the first use of the class.
        /// GenICamParameterType has alias names, so writing Int or Double for a new entry gives the
        /// same value as Integer or Float. For example, looking up Width yields Integer and
        /// ExposureTime yields Float. The map is exposed through the read-only dictionary
        /// interface, which offers no way to add entries.
        /// </summary>
        public static readonly IReadOnlyDictionary<GenICamParameterId, GenICamParameterType> ParameterTypes =
            new Dictionary<GenICamParameterId, GenICamParameterType>
            {
                { GenICamParameterId.AcquisitionFrameRate, GenICamParameterType.Float },
                { GenICamParameterId.AcquisitionModeEx, GenICamParameterType.Enumeration },
                { GenICamParameterId.AutoBrightnessTarget, GenICamParameterType.Float },
                { GenICamParameterId.AutoExposure, GenICamParameterType.Enumeration },
                { GenICamParameterId.AutoExposureAutoAlgorithm, GenICamParameterType.Enumeration },
                { GenICamParameterId.BalanceRatioRaw, GenICamParameterType.Float },
                { GenICamParameterId.BalanceRatioSelectorGreenRaw, GenICamParameterType.Float },
                { GenICamParameterId.BalanceRatioSelectorBlueRaw, GenICamParameterType.Float },
                { GenICamParameterId.BalanceWhiteAuto, GenICamParameterType.Enumeration },
                { GenICamParameterId.BinningHorizontal, GenICamParameterType.Integer },
                { GenICamParameterId.BinningSource, GenICamParameterType.Enumeration },
                { GenICamParameterId.BinningVertical, GenICamParameterType.Integer },
                { GenICamParameterId.BlackLevel, GenICamParameterType.Float },
                { GenICamParameterId.ColorCorrectionMatrix, GenICamParameterType.Enumeration },
                { GenICamParameterId.ColorCorrectionMode, GenICamParameterType.Enumeration },
                { GenICamParameterId.DecimationHorizontal, GenICamParameterType.Integer },
                { GenICamParameterId.DecimationSource, GenICamParameterType.Enumeration },
                { GenICamParameterId.DecimationVertical, GenICamParameterType.Integer },
                { GenICamParameterId.DeviceLinkThroughputLimit, GenICamParameterType.Float },
                { GenICamParameterId.DeviceScanType, GenICamParameterType.Float },
                { GenICamParameterId.ExposureAuto, GenICamParameterType.Enumeration },
                { GenICamParameterId.ExposureTime, GenICamParameterType.Float },
                { GenICamParameterId.Gain, GenICamParameterType.Float },
                { GenICamParameterId.GainAuto, GenICamParameterType.Enumeration },
                { GenICamParameterId.GainRaw, GenICamParameterType.Float },
                { GenICamParameterId.GainRed, GenICamParameterType.Float },
                { GenICamParameterId.GainGreen, GenICamParameterType.Float },
                { GenICamParameterId.GainBlue, GenICamParameterType.Float },
                { GenICamParameterId.Height, GenICamParameterType.Integer },
                { GenICamParameterId.MockSettingBitmapFlipX, GenICamParameterType.Boolean },
                { GenICamParameterId.MockSettingBitmapFlipY, GenICamParameterType.Boolean },
                { GenICamParameterId.OffsetX, GenICamParameterType.Integer },
                { GenICamParameterId.OffsetY, GenICamParameterType.Integer },
                { GenICamParameterId.ReverseX, GenICamParameterType.Boolean },
                { GenICamParameterId.ReverseY, GenICamParameterType.Boolean },
                { GenICamParameterId.SensorShutterMode, GenICamParameterType.Float },
                { GenICamParameterId.TriggerMode, GenICamParameterType.Enumeration },
                { GenICamParameterId.TriggerSource, GenICamParameterType.Enumeration },
                { GenICamParameterId.Width, GenICamParameterType.Integer },
            };
    }
}
