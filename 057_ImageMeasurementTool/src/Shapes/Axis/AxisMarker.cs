/*
 * Draws one short tick across an axis at a given point and labels it with the distance it was made
 * with, formatted in the user's length unit; it cannot be selected.
 */
namespace ImageMeasurementTool.Shapes.Axis
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// A tick across an axis, labelled with its distance from the image centre.
    /// </summary>
    public sealed class AxisMarker : Shape
    {
        private const double HalfTickLength = 5;

        /// <summary>
        /// Signed, so ticks left of or above the centre show a negative distance.
        /// </summary>
        private readonly double _distance;

        [XmlIgnore]
        public override string MeasurementsString
        {
            get
            {
                var formatter = new FormatterLengthToUserPreference();
                return $"{formatter.Convert(_distance, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}";
            }
        }

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin => new Thickness(X2, Y2, 0, 0);

        public AxisMarker(Orientation orientation, double x, double y, double distance, double imageWidth, double imageHeight)
        {
            _distance = distance;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            _mayBeSelected = false;
            if (orientation == Orientation.Horizontal)
            {
                // A horizontal axis gets a vertical tick: a tick at (100, 50) runs from (100, 45)
                // to (100, 55).
                Resize(x, y - HalfTickLength, x, y + HalfTickLength);
            }
            else
            {
                Resize(x - HalfTickLength, y, x + HalfTickLength, y);
            }
        }
    }
}
