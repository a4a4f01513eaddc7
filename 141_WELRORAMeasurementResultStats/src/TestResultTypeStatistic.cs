using System.Collections.ObjectModel;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma {

    /// <summary>
    /// The statistics of one result type of a sample or query (the older copy in 117 keeps plain
    /// GeneralStatistics). Only the three summary properties notify; replacing the other properties or collections does
    /// not refresh bound views.
    /// </summary>
    public class TestResultTypeStatistic : SimpleINotifyPropertyChangedImplementation {

        #region members

        private StatisticsOverStatistics _rcod_osta;

        private StatisticsOverStatistics _samp_osta;

        private StatisticsOverStatistics _group_osta;

        #endregion members

        #region properties

        public byte result_nr {
            get; set;
        }

        public double unit_factor { get; set; }

        public string unit_name { get; set; }

        public bool result_filter { get; set; }

        public SPCParameters spc_parameters { get; set; }

        public SpcAwareStatistics all_result_stats { get; set; }

        /// <summary>
        /// Items added to or removed from the collection notify views, but assigning a new
        /// collection does not.
        /// </summary>
        public ObservableCollection<GeneralStatisticsWithCategory> rcod_stats { get; set; }

        public ObservableCollection<GeneralStatisticsWithCategory> samp_stats { get; set; }

        public ObservableCollection<GeneralStatisticsWithCategory> group_stats { get; set; }

        /// <summary>
        /// Über Statitstik Statistik des Ripcodes
        /// </summary>
        public StatisticsOverStatistics rcod_osta {
            get { return _rcod_osta; }
            set {
                // Raises the notification only on an actual change; the comparison is by reference
                // unless the type overloads the operator, so an equal but different instance still
                // notifies.
                if (_rcod_osta != value) {
                    _rcod_osta = value;
                    // The name string has to match the property name exactly, or bound views miss
                    // the update.
                    this.OnPropertyChanged("rcod_osta");
                }
            }
        }

        /// <summary>
        /// Über Statitstik Statistik des Samples
        /// </summary>
        public StatisticsOverStatistics samp_osta {
            get { return _samp_osta; }
            set {
                if (_samp_osta != value) {
                    _samp_osta = value;
                    this.OnPropertyChanged("samp_osta");
                }
            }
        }

        /// <summary>
        /// Über Statitstik Statistik der Ripcodes in einer Sample-Group
        /// </summary>
        public StatisticsOverStatistics group_osta {
            get { return _group_osta; }
            set {
                if (_group_osta != value) {
                    _group_osta = value;
                    this.OnPropertyChanged("group_osta");
                }
            }
        }
        #endregion properties
    }
}
