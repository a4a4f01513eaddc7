namespace WELRORA.Statistics {
    /// <summary>
    /// A property of GeneralStatistics (by name) that has SPC control limits, with the name shown
    /// for it on screen.
    /// </summary>
    public class StatisticalProperty {
        public string PropertyName { get; set; }

        public string ScreenName { get; set; }
    }
}
