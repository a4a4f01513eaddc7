/*
 * Defines the six fixed color spaces the channel picker offers, each with a lowercase name and
 * three channels numbered 1 to 3. The static fields are built when the class is first used. The
 * ColorSpaces property gathers them into one list on its first read and returns that same list on
 * every later read. ColorSpace.Channels later adds the shared All entry after a space's three
 * channels, so a picker sees four choices per space.
 */
using System.Collections.Generic;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{

    public class AvailableColorSpaces
    {
        /// <summary>
        /// Stays null until ColorSpaces is first read; after that it holds the single list every
        /// reader gets, so adding to or removing from it changes the choices seen by all views.
        /// </summary>
        private static List<ColorSpace> _colorSpaces = null;
        public static List<ColorSpace> ColorSpaces
        {
            get
            {
                // The list is built only on the first read; the order of the Add calls below is
                // the order of the spaces in the list.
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
                return _colorSpaces;
            }
        }
        /// <summary>
        /// ViewModelAccessChannel matches this Name string against AccessChannelCommand.ColorSpace
        /// to pick a space, so renaming it breaks that lookup for the command's stored value.
        /// </summary>
        public static ColorSpace RGBspace = new ColorSpace()
        {
            Name = "rgb",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Red" },
                    new Channel(){ChannelNr = 2, ChannelName="Green" },
                    new Channel(){ChannelNr = 3, ChannelName="Blue" }
                }
        };
        public static ColorSpace HSIspace = new ColorSpace()
        {
            Name = "hsi",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Hue" },
                    new Channel(){ChannelNr = 2, ChannelName="Saturation" },
                    new Channel(){ChannelNr = 3, ChannelName="Intensity" }
                }
        };
        public static ColorSpace HSVspace = new ColorSpace()
        {
            Name = "hsv",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Hue" },
                    new Channel(){ChannelNr = 2, ChannelName="Saturation" },
                    new Channel(){ChannelNr = 3, ChannelName="Value" }
                }
        };
        public static ColorSpace CIElabspace = new ColorSpace()
        {
            Name = "cielab",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Light" },
                    new Channel(){ChannelNr = 2, ChannelName="A" },
                    new Channel(){ChannelNr = 3, ChannelName="B" }
                }
        };
        /// <summary>
        /// YIQ and YUV use the same first channel name but are separate ColorSpace objects, each
        /// with its own Channel instances.
        /// </summary>
        public static ColorSpace YIQspace = new ColorSpace()
        {
            Name = "yiq",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Y (luminance)" },
                    new Channel(){ChannelNr = 2, ChannelName="I (phase)" },
                    new Channel(){ChannelNr = 3, ChannelName="Q (quadrature)" }
                }
        };
        public static ColorSpace YUVspace = new ColorSpace()
        {
            Name = "yuv",
            ChannelsOnly = new List<Channel>() {
                    new Channel(){ChannelNr = 1, ChannelName="Y (luminance)" },
                    new Channel(){ChannelNr = 2, ChannelName="U (chrom. blue)" },
                    new Channel(){ChannelNr = 3, ChannelName="V (chrom. red)" }
                }
        };
    }
}
