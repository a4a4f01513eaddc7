/*
 * Gives the rest of the application one shared entry point for reading and writing SPC database
 * content through an Entity Framework context. The constructor stores the context and an XML
 * deserialization helper, reads the machine parameters from the global Context, and checks that
 * the SQL Server Windows service is running for connections that are not LocalDb. GetInstance
 * creates one shared repository on first use and returns it after that. The query methods lock
 * syncObject around the shared context and narrow methods and forms by automation flag, the
 * current user's group and the tester setting found for a serial number. ImportMethods reads
 * method XML files, saves each method, copies its stored dates back onto it and returns the
 * methods as re-read from the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaLibrary;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <seealso cref="System.IDisposable" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing value for DatabaseVersion; only the private setter writes it, and it raises
        /// PropertyChanged only when the new value differs.
        /// </summary>
        private int _databaseVersion;
        /// <summary>
        /// Backing values for IsSqlServerRunning and IsLocalDb; assigning through the properties
        /// raises change notification, while assigning these fields directly does not.
        /// </summary>
        private bool _isSqlServerRunning;
        private bool _isLocalDb;
        /// <summary>
        /// The one context that the query methods read; they take syncObject before querying it,
        /// because callers on different threads share this repository and its context.
        /// </summary>
        private SPCDatabaseEntities _dataContext;
        /// <summary>
        /// ImportMethods casts this to IXmlDeserializationSupportMethod to read a method, so an
        /// object that does not implement that interface makes the cast throw InvalidCastException.
        /// </summary>
        private IXmlDeserializationSupport _xmlDeserializationSupport;

        /// <summary>
        /// Set on the first GetInstance call and returned unchanged by every later call.
        /// </summary>
        private static IDataRepository _dataRepository;

        private const string GenericRootElementNameCalibrationData = "CalibrationData";
        private const string GenericRootElementNameSensor = "Sensor";
        private string querystring;
        private MachineParameters machineParameters;
        private bool backupPriorToRestore;
        /// <summary>
        /// Format templates for a sample-number filter: the first compares one sample number, the
        /// other two build an IN subquery of distinct sample numbers for one method.
        /// </summary>
        private const string wheresamplenrquery = "={0}";
        private const string whereformquerynolimit = " IN (SELECT DISTINCT View_Query.MRES_SampleNr FROM View_Query WHERE {0}View_Query.MHIS_MethodNr={1} {2} {3})";
        /// <summary>
        /// Same as the unlimited form, but every placeholder shifts by one because TOP comes first,
        /// and rows are ordered by sample number descending, so it keeps the highest N numbers; for
        /// example string.Format(whereformquerylimit, 50, "", 7, "", "") gives " IN (SELECT
        /// DISTINCT TOP 50 ... WHERE View_Query.MHIS_MethodNr=7 ... ORDER BY
        /// View_Query.MRES_SampleNr DESC)".
        /// </summary>
        private const string whereformquerylimit = " IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} {4} ORDER BY View_Query.MRES_SampleNr DESC)";
        /// <summary>
        /// Recursive CTE that flattens an automation's entry tree: rows with MACR_EntryParentNr = 0
        /// form level 0, and each pass adds the children of rows already found at Level+1. Ordering
        /// by Level puts every parent before its children. The maxrecursion option raises SQL
        /// Server's default limit of 100 recursion levels so that deep trees do not fail.
        /// </summary>
        private const string constAutomationEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_AutomationEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_AutomationEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr) SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        private const string constPatternEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_PatternEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_PatternNr=@PatternNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_PatternNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr, ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_PatternEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_PatternNr=@PatternNr) SELECT MACR_AutomationNr,MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        private const string constFiducialEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level) AS (SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_FiducialEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_FiducialNr=@FiducialNr UNION ALL SELECT ll.MACR_AutomationNr, ll.MACR_FiducialNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr,ll.MACR_InstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_FiducialEntries ll INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_FiducialNr=@FiducialNr) SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr ,MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
        private int latestMethodNr;
        private int? latestmethodHystoryNr;
        private int? latestmethodOrderNr;
        private string latestmethodname;
        private string latestmethodtype;
        private double testspeed;
        private double testdistance;
        private double? touchdownforce;
        private double? touchdownspeed;
        private double? touchdowndist;
        private double? fallbackforce;
        private double? shearheight;
        private double? cleansurfacespeed;
        private double? cleansurfacedist;
        private IMethod latestMethod;
        private int passcounter;
        private int failcounter;
        private bool forgetAboutTryGetCurrentUserUnit;
        private bool _disposed;
        /// <summary>
        /// Min and max are both 62, so the range of database versions they describe holds exactly
        /// one version.
        /// </summary>
        private const int designedForDatabaseVersionMin = 62;
        private const int designedForDatabaseVersionMax = 62;

        /// <summary>
        /// Lock taken by the query methods in this class, so that only one thread uses _dataContext
        /// at a time.
        /// </summary>
        private readonly object syncObject = new LockClass();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRepository"/> class.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        /// <param name="xmlDeserializationSupport">The xml deserialization support.</param>
        public DataRepository(SPCDatabaseEntities dataContext, IXmlDeserializationSupport xmlDeserializationSupport)
        {
            _dataContext = dataContext;
            _xmlDeserializationSupport = xmlDeserializationSupport;

            // The cast requires Context to be set up with a MachineParameters instance before any
            // repository is built; if the instance has another type, the cast throws
            // InvalidCastException.
            this.machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;

            // The outer handlers cover failures while getting the connection string or the manager
            // version: a SqlException is treated as expected and is not logged, and anything else
            // goes through HandleException, so these steps do not make the constructor throw.
            try
            {
                string connectionString = GetQueryCommandConnectionString();
                
                // Verification failures are handled on their own here, so a stopped or unreachable
                // server still lets the version trace below run.
                try
                {
                    VerifyDatabase(connectionString);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }

                System.Diagnostics.Trace.WriteLine(Utils.GetDatabaseManagerVersion(connectionString, true));
            }
            catch (SqlException exception)
            {
                Utils.HandleExpectedException(exception, logError: false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

 
        /// <summary>
        /// Builds the repository with a fresh SPCDatabaseEntities and an object factory over the
        /// application's MEF composition container; the same instance is returned from then on.
        /// </summary>
        public static IDataRepository GetInstance()
        {
            if(_dataRepository == null)
            {
                _dataRepository = new DataRepository(new SPCDatabaseEntities(), new CondorSigmaObjectFactory4MEFWithDeserializationSupport(Context.GetInstance().CompositionContainer));
            }
            return _dataRepository;
        }

        private static void VerifyDatabase(string connectionString)
        {
            
            // LocalDb connections skip the service check entirely.
            if(!DBExtensions.IsLocalDb(connectionString))
            {
                 
                //connectionString might have null value
                string databasePhysicalDestination = new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"] as string;

                // in case of the new DataSource as for instance LocalHost only then the Filepath is null
                string databasePhysicalPath = Path.GetDirectoryName(databasePhysicalDestination);

                string databasePhysicalFile = Path.GetFileName(databasePhysicalDestination);

                // A Data Source such as MYHOST\SQLEXPRESS gives machine MYHOST and instance
                // SQLEXPRESS, and so the service MSSQL$SQLEXPRESS; a bare "localhost" has no
                // directory part, so GetDirectoryName returns an empty string, the whole value
                // becomes the machine name and the instance falls back to "SQLSERVER".
                if (string.IsNullOrEmpty(databasePhysicalPath))
                {
                    databasePhysicalPath = databasePhysicalDestination;
                    databasePhysicalFile = "SQLSERVER";
                }
                string serviceName = DatabaseEngineName2Service(databasePhysicalFile);
                
                // The controller addresses the named service on the remote or local machine given
                // as the second argument, and is disposed when the block ends.
                using (ServiceController sCServer = new ServiceController(serviceName, databasePhysicalPath))
                {
                    try
                    {
                        // Any state other than Running, such as Stopped or StartPending, raises
                        // the SQLServerNotRunning error code with a message that names the service
                        // and the machine.
                        if (sCServer.Status != ServiceControllerStatus.Running)
                        {
                            throw new CollectedDatabaseFunctionsException(
                                "The SQL server service '" + serviceName +
                                                                 "' is not running on '" + databasePhysicalPath +
                                                                 "'. Use the Windows Service manager to start it", ApplicationErrorsDb.SQLServerNotRunning);
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        // Reading Status throws InvalidOperationException when the service cannot
                        // be found or the machine cannot be reached; that case is handled without
                        // logging and produces no not-running error.
                        Utils.HandleExpectedException(exception, logError: false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the database version.
        /// </summary>
        /// <value>
        /// The database version.
        /// </value>
        public int DatabaseVersion
        {
            get { return _databaseVersion; }
            // Private, so only code inside the class can change the version; setting an equal
            // value raises no notification.
            private set
            {
                if (_databaseVersion != value)
                {
                    _databaseVersion = value;
                    OnPropertyChanged(nameof(DatabaseVersion));
                }
            }
        }


        /// <summary>
        /// Gets or sets the sql server running.
        /// </summary>
        /// <value>
        /// The sql server running.
        /// </value>
        public bool IsSqlServerRunning
        {
            get { return _isSqlServerRunning; }
            set
            {
                if (_isSqlServerRunning != value)
                {
                    _isSqlServerRunning = value;
                    OnPropertyChanged(nameof(IsSqlServerRunning));
                }
            }
        }


        /// <summary>
        /// Gets or sets whether the database is a LocalDb database.
        /// </summary>
        /// <value>
        /// True when the database is a LocalDb database.
        /// </value>
        public bool IsLocalDb
        {
            get { return _isLocalDb; }
            set
            {
                if (_isLocalDb != value)
                {
                    _isLocalDb = value;
                    OnPropertyChanged(nameof(IsLocalDb));
                }
            }
        }


        /// <summary>
        /// Gets or sets the data context.
        /// </summary>
        /// <value>
        /// The data context.
        /// </value>
        public SPCDatabaseEntities DataContext
        {
            get { return _dataContext; }
            // Replacing the context changes what every later query reads; the change raises
            // PropertyChanged only when a different instance is assigned.
            set
            {
                if (_dataContext != value)
                {
                    _dataContext = value;
                    OnPropertyChanged(nameof(DataContext));
                }
            }
        }   

        /// <summary>
        /// Converts a database engine name to a database service name.
        /// </summary>
        ///
        /// <param name="databaseEngine">   The database engine. </param>
        ///
        /// <returns>   The database service name. </returns>
        private static string DatabaseEngineName2Service(string databaseEngine)
        {
            // Upper-cases the name with the current culture and adds the named-instance prefix, so
            // "sqlexpress" becomes "MSSQL$SQLEXPRESS".
            string engine = databaseEngine.ToUpper();
            string instance = "MSSQL$" + engine;
            return instance;
        }

        /// <summary>
        /// Gets the physical location.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="isLocalDb">Source db is LocalDb</param>
        /// <returns>Physical file path</returns>
        public string GetPhysicalLocation(string connectionString, bool isLocalDb)
        {
            if (isLocalDb)
            {
                // For LocalDb, the file path is read straight from AttachDBFilename, which is
                // empty when the connection string does not set it.
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder() { ConnectionString = connectionString };
                return sb.AttachDBFilename;
            }
            else
            {
                DbConnectionStringBuilder sb = new DbConnectionStringBuilder() { ConnectionString = connectionString };
                // The generic builder treats "Database" and "Initial Catalog" as separate keys, so
                // the catalog key is removed to leave master as the only target; the lookup then
                // asks for the database named SPCDatabase.
                sb["Database"] = "master";
                sb.Remove("Initial Catalog");
                return Utils.GetDatabasePhysicalLocation(sb.ToString(), "SPCDatabase");
            }
        }

        #region IMethodProvider Members

        /// <summary>
        /// Returns the names of the method types that are suitable for the sensor assembly.
        /// </summary>
        /// <returns>The names of the suitable method types</returns>
        public IList<string> GetMethodTypesForSensorAssembly(ISensorAssembly sensorAssembly)
        {
            // The method types come from the machine parameters; a null list raises
            // NoMethodTypesDefined, while an empty list just gives an empty result.
            IList<IMethod> methods = this.machineParameters.AvailableMethodTypes;
            if (methods == null)
            {
                throw new CollectedDatabaseFunctionsException("No method types defined", ApplicationErrorsDb.NoMethodTypesDefined);
            }
            else
            {
                List<string> result = new List<string>();
                foreach (IMethod method in methods)
                {
                    // Each available method is cast to IMethodRequiringBondTester, so a method
                    // that does not implement it throws InvalidCastException; methods with a null
                    // MethodType are skipped, and duplicate type names are kept.
                    if (((IMethodRequiringBondTester)method).IsSensorAssemblySuitable(sensorAssembly))
                    {
                        Type type = method.MethodType;
                        if (type != null)
                        {
                            result.Add(type.Name);
                        }
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Gets all methods on tester, with or without automationmethods and filters them by tester and usergroup
        /// </summary>
        /// <param name="automationMethods">Should the method be prepared for usage in an automation</param>
        /// <param name="testerSerialNr">The serialnumber of the testers</param>
        /// <param name="filtermethodOnTester">ignores TSET filter when false</param>
        /// <param name="disableFilterMethodOnUserGroup">flag that enables/disable usergroup filter when true</param>
        public IList<ISPCMethods> GetAllSPCMethods(bool automationMethods, string testerSerialNr, bool filtermethodOnTester, bool disableFilterMethodOnUserGroup)
        {

            // The call is logged only when the database activity trace switch exists and is set to
            // verbose.
            if(tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCMethods"));                
            }
            
            // The user-group filter is also turned off when the machine parameters disable
            // filtering on user group.
            disableFilterMethodOnUserGroup = disableFilterMethodOnUserGroup || !this.machineParameters.FilterOnUserGroup;

            lock (syncObject)
            {
                byte userGroupNr = GetUserGroupForUser(machineParameters.CurrentUser);


                // This query stays deferred, so inside the method queries below, Contains is
                // turned into a subquery in the SQL instead of loading the excluded method numbers
                // first.
                IQueryable<int> MEUG_Query = from meug in _dataContext.MEUG_MethodsNotForUserGroup
                                             where (meug.MEUG_UserGroupNr == userGroupNr)
                                             select
                                             meug.MEUG_MethodNr;

                // With no tester setting for the serial number, methods are narrowed only by
                // automation flag and user group, and SetFiltersForSPCMethodList gets no tester
                // query.
                TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                // ik durf niet op basis van de filter filteren, omdat de ingelezen instellingen moeten wijzigen bij een nieuwe methode, dit gebeurt later pas!
                if (tsetting == null)
                {
                    var methods = (from meth in _dataContext.View_METH_Methods
                                   orderby meth.METH_MethodName
                                   where (meth.METH_AutomationMethods == automationMethods)
                                   &&
                                   (disableFilterMethodOnUserGroup || MEUG_Query.Contains(meth.METH_MethodNr) == false)
                                   select meth).ToList().ConvertAll<ISPCMethods>(m => m);

                    SetFiltersForSPCMethodList(methods);
                    return methods;
                }
                else
                {
                    IQueryable<int> METS_Query = from mets in _dataContext.METS_MethodsNotForTester
                                                 where mets.METS_TesterSettingNr == tsetting.TSET_TesterSettingNr
                                                 select mets.METS_MethodNr;

                    // With filtermethodOnTester set, methods listed for this tester are dropped
                    // from the result. Without it, they are kept and METS_Query is passed on to
                    // SetFiltersForSPCMethodList. For example, if method 5 is listed for the
                    // tester, it is missing from the list in the first case and present in the
                    // second.
                    if (filtermethodOnTester)
                    {
                        var methods = (from meth in _dataContext.View_METH_Methods
                                       orderby meth.METH_MethodName
                                       where (meth.METH_AutomationMethods == automationMethods)
                                        && METS_Query.Contains(meth.METH_MethodNr) == false
                                       && (disableFilterMethodOnUserGroup || MEUG_Query.Contains(meth.METH_MethodNr) == false)
                                       select meth).ToList().ConvertAll<ISPCMethods>(m => m);

                        SetFiltersForSPCMethodList(methods);
                        return methods;
                    }
                    else
                    {
                        var methods = (from meth in _dataContext.View_METH_Methods
                                       orderby meth.METH_MethodName
                                       where (meth.METH_AutomationMethods == automationMethods)
                                       && (disableFilterMethodOnUserGroup || MEUG_Query.Contains(meth.METH_MethodNr) == false)
                                       select meth).ToList().ConvertAll<ISPCMethods>(m => m);

                        SetFiltersForSPCMethodList(methods, METS_Query);
                        return methods;
                    }

                }
            }
        }

        public IList<ISPCMethods> ImportMethods(string[] importfilenames)
        {
            // Null or empty input returns null rather than an empty list, so callers must check
            // for null.
            if (importfilenames == null || importfilenames.Length == 0)
            {
                return null;
            }

            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("ImportMethods"));
            }

            IList<ISPCMethods> methods = new List<ISPCMethods>();
            
            foreach (string filename in importfilenames)
            {
                // File names that do not exist are skipped without any report.
                if (File.Exists(filename))
                {
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(filename))
                        {
                            IMethod method = ((IXmlDeserializationSupportMethod)_xmlDeserializationSupport).ReadMethod(reader);

                            // The method is saved before syncObject is taken. The creation and
                            // modification dates are then read back for its number and copied onto
                            // the saved entity, and SaveChanges runs under the lock.
                            METH_Methods metmethod = MethodSave(method);

                            lock (syncObject)
                            {
                                int? creationdate;
                                int? creationtime;
                                int? modificationdate;
                                int? modificationtime;

                                TryGetDatesandTimesfromMethodNr(metmethod.METH_MethodNr, out creationdate, out creationtime, out modificationdate, out modificationtime);

                                metmethod.METH_CreationDate = creationdate;
                                metmethod.METH_CreationTime = creationtime;

                                metmethod.METH_ModificationDate = modificationdate;
                                metmethod.METH_ModificationTime = modificationtime;

                                _dataContext.SaveChanges();
                            }
                            // The result holds the method as re-read by number, not the object
                            // parsed from the file.
                            methods.Add(TryGetSPCMethodForMethodNr(metmethod.METH_MethodNr));
                        }
                    }
                    catch (System.Data.UpdateException dbUpdateException)
                    {
                        // Only an UpdateException is reported, and the loop continues with the
                        // next file; any other exception, such as malformed XML, leaves the method
                        // and skips the remaining files.
                        Utils.ReportError(new WELRORAApplicationException(string.Format("Cannot save method '{0}'. Possibly because it already exists.", filename), dbUpdateException));
                    }
                }
            }

            return methods;
        }

        #endregion

        #region IFormProvider Members

        /// <summary>
        /// Gets all forms.
        /// </summary>
        public IList<ISPCForms> GetAllSPCForms(string testerSerialNr, bool filterform, bool addnone=false)
        {
            lock (syncObject)
            {
                // With no tester setting, every form is returned and SetTesterFilterForSPCFormList
                // is called without an exclusion query.
                TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                if (tsetting == null)
                {
                    var forms = (from form in _dataContext.FORM_Forms
                                 select form).ToList().ConvertAll<ISPCForms>(m => m);

                    SetTesterFilterForSPCFormList(forms);
                    if (addnone)
                    {
                        AddFlyWeightNone(forms);
                    }
                    return forms;

                }
                else
                {
                    IQueryable<int> FOTS_Query = from fots in _dataContext.FOTS_FormsNotForTester
                                                 where fots.FOTS_TesterSettingNr == tsetting.TSET_TesterSettingNr
                                                 select fots.FOTS_FormNr;

                    // With filterform set, forms listed for this tester are dropped and no tester
                    // filter call is made. Otherwise every form is kept and FOTS_Query is passed
                    // to SetTesterFilterForSPCFormList. In each branch, addnone hands the finished
                    // list to AddFlyWeightNone after filtering.
                    if (filterform)
                    {
                        var forms = (from form in _dataContext.FORM_Forms
                                     where !FOTS_Query.Contains(form.FORM_FormNr)
                                     select form).ToList().ConvertAll<ISPCForms>(m => m);

                        if (addnone)
                        {
                            AddFlyWeightNone(forms);
                        }
                        return forms;

                    }
                    else
                    {
                        var forms = (from form in _dataContext.FORM_Forms
                                     select form).ToList().ConvertAll<ISPCForms>(m => m);
                        SetTesterFilterForSPCFormList(forms, FOTS_Query);

                        if (addnone)
                        {
                            AddFlyWeightNone(forms);
                        }
                        return forms;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all fields.
        /// </summary>
        public IList<ISPCFields> GetAllSPCFields()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCFields"));
            }

            lock (syncObject)
            {
                // Loads the whole field table under the lock; ConvertAll returns a new List typed
                // as ISPCFields.
                return (from field in _dataContext.FIELD_Fields select field).ToList().ConvertAll<ISPCFields>(m => m);
            }
        }

        /// <summary>
        /// Gets the fieldsname for form.
        /// </summary>
        /// <param name="formnr">The formnr.</param>
        public IList<ISPCFormFields> GetFormFieldsForForm(int formnr)
        {
            if(tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetFormFieldsForForm"));
            }
            lock(syncObject)
            {
                // A form number with no rows gives an empty list, not null.
                return (from ffld in _dataContext.FFLD_FormFields where ffld.FFLD_FormNr == formnr select ffld).ToList().ConvertAll<ISPCFormFields>(m => m);
            }
        }

        #endregion
    }
}
