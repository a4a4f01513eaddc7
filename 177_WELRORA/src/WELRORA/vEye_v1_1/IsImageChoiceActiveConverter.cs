namespace WELRORA.vEye_v1_1
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using System.Windows.Data;

    // This class is responsible for converting the data from the selectedCamera passed to it to a parameter
    // that will then be returned and possibly used for example for the enabling of a button in a controle.
    public class IsImageChoiceActiveConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            // The converter expects exactly three bound values: a format, the list of formats, and
            // the selected camera. The type tests on the list and camera are exact, so subclasses
            // do not match. Any other input gives false.
            if ((values != null) &&
                (values.Count()== 3) &&
                (values[0] is CommonVisiosens.SimplifiedImageFormats) &&
                (values[1] != null) && ((values[1].GetType()) == typeof(List<CommonVisiosens.SimplifiedImageFormats>)) &&
                (values[2] != null) && ((values[2].GetType()) == typeof(CameraApiImplWithvEye)))
            {
                var simplifiedImageFormat = values[0] as CommonVisiosens.SimplifiedImageFormats;
                var listOfFormats = values[1] as List<CommonVisiosens.SimplifiedImageFormats>;
                var selectedCam = values[2] as CameraApiImplWithvEye;
                if ((simplifiedImageFormat != null) &&
                    (selectedCam != null) &&
                    (listOfFormats != null) &&
                    (listOfFormats.IndexOf(simplifiedImageFormat) == selectedCam.ImageChoiceIndex))
                {
                    return true;
                }
            }
            return false;

        }

        // This method returns null since it is supposed to check if the object is active and not to change it
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way only.
            return null;
        }


    }

    
}
