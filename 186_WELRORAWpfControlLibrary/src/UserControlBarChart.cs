/*
 * Draws a bar chart of Data onto graphCanvas, with horizontal gridlines and Y labels in their own
 * panel and a label under each bar. Draw drives the whole process. It clears the panels and has
 * CalculateMinMaxValues set the value range. It then builds the gridlines into one PathFigure and
 * works out bar padding and width from the canvas width. Finally it hands these to DrawBars and
 * calls DrawLegend.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.ControlLibrary
{
    public class UserControlBarChart : UserControlChart
    {
        /// <summary>
        /// When null, bars are labeled by their index; otherwise entry i labels bar i.
        /// </summary>
        public string[] xlabels { get; set; }

        public int MaxPaddingBetweenBars { get; set; }

        /// <summary>
        /// Set by Draw just before DrawBars reads it, clamped between zero and
        /// MaxPaddingBetweenBars.
        /// </summary>
        private int paddingBetweenBars { get; set; }

        protected double m_maxValue;
        protected double m_minValue;

        public UserControlBarChart()
            : base()
        {
            MaxPaddingBetweenBars = 5;
        }

        /// <summary>
        /// The minimum stays zero so bars rise from zero; every Data element must be a BarChartData
        /// or the foreach cast throws.
        /// </summary>
        protected virtual void CalculateMinMaxValues()
        {
            m_maxValue = double.MinValue;
            m_minValue = 0;

            foreach (BarChartData data in Data)
            {
                if (m_maxValue < data.Value)
                {
                    m_maxValue = data.Value;
                }
            }
        }

        protected virtual void DrawBars(PathFigure pathFigure, int barWidth, double height)
        {
            for (int i = 0; i < Data.Length; ++i) // for each bar
            {
                try
                {

                    // One padding gap comes before each bar; with barWidth 20 and padding 5, bar 2
                    // starts at 40 + 15 = 55.
                    double barStart = barWidth * i + paddingBetweenBars * (i + 1);

                    // the bar value
                    BarChartData barData = Data[i] as BarChartData;

                    if (barData != null)
                    {
                        // the value of the bar scaled by the graph height includes paddingbetweenbars 
                        int barHeight = (int)((height * barData.Value) / m_maxValue - paddingBetweenBars);


                        // The height has the padding subtracted; height 200, value 5 and max 10
                        // give 100 - 5 = 95. Bars at or below zero are not drawn but still get an
                        // X label.
                        if (barHeight > 0)
                        {
                            // draw the bar
                            Rectangle barRect = new Rectangle();
                            barRect.Fill = new LinearGradientBrush(barData.ChartValueType.Color, Colors.White, new Point(0.5, 0), new Point(0.5, 1));
                            barRect.Width = barWidth;
                            barRect.Height = barHeight;
                            barRect.SetValue(Canvas.LeftProperty, barStart);
                            graphCanvas.Children.Add(barRect);

                            // draw the data value
                            TextBlock textBlock2 = new TextBlock();
                            // Uses the inverse of the canvas transform so the value text is not
                            // altered by it.
                            textBlock2.RenderTransform = (Transform)graphCanvas.RenderTransform.Inverse;
                            textBlock2.Text = barData.Value.ToString("F3", CultureInfo.InvariantCulture);
                            textBlock2.SetValue(Canvas.LeftProperty, barStart + barWidth / 2);
                            textBlock2.SetValue(Canvas.TopProperty, barHeight + 0.0);
                            graphCanvas.Children.Add(textBlock2);
                        }

                        TextBlock textBlock = new TextBlock();
                        if (xlabels == null)
                        {
                            textBlock.Text = i.ToString();
                        }
                        else
                        {
                            // An xlabels array shorter than Data throws here; the catch below logs
                            // it and moves on to the next bar.
                            textBlock.Text = xlabels[i];
                        }
                        textBlock.SetValue(Canvas.LeftProperty, barStart + barWidth / 2);
                        gridlineLabelsX.Children.Add(textBlock);

                        Path path = new Path();
                        path.Stroke = Brushes.Silver;
                        PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });
                        path.Data = pathGeometry;
                        graphCanvas.Children.Add(path);
                    }
                }
                catch (System.Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        public override void Draw()
        {
            // When Data is empty or the canvas has no usable height, nothing is redrawn and the
            // old content stays.
            if (Data == null || Data.Length == 0) return;

            double width = graphCanvas.ActualWidth;
            double height = graphCanvas.ActualHeight;
            if (double.IsNaN(width)) return;
            if (double.IsNaN(height)) return;
            if (height == 0) return;

            gridlineLabelsX.Children.Clear();
            gridlineLabelsY.Children.Clear();

            graphCanvas.Children.Clear();

            // Min and max are computed on every draw, so new Data is rescaled.
            CalculateMinMaxValues();

            // The value span covered by OptimalGridlineSpacingY pixels goes to Closest_1_2_5_Pow10
            // to pick the step; spacing 50, max 10 and height 200 pass 2.5.
            double gridlineYInterval = ChartDrawingUtils.Closest_1_2_5_Pow10(((double)OptimalGridlineSpacingY * (m_maxValue - m_minValue) / height));

            // With min 0, max 10 and step 2, the gridline indices run from 0 to 5.
            int lowerDisplayGridY = (int)(System.Math.Ceiling(m_minValue / gridlineYInterval));
            int upperDisplayGridY = (int)(System.Math.Floor((m_maxValue) / gridlineYInterval));

            double graphScalerY = height / (m_maxValue - m_minValue);

            PathFigure pathFigure = new PathFigure();

            for (int i = lowerDisplayGridY; i <= upperDisplayGridY; ++i)
            {
                double gridlineValue = ((double)i * gridlineYInterval);
                double scaledY = (m_minValue + gridlineValue) * graphScalerY;

                Point startPoint = new Point(0, scaledY);
                Point endPoint = new Point(width, scaledY);

                // An unstroked segment moves to each gridline's start, so only the horizontal
                // lines are drawn.
                pathFigure.Segments.Add(new LineSegment(startPoint, false));
                pathFigure.Segments.Add(new LineSegment(endPoint, true));

                // Y axis labels
                TextBlock textBlock = new TextBlock();
                textBlock.Text = (gridlineValue).ToString();
                textBlock.SetValue(Canvas.LeftProperty, scaledY);
                gridlineLabelsY.Children.Add(textBlock);
            }

            // Padding assumes bars at least 5 wide; width 400 with 4 bars gives (400 - 20) / 5 =
            // 76, which is then capped at MaxPaddingBetweenBars.
            paddingBetweenBars = (int)((width - Data.Length * 5) / (1 + Data.Length));

            paddingBetweenBars = System.Math.Max(0, paddingBetweenBars);
            paddingBetweenBars = System.Math.Min(paddingBetweenBars, MaxPaddingBetweenBars);

            // Integer division: with padding 5, (400 - 25) / 4 = 93, and never less than 1 pixel.
            int barWidth = (int)(width - paddingBetweenBars * (Data.Length + 1)) / Data.Length;
            barWidth = System.Math.Max(1, barWidth);

            DrawBars(pathFigure, barWidth, height);

            DrawLegend();
        }
    }
}
