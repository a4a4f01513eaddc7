/*
 * Shows measurement results for a saved query chosen in a combo box, in a virtualized Xceed grid
 * that XceedDatagridVirtualization fills on demand from "View_Query". Changing the selection runs
 * LoadSelectedQuery, then LoadQueryDataGrid, which calls LoadFieldColumnNames and
 * LoadDataGridFilterSettings to restore the query's unit settings, column layout and auto-filter
 * values from the repository. These methods share state: the grid layout snapshot taken in the
 * constructor, the lazily created virtualization helper, and a loading flag that stops record
 * counting while filters are rebuilt. Buttons and the row context menu manage queries and open
 * graphs, reports, the grading overview and file import and export for the selected or filtered
 * rows. Reports and trend graphs are refused once the record count passes a fixed maximum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.Views;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses.Users;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;
using Xceed.Utils.Collections;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.MeasurementResultStats;
using WELRORA.SharedClasses;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.XceedDatagridExtensions;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlQueryScreen.xaml
	/// </summary>
	public partial class UserControlQueryScreen : UserControl, IUserControlWithAuthorisations
    {
        #region Private data members

        /// <summary>
        /// Holds the grid's settings as defined in XAML, captured in the constructor before any
        /// query changes them. It is the fallback layout for the NONE query, for queries with no
        /// stored settings, and the starting layout for newly inserted queries.
        /// </summary>
        SettingsRepository dbQueryInitial = new SettingsRepository();
        /// <summary>
        /// Statistics built by the last report or trend graph request; each request overwrites it.
        /// </summary>
        MeasurementResultStatistics measresultstats = null;
        /// <summary>
        /// Resolved from the "dgvcvs" resource on the first LoadQueryDataGrid call and reused
        /// afterwards.
        /// </summary>
        DataGridVirtualizingCollectionViewSource _dvs_query = null;
        /// <summary>
        /// Set while LoadDataGridFilterSettings clears and reapplies grouping and auto-filters; the
        /// item count handler does not update the record counter while it is true.
        /// </summary>
        bool loadingscreen = false;
        /// <summary>
        /// Items source for the query combo; LoadQuery always inserts the repository's NONE query
        /// at index 0, ahead of the stored queries.
        /// </summary>
        ObservableCollection<QUER_Queries> _queries = null;

        MachineParameters machineParameters = null;
        ITesterRepository repository = null;
        ITester _tester = null;
        /// <summary>
        /// Names of the columns whose auto-filter values were restored from the selected query;
        /// cleared on every reload and by the clear-filter button.
        /// </summary>
        List<string> filterkeys = new List<string>();
        /// <summary>
        /// Created by the first grid data event that finds it null, bound to "View_Query" and keyed
        /// on "MRES_PrimaryKey". Report, trend and grading handlers read its CurrentQuery, so they
        /// depend on the grid having queried data first.
        /// </summary>
        XceedDatagridVirtualization _dgvirtual = null;
        private SoftwareUserInterfaceAuthorisations softwareAuthorisations = null;
        string controldescription = CondorSigma.Resources.Query_screen;
        /// <summary>
        /// Report file used for measurement reports from this screen. It is initialised from the
        /// machine parameters on load and replaced when the user picks a file with
        /// ButtonSelectReport.
        /// </summary>
        string reportname = null;
        /// <summary>
        /// Upper row limit for reports and the grading overview, also used as the record counter's
        /// maximum.
        /// </summary>
        const int maxnumberofmeasurementresults = 5000;

        /// <summary>
        /// Created by the first item count query made outside loading and bound to
        /// stackRecordCounter. While it is null, CheckNumberOfRecords lets every request through.
        /// </summary>
        private RecordCounter queryRecordCounter;
        private IUserRightsEvaluator userRightsEvaluator = null;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Builds only the XAML content; the working constructor below chains to it, so the grid
        /// exists before the initial settings are captured.
        /// </summary>
        public UserControlQueryScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the tester and rights evaluator and reads the shared machine parameters and
        /// repository from App. Real work is deferred to the Loaded handler, so nothing is queried
        /// until the control is shown.
        /// </summary>
        public UserControlQueryScreen(ITester tester, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            _tester = tester;
            this.userRightsEvaluator = userRightsEvaluator;
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;

            // Must run after InitializeComponent, which the this() call guarantees, so the
            // snapshot holds the XAML-defined columns and not a query's layout.
            dbQuery.SaveUserSettings(dbQueryInitial, UserSettings.All);
            // Loaded can fire each time the control re-enters the visual tree. Each time the
            // parent tab is selected, the handler subscribes to UserChanged again and reloads the
            // query list, which resets the combo's items.
            Loaded += delegate(object s, RoutedEventArgs e)
            {
                try
                {
                    // Skips all loading when the hosting tab is not the selected one, so hidden
                    // tabs do not hit the database.
                    if (Utils.IsParentTabItemSelected(Parent))
                    {
                        reportname = machineParameters.MeasurementsReportName;
                        machineParameters.UserChanged += new EventHandler<UserChangedEventArgs>(MachineParameters_UserChanged);
                        // Shows or hides the report edit button according to the report library.
                        ButtonQueryEdit.Visibility = UtilsStimulsoftReports.IsReportEditorAllowed();
                        softwareAuthorisations = MainWindow.SoftwareAuthorisations;
                        if (softwareAuthorisations != null)
                        {
                            softwareAuthorisations.GetUserControlAuthorisations(this.Name);
                            // Applies the authorisations stored for this control's Name to its UI
                            // elements, including those listed by GetUIElementsWithAuthorizations.
                            UIAuthorisation.SetUIElementsWithAuthorisations(this, softwareAuthorisations.GetUserControlAuthorisations(this.Name));
                        }
                        // Fills the combo only; grid data is loaded when a query is selected.
                        LoadQuery();
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // A new delegate for the same instance method compares equal to the subscribed one, so
            // the removal below detaches the Loaded subscription.
            Unloaded += delegate(object s, RoutedEventArgs e)
            {
                try
                {
                    machineParameters.UserChanged -= new EventHandler<UserChangedEventArgs>(MachineParameters_UserChanged);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    try
                    {
                        // Runs in the finally block so the user's own units are restored even when
                        // unsubscribing throws, and the units of the last selected query are not
                        // left active for other screens.
                        SetUserUnits();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reactivates the current user's unit settings for the tester's active sensor assembly and
        /// culture, then syncs them to the repository. Does nothing when there is no current user,
        /// no tester, or the user has no unit settings.
        /// </summary>
        private void SetUserUnits()
        {
            User curuser = machineParameters.CurrentUser;
            if ((curuser != null) && (_tester != null))
            {
                UnitSettings userunits = curuser.UserUnitSettings;
                if (userunits != null)
                {
                    userunits.ActivateUnitSettings(_tester.CurrentlyActiveSensorAssembly, curuser.Culture, true);
                    repository.SyncUserUnits(curuser);
                }
            }
        }

        /// <summary>
        /// Chooses the units in which query values appear: the user's own when the query is flagged
        /// to use them, otherwise the unit settings stored with the query. When the query is not
        /// flagged and has no stored settings, whichever units are active stay in force.
        /// </summary>
        private void SetQueryUnits(QUER_Queries sel_query)
        {
            // if sel_query.QUER_UserUnitSettings, the user units are used for query.
            // Else the query uses the unitsettings of the query.
            if (sel_query.QUER_UserUnitSettings)
            {
                SetUserUnits();
                return;
            }
            User curuser = machineParameters.CurrentUser;
            if (sel_query.QUER_UnitSettings != null) 
            {
                UnitSettings unitsetting = repository.LoadUnitSettings(sel_query);
                if ((unitsetting != null) && (curuser != null))
                {
                    // Unlike SetUserUnits, this passes no sensor assembly and false as the last
                    // argument, and it skips activation when no user is logged in.
                    unitsetting.ActivateUnitSettings(null, curuser.Culture, false);
                    repository.SyncUserUnits(curuser);
                }
            }
        }
        
        /// <summary>
        /// Lists the elements that can be restricted by authorisation: the five query management
        /// buttons, plus the delete menu item, which is added separately with its own type name and
        /// description.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            List<UIAuthorisation> ret = UIAuthorisation.AddFrameworkElements(new List<FrameworkElement>() { ButtonChangeName, ButtonInsertQuery, ButtonCopyQuery, ButtonDeleteQuery, ButtonQuerySaveSettings }, this.Name, controldescription);
            ret.Add(new UIAuthorisation(this.Name, menuitemDelete.Name, controldescription, menuitemDelete.GetType().Name, CondorSigma.Resources.Delete_measurement_result));
            return ret;
        }

        /// <summary>
        /// Prepares the columns before settings are restored. It adds the unbound MEAS_Pict
        /// property once, then hides every form field column and re-titles those that match
        /// repository fields, making them available in the column chooser.
        /// </summary>
        private void LoadFieldColumnNames()
        {
            ObservableCollection<DataGridItemPropertyBase> itemcollection = _dvs_query.ItemProperties;
            var pictproperty = UtilsXceed.GetColumnProperty(typeof(bool), "MEAS_Pict", picture_QueryValue, null);
            //naive adding of the boolean property. Needs to be done because it is read from DB as string,
            // But needs to be a boolean. And the column is made within the variable _dvs_query that is read out from DB.
            if (pictproperty != null)
            {
                // The name check keeps repeated reloads from adding a second MEAS_Pict property to
                // the same collection.
                if (itemcollection.FirstOrDefault(i => i.Name == pictproperty.Name) == null) 
                {
                    itemcollection.Add(pictproperty);
                }
            }
            List<FIELD_Fields> fields = repository.GetAllFields();
            
            List<ColumnBase> columns = dbQuery.Columns.ToList();
            //hide all columns that have a formfieldNN
            foreach (var f in columns)
            {
                // Contains is used rather than equality, so any field name holding "FormField" is
                // hidden and dropped from the chooser.
                if (f.FieldName.Contains("FormField"))
                {
                    f.Visible = false;
                    f.ShowInColumnChooser = false;
                }
            }
            //show each column that has a form.
            int index = 0;
            // Fields map to columns by their position in the repository list, starting at one and
            // padded to two digits. The third field, for example, names "FormField03"; a hundredth
            // would give "FormField100". Only the chooser flag is set here, so the columns stay
            // hidden until the restored visibilities or the user show them.
            foreach (var fld in fields)
            {
                index++;
                string fieldname = "FormField" + index.ToString("00");
                ColumnBase col = columns.Find(f => f.FieldName == fieldname);

                if (col != null)
                {
                    col.Title = fld.FIELD_Name;
                    col.ShowInColumnChooser = true;
                }
            }            
        }

        /// <summary>
        /// The dbQuery.LoadUserSettings( ) sometimes does not load the autofilters,
        /// so they are forcibly set here.
        /// Since Also Columns might dissapear, check their visibility and set the
        /// CalculateDistinctValues to false if they are not visible, so the query is not slow antmore
        /// (a query the distinct values still is done on hidden columns when loading from DB)
        /// And set CalculatedDistinctValues = true (should be the default ) when visible.
        /// </summary>
        private void EnforceLoadingFormFieldDataForVisibleFields()
        {

            // Uses the same position-based FormFieldNN naming as LoadFieldColumnNames. It must run
            // after ColumnVisibilities has been restored, because each column's Visible flag
            // decides whether distinct values and auto-filtering are turned on for it.
            List<FIELD_Fields> fields = repository.GetAllFields();
            List<DataGridItemPropertyBase> itemcollection = _dvs_query.ItemProperties.ToList();
            List<ColumnBase> columns = dbQuery.Columns.ToList();
            int index = 0;
            foreach (var fld in fields)
            {
                index++;
                string fieldname = "FormField" + index.ToString("00");
                ColumnBase col = columns.Find(f => f.FieldName == fieldname);
                DataGridItemPropertyBase itemprop = itemcollection.Find(i => i.Name == fieldname);
                
                // A field whose column is missing or hidden has distinct values and auto-filtering
                // turned off. With fields A and B where only FormField02 is visible, for example,
                // FormField01 is switched off and FormField02 is switched on.
                if ((col == null) || (!col.Visible))
                {
                    //instruct the Datagrid not to calculate the distinct values for this itemproperty if the columns is invisible.
                    if (itemprop != null)
                    {
                        itemprop.CalculateDistinctValues = false;
                        if (col != null)
                            col.AllowAutoFilter = false;
                    }
                }
                else
                {
                    if (itemprop != null)
                    {
                        itemprop.CalculateDistinctValues = true;
                        col.AllowAutoFilter = true;

                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo list on each call: a null result from the repository becomes an empty
        /// list, and the NONE query is inserted first, so the list is never empty.
        /// </summary>
        void LoadQuery()
        {
            Utils45.LogFunctionCall(this, "LoadQuery");
            try
            {
                List<QUER_Queries> queries = repository.GetAllQueries();
                if (queries == null)
                    _queries = new ObservableCollection<QUER_Queries>();
                else
                    _queries = new ObservableCollection<QUER_Queries>(queries);
                _queries.Insert(0, repository.GetNoneQuery());
                // Assigning a new collection as DataContext replaces the combo's items rather than
                // merging them.
                comboQueries.DataContext = _queries;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the selected query into the grid. Column preparation and restoring the filter
        /// settings happen inside one deferred refresh between BeginInit and EndInit, so the view
        /// re-queries once when both are done.
        /// </summary>
        void LoadQueryDataGrid()
        {
            Utils45.LogFunctionCall(this, "LoadQueryDataGrid");
            if (_dvs_query == null)
                _dvs_query = FindResource("dgvcvs") as DataGridVirtualizingCollectionViewSource;

            Stopwatch stopwatch = new Stopwatch();
            dbQuery.BeginInit();
            SettingsRepository r = null;
            try
            {
                if (_dvs_query != null)
                {
                    stopwatch.Start();
                    // Disposing the deferral at the end of the using block triggers the single
                    // refresh after columns and filters are in place.
                    using (var d = _dvs_query.DeferRefresh())
                    {
                        LoadFieldColumnNames();
                        r = LoadDataGridFilterSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // EndInit runs in finally so the grid is never left in initialisation, even when
                // loading throws.
                dbQuery.EndInit();

                // Card widths and group descriptions are applied only after EndInit, and only when
                // LoadDataGridFilterSettings returned settings. It returns null for the NONE
                // query, when no virtualizing view exists, or on failure.
                if (r != null)
                {
                    dbQuery.LoadUserSettings(r, UserSettings.CardWidths);
                    dbQuery.LoadUserSettings(r, UserSettings.GroupDescriptions);
                }

                stopwatch.Stop();
                Trace.WriteLine("Total load: " + stopwatch.ElapsedMilliseconds);
                // The grid and its toolbar are made visible even after a failed load, undoing the
                // collapse done for the NONE query.
                stackDataGridControls.Visibility = Visibility.Visible;
                dbQuery.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the query edit dialog modally over this window. Callers then read the edited
        /// query, for example the insert handler, which checks the name it was given.
        /// </summary>
        void LoadQueryWindow(QUER_Queries query)
        {
            Utils45.LogFunctionCall(this, "LoadQueryWindow");
            User curuser = machineParameters.CurrentUser;
            UnitSettings curunits = null;
            if (curuser != null)
                curunits = curuser.UserUnitSettings;
            WindowQuery window = new WindowQuery(Window.GetWindow(this), repository, query);
            window.ShowInTaskbar = false;
            window.ShowDialog();
        }

        /// <summary>
        /// 1. Persisting the BaseLine to storage.
        /// - Save the filter when the Save settings is clicked.
        /// - float columns are recognised as string by Xceed.
        /// </summary>
        void SaveDataGridFilterSettings()
        {
            Utils45.LogFunctionCall(this, "SaveDataGridFilterSettings");
            try
            {
                // Only a stored query, one with a number above zero, can hold settings; with the
                // NONE query selected, nothing is saved and no message appears.
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if ((query != null) && (query.QUER_QueryNr > 0))
                {
                    DataGridFilterSettings setting = new DataGridFilterSettings();
                    var r = new SettingsRepository();
                    // Captures the full current grid layout into a fresh repository, which becomes
                    // the saved baseline for this query.
                    dbQuery.SaveUserSettings(r, UserSettings.All);
                    setting.settingsrepository = r;
                    DataGridVirtualizingCollectionView view = dbQuery.ItemsSource as DataGridVirtualizingCollectionView;
                    if (view != null)
                    {
                        var myDictionary = new List<KeyValuePair<string, IList>>();
                        // Only columns that currently have auto-filter values selected are kept;
                        // if none have any, the filter key list is not assigned at all.
                        foreach (var key in view.AutoFilterValues.Keys )
                        {
                            IList col = new List<string>();
                            view.AutoFilterValues.TryGetValue(key, out col);
                            if ((col != null) && (col.Count > 0))
                            {
                                KeyValuePair<string, IList> kv = new KeyValuePair<string, IList>(key, col);
                                myDictionary.Add(kv);
                            }
                        }

                        if (myDictionary.Count > 0)
                        {
                            setting.filterkeys = myDictionary;
                        }
                        // The repository returns the saved query, which replaces the local
                        // reference; the confirmation below appears only when the grid has a
                        // virtualizing view.
                        query = repository.SaveQueryDataGridFilterSettings(query, setting);
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Settings_and_filter_for_the_query_datagrid_are_saved_in_the_currently_selected_query, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Applies the selected query's units and stored grid settings, and returns the settings
        /// repository so LoadQueryDataGrid can apply card widths and grouping after EndInit.
        /// Returns null for the NONE query, when no virtualizing view is bound, or when loading
        /// fails.
        /// </summary>
        SettingsRepository LoadDataGridFilterSettings()
        {
            Utils45.LogFunctionCall(this, "LoadDataGridFilterSettings");
            User curuser = machineParameters.CurrentUser;
            SettingsRepository sr = null;
            try
            {
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if (query != null)
                {
                    // Units are set before the query number check, so the NONE query also switches
                    // the active units.
                    SetQueryUnits(query);
                    if (query.QUER_QueryNr > 0)
                    {
                        try
                        {
                            DataGridVirtualizingCollectionView view = dbQuery.ItemsSource as DataGridVirtualizingCollectionView;
                            if (view != null)
                            {
                                // The flag stays set while grouping and all auto-filters are
                                // cleared and the saved ones reapplied, so intermediate item
                                // counts do not update the record counter.
                                loadingscreen = true;
                                view.GroupDescriptions.Clear();

                                ICollection<string> keys = view.AutoFilterValues.Keys;
                                if (keys != null)
                                {
                                    foreach (string key in keys)
                                    {
                                        view.AutoFilterValues[key].Clear();
                                    }
                                }
                                filterkeys.Clear();
                                var setting = repository.LoadQueryDataGridFilterSettings(query);
                                // With no stored settings, the grid returns to the XAML snapshot.
                                // That layout is captured into a new settings object so the steps
                                // below treat it as if it had been stored; nothing is written to
                                // the database here.
                                if (setting == null)
                                { 
                                    // if there is no filter created in the db yet, just set the filters in the grid to the initial 
                                    // configuration set in UserControlStartupScreen.xaml
                                    dbQuery.LoadUserSettings(dbQueryInitial, UserSettings.All);

                                    setting = new DataGridFilterSettings();
                                    dbQuery.SaveUserSettings(setting.settingsrepository, UserSettings.All);
                                }

                                loadingscreen = false;

                                loadingscreen = true;
                                sr = setting.settingsrepository;
                                if (sr != null)
                                {
                                    try
                                    {
                                        if (setting.filterkeys != null)
                                        {
                                            // Every stored key is remembered in filterkeys, even
                                            // when the grid has no matching item property and its
                                            // values are therefore skipped.
                                            foreach (var keypair in setting.filterkeys)
                                            {
                                                filterkeys.Add(keypair.Key);
                                                Trace.WriteLine("!======>>>add column name : " + keypair.Key);
                                                foreach (var val in keypair.Value)
                                                {
                                                    DataGridItemPropertyBase prop = view.ItemProperties.FirstOrDefault(p => p.Name == keypair.Key);
                                                    if (prop != null)
                                                    {
                                                        // Stored values are converted to the property's
                                                        // DataType so they match the grid's distinct values.
                                                        // A stored "12" for an int? column, for example,
                                                        // becomes 12. Values for types not listed here, such
                                                        // as DateTime or float, are not reapplied.
                                                        if ((prop.DataType == typeof(int)) || (prop.DataType == typeof(int?)))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(Convert.ToInt32(val));
                                                        }
                                                        else if ((prop.DataType == typeof(byte)) || (prop.DataType == typeof(byte?)))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(Convert.ToByte(val));
                                                        }
                                                        else if ((prop.DataType == typeof(long)) || (prop.DataType == typeof(long?)))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(Convert.ToInt64(val));
                                                        }
                                                        else if ((prop.DataType == typeof(bool)) || (prop.DataType == typeof(bool?)))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(Convert.ToBoolean(val));
                                                        }
                                                        else if ((prop.DataType == typeof(double)) || (prop.DataType == typeof(double?)))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(Convert.ToDouble(val));
                                                        }
                                                        else if (prop.DataType == typeof(string))
                                                        {
                                                            view.AutoFilterValues[keypair.Key].Add(val.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        
                                        // The order matters: visibilities must be in place before
                                        // EnforceLoadingFormFieldDataForVisibleFields reads them.
                                        // Card widths and group descriptions are left to the
                                        // caller, which applies them after EndInit.
                                        dbQuery.LoadUserSettings(sr, UserSettings.FixedColumnCount);
                                        dbQuery.LoadUserSettings(sr, UserSettings.ColumnPositions);
                                        dbQuery.LoadUserSettings(sr, UserSettings.ColumnVisibilities);
                                        dbQuery.LoadUserSettings(sr, UserSettings.ColumnWidths);
                                        dbQuery.LoadUserSettings(sr, UserSettings.SortDescriptions);
                                        
                                        EnforceLoadingFormFieldDataForVisibleFields();

                                        dbQuery.LoadUserSettings(sr, UserSettings.None);

                                    }
                                    catch (Exception e)
                                    {
                                        Utils.HandleException(e);
                                    }
                                }
                                loadingscreen = false;
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            return sr;
        }

        /// <summary>
        /// A null selection or the NONE query (number 0) restores the initial column visibilities
        /// and collapses the grid and toolbar. Any other query reloads the grid under a wait
        /// cursor.
        /// </summary>
        void LoadSelectedQuery(QUER_Queries query)
        {
            try
            {
                if ((query == null) || (query.QUER_QueryNr == 0))  // NONE
                {
                    dbQuery.LoadUserSettings(dbQueryInitial, UserSettings.ColumnVisibilities);
                    dbQuery.Visibility = Visibility.Collapsed;
                    stackDataGridControls.Visibility = Visibility.Collapsed;
                }
                else  // normal query
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    LoadQueryDataGrid();
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion

        #region Private event handlers

        private void comboQueries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selection changes raised before the combo has loaded are ignored, so no grid
                // load happens during startup.
                if (comboQueries.IsLoaded)
                {
                    QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                    Utils45.OperatorLogSend(this, "comboQueries_SelectionChanged");
                    LoadSelectedQuery(query);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
        {
            // The reload is queued through QueueInvoke rather than run inline, so the grid picks
            // up the new user's units and settings after the change.
            this.QueueInvoke(delegate
            {
                try
                {
                    LoadQueryDataGrid();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }

        /// <summary>
        /// Computes the unbound MEAS_Pict value for each row: true when PictureDir holds at least
        /// one file matching the picture pattern for the row's sample and measurement numbers. It
        /// runs once per row queried, so each row costs a directory scan.
        /// </summary>
        private void picture_QueryValue(object sender, DataGridItemPropertyQueryValueEventArgs e)
        {
            DataGridUnboundItemProperty property = sender as DataGridUnboundItemProperty;

            // Set before the try, so any failure leaves the row marked as having no pictures.
            e.Value = false;

            try
            {
                if (property != null)
                {
                    DataRowView rw = e.Item as DataRowView;
                    if (rw != null)
                    {
                        object oSampnr = rw["SAMP_SampNr"];
                        object oMeasnr = rw["MEAS_MeasurementNr"];
                       
                        // A database null arrives as DBNull rather than null, so it passes this
                        // check; the int cast then throws, the exception is handled, and the value
                        // stays false.
                        if ((oSampnr != null) && (oMeasnr != null))
                        {
                            int Sampnr = (int)oSampnr;
                            int Measnr = (int)oMeasnr;
                            string[] files = Directory.GetFiles(App.MachineParameters.PictureDir, BaseMeasurement.MeasurementPicturesPattern(Sampnr, Measnr));
                            if ((files != null) && (files.Length > 0))
                            {
                                e.Value = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonChangeName_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonChangeName_Click");
            try
            {
                // Only stored queries can be renamed; for the NONE query a warning naming it
                // appears instead.
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if (query != null)
                {
                    if (query.QUER_QueryNr > 0)
                    {
                        LoadQueryWindow(query);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(CondorSigma.Resources.F1_The_name_for_the_empty_query_can_not_be_changed,query.QUER_QueryName), CondorSigma.Resources.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonInsertQuery_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonInsertQuery_Click");
            try
            {
                // The repository creates the query record before the dialog opens. An empty name
                // after the dialog counts as cancelled, and the record is deleted again.
                QUER_Queries query = repository.InsertQuery();
                if (query != null)
                {
                    LoadQueryWindow(query);
                    if (query.QUER_QueryName != "") // Entry accepted
                    {
                        // An accepted query gets the XAML snapshot as its first stored layout,
                        // with no filter keys. Adding it to the list and selecting it raises
                        // SelectionChanged, which loads it into the grid.
                        DataGridFilterSettings setting = new DataGridFilterSettings();
                        setting.settingsrepository = dbQueryInitial;
                        setting.filterkeys = null; // set the filtersettings to null, since not all settings are known. 
                        query = repository.SaveQueryDataGridFilterSettings(query, setting); // save the initial easy settings in database.
                        _queries.Add(query);
                        comboQueries.SelectedIndex = _queries.IndexOf(query);
                    }
                    else
                    {
                        repository.DeleteQuery(query);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonCopyQuery_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCopyQuery_Click");
            try
            {
                // The repository makes the copy, the edit dialog opens for it, and the copy is
                // added and selected whatever the dialog outcome. The NONE query cannot be copied.
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if (query != null)
                {
                    if (query.QUER_QueryNr > 0)
                    {
                        QUER_Queries newQuery = repository.CopyQuery(query);
                        if (newQuery != null)
                        {
                            LoadQueryWindow(newQuery);
                            _queries.Add(newQuery);
                            comboQueries.SelectedIndex = _queries.IndexOf(newQuery);
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format(CondorSigma.Resources.F1_The_empty_query_can_not_be_copied, query.QUER_QueryName), CondorSigma.Resources.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonDeleteQuery_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonDeleteQuery_Click");
            try
            {
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if (query != null)
                {
                    if (query.QUER_QueryNr > 0)
                    {
                        // The confirmation defaults to No. Only Yes deletes the record from the
                        // repository and the list.
                        if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.The_query_with_the_name_x_will_be_deleted_etc, query.QUER_QueryName), CondorSigma.Resources.Title_delete_query, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false) == MessageBoxResult.Yes)
                        {
                            int index = comboQueries.SelectedIndex;
                            repository.DeleteQuery(query);
                            _queries.Remove(query);
                            // Selection moves to the entry just above the deleted one. Deleting
                            // the query at index 3 selects index 2, for example; with the NONE
                            // entry at index 0, a stored query sits at index 1 or higher, so the
                            // result is at least 0.
                            comboQueries.SelectedIndex = index - 1;
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format(CondorSigma.Resources.F1_The_empty_query_can_not_be_deleted, query.QUER_QueryName), CondorSigma.Resources.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSaveSettings_Click");
            try
            {
                // Saves the current layout and filters into the selected query through
                // SaveDataGridFilterSettings.
                SaveDataGridFilterSettings();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonUnitSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonUnitSettings_Click");
            try
            {
                // Opens the unit dialog for the selected query, seeded with the user's own units
                // when someone is logged in. Only an OK result reloads the query, so the new units
                // take effect; for the NONE query that reload just hides the grid again.
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                if (query != null)
                {
                    UnitSettings curunits = null;
                    User curuser = machineParameters.CurrentUser;
                    if (curuser != null)
                    {
                        curunits = curuser.UserUnitSettings;
                    }
                    WindowQueryUnitSettings window = new WindowQueryUnitSettings(Window.GetWindow(this), repository, query, curunits);
                    bool? result = window.ShowDialog();
                    if ((result.HasValue) && (result.Value))
                    {
                        LoadSelectedQuery(query);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonClearFilter_Click");
            try
            {
                DataGridVirtualizingCollectionView view = dbQuery.ItemsSource as DataGridVirtualizingCollectionView;
                if (view != null)
                {
                    // Grouping is cleared first; every auto-filter list is then emptied inside one
                    // deferred refresh, so the view re-queries once. Nothing is saved, so
                    // reselecting the query restores its stored filters.
                    view.GroupDescriptions.Clear();
                    using (view.DeferRefresh())
                    {
                        ICollection<string> keys = view.AutoFilterValues.Keys;
                        if (keys != null)
                        {
                            foreach (string key in keys)
                            {
                                view.AutoFilterValues[key].Clear();
                            }
                        }
                    }

                    filterkeys.Clear();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Create measurementresult statistics.
        /// </summary>
        MeasurementResultStatistics CreateMeasurementResultStatisticsForQuery(IMethod curmethodsetting, DataRowView[] allQueryData)
        {
            try
            {
                if (curmethodsetting != null)
                {
                    MeasurementResultStatistics results = new MeasurementResultStatistics();
                    // The flag passed to InitQueryResultStatistics is true whenever the grid has
                    // at least one group level description. The method returns null when no method
                    // setting is given or when building the statistics throws.
                    if (dbQuery.GroupLevelDescriptions.Count() > 0)
                    {
                        results.InitQueryResultStatistics(dbQuery, allQueryData, true, curmethodsetting);
                    }
                    else
                    {
                        results.InitQueryResultStatistics(dbQuery, allQueryData, false, curmethodsetting);
                    }
                    return results;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Resolves the measurement method for the selected row. With no method history number, it
        /// falls back to the sensor serial number, then the sensor setting, then that sensor's
        /// calibration method. Otherwise it reads the history, then the method by number, and uses
        /// the history itself when the method no longer exists. Returns null when any link is
        /// missing.
        /// </summary>
        IMethod GetMethodSettingForCurrentlySelectedRecord()
        {
            IMethod curmethodsetting = null;

            try
            {
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    object oMethodhistorynr = rw["MHIS_MethodHistoryNr"];
                    // The column value is DBNull.Value for a database null, which is why the type
                    // is compared instead of testing for null.
                    if ((oMethodhistorynr.GetType() == typeof(DBNull)))
                    {
                        object oSensorSerialNr = rw["SHIS_SensorSerialNr"];
                        if (oSensorSerialNr.GetType() != typeof(DBNull))
                        {
                            SSET_SensorSetting sensset = repository.GetSensorSettingFromSerialNumber((string)oSensorSerialNr);
                            if (sensset != null)
                            {
                                CalibrationMeasurements calmeas = repository.GetCalibrationMeasurementsFromSensorSetting(sensset);
                                if (calmeas != null)
                                {
                                    curmethodsetting = calmeas.calibrationmethod;
                                }
                            }
                        }
                    }
                    else
                    {
                        MHIS_MethodHistory methodhis = repository.TryGetMethodHistoryFromHistorynr((int)oMethodhistorynr);
                        if (methodhis != null)
                        {
                            METH_Methods meth = repository.TryGetMethodByNumber(methodhis.MHIS_MethodNr);
                            if (meth != null)
                            {
                                curmethodsetting = repository.GetMethodSetting(meth);
                            }
                            else
                            {
                                curmethodsetting = repository.GetMethodSetting(methodhis);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            return curmethodsetting;
        }

        /// <summary>
        /// Loads SPC parameters for the selected row's method and form. A missing form number
        /// counts as 0, and a missing method number gives null.
        /// </summary>
        SPCParametersForStatistics GetSPCParametersForStatisticsForCurrentlySelectedRecord()
        {
            SPCParametersForStatistics curspcparameters = null;

            try
            {
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    object oMethodnr = rw["MHIS_MethodNr"];
                    object oFormnr = rw["FORM_FormNr"];

                    // For example, method 7 with a DBNull form looks up the method-form settings
                    // for (7, 0).
                    if (oMethodnr.GetType() != typeof(DBNull))
                    {
                        int Methodnr = (int)oMethodnr;
                        int formnr = 0;
                        if (oFormnr.GetType() != typeof(DBNull))
                        {
                            formnr = (int)oFormnr;
                        }
                        MEFO_MethodFormSettings methodformsetting = repository.GetMethodFormSettings(Methodnr, formnr);
                        if (methodformsetting != null)
                        {
                            curspcparameters = repository.LoadSPCParametersForStatistics(methodformsetting);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            return curspcparameters;
        }

        /// <summary>
        /// Get the result type from the measurement result currently selected.
        /// </summary>
        TestResultType GetResultTypeForCurrentlySelectedRecord()
        {
            // Stays ALL when no row is selected or the conversion fails.
            TestResultType curresulttype = TestResultType.ALL;

            try
            {
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    // The column value is converted to int, narrowed to byte, then cast to the
                    // enum, so the enum is read from a byte-sized value.
                    curresulttype = (TestResultType)((byte)Convert.ToInt32(rw["MRES_ResultNr"]));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            return curresulttype;
        }

        /// <summary>
        /// Builds a measurements report for every record of the current query and prints, edits or
        /// exports it. It stops early when the record counter is over its limit, when no method can
        /// be resolved for the focused row, or when the query holds more than the fixed maximum of
        /// rows.
        /// </summary>
        void ShowReport(ENReportModes reportMode)
        {
            if (!CheckNumberOfRecords())
                return;

            string oldreportname = machineParameters.MeasurementsReportName;
            try
            {
                // Per-row lookups below use the selected row, so the first row is selected when
                // none is.
                if (dbQuery.SelectedIndex == -1)
                {
                    dbQuery.SelectedIndex = 0;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;
                
                if (query != null)
                {
                    // Create and fill all data to print/view/export
                    IMethod methodsetting = GetMethodSettingForCurrentlySelectedRecord();
                    SPCParametersForStatistics spcparameters = GetSPCParametersForStatisticsForCurrentlySelectedRecord();
                    
                    if (methodsetting != null)
                    {
                        // Create the report
                        if (reportname != machineParameters.MeasurementsReportName) 
                            // if the report names are unequal, a report is selected since the query screen loaded.
                        {
                            machineParameters.MeasurementsReportName = reportname;
                        }
                        User curuser = machineParameters.CurrentUser;
                        CultureInfo uiculture = CultureInfo.InvariantCulture;
                        if (curuser != null)
                        {
                            uiculture = curuser.UICulture;
                        }

                        DataRowView[] allQueryData = repository.GetAllRecordsForQuery(_dgvirtual.CurrentQuery);
                        if (allQueryData != null)
                        {
                            // The full query is fetched again here, and its size is checked
                            // independently of the record counter. With 5001 rows, for example, a
                            // warning appears and no report is built.
                            if (allQueryData.Count() > maxnumberofmeasurementresults)
                            {
                                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format("Number of measurement results in query is above {0}. Please filter the data further.", maxnumberofmeasurementresults), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK,false);
                            }
                            else
                            {
                                measresultstats = CreateMeasurementResultStatisticsForQuery(methodsetting, allQueryData);
                                PrintMeasurementsReport printmeasurements = new PrintMeasurementsReport(Window.GetWindow(this), repository, uiculture, machineParameters.ReportDir, allQueryData, methodsetting, measresultstats, spcparameters);
                                if (printmeasurements != null)
                                {
                                    if (reportMode == ENReportModes.Edit)
                                    {
                                        // The wait cursor is cleared before the editor opens,
                                        // because the editor is interactive; print and export keep
                                        // it until the finally block.
                                        Mouse.OverrideCursor = null;
                                        printmeasurements.LoadReportEditor();
                                    }
                                    else if (reportMode == ENReportModes.Print)
                                    {
                                        printmeasurements.LoadPrinterPreview();
                                    }
                                    else //export
                                    {
                                        printmeasurements.Export();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                machineParameters.MeasurementsReportName = oldreportname;
            }
        }

        /// <summary>
        /// Allows the action when the counter has not been created yet, or when the current count
        /// is at or under the maximum. With a maximum of 5000, a count of 5000 passes and 5001
        /// shows the limit message and returns false.
        /// </summary>
        bool CheckNumberOfRecords()
        {
            if (queryRecordCounter == null)
            {
                return true;
            }
            if (queryRecordCounter.CurrentRecords <= queryRecordCounter.MaximumRecords)
                return true;

            Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.Query_F2_max_nr_of_selectable_records_exceeded, queryRecordCounter.CurrentRecords, queryRecordCounter.MaximumRecords), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
            return false;
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            // Print, edit and export share ShowReport and differ only in the mode passed.
            ShowReport(ENReportModes.Print);
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            ShowReport(ENReportModes.Edit);
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonExport_Click");
            ShowReport(ENReportModes.Export);
            // The progress message is sent after ShowReport returns, whatever its outcome.
            Utils.ReportProgress("Export succeeded");
        }

        private void menuitemForceGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemForceGraph_Click");
            try
            {
                // Get measurement from selected row
                MEAS_Measurements curmeas = null;
                // Shows the force graph for the focused row. The row's measurement, method and
                // result type are resolved, and the window is opened modeless so the query screen
                // stays usable.
                METH_Methods curmethod = null;
                TestResultType curresultval = TestResultType.ALL;
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    // As elsewhere, a database null is DBNull and not null; an int cast on one
                    // throws, and the exception is handled before any window opens.
                    if ((rw["SAMP_SampNr"] != null) && (rw["MEAS_MeasurementNr"] != null) && (rw["MRES_ResultNr"] != null) && (rw["MHIS_MethodNr"] != null))
                    {
                        curmeas = repository.GetMeasurement((int)rw["SAMP_SampNr"], (int)rw["MEAS_MeasurementNr"]);
                        curmethod = repository.TryGetMethodByNumber((int)rw["MHIS_MethodNr"]);
                        if (curmeas != null)
                        {
                            curresultval = (TestResultType)((byte)Convert.ToInt32(rw["MRES_ResultNr"]));
                        }
                    }
                }
                if (curmeas != null)
                {
                    List<MEAS_Measurements> extrameaslist = null;
                    // With one row selected the extra list stays null. With several, every
                    // selected row's measurement, the focused one included, is loaded as an
                    // overlay.
                    if (dbQuery.SelectedItems.Count > 1)
                    {
                        foreach (object oRow in dbQuery.SelectedItems)
                        {
                            DataRowView squareitems = oRow as DataRowView;
                            if (squareitems != null)
                            {
                                if ((squareitems["SAMP_SampNr"] != null) && (squareitems["MEAS_MeasurementNr"] != null) && (squareitems["MRES_ResultNr"] != null))
                                {
                                    MEAS_Measurements extrameas = repository.GetMeasurement((int)squareitems["SAMP_SampNr"], (int)squareitems["MEAS_MeasurementNr"]);
                                    if (extrameas != null)
                                    {
                                        if (extrameaslist == null)
                                            extrameaslist = new List<MEAS_Measurements>();
                                        extrameaslist.Add(extrameas);
                                    }
                                }
                            }

                        }
                    }

                    // The last constructor argument is true here and false in the hysteresis
                    // handler, and only this graph calls ShowDefaultButtons.
                    UserControlHysteresisGraph uc = new UserControlHysteresisGraph(extrameaslist, curmeas, curmethod, curresultval, MeasurementGraphOutput.UFS, true, true);
                    // Show the screen force-graph without the Zeropoint-axis
                    uc.ShowDefaultButtons();
                    WindowLargeGraph window = new WindowLargeGraph(uc);
                    window.Owner = Window.GetWindow(this);
                    window.ShowInTaskbar = true;
                    window.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same lookup and multi-selection logic as the force graph, but opens the hysteresis graph
        /// control with its last flag false and without the default buttons.
        /// </summary>
        private void menuitemHysteresisGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemHysteresisGraph_Click");
            try
            {
                // Get measurement from selected row
                MEAS_Measurements curmeas = null;
                METH_Methods curmethod = null;
                TestResultType curresultval = TestResultType.ALL;
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    if ((rw["SAMP_SampNr"] != null) && (rw["MEAS_MeasurementNr"] != null) && (rw["MRES_ResultNr"] != null) && (rw["MHIS_MethodNr"] != null))
                    {
                        curmeas = repository.GetMeasurement((int)rw["SAMP_SampNr"], (int)rw["MEAS_MeasurementNr"]);
                        curmethod = repository.TryGetMethodByNumber((int)rw["MHIS_MethodNr"]);
                        if (curmeas != null)
                        {
                            curresultval = (TestResultType)((byte)Convert.ToInt32(rw["MRES_ResultNr"]));
                        }
                    }
                }
                if (curmeas != null)
                {
                    List<MEAS_Measurements> extrameaslist = null;
                    if (dbQuery.SelectedItems.Count > 1)
                    {
                        foreach (object oRow in dbQuery.SelectedItems)
                        {
                            DataRowView squareitems = oRow as DataRowView;
                            if (squareitems != null)
                            {
                                if ((squareitems["SAMP_SampNr"] != null) && (squareitems["MEAS_MeasurementNr"] != null) && (squareitems["MRES_ResultNr"] != null))
                                {
                                    MEAS_Measurements extrameas = repository.GetMeasurement((int)squareitems["SAMP_SampNr"], (int)squareitems["MEAS_MeasurementNr"]);
                                    if (extrameas != null)
                                    {
                                        if (extrameaslist == null) 
                                            extrameaslist = new List<MEAS_Measurements>();
                                        extrameaslist.Add(extrameas);
                                    }
                                }
                            }

                        }
                    }
                    
                    // Show the screen square wave without the Zeropoint-axis
                    WindowLargeGraph window = new WindowLargeGraph(new UserControlHysteresisGraph(extrameaslist, curmeas, curmethod, curresultval, MeasurementGraphOutput.UFS, true, false));
                    window.Owner = Window.GetWindow(this);
                    window.ShowInTaskbar = true;
                    window.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemMeasurementPictures_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemMeasurementPictures_Click");
            try
            {
                // Opens a modeless picture viewer for the focused row's measurement; nothing opens
                // when the row or measurement cannot be resolved.
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    if ((rw["SAMP_SampNr"] != null) && (rw["MEAS_MeasurementNr"] != null) && (rw["MRES_ResultNr"] != null))
                    {
                        MEAS_Measurements curmeas = repository.GetMeasurement((int)rw["SAMP_SampNr"], (int)rw["MEAS_MeasurementNr"]);
                        if (curmeas != null)
                        {
                            WindowLargeGraph window = new WindowLargeGraph(new UserControlMeasurementImages(curmeas, null, null, false));
                            window.Owner = Window.GetWindow(this);
                            window.ShowInTaskbar = true;
                            window.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemTrendGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemTrendGraph_Click");
            // Guarded by the record counter only; unlike ShowReport, the fetched rows are not
            // compared with the fixed maximum before statistics are built.
            if(CheckNumberOfRecords())
            {
                Cursor oldcursor = Cursor;
                try
                {
                    // The wait cursor is set on this control rather than through
                    // Mouse.OverrideCursor. It is reset just before the window shows, and again in
                    // finally for every other exit path.
                    Cursor = Cursors.Wait;
                    QUER_Queries query = comboQueries.SelectedItem as QUER_Queries;                    
                    if (query != null)
                    {
                        IMethod methodsetting = GetMethodSettingForCurrentlySelectedRecord();
                        TestResultType resulttype = GetResultTypeForCurrentlySelectedRecord();
                        SPCParametersForStatistics spcparameters = GetSPCParametersForStatisticsForCurrentlySelectedRecord();
                        if (methodsetting != null)
                        {
                            User curuser = machineParameters.CurrentUser;
                            CultureInfo uiculture = CultureInfo.InvariantCulture;
                            if (curuser != null)
                            {
                                uiculture = curuser.UICulture;
                            }

                            DataRowView[] allQueryData = repository.GetAllRecordsForQuery(_dgvirtual.CurrentQuery);
                            if (allQueryData != null)
                            {
                                measresultstats = CreateMeasurementResultStatisticsForQuery(methodsetting, allQueryData);

                                if (measresultstats != null)
                                {
                                    // Statistics, method, SPC parameters and the focused row's
                                    // result type go to the trend graph window, which opens
                                    // modeless.
                                    WindowTrendGraph window = new WindowTrendGraph(measresultstats, methodsetting, spcparameters, resulttype);
                                    window.Owner = Window.GetWindow(this);
                                    window.ShowInTaskbar = true;
                                    Cursor = oldcursor; // reset cursor
                                    window.Show();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    Cursor = oldcursor;
                }
            }
        }

        private void menuitemMethodSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemMethodSettings_Click");
            try
            {
                DataRowView rw = dbQuery.SelectedItem as DataRowView;
                if (rw != null)
                {
                    // A DBNull value is not an int, so rows without method history take the second
                    // branch. That branch reads the measurement details from the results directory
                    // and shows the method stored with the measurement, passing the rights
                    // evaluator.
                    if ((rw["MHIS_MethodHistoryNr"] is int) && (rw["MHIS_MethodNr"] is int))
                    {
                        if (repository != null)
                        {
                            METH_Methods method = repository.TryGetMethodByNumber((int)rw["MHIS_MethodNr"]);
                            if (method != null)
                            {
                                IMethod curmethodsetting = repository.GetMethodSetting(method);
                                if (curmethodsetting != null)
                                {
                                    // Shows the stored method at the row's history number in a
                                    // modal dialog.
                                    WindowMethodSettings window = new WindowMethodSettings(Window.GetWindow(this), method, true, null, null, (int)rw["MHIS_MethodHistoryNr"], 1, false, false);
                                    window.ShowInTaskbar = false;
                                    window.ShowDialog();
                                }
                            }
                        }
                    }
                    else if (rw["SAMP_SampNr"] != null)
                    {
                        MEAS_Measurements measurement = repository.GetMeasurement((int)rw["SAMP_SampNr"], (int)rw["MEAS_MeasurementNr"]);
                        if (measurement != null)
                        {
                            IMeasurement readmeasurement = repository.MeasurementReadDetails(App.MachineParameters.ResultsDir, measurement);
                            if (readmeasurement != null)
                            {
                                IMethod curmethodsetting = readmeasurement.Method;
                                if (curmethodsetting != null)
                                {
                                    WindowMethodSettings window = new WindowMethodSettings(Window.GetWindow(this), curmethodsetting, null, userRightsEvaluator, true);
                                    window.ShowInTaskbar = false;
                                    window.ShowDialog();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Every item in the menu must be a MenuItem, because each one is cast directly.
        /// </summary>
        private void CollapseAllContextMenuItems(ContextMenu menu)
        {
            foreach (var child in menu.Items)
            {
                MenuItem menuitem = (MenuItem)child;
                menuitem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After every item is shown, authorisations are reapplied, so items the user has no right
        /// to use are hidden again.
        /// </summary>
        private void ShowAllContextMenuItems(ContextMenu menu)
        {
            foreach (var child in menu.Items)
            {
                MenuItem menuitem = (MenuItem)child;
                menuitem.Visibility = Visibility.Visible;
            }
            UIAuthorisation.SetUIElementsWithAuthorisations(this, softwareAuthorisations.Authorisations);
        }

        /// <summary>
        /// The menu is emptied first, so a right-click on empty grid space shows no items. A click
        /// on an unselected row makes it the single selection before the items appear, while a
        /// click on a row already selected keeps a multi-row selection for the menu actions.
        /// </summary>
        private void dbQuery_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the right-mouse button context menu.
            //  A context menu is the popup menu that helps to expose functions in the UI Page.
            try
            {
                CollapseAllContextMenuItems(contextmenudbQuery);
                Row row = GetRowUnderMouseCursor(e);
                if (row != null)
                {
                    if (row.IsSelected)
                    {
                        ShowAllContextMenuItems(contextmenudbQuery);
                    }
                    else
                    {
                        dbQuery.SelectedItem = row.DataContext;
                        if (dbQuery.SelectedItem != null)
                        {
                            ShowAllContextMenuItems(contextmenudbQuery);
                        }
                    }
                }
                else
                {
                    dbQuery.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Hit-tests the grid at the mouse position and walks up the visual tree to the enclosing
        /// Row; returns null over headers or empty space.
        /// </summary>
        private Row GetRowUnderMouseCursor(MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(this.dbQuery);
            IInputElement input = dbQuery.InputHitTest(pt);
            if (input != null)
            {
                Row row = WpfUtils.GetVisualParent<Row>(input);
                if (row != null)
                {
                    return row;
                }
            }
            return null;
        }

        private void ButtonCollapse_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCollapse_Click");
            try
            {
                // Only the top-level groups of the grid's items are iterated; nested groups keep
                // their own state.
                var groups = dbQuery.Items.Groups;
                if (groups != null)
                {
                    foreach (CollectionViewGroup group in groups)
                    {
                        dbQuery.CollapseGroup(group);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonExpand_Click");
            try
            {
                var groups = dbQuery.Items.Groups;
                if (groups != null)
                {
                    foreach (CollectionViewGroup group in groups)
                    {
                        dbQuery.ExpandGroup(group);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Any of several grid events may fire first, so each of them creates the virtualization
        /// helper when it is still null; this one then starts an asynchronous read of the requested
        /// rows.
        /// </summary>
        private void DataGridVirtualizingCollectionViewSource_QueryItems(object sender, QueryItemsEventArgs e)
        {
            try
            {
                if (repository != null)
                {
                    if (_dgvirtual == null)
                    {
                        _dgvirtual = new XceedDatagridVirtualization("View_Query", "MRES_PrimaryKey");
                    }

                    _dgvirtual.AsyncReadData(sender, e);
                    Trace.WriteLine("DataGridVirtualizingCollectionViewSource_QueryItems");
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_AbortQueryItems(object sender, QueryItemsEventArgs e)
        {
            // Abort requests are forwarded only when a helper exists; none is created here.
            if (_dgvirtual != null)
            {
                _dgvirtual.AbortReadData(sender, e);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_QueryGroups(object sender, QueryGroupsEventArgs e)
        {
            try
            {
                // Group reads are forwarded only when the helper already exists; this handler does
                // not create it.
                if (_dgvirtual != null)
                {
                    _dgvirtual.ReadDistinctValuesAndCounts(sender, e);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_QueryItemCount(object sender, Xceed.Wpf.DataGrid.QueryItemCountEventArgs e)
        {
            try
            {
                if (repository != null)
                {
                    if (_dgvirtual == null)
                    {
                        _dgvirtual = new XceedDatagridVirtualization("View_Query", "MRES_PrimaryKey");
                    }

                    // Counts raised while a query's filters are being rebuilt are skipped.
                    // Otherwise the counter is created once, with the fixed maximum, bound to its
                    // panel, and updated on every count query.
                    if (!loadingscreen)
                    {
                        if (queryRecordCounter == null)
                        {
                            queryRecordCounter = new RecordCounter();
                            stackRecordCounter.DataContext = queryRecordCounter;
                            queryRecordCounter.MaximumRecords = maxnumberofmeasurementresults;
                        }
                        queryRecordCounter.CurrentRecords = _dgvirtual.ReadCount(sender,e);
                        Trace.WriteLine("Query count : " + queryRecordCounter.CurrentRecords);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_QueryAutoFilterDistinctValues(object sender, QueryAutoFilterDistinctValuesEventArgs e)
        {
            try
            {
                if (repository != null)
                {
                    if (_dgvirtual == null)
                    {
                        _dgvirtual = new XceedDatagridVirtualization("View_Query", "MRES_PrimaryKey");
                    }

                    // IsChecked is a nullable bool. Only an explicit false asks for Filtered
                    // distinct values; true and an indeterminate null both ask for All.
                    if (checkFilterDistinct.IsChecked == false)
                    {
                        _dgvirtual.ReadDistinctValues(sender, e, DistinctValuesConstraint.Filtered);
                    }
                    else
                    {
                        _dgvirtual.ReadDistinctValues(sender, e, DistinctValuesConstraint.All);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_RemovingItem(object sender, DataGridRemovingItemEventArgs e)
        {
            try
            {
                if (repository != null)
                {
                    if (_dgvirtual == null)
                    {
                        _dgvirtual = new XceedDatagridVirtualization("View_Query", "MRES_PrimaryKey");
                    }

                    // Raised for each row that menuitemDelete_Click removes from the view; the
                    // helper performs the actual delete.
                    _dgvirtual.DeleteData(sender,e);
                    Trace.WriteLine("Removing item event");
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DataGridVirtualizingCollectionViewSource_ItemRemoved(object sender, DataGridItemRemovedEventArgs e)
        {
            try
            {
                if (repository != null)
                {
                    if (_dgvirtual == null)
                    {
                        _dgvirtual = new XceedDatagridVirtualization("View_Query", "MRES_PrimaryKey");
                    }
                    
                    ((CollectionView)e.CollectionView).Refresh();
                    Trace.WriteLine("Item event");
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Replaces a column's auto-filter with a contiguous run of its distinct values, taken in
        /// the order the distinct value list holds them. The run starts at the from value and ends
        /// at the to value, both included. A null from starts at the first value, and a null to
        /// runs to the end.
        /// </summary>
        private void SetAutoFilterDistinctValuesFromTo(string columnName, object fromObject, object toObject)
        {
            DataGridVirtualizingCollectionView view = dbQuery.ItemsSource as DataGridVirtualizingCollectionView;
            if (view != null)
            {
                ReadOnlyObservableHashList distinctValues = view.DistinctValues[columnName];
                IList autoFilterValues = view.AutoFilterValues[columnName];

                if ((autoFilterValues != null) && (distinctValues != null))
                {
                    autoFilterValues.Clear();
                    using (view.DeferRefresh())
                    {
                        bool isWithinRange = false;
                        if (fromObject == null) isWithinRange = true;

                        bool outofrange = false;

                        // Numeric values are compared after rounding to four decimals. The run
                        // starts at the first value at or above from and stops after the first
                        // value at or above to. With distinct values 1.0, 2.5, 4.0, 7.0, from 2
                        // and to 4, for example, 2.5 and 4.0 are selected; with from 5 and to 3,
                        // only 7.0 is, since it satisfies both bounds at once.
                        if ((fromObject is double?) || (toObject is double?))
                        {
                            double from = double.NegativeInfinity;
                            double to = double.PositiveInfinity;
                            if (fromObject != null)
                            {
                                from = Math.Round((double)fromObject, 4); // need to round out since the double values gets distorted with machine conversions (e.g. to set the point on -100)
                            }

                            if (toObject != null)
                            {
                                to = Math.Round((double)toObject, 4);
                            }

                            foreach (double val in distinctValues)
                            {
                                double valnew = Math.Round(val, 4);

                                if ((isWithinRange == false) && (valnew >= from))
                                {
                                    isWithinRange = true;
                                }

                                if (isWithinRange && !outofrange)
                                {
                                    autoFilterValues.Add(val);
                                }

                                if ((isWithinRange == true) && (valnew >= to))
                                {
                                    outofrange = true;
                                }
                            }
                        }
                        else
                        {
                            // Other types use exact Equals matches. If from never matches nothing
                            // is selected, and if to never matches every value after from is
                            // selected.
                            foreach (object val in distinctValues)
                            {
                                if (val.Equals(fromObject))
                                {
                                    isWithinRange = true;
                                }

                                if (isWithinRange && !outofrange)
                                {
                                    autoFilterValues.Add(val);
                                }

                                if (val.Equals(toObject))
                                {
                                    outofrange = true;
                                }
                            }
                        }
                    }
                    // The explicit refresh after the deferred block makes the view re-query with
                    // the new filter.
                    view.Refresh();
                }
            }
        }

        private void comboDateFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "comboDateFrom_SelectionChanged");
            try
            {
                // The selected item is the lower bound and Tag holds the upper bound; the range is
                // applied to the grid's current column. Clearing the selection does nothing.
                ComboBox comboFrom = sender as ComboBox;
                if (comboFrom != null)
                {
                    object fromObject = comboFrom.SelectedItem;
                    object toObject = comboFrom.Tag;
                    ColumnBase column = dbQuery.CurrentColumn;
                    if ((fromObject != null) && (column != null))
                    {
                        SetAutoFilterDistinctValuesFromTo(column.FieldName, fromObject, toObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void comboDateTo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "comboDateTo_SelectionChanged");
            try
            {
                // The mirror of the from handler: Tag holds the lower bound and the selected item
                // the upper bound.
                ComboBox comboTo = sender as ComboBox;
                if (comboTo != null)
                {
                    object fromObject = comboTo.Tag;
                    object toObject = comboTo.SelectedItem;
                    ColumnBase column = dbQuery.CurrentColumn;
                    if ((toObject != null) && (column != null))
                    {
                        SetAutoFilterDistinctValuesFromTo(column.FieldName, fromObject, toObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemDelete_Click");
            try
            {
                int count = dbQuery.SelectedItems.Count;
                if (count > 0)
                {
                    string message = "";
                    // The confirmation text is singular for one selected row and plural for more.
                    if (count == 1)
                    { 
                        message = CondorSigma.Resources.Are_you_sure_you_want_to_delete_the_selected_measurement_results_singular;
                    }
                    else
                    {
                        message = CondorSigma.Resources.Are_you_sure_you_want_to_delete_the_selected_measurement_results_plural;
                    }
                    if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), message, CondorSigma.Resources.Title_delete_record, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        DataGridCollectionViewBase view = dbQuery.ItemsSource as DataGridCollectionViewBase;
                        if (view != null)
                        {
                            // The rows are copied first so the removals below, which change the
                            // selection, do not run while SelectedItems is being enumerated. Each
                            // removal raises the RemovingItem event that deletes the record.
                            var deletelist = new List<DataRowView>();
                            foreach (object oRow in dbQuery.SelectedItems)
                            {
                                DataRowView rw = oRow as DataRowView;
                                if (rw != null)
                                {
                                    deletelist.Add(rw);
                                }
                            }
                            foreach (DataRowView rw in deletelist)
                            {
                                view.Remove(rw);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemTrigger_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemTrigger_Click");
            try
            {
                if (dbQuery.SelectedItems.Count > 0)
                {
                    DataGridCollectionViewBase view = dbQuery.ItemsSource as DataGridCollectionViewBase;
                    if (view != null)
                    {
                        var triggerlist = new List<DataRowView>();
                        foreach (object oRow in dbQuery.SelectedItems)
                        {
                            DataRowView rw = oRow as DataRowView;
                            if (rw != null)
                            {
                                triggerlist.Add(rw);
                            }
                        }
                        // Each row's MRES_Export flag is inverted inside its own EditItem and
                        // CommitEdit pair, so rows with mixed values each flip independently.
                        foreach (DataRowView rw in triggerlist)
                        {
                            view.EditItem(rw);
                            if ((bool)rw["MRES_Export"])
                            {
                                rw["MRES_Export"] = false;
                            }
                            else
                            {
                                rw["MRES_Export"] = true;
                            }
                            view.CommitEdit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonSelectReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSelectReport_Click");
            try
            {
                // The dialog starts in the report directory and lists .mrt files; a cancelled
                // dialog returns null and keeps the previous report.
                string reportfilename = Utils.GetFileDialog(machineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (reportfilename != null)
                {
                    reportname = reportfilename;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemExportXML_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemExportXML_Click");
            try
            {
                // For each selected row, only when the uncompressed measurement file is missing
                // and a .gz file of the same name exists is the archive decompressed and reported.
                // An IOException stops the loop and shows its message in a failure box.
                if ((dbQuery.SelectedItems.Count > 0) && ((dbQuery.ItemsSource as DataGridCollectionViewBase) != null))
                {
                    var exportlist = new List<DataRowView>();
                    int cursampleNr = 0;
                    int curmeasNr = 0;
                    foreach (object oRow in dbQuery.SelectedItems)
                    {
                        DataRowView rw = oRow as DataRowView;
                        if (rw != null)
                        {
                            object oSampleNr = rw["SAMP_SampNr"];
                            object oMeasNr = rw["MEAS_MeasurementNr"];
                            if ((oSampleNr != null) && (oMeasNr != null))
                            {
                                cursampleNr = (int)oSampleNr;
                                curmeasNr = (int)oMeasNr;
                                string fn1 = BaseMeasurement.SuggestPathNameMeasurement(App.MachineParameters.ResultsDir, cursampleNr, curmeasNr);
                                string fn2 = fn1 + ".gz";
                                if (!File.Exists(fn1))
                                {
                                    if (File.Exists(fn2))
                                    {
                                        UtilsCompress.DecompressFile(fn2);
                                        Utils.ReportProgress(string.Format("Sample {0} with measurement {1} is exported to file name {2}.", cursampleNr, curmeasNr, fn1));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException ioexc)
            {
                Utils.HandleExpectedException(ioexc, true);
                Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), ioexc.Message);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemExportCSV_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemExportCSV_Click");
            try
            {
                if ((dbQuery.SelectedItems.Count > 0) && ((dbQuery.ItemsSource as DataGridCollectionViewBase) != null))
                {
                    var exportlist = new List<DataRowView>();
                    int cursampleNr = 0;
                    int curmeasNr = 0;
                    foreach (object oRow in dbQuery.SelectedItems)
                    {
                        DataRowView rw = oRow as DataRowView;
                        if (rw != null)
                        {
                            object oSampleNr = rw["SAMP_SampNr"];
                            object oMeasNr = rw["MEAS_MeasurementNr"];
                            if ((oSampleNr != null) && (oMeasNr != null))
                            {
                                cursampleNr = (int)oSampleNr;
                                curmeasNr = (int)oMeasNr;
                                // Reads each selected measurement from its suggested path and
                                // writes a CSV beside it. Path.ChangeExtension replaces the path's
                                // last extension with .csv, and an existing CSV is never
                                // overwritten.
                                string fn = BaseMeasurement.SuggestPathNameMeasurement(App.MachineParameters.ResultsDir, cursampleNr, curmeasNr);
                                IMeasurement readmeas = repository.MeasurementReadDetailsFromFilePath(fn);
                                if (readmeas != null)
                                {
                                    fn = Path.ChangeExtension(fn, ".csv");
                                    if (!File.Exists(fn))
                                    {
                                        readmeas.SaveAsCSV(fn);
                                        Utils.ReportProgress(string.Format("Sample {0} with measurement {1} is exported to file name {2}.", cursampleNr, curmeasNr, fn));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException ioexc)
            {
                Utils.HandleExpectedException(ioexc, true);
                Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), ioexc.Message);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemImport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemImport_Click");
            try
            {
                // Several .xml.gz files may be chosen. The grid reloads once, after all of them
                // are processed.
                string[] importlist = Utils.GetFilesDialog(machineParameters.ResultsDir, "Measurement results (*.xml.gz)|*.xml.gz", "*.xml.gz");
                if ((importlist != null) && (importlist.Length > 0))
                {
                    // Import file
                    foreach (string fn in importlist)
                    {
                        if (!string.IsNullOrEmpty(fn))
                        {
                            string fn1 = Path.GetFileName(fn);
                            // The numbers are cut from fixed positions of the file name: 14
                            // characters from offset 5 for the sample and 6 from offset 20 for the
                            // measurement. A shorter name or non-digit text throws, which ends the
                            // whole import without reloading the grid.
                            string parsetestsampnrfn1 = fn1.Substring(5,14); // parse the sample number from the filename (should be 14 characters)
                            string parsetestmeasnrfn1 = fn1.Substring(20,6);
                            if (!string.IsNullOrEmpty(parsetestsampnrfn1) && !string.IsNullOrEmpty(parsetestmeasnrfn1))
                            {
                                int testsamplenumberfromname = Convert.ToInt32(parsetestsampnrfn1);
                                int testmeasnrfromname = Convert.ToInt32(parsetestmeasnrfn1);
                                // A file is skipped, with a progress message, when a measurement
                                // with those numbers already exists.
                                if (repository.GetMeasurement(testsamplenumberfromname, testmeasnrfromname) == null)
                                {
                                    IMeasurement readmeas = repository.MeasurementReadDetailsFromFilePath(fn);
                                    if (readmeas != null)
                                    {
                                        // force all other fields to be empty, because they may be wrong for some reason, since the user cannot modify those anymore anyway.
                                        readmeas.SampleNr = testsamplenumberfromname;
                                        // The numbers parsed from the name override whatever the
                                        // file contains before saving. A null save result is
                                        // reported as a missing sample.
                                        readmeas.SequenceNr = testmeasnrfromname;

                                        MEAS_Measurements meas = repository.MeasurementSave(readmeas, null, false, 1, true);
                                        if (meas == null)
                                        {
                                            Utils.ReportProgress(string.Format("Measurement file {0} with sample nr {1} and measurement sequence number {2} cannot be loaded because the sample does not exist. Measurement cannot be imported.", fn, testsamplenumberfromname, testmeasnrfromname));
                                        }
                                    }
                                    else
                                    {
                                        Utils.ReportProgress(string.Format("Measurement file {0} was not loaded correctly. Measurement cannot be imported.", fn));
                                    }
                                }
                                else
                                {
                                    Utils.ReportProgress(string.Format("Measurement file {0} with sample nr {1} and measurement sequence number {2} already exists. Measurement cannot be imported.", fn, testsamplenumberfromname, testmeasnrfromname));
                                }
                            }
                        }
                    }
                    Mouse.OverrideCursor = Cursors.Wait;
                    LoadQueryDataGrid();
                    Mouse.OverrideCursor = null;

                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemGradingOverview_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitemGradingOverview_Click");
            try
            {
                // Check the number of records
                DataRowView[] allQueryData = repository.GetAllRecordsForQuery(_dgvirtual.CurrentQuery);
                if (allQueryData != null)
                {
                    if (allQueryData.Count() > maxnumberofmeasurementresults)
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format("Number of measurement results in query is above {0}. Please filter the data further.", maxnumberofmeasurementresults), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
                    }
                    else
                    {
                        // Create the list
                        List<MEAS_Measurements> measurementlist = new List<MEAS_Measurements>();
                        foreach (DataRowView rw in allQueryData)
                        {
                            //get the parameters to find the specific history record
                            object cursampleNr = rw["SAMP_SampNr"];
                            // Several rows can belong to one measurement, so each sample and
                            // measurement pair is loaded only once; two result rows for sample 5,
                            // measurement 2, for example, add one entry.
                            object curmeasNr = rw["MEAS_MeasurementNr"];

                            //get the selected history record
                            if ((cursampleNr != null) && (curmeasNr != null) && (!measurementlist.Exists(m => (m.MEAS_SampleNr == (int)cursampleNr) && (m.MEAS_MeasurementNr == (int)curmeasNr))))
                            {
                                MEAS_Measurements measurement = repository.GetMeasurement((int)cursampleNr, (int)curmeasNr);
                                if (measurement != null)
                                {
                                    measurementlist.Add(measurement);
                                }
                            }

                        }

                        if (measurementlist.Count > 0)
                        {
                            // Create the overview window
                            List<RCOD_Resultcodes> allresultcodes = repository.GetAllResultcodes();
                            // The grading view model receives the measurements, all result codes,
                            // the current user and the machine parameters.
                            VMWindowGradingOverview viewModel = new VMWindowGradingOverview(new AsyncBindingList<MEAS_Measurements>(measurementlist),
                                                                                                            new ObservableCollection<RCOD_Resultcodes>(allresultcodes), machineParameters.CurrentUser, machineParameters);
                            if (viewModel != null)
                            {
                                ViewWindowGradingOverview window = new ViewWindowGradingOverview();
                                window.DataContext = viewModel;
                                // The dialog is modal, and the grid is reloaded once it closes.
                                window.ShowDialog();
                                Mouse.OverrideCursor = Cursors.Wait;
                                LoadQueryDataGrid();

                                Mouse.OverrideCursor = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion
    }
}
