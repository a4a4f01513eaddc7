using System.Windows.Media;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// A kind of value in a chart (for example "pass" or "fail"): the colour it is drawn in and
    /// the text the legend shows for it.
    /// </summary>
    public class ChartValueType
    {
        public string Label { get; set; }

        public Color Color { get; set; }
    }
}
