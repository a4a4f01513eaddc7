/*
 * Holds one process-wide GEM equipment configuration: identity attributes, recipe settings and
 * five collections of variables, event reports, collection events, alarms and remote commands.
 * ReadEqConfig loads it from the file named in the settings through ReadXml, then wires alarm and
 * event change notifications into the AlarmsSet, AlarmsEnabled and EventsEnabled list variables
 * and seeds those lists from the collections. SaveEqConfig and its async wrapper write it back
 * through XmlSerializer, which calls WriteXml, and WriteXml and ReadXml must keep the same section
 * order. SetEqConfig copies another configuration by writing it to XML in memory and reading that
 * into this instance.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Items;
using System.Text;
using System.Threading;
using Alraro.Logger;
using Alraro.Hosting.Interface;
using Timer = System.Threading.Timer;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// An Equipment Configuration holds all Variables, Equipment Constants, Traces, Events, Alarms, EventReports and Remote Commands.
    /// </summary>
    [Serializable]
    public class EquipmentConfiguration : MarshalByRefObject, IGemEqConfiguration, IHostedInterface, IXmlSerializable
    {
        /// <summary>
        /// Backing field for Instance; null until the first access.
        /// </summary>
        private static EquipmentConfiguration instance;
        private CollectionEventCollection eventCollection;
        private AlarmCollection alarmCollection;
        private EventReportCollection eventReportCollection;
        private VariableItemCollection variableCollection;
        private RemoteCommandCollection commandCollection;

        /// <summary>
        /// Creates the configuration lazily on first access; the constructor is private, so outside
        /// code reaches the object through this property.
        /// </summary>
        public static EquipmentConfiguration Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new EquipmentConfiguration();
                }
                return instance;
            }
        }

        public GemControlState DefaultState { get; set; }

        public String MDLN { get; set; }

        public String SOFTREV { get; set; }

        public String  RecipeDirectory { get; set; }

        public String  RecipeFilter { get; set; }

        public bool  IncludeSubFolder { get; set; }



        public VariableItemCollection VariableCollection 
        {
            get
            {
                return variableCollection;
            }
        }

        public CollectionEventCollection EventCollection
        {
            get
            {
                return eventCollection;
            }
        }

        public AlarmCollection AlarmCollection
        {
            get
            {
                return alarmCollection;
            }
        }

        public EventReportCollection EventReportCollection
        {
            get
            {
                return eventReportCollection;
            }
        }

        public RemoteCommandCollection CommandCollection
        {
            get
            {
                return commandCollection;
            }
        }

        /// <summary>
        /// Held by SaveEqConfig for the whole write, copy and delete of the temporary file, so two
        /// saves never work on the .tmp file at the same time.
        /// </summary>
        private Object eqLock = new Object();

        internal ILogger  logger;


        /// <summary>
        /// Sets the defaults that stay in effect for any attribute the configuration file leaves
        /// out or leaves empty, and creates the five collections empty so ReadXml can fill them in
        /// place.
        /// </summary>
        private EquipmentConfiguration( )
        {
            this.logger = LogManager.GetInstance().CreateLogger("EqConfig");
            MDLN = "sample-model";
            SOFTREV = "1.0";
            DefaultState = GemControlState.EqOffline;
            RecipeDirectory = "C:";
            RecipeFilter = "*.rcp";
            IncludeSubFolder = false;

            this.logger = this.logger = LogManager.GetInstance().CreateLogger("EqConfig");

            eventCollection = new CollectionEventCollection();
            alarmCollection = new AlarmCollection();
            eventReportCollection = new EventReportCollection();
            variableCollection = new VariableItemCollection();
            commandCollection = new RemoteCommandCollection();
        }

        /// <summary>
        /// Keeps the AlarmsSet variable's list of alarm ids in step with one alarm's set state; an
        /// alarm raises it once ReadEqConfig has subscribed it.
        /// </summary>
        void item_UpdateSetAlarmsEvent(object sender, EventArgs e)
        {
            try
            {
                ListItem tmp = VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsSet).Value as ListItem;
                Alarm tmpAlarm = sender as Alarm;

                // When the variable holds no ListItem yet, a new list holding just this alarm's id
                // becomes its value.
                if (tmp == null)
                {
                    tmp = new ListItem(tmpAlarm.AlId);
                    VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsSet).Value = tmp;
                }
                else if (tmpAlarm.AlarmSet && !tmp.Items.Contains(tmpAlarm.AlId))
                {
                    // The Contains checks make a repeated notification harmless: an id is added
                    // only when absent and removed only when present.
                    tmp.AddItem(tmpAlarm.AlId);
                }
                else if (!tmpAlarm.AlarmSet && tmp.Items.Contains(tmpAlarm.AlId))
                {
                    tmp.RemoveItem(tmpAlarm.AlId);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a missing AlarmsSet variable or a sender that is
                // not an Alarm, is only logged and the list stays as it was.
                logger.Warning(ex);

            }
        }

        /// <summary>
        /// Same pattern as the alarm handler, for the EventsEnabled variable and a collection
        /// event's Enabled flag; the event's EcId is the id kept in the list.
        /// </summary>
        void item_UpdateEnabledEventsEvent(object sender, EventArgs e)
        {
            try
            {
                CollectionEvent ev = sender as CollectionEvent;
                ListItem tmp = VariableCollection.GetGemVariableItem(GemVariableItem.EventsEnabled).Value as ListItem;


                if (tmp == null)
                {
                    tmp = new ListItem(ev.EcId);
                    VariableCollection.GetGemVariableItem(GemVariableItem.EventsEnabled).Value = tmp;
                }
                else if (ev.Enabled && !tmp.Items.Contains(ev.EcId))
                {
                    tmp.AddItem(ev.EcId);
                }
                else if (!ev.Enabled && tmp.Items.Contains(ev.EcId))
                {
                    tmp.RemoveItem(ev.EcId);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex);
            }
        }

        /// <summary>
        /// Same pattern again, for the AlarmsEnabled variable driven by an alarm's Enabled flag.
        /// </summary>
        void item_EnabledChangedEvent(object sender, EventArgs e)
        {
            try
            {
                Alarm alarm = sender as Alarm;
                ListItem tmp = VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsEnabled).Value as ListItem;


                if (tmp == null)
                {
                    tmp = new ListItem(alarm.AlId);
                    VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsEnabled).Value = tmp;
                }
                else if (alarm.Enabled && !tmp.Items.Contains(alarm.AlId))
                {
                     tmp.AddItem(alarm.AlId);
                }
                else if (!alarm.Enabled && tmp.Items.Contains(alarm.AlId))
                {
                    tmp.RemoveItem(alarm.AlId);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex);
            }
        }

        #region EqConfig Methods
        /// <summary>
        /// A variable id counts as free when VariableCollection has no entry under that key.
        /// </summary>
        public bool IsFreeVid(UInt4Item id)
        {
            if (variableCollection.ContainsKey(id))
                return false;
            return true;
        }
        /**
         * Creates a new unique ItemId for this EquipmentConfiguration.
         * 
         * @return a unique ItemID.
         */
		public UInt4Item CreateNewVid()
				{
			// Scans ids upward from 0 and returns the first unused one, so with ids 0, 1 and 3
			// taken the result is 2.
			for (uint i = 0; i < 100000; i++)
			{
				UInt4Item id = new UInt4Item(i);
				if (IsFreeVid(id))
					return id;
			}
			// If every id from 0 to 99999 is in use, the result falls back to 0.
			return new UInt4Item(0);
		}

        
        /// <summary>
        /// Loads the configuration file if it exists and then connects the change handlers; the
        /// handler wiring and list seeding run even when the file is missing or fails to load.
        /// </summary>
        public void ReadEqConfig()
        {
            if (File.Exists(Settings.Default.EqConfigFile))
            {
                try
                {
                    // The whole file is read into memory first, so the file itself is not held
                    // open while the XML is parsed.
                    using (MemoryStream istream = new MemoryStream(IoTools.ReadAllBytes(Settings.Default.EqConfigFile)))
                    {
                        try
                        {
                            XmlTextReader r = new XmlTextReader( istream );
                            // With a null resolver the reader resolves no external DTDs or
                            // entities referenced by the file.
                            r.XmlResolver = null;
                            // Whitespace nodes are dropped so the element-walking loops in the
                            // ReadXml methods meet only markup nodes.
                            r.WhitespaceHandling = WhitespaceHandling.None;
                            this.ReadXml( r );
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    // A load failure is only logged; values read before the failure stay set and
                    // the rest keep their defaults.
                    logger.Error(exc);
                }
            }
            try
            {
                // Subscribes this object's handlers so later changes to an alarm's enabled or set
                // state, or to an event's enabled state, update the matching list variables.
                foreach (Alarm item in AlarmCollection.Values)
                {
                    item.EnabledChangedAlarmEvent += new EventHandler<EventArgs>(item_EnabledChangedEvent);
                    item.UpdateSetAlarmsEvent += new EventHandler<EventArgs>(item_UpdateSetAlarmsEvent);
                }
                foreach (CollectionEvent item in EventCollection.Values)
                {
                    item.UpdateEnabledEventsEvent += new EventHandler<EventArgs>(item_UpdateEnabledEventsEvent);
                }
                // Seeds each list variable from the collections' current state, so the handlers,
                // which only add or remove single ids, start from a complete list; a variable that
                // is not configured is skipped.
                if (VariableCollection.GetGemVariableItem(GemVariableItem.EventsEnabled) != null)
                    VariableCollection.GetGemVariableItem(GemVariableItem.EventsEnabled).Value = EventCollection.GetEnabledEvents();
                if (VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsEnabled) != null)
                    VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsEnabled).Value = AlarmCollection.GetEnabledAlarms();
                if (VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsSet) != null)
                    VariableCollection.GetGemVariableItem(GemVariableItem.AlarmsSet).Value = AlarmCollection.GetSetAlarms();
            }
            catch (Exception ex)
            {
                logger.Debug(ex.ToString());
            }

        }

        /// <summary>
        /// Returns before the file is written. eqLock orders the queued saves. A failed save is
        /// logged, as there is no caller left to take the exception.
        /// </summary>
        public void SaveEqConfigAsync()
        {
            System.Threading.ThreadPool.QueueUserWorkItem((p) =>
            {
                try
                {
                    SaveEqConfig();
                }
                catch (Exception e)
                {
                    logger.Warning(e);
                }
            });
        }

        /// <summary>
        /// Serializes to a temporary file beside the target first; the target is overwritten only
        /// when serialization finished, so a failed write leaves the previous file in place.
        /// </summary>
        public void SaveEqConfig()
        {
            lock(eqLock)
            {
                bool success = false;
                var config = Settings.Default.EqConfigFile;
                try
                {
                    using (FileStream stream = new FileStream(config + ".tmp", FileMode.Create))
                    {
                        // XmlSerializer writes a root element named after the type and calls
                        // WriteXml for its content; that is the EquipmentConfiguration element
                        // ReadXml searches for.
                        XmlSerializer ser = new XmlSerializer(typeof(EquipmentConfiguration));
                        ser.Serialize(stream, this);
                        success = true;
                    }
                }
                catch (Exception e)
                {
                    logger.Warning(e);
                }
                if (success)
                {
                    File.Copy(config + ".tmp", config, true);
                }
                // The temporary file is removed whether or not the copy happened.
                File.Delete(config + ".tmp");
            }
        }

        /// <summary>
        /// Sets a variable
        /// </summary>
        /// <param name="vid">Id of the variable</param>
        /// <param name="value">Value of the variable</param>
        public void SetVariable(uint vid, string value)
        {
            var i = VariableCollection.GetVariable(vid);

            if (i != null)
            {
                // List-valued variables are skipped without a log entry; single list elements are
                // set through the overload that takes an index.
                if (i.Value.TypeDescriptor != "L")
                {
                    // The string is converted to an item of the variable's own Format, and the
                    // change goes through VariableCollection.SetVariable.
                    VariableCollection.SetVariable(i, Item.CreateItem(i.Format, value));
                }
            }
            else
            {
                // Only an unknown id is logged; the list case above returns silently.
                logger.Warning(String.Format("SetVariable: Variable {0} does not exist!", vid));
            }
        }
        /// <summary>
        /// Gets a variable
        /// </summary>
        /// <param name="vid">Id of the variable</param>
        /// <returns>the requested variable</returns>
        public VariableItem GetVariable(uint vid)
        {
            return VariableCollection.GetVariable(vid);
        }
        /// <summary>
        /// Sets a variable
        /// </summary>
        /// <param name="vid">Id of the variable</param>
        /// <param name="idx">Index of the value to be changed</param>
        /// <param name="value">Value of the variable</param>
        public void SetVariable(uint vid, int idx, string value)
        {
            VariableItem vi = this.VariableCollection.GetVariable( vid );
            // Applies only to list-valued variables; an unknown id, a non-list variable or an
            // out-of-range index is ignored without logging.
            if (vi != null && vi.Value.TypeDescriptor == "L")
            {
                var i = ((ListItem)vi.Value);

                if (idx >= 0 && idx < i.Items.Count)
                {
                    // The new element takes the type of the list's first element, not of the
                    // element being replaced; with three elements, idx 2 is accepted and idx 3
                    // ignored.
                    i.SetItemValue(idx, Item.CreateItem(((ListItem)i).Items[0].TypeDescriptor, value));
                }
            }
        }
        /// <summary>
        /// Sets a variable
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="val"></param>
        public void SetVariable(uint vid, Item val)
        {
            var vi = this.VariableCollection.GetVariable( vid );
            // The value is replaced only when its type descriptor matches the current one, a
            // mismatch is dropped silently, and unlike the string overload the assignment bypasses
            // VariableCollection.SetVariable.
            if (vi != null && val.TypeDescriptor == vi.Value.TypeDescriptor)
            {
                vi.Value = val;
            }
        }
        

        /// <summary>
        /// Gets the XML Schema.
        /// </summary>
        /// <returns>The XML schema or null.</returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied; reading and writing rest on ReadXml and WriteXml alone.
            return null;
        }

        /// <summary>
        /// Serializes the given XML code into a new configuratoin.
        /// </summary>
        /// <param name="reader">The XML reader which provides the XML code.</param>
        public void ReadXml(XmlReader reader)
        {
            // Skips forward to the element named equipmentconfiguration, ignoring case. The
            // attributes below must be read while the reader sits on it. Input without it throws.
            while (!reader.LocalName.ToLower().Equals("equipmentconfiguration"))
            {
                if (!reader.Read())
                    throw new XmlException("No EquipmentConfiguration element found");
            }
            // Each attribute below overwrites the current value only when present and non-empty;
            // otherwise the earlier value, such as a constructor default, stays.
            String attribut = reader.GetAttribute("MDLN");
            if (attribut != null && attribut != "")
            {
                MDLN = attribut;
            }
            attribut = reader.GetAttribute("SOFTREV");
            if (attribut != null && attribut != "")
            {
                SOFTREV = attribut;
            }
            attribut = reader.GetAttribute("DefaultControlState");
            if (attribut != null && attribut != "")
            {
                try
                {
                    // Parsing ignores case, so "eqoffline" matches EqOffline; an unknown name is
                    // logged and falls back to EqOffline.
                    DefaultState = (GemControlState) Enum.Parse(typeof(GemControlState), attribut, true);
                }
                catch
                {
                    logger.Error(
                        "Invalid DefaultControlState defined in EqConfig.xml: " + attribut + " DefaultState will be set to EqOffline");
                    DefaultState = GemControlState.EqOffline;
                }
            }
            attribut = reader.GetAttribute("RecipeDirectory");
            if (attribut != null && attribut != "")
            {
                RecipeDirectory = attribut;
            }
            attribut = reader.GetAttribute("RecipeFilter");
            if (attribut != null && attribut != "")
            {
                RecipeFilter = attribut;
            }
            attribut = reader.GetAttribute("IncludeSubFolder");
            if (attribut != null && attribut != "")
            {
                // Boolean.Parse accepts only "True" or "False" in any case; other text throws
                // here, is not caught in this method and stops the sections below from being read.
                IncludeSubFolder = Boolean.Parse(attribut);
            }

            try
            {
                // The five sections are read in the order WriteXml writes them, each into the
                // existing collection without clearing it first; a failing section is logged at
                // Debug level and the next one continues from wherever the reader stopped.
                variableCollection.ReadXml(reader);
            }
            catch (Exception e)
            {
                logger.Debug("Deserialize variables error: " + e);
            }

            try
            {
                eventReportCollection.ReadXml(reader);
            }
            catch (Exception e)
            {
                logger.Debug("Deserialize event-reports error: " + e);
            }
            try
            {
                eventCollection.ReadXml(reader);
            }
            catch (Exception e)
            {
                logger.Debug("Deserialize events error: " + e);
            }
            try
            {
                alarmCollection.ReadXml(reader);
            }
            catch (Exception e)
            {
                logger.Debug("Deserialize alarms error: " + e);
            }
            try
            {
                commandCollection.ReadXml(reader);
            }
            catch (Exception e)
            {
                logger.Debug("Deserialize commands error: " + e);
            }
        }

        /// <summary>
        /// Writes the XML code.
        /// </summary>
        /// <param name="writer">The XML writer to serialize to.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Writes only the content of the root element; the caller, XmlSerializer or
            // SetEqConfig, supplies its start and end tags.
            writer.WriteAttributeString("MDLN", MDLN);
            writer.WriteAttributeString("SOFTREV", SOFTREV);
            writer.WriteAttributeString("DefaultControlState", DefaultState.ToString());
            writer.WriteAttributeString("RecipeDirectory", RecipeDirectory);
            writer.WriteAttributeString("RecipeFilter", RecipeFilter);
            writer.WriteAttributeString("IncludeSubFolder", IncludeSubFolder.ToString());

            // Each collection is serialized as its own root element inside the configuration
            // element, in the order ReadXml expects.
            XmlSerializer serializer = new XmlSerializer(typeof(VariableItemCollection));
            serializer.Serialize(writer, variableCollection);

            XmlSerializer serializer2 = new XmlSerializer(typeof(EventReportCollection));
            serializer2.Serialize(writer, eventReportCollection);

            XmlSerializer serializer3 = new XmlSerializer(typeof(CollectionEventCollection));
            serializer3.Serialize(writer, eventCollection);
            XmlSerializer serializer4 = new XmlSerializer(typeof(AlarmCollection));
            serializer4.Serialize(writer, alarmCollection);
            XmlSerializer serializer5 = new XmlSerializer(typeof(RemoteCommandCollection));
            serializer5.Serialize(writer, commandCollection);

        }

        #endregion



        #region IGemEqIf Methods

        /// <summary>
        /// Gets the current Gem Equipment Configuration.
        /// </summary>
        public EquipmentConfiguration GetEqConfig()
        {
            // Returns this instance itself, not a copy, so changes made through the result affect
            // the shared configuration.
            return this;
        }

        /// <summary>
        /// Copies config into this instance by writing it as an EquipmentConfiguration element into
        /// a memory stream and reading that back through ReadXml, so the values pass through the
        /// same parsing as the file.
        /// </summary>
        public void SetEqConfig(EquipmentConfiguration config)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);

                writer.WriteStartElement("EquipmentConfiguration");
                config.WriteXml(writer);
                writer.WriteEndElement();
                // Flush pushes the buffered XML into the stream before it is rewound and read from
                // the start.
                writer.Flush();
                stream.Position = 0;
                XmlTextReader r = new XmlTextReader(stream);
                r.WhitespaceHandling = WhitespaceHandling.None;
                this.ReadXml(r);
            }
        }

        public void SaveEqConfigToFile()
        {
            // Returns before the file is written; save errors are logged rather than passed back.
            SaveEqConfigAsync();
        }
   

        #endregion

    }
}
