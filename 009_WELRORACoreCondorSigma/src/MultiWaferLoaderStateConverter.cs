using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// converter class to determine the color of the multi-wafer loader indicator bar
    /// </summary>
    public class MultiWaferLoaderStateBaseConverter
    {
        /// <summary>
        /// Reads the 'connected' flag from values[0] and the 'online remote' flag from values[1].
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <param name="connected"></param>
        /// <param name="onlineRemote"></param>
        protected void GetBooleans(object[] values, Type targetType, object parameter, CultureInfo culture,
            out bool connected, out bool onlineRemote)
        {
            // Both flags default to false, so a failed cast yields the offline state.
            connected = false;
            onlineRemote = false;
            // Needs at least two values; a shorter array throws IndexOutOfRangeException, which is
            // not caught here.
            try
            {
                // Connected is read only when it is a bool, whereas online remote is cast
                // directly, so a non-bool there throws, is handled, and leaves it false.
                if (values[0] is bool) connected = (bool) values[0];
                onlineRemote = (bool) values[1];
            }
            catch (InvalidCastException ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class MultiWaferLoaderStateToColorConverter : MultiWaferLoaderStateBaseConverter, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Binding.DoNothing;
            }

            bool connected, online;
            GetBooleans(values, targetType, parameter, culture, out connected, out online);

            // Online remote is checked first, because it takes priority over plain connected.
            if (online)
            {
                return Brushes.DarkOrange;
            }
            if (connected)
            {
                return Brushes.LightGoldenrodYellow;
            }
            return Brushes.LightGray;
        }
    }

    /// <summary>
    /// converter class to determine the text of the multi-wafer loader indicator bar
    /// </summary>
    public class MultiWaferLoaderStateToTextConverter : MultiWaferLoaderStateBaseConverter, IMultiValueConverter
    {
        /// <summary>
        /// converts the binding to a value
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Binding.DoNothing;
            }

            bool connected, online;
            GetBooleans(values, targetType, parameter, culture, out connected, out online);

            if (online)
            {
                return "Online Remote";
            }

            if (connected)
            {
                return "Online local";
            }

            return "Offline";
        }
    }
}
