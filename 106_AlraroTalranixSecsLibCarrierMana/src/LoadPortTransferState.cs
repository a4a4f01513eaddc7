using System;
using System.ComponentModel;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    /// <summary>
    /// Null and OutOfService share the value 0, so a state of 0 cannot tell them apart and ToString
    /// may show either name.
    /// </summary>
    [Flags]
    public enum LoadPortTransferState
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        [AttributeItemValueAttribute(-1)]
        Null = 0x0,             // -1 - internal, don't use this value as listitem to host!

        [AttributeItemValueAttribute(0)]
        OutOfService = 0x0,     // 0  - Internal status, to Host OutOfService is always reported as TransferBlocked,  	

        [AttributeItemValueAttribute(1)]
        TransferBlocked = 0x1,  // 1        

        [AttributeItemValueAttribute(2)]
        ReadyToLoad = 0x2,      // 2

        [AttributeItemValueAttribute(3)]
        ReadyToUnload = 0x4,    // 4

        /// <summary>
        /// Combined flag value 6; IsInState treats it as matching either of the two ready states.
        /// </summary>
        TransferReady = (ReadyToLoad | ReadyToUnload),  // 2 + 4 = 6, for internal use only

        /// <summary>
        /// Value 7, which covers every non-zero state.
        /// </summary>
        InService = (TransferReady | TransferBlocked)   // for internal, to Host InService is always reported as TransferBlocked
    }
}
