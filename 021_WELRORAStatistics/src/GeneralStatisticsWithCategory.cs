namespace WELRORA.Statistics {
    /// <summary>
    /// Statistics of one category of the results: a sample number, a group name or a grading.
    /// </summary>
    public class GeneralStatisticsWithCategory : GeneralStatistics {
        private object _category;

        public object Category {
            get { return _category; }
            set {
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }
    }
}
