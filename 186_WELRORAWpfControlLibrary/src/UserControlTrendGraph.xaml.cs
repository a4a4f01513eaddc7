/*
 * Draws a scrolling, filled graph of the Value dependency property over a faint grid, with the
 * newest sample at the right edge. It also shows the lowest and highest values seen. Each Value
 * change after the control has loaded runs Animate, which stores the sample, redraws the filled
 * path from all kept samples and updates the two water-mark texts. Grid lines are drawn on load
 * and rebuilt on every resize, and at most one sample is kept per pixel of canvas width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WELRORA.Wpf.ControlLibrary {
    /// <summary>
    /// Interaction logic for UserControlTrendGraph.xaml
    /// </summary>
    public partial class UserControlTrendGraph : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// The change callback only acts once the control is loaded, so values set before then are
        /// neither stored nor drawn.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
             "Value", typeof(double), typeof(UserControlTrendGraph),
             new PropertyMetadata(new PropertyChangedCallback(ValuePropertyChanged)));
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The grid lines currently on the canvas, kept so that a resize can remove them before
        /// redrawing.
        /// </summary>
        private List<Line> lines = new List<Line>();
        private List<double> values = new List<double>();
        /// <summary>
        /// Both marks start at 0, so the high mark never drops below 0 and the low mark never rises
        /// above 0. ClearHistory resets them.
        /// </summary>
        private double historicalMax = 0;
        private double historicalMin = 0;

        public UserControlTrendGraph() {
            InitializeComponent();
            Loaded += new RoutedEventHandler(UserControlTrendGraph_Loaded);
            SizeChanged += UserControlTrendGraph_SizeChanged;
        }

        private void UserControlTrendGraph_SizeChanged(object sender, SizeChangedEventArgs e) {
            double height = _canvas.ActualHeight;
            double width = _canvas.ActualWidth;

            // Clips to the canvas bounds, so grid lines starting at negative offsets and any path
            // points outside the area are cut off at its edge.
            _canvas.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, width, height) };

            if (lines.Count > 0) {
                foreach (Line l in lines) {
                    _canvas.Children.Remove(l);
                }

                lines.Clear();
            }
            DrawGridLines();
        }

        private void UserControlTrendGraph_Loaded(object sender, RoutedEventArgs e) {
            DrawGridLines();
        }

        /// <summary>
        /// Drops the samples and the marks but does not redraw. The old path and texts stay until
        /// the next Value change.
        /// </summary>
        public void ClearHistory() {
            historicalMin = 0;
            historicalMax = 0;
            values = new List<double>();
        }

        /// <summary>
        /// Once the sample count reaches the canvas width, the oldest samples are dropped before the
        /// new one is appended.
        /// </summary>
        private void StoreValue() {
            if (values.Count > 0) {
                // With a width of 200 and 200 samples stored, one is removed, leaving 199, and the
                // append below brings the count back to 200. A width of 0 empties the list,
                // leaving only the new sample.
                while (values.Count > 0 && values.Count >= (int)_canvas.ActualWidth) {
                    values.RemoveAt(0);
                }
            }

            if (Value > historicalMax) { historicalMax = Value; }
            if (Value < historicalMin) { historicalMin = Value; }

            // Inserting at Count appends, so the list runs from oldest to newest.
            values.Insert(values.Count, Value);
        }

        private static void ValuePropertyChanged(DependencyObject dependancy, DependencyPropertyChangedEventArgs args) {
            var userControlTrendGraph = dependancy as UserControlTrendGraph;

            if (userControlTrendGraph != null && userControlTrendGraph.IsLoaded == true) {
                userControlTrendGraph.OnPropertyChanged("Value");
                userControlTrendGraph.Animate();
            }
        }

        /// <summary>
        /// StoreValue runs first because DrawLine scales by the historicalMax that StoreValue may
        /// just have raised.
        /// </summary>
        private void Animate() {
            StoreValue();
            DrawLine();
            UpdateMinMxValues();
        }

        private void DrawLine() {
            double width = _canvas.ActualWidth;
            // Nothing is drawn until layout has given the canvas a size.
            if (width == 0) { return; }

            double height = _canvas.ActualHeight;
            if (height == 0) { return; }

            List<double> scaledValues = new List<double>();
            foreach (double value in values) {
                // Each sample is truncated to an integer and divided by historicalMax. With a max
                // of 80, 40.7 becomes 40 / 80 = 0.5 and is drawn halfway up; a max of 0 puts every
                // point at the bottom.
                int val = (int)value;
                if (historicalMax == 0) {
                    scaledValues.Add(0d);
                }
                else {
                    scaledValues.Add((double)(val / historicalMax));
                }
            }

            // This is the left edge of the filled area: one pixel column per sample, aligned to
            // the right. For example, width 300 with 3 samples starts at x = 297 and places points
            // at 298, 299 and 300.
            double replacementColumnWidth = width - values.Count;
            PathGeometry geom = new PathGeometry();
            geom.FillRule = FillRule.Nonzero;
            geom.Figures = new PathFigureCollection();

            PathFigure _graphDataFigure;
            _graphDataFigure = new PathFigure();
            // The figure runs from the bottom-left point, up through the samples, and back down to
            // the bottom-right corner. Closing it gives a filled area rather than a line.
            _graphDataFigure.IsClosed = true;
            _graphDataFigure.StartPoint = new Point(replacementColumnWidth, height);
            _graphDataFigure.Segments = new PathSegmentCollection();

            int index = 0;
            for (int i = (int)replacementColumnWidth; i < width && index < scaledValues.Count; i++) {
                double yPos = height - scaledValues[index] * height;
                _graphDataFigure.Segments.Add(new LineSegment() { Point = new Point(i + 1, yPos) });
                index++;
            }

            _graphDataFigure.Segments.Add(new LineSegment() { Point = new Point(width, height) });

            geom.Figures.Add(_graphDataFigure);
            _path.Data = geom;
            _path.Visibility = Visibility.Visible;
        }

        private void DrawLines(int spacing, int maxSpacing) {
            Brush brush = new SolidColorBrush(Colors.White);
            double yPos = 0;
            // Centres the grid by splitting the leftover beyond whole multiples of maxSpacing
            // between both edges. A height of 250 leaves 50, so lines start at -25 and the
            // 100-spaced lines land at 75 and 175, each 75 from an edge.
            double remainder = _canvas.ActualHeight % maxSpacing;
            if (remainder > 0) {
                yPos = -(remainder / 2);
            }
            while (yPos <= _canvas.ActualHeight) {
                Line lineH = new Line() {
                    X1 = 0,
                    Y1 = yPos,
                    X2 = _canvas.ActualWidth,
                    Y2 = yPos,
                    Opacity = 0.15,
                    Stroke = brush
                };
                _canvas.Children.Add(lineH);
                yPos += spacing;
                lines.Add(lineH);
                Panel.SetZIndex(lineH, 0);
            }

            double xPos = 0;
            remainder = _canvas.ActualWidth % maxSpacing;
            if (remainder > 0) {
                xPos = -(remainder / 2);
            }
            while (xPos <= _canvas.ActualWidth) {
                Line lineV = new Line() {
                    X1 = xPos,
                    Y1 = 0,
                    X2 = xPos,
                    Y2 = _canvas.ActualHeight,
                    Opacity = 0.15,
                    Stroke = brush
                };
                _canvas.Children.Add(lineV);
                xPos += spacing;
                lines.Add(lineV);
                Panel.SetZIndex(lineV, 0);
            }
        }

        /// <summary>
        /// All three passes use maxSpacing 100 and so share the same offset. The 50- and 100-spaced
        /// lines therefore fall on 10-spaced ones, and the overlapping lines at 15% opacity look
        /// stronger.
        /// </summary>
        private void DrawGridLines() {
            DrawLines(10, 100);
            DrawLines(50, 100);
            DrawLines(100, 100);
        }

        private void UpdateMinMxValues() {
            // Both marks are shown truncated to integers.
            _lowWaterMark.Text = ((int)historicalMin).ToString();
            _highWaterMark.Text = ((int)historicalMax).ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
