using Alraro.Common;

namespace Alraro.Talranix.SecsLib.ObjectServices
{
    /// <summary>
    /// Standard object kinds usable with S14F7. Each member's string representation is the object
    /// type name used in the protocol, so renaming a member is harmless but changing its attribute
    /// string changes what is sent or matched.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("CARRIER")]
        Carrier,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("SUBSTRATE")]
        Substrate,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("TRACE")]
        Trace,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("PROCESSJOB")]
        ProcessJob,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("CONTROLJOB")]
        ControlJob,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("SUBSTLOC")]
        SubstrateLocation,

        /// <summary>
        /// S14F7
        /// </summary>
        [EnumValueStringRepresentation("BATCHLOC")]
        BatchLocation
    }
}
