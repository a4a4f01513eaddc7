// Job management messages (E40 process jobs, E94 control jobs) between the tool and FabLink's job
// manager, written by hand in place of the xsd-generated classes (see MessageBase.cs).
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    /// <summary>
    /// Defines the XML bodies of the job manager messages for XmlSerializer, with ToolToJm and
    /// JmToTool variants for the two directions of most services. Most requests and replies derive
    /// from an abstract per-service base that adds a Name XML attribute typed by a one-member enum,
    /// so a new message already holds its service name, since an enum defaults to its first member.
    /// The job objects they carry share JobBase for the ID attribute: process jobs hold a recipe,
    /// recipe variables and material, and control jobs hold carrier input, process jobs with rules,
    /// and material out maps. Replies derive from ReplyWithErrorListBase, except the two Info
    /// replies at the end, which derive from ReplyBase and carry errors on each job instead.
    /// </summary>
    public abstract class JobManager_CtrlJobCreate_RequestBase : RequestBase { [XmlAttribute] public JobManager_CtrlJobCreate_RequestBaseName Name { get; set; } }
    public abstract class JobManager_CtrlJobCommand_RequestBase : RequestBase { [XmlAttribute] public JobManager_CtrlJobCommand_RequestBaseName Name { get; set; } }
    public abstract class JobManager_PRJobCreate_RequestBase : RequestBase { [XmlAttribute] public JobManager_PRJobCreate_RequestBaseName Name { get; set; } }
    public abstract class JobManager_SimplePRJobCreate_RequestBase : RequestBase { [XmlAttribute] public JobManager_SimplePRJobCreate_RequestBaseName Name { get; set; } }
    public abstract class JobManager_GetAllObjects_RequestBase : RequestBase { [XmlAttribute] public JobManager_GetAllObjects_RequestBaseName Name { get; set; } }

    // The Name attribute of each request: the job manager service it calls.
    public enum JobManager_CtrlJobOfPRJob_RequestBaseName { CtrlJobOfPRJob }
    public enum JobManager_CtrlJobSetAttribute_RequestBaseName { CtrlJobSetAttribute }
    public enum JobManager_CtrlJobsInfo_RequestBaseName { CtrlJobsInfo }
    public enum JobManager_EventNotify_RequestBaseName { EventNotify }
    public enum JobManager_PRJobCommand_RequestBaseName { PRJobCommand }
    public enum JobManager_PRJobDequeue_RequestBaseName { PRJobDequeue }
    /// <summary>
    /// The type name and its one value differ: the Name written to XML is PRSetMtrlOrder, and the
    /// reply enum below uses the same value.
    /// </summary>
    public enum JobManager_PRJobSetMtrlOrder_RequestBaseName { PRSetMtrlOrder }
    public enum JobManager_PRJobSetRecipeVariable_RequestBaseName { PRJobSetRecipeVariable }
    public enum JobManager_PRJobSetStartMethod_RequestBaseName { PRJobSetStartMethod }
    public enum JobManager_PRJobsInfo_RequestBaseName { PRJobsInfo }
    public enum JobManager_StateChange_RequestBaseName { StateChange }
    public enum JobManager_UnAssignedPRJobs_RequestBaseName { UnAssignedPRJobs }
    public enum JobManager_CtrlJobCreate_RequestBaseName { CtrlJobCreate }
    public enum JobManager_CtrlJobCommand_RequestBaseName { CtrlJobCommand }
    public enum JobManager_PRJobCreate_RequestBaseName { PRJobCreate }
    public enum JobManager_SimplePRJobCreate_RequestBaseName { SimplePRJobCreate }
    public enum JobManager_GetAllObjects_RequestBaseName { GetAllObjects }

    public class JobManager_CtrlJobCreate_ToolToJm_Request : JobManager_CtrlJobCreate_RequestBase { public JobManager_CtrlJob_ToolToJm CtrlJob { get; set; } }
    /// <summary>
    /// Its control job type differs from the other direction's: AutoStart is a bool written as true
    /// or false rather than a byte, and it has no MtrlOutByStatus list.
    /// </summary>
    public class JobManager_CtrlJobCreate_JmToTool_Request : JobManager_CtrlJobCreate_RequestBase { public JobManager_CtrlJobCreate_JmToTool_RequestCtrlJob CtrlJob { get; set; } }
    public class JobManager_CtrlJobCommand_ToolToJm_Request : JobManager_CtrlJobCommand_RequestBase { public JobManager_CtrlJobCommand CtrlJob { get; set; } }
    /// <summary>
    /// Both directions of CtrlJobCommand carry the same control job command type, so their XML
    /// bodies have the same shape.
    /// </summary>
    public class JobManager_CtrlJobCommand_JmToTool_Request : JobManager_CtrlJobCommand_RequestBase { public JobManager_CtrlJobCommand CtrlJob { get; set; } }
    public class JobManager_PRJobCreate_ToolToJm_Request : JobManager_PRJobCreate_RequestBase { public JobManager_PRJob_ToolToJm PRJob { get; set; } }
    /// <summary>
    /// Uses the same process job type as the ToolToJm request, so a PRJobCreate body looks the same
    /// in either direction.
    /// </summary>
    public class JobManager_PRJobCreate_JmToTool_Request : JobManager_PRJobCreate_RequestBase { public JobManager_PRJob_ToolToJm PRJob { get; set; } }
    /// <summary>Like PRJobCreate, but the tool may choose the job's identifier.</summary>
    public class JobManager_SimplePRJobCreate_JmToTool_Request : JobManager_SimplePRJobCreate_RequestBase { public JobManager_PRJob_ToolToJm PRJob { get; set; } }
    public class JobManager_PRJobCommand_JmToTool_Request : JobManager_PRJobCommand_RequestBase { public JobManager_PRJobCommand PRJob { get; set; } }
    public class JobManager_GetAllObjects_JmToTool_Request : JobManager_GetAllObjects_RequestBase { public JobManager_GetAllObjects_JmToTool_RequestObject Object { get; set; } }
    /// <summary>
    /// Type is ControlJob or ProcessJob; the reply below offers a matching choice of CtrlJobList or
    /// PRJobList in its Item.
    /// </summary>
    public class JobManager_GetAllObjects_JmToTool_RequestObject { [XmlAttribute] public JobManager_ObjectType Type { get; set; } }

    /// <summary>
    /// Written as the member name, both here and in the StateChange object's Type attribute.
    /// </summary>
    public enum JobManager_ObjectType { ControlJob, ProcessJob }

    /// <summary>E40 material type: 0D carriers, 0E substrates.</summary>
    public enum JobManager_PRJobMatType { [XmlEnum("0d")] Item0d, [XmlEnum("0e")] Item0e }

    /// <summary>
    /// Written as the member name, for example PRCmd="RESUME"; unlike the control job command,
    /// which is a number.
    /// </summary>
    public enum JobManager_PRJobCommandPRCmd { STARTPROCESS, START, STOP, PAUSE, RESUME, CANCEL, ABORT }

    /// <summary>
    /// A null ID writes no ID attribute at all.
    /// </summary>
    public class JobManager_JobBase { [XmlAttribute] public string ID { get; set; } }

    /// <summary>
    /// Autostart is spelled with a lowercase s here but AutoStart in the PRJobsInfo reply job, and
    /// XML attribute names follow the property names, so the two forms differ.
    /// </summary>
    public class JobManager_PRJob_ToolToJm : JobManager_JobBase
    {
        [XmlAttribute] public string RcpSpec { get; set; }
        /// <summary>
        /// Byte attributes are written as decimal numbers from 0 to 255 and, with no Specified
        /// members, always written, 0 included.
        /// </summary>
        [XmlAttribute] public byte RecMethod { get; set; }
        [XmlAttribute] public byte Autostart { get; set; }
        [XmlAttribute] public JobManager_PRJobMatType MatType { get; set; }
        /// <summary>
        /// Serialized as a RecVariableList element holding one RecVar element per entry.
        /// </summary>
        [XmlArrayItem("RecVar")] public JobManager_RecipeVariable[] RecVariableList { get; set; }
        public JobManager_PRJobMaterialList MaterialList { get; set; }
    }

    /// <summary>
    /// Adds a State attribute after the inherited ones; used for each PRJob of the GetAllObjects
    /// reply.
    /// </summary>
    public class JobManager_PRJobWithState : JobManager_PRJob_ToolToJm { [XmlAttribute] public byte State { get; set; } }

    /// <summary>
    /// Repeats the process job fields as a separate class rather than deriving from JobBase's
    /// process job type, adding State and an ErrorList of its own.
    /// </summary>
    public class JobManager_PRJobsInfo_ToolToJm_ReplyPRJob : JobManager_JobBase
    {
        [XmlAttribute] public byte State { get; set; }
        [XmlAttribute] public string RcpSpec { get; set; }
        [XmlAttribute] public byte RecMethod { get; set; }
        [XmlAttribute] public byte AutoStart { get; set; }
        [XmlAttribute] public JobManager_PRJobMatType MatType { get; set; }
        [XmlArrayItem("RecVar")] public JobManager_RecipeVariable[] RecVariableList { get; set; }
        public JobManager_PRJobMaterialList MaterialList { get; set; }
        [XmlArrayItem("Error")] public ReplyErrorListError[] ErrorList { get; set; }
    }

    /// <summary>The material of a process job: carriers with slots, or substrates.</summary>
    public class JobManager_PRJobMaterialList
    {
        /// <summary>
        /// Each entry's element name follows its runtime type: a carrier with slots becomes Carrier
        /// and a plain material becomes Substrate; on reading, the name picks the type. Entries sit
        /// directly inside MaterialList, with no extra wrapper, for example MaterialList, then
        /// Carrier ID="C1", then SlotList with Slot ID="1".
        /// </summary>
        [XmlElement("Carrier", typeof(JobManager_CarrierWithSlotList))]
        [XmlElement("Substrate", typeof(JobManager_Material))]
        public JobManager_Material[] Items { get; set; }
    }

    public class JobManager_Material { [XmlAttribute] public string ID { get; set; } }

    /// <summary>
    /// Carriers derive from material only to share the ID attribute and fit the Items array above.
    /// </summary>
    public class JobManager_CarrierWithSlotList : JobManager_Material { [XmlArrayItem("Slot")] public JobManager_CarrierWithSlotListSlot[] SlotList { get; set; } }

    /// <summary>
    /// Slot IDs are numbers from 0 to 65535.
    /// </summary>
    public class JobManager_CarrierWithSlotListSlot { [XmlAttribute] public ushort ID { get; set; } }

    /// <summary>
    /// Not derived from material, so it declares its own ID; each SubstrateLocation element carries
    /// only an ID.
    /// </summary>
    public class JobManager_CarrierWithSubstrateLocationList
    {
        [XmlAttribute] public string ID { get; set; }
        [XmlArrayItem("SubstrateLocation")] public JobManager_Material[] SubstrateLocationList { get; set; }
    }

    /// <summary>
    /// Format and Value are plain strings; nothing here converts Value according to Format.
    /// </summary>
    public class JobManager_RecipeVariable
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Format { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class JobManager_PRJobCommand : JobManager_JobBase { [XmlAttribute] public JobManager_PRJobCommandPRCmd PRCmd { get; set; } }

    public class JobManager_PRJobSetRecipeVariable_ToolToJm_RequestPRJob : JobManager_JobBase { [XmlArrayItem("RecVar")] public JobManager_RecipeVariable[] RecVariableList { get; set; } }

    public class JobManager_PRJobSetRecipeVariable_JmToTool_RequestPRJob : JobManager_JobBase { [XmlArrayItem("RecVar")] public JobManager_PRJobSetRecipeVariable_JmToTool_RequestPRJobRecVar[] RecVariableList { get; set; } }

    /// <summary>
    /// The element's text is the number itself, for example MtrlOrder with text 2; on reading it
    /// must parse as 0 to 255.
    /// </summary>
    public class JobManager_PRJobSetMtrlOrder_JmToTool_RequestMtrlOrder { [XmlText] public byte Value { get; set; } }

    public class JobManager_PRJobSetMtrlOrder_JmToTool_ReplyMtrlOrder { [XmlText] public byte Value { get; set; } }

    public class JobManager_CtrlJob_ToolToJm : JobManager_JobBase
    {
        [XmlAttribute] public byte Autostart { get; set; }
        [XmlAttribute] public byte Order { get; set; }
        /// <summary>
        /// Each Carrier entry carries only an ID attribute.
        /// </summary>
        [XmlArrayItem("Carrier")] public JobManager_Material[] CarrierInputSpec { get; set; }
        [XmlArrayItem("PRJob")] public JobManager_PRJobWithRules[] ProcessingCtrlSpec { get; set; }
        /// <summary>
        /// Entries are of an empty class, so each would be written as a bare MtrlOut element; a
        /// null array writes nothing.
        /// </summary>
        [XmlArrayItem("MtrlOut")] public JobManager_CtrlJobMtrlOutByStatus[] MtrlOutByStatusList { get; set; }
        [XmlArrayItem("MtrlOutSpec")] public JobManager_MtrlOutSpec[] MtrlOutSpecList { get; set; }
    }

    /// <summary>
    /// Adds a State attribute; used for each CtrlJob of the GetAllObjects reply.
    /// </summary>
    public class JobManager_CtrlJobWithState_ToolToJm : JobManager_CtrlJob_ToolToJm { [XmlAttribute] public byte State { get; set; } }

    public class JobManager_CtrlJobCreate_JmToTool_RequestCtrlJob : JobManager_JobBase
    {
        [XmlAttribute] public bool AutoStart { get; set; }
        [XmlAttribute] public byte Order { get; set; }
        [XmlArrayItem("Carrier")] public JobManager_Material[] CarrierInputSpec { get; set; }
        [XmlArrayItem("PRJob")] public JobManager_PRJobWithRules[] ProcessingCtrlSpec { get; set; }
        [XmlArrayItem("MtrlOutSpec")] public JobManager_MtrlOutSpec[] MtrlOutSpecList { get; set; }
    }

    /// <summary>
    /// Like the control job types above but with State, a byte AutoStart and its own ErrorList, and
    /// without a MtrlOutByStatus list.
    /// </summary>
    public class JobManager_CtrlJobsInfo_ToolToJm_ReplyCtrlJob : JobManager_JobBase
    {
        [XmlAttribute] public byte State { get; set; }
        [XmlAttribute] public byte AutoStart { get; set; }
        [XmlAttribute] public byte Order { get; set; }
        [XmlArrayItem("Carrier")] public JobManager_Material[] CarrierInputSpec { get; set; }
        [XmlArrayItem("PRJob")] public JobManager_PRJobWithRules[] ProcessingCtrlSpec { get; set; }
        [XmlArrayItem("MtrlOutSpec")] public JobManager_MtrlOutSpec[] MtrlOutSpecList { get; set; }
        [XmlArrayItem("Error")] public ReplyErrorListError[] ErrorList { get; set; }
    }

    /// <summary>Material out by status (E94 MtrlOutByStatus); the tool sends none.</summary>
    public class JobManager_CtrlJobMtrlOutByStatus { }

    /// <summary>
    /// Both maps wrap Carrier elements, each listing its SubstrateLocation entries, so a source
    /// slot and its destination are paired only by their positions in the two lists.
    /// </summary>
    public class JobManager_MtrlOutSpec
    {
        [XmlArrayItem("Carrier")] public JobManager_CarrierWithSubstrateLocationList[] SourceMap { get; set; }
        [XmlArrayItem("Carrier")] public JobManager_CarrierWithSubstrateLocationList[] DestinationMap { get; set; }
    }

    /// <summary>
    /// Both lists use Rule as the item name, so only the wrapper, OutputRuleList or
    /// ControlRuleList, tells an output rule from a control rule.
    /// </summary>
    public class JobManager_PRJobWithRules : JobManager_JobBase
    {
        [XmlArrayItem("Rule")] public JobManager_OutputRule[] OutputRuleList { get; set; }
        [XmlArrayItem("Rule")] public JobManager_ControlRule[] ControlRuleList { get; set; }
    }

    public class JobManager_OutputRule
    {
        /// <summary>
        /// MatState is an unsigned number written in decimal.
        /// </summary>
        [XmlAttribute] public uint MatState { get; set; }
        [XmlAttribute] public string Format { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class JobManager_ControlRule
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Format { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class JobManager_CtrlJobCommand : JobManager_JobBase
    {
        /// <summary>
        /// The command is a numeric code, unlike PRCmd on process jobs, which is an enum written as
        /// text.
        /// </summary>
        [XmlAttribute] public byte CJCmd { get; set; }
        [XmlArrayItem("Parameter")] public JobManager_CommandParameterListParameter[] ParameterList { get; set; }
    }

    public class JobManager_CommandParameterListParameter
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>
    /// ToState is a numeric state; Type tells whether ID names a control job or a process job.
    /// </summary>
    public class JobManager_StateChangeObject : JobManager_JobBase
    {
        [XmlAttribute] public byte ToState { get; set; }
        [XmlAttribute] public JobManager_ObjectType Type { get; set; }
        [XmlArrayItem("Error")] public ReplyErrorListError[] ErrorList { get; set; }
    }

    /// <summary>The control job of a CtrlJobSetAttribute request; the tool does not offer that service.</summary>
    public class JobManager_CtrlJobWithAttribute : JobManager_JobBase { }

    // Replies. Each answers the request of the same name and direction, with the request's DATAID.
    public abstract class JobManager_CtrlJobCreate_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_CtrlJobCreate_ReplyBaseName Name { get; set; } }
    public enum JobManager_CtrlJobCreate_ReplyBaseName { CtrlJobCreate }
    public abstract class JobManager_CtrlJobCommand_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_CtrlJobCommand_ReplyBaseName Name { get; set; } }
    public enum JobManager_CtrlJobCommand_ReplyBaseName { CtrlJobCommand }
    public abstract class JobManager_CtrlJobSetAttribute_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_CtrlJobSetAttribute_ReplyBaseName Name { get; set; } }
    public enum JobManager_CtrlJobSetAttribute_ReplyBaseName { CtrlJobSetAttribute }
    public abstract class JobManager_StateChange_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_StateChange_ReplyBaseName Name { get; set; } }
    public enum JobManager_StateChange_ReplyBaseName { StateChange }
    public abstract class JobManager_PRJobCreate_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobCreate_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobCreate_ReplyBaseName { PRJobCreate }
    public abstract class JobManager_SimplePRJobCreate_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_SimplePRJobCreate_ReplyBaseName Name { get; set; } }
    public enum JobManager_SimplePRJobCreate_ReplyBaseName { SimplePRJobCreate }
    public abstract class JobManager_PRJobCommand_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobCommand_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobCommand_ReplyBaseName { PRJobCommand }
    public abstract class JobManager_PRJobDequeue_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobDequeue_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobDequeue_ReplyBaseName { PRJobDequeue }
    public abstract class JobManager_PRJobSetRecipeVariable_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobSetRecipeVariable_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobSetRecipeVariable_ReplyBaseName { PRJobSetRecipeVariable }
    public abstract class JobManager_PRJobSetStartMethod_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobSetStartMethod_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobSetStartMethod_ReplyBaseName { PRJobSetStartMethod }
    public abstract class JobManager_PRJobSetMtrlOrder_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_PRJobSetMtrlOrder_ReplyBaseName Name { get; set; } }
    public enum JobManager_PRJobSetMtrlOrder_ReplyBaseName { PRSetMtrlOrder }
    public abstract class JobManager_GetAllObjects_ReplyBase : ReplyWithErrorListBase { [XmlAttribute] public JobManager_GetAllObjects_ReplyBaseName Name { get; set; } }
    public enum JobManager_GetAllObjects_ReplyBaseName { GetAllObjects }

    /// <summary>
    /// These replies add nothing, so their bodies hold only what their base classes define.
    /// </summary>
    public class JobManager_CtrlJobCreate_ToolToJm_Reply : JobManager_CtrlJobCreate_ReplyBase { }
    public class JobManager_CtrlJobCreate_JmToTool_Reply : JobManager_CtrlJobCreate_ReplyBase { }
    public class JobManager_CtrlJobCommand_ToolToJm_Reply : JobManager_CtrlJobCommand_ReplyBase { }
    public class JobManager_CtrlJobSetAttribute_JmToTool_Reply : JobManager_CtrlJobSetAttribute_ReplyBase { }
    public class JobManager_StateChange_ToolToJm_Reply : JobManager_StateChange_ReplyBase { }
    public class JobManager_PRJobCreate_ToolToJm_Reply : JobManager_PRJobCreate_ReplyBase { }
    public class JobManager_PRJobCreate_JmToTool_Reply : JobManager_PRJobCreate_ReplyBase { }
    public class JobManager_PRJobCommand_ToolToJm_Reply : JobManager_PRJobCommand_ReplyBase { }
    public class JobManager_PRJobCommand_JmToTool_Reply : JobManager_PRJobCommand_ReplyBase { }
    public class JobManager_PRJobSetRecipeVariable_ToolToJm_Reply : JobManager_PRJobSetRecipeVariable_ReplyBase { }
    public class JobManager_PRJobSetRecipeVariable_JmToTool_Reply : JobManager_PRJobSetRecipeVariable_ReplyBase { }
    public class JobManager_PRJobSetStartMethod_ToolToJm_Reply : JobManager_PRJobSetStartMethod_ReplyBase { }
    /// <summary>
    /// Returns the control job command element along with the reply's base fields.
    /// </summary>
    public class JobManager_CtrlJobCommand_JmToTool_Reply : JobManager_CtrlJobCommand_ReplyBase { public JobManager_CtrlJobCommand CtrlJob { get; set; } }
    public class JobManager_SimplePRJobCreate_JmToTool_Reply : JobManager_SimplePRJobCreate_ReplyBase { public JobManager_SimplePRJobCreate_JmToTool_ReplyPRJob PRJob { get; set; } }
    /// <summary>
    /// Not derived from JobBase, so the identifier comes back in a PRJobId attribute rather than
    /// ID.
    /// </summary>
    public class JobManager_SimplePRJobCreate_JmToTool_ReplyPRJob { [XmlAttribute] public string PRJobId { get; set; } }
    /// <summary>
    /// Serialized as a PRJobList wrapper with one PRJob element per entry.
    /// </summary>
    public class JobManager_PRJobDequeue_ToolToJm_Reply : JobManager_PRJobDequeue_ReplyBase { [XmlArrayItem("PRJob")] public JobManager_JobIdWithErrorList[] PRJobList { get; set; } }
    public class JobManager_PRJobDequeue_JmToTool_Reply : JobManager_PRJobDequeue_ReplyBase { [XmlArrayItem("PRJob")] public JobManager_JobIdWithErrorList[] PRJobList { get; set; } }
    public class JobManager_PRJobSetStartMethod_JmToTool_Reply : JobManager_PRJobSetStartMethod_ReplyBase { [XmlArrayItem("PRJob")] public JobManager_JobIdWithErrorList[] PRJobList { get; set; } }
    public class JobManager_PRJobSetMtrlOrder_JmToTool_Reply : JobManager_PRJobSetMtrlOrder_ReplyBase { public JobManager_PRJobSetMtrlOrder_JmToTool_ReplyMtrlOrder MtrlOrder { get; set; } }

    /// <summary>The tool's jobs for the host's GetAllObjects: a control job list or a process job list.</summary>
    public class JobManager_GetAllObjects_JmToTool_Reply : JobManager_GetAllObjects_ReplyBase
    {
        /// <summary>
        /// The element name is chosen by Item's runtime type; a null Item writes no element, and an
        /// object of any other type makes serialization fail. For example, a PRJobList value is
        /// written as a PRJobList element.
        /// </summary>
        [XmlElement("CtrlJobList", typeof(JobManager_GetAllObjects_JmToTool_ReplyCtrlJobList))]
        [XmlElement("PRJobList", typeof(JobManager_GetAllObjects_JmToTool_ReplyPRJobList))]
        public object Item { get; set; }
    }

    /// <summary>
    /// XmlElement on the array puts the CtrlJob elements directly inside CtrlJobList, with no
    /// further wrapper.
    /// </summary>
    public class JobManager_GetAllObjects_JmToTool_ReplyCtrlJobList { [XmlElement("CtrlJob")] public JobManager_CtrlJobWithState_ToolToJm[] CtrlJob { get; set; } }
    public class JobManager_GetAllObjects_JmToTool_ReplyPRJobList { [XmlElement("PRJob")] public JobManager_PRJobWithState[] PRJob { get; set; } }

    /// <summary>
    /// Declares no Name of its own here, unlike the replies above; errors travel on each CtrlJob
    /// entry.
    /// </summary>
    public class JobManager_CtrlJobsInfo_ToolToJm_Reply : ReplyBase { [XmlArrayItem("CtrlJob")] public JobManager_CtrlJobsInfo_ToolToJm_ReplyCtrlJob[] CtrlJobList { get; set; } }
    /// <summary>
    /// Errors likewise travel on each PRJob entry rather than on the reply.
    /// </summary>
    public class JobManager_PRJobsInfo_ToolToJm_Reply : ReplyBase { [XmlArrayItem("PRJob")] public JobManager_PRJobsInfo_ToolToJm_ReplyPRJob[] PRJobList { get; set; } }
}
