/*
 * Keeps the shared length display settings in static fields: a factor applied to meter values, the
 * unit text, a format, decimal counts and a culture. Set picks meter or inch, SetUnitQuantity
 * picks a named quantity, and SetAutoRange picks one from the size of a range in meters. Each
 * writes factor, format, unit text and culture through SetFactorFormatUnit and then sets the
 * decimal pair itself. The area, pressure, torque and force slope presets derive their values from
 * this Factor and Unit, so a change here changes them too.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// UnitLengthPreset is a static class, which gives all parameters for display values for length 
    /// in user defined unit.
    /// </summary>
    public static class UnitLengthPreset
    {
        private static double factor;
        private static string unitname;
        private static CultureInfo userculture;
        private static int decimals;
        private static int accdecimals;
        private static string _format;

        /// <summary>
        /// static constructor
        /// </summary>
        static UnitLengthPreset()
        {
            // Starts in micrometers: factor 1000000, 1 display and 2 accurate decimals, and the
            // invariant culture.
            SetUnitQuantity(EnLengthUnit.m, EnUnitQuantity.um, CultureInfo.InvariantCulture);            
        }

          /// <summary>
          /// Meter uses factor 1 with 7 and 8 decimals. Inch uses 1 / 0.0254 (about 39.37 inches
          /// per meter) with 4 and 5. Any other unit value matches no case and leaves every setting
          /// unchanged.
          /// </summary>
          public static void Set(EnLengthUnit unit, CultureInfo culture)
        {            

            switch (unit)
            {
                case EnLengthUnit.m:
                    SetFactorFormatUnit(1, SiUnitsBase.LengthMeterFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.m), culture);
                    decimals = 7;
                    accdecimals = 8; 
                    break;
                case EnLengthUnit.inch:
                    SetFactorFormatUnit((1 / 0.0254), SiUnitsBase.LengthInchFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.inch), culture);
                    decimals = 4;
                    accdecimals = 5;
                    break;
            }
        }


        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            // Gives "N1" for micrometers, "N4" for millimeters and inches, and "N7" for meters.
            return String.Format("N{0}", decimals);
        }

        /// <summary>
        /// The culture is cloned and its group separator emptied, so N-format output has no
        /// thousands grouping. The stored object is a clone and never equals the caller's instance,
        /// so every later call clones again. Decimals are not set here, so each caller sets both
        /// counts right after this call.
        /// </summary>
        private static void SetFactorFormatUnit(double curfactor,string curformat,string curunit, CultureInfo culture)
        {
            if (factor !=curfactor)
                factor = curfactor;
            Format  = curformat ;

            if (unitname != curunit)   
                unitname = curunit ;

            if (userculture != culture)
            {
                userculture = culture.Clone() as  CultureInfo;
                userculture.NumberFormat.NumberGroupSeparator = "";
            }
        }


        /// <summary>
        /// The range is taken in meters, and only its magnitude counts. Metric examples: 0.0005
        /// gives micrometers (factor 1000000), 0.25 gives millimeters (factor 1000), and 3 gives
        /// meters. For inch, a magnitude under 1 inch after SiUnits.SIMetertoInch gives mil with
        /// factor 1 / 0.0254 * 1000 (about 39370), and anything larger gives inch.
        /// </summary>
        public static void SetAutoRange(EnLengthUnit unit, double range, CultureInfo culture)
        {
            range = Math.Abs(range);
            if (unit == EnLengthUnit.inch)
            {
                if (SiUnits.SIMetertoInch(range) < 1)
                {
                    SetFactorFormatUnit(1/0.0254*1000, SiUnitsBase.LengthMillFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mil), culture);
                    decimals = 1;
                    accdecimals = 2;
                }
                else
                {
                    SetFactorFormatUnit((1 / 0.0254), SiUnitsBase.LengthInchFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.inch), culture);
                    decimals = 4;
                    accdecimals = 5;
                }
            }
            else
            {
                if (range < 0.001)
                {
                    SetFactorFormatUnit(1000000, SiUnitsBase.LengthMicronFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.um), culture);
                    decimals = 1;
                    accdecimals = 2;
                }
                else if (range < 1)
                {
                    SetFactorFormatUnit(1000, SiUnitsBase.LengthMillimeterFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mm), culture);
                    decimals = 4;
                    accdecimals = 5;
                }
                else
                {
                    SetFactorFormatUnit(1, SiUnitsBase.LengthMeterFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.m), culture);
                    decimals = 7;
                    accdecimals = 8;
                }

            }
        }

        /// <summary>
        /// The inch family accepts mil and falls back to inch for any other quantity. Any other
        /// family accepts um or mm and otherwise falls back to meters. Every branch sets factor,
        /// format, unit and both decimal counts.
        /// </summary>
        public static void SetUnitQuantity(EnLengthUnit unit, EnUnitQuantity quantity, CultureInfo culture)
        {
            if (unit== EnLengthUnit.inch )
            {
                if (quantity == EnUnitQuantity.mil)
                {
                    SetFactorFormatUnit((1 / 0.0254 * 1000), SiUnitsBase.LengthMillFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mil), culture);
                    decimals = 1;
                    accdecimals = 2;
                }
                else   
                {
                    SetFactorFormatUnit((1 / 0.0254), SiUnitsBase.LengthInchFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.inch), culture);
                    decimals = 4;
                    accdecimals = 5;
                }
             }
            else
            {
                    if (quantity == EnUnitQuantity.um)
                    {
                        SetFactorFormatUnit(1000000, SiUnitsBase.LengthMicronFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.um) , culture);
                        decimals = 1;
                        accdecimals = 2;
                    }
                    else if (quantity == EnUnitQuantity.mm)
                    {
                        SetFactorFormatUnit(1000, SiUnitsBase.LengthMillimeterFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.mm), culture);
                        decimals = 4;
                        accdecimals = 5;
                    }
                    else 
                    {
                        SetFactorFormatUnit(1, SiUnitsBase.LengthMeterFormat, UnitQuantity.UnitQuantityToString(EnUnitQuantity.m), culture);
                        decimals = 7;
                        accdecimals = 8;
                    }

            }
        }

        #region Properties
        /// <summary>
        /// Returns the unit for length as string ("m")
        /// </summary>
        public static String Unit
        {
            get { return unitname; }
        }

        /// <summary>
        /// Returns the unit for length as string ("[m]")
        /// </summary>
        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", unitname); }
        }

        /// <summary>
        /// returns the factor for preset length/SI unit 
        /// </summary>
        public static double Factor
        {
            get { return factor; }
        }

        /// <summary>
        /// Returns the format string for length
        /// </summary>
        public static String Format
        {
            get { return _format; }
            // The public setter lets outside code replace the format, and that value stays until
            // the next call to a setter of this class.
            set
            {
                if (_format != value)
                    _format = value;
            }
        }

        /// <summary>
        /// returns the culture, presetted for length output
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
