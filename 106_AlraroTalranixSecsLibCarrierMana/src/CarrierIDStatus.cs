/*
 * Lists the carrier ID verification states, byte-backed and tagged with AttributeItemValue. The
 * hidden Null member is 255 internally with item value -1, and the others carry matching numbers.
 */
using System.ComponentModel;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public enum CarrierIDStatus : byte
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        [AttributeItemValue(-1)]
        Null = 255, // 0xFF   - internal

        [AttributeItemValue(0)]
        IDNotRead = 0,

        [AttributeItemValue(1)]
        WaitingForHost = 1,

        [AttributeItemValue(2)]
        IDVerificationOK = 2,

        [AttributeItemValue(3)]
        IDVerificationFailed = 3,
    }
}
