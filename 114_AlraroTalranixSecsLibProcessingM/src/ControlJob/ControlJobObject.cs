/*
 * Represents one control job as an object-service entry: the attributes it exposes through
 * AttributeDefinition, its construction either by parsing a nested SECS attribute list or from
 * ready-made maps, and its state with a change event. Every constructor first chains to the
 * protected one, so all collections exist and State is Queued before any entries are added.
 * CurrentPRJob and PRJobStatusList are computed on each read from the keys of ProcessingCtrlSpec.
 * Transition sets State and raises StateChanged with the old and new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.CarrierManagement;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
	/// <summary>
	/// Registered with the object services as a ControlJob object; the job ID is kept as the base
	/// ObjId.
	/// </summary>
	[OssObject(ObjectType.ControlJob)]
	public class ControlJobObject : JobObject
	{
		#region Events

		/// <summary>
		/// Raised by OnStateChanged after State has already been updated, so handlers that read
		/// State see the new value.
		/// </summary>
		public event EventHandler<ControlJobStateEventArgs> StateChanged;

		#endregion Events

        #region Attributes

        [AttributeDefinition(AttributeID = "CtrlJobID", Access = Access.Read)]
        public string CtrlJobID
        {
            get
            {
                // The ID has no field of its own; it reads and writes the base ObjId, and the
                // setter skips the write when the value is unchanged.
                return base.ObjId;
            }
            internal set
            {
                if (base.ObjId.Equals(value)) return;
                base.ObjId = value;
            }
        }

        [AttributeDefinition(AttributeID = "CarrierInputSpec", Access = Access.ReadWrite)]
        public List<CarrierObject> CarrierInputSpec { get; protected set; }

        [AttributeDefinition(AttributeID = "CurrentPRJob", Access = Access.Read)]
        public List<ProcessJob.ProcessJobObject> CurrentPRJob
        {
            get
            {
                // Rebuilt on every read from PRJobStatusList, keeping the process jobs for which
                // IsInState(ProcessJobState.Active) is true; that mask combines the executing,
                // pause, stopping and aborting bits.
                return PRJobStatusList
                    .Where(p => p.Key.IsInState(ProcessJob.ProcessJobState.Active))
                    .Select(p => p.Key).ToList();
            }
        }

        [AttributeDefinition(AttributeID = "DataCollectionPlan", Access = Access.ReadWrite)]
        public string DataCollectionPlan { get; protected set; }

        [AttributeDefinition(AttributeID = "MtrlOutByStatus", Access = Access.ReadWrite)]
        public Dictionary<byte, Map> MtrlOutByStatus { get; protected set; }


        [AttributeDefinition(AttributeID = "MtrlOutSpec", Access = Access.ReadWrite)]
        public Dictionary<Map, Map> MtrlOutSpec { get; protected set; }


        [AttributeDefinition(AttributeID = "PauseEvent", Access = Access.ReadWrite)]
        public List<CollectionEvent> PauseEvent { get; protected set; }

        [AttributeDefinition(AttributeID = "PRJobStatusList", Access = Access.Read)]
        public IEnumerable<KeyValuePair<ProcessJob.ProcessJobObject, ProcessJob.ProcessJobState>> PRJobStatusList
        {
            get
            {
                // A new dictionary on each read, so it is a snapshot of every process job's
                // PRJobState at that moment, and changing it does not reach ProcessingCtrlSpec.
                // The keys come from a dictionary, so Add cannot meet a duplicate.
                var allPRJobs = new Dictionary<ProcessJob.ProcessJobObject, ProcessJob.ProcessJobState>();

                foreach (var obj in this.ProcessingCtrlSpec)
                {
                    allPRJobs.Add(obj.Key, obj.Key.PRJobState);
                }

                return allPRJobs;
            }
        }


        [AttributeDefinition(AttributeID = "ProcessingCtrlSpec", Access = Access.ReadWrite)]
        public Dictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry> ProcessingCtrlSpec
        { get; protected set; }

        [AttributeDefinition(AttributeID = "ProcessOrderMgmt", Access = Access.ReadWrite)]
        public ProcessOrderManagement ProcessOrderMgmt { get; protected set; }

        [AttributeDefinition(AttributeID = "StartMethod", Access = Access.Read)]
        public bool StartMethod { get; protected set; }

        [AttributeDefinition(AttributeID = "State", Access = Access.Read)]
        public ControlJobState State { get; protected set; }

        #endregion Attributes

        #region Constructor

        /// <summary>
        /// Parses a SECS attribute list: attrList must be a ListItem whose entries are two-element
        /// lists of an ASCII attribute name and its value, and any cast that does not match throws
        /// InvalidCastException. Names other than the six handled below are ignored. The chained
        /// constructor has already created the collections the branches add to.
        /// </summary>
        internal ControlJobObject(string jobID, Item attrList)
            : this(jobID)
        {
            foreach (ListItem item in ((ListItem)attrList).Items)
            {
                // key of attr - item => { {key}, {value} }
                string attrKey = ((AsciiItem)item.Items[0]).Value;

                if (string.Compare(attrKey, "ObjID") == 0)
                {
                    string attrValue = item.Items[1].Value.ToString();

                    // The ObjID attribute must repeat the jobID passed separately; a mismatch
                    // aborts construction.
                    if (!jobID.Equals(attrValue))
                    {
                        throw new Common.CustomException.SecsLibException(
                            "ObjID of ObjSpec is not equals ObjID of Attributes");
                    }

                    this.ObjId = attrValue;
                }
                else if (string.Compare(attrKey, "CarrierInputSpec") == 0)
                {
                    var value = ((ListItem)item.Items[1]).Items;

                    foreach (var i in value)
                    {
                        string cID = i.Value.ToString();

                        // Each carrier ID must already be registered with the object service; the
                        // first unknown ID throws and stops parsing.
                        if (OssObjectService.Instance.GetObject(cID) == null)
                        {
                            throw new Common.CustomException.SecsLibException("ObjID does not exists!");
                        }

                        this.CarrierInputSpec.Add(
                            OssObjectService.Instance.GetObject<CarrierObject>(cID));
                    }
                }
                else if (string.Compare(attrKey, "MtrlOutSpec") == 0)
                {
                    var value = ((ListItem)item.Items[1]).Items;

                    // Each entry is {inMap, outMap}, and each map is {carrierID, list of one-byte
                    // slot numbers}; e.g. in {C1, [1,2]} with out {C2, [3,4]} is stored as
                    // Map(C1,[1,2]) -> Map(C2,[3,4]).
                    foreach (ListItem i in value)
                    {
                        ListItem inMap = ((ListItem)i.Items[0]);
                        ListItem outMap = ((ListItem)i.Items[1]);

                        string inCarrierID = ((AsciiItem)inMap[0]).Value;
                        string outCarrierID = ((AsciiItem)outMap[0]).Value;

                        ListItem inSlots = ((ListItem)inMap[1]);
                        ListItem outSlots = ((ListItem)outMap[1]);

                        // Equal lengths are required because the loop below reads both slot lists
                        // with the same index, keeping them pairwise aligned.
                        if (inSlots.Length != outSlots.Length)
                        {
                            throw new Common.CustomException.SecsLibException(
                                "Mapping 'MtrlOutSpec' is not correct");
                        }

                        var inList = new List<byte>();
                        var outList = new List<byte>();

                        for (int j = 0; j < inSlots.Length; j++)
                        {
                            inList.Add(((UInt1Item)inSlots[j]).Value);
                            outList.Add(((UInt1Item)outSlots[j]).Value);
                        }

                        this.MtrlOutSpec.Add(new Map(inCarrierID, inList),
                            new Map(outCarrierID, outList));
                    }
                }
                else if (string.Compare(attrKey, "MtrlOutByStatus") == 0)
                {
                    var value = ((ListItem)item.Items[1]).Items;

                    // Each entry is {status byte, {carrierID, slot list}}; a repeated status byte
                    // makes Dictionary.Add throw ArgumentException.
                    foreach (ListItem i in value)
                    {
                        byte status = ((UInt1Item)i[0]).Value;

                        ListItem cidList = ((ListItem)i[1]);
                        string cID = ((AsciiItem)cidList[0]).Value;

                        ListItem sList = ((ListItem)cidList[1]);

                        var sIndexList = new List<byte>();

                        foreach (var s in sList.Items)
                        {
                            sIndexList.Add(((UInt1Item)s).Value);
                        }

                        this.MtrlOutByStatus.Add(status, new Map(cID, sIndexList));
                    }
                }
                else if (string.Compare(attrKey, "ProcessingCtrlSpec") == 0)
                {
                    var spec = ((ListItem)item.Items[1]).Items;

                    // Each entry is {process job ID, list of {material name, value}, list of
                    // {one-byte index, parameter}}; values and parameters are stored as the string
                    // their item's ToString returns, and a repeated name or index throws from
                    // Dictionary.Add.
                    foreach (ListItem i in spec)
                    {
                        string jid = ((AsciiItem)i.Items[0]).Value;
                        var reqMaterial = new Dictionary<string, object>();

                        foreach (ListItem m in ((ListItem)i[1]).Items)
                        {
                            string mName = ((AsciiItem)m[0]).Value;
                            string mValue = m[1].ToString();

                            reqMaterial.Add(mName, mValue);
                        }

                        var paramMap = new Dictionary<byte, object>();

                        foreach (ListItem p in ((ListItem)i[2]).Items)
                        {
                            byte pIndex = ((UInt1Item)p[0]).Value;
                            string pName = p[1].ToString();

                            paramMap.Add(pIndex, pName);
                        }

                        var prJob = OssObjectService.Instance
                            .GetObject<ProcessJob.ProcessJobObject>(jid);

                        // The process job must already exist in the object service; it becomes the
                        // key that PRJobStatusList and CurrentPRJob read later.
                        if (prJob == null)
                        {
                            throw new Common.CustomException.SecsLibException
                                ("Cannot find ProcessJobID in 'ProcessingCtrlSpec'");
                        }

                        var prSpec = new ProcessingCtrlSpecEntry(reqMaterial, paramMap);

                        this.ProcessingCtrlSpec.Add(prJob, prSpec);
                    }
                }
                else if (string.Compare(attrKey, "StartMethod") == 0)
                {
                    this.StartMethod = ((item.Items[1]) as BooleanItem).Value;
                }
            }

            // Neither attribute is read from attrList; both start empty here.
            this.PauseEvent = new List<CollectionEvent>();
            this.DataCollectionPlan = string.Empty;
        }

        /// <summary>
        /// Builds a job from an in-to-out material map. Both dictionaries are copied, so later
        /// changes by the caller do not reach the job, and CarrierInputSpec collects every in and
        /// out carrier once: {C1-&gt;C2, C1-&gt;C1} gives [C1, C2].
        /// </summary>
        internal ControlJobObject(string jobID, IDictionary<Map, Map> mtrlOutSpec,
            IDictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry> prCtrlSpec)
            : this(jobID)
        {
            this.MtrlOutSpec = new Dictionary<Map, Map>(mtrlOutSpec);
            this.ProcessingCtrlSpec = new Dictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry>(prCtrlSpec);

            foreach (var outSpec in mtrlOutSpec)
            {
                var incarr = OssObjectService.Instance.GetObject<CarrierObject>(outSpec.Key.CarrierID);
                var outcarr = OssObjectService.Instance.GetObject<CarrierObject>(outSpec.Value.CarrierID);

                if (!CarrierInputSpec.Contains(incarr)) CarrierInputSpec.Add(incarr);
                if (!CarrierInputSpec.Contains(outcarr)) CarrierInputSpec.Add(outcarr);
            }
        }

        /// <summary>
        /// Variant keyed by status byte: only the output carriers named in mtrlOutByStatus are
        /// added to CarrierInputSpec, each once, and both dictionaries are copied as above.
        /// </summary>
        internal ControlJobObject(string jobID, IDictionary<byte, Map> mtrlOutByStatus,
            IDictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry> prCtrlSpec)
            : this(jobID)
        {
            this.MtrlOutByStatus = new Dictionary<byte, Map>(mtrlOutByStatus);
            this.ProcessingCtrlSpec = new Dictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry>(prCtrlSpec);

            foreach (var outSpec in mtrlOutByStatus)
            {
                var outcarr = OssObjectService.Instance.GetObject<CarrierObject>(outSpec.Value.CarrierID);

                if (!CarrierInputSpec.Contains(outcarr)) CarrierInputSpec.Add(outcarr);
            }
        }

        /// <summary>
        /// Shared start of every constructor: passes jobID and the text CONTROLJOB to JobObject,
        /// creates the empty collections and sets State to Queued and ProcessOrderMgmt to Managed.
        /// </summary>
        protected ControlJobObject(string jobID)
            : base(jobID, "CONTROLJOB")
        {
            CarrierInputSpec = new List<CarrierObject>();
            MtrlOutSpec = new Dictionary<Map, Map>();
            MtrlOutByStatus = new Dictionary<byte, Map>();
            ProcessingCtrlSpec =
                new Dictionary<ProcessJob.ProcessJobObject, ProcessingCtrlSpecEntry>();
            State = ControlJobState.Queued;
            ProcessOrderMgmt = ProcessOrderManagement.Managed;
        }

        #endregion Constructor

        #region Protected Methods

        /// <summary>
        /// Subclasses may override this; with no subscribers nothing is raised.
        /// </summary>
        protected virtual void OnStateChanged(ControlJobStateEventArgs e)
        {
            if (StateChanged != null)
            {
                StateChanged(this, e);
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Bitwise test, so a composite mask matches any of its members: with State Paused (16),
        /// IsInState(Active) gives 16 &amp; 30 = 16 &gt; 0, true; with Queued (1) it gives 0,
        /// false. Passing Null (0) is always false.
        /// </summary>
        public bool IsInState(ControlJobState state)
        {
            return (this.State & state) > 0;
        }

        /// <summary>
        /// Accepts any target and raises StateChanged even when it equals the current state; the
        /// old state is read before assignment so the event args carry both.
        /// </summary>
        internal void Transition(ControlJobState to)
        {
            ControlJobState from = State;

            // do transition
            this.State = to;

            // create and raise state-change - event
            this.OnStateChanged(new ControlJobStateEventArgs(this, from, to));
        }

        #endregion Public Methods
    }
}
