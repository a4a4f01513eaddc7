/*
 * Derives the display unit and conversion factor for a force-per-area quantity from the separate
 * force and length presets, and supplies WPF number formats for it. A binding converter then
 * formats doubles for a status bar using the force preset's culture and factor. It shows two fewer
 * decimals than the preset, and parses text back with the preset's full format.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
  public static class UnitPreset
  {
    public static string Unit
    {
      // Composed from the two presets at each read, so a change to either preset shows up at once.
      get { return string.Format("{0}/{1}²", UnitForcePreset.Unit, UnitLengthPreset.Unit); }
    }

    public static string UnitInBrackets
    {
      get { return string.Format("[{0}]", Unit); }
    }

    public static double Factor
    {
      // Length is squared because the unit is per area: with a force factor of 1000 and a length
      // factor of 1000, this gives 1000 / 1000000 = 0.001.
      get { return UnitForcePreset.Factor / (UnitLengthPreset.Factor * UnitLengthPreset.Factor); }
    }

    public static string Format
    {
      get { return "{0:n6}"; }
    }

    public static CultureInfo Culture
    {
      get { return UnitForcePreset.Culture; }
    }

    public static string GetLabelFormat()
    {
      // With Decimals at 6 this returns "N6", and the accurate variant returns "N7".
      return string.Format("N{0}", Decimals);
    }

    public static string GetAccurateLabelFormat()
    {
      return string.Format("N{0}", AccurateDecimals);
    }

    public static int Decimals
    {
      get { return 6; }
    }

    public static int AccurateDecimals
    {
      get { return 7; }
    }
  }

  [ValueConversion(typeof(double), typeof(string))]
  public class FormatterForceToStatusBarForce : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return string.Empty;
      }
      else if (value.GetType() == typeof(double))
      {
        // Drops two decimals only when more than two are set: Decimals 4 gives "{0:n2}", while
        // Decimals 2 stays "{0:n2}".
        int decimals = UnitForcePreset.Decimals > 2 ? UnitForcePreset.Decimals - 2 : UnitForcePreset.Decimals;
        string format = "{0:n" + decimals + "}";
        return FormattingConverterHelper.Convert((double)value, targetType, format, UnitForcePreset.Culture, UnitForcePreset.Factor);
      }

      // Non-double input yields UnsetValue, which WPF binding treats as no converted value.
      return System.Windows.DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Parsing uses the preset's full format rather than the shortened status-bar format.
      return FormattingConverterHelper.ConvertBack(value as string, targetType, UnitForcePreset.Format, UnitForcePreset.Culture, UnitForcePreset.Factor);
    }
  }
}
