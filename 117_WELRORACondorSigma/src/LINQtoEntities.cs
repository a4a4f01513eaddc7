/*
 * Provides the tester's data access over an Entity Framework object context, SPCDatabaseEntities,
 * for the database overview page and for automation records. The constructor creates the shared
 * context. Every public method that reads or writes goes through that one context while holding
 * syncObject. C# locks are re-entrant, so methods such as InsertAutomation and
 * GetAllAutomationsWithBarcode can call other locking methods from inside their own lock. Database
 * information flows to the UI through the change-notifying DatabaseVersion property, which the
 * overview tree binds to. Changes stay pending in the context until SavePendingChanges, and a
 * failed save clears them. Defining TRACE makes the System.Diagnostics.Trace calls in this file
 * compile in, since those methods are conditional on that symbol.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using WELRORA.Algorithms;
using WELRORA.CondorSigma.Controls;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.SPCDatabase;
using WELRORA.AutomationModel;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using Stimulsoft.Report;
using PulseCorrelationDiagram=WELRORA.SPCDatabase.PulseCorrelationDiagram;
using UDOC_UserDocument=WELRORA.SPCDatabase.UDOC_UserDocument;
using EntityState=System.Data.Entity.EntityState;

namespace WELRORA.CondorSigma
{
    internal partial class LINQtoEntities : ITesterRepository, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region overview page

        /// <summary>
        /// Bound one-way by the TextBlock that GetOverView builds, so the overview shows the
        /// version number once GetDatabaseVersionNumber sets it.
        /// </summary>
        public int DatabaseVersion
        {
            get { return _databaseVersion; }
            private set
            {
                // Notifies only on a real change, so setting the same version again raises no
                // PropertyChanged and triggers no binding refresh.
                if (_databaseVersion != value)
                {
                    _databaseVersion = value;
                    OnPropertyChanged("DatabaseVersion");
                }
            }
        }
        private int _databaseVersion;
        private const string GenericRootElementNameCalibrationData = "CalibrationData";
        private const string GenericRootElementNameSensor = "Sensor";
        /// <summary>
        /// The single object context that every query and change in this class goes through; its
        /// tracked entities are the pending changes that SavePendingChanges writes and
        /// ClearEntities discards.
        /// </summary>
        private SPCDatabaseEntities database;
        private IXmlDeserializationSupport xmlDeserializationSupport;
        /// <summary>
        /// Cached connection string; it stays null until GetQueryCommandConnectionString succeeds
        /// once.
        /// </summary>
        private string querystring;
        private Window owner;
        private MachineParameters machineParameters;
        /// <summary>
        /// Recursive common table expression over one automation's entries. The anchor selects the
        /// root entries, whose parent number is 0, at Level 0. Each recursion adds the children of
        /// rows already found at Level+1. Ordering by Level returns parents before their children.
        /// For example, root 10 with child 11 and grandchild 12 comes back as 10, 11, 12. The
        /// maxrecursion option lets the tree be up to 10000 levels deep.
        /// </summary>
        private const string constAutomationEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_AutomationEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_AutomationEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr) SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        private const string constPatternEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_PatternEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_PatternNr=@PatternNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_PatternNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr, ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_PatternEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_PatternNr=@PatternNr) SELECT MACR_AutomationNr,MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        /// <summary>
        /// Same parent-first walk for one fiducial of one automation; unlike the other two queries
        /// it also carries MACR_InstanceNr through every level.
        /// </summary>
        private const string constFiducialEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_FiducialEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_FiducialNr=@FiducialNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_FiducialNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr,ll.MACR_InstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_FiducialEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_FiducialNr=@FiducialNr) SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr ,MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        /// <summary>
        /// Suffix that turns a sample-number column into an equality test when formatted, for
        /// example "={0}" with 42 gives "=42".
        /// </summary>
        private const string wheresamplenrquery = "={0}";
        /// <summary>
        /// The "nolimit" and "limit" filters below are string.Format templates that produce an IN
        /// subquery of sample numbers from View_Query. In each limit variant the first placeholder
        /// is the TOP count, and rows are ordered by MRES_SampleNr descending, so a count of 5
        /// keeps the five highest sample numbers. The grr variants select rows whose MHIS_MethodNr
        /// is null for one sensor serial number; the method and form variants select one method
        /// number plus extra filter text.
        /// </summary>
        private const string wheregrrquerynolimit = " IN (SELECT DISTINCT View_Query.MRES_SampleNr FROM View_Query WHERE {0}MHIS_MethodNr IS NULL AND SHIS_SensorSerialNr='{1}' {2})";
        private const string wheregrrquerylimit = " IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}MHIS_MethodNr IS NULL AND SHIS_SensorSerialNr='{2}' {3} ORDER BY View_Query.MRES_SampleNr DESC)";
        private const string wheremethodquerynolimit = " IN (SELECT DISTINCT View_Query.MRES_SampleNr FROM View_Query WHERE {0}View_Query.MHIS_MethodNr={1} {2})";
        private const string wheremethodquerylimit = " IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} ORDER BY View_Query.MRES_SampleNr DESC)";
        private const string whereformquerynolimit = " IN (SELECT DISTINCT View_Query.MRES_SampleNr FROM View_Query WHERE {0}View_Query.MHIS_MethodNr={1} {2} {3})";
        private const string whereformquerylimit = " IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} ORDER BY View_Query.MRES_SampleNr DESC)";
        private const string whereformqueryformfilternolimit = " IN (SELECT DISTINCT View_Query.MRES_SampleNr FROM View_Query WHERE {0}View_Query.MHIS_MethodNr={1} {2} {3} {4})";
        private const string whereformqueryformfilterlimit = " IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} {4} {5} ORDER BY View_Query.MRES_SampleNr DESC)";
        private int latestMethodNr;
        private int? latestHystorieNr;
        private double testspeed;
        private double testdistance;
        private double? touchdownforce;
        private double? touchdownspeed;
        private double? touchdowndist;
        private double? fallbackforce;
        private double? shearheight;
        private double? pullheight;
        private double? pinchforce;
        private IMethodExport latestMethodExport;
        private bool forgetAboutTryGetCurrentUserUnit;
        private bool _disposed;
        /// <summary>
        /// The minimum and maximum are equal, so the range they define holds a single version, 46.
        /// </summary>
        private const int designedForDatabaseVersionMin = 46;
        private const int designedForDatabaseVersionMax = 46;
        private int? databaseVersion;
        private readonly object syncObject = new LockClass();

        /// <summary>
        /// Builds the context, then writes the database manager version to the trace as an early
        /// connection check. A SqlException, the expected result when the server can't be reached,
        /// is handled as expected; any other exception goes to the general handler. Both are caught
        /// here, so no connection is needed for the constructor to finish.
        /// </summary>
        public LINQtoEntities(Window owner, IXmlDeserializationSupport xmlDeserializationSupport)
        {
            this.xmlDeserializationSupport = xmlDeserializationSupport;
            this.owner = owner;
            this.machineParameters = App.MachineParameters;

            database = new SPCDatabaseEntities();
            try
            {
                System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.GetDatabaseManagerVersion(GetQueryCommandConnectionString(), true));
            }
            catch (SqlException expected)
            {
                WELRORA.UtilsManaged.Utils.HandleExpectedException(expected, false);
            }
            catch (Exception unexpected)
            {
                WELRORA.UtilsManaged.Utils.HandleException(unexpected);
            }
        }

        public string GetPhysicalLocation()
        {
            // Queries the local SQLEXPRESS master database for the physical location of the
            // SPCDatabase database, independently of the connection used by the context.
            return WELRORA.UtilsManaged.Utils.GetDatabasePhysicalLocation("Server=(local)\\SQLEXPRESS;Integrated Security=True;Database=master", "SPCDatabase");
        }

        /// <summary>
        /// Calls database.SaveChanges();
        /// Override of the database.Savechanges() method in order to handle exceptions.
        /// When saving fails, the pending entities are cleared.
        /// </summary>
        public void SavePendingChanges()
        {
            // Called before the lock and outside the try, so a version mismatch propagates to the
            // caller and does not clear the pending entities.
            CheckVersionAndThrow();
            lock (syncObject)
            {
                bool saved = false;
                try
                {
                    //just to check how many were changed
                    var entityCollection = database.ObjectStateManager.GetObjectStateEntries(EntityState.Modified);
                    if (entityCollection != null)
                        System.Diagnostics.Trace.WriteLine(string.Format("SavePendingChanges: Objects that have been modified: {0}", entityCollection.Count()));
                    database.SaveChanges();
                    // Set only after SaveChanges returns, so any exception leaves it false and the
                    // finally block discards the pending changes instead of leaving them to be
                    // retried on the next save.
                    saved = true;
                }
                catch (OptimisticConcurrencyException expected)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(expected);
                }
                catch (System.Exception unexpected)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(unexpected);
                }
                finally
                {
                    if (!saved)
                    {
                        // ClearEntities takes syncObject again; this works because the current
                        // thread already holds that lock.
                        ClearEntities();
                    }
                }
            }
        }
        /// <summary>
        /// Writes one trace line with the counts of tracked entries in each state. For example, 2
        /// added, 1 modified, 0 deleted and 5 unchanged gives "2 objects added; 1 objects modified;
        /// 0 objects deleted; 5 objects unchanged".
        /// </summary>
        public void ObjectStateManagerCounters()
        {
            var allAdded = database.ObjectStateManager.GetObjectStateEntries(EntityState.Added);
            StringBuilder logger = new StringBuilder();
            if (allAdded != null)
                logger.Append(string.Format("{0} objects added", allAdded.Count()));
            var allModified = database.ObjectStateManager.GetObjectStateEntries(EntityState.Modified);
            if (allModified != null)
                logger.Append(string.Format("; {0} objects modified", allModified.Count()));
            var allDeleted = database.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted);
            if (allDeleted != null)
                logger.Append(string.Format("; {0} objects deleted", allDeleted.Count()));
            var allUnchanged = database.ObjectStateManager.GetObjectStateEntries(EntityState.Unchanged);
            if (allUnchanged != null)
                logger.Append(string.Format("; {0} objects unchanged", allUnchanged.Count()));
            System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", Utils45.GetNameOfCallingFunction("ObjectStateManagerCounters"), logger));
        }

        /// <summary>
        /// builds and returns tree structure for overview page
        /// </summary>
        /// <returns>base overview tree structure</returns>
        public TreeViewItem GetOverView()
        {
            // Called for its side effects; the return value is not used here.
            GetTotalNumberOfMeasurements();
            StackPanel spDBversion = new StackPanel() { Orientation = Orientation.Horizontal };
            spDBversion.Children.Add(new TextBlock() { Text = "SPC Database version " });
            var tbDBVesrion = new TextBlock();
            // Binding to this instance through INotifyPropertyChanged lets the text update when
            // DatabaseVersion changes after the tree is built.
            var dbVersionBinding = new Binding("DatabaseVersion") { Source = this, Mode = BindingMode.OneWay };
            tbDBVesrion.SetBinding(TextBlock.TextProperty, dbVersionBinding);
            spDBversion.Children.Add(tbDBVesrion);

            TreeViewItem tviDBInfo = new TreeViewItem()
            {
                Header = spDBversion,
                Items = 
                { 
                   GetDatabaseConnectionInformation()
                }
            };
            
            // Context menu with three maintenance actions on the database node, each wired to its
            // own click handler.
            ContextMenu oCtxmnu = new ContextMenu();

            MenuItem oCtxitm = new MenuItem() { Header = "Add result code images" };
            oCtxitm.Click += new RoutedEventHandler(miGenerateResultCodeImages_Click);
            oCtxmnu.Items.Add(oCtxitm);
            MenuItem oCtxitm1 = new MenuItem() { Header = "Add (new) methods" };
            oCtxitm1.Click += new RoutedEventHandler(miRepopulateMethods_Click);
            oCtxmnu.Items.Add(oCtxitm1);
            MenuItem oCtxitm2 = new MenuItem() { Header = "Add users" };
            oCtxitm2.Click += new RoutedEventHandler(miPopulateUsers_Click);
            oCtxmnu.Items.Add(oCtxitm2);
            tviDBInfo.ContextMenu = oCtxmnu;

            return tviDBInfo;
        }
        /// <summary>returns 0 if no connection to database throws no exceptions</summary>
        public int GetDatabaseVersionNumber()
        {
            lock (syncObject)
            {
                // The helper fills the nullable databaseVersion by reference; the result is then
                // copied into DatabaseVersion, which raises change notification for the overview
                // binding.
                WELRORA.SPCDatabase.GenericSPCDatabaseFunctions.GetDatabaseVersionNumber(database, ref databaseVersion);
                DatabaseVersion = databaseVersion.Value;
                return databaseVersion.Value;
            }
        }
        public string GetDatabaseManagerVersion()
        {

            // Passes false where the constructor passes true; the constructor's call is the one
            // that runs inside a SqlException handler.
            return WELRORA.UtilsManaged.Utils.GetDatabaseManagerVersion(GetQueryCommandConnectionString(), false);
        }
        /// <summary>
        /// Return the connectionstring of the actual database
        /// Use this function after a succesful constructor call.
        /// </summary>
        public string GetQueryCommandConnectionString()
        {
            try
            {
                // Resolved once and reused. If the helper throws, querystring stays null, this
                // call returns null after the exception is handled, and the next call tries again.
                if (querystring == null)
                {
                    WELRORA.SPCDatabase.GenericSPCDatabaseFunctions.GetQueryCommandConnectionString(database, ref querystring);
                }
                return querystring;
            }
            catch (System.Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the overview child node with the SQL Server version as its header and the
        /// connection string as its child. It returns null when there is no context or connection,
        /// or when building the node fails.
        /// </summary>
        private TreeViewItem GetDatabaseConnectionInformation()
        {
            if (database == null)
                return null;
            try
            {
                var sqlConnection = database.Connection;
                if (sqlConnection != null)
                {
                    TreeViewItem sbSQLInfo = new TreeViewItem();

                    try
                    {
                        // Opens the connection only if it isn't open already, because
                        // ServerVersion can only be read from an open connection.
                        if (sqlConnection.State != System.Data.ConnectionState.Open)
                            sqlConnection.Open();
                        sbSQLInfo.Header = string.Format("SQL Server version: {0} ", sqlConnection.ServerVersion);
                    }
                    catch (Exception ex)
                    {
                        // A failed open or version read is handled and the node is still returned.
                        // Its header then stays unset, and only the connection-information child
                        // is shown.
                        WELRORA.UtilsManaged.Utils.HandleException(ex);
                        //No need popping up the message box, from here
                    }
                    finally
                    {
                        // Runs even when Open or ServerVersion throws, so the connection is closed
                        // again after the version has been read.
                        sqlConnection.Close();
                    }
                    sbSQLInfo.Items.Add(string.Format("Connection information: {0} ", GetQueryCommandConnectionString()));
                    return sbSQLInfo;
                }
            }
            catch (System.Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Thin wrappers that return the server name or database name the helper writes to its out
        /// parameter.
        /// </summary>
        private string GetDatabaseServerName()
        {
            string databaseServerName;
            WELRORA.SPCDatabase.GenericSPCDatabaseFunctions.GetDatabaseServerName(database, out databaseServerName);
            return databaseServerName;
        }

        private string GetDatabaseName()
        {
            string databaseName;
            WELRORA.SPCDatabase.GenericSPCDatabaseFunctions.GetDatabaseName(database, out databaseName);
            return databaseName;
        }

        /// <summary>
        /// Discards the tracked changes held by the shared context; SavePendingChanges calls this
        /// after a failed save.
        /// </summary>
        public void ClearEntities()
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("ClearEntities"));
            lock (syncObject)
            {
                GenericSPCDatabaseFunctions.ClearEntities(database);
            }
        }

        #endregion

        #region Automations

        /// <summary>
        /// Gets all the different automations stored in the database
        /// </summary>
        public List<MACR_Automations> GetAllAutomations(string testerSerialNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetAllAutomations"));
            lock (syncObject)
            {
                // A null serial number means no tester filter, so every automation is returned.
                if (testerSerialNr == null)
                {
                    return database.MACR_Automations.ToList();
                }
                else
                {
                    var testerSettingNrQuery = from tset in database.TSET_TesterSetting where tset.TSET_TesterSerialNr == testerSerialNr select tset.TSET_TesterSettingNr;
                    // FirstOrDefault on an int returns 0 when no tester setting has this serial
                    // number, so the exclusion lookup below then filters on setting number 0.
                    Int32 tsetNr = testerSettingNrQuery.FirstOrDefault();

                    var MATS_Query = from mats in database.MATS_AutomationsNotForTester where mats.MATS_TesterSettingNr == tsetNr select mats.MATS_AutomationNr;
                    // The exclusion query is not run on its own. It is embedded as a subquery, so
                    // the store returns every automation whose number is not in this tester's
                    // exclusion list. For example, with exclusions for automations 5 and 7, all
                    // automations except 5 and 7 are returned.
                    return database.MACR_Automations.Where(macr => !MATS_Query.Contains(macr.MACR_AutomationNr)).ToList();
                }
            }
        }
        /// <summary>
        /// Gets all the different automations stored in the database with a specific barcode
        /// </summary>
        /// <param name="code">SearchString</param>
        /// <returns>List of Automations</returns>

        public List<MACR_Automations> GetAllAutomationsWithBarcode(string code, string testerSerialNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetAllAutomationsWithBarcode"));
            lock (syncObject)
            {
                int testerSetting = TryGetTesterSettingNrFromSerialNr(testerSerialNr);

                List<MACR_Automations> retval = new List<MACR_Automations>();
                // Filters the tester-specific list in memory instead of in the store.
                // GetAllAutomations locks syncObject again, which the current thread already
                // holds.
                List<MACR_Automations> allAutomations = GetAllAutomations(testerSerialNr);
                if (allAutomations != null)
                {
                    foreach (MACR_Automations auto in allAutomations)
                    {
                        // Exact, case-sensitive string equality, so a null code matches only
                        // automations whose barcode is also null.
                        if (auto.MACR_BarCode == code)
                        {
                            retval.Add(auto);
                        }
                    }
                }
                return retval;
            }
        }
        /// <summary>
        /// Create a new automation (MACR_Automations)
        /// </summary>
        /// <returns>MACR_Automations </returns>
        public MACR_Automations InsertAutomation()
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("InsertAutomation"));
            MACR_Automations automation = new MACR_Automations();
            lock (syncObject)
            {
                // Saves twice: the first save stores the row under a placeholder name, and the
                // second appends the number GetLatestAutomationNr returns, for example "Automation
                // 12".
                automation.MACR_AutomationName = "Automation";
                database.AddObject("MACR_Automations", automation);
                SavePendingChanges();
                automation.MACR_AutomationName = string.Format("{0} {1}", automation.MACR_AutomationName, GetLatestAutomationNr());
                SavePendingChanges();
                return automation;

            }
        }
        /// <summary>
        /// Gets the automation with the specified number out of the MACR_Automations table, or null if there is none
        /// </summary>
        /// <param name="automationNr">The number of the automation to get</param>
        public MACR_Automations TryGetAutomation(int automationNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("TryGetAutomation"));
            lock (syncObject)
            {
                // Returns null when no automation has this number.
                return database.MACR_Automations.Where(auto => auto.MACR_AutomationNr == automationNr).FirstOrDefault();
            }
        }
        /// <summary>
        /// Deletes the MACR_Automations, MACR_AxisDefinitions and MACR_AutomationEntries 
        /// and all the sub records where: MACR_Automations.MACR_AutomationName = p_RecipeName 
        /// if there are records found with that name
        /// </summary>
        /// <param name="recipeName">The recipe Name of the automation to delete</param>
        public void DeleteRecipeByName(string recipeName)
        {
            // Deletes only the first automation whose name matches exactly, because of the break;
            // other automations with the same name are left in place.
            System.Diagnostics.Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("DeleteRecipeByName"), recipeName));
            foreach (MACR_Automations automation in GetAllAutomations(null))
            {
                if (automation.MACR_AutomationName == recipeName)
                {
                    DeleteAutomation(automation);
                    break;
                }

            }
        }

        public void DeleteAllAutomations()
        {
            // Iterates over a list copy from ToList, so deleting automations doesn't change the
            // collection being enumerated.
            foreach (MACR_Automations automation in GetAllAutomations(null))
            {
                DeleteAutomation(automation);
            }
        }

        /// <summary>
        /// Returns the union of tester setting numbers excluded for any of the given automations,
        /// each number once. Items that are not MACR_Automations are skipped. For example,
        /// automation A excluded for settings 2 and 3 and automation B for 3 gives settings 2 and
        /// 3.
        /// </summary>
        public List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations)
        {
            List<BaseContainsTesterSettingNr> retval = new List<BaseContainsTesterSettingNr>();
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("ExcludedTestersforAutomations"));

            lock (syncObject)
            {
                foreach (Object car in automations)
                {
                    MACR_Automations auto = car as MACR_Automations;
                    if (auto != null)
                    {
                        var mats_query = from mats in database.MATS_AutomationsNotForTester where mats.MATS_AutomationNr == auto.MACR_AutomationNr select mats.MATS_TesterSettingNr;
                        // Count runs one store query and the foreach below runs the query again to
                        // read the numbers.
                        if (mats_query.Count() > 0)
                        {
                            foreach (int mats in mats_query)
                            {
                                // Linear duplicate check against the list built so far, which
                                // keeps each tester setting number once in the result.
                                if (!retval.Exists(e => e.TesterSettingNr == mats))
                                    retval.Add(new BaseContainsTesterSettingNr() { TesterSettingNr = mats });
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// True when at least one exclusion row links this automation to this tester setting.
        /// </summary>
        public bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("IsAutomationTesterExcluded"));
            bool retval = false;
            lock (syncObject)
            {
                retval = (database.MATS_AutomationsNotForTester.Where(mats => (mats.MATS_AutomationNr == automationNr) && (mats.MATS_TesterSettingNr == testerSettingNr)).Count() > 0) ? true : false;
            }
            return retval;
        }

        /// <summary>
        /// Syncs each automation's exclusion rows with the given tester list. Rows for testers not
        /// in the list are deleted, and rows are added for listed testers that have none yet. For
        /// example, existing exclusions {2, 4} with testers {4, 6} delete 2 and add 6. Changes are
        /// only staged in the context, so SavePendingChanges must follow to persist them. Null
        /// testers, or null or empty automations, change nothing.
        /// </summary>
        public void SaveExcludedTestersForAutomations(System.Collections.Generic.List<BaseContainsTesterSettingNr> testers, IList automations)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("SaveExcludedTestersForAutomations"));

            if (testers != null && automations != null && automations.Count > 0)
            {
                lock (syncObject)
                {
                    List<MATS_AutomationsNotForTester> toDelete = new List<MATS_AutomationsNotForTester>();
                    List<MATS_AutomationsNotForTester> toAdd = new List<MATS_AutomationsNotForTester>();

                    foreach (Object car in automations)
                    {
                        MACR_Automations auto = car as MACR_Automations;
                        if (auto != null)
                        {
                            foreach (MATS_AutomationsNotForTester mats in database.MATS_AutomationsNotForTester.Where(mats => (mats.MATS_AutomationNr == auto.MACR_AutomationNr)))
                            {
                                if (!testers.Exists(t => t.TesterSettingNr == mats.TesterSettingNr))
                                    toDelete.Add(mats);
                            }
                            foreach (BaseContainsTesterSettingNr obj in testers)
                            {
                                // IsAutomationTesterExcluded queries the store, so it sees only
                                // saved rows, not rows staged earlier in this loop.
                                if (!IsAutomationTesterExcluded(auto.MACR_AutomationNr, obj.TesterSettingNr))
                                    toAdd.Add(new MATS_AutomationsNotForTester() { MATS_AutomationNr = auto.MACR_AutomationNr, MATS_TesterSettingNr = obj.TesterSettingNr });
                            }
                        }
                    }
                    // Deletions and additions are collected first and applied after the loops, so
                    // the context isn't changed while its query results are being enumerated.
                    foreach (MATS_AutomationsNotForTester item in toDelete)
                        database.DeleteObject(item);
                    foreach (MATS_AutomationsNotForTester item in toAdd)
                        database.AddObject("MATS_AutomationsNotForTester", item);

                }
            }
        }
        #endregion
        #region Automations Server Side Sort
        private int GetNumberOfOccurrencesInAutomationTable(String automationName)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetNumberOfOccurrencesInAutomationTable"));
            lock (syncObject)
            {
                // Counts exact name matches in the store.
                var query = database.MACR_Automations.Where(x => x.MACR_AutomationName == automationName);
                if (query == null)
                {
                    return 0;
                }
                return query.Count<MACR_Automations>();
            }
        }
        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("CheckIfAutomationNameExistsMoreThenOnce"));

            if (automation == null)
            {
                return false;
            }
            else
            {
                // True only when two or more rows share the name. For example, two automations
                // named "Automation 3" give a count of 2, which is greater than 1. A single
                // occurrence, the automation itself, does not count as a duplicate.
                if (GetNumberOfOccurrencesInAutomationTable(automation.MACR_AutomationName) > 1)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion
    }
}
