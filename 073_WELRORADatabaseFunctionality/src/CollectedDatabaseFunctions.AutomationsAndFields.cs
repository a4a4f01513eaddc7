/*
 * Reads and writes automation records and their related rows through the shared entity context
 * `_dataContext`: tester exclusions, speeds, sample definitions, pattern and fiducial entries,
 * fields and field items. Nearly every method takes a lock on `syncObject` before touching the
 * context, and most log the calling function through `LogSend` when verbose tracing on
 * `tsDatabaseActivity` is on. Inserts and deletes call `SavePendingChanges` at once.
 * `SaveExcludedTestersForAutomations` and `SaveAutomationSpeeds` only change entities in the
 * context, so a later save is needed to persist them. New numbers are made by taking the highest
 * existing number plus one. Sorted entry lists come from raw SQL constants whose @-placeholders
 * are replaced by text before the query runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Data.SqlClient;
using System.ServiceProcess;

using WELRORA.SPCModel;
using WELRORA.SPCDatabase;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;




namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// CollectedDatabaseFunctions
    /// </summary>
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface,
                                              ISupportsGetOverView, ILookupResultCodesService
    {



        #region Automation

        /// <summary>
        /// Save the excluded testers for automations
        /// </summary>
        /// <param name="testers">Testers excribed in Tester Setting</param>
        /// <param name="automations">The Automations</param>
        public void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations)
        {
            // The null-conditional makes the trace check false when `tsDatabaseActivity` is null,
            // so nothing is logged in that case; the same pattern opens most methods here.
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());


            // A null tester list, or a null or empty automation list, makes the method do nothing.
            if ((testers != null) && (automations != null) && (automations.Count > 0))
            {
                lock (syncObject)
                {
                    // Removals and additions are gathered first and applied only after the loops,
                    // so the context is changed after the query below has been fully enumerated.
                    List<MATS_AutomationsNotForTester> excludeToRemove = new List<MATS_AutomationsNotForTester>();
                    List<MATS_AutomationsNotForTester> excludeToAdd = new List<MATS_AutomationsNotForTester>();
                    // Items that are not `MACR_Automations` fail the `as` cast and are skipped.
                    foreach (object o in automations)
                    {
                        MACR_Automations automation = o as MACR_Automations;
                        if (automation != null)
                        {
                            // These are the exclusion rows already stored for this automation.
                            foreach (MATS_AutomationsNotForTester mats in _dataContext.MATS_AutomationsNotForTester.Where(
                                                            matsq => matsq.MATS_AutomationNr == automation.MACR_AutomationNr))
                            {
                                // A stored row whose tester setting number is not in `testers` is
                                // marked for deletion. Example: rows for settings 3 and 5 with
                                // testers 5 and 7 mark the row for 3.
                                if (!testers.Exists(t => (t.TesterSettingNr == mats.MATS_TesterSettingNr)))
                                    excludeToRemove.Add(mats);
                            }
                            foreach (BaseContainsTesterSettingNr t in testers)
                            {
                                // A row is queued for every tester that
                                // `IsAutomationTesterExcluded` does not report as already
                                // excluded. In the example, 7 is added, and 5 is skipped if it is
                                // reported as excluded.
                                if (!IsAutomationTesterExcluded(automation.MACR_AutomationNr, t.TesterSettingNr))
                                    excludeToAdd.Add(new MATS_AutomationsNotForTester
                                    {
                                        MATS_AutomationNr = automation.MACR_AutomationNr,
                                        MATS_TesterSettingNr = t.TesterSettingNr
                                    });
                            }
                        }
                    }
                    // `DeleteObject` and `AddObject` only change the context; no save is made
                    // here, so the caller must save for the changes to reach the database.
                    foreach (MATS_AutomationsNotForTester mats in excludeToRemove)
                        _dataContext.DeleteObject(mats);
                    foreach (MATS_AutomationsNotForTester mats in excludeToAdd)
                        _dataContext.AddObject("MATS_AutomationsNotForTester", mats);
                }
            }
        }


        /// <summary>
        /// Get the numbers of occurrences in automation table by automation name
        /// </summary>
        /// <param name="automationName">Name of the automation</param>
        private int GetNumberOfOccurrencesInAutomationTable(string automationName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Counts the rows whose name matches exactly; the count runs while the lock is
                // held.
                IQueryable<MACR_Automations> automations = _dataContext.MACR_Automations.Where(x => x.MACR_AutomationName == automationName);
                if (automations == null)
                {
                    return 0;
                }
                else
                    return automations.Count();
            }
        }

        /// <summary>
        /// Check if the automation name appears more then once in the automations table.
        /// </summary>
        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // A null automation is reported as not duplicated.
            if (automation == null)
                return false;

            // A count of 1 gives false and a count of 2 or more gives true. The count covers every
            // row with that name in the table.
            if (GetNumberOfOccurrencesInAutomationTable(automation.MACR_AutomationName) > 1)
                return true;
            return false;

        }

        /// <summary>
        /// Save automation speeds to database
        /// </summary>
        /// <param name="automation">Automation</param>
        /// <param name="maxSpeed">Maximum speed</param>
        /// <param name="lowSpeed">Low speed</param>
        public void SaveAutomationSpeeds(MACR_Automations automation, Velocity maxSpeed, Velocity lowSpeed)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());


            // Each speed is written only when it is non-null, so a null argument leaves that
            // stored column as it was. `automation` must be non-null whenever a speed is given.
            if (maxSpeed != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // The speed is written as XML into the builder with `Utils.MyXmlWriterSettings`,
                // using the runtime type name as the element name passed to
                // `XmlWriteWithTypeInfo`.
                using (XmlWriter w = XmlWriter.Create(stringBuilder, Utils.MyXmlWriterSettings))
                {
                    XmlUtils.XmlWriteWithTypeInfo(w, maxSpeed.GetType().Name, maxSpeed);
                }

                // The XML text is stored as bytes via `Utils.StringToByteArray`, the counterpart
                // of `Utils.ByteArrayToString` in `GetAutomationSpeeds`. Nothing is saved here.
                automation.MACR_MaxSpeed = Utils.StringToByteArray(stringBuilder.ToString());

            }

            if (lowSpeed != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(stringBuilder, Utils.MyXmlWriterSettings))
                {
                    XmlUtils.XmlWriteWithTypeInfo(w, lowSpeed.GetType().Name, lowSpeed);
                }

                automation.MACR_LowSpeed = Utils.StringToByteArray(stringBuilder.ToString());

            }
        }

        /// <summary>
        /// Return automation speeds
        /// </summary>
        /// <param name="automation">Automation</param>
        /// <param name="maxSpeed">Maximum speed</param>
        /// <param name="lowSpeed">Low speed</param>
        public void GetAutomationSpeeds(MACR_Automations automation, out Velocity maxSpeed, out Velocity lowSpeed)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());


            // Both outputs start as null, so a null automation or an empty column gives a null
            // speed rather than a default `Velocity`.
            maxSpeed = null;
            lowSpeed = null;
            if (automation == null)
                return;
            if (automation.MACR_MaxSpeed != null)
            {
                maxSpeed = new Velocity();
                // This reverses `SaveAutomationSpeeds`: the bytes are turned back into XML text
                // and read with an `XmlReader`.
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(automation.MACR_MaxSpeed)))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        // `ReadStartElement` steps past the outer element so that
                        // `Velocity.ReadXml` reads from inside it.
                        reader.ReadStartElement();
                        maxSpeed.ReadXml(reader);
                    }
                }
            }
            if (automation.MACR_LowSpeed != null)
            {
                // Decoded the same way as the maximum speed, from the `MACR_LowSpeed` bytes.
                lowSpeed = new Velocity();
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(automation.MACR_LowSpeed)))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        reader.ReadStartElement();
                        lowSpeed.ReadXml(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Delete Automation
        /// </summary>
        /// <param name="automationToDelete">The Automation to delete</param>
        public void DeleteAutomation(MACR_Automations automationToDelete)
        {
            // This log line is written whatever the trace level. It reads `MACR_AutomationName`,
            // so a null argument throws before anything is deleted.
            LogSend(Utils45.GetNameOfCallingFunction() + "('" + automationToDelete.MACR_AutomationName + "')");

            lock (syncObject)
            {
                // The delete is saved at once, within the same lock.
                _dataContext.DeleteObject(automationToDelete);
                SavePendingChanges();
            }
        }


        /// <summary>
        /// Get all sample definitions for a specific automation.
        /// </summary>
        public List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // `ToList` runs the query inside the lock, so the caller gets a materialized list
                // rather than a deferred query.
                return _dataContext.MACR_SampleDefinitions.Where(sdef => sdef.MACR_AutomationNr == automationNr).ToList();
            }
        }

        /// <summary>
        /// Get all sample definitions for a specific automation.
        /// </summary>
        public IList<ISPCSampleDefinition> GetSPCSampleDefinitionsForAutomation(int automationNr)
        {
            // Reuses `GetSampleDefinitionsForAutomation` and presents each entity through the
            // `ISPCSampleDefinition` interface.
            return GetSampleDefinitionsForAutomation(automationNr).Cast<ISPCSampleDefinition>().ToList();
        }



        /// <summary>
        /// Get a specific sample definition. null is returned when the sample definition doesn't exist.
        /// </summary>
        private MACR_SampleDefinitions TryGetSampleDefinition(int automationNr, int definitionNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns null when no definition matches both numbers.
                return _dataContext.MACR_SampleDefinitions.Where(sdef => sdef.MACR_AutomationNr == automationNr && sdef.MACR_DefinitionNr == definitionNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get the latest automation nr out of all the inserted automation numbers.
        /// </summary>
        private int GetLatestAutomationNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // The empty case is checked first because `Max` on an empty sequence throws.
                // Example: numbers 1, 4 and 7 give 7; an empty table gives 0.
                IQueryable<int> nrs = _dataContext.MACR_Automations.Select(x => x.MACR_AutomationNr);
                if (nrs == null || nrs.Count() == 0)
                {
                    return 0;
                }
                else
                    return nrs.Max();
            }

        }

        /// <summary>
        /// Get the latest sample definition nr out of all the inserted sample definition numbers for a specific automation.
        /// </summary>
        private int GetLatestSampleDefinitionNr(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Works the same as `GetLatestAutomationNr`, but only over the definitions of one
                // automation. It returns 0 when the automation has none.
                IQueryable<int> nrs = _dataContext.MACR_SampleDefinitions.Where(adef => adef.MACR_AutomationNr == automationNr).Select(adef => adef.MACR_DefinitionNr);
                if (nrs == null || nrs.Count() == 0)
                {
                    return 0;
                }
                else
                    return nrs.Max();
            }

        }

        /// <summary>
        /// Insert a non-existent sample definition.
        /// </summary>
        private MACR_SampleDefinitions InsertSampleDefinition(int automationNr, int definitionnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            // The caller supplies the definition number, so the caller must make sure it is not
            // already used for this automation.
            MACR_SampleDefinitions pat = new MACR_SampleDefinitions();
            pat.MACR_AutomationNr = automationNr;
            pat.MACR_DefinitionNr = definitionnr;
            // The default description holds the number, for example "Sample definition 3".
            pat.MACR_DefinitionDescription = "Sample definition " + pat.MACR_DefinitionNr.ToString();
            lock (syncObject)
            {
                _dataContext.AddObject("MACR_SampleDefinitions", pat);
                SavePendingChanges();
            }
            return pat;
        }

        /// <summary>
        /// Insert a new sample definition with the next free definition number of the automation.
        /// </summary>
        public MACR_SampleDefinitions InsertSampleDefinition(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            MACR_SampleDefinitions pat = new MACR_SampleDefinitions();
            pat.MACR_AutomationNr = automationNr;
            // The next number is one above the highest existing one. Example: definitions 1 and 2
            // give 3, and none gives 1. `GetLatestSampleDefinitionNr` takes its own lock before
            // this method's lock is taken.
            pat.MACR_DefinitionNr = GetLatestSampleDefinitionNr(automationNr) + 1;
            pat.MACR_DefinitionDescription = "Sample definition " + pat.MACR_DefinitionNr.ToString();
            lock (syncObject)
            {
                _dataContext.AddObject("MACR_SampleDefinitions", pat);
                SavePendingChanges();
            }
            return pat;
        }

        /// <summary>
        /// Delete a sample definition.
        /// </summary>
        public void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                // The delete is saved at once.
                _dataContext.DeleteObject(sampleDefinition);
                SavePendingChanges();
            }
        }


        /// <summary>
        /// Check if the automation rows for the specific automation number exist or not.
        /// </summary>
        public bool CheckIfAutomationEntriesExistForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), automationNr));
            lock (syncObject)
            {
                // Returns true when at least one entry row belongs to the automation.
                IQueryable<MACR_AutomationEntries> entries = _dataContext.MACR_AutomationEntries.Where(entry => entry.MACR_AutomationNr == automationNr);

                if (entries != null && entries.Count() > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Return the list of MACR_AutomationEntries for an automation.
        /// The list is sorted according to AE number and Subsite Name.
        /// </summary>
        public List<MACR_AutomationEntries> AutomationProgramEntries(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(string.Format("{0}({1})", Utils45.GetNameOfCallingFunction(), automationNr));
            lock (syncObject)
            {
                // The number is put into the SQL text in place of `@AutomationNr`; the sort order
                // comes from the query constant. `NoTracking` means the returned entities are not
                // attached to the context, so changing them does not change the database through a
                // later save.
                var query = _dataContext.ExecuteStoreQuery<MACR_AutomationEntries>(
                    constAutomationEntriesSortedQuery.Replace("@AutomationNr", automationNr.ToString()),
                    "MACR_AutomationEntries",
                    System.Data.Entity.Core.Objects.MergeOption.NoTracking);
                if (query != null)
                    return query.ToList();
                else
                    return null;
            }
        }

        /// <summary>
        /// Replace all DB arguments with their values in the SQLquery-string
        /// </summary>
        private string RemoveDbArgumentsFromString(string querystring, DbParameter[] dbArgument)
        {
            // Each `@Name` in the text is replaced by the parameter value's `ToString()`. Example:
            // AutomationNr = 5 and PatternNr = 2 turn "@AutomationNr" into "5" and "@PatternNr"
            // into "2".
            string DbSQLQueryString = querystring;
            foreach (var param in dbArgument)
            {
                // Replace @Param with the value "paramdata".
                // NOTE: don't use "@" """...""" in SQL syntax! but try: SELECT * FROM [dbo].[FIELD_Fields] WHERE FIELD_Name = N'DieAttachSipP01To25';
                DbSQLQueryString = DbSQLQueryString.Replace("@" + param.ParameterName, param.Value.ToString());
            }
            return DbSQLQueryString;
        }

        /// <summary>
        /// Return the list of MACR_PatternEntries for an automation with a certain pattern number.
        /// The list is sorted according to PE number and Subsite U / Y.
        /// </summary>
        private List<MACR_PatternEntries> AutomationPatternEntries(DbParameter[] dbArgument)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Like `AutomationProgramEntries`, the results are read with `NoTracking` and are
                // not attached to the context.
                var query = _dataContext.ExecuteStoreQuery<MACR_PatternEntries>(
                    RemoveDbArgumentsFromString(constPatternEntriesSortedQuery, dbArgument),
                    "MACR_PatternEntries",
                    System.Data.Entity.Core.Objects.MergeOption.NoTracking);
                if (query != null)
                    return query.ToList();
                else
                    return null;
            }
        }


        /// <summary>
        /// Return the list of MACR_PatternEntries for an automation with a certain pattern number.
        /// The list is sorted according to PE number and Subsite U / Y.
        /// </summary>
        public List<MACR_PatternEntries> AutomationPatternEntries(int automationNr, int patternNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), automationNr, patternNr));
            // These `SqlParameter` objects only carry a name and a value for the text replacement
            // in `RemoveDbArgumentsFromString`; they are not passed to the database as parameters.
            return AutomationPatternEntries(new DbParameter[]
            {
                new SqlParameter {ParameterName ="AutomationNr", Value = automationNr },    // one @AutomationNr to be replaced........
                new SqlParameter {ParameterName ="PatternNr"   , Value = patternNr   },     // ..........by second @PatternNr t be replaced.
            });
        }


        /// <summary>
        /// Return the list of MACR_FiducialEntries for an automation with a certain fiducial number.
        /// The list is sorted according to FE number and Subsite LL.
        /// </summary>
        private List<MACR_FiducialEntries> AutomationFiducialEntries(DbParameter[] dbArgument)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Unlike the pattern and program entry queries, this uses `AppendOnly`. The
                // fiducial entries are attached to the context, and entities already tracked are
                // kept as they are rather than overwritten.
                var query = _dataContext.ExecuteStoreQuery<MACR_FiducialEntries>(
                    RemoveDbArgumentsFromString(constFiducialEntriesSortedQuery, dbArgument),
                    "MACR_FiducialEntries",
                    System.Data.Entity.Core.Objects.MergeOption.AppendOnly);
                if (query != null)
                    return query.ToList();
                else
                    return null;
            }
        }

        /// <summary>
        /// Return the list of MACR_FiducialEntries for an automation with a certain fiducial number.
        /// The list is sorted according to FE number and Subsite LL.
        /// </summary>
        public List<MACR_FiducialEntries> AutomationFiducialEntries(int automationNr, int fiducialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), automationNr, fiducialNr));
            // Builds the name/value pairs whose `@AutomationNr` and `@FiducialNr` placeholders are
            // replaced in `constFiducialEntriesSortedQuery`.
            return AutomationFiducialEntries(new DbParameter[]
            {
                new SqlParameter {ParameterName ="AutomationNr", Value = automationNr },    // one @AutomationNr to be replaced........
                new SqlParameter {ParameterName ="FiducialNr"  , Value = fiducialNr  },     // ..........by second @FiducialNr to be replaced.
            });
        }


        /// <summary>
        /// Return an AutomationPattern when present
        /// </summary>
        public MACR_Patterns TryGetAutomationPattern(int automationNr, int patternNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns null when no pattern has this automation and pattern number.
                return _dataContext.MACR_Patterns
                    .Where(pattern => pattern.MACR_AutomationNr == automationNr && pattern.MACR_PatternNr == patternNr)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Return an AutomationFiducial when present
        /// </summary>
        public MACR_Fiducial TryGetAutomationFiducial(int automationNr, int fiducialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns null when no fiducial has this automation and fiducial number.
                return _dataContext.MACR_Fiducial
                    .Where(fiducial => fiducial.MACR_AutomationNr == automationNr && fiducial.MACR_FiducialNr == fiducialNr)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Looks a field up by its number and returns null when none exists.
        /// </summary>
        public FIELD_Fields GetField(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return _dataContext.FIELD_Fields.Where(field => field.FIELD_FieldNr == fieldnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get a field by its name when it already exists. Else create a new field and return to the caller.
        /// </summary>
        private FIELD_Fields GetOrInsertField(string fieldname)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                FIELD_Fields fi = null;
                // Looks fields up by exact name so the three cases below can be told apart by
                // count.
                IQueryable<FIELD_Fields> fitms = _dataContext.FIELD_Fields
                                                 .Where(field => field.FIELD_Name == fieldname);
                if (fitms != null)
                {
                    int count = fitms.Count();

                    if (count == 0)
                    {
                        // When no field has the name, a new one is created and saved at once, so
                        // the caller gets an entity that is already stored.
                        fi = new FIELD_Fields
                        {
                            FIELD_Name = fieldname,
                            FIELD_Control = 1,
                        };
                        _dataContext.AddObject("FIELD_Fields", fi);
                        SavePendingChanges();
                    }
                    else if (count == 1)
                    {
                        // Exactly one match is returned as it is.
                        fi = fitms.FirstOrDefault();
                    }
                    else
                    {
                        // When the name is used more than once, the right field cannot be chosen,
                        // so an exception flagged for display in a message box is thrown instead
                        // of picking one.
                        throw new CollectedDatabaseFunctionsException($"{count} fields use the field name '{fieldname}'. This is not permitted when fields need to be selected and created automatically", ApplicationErrorsDb.FieldExistsMultipleTimes)
                        {
                            ShowInMessageBox = true
                        };
                    }
                }
                return fi;
            }
        }



        /// <summary>
        /// Get a list with all fields.
        /// </summary>
        public List<FIELD_Fields> GetAllFields()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Loads the whole field table into a list while the lock is held.
                return _dataContext.FIELD_Fields.ToList();
            }
        }



        public FITM_FieldItems GetFirstFieldItem(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns the item with the lowest item number for the field, or null when the
                // field has no items.
                return _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).OrderBy(fitm => fitm.FITM_ItemNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get a field item.
        /// </summary>
        public FITM_FieldItems GetFieldItem(int fieldnr, int itemnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // Returns null when the field has no item with that number.
                return _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr && fitm.FITM_ItemNr == itemnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Insert a new field item.
        /// </summary>
        public FITM_FieldItems InsertFieldItem(int fieldnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // The next item number is the highest existing one plus one, or 1 when the field
                // has no items. Example: items 1, 2 and 5 give 6.
                IQueryable<int> itemnrs = _dataContext.FITM_FieldItems.Where(fitm => fitm.FITM_FieldNr == fieldnr).Select(fitm => fitm.FITM_ItemNr);
                FITM_FieldItems fitem = new FITM_FieldItems();
                fitem.FITM_FieldNr = fieldnr;
                // The 0 set here is always replaced in the branch below.
                fitem.FITM_ItemNr = 0;
                if (itemnrs.Count() == 0)
                {
                    fitem.FITM_ItemNr = 1;
                }
                else
                {
                    fitem.FITM_ItemNr = itemnrs.Max() + 1;
                }
                // The index number starts equal to the item number, and the value starts empty.
                fitem.FITM_IndexNr = fitem.FITM_ItemNr;
                fitem.FITM_Value = "";

                _dataContext.AddObject("FITM_FieldItems", fitem);
                // The new item is saved before it is returned, inside the same lock as the number
                // calculation.
                SavePendingChanges();

                return fitem;
            }
        }







        #endregion


    }
}
