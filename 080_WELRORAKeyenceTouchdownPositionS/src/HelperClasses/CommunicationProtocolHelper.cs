/*
 * Holds two parts of the sensor protocol. One maps KeyenceDataNumberEnum values to the three-digit
 * data-number strings that response parsing compares against. The other converts distances between
 * metres and the device's integer units of 100 nanometres.
 */
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.UtilsManaged45;

namespace WELRORA.Keyence.TouchdownPositionSensor.HelperClasses
{
    internal static class CommunicationProtocolHelper
    {
        /// <summary>
        /// 1 m is 10,000,000 steps of 100 nm, so this factor scales in both directions.
        /// </summary>
        private const double _hundredsOfNanoMeterPerMeter = 10000000;

        internal static string KeyenceDataNumberEnumToString(KeyenceDataNumberEnum keyenceDataNumber)
        {
            // None and any unmapped value yield an empty string, which never equals a token taken
            // from a data-number field.
            return keyenceDataNumber switch
            {
                KeyenceDataNumberEnum.PerformPresetRequest => "001",
                KeyenceDataNumberEnum.Bank0_HighSetting => "065",
                KeyenceDataNumberEnum.Bank0_PresetValue => "067",
                KeyenceDataNumberEnum.ProductName => "200",
                KeyenceDataNumberEnum.SeriesVersion => "216",
                KeyenceDataNumberEnum.None => string.Empty,
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Example: 0.001 m times 1e7 gives 10000 units; the result is not rounded, so fractional
        /// units pass through.
        /// </summary>
        internal static double MetersToInternalUnits(double triggerDistanceInM)
        {
            double triggerDistanceIn100nm = triggerDistanceInM * _hundredsOfNanoMeterPerMeter;

            return triggerDistanceIn100nm;
        }

        /// <summary>
        /// Reverses MetersToInternalUnits, so the result is in metres. Example: 25000 units divided
        /// by 1e7 gives 0.0025 m.
        /// </summary>
        internal static double InternalUnitsToMeters(double triggerDistanceInUnits)
        {
            double triggerDistanceInNanoMeter = triggerDistanceInUnits / _hundredsOfNanoMeterPerMeter;

            return triggerDistanceInNanoMeter;
        }
    }
}
