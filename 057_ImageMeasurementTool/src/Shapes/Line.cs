/*
 * Turns a line shape's endpoint offset into a length label placed at its start point.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace ImageMeasurementTool.Shapes
{
    [Serializable]
    public sealed class Line : Shape
    {
        [XmlIgnore]
        public override string MeasurementsString
        {
            get
            {
                // Euclidean length of the endpoint offset, scaled to physical units: a 30 by 40
                // pixel offset with PixelSize 0.1 gives 5.
                var length = Math.Sqrt((Width * Width) + (Height * Height)) * PixelSize;
                var formatter = new FormatterLengthToUserPreference();
                var retVal = $"{formatter.Convert(length, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}";
                return retVal;
            }
        }

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin => new Thickness(X1, Y1, 0, 0);

        public Line() { }
    }
}
