using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Linq;
using System.Windows;
using System.Globalization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using WELRORA.GradingOverview;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using System.Windows.Interactivity;
using System.Xml.Schema;

namespace WELRORA.SPCModel.ViewModels.Converters
{
    /// <summary>
    /// Builds chart label formats from a culture and a decimal count.
    /// </summary>
    public static class UnitConversionFormatting
    {
        #region Conversion of graph values without test result
        /// <summary>
        /// Graph needs conversion factor and culture name already (works w/o current unit preset mechanism)
        /// Hint: This is necessary because the chart uses a double which does not give the correct amount of decimal places from CurrentDecimals property of the Unit Settings
        ///                                                             e.g; (0 decimals) long Wert = 112.345667 should be 112.000000 in the chart
        ///                                                              with ConversionFactor = 1000000 we get correct output
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static string UnitGraphFormat(CultureInfo culture, int decimals)
        {
            // Fill graph label format string at 1e-: 0#.000000 depending on desired precision
            string unitFormatString = string.Empty;
            // For decimals of 0 or less the loop adds nothing, leaving only a trailing separator.
            for (int i = 0; i < decimals; i++)
            {
                unitFormatString += "0"; // Fill format string with zero's after decimal separator
            }
            // Uses the '.' placeholder, which formatting renders as the culture's decimal
            // separator. Example: 3 decimals give "0#.000" for every culture.
            unitFormatString = "0#" + "." + unitFormatString; // 0# is provided for display of values < 1.0 (and < - 1.0 naturally)
            return unitFormatString;
        }
        #endregion
    }

    /// <summary>
    /// For displaying the input mask depending on given mask control type
    /// where Control= StringFormat = Mask = GA
    /// </summary>
    public class InputMaskEditorVisible : IMultiValueConverter
    {
        /// <summary>
        /// The mask is used only for control values 0 or 5 and a non-empty mask.
        /// </summary>
        public static bool UseInputMask(byte control, string mask)
        {
            if (control == 0 || control == 5)
            {
                if (String.IsNullOrEmpty(mask) == false)
                {
                    return true;
                }
            }
            return false;
        }

        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // Exactly two values are expected: the control byte and the mask string.
                if (values.Count() == 2)
                {
                    object val = values[0];
                    // A boxed int is not a byte here, so such a value leaves the editor collapsed.
                    if (val is byte)
                    {
                        byte control  = (byte)val;
                        var mask = values[1] as string;

                        if (mask != null && UseInputMask(control, mask))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: converting back gives no values to the bound sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
