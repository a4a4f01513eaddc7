/*
 * Holds one bar's numeric value alongside the chart value type given.
 */
namespace WELRORA.Wpf.ControlLibrary
{
    public class BarChartData : ChartData
    {
        public BarChartData(ChartValueType t, double v) : base(t)
        {
            Value = v;
        }

        public double Value { get; set; }
    }
}
