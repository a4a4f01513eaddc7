namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// One item of a chart's Data, tagged with the ChartValueType that supplies its colour and
    /// legend text. BarChartData holds one bar, LineChartData one line.
    /// </summary>
    public abstract class ChartData
    {
        protected ChartData(ChartValueType chartValueType)
        {
            ChartValueType = chartValueType;
        }

        public ChartValueType ChartValueType { get; set; }
    }
}
