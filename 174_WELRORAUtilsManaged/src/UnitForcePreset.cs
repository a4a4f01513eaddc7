/*
 * Keeps one shared set of force display settings in static fields: a factor from newtons, the unit
 * text, display and accurate format strings, decimal counts and a culture. It raises UnitChanged
 * when the selected unit family changes. The setters choose factor and unit text from a unit and
 * quantity or, in SetAutoRange, from the size of a range, and SetUnitQuantity and SetAutoRange
 * take the accurate decimal count from GetUnitDecimals. They pass these to SetFactorFormatUnit,
 * which derives the display decimals and both format strings. Other presets combine this Factor,
 * Unit and Culture with the length preset.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// UnitForcePreset is a static class, which gives all parameters for consistent display of force values
    /// 
    /// </summary>
    public static class UnitForcePreset
    {
        private static double factor;
        private static string unitname;
        private static string format;
        private static int decimals;
        private static int accdecimals;
        private static string accformat;
        private static CultureInfo userculture;
        private static EnForceUnit _forceUnit;
        /// <summary>
        /// Assigning a different value raises UnitChanged with a null sender and null arguments,
        /// and assigning the same value raises nothing. The setters assign this before they update
        /// factor, unit text and decimals, so handlers that run at that moment still read the
        /// previous values.
        /// </summary>
        public static EnForceUnit ForceUnit
        {
            get { return _forceUnit; }
            set
            {
                if (_forceUnit != value)
                {
                    _forceUnit = value;
                    if (UnitChanged != null) UnitChanged(null, null);
                }
            }
        }

        public static event EventHandler UnitChanged;

        /// <summary>
        /// static constructor
        /// </summary>
        static UnitForcePreset()
        {
            Set(EnForceUnit.gf, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            return String.Format("N{0}", decimals);
        }

        /// <summary>
        /// return the accurate label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetAccurateLabelFormat()
        {
            return String.Format("N{0}", accdecimals);
        }

        /// <summary>
        /// Copies in whichever of factor, unit text, culture and accurate decimals differ from the
        /// stored ones. The derived values are recomputed only if something changed, so a call with
        /// all-equal arguments leaves the formats as they are. A new culture is cloned with its
        /// group separator emptied, so N formats print without thousands grouping.
        /// </summary>
        private static void SetFactorFormatUnit(double curfactor, string curunit, int curdecimals, CultureInfo culture)
        {
            bool isChanged = false;

            if (factor != curfactor)
            {
                factor = curfactor;
                isChanged = true;
            }

            if (unitname != curunit)
            {
                unitname = curunit;
                isChanged = true;
            }

            if (userculture != culture)
            {
                userculture = culture.Clone() as CultureInfo;
                userculture.NumberFormat.NumberGroupSeparator = "";
                isChanged = true;
            }

            if (accdecimals != curdecimals)
            {
                accdecimals = curdecimals;
                isChanged = true;
            }

            if (isChanged)
            {
                // Accurate decimals are at least 2, and display decimals are two fewer but at
                // least 1. An input of 6 gives n6 and n4, 4 gives n4 and n2, and 1 becomes 2
                // accurate with 1 display, because 2 - 2 = 0 is raised to 1.
                accdecimals = accdecimals <= 1 ? 2 : accdecimals;
                decimals = accdecimals - 2;
                decimals = decimals < 1 ? 1 : decimals;
                accformat = "{0:n" + accdecimals.ToString() + "}";
                format = "{0:n" + decimals.ToString() + "}";
            }

        }

        /// <summary>
        /// Sets the base unit of a family: N with factor 1 and 6 accurate decimals, or gf with
        /// factor 1 / SiUnitsBase.NewtonPerGramForce and 4. Any other unit value matches no case,
        /// so factor and formats stay as they were while both decimal counts read zero.
        /// </summary>
        public static void Set(EnForceUnit unit, CultureInfo culture)
        {
            ForceUnit = unit;
            userculture = culture;
            // Zeroing the counts makes the stored accurate count differ from the 6 or 4 passed
            // below, so SetFactorFormatUnit recomputes the formats.
            accdecimals = 0;
            decimals = 0;
            switch (unit)
            {
                case EnForceUnit.N:

                    SetFactorFormatUnit(1, UnitQuantity.UnitQuantityToString(EnUnitQuantity.N), 6, culture);
                    break;
                case EnForceUnit.gf:

                    SetFactorFormatUnit(1 / SiUnitsBase.NewtonPerGramForce, SiUnits.UnitToString(unit), 4, culture);
                    break;
            }
            // This runs after the switch, so the unit text always comes from SiUnits.UnitToString
            // for the family, replacing the quantity name passed for N.
            unitname = SiUnits.UnitToString(unit);
        }

        /// <summary>
        /// Picks a fixed quantity within the family with a fixed accurate count before clamping: mN
        /// 1, cN 4, kN 9, N 6, mgf 1, kgf 7 and gf 4. An unknown quantity falls back to the base
        /// unit. Nothing is reset first, so repeating the same call changes nothing.
        /// </summary>
        public static void Set(EnForceUnit unit, EnUnitQuantity quantity, CultureInfo culture)
        {
            ForceUnit = unit;
            switch (unit)
            {
                case EnForceUnit.N:

                    if (quantity == EnUnitQuantity.mN)
                        SetFactorFormatUnit(1000, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mN), 1, culture);
                    else if (quantity == EnUnitQuantity.cN)
                        SetFactorFormatUnit(100, UnitQuantity.UnitQuantityToString(EnUnitQuantity.cN), 4, culture);
                    else if (quantity == EnUnitQuantity.kN)
                        SetFactorFormatUnit(0.001, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kN), 9, culture);
                    else
                        SetFactorFormatUnit(1, UnitQuantity.UnitQuantityToString(EnUnitQuantity.N), 6, culture);
                    break;
                case EnForceUnit.gf:
                    if (quantity == EnUnitQuantity.mgf)
                        SetFactorFormatUnit(1000 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mgf), 1, culture);
                    else if (quantity == EnUnitQuantity.kgf)
                        SetFactorFormatUnit(0.001 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kgf), 7, culture);
                    else
                        SetFactorFormatUnit(1 / SiUnitsBase.NewtonPerGramForce, SiUnits.UnitToString(unit), 4, culture);
                    break;
            }
        }

        /// <summary>
        /// Works like the fixed-quantity Set, but the accurate decimals come from GetUnitDecimals
        /// using the same factor as the chosen quantity. The gf branch first converts the range
        /// with SiUnits.SINewtontoGramForce. The range is passed on without taking its absolute
        /// value.
        /// </summary>
        public static void SetUnitQuantity(EnForceUnit unit, EnUnitQuantity quantity, double range, int adcdiff, CultureInfo culture)
        {
            ForceUnit = unit;
            switch (unit)
            {
                case EnForceUnit.N:

                    if (quantity == EnUnitQuantity.mN)
                        SetFactorFormatUnit(1000, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mN), GetUnitDecimals(range, 1000, adcdiff), culture);
                    else if (quantity == EnUnitQuantity.cN)
                        SetFactorFormatUnit(100, UnitQuantity.UnitQuantityToString(EnUnitQuantity.cN), GetUnitDecimals(range, 100, adcdiff), culture);
                    else if (quantity == EnUnitQuantity.kN)
                        SetFactorFormatUnit(0.001, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kN), GetUnitDecimals(range, 0.001, adcdiff), culture);
                    else
                        SetFactorFormatUnit(1, UnitQuantity.UnitQuantityToString(EnUnitQuantity.N), GetUnitDecimals(range, 1, adcdiff), culture);
                    break;
                case EnForceUnit.gf:
                    double conv_range = SiUnits.SINewtontoGramForce(range);

                    if (quantity == EnUnitQuantity.mgf)
                        SetFactorFormatUnit(1000 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mgf), GetUnitDecimals(conv_range, 1000, adcdiff), culture);
                    else if (quantity == EnUnitQuantity.kgf)
                        SetFactorFormatUnit(0.001 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kgf), GetUnitDecimals(conv_range, 0.001, adcdiff), culture);
                    else
                        SetFactorFormatUnit(1 / SiUnitsBase.NewtonPerGramForce, SiUnits.UnitToString(unit), GetUnitDecimals(conv_range, 1, adcdiff), culture);
                    break;
            }
        }

        /// <summary>
        /// Calls Set to reset the family, then picks the quantity from the range magnitude. For N,
        /// below 2 gives cN, 200 or more gives kN, and anything else gives N. For gf, a converted
        /// range below 20 gives mgf, 2000 or more gives kgf, and anything else gives gf. For
        /// example, -150 N becomes 150 and stays in N with factor 1.
        /// </summary>
        public static void SetAutoRange(EnForceUnit unit, double range, int adcdiff, CultureInfo culture)
        {
            Set(unit, culture);
            range = Math.Abs(range);
            if (unit == EnForceUnit.gf)
            {
                double conv_range = SiUnits.SINewtontoGramForce(range);

                if (conv_range < 20)
                    SetFactorFormatUnit(1000 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mgf), GetUnitDecimals(conv_range, 1000, adcdiff), culture);
                else if (conv_range >= 2000)
                    SetFactorFormatUnit(0.001 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kgf), GetUnitDecimals(conv_range, 0.001, adcdiff), culture);
                else SetFactorFormatUnit(1 / SiUnitsBase.NewtonPerGramForce, UnitQuantity.UnitQuantityToString(EnUnitQuantity.gf), GetUnitDecimals(conv_range, 1, adcdiff), culture);
            }
            else
            {
                if (range < 2)
                    SetFactorFormatUnit(100, UnitQuantity.UnitQuantityToString(EnUnitQuantity.cN), GetUnitDecimals(range, 100, adcdiff), culture);
                else if (range >= 200)
                    SetFactorFormatUnit(0.001, UnitQuantity.UnitQuantityToString(EnUnitQuantity.kN), GetUnitDecimals(range, 0.001, adcdiff), culture);
                else SetFactorFormatUnit(1, UnitQuantity.UnitQuantityToString(EnUnitQuantity.N), GetUnitDecimals(range, 1, adcdiff), culture);
            }
        }

        /// <summary>
        /// Truncates the base-10 exponents of the factor and of twice the range per adcdiff step,
        /// then returns the absolute difference of their magnitudes. With factor 1, range 10 and
        /// adcdiff 1000: 2·10/1000 = 0.02, its log10 of about -1.70 truncates to -1, and the factor
        /// exponent is 0. The result is 1, which SetFactorFormatUnit then raises to 2 accurate
        /// decimals.
        /// </summary>
        private static int GetUnitDecimals(double unitvalue, double factor, int adcdiff)
        {
            int decimals = 0;
            try
            {
                double exponent = Math.Truncate(Math.Log10(factor));
                double acexp = Math.Truncate(Math.Log10(2 * (unitvalue / adcdiff)));
                // A zero range, a negative range or an adcdiff of 0 makes the logarithm infinite
                // or NaN, and Convert.ToInt32 then throws. The catch passes the exception to
                // Utils.HandleException, and the method returns 0.
                decimals = Convert.ToInt32(Math.Truncate(Math.Abs(Math.Abs(acexp) - exponent)));
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            return decimals;
        }

        #region Properties
        /// <summary>
        /// Returns the unit for force as string ("N")
        /// </summary>
        public static String Unit
        {
            get { return unitname; }
        }

        /// <summary>
        /// Returns the unit for force as string ("[N]")
        /// </summary>
        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", unitname); }
        }

        /// <summary>
        /// returns the factor for preset force/SI unit 
        /// </summary>
        public static double Factor
        {
            get { return factor; }
        }

        /// <summary>
        /// Returns the format string for force
        /// </summary>
        public static String Format
        {
            get { return format; }
        }
        /// <summary>
        /// Returns the accurate format string for force
        /// </summary>
        public static String AccurateFormat
        {
            get { return accformat; }
        }

        /// <summary>
        /// returns the culture, presetted for force output
        /// </summary>
        public static CultureInfo Culture
        {
            get { return userculture; }
        }

        /// <summary>
        /// number of decimals for preset unit
        /// </summary>
        public static int Decimals
        {
            get { return decimals; }
        }

        /// <summary>
        /// number of accurate decimals for preset unit
        /// </summary>
        public static int AccurateDecimals
        {
            get { return accdecimals; }
        }
        #endregion
    }
}
