using System;
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;
using WELRORA.ImageProcessing.ViewModels;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// A region stored by a "remember region" command, with the GuID and label of that command.
    /// Disposing it frees the region.
    /// </summary>
    public class RememberedRegion : IDisposable
    {
        public Guid GuID { get; set; }
        public string Label { get; set; }
        public HObject Region { get; set; }

        public void Dispose()
        {
            Region?.Dispose();
            Region = null;
        }
    }

    /// <summary>A word read by OCR, its region and the position where its text is shown.</summary>
    public class OCRRegion : IDisposable
    {
        public string Word { get; set; }
        public HObject Region { get; set; }
        public double WordRow { get; set; }
        public double WordCol { get; set; }

        public void Dispose()
        {
            Region?.Dispose();
            Region = null;
        }
    }

    /// <summary>A decoded bar code or data code and the region (or contour) it was found in.</summary>
    public class BarCodeDataCodeModel : IDisposable
    {
        public string ScannedResultString { get; set; }
        public HObject Region { get; set; }

        public void Dispose()
        {
            Region?.Dispose();
            Region = null;
        }
    }

    /// <summary>One channel of a colour space; numbers start at 1, 0 stands for all channels.</summary>
    public class Channel
    {
        public int ChannelNr { get; set; }
        public string ChannelName { get; set; }

        public override string ToString() => ChannelName;
    }

    /// <summary>A colour space (Halcon name) and its channels.</summary>
    public class ColorSpace
    {
        public string Name { get; set; }

        /// <summary>The colour channels of the space, without the "All" entry.</summary>
        public List<Channel> ChannelsOnly { get; set; } = new List<Channel>();

        /// <summary>"All" followed by the colour channels, as offered for selection.</summary>
        public List<Channel> Channels => new[] { AvailableChannels.All }.Concat(ChannelsOnly).ToList();

        public override string ToString() => Name;
    }

    /// <summary>A way of measuring the distance between regions, with its display texts.</summary>
    public class DistanceType
    {
        public int TypeNr { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; set; }

        public override string ToString() => Description;
    }

    /// <summary>One angle line shown by the angle wizard.</summary>
    public class AngleContainer
    {
        public double Angle { get; set; }
    }
}
