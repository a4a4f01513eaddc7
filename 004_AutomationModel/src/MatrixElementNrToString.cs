/*
 * WPF converter between matrix element numbers and display text. The values 0 and -1 to -4 become
 * resource strings, other integers become their decimal text, and ConvertBack reverses the
 * mapping. Input of the wrong type returns Binding.DoNothing, which leaves the binding target
 * unchanged.
 */
using System;
using System.Windows.Data;
using System.Xml.Schema;

namespace AutomationModel
{
    [ValueConversion(typeof(int), typeof(string))]
    public class MatrixElementNrToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                var i = (int)value;
                switch (i)
                {
                    case 0: return Resources.All;
                    case -1: return Resources.Random;
                    case -2: return Resources.Select_during_run;
                    case -3: return Resources.Random_in_parent;
                    case -4: return Resources.SetRemotely;
                    // Any other value, positive or below -4, is shown as its number; for example,
                    // 7 gives "7".
                    default: return i.ToString();
                }
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            if (str != null)
            {
                if (str == Resources.All) return 0;
                if (str == Resources.Random) return -1;
                if (str == Resources.Select_during_run) return -2;
                if (str == Resources.Random_in_parent) return -3;
                if (str == Resources.SetRemotely) return -4;
                // Text matching no resource string must be an integer, otherwise int.Parse throws
                // FormatException.
                return int.Parse(str);
            }
            return Binding.DoNothing;
        }
    }

}
