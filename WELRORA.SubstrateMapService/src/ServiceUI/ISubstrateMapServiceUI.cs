namespace WELRORA.SubstrateMapService.ServiceUI
{
    /// <summary>
    /// Holds the substrate (strip) map of the substrate being processed: the map the host sent for
    /// it, and the processed map that is reported back.
    /// </summary>
    public interface ISubstrateMapServiceUI
    {
        /// <summary>Takes the map document the host sent for the substrate with this id.</summary>
        void SetCurrentSubstrateMapString(string id, string substrateMapString);

        /// <summary>The map document of the processed substrate, to report to the host.</summary>
        string CreateSubstrateMapStringFromSubstrateMapDataToReport();
    }
}
