/*
 * Reports an ellipse's two axis lengths and its area in the user's length unit, reusing the
 * bounding-box geometry and resizing inherited from Rectangle.
 */
namespace ImageMeasurementTool.Shapes
{
    using System;
    using System.Xml.Serialization;
    using WELRORA.UtilsManaged;

    [Serializable]
    public sealed class Ellipse : Rectangle
    {
        [XmlIgnore]
        public override string MeasurementsString
        {
            get
            {
                // The longer side is always listed first; e.g. Width 20, Height 40 and PixelSize
                // 0.5 give 20 × 10, and the area is 20·10·π/4 ≈ 157.08, where π/4 turns full axis
                // lengths into ellipse area.
                var width = Math.Max(Width, Height) * PixelSize;
                var height = Math.Min(Width, Height) * PixelSize;
                var area = width * height * Math.PI / 4;
                var formatter1 = new FormatterLengthToUserPreference();
                var formatter2 = new FormatterAreaToUserPreference();
                return $"{formatter1.Convert(width, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit} × "
                    + $"{formatter1.Convert(height, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}\n"
                    + $"{formatter2.Convert(area, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}²";
            }
        }

        public Ellipse() { }

    }
}
