using System;
using System.Globalization;
using System.Text.RegularExpressions;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods.Helpers
{
    /// <summary>
    /// Reads the line a force gauge sends for one reading, e.g. " 12.34 N", "-0.456 kgf" or
    /// "3.2lbf": a number (invariant culture) and optionally its unit. A line without a unit is
    /// taken as newton.
    /// </summary>
    public static class MeasurementStringParserHelper
    {
        private const double NewtonPerPoundForce = 4.4482216152605;
        private const double NewtonPerOunceForce = NewtonPerPoundForce / 16.0;

        private static readonly Regex reading = new Regex(@"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*([A-Za-z]*)\s*$");

        /// <summary>
        /// The reading in newton; a line that is no reading throws FormatException.
        /// </summary>
        public static double RawMeasurementStringToNewtonValue(string rawMeasurement)
        {
            var match = reading.Match(rawMeasurement ?? string.Empty);
            if (!match.Success)
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no force gauge reading", rawMeasurement));

            var value = double.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            switch (match.Groups[2].Value.ToLowerInvariant())
            {
                case "":
                case "n":
                    return value;
                case "mn":
                    return value * 1e-3;
                case "kn":
                    return value * 1e3;
                case "g":
                case "gf":
                    return value * SiUnitsBase.NewtonPerGramForce;
                case "kg":
                case "kgf":
                    return value * SiUnitsBase.NewtonPerKilogramForce;
                case "lb":
                case "lbf":
                    return value * NewtonPerPoundForce;
                case "oz":
                case "ozf":
                    return value * NewtonPerOunceForce;
                default:
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown force unit '{0}' in '{1}'", match.Groups[2].Value, rawMeasurement));
            }
        }
    }
}
