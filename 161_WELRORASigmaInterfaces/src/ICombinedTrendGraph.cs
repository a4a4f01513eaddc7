/*
 * View model for a chart that shows two value series over a shared category axis. It exposes a
 * collection view of the items, the property names to bind and labels and formats for each series.
 * Each series also has its own control-limit settings and its own axis range.
 */
using System.ComponentModel;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface ICombinedTrendGraph
    {
        /// <summary>
        /// The items the chart binds to; the Property strings name fields on these items.
        /// </summary>
        ICollectionView CollectionViewValues { get; }

        string Value1Property { get; }
        string Min1Property { get; }
        string Max1Property { get; }
        string Value2Property { get; }
        string Avg1Label { get; }
        string Value1Label { get; }
        string Range1Label { get; }
        string Value1Format { get; }
        string StdDevLabel { get; }
        string Value2Label { get; }
        string Value2Format { get; }
        string CategoryProperty { get; }
        /// <summary>
        /// Control limits for series 1; series 2 has a matching set of its own below.
        /// </summary>
        Visibility ShowControlLimitsValue1 { get; }
        double Value1LCL { get; }
        double Value1UCLToLCL { get; }
        double Value1AGL { get; }
        double Value1AGLWidth { get; }

        Visibility ShowControlLimitsValue2 { get; }
        double Value2LCL { get; }
        double Value2UCLToLCL { get; }
        double Value2AGL { get; }
        double Value2AGLWidth { get; }
        /// <summary>
        /// Each series has its own axis range, so the two can be scaled independently.
        /// </summary>
        double Value1Minimum { get; }
        double Value1Maximum { get; }
        double Value2Minimum { get; }
        double Value2Maximum { get; }

    }
}
