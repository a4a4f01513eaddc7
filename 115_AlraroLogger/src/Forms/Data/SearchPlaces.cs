namespace Alraro.Logger.Forms.Data
{
    /// <summary>
    /// Search search in data, e.g. the current logger
    /// </summary>
    enum SearchPlaces
    {
        /// <summary>
        /// As the first member, this is the default SearchPlaces value.
        /// </summary>
        CurrentLogger,  // Restrict search to current logger, e.g. dont search the full repository
        All             // Search in whole repository
    }
}
