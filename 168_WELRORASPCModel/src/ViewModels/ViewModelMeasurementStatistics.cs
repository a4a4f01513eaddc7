/*
 * Exposes the statistics of one result type from a MeasurementResultStatistics object. Every
 * property is computed on read from the two fields, nothing is cached, and each setter raises
 * change notifications for all properties so bindings read them again.
 */
using System.Collections.ObjectModel;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The statistics of the selected result type, taken from the measurement result statistics:
    /// all results, per sample, per grading and per group.
    /// </summary>
    public class ViewModelMeasurementStatistics : SimpleINotifyPropertyChangedImplementation
    {
        private MeasurementResultStatistics _measurementResultStatistics;
        private TestResultType _resultType;

        /// <summary>
        /// The result type is cast to byte to look up its statistic; with no statistics set, this
        /// and every property built on it is null.
        /// </summary>
        public TestResultTypeStatistic CurrentStatistic => _measurementResultStatistics?.GetTestResultTypeStatistic((byte)_resultType);
        public SpcAwareStatistics AllStats => CurrentStatistic?.all_result_stats;
        public ObservableCollection<GeneralStatisticsWithCategory> SampleStats => CurrentStatistic?.samp_stats;
        public ObservableCollection<GeneralStatisticsWithCategory> GradingStats => CurrentStatistic?.rcod_stats;
        public ObservableCollection<GeneralStatisticsWithCategory> GroupStats => CurrentStatistic?.group_stats;

        /// <summary>
        /// Group statistics are only shown when the measurements are grouped.
        /// </summary>
        public bool ShowGroupStats => _measurementResultStatistics?.GroupStatistics ?? false;

        /// <summary>
        /// May be called before or after SetResultType; until SetResultType runs, the enum's
        /// default value is used.
        /// </summary>
        public void SetMeasurementResultStatistics(MeasurementResultStatistics measurementResultStatistics)
        {
            _measurementResultStatistics = measurementResultStatistics;
            Refresh();
        }

        public void SetResultType(TestResultType resultType)
        {
            _resultType = resultType;
            Refresh();
        }

        /// <summary>
        /// Every property depends on both fields, so all of them are announced whichever field
        /// changed.
        /// </summary>
        private void Refresh()
        {
            OnPropertyChanged(nameof(CurrentStatistic));
            OnPropertyChanged(nameof(AllStats));
            OnPropertyChanged(nameof(SampleStats));
            OnPropertyChanged(nameof(GradingStats));
            OnPropertyChanged(nameof(GroupStats));
            OnPropertyChanged(nameof(ShowGroupStats));
        }
    }
}
