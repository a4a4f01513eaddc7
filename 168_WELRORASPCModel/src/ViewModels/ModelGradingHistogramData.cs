/*
 * Holds the histogram bars for one grading category. Each bar pairs a range label with its
 * frequency, in a collection created once with the object.
 */
using System.Collections.ObjectModel;

namespace WELRORA.SPCModel.ViewModels
{
    public struct ModelHistogramData
    {
        public string StartEndString { get; set; }
        public int Frequency { get; set; }
    }

    public class ModelGradingHistogramData
    {
        public string Category { get; set; }
        public ObservableCollection<ModelHistogramData> HistogramData { get; } = new ObservableCollection<ModelHistogramData>();
    }
}
