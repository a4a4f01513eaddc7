/*
 * Defines six fixed color spaces and gathers them into one shared list. Each color space has a
 * lowercase name and three channels numbered 1 to 3. Each space is a public static field, built
 * once when the class is first used. ColorSpaces builds its list from those same objects on the
 * first read and returns that one list to every later caller. So a lookup by reference or by Name
 * finds the same instances either way.
 */
using System.Collections.Generic;
using WELRORA.ImageProcessing.Models;
namespace WELRORA.ImageProcessing.ViewModels
{
   public class AvailableColorSpaces
    {
        /// <summary>
        /// Name is the short key other code matches against. The editor view model uses this
        /// space's Name, "rgb", as the default for both of its color space names.
        /// </summary>
        public static ColorSpace RGBspace = new ColorSpace
        {
            Name = "rgb",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        // Channel numbers start at 1 and follow list order, so the three entries
                        // carry 1, 2 and 3; every space below keeps that numbering.
                        ChannelNr = 1,
                        ChannelName = "Red"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "Green"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "Blue"
                    }
                }
        };

        /// <summary>
        /// HSI and HSV have the same Hue and Saturation entries by name and number. They differ
        /// only in the third channel, Intensity versus Value.
        /// </summary>
        public static ColorSpace HSIspace = new ColorSpace
        {
            Name = "hsi",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        ChannelNr = 1,
                        ChannelName = "Hue"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "Saturation"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "Intensity"
                    }
                }
        };
        public static ColorSpace HSVspace = new ColorSpace
        {
            Name = "hsv",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        ChannelNr = 1,
                        ChannelName = "Hue"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "Saturation"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "Value"
                    }
                }
        };

        /// <summary>
        /// Channel names are display text; this space labels its channels Light, A and B.
        /// </summary>
        public static ColorSpace CIElabspace = new ColorSpace
        {
            Name = "cielab",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        ChannelNr = 1,
                        ChannelName = "Light"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "A"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "B"
                    }
                }
        };

        public static ColorSpace YIQspace = new ColorSpace
        {
            Name = "yiq",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        ChannelNr = 1,
                        ChannelName = "Y (luminance)"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "I (phase)"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "Q (quadrature)"
                    }
                }
        };

        /// <summary>
        /// YUV has the same first channel label as YIQ, so the two spaces can be told apart only by
        /// Name, not by channel text.
        /// </summary>
        public static ColorSpace YUVspace = new ColorSpace
        {
            Name = "yuv",
            ChannelsOnly = new List<Channel>
                {
                    new Channel
                    {
                        ChannelNr = 1,
                        ChannelName = "Y (luminance)"
                    },
                    new Channel
                    {
                        ChannelNr = 2,
                        ChannelName = "U (chrom. blue)"
                    },
                    new Channel
                    {
                        ChannelNr = 3,
                        ChannelName = "V (chrom. red)"
                    }
                }
        };
        /// <summary>
        /// Null until the first read of ColorSpaces; from then on it holds the single shared list.
        /// </summary>
        private static List<ColorSpace> _colorSpaces = null;
        public static List<ColorSpace> ColorSpaces
        {
            get
            {
                // Lazy fill: the six spaces are added once, in a fixed order (RGB, HSI, HSV,
                // CIELab, YIQ, YUV). On first read, index 0 is rgb and index 5 is yuv.
                if (_colorSpaces == null)
                {
                    _colorSpaces = new List<ColorSpace>();
                    _colorSpaces.Add(RGBspace);
                    _colorSpaces.Add(HSIspace);
                    _colorSpaces.Add(HSVspace);
                    _colorSpaces.Add(CIElabspace);
                    _colorSpaces.Add(YIQspace);
                    _colorSpaces.Add(YUVspace);
                }
                // The same list instance is returned on every read, so a change one caller makes
                // to it is seen by all other callers.
                return _colorSpaces;
            }
        }
    }
}
