using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// Frame of the charts: title on top, Y axis label and Y gridline labels on the left, the
    /// graph canvas, X gridline labels and X axis label below it, and the legend at the bottom.
    /// The graph canvas is flipped vertically, so y = 0 is its bottom edge and values grow upward.
    /// gridlineLabelsY is turned a quarter left, so Canvas.Left on it runs upward along the graph
    /// and a label at Left = y sits next to the gridline at y. Derived charts draw in Draw(),
    /// which runs when Data is set and when the graph canvas changes size.
    /// </summary>
    public class UserControlChart : UserControl
    {
        protected readonly Canvas graphCanvas;
        protected readonly Canvas gridlineLabelsX;
        protected readonly Canvas gridlineLabelsY;

        private readonly TextBlock titleTextBlock;
        private readonly TextBlock axisLabelXTextBlock;
        private readonly TextBlock axisLabelYTextBlock;
        private readonly WrapPanel legendPanel;

        private ChartData[] data;

        public UserControlChart()
        {
            OptimalGridlineSpacingY = 30;

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (int row = 0; row < 5; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = row == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            }

            titleTextBlock = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold };
            Place(grid, titleTextBlock, 0, 0, 3);

            axisLabelYTextBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, LayoutTransform = new RotateTransform(-90) };
            Place(grid, axisLabelYTextBlock, 1, 0, 1);

            graphCanvas = new Canvas
            {
                ClipToBounds = true,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform(1, -1)
            };
            Place(grid, graphCanvas, 1, 2, 1);

            gridlineLabelsY = new Canvas { Height = 20, LayoutTransform = new RotateTransform(-90) };
            gridlineLabelsY.SetBinding(WidthProperty, new Binding("ActualHeight") { Source = graphCanvas });
            Place(grid, gridlineLabelsY, 1, 1, 1);

            gridlineLabelsX = new Canvas { Height = 20 };
            Place(grid, gridlineLabelsX, 2, 2, 1);

            axisLabelXTextBlock = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            Place(grid, axisLabelXTextBlock, 3, 2, 1);

            legendPanel = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center };
            Place(grid, legendPanel, 4, 0, 3);

            Content = grid;

            graphCanvas.SizeChanged += (s, e) => Draw();
        }

        private static void Place(Grid grid, UIElement element, int row, int column, int columnSpan)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetColumnSpan(element, columnSpan);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Setting Data draws the chart again.
        /// </summary>
        public ChartData[] Data
        {
            get { return data; }
            set
            {
                data = value;
                Draw();
            }
        }

        public string Title
        {
            get { return titleTextBlock.Text; }
            set { titleTextBlock.Text = value; }
        }

        public string AxisLabelX
        {
            get { return axisLabelXTextBlock.Text; }
            set { axisLabelXTextBlock.Text = value; }
        }

        public string AxisLabelY
        {
            get { return axisLabelYTextBlock.Text; }
            set { axisLabelYTextBlock.Text = value; }
        }

        /// <summary>
        /// Wanted distance in pixels between horizontal gridlines; the value step is rounded to
        /// 1, 2 or 5 times a power of ten.
        /// </summary>
        public int OptimalGridlineSpacingY { get; set; }

        public virtual void Draw()
        {
        }

        /// <summary>
        /// One entry per ChartValueType in Data, in order of first use; types without a label are
        /// left out.
        /// </summary>
        protected void DrawLegend()
        {
            legendPanel.Children.Clear();
            if (Data == null)
            {
                return;
            }

            List<ChartValueType> shown = new List<ChartValueType>();
            foreach (ChartData chartData in Data)
            {
                ChartValueType chartValueType = chartData?.ChartValueType;
                if (chartValueType == null || string.IsNullOrEmpty(chartValueType.Label) || shown.Contains(chartValueType))
                {
                    continue;
                }
                shown.Add(chartValueType);
                legendPanel.Children.Add(new LegendLabel { labelText = chartValueType.Label, labelColor = chartValueType.Color });
            }
        }
    }
}
