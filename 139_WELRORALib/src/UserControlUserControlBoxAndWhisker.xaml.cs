using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Statistics;
using System.Windows.Shapes;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public partial class UserControlUserControlBoxAndWhisker : UserControl
    {
        /// <summary>
        /// Control limits are drawn at Avg ± ControlLimitFactor × StdDev.
        /// </summary>
        public double IdealValue { get; set; }

        // Determines if the control limits are shown as bar or with vertical lines
        public bool ShowControlLimitsAsRectangle { get; set; }

        static Color colorControlLimitsRange = Color.FromArgb(90, 255, 165, 0);
        static Color colorMinMax = Colors.Red;
        static Color colorAvg = Colors.Green;

        /// <summary>
        /// The default holds demo figures so the control shows something before any binding. Its
        /// Tot is left unset.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberBindingProperty = DependencyProperty.Register(
            "DisplayMemberBinding",
            typeof(SampleWithStatistics),
            typeof(UserControlUserControlBoxAndWhisker),
            new FrameworkPropertyMetadata(new SampleWithStatistics()
            {
                Min = 0.1, // just a demo value
                Avg = 0.3, // just a demo value
                Max = 0.8, // just a demo value
                StdDev = 0.2 // just a demo value
            }, FrameworkPropertyMetadataOptions.None,
            (d, e) => ((UserControlUserControlBoxAndWhisker)d).DrawLines())
        );

        public UserControlUserControlBoxAndWhisker()
        {
            InitializeComponent();

            this.ShowControlLimitsAsRectangle = true;

            // Drawing happens on resize and whenever a new DisplayMemberBinding value is set.
            SizeChanged += (s, e) => DrawLines();
        }

        public SampleWithStatistics DisplayMemberBinding
        {
            get { return GetValue(DisplayMemberBindingProperty) as SampleWithStatistics; }
            set { SetValue(DisplayMemberBindingProperty, value); }
        }

        /// <summary>
        /// All values are fractions of the width: 0 is the left edge and 1 is the right edge. For
        /// example, Avg 0.3 on a 200 px control is drawn at x = 60.
        /// </summary>
        private void DrawLines()
        {
            this.graphCanvas.Children.Clear();
            SampleWithStatistics dataSeries = DisplayMemberBinding;
            // Control limits need a standard deviation, so they are drawn only when there are at
            // least two samples. Min, Max and Avg are always drawn.
            if (dataSeries.Tot >= 2)
            {
                // derive the two border control limits
                double borderControlLimit1 = dataSeries.Avg - GeneralStatistics.DefaultControlLimitFactor * dataSeries.StdDev;
                double borderControlLimit2 = dataSeries.Avg + GeneralStatistics.DefaultControlLimitFactor * dataSeries.StdDev;
                // Draw a rectangle for control limits
                if (ShowControlLimitsAsRectangle)
                {
                    var controlLimitsPath = new Path();
                    controlLimitsPath.Fill = new SolidColorBrush(colorControlLimitsRange);

                    // With Avg 0.3, StdDev 0.05 and a factor of 3, the band spans 0.15 to 0.45 of
                    // the width. Values outside 0 to 1 draw past the canvas.
                    Rect controlLimitsRect = new Rect(
                        new Point(borderControlLimit1 * this.ActualWidth, 0),
                        new Point(borderControlLimit2 * this.ActualWidth, this.ActualHeight));

                    controlLimitsPath.Data = new RectangleGeometry(controlLimitsRect);

                    this.graphCanvas.Children.Add(controlLimitsPath);
                }
                else // Draw with vertical lines
                {
                    this.graphCanvas.Children.Add(
                        AddVerticalLine(borderControlLimit1, colorControlLimitsRange, 1));
                    this.graphCanvas.Children.Add(
                        AddVerticalLine(dataSeries.Ucl, colorControlLimitsRange, 1));
                    // the connecting horizontal line needs to be centered
                    this.graphCanvas.Children.Add(AddHorizontalLine(
                        borderControlLimit1, borderControlLimit2, colorControlLimitsRange, 1, this.ActualHeight / 2));
                }
            }
            this.graphCanvas.Children.Add(AddVerticalLine(dataSeries.Min, colorMinMax, 3));
            this.graphCanvas.Children.Add(AddVerticalLine(dataSeries.Max, colorMinMax, 3));
            this.graphCanvas.Children.Add(AddVerticalLine(dataSeries.Avg, colorAvg, 1));
        }

        /// <summary>
        /// Clears the panel first, so calling it again does not duplicate entries. The colours
        /// match those used in DrawLines.
        /// </summary>
        public static void AddLegendToPanel(Panel panel)
        {
            panel.Children.Clear();
            panel.Children.Add(new LegendLabel()
            {
                labelText = "Min/Max",
                labelColor = colorMinMax,
            });
            panel.Children.Add(new LegendLabel()
            {
                labelText = "Control Limits",
                labelColor = colorControlLimitsRange,
            });
            panel.Children.Add(new LegendLabel()
            {
                labelText = "Avg",
                labelColor = colorAvg,
            });
        }

        /// <summary>
        /// A horizontal line at the given vertical position of the UserControl's Canvas
        /// </summary>
        /// <param name="from">Normalized % value where the horizontal line starts</param>
        /// <param name="to">Normalized % value where the horizontal line ends</param>
        /// <param name="color">The color of the line</param>
        private Path AddHorizontalLine(double from, double to, Color color, double thickness, double yPos)
        {
            PathFigure pathFigure = new PathFigure();
            // The first segment is unstroked and only moves the pen to the start point. The figure
            // itself begins at (0,0) by default.
            pathFigure.Segments.Add(new LineSegment(new Point(from * this.ActualWidth, yPos), isStroked: false));
            pathFigure.Segments.Add(new LineSegment(new Point(to * this.ActualWidth, yPos), isStroked: true));

            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });

            return new Path()
            {
                Stroke = new SolidColorBrush(color),
                StrokeThickness = thickness,
                Data = pathGeometry,
            };
        }

        /// <summary>
        /// A vertical line
        /// </summary>
        /// <param name="value">Normalized % value where the vertical line is drawn</param>
        /// <param name="color">The color of the line</param>
        private Path AddVerticalLine(double value, Color color, double thickness)
        {
            PathFigure pathFigure = new PathFigure();
            // A move without a stroke, so only the vertical line from top to bottom is drawn.
            pathFigure.Segments.Add(new LineSegment(new Point(value * this.ActualWidth, 0), isStroked: false));
            pathFigure.Segments.Add(new LineSegment(new Point(value * this.ActualWidth, this.ActualHeight), isStroked: true));

            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });

            return new Path()
            {
                Stroke = new SolidColorBrush(color),
                StrokeThickness = thickness,
                Data = pathGeometry,
            };
        }
    }
}
