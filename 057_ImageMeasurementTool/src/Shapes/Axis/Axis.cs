namespace ImageMeasurementTool.Shapes.Axis
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;

    /// <summary>
    /// A scale through the centre of the image, horizontal or vertical, with markers at round
    /// lengths from the centre. It is not selectable and not saved with the shapes; without a
    /// pixel size it has no markers.
    /// </summary>
    public sealed class Axis : Shape
    {
        private const int WantedNumberOfMarkersPerSide = 5;

        public Orientation Orientation { get; }

        public List<AxisMarker> Markers { get; } = new List<AxisMarker>();

        [XmlIgnore]
        public override string MeasurementsString => string.Empty;

        [XmlIgnore]
        public override Thickness MeasurementLabelMargin => new Thickness(0);

        public Axis(Orientation orientation, double imageWidth, double imageHeight, double pixelSize)
        {
            Orientation = orientation;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            PixelSize = pixelSize;
            _mayBeSelected = false;

            double centerX = Math.Floor(imageWidth / 2);
            double centerY = Math.Floor(imageHeight / 2);
            bool horizontal = orientation == Orientation.Horizontal;
            if (horizontal)
            {
                Resize(0, centerY, Math.Max(0, imageWidth - 1), centerY);
            }
            else
            {
                Resize(centerX, 0, centerX, Math.Max(0, imageHeight - 1));
            }

            if (pixelSize <= 0)
            {
                return;
            }

            double halfLengthInPixels = (horizontal ? imageWidth : imageHeight) / 2;
            double stepInPixels = RoundStep(halfLengthInPixels * pixelSize / WantedNumberOfMarkersPerSide) / pixelSize;
            for (double offset = stepInPixels; offset < halfLengthInPixels; offset += stepInPixels)
            {
                foreach (double sign in new[] { -1.0, 1.0 })
                {
                    double x = horizontal ? centerX + sign * offset : centerX;
                    double y = horizontal ? centerY : centerY + sign * offset;
                    Markers.Add(new AxisMarker(orientation, x, y, sign * offset * pixelSize, imageWidth, imageHeight));
                }
            }
        }

        /// <summary>
        /// The nearest lower step of 1, 2 or 5 times a power of ten; e.g. 0.37 gives 0.2.
        /// </summary>
        private static double RoundStep(double step)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(step)));
            double mantissa = step / power;
            return (mantissa >= 5 ? 5 : mantissa >= 2 ? 2 : 1) * power;
        }
    }
}
