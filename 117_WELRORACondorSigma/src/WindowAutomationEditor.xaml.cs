using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowAutomationEditor.xaml
    /// </summary>
    public partial class WindowAutomationEditor : Window
    {
        /// <summary>
        /// Verbose level of this switch enables the extra function-call logging in the lazy tab
        /// loaders and in LoadEditor.
        /// </summary>
        static TraceSwitch logAutomation = new TraceSwitch("logAutomation", "");

        private readonly IAutomationDataServiceUI _automationDataService;
        private readonly IAutomationRunOrEditServiceUI _automationRunOrEditService;
        private readonly MACR_Automations _automationUnderEdit;
        private readonly IRemoteHost _remoteHost;
        private readonly ITester _tester;
        private readonly IUserRightsEvaluator _userRightsEvaluator;

        private string windowTitle = "";
        private string originalName;
        Window MainWindowinstance;

        public WindowAutomationEditor()
        {
            InitializeComponent();
            // Keeps the plain XAML title so each later title update appends the automation name to
            // this base instead of to an earlier suffix.
            windowTitle = Title;
        }

        /// <summary>
        /// Chains to this() so InitializeComponent has created the named tab, group and panel
        /// controls before the handlers below are attached to them.
        /// </summary>
        public WindowAutomationEditor(ITester tester, MACR_Automations automation, IRemoteHost reportRecipeChanges, Window mainWindow,
                                      IUserRightsEvaluator userRightsEvaluator,
                                      IAutomationDataServiceUI automationDataService, IAutomationRunOrEditServiceUI automationRunOrEditService,
                                      bool startInEasyEditor = false) : this() // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {
            Utils45.LogFunctionCall("'" + automation.MACR_AutomationName + "'", GetType(), ".ctor");
            //Crucial
            _tester = tester;

            //Services
            _automationDataService = automationDataService;
            _automationRunOrEditService = automationRunOrEditService;

            //MACR_Automations
            _automationUnderEdit = automation;

            //User Rights and remote host that indicates when the automation needs to be saved
            _userRightsEvaluator = userRightsEvaluator;
            if (automation != null)
            {
                //Remember the automations original name
                originalName = automation.MACR_AutomationName;
            }
            _remoteHost = reportRecipeChanges;

            //CameraControls
            List<UserControl> CameraControls = tester.GetCameraControlsForAutomationEditor();
            // The camera panel stays collapsed when the tester returns null or an empty list, and
            // mainWindow is kept only when there are camera controls.
            if (CameraControls != null && CameraControls.Count > 0)
            {
                Panel_CameraControls.Visibility = Visibility.Visible;
                foreach (UserControl cc in CameraControls)
                {
                    Panel_CameraControls.Children.Add(cc);
                }
                MainWindowinstance = mainWindow;
            }

            // Content is built once the window has loaded. Index 2 is the Program tab, because the
            // XAML tab order is Automation, Samples, Program.
            Loaded += (_, _) => 
            {                
                LoadEditor(tester, automation);
               
                if (startInEasyEditor)
                {
                    tabAutomationEditMenu.SelectedIndex = 2;
                }
            };
            // Both loaders return at once when their group already has content, so repeated
            // bring-into-view requests build each control only once.
            tabitemAutomation.RequestBringIntoView += (_, _) => LoadAutomationSettings(tester, automation);
            tabitemMethod.RequestBringIntoView += (_, _) => LoadAutomationSampleDefinitions(automation, tester);

            // Captured by the handler below and holds the last tab really switched to. It starts
            // at 0, the first tab.
            int selectedIndex = 0;
            tabAutomationEditMenu.SelectionChanged += (_, _) =>
            {
                try
                {
                    //Only fire this event for real if the index has changed
                    if (selectedIndex != tabAutomationEditMenu.SelectedIndex) // We are being invoked on SelectionChanged event even for child controls                    
                    {                        
                        Title = windowTitle + " [" + _automationUnderEdit.MACR_AutomationName + "]";
                    
                        if (selectedIndex >= 2 && tabAutomationEditMenu.SelectedIndex < 2) //we are moving off the "Program" tab rather than moving onto it->                        
                            NoTaskUnloadAutomationProgram(); //Don't want the automation running in the background when you are on the 'edit Sample settings' tab
                    
                        //Select the 'Program' tab
                        if (tabAutomationEditMenu.SelectedIndex >= 2)
                        
                            LoadAutomationProgram();                        
                    
                        else //Disable joystick buttons when we're not on the program tab
                        
                            tester.GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(false);
                    

                        // Updated only after the load or unload succeeds. After an exception the
                        // old index stays, so the next selection change retries the transition.
                        selectedIndex = tabAutomationEditMenu.SelectedIndex;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

            //When the window is closing this method is called
            Closing += (s, e) =>
            {
                try
                {
                    // Runs on every close, even if the Program tab was never opened, so the
                    // current automation is always saved and reported before the window goes.
                    NoTaskUnloadAutomationProgram();

                    tester.GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(false);                   

                    //Remember window position and size in the properties file
                    Properties.Settings.Default.PlacementWindowAutomationEditor = Utils.SerializeWindowPlacement(this);
                    Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
        }

        /// <summary>
        /// Placement is restored once the window handle exists but before the window is first
        /// shown, so it does not visibly jump.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            //Set window size and position
            Utils.RestoreWindowPlacement(this, Properties.Settings.Default.PlacementWindowAutomationEditor);
        }

        #region event handlers
   
        private void LoadEditor(ITester tester, MACR_Automations automation)
        {
            if (logAutomation.TraceVerbose) Utils45.LogFunctionCall(this);

            try
            {
                //Add the name of the automation to the window title
                Title = windowTitle + " [" + automation.MACR_AutomationName + "]";
                
                LoadAutomationSettings(tester, automation);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        //Show automation settings
        private void LoadAutomationSettings(ITester tester, MACR_Automations automation)
        {
            if (groupAutomationSettings.Content == null)
            {
                if (logAutomation.TraceVerbose) Utils45.LogFunctionCall(this);

                try
                {
                    groupAutomationSettings.Content = new UserControlAutomationSettings(tester, automation);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        //Show automation sample definitions
        private void LoadAutomationSampleDefinitions(MACR_Automations automation, ITester tester)
        {
            if (groupSampleDefinition.Content == null)
            {
                if (logAutomation.TraceVerbose) Utils45.LogFunctionCall(this);

                try
                {
                    List<MACR_SampleDefinitions> automationSamples = null;
                    var result = _automationDataService.GetSampleDefinitionsForAutomation(automation.MACR_AutomationNr);

                    // A null result becomes an empty list, so the sample control is still built,
                    // just with no samples.
                    if (result == null)
                    {
                        //Prior behaviour was to simulate Griper when you cannot access the db. Now you don't get a measurement unit at all when Griper has not yet been defined for the Automation (WINCSI-2895).
                        automationSamples = new List<MACR_SampleDefinitions>();
                    }
                    else
                    {
                        automationSamples = result.ToList();
                    }

                    groupSampleDefinition.Content = new UserControlAutomationSampleDefinitions(automation.MACR_AutomationNr, automationSamples, tester, _automationDataService);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Clears the program editor, saves the automation and, when a remote host is set, reports
        /// a rename as a delete of the old name, then an update under the current name.
        /// originalName moves forward so the same delete is not sent again on the next unload.
        /// Without a remote host only the save happens, and originalName is left unchanged.
        /// </summary>
        private void NoTaskUnloadAutomationProgram()
        {
            groupProgramEditor.Content = null;

            _automationRunOrEditService.SaveCurrentAutomation();

            if (_remoteHost != null)
            {
                //If the automations name was changed...
                if (originalName != _automationUnderEdit.MACR_AutomationName)
                {
                    //...make Scada delete the original... 
                    _remoteHost.ReportRecipeDeleted(originalName);

                    //...remember the new name
                    originalName = _automationUnderEdit.MACR_AutomationName;
                }

                //To Scada: save automation and its methods
                _remoteHost.ReportRecipeUpdated(_automationUnderEdit.MACR_AutomationName);
                ReportSelectedRecipeAndMethodParameters(_automationUnderEdit);
            }
        }

        /// <summary>
        /// Builds a new editor control every time the Program tab is entered, because leaving that
        /// tab sets the content back to null.
        /// </summary>
        private void LoadAutomationProgram()
        {
            Utils45.LogFunctionCall(this);

            try
            {
                //First make sure all samples are saved because they're needed in the automation editor
                _automationDataService.SavePendingChanges();

                groupProgramEditor.Content = _automationRunOrEditService.GetAutomationEditorControl(_userRightsEvaluator, this);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion event handlers

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Trim(' ') removes only spaces, at both ends but not tabs. For example, "Test "
                // is renamed to "Test" and written through the data service at once.
                if (_automationUnderEdit.MACR_AutomationName.Trim(' ') != _automationUnderEdit.MACR_AutomationName)
                {  //have to call the db bc trailing spaces are not saved locally
                    _automationUnderEdit.MACR_AutomationName = _automationUnderEdit.MACR_AutomationName.Trim(' ');
                    _automationDataService.AddOrUpdateKnownAutomationName(_automationUnderEdit.MACR_AutomationNr, _automationUnderEdit.MACR_AutomationName); // This will save the automation name immediately
                }

                // Inner try, so a failed save is reported but the window still closes. Close then
                // raises Closing, which unloads, saves and reports again.
                try
                {
                    _automationDataService.SavePendingChanges();
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends the selected recipe name, then one report for each non-null method returned for
        /// the automation. A null method list sends only the name.
        /// </summary>
        private void ReportSelectedRecipeAndMethodParameters(MACR_Automations selectedAutomation)
        {
            if (_remoteHost != null)
            {
                _remoteHost.ReportSelectedRecipe(selectedAutomation.MACR_AutomationName);

                var pm = _automationDataService.GetAllMethodsForAutomation(selectedAutomation);
                if (pm != null)
                {
                    foreach (var mex in pm)
                    {
                        //Required for a strange runtime error
                        if (mex != null)
                        {
                            IMethodExport methodExport = mex;
                            _remoteHost.ReportMethodParameters(methodExport);
                        }
                    }
                }
            }
        }
    }
}
