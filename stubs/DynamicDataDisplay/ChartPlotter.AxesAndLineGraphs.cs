// Stand-in for more of Microsoft Research DynamicDataDisplay, written from the callers in
// WELRORA.ViewGraphsImplDynamicDataDisplay (052): the plotter's axes, the horizontal axis title,
// a line graph given by colour and thickness, and a data source over an untyped sequence.
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public partial class ChartPlotter
    {
        public GeneralAxis HorizontalAxis { get; set; }

        public GeneralAxis VerticalAxis { get; set; }
    }

    public class HorizontalAxisTitle : ContentControl
    {
    }

    public static class Plotter2DLineGraphExtensions
    {
        /// <summary>Adds a line through the points, drawn in the colour and thickness given, without markers.</summary>
        public static LineGraph AddLineGraph(this Plotter plotter, IPointDataSource pointSource, Color lineColor, double lineThickness, string description)
        {
            return plotter.AddLineGraph(pointSource, new Pen(new SolidColorBrush(lineColor), lineThickness), null, new PenDescription(description));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>An axis of the plot.</summary>
    public class GeneralAxis : ContentControl
    {
    }

    public class HorizontalAxis : GeneralAxis
    {
    }

    public class VerticalAxis : GeneralAxis
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public partial class EnumerableDataSource<T>
    {
        /// <summary>The items of an untyped sequence, each taken as a T.</summary>
        public EnumerableDataSource(IEnumerable data)
            : this(data?.Cast<T>())
        {
        }
    }
}
