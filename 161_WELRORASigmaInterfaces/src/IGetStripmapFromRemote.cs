/*
 * Gets substrate map data by ID from a remote side, reads bincode priorities and the tested and
 * skipped bincodes, and reports that processing is done.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface IGetStripmapFromRemote
    {
        List<char> GetBincodePriorities();
        char? GetTestedBincode();
        char? GetSkippedBincode();      
        void GetSubstrateMapData(string id);
        void ReportSubstrateProcessingComplete();
    }
}
