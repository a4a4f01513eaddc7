/*
 * Supplies the WPF commands that automation entry views bind to. Load commands prepare an entry's
 * derived state when its control appears. Click commands open modal settings, rename and
 * configuration dialogs. Focus and text commands push edited coordinates back into the entry. Each
 * command wraps an Action<object> that InitCommands builds once; the parameter is the entry,
 * tested by type, so any other object is ignored. Several handlers share a staging value,
 * MovePositionForCalculations: load handlers seed it from the entry's real position and lost-focus
 * handlers copy it back, then refresh the indexed automation through
 * ViewModelAutomationCommands.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Views;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.MapToFieldNamesService;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Holds no entry state of its own apart from the easy-automation flag and the data service
    /// reference. Each command receives the entry it acts on as its parameter, so one instance can
    /// serve every entry control in the editor.
    /// </summary>
    public sealed class ViewModelAutomationEntryCommands : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Backing field for IsEasyAutomationEnabled; the setter below compares against it before
        /// raising a notification.
        /// </summary>
        bool _isEasyAutomationEnabled;
        public bool IsEasyAutomationEnabled
        {
            get => _isEasyAutomationEnabled;
            // Raises PropertyChanged only when the value actually differs, so assigning the same
            // value twice produces no redundant binding updates.
            set
            {
                if (_isEasyAutomationEnabled != value)
                {
                    _isEasyAutomationEnabled = value;
                    OnPropertyChanged(nameof(IsEasyAutomationEnabled));
                }
            }
        }

        /// <summary>
        /// Read by AutomationReferenceEntryLoaded, which calls GetKnownAutomationNames on it
        /// without a null check. It must therefore be assigned before any automation reference
        /// entry control loads.
        /// </summary>
        public IAutomationDataServiceUI AutomationDataService { get; set; }

        #region easy Automation unit support
        /// <summary>
        /// The unit texts are read from the presets on every get, so a binding shows whatever unit
        /// is current when it evaluates. This class raises no change notification for them.
        /// </summary>
        public string UnitAngleText => UnitAnglePreset.Unit;
        public string UnitForceText => UnitForcePreset.Unit;
        public string UnitLengthText => UnitLengthPreset.Unit;
        public string UnitLengthTextInBrackets => UnitLengthPreset.UnitInBrackets;
        /// <summary>
        /// Combined from two presets, so it follows changes to either. If the length unit were mm
        /// and the time unit s, this would read mm/s.
        /// </summary>
        public string UnitVelocityText => $"{UnitLengthPreset.Unit}/{UnitTimePreset.Unit}";
        #endregion easy Automation unit support

        #region Commands

        #region Commands in ViewModelAutomationEntryCommands
        /// <summary>
        /// Commands with private setters are assigned only in InitCommands. The view binds to them
        /// by property name.
        /// </summary>
        public ICommand AdvancedClickCommand { get; private set; }

        public ICommand AutohookLoadedCommand { get; private set; }

        public ICommand AutohookUnloadedCommand { get; private set; }

        public ICommand CameraAutoFocusSettingsClickedCommand { get; private set; }

        public ICommand ConfigureContainerCheckEasyCommand { get; private set; }

        public ICommand ConfigureContainerConfigureEasyAutomationClickCommand { get; private set; }

        public ICommand FiducialEditNameClickCommand { get; private set; }

        public ICommand FiducialEntryLoadedCommand { get; private set; }

        public ICommand LeadframeLeadframeTypeLoadedCommand { get; private set; }

        public ICommand MoveEntryLoadedCommand { get; private set; }

        public ICommand MoveSpecialPositionEntryLoadedCommand { get; private set; }

        public ICommand OffsetEntryLoadedCommand { get; private set; }

        /// <summary>
        /// Unlike most commands, this one and the barcode command below have public setters, so
        /// code outside this class can replace them. It is wired to
        /// SampleDefinitionParametersLoaded, which accepts any AutomationEntryWithSampleDefinition.
        /// </summary>
        public ICommand SampleDefinitionLoadedCommand { get; set; }

        public ICommand SampleDefinitionParametersBarcodeSettingsClickCommand { get; set; }

        public ICommand SampleDefinitionParametersGradingRunSettingsClickCommand { get; private set; }

        public ICommand SampleDefinitionParametersPictureRunSettingsClickCommand { get; private set; }

        public ICommand SensorEntryLoadedCommand { get; private set; }

        public ICommand SetDigitalIOLoadedCommand { get; private set; }

        public ICommand SetDigitalIOUnLoadedCommand { get; private set; }

        public ICommand SetMatrixEditNameClickCommand { get; private set; }

        public ICommand SetMatrixInitialPositionParametersClickCommand { get; private set; }

        public ICommand SetMatrixOffsetParametersClickCommand { get; private set; }

        public ICommand TestAtPositionParametersConfigureTestOptionsClickCommand { get; private set; }

        public ICommand TestAtPositionParametersLoadedCommand { get; private set; }

        public ICommand TestAtPositionParametersEndPointCheckedCommand { get; private set; }

        public ICommand TestEntryLoadedCommand { get; private set; }

        public ICommand TestImageProcessingLoadedCommand { get; private set; }

        public ICommand UseFiducialEntryLoadedCommand { get; private set; }

        public ICommand UseLeadframeIndexLoadedCommand { get; private set; }

        public ICommand UseLeadframeSettingsClickedCommand { get; private set; }

        public ICommand AutomationReferenceEntryLoadedCommand { get; private set; }

        public ICommand WaitParameterEntryLoadedCommand { get; private set; }

        public ICommand WaitParameterEditInputParametersClickCommand { get; private set; }

        public ICommand WaitParameterEditWaitMessageClickCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationXLostFocusCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationXTextChangedCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationYLostFocusCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationYTextChangedCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationZLostFocusCommand { get; private set; }

        public ICommand XYZPVectorEasyAutomationZTextChangedCommand { get; private set; }
        #endregion Commands in ViewModelAutomationEntryCommands

        #endregion Commands

        /// <summary>
        /// Commands are built in the constructor, so they are non-null before any view binds to
        /// them.
        /// </summary>
        public ViewModelAutomationEntryCommands()
        {
            InitCommands();
        }

        /// <summary>
        /// Shared instance, created when the type is first initialized. The constructor stays
        /// public, so any other instance gets its own commands and its own AutomationDataService.
        /// </summary>
        public static ViewModelAutomationEntryCommands Instance { get; } = new ViewModelAutomationEntryCommands();

        #region CommandsImplementation

        /// <summary>
        /// Each factory method is called exactly once here. The lambda it returns becomes the
        /// command body, so per-command setup inside a factory runs once, not on every execution.
        /// The second argument is a "ClassName.Method" label string. Click commands pass an extra
        /// true argument that the load, unload and focus commands omit.
        /// </summary>
        void InitCommands()
        {
            const string classname = nameof(ViewModelAutomationEntryCommands);

            AdvancedClickCommand = new DelegateCommand(AdvancedClick(), $"{classname}.{nameof(AdvancedClick)}", true);

            AutohookLoadedCommand = new DelegateCommand(AutohookLoaded(), $"{classname}.{nameof(AutohookLoaded)}");
            AutohookUnloadedCommand = new DelegateCommand(AutohookUnloaded(), $"{classname}.{nameof(AutohookUnloaded)}");

            CameraAutoFocusSettingsClickedCommand = new DelegateCommand(CameraAutoFocusSettingsClicked(), $"{classname}.{nameof(CameraAutoFocusSettingsClicked)}", true);

            ConfigureContainerCheckEasyCommand = new DelegateCommand(ConfigureContainerCheckEasy(), $"{classname}.{nameof(ConfigureContainerCheckEasy)}", true);
            ConfigureContainerConfigureEasyAutomationClickCommand = new DelegateCommand(ConfigureContainerConfigureEasyAutomationClick(), $"{classname}.{nameof(ConfigureContainerConfigureEasyAutomationClick)}", true);

            FiducialEditNameClickCommand = new DelegateCommand(FiducialEditNameClick(), $"{classname}.{nameof(FiducialEditNameClick)}", true);

            FiducialEntryLoadedCommand = new DelegateCommand(FiducialEntryLoaded(), $"{classname}.{nameof(FiducialEntryLoaded)}");

            LeadframeLeadframeTypeLoadedCommand = new DelegateCommand(LeadframeLeadframeTypeLoaded(), $"{classname}.{nameof(LeadframeLeadframeTypeLoaded)}");

            MoveEntryLoadedCommand = new DelegateCommand(MoveEntryLoaded(), $"{classname}.{nameof(MoveEntryLoaded)}");

            MoveSpecialPositionEntryLoadedCommand = new DelegateCommand(MoveSpecialPositionEntryLoaded(), $"{classname}.{nameof(MoveSpecialPositionEntryLoaded)}");

            OffsetEntryLoadedCommand = new DelegateCommand(OffsetEntryLoaded(), $"{classname}.{nameof(OffsetEntryLoaded)}");

            // The property name and the factory name differ here: SampleDefinitionLoadedCommand
            // runs SampleDefinitionParametersLoaded.
            SampleDefinitionLoadedCommand = new DelegateCommand(SampleDefinitionParametersLoaded(), $"{classname}.{nameof(SampleDefinitionParametersLoaded)}");

            SampleDefinitionParametersBarcodeSettingsClickCommand = new DelegateCommand(SampleDefinitionParametersBarcodeSettingsClick(), $"{classname}.{nameof(SampleDefinitionParametersBarcodeSettingsClick)}", true);
            SampleDefinitionParametersGradingRunSettingsClickCommand = new DelegateCommand(SampleDefinitionParametersGradingRunSettingsClick(), $"{classname}.{nameof(SampleDefinitionParametersGradingRunSettingsClick)}", true);
            SampleDefinitionParametersPictureRunSettingsClickCommand = new DelegateCommand(SampleDefinitionParametersPictureRunSettingsClick(), $"{classname}.{nameof(SampleDefinitionParametersPictureRunSettingsClick)}", true);

            SensorEntryLoadedCommand = new DelegateCommand(SensorEntryLoaded(), $"{classname}.{nameof(SensorEntryLoaded)}");

            SetDigitalIOLoadedCommand = new DelegateCommand(SetDigitalIOLoaded(), $"{classname}.{nameof(SetDigitalIOLoaded)}");
            SetDigitalIOUnLoadedCommand = new DelegateCommand(SetDigitalIOUnloaded(), $"{classname}.{nameof(SetDigitalIOUnloaded)}");

            SetMatrixEditNameClickCommand = new DelegateCommand(SetMatrixEditNameClick(), $"{classname}.{nameof(SetMatrixEditNameClick)}", true);

            SetMatrixInitialPositionParametersClickCommand = new DelegateCommand(SetMatrixInitialPositionParametersClick(), $"{classname}.{nameof(SetMatrixInitialPositionParametersClick)}", true);

            SetMatrixOffsetParametersClickCommand = new DelegateCommand(SetMatrixOffsetParametersClick(), $"{classname}.{nameof(SetMatrixOffsetParametersClick)}", true);

            TestAtPositionParametersConfigureTestOptionsClickCommand = new DelegateCommand(TestAtPositionParametersConfigureTestOptionsClick(), $"{classname}.{nameof(TestAtPositionParametersConfigureTestOptionsClick)}", true);

            TestAtPositionParametersLoadedCommand = new DelegateCommand(TestAtPositionParametersLoaded(), $"{classname}.{nameof(TestAtPositionParametersLoaded)}");

            TestAtPositionParametersEndPointCheckedCommand = new DelegateCommand(TestAtPositionParametersEndPointChecked(), $"{classname}.{nameof(TestAtPositionParametersEndPointChecked)}", true);

            TestEntryLoadedCommand = new DelegateCommand(TestEntryLoaded(), $"{classname}.{nameof(TestEntryLoaded)}");

            TestImageProcessingLoadedCommand = new DelegateCommand(TestImageProcessingLoaded(), $"{classname}.{nameof(TestImageProcessingLoaded)}");

            UseFiducialEntryLoadedCommand = new DelegateCommand(UseFiducialEntryLoaded(), $"{classname}.{nameof(UseFiducialEntryLoaded)}");

            AutomationReferenceEntryLoadedCommand = new DelegateCommand(AutomationReferenceEntryLoaded(), $"{classname}.{nameof(AutomationReferenceEntryLoaded)}");

            WaitParameterEntryLoadedCommand = new DelegateCommand(WaitParameterEntryLoaded(), $"{classname}.{nameof(WaitParameterEntryLoaded)}");

            // The label for this command uses the command property's name rather than the factory
            // method's name, which is the form the other commands use.
            UseLeadframeSettingsClickedCommand = new DelegateCommand(UseLeadframeEntrySettingsClicked(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(UseLeadframeSettingsClickedCommand)}", true);

            WaitParameterEditInputParametersClickCommand = new DelegateCommand(WaitParameterEditInputParametersClick(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(WaitParameterEditInputParametersClick)}", true);

            WaitParameterEditWaitMessageClickCommand = new DelegateCommand(WaitParameterEditWaitMessageClick(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(WaitParameterEditWaitMessageClick)}", true);

            // The XYZ commands come in pairs per axis. LostFocus writes the edited staging
            // position back into the entry. TextChanged only refreshes the indexed automation
            // without any write-back.
            XYZPVectorEasyAutomationXLostFocusCommand = new DelegateCommand(XYZPVectorEasyAutomationXLostFocus(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationXLostFocus)}");
            XYZPVectorEasyAutomationXTextChangedCommand = new DelegateCommand(XYZPVectorEasyAutomationXTextChanged(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationXTextChanged)}");
            XYZPVectorEasyAutomationYLostFocusCommand = new DelegateCommand(XYZPVectorEasyAutomationYLostFocus(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationYLostFocus)}");
            XYZPVectorEasyAutomationYTextChangedCommand = new DelegateCommand(XYZPVectorEasyAutomationYTextChanged(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationYTextChanged)}");
            XYZPVectorEasyAutomationZLostFocusCommand = new DelegateCommand(XYZPVectorEasyAutomationZLostFocus(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationZLostFocus)}");
            XYZPVectorEasyAutomationZTextChangedCommand = new DelegateCommand(XYZPVectorEasyAutomationZTextChanged(), $"{nameof(ViewModelAutomationEntryCommands)}.{nameof(XYZPVectorEasyAutomationZTextChanged)}");
        }

        #region ViewModelAutomationEntryCommands

        /// <summary>
        /// Marks the auto-hook entry as the editor selection before opening the dialog. It then
        /// asks the entry's parameters for a control built with the true flag and shows it modally,
        /// titled with a resource string.
        /// </summary>
        Action<object> AdvancedClick()
        {
            return (x) =>
            {
                if (x is AutoHookEntry autoHook)
                {
                    // Selection is set first, so the editor reflects the entry being edited while
                    // the modal window is open.
                    ViewModelAutomationCommands.Instance.SetEditorSelection(autoHook);
                    var advancedAutoHook = autoHook.AutoHookParameters.GetAutoHookUserControlMethod(true);
                    UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(Resources.Complete_autohook_parameters, advancedAutoHook);
                }
            };
        }

        /// <summary>
        /// A new automation-mode control is created on every load and stored on the entry,
        /// replacing any earlier one. The view can then present it through
        /// AutoHookParametersContent.
        /// </summary>
        Action<object> AutohookLoaded()
        {
            return (x) =>
            {
                if (x is AutoHookEntry autoHook)
                {
                    autoHook.AutoHookParametersContent = autoHook.AutoHookParameters.GetAutoHookUserControlAutomation();
                }
            };
        }

        /// <summary>
        /// Runs no action for any parameter; the unload binding of the auto-hook view resolves to
        /// this empty body.
        /// </summary>
        Action<object> AutohookUnloaded()
        {
            return (x) =>
            {
                
            };
        }

        Action<object> ConfigureContainerCheckEasy()
        {
            return (x) =>
            {
                if(x is AutomationEntryContainer automationEntryContainer)
                {
                    // The check box's two-way binding has toggled IsEnabled before the command
                    // runs: enabled now means the click started from off, so configure it.
                    if(automationEntryContainer.EasyAutomation.IsEnabled)
                    {
                        // Opens the same dialog as the explicit configure button, so switching
                        // easy automation on leads straight into its settings.
                        ShowConfigurationDialog(automationEntryContainer);
                    }
                    else
                    {
                        // Shown when the check box has just switched easy automation off. Only the
                        // warning is displayed; no other state is changed here.
                        Utils.MessageBoxImpl.MessageBoxShow(new Window(), "Easy automation is disabled. Please verify z-positions to make sure no collisions occur.", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
                    }
                }
            };
        }

        /// <summary>
        /// Opens the configuration dialog whatever the current IsEnabled value is, unlike the check
        /// box command.
        /// </summary>
        Action<object> ConfigureContainerConfigureEasyAutomationClick()
        {
            return (x) =>
            {
                if (x is AutomationEntryContainer automationEntryContainer)
                {
                    ShowConfigurationDialog(automationEntryContainer);
                }
            };
        }

        /// <summary>
        /// Shared by both container commands. It sets the editor selection to the container and
        /// then opens the configuration window modally. The window's view model gets the
        /// container's EasyAutomation object and its tester. The dialog result is not inspected, so
        /// nothing here depends on how the window was closed.
        /// </summary>
        void ShowConfigurationDialog(AutomationEntryContainer automationEntryContainer)
        {
            ViewModelAutomationCommands.Instance.SetEditorSelection(automationEntryContainer);
            ViewWindowConfigureEasyAutomation configureEasyAutomationWindow = new ViewWindowConfigureEasyAutomation(new ViewModelConfigureEasyAutomation(automationEntryContainer.EasyAutomation, automationEntryContainer.GetTester()));
            configureEasyAutomationWindow.ShowDialog();
        }

        /// <summary>
        /// The window's DataContext is the camera settings entry itself, so its bindings act on the
        /// entry with no intermediate copy.
        /// </summary>
        Action<object> CameraAutoFocusSettingsClicked()
        {
            return (x) =>
            {
                if (x is CameraSettingsEntry cameraSettingsEntry)
                {
                    Window viewCameraSettingsWindow = new ViewWindowCameraAutoFocusSettings()
                    {
                        DataContext = cameraSettingsEntry,
                    };
                    // The call blocks until the window closes, because the dialog is modal.
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewCameraSettingsWindow);
                }
            };
        }

        /// <summary>
        /// Opens a rename dialog seeded with the fiducial's OriginalName, the kind label
        /// "fiducial", and the names already taken. The new name is applied only when the dialog
        /// returns true.
        /// </summary>
        Action<object> FiducialEditNameClick()
        {
            return (x) =>
            {
                if (x is SetFiducialEntry setFiducial)
                {
                    ViewModelAutomationCommands.Instance.SetEditorSelection(setFiducial);

                    ViewModelEditElement viewModelEditFiducialName = new ViewModelEditElement(setFiducial.OriginalName, "fiducial", setFiducial.UnavailableNames);
                    ViewWindowEditElement viewWindowEditFiducialName = new ViewWindowEditElement(viewModelEditFiducialName);
                    viewWindowEditFiducialName.ShowDialog();
                    
                    // DialogResult is a nullable bool, so a cancelled or closed window (false or
                    // null) leaves the name unchanged.
                    if(viewWindowEditFiducialName.DialogResult == true)
                    {
                        setFiducial.SetName(viewModelEditFiducialName.SelectedName);
                    }
                }
            };
        }
        
        /// <summary>
        /// Seeds the staging position from the programmed fiducial start. The XYZ lost-focus
        /// handlers copy the staged value back into ProgrammedFiducialStartPosition.
        /// </summary>
        Action<object> FiducialEntryLoaded()
        {
            return (x) =>
            {
                if (x is SetFiducialEntry setFiducial)
                {
                    setFiducial.MovePositionForCalculations = setFiducial.ProgrammedFiducialStartPosition;
                }
            };
        }

        /// <summary>
        /// Fills the list of leadframe type names only when either the selected type or the list is
        /// still null. An entry that already has both keeps its values across repeated loads.
        /// </summary>
        Action<object> LeadframeLeadframeTypeLoaded()
        {
            return (x) =>
            {
                if (x is LeadframeSelectLeadframeType selectLeadframeType)
                {
                    if (selectLeadframeType.LeadframeType == null || selectLeadframeType.LeadframeTypes == null)
                    {
                        // Any exception while reading the tester or its leadframe loader is
                        // swallowed, and the list is then treated as missing.
                        try
                        {
                            ITester tester = selectLeadframeType.GetTester();
                            selectLeadframeType.LeadframeTypes = tester.LeadframeLoader.GetNamesOfLeadframes();
                        }
                        catch (Exception)
                        {
                            selectLeadframeType.LeadframeTypes = null;
                        }
                        // After this check the list always holds at least one name. When the
                        // tester gives none, or failed, the entry gets the three fixed names
                        // below.
                        if(selectLeadframeType.LeadframeTypes == null || selectLeadframeType.LeadframeTypes.Count == 0)
                        {
                            selectLeadframeType.LeadframeTypes = new List<string> { "type 1", "type 2", "type 3" };
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Seeds the staging position from MovePosition. The general AutomationEntry branch of the
        /// lost-focus handlers writes it back to MovePosition.
        /// </summary>
        Action<object> MoveEntryLoaded()
        {
            return (x) =>
            {
                if (x is MoveEntry)
                {
                    MoveEntry moveEntry = x as MoveEntry;
                    moveEntry.MovePositionForCalculations = moveEntry.MovePosition;
                }
            };
        }

        /// <summary>
        /// Copies the tester's named special positions onto the entry each time its control loads.
        /// The result of GetTester is used without a null check.
        /// </summary>
        Action<object> MoveSpecialPositionEntryLoaded()
        {
            return (x) =>
            {
                if (x is MoveSpecialPositionEntry)
                {
                    MoveSpecialPositionEntry moveSpecialPositionEntry = x as MoveSpecialPositionEntry;
                    ITester tester = moveSpecialPositionEntry.GetTester();
                    moveSpecialPositionEntry.NamedSpecialPositions = tester.NamedSpecialPositions;
                }
            };
        }

        /// <summary>
        /// Seeds the staging position from Offset, because the lost-focus handlers treat an offset
        /// entry's staged value as its offset, not as a move position.
        /// </summary>
        Action<object> OffsetEntryLoaded()
        {
            return (x) =>
            {
                if (x is OffsetEntry)
                {
                    OffsetEntry offsetEntry = x as OffsetEntry;
                    offsetEntry.MovePositionForCalculations = offsetEntry.Offset;
                }
            };
        }

        /// <summary>
        /// Selects the entry and opens the barcode settings view bound directly to it, so edits
        /// land on the entry itself.
        /// </summary>
        Action<object> SampleDefinitionParametersBarcodeSettingsClick()
        {
            return (x) =>
            {
                if (x is SetSampleDefinitionEntry setSampleDefinitionEntry)
                {
                    ViewModelAutomationCommands.Instance.SetEditorSelection(setSampleDefinitionEntry);
                    
                    ViewSampleDefinitionBarcodeSettings barcodeSettingsView = new ViewSampleDefinitionBarcodeSettings()
                    {
                        DataContext = setSampleDefinitionEntry,
                    };
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(barcodeSettingsView);
                }
            };
        }

        /// <summary>
        /// Works on the entry's existing grading settings, or on a new automation-mode instance
        /// when the entry has none. Nothing is shown or stored when GetGradingRunControl returns
        /// null.
        /// </summary>
        Action<object> SampleDefinitionParametersGradingRunSettingsClick()
        {
            return (x) =>
            {
                if (x is SetSampleDefinitionEntry setSampleDefinitionEntry)
                {
                    ViewModelAutomationCommands.Instance.SetEditorSelection(setSampleDefinitionEntry);
                    GradingRunSettings tempGradingRunSettings = setSampleDefinitionEntry.GradingRunForAutomation;
                    if (tempGradingRunSettings == null)
                    {
                        tempGradingRunSettings = new GradingRunSettings(automationMode: true);
                    }
                    
                    // The control is obtained from the settings object, so dialog edits act on
                    // tempGradingRunSettings.
                    var gradingRunControl = tempGradingRunSettings.GetGradingRunControl();
                    if (gradingRunControl != null)
                    {
                        UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement("Grading run setttings", gradingRunControl);
                        if(setSampleDefinitionEntry.GradingRunForAutomation == null)
                        {
                            setSampleDefinitionEntry.GradingRunForAutomation = new GradingRunSettings(automationMode: true);
                        }
                        // This final assignment decides what the entry keeps: its original
                        // settings object, or the new instance that was shown in the dialog.
                        setSampleDefinitionEntry.GradingRunForAutomation = tempGradingRunSettings;
                    }
                }
            };
        }
        
        /// <summary>
        /// Opens the picture run settings view with the settings object as DataContext. Afterwards
        /// it always stores that object back on the entry, whatever the dialog result was.
        /// </summary>
        Action<object> SampleDefinitionParametersPictureRunSettingsClick()
        {
            return (x) =>
            {
                if (x is SetSampleDefinitionEntry setSampleDefinitionEntry)
                {
                    ViewModelAutomationCommands.Instance.SetEditorSelection(setSampleDefinitionEntry);
                    
                    // Entries without picture settings get a new instance for the dialog, which
                    // the entry keeps afterwards.
                    PictureRunSettings tempPictureRunSettings = setSampleDefinitionEntry.PictureRunSettings;
                    if (tempPictureRunSettings == null)
                    {
                        tempPictureRunSettings = new PictureRunSettings();
                    }
                    
                    var viewPictureRunSettings = new ViewPictureRunSettings()
                    {
                        DataContext = tempPictureRunSettings,
                    };
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewPictureRunSettings);
                    setSampleDefinitionEntry.PictureRunSettings = tempPictureRunSettings;
                }
            };
        }
        
        /// <summary>
        /// Builds a new sensor view model and a new user control on every load and stores the
        /// control in SensorEntryContent for the view to display.
        /// </summary>
        Action<object> SensorEntryLoaded()
        {
            return (x) =>
            {
                if (x is SensorEntry)
                {
                    SensorEntry sensorEntry = x as SensorEntry;
                    ViewModelSensorEntry viewModelSensorEntry = new ViewModelSensorEntry(sensorEntry);
                    sensorEntry.SensorEntryContent = new ViewUserControlSensorEntry
                    {
                        DataContext = viewModelSensorEntry,
                    };
                }
            };
        }

        /// <summary>
        /// Loads the digital IO provider list from the tester when a tester exists. It then fills
        /// the output choices without forcing a rebuild, and subscribes to provider changes.
        /// </summary>
        Action<object> SetDigitalIOLoaded()
        {
            return (x) =>
            {
                if (x is SetDigitalIOEntry setDigitalIOEntry)
                {
                    ITester tester = setDigitalIOEntry.GetTester();
                    if (tester != null)
                    {
                        setDigitalIOEntry.DigitalIOProviders = tester.GetAllDigitalIOProviders();
                    }
                    // Passing false keeps an existing non-empty output list. A previously built
                    // list therefore survives a reload of the control.
                    UpdateAssociatedFunctions(setDigitalIOEntry, false);

                    // Removing the handler before adding it keeps exactly one subscription per
                    // entry, even when Loaded fires several times without an Unloaded in between.
                    setDigitalIOEntry.PropertyChanged -= SetDigitalIOEntry_PropertyChanged;
                    setDigitalIOEntry.PropertyChanged += SetDigitalIOEntry_PropertyChanged;
                }
            };
        }

        /// <summary>
        /// Detaches the provider-change handler, so an unloaded entry no longer calls back into
        /// this shared view model.
        /// </summary>
        Action<object> SetDigitalIOUnloaded()
        {
            return (x) =>
            {
                if (x is SetDigitalIOEntry setDigitalIOEntry)
                {
                    setDigitalIOEntry.PropertyChanged -= SetDigitalIOEntry_PropertyChanged;
                }
            };
        }

        /// <summary>
        /// Reacts only to ProviderName changes. It then forces a rebuild of the output list,
        /// because the old outputs belong to the previous provider.
        /// </summary>
        void SetDigitalIOEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(SetDigitalIOEntry.ProviderName))
            {
                SetDigitalIOEntry setDigitalIOEntry = sender as SetDigitalIOEntry;
                if(setDigitalIOEntry != null)
                {
                    UpdateAssociatedFunctions(setDigitalIOEntry, true);
                }
            }
        }

        /// <summary>
        /// Maintains OutputSelectionHelpers for the entry. An empty or null provider name clears
        /// the list to null. Otherwise the list is rebuilt when it is null, when it is empty, or
        /// when isPropertyChanged is true. If the tester or its output list is null, the existing
        /// helpers stay as they were.
        /// </summary>
        void UpdateAssociatedFunctions(SetDigitalIOEntry setDigitalIOEntry, bool isPropertyChanged)
        {
            if (string.IsNullOrEmpty(setDigitalIOEntry.ProviderName) == false)
            {
                if ((setDigitalIOEntry.OutputSelectionHelpers == null || setDigitalIOEntry.OutputSelectionHelpers.Count == 0) || isPropertyChanged)
                {
                    var digitalInputs = setDigitalIOEntry.GetTester()?.GetDigitalOutputs(setDigitalIOEntry.ProviderName);
                    if (digitalInputs != null)
                    {
                        setDigitalIOEntry.OutputSelectionHelpers = new List<SetDigitalIOEntry.OutputSelectionHelper>();
                        // Index is the position in the provider's output list. With two outputs,
                        // the helpers get Index 0 and Index 1, each carrying that output's two
                        // descriptions.
                        for (int i = 0; i < digitalInputs.Count; i++)
                        {
                            setDigitalIOEntry.OutputSelectionHelpers.Add(new SetDigitalIOEntry.OutputSelectionHelper
                            {
                                Index = i,
                                Description = digitalInputs[i].Description,
                                DescriptionOfAssociatedFunction = digitalInputs[i].DescriptionOfAssociatedFunction,
                            });
                        }
                    }
                }
            }
            else
            {
                setDigitalIOEntry.OutputSelectionHelpers = null;
            }
        }

        /// <summary>
        /// Same rename flow as the fiducial, with the kind label "matrix". The name changes only
        /// when the dialog returns true.
        /// </summary>
        Action<object> SetMatrixEditNameClick()
        {
            return (x) =>
            {
                if (x is MatrixEntry)
                {
                    MatrixEntry matrix = x as MatrixEntry;
                    ViewModelAutomationCommands.Instance.SetEditorSelection(matrix);

                    ViewModelEditElement viewModelEditMatrixName = new ViewModelEditElement(matrix.OriginalName, "matrix", matrix.UnavailableNames);
                    ViewWindowEditElement viewWindowEditMatrixName = new ViewWindowEditElement(viewModelEditMatrixName);
                    viewWindowEditMatrixName.ShowDialog();

                    if (viewWindowEditMatrixName.DialogResult == true)
                    {
                        matrix.SetName(viewModelEditMatrixName.SelectedName);
                    }
                }
            };
        }

        /// <summary>
        /// Finds the first indexed automation entry belonging to this matrix in the editor's
        /// current indexed automation. Both the matrix and that indexed entry go to the initial
        /// position view model before the window opens modally. No editor selection is set here.
        /// </summary>
        Action<object> SetMatrixInitialPositionParametersClick()
        {
            return (x) =>
            {
                if (x is MatrixEntry)
                {
                    MatrixEntry matrixEntry = x as MatrixEntry;
                    var indexedAutomation = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
                    IndexedAutomationEntry indexedAutomationEntry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(matrixEntry, indexedAutomation);
                    ViewModelInitialPosition viewModelInitialPosition = new ViewModelInitialPosition(matrixEntry, indexedAutomationEntry);
                    ViewWindowInitialPositionMatrix viewWindowInitialPositionMatrix = new ViewWindowInitialPositionMatrix()
                    {
                        DataContext = viewModelInitialPosition,
                    };
                    viewWindowInitialPositionMatrix.ShowDialog();
                }
            };
        }

        /// <summary>
        /// The offset window receives the matrix entry through its constructor rather than through
        /// a DataContext assignment.
        /// </summary>
        Action<object> SetMatrixOffsetParametersClick()
        {
            return (x) =>
            {
                if (x is MatrixEntry mEntry)
                {
                    WindowOffsetMatrix windowOffsetMatrix = new WindowOffsetMatrix(mEntry);
                    windowOffsetMatrix.ShowDialog();
                }
            };

        }

        /// <summary>
        /// Builds the list of automations this reference entry can choose from. It copies the
        /// service's known names, removes the automation returned by GetAutomation, and picks a
        /// default id if the current one is unknown.
        /// </summary>
        Action<object> AutomationReferenceEntryLoaded()
        {
            return (x) =>
            {
                if (x is AutomationReferenceEntry refEntry)
                {
                    // The copy into a new dictionary means the Remove below changes only this
                    // entry's list, not the dictionary the service returned.
                    refEntry.ExistingAutomations = new Dictionary<int, string>(AutomationDataService.GetKnownAutomationNames());

                    Automation automation = refEntry.GetAutomation();
                    // id is computed before the removal, so a selected id equal to the removed key
                    // still counts as found and is kept.
                    bool id = refEntry.ExistingAutomations.ContainsKey(refEntry.SelectedAutomationId);
                    if (refEntry.ExistingAutomations.ContainsValue(automation.AutomationName))
                    {
                        // If several ids carry the same name, only the first matching key is
                        // removed.
                        var keyToRemove = refEntry.ExistingAutomations.First(p => p.Value.Equals(automation.AutomationName)).Key;
                        refEntry.ExistingAutomations.Remove(keyToRemove);
                    }
                    bool name = refEntry.ExistingAutomations.Count > 0;
                    // Example: known {1:A, 2:B, 3:C}, own automation B, selected 7. Here id is
                    // false, key 2 is removed, {1, 3} remain, and the selection becomes the first
                    // key the dictionary enumerates.
                    if (id == false && name)
                    {
                        refEntry.SelectedAutomationId = refEntry.ExistingAutomations.Keys.First();
                    }
                }
            };
        }

        /// <summary>
        /// Selects the entry and gets its indexed entry back. When one is found, it searches for a
        /// fiducial entry and links it as the start point fiducial. It then opens the test options
        /// dialog and afterwards passes the entry to LatestSettingsForTestAtPosition.Remember,
        /// whatever the dialog result was.
        /// </summary>
        Action<object> TestAtPositionParametersConfigureTestOptionsClick()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry)
                {
                    TestAtPositionEntry testAtPosition = x as TestAtPositionEntry;
                    
                    IndexedAutomationEntry self = ViewModelAutomationCommands.Instance.SetAndGetEditorSelection(testAtPosition);

                    if (self != null)
                    {
                        var fiducialWithIndex = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(self, false);
                        // The pattern test rejects both a null search result and an item that is
                        // not a SetFiducialEntry. In both cases StartPointSetFiducial keeps its
                        // previous value.
                        if (fiducialWithIndex?.Item is SetFiducialEntry fiducial)
                        {
                            testAtPosition.StartPointSetFiducial = fiducial;
                        }
                    }

                    var dataContext = new ViewModelConfigureTestOptions(testAtPosition);
                    var view = new ViewWindowConfigureTestOptions(dataContext);
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(view);
                    LatestSettingsForTestAtPosition.Remember(testAtPosition);
                }
            };
        }

        /// <summary>
        /// Seeds the staging position from Position and gives DefinitionNr a default when it is
        /// null.
        /// </summary>
        Action<object> TestAtPositionParametersLoaded()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry testAtPosition)
                {
                    testAtPosition.MovePositionForCalculations = testAtPosition.Position;
                    // An existing DefinitionNr is kept. Otherwise it takes the first choice's Key,
                    // or 0 when there are no choices. For example, null with choices keyed 5 and 8
                    // becomes 5.
                    testAtPosition.DefinitionNr = testAtPosition.DefinitionNr ?? (testAtPosition.DefinitionChoices != null && testAtPosition.DefinitionChoices.Count > 0 ? testAtPosition.DefinitionChoices.FirstOrDefault().Key : 0);
                }
            };
        }

        /// <summary>
        /// Applies the same DefinitionNr default to any entry with a sample definition: keep the
        /// current value, else the first choice's key, else 0.
        /// </summary>
        Action<object> SampleDefinitionParametersLoaded()
        {
            return (x) =>
            {
                if (x is AutomationEntryWithSampleDefinition automationWithDefinition)
                {
                    automationWithDefinition.DefinitionNr = automationWithDefinition.DefinitionNr ?? (automationWithDefinition.DefinitionChoices != null && automationWithDefinition.DefinitionChoices.Count > 0 ? automationWithDefinition.DefinitionChoices.FirstOrDefault().Key : 0);
                }
            };
        }
        
        /// <summary>
        /// Switches which point the XYZ editor shows. Checked stages EndPoint, unchecked stages
        /// StartPoint, and the lost-focus handlers write back to the same point through the same
        /// SetEndPoint test.
        /// </summary>
        Action<object> TestAtPositionParametersEndPointChecked()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry)
                {
                    TestAtPositionEntry testAtPosition = x as TestAtPositionEntry;
                    if (testAtPosition.SetEndPoint)
                    {
                        testAtPosition.MovePositionForCalculations = testAtPosition.EndPoint;
                    }
                    else
                    {
                        testAtPosition.MovePositionForCalculations = testAtPosition.StartPoint;
                    }
                }
            };
        }

        /// <summary>
        /// Same DefinitionNr default as the other definition-bearing entries. A non-null value is
        /// never overwritten.
        /// </summary>
        Action<object> TestEntryLoaded()
        {
            return (x) =>
            {
                if (x is TestEntry)
                {
                    TestEntry testEntry = x as TestEntry;
                    testEntry.DefinitionNr = testEntry.DefinitionNr ?? (testEntry.DefinitionChoices != null && testEntry.DefinitionChoices.Count > 0 ? testEntry.DefinitionChoices.FirstOrDefault().Key : 0);
                }
            };
        }

        /// <summary>
        /// Resolves the front-center stage position, applies the DefinitionNr default, and seeds
        /// the staging position from Position.
        /// </summary>
        Action<object> TestImageProcessingLoaded()
        {
            return (x) =>
            {
                if (x is TestImageProcessingEntry testImageProcessing)
                {
                    // Only SP_FRONT_CENTER is rewritten. Any other stored stage position is left
                    // as it is.
                    if (testImageProcessing.StagePosition == StagePosition.SP_FRONT_CENTER)
                    {
                        ITester tester = testImageProcessing.GetTester();
                        // Without a tester, or with the tester at SP_BACK_CENTER, the entry gets
                        // SP_FRONT_RIGHT. Otherwise it takes the tester's current position, which
                        // may itself be SP_FRONT_CENTER.
                        if (tester == null || tester.CurrentStagePosition == StagePosition.SP_BACK_CENTER)
                        {
                            testImageProcessing.StagePosition = StagePosition.SP_FRONT_RIGHT;
                        }
                        else
                        {
                            testImageProcessing.StagePosition = tester.CurrentStagePosition;
                        }
                    }
                    
                    testImageProcessing.DefinitionNr = testImageProcessing.DefinitionNr ?? (testImageProcessing.DefinitionChoices != null && testImageProcessing.DefinitionChoices.Count > 0 ? testImageProcessing.DefinitionChoices.FirstOrDefault().Key : 0);
                    testImageProcessing.MovePositionForCalculations = testImageProcessing.Position;
                }
            };
        }

        /// <summary>
        /// Looks up the fiducial entry with this entry's name in its parent. When FiducialPerformed
        /// changes on that fiducial, this view model raises a change notification named after
        /// ContainerBackGround.
        /// </summary>
        Action<object> UseFiducialEntryLoaded()
        {
            return (x) =>
            {
                if (x is UseFiducialEntry useFiducialEntry)
                {
                    // A missing parent or an unknown name gives null, and then nothing is
                    // subscribed.
                    SetFiducialEntry setFiducial = useFiducialEntry.GetParent()?.GetFiducial(useFiducialEntry.Name);
                    if (setFiducial != null)
                    {
                        setFiducial.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName == nameof(SetFiducialEntry.FiducialPerformed))
                            {
                                OnPropertyChanged(nameof(UseFiducialEntry.ContainerBackGround));
                            }
                        };
                    }
                }
            };
        }

        /// <summary>
        /// Sets HasBuzzerOrStacklight when the tester has a buzzer, a stacklight, or both. It never
        /// sets the flag to false, so an earlier true stays. GetTester is expected to return
        /// non-null here.
        /// </summary>
        Action<object> WaitParameterEntryLoaded()
        {
            return (x) =>
            {
                if (x is WaitEntry waitEntry)
                {
                    ITester tester = waitEntry.GetTester();
                    if (tester.Buzzer != null)
                    {
                        waitEntry.HasBuzzerOrStacklight = true;
                    }
                    if (tester.Stacklight != null)
                    {
                        waitEntry.HasBuzzerOrStacklight = true;
                    }
                }
            };
        }

        /// <summary>
        /// Opens the wait-for-IO settings dialog modally through a view model wrapping the wait
        /// entry. No editor selection is set first.
        /// </summary>
        Action<object> WaitParameterEditInputParametersClick()
        {
            return (x) =>
            {
                if (x is WaitEntry waitEntry)
                {
                    ViewModelWaitForIOSettings viewModelWaitForIOSettings = new ViewModelWaitForIOSettings(waitEntry);
                    var viewWaitForIOSettings = new ViewWaitForIOSettings()
                    {
                        DataContext = viewModelWaitForIOSettings,
                    };
                    viewWaitForIOSettings.ShowDialog();
                }
            };
        }

        /// <summary>
        /// Opens the leadframe usage settings dialog modally through a view model that wraps the
        /// entry.
        /// </summary>
        Action<object> UseLeadframeEntrySettingsClicked()
        {
            return (x) =>
            {
                if (x is UseLeadframeEntry entry)
                {
                    ViewModelUseLeadframeEntrySettings viewModel = new ViewModelUseLeadframeEntrySettings(entry);
                    var view = new ViewUseLeadframeEntrySettings()
                    {
                        DataContext = viewModel,
                    };
                    view.ShowDialog();
                }
            };
        }

        /// <summary>
        /// Selects the wait entry in the editor and then opens the wait message dialog modally. The
        /// dialog result is not inspected.
        /// </summary>
        Action<object> WaitParameterEditWaitMessageClick()
        {
            return (x) =>
            {
                if (x is WaitEntry waitEntry)
                {
                    ViewModelAutomationCommands.Instance.SetEditorSelection(waitEntry);
                    ViewWindowEditWaitParameter viewWindowEditWaitParameter = new ViewWindowEditWaitParameter(new ViewModelEditWaitParameter(waitEntry));
                    viewWindowEditWaitParameter.ShowDialog();
                }
            };
        }

        /// <summary>
        /// Commits an edited coordinate. Checks run from the specific entry types down to
        /// AutomationEntry, and each branch returns, so an object gets at most one write-back. If a
        /// specific type also derives from AutomationEntry, moving the general test earlier would
        /// send it to MovePosition instead.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationXLostFocus()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry testAtPosition)
                {
                    // Writes to the point that TestAtPositionParametersEndPointChecked staged, so
                    // the end and start points stay separate.
                    if (testAtPosition.SetEndPoint)
                    {
                        testAtPosition.EndPoint = testAtPosition.MovePositionForCalculations;
                    }
                    else
                    {
                        testAtPosition.StartPoint = testAtPosition.MovePositionForCalculations;
                    }
                    // Called after the write-back, so the indexed automation is refreshed from the
                    // entry's updated position.
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(testAtPosition);
                    return;
                }
                
                if (x is SetFiducialEntry setFiducialEntry)
                {
                    setFiducialEntry.ProgrammedFiducialStartPosition = setFiducialEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(setFiducialEntry);
                    return;
                }

                if (x is OffsetEntry offsetEntry)
                {
                    offsetEntry.Offset = offsetEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(offsetEntry);
                    return;
                }
                
                if (x is AutomationEntry automationEntry)
                {
                    // Fallback for entry types without a dedicated branch. They store their
                    // position in MovePosition, matching what MoveEntryLoaded staged.
                    automationEntry.MovePosition = automationEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }

        /// <summary>
        /// Only refreshes the indexed automation while typing. The staged value is not written back
        /// until the field loses focus.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationXTextChanged()
        {
            return (x) =>
            {
                if (x is AutomationEntry automationEntry)
                {
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }

        /// <summary>
        /// Same write-back as the X handler. The three axis handlers have identical bodies and
        /// differ only in which text box raises them.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationYLostFocus()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry testAtPosition)
                {
                    if (testAtPosition.SetEndPoint)
                    {
                        testAtPosition.EndPoint = testAtPosition.MovePositionForCalculations;
                    }
                    else
                    {
                        testAtPosition.StartPoint = testAtPosition.MovePositionForCalculations;
                    }
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(testAtPosition);
                    return;
                }
                
                if (x is SetFiducialEntry setFiducialEntry)
                {
                    setFiducialEntry.ProgrammedFiducialStartPosition = setFiducialEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(setFiducialEntry);
                    return;
                }

                if (x is OffsetEntry offsetEntry)
                {
                    offsetEntry.Offset = offsetEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(offsetEntry);
                    return;
                }
                
                if (x is AutomationEntry automationEntry)
                {
                    automationEntry.MovePosition = automationEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }

        /// <summary>
        /// Same refresh-only behaviour as the X text handler. The Y and Z staged values are
        /// committed only on lost focus.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationYTextChanged()
        {
            return (x) =>
            {
                if (x is AutomationEntry automationEntry)
                {
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }

        /// <summary>
        /// Same write-back as the X handler, with the same order of type checks and the same early
        /// returns.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationZLostFocus()
        {
            return (x) =>
            {
                if (x is TestAtPositionEntry testAtPosition)
                {
                    if (testAtPosition.SetEndPoint)
                    {
                        testAtPosition.EndPoint = testAtPosition.MovePositionForCalculations;
                    }
                    else
                    {
                        testAtPosition.StartPoint = testAtPosition.MovePositionForCalculations;
                    }
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(testAtPosition);
                    return;
                }
                
                if (x is SetFiducialEntry setFiducialEntry)
                {
                    setFiducialEntry.ProgrammedFiducialStartPosition = setFiducialEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(setFiducialEntry);
                    return;
                }

                if (x is OffsetEntry offsetEntry)
                {
                    offsetEntry.Offset = offsetEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(offsetEntry);
                    return;
                }
                
                if (x is AutomationEntry automationEntry)
                {
                    automationEntry.MovePosition = automationEntry.MovePositionForCalculations;
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }

        /// <summary>
        /// Same refresh-only behaviour as the X and Y text handlers. It has no branch for the
        /// specific entry types.
        /// </summary>
        Action<object> XYZPVectorEasyAutomationZTextChanged()
        {
            return (x) =>
            {
                if (x is AutomationEntry automationEntry)
                {
                    ViewModelAutomationCommands.Instance.UpdateIndexedAutomation(automationEntry);
                }
            };
        }
        #endregion ViewModelAutomationEntryCommands
        #endregion CommandsImplementation
    }
}
