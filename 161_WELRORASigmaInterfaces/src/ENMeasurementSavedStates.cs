namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// NotSaved is value 0, so a default-initialised value reads as not saved.
    /// </summary>
    public enum ENMeasurementSavedStates
    {
        /// <summary>The measurement is not saved</summary>
        NotSaved,
        /// <summary>The measurement is saved</summary>
        Saved,
        /// <summary>The measurement is skipped</summary>
        Skipped,
    }

}
