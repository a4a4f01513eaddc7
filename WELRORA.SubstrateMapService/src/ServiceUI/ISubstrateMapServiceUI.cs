using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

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

        /// <summary>Takes the bin codes of the host: the priority order, the code of a tested unit and of a skipped one.</summary>
        void InitializeBincodes(List<char> bincodePriorities, char? bincodeForTest, char? bincodeForSkip);

        /// <summary>The bin codes to test, highest priority first.</summary>
        List<char> GetBincodePriorities();

        /// <summary>The bin code that marks a tested unit.</summary>
        char? GetBincodeForTest();

        /// <summary>The bin code that marks a skipped unit.</summary>
        char? GetBincodeForSkip();

        /// <summary>The map of the substrate just loaded (null when there is none).</summary>
        ISubstrateMapData GetCurrentSubstrateMapData();

        /// <summary>Sets the processed map to report to the host (null clears it).</summary>
        void SetSubstrateMapDataForReporting(ISubstrateMapData substrateMapData);
    }
}
