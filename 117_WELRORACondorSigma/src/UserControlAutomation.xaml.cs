/*
 * Lists the stored automations in an Xceed data grid and lets the operator insert, edit, run,
 * delete, import and export them, or pick one to run from a scanned barcode. The grid is bound to
 * a view source wrapping a BindingList, so insert, delete and import change that list instead of
 * reloading from the data service. The run-or-edit service's edit-mode flag acts as a shared lock:
 * each edit path sets it first and clears it on failure or when the editor window closes, and
 * running is refused while it is set. An optional remote host is told about selected, inserted and
 * deleted recipes. Loaded fills the grid and applies user authorisations, and Unloaded drops the
 * grid source again.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Data.Entity.Validation;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using WELRORA.DatabaseFunctionality;
using WELRORA.SPCDatabase;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xceed.Wpf.DataGrid;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.CondorSigma.Converters;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.Views;
using WELRORA.ImageProcessing;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.CondorSigma.Database;

namespace WELRORA.CondorSigma
{
    public partial class UserControlAutomation : UserControl, IUserControlWithAuthorisations, INotifyPropertyChanged, IContainsParseString
    {
        /// <summary>
        /// Cast from the context singleton in the constructor; supplies the tester filter flag, the
        /// default automation folder and the optional recipe-name lookup service, and serves as the
        /// data context of the testers button.
        /// </summary>
        private readonly MachineParameters machineParameters;
        /// <summary>
        /// Owns the edit-mode flag that every edit and run path checks, plus the loaded automation
        /// program and the run window.
        /// </summary>
        private readonly IAutomationRunOrEditServiceUI _automationRunOrEditService;
        /// <summary>
        /// Performs every database action in this control; the constructor also hands it to the
        /// shared entry-commands instance.
        /// </summary>
        private IAutomationDataServiceUI _automationDataService;
        /// <summary>
        /// Recreated on every load and unload. Other methods cast its Source to BindingList and
        /// skip their grid update when the cast fails, as it does after an unload leaves Source
        /// unset.
        /// </summary>
        private DataGridCollectionViewSource _dvs_automations;
        /// <summary>
        /// Trace switch named "logAutomation"; only some methods check its Verbose level before
        /// logging, while insert and delete log their call unconditionally.
        /// </summary>
        private static readonly TraceSwitch logAutomation = new TraceSwitch("logAutomation", "");
        /// <summary>
        /// May be null; each use goes through a null check, so remote reporting is optional.
        /// </summary>
        private readonly IRemoteHost remoteHost;
        /// <summary>
        /// Taken from the run-or-edit service; the barcode path with a lookup service sets its
        /// remote host parameters.
        /// </summary>
        private IAutomationModelServices _automationModelServices;
        /// <summary>
        /// Passed to each automation editor window opened from this control.
        /// </summary>
        private readonly Window mainWindowInstance;
        private ITester _tester;
        /// <summary>
        /// Raises PropertyChanged only when a different tester reference is assigned; the private
        /// setter limits assignment to this class.
        /// </summary>
        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged();
                }
            }
        }

        private IUserRightsEvaluator _userRightsEvaluator;
        /// <summary>
        /// Same change-only notification as Tester; handed to each editor window.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _barCode;
        /// <summary>
        /// Backed by _barCode. Set to the scanned barcode just before a barcode-driven run starts,
        /// and raises PropertyChanged only when the text changes.
        /// </summary>
        public string ParseString
        {
            get { return _barCode; }
            set
            {
                if (_barCode != value)
                {
                    _barCode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Three filter entries, current script extension first, so it is the default in both the
        /// export save dialog and the import open dialog; the last entry allows any file.
        /// </summary>
        private readonly String fileDialogFilter =
			  $"Automation script (*{AutomationHelper.extensionAutomationScript})|*{AutomationHelper.extensionAutomationScript}" +
			  $"|Old automation script (*{AutomationHelper.extensionAutomationScriptLegacy})|*{AutomationHelper.extensionAutomationScriptLegacy}" +
			  "|All files (*.*)|*.*";

        /// <summary>
        /// Only builds the XAML tree. The services and parameters stay null, so the other members
        /// that use them need the full constructor.
        /// </summary>
        public UserControlAutomation()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to this() so InitializeComponent has created ButtonAutomationTesters before its
        /// DataContext is set below.
        /// </summary>
        public UserControlAutomation(ITester tester, 
            IUserRightsEvaluator userRightsEvaluator, 
            IAutomationRunOrEditServiceUI automationRunOrEditService, 
            IRemoteHost remoteHost,
            IImageProcessingServiceUI imageprocessingservice,
            ISecsGemUsingFablinkServiceUI secsgemusingfablinkservice, 
            IAutomationDataServiceUI automationDataServiceUi,
            Window mainWindow)
            : this()
        {
            this.UserRightsEvaluator = userRightsEvaluator;

            Tester = tester;
            this.remoteHost = remoteHost;
            this._automationRunOrEditService = automationRunOrEditService;
            this._automationDataService = automationDataServiceUi;
            // Assigns to a single shared instance, so when more than one control is built the last
            // assigned service is the one the entry commands use.
            AutomationModel.ViewModels.ViewModelAutomationEntryCommands.Instance.AutomationDataService = _automationDataService;
            var context = Context.GetInstance();
            // Direct cast, so a context whose MachineParameters is of another type throws here and
            // the control is not created.
            this.machineParameters = (MachineParameters)context.MachineParameters;
            this._automationModelServices = _automationRunOrEditService.GetAutomationModelServices();
            ButtonAutomationTesters.DataContext = machineParameters;
            mainWindowInstance = mainWindow;
        }

        //Start Load and Unload
        void UserControlAutomation_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the grid first, then applies authorisations looked up by this control's Name;
            // when no software authorisations exist the UI elements keep their XAML state.
            try
            {
                this.LoadAutomations();
                var authorisations = MainWindow.SoftwareAuthorisations;
                if (authorisations != null)
                {
                    var uiAuthorisations = authorisations.GetUserControlAuthorisations(this.Name);
                    this.SetUIElementsWithAuthorisations(uiAuthorisations);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        void UserControlAutomation_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drops the grid's data so the list is reloaded fresh on the next Loaded.
            try
            {
                this.UnloadAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        //End Load and Unload

        private void LoadAutomations()
        {
            // A fresh view source and a cleared ItemsSource come first, so a failed load leaves an
            // empty grid rather than stale rows.
            if (logAutomation.TraceVerbose) { Utils45.LogFunctionCall(this); }
            try
            {
                this._dvs_automations = new DataGridCollectionViewSource();
                dbAutomations.ItemsSource = null;
                // Sets the shared tester serial used by the visibility converter only when
                // filtering is on; when it is off the value is left as it was.
                if (machineParameters.FilterOnTester)
                {
                    AutomationIncludedForTesterVisibility.TesterSerialNr = _tester.SerialNumber;
                }
				  var automations = _automationDataService.LoadAutomations().ToList();
				  if (automations != null)
                {
                    // Wrapping the list in a BindingList lets Add and Remove elsewhere update the
                    // grid without reloading.
                    var observableCollection = new BindingList<MACR_Automations>(automations);
                    // And mode requires a row to match every active column auto-filter to stay
                    // visible.
                    this._dvs_automations.AutoFilterMode = AutoFilterMode.And;
                    this._dvs_automations.Source = observableCollection;
                    dbAutomations.ItemsSource = this._dvs_automations.View;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void UnloadAutomations()
        {
            if (logAutomation.TraceVerbose) { Utils45.LogFunctionCall(this); }
            try
            {
                // Replaces the view source with an empty one, so later list updates find no
                // BindingList and skip adding rows.
                this._dvs_automations = new DataGridCollectionViewSource();
                dbAutomations.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Creates a new automation record and opens it in the editor. Does nothing if editing is
        /// already active; otherwise edit mode is set at once and cleared on every failure path,
        /// while on success the editor window's Closed handler clears it.
        /// </summary>
        private void InsertAutomation()
        {
            if(!this._automationRunOrEditService.EditMode())
            {
                this._automationRunOrEditService.SetEditMode(true);
                Utils45.LogFunctionCall(this);
                try
                {
                    var newAutomation = _automationDataService.InsertAutomation();
                    // The remote host hears about the new recipe before the grid is updated.
                    remoteHost?.ReportRecipeInserted(newAutomation.MACR_AutomationName);
                    var observableCollection = this._dvs_automations.Source as BindingList<MACR_Automations>;
                    if (observableCollection != null)
                    {
                        // The record is already saved by InsertAutomation; when the grid has no
                        // BindingList it is just not shown until the next load.
                        observableCollection.Add(newAutomation);
                        LoadEditWindow(newAutomation, null);
                    }
                    else
                    {
                        this._automationRunOrEditService.SetEditMode(false);
                    }
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                    this._automationRunOrEditService.SetEditMode(false);
                }
            }
        }

        /// <summary>
        /// Runs the easy-automation dialog before anything is saved: a database record is created
        /// only when the dialog returns true, and its view model is passed on to the editor for the
        /// easy-automation setup.
        /// </summary>
        private void InsertEasyAutomation()
        {
            if (!this._automationRunOrEditService.EditMode())
            {
                this._automationRunOrEditService.SetEditMode(true);
                Utils45.LogFunctionCall(this);
                try
                {
                    var viewmodel = new ViewModelInsertEasyAutomation(Tester);
                    var view = new ViewWindowInsertEasyAutomation(viewmodel, Tester) {Owner = Window.GetWindow(this)};
                    view.ShowDialog();
                    if (view.DialogResult == true)
                    {
                        var newAutomation = _automationDataService.InsertAutomation();
                        var observableCollection = this._dvs_automations.Source as BindingList<MACR_Automations>;
                        if (observableCollection != null)
                        {
                            observableCollection.Add(newAutomation);
                            LoadEditWindow(newAutomation, viewmodel);
                        }
                        else
                        {
                            this._automationRunOrEditService.SetEditMode(false);
                        }
                    }
                    else
                    {
                        // Cancelling the dialog releases the edit lock taken above, leaving the
                        // database unchanged.
                        this._automationRunOrEditService.SetEditMode(false);
                    }
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                    this._automationRunOrEditService.SetEditMode(false);
                }
            }
        }

        /// <summary>
        /// Opens the grid's selected automation in the editor, using the same edit-mode lock as
        /// insert. With no selection the lock is released at once.
        /// </summary>
        private void SelectAutomation()
        {
            if (!this._automationRunOrEditService.EditMode())
            {
                this._automationRunOrEditService.SetEditMode(true);
                try
                {
                    MACR_Automations selectedAutomation = dbAutomations.SelectedItem as MACR_Automations;
                    if (selectedAutomation != null)
                    {
                        Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{selectedAutomation.MACR_AutomationName}')");
                        // Remote reporting has its own try block, so a remote-host failure is
                        // logged but does not stop the editor from opening.
                        try
                        {
                            ReportSelectedRecipeAndMethodParameters(selectedAutomation);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }

                        LoadEditWindow(selectedAutomation);
                    }
                    else
                    {
                        this._automationRunOrEditService.SetEditMode(false);
                    }
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                    this._automationRunOrEditService.SetEditMode(false);
                }
            }
        }

        /// <summary>
        /// Reports the recipe name and then each method export item of the automation to the remote
        /// host. Nothing is sent when no remote host is configured, and a null method list sends
        /// only the recipe name.
        /// </summary>
        private void ReportSelectedRecipeAndMethodParameters(MACR_Automations selectedAutomation)
        {
            if (remoteHost != null)
            {
                remoteHost.ReportSelectedRecipe(selectedAutomation.MACR_AutomationName);
                var mIs = this._automationDataService.GetAllMethodsForAutomation(selectedAutomation);
                if (mIs != null)
                {
                    foreach (var mExportItem in mIs)
                    {
                        remoteHost.ReportMethodParameters(mExportItem);
                    }
                }
            }
        }

        /// <summary>
        /// Silently does nothing while editing is active. If an automation with the same number is
        /// already loaded, the run window is just shown again; otherwise the run window is cleared
        /// and the current automation saved before the new one is converted if needed, loaded and
        /// shown.
        /// </summary>
        private void LoadRunAutomationWindow(MACR_Automations automation)
        {
            if (!this._automationRunOrEditService.EditMode())
            {
                if (this._automationRunOrEditService.IsAutomationWithAutomationNrAlreadyLoaded(automation.MACR_AutomationNr))
                {
                    this._automationRunOrEditService.ShowRunAutomationWindow(Window.GetWindow(this));
                }
                else
                {
                    this._automationRunOrEditService.ClearRunWindow();
                    // Saving must come before LoadAutomationProgram, which replaces the current
                    // program.
                    this._automationRunOrEditService.SaveCurrentAutomation();
                    this.ConvertAutomationIfNeeded(automation);
                    this._automationRunOrEditService.LoadAutomationProgram(
                        automation.MACR_AutomationName, automation.MACR_AutomationNr, automation.MACR_Automation,
                        this._tester, null);
                    this._automationRunOrEditService.ShowRunAutomationWindow(Window.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// Returns a non-empty list or throws, so callers never receive an empty result. For
        /// example, if the data service extracts an empty piece from the barcode, the exception
        /// message is formatted with the full barcode and that empty piece.
        /// </summary>
        private List<MACR_Automations> GetAutomationsFromBarcode(string barcode, string testerSerialNr)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{barcode}')");
            string relevantPieceOfBarcode = _automationDataService.GetRelevantPieceOfBarcode(barcode);
            if (!string.IsNullOrEmpty(relevantPieceOfBarcode))
            {
                var automations = _automationDataService.GetAllAutomationsWithBarcode(relevantPieceOfBarcode, testerSerialNr);
                if (automations?.Count > 0)
                {
                    return automations;
                }
            }

            throw new CannotFindAutomationRecipeException(
                string.Format(CondorSigma.Resources.Automation_F2_BarcodeEmpty, barcode, relevantPieceOfBarcode),
                SigmaInterfaceApplicationErrors.CannotFindAutomationRecipe);
        }

        /// <summary>
        /// Same contract as the tester-serial overload, but the extracted piece is turned into
        /// automation names by the lookup service, with null passed as the tester id, and
        /// automations are then fetched by those names.
        /// </summary>
        private List<MACR_Automations> GetAutomationsFromBarcode(string barcode, ILookupRecipeNameService barcodeToAutomationNameService)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{barcode}')");
            string relevantPieceOfBarcode = _automationDataService.GetRelevantPieceOfBarcode(barcode);
            if (!string.IsNullOrEmpty(relevantPieceOfBarcode))
            {
                var sampleTesterNames = barcodeToAutomationNameService.LookupNameBySampleIdAndTesterId(relevantPieceOfBarcode, null);
                var automations = _automationDataService.GetAllAutomationsWithAutomationName(sampleTesterNames);
                if (automations?.Count > 0)
                {
                    return automations;
                }
            }

            throw new CannotFindAutomationRecipeException(
                string.Format(CondorSigma.Resources.Automation_F2_BarcodeEmpty, barcode, relevantPieceOfBarcode),
                SigmaInterfaceApplicationErrors.CannotFindAutomationRecipe);

        }

        /// <summary>
        /// Selects and runs the automation matching a barcode. The lookup-service path also hands
        /// the remote host to the model services. A single match runs directly, several matches let
        /// the user pick one, and a zero count sets a failure message.
        /// </summary>
        private void RunAutomationFromBarcode(string barcode, string testerSerialNr)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(barcode = '{barcode}', testerSerialNr = '{testerSerialNr}')");

            string message = null;
            try
            {
                var looktableRecipeNameService = this.machineParameters.LookupRecipeNameService;
                MACR_Automations selectedAutomation = null;
                List<MACR_Automations> automations;
                if (looktableRecipeNameService != null)
                {
                    automations = GetAutomationsFromBarcode(barcode, looktableRecipeNameService);
                    this._automationModelServices.RemoteHostParameters = new RemoteHostParameters() {RemoteOnline = this.remoteHost};
                }
                else
                {
                    automations = GetAutomationsFromBarcode(barcode, testerSerialNr);
                }

                if (automations != null)
                {
                    switch (automations.Count)
                    {
                        case 1:
                        {
                            selectedAutomation = automations.FirstOrDefault();
                            break;
                        }
                        // Cancelling the chooser leaves selectedAutomation null, so nothing runs
                        // and no message is shown.
                        case > 1:
                        {
                            // ask the user what to do
                            var wndChoose = new WindowSelectAutomationFromList(automations);
                            if (wndChoose.ShowDialog() == true)
                            {
                                selectedAutomation = wndChoose.GetSelectedAutomation();
                            }

                            break;
                        }
                        default:
                            message = "No automation with barcode '" + barcode + "' available.";
                            break;
                    }
                }

                // The barcode is stored in the shared cache and the grid row selected before the
                // run window is loaded.
                if (selectedAutomation != null)
                {
                    AutomationModel.CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation = barcode;
                    dbAutomations.SelectedItem = selectedAutomation;
                    LoadRunAutomationWindow(selectedAutomation);
                }
            }
            catch (CannotFindAutomationRecipeException ex)
            {
                Utils.HandleException(ex);
                message = ex.Message;
            }
            finally
            {
                // One failure box serves both the zero-count case and the caught exception,
                // because both just set message.
                if (message != null)
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), message);
                }
            }
        }

        /// <summary>
        /// Returns true with the scanned text only when the manual scan dialog is confirmed; on
        /// cancel barcode stays null.
        /// </summary>
        private bool RequestBarcode(out string barcode)
        {
            barcode = null;
            if (logAutomation.TraceVerbose) { Utils45.LogFunctionCall(this); }
            var window = new WindowManualBarcodeScan(Window.GetWindow(this) );
            if (window.ShowDialog() == true)
            {
                barcode = window.BarcodeScanned;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the grid's selected automations after one confirmation. Items that are not
        /// MACR_Automations are ignored, and with nothing selected no prompt appears.
        /// </summary>
        private void DeleteAutomations()
        {
            Utils45.LogFunctionCall(this);
            List<MACR_Automations> automationsSelectedForDeletion = new List<MACR_Automations>();
            foreach (var item in this.dbAutomations.SelectedItems)
            {
                var p = item as MACR_Automations;
                if (p != null)
                {
                    automationsSelectedForDeletion.Add(p);
                }
            }

            int automationCounts = automationsSelectedForDeletion.Count;
            if (automationCounts > 0)
            {
                string message = "";
                // Example: three selected rows give the plural prompt formatted with 3; the dialog
                // defaults to No.
                if (automationCounts == 1)
                {
                    message = CondorSigma.Resources.Currently_selected_automation_will_be_deleted_Are_you_sure;
                }
                else if (automationCounts > 1)
                {
                    message = string.Format(CondorSigma.Resources.F1_All_selected_automations_will_be_deleted_Are_you_sure, automationCounts);
                }

                if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), 
                    message, CondorSigma.Resources.Title_delete_automation, 
                    MessageBoxButton.YesNo, MessageBoxImage.Question, 
                    MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    var observableCollection = this._dvs_automations.Source as BindingList<MACR_Automations>;
                    if (observableCollection != null)
                    {
                        foreach (var automationToDelete in automationsSelectedForDeletion)
                        {
                            // Unselecting the remote recipe is attempted only for the currently
                            // selected row, and its failure is logged without stopping the
                            // deletion.
                            if (automationToDelete == dbAutomations.SelectedItem)
                            {
                                try
                                {
                                    remoteHost?.UnselectRecipe();
                                }
                                catch (Exception exception)
                                {
                                    Utils.HandleException(exception);
                                }
                            }

                            // Each item is deleted in the database, removed from the grid list,
                            // then reported to the remote host, one item after another.
                            _automationDataService.DeleteAutomation(automationToDelete);
                            observableCollection.Remove(automationToDelete);
                            remoteHost?.ReportRecipeDeleted(automationToDelete.MACR_AutomationName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the editor for an automation. The run window is cleared and the current automation
        /// saved first. A duplicate name triggers only a warning and editing continues. Without an
        /// easy view model a legacy automation may be converted; with one, a sample definition is
        /// created from its pull value.
        /// </summary>
        private void LoadEditWindow(MACR_Automations selectedAutomation, ViewModelInsertEasyAutomation vm = null)
        {
            if(logAutomation.TraceVerbose) { Utils45.LogFunctionCall(this); }
            try
            {
                this._automationRunOrEditService.ClearRunWindow();
                this._automationRunOrEditService.SaveCurrentAutomation();
                if (_automationDataService.CheckIfAutomationNameExistsMoreThenOnce(selectedAutomation))
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Automation name '" + selectedAutomation.MACR_AutomationName + "' already exists. This may create problems for automatic selection of automations. Please adjust the name");
                }

                if (vm == null)
                {
                    this.ConvertAutomationIfNeeded(selectedAutomation);
                }
                else
                {
                    var sampleDefinition = _automationDataService.InsertSampleDefinition(selectedAutomation.MACR_AutomationNr);
                    _automationDataService.SetEasyAutomationSampleDefinition(sampleDefinition, vm.Pull);
                }

                // The program must be loaded before the easy-automation preparation, which applies
                // the dialog's pull, limit and height values to it.
                this._automationRunOrEditService.LoadAutomationProgram(
                    selectedAutomation.MACR_AutomationName, selectedAutomation.MACR_AutomationNr, selectedAutomation.MACR_Automation, 
                    this._tester, null);
                if (vm != null)
                {
                    this._automationRunOrEditService.PrepareAutomationAsEasyAutomation(vm.Pull, vm.LowerLimit, vm.SafeHeight, vm.AlignmentHeight, vm.SampleHeight);
                }
                var auto = Window.GetWindow(this);
                // Modeless editor owned by this control's window; its Closed handler is the only
                // place where a successful edit clears the edit lock.
                var dialog = new WindowAutomationEditor(Tester, selectedAutomation, remoteHost, this.mainWindowInstance, UserRightsEvaluator, _automationDataService, _automationRunOrEditService) {Owner = Window.GetWindow(this)};
                dialog.Show();
                dialog.Closed += (s, e) => { this._automationRunOrEditService.SetEditMode(false); };
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                this._automationRunOrEditService.SetEditMode(false);
            }
        }

        /// <summary>
        /// Acts only when old-format entries exist for the automation number. Yes converts them and
        /// reports success; No returns without converting.
        /// </summary>
        private void ConvertAutomationIfNeeded(MACR_Automations selectedAutomation)
        {
            if (_automationDataService.CheckIfAutomationEntriesExistForAutomation(selectedAutomation.MACR_AutomationNr))
            {
                var owner = Window.GetWindow(this);
                if (Utils.MessageBoxImpl.MessageBoxShow(owner,
                    "Current automation needs to be converted to the new automation format. Click Yes to confirm. Click No to skip this step and stop editing.",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    try
                    {
                        ConvertAutomationFromDatabase.ConvertAutomation(selectedAutomation, Context.GetInstance().TesterRepository,
                            this._automationRunOrEditService.GetAutomationModelServices());
                        Utils.MessageBoxImpl.MessageBoxShow(owner, "Automation conversion of '" + selectedAutomation.MACR_AutomationName + "' was successful");
                    }
                    catch (AutomationConversionException ex)
                    {
                        // Conversion errors are listed in a modal resizable window after being
                        // logged; the exception is not rethrown, so the caller goes on loading.
                        Utils.HandleException(ex);
                        var listbox = new ListBox() { ItemsSource = ex.errors };
                        var win = new WindowResizableWithClose(listbox);
                        win.Title = "Automation conversion errors for automation '" + selectedAutomation.MACR_AutomationName + "'";
                        win.Owner = owner;
                        win.ShowDialog();
                    }
                }
            }
        }


        #region IUserControlAuthorisations

        /// <summary>
        /// Registers the insert, delete, change, export and import buttons under this control's
        /// Name so the authorisation settings can show, hide or disable them.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            var uiAuthorisations = UIAuthorisation
                .AddFrameworkElements(new List<FrameworkElement>()
                    { ButtonInsertAutomation,
                        ButtonDeleteAutomation,
                        ButtonChangeAutomation,
                        ButtonExportAutomation,
                        ButtonImportAutomation },
                    this.Name,
                    CondorSigma.Resources.Automation);
            return uiAuthorisations;
        }
        /// <summary>
        /// Applies the given authorisation list to this control's elements.
        /// </summary>
        internal void SetUIElementsWithAuthorisations(List<UIAuthorisation> uiAuthorisations)
        {
            UIAuthorisation.SetUiElementsWithAuthorizations(this, uiAuthorisations);
        }

        #endregion //IUserControlAuthorisations

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call it without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Automation Grid Buttons

        /// <summary>
        /// Mirrors the change button: a double-click opens the editor only when that button is
        /// visible and enabled and the left button was used, so authorisations that hide the button
        /// block this path too.
        /// </summary>
        private void UserControlAutomation_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            var mouseButton = e.ChangedButton;
            if (ButtonChangeAutomation.Visibility == Visibility.Visible && ButtonChangeAutomation.IsEnabled && mouseButton == MouseButton.Left)
            {
                SelectAutomation();
            }
        }

        private void BtnInsertAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.InsertAutomation();
        }

        private void BtnInsertEasyAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.InsertEasyAutomation();
        }

        private void BtnChangeAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SelectAutomation();
        }

        /// <summary>
        /// Runs the grid's selected row; with no selection nothing happens.
        /// </summary>
        private void BtnRunAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var selectedAutomation = dbAutomations.SelectedItem as MACR_Automations;
                if (selectedAutomation != null)
                {
                    this.LoadRunAutomationWindow(selectedAutomation);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnDeleteAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.DeleteAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// async void handler: exceptions from the awaited export are caught here. After
        /// ConfigureAwait(false) the rest of this method may not run on the UI thread.
        /// </summary>
        private async void BtnExportAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await ExportAutomations().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Exactly one selected row is exported through a save dialog. Any other count uses a
        /// folder dialog, so with nothing selected a folder can be picked but no file is written.
        /// </summary>
        private async Task ExportAutomations()
        {
            var defaultDir = machineParameters.AutomationDir;
            if (dbAutomations.SelectedItems.Count == 1)
            {
                var selectedAutomation = dbAutomations.SelectedItems[0] as MACR_Automations;
                SaveFileDialog sfd = new SaveFileDialog() 
                {   Filter = fileDialogFilter, 
                    InitialDirectory = defaultDir, 
                    FileName = Utils.mkValidFileName(selectedAutomation.MACR_AutomationName)
                };
                if (sfd.ShowDialog() == true)
                {
                    var filename = sfd.FileName;
                    // The header records the export time and the tester serial number; the
                    // settings flag chooses the older save format.
                    var ExportedTimeStamp =
                        $"WELRORA Automation exported d.d. {Utils.FormatDateTime(DateTime.Now)} from tester with S/N '{Tester.SerialNumber}'";
                    _automationDataService.ExportAutomation(filename,
                        selectedAutomation, AutomationModel.Entries.Automation.ImportExportPreparer,
                        ExportedTimeStamp, Properties.Settings.Default.SaveAutomationIn515OrOlderFormat);
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), $"Successfully exported automation script to '{filename}'", false);
                }
            }
            else
            {
                using (var fd = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = defaultDir })
                {
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Selected rows are copied on the UI thread so the background task never
                        // reads the grid's selection collection.
                        var selectedItems = new List<MACR_Automations>();
                        foreach (MACR_Automations item in dbAutomations.SelectedItems)
                        {
                            selectedItems.Add(item);
                        }

                        // Long-running task on the default scheduler, awaited inside the using
                        // block so the folder dialog stays undisposed while its SelectedPath is
                        // read.
                        await Task.Factory.StartNew(
                            () =>
                            {
                                Utils45.LogStartBackgroundTask();
                                foreach (var item in selectedItems)
                                {
                                    // We no longer can use the the automation name as file name
                                    try
                                    {
                                        var automationFileName = Utils.mkValidFileName(item.MACR_AutomationName);
                                        var intermediateFilePath = Path.Combine(fd.SelectedPath, automationFileName) +
                                                                   AutomationHelper.extensionAutomationScript;
                                        var exportTimeStamp =
                                            $"WELRORA Automation exported d.d. {Utils.FormatDateTime(DateTime.Now)} from tester with S/N '{Tester.SerialNumber}'";
                                        _automationDataService.ExportAutomation(intermediateFilePath, item,
                                            AutomationModel.Entries.Automation.ImportExportPreparer,
                                            exportTimeStamp,
                                            Properties.Settings.Default.SaveAutomationIn515OrOlderFormat);
                                        // The final name puts the automation number, padded to
                                        // three digits, before the file name: number 7 and name
                                        // "Foo" become "007_Foo" plus the script extension.
                                        var destinationFilePath = Path.Combine(fd.SelectedPath,
                                            $"{item.MACR_AutomationNr:D3}_{automationFileName}") +
                                                                  AutomationHelper.extensionAutomationScript;
                                        // File.Delete does not throw when the target is missing,
                                        // so the move can always replace an earlier export of the
                                        // same name.
                                        File.Delete(destinationFilePath);
                                        File.Move(intermediateFilePath, destinationFilePath);
                                        Utils.ReportProgress(
                                            $"Successfully exported automation script to '{destinationFilePath}'");
                                    }
                                    catch (ExportAutomationException exAut)
                                    {
                                        Utils.HandleException(exAut);
                                    }
                                }
                            },
                            System.Threading.CancellationToken.None,
                            TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                            TaskScheduler.Default
                        ).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor through the dispatcher, runs a plain import through TaskServices
        /// and resets the cursor in finally, so it comes back even when the import fails.
        /// </summary>
        private async void BtnImportAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
	              TaskServices.PerformInvokeDispatcherAction(
		              () => { Mouse.OverrideCursor = Cursors.Wait; },
		              "BtnImportAutomation_Click");

                await TaskServices.RunTask(
                    "BtnImportAutomation_Click", 
                    () => { ImportAutomations(false, false);}
                    ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
	              TaskServices.PerformInvokeDispatcherAction(
						  () => { Mouse.OverrideCursor = null; },
						  "BtnImportAutomation_Click");
            }
        }

        /// <summary>
        /// Imports every file chosen in a multi-select dialog, one at a time; a failing file is
        /// logged and the rest continue. New records are added to the grid only after all files are
        /// done, and only if the grid has a BindingList.
        /// </summary>
        private void ImportAutomations(bool importAutomationScriptAsXml, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = fileDialogFilter,
                InitialDirectory = machineParameters.AutomationDir,
                Multiselect = true,
            };
            if (ofd.ShowDialog() == true && ofd.FileNames != null)
            {
                List<MACR_Automations> newAutomations = new List<MACR_Automations>();
                foreach (var fileName in ofd.FileNames)
                {
                    try
                    {
                        string baseFileName = Path.GetFileNameWithoutExtension(fileName);
                        // The file name without its extension is passed to the data service along
                        // with the leadframe conversion flag.
                        var item = _automationDataService.ImportAutomation(fileName, AutomationModel.Entries.Automation.ImportExportPreparer, convertLeadframeLoadEntryToSetUseLeadframeEntries, baseFileName);
                        if (importAutomationScriptAsXml)
                        {
                            // Human-readable mode: for "dir/x.ext" the file "dir/x.xml" is looked
                            // for, and if present its bytes replace the imported script, which is
                            // saved at once.
                            string xmlFileName = Path.ChangeExtension(fileName, ".xml");
                            if (File.Exists(xmlFileName))
                            {
                                Trace.WriteLine("Reading '" + xmlFileName + "'");
                                item.MACR_Automation = File.ReadAllBytes(xmlFileName);
                                Trace.WriteLine("Read '" + xmlFileName + "'");
                                _automationDataService.SavePendingChanges();
                            }
                        }

                        if (item != null)
                        {
                            Utils.ReportProgress($"Successfully imported automation script from '{fileName}'");
                            newAutomations.Add(item);
                            // Keeps the data service's known-name table in step with each imported
                            // number and name.
                            _automationDataService.AddOrUpdateKnownAutomationName(item.MACR_AutomationNr, item.MACR_AutomationName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
                var observableCollection = this._dvs_automations.Source as BindingList<MACR_Automations>;
                if (observableCollection != null)
                {
                    foreach (var item in newAutomations)
                    {
                        observableCollection.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Menu variant that also reads a matching XML file for each imported script.
        /// </summary>
        private void MiImportAutomationHumanReadable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.ImportAutomations(true, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Menu variant that asks the import to convert leadframe load entries.
        /// </summary>
        private void MiImportAutomationConvertLeadframeLoadEntryToSetUseLeadframeEntries_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.ImportAutomations(false, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion //Automation Grid Buttons

        #region Other Button Click 

        /// <summary>
        /// Barcode services must be prepared with the tester, parameters and this control before
        /// the parser window is shown.
        /// </summary>
        private void ButtonBarcodeParser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SharedClasses.BarcodeServices.PrepareBarcodeServices(_tester, machineParameters, this);
                SharedClasses.BarcodeServices.ShowBarcodeParser(new AutomationBarcodeParserData(machineParameters), true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reloads the grid from the database, which drops any unsaved grid-only state.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                LoadAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the excluded testers for all selected automations and lets the user edit them in a
        /// dialog; on OK they are saved, committed and the grid reloaded so the tester filter
        /// applies.
        /// </summary>
        private void ButtonAutomationTesters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var selectedItems = dbAutomations.SelectedItems;
                if (selectedItems == null)
                {
                    Utils.ReportProgress("No automation(s) selected. Make sure to select one or multiple automations");
                }
                else
                {
                    var excludedTesters = _automationDataService.ExcludedTestersforAutomations(selectedItems);
                    var dlg = new WindowTestersSelection(_tester, excludedTesters);
                    if (dlg.ShowDialog() == true)
                    {
                        excludedTesters = dlg.ExcludedTesters;
                        _automationDataService.SaveExcludedTestersForAutomations(excludedTesters, selectedItems);
                        _automationDataService.SavePendingChanges();
                        LoadAutomations();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Refuses a barcode run while editing is active; otherwise asks for a barcode, stores it
        /// in ParseString and runs the automation found for it with this tester's serial number.
        /// </summary>
        private void BtnRunAutomationFromBarcode_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (this._automationRunOrEditService.EditMode())
                {
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                        CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessage,
                        CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessageTitle, MessageBoxButton.OK);
                }
                else
                {
                    if (RequestBarcode(out var barcode))
                    {
                        this.ParseString = barcode;
                        RunAutomationFromBarcode(barcode, _tester?.SerialNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Each time a single automation becomes the grid's SelectedItem it is reported to the
        /// remote host, including its method parameters.
        /// </summary>
        private void SelectionAutomation_Changed(object sender, DataGridSelectionChangedEventArgs e)
        {
            try
            {
                var selectedAutomation = dbAutomations.SelectedItem as MACR_Automations;
                if (selectedAutomation != null)
                {
                    ReportSelectedRecipeAndMethodParameters(selectedAutomation);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnRunAsIfRemotelyControlled_Click(object sender, RoutedEventArgs e)
        {
        }


        #endregion //Other Button Click 
    }
}
