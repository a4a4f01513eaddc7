namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Indicates after which time interval a new file is written. The choice depends on the amount of
    /// messages logged. Please keep in mind that the file limit of modern Windows is in the
    /// millions, but still there is a limit - and accessing a file in a directory with too many
    /// files reduces the performance - so choose your appropriate pattern. None selects only
    /// the defined file. The logging handler cannot start new files in this case.
    /// </summary>
    public enum NewFilePattern
    {
        /// <summary>
        /// No rollover: only the configured file is ever written.
        /// </summary>
        None,
        /// <summary>
        /// Minute rollover can create many files quickly; each step up the list gives fewer and
        /// larger files.
        /// </summary>
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    };
}
