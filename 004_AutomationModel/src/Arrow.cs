using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AutomationModel
{
    /// <summary>
    /// Draws an arrow between 2 points (start & end mark)
    /// </summary>
    public sealed class Arrow : Shape
    {
        /// <summary>
        /// AffectsMeasure and AffectsRender make a change to any coordinate rebuild
        /// DefiningGeometry and re-measure the shape. Without them a rescaled arrow would keep its
        /// old outline.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
            "X1", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// X-Coordinate of the start point
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                               FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Y-Coordinate of the start point
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                               FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// X-Coordinate of the end point
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                               FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Y-Coordinate of the end point
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        /// <summary>
        /// Width of the head measured perpendicular to the shaft
        /// </summary>
        public static readonly DependencyProperty HeadWidthProperty = DependencyProperty.Register(
            "HeadWidth", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                               FrameworkPropertyMetadataOptions.AffectsRender));

        [TypeConverter(typeof(LengthConverter))]
        public double HeadWidth
        {
            get { return (double)GetValue(HeadWidthProperty); }
            set { SetValue(HeadWidthProperty, value); }
        }

        /// <summary>
        /// Length of the head measured along the shaft from base to tip
        /// </summary>
        public static readonly DependencyProperty HeadHeightProperty = DependencyProperty.Register(
            "HeadHeight", typeof(double), typeof(Arrow),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                               FrameworkPropertyMetadataOptions.AffectsRender));

        [TypeConverter(typeof(LengthConverter))]
        public double HeadHeight
        {
            get { return (double)GetValue(HeadHeightProperty); }
            set { SetValue(HeadHeightProperty, value); }
        }

        /// <summary>
        /// Set dimensions: Arrow start will be in the centre of the grid, target will be in the top middle,
        /// HeadWidth and HeadHeight can be set directly
        /// </summary>
        /// <param name="witdh"></param>
        /// <param name="height"></param>
        /// <param name="headWidth"></param>
        /// <param name="headHeight"></param>
        public void SetDimensions(double witdh, double height, double headWidth, double headHeight)
        {
            // The start is the centre and the tip the top middle, so the arrow points up. Example:
            // width 40, height 60 gives a shaft from (20,30) to (20,0).
            X1 = witdh/2;
            X2 = witdh/2;
            Y1 = height/2;
            Y2 = 0;

            HeadHeight = headHeight;
            HeadWidth = headWidth;
        }

        #region Methods
        /// <summary>
        /// for WPF internal use only
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Create a StreamGeometry for drawing a polyline (this is more efficient than using a PathGeometry)
                var geometry = new StreamGeometry();
                // Setting the fill rule here applies to the whole figure built below.
                geometry.FillRule = FillRule.EvenOdd;
                // Open a StreamGeometryContext that can be used to describe this StreamGeometry's contents.
                using (StreamGeometryContext context = geometry.Open())
                {
                    // The outline is rebuilt from the current property values on every read of
                    // DefiningGeometry.
                    InternalDrawArrowGeometry(context);
                }

                // Freeze the geometry (make it unmodifiable) for additional performance benefits.
                geometry.Freeze();

                // The frozen geometry can't be changed afterwards, so each get returns a new
                // instance.
                return geometry;
            }
        }

        /// <summary>
        /// Compute the necessary geometry using trigonometry
        /// </summary>
        /// <param name="context"></param>
        private void InternalDrawArrowGeometry(StreamGeometryContext context)
        {
            // Compute the shaft angle.
            double angle = Math.Atan2(Y1 - Y2, X1 - X2);

            // The angle is the direction from the tip back to the start. For the SetDimensions
            // layout (start below tip) it is π/2.
            double cos = Math.Sin(angle);
            double sin = Math.Cos(angle);

            // Compute points.
            Point startPoint = new Point(X1, Y1);
            Point endPoint = new Point(X2, Y2);
            Point point3 = new Point(X2 + (HeadWidth * sin - HeadHeight * cos), Y2 + (HeadWidth * cos + HeadHeight * sin));
            Point point4 = new Point(X2 + (HeadWidth * sin + HeadHeight * cos), Y2 - (HeadHeight * sin - HeadWidth * cos));

            // The figure is filled but not closed. The path runs start → tip → one head corner →
            // tip → other corner, so the head is two strokes meeting at the tip rather than a
            // closed triangle.
            context.BeginFigure(startPoint, true /* is filled */, false /* is closed */);

            // Draw the shaft.
            context.LineTo(endPoint, true /* is stroked */, true /* is smooth join */);
            // Draw the head.
            context.LineTo(point3, true /* is stroked */, true /* is smooth join */);
            context.LineTo(endPoint, true /* is stroked */, true /* is smooth join */);
            context.LineTo(point4, true /* is stroked */, true /* is smooth join */);

        }
        #endregion // Methods
    }
}
