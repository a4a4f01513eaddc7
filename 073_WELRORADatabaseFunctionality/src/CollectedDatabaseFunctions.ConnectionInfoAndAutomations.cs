using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView,
            ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false only when an MSEN_MethodNotInSensor row exists for this serial and method,
        /// meaning that method is excluded for the sensor. Otherwise it returns true.
        /// </summary>
        public bool CheckSensorSerialMethodNr(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("CheckSensorSerialMethodNr"));
            }

            lock (syncObject)
            {
                var retVal = true;

                // StoreWins overwrites the tracked exclusion rows with database values. Without
                // it, rows already tracked would keep stale in-memory values and the check could
                // miss a change made elsewhere.
                _dataContext.Refresh(RefreshMode.StoreWins, _dataContext.MSEN_MethodNotInSensor);
                MSEN_MethodNotInSensor methodNotInSensor = _dataContext.MSEN_MethodNotInSensor.Where(msen => msen.MSEN_SensorSerialNr == sensorSerial && msen.MSEN_MethodNr == methodNr)
                                                          .FirstOrDefault();
                if (methodNotInSensor != null)
                {
                    // The found row is detached so this check does not leave it tracked in the
                    // shared context.
                    _dataContext.Detach(methodNotInSensor);
                    retVal = false;
                }

                return retVal;
            }
        }

        /// <summary>
        ///     Gets the <see cref="int" /> Method nr and form nr for sensorassembly.
        /// </summary>
        /// <param name="sensorassembly">The sensorassembly.</param>
        /// <param name="methodnr">The methodnr.</param>
        /// <param name="formnr">The formnr.</param>
        /// <param name="methodname">Name of the method.</param>
        /// <param name="formname">Name of the form.</param>
        public void GetMethodNrAndFormNrForSensorAssembly(ISensorAssembly sensorassembly, out int? methodnr, out int? formnr, out string methodname, out string formname)
        {
            methodnr = null;
            formnr = null;
            methodname = null;
            // The form name defaults to a display text, while the method name defaults to null.
            // Callers must handle both.
            formname = Resources.DatabaseNone;

            SSET_SensorSetting sensorsetting = GetSensorSetting(sensorassembly);
            if (sensorsetting != null)
            {
                methodnr = sensorsetting.SSET_MethodNr;
                if (!methodnr.HasValue)
                {
                    methodname = null;
                }
                else
                {
                    var spcMethods = TryGetSPCMethodForMethodNr(methodnr.Value);
                    // methodname stays null when no SPC method matches the stored number.
                    methodname = spcMethods?.MethodName;
                }

                formnr = sensorsetting.SSET_FormNr;
                if (formnr.HasValue)
                {
                    var formForm = TryGetFormNr(formnr.Value);
                    if (formForm != null)
                    {
                        formname = formForm.FORM_Name;
                    }
                }
            }
        }

        /// <summary>
        ///     Sets the method nr and form nr for sensorassembly.
        /// </summary>
        /// <param name="sensorassembly">The sensorassembly.</param>
        /// <param name="methodnr">The method nr.</param>
        /// <param name="formnr">The form nr.</param>
        /// <param name="methodname">The method name.</param>
        /// <param name="formname">The form name.</param>
        public void SetMethodNrAndFormNrForSensorAssembly(ISensorAssembly sensorassembly, int? methodnr, int? formnr, out string methodname, out string formname)
        {
            methodname = null;
            formname = Resources.DatabaseNone;
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(SetMethodNrAndFormNrForSensorAssembly)));
            }

            // When the assembly is null or invalid, or has no sensor setting, nothing is written
            // and the out values keep their defaults.
            if (sensorassembly != null && sensorassembly.IsValid())
            {
                SSET_SensorSetting sensorsetting = GetSensorSetting(sensorassembly);
                if (sensorassembly != null && sensorsetting != null)
                {
                    lock (syncObject)
                    {
                        var dbUpdated = false;
                        var matchingform = formnr.HasValue ? TryGetFormNr(formnr.Value) : null;
                        if (matchingform != null)
                        {
                            formname = matchingform.Name;
                        }

                        // Check if the currently selected form uses a fixed method and if that method is changed, in that case do not proceed setting new method/form nr
                        if (_databaseFunctionalityParameters?.FormSelectsMethod == true && matchingform != null && matchingform.MethodNr != null)
                        {
                            // This returns before anything is written, so the form number is not
                            // changed either. formname is already set from the form, while
                            // methodname stays null. A null methodnr also differs from a form's
                            // fixed method and returns here.
                            if (matchingform.MethodNr != methodnr)
                            {
                                // The form specifies method is set and it is different to the form requests the change... so do not proceed..
                                return;
                            }
                        }

                        // object.Equals on the boxed nullable values compares by value, and null
                        // equals null. Passing a null formnr clears the stored form.
                        if (!object.Equals(sensorsetting.SSET_FormNr, formnr))
                        {
                            sensorsetting.SSET_FormNr = formnr;
                            dbUpdated = true;
                        }

                        if (methodnr.HasValue)
                        {
                            var matchingmethod = TryGetSPCMethodForMethodNr(methodnr.Value);
                            if (matchingmethod != null)
                            {
                                methodname = matchingmethod.MethodName;
                                var oldmethodnr = sensorsetting.SSET_MethodNr;
                                // A method can only be replaced, never cleared. A null, zero or
                                // negative number leaves the old method, and so does a number with
                                // no matching SPC method.
                                if (methodnr.Value > 0 && oldmethodnr != methodnr)
                                {
                                    sensorsetting.SSET_MethodNr = methodnr;
                                    dbUpdated = true;
                                }
                            }
                        }

                        if (dbUpdated)
                        {
                            // SavePendingChanges takes syncObject again. C# locks are re-entrant
                            // on the same thread, so this nested call does not deadlock.
                            SavePendingChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the list of <see cref="ISPCResultcode" /> defined in the database.
        /// </summary>
        /// <returns><see cref="IList{ISPCResultcode}" />.</returns>
        public IList<ISPCResultcode> GetAllSPCResultCodes()
        {
            return GetAllResultcodes().Cast<ISPCResultcode>().ToList();
        }

        /// <summary>
        ///     Gets the <see cref="ISPCMeasurement" /> for the given sample number and measurement number.
        /// </summary>
        /// <param name="samplenr">The sample nr.</param>
        /// <param name="measnr">The meas nr.</param>
        /// <returns><see cref="ISPCMeasurement" />.</returns>
        public ISPCMeasurement GetSPCMeasurement(int samplenr, int measnr)
        {
            return GetMeasurement(samplenr, measnr);
        }

        /// <summary>
        ///     Gets the <see cref="IList{ISPCMeasurementResult}" /> for the given sample number and measurement number.
        /// </summary>
        /// <param name="sample_nr">The sample nr.</param>
        /// <param name="measurement_nr">The measurement nr.</param>
        /// <returns><see cref="IList{ISPCMeasurementResult}" />.</returns>
        public IList<ISPCMeasurementResult> GetSPCMeasurementResults(int sample_nr, int measurement_nr)
        {
            return GetMeasurementResults(sample_nr, measurement_nr).Cast<ISPCMeasurementResult>().ToList();
        }

        /// <summary>
        ///     Return the <see cref="ISPCSample" /> details for the given sample number.
        /// </summary>
        /// <param name="samplenr">The sample nr.</param>
        /// <returns><see cref="ISPCSample" />.</returns>
        public ISPCSample TryGetSPCSampleFromNr(int samplenr)
        {
            return TryGetSampleFromNr(samplenr);
        }

        /// <summary>
        ///     Updates the spc measurement gradings.
        /// </summary>
        /// <param name="spcmeasurements">The spcmeasurements.</param>
        public void UpdateSPCMeasurementGradings(IList<ISPCMeasurement> spcmeasurements)
        {
            // Only entries whose stored index differs from the current result code are remapped;
            // an entry with ResultcodeIndex set and no SPCResultcode gets the code of its index.
            var spc2Update = spcmeasurements.Where(s => s.ResultcodeIndex != null && s.ResultcodeIndex != s.SPCResultcode?.Index);
            if (spc2Update != null)
            {
                foreach (var m2u in spc2Update)
                {
                    m2u.SPCResultcode = GetSPCResultCodeByIndex(m2u.ResultcodeIndex.Value);
                }
            }
        }

        /// <summary>
        ///     Saves the pending changes.
        /// </summary>
        public void SavePendingChanges()
        {
            // This call sits outside the try, so its exception reaches the caller, while failures
            // from SaveChanges are handled and swallowed below.
            CheckVersionAndThrow();
            var saved = false;
            try
            {
                lock (syncObject)
                {
                    // The modified entries are only counted for the verbose trace and do not
                    // affect what SaveChanges writes.
                    var entities = _dataContext?.ObjectStateManager?.GetObjectStateEntries(EntityState.Modified);
                    if (entities != null)
                    {
                        if (tsDatabaseActivity?.TraceVerbose == true)
                        {
                            Trace.WriteLine(string.Format("SavePendingChanges: Objects that have been modified: {0}", entities.Count()));
                        }
                    }

                    _dataContext.SaveChanges();
                }

                saved = true;
            }
            catch (OptimisticConcurrencyException e)
            {
                // A concurrency conflict is handled the same way as any other failure, and the
                // entities are then cleared in finally.
                Utils.HandleException(e, false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                // A failed save detaches every tracked entity, so its pending changes are
                // discarded rather than retried by the next save. Entity objects that callers
                // still hold become detached. No exception reaches the caller.
                if (!saved)
                {
                    ClearEntities();
                }
            }
        }

        /// <summary>
        ///     Gets the GUI.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        /// <returns>The <see cref="UIElement" />.</returns>
        public UIElement GetOverView(IUserRightsEvaluator evaluator)
        {
            GetTotalNumberOfMeasurements();

            var sp = new StackPanel { Orientation = Orientation.Horizontal };

            sp.Children.Add(
                    new TextBlock
                    {
                            Text = "SPC Database version "
                    });

            var txtDatabaseVersion = new TextBlock();
            // The OneWay binding follows DatabaseVersion through this object's PropertyChanged
            // notifications, so the header updates after GetDatabaseVersionNumber runs.
            var databaseversionbinding = new Binding(nameof(DatabaseVersion))
            {
                    Source = this,
                    Mode = BindingMode.OneWay
            };

            txtDatabaseVersion.SetBinding(TextBlock.TextProperty, databaseversionbinding);
            sp.Children.Add(txtDatabaseVersion);
            var treeViewDBNode = new TreeViewItem { Header = sp };
            treeViewDBNode.Items.Add(GetDatabaseConnectionInformation());

            var contextMenu = new ContextMenu();

            var miGenerateResultCodeImages = new MenuItem { Header = "Add result code images" };
            miGenerateResultCodeImages.Click += miGenerateResultCodeImages_Click;
            contextMenu.Items.Add(miGenerateResultCodeImages);

            var miRepopulateMethods = new MenuItem { Header = "Add (new) methods" };
            miRepopulateMethods.Click += miRepopulateMethods_Click;
            contextMenu.Items.Add(miRepopulateMethods);

            var miPopulateUsers = new MenuItem { Header = "Add users" };
            miPopulateUsers.Click += miPopulateUsers_Click;
            contextMenu.Items.Add(miPopulateUsers);

            treeViewDBNode.ContextMenu = contextMenu;
            return treeViewDBNode;
        }

        /// <summary>
        ///     Gets the database version number.
        /// </summary>
        public void GetDatabaseVersionNumber()
        {
            lock (syncObject)
            {
                // The stored procedure fills this output parameter, and its Value is read only
                // after the call.
                ObjectParameter Databaseversion = new ObjectParameter("Databaseversion", typeof(int));
                _dataContext.GetDBVersion(Databaseversion);
                DatabaseVersion = (int)Databaseversion.Value;
                Trace.WriteLine("Database version: " + DatabaseVersion);
            }
        }

        /// <summary>
        ///     Gets the version of the database manager.
        /// </summary>
        /// <returns>The database manager version.</returns>
        public string GetDatabaseManagerVersion()
        {
            return Utils.GetDatabaseManagerVersion(GetQueryCommandConnectionString(), false);
        }

        /// <summary>
        ///     Retrieve the query command connection string, to be passed to database manager.
        /// </summary>
        /// <returns>The fill path (and connection parameters) to the sensor database (that is used by the spc framework), or null on error.</returns>
        public string GetQueryCommandConnectionString()
        {
            try
            {
                // These direct casts throw if the connections are not Entity and SQL connections.
                // The catch then returns null. The result is also kept in querystring.
                var econn = (EntityConnection)((IObjectContextAdapter)_dataContext).ObjectContext.Connection;
                if (econn != null)
                {
                    var sqlConnection = (SqlConnection)econn.StoreConnection;
                    if (sqlConnection != null)
                    {
                        querystring = sqlConnection.ConnectionString;
                        return querystring;
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return null;
        }

        /// <summary>
        ///     Gets the database connection information.
        /// </summary>
        /// <returns>The <see cref="TreeViewItem" />.</returns>
        private TreeViewItem GetDatabaseConnectionInformation()
        {
            if (_dataContext == null)
            {
                return null;
            }

            try
            {
                var dbConnection = _dataContext.Connection;
                if (dbConnection != null)
                {
                    var tviDBConnections = new TreeViewItem();
                    try
                    {
                        // The connection is opened only to read ServerVersion, which needs an open
                        // connection.
                        if (dbConnection.State != ConnectionState.Open)
                        {
                            dbConnection.Open();
                        }

                        tviDBConnections.Header = string.Format("SQL Server version: {0} ", dbConnection.ServerVersion);
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, false);
                    }
                    finally
                    {
                        // The connection is closed here in every case, even if it was already open
                        // on entry.
                        dbConnection.Close();
                    }

                    var sConnection = GetQueryCommandConnectionString();
                    // Credential parts are dropped before the string is shown in the UI. Only the
                    // spellings "password", "Password", "user id" and "User ID" are matched. For
                    // example, "Data Source=.;Initial Catalog=X;User ID=u;Password=p" becomes
                    // ";Data Source=.;Initial Catalog=X". A null string from
                    // GetQueryCommandConnectionString makes Split throw, and the outer catch then
                    // returns null.
                    var parts = sConnection.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length > 0)
                    {
                        // The string is reset so that += builds from null. In C#, null
                        // concatenated with a string gives that string, which leaves a leading
                        // ";".
                        sConnection = null;
                        foreach (var part in parts)
                        {
                            if (!part.Contains("password") && !part.Contains("Password") &&
                                !part.Contains("user id") && !part.Contains("User ID"))
                            {
                                sConnection += ";" + part;
                            }
                        }
                    }

                    tviDBConnections.Items.Add(string.Format("Connection information: {0} ", sConnection));
                    return tviDBConnections;
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return null;
        }

        /// <summary>
        ///     Gets the name of the datasource in which a database is located (from the model).
        /// </summary>
        /// <returns>Name of the datasource or default on error.</returns>
        public string GetDataSourceName()
        {
            // Set the default to a local sql express installation
            var dataSourceName = @".\SQLEXPRESS";
            try
            {
                var econn = ((IObjectContextAdapter)_dataContext).ObjectContext.Connection as EntityConnection;
                if (econn != null && !string.IsNullOrEmpty(econn.StoreConnection.DataSource))
                {
                    dataSourceName = econn.StoreConnection.DataSource;
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return dataSourceName;
        }

        /// <summary>
        ///     Gets the name of the database (from the model).
        /// </summary>
        /// <returns>Name of the database or default on error</returns>
        public string GetDatabaseName()
        {
            // Set the default database name
            var databaseName = "SPCDatabase";
            try
            {
                var econn = ((IObjectContextAdapter)_dataContext).ObjectContext.Connection as EntityConnection;
                if (econn != null && !string.IsNullOrEmpty(econn.StoreConnection.Database))
                {
                    databaseName = econn.StoreConnection.Database;
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return databaseName;
        }

        /// <summary>
        ///     Clear all tracked entities.
        /// </summary>
        public void ClearEntities()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("ClearEntities"));
            }

            lock (syncObject)
            {
                ObjectStateManager osm = _dataContext?.ObjectStateManager;
                if (osm == null)
                {
                    return;
                }

                // Unchanged entries are included, so every tracked entity is detached, not only
                // those with pending changes. Pending adds, deletes and modifications are
                // discarded.
                IEnumerable<ObjectStateEntry> modifiedEntities = osm.GetObjectStateEntries(EntityState.Unchanged | EntityState.Added | EntityState.Deleted | EntityState.Modified);
                if (modifiedEntities == null)
                {
                    return;
                }

                foreach (ObjectStateEntry selectedEntity in modifiedEntities)
                {
                    _dataContext.Detach(selectedEntity.Entity);
                }
            }
        }

        /// <summary>
        ///     Get all automations for the given tester.
        /// </summary>
        /// <param name="testerSerialNr">The tester serial nr.</param>
        /// <returns>List of all automations.</returns>
        public List<MACR_Automations> GetAllAutomations(string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllAutomations"));
            }

            lock (syncObject)
            {
                // A null serial skips the exclusion filter entirely. DeleteAllAutomations relies
                // on this to reach every automation.
                if (testerSerialNr == null)
                {
                    // No tester given, therefore return all automations
                    return _dataContext.MACR_Automations.ToList();
                }

                var TSETQuery = _dataContext.TSET_TesterSetting
                                            .Where(tset => tset.TSET_TesterSerialNr == testerSerialNr)
                                            .Select(tset => tset.TSET_TesterSettingNr);

                // FirstOrDefault on an int gives 0 for an unknown serial. Only exclusions stored
                // under tester setting 0 then apply.
                int tsetNr = TSETQuery.FirstOrDefault();

                var MATSQuery = _dataContext.MATS_AutomationsNotForTester
                                            .Where(mats => mats.MATS_TesterSettingNr == tsetNr)
                                            .Select(mats => mats.MATS_AutomationNr);

                // MATSQuery is still an IQueryable, so Contains becomes a NOT IN subquery and the
                // whole filter runs as one database query.
                var combined =
                        _dataContext.MACR_Automations.Where(macr => !MATSQuery.Contains(macr.MACR_AutomationNr))
                                    .ToList();

                return combined;
            }
        }

        /// <summary>
        /// True only when the automation has two or more sample definitions.
        /// </summary>
        public bool AutomationHasMultipleMethods(int automationnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("AutomationHasMultipleMethods"));
            }

            lock (syncObject)
            {
                return _dataContext.MACR_SampleDefinitions.Where(sdef => sdef.MACR_AutomationNr == automationnr).ToList().Count > 1;
            }
        }

        /// <summary>
        ///     Gets all automations for the given tester with the given barcode.
        /// </summary>
        /// <param name="code">The barcode.</param>
        /// <param name="testerSerialNr">The tester serial nr.</param>
        /// <returns>The automations with the given barcode.</returns>
        public List<MACR_Automations> GetAllAutomationsWithBarcode(string code, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllAutomationsWithBarcode"));
            }

            lock (syncObject)
            {
                // The result of TryGetTesterSettingNrFromSerialNr is not used.
                TryGetTesterSettingNrFromSerialNr(testerSerialNr);

                List<MACR_Automations> automations = new List<MACR_Automations>();
                // GetAllAutomations locks syncObject again on the same thread, which the
                // re-entrant lock allows.
                var auto = GetAllAutomations(testerSerialNr);
                if (auto != null)
                {
                    foreach (var automation in auto)
                    {
                        // This is an exact, case-sensitive comparison done in memory, so a null
                        // code matches automations with no barcode.
                        if (automation.MACR_BarCode == code)
                        {
                            automations.Add(automation);
                        }
                    }
                }

                return automations;
            }
        }

        /// <summary>
        ///     Get all automations with the given automation name regardless of the tester.
        /// </summary>
        /// <param name="automationName">Name of the automation.</param>
        /// <returns>The list of automations with the given name.</returns>
        public List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetAllAutomationsWithAutomationName"));
            }

            var automations = new List<MACR_Automations>();
            lock (syncObject)
            {
                // This filter runs in SQL Server, so case sensitivity follows the column
                // collation.
                var allAutomations = _dataContext.MACR_Automations.Where(x => x.MACR_AutomationName == automationName).ToList();
                if (allAutomations != null)
                {
                    foreach (var mACR_Automation in allAutomations)
                    {
                        automations.Add(mACR_Automation);
                    }
                }
            }

            return automations;
        }

        /// <summary>
        ///     Insert an automation into the Automations table.
        /// </summary>
        /// <returns>The newly added automation.</returns>
        public MACR_Automations InsertAutomation()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("InsertAutomation"));
            }

            var auto = new MACR_Automations { MACR_AutomationName = "Automation" };

            lock (syncObject)
            {
                // The first save inserts the row before GetLatestAutomationNr is queried. The
                // second save stores the numbered name, for example "Automation 12" when that call
                // returns 12.
                _dataContext.AddObject("MACR_Automations", auto);
                SavePendingChanges();
                // A failed save only reports the error and detaches every entity, so an automation
                // that was not stored is not handed back as if it were.
                if (auto.EntityState == EntityState.Detached)
                {
                    throw new CollectedDatabaseFunctionsException("The new automation could not be saved", ApplicationErrorsDb.Unspecified);
                }

                auto.MACR_AutomationName = $"{auto.MACR_AutomationName} {GetLatestAutomationNr()}";
                SavePendingChanges();

                return auto;
            }
        }

        /// <summary>
        ///     Gets the latest run nr for an automation.
        /// </summary>
        /// <param name="automationNr">The automation nr.</param>
        /// <returns>Latest run nr.</returns>
        public int GetLatestRunNrForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("GetLatestRunNrForAutomation"));
            }

            lock (syncObject)
            {
                // Measurements without a position are ignored. With positions 1, 3 and 2 the
                // result is 3, and with none it is 0.
                var runs = _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_AutomationNr == automationNr && meas.MEAS_AutomationPositionNr != null).ToList();

                // empty automation
                if (runs.Count == 0)
                {
                    return 0;
                }

                return runs.Max(m => m.MEAS_AutomationPositionNr.Value);
            }
        }

        /// <summary>
        ///     Try get an automation with the given number, or return null if not found.
        /// </summary>
        /// <param name="automationNr">The automationnr.</param>
        /// <returns>The automation or null if not found.</returns>
        public MACR_Automations TryGetAutomation(int automationNr)
        {
            // Unlike the other methods, this one returns null without a context instead of
            // throwing.
            if (_dataContext == null)
            {
                return null;
            }

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("TryGetAutomation"));
            }

            lock (syncObject)
            {
                return _dataContext.MACR_Automations.Where(auto => auto.MACR_AutomationNr == automationNr).FirstOrDefault();
            }
        }

        /// <summary>
        ///     Delete all automations.
        /// </summary>
        public void DeleteAllAutomations()
        {
            List<MACR_Automations> automations = GetAllAutomations(null);

            foreach (MACR_Automations automation in automations)
            {
                DeleteAutomation(automation);
            }
        }

        /// <summary>
        ///     Gets the testers that are excluded for the automations.
        /// </summary>
        /// <param name="automations">The automations.</param>
        /// <returns>The testers that are excluded for automations.</returns>
        public List<BaseContainsTesterSettingNr> ExcludedTestersforAutomations(IList automations)
        {
            List<BaseContainsTesterSettingNr> exclTesters = new List<BaseContainsTesterSettingNr>();

            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("ExcludedTestersforAutomations"));
            }

            // Items that are not MACR_Automations are skipped. The result is the union of excluded
            // tester setting numbers across all given automations, each listed once.
            foreach (var auto in automations)
            {
                var automation = auto as MACR_Automations;

                if (automation != null)
                {
                    lock (syncObject)
                    {
                        var excludedTesterSettingNrs = _dataContext.MATS_AutomationsNotForTester.Where(mats => mats.MATS_AutomationNr == automation.MACR_AutomationNr).Select(mats => mats.MATS_TesterSettingNr);

                        if (excludedTesterSettingNrs.Count() > 0)
                        {
                            foreach (var mats2 in excludedTesterSettingNrs)
                            {
                                // Duplicates are filtered because several automations can exclude
                                // the same tester.
                                if (!exclTesters.Exists(e => e.TesterSettingNr == mats2))
                                {
                                    exclTesters.Add(new BaseContainsTesterSettingNr { TesterSettingNr = mats2 });
                                }
                            }
                        }
                    }
                }
            }

            return exclTesters;
        }

        public bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                LogSend(Utils45.GetNameOfCallingFunction("IsAutomationTesterExcluded"));
            }

            lock (syncObject)
            {
                // True when at least one exclusion row links this automation to this tester
                // setting.
                return _dataContext.MATS_AutomationsNotForTester.Where(mats => (mats.MATS_AutomationNr == automationNr) && (mats.MATS_TesterSettingNr == testerSettingNr)).Count() > 0;
            }
        }
    }
}
