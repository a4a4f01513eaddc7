// Substrate tracking messages (E90) between the tool and FabLink's substrate manager, written by
// hand in place of the xsd-generated classes (see MessageBase.cs).
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    // Requests of the tool, each with its Name (the substrate manager service it calls).
    public enum SubstrateManager_SubstratesInfo_RequestName { SubstratesInfo }
    /// <summary>
    /// Each enum here has one member and types one request's Name attribute. As that member is
    /// value 0, a new request already carries the right Name, and XmlSerializer and GetName both
    /// give its text, for example LocationsInfo. The reply enums further down repeat the same texts
    /// as separate types, so a request's Name cannot be assigned to a reply's Name without a cast.
    /// </summary>
    public enum SubstrateManager_LocationsInfo_RequestName { LocationsInfo }
    public enum SubstrateManager_SubstrateIdRead_RequestName { SubstrateIdRead }
    public enum SubstrateManager_SubstrateIdReadFailed_RequestName { SubstrateIdReadFailed }
    public enum SubstrateManager_SubstNeedsProcessing_RequestName { SubstNeedsProcessing }
    public enum SubstrateManager_SubstInProcess_RequestName { SubstInProcess }
    public enum SubstrateManager_SubstProcessingComplete_RequestName { SubstProcessingComplete }
    public enum SubstrateManager_SubstratesRemoved_RequestName { SubstratesRemoved }
    public enum SubstrateManager_LocationChangedFromSrcToEq_RequestName { LocationChangedFromSrcToEq }
    public enum SubstrateManager_LocationChangedFromEqToEq_RequestName { LocationChangedFromEqToEq }
    public enum SubstrateManager_LocationChangedFromEqToDest_RequestName { LocationChangedFromEqToDest }
    public enum SubstrateManager_LocationChangedFromEqToSrc_RequestName { LocationChangedFromEqToSrc }
    public enum SubstrateManager_LocationChangedFromDestToSrc_RequestName { LocationChangedFromDestToSrc }
    public enum SubstrateManager_LocationChangedFromDestToEq_RequestName { LocationChangedFromDestToEq }

    /// <summary>
    /// Asks about the listed substrates. Its reply, SubstratesInfo_Reply, returns a SubstrateList
    /// of SubstrateManager_Substrate entries.
    /// </summary>
    public class SubstrateManager_SubstratesInfo_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstratesInfo_RequestName Name { get; set; }
        /// <summary>
        /// Written as a SubstrateList element wrapping one Substrate element per entry. The same
        /// wrapper and item names recur in every substrate list in this file, whatever the entry
        /// type.
        /// </summary>
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateId[] SubstrateList { get; set; }
    }
    /// <summary>
    /// The same pattern for locations: a LocationList of Location elements, answered by
    /// LocationsInfo_Reply with SubstrateLocationInfo entries.
    /// </summary>
    public class SubstrateManager_LocationsInfo_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationsInfo_RequestName Name { get; set; }
        [XmlArrayItem("Location")] public SubstrateManager_SubstrateLocationId[] LocationList { get; set; }
    }
    /// <summary>
    /// Each entry gives the substrate's ID, its LocationID and an AcquiredID, the attribute the
    /// failed-read entry lacks.
    /// </summary>
    public class SubstrateManager_SubstrateIdRead_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstrateIdRead_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateIdRead_RequestSubstrate[] SubstrateList { get; set; }
    }
    /// <summary>
    /// Entries carry only ID and LocationID.
    /// </summary>
    public class SubstrateManager_SubstrateIdReadFailed_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstrateIdReadFailed_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateIdReadFailed_RequestSubstrate[] SubstrateList { get; set; }
    }
    /// <summary>
    /// This request and the in-process and removed requests send bare substrate IDs, while the
    /// processing-complete request uses its own entry type instead.
    /// </summary>
    public class SubstrateManager_SubstNeedsProcessing_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstNeedsProcessing_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateId[] SubstrateList { get; set; }
    }
    public class SubstrateManager_SubstInProcess_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstInProcess_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateId[] SubstrateList { get; set; }
    }
    public class SubstrateManager_SubstProcessingComplete_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstProcessingComplete_RequestName Name { get; set; }
        /// <summary>
        /// SubstrateManager_ProcessingComplete_Substrate takes the place of the plain ID entry used
        /// by the neighbouring requests.
        /// </summary>
        [XmlArrayItem("Substrate")] public SubstrateManager_ProcessingComplete_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_SubstratesRemoved_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_SubstratesRemoved_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_SubstrateId[] SubstrateList { get; set; }
    }
    /// <summary>
    /// The six LocationChanged requests are identical apart from their Name enum. All share
    /// SubstrateManager_LocationChanged_Substrate entries, so in the XML only the Name text tells
    /// one move from another. A new move needs its own enum, a request class of this shape, and a
    /// matching reply base and reply further down.
    /// </summary>
    public class SubstrateManager_LocationChangedFromSrcToEq_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromSrcToEq_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_LocationChangedFromEqToEq_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromEqToEq_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_LocationChangedFromEqToDest_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromEqToDest_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_LocationChangedFromEqToSrc_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromEqToSrc_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_LocationChangedFromDestToSrc_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromDestToSrc_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }
    public class SubstrateManager_LocationChangedFromDestToEq_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_LocationChangedFromDestToEq_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_LocationChanged_Substrate[] SubstrateList { get; set; }
    }

    public class SubstrateManager_SubstrateIdRead_RequestSubstrate
    {
        /// <summary>
        /// ID, LocationID and AcquiredID are string attributes, and any left null is left out of
        /// the XML.
        /// </summary>
        [XmlAttribute] public string ID { get; set; }
        [XmlAttribute] public string LocationID { get; set; }
        [XmlAttribute] public string AcquiredID { get; set; }
    }

    /// <summary>
    /// Also used as the single Substrate of the host's ProceedWithSubstrate and CancelSubstrate
    /// requests, so those name a substrate by ID and LocationID only.
    /// </summary>
    public class SubstrateManager_SubstrateIdReadFailed_RequestSubstrate
    {
        [XmlAttribute] public string ID { get; set; }
        [XmlAttribute] public string LocationID { get; set; }
    }

    public class SubstrateManager_SubstrateIdRead_ReplySubstrate
    {
        [XmlAttribute] public string ID { get; set; }
        [XmlAttribute] public string LocationID { get; set; }
        /// <summary>
        /// A byte attribute is written as a decimal number and always appears, so an unset status
        /// is written as SubstIDStatus="0" rather than left out.
        /// </summary>
        [XmlAttribute] public byte SubstIDStatus { get; set; }
    }

    /// <summary>How processing of a substrate ended (E90 SubstProcState after processing).</summary>
    public enum SubstrateManager_SubstrateProcessingCompleteResult { PROCESSED, ABORTED, STOPPED, REJECTED, LOST, SKIPPED }

    /// <summary>
    /// Written by member name. A field of this type left unset is 0, which is SubstrateLocation.
    /// </summary>
    public enum SubstrateManager_SubstrateLocationType { SubstrateLocation, BatchLocation }

    // Requests of the host.
    public enum SubstrateManager_GetAllObjects_RequestBaseName { GetAllObjects }
    /// <summary>
    /// Like the tool's request enums, each of these has one member, so an unset Name still
    /// serializes as the member's text.
    /// </summary>
    public enum SubstrateManager_GetSubstrateLocationInfo_RequestBaseName { GetSubstrateLocationInfo }
    public enum SubstrateManager_GetBatchLocationInfo_RequestName { GetBatchLocationInfo }
    public enum SubstrateManager_CreateSubstrate_RequestName { CreateSubstrate }
    public enum SubstrateManager_ProceedWithSubstrate_RequestName { ProceedWithSubstrate }
    public enum SubstrateManager_CancelSubstrate_RequestName { CancelSubstrate }

    /// <summary>The objects the host asks for; the tool answers with all substrates it knows.</summary>
    public class SubstrateManager_GetAllObjects_SmToTool_RequestObject { }

    /// <summary>
    /// Carries only its Name and DATAID, and its reply lists batch locations by name.
    /// </summary>
    public class SubstrateManager_GetBatchLocationInfo_SmToTool_Request : RequestBase { [XmlAttribute] public SubstrateManager_GetBatchLocationInfo_RequestName Name { get; set; } }

    /// <summary>
    /// The host creates substrates by sending full SubstrateManager_Substrate entries in a
    /// SubstrateList of Substrate elements.
    /// </summary>
    public class SubstrateManager_CreateSubstrate_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_CreateSubstrate_RequestName Name { get; set; }
        [XmlArrayItem("Substrate")] public SubstrateManager_Substrate[] SubstrateList { get; set; }
    }

    /// <summary>
    /// Proceed and cancel each name one substrate, written as a single Substrate child element
    /// rather than a wrapped list.
    /// </summary>
    public class SubstrateManager_ProceedWithSubstrate_SmToTool_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_ProceedWithSubstrate_RequestName Name { get; set; }
        public SubstrateManager_SubstrateIdReadFailed_RequestSubstrate Substrate { get; set; }
    }

    public class SubstrateManager_CancelSubstrate_SmToTool_Request : RequestBase
    {
        [XmlAttribute] public SubstrateManager_CancelSubstrate_RequestName Name { get; set; }
        public SubstrateManager_SubstrateIdReadFailed_RequestSubstrate Substrate { get; set; }
    }

    // Replies. Each answers the request of the same name, with the request's DATAID.
    public enum SubstrateManager_CancelSubstrate_ReplyBaseName { CancelSubstrate }
    public enum SubstrateManager_ProceedWithSubstrate_ReplyBaseName { ProceedWithSubstrate }
    public enum SubstrateManager_SubstrateIdReadFailed_ReplyBaseName { SubstrateIdReadFailed }
    public enum SubstrateManager_SubstrateIdRead_ReplyBaseName { SubstrateIdRead }
    /// <summary>
    /// Each abstract reply base fixes the Name attribute of one reply, typed with the enum declared
    /// right after it, which C# allows. The concrete replies further down derive from these bases,
    /// so a new reply already serializes Name as, for example, SubstratesInfo.
    /// </summary>
    public abstract class SubstrateManager_SubstratesInfo_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_SubstratesInfo_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_SubstratesInfo_ReplyBaseName { SubstratesInfo }
    public abstract class SubstrateManager_LocationsInfo_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationsInfo_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationsInfo_ReplyBaseName { LocationsInfo }
    public abstract class SubstrateManager_SubstNeedsProcessing_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_SubstNeedsProcessing_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_SubstNeedsProcessing_ReplyBaseName { SubstNeedsProcessing }
    public abstract class SubstrateManager_SubstInProcess_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_SubstInProcess_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_SubstInProcess_ReplyBaseName { SubstInProcess }
    public abstract class SubstrateManager_SubstProcessingComplete_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_SubstProcessingComplete_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_SubstProcessingComplete_ReplyBaseName { SubstProcessingComplete }
    public abstract class SubstrateManager_SubstratesRemoved_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_SubstratesRemoved_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_SubstratesRemoved_ReplyBaseName { SubstratesRemoved }
    public abstract class SubstrateManager_LocationChangedFromSrcToEq_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromSrcToEq_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromSrcToEq_ReplyBaseName { LocationChangedFromSrcToEq }
    public abstract class SubstrateManager_LocationChangedFromEqToEq_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromEqToEq_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromEqToEq_ReplyBaseName { LocationChangedFromEqToEq }
    public abstract class SubstrateManager_LocationChangedFromEqToDest_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromEqToDest_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromEqToDest_ReplyBaseName { LocationChangedFromEqToDest }
    public abstract class SubstrateManager_LocationChangedFromEqToSrc_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromEqToSrc_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromEqToSrc_ReplyBaseName { LocationChangedFromEqToSrc }
    public abstract class SubstrateManager_LocationChangedFromDestToSrc_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromDestToSrc_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromDestToSrc_ReplyBaseName { LocationChangedFromDestToSrc }
    public abstract class SubstrateManager_LocationChangedFromDestToEq_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_LocationChangedFromDestToEq_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_LocationChangedFromDestToEq_ReplyBaseName { LocationChangedFromDestToEq }
    public abstract class SubstrateManager_GetAllObjects_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public SubstrateManager_GetAllObjects_ReplyBaseName Name { get; set; } }
    public enum SubstrateManager_GetAllObjects_ReplyBaseName { GetAllObjects }

    /// <summary>
    /// Returns substrates in a SubstrateList of Substrate elements, the same shape the
    /// CreateSubstrate request uses.
    /// </summary>
    public class SubstrateManager_SubstratesInfo_Reply : SubstrateManager_SubstratesInfo_ReplyBase { [XmlArrayItem("Substrate")] public SubstrateManager_Substrate[] SubstrateList { get; set; } }
    /// <summary>
    /// Returns a LocationList of Location elements holding SubstrateLocationInfo entries.
    /// </summary>
    public class SubstrateManager_LocationsInfo_Reply : SubstrateManager_LocationsInfo_ReplyBase { [XmlArrayItem("Location")] public SubstrateManager_SubstrateLocationInfo[] LocationList { get; set; } }
    /// <summary>
    /// This and the following nine replies add nothing to their bases. Each carries only its base's
    /// Name and what ReplyWithErrorListBase holds.
    /// </summary>
    public class SubstrateManager_SubstNeedsProcessing_Reply : SubstrateManager_SubstNeedsProcessing_ReplyBase { }
    public class SubstrateManager_SubstInProcess_Reply : SubstrateManager_SubstInProcess_ReplyBase { }
    public class SubstrateManager_SubstProcessingComplete_Reply : SubstrateManager_SubstProcessingComplete_ReplyBase { }
    public class SubstrateManager_SubstratesRemoved_Reply : SubstrateManager_SubstratesRemoved_ReplyBase { }
    public class SubstrateManager_LocationChangedFromSrcToEq_Reply : SubstrateManager_LocationChangedFromSrcToEq_ReplyBase { }
    public class SubstrateManager_LocationChangedFromEqToEq_Reply : SubstrateManager_LocationChangedFromEqToEq_ReplyBase { }
    public class SubstrateManager_LocationChangedFromEqToDest_Reply : SubstrateManager_LocationChangedFromEqToDest_ReplyBase { }
    public class SubstrateManager_LocationChangedFromEqToSrc_Reply : SubstrateManager_LocationChangedFromEqToSrc_ReplyBase { }
    public class SubstrateManager_LocationChangedFromDestToSrc_Reply : SubstrateManager_LocationChangedFromDestToSrc_ReplyBase { }
    public class SubstrateManager_LocationChangedFromDestToEq_Reply : SubstrateManager_LocationChangedFromDestToEq_ReplyBase { }
    /// <summary>
    /// The tool's answer to the host's GetAllObjects: its substrates in the same SubstrateList
    /// shape as the SubstratesInfo reply.
    /// </summary>
    public class SubstrateManager_GetAllObjects_SmToTool_Reply : SubstrateManager_GetAllObjects_ReplyBase { [XmlArrayItem("Substrate")] public SubstrateManager_Substrate[] SubstrateList { get; set; } }

    /// <summary>
    /// Unlike the replies above, this derives from ReplyBase directly, so it has DATAID and AckCode
    /// but no error list. Its Name reuses the request's enum and is written as
    /// GetBatchLocationInfo.
    /// </summary>
    public class SubstrateManager_GetBatchLocationInfo_SmToTool_Reply : ReplyBase
    {
        [XmlAttribute] public SubstrateManager_GetBatchLocationInfo_RequestName Name { get; set; }
        /// <summary>
        /// Wrapped as a BatchLocationList element with one BatchLocation child per location, each
        /// giving only a Name.
        /// </summary>
        [XmlArrayItem("BatchLocation")] public SubstrateManager_GetBatchLocationInfo_SmToTool_ReplyBatchLocation[] BatchLocationList { get; set; }
    }

    public class SubstrateManager_GetBatchLocationInfo_SmToTool_ReplyBatchLocation { [XmlAttribute] public string Name { get; set; } }

    /// <summary>
    /// Same shape for substrate locations: a SubstrateLocationList with SubstrateLocation children,
    /// each only a Name. Its Name uses the GetSubstrateLocationInfo enum declared with the host
    /// requests.
    /// </summary>
    public class SubstrateManager_GetSubstrateLocationInfo_SmToTool_Reply : ReplyBase
    {
        [XmlAttribute] public SubstrateManager_GetSubstrateLocationInfo_RequestBaseName Name { get; set; }
        [XmlArrayItem("SubstrateLocation")] public SubstrateManager_GetSubstrateLocationInfo_SmToTool_ReplySubstrateLocation[] SubstrateLocationList { get; set; }
    }

    public class SubstrateManager_GetSubstrateLocationInfo_SmToTool_ReplySubstrateLocation { [XmlAttribute] public string Name { get; set; } }

    /// <summary>
    /// The reply to the host's CreateSubstrate has no list and no error list: only DATAID, AckCode
    /// and Name="CreateSubstrate".
    /// </summary>
    public class SubstrateManager_CreateSubstrate_Reply : ReplyBase { [XmlAttribute] public SubstrateManager_CreateSubstrate_RequestName Name { get; set; } }
}
