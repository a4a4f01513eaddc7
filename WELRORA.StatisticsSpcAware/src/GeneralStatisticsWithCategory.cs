namespace WELRORA.StatisticsSpcAware
{
    /// <summary>
    /// Statistics of one category of the results (a sample number, a group name or a grading),
    /// SPC aware.
    /// </summary>
    public class GeneralStatisticsWithCategory : SpcAwareStatistics
    {
        private object _category;

        public object Category
        {
            get { return _category; }
            set
            {
                _category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        /// <summary>
        /// Set for the categories (samples) whose pass/fail status is worked out.
        /// </summary>
        public bool CalculateStatus { get; set; }
    }
}
