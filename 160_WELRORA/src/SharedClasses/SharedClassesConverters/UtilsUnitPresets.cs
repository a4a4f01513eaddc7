/*
 * Maps a TestResultType, through its UnitType, to the preset display settings. One method gives
 * the unit label; the other gives the number format, culture and scaling factor. Each case reads a
 * separate preset class, and in both methods any unit type without its own case falls back to the
 * force preset.
 */
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.SharedClassesConverters
{
    public static class UtilsUnitPresets
    {
        /// <summary>
        /// Dimensionless types get the fixed label "ADC"; every other listed unit type returns its
        /// preset's unit label.
        /// </summary>
        internal static string TestResultType2PresetUnit(TestResultType testResultType)
        {
            // The unit type is looked up first, so test result types that share a unit type also
            // share the same label.
            UnitType uType = TestResultUtils.TestResultType2UnitType(testResultType);
            switch (uType)
            {
                case UnitType.Dimensionless:
                    return "ADC";
                case UnitType.Length:
                    return UnitLengthPreset.Unit;
                case UnitType.Area:
                    return UnitAreaPreset.Unit;
                case UnitType.Mass:
                    return UnitMassPreset.Unit;
                case UnitType.Time:
                    return UnitTimePreset.Unit;
                case UnitType.Energy:
                    return UnitEnergyPreset.Unit;
                case UnitType.Pressure:
                    return UnitPressurePreset.Unit;
                case UnitType.ForceSlope:
                    return UnitForceSlopePreset.Unit;
                case UnitType.Percentage:
                    return UnitPercentagePreset.Unit;
                case UnitType.Custom:
                    return UnitCustomPreset.Unit;
                // Any unit type without its own case is labelled with the force unit.
                default:
                    return UnitForcePreset.Unit;
            }
        }

        /// <summary>
        /// Supplies the format, culture and factor that FormattingConverterHelper receives when a
        /// test result is shown or parsed. A case added here should also be added to
        /// TestResultType2PresetUnit, or the number and its label will come from different presets.
        /// </summary>
        public static void TestResultType2Strings(TestResultType testResultType, out string format, out System.Globalization.CultureInfo culture, out double factor)
        {
            UnitType uType = TestResultUtils.TestResultType2UnitType(testResultType);
            switch (uType)
            {          

                case UnitType.Dimensionless:
                    format = UnitTimePreset.Format;
                    culture = UnitTimePreset.Culture;
                    // Dimensionless values take a fixed factor of 1 instead of a preset factor.
                    factor = 1;
                    break;
                case UnitType.Area:
                    format = UnitAreaPreset.Format;
                    culture = UnitAreaPreset.Culture;
                    factor = UnitAreaPreset.Factor;
                    break;
                case UnitType.Length:
                    format = UnitLengthPreset.Format;
                    culture = UnitLengthPreset.Culture;
                    factor = UnitLengthPreset.Factor;
                    break;
                case UnitType.Mass:
                    format = UnitMassPreset.Format;
                    culture = UnitMassPreset.Culture;
                    factor = UnitMassPreset.Factor;
                    break;
                case UnitType.Time:
                    format = UnitTimePreset.Format;
                    culture = UnitTimePreset.Culture;
                    factor = UnitTimePreset.Factor;
                    break;
                case UnitType.Energy:
                    format = UnitEnergyPreset.Format;
                    culture = UnitEnergyPreset.Culture;
                    factor = UnitEnergyPreset.Factor;
                    break;
                case UnitType.Pressure:
                    format = UnitPressurePreset.Format;
                    culture = UnitPressurePreset.Culture;
                    factor = UnitPressurePreset.Factor;
                    break;
                case UnitType.ForceSlope:
                    format = UnitForceSlopePreset.Format;
                    culture = UnitForceSlopePreset.Culture;
                    factor = UnitForceSlopePreset.Factor;
                    break;
                case UnitType.Percentage:
                    format = UnitPercentagePreset.Format;
                    culture = UnitPercentagePreset.Culture;
                    factor = UnitPercentagePreset.Factor;
                    break;
                case UnitType.Custom:
                    format = UnitCustomPreset.Format;
                    culture = UnitCustomPreset.Culture;
                    factor = UnitCustomPreset.Factor;
                    break;
                default:
                    // Unmatched unit types take the force preset's format, culture and factor, in
                    // line with TestResultType2PresetUnit.
                    format = UnitForcePreset.Format;
                    culture = UnitForcePreset.Culture;
                    factor = UnitForcePreset.Factor;
                    break;
            }
        }
    }
}
