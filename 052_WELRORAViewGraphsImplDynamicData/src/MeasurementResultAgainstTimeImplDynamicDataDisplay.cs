/*
 * Builds DynamicDataDisplay ChartPlotter charts from ForceGraphData measurement samples and
 * returns them as WPF UIElements. Each public method creates a new plotter with axes, a header and
 * a horizontal axis title. When samples are supplied, it wraps them in an EnumerableDataSource
 * whose X and Y mappings pick the fields to draw, then adds one red line of thickness 1. The index
 * chart picks its mapping helper from the runtime type of the first sample. The time and distance
 * charts scale seconds and metres by 1e6 and convert force to the unit set in SiUnitsBase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using WELRORA.ForceGraphDataVisualizer;
using WELRORA.CondorSigma;
using System.Windows.Media;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace WELRORA.ViewGraphsImplDynamicDataDisplay
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments and the static force-unit
    /// settings in SiUnitsBase.
    /// </summary>
    public class MeasurementResultAgainstTimeImplDynamicDataDisplay : IMeasurementResultsAgainstTime
    {

        #region MeasurementResultsAgainstTime

        /// <summary>
        /// Plots one chosen field against the sample Index. The enum name serves as header,
        /// vertical title and legend text. A null or empty list still returns a plotter with titles
        /// but no line.
        /// </summary>
        public UIElement GetUIElementMeasurementResultAgainstTime(GraphsToShowAgainstTime graphToShow, IList<ForceGraphData> measurementSamples)
        {
            Trace.WriteLine(string.Format("Showing {0}", graphToShow));
            ChartPlotter plotter = new ChartPlotter()
            {
                HorizontalAxis = new HorizontalAxis(),
                VerticalAxis = new VerticalAxis()
            };
            Header header = new Header() { Content = graphToShow.ToString() };
            plotter.Children.Add(header);
            HorizontalAxisTitle hAxisTitle = new HorizontalAxisTitle()
            { Content = "Index" };
            plotter.Children.Add(hAxisTitle);

            VerticalAxisTitle vAxisTitle = new VerticalAxisTitle()
            { Content = graphToShow.ToString() };
            plotter.Children.Add(vAxisTitle);
            // Only element 0 is inspected, so the whole list goes to the extended helper whenever
            // the first sample is a ForceGraphDataExtended.
            if (measurementSamples!=null && measurementSamples.Count > 0)
                if (measurementSamples[0] is ForceGraphDataExtended)
                {
                    // The extended helper never returns null, so no check is needed here. For an
                    // enum value it does not handle, only the X mapping is set.
                    EnumerableDataSource<ForceGraphDataExtended> graph = GetDataToPlotExtended(graphToShow, measurementSamples);
                    plotter.AddLineGraph(graph, Colors.Red, 1, graphToShow.ToString());

                }
                else
                {
                    // This helper returns null for values that exist only on the extended type,
                    // such as dFdt, so the check keeps AddLineGraph from receiving null.
                    EnumerableDataSource<ForceGraphData> graph = GetDataToPlot(graphToShow, measurementSamples);
                    if (graph != null)
                        plotter.AddLineGraph(graph, Colors.Red, 1, graphToShow.ToString());
                }
            return plotter;
        }

        /// <summary>
        /// Types the source as ForceGraphDataExtended so the mappings can reach the extended
        /// fields. Callers must therefore pass samples of that type. It handles 16 values: the six
        /// shared with GetDataToPlot plus dFdt and the count, sine and cosine fields for each axis.
        /// </summary>
        private static EnumerableDataSource<ForceGraphDataExtended> GetDataToPlotExtended(GraphsToShowAgainstTime graphToShow, IEnumerable<ForceGraphData> measurementSamples)
        {
            EnumerableDataSource<ForceGraphDataExtended> graph = new EnumerableDataSource<ForceGraphDataExtended>(measurementSamples);
            // X is the sample's Index rather than its time, which matches the "Index" horizontal
            // title set by the caller.
            graph.SetXMapping(s => s.Index);
            switch (graphToShow)
            {
                case GraphsToShowAgainstTime.xPos:
                    graph.SetYMapping(s => s.xPos);
                    break;
                case GraphsToShowAgainstTime.yPos:
                    graph.SetYMapping(s => s.yPos);
                    break;
                case GraphsToShowAgainstTime.zPos:
                    graph.SetYMapping(s => s.zPos);
                    break;
                case GraphsToShowAgainstTime.Force:
                    graph.SetYMapping(s => s.Force);
                    break;
                case GraphsToShowAgainstTime.dFdt:
                    graph.SetYMapping(s => s.dFdt);
                    break;
                case GraphsToShowAgainstTime.ForceWithoutCorrelationFactor:
                    graph.SetYMapping(s => s.ForceWithoutCorrelationFactor);
                    break;
                case GraphsToShowAgainstTime.xPosCount:
                    graph.SetYMapping(s => s.XPosCount);
                    break;
                case GraphsToShowAgainstTime.xPosSin:
                    graph.SetYMapping(s => s.XPosSin);
                    break;
                case GraphsToShowAgainstTime.xPosCos:
                    graph.SetYMapping(s => s.XPosCos);
                    break;
                case GraphsToShowAgainstTime.yPosCount:
                    graph.SetYMapping(s => s.YPosCount);
                    break;
                case GraphsToShowAgainstTime.yPosSin:
                    graph.SetYMapping(s => s.YPosSin);
                    break;
                case GraphsToShowAgainstTime.yPosCos:
                    graph.SetYMapping(s => s.YPosCos);
                    break;
                case GraphsToShowAgainstTime.zPosCount:
                    graph.SetYMapping(s => s.ZPosCount);
                    break;
                case GraphsToShowAgainstTime.zPosSin:
                    graph.SetYMapping(s => s.ZPosSin);
                    break;
                case GraphsToShowAgainstTime.zPosCos:
                    graph.SetYMapping(s => s.ZPosCos);
                    break;
                case GraphsToShowAgainstTime.RawForceCounts:
                    graph.SetYMapping(s => s.RawForceCounts);
                    break;
                // Unlike GetDataToPlot, an unhandled value still returns the source, with no Y
                // mapping set.
                default:
                    break;
            }

            return graph;
        }
        /// <summary>
        /// Covers only the six fields available on base ForceGraphData: the three positions, Force,
        /// ForceWithoutCorrelationFactor and RawForceCounts.
        /// </summary>
        private static EnumerableDataSource<ForceGraphData> GetDataToPlot(GraphsToShowAgainstTime graphToShow, IEnumerable<ForceGraphData> measurementSamples)
        {
            EnumerableDataSource<ForceGraphData> graph = new EnumerableDataSource<ForceGraphData>(measurementSamples);

            graph.SetXMapping(s => s.Index);

            switch (graphToShow)
            {
                case GraphsToShowAgainstTime.xPos:
                    graph.SetYMapping(s => s.xPos);
                    break;
                case GraphsToShowAgainstTime.yPos:
                    graph.SetYMapping(s => s.yPos);
                    break;
                case GraphsToShowAgainstTime.zPos:
                    graph.SetYMapping(s => s.zPos);
                    break;
                case GraphsToShowAgainstTime.Force:
                    graph.SetYMapping(s => s.Force);
                    break;
                case GraphsToShowAgainstTime.ForceWithoutCorrelationFactor:
                    graph.SetYMapping(s => s.ForceWithoutCorrelationFactor);
                    break;
                case GraphsToShowAgainstTime.RawForceCounts:
                    graph.SetYMapping(s => s.RawForceCounts);
                    break;
                // Unlike the extended version, an unhandled value yields no data source, so no line is added.
                default:
                    return null;
            }
            return graph;
        }
        #endregion

        #region UIElementMeasurementResultPositionTime
        /// <summary>
        /// Plots one position coordinate, chosen by Axis, against time, both in micro-units. The
        /// vertical title is added only when samples are not null, while the header and horizontal
        /// title are always present.
        /// </summary>
        public UIElement GetUIElementMeasurementResultPositionTime(IEnumerable<ForceGraphData> measurementSamples,
            LinearAxis Axis)
        {
            ChartPlotter plotter = new ChartPlotter();
            plotter.HorizontalAxis = new HorizontalAxis();
            plotter.VerticalAxis = new VerticalAxis();

            Header header = new Header() { Content = Resources.Distance + " - " + Resources.Time };
            plotter.Children.Add(header);
            HorizontalAxisTitle hAxisTitle = new HorizontalAxisTitle() { Content = Resources.Time + " [µs]" };
            plotter.Children.Add(hAxisTitle);
            // Built before the null check but only attached inside it, so a null sample list gives
            // a chart without a vertical title.
            string vAxisTitleString = Resources.Distance + " [µm]";

            if (measurementSamples != null)
            {

                EnumerableDataSource<ForceGraphData> graph = new EnumerableDataSource<ForceGraphData>(measurementSamples);

                // Converts seconds to microseconds to match the "[µs]" title; for example, a Time
                // of 0.0025 is plotted at 2500.
                graph.SetXMapping(s => 1e6 * s.Time);

                switch (Axis)
                {
                    case LinearAxis.X:
                        // Converts metres to micrometres to match the "[µm]" title; for example,
                        // an xPos of 0.000012 is plotted at 12.
                        graph.SetYMapping(s => 1e6 * s.xPos);
                        break;
                    case LinearAxis.Y:
                        graph.SetYMapping(s => 1e6 * s.yPos);
                        break;
                    case LinearAxis.Z:
                        graph.SetYMapping(s => 1e6 * s.zPos);
                        break;
                    // Any other Axis value leaves the Y mapping unset.
                    default:
                        break;
                }

                VerticalAxisTitle vAxisTitle = new VerticalAxisTitle() { Content = vAxisTitleString };
                plotter.Children.Add(vAxisTitle);

                plotter.AddLineGraph(graph, Colors.Red, 1, "Force");
            }
            return plotter;
        }
        #endregion

        #region UIElementMeasurementResultForceTime

        /// <summary>
        /// Plots Force against time in microseconds. The vertical title's unit suffix is chosen
        /// together with the Y mapping, so label and values always agree.
        /// </summary>
        public UIElement GetUIElementMeasurementResultForceTime(IEnumerable<ForceGraphData> MeasurementSamples,
            LinearAxis Axis)
        {
            ChartPlotter plotter = new ChartPlotter()
            {
                HorizontalAxis = new HorizontalAxis(),
                VerticalAxis = new VerticalAxis()
            };

            Header header = new Header() { Content = Resources.Force + " - " + Resources.Time };
            plotter.Children.Add(header);
            HorizontalAxisTitle hAxisTitle = new HorizontalAxisTitle() { Content = Resources.Time + " [µs]" };
            plotter.Children.Add(hAxisTitle);

            // The suffix " [gf]" or " [N]" is appended in the switch below, after the unit has
            // been decided.
            string vAxisTitleString =Resources.Force;

            if (MeasurementSamples != null)
            {

                EnumerableDataSource<ForceGraphData> graph = new EnumerableDataSource<ForceGraphData>(MeasurementSamples);

                graph.SetXMapping(s => 1e6 * s.Time);

                // The unit is read once, when the chart is built, so the mapping and title chosen
                // here stay fixed for this plotter.
                switch (SiUnitsBase.ForceUnit)
                {
                    case EnForceUnit.GramForce:
                        // Converts newtons to gram-force by dividing by the newtons-per-gram-force
                        // factor; with a factor of f, a Force of F newtons is plotted as F / f.
                        graph.SetYMapping(s => s.Force / SiUnitsBase.NewtonPerGramForce);
                        vAxisTitleString += " [gf]";
                        break;
                    case EnForceUnit.Newton:
                    // Newton and any unrecognised unit both plot the raw Force value labelled in
                    // newtons.
                    default:
                        graph.SetYMapping(s => s.Force);
                        vAxisTitleString += " [N]";
                        break;
                }

                VerticalAxisTitle vAxisTitle = new VerticalAxisTitle() { Content = vAxisTitleString };
                plotter.Children.Add(vAxisTitle);

                plotter.AddLineGraph(graph, Colors.Red, 1,Resources.Force);
            }
            return plotter;
        }

        #endregion

        #region UIElementMeasurementResultForceDistance
        /// <summary>
        /// Plots force in the configured unit against the position on the chosen Axis in
        /// micrometres. The Axis switch sets only X and the unit switch sets only Y, so the two are
        /// independent.
        /// </summary>
        public UIElement GetUIElementMeasurementResultForceDistance(IEnumerable<ForceGraphData> MeasurementSamples,
            LinearAxis Axis)
        {
            ChartPlotter plotter = new ChartPlotter()
            {
                HorizontalAxis = new HorizontalAxis(),
                VerticalAxis = new VerticalAxis()
            };

            Header header = new Header() { Content = Resources.Force + " - " + Resources.Distance };
            plotter.Children.Add(header);
            HorizontalAxisTitle hAxisTitle = new HorizontalAxisTitle() { Content = Resources.Distance + " [µm]" };
            plotter.Children.Add(hAxisTitle);
            string vAxisTitleString =Resources.Force;

            if (MeasurementSamples != null)
            {

                EnumerableDataSource<ForceGraphData> graph = new EnumerableDataSource<ForceGraphData>(MeasurementSamples);

                // Axis chooses which coordinate becomes the horizontal value; each case scales
                // metres by 1e6 for the "[µm]" title.
                switch (Axis)
                {
                    case LinearAxis.X:
                        graph.SetXMapping(s => 1e6 * s.xPos);
                        break;

                    case LinearAxis.Y:
                        graph.SetXMapping(s => 1e6 * s.yPos);
                        break;
                    case LinearAxis.Z:
                        graph.SetXMapping(s => 1e6 * s.zPos);
                        // For Z the horizontal title is extended with a reading hint, appended to
                        // the text set above, so only Z charts carry the note.
                        hAxisTitle.Content = (hAxisTitle?.Content?.ToString() + " (Look from right to left, position decreases over time)");
                        break;
                    // Any other Axis value leaves the X mapping unset.
                    default:
                        break;
                }

                // Same unit handling as the force-time chart: gram-force divides by the conversion
                // factor, while everything else stays in newtons.
                switch (SiUnitsBase.ForceUnit)
                {
                    case EnForceUnit.GramForce:
                        graph.SetYMapping(s => s.Force / SiUnitsBase.NewtonPerGramForce);
                        vAxisTitleString += " [gf]";
                        break;
                    case EnForceUnit.Newton:
                    default:
                        graph.SetYMapping(s => s.Force);
                        vAxisTitleString += " [N]";
                        break;
                }

                VerticalAxisTitle vAxisTitle = new VerticalAxisTitle() { Content = vAxisTitleString };
                plotter.Children.Add(vAxisTitle);

                // The legend uses the localized Force name from Resources, matching the header and
                // vertical title.
                plotter.AddLineGraph(graph, Colors.Red, 1, Resources.Force);
            }
            return plotter;
        }

        #endregion
    }
}
