/*
 * Receives the leadframe slot numbers that are controlled remotely.
 */
using System.Collections.Generic;

namespace WELRORA.SharedClasses
{
    public interface IRemoteControlledLeadframeLoadEntry
    {
        void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers);
    }
}
