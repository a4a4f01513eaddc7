// Equipment performance tracking messages (E116) between the tool and FabLink's EPT trackers,
// written by hand in place of the xsd-generated classes (see MessageBase.cs).
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    /// <summary>
    /// Defines the XML bodies of the tracker messages: three state requests, each naming its
    /// service and carrying one tracker object of its own type, and a GetEPTTrackerInfo request
    /// listing trackers, answered by a reply that lists entries of a fuller tracker type under the
    /// same name. Each Name is a one-member enum, so its default value is already the right name.
    /// </summary>
    public enum EptTracker_EPTStateIdle_RequestName { EPTStateIdle }
    public enum EptTracker_EPTStateBusy_RequestName { EPTStateBusy }
    public enum EptTracker_EPTStateBlocked_RequestName { EPTStateBlocked }
    public enum EptTracker_GetEPTTrackerInfo_RequestName { GetEPTTrackerInfo }

    public class EptTracker_EPTStateIdle_Request : RequestBase
    {
        [XmlAttribute] public EptTracker_EPTStateIdle_RequestName Name { get; set; }
        public EptTracker_SimpleEptTracker Object { get; set; }
    }

    public class EptTracker_EPTStateBusy_Request : RequestBase
    {
        [XmlAttribute] public EptTracker_EPTStateBusy_RequestName Name { get; set; }
        public EptTracker_BusyEptTracker Object { get; set; }
    }

    public class EptTracker_EPTStateBlocked_Request : RequestBase
    {
        [XmlAttribute] public EptTracker_EPTStateBlocked_RequestName Name { get; set; }
        public EptTracker_BlockedEptTracker Object { get; set; }
    }

    /// <summary>The host asks for the state of the listed trackers.</summary>
    public class EptTracker_GetEPTTrackerInfo_Request : RequestBase
    {
        [XmlAttribute] public EptTracker_GetEPTTrackerInfo_RequestName Name { get; set; }
        /// <summary>
        /// Serialized as an EPTTrackerList element holding one EPTTracker element per entry; a null
        /// array writes no wrapper at all.
        /// </summary>
        [XmlArrayItem("EPTTracker")] public EptTracker_SimpleEptTracker[] EPTTrackerList { get; set; }
    }

    public class EptTracker_GetEPTTrackerInfo_Reply : ReplyBase
    {
        [XmlAttribute] public EptTracker_GetEPTTrackerInfo_RequestName Name { get; set; }
        [XmlArrayItem("EPTTracker")] public EptTracker_ComplexEptTracker[] EPTTrackerList { get; set; }
    }

    /// <summary>
    /// One-member name enums like those of the requests, so their default is their only value.
    /// </summary>
    public enum EptTracker_EPTStateIdle_ReplyBaseName { EPTStateIdle }
    public enum EptTracker_EPTStateBusy_ReplyBaseName { EPTStateBusy }
    public enum EptTracker_EPTStateBlocked_ReplyBaseName { EPTStateBlocked }
}
