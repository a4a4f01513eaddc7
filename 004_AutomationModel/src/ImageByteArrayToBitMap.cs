/*
 * One-way WPF binding converter that turns image file bytes into a BitmapImage; anything other
 * than a byte array gives null, and ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AutomationModel
{
    public class ImageByteArrayToBitMap : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var imageSource = value as byte[];
            if (imageSource != null)
            {
                using (MemoryStream byteStream = new MemoryStream(imageSource))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = byteStream;
                    image.EndInit();

                    return image;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
