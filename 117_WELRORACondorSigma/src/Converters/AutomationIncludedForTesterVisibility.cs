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
    public class AutomationIncludedForTesterVisibility: IValueConverter
    {
        /// <summary>Access to the database.</summary>
        private readonly ITesterRepository repository = Context.GetInstance().TesterRepository;

        /// <summary>
        /// Must be set to show automation names that are only part of specific testersettings. 
        /// </summary>
        public static string TesterSerialNr;
        /// <summary>
        /// Using this function, the value is converted from the value to the visibility of the control. 
        /// Uses the property for the containing window of the control.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a tester serial number every automation is hidden.
            if (string.IsNullOrEmpty(TesterSerialNr))
            {
                return Visibility.Collapsed;
            }
            if (repository != null)
            {

                // Only a boxed int is checked, and other values stay visible.
                if (value != null && value.GetType() == typeof(int))
                {
                    // The tester setting is looked up from the serial number on every conversion,
                    // so each item costs one repository call.
                    var tset = repository.TryGetTesterSettingFromSerialNr(TesterSerialNr);
                    // An unknown serial number hides the item instead of showing it.
                    if (tset == null)
                        return Visibility.Collapsed;
                    var recNr = (int)value;
                    // The static serial number is shared by all instances, so setting it affects
                    // every bound list.
                    if (repository.IsAutomationTesterExcluded(recNr, tset.TesterSettingNr))
                    {
                        return Visibility.Collapsed;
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
