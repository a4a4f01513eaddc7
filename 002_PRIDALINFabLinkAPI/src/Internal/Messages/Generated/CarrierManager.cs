// Carrier management messages (E87) between the tool and FabLink's carrier manager. The reply
// classes carry the names the reply list of Messages.Reply.cs gives them; the schema that defined
// the requests is not in the tree, so both directions share one request class with the fields the
// carrier services need (see CarrierManager.cs). Written by hand (see MessageBase.cs).
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    /// <summary>
    /// A carrier manager request in either direction. Name is the service (e.g. "CarrierIDRead",
    /// "Bind"); the other fields are filled as the service needs them.
    /// </summary>
    public class CarrierManager_Request : RequestBase
    {
        /// <summary>
        /// Every carrier service request uses this one class, so Name is the only field here that
        /// tells the services apart. XmlSerializer leaves a null string attribute out of the XML,
        /// and the same holds for the other string attributes below.
        /// </summary>
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// A null value leaves the attribute out, while an empty string writes CarrierID="". On
        /// read, an absent attribute comes back as null, so code that tests for a missing ID has to
        /// handle both null and empty.
        /// </summary>
        [XmlAttribute] public string CarrierID { get; set; }
        /// <summary>
        /// A byte attribute always has a value, so XmlSerializer pairs it with PortIDSpecified and
        /// writes the attribute only while that flag is true. Setting PortID to 3 without setting
        /// PortIDSpecified sends no PortID at all, and port numbers are limited to 0–255.
        /// </summary>
        [XmlAttribute] public byte PortID { get; set; }
        /// <summary>
        /// This flag is not part of the XML itself. XmlSerializer sets it to true on read when the
        /// PortID attribute was present, so a reader can tell port 0 from no port.
        /// </summary>
        [XmlIgnore] public bool PortIDSpecified { get; set; }
        /// <summary>
        /// Location is free text and is omitted when null; nothing here checks its form.
        /// </summary>
        [XmlAttribute] public string Location { get; set; }
        /// <summary>A state the service sets: access mode, service status, transfer or accessing state.</summary>
        [XmlAttribute] public byte State { get; set; }
        /// <summary>
        /// State follows the same pattern as PortIDSpecified and is written only when this flag is
        /// true, because 0 is a legal byte and could not otherwise be told from an unset state.
        /// </summary>
        [XmlIgnore] public bool StateSpecified { get; set; }
        /// <summary>
        /// Capacity and CapacitySpecified work as a pair, so a Capacity of 25 is sent only once
        /// CapacitySpecified is true.
        /// </summary>
        [XmlAttribute] public byte Capacity { get; set; }
        [XmlIgnore] public bool CapacitySpecified { get; set; }
        /// <summary>
        /// The count is held in a byte, so it is at most 255. It is written only while
        /// SubstrateCountSpecified is true.
        /// </summary>
        [XmlAttribute] public byte SubstrateCount { get; set; }
        [XmlIgnore] public bool SubstrateCountSpecified { get; set; }
        /// <summary>
        /// Usage, DataSection and Data are plain string attributes. XmlSerializer escapes markup
        /// characters such as &lt; and &amp; on write and unescapes them on read.
        /// </summary>
        [XmlAttribute] public string Usage { get; set; }
        [XmlAttribute] public string DataSection { get; set; }
        /// <summary>
        /// DataSize is a separate ulong, and nothing in this class ties it to the length of Data,
        /// so the sender sets both. It is written only while DataSizeSpecified is true.
        /// </summary>
        [XmlAttribute] public ulong DataSize { get; set; }
        [XmlIgnore] public bool DataSizeSpecified { get; set; }
        [XmlAttribute] public string Data { get; set; }
        /// <summary>The event of an EventNotify request.</summary>
        [XmlAttribute] public string Event { get; set; }
        /// <summary>
        /// The array is written as a SlotMap element holding one Slot child per entry, in array
        /// order. A null array leaves out the SlotMap element and an empty array writes an empty
        /// one; on read, a missing element leaves the property null, so readers check for null
        /// before indexing.
        /// </summary>
        [XmlArrayItem("Slot")] public CarrierManager_Slot[] SlotMap { get; set; }
        /// <summary>
        /// ContentMap uses the same wrapping as SlotMap, with Content children. The class does not
        /// require ContentMap and SlotMap to have the same length.
        /// </summary>
        [XmlArrayItem("Content")] public CarrierManager_Content[] ContentMap { get; set; }
        /// <summary>The variables of an EventNotify request.</summary>
        [XmlArrayItem("Var")] public CarrierManager_AlarmVariable[] VarList { get; set; }
        /// <summary>The alarm of an Alarm notification of the host.</summary>
        public CarrierManager_Alarm Alarm { get; set; }
    }

    /// <summary>
    /// State has no Specified flag, so every slot is written with a State attribute, including
    /// State="0".
    /// </summary>
    public class CarrierManager_Slot { [XmlAttribute] public byte State { get; set; } }

    /// <summary>
    /// Both IDs are string attributes left out when null, so a content entry with neither set is
    /// written as a bare Content element.
    /// </summary>
    public class CarrierManager_Content
    {
        [XmlAttribute] public string LotID { get; set; }
        [XmlAttribute] public string SubstrateID { get; set; }
    }

    /// <summary>The E87 alarms the host reports about a load port or carrier.</summary>
    public enum CarrierManager_AlarmName
    {
        /// <summary>
        /// XmlSerializer writes an enum as its member name wherever one is serialized. Renaming a
        /// member therefore changes the text on the wire, while reordering changes only the numeric
        /// values 0 to 8.
        /// </summary>
        AccessModeViolation, ManualAccessModeViolation, AttemptToUseOutOfServiceLoadPort, PIOFailure, CarrierPresenceError,
        DuplicateCarrierID, CarrierVerificationFailure, SlotMapReadFailed, SlotMapVerificationFailed,
    }

    /// <summary>What FabLink knows of a carrier.</summary>
    public class CarrierManager_CarrierInfo
    {
        /// <summary>
        /// The request's attribute rules apply here too: strings are omitted when null, and PortID
        /// and Capacity are sent only when their Specified flags are set.
        /// </summary>
        [XmlAttribute] public string ID { get; set; }
        [XmlAttribute] public byte PortID { get; set; }
        [XmlIgnore] public bool PortIDSpecified { get; set; }
        /// <summary>
        /// AccessingStatus, SlotMapStatus and IDStatus have no Specified flags, so they are always
        /// written, and a value never filled in goes out as 0.
        /// </summary>
        [XmlAttribute] public byte AccessingStatus { get; set; }
        [XmlAttribute] public byte SlotMapStatus { get; set; }
        [XmlAttribute] public byte IDStatus { get; set; }
        [XmlAttribute] public byte Capacity { get; set; }
        [XmlIgnore] public bool CapacitySpecified { get; set; }
        [XmlAttribute] public string Location { get; set; }
        [XmlAttribute] public string Usage { get; set; }
        /// <summary>
        /// These are the same slot and content map shapes as in the request, with the same
        /// null-versus-empty behaviour.
        /// </summary>
        [XmlArrayItem("Slot")] public CarrierManager_Slot[] SlotMap { get; set; }
        [XmlArrayItem("Content")] public CarrierManager_Content[] ContentMap { get; set; }
    }

    /// <summary>The states of a load port (E87 values of the public enums).</summary>
    public class CarrierManager_LoadPortInfo
    {
        /// <summary>
        /// Every byte field of a load port is always written, with 0 for any that was not set. ID
        /// is a byte while ILoadPortSensors keys ports by uint, so a conversion between the two
        /// must stay within 0–255.
        /// </summary>
        [XmlAttribute] public byte ID { get; set; }
        [XmlAttribute] public byte TransferState { get; set; }
        [XmlAttribute] public byte AccessMode { get; set; }
        [XmlAttribute] public byte AssociationState { get; set; }
        [XmlAttribute] public byte ReservationState { get; set; }
        /// <summary>
        /// CarrierID is omitted when null, so a port with no carrier reads back with a null
        /// CarrierID.
        /// </summary>
        [XmlAttribute] public string CarrierID { get; set; }
        /// <summary>
        /// XmlSerializer writes a bool as "true" or "false", and on read it also accepts "1" and
        /// "0".
        /// </summary>
        [XmlAttribute] public bool ReaderAvailable { get; set; }
    }

    // Replies. Each answers the request of the same name and direction, with its DATAID.
    public abstract class CarrierManager_Bind_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_Bind_ReplyBaseName Name { get; set; } }
    /// <summary>
    /// Each reply base types Name with an enum of exactly one member, which is the enum's 0 value.
    /// A newly created reply therefore serializes as Name="Bind" without Name being set, and a
    /// missing Name reads back as that member. On read, any other Name text fails deserialization
    /// rather than producing a mislabelled reply.
    /// </summary>
    public enum CarrierManager_Bind_ReplyBaseName { Bind }
    /// <summary>
    /// A new service follows the same pair: an abstract base deriving from ReplyWithErrorListBase
    /// with a one-member Name enum, then one concrete reply class per direction further down.
    /// </summary>
    public abstract class CarrierManager_CancelAllCarrierOut_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelAllCarrierOut_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelAllCarrierOut_ReplyBaseName { CancelAllCarrierOut }
    public abstract class CarrierManager_CancelBind_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelBind_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelBind_ReplyBaseName { CancelBind }
    public abstract class CarrierManager_CancelCarrierAtPort_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelCarrierAtPort_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelCarrierAtPort_ReplyBaseName { CancelCarrierAtPort }
    public abstract class CarrierManager_CancelCarrierNotification_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelCarrierNotification_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelCarrierNotification_ReplyBaseName { CancelCarrierNotification }
    public abstract class CarrierManager_CancelCarrierOut_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelCarrierOut_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelCarrierOut_ReplyBaseName { CancelCarrierOut }
    public abstract class CarrierManager_CancelCarrier_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelCarrier_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelCarrier_ReplyBaseName { CancelCarrier }
    public abstract class CarrierManager_CancelReservationAtPort_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CancelReservationAtPort_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CancelReservationAtPort_ReplyBaseName { CancelReservationAtPort }
    /// <summary>
    /// The enum member must spell the service exactly as the reply carries it, since XmlSerializer
    /// matches enum text by exact, case-sensitive name.
    /// </summary>
    public abstract class CarrierManager_CarrierIDRead_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierIDRead_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierIDRead_ReplyBaseName { CarrierIDRead }
    public abstract class CarrierManager_CarrierIn_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierIn_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierIn_ReplyBaseName { CarrierIn }
    public abstract class CarrierManager_CarrierLocationChange_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierLocationChange_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierLocationChange_ReplyBaseName { CarrierLocationChange }
    public abstract class CarrierManager_CarrierNotification_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierNotification_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierNotification_ReplyBaseName { CarrierNotification }
    public abstract class CarrierManager_CarrierOut_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierOut_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierOut_ReplyBaseName { CarrierOut }
    public abstract class CarrierManager_CarrierReCreate_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierReCreate_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierReCreate_ReplyBaseName { CarrierReCreate }
    public abstract class CarrierManager_CarrierRelease_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierRelease_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierRelease_ReplyBaseName { CarrierRelease }
    public abstract class CarrierManager_CarrierRemoved_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierRemoved_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierRemoved_ReplyBaseName { CarrierRemoved }
    public abstract class CarrierManager_CarrierTagReadData_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierTagReadData_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierTagReadData_ReplyBaseName { CarrierTagReadData }
    public abstract class CarrierManager_CarrierTagWriteData_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_CarrierTagWriteData_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_CarrierTagWriteData_ReplyBaseName { CarrierTagWriteData }
    public abstract class CarrierManager_ChangeAccess_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ChangeAccess_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ChangeAccess_ReplyBaseName { ChangeAccess }
    public abstract class CarrierManager_ChangeServiceStatus_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ChangeServiceStatus_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ChangeServiceStatus_ReplyBaseName { ChangeServiceStatus }
    /// <summary>
    /// EventNotify replies carry only Name and the members of ReplyWithErrorListBase, while the
    /// event itself travels in the request's Event and VarList.
    /// </summary>
    public abstract class CarrierManager_EventNotify_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_EventNotify_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_EventNotify_ReplyBaseName { EventNotify }
    public abstract class CarrierManager_GetAllObjects_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_GetAllObjects_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_GetAllObjects_ReplyBaseName { GetAllObjects }
    public abstract class CarrierManager_GetCarrierInfo_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_GetCarrierInfo_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_GetCarrierInfo_ReplyBaseName { GetCarrierInfo }
    public abstract class CarrierManager_GetCarrierLocationInfo_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_GetCarrierLocationInfo_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_GetCarrierLocationInfo_ReplyBaseName { GetCarrierLocationInfo }
    public abstract class CarrierManager_GetLoadPortInfo_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_GetLoadPortInfo_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_GetLoadPortInfo_ReplyBaseName { GetLoadPortInfo }
    public abstract class CarrierManager_GetOutputPort_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_GetOutputPort_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_GetOutputPort_ReplyBaseName { GetOutputPort }
    public abstract class CarrierManager_IDReaderAvailability_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_IDReaderAvailability_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_IDReaderAvailability_ReplyBaseName { IDReaderAvailability }
    public abstract class CarrierManager_LoadingTransfer_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_LoadingTransfer_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_LoadingTransfer_ReplyBaseName { LoadingTransfer }
    public abstract class CarrierManager_ProceedWithCarrierID_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ProceedWithCarrierID_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ProceedWithCarrierID_ReplyBaseName { ProceedWithCarrierID }
    public abstract class CarrierManager_ProceedWithCarrierSlotMap_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ProceedWithCarrierSlotMap_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ProceedWithCarrierSlotMap_ReplyBaseName { ProceedWithCarrierSlotMap }
    public abstract class CarrierManager_ProceedWithCarrier_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ProceedWithCarrier_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ProceedWithCarrier_ReplyBaseName { ProceedWithCarrier }
    public abstract class CarrierManager_ReserveAtPort_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_ReserveAtPort_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_ReserveAtPort_ReplyBaseName { ReserveAtPort }
    public abstract class CarrierManager_SlotMapRead_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_SlotMapRead_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_SlotMapRead_ReplyBaseName { SlotMapRead }
    public abstract class CarrierManager_StateChange_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public CarrierManager_StateChange_ReplyBaseName Name { get; set; } }
    public enum CarrierManager_StateChange_ReplyBaseName { StateChange }

    /// <summary>
    /// The CmToTool and ToolToCm replies of one service have the same members, so their XML bodies
    /// look alike. The CLR type chosen is what keeps the two directions apart, and each type needs
    /// its own IXmlSerializer&lt;T&gt;.
    /// </summary>
    public class CarrierManager_Bind_CmToTool_Reply : CarrierManager_Bind_ReplyBase { }
    public class CarrierManager_Bind_ToolToCm_Reply : CarrierManager_Bind_ReplyBase { }
    /// <summary>
    /// A service with only one suffix has a reply class in that direction alone; no reply type
    /// exists here for the other direction.
    /// </summary>
    public class CarrierManager_CancelAllCarrierOut_CmToTool_Reply : CarrierManager_CancelAllCarrierOut_ReplyBase { }
    public class CarrierManager_CancelBind_CmToTool_Reply : CarrierManager_CancelBind_ReplyBase { }
    public class CarrierManager_CancelBind_ToolToCm_Reply : CarrierManager_CancelBind_ReplyBase { }
    public class CarrierManager_CancelCarrierAtPort_CmToTool_Reply : CarrierManager_CancelCarrierAtPort_ReplyBase { }
    public class CarrierManager_CancelCarrierAtPort_ToolToCm_Reply : CarrierManager_CancelCarrierAtPort_ReplyBase { }
    public class CarrierManager_CancelCarrierNotification_CmToTool_Reply : CarrierManager_CancelCarrierNotification_ReplyBase { }
    public class CarrierManager_CancelCarrierOut_CmToTool_Reply : CarrierManager_CancelCarrierOut_ReplyBase { }
    public class CarrierManager_CancelCarrier_CmToTool_Reply : CarrierManager_CancelCarrier_ReplyBase { }
    public class CarrierManager_CancelCarrier_ToolToCm_Reply : CarrierManager_CancelCarrier_ReplyBase { }
    public class CarrierManager_CancelReservationAtPort_CmToTool_Reply : CarrierManager_CancelReservationAtPort_ReplyBase { }
    public class CarrierManager_CancelReservationAtPort_ToolToCm_Reply : CarrierManager_CancelReservationAtPort_ReplyBase { }
    /// <summary>
    /// CarrierStatus has no XmlAttribute, so it is written as a child element, and the element is
    /// left out when the property is null.
    /// </summary>
    public class CarrierManager_CarrierIDRead_ToolToCm_Reply : CarrierManager_CarrierIDRead_ReplyBase { public CarrierManager_CarrierStatus CarrierStatus { get; set; } }
    public class CarrierManager_CarrierIn_CmToTool_Reply : CarrierManager_CarrierIn_ReplyBase { }
    public class CarrierManager_CarrierIn_ToolToCm_Reply : CarrierManager_CarrierIn_ReplyBase { }
    public class CarrierManager_CarrierLocationChange_ToolToCm_Reply : CarrierManager_CarrierLocationChange_ReplyBase { }
    public class CarrierManager_CarrierNotification_CmToTool_Reply : CarrierManager_CarrierNotification_ReplyBase { }
    public class CarrierManager_CarrierNotification_ToolToCm_Reply : CarrierManager_CarrierNotification_ReplyBase { }
    public class CarrierManager_CarrierOut_CmToTool_Reply : CarrierManager_CarrierOut_ReplyBase { }
    public class CarrierManager_CarrierOut_ToolToCm_Reply : CarrierManager_CarrierOut_ReplyBase { }
    public class CarrierManager_CarrierReCreate_CmToTool_Reply : CarrierManager_CarrierReCreate_ReplyBase { }
    public class CarrierManager_CarrierReCreate_ToolToCm_Reply : CarrierManager_CarrierReCreate_ReplyBase { }
    public class CarrierManager_CarrierRelease_CmToTool_Reply : CarrierManager_CarrierRelease_ReplyBase { }
    public class CarrierManager_CarrierRelease_ToolToCm_Reply : CarrierManager_CarrierRelease_ReplyBase { }
    public class CarrierManager_CarrierRemoved_ToolToCm_Reply : CarrierManager_CarrierRemoved_ReplyBase { }
    /// <summary>
    /// TagData is likewise a child element that is omitted when null; the write reply beside it
    /// carries nothing beyond its base.
    /// </summary>
    public class CarrierManager_CarrierTagReadData_CmToTool_Reply : CarrierManager_CarrierTagReadData_ReplyBase { public CarrierManager_TagDataResult TagData { get; set; } }
    public class CarrierManager_CarrierTagWriteData_CmToTool_Reply : CarrierManager_CarrierTagWriteData_ReplyBase { }
    /// <summary>
    /// ChangeAccess and ChangeServiceStatus each have a single reply class with no direction
    /// suffix, which is the only reply type for that service.
    /// </summary>
    public class CarrierManager_ChangeAccess_Reply : CarrierManager_ChangeAccess_ReplyBase { }
    public class CarrierManager_ChangeServiceStatus_Reply : CarrierManager_ChangeServiceStatus_ReplyBase { }
    public class CarrierManager_EventNotify_ToolToCm_Reply : CarrierManager_EventNotify_ReplyBase { }
    /// <summary>
    /// The list is written as a CarrierList element with one Carrier child per entry. A null list
    /// omits the element and an empty list writes it empty, so a reader may see either form for no
    /// carriers.
    /// </summary>
    public class CarrierManager_GetAllObjects_CmToTool_Reply : CarrierManager_GetAllObjects_ReplyBase { [XmlArrayItem("Carrier")] public CarrierManager_CarrierInfo[] CarrierList { get; set; } }
    /// <summary>
    /// This is a single Carrier child element, and it is null when the reply carries no carrier.
    /// </summary>
    public class CarrierManager_GetCarrierInfo_ToolToCm_Reply : CarrierManager_GetCarrierInfo_ReplyBase { public CarrierManager_CarrierInfo Carrier { get; set; } }
    public class CarrierManager_GetCarrierLocationInfo_ToolToCm_Reply : CarrierManager_GetCarrierLocationInfo_ReplyBase { }
    /// <summary>
    /// Both directions of GetLoadPortInfo carry the same LoadPort child element, with the
    /// always-written attributes of CarrierManager_LoadPortInfo.
    /// </summary>
    public class CarrierManager_GetLoadPortInfo_CmToTool_Reply : CarrierManager_GetLoadPortInfo_ReplyBase { public CarrierManager_LoadPortInfo LoadPort { get; set; } }
    public class CarrierManager_GetLoadPortInfo_ToolToCm_Reply : CarrierManager_GetLoadPortInfo_ReplyBase { public CarrierManager_LoadPortInfo LoadPort { get; set; } }
    public class CarrierManager_GetOutputPort_CmToTool_Reply : CarrierManager_GetOutputPort_ReplyBase { }
    public class CarrierManager_IDReaderAvailability_ToolToCm_Reply : CarrierManager_IDReaderAvailability_ReplyBase { }
    public class CarrierManager_LoadingTransfer_ToolToCm_Reply : CarrierManager_LoadingTransfer_ReplyBase { }
    public class CarrierManager_ProceedWithCarrierID_CmToTool_Reply : CarrierManager_ProceedWithCarrierID_ReplyBase { }
    public class CarrierManager_ProceedWithCarrierSlotMap_CmToTool_Reply : CarrierManager_ProceedWithCarrierSlotMap_ReplyBase { }
    public class CarrierManager_ProceedWithCarrier_ToolToCm_Reply : CarrierManager_ProceedWithCarrier_ReplyBase { }
    public class CarrierManager_ReserveAtPort_CmToTool_Reply : CarrierManager_ReserveAtPort_ReplyBase { }
    /// <summary>
    /// Both attributes sit on the reply element itself. CarrierID is omitted when null, while
    /// SlotMapStatus has no Specified flag and is always written, as 0 if never set.
    /// </summary>
    public class CarrierManager_SlotMapRead_ToolToCm_Reply : CarrierManager_SlotMapRead_ReplyBase { [XmlAttribute] public string CarrierID { get; set; } [XmlAttribute] public byte SlotMapStatus { get; set; } }
    public class CarrierManager_StateChange_ToolToCm_Reply : CarrierManager_StateChange_ReplyBase { }
}
