/*
 * Rotated rectangle geometry: Resize turns a drag between two points into a stored top-left corner
 * with positive extents, keeps the current rotation, and commits the result only if it fits in the
 * image. The label is placed at the offset (Width, Height/2) from X1,Y1, passed through
 * RotateVector.
 */
namespace ImageMeasurementTool.Shapes
{
    using System;
    using System.Windows;
    using System.Xml.Serialization;
    using WELRORA.UtilsManaged;

    [Serializable]
    public class Rectangle : Shape
    {
        public override void Resize(double x1, double y1, double x2, double y2)
        {
            // The drag vector is expressed in the shape's own unrotated frame, so the four sign
            // cases below can pick which point becomes the stored top-left corner.
            var deltaXDeltaYRotated = RotateVector(x2 - x1, y2 - y1, -Rotation);

            double first_X1;
            double first_Y1;
            if ( deltaXDeltaYRotated.X >= 0 && deltaXDeltaYRotated.Y >= 0 )
            {
                first_X1 = x1;
                first_Y1 = y1;
            }
            else if ( deltaXDeltaYRotated.X < 0 && deltaXDeltaYRotated.Y < 0 )
            {
                first_X1 = x2;
                first_Y1 = y2;
            }
            else if ( deltaXDeltaYRotated.X >= 0 )
            {
                var rotated = RotateVector(0, deltaXDeltaYRotated.Y, Rotation);
                first_X1 = x1 + rotated.X;
                first_Y1 = y1 + rotated.Y;
            }
            else
            {
                var rotated = RotateVector(0, deltaXDeltaYRotated.Y, Rotation);
                first_X1 = x2 - rotated.X;
                first_Y1 = y2 - rotated.Y;
            }

            // Extents are stored as absolute values, keeping X2 ≥ X1 and Y2 ≥ Y1, so Width and
            // Height stay non-negative.
            var first_X2 = first_X1 + Math.Abs(deltaXDeltaYRotated.X);
            var first_Y2 = first_Y1 + Math.Abs(deltaXDeltaYRotated.Y);

            TrySetCoordinates(first_X1, first_Y1, first_X2, first_Y2, Rotation);
        }

        [XmlIgnore]
        public override string MeasurementsString
        {
            get
            {
                var x = Width * PixelSize;
                var y = Height * PixelSize;
                var area = x * y;
                var formatter1 = new FormatterLengthToUserPreference();
                var formatter2 = new FormatterAreaToUserPreference();
                return $"{formatter1.Convert(x, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit} × "
                    + $"{formatter1.Convert(y, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}\n"
                    + $"{formatter2.Convert(area, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.Unit}²";
            }
        }

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin
        {
            get
            {
                var deltaXY = RotateVector(Width, Height / 2, Rotation);
                return new Thickness(Math.Max(0, X1 + deltaXY.X), Math.Max(0, Y1 + deltaXY.Y), 0, 0);
            }
        }

        public Rectangle() { }
    }
}
