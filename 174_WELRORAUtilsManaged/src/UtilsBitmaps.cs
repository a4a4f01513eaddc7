/*
 * Image helpers for resizing, and for writing and reading string key-value metadata inside PNG and
 * JPEG files, plus the metadata key names and their display labels. Saving picks the format from
 * the file extension, packs the dictionary into a format-specific text block and embeds it in a
 * WPF encoder frame. Reading picks the decoder the same way and unpacks the matching block. The
 * two sides must agree: PNG uses a "key;value;" string and JPEG uses an XML list of item elements.
 * GetBitmapPixelSize builds on the reader and returns the stored pixel size, or 1.0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    public class UtilsBitmaps
    {
        // Set JPEG quality when saving to file
        public static int JpegQuality { get; set; } = 100;

        // Keys used to store metadata in the header of e.g. the PNG files that will be saved when e.g. saving measurements
        public const string MetadataPixelSizeKey                 = "WELRORA-PixelSize";
        /// <summary>
        /// These strings are stored in saved files and matched on read, so changing one stops the
        /// values in older files from being found under it.
        /// </summary>
        public const string MetadataLightSourceCoaxialOnKey      = "WELRORA-LightSourceCoaxialOn";
        public const string MetadataLightSourceOnDomeKey         = "WELRORA-LightSourceDomeOn";
        public const string MetadataLightSourceCoaxialIntensityKey = "WELRORA-LightSourceCoaxialIntensity";
        public const string MetadataLightSourceIntensityDomeKey  = "WELRORA-LightSourceIntensityDome";
        public const string MetadataExposureTimeKey              = "WELRORA-ExposureTime";
        public const string MetadataFrameRateKey                 = "WELRORA-FrameRate";
        public const string MetadataGainKey                      = "WELRORA-Gain";
        public const string MetadataWhiteBalanceOffsetRKey       = "WELRORA-WhiteBalanceOffsetR";
        public const string MetadataWhiteBalanceOffsetGKey       = "WELRORA-WhiteBalanceOffsetG";
        public const string MetadataWhiteBalanceOffsetBKey       = "WELRORA-WhiteBalanceOffsetB";
        public const string MetadataWhiteBalanceFactorRKey       = "WELRORA-WhiteBalanceFactorR";
        public const string MetadataWhiteBalanceFactorGKey       = "WELRORA-WhiteBalanceFactorG";
        public const string MetadataWhiteBalanceFactorBKey       = "WELRORA-WhiteBalanceFactorB";
        public const string MetadataInfraRedCorrectionKey        = "WELRORA-InfraRedCorrection";
        public const string MetadataEnableLUTKey                 = "WELRORA-EnableLUT";
        /// <summary>
        /// This key has no case in GetFriendlyNameForMetadataKey, so it is displayed as its raw key
        /// text.
        /// </summary>
        public const string MetadataMeasurementToolShapesKey     = "WELRORA-MeasurementToolShapes";

        /// <summary>
        /// Resizes the image to the specified width and height
        /// Taken from https://www.codeproject.com/Articles/41740/Resize-an-Image-on-Fly-in-C
        /// </summary>
        /// <param name="image">The image to resize</param>
        /// <param name="width">The width to resize to</param>
        /// <param name="height">The height to resize to</param>
        /// <returns>The resized image</returns>
        public static Bitmap ResizeImage ( Image image, int width, int height, bool useFastInterpolation )
        {
            // The whole source is stretched to width x height without keeping its aspect ratio;
            // e.g. a 400x200 image resized to 100x100 is squashed vertically.
            var destinationRectangle = new Rectangle ( 0, 0, width, height );
            // The new Bitmap goes to the caller, who owns it and must dispose it; the input image
            // is not disposed here.
            var destinationImage = new Bitmap ( width, height );

            using (var graphics = Graphics.FromImage ( destinationImage ))
            {
                // SourceCopy overwrites destination pixels, alpha included, instead of blending
                // them with the blank new bitmap.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                // Nearest-neighbour is the fast option; bicubic is smoother but costs more time.
                graphics.InterpolationMode = useFastInterpolation ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes ())
                {
                    // TileFlipXY mirrors the image beyond its edges, so interpolation near the
                    // border samples image pixels rather than transparent ones and avoids a faint
                    // fringe.
                    wrapMode.SetWrapMode ( WrapMode.TileFlipXY );
                    graphics.DrawImage ( image, destinationRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode );
                }
            }

            return destinationImage;
        }

        /// <summary>
        /// Convert from key value (Metadata key) to human friendly text: 
        /// </summary>
        /// <param name="metadataKey"></param>
        /// <returns></returns>
        public static string GetFriendlyNameForMetadataKey ( string metadataKey )
        {
            // Keys without a label, including unknown ones, are returned unchanged; a null key
            // returns null.
            switch (metadataKey)
            {
                case MetadataPixelSizeKey:
                    return "Pixel size [m/pixel]";
                case MetadataLightSourceCoaxialOnKey:
                    return "Coaxial light on";
                case MetadataLightSourceOnDomeKey:
                    return "Dome light on";
                case MetadataLightSourceCoaxialIntensityKey:
                    return "Coaxial light intensity";
                case MetadataLightSourceIntensityDomeKey:
                    return "Dome light intensity";
                case MetadataExposureTimeKey:
                    return "Exposure time [s]";
                case MetadataFrameRateKey:
                    return "Frame rate [frames/s]";
                case MetadataGainKey:
                    return "Gain";
                case MetadataWhiteBalanceOffsetRKey:
                    return "White balance Red [pixel offset]";
                case MetadataWhiteBalanceOffsetGKey:
                    return "White balance Green [pixel offset]";
                case MetadataWhiteBalanceOffsetBKey:
                    return "White balance Blue [pixel offset]";
                case MetadataWhiteBalanceFactorRKey:
                    return "White balance Red [factor]";
                case MetadataWhiteBalanceFactorGKey:
                    return "White balance Green [factor]";
                case MetadataWhiteBalanceFactorBKey:
                    return "White balance Blue [factor]";
                case MetadataInfraRedCorrectionKey:
                    return "Infra-red correction enabled";
                case MetadataEnableLUTKey:
                    return "LUT enabled";
                default:
                    return metadataKey;
            }
        }

        /// <summary>
        /// Creates a new PNG Bitmap Metadata object with the given tags/metadata.
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        private static BitmapMetadata CreatePngBitmapMetadata ( IDictionary<string, string> metadata )
        {
            var bitmapMetadata = new BitmapMetadata ( "png" );

            // Construct string of all key-value-pairs of the Tags dictionary alternating key, value separated by semi-colon
            var stringBuilder = new StringBuilder ();
            // Keys and values must not contain a semicolon, because nothing is escaped and
            // ReadPngMetadata splits on it; e.g. {A:"1", B:"2"} is written as "A;1;B;2;".
            foreach (var tag in metadata)
            {
                stringBuilder.Append ( tag.Key + ";" );
                stringBuilder.Append ( tag.Value + ";" );
            }
            // ReadPngMetadata reads back this same /Text/Description query.
            bitmapMetadata.SetQuery ( "/Text/Description", stringBuilder.ToString () );

            return bitmapMetadata;
        }

        private static BitmapMetadata CreateJpgBitmapMetadata ( IDictionary<string, string> metadata )
        {
            var bitmapMetadata = new BitmapMetadata ( "jpg" );

            var xDoc = new XmlDocument ();
            // Each pair becomes an item element with a key attribute under one root, e.g. {A:"1"}
            // gives <root><item key="A">1</item></root>; XmlDocument escapes characters such as <
            // and &, so they survive the round trip.
            var root = xDoc.CreateElement ( "root" );
            xDoc.AppendChild ( root );
            foreach (var tag in metadata)
            {
                var item = xDoc.CreateElement ( "item" );
                var keyAttribute = xDoc.CreateAttribute ( "key" );
                keyAttribute.Value = tag.Key;
                item.Attributes.Append ( keyAttribute ); // Add attribute to the node
                item.InnerText = tag.Value;
                root.AppendChild ( item );
            }

            // Only the root element's markup is stored, with no XML declaration; ReadJpgMetadata
            // reads the same query back.
            bitmapMetadata.SetQuery ( "/app1/ifd/{ushort=34665}", root.OuterXml );

            return bitmapMetadata;
        }

        /// <summary>
        /// Save a bitmap as PNG or JPG with metadata
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="filename"></param>
        /// <param name="metadata"></param>
        public static void SaveBitmapWithMetadata ( Bitmap bitmap, string filename, IDictionary<string, string> metadata )
        {
            // The test ignores case, so ".PNG" also selects PNG; any other extension, including
            // none or ".bmp", selects JPEG encoding and JPEG-style metadata.
            var useJpg = !new FileInfo ( filename ).Extension.ToLowerInvariant ().Equals ( ".png" );

            var bitmapMetadata = useJpg ? CreateJpgBitmapMetadata ( metadata ) : CreatePngBitmapMetadata ( metadata );

            // Wrap bitmap in read only image source wrapper, then make writable
            var bitmapSource = ImageUtils.ConvertBitmapToBitmapSource ( bitmap );
            var writableBitmap = new WriteableBitmap ( bitmapSource );

            // JpegQuality is read at each save, so changing the static property affects every
            // later JPEG save in the process; PNG ignores it.
            var encoder = useJpg ? new JpegBitmapEncoder { QualityLevel = JpegQuality } as BitmapEncoder : new PngBitmapEncoder () as BitmapEncoder;
            encoder.Frames.Add ( BitmapFrame.Create ( writableBitmap, null, bitmapMetadata, null ) ); // Create frame with metadata and write to encoder

            // File.Create truncates an existing file, so an older image at the same path is
            // replaced.
            using (var fileStream = File.Create ( filename ))
            {
                encoder.Save ( fileStream ); // Save encoder to file stream
            }
        }

        private static IDictionary<string, string> ReadPngMetadata ( BitmapFrame frame )
        {
            var metadata = new Dictionary<string, string> ();

            // Reads the entry written by CreatePngBitmapMetadata; null or empty text leaves the
            // dictionary empty.
            var bitmapMetadata = ( string ) frame.CreateInPlaceBitmapMetadataWriter ().GetQuery ( "/Text/Description" );

            // Read tags from bitmap if they exist
            if (!string.IsNullOrEmpty ( bitmapMetadata ))
            {
                // Split string by semi-colon and loop through the single, alternating key-value-pairs and add these to the metadata dictionary
                var fields = bitmapMetadata.Split ( new string[] { ";" }, StringSplitOptions.None );
                if (( fields != null ) && ( fields.Length > 0 ))
                {
                    // The loop walks the fields in pairs. The trailing semicolon leaves an empty
                    // last field with no partner, and the ii + 1 check skips it; e.g. "A;1;B;2;"
                    // splits into A, 1, B, 2, "" and yields {A:1, B:2}.
                    for (int ii = 0; ii < fields.Length; ii += 2)
                    {
                        string key = fields[ii];
                        if (ii + 1 < fields.Length)
                        {
                            string value = fields[ii + 1];
                            // A pair with an empty key is dropped, and a repeated key makes Add
                            // throw ArgumentException.
                            if (!string.IsNullOrEmpty ( key ))
                            {
                                metadata.Add ( key, value );
                            }
                        }
                    }
                }
            }

            return metadata;
        }

        private static IDictionary<string, string> ReadJpgMetadata ( BitmapFrame frame )
        {
            var metadata = new Dictionary<string, string> ();

            // Together with the null checks below, a JPEG without this entry gives an empty
            // dictionary instead of failing.
            var bitmapMetadata = ( string ) frame.CreateInPlaceBitmapMetadataWriter ()?.GetQuery ( "/app1/ifd/{ushort=34665}" );     // ExifUserComment

            var mfrs = new XmlDocument ();
            if (bitmapMetadata != null) { mfrs.LoadXml ( bitmapMetadata ); }
            // FirstChild is the root element written by CreateJpgBitmapMetadata, because no XML
            // declaration is stored before it.
            var nodeValue = mfrs.FirstChild;
            var elements = nodeValue?.ChildNodes?.OfType<XmlElement> ();
            if (elements != null)
            {
                foreach (var element in elements)
                {
                    // An item without a key attribute is added under an empty key, since
                    // GetAttribute returns an empty string; a repeated key makes Add throw.
                    metadata.Add ( element.GetAttribute ( "key" ), element.InnerText );
                }
            }

            return metadata;
        }

        /// <summary>
        /// Get metadata from a bitmap (png or jpg)
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IDictionary<string, string> GetBitmapMetadata ( string filename )
        {
            // The decoder choice follows the same ".png or else JPEG" rule as
            // SaveBitmapWithMetadata, so a file must keep the extension it was saved with.
            var isPng = new FileInfo ( filename ).Extension.ToLowerInvariant ().Equals ( ".png" );
            // FileShare.Read lets other readers open the file at the same time; the stream closes
            // on return, after the metadata dictionary is fully built.
            using (var stream = File.Open ( filename, FileMode.Open, FileAccess.Read, FileShare.Read ))
            {
                BitmapDecoder decoder = null;

                if (isPng) { decoder = new PngBitmapDecoder ( stream, BitmapCreateOptions.None, BitmapCacheOption.Default ); }
                else { decoder = new JpegBitmapDecoder ( stream, BitmapCreateOptions.None, BitmapCacheOption.Default ); }

                // Only the first frame's metadata is read.
                var frame = decoder.Frames[0];

                return isPng ? ReadPngMetadata ( frame ) : ReadJpgMetadata ( frame );
            }
        }

        /// <summary>
        /// Read pixel size from bitmap metadata. Returns 1:1 if the pixel size is undefined.
        /// </summary>
        /// <returns></returns>
        public static double GetBitmapPixelSize ( string filename )
        {
            // 1.0 is the fallback when the key is missing or its value does not parse as a number.
            var pixelSize = 1.0;
            var metadata = UtilsBitmaps.GetBitmapMetadata ( filename );

            // Check if the bitmap had pixel size metadata
            if (( metadata != null ) && ( metadata.Count > 0 ) && ( metadata.ContainsKey ( WELRORA.UtilsManaged.UtilsBitmaps.MetadataPixelSizeKey ) ) && double.TryParse ( metadata[WELRORA.UtilsManaged.UtilsBitmaps.MetadataPixelSizeKey], NumberStyles.Float, CultureInfo.InvariantCulture, out var metadataPixelSize ))
            {
                // Parsing uses the invariant culture, so "0.0001" reads the same under any system
                // locale, while a value such as "1,5" fails to parse and leaves 1.0.
                pixelSize = metadataPixelSize;
            }
            return pixelSize;
        }
    }
}
