using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The program keeps every value in SI units (N, m, kg, s, K, J, rad); this class holds the
    /// conversion constants to and from the other units and the format strings of the unit presets.
    /// </summary>
    public static class SiUnitsBase
    {
        /// <summary>Standard gravity [m/s²].</summary>
        public const double GravitationalConstant = 9.80665;
        public const double NewtonPerKilogramForce = GravitationalConstant;
        public const double NewtonPerGramForce = GravitationalConstant / 1000.0;
        public const double TemperatureMeltingIceAt_1_Atm = 273.15;

        public const string LengthMeterFormat = "{0:n7}";
        public const string LengthMillimeterFormat = "{0:n4}";
        public const string LengthMicronFormat = "{0:n1}";
        public const string LengthInchFormat = "{0:n4}";
        public const string LengthMillFormat = "{0:n1}";
        public const string MassKiloGramFormat = "{0:n4}";
        public const string MassGramFormat = "{0:n3}";
        public const string MassMilliGramFormat = "{0:n1}";
        public const string TimeSecondsFormat = "{0:n3}";
        public const string TimeMilliSecondsFormat = "{0:n1}";
        public const string TemperatureDegreesFormat = "{0:n1}";
        public const string TemperatureFahrenheitFormat = "{0:n1}";
        public const string TemperatureKelvinFormat = "{0:n1}";
        public const string EnergyUnitJouleFormat = "{0:n4}";
        public const string EnergyUnitMilliJouleFormat = "{0:n2}";
        public const string AngleUnitDegreeFormat = "{0:n2}";
        public const string AngleUnitRadFormat = "{0:n4}";
        public const string PercentageUnitFormat = "{0:n1}";
        public const string PromilleUnitFormat = "{0:n1}";

        /// <summary>
        /// The force unit the graphs show.
        /// </summary>
        public static EnForceUnit ForceUnit { get; set; } = EnForceUnit.Newton;

        /// <summary>
        /// Number of decimals of accurate length values.
        /// </summary>
        public static int AccuracyLengthUnit { get; set; } = 1;

        public static double FromGramForce(double gramForce)
        {
            return gramForce * NewtonPerGramForce;
        }

        public static double FromKiloGramForce(double kiloGramForce)
        {
            return kiloGramForce * NewtonPerKilogramForce;
        }

        /// <summary>
        /// A mass in gram in kilogram.
        /// </summary>
        public static double FromGram(double gram)
        {
            return gram / 1000.0;
        }

        public static double RadiansFromDegrees(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double DegreesFromRadians(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}
