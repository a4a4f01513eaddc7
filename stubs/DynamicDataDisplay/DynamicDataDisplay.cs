// Stand-in for Microsoft Research DynamicDataDisplay: ChartPlotter, line graphs, data sources, markers, titles.
// Only the members jalberix calls; the plotter keeps what is added to it and draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class Plotter : ContentControl
    {
        /// <summary>Everything added to the plot: graphs, titles, headers.</summary>
        public Collection<object> Children { get; } = new Collection<object>();
    }

    public partial class ChartPlotter : Plotter
    {
    }

    public class PenDescription
    {
        public PenDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>A line through the points of a data source, drawn with a pen and a marker per point.</summary>
    public class LineGraph
    {
        public LineGraph(IPointDataSource dataSource, Pen pen, PointMarker marker, PenDescription description)
        {
            DataSource = dataSource;
            LinePen = pen;
            Marker = marker;
            Description = description;
        }

        public IPointDataSource DataSource { get; }
        public Pen LinePen { get; }
        public PointMarker Marker { get; }
        public PenDescription Description { get; }
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this Plotter plotter, IPointDataSource pointSource, Pen linePen, PointMarker marker, PenDescription description)
        {
            var graph = new LineGraph(pointSource, linePen, marker, description);
            // The graph is only added to Children, while in DynamicDataDisplay AddLineGraph puts a
            // rendered line on the plot.
            plotter.Children.Add(graph);
            return graph;
        }
    }

    public class VerticalAxisTitle : ContentControl
    {
    }

    public class Header : ContentControl
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>A horizontal line across the plot at Value.</summary>
    public class HorizontalLine : Control
    {
        public double Value { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();
    }

    /// <summary>Points from a sequence of items, through an x and a y mapping; further mappings set marker properties.</summary>
    public partial class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly IEnumerable<T> data;
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// In this stub the mappings are only stored and nothing applies them, whereas
        /// DynamicDataDisplay uses them to set marker properties such as tool tips.
        /// </summary>
        public Dictionary<DependencyProperty, Func<T, object>> Mappings { get; } = new Dictionary<DependencyProperty, Func<T, object>>();

        public void SetXMapping(Func<T, double> mapping) => xMapping = mapping;

        public void SetYMapping(Func<T, double> mapping) => yMapping = mapping;

        public void AddMapping(DependencyProperty property, Func<T, object> mapping) => Mappings[property] = mapping;

        public IEnumerable<Point> GetPoints() => data.Select(item => new Point(xMapping(item), yMapping(item)));
    }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class PointMarker : DependencyObject
    {
        public abstract UIElement CreateMarker();

        public abstract void SetPosition(UIElement marker, Point screenPoint);
    }

    public abstract class ShapeElementPointMarker : PointMarker
    {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(ShapeElementPointMarker));

        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }

        public double Size { get; set; } = 5;

        public Brush Brush { get; set; } = Brushes.Red;

        public Pen Pen { get; set; }
    }
}
