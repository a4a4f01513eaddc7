/*
 * Models a SEMI E40 process job: its recipe, its materials, pause events and a state that starts
 * as Queued. A job is built either directly from a recipe and material objects, or by decoding a
 * SECS message body. S14F9 carries attribute name/value pairs, while S16F3, F11 and F15 carry a
 * fixed-position list. Transition changes the state and raises StateChanged with the previous and
 * new values through ProcessJobStateEventArgs. The event-argument classes alongside carry the job
 * plus an acknowledgement flag and errors, or a command with parameters, for handlers to fill in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
    #region EventArgs Definition
    public class ProcessJobEventArgs : EventArgs
    {
        public ProcessJobObject Job { get; private set; }

        public ProcessJobEventArgs(ProcessJobObject job)
        {
            this.Job = job;
        }
    }

    public class ProcessJobAckEventArgs : ProcessJobEventArgs
    {
        public bool Acka { get; set; }
        public ErrorCollection Errors { get; set; }

        public ProcessJobAckEventArgs(ProcessJobObject job) : base(job)
        {
            // Acknowledgement defaults to true with no errors; handlers reject by clearing it and
            // can record reasons through AddError.
            this.Acka = true;
            this.Errors = new ErrorCollection();
        }

        public ProcessJobAckEventArgs(ProcessJobObject job, bool acka, IEnumerable<ErrorItem> errors) : base(job)
        {
            this.Acka = acka;
            this.Errors = new ErrorCollection(errors);
        }

        public void AddError(ErrorCode code, string text)
        {
            Errors.Add(new ErrorItem(code, text));
        }
    }

    public class ProcessJobCommandEventArgs : ProcessJobAckEventArgs
    {
        public ProcessJobCommand Command { get; protected set; }
        public Dictionary<string, object> Parameters { get; protected set; }

        public ProcessJobCommandEventArgs(ProcessJobObject job, ProcessJobCommand cmd) : base(job)
        {
            this.Command = cmd;
            this.Parameters = new Dictionary<string, object>();
        }

        /// <summary>
        /// The chained constructor first sets an empty parameter table, which is then replaced by a
        /// copy of the given parameters.
        /// </summary>
        public ProcessJobCommandEventArgs(ProcessJobObject job, ProcessJobCommand cmd, IDictionary<string, object> parameters) : this(job, cmd)
        {
            this.Parameters = new Dictionary<string, object>(parameters);
        }

    }

    public class ProcessJobStateEventArgs : ProcessJobEventArgs
    {
        public ProcessJobState Current { get; protected set; }
        public ProcessJobState Previous { get; protected set; }

        public ProcessJobStateEventArgs(ProcessJobObject job, ProcessJobState previous, ProcessJobState current) : base(job)
        {
            this.Previous = previous;
            this.Current = current;
        }
    }
    #endregion

    [OssObject(ObjectType.ProcessJob)]
    public class ProcessJobObject : JobObject, ICustomAttributeType
    {
        #region Events

        public event EventHandler<ProcessJobStateEventArgs> StateChanged;
        #endregion

        [AttributeDefinition(AttributeID = "PauseEvent", Access = Access.Read)]
        public List<CollectionEvent> PauseEvent { get; protected set; }
        [AttributeDefinition(AttributeID = "PRJobState", Access = Access.Read)]
        public ProcessJobState PRJobState { get; protected set; }
        [AttributeDefinition(AttributeID = "PRJobID", Access = Access.Read)]
        public string PRJobID
        {
            get
            {
                return ObjId;
            }
            internal set
            {
                if (ObjId.Equals(value))
                    return;

                ObjId = value;
            }
        }
        [AttributeDefinition(AttributeID = "PRMtlNameList", Access = Access.Read)]
        public List<string> PRMtlNameList { get; protected set; }
        [AttributeDefinition(AttributeID = "PRMtlType", Access = Access.Read)]
        public ProcessMaterialType PRMtlType { get; protected set; }
        [AttributeDefinition(AttributeID = "PRProcessStart", Access = Access.Read)]
        public bool PRProcessStart { get; protected set; }
        [AttributeDefinition(AttributeID = "RecID", Access = Access.Read)]
        public string RecID { get; protected set; }
        [AttributeDefinition(AttributeID = "RecVariableList", Access = Access.Read)]
        public Dictionary<string, object> RecVariableList { get; protected set; }

        /// <summary>
        /// Replaces the empty pause-event list set by the protected constructor with a copy of the
        /// given events.
        /// </summary>
        internal ProcessJobObject(string jobID, string recipe, IEnumerable<MaterialObject> materialList, IEnumerable<CollectionEvent> pauseEvents) : this(jobID, recipe, materialList)
        {
            this.PauseEvent = new List<CollectionEvent>(pauseEvents);
        }
        internal ProcessJobObject(string jobID, string recipe, IEnumerable<MaterialObject> materialList) : this(jobID)
        {
            this.RecID = recipe;
            // Stores only each material's object ID, not the material object itself.
            this.PRMtlNameList = new List<string>(materialList.Select(p => (p as OssObject).ObjId));
        }

        /// <summary>
        /// Decodes a job from a message body. Messages other than S14F9 or S16F3, F11 and F15 leave
        /// the job with only the defaults set by the protected constructor.
        /// </summary>
        internal ProcessJobObject(string jobID, Item data, int stream, int function) : this(jobID)
        {
            var stream14_function16_id = string.Empty;
            var stream14_function16_value = string.Empty;
            BinaryItem biTemp;

            #region S14F9
            // S14F9 is a list of pairs, with the attribute name at position 0 and its value at
            // position 1. The names are matched case-sensitively, and unknown names are ignored.
            if (stream == 14 && function == 9)
            {
                foreach (ListItem li in (data as ListItem).Items)
                {
                    stream14_function16_id = li[0].Value.ToString();
                    if (string.Compare(stream14_function16_id, "ObjID", false) == 0)
                    {
                        stream14_function16_value = li[1].Value.ToString();
                        // The ObjID attribute must match the jobID argument, otherwise decoding
                        // stops with an exception.
                        if (!jobID.Equals(stream14_function16_value))
                            throw new SecsLibException("ObjID of ObjSpec is not equals ObjID of Attributes");
                        base.ObjId = jobID;
                    }
                    else if (string.Compare(stream14_function16_id, "PRMtlType", false) == 0)
                    {
                        biTemp = new BinaryItem(li[1].ToString());
                        // The material type is the first byte of the binary value.
                        PRMtlType = (ProcessMaterialType)biTemp.Data[0];
                    }
                    else if (string.Compare(stream14_function16_id, "PRMtlNameList", false) == 0)
                    {
                        // The switch reads PRMtlType as it stands at this point, so PRMtlType must
                        // come before PRMtlNameList in the message. Otherwise the names are
                        // decoded with the default type, which throws unless it is one of the two
                        // formats.
                        foreach (Item itemInPRMtl in (li[1] as ListItem).Items)
                            switch (PRMtlType)
                            {
                                // In object-ID format each entry is a list whose first item is the
                                // material ID; in slot format the entry's own value is taken.
                                case ProcessMaterialType.Object_Id_Format:
                                    var matIDTemp = (itemInPRMtl as ListItem).Items[0].Value.ToString();
                                    PRMtlNameList.Add(matIDTemp);
                                    break;
                                case ProcessMaterialType.Slot_Format:
                                    PRMtlNameList.Add(itemInPRMtl.Value.ToString());
                                    break;
                                default:
                                    throw new SecsLibException("Only material format 13 or 14 is allowed");
                            }
                        continue;
                    }
                    else if (string.Compare(stream14_function16_id, "RecID", false) == 0)
                    {
                        RecID = li[1].Value.ToString();
                    }
                    else if (string.Compare(stream14_function16_id, "PRProcessStart", false) == 0)
                    {
                        PRProcessStart = (bool)li[1].Value;
                    }
                    else if (string.Compare(stream14_function16_id, "PauseEvent", false) == 0)
                    {
                        // Pause events that the equipment's event collection cannot resolve are
                        // skipped silently.
                        foreach (Item li2 in (li[1] as ListItem).Items)
                        {
                            var ce = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(li2);
                            if (ce != null)
                                PauseEvent.Add(ce);
                        }
                    }
                }
            }
            #endregion

            #region S16F3, F11, F15
            // Positional layout: item 1 is the material type, item 2 the material list, item 3 a
            // recipe spec whose second item is the recipe ID, and item 4 the process-start flag.
            // Item 0 is not read here.
            if (stream == 16 && (function == 3 || function == 11 || function == 15))
            {
                var li = data as ListItem;
                var biTemp2 = new BinaryItem(li[1].ToString());
                PRMtlType = (ProcessMaterialType)biTemp2.Data[0];

                foreach (Item itemInPRMtl in (li[2] as ListItem).Items)
                    switch (PRMtlType)
                    {
                        case ProcessMaterialType.Object_Id_Format:
                            var matIDTemp = (itemInPRMtl as ListItem).Items[0].Value.ToString();
                            PRMtlNameList.Add(matIDTemp);
                            break;
                        case ProcessMaterialType.Slot_Format:
                            PRMtlNameList.Add(itemInPRMtl.Value.ToString());
                            break;
                        default:
                            throw new SecsLibException("Only material format 13 or 14 is allowed");
                    }

                var recipeSpecTemp = li[3] as ListItem;
                RecID = recipeSpecTemp.Items[1].Value.ToString();
                PRProcessStart = (bool)li[4].Value;
                // Pause events are optional and are read only when the list has a sixth item.
                if (li.Length > 5)
                {
                    foreach (Item li2 in (li[5] as ListItem).Items)
                    {
                        var ce = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(li2);
                        if (ce != null)
                            PauseEvent.Add(ce);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Every other constructor chains here, so the lists and the variable table are never null
        /// and a new job always starts in Queued.
        /// </summary>
        protected ProcessJobObject(string jobID) : base(jobID, "PROCESSJOB")
        {           
            PRMtlNameList = new List<string>();
            PauseEvent = new List<CollectionEvent>();
            PRJobState = ProcessJobState.Queued;
            RecVariableList = new Dictionary<string, object>();
        }

        /// <summary>
        /// Shows the job ID, falling back to the default type name while no ID is set.
        /// </summary>
        public override string ToString()
        {
            if (base.ObjId != null)
                return base.ObjId;

            return base.ToString();
        }

        /// <summary>
        /// The null check avoids a call when nobody is subscribed.
        /// </summary>
        protected virtual void OnStateChanged(ProcessJobStateEventArgs e)
        {
            if (this.StateChanged != null)
                StateChanged(this, e);
        }

        /// <summary>
        /// Treats the state as a bit mask and is true when the current state shares any bit with
        /// the argument, not only on an exact match.
        /// </summary>
        public bool IsInState(ProcessJobState state)
        {
            return ((this.PRJobState & state) > 0);
        }

        #region Private Methods
        object ICustomAttributeType.GetValue()
        {
            return ObjId;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Does not check whether the move is allowed, and raises StateChanged even when the new
        /// state equals the old one; the previous state is captured before the assignment so the
        /// event can report both.
        /// </summary>
        internal void Transition(ProcessJobState to)
        {
            var from = PRJobState;
            PRJobState = to;

            OnStateChanged(new ProcessJobStateEventArgs(this, from, to));
        }

        /// <summary>
        /// Takes the first eight hex digits of a new GUID, which is 32 bits; uniqueness against
        /// existing jobs is not checked here.
        /// </summary>
        internal static string GenerateID()
        {
            return Guid.NewGuid().ToString().Substring(0, 8);
        }
        #endregion
    }
}
