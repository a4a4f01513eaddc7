namespace WELRORA.Statistics {
    /// <summary>
    /// Whether an observation is added to or removed from the statistics. The callers name the two
    /// modes in several ways; the names of one mode share its value.
    /// </summary>
    public enum ENStatisticModes {
        Add = 0,
        Del = 1,
        AddData = Add,
        ChangeOrRemoveData = Del,
        STATISTIC_MODE_ADD = Add,
        STATISTIC_MODE_DELETE = Del,
        add = Add,
        delete = Del,
        /// <summary>
        /// Used when a calibration reference measurement is collected.
        /// </summary>
        enBothAtms = Add,
        /// <summary>
        /// Used when the results of a deleted measurement are taken out of the statistics.
        /// </summary>
        NORMAL = Del,
    }
}
