using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.MeasurementResultStatistics;
using WELRORA.ResultCodesCore;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, SharedClasses.ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>   Sets the method number and form number for sensor assembly.
        /// 			Called from main control implementation when a new sensor (assembly) is selected.
        /// 			The method nr and form nr are stored in the sensor settings and saved when changed. </summary>
        ///
        /// <param name="sensorassembly">   The sensorassembly. </param>
        /// <param name="methodnr">         The methodnr. </param>
        /// <param name="formnr">           The formnr. </param>
        /// <param name="methodname">       [out] The methodname. </param>
        /// <param name="formname">         [out] The formname. </param>
        public void SetMethodNrAndFormNrForSensorAssembly(ISensorAssembly sensorassembly, int? methodnr, int? formnr,
                                                          out String methodname, out String formname)
        {
            methodname = null;
            formname = WELRORA.CondorSigma.Resources.DatabaseNone;

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            if ((null != sensorassembly) && sensorassembly.IsValid())
            {
                SSET_SensorSetting sensorsetting = GetSensorSetting(sensorassembly);
                if ((null != sensorassembly) && (null != sensorsetting))
                {
                    lock (syncObject)
                    {
                        bool bSaveChanges = false;
                        // A null formnr looks up no form and clears the stored form below.
                        FORM_Forms formobj = formnr.HasValue ? TryGetFormNr(formnr.Value) : null;
                        if (formobj != null)
                            formname = formobj.Name;
                        // When forms select methods and the form carries a different method,
                        // nothing is changed or saved, not even a new form number; only formname
                        // has been set at this point.
                        if ((machineParameters?.FormSelectsMethod == true) && formobj != null && formobj.MethodNr != null && formobj.MethodNr != methodnr)
                        {
                            // do not update method nr if recipe has other method
                            return;
                        }
                        if (sensorsetting.SSET_FormNr != formnr)
                        {
                            sensorsetting.SSET_FormNr = formnr;
                            // need to save this change
                            bSaveChanges = true;
                        }
                        if ((methodnr != null) && (methodnr.HasValue))
                        {
                            ISPCMethods method = TryGetSPCMethodForMethodNr(methodnr.Value);
                            if (method != null)
                            {
                                methodname = method.MethodName;
                                if (sensorsetting.SSET_MethodNr != methodnr)
                                {
                                    // A method number of zero or less is looked up for its name
                                    // but never written to the sensor setting.
                                    if (methodnr > 0)
                                    {
                                        sensorsetting.SSET_MethodNr = methodnr;
                                        // need to save this change
                                        bSaveChanges = true;
                                    }
                                }
                            }
                        }
                        // Form and method changes are collected first so at most one save happens
                        // per call.
                        if (bSaveChanges)
                        {
                            SavePendingChanges();
                        }
                    }
                }
            }
        }

        /// <summary>   Get all result codes from the database and converts to our interfaces. </summary>
        ///
        /// <returns>   The list of all SPC result codes. </returns>
        public IList<ISPCResultcode> GetAllSPCResultCodes()
        {
            return GetAllResultcodes().Cast<ISPCResultcode>().ToList();
        }

        /// <summary>   Gets measurements for a sample. </summary>
        ///
        /// <param name="samplenr"> The samplenr. </param>
        /// <param name="measnr">   The measnr. </param>
        ///
        /// <returns>   The SPC measurement. </returns>
        public ISPCMeasurement GetSPCMeasurement(int samplenr, int measnr)
        {
            return GetMeasurement(samplenr, measnr);
        }

        /// <summary>   Gets SPC measurement results. </summary>
        ///
        /// <param name="sample_nr">        The sample nr. </param>
        /// <param name="measurement_nr">   The measurement nr. </param>
        ///
        /// <returns>   The SPC measurement results. </returns>
        public IList<ISPCMeasurementResult> GetSPCMeasurementResults(int sample_nr, int measurement_nr)
        {
            return GetMeasurementResults(sample_nr, measurement_nr).Cast<ISPCMeasurementResult>().ToList();
        }

        /// <summary>   Gets a SPC sample by sample number. </summary>
        ///
        /// <param name="samplenr"> The samplenr. </param>
        ///
        /// <returns>   The SPC sample. </returns>
        public ISPCSample TryGetSPCSampleFromNr(int samplenr)
        {
            return TryGetSampleFromNr(samplenr);
        }

        /// <summary>
        /// Updates the SPCMeasurement gradings (from the resultcodeindex to the SPC Resultcode)
        /// </summary>
        /// <param name="spcmeasurements"></param>
        public void UpdateSPCMeasurementGradings(IList<ISPCMeasurement> spcmeasurements)
        {
            var spcmeaswithchangedgrading =
                spcmeasurements.Where(s => s.ResultcodeIndex.HasValue && s.ResultcodeIndex != s.SPCResultcode?.Index);

            // Where never returns null; measurements without a result code index are left
            // unchanged. A measurement whose SPCResultcode is null gets the code of its index.
            if (spcmeaswithchangedgrading != null)
                foreach (ISPCMeasurement s in spcmeaswithchangedgrading)
                    s.SPCResultcode = GetSPCResultCodeByIndex(s.ResultcodeIndex.Value);
        }

        /// <summary>
        /// Saves the pending changes to the database. When saving fails the pending changes are discarded.
        /// </summary>
        public void SavePendingChanges()
        {
            // Runs before the lock and outside the try, so a version check failure reaches the
            // caller and pending changes are not discarded.
            CheckVersionAndThrow();

            bool bSucceeded = false;
            try
            {
                lock (syncObject)
                {
                    // Only used for the verbose trace count; the save itself covers added and
                    // deleted entities as well.
                    IEnumerable<ObjectStateEntry> modifiedItems = _dataContext?.ObjectStateManager?.GetObjectStateEntries(EntityState.Modified);
                    if (modifiedItems != null)
                    {
                        if (tsDatabaseActivity?.TraceVerbose == true)
                        {
                            Trace.WriteLine(string.Format("SavePendingChanges: Objects that have been modified: {0}", modifiedItems.Count()));
                        }
                    }

                    _dataContext.SaveChanges();
                }
                bSucceeded = true;
            }
            catch (System.Data.OptimisticConcurrencyException ex)
            {
                Utils.HandleException(ex, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // On any failure every tracked entity is detached, which drops all unsaved changes
                // in the shared context, not only those of the current caller.
                if (!bSucceeded)
                {
                    ClearEntities();
                }
            }
        }

        /// <summary>
        /// Gets the overview element with the database version, connection information and a context menu.
        /// </summary>
        /// <param name="userRightsEvaluator"></param>
        /// <returns></returns>
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            // The result is discarded; it is called only for its side effects before the overview
            // is built.
            GetTotalNumberOfMeasurements();

            StackPanel header = new StackPanel() { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock() { Text = "SPC Database version " });

            TextBlock versionText = new TextBlock();
            // One-way binding to this object, so the shown version follows DatabaseVersion through
            // PropertyChanged.
            Binding versionBinding = new Binding("DatabaseVersion") { Source = this, Mode = BindingMode.OneWay };
            versionText.SetBinding(TextBlock.TextProperty, versionBinding);
            header.Children.Add(versionText);

            TreeViewItem overview = new TreeViewItem() { Header = header };
            overview.Items.Add(GetDatabaseConnectionInformation());

            ContextMenu contextMenu = new ContextMenu();

            MenuItem miGenerateResultCodeImages = new MenuItem() { Header = "Add result code images" };
            miGenerateResultCodeImages.Click += miGenerateResultCodeImages_Click;
            contextMenu.Items.Add(miGenerateResultCodeImages);

            MenuItem miRepopulateMethods = new MenuItem() { Header = "Add (new) methods" };
            miRepopulateMethods.Click += miRepopulateMethods_Click;
            contextMenu.Items.Add(miRepopulateMethods);

            MenuItem miPopulateUsers = new MenuItem() { Header = "Add users" };
            miPopulateUsers.Click += miPopulateUsers_Click;
            contextMenu.Items.Add(miPopulateUsers);

            overview.ContextMenu = contextMenu;
            return overview;
        }

        /// <summary>
        /// Reads the database version from the database and stores it in DatabaseVersion.
        /// </summary>
        public void GetDatabaseVersionNumber()
        {
            lock (syncObject)
            {
                ObjectParameter versionParameter = new ObjectParameter("Databaseversion", typeof(int));
                _dataContext.GetDBVersion(versionParameter);
                // The stored procedure returns the version through the output parameter; a null
                // value there makes this cast throw.
                DatabaseVersion = (int)versionParameter.Value;
                Trace.WriteLine("Database version: " + DatabaseVersion.ToString());
            }
        }

        /// <summary>
        /// Gets the version of the database manager.
        /// </summary>
        /// <returns></returns>
        public string GetDatabaseManagerVersion()
        {
            return Utils.GetDatabaseManagerVersion(GetQueryCommandConnectionString(), false);
        }

        /// <summary>
        /// Gets the connection string of the underlying SQL connection and caches it.
        /// </summary>
        /// <returns>The connection string or null if unsuccessful</returns>
        public string GetQueryCommandConnectionString()
        {
            try
            {
                // The direct casts throw when the connection is not an EntityConnection over a
                // SqlConnection; that case is caught and null is returned.
                EntityConnection entityConnection = (EntityConnection)((IObjectContextAdapter)_dataContext).ObjectContext.Connection;
                if (entityConnection != null)
                {
                    SqlConnection sqlConnection = (SqlConnection)entityConnection.StoreConnection;
                    if (sqlConnection != null)
                    {
                        // Cached in querystring as a side effect of every successful call.
                        querystring = sqlConnection.ConnectionString;
                        return querystring;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return null;
        }

        /// <summary>
        /// Gets a tree item with the SQL Server version and the connection information without credentials.
        /// </summary>
        /// <returns></returns>
        private TreeViewItem GetDatabaseConnectionInformation()
        {
            if (_dataContext == null)
                return null;

            try
            {
                DbConnection connection = _dataContext.Connection;
                if (connection != null)
                {
                    TreeViewItem connectionItem = new TreeViewItem();
                    try
                    {
                        // The server version can only be read on an open connection; it is opened
                        // here just for that and closed again in the finally block, so the
                        // displayed item does not keep a connection open.
                        if (connection.State != System.Data.ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        connectionItem.Header = string.Format("SQL Server version: {0} ", connection.ServerVersion);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                    finally
                    {
                        connection.Close();
                    }

                    string connectionInformation = GetQueryCommandConnectionString();
                    // Only parts whose text holds neither "Password" nor "User ID" survive, and
                    // each kept part gets a leading ";", so "Data Source=x;User ID=u;Password=p"
                    // shows as ";Data Source=x". The match is case-sensitive, so other spellings
                    // of those keys stay in.
                    string[] parts = connectionInformation.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length != 0)
                    {
                        // Reset so the rebuilt string starts from the first kept part rather than
                        // the raw connection string.
                        connectionInformation = null;
                        foreach (string part in parts)
                        {
                            // leave out the credentials
                            if (!part.Contains("Password") && !part.Contains("User ID"))
                            {
                                connectionInformation = connectionInformation + ";" + part;
                            }
                        }
                    }
                    connectionItem.Items.Add(string.Format("Connection information: {0} ", connectionInformation));
                    return connectionItem;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return null;
        }

        /// <summary>
        /// Gets the data source of the database connection.
        /// </summary>
        /// <returns></returns>
        public string GetDataSourceName()
        {
            // Defaults used when the store connection reports no value or reading it fails.
            string dataSource = ".\\SQLEXPRESS";
            try
            {
                EntityConnection entityConnection = ((IObjectContextAdapter)_dataContext).ObjectContext.Connection as EntityConnection;
                if (entityConnection != null && !string.IsNullOrEmpty(entityConnection.StoreConnection.DataSource))
                {
                    dataSource = entityConnection.StoreConnection.DataSource;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return dataSource;
        }

        /// <summary>
        /// Gets the name of the database of the database connection.
        /// </summary>
        /// <returns></returns>
        public string GetDatabaseName()
        {
            string databaseName = "SPCDatabase";
            try
            {
                EntityConnection entityConnection = ((IObjectContextAdapter)_dataContext).ObjectContext.Connection as EntityConnection;
                if (entityConnection != null && !string.IsNullOrEmpty(entityConnection.StoreConnection.Database))
                {
                    databaseName = entityConnection.StoreConnection.Database;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return databaseName;
        }

        /// <summary>   Clear entities. </summary>
        public void ClearEntities()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                ObjectStateManager objectstatemanager = _dataContext?.ObjectStateManager;
                if (objectstatemanager != null)
                {
                    // We need to do this because the changes must be discarded
                    IEnumerable<ObjectStateEntry> items = objectstatemanager.GetObjectStateEntries(EntityState.Unchanged | EntityState.Added | EntityState.Deleted | EntityState.Modified);

                    if (items != null)
                    {
                        foreach (ObjectStateEntry stateEntryEntity in items)
                        {
                            // Detach the entities, needed for the queries to show the actual objects.
                            _dataContext.Detach(stateEntryEntity.Entity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all automations to a test, that are specified to the tester with testerSerialNr.
        /// If the testerSerialNr is null, return all
        /// </summary>
        /// <param name="testerSerialNr"></param>
        /// <returns></returns>
        public List<MACR_Automations> GetAllAutomations(string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                if (testerSerialNr == null)
                {
                    return _dataContext.MACR_Automations.ToList();
                }
                else
                {
                    //get the tsetNr
                    var TSET_Query = from tset in _dataContext.TSET_TesterSetting
                                     where tset.TSET_TesterSerialNr == testerSerialNr
                                     select tset.TSET_TesterSettingNr;

                    // An unknown serial number yields 0, so exclusions are then looked up for
                    // tester setting 0 and normally every automation is returned.
                    int tsetNr = TSET_Query.FirstOrDefault<int>();

                    //Get the MATS_Automations for the tset
                    var MATS_Query = from mats in _dataContext.MATS_AutomationsNotForTester
                                     where mats.MATS_TesterSettingNr == tsetNr
                                     select mats.MATS_AutomationNr;

                    // Automations listed as not-for-tester for this tester setting are left out;
                    // the filter runs in the database as a NOT IN subquery.
                    return
                    (from macr in _dataContext.MACR_Automations
                     where !MATS_Query.Contains(macr.MACR_AutomationNr)
                     select macr).ToList();
                }
            }
        }

        /// <summary>
        /// Return true if the given automation has more than 1 resultitem in the method table.
        /// </summary>
        /// <param name="automationnr"></param>
        /// <returns></returns>
        public bool AutomationHasMultipleMethods(int automationnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var result = from sdef in _dataContext.MACR_SampleDefinitions
                             where sdef.MACR_AutomationNr == automationnr 
                             select sdef;

                return result.ToList().Count > 1;
            }
        }

        /// <summary>
        /// Gets all the automations that are used by the tester (serialnr)
        /// and contain the given code, including the global ones.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="testerSerialNr"></param>
        /// <returns></returns>
        public List<MACR_Automations> GetAllAutomationsWithBarcode(string code, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // We need this to check wether this tester uses global or local
                int testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);

                List<MACR_Automations> validAutomations = new List<MACR_Automations>();

                var allAutomations = GetAllAutomations(testerSerialNr);

                // Only check when the the automations list is valid
                if (allAutomations != null)
                {
                    foreach (var macr in allAutomations)
                    {
                        // Exact, case-sensitive comparison with the stored barcode; a null code
                        // matches automations without a barcode.
                        if (macr.MACR_BarCode == code)
                        {
                            validAutomations.Add(macr);
                        }
                    }
                }

                return validAutomations;
            }
        }

        public List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            List<MACR_Automations> foundautomations = new List<MACR_Automations>();

            lock (syncObject)
            {
                List<MACR_Automations> automations = (from x in _dataContext.MACR_Automations where x.MACR_AutomationName == automationName select x).ToList<MACR_Automations>();
                if (automations != null)
                {
                    foreach (MACR_Automations a in automations)
                    {
                        foundautomations.Add(a);
                    }
                }
            }
            return foundautomations;
        }

        /// <summary>
        /// Insert a new automation and get the MACR_AutomationNr from the DB
        /// Add the automation to the MACR_Automation table and name it after its automation nr
        /// </summary>
        /// <returns>The newly inserted automation</returns>
        public MACR_Automations InsertAutomation()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            MACR_Automations automation = new MACR_Automations() { MACR_AutomationName = "Automation" };

            lock (syncObject)
            {
                // The first save makes the database assign MACR_AutomationNr, so the name can
                // include it on the second save. If the first save fails, the entities are
                // detached and the second save has nothing of this automation to store.
                _dataContext.AddObject("MACR_Automations", automation);
                SavePendingChanges();

                //Set the autoamtion name, alwaus saving savependingchanges to force the local object automation to get the ID automation number
                automation.MACR_AutomationName = string.Format("{0} {1}", automation.MACR_AutomationName, GetLatestAutomationNr());
                SavePendingChanges();

                return automation;
            }
        }

        /// <summary>
        /// Given an automation, return the highest runnr, or 0 if none found
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns></returns>
        public int GetLatestRunNrForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Runs with a null position number are ignored; with none left the result is 0,
                // which also covers an unknown automation number.
                List<MEAS_Measurements> measlist = (from meas in _dataContext.MEAS_Measurements where meas.MEAS_AutomationNr == automationNr && meas.MEAS_AutomationPositionNr != null select meas).ToList<MEAS_Measurements>();

                if (measlist.Count == 0)
                    return 0;
                return measlist.Max(m => m.MEAS_AutomationPositionNr.Value);
            }
        }

        private int GetNumberOfOccurrencesInAutomationTable(string automationName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var automations = from x in _dataContext.MACR_Automations where x.MACR_AutomationName == automationName select x;
                if (automations == null)
                    return 0;
                else
                    return automations.Count<MACR_Automations>();
            }
        }

        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            if (automation == null)
                return false;
            // True only when at least two automations share the name; the automation itself counts
            // as one of them.
            if (GetNumberOfOccurrencesInAutomationTable(automation.MACR_AutomationName) > 1)
                return true;
            return false;
        }

        /// <summary>
        /// Tries to get an automation from an automation nr
        /// </summary>
        /// <param name="automationNr"></param>
        /// <returns>The automation or null if unsuccessful</returns>
        public MACR_Automations TryGetAutomation(int automationNr)
        {
            if (_dataContext == null)
                return null;

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                return _dataContext.MACR_Automations.Where(auto=> auto.MACR_AutomationNr==automationNr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Deletes the first automation with the given name, with attached recipe items. ONLY USE FOR NEW RECIPES
        /// </summary>
        /// <param name="recipeName"></param>
        public void DeleteRecipeByName(string recipeName)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction(), recipeName));

            // GetAllAutomations(null) returns every automation, whatever tester exclusions exist.
            var automations = GetAllAutomations(null);
            // Matching is exact and stops after the first hit, so later automations with the same
            // name are kept.
            foreach (var auto in automations)
                if (auto.MACR_AutomationName == recipeName)
                {
                    DeleteAutomation(auto);
                    return;
                }
        }

        /// <summary>
        /// Deletes all automations with attached recipe items.
        /// </summary>
        public void DeleteAllAutomations()
        {
            var automations = GetAllAutomations(null);
            foreach (var auto in automations)
                DeleteAutomation(auto);
        }

        /// <summary>
        /// Given a list of automations, get the excluded testers for them. This is a list of all the testers excluded
        /// for these automations
        /// </summary>
        /// <param name="automations"></param>
        /// <returns></returns>
        public List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations)
        {
            List<BaseContainsTesterSettingNr> testers = new List<BaseContainsTesterSettingNr>();

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // Non-automation items in the list are skipped silently; a null list throws.
            foreach (object obj in automations)
            {
                MACR_Automations auto = obj as MACR_Automations;
                if (auto != null)
                {
                    // We need to lock all the query calls because queries in the database are performed on the shared data manager object
                    lock (syncObject)
                    {
                        var result = from mats in _dataContext.MATS_AutomationsNotForTester
                                     where mats.MATS_AutomationNr == auto.MACR_AutomationNr select mats.MATS_TesterSettingNr;

                        if (result.Count() > 0)
                        {
                            foreach (int mats in result)
                            {
                                // Each tester setting appears only once even when it is excluded
                                // for several automations.
                                if (!testers.Exists(e => e.TesterSettingNr == mats))
                                {
                                    BaseContainsTesterSettingNr test = new BaseContainsTesterSettingNr() { TesterSettingNr = mats };
                                    testers.Add(test);
                                }
                            }
                        }
                    }
                }
            }
            return testers;
        }

        /// <summary>
        /// Return true if the given automationNr is found in the MATS_AutomationsNotForTester table, else false.
        /// </summary>
        /// <param name="automationNr"></param>
        /// <param name="testerSettingNr"></param>
        /// <returns></returns>
        public bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var result = from mats in _dataContext.MATS_AutomationsNotForTester where mats.MATS_AutomationNr == automationNr && mats.MATS_TesterSettingNr == testerSettingNr select mats;

                return (result.Count() > 0);
            }
        }

        /// <summary>
        /// Saves a list of BaseContainsTesterSettingNr to the MATS_AutomationsNotForTester table of the database, for storing
        /// the excluded testers for automations
        /// </summary>
        /// <param name="testers"></param>
        /// <param name="automations"></param>
        public void SaveExcludedTestersForAutomations(List<BaseContainsTesterSettingNr> testers, IList automations)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            // A null tester list or an empty automation list changes nothing; an empty tester list
            // removes all exclusions of the given automations.
            if (testers != null && automations != null && automations.Count > 0)
            {
                lock (syncObject)
                {
                    //First delete all where testers is in the tsetnr list. Delete the ones that gets added again
                    List<MATS_AutomationsNotForTester> matsToRemove = new List<MATS_AutomationsNotForTester>();
                    //  List with the MATS to MATS_AutomationsNotForTester
                    List<MATS_AutomationsNotForTester> matsObjectToAdd = new List<MATS_AutomationsNotForTester>();

                    foreach (object obj in automations)
                    {
                        MACR_Automations auto = obj as MACR_Automations;
                        if (auto != null)
                        {
                            //check to see if the ones that are excluded right now is still excluded.
                            foreach (var item in (from mats in _dataContext.MATS_AutomationsNotForTester where mats.MATS_AutomationNr == auto.MACR_AutomationNr select mats))
                            {
                                if (!testers.Exists(t => t.TesterSettingNr == item.TesterSettingNr))
                                    matsToRemove.Add(item);
                            }

                            // search for testers that is not found in the table
                            foreach (BaseContainsTesterSettingNr matsTester in testers)
                            {
                                // IsAutomationTesterExcluded queries the database, so additions
                                // staged earlier in this call are not seen; a tester given twice
                                // in the list is added twice.
                                if (!IsAutomationTesterExcluded(auto.MACR_AutomationNr, matsTester.TesterSettingNr))
                                    matsObjectToAdd.Add(new MATS_AutomationsNotForTester() { MATS_AutomationNr = auto.MACR_AutomationNr, MATS_TesterSettingNr = matsTester.TesterSettingNr });
                            }
                        }
                    }

                    // Removals and additions are only staged in the context here; they reach the
                    // database on the next SavePendingChanges.
                    foreach (MATS_AutomationsNotForTester mats in matsToRemove)
                        _dataContext.DeleteObject(mats);

                    foreach (MATS_AutomationsNotForTester mats in matsObjectToAdd)
                        _dataContext.AddObject("MATS_AutomationsNotForTester", mats);
                }
            }
        }
    }
}
