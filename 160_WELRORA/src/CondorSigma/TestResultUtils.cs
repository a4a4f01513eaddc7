/*
 * Each test result type is mapped first to a physical quantity (UnitType), and that quantity is
 * then mapped to a display converter and a unit string taken from the user's unit presets. Display
 * names come from one of three places: the static AutogradingCustom1/AutogradingCustom2 overrides,
 * the Description attribute on the enum member, or translated resources. These overrides are
 * shared process-wide state, read each time TestResultType2a runs. TestResultTypeClass builds on
 * TestResultType2UnitType to decide which results the force correlation factor scales.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The physical quantity of a test result, which decides its unit preset.
    /// </summary>
    public enum UnitType
    {
        /// <summary>
        /// Force is the first member, so default(UnitType) is Force.
        /// </summary>
        Force,
        Dimensionless,
        Length,
        Area,
        Angle,
        Mass,
        Time,
        Energy,
        Pressure,
        ForceSlope,
        Percentage,
        Torque,
        /// <summary>
        /// Custom belongs to the TestResultType.Custom result and has its own unit preset, separate
        /// from the Custom1 to Custom9 autograding results.
        /// </summary>
        Custom,
    }

    /// <summary>
    /// Names, quantities and units of the test result types.
    /// </summary>
    public static class TestResultUtils
    {
        /// <summary>
        /// Names of the first two autograding results, shown for Custom1 and Custom2 when set.
        /// </summary>
        public static string AutogradingCustom1 { get; set; }
        /// <summary>
        /// Static and shared by all callers. A null or empty value makes TestResultType2a fall back
        /// to the Description attribute.
        /// </summary>
        public static string AutogradingCustom2 { get; set; }

        /// <summary>
        /// Any result type not listed in a case reaches the default branch, so a new TestResultType
        /// member counts as a Force unless it gets its own case here.
        /// </summary>
        public static UnitType TestResultType2UnitType(TestResultType testResultType)
        {
            switch (testResultType)
            {
                case TestResultType.EnergyPeakValue:
                case TestResultType.EnergyEndValue:
                    return UnitType.Energy;
                case TestResultType.Distance:
                case TestResultType.Width:
                case TestResultType.Height:
                    return UnitType.Length;
                case TestResultType.Area:
                    return UnitType.Area;
                case TestResultType.Angle:
                    return UnitType.Angle;
                case TestResultType.ADCAvgValue:
                case TestResultType.ADCAvgTempValue:
                    return UnitType.Dimensionless;
                case TestResultType.Pressure:
                    return UnitType.Pressure;
                case TestResultType.ForceSlope:
                    return UnitType.ForceSlope;
                case TestResultType.Percentage:
                    return UnitType.Percentage;
                case TestResultType.Torque:
                    return UnitType.Torque;
                // Only the plain Custom type gets UnitType.Custom; Custom1 to Custom9 fall through
                // to the default branch.
                case TestResultType.Custom:
                    return UnitType.Custom;
                default:
                    // The autograding results (Custom1 to Custom9) are percentages of the graded
                    // area; everything else is a force.
                    if (testResultType >= TestResultType.Custom1 && testResultType <= TestResultType.Custom9)
                        return UnitType.Percentage;
                    // The force fallback covers types such as ForcePeakValue and ForceAvgValue,
                    // and also ForceGaugeForce, which TestTypeSupportsCorrelationFactor excludes
                    // separately.
                    return UnitType.Force;
            }
        }

        /// <summary>
        /// The converter that shows a value of the quantity in the user's unit.
        /// </summary>
        public static IValueConverter TestUnitTypeToConverter(UnitType unitType)
        {
            // Every call returns a new converter. PresetConverter reads its preset through
            // lambdas, so a preset changed after the binding was created still takes effect at the
            // next conversion.
            switch (unitType)
            {
                case UnitType.Length: return new FormatterLengthToUserPreference();
                case UnitType.Area: return new FormatterAreaToUserPreference();
                case UnitType.Angle: return new FormatterAngleToUserPreference();
                case UnitType.Mass: return new FormatterMassToUserPreference();
                case UnitType.Time: return new FormatterTimeToUserPreference();
                case UnitType.Percentage: return new FormatterPercentageToUserPreference();
                case UnitType.Energy: return new PresetConverter(() => UnitEnergyPreset.Format, () => UnitEnergyPreset.Culture, () => UnitEnergyPreset.Factor);
                case UnitType.Pressure: return new PresetConverter(() => UnitPressurePreset.Format, () => UnitPressurePreset.Culture, () => UnitPressurePreset.Factor);
                case UnitType.ForceSlope: return new PresetConverter(() => UnitForceSlopePreset.Format, () => UnitForceSlopePreset.Culture, () => UnitForceSlopePreset.Factor);
                case UnitType.Torque: return new PresetConverter(() => UnitTorquePreset.Format, () => UnitTorquePreset.Culture, () => UnitTorquePreset.Factor);
                case UnitType.Custom: return new PresetConverter(() => UnitCustomPreset.Format, () => UnitCustomPreset.Culture, () => UnitCustomPreset.Factor);
                // Counts are shown with one decimal in the current culture, and the factor 1.0
                // leaves the value unscaled.
                case UnitType.Dimensionless: return new PresetConverter(() => "{0:n1}", () => CultureInfo.CurrentCulture, () => 1.0);
                // Force, together with any value without its own case, uses the force preset
                // converter.
                default: return new FormatterForceToUserPreference();
            }
        }

        /// <summary>
        /// This must stay in step with TestUnitTypeToConverter so the unit label matches the way
        /// the value is formatted; for example, Dimensionless pairs the "{0:n1}" converter with
        /// "AD".
        /// </summary>
        public static string TestUnitTypeToUnit(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Length: return UnitLengthPreset.Unit;
                case UnitType.Area: return UnitAreaPreset.Unit;
                case UnitType.Angle: return UnitAnglePreset.Unit;
                case UnitType.Mass: return UnitMassPreset.Unit;
                case UnitType.Time: return UnitTimePreset.Unit;
                case UnitType.Energy: return UnitEnergyPreset.Unit;
                case UnitType.Pressure: return UnitPressurePreset.Unit;
                case UnitType.ForceSlope: return UnitForceSlopePreset.Unit;
                case UnitType.Percentage: return UnitPercentagePreset.Unit;
                case UnitType.Torque: return UnitTorquePreset.Unit;
                case UnitType.Custom: return UnitCustomPreset.Unit;
                // Dimensionless is chosen for the ADC average results, which are raw AD counts,
                // hence the "AD" label.
                case UnitType.Dimensionless: return "AD";
                default: return UnitForcePreset.Unit;
            }
        }

        /// <summary>
        /// The display name of a result type: its description, or for Custom1 and Custom2 the
        /// autograding result name when one is set.
        /// </summary>
        public static string TestResultType2a(this TestResultType testResultType)
        {
            // The autograding names override only Custom1 and Custom2; the other custom results
            // always use their description.
            if (testResultType == TestResultType.Custom1 && !string.IsNullOrEmpty(AutogradingCustom1))
                return AutogradingCustom1;
            if (testResultType == TestResultType.Custom2 && !string.IsNullOrEmpty(AutogradingCustom2))
                return AutogradingCustom2;
            // For a value that is not a declared member, ToString gives a number, GetField returns
            // null, and the null-conditional chain falls back to that number string.
            var field = typeof(TestResultType).GetField(testResultType.ToString());
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? testResultType.ToString();
        }

        /// <summary>
        /// The value of the first result of the type; NaN when there is none.
        /// </summary>
        public static double GetTestResult(IEnumerable<ITestResult> testResults, TestResultType testResultType)
        {
            // A null collection also yields NaN. Only the first match counts, and later results of
            // the same type are ignored.
            var result = testResults?.FirstOrDefault(r => r.TestResultType == testResultType);
            // NaN keeps a missing result apart from a real 0, and every comparison with NaN is
            // false.
            return result != null ? result.Value : double.NaN;
        }

        /// <summary>
        /// Formats with a unit preset read at conversion time.
        /// </summary>
        private sealed class PresetConverter : IValueConverter
        {
            /// <summary>
            /// Delegates rather than values, so Format, Culture and Factor are read again at each
            /// Convert and ConvertBack.
            /// </summary>
            private readonly Func<string> _format;
            private readonly Func<CultureInfo> _culture;
            private readonly Func<double> _factor;

            public PresetConverter(Func<string> format, Func<CultureInfo> culture, Func<double> factor)
            {
                _format = format;
                _culture = culture;
                _factor = factor;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null value shows as empty text. Any value that is not a double returns
                // UnsetValue, which makes a WPF binding use its fallback value.
                if (value == null) { return string.Empty; }
                if (value is double d)
                    return FormattingConverterHelper.Convert(d, targetType, _format(), _culture(), _factor());
                return System.Windows.DependencyProperty.UnsetValue;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return FormattingConverterHelper.ConvertBack(value as string, targetType, _format(), _culture(), _factor());
            }
        }
    }

    /// <summary>
    /// Rules that depend on the kind of a test result.
    /// </summary>
    public static class TestResultTypeClass
    {
        /// <summary>
        /// True for results measured with the force sensor (forces and what is derived from them),
        /// which the sensor's force correlation factor scales; false for distances, counts,
        /// external gauge readings, percentages and other quantities.
        /// </summary>
        public static bool TestTypeSupportsCorrelationFactor(TestResultType testResultType)
        {
            // ForceGaugeForce maps to UnitType.Force but is read from an external gauge, so it is
            // excluded before the unit-type check.
            if (testResultType == TestResultType.ForceGaugeForce)
                return false;
            // Energy, pressure, force slope and torque are all derived from the measured force, so
            // they scale with it; Length, Area, Angle, Percentage, Dimensionless and Custom do
            // not.
            switch (TestResultUtils.TestResultType2UnitType(testResultType))
            {
                case UnitType.Force:
                case UnitType.Energy:
                case UnitType.Pressure:
                case UnitType.ForceSlope:
                case UnitType.Torque:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The name of a result type in the user's language where a translation exists, otherwise
        /// its display name.
        /// </summary>
        public static string TestResultTypeToTranslatableString(TestResultType testResultType)
        {
            // Only the listed types have a translation. All others, including Custom1 and Custom2,
            // go through TestResultType2a, so autograding names still apply to them.
            switch (testResultType)
            {
                case TestResultType.ForcePeakValue: return SharedClasses.Resources.Peak_force;
                case TestResultType.ForceEndValue: return SharedClasses.Resources.End_force;
                case TestResultType.EnergyPeakValue: return SharedClasses.Resources.Peak_energy;
                case TestResultType.EnergyEndValue: return SharedClasses.Resources.End_energy;
                case TestResultType.Distance: return SharedClasses.Resources.Distance;
                case TestResultType.ForceAvgValue: return SharedClasses.Resources.Average_force;
                case TestResultType.Pressure: return SharedClasses.Resources.Pressure;
                case TestResultType.ForceSlope: return SharedClasses.Resources.Slope;
                case TestResultType.Percentage: return SharedClasses.Resources.Percentage;
                case TestResultType.Torque: return SharedClasses.Resources.Torque;
                case TestResultType.Width: return SharedClasses.Resources.Width;
                case TestResultType.Height: return SharedClasses.Resources.Height;
                case TestResultType.Area: return SharedClasses.Resources.Area;
                case TestResultType.Angle: return SharedClasses.Resources.Angle;
                default: return testResultType.TestResultType2a();
            }
        }
    }
}
