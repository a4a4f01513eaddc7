using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// One bin of a histogram series: the category it belongs to, its range and its count.
    /// </summary>
    public class HistogramValue : IValue
    {
        public object Category { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        public double Center => (Start + End) / 2;
        public int Frequency { get; set; }
    }

    /// <summary>
    /// Histogram of statistics per category (sample, grading or group): the bins of every
    /// category, the common axis range, the bin width and the highest count.
    /// </summary>
    public class ViewModelHistogram : IHistogramViewModel
    {
        public double Interval { get; private set; }
        public double CalcutatedHistogramXMinimum { get; private set; }
        public double CalcutatedHistogramXMaximum { get; private set; }
        public double HistogramNormalizer { get; private set; }
        public string LabelFormat { get; private set; }
        public ObservableCollection<IValue> HistogramValues { get; } = new ObservableCollection<IValue>();

        public void LoadStatisticsHistogram(ObservableCollection<GeneralStatisticsWithCategory> statistics)
        {
            HistogramValues.Clear();
            LabelFormat = UnitCurrentTestResultPreset.GetLabelFormat();
            if (statistics == null)
            {
                return;
            }
            foreach (GeneralStatisticsWithCategory statistic in statistics)
            {
                foreach (var bin in statistic.Histogram)
                {
                    HistogramValues.Add(new HistogramValue { Category = statistic.Category, Start = bin.Start, End = bin.End, Frequency = bin.Frequency });
                }
            }
            var bins = HistogramValues.Cast<HistogramValue>().ToList();
            if (bins.Count == 0)
            {
                return;
            }
            Interval = bins[0].End - bins[0].Start;
            CalcutatedHistogramXMinimum = bins.Min(b => b.Start);
            CalcutatedHistogramXMaximum = bins.Max(b => b.End);
            HistogramNormalizer = bins.Max(b => b.Frequency);
        }
    }
}
