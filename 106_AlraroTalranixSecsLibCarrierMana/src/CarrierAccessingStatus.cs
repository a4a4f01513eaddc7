/*
 * Defines the carrier accessing states used by the service's transition table, each tagged with an
 * AttributeItemValue. Null (255, item value -1) is hidden from editors, and CarrierNotAccessed is
 * an alias that shares NotAccessed's value 0.
 */
using System.ComponentModel;

using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public enum CarrierAccessingStatus : byte
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        [AttributeItemValueAttribute(-1)]
        Null = 255, // 0xFF   - internal

        [AttributeItemValueAttribute(0)]
        NotAccessed = 0,
        [AttributeItemValueAttribute(0)]
        CarrierNotAccessed = NotAccessed,

        [AttributeItemValueAttribute(1)]
        InAccess = 1,

        [AttributeItemValueAttribute(2)]
        CarrierComplete = 2,

        [AttributeItemValueAttribute(3)]
        CarrierStopped = 3,
    }
}
