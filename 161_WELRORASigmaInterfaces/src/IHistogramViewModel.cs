/*
 * Histogram data for a chart: bin interval, computed X range, normalizer, label format and an
 * observable list of values.
 */
using System.Collections.ObjectModel;

namespace WELRORA.SigmaInterfaces
{
    public interface IHistogramViewModel
    {
        double Interval { get; }
        double CalcutatedHistogramXMinimum { get; }
        double CalcutatedHistogramXMaximum { get; }
        double HistogramNormalizer { get; }
        string LabelFormat { get; }

        ObservableCollection<IValue> HistogramValues { get; }
    }
}
