/*
 * Builds WPF views for each chart view model, either as elements to embed or as separate windows.
 * It also has chart utilities: reset zoom, save to a file path, read a mouse position and turn a
 * mouse area into chart values. It is found through MEF as IGraphEngine.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IGraphEngine))]
    public interface IGraphEngine
    {
        /// <summary>
        /// The element variants go inside an existing layout; the Window variants below return
        /// their own window.
        /// </summary>
        UIElement ViewCandleTrendGraph(ICandleTrendGraphViewModel vm);
        UIElement ViewFTGraphAndFDGraph(IMeasurementGraphViewModel vm);
        UIElement ViewHistogram(IHistogramViewModel vm);
        UIElement ViewGradingHistogram(IViewModelGradingHistogram vm);
        UIElement ViewParetogram(IParetogramViewModel vm);
        UIElement ViewTrendLineGraph(ITrendLineGraphViewModel vm);
        UIElement ViewCombinedTrendGraph(ICombinedTrendGraph vm);
        UIElement ViewFTGraphElement(IMeasurementGraphViewModel vm);
        UIElement ViewRealTimeGraphElement(IViewModelRealTimeGraph vm);
        Window ViewRealTimeGraph(IViewModelRealTimeGraph vm);
        Window ViewFTGraph(IMeasurementGraphViewModel vm);
        Window ViewFDGraph(IMeasurementGraphViewModel vm);
        /// <summary>
        /// Chart arguments are typed object, so the concrete chart type stays behind this
        /// interface.
        /// </summary>
        void ResetZoomForChart(object resetobject);
        void SaveChart(object chart, string filepath);
        Point GetPositionFromChart(object chart, MouseButtonEventArgs m);
        /// <summary>
        /// Turns a mouse area from start to end into data values for both corners.
        /// </summary>
        void GetValuesForMouseAreaFromStartToEnd(object chart, Point start, Point end, out double x1val, out double y1val, out double x2val, out double y2val);
    }
}
