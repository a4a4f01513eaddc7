/*
 * Converts SI values into display units and strings, and picks a display quantity for a value from
 * its size. SiUnits turns newtons, meters and speeds into gram-force, inches and formatted text,
 * and maps unit enums to their symbols. BackwardCompatibleParsers reads unit names from strings
 * and falls back to a fixed default unit when parsing fails. UnitQuantity compares SI inputs
 * against fixed thresholds, calling SiUnits for the gram-force and inch conversions. It then
 * supplies the decimal count, the label and the list of selectable quantities for each quantity.
 */
using System;
using System.Globalization;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    //http://physics.nist.gov/cuu/Units/units.html

    /// <summary>
    /// static class describing how SI units in this framework
    /// are expected to be interpreted and handled in string formatting and parsing
    /// </summary>
    public static class SiUnits
    {
        //conversion to SI units!

        public static double SINewtontoGramForce(double value)
        {
            // Dividing by the newtons-per-gram-force constant from SiUnitsBase gives gram-force.
            // GetForceUnitQuantity and GetMassUnitQuantity both compare this result against 20 and
            // 2000.
            return value / SiUnitsBase.NewtonPerGramForce;
        }

        public static double SIMetertoInch(double value)
        {
            // 39.37007874015748 is the number of inches in one meter (1 / 0.0254), so 0.0254 m
            // gives 1.0 inch.
            return value * 39.37007874015748;
        }

        public static string forceToString(double forceInNewton)
        {
            const double min = 0.01;

            // Dividing by 0.01 multiplies by 100, and that figure is printed as the gram-force
            // estimate, so 5 N gives 500 and the text "5.0 [N] ( ≈ 500 [gf])".
            double value = forceInNewton / min;

            // From 100 N up the estimate switches to kgf: 150 N gives 15000, which is divided by
            // 1000 to print "150.0 [N] ( ≈ 15 [kgf])".
            if (value >= 10000.0)
            {
                //return as kgf
                return string.Format(CultureInfo.InvariantCulture, @"{0:F1} [N] ( ≈ {1:F0} [kgf])", forceInNewton,
                                     value / 1000.0);
            }
            return string.Format(CultureInfo.InvariantCulture, @"{0:F1} [N] ( ≈ {1:F0} [gf])", forceInNewton, value);
        }

        public static string speedToString(double speed)
        {
            // The factors 1e6 and 1000 treat the input as meters per second. Magnitudes below
            // 0.0001 (0.1 mm/s) are shown in µm/s, so 0.00005 prints as "  50.00 [µm/s]",
            // right-aligned to seven characters.
            if (Math.Abs(speed) < 0.0001)
            {
                return string.Format(CultureInfo.InvariantCulture, @"{0,7:F2} [µm/s]",
                                     1e6*speed);
            }
            // Every other speed is multiplied by 1000, so 0.25 prints as " 250.00 [mm/s]".
            return string.Format(CultureInfo.InvariantCulture, @"{0,7:F2} [mm/s]", 1000.0*speed);
        }

        public static String UnitToString(EnPercentageUnit unit)
        {
            switch (unit)
            {
            case EnPercentageUnit.percentage:
                    return "%";
            case EnPercentageUnit.promille:
                    return "‰";
            }
            // Values outside the two named members also give "%".
            return "%";
        }

        public static String UnitToString(EnEnergyUnit unit)
        {
            // For these unit types the enum member name is itself the displayed symbol.
            return unit.ToString();
        }

        public static String UnitToString(EnForceUnit unit)
        {
            return unit.ToString();
        }

        public static String UnitToString(EnLengthUnit unit)
        {
            return unit.ToString();
        }

        public static String UnitToString(EnMassUnit unit)
        {
            return unit.ToString();
        }

        public static String UnitToString(EnTimeUnit unit)
        {
            return unit.ToString();
        }

        public static String UnitToString(EnAngleUnit unit)
        {
            // Only degree gets a symbol; any other angle unit shows its member name.
            if (unit == EnAngleUnit.degree)
            {
                    return "°";
            }
            return unit.ToString();
        }

        public static String UnitToString(EnTemperatureUnit unit)
        {
            switch (unit)
            {
                case EnTemperatureUnit.degreesC:
                    return "°C";
                case EnTemperatureUnit.degreesF:
                    return "°F";
                // Any other temperature unit, such as K, shows its member name.
                default:
                    return unit.ToString();
            }
        }
    }

    /// <summary>
    /// Turns unit strings into enums by trying Enum.TryParse first, which needs an exact,
    /// case-sensitive member name or a number, and falling back to a fixed default when that fails.
    /// </summary>
    public static class BackwardCompatibleParsers
    {
        public static EnMassUnit s2EnMassUnit(string s)
        {
            EnMassUnit parsedMassUnit;
            if (Enum.TryParse(s, out parsedMassUnit))
            {
                return parsedMassUnit;
            }
            // Any string that fails to parse, "Kg" included, yields kg.
            return s == "Kg" ? EnMassUnit.kg : EnMassUnit.kg; //kg is the default
        }

        public static EnForceUnit s2EnForceUnit(string s)
        {
            EnForceUnit parsedForceUnit;
            if (Enum.TryParse(s, out parsedForceUnit))
            {
                return parsedForceUnit;
            }
            // Any string that fails to parse yields gf; a null s fails TryParse and then throws at
            // ToLower.
            return s.ToLower() == "gf" ? EnForceUnit.gf : EnForceUnit.gf; //gf is the default
        }

        public static EnTemperatureUnit s2TemperatureUnit(string s)
        {
            // ToUpper runs before parsing, so a null s throws here.
            string upperCase = s.ToUpper();
            EnTemperatureUnit parsedTemperatureUnit;
            if (Enum.TryParse(s, out parsedTemperatureUnit))
            {
                return parsedTemperatureUnit;
            }
            // Among unparsed strings only "f" or "F" maps to degreesF; anything else, such as "C"
            // or "°C", gives degreesC.
            return upperCase.Equals("F") ? EnTemperatureUnit.degreesF : EnTemperatureUnit.degreesC; //°C is the default
        }
    }

    /// <summary>
    /// Chooses a display quantity by comparing a value against fixed thresholds, and provides each
    /// quantity's decimals, label and the choices offered for a unit preference.
    /// </summary>
    public static class UnitQuantity
    {
        /// <summary>
        /// Determines the quantity in which an angle is displayed.
        /// </summary>
        /// <param name="angleunit"></param>
        /// <returns></returns>
        public static EnUnitQuantity GetAngleUnitQuantity(EnAngleUnit angleunit)
        {
            // Any angle unit other than degree is shown in rad.
            return angleunit == EnAngleUnit.degree ? EnUnitQuantity.degree : EnUnitQuantity.rad; //default behavior
        }

        public static EnUnitQuantity GetEnergyUnitQuantity(double lowerfail)
        {
            // The threshold is 1 J in magnitude, so -0.5 gives mJ and 2.5 gives J.
            return (Math.Abs(lowerfail) < 1)
                       ? EnUnitQuantity.mJ //Convert in mJ
                       : EnUnitQuantity.J; //Convert in J
        }

        public static EnUnitQuantity GetForceUnitQuantity(EnForceUnit forceunit, double lowerfail)
        {
            // Taking the absolute value first lets a negative limit pick the same quantity as its
            // positive counterpart.
            lowerfail = Math.Abs(lowerfail);
            if (forceunit == EnForceUnit.gf)
            {
                // In gram-force mode a value below 20 gf shows mgf and a value from 2000 gf up
                // shows kgf. Anything from 20 gf up to 2000 gf stays in gf.
                if (SiUnits.SINewtontoGramForce(lowerfail) < 20.0)
                {
                    return EnUnitQuantity.mgf; //Convert in mgf
                }
                if (SiUnits.SINewtontoGramForce(lowerfail) >= 2000.0)
                {
                    return EnUnitQuantity.kgf; //Convert in kgf
                }
                //SINewtonToGramForce(lowerfail) < 2000 && SINewtonToGramForce(lowerfail) >= 20
                return EnUnitQuantity.gf; //leave in gf
            }
            //forceunit != EnForceUnit.gf
            if (lowerfail < 2.0)
            {
                // Any unit other than gf is treated as newtons. Below 2 N gives cN, from 200 N up
                // gives kN, and 2 N up to 200 N stays N; mN is never chosen here.
                return EnUnitQuantity.cN; //Convert in cN
            }
            if (lowerfail >= 200.0)
            {
                return EnUnitQuantity.kN; //Convert in kN
            }
            //forceunit != EnForceUnit.gf && >= 2.0 && < 200.0
            return EnUnitQuantity.N; //leave in N
        }

        public static EnUnitQuantity GetLengthUnitQuantity(EnLengthUnit lengthunit, double lowerfail)
        {
            if (lengthunit == EnLengthUnit.inch)
            {
                // The input is in meters and 0.0254 m converts to exactly 1 inch. Anything shorter
                // gives mil, negatives included, as no absolute value is taken.
                if (SiUnits.SIMetertoInch(lowerfail) < 1.0)
                {
                    return EnUnitQuantity.mil; //Convert in mil
                }
                //SIMeterToInch(lowerfail) >=1
                return EnUnitQuantity.inch;
            }
            //lengthunit == EnLengthUnit.mm)
            {
                // Every unit other than inch lands here. Below 1 mm gives um, from 1 mm up to 1 m
                // gives mm, and 1 m or more gives m.
                if (lowerfail < 0.001)
                {
                    return EnUnitQuantity.um; //Convert in um
                }
                if (lowerfail < 1.0)
                {
                    return EnUnitQuantity.mm; //Convert in mm
                }
                //lowerfail >= 1
                return EnUnitQuantity.m;
            }
        }

        public static EnUnitQuantity GetMassUnitQuantity(double lowerfail)
        {
            // The input goes through the newton to gram-force conversion, and the 20 and 2000
            // thresholds then pick mg, g or kg. No absolute value is taken, so negatives give mg.
            var anewtonTogramForce = SiUnits.SINewtontoGramForce(lowerfail);
            if (anewtonTogramForce < 20.0)
            {
                return EnUnitQuantity.mg;//mg;
            }
            else if (anewtonTogramForce < 2000.0)
            {
                return EnUnitQuantity.g;//g;
            }
            return EnUnitQuantity.kg;//kg;
        }

        public static EnUnitQuantity GetTemperatureUnitQuantity(EnTemperatureUnit temperatureunit)
        {
            switch (temperatureunit)
            {
                case EnTemperatureUnit.K:
                    return EnUnitQuantity.K;
                case EnTemperatureUnit.degreesF:
                    return EnUnitQuantity.degreesF;
            }
            // degreesC and any unlisted unit give degreesC.
            return EnUnitQuantity.degreesC;
        }

        public static EnUnitQuantity GetTimeUnitQuantity(double lowerfail)
        {
            // The input is in seconds, so 0.5 gives ms and 1.0 gives s.
            if (lowerfail < 1.0)
            {
                return EnUnitQuantity.ms; //Convert in ms
            }
            //lowerfail >= 1s
            return EnUnitQuantity.s; //leave in s
        }

        public static int GetDecimalsforUnitQuantity(EnUnitQuantity quantity)
        {
            // Quantities without a case here, such as mN, fall through to 0 decimals.
            switch (quantity)
            {
                case EnUnitQuantity.degreesC:
                    return 1;
                case EnUnitQuantity.cN:
                    return 2;
                case EnUnitQuantity.degree:
                    return 2;
                case EnUnitQuantity.degreesF:
                    return 1;
                case EnUnitQuantity.g:
                    return 4;
                case EnUnitQuantity.gf:
                    return 2;
                case EnUnitQuantity.inch:
                    return 4;
                case EnUnitQuantity.J:
                    return 6;
                case EnUnitQuantity.K:
                    return 1;
                case EnUnitQuantity.kg:
                    return 7;
                case EnUnitQuantity.kgf:
                    return 5;
                case EnUnitQuantity.kN:
                    return 6;
                case EnUnitQuantity.m:
                    return 7;
                case EnUnitQuantity.meterPerSec:
                    return 2;
                case EnUnitQuantity.mg:
                    return 1;
                case EnUnitQuantity.mgf:
                    return 1;
                case EnUnitQuantity.mil:
                    return 1;
                case EnUnitQuantity.mJ:
                    return 3;
                case EnUnitQuantity.mm:
                    return 4;
                case EnUnitQuantity.ms:
                    return 1;
                case EnUnitQuantity.N:
                    return 4;
                case EnUnitQuantity.rad:
                    return 5;
                case EnUnitQuantity.s:
                    return 4;
                case EnUnitQuantity.um:
                    return 1;
                default:
                    return 0;
            }
        }


        public static string UnitQuantityToString(EnUnitQuantity quantity)
        {
            // Most quantities display as their member name. degreesC, degree, degreesF,
            // meterPerSec and um get symbols, and unlisted values give an empty string.
            switch (quantity)
            {
                case EnUnitQuantity.degreesC:
                    return "°C";
                case EnUnitQuantity.mN:
                    return quantity.ToString();
                case EnUnitQuantity.cN:
                    return quantity.ToString();
                case EnUnitQuantity.degree:
                    return "°";
                case EnUnitQuantity.degreesF:
                    return "°F";
                case EnUnitQuantity.g:
                    return quantity.ToString();
                case EnUnitQuantity.gf:
                    return quantity.ToString();
                case EnUnitQuantity.inch:
                    return quantity.ToString();
                case EnUnitQuantity.J:
                    return quantity.ToString();
                case EnUnitQuantity.K:
                    return quantity.ToString();
                case EnUnitQuantity.kg:
                    return quantity.ToString();
                case EnUnitQuantity.kgf:
                    return quantity.ToString();
                case EnUnitQuantity.kN:
                    return quantity.ToString();
                case EnUnitQuantity.m:
                    return quantity.ToString();
                case EnUnitQuantity.meterPerSec:
                    return "m/s";
                case EnUnitQuantity.mg:
                    return quantity.ToString();
                case EnUnitQuantity.mgf:
                    return quantity.ToString();
                case EnUnitQuantity.mil:
                    return quantity.ToString();
                case EnUnitQuantity.mJ:
                    return quantity.ToString();
                case EnUnitQuantity.mm:
                    return quantity.ToString();
                case EnUnitQuantity.ms:
                    return quantity.ToString();
                case EnUnitQuantity.N:
                    return quantity.ToString();
                case EnUnitQuantity.rad:
                    return quantity.ToString();
                case EnUnitQuantity.s:
                    return quantity.ToString();
                case EnUnitQuantity.um:
                    return "µm";
                default:
                    return "";
            }
        }

        public static Array GetEnergyQuantities(Type type)
        {
            // The Get...Quantities methods return boxed EnUnitQuantity values from smallest to
            // largest. These are the same sets the matching Get...UnitQuantity picks from, except
            // for force, where mN is listed but never chosen automatically.
            return new object[] {EnUnitQuantity.mJ, EnUnitQuantity.J};
        }

        public static Array GetForceQuantities(Type type, EnForceUnit forceunit)
        {
            object[] forcearray;
            // The gf preference offers the gram-force series; every other force unit offers the
            // newton series.
            if (forceunit == EnForceUnit.gf)
            {
                forcearray = new object[]
                             {
                                 EnUnitQuantity.mgf, EnUnitQuantity.gf, EnUnitQuantity.kgf
                             };
            }
            else
            {
                forcearray = new object[]
                             {EnUnitQuantity.mN, EnUnitQuantity.cN, EnUnitQuantity.N, EnUnitQuantity.kN};
            }
            return forcearray;
        }

        public static Array GetLengthQuantities(Type type, EnLengthUnit lengthunit)
        {
            object[] lengtharray;
            // Only inch gives imperial choices; any other length unit offers um, mm and m.
            if (lengthunit == EnLengthUnit.inch)
            {
                lengtharray = new object[] {EnUnitQuantity.mil, EnUnitQuantity.inch};
            }
            else
            {
                lengtharray = new object[] {EnUnitQuantity.um, EnUnitQuantity.mm, EnUnitQuantity.m};
            }
            return lengtharray;
        }

        public static Array GetTimeQuantities(Type type)
        {
            return new object[] {EnUnitQuantity.ms, EnUnitQuantity.s};
        }

        public static Array GetMassQuantities(Type type)
        {
            return new object[] {EnUnitQuantity.mg, EnUnitQuantity.g, EnUnitQuantity.kg};
        }
    }
}
