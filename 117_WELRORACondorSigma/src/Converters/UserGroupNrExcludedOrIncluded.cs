using System;
using System.Linq;
using System.Windows.Data;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Converters
{
    /// <summary> Check if the user Group nr is under the exclude or include user group nrs. </summary>
    public class UserGroupNrExcludedOrIncluded : IMultiValueConverter
    {
        /// <summary>converts the parameter</summary>
        public object Convert(object[] values, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // The group number must be boxed as a byte exactly, so a boxed int never matches and
            // the result is true.
            if (values != null && values.Count() == 2 && values[0] is System.Collections.Generic.List<UGRP_UserGroups> && values[1] != null && values[1].GetType() == typeof(byte))
            {
                var ugnr = (byte)values[1];
                var list = values[0] as System.Collections.Generic.List<UGRP_UserGroups>;
                // The result is false only when the group number is in the list.
                if (list != null && list.Exists(ug => ug.UGRP_UserGroupNr == ugnr))
                    return false;
            }
            // Missing or wrongly typed values give true.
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
