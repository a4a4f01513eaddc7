/*
 * Stores and loads the data attached to an automation: its two speed values, its sample
 * definitions, and its automation, pattern and fiducial entries. Speeds are written as XML into
 * byte-array columns on the automation entity and read back by the reverse path. New sample
 * definition numbers come from the highest existing number for that automation plus one. Entry
 * lists come from stored query texts whose "@" placeholders are replaced textually with argument
 * values before the query runs. Every database access goes through the shared _dataContext while
 * holding syncObject, and adds and deletes are committed at once with SavePendingChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SPCDatabase;
using System.Xml;
using System.Text;
using System.IO;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Common;
using WELRORA.SemiE10SystemStateManager;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository
    {
        /// <summary>
        /// Only assigns the serialized speeds to the entity's byte fields; nothing here calls
        /// SavePendingChanges, so the values reach the database only when the context is saved
        /// later.
        /// </summary>
        public void SaveAutomationSpeeds(MACR_Automations automation, Velocity maxSpeed, Velocity lowSpeed)
        {
            // Tracing runs only when the database trace switch exists and is set to verbose; a
            // null switch skips it.
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            // A null speed leaves the existing MACR_MaxSpeed bytes untouched rather than clearing
            // them.
            if (maxSpeed != null)
            {
                StringBuilder sb = new StringBuilder();
                // The using block disposes the writer before sb.ToString() is read, which flushes
                // any buffered XML into the StringBuilder; reading sb inside the block could give
                // truncated text.
                using (XmlWriter xmlwriter = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
                {
                    // The element is named after the runtime type of the value, so a subclass of
                    // Velocity is written under its own type name.
                    XmlUtils.XmlWriteWithTypeInfo(xmlwriter, maxSpeed.GetType().Name, maxSpeed);
                }
                // GetAutomationSpeeds turns these bytes back into text with
                // Utils.ByteArrayToString, so both conversions must stay matched.
                automation.MACR_MaxSpeed = Utils.StringToByteArray(sb.ToString());
            }

            if (lowSpeed != null)
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter xmlwriter = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
                {
                    XmlUtils.XmlWriteWithTypeInfo(xmlwriter, lowSpeed.GetType().Name, lowSpeed);
                }
                automation.MACR_LowSpeed = Utils.StringToByteArray(sb.ToString());
            }
        }

        /// <summary>
        /// Reverses SaveAutomationSpeeds: each non-null byte column is turned back into text,
        /// parsed as XML and loaded into a fresh Velocity.
        /// </summary>
        public void GetAutomationSpeeds(MACR_Automations automation, out Velocity maxSpeed, out Velocity lowSpeed)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            // out parameters must be assigned on every path, so a speed whose column is null comes
            // back as null.
            maxSpeed = null;
            lowSpeed = null;

            if (automation.MACR_MaxSpeed != null)
            {
                maxSpeed = new Velocity();
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(automation.MACR_MaxSpeed)))
                {
                    using (XmlReader xmlreader = XmlReader.Create(sr))
                    {
                        // Moves the reader past the outer element written on save, so ReadXml
                        // starts at the speed's content.
                        xmlreader.ReadStartElement();
                        maxSpeed.ReadXml(xmlreader);
                    }
                }
            }
                

            if (automation.MACR_LowSpeed != null)
            {
                lowSpeed = new Velocity();
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(automation.MACR_LowSpeed)))
                {
                    using (XmlReader xmlreader = XmlReader.Create(sr))
                    {
                        xmlreader.ReadStartElement();
                        lowSpeed.ReadXml(xmlreader);
                    }
                }
            }
        }


        /// <summary>
        /// Deletes the specified automation from the automations list.
        /// </summary>
        /// <param name="automationToDelete">The automation to delete from the automations list.</param>
        public void DeleteAutomation(MACR_Automations automationToDelete)
        {
            // Unlike the other methods, this log line is written whether or not verbose tracing is
            // on, and it includes the automation name.
            LogSend(Utils45.GetNameOfCallingFunction() + "('" + automationToDelete.MACR_AutomationName + "')");

            lock (syncObject)
            {
                // The delete is committed immediately inside the lock, so no other caller sees the
                // context with the delete still pending.
                _dataContext.DeleteObject(automationToDelete);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Gets a list of all the sample definitions for an automation.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        /// <returns>A list of all the sample definitions.</returns>
        public List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // ToList runs the query while the lock is held, so the context is not used after
                // the lock is released.
                return _dataContext.MACR_SampleDefinitions.Where(sdef => sdef.MACR_AutomationNr == automationNr).ToList();
            }
        }

        /// <summary>
        /// Gets a list of all the sample definitions for an automation.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        /// <returns>A list of all the sample definitions.</returns>
        public IList<ISPCSampleDefinition> GetSPCSampleDefinitionsForAutomation(int automationNr)
        {
            // Cast throws InvalidCastException if a MACR_SampleDefinitions item does not implement
            // ISPCSampleDefinition.
            return GetSampleDefinitionsForAutomation(automationNr).Cast<ISPCSampleDefinition>().ToList();
        }

        /// <summary>
        /// tries to get a sample definitions.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        /// <param name="definitionNr">The sample definition number.</param>
        /// <returns>null or the sample definition.</returns>
        private MACR_SampleDefinitions TryGetSampleDefinition(int automationNr, int definitionNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // Returns null when no definition matches both numbers.
                return _dataContext.MACR_SampleDefinitions.Where(sdef => sdef.MACR_AutomationNr == automationNr &&
                                                                         sdef.MACR_DefinitionNr == definitionNr).FirstOrDefault();
            }
        }


        /// <summary>
        /// returns the latest used number for an automation
        /// </summary>
        /// <returns>the number</returns>
        private int GetLatestAutomationNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                var tableQuery = _dataContext.MACR_Automations.Select(x => x.MACR_AutomationNr);
                // The empty check is needed because Max on an empty sequence of int throws; with
                // automations 1, 3 and 7 the result is 7, and with none it is 0.
                if (tableQuery == null || tableQuery.Count() == 0)
                {
                    return 0;
                }
                return tableQuery.Max();
            }
        }

        /// <summary>
        /// returns the latest used number for an sample definition
        /// </summary>
        /// <returns>the number</returns>
        private int GetLatestSampleDefinitionNr(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // Numbers are scoped per automation: if automation 5 has definitions 1 and 2, the
                // result is 2 whatever numbers other automations use.
                var tableQuery = _dataContext.MACR_SampleDefinitions.Where(adef => adef.MACR_AutomationNr == automationNr).Select(adef => adef.MACR_DefinitionNr);
                if (tableQuery == null || tableQuery.Count() == 0)
                {
                    return 0;
                }
                return tableQuery.Max();
            }
        }

        /// <summary>
        /// Inserts the specified sample definition.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        private MACR_SampleDefinitions InsertSampleDefinition(int automationNr, int definitionnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            // Here the caller supplies the number; with definitionnr 4 the description becomes
            // "Sample definition 4".
            MACR_SampleDefinitions NewItem = new MACR_SampleDefinitions() { MACR_AutomationNr = automationNr, MACR_DefinitionNr = definitionnr };
            NewItem.MACR_DefinitionDescription = "Sample definition " + NewItem.MACR_DefinitionNr.ToString();
            lock (syncObject)
            {
                _dataContext.AddObject("MACR_SampleDefinitions", NewItem);
                SavePendingChanges();
            }
            return NewItem;
        }

        /// <summary>
        /// Inserts the specified sample definition.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        public MACR_SampleDefinitions InsertSampleDefinition(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            // The number is the highest existing one plus one: with definitions 1 and 2 the new
            // one is 3 with description "Sample definition 3", and with none it is 1.
            MACR_SampleDefinitions NewItem = new MACR_SampleDefinitions() { MACR_AutomationNr = automationNr, MACR_DefinitionNr = GetLatestSampleDefinitionNr(automationNr) + 1 };
            NewItem.MACR_DefinitionDescription = "Sample definition " + NewItem.MACR_DefinitionNr.ToString();
            lock (syncObject)
            {
                _dataContext.AddObject("MACR_SampleDefinitions", NewItem);
                SavePendingChanges();
            }
            return NewItem;
        }

        /// <summary>
        /// Deletes the specified sample definition from the sample definition list.
        /// </summary>                       
        /// <param name="sampleDefinition">The sample definition to delete from the sample definition list.</param>
        public void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                _dataContext.DeleteObject(sampleDefinition);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Checks if there any entries in the database for the specified automation.
        /// </summary>
        /// <param name="automationNr">The automation number.</param>
        /// <returns>True if there are, false if not.</returns>
        public bool CheckIfAutomationEntriesExistForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), automationNr)); }

            lock (syncObject)
            {
                // Count() runs a count query against the store; any matching row makes the result
                // true.
                var results = _dataContext.MACR_AutomationEntries.Where(entry => entry.MACR_AutomationNr == automationNr);
                if ((results != null) && (results.Count() > 0))
                {
                    return true;
                }
            }

            return false;
        }

        public List<MACR_AutomationEntries> AutomationProgramEntries(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), automationNr)); }

            lock (syncObject)
            {
                // The automation number is pasted into the stored query text in place of
                // "@AutomationNr". NoTracking leaves the returned entities detached, so changes
                // made to them are not saved by SavePendingChanges.
                ObjectResult<MACR_AutomationEntries> queryresult = _dataContext.ExecuteStoreQuery<MACR_AutomationEntries>(constAutomationEntriesSortedQuery.Replace("@AutomationNr", automationNr.ToString()),
                                                                                                                            "MACR_AutomationEntries",
                                                                                                                            MergeOption.NoTracking);
                // A null result is passed on to the caller as null, not as an empty list.
                if (queryresult == null)
                {
                    return null;
                }

                return queryresult.ToList<MACR_AutomationEntries>();
            }
        }

        private string RemoveDbArgumentsFromString(string querystring, DbParameter[] dbArgument)
        {
            string result = querystring;

            foreach (DbParameter item in dbArgument)
            {
                result = result.Replace("@" + item.ParameterName, item.Value.ToString());
            }

            return result;
        }

        private List<MACR_PatternEntries> AutomationPatternEntries(DbParameter[] dbArgument)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // NoTracking returns detached pattern entries that the context does not follow.
                ObjectResult<MACR_PatternEntries> queryresult = _dataContext.ExecuteStoreQuery<MACR_PatternEntries>(RemoveDbArgumentsFromString(constPatternEntriesSortedQuery, dbArgument),
                                                                                                                    "MACR_PatternEntries",
                                                                                                                    MergeOption.NoTracking);

                if (queryresult == null)
                {
                    return null;
                }

                return queryresult.ToList<MACR_PatternEntries>();
            }
        }

        public List<MACR_PatternEntries> AutomationPatternEntries(int automationNr, int patternNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), automationNr, patternNr)); }

            // The names are given without "@" because RemoveDbArgumentsFromString adds it when
            // matching placeholders in the query text.
            return AutomationPatternEntries(new DbParameter[] { new SqlParameter() { ParameterName = "AutomationNr", Value = automationNr },
                                                                new SqlParameter() { ParameterName = "PatternNr"   , Value = patternNr } } );
        }

        private List<MACR_FiducialEntries> AutomationFiducialEntries(DbParameter[] dbArgument)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // Unlike the pattern entries, AppendOnly attaches the fiducial entries to the
                // context so they are tracked; entities already in the context keep their current
                // values instead of being overwritten.
                ObjectResult<MACR_FiducialEntries> queryresult = _dataContext.ExecuteStoreQuery<MACR_FiducialEntries>(RemoveDbArgumentsFromString(constFiducialEntriesSortedQuery, dbArgument),
                                                                                                                       "MACR_FiducialEntries",
                                                                                                                       MergeOption.AppendOnly);
                if (queryresult == null)
                {
                    return null;
                }

                return queryresult.ToList<MACR_FiducialEntries>();
            }
        }

        public List<MACR_FiducialEntries> AutomationFiducialEntries(int automationNr, int fiducialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), automationNr, fiducialNr)); }

            // The parameters are used only for their names and values in the text replacement, not
            // bound as SQL parameters.
            return AutomationFiducialEntries(new DbParameter[] { new SqlParameter() { ParameterName = "AutomationNr", Value = automationNr },
                                                                 new SqlParameter() { ParameterName = "FiducialNr",   Value = fiducialNr  } });
        }

        public MACR_Patterns TryGetAutomationPattern(int automationNr, int patternNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // Returns null when the automation has no pattern with this number.
                return _dataContext.MACR_Patterns.Where(pattern => pattern.MACR_AutomationNr == automationNr && pattern.MACR_PatternNr == patternNr).FirstOrDefault();
            }
        }

        public MACR_Fiducial TryGetAutomationFiducial(int automationNr, int fiducialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) { LogSend(Utils45.GetNameOfCallingFunction()); }

            lock (syncObject)
            {
                // Returns null when the automation has no fiducial with this number.
                return _dataContext.MACR_Fiducial.Where(fiducial => fiducial.MACR_AutomationNr == automationNr && fiducial.MACR_FiducialNr == fiducialNr).FirstOrDefault();
            }
        }
    }
}
