namespace WELRORA.SecsGemUsingWeitblick
{
    /// <summary>
    /// The error numbers of this plug-in's exceptions; the same numbers as in the FabLink module
    /// (WELRORA.SecsGemUsingFabLink) that followed it.
    /// </summary>
    enum ApplicationErrors
    {
        ErrorInMapData = 1003,
        RemoteCommandRejected = 1018,
        MeasurementResultNotFound = 1020,
    }
}
