/*
 * Provides one shared data-access object over an Entity Framework SPCDatabaseEntities context.
 * GetInstance builds it once through the private constructor, which checks that the SQL Server
 * service is running and traces the database manager version. The query methods for methods,
 * forms, fields and form fields run inside a lock on syncObject, so callers on different threads
 * take turns on the single context. Results are materialized with ToList before the lock is
 * released. Method and form lists are narrowed by the current user's group and by the tester
 * setting found from a serial number. ImportMethods reads XML files, saves each method through the
 * same context and returns the reloaded records.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.ServiceProcess;
using System.Data.Entity.Core;
using System.Data.Entity.SqlServer;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WELRORA.DatabaseFunctionality.TesterRepository;
using System.Data.Entity.Core.Objects;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Shapes;
using WELRORA.SPCDatabase;
using WELRORA.Autograding.ServiceUI;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.SPCModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using ApplicationErrorsDb = WELRORA.SharedClasses.ApplicationErrorsDb;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        private string querystring = null;

        #region privatefields 
        IAutogradingServiceUI _autogradingServiceUi;
        IDatabaseFunctionalityParameters _databaseFunctionalityParameters;
        IMachineParameters _machineParameters;
        ISPCDataProviderSettings _spcDataProviderSettings;
        bool backupPriorToRestore;

        int _databaseVersion;
        bool _isLocalDb;
        /// <summary>
        /// The context every query in this file runs against. The query methods read it only inside
        /// lock(syncObject), because one context is shared by all callers of the single instance.
        /// </summary>
        SPCDatabaseEntities _dataContext;
        IXmlDeserializationSupport _xmlDeserializationSupport;
        
        #endregion 

        #region public properties
        /// <summary>
        /// Raises PropertyChanged only when the stored value actually changes. Assigning the
        /// current value again notifies no one, and only code inside the class can set it.
        /// </summary>
        public int DatabaseVersion
        {
            get { return _databaseVersion; }
            private set
            {
                if (_databaseVersion != value)
                {
                    _databaseVersion = value;
                    OnPropertyChanged("DatabaseVersion");
                }
            }
        }

        /// <summary>
        /// Same change-only notification pattern as DatabaseVersion, but the setter is public.
        /// </summary>
        public bool IsLocalDb
        {
            get { return _isLocalDb; }
            set
            {
                if (_isLocalDb != value)
                {
                    _isLocalDb = value;
                    OnPropertyChanged("IsLocalDb");
                }
            }
        }

        /// <summary>
        /// Compares by reference, so assigning a different context instance notifies even if it
        /// points at the same database. The query methods read _dataContext directly, so a
        /// replacement takes effect on their next call.
        /// </summary>
        public SPCDatabaseEntities DataContext
        {
            get { return _dataContext; }
            set
            {
                if (_dataContext != value)
                {
                    _dataContext = value;
                    OnPropertyChanged("DataContext");
                }
            }
        }
        #endregion 

        /// <summary>
        /// Serves only as the monitor for the lock statements in this file. Its identity matters,
        /// not its contents.
        /// </summary>
        readonly object syncObject = new LockClass();

        /// <summary>
        /// Initialize a new instance of CollectedDatabaseFunctions.
        /// </summary>
        private CollectedDatabaseFunctions(SPCDatabaseEntities dataContext, IMachineParameters machineParameters, IXmlDeserializationSupport xmlDeserializationSupport,
            IDatabaseFunctionalityParameters databaseFunctionalityParameters, ISPCDataProviderSettings spcDataProviderSettings, IAutogradingServiceUI autogradingServiceUi)
        {
            this._autogradingServiceUi = autogradingServiceUi;
            this._databaseFunctionalityParameters = databaseFunctionalityParameters; 

            _dataContext = dataContext;
            _xmlDeserializationSupport = xmlDeserializationSupport;

            _machineParameters = machineParameters;
            _spcDataProviderSettings = spcDataProviderSettings;
            try
            {
                // The connection string is fetched before the service check, so a failure in
                // obtaining it skips both the check and the version trace.
                var queryString = GetQueryCommandConnectionString();
                try
                {
                    // it can be that the database does not exists! as long as the database settings is not correct
                    VerifyDatabase(queryString);
                }
                catch (Exception v)
                {
                    // Verification failures are reported with HandleException(…, false) and
                    // construction carries on, so an instance exists even when the server service
                    // is stopped or missing.
                    Utils.HandleException(v, false);
                }
                // An SqlException thrown while reading the version falls through to the outer
                // handler, where it is treated as an expected error rather than a general one.
                Trace.WriteLine(Utils.GetDatabaseManagerVersion(queryString, true)); 
            }
            catch (SqlException se)
            {
                Utils.HandleExpectedException(se, false, false); // sometimes the SQLServer just cannot be reached. When running the JobConfig.
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        /// <summary>
        /// Static, so the one instance is shared by every caller of GetInstance in the process.
        /// </summary>
        private static DatabaseFunctionality.TesterRepository.ITesterRepository _dataRepository;

        /// <summary>
        /// Only the first call uses its arguments to build the instance; every later call ignores
        /// them and returns the object created then.
        /// </summary>
        public static ITesterRepository GetInstance(IXmlDeserializationSupport xmlDeserializationSupport,IMachineParameters machineParameters, IDatabaseFunctionalityParameters databaseFunctionalityParameters
            , ISPCDataProviderSettings spcDataProviderSettings, IAutogradingServiceUI autogradingServiceUi)
        {
            if (_dataRepository == null)
            {
                // The instance gets a newly created SPCDatabaseEntities of its own, so callers
                // never supply the context through this path.
                _dataRepository = new CollectedDatabaseFunctions(new SPCDatabaseEntities(), machineParameters, xmlDeserializationSupport, databaseFunctionalityParameters, spcDataProviderSettings, autogradingServiceUi);
            }

            return _dataRepository;
        }

        

        #region private 

        private static void VerifyDatabase(string connectionString)
        {
            // For a LocalDb, the service manager cannot look up whether the 'service' is running because it's dynamically linked into this system via a DLL
            if (connectionString.IsLocalDb()) return;
            
            // DbConnectionStringBuilder parses the string into key/value pairs, so "Data Source"
            // can be read without splitting the text by hand.
            var safeConnectionString = new DbConnectionStringBuilder();

            // set the connectionstring .
            safeConnectionString.ConnectionString = connectionString;
            
            // For a named instance such as "HOST\INST", GetFileName gives "INST" and
            // GetDirectoryName gives "HOST". A bare "HOST" has no directory part, so machine comes
            // back empty.
            var serverOrPathForDatabase = safeConnectionString["Data Source"] as string;
            var databaseEngineName = Path.GetFileName(serverOrPathForDatabase);
            var machine = Path.GetDirectoryName(serverOrPathForDatabase);

            // This covers a bare server name, and also a missing Data Source, where the cast
            // yields null. The whole value is then used as the machine and the default engine name
            // is assumed, giving service "MSSQL$SQLSERVER".
            if (string.IsNullOrEmpty(machine))
            {
                machine = serverOrPathForDatabase;
                databaseEngineName = @"SQLSERVER";
            }

            var service = DatabaseEngineName2Service(databaseEngineName);

            // ServiceController looks up the named Windows service on the target machine, and the
            // using block releases its handle after the status check.
            using (var controller = new ServiceController(service, machine))
            {
                try
                {
                    // Reading Status throws InvalidOperationException when the service cannot be
                    // found or the machine cannot be reached. Only a service that exists and is
                    // not Running leads to the CollectedDatabaseFunctionsException below.
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        throw new CollectedDatabaseFunctionsException(
                            "The SQL server service '" + service + "' is not running on '" + machine +
                            "'. Use the Windows Service manager to start it",
                            ApplicationErrorsDb.SQLServerNotRunning);
                    }
                }
                catch (InvalidOperationException ie)
                {
                    // Lookup failures are reported as expected and swallowed. The exception for a
                    // stopped service is not caught here, so it reaches the constructor's handler.
                    Utils.HandleExpectedException(ie, false, false);
                }
            }
        }

        private static string DatabaseEngineName2Service(string databaseEngine )
        {
            // if databaseEngine = Spectrum, the service would be MSSQL$SPECTRUM. 
            var databaseEngineUpper = databaseEngine.ToUpper();

            // Example: engine "inst" is uppercased to "INST" and returned as "MSSQL$INST".
            return "MSSQL$" + databaseEngineUpper;
        }
        #endregion 

        /// <summary>
        /// For LocalDb, the file path comes straight from the connection string. Otherwise the
        /// server itself is asked, through a connection to master, where the SPCDatabase files are.
        /// </summary>
        public string GetPhysicalLocation(string connectionString, bool isLocalDb)
        {
            if (isLocalDb)
            {
                var queryString = new SqlConnectionStringBuilder() { ConnectionString = connectionString };
                // Returns AttachDBFilename as written in the connection string.
                // SqlConnectionStringBuilder gives an empty string when the key is absent.
                return queryString.AttachDBFilename;
            }
            else
            {
                // The generic builder keeps "Database" and "Initial Catalog" as separate keys.
                // Removing Initial Catalog below leaves master as the only database named in the
                // string.
                var queryString = new DbConnectionStringBuilder()
                {
                    ConnectionString = connectionString,
                    ["Database"] = "master"
                };

                queryString.Remove("Initial Catalog");

                return Utils.GetDatabasePhysicalLocation(queryString.ToString(), "SPCDatabase"); 
            }
        }

        /// <summary>
        /// Returns only the method types which are allowed with a certain sensor assembly
        /// </summary>
        /// <param name="sensorAssembly">The sensor assembly the method types have to be suitable for</param>
        /// <returns>A list of strings with method names</returns>
        public IList<string> GetMethodTypesForSensorAssembly(ISensorAssembly sensorAssembly)
        {
            // A null list of method types is treated as a configuration error and throws. An empty
            // list simply yields an empty result.
            var availableMethodTypes =  _spcDataProviderSettings.AvailableMethodTypes;
            if(availableMethodTypes == null)
            {
                throw new CollectedDatabaseFunctionsException("No method types defined", ApplicationErrorsDb.NoMethodTypesDefined);
            }

            var allowedKinktypesForBondHead = new List<string>();

            // Each entry is cast to IMethod, so the settings list must contain only IMethod
            // objects.
            foreach (IMethod method in availableMethodTypes)
            {
                if (method.IsSensorAssemblySuitable(sensorAssembly))
                {
                    // if this bond head is allowed add the method type to the list
                    var methodType = method.MethodType;
                    // Suitable methods without a method type are skipped. Duplicate type names are
                    // added as often as they occur.
                    if (methodType != null)
                    {
                        allowedKinktypesForBondHead.Add(methodType.Name);
                    }
                }
            }
            return allowedKinktypesForBondHead;
        }


        #region ISPCDataProviderInterface implementation

        public IList<ISPCMethods> GetAllSPCMethods(bool automationMethods, string testerSerialNr, bool filtermethodOnTester, bool disableFilterMethodOnUserGroup)
        {
            // for traceing 
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCMethods"));
            }

            // The user-group filter is off when the caller asks for that or when the parameters
            // disable FilterOnUserGroup.
            disableFilterMethodOnUserGroup = disableFilterMethodOnUserGroup || (!_databaseFunctionalityParameters.FilterOnUserGroup);

            lock (syncObject)
            {
                byte userGroupForUser = GetUserGroupForUser(_databaseFunctionalityParameters.CurrentUser);
                
                // This stays an unexecuted IQueryable. Composing it into the later Where turns
                // Contains into a database subquery instead of a client-side list.
                var MEUG_Query = _dataContext.MEUG_MethodsNotForUserGroup.Where(meug => meug.MEUG_UserGroupNr == userGroupForUser).Select(meug=>meug.MEUG_MethodNr);
                
                var tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                // An unknown serial number gives no tester setting, so tester exclusions are
                // ignored and SetFiltersForSPCMethodList gets null.
                if (tsetting == null)
                {
                    // Every branch orders by method name and keeps only methods whose automation
                    // flag equals the automationMethods argument.
                    var methods = _dataContext.View_METH_Methods.OrderBy(meth => meth.METH_MethodName).Where(meth => meth.METH_AutomationMethods == automationMethods && (disableFilterMethodOnUserGroup || !MEUG_Query.Contains(meth.METH_MethodNr))).ToList<ISPCMethods>();
                    SetFiltersForSPCMethodList(methods, null);
                    return methods;
                }


                var METS_Query = _dataContext.METS_MethodsNotForTester.Where(mets => mets.METS_TesterSettingNr == tsetting.TSET_TesterSettingNr).Select(mets=>mets.METS_MethodNr);

                // When true, methods excluded for this tester are removed from the result. When
                // false, all methods are kept and the exclusion query is handed to
                // SetFiltersForSPCMethodList instead.
                if (filtermethodOnTester)
                {
                    var methods = _dataContext.View_METH_Methods.OrderBy(meth => meth.METH_MethodName).Where(meth => meth.METH_AutomationMethods == automationMethods && !METS_Query.Contains(meth.METH_MethodNr) && (disableFilterMethodOnUserGroup || !MEUG_Query.Contains(meth.METH_MethodNr))).ToList<ISPCMethods>();
                    SetFiltersForSPCMethodList(methods, null);
                    return methods;
                }
                else
                {
                    var methods = _dataContext.View_METH_Methods.OrderBy(meth => meth.METH_MethodName).Where(meth => meth.METH_AutomationMethods == automationMethods && (disableFilterMethodOnUserGroup || !MEUG_Query.Contains(meth.METH_MethodNr))).ToList<ISPCMethods>();
                    SetFiltersForSPCMethodList(methods, METS_Query);
                    
                    
                    return methods;
                }

            }

        }
        public IList<ISPCMethods> ImportMethods(string[] importfilenames)
        {
            // A null or empty array returns null rather than an empty list, so callers must check
            // for null.
            if (importfilenames == null || importfilenames.Length == 0)
            {
                return null; //no filenames in this array.
            }

            // for traceing 
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("ImportMethods"));
            }

            IList<ISPCMethods> listOfnames = new List<ISPCMethods>();

            for (int i = 0; i < importfilenames.Length; i++)
            {
                // Paths that do not exist are skipped without any report.
                if (File.Exists(importfilenames[i]))
                {
                    try
                    {
                        // variable "using" will dispse the variable when the declared variable exits the scope. 
                        using (XmlReader reader = XmlReader.Create(importfilenames[i]))
                        {
                            // Parsing happens outside the lock. Only the context work below is
                            // serialized.
                            var method = _xmlDeserializationSupport.ReadMethod(reader);

                            // MethodSave's result is the entity that receives the date fields
                            // below and is then written by SaveChanges.
                            var methodToSaveInDb = MethodSave(method);

                            lock (syncObject)
                            {
                                int? creationdate;
                                int? creationtime;
                                int? modificationdate;
                                int? modificationtime;

                                // All four values are assigned even when the lookup returns null
                                // for them.
                                TryGetDatesandTimesfromMethodNr(methodToSaveInDb.METH_MethodNr, out creationdate, out creationtime, out modificationdate, out modificationtime);
                                methodToSaveInDb.METH_CreationDate = creationdate;
                                methodToSaveInDb.METH_CreationTime = creationtime;
                                methodToSaveInDb.METH_ModificationDate = modificationdate;
                                methodToSaveInDb.METH_ModificationTime = modificationtime;

                                try
                                {
                                    _dataContext.SaveChanges();
                                }
                                catch (UpdateException)
                                {
                                    // Remove the unsaved method from the shared context so later saves are not affected.
                                    _dataContext.Detach(methodToSaveInDb);
                                    // Rethrown after detaching, so the catch below reports the
                                    // file and the loop goes on with the next one.
                                    throw;
                                }
                            }

                            // Reloads the saved method by number, outside the lock. The result
                            // list follows the order of the files that were imported successfully.
                            listOfnames.Add(TryGetSPCMethodForMethodNr(methodToSaveInDb.METH_MethodNr));
                        }

                    }
                    catch (UpdateException e)
                    {
                        // Only UpdateException is caught per file. Other exceptions, such as
                        // malformed XML, leave ImportMethods and skip the remaining files.
                        Utils.ReportError(new WELRORAApplicationException(string.Format("Cannot save method '{0}'. Possibly because it already exists.", importfilenames[i]), e));
                    }
                }
            }

            return listOfnames;

        }
       
        public IList<ISPCForms> GetAllSPCForms(string testerSerialNr, bool filterform, bool addnone = false)
        {
            // The whole lookup runs under the lock because every branch queries the shared
            // context.
            lock (syncObject)
            {
               
            var tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
            if (tsetting == null)
            {
                var formsresult = _dataContext.FORM_Forms.Select(form=>form).ToList<ISPCForms>();
                SetTesterFilterForSPCFormList(formsresult, null);
                if (addnone)
                {
                    AddFlyWeightNone(formsresult);
                }
                return formsresult;
            }

            // Like the method exclusions, this query is composed into the form query and is never
            // run on its own.
            var FIST_Query = _dataContext.FOTS_FormsNotForTester.Where(fots => fots.FOTS_TesterSettingNr == tsetting.TSET_TesterSettingNr).Select(fots=>fots.FOTS_FormNr);

            if (filterform)
            {
                // In this branch excluded forms are removed, and SetTesterFilterForSPCFormList is
                // not called.
                var formsresult = _dataContext.FORM_Forms.Where(form => !FIST_Query.Contains(form.FORM_FormNr)).ToList<ISPCForms>();
                if (addnone)
                {
                    // The "none" entry is appended after filtering, so it is present whichever
                    // branch runs.
                    AddFlyWeightNone(formsresult);
                }
                
                return formsresult;
            }
            else
            {
                var formsresult = _dataContext.FORM_Forms.Select(form => form).ToList<ISPCForms>();
                // All forms are kept here, and the exclusion query is passed on instead of being
                // applied.
                SetTesterFilterForSPCFormList(formsresult, FIST_Query );
                 
                if (addnone)
                {
                    AddFlyWeightNone(formsresult);
                }
                return formsresult;
            }
            }

        }
        public IList<ISPCFields> GetAllSPCFields()
        {
            // for traceing 
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSPCFields"));
            }

            lock (syncObject)
            {
                // ToList runs inside the lock, so the database query finishes before another
                // caller can use the context.
                return _dataContext.FIELD_Fields.ToList<ISPCFields>();
            }
        } 
        public IList<ISPCFormFields> GetFormFieldsForForm(int formnr)
        {
            // for traceing 
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetFormFieldsForForm"));
            }

            lock (syncObject)
            {
                // A form number with no fields gives an empty list, not null.
                return _dataContext.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr).ToList<ISPCFormFields>();
            }
        }


        #endregion ISPCDataProviderInterface implementation

        private const string constAutomationEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level)"
                                            + " AS (SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_AutomationEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr UNION ALL "
                                            + "SELECT ll.MACR_AutomationNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_AutomationEntries ll "
                                            + "INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr) "
                                            + "SELECT MACR_AutomationNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";
                                            
        private const string constPatternEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level)"
                                            + " AS (SELECT MACR_AutomationNr, MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_PatternEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_PatternNr=@PatternNr UNION ALL "
                                            + "SELECT ll.MACR_AutomationNr, ll.MACR_PatternNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr, ll.MACR_ToInstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_PatternEntries ll "
                                            + "INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_PatternNr=@PatternNr) "
                                            + "SELECT MACR_AutomationNr,MACR_PatternNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";

        private const string constFiducialEntriesSortedQuery = "WITH SortedList (MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr, Level)"
                                           + " AS (SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr, MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType,MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr, MACR_CommandParameters,MACR_DefinitionNr, 0 as Level FROM MACR_FiducialEntries WHERE MACR_EntryParentNr = 0 AND MACR_AutomationNr=@AutomationNr AND MACR_FiducialNr=@FiducialNr UNION ALL "
                                           + "SELECT ll.MACR_AutomationNr, ll.MACR_FiducialNr, ll.MACR_IndexNr, ll.MACR_EntryNr, ll.MACR_EntryParentNr, ll.MACR_CommandType,ll.MACR_ToPatternNr,ll.MACR_ToFiducialNr,ll.MACR_ToInstanceNr,ll.MACR_InstanceNr, ll.MACR_CommandParameters,ll.MACR_DefinitionNr, Level+1 as Level FROM MACR_FiducialEntries ll "
                                           + "INNER JOIN SortedList as s ON ll.MACR_EntryParentNr = s.MACR_EntryNr WHERE ll.MACR_AutomationNr=@AutomationNr AND ll.MACR_FiducialNr=@FiducialNr) "
                                           + "SELECT MACR_AutomationNr, MACR_FiducialNr, MACR_IndexNr ,MACR_EntryNr, MACR_EntryParentNr, MACR_CommandType, MACR_ToPatternNr,MACR_ToFiducialNr,MACR_ToInstanceNr,MACR_InstanceNr,MACR_CommandParameters,MACR_DefinitionNr FROM SortedList ORDER BY Level option (maxrecursion 10000)";

        /// <summary>
        /// These per-instance fields start at their type defaults (0, null or a null string).
        /// Because the instance is shared through GetInstance, any value stored in them is shared
        /// by all callers.
        /// </summary>
        int latestMethodNr = default(int);
        int? latestmethodHystoryNr = default(int?);
        int? latestmethodOrderNr = default(int?);
        string latestmethodname = default(string);
        string latestmethodtype = default(string);
        double testspeed = default(double);
        double testdistance = default(double);
        double? touchdownforce = default(double?);
        double? touchdownspeed = default(double?);
        double? touchdowndist = default(double?);
        double? fallbackforce = default(double?);
        double? shearheight = default(double?);
        double? cleansurfacespeed = default(double?);
        double? cleansurfacedist = default(double?);
        IMethod latestMethod = null;

        int passcounter = 0;
        int failcounter = 0;

        bool forgetAboutTryGetCurrentUserUnit = false;

        // Protect against wrong configuration (often after a deselect entive test table) 
        private const int designedForDatabaseVersionMin = 62;
        /// <summary>
        /// With Min and Max both 62, the supported range is the single database version 62.
        /// </summary>
        private const int designedForDatabaseVersionMax = 62;

        #region IDisposable implementation

        /// <summary>
        /// Starts false on the new instance.
        /// </summary>
        private bool _disposed = false;
        
        #endregion
    }
}
