/*
 * Pairs an integer index list with one automation entry that can be read and replaced.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface IEntryWithIndexList
    {
        List<int> IndexList { get; set; }

        IAutomationEntry GetEntry();
        void SetEntry(IAutomationEntry entry);
    }
}
