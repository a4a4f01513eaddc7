using System.Collections.Generic;
using System.Windows;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// One line of a UserControlLineChart: its points in data units, joined in list order.
    /// </summary>
    public class LineChartData : ChartData
    {
        public LineChartData(ChartValueType t, IList<Point> points) : base(t)
        {
            Points = points;
        }

        public IList<Point> Points { get; set; }
    }
}
