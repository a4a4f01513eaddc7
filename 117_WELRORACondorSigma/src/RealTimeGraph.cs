/*
 * Shows a live force reading as a graph. A view model is built with a buffer size of 240 and a
 * range centred on zero from the force reader's MaxADCount. The graph engine renders it, and a
 * dispatcher timer adds the reader's current force count to it every 250 ms. When the reader or
 * the engine is missing, nothing is built and GetRealTimeGraph returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;


namespace WELRORA.CondorSigma;
public class RealTimeGraph
{
    private const int constGraphBufferSize = 240;
    /// <summary>
    /// At ApplicationIdle priority, ticks run only when the dispatcher has no higher-priority work,
    /// so samples can come later than the interval.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer graphtimer = new(System.Windows.Threading.DispatcherPriority.ApplicationIdle);


    private ViewModelRealTimeGraph? _viewModelRealTimeGraph;
    private readonly IForceReaderExtended? _forceReader;
    private readonly IGraphEngine? _graphEngine;

    public RealTimeGraph(IForceReaderExtended? forceReader, IGraphEngine? graphEngine)
    {
        _forceReader = forceReader;
        _graphEngine = graphEngine;
        if (_forceReader == null || _graphEngine == null)
        {
            return;
        }
        // The range is symmetric around zero. For example, a MaxADCount of 1000 gives -500 to 500.
        _viewModelRealTimeGraph = new ViewModelRealTimeGraph(constGraphBufferSize, -0.5 * _forceReader.MaxADCount,
            0.5 * _forceReader.MaxADCount, _graphEngine);
    }


    internal UIElement? GetRealTimeGraph(int height, bool big)
    {
        if (_viewModelRealTimeGraph == null)
        {
            return null;
        }

        UIElement graph = _graphEngine.ViewRealTimeGraphElement(_viewModelRealTimeGraph);

        // Grid
        Grid grid1 = new Grid();
        grid1.Background = Brushes.White;
        grid1.Height = height;
        grid1.Width = 500;
        grid1.Margin = new Thickness(3);
        grid1.Children.Add(graph);

        graphtimer.Interval = TimeSpan.FromMilliseconds(250);
        graphtimer.Tick += graphtimer_Tick;
        graphtimer.Start();

        // Return created UI stuff
        return grid1;
    }

    private void graphtimer_Tick(object? sender, EventArgs e)
    {
        try
        {
            _viewModelRealTimeGraph?.AddRealTimeMeasurement(_forceReader.CurrentForceCount);
        }
        catch (Exception ex)
        {
            Utils.HandleException(ex, false);
            // Stopping the timer ends sampling after the first failure, so the error is reported
            // once rather than on every tick.
            graphtimer.Stop();
        }
    }
}
