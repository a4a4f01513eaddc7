namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// View model of the real-time force graph; the graph engine binds its view to it.
    /// </summary>
    public interface IViewModelRealTimeGraph
    {
    }

    /// <summary>
    /// View model of the grading histogram; the graph engine binds its view to it.
    /// </summary>
    public interface IViewModelGradingHistogram
    {
    }

    /// <summary>
    /// One value of a histogram (see <see cref="IHistogramViewModel.HistogramValues"/>).
    /// </summary>
    public interface IValue
    {
    }
}
