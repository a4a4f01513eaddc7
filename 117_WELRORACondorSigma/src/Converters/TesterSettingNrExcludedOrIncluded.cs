/*
 * Returns false when the tester setting number in the second bound value appears in the list from
 * the first, and true otherwise, including whenever the inputs have the wrong count or type.
 */
using System;
using System.Linq;
using System.Windows.Data;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma.Converters
{
    /// <summary> Check if the tester setting nr is under the exclude or include tester setting nrs. </summary>
    public class TesterSettingNrExcludedOrIncluded : IMultiValueConverter
    {
        /// <summary>converts the parameter</summary>
        public object Convert(object[] values, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // The second value must be exactly a boxed int. For example, list entries with numbers
            // 3 and 5 and a value of 5 give false, while a value of 7 or a boxed long gives true.
            if (values != null && values.Count() == 2 && values[0] is System.Collections.Generic.List<BaseContainsTesterSettingNr> && values[1] != null && values[1].GetType() == typeof(int))
            {
                var list = values[0] as System.Collections.Generic.List<BaseContainsTesterSettingNr>;
                var tset = (int)values[1];
                if (list != null && list.Exists(t => t.TesterSettingNr == tset))
                    return false;
            }
            return true;
        }

        /// <summary>Converts back the parameter</summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
