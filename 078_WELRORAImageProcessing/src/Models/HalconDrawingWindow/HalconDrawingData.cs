using System;
using HalconDotNet;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// An iconic object (region, contour), with the control values it came with, to draw over the image in Color, with the Halcon draw
    /// mode ("margin" or "fill"). Disposing it frees the object.
    /// </summary>
    public class HalconDrawingData : IDisposable
    {
        public HObject HalconObject { get; set; }
        public HTuple HalconTuple { get; set; }
        public ENColors Color { get; set; }
        public string Mode { get; set; }

        public void Dispose()
        {
            HalconObject?.Dispose();
            HalconObject = null;
            HalconTuple?.Dispose();
            HalconTuple = null;
        }
    }

    /// <summary>A text to write over the image at Row, Column in Color.</summary>
    public class HalconTextData
    {
        public ENColors Color { get; set; }
        public double Row { get; set; }
        public double Column { get; set; }
        public string Text { get; set; }
    }
}
