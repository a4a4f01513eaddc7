using System;
using System.Windows;
using System.Windows.Data;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma.Converters
{
    /// <summary>
    /// This one converts the value to the visibility of the item. 
    /// Is that shown on the SettingWindow or not.
    /// </summary>
    public class MethodIncludedForTesterVisibility: IValueConverter
    {
        /// <summary>Access to the database.</summary>
        private readonly ITesterRepository repository = Context.GetInstance().TesterRepository;

        /// <summary>
        /// Must be set to show method names that are only part of specific testersettings. 
        /// </summary>
        public static int TesterSettingNr;
        /// <summary>
        /// Using this function, the value is converted from the value to the visibility of the control. 
        /// Uses the property for the containing window of the control.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Zero means no tester setting has been chosen yet, so every method is hidden.
            if(TesterSettingNr == 0)
            {
                return Visibility.Collapsed;
            }
            // If the repository is missing, every item stays visible once a setting number is set.
            if (repository != null)
            {
                
                // A negative setting number skips the exclusion check and shows every method.
                if (TesterSettingNr > 0)
                {
                    // Only a boxed int is treated as a method number, and any other value stays
                    // visible.
                    if (value != null && value.GetType() == typeof (int))
                    {
                        var methodNr = (int) value;
                        // The static setting number is shared by every instance of this converter,
                        // so changing it affects all bound lists.
                        if (repository.IsMethodTesterExcluded(methodNr, TesterSettingNr))
                        {
                            return Visibility.Collapsed;
                        }
                    }
                }
            }
            return Visibility.Visible;
        }
        /// <summary>
        /// Using this function, the visibility of the control is converted back to the value.
        /// Not used, because not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
