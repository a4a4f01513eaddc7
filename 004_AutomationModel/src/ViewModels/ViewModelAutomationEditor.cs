/*
 * Drives an automation editor window. It holds one loaded automation and its indexed entry tree,
 * keeps single, multi and shift-range selection of tree entries in step, and adds, deletes,
 * refreshes, teaches and runs entries on the tester. The constructor builds commands and the
 * graphical overlay, loads the automation, starts the optional autosave timer and hooks
 * stage-position events; Dispose releases these hooks. Machine operations call SetTokenSource and
 * then run inside AutomationServices wrappers that disable joysticks, all sharing one cancellation
 * source. Live image is switched off around such operations and restored only when a camera serves
 * the current stage position.
 */
using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Services;
using AutomationModel.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.CondorSigma;
using WELRORA.ImageProcessing.Models;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.LightCurtain;
using WELRORA.TesterInterface;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Construction registers this instance with the ViewModelAutomationCommands singleton,
    /// subscribes to tester and run-storage events and may start a timer. Dispose releases all of
    /// these, so an instance that is never disposed keeps receiving stage-position events and
    /// autosave ticks.
    /// </summary>
    public class ViewModelAutomationEditor : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Created on first use by SetTokenSource and then reused by every wrapped machine
        /// operation, whose token is also copied into RunSettings. Dispose cancels and disposes it
        /// and sets it to null, which cancels any operation still holding the token.
        /// </summary>
        private CancellationTokenSource vmtokensource;
        #region fields
        /// <summary>
        /// Set at the start of NoTaskPerformingSaveAutomation and cleared in its finally block.
        /// While it is true a second call returns at once, so a timer tick that overlaps a running
        /// save is dropped rather than blocked on the lock.
        /// </summary>
        private bool _performingSaveAutomation;
        /// <summary>
        /// Instance of the private empty LockClass. It guards only the read of the automation
        /// entries and their serialization to bytes during a save; the storage check and the write
        /// happen outside the lock.
        /// </summary>
        private readonly object syncObjectAutomationAccess = new LockClass();
        private readonly bool automationWindowClosing;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the save path
        /// marshals its cursor and focus changes to the dispatcher. SetAutoSaveTimer configures it
        /// and Dispose stops, unhooks and disposes it.
        /// </summary>
        private readonly System.Timers.Timer _automationSaveTimer = new System.Timers.Timer();
        /// <summary>
        /// True while the run-automation window opened by RunAutomation is open. It blocks a second
        /// run window and makes Verify return a completed task; the window's Closing handler resets
        /// it in a finally block.
        /// </summary>
        private bool _runningAutomationScreenLoaded;
        /// <summary>
        /// Copy of the tester position taken the first time a camera preview is built with live
        /// image on. It is set back to null when live image is switched off or no camera is found,
        /// so the next preview captures a fresh position.
        /// </summary>
        private WELRORA.MoveApi.Position _offsetPositionForMicroscope;
        private readonly WELRORA.MoveApi.Position _lastTesterPosition;
        private const double _workAreaZoomFactorForScrollPreviewMouseWheel = 0.002;
        private const int _sleepTimeBeforeJoystickResetMilliseconds = 250;
        /// <summary>
        /// Default upper work-area bounds; the lower bounds start at 0. The four bounds are exposed
        /// through the XMinWorkArea, XMaxWorkArea, YMinWorkArea and YMaxWorkArea properties.
        /// </summary>
        double _xmaxWorkArea = 0.375;
        double _ymaxWorkArea = 0.175;
        /// <summary>
        /// The automation currently being edited. LoadAutomation replaces it and disposes the
        /// previous instance only after the new one is fully wired.
        /// </summary>
        private Automation _automation;
        private ViewModelGraphicalOverlay _graphicalOverlay;
        /// <summary>
        /// Indexed tree built over the automation. Selection, markers, deletion and reselection all
        /// address its nodes through index paths (lists of int, one per nesting level).
        /// </summary>
        private IndexedAutomation _indexedAutomation;
        private string _automationMessage;
        private bool _multiSelect;
        private bool _showCameraSettings;
        private double _xminWorkArea;
        private double _yminWorkArea;
        private bool _shiftSelect;
        /// <summary>
        /// Anchor and end point of a shift-click range. SelectFromMarkerStartToMarkerEnd orders
        /// them and selects everything in tree order between them, both ends included.
        /// </summary>
        private IndexedAutomationEntry _markerStart;
        private IndexedAutomationEntry _markerEnd;
        private IndexedAutomationEntry _selectedItem;
        private ICameraServiceUi _currentCameraApi;
        private bool _liveImage;
        private bool _undoEnabled;
        private bool _redoEnabled;
        private ITester _tester;
        private RunSettings _runSettings;
        private RunStorage _runAutomationStorage;
        private EasyAutomation _easyAutomation;
        /// <summary>
        /// Collection of the entries in a multi or range selection. The instance is kept when the
        /// setter receives null, so bindings to it stay valid.
        /// </summary>
        private ObservableCollection<IndexedAutomationEntry> _selectedItems = new ObservableCollection<IndexedAutomationEntry>();
        #endregion


        #region properties
        public Automation Automation
        {
            get { return _automation; }
            set
            {
                _automation = value;
                // Notifies even when the same automation is assigned again.
                // ShowIfAutomationEntriesAvailable is not refreshed here; add and delete raise its
                // change explicitly.
                OnPropertyChanged(nameof(Automation));
            }
        }

        public ViewModelGraphicalOverlay GraphicalOverlay
        {
            get { return _graphicalOverlay; }
            set
            {
                _graphicalOverlay = value;
                OnPropertyChanged(nameof(GraphicalOverlay));
            }
        }

        public IndexedAutomation IndexedAutomation
        {
            get { return _indexedAutomation; }
            set
            {
                _indexedAutomation = value;
                OnPropertyChanged(nameof(IndexedAutomation));
            }
        }

        public string AutomationMessage
        {
            get
            {
                return _automationMessage;
            }

            set
            {
                // Raises a change only for a new value. ShowAutomationMessage sets this text and
                // clears it again after a delay.
                if (_automationMessage != value)
                {
                    _automationMessage = value;
                    OnPropertyChanged(nameof(AutomationMessage));
                }
            }
        }

        public bool MultiSelect
        {
            set
            {
                // Switching on with an empty SelectedItems list but a current SelectedItem moves
                // that item into the list and flags it, so it stays part of the group when more
                // entries are picked. Switching off clears neither the list nor the flags; that
                // happens in the SelectedItem setter when a different entry is next selected while
                // MultiSelect is false.
                if (_multiSelect != value)
                {
                    //need to move the selected item to the selected items
                    if (value && SelectedItems.Count == 0 && SelectedItem != null)
                    {
                        SelectedItem.IsMultiSelection = true;
                        SelectedItems.Add(SelectedItem);
                    }

                    _multiSelect = value;
                    OnPropertyChanged(nameof(MultiSelect));
                }
            }
            get
            {
                return _multiSelect;
            }
        }

        public bool ShowCameraSettings
        {
            get
            {
                return _showCameraSettings;
            }

            set
            {
                _showCameraSettings = value;
                OnPropertyChanged(nameof(ShowCameraSettings));
            }
        }

        public double XMinWorkArea
        {
            get
            {
                return _xminWorkArea;
            }

            set
            {
                // The work-area setters notify only when the new value differs from the stored
                // one.
                if (_xminWorkArea != value)
                {
                    _xminWorkArea = value;
                    OnPropertyChanged(nameof(XMinWorkArea));
                }
            }
        }

        public double XMaxWorkArea
        {
            get
            {
                return _xmaxWorkArea;
            }

            set
            {
                if (_xmaxWorkArea != value)
                {
                    _xmaxWorkArea = value;
                    OnPropertyChanged(nameof(XMaxWorkArea));
                }
            }
        }

        public double YMinWorkArea
        {
            get
            {
                return _yminWorkArea;
            }

            set
            {
                if (_yminWorkArea != value)
                {
                    _yminWorkArea = value;
                    OnPropertyChanged(nameof(YMinWorkArea));
                }
            }
        }

        public double YMaxWorkArea
        {
            get
            {
                return _ymaxWorkArea;
            }

            set
            {
                if (_ymaxWorkArea != value)
                {
                    _ymaxWorkArea = value;
                    OnPropertyChanged(nameof(YMaxWorkArea));
                }
            }
        }

        public bool ShiftSelect
        {
            get
            {
                return _shiftSelect;
            }

            set
            {
                // Turning shift selection on with an entry already selected makes that entry the
                // range anchor, so the next click on another entry selects the whole range.
                // Turning it off leaves both markers as they are.
                if (_shiftSelect != value)
                {
                    _shiftSelect = value;
                    if (_shiftSelect && SelectedItem != null)
                    {
                        MarkerStart = SelectedItem;
                    }
                    OnPropertyChanged(nameof(ShiftSelect));
                }
            }
        }

        public IndexedAutomationEntry MarkerStart
        {
            get
            {
                return _markerStart;
            }

            set
            {
                // Clearing notifies only when a marker was set. Any other change is detected by
                // comparing Index strings, not object references, so assigning a different entry
                // object with the same index is ignored.
                if (value == null && _markerStart != null)
                {
                    _markerStart = null;
                    OnPropertyChanged(nameof(MarkerStart));
                    return;
                }

                if (value?.Index != _markerStart?.Index)
                {
                    _markerStart = value;
                    OnPropertyChanged(nameof(MarkerStart));
                }
            }
        }

        public IndexedAutomationEntry MarkerEnd
        {
            get
            {
                return _markerEnd;
            }

            set
            {
                // Follows the same rules as MarkerStart: null clears an existing marker, and
                // otherwise only a different Index counts as a change.
                if (value == null && _markerEnd != null)
                {
                    _markerEnd = null;
                    OnPropertyChanged(nameof(MarkerEnd));
                    return;
                }

                if (value?.Index != _markerEnd?.Index)
                {
                    _markerEnd = value;
                    OnPropertyChanged(nameof(MarkerEnd));
                }
            }
        }

        public IndexedAutomationEntry SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Clearing the selection removes the current entry from SelectedItems in multi
                // mode and resets both of its flags through SetSelectedItem(false), which reads
                // _selectedItem, so the field is replaced only afterwards.
                if (value == null && _selectedItem != null)
                {
                    if (MultiSelect)
                    {
                        SelectedItems.Remove(_selectedItem);
                    }

                    SetSelectedItem(false);
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    return;
                }

                // A change is detected by Index, not by reference. Assigning an entry whose Index
                // equals the current one goes to the else branch below and leaves flags and lists
                // untouched.
                if (value?.Index != _selectedItem?.Index)
                {
                    // The old entry loses IsSelected. It keeps IsMultiSelection only in multi
                    // mode, so it stays highlighted as part of the group.
                    if (SelectedItem != null)
                    {
                        if (!MultiSelect)
                        {
                            SelectedItem.IsMultiSelection = false;
                        }

                        SelectedItem.IsSelected = false;
                    }

                    // value is not null here: null with a current entry returned above, and null
                    // without one compares a null Index to a null Index and falls to the else
                    // branch.
                    value.IsMultiSelection = MultiSelect;
                    value.IsSelected = true;

                    _selectedItem = value;

                    // In multi mode the new entry joins the list once. In single mode any previous
                    // group is dissolved: every listed entry loses its multi-selection flag and
                    // the list is emptied.
                    if (MultiSelect)
                    {
                        if (!SelectedItems.Contains(_selectedItem))
                        {
                            SelectedItems.Add(_selectedItem);
                        }
                    }
                    else if (SelectedItems.Count > 0) //unselect all
                    {
                        foreach (IndexedAutomationEntry item in SelectedItems)
                        {
                            item.IsMultiSelection = false;
                        }

                        SelectedItems.Clear();
                    }

                    // With shift held, the first pick sets the anchor, and each later pick sets
                    // MarkerEnd and reselects the range. Example: anchor at the second entry, then
                    // a click on the fifth selects the second through fifth entries, replacing the
                    // list built above.
                    if (ShiftSelect)
                    {
                        if (MarkerStart == null)
                        {
                            MarkerStart = SelectedItem;
                        }
                        else if (MarkerStart != null)
                        {
                            MarkerEnd = SelectedItem;
                            SelectFromMarkerStartToMarkerEnd();
                        }
                    }

                    OnPropertyChanged(nameof(SelectedItem));
                }

                else
                {
                    // Selecting the already selected entry again with shift held moves the anchor
                    // to it without raising a SelectedItem change.
                    if (ShiftSelect)
                    {
                        MarkerStart = SelectedItem;
                    }
                }
            }
        }

        public ICameraServiceUi CurrentCameraApi
        {
            get
            {
                return _currentCameraApi;
            }

            set
            {
                // The camera is also pushed into GraphicalOverlay, which the constructor creates
                // before any camera can be assigned. Dispose sets the overlay to null.
                if (_currentCameraApi != value)
                {
                    _currentCameraApi = value;
                    GraphicalOverlay.Camera = _currentCameraApi;
                    OnPropertyChanged(nameof(CurrentCameraApi));
                }
            }
        }

        public bool LiveImage
        {
            get
            {
                return _liveImage;
            }

            set
            {
                // The overlay receives the same value, and Tester_StagePositionChanged reads it
                // back from the overlay to decide whether the preview must be rebuilt.
                if (_liveImage != value)
                {
                    _liveImage = value;
                    GraphicalOverlay.LiveImage = _liveImage;
                    OnPropertyChanged(nameof(LiveImage));
                }
            }
        }

        public bool UndoEnabled
        {
            get { return _undoEnabled; }
            set
            {
                _undoEnabled = value;
                OnPropertyChanged(nameof(UndoEnabled));
            }
        }

        public bool RedoEnabled
        {
            get { return _redoEnabled; }
            set
            {
                _redoEnabled = value;
                OnPropertyChanged(nameof(RedoEnabled));
            }
        }

        /// <summary>
        /// Computed on every read. It is not raised by the Automation setter; AddItemAsync and
        /// Delete raise it after changing the entries.
        /// </summary>
        public Visibility ShowIfAutomationEntriesAvailable => Automation != null && Automation.AutomationEntries != null && Automation.AutomationEntries.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Does not always contain all selected items is somehow removed from the view
        /// </summary>
        public ObservableCollection<IndexedAutomationEntry> SelectedItems
        {
            get
            {
                return _selectedItems;
            }

            set
            {
                // null empties the existing collection in place and raises no change, so anything
                // bound to the current instance sees the clearing. A non-null value replaces the
                // instance and notifies.
                if (value == null)
                {
                    _selectedItems.Clear();
                    return;
                }

                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        public ITester Tester
        {
            get { return _tester; }
            set
            {
                _tester = value;
                OnPropertyChanged(nameof(Tester));
            }
        }

        public RunSettings RunSettings
        {
            get { return _runSettings; }
            set
            {
                _runSettings = value;
                OnPropertyChanged(nameof(RunSettings));
            }
        }

        public RunStorage RunAutomationStorage
        {
            get { return _runAutomationStorage; }
            set
            {
                _runAutomationStorage = value;
                OnPropertyChanged(nameof(RunAutomationStorage));
            }
        }

        public EasyAutomation EasyAutomation
        {
            get { return _easyAutomation; }
            set
            {
                _easyAutomation = value;
                OnPropertyChanged(nameof(EasyAutomation));
            }
        }

        /// <summary>
        /// Grid width strings in WPF star syntax, starting at "2*" and "3*" (fields below).
        /// LeftSideButtonClick and RightSideButtonClick collapse one side to "0" and give the other
        /// all the space with "*".
        /// </summary>
        public string GridLeftSideWidth
        {
            get
            {
                return _gridLeftSideWidth;
            }
            set
            {
                if (_gridLeftSideWidth != value)
                {
                    _gridLeftSideWidth = value;
                    OnPropertyChanged(nameof(GridLeftSideWidth));
                }
            }
        }

        public string GridRightSideWidth
        {
            get { return _gridRightSideWidth; }
            set
            {
                if (_gridRightSideWidth != value)
                {
                    _gridRightSideWidth = value;
                    OnPropertyChanged(nameof(GridRightSideWidth));
                }
            }
        }

        private string _gridLeftSideWidth = "2*";
        private string _gridRightSideWidth = "3*";

        private ObservableCollection<UIElement> _panelCameraControls;

        /// <summary>
        /// Filled in the constructor only when the tester returns at least one control; otherwise
        /// it stays null.
        /// </summary>
        public ObservableCollection<UIElement> PanelCameraControls
        {
            get { return _panelCameraControls; }
            set
            {
                if (_panelCameraControls != value)
                {
                    _panelCameraControls = value;
                    OnPropertyChanged(nameof(PanelCameraControls));
                }
            }
        }

        /// <summary>
        /// All five commands are created by InitCommands, the first step of the constructor, and
        /// never replaced.
        /// </summary>
        public ICommand ButtonCloseClickCommand { get; private set; }

        public ICommand CloseShapeModelManagementCommand { get; private set; }

        public ICommand LeftSideButtonClickCommand { get; private set; }

        public ICommand RightSideButtonClickCommand { get; private set; }

        public ICommand RightMouseButtonSelectsRowCommand { get; private set; }

        #endregion properties

        public ViewModelAutomationEditor(Automation automation, IndexedAutomation indexedAutomation, WELRORA.SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator)
        {
            // automation must not be null: its name is read here for logging, before
            // LoadAutomation could check it.
            Utils45.LogFunctionCall($"'{automation.AutomationName}'", GetType());

            InitCommands();

            Tester = automation.GetTester();

            // The overlay is created before LoadAutomation because loading may switch LiveImage
            // on, and that setter writes into the overlay. _currentCameraApi is still null here,
            // so the overlay starts without a camera.
            GraphicalOverlay = new ViewModelGraphicalOverlay(Tester, _currentCameraApi, indexedAutomation, null);

            LoadAutomation(automation, indexedAutomation);

            // Reads the autosave flag and interval from the automation passed in; it does not
            // depend on LoadAutomation having succeeded.
            SetAutoSaveTimer(automation);


            if (Tester != null)
            {
                // Removing before adding keeps exactly one subscription even if the handler was
                // already attached.
                Tester.StagePositionChanged -= Tester_StagePositionChanged;
                Tester.StagePositionChanged += Tester_StagePositionChanged;

                // The tester's controls are copied into a new observable collection so the view
                // receives one assignment of PanelCameraControls.
                List<UserControl> controls = Tester.GetCameraControlsForAutomationEditor();
                if (controls != null && controls.Count > 0)
                {
                    ObservableCollection<UIElement> panelCameraControls = new ObservableCollection<UIElement>();
                    foreach (UserControl uc in controls)
                    {
                        panelCameraControls.Add(uc);
                    }
                    PanelCameraControls = panelCameraControls;
                }

                // The tester's table-mapping state is remembered before any automation setting is
                // applied; Dispose later calls ResetTesterSpcificAutomationSettings on the same
                // tester. An automation without tester-specific defaults receives them now;
                // otherwise its stored table-mapping and concentricity flags are pushed to the
                // tester.
                TesterServices.RemememberUseTableMapping(Tester);
                if (!automation.TesterSpecificDefaultsSet)
                {
                    TesterServices.SetDefaultTesterSpecificAutomationSettings(Tester, automation);
                }
                else
                {
                    TesterServices.SetTesterSpecificAutomationSettings(Tester, automation.UseTableMapping, automation.UseConcentricityCorrection);
                }
            }

            // LoadAutomation already registered this instance; registering again after the tester
            // setup leaves the singleton pointing at this editor.
            ViewModelAutomationCommands.Instance.SetEditor(this);

            // Without an evaluator the singleton keeps whatever user-rights flag it already had.
            if (userRightsEvaluator != null)
            {
                ViewModelAutomationCommands.Instance.IsWELRORAUser = userRightsEvaluator.IsWELRORAUser;
            }
        }

        private void AutomationSaveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread. Ticks are skipped while the tester runs an automation;
            // because AutoReset is true, a later tick tries again.
            if (Tester.RunningAutomation)
            {
                return;
            }

            Utils45.LogFunctionCall(this);

            NoTaskPerformingSaveAutomation();
        }

        private void Tester_StagePositionChanged(object sender, WELRORA.SharedClasses.StagePositionChangedEventArgs e)
        {
            try
            {
                // At the tool stage position all four axes are enabled; at other positions the
                // axes depend on the joystick edit mode in RunSettings.
                if (e.StagePosition == StagePosition.Tool)
                {
                    SetFullJoystickControl();
                }
                else
                {
                    SetEditModeDependentJoystickControl();
                }

                // The camera that serves the new stage position may differ, so the preview is
                // rebuilt on the dispatcher thread, where WPF controls must be created. Exceptions
                // are handled here and not passed back to the tester's event raiser.
                if (GraphicalOverlay.LiveImage)
                {
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        LoadCameraControl(LiveImage);
                    },
                        $"{nameof(ViewModelAutomationEditor)}.{nameof(Tester_StagePositionChanged)}"
                        );
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }

        }

        private void InitCommands()
        {
            // RelayCommand wraps the parameterless handlers. DelegateCommand receives the
            // Action<object> returned by the factory methods, which are called once here. The
            // second argument is a name built from this class and the method.
            string createdFrom = nameof(ViewModelAutomationEditor);
            LeftSideButtonClickCommand = new RelayCommand(LeftSideButtonClick, $"{createdFrom}.{nameof(LeftSideButtonClick)}");
            RightSideButtonClickCommand = new RelayCommand(RightSideButtonClick, $"{createdFrom}.{nameof(RightSideButtonClick)}");
            ButtonCloseClickCommand = new RelayCommand(ButtonCloseClick, $"{createdFrom}.{nameof(ButtonCloseClick)}");
            RightMouseButtonSelectsRowCommand = new DelegateCommand(RightMouseButtonSelectsRow(), $"{createdFrom}.{nameof(RightMouseButtonSelectsRow)}");
            CloseShapeModelManagementCommand = new DelegateCommand(CloseShapeModelManagement(), $"{this}.{nameof(CloseShapeModelManagementCommand)}");

        }

        private void SetAutoSaveTimer(Automation automation)
        {
            // Stopping first lets this method be called again, as
            // AdjustAdvancedAutomationSettingsForTester does, to apply a changed interval. When
            // autosave is now off the timer simply stays stopped.
            if (_automationSaveTimer.Enabled)
            {
                _automationSaveTimer.Stop();
            }

            if (automation.AutoSaveAutomation)
            {
                _automationSaveTimer.AutoReset = true;
                // The interval is stored in seconds on the automation and converted to
                // milliseconds; for example an AutomationSaveInterval of 60 gives 60000 ms between
                // ticks.
                _automationSaveTimer.Interval = 1000.0 * automation.AutomationSaveInterval;
                _automationSaveTimer.Elapsed -= AutomationSaveTimer_Elapsed;
                _automationSaveTimer.Elapsed += AutomationSaveTimer_Elapsed;
                _automationSaveTimer.Start();
            }
        }

        private void LeftSideButtonClick()
        {
            GridLeftSideWidth = "0";
            GridRightSideWidth = "*";
        }

        private void RightSideButtonClick()
        {
            GridLeftSideWidth = "*";
            GridRightSideWidth = "0";
        }

        private Action<object> RightMouseButtonSelectsRow()
        {
            return
            x =>
            {
                // Only a mouse event that resolves to a tree entry changes the selection, and only
                // when it hits an entry other than the current one, so the setter's shift and
                // multi rules run once per new row.
                if (x is MouseButtonEventArgs args)
                {
                    if (TreeViewSelection.TreeViewSelectionFromMouseButtonEventArgs(args) is IndexedAutomationEntry iae)
                    {
                        if (SelectedItem != iae)
                        {
                            SelectedItem = iae;
                        }
                    }
                }
            };
        }

        private void ButtonCloseClick()
        {
            // Closes whichever window GenericRunSettings.ParentWindow holds; the run window's
            // closing handler in RunAutomation sets it back to the editor window.
            GenericRunSettings.ParentWindow.Close();
        }

        private void LoadAutomation(Automation automation, IndexedAutomation indexedAutomation)
        {
            // Either argument being null leaves the editor on its current automation.
            if (automation == null || indexedAutomation == null)
            {
                return;
            }

            //for cleanup
            Automation oldAutomation = Automation;
            IndexedAutomation oldIndexedAutomation = IndexedAutomation;

            // The old automation's storage is unhooked before the fields change, because
            // RunAutomationStorage still points at the old storage at this point.
            if (Automation != null)
            {
                RunAutomationStorage.PropertyChanged -= RunAutomationStorage_PropertyChanged;
            }

            Automation = automation;
            IndexedAutomation = indexedAutomation;

            ViewModelAutomationCommands.Instance.SetEditor(this);

            RunSettings = automation.GetActiveRunSettings();

            // RunSettings.CurrentUser must be set; a user culture, when present, switches the
            // resource strings used for messages.
            CultureInfo culture = this.RunSettings.CurrentUser.Culture;
            if (culture != null)
            {
                Resources.Culture = culture;
            }
            RunAutomationStorage = automation.RunAutomationStorage;
            EasyAutomation = automation.EasyAutomation;

            // An automation with easy automation enabled opens with live image on; a disabled or
            // missing EasyAutomation leaves LiveImage as it is.
            if (EasyAutomation != null && EasyAutomation.IsEnabled)
            {
                LiveImage = true;
            }


            OptimizeTestJoystickButtonSetting();


            // The new storage is hooked, and only then are the old automation and indexed tree
            // disposed, after nothing in the editor refers to them any more.
            RunAutomationStorage.PropertyChanged += RunAutomationStorage_PropertyChanged;

            //cleanup
            oldAutomation?.Dispose();
            oldIndexedAutomation?.Dispose();
        }

        private void OptimizeTestJoystickButtonSetting()
        {
            // Two rules fall back to the test-at-position entry for the joystick test button: when
            // easy automation is on where a new entry would go and the plain test entry is chosen,
            // and when no image processing service exists and the image-processing entry is
            // chosen. Example: easy automation on with the plain test flag set turns the flags
            // into false, false, true.
            if (EasyAutomationEnabledForNewEntry() && Automation.TestJoystickButtonCreatesTestEntry)
            {
                Automation.TestJoystickButtonCreatesTestEntry = false;
                Automation.TestJoystickButtonCreatesTestImageProcessingEntry = false;
                Automation.TestJoystickButtonCreatesTestAtPositionEntry = true;
            }

            if (Automation.ActiveRunSettings.ImageProcessingService == null && Automation.TestJoystickButtonCreatesTestImageProcessingEntry)
            {
                Automation.TestJoystickButtonCreatesTestEntry = false;
                Automation.TestJoystickButtonCreatesTestImageProcessingEntry = false;
                Automation.TestJoystickButtonCreatesTestAtPositionEntry = true;
            }
        }

        private void RunAutomationStorage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only switching a monitor off triggers cleanup of its window; switching it on
                // does nothing here. Property names are compared as literal strings.
                if (e.PropertyName == "ShowFiducialMonitor")
                {
                    if (!RunAutomationStorage.ShowFiducialMonitor)
                    {
                        RunSettings.CleanupFiducialMonitorWindow();
                    }
                }

                if (e.PropertyName == "ShowTestImageProcessingMonitor")
                {
                    if (!RunAutomationStorage.ShowTestImageProcessingMonitor)
                    {
                        RunSettings.CleanupImageProcessWindow();
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private bool EasyAutomationEnabledForNewEntry()
        {
            // Checks the container of the selected entry's parent when that parent is a container
            // reference, otherwise the automation itself. With nothing selected the automation's
            // own easy-automation setting decides.
            return (SelectedItem?.Parent?.Item as IAmContainerReference ?? Automation).GetContainer().EasyAutomation.IsEnabled;
        }

        internal bool ShouldShowEasyAutomationEditorHelp()
        {
            // True only when every entry, if any, is a LowerLimitEntry, easy automation is on and
            // at least one sample definition exists. Example: an automation holding just one
            // LowerLimitEntry and one sample definition returns true.
            return Automation.AutomationEntries.Count(e => !(e is LowerLimitEntry)) == 0 && Automation.EasyAutomation.IsEnabled && Automation.SampleDefinitions.Count > 0;
        }

        private void SetSelectedItem(bool selected)
        {
            // Acts on _selectedItem, which must not be null; the SelectedItem setter calls it only
            // on its clearing branch.
            _selectedItem.IsSelected = selected;
            _selectedItem.IsMultiSelection = selected;
        }

        private void SetSelectedItem(IndexedAutomationEntry entry, bool selected)
        {
            // Callers flag the entry before assigning it to SelectedItem. This keeps it flagged
            // even when it already is the selected entry, since the setter then skips its flag
            // updates; otherwise the setter overwrites IsMultiSelection with the current
            // MultiSelect value.
            entry.IsSelected = selected;
            entry.IsMultiSelection = selected;
        }

        private void SelectFromMarkerStartToMarkerEnd()
        {
            if (MarkerStart == null || MarkerEnd == null)
            {
                return;
            }

            IndexedAutomationEntryItemComparer comparer = new IndexedAutomationEntryItemComparer();

            string start;
            string end;
            // The markers are swapped when the comparer returns 1, so that start is the earlier
            // entry in tree order: a range drawn upward from a later anchor to an earlier click
            // selects the same entries as one drawn downward.
            if (comparer.Compare(MarkerStart, MarkerEnd) == 1)
            {
                start = MarkerEnd.Index;
                end = MarkerStart.Index;
            }
            else
            {
                start = MarkerStart.Index;
                end = MarkerEnd.Index;
            }

            SelectedItems.Clear();
            // The list is emptied first, so the range replaces any earlier group, and the walk
            // starts outside the range with selecting set to false.
            RecurseAutomationContainerToSetSelect(IndexedAutomation, false, out _, start, end, true);
        }

        private void RecurseAutomationContainerToSetSelect(IndexedAutomationEntryContainer container, bool selecting, out bool stillselecting, string start, string end, bool select)
        {
            // Walks the tree depth first in display order, each container before its children.
            // Selection starts at the entry whose Index equals start and stops after the entry
            // whose Index equals end, both included. The state is passed back through the out
            // parameter, so a range may begin in one container and end in another. SelectAll
            // starts with selecting true and null bounds, so every entry is added unless one has a
            // null Index. Only IsMultiSelection is written; IsSelected is untouched.
            stillselecting = selecting;
            if (container != null)
            {
                foreach (IndexedAutomationEntry entry in container.ContainerItems)
                {
                    if (!stillselecting)
                    {
                        if (entry.Index == start)
                        {
                            stillselecting = true;
                        }
                    }

                    if (stillselecting)
                    {
                        entry.IsMultiSelection = select;
                        SelectedItems.Add(entry);

                        if (entry.Index == end)
                        {
                            stillselecting = false;
                        }
                    }

                    if (entry is IndexedAutomationEntryContainer)
                    {
                        RecurseAutomationContainerToSetSelect(entry as IndexedAutomationEntryContainer, stillselecting, out stillselecting, start, end, select);
                    }
                }
            }
        }

        internal void Loaded()
        {
            // Starts the indexed automation before installing the joystick buttons that act on its
            // entries.
            IndexedAutomation.StartExecute();
            SetAutomationEditorSpecificJoystickFunctionality();
        }

        private void SetAutomationEditorSpecificJoystickFunctionality()
        {
            // Only a tester that supports editing methods gets editor-specific buttons. Existing
            // programmable commands are cleared and five are mapped: Delete deletes the selection,
            // DoTest adds a test entry, SpecialFunction adds a move entry, Grade_1 adds a fiducial
            // and Grade_2 refreshes the selected entry. RunAutomation clears these, and its reset
            // action installs them again.
            IJoystickButtonFunctionalityHandler jbfh = (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler();
            if (jbfh != null)
            {
                jbfh.ClearProgrammableCommands();

                jbfh.AddOrAdjustProgrammableCommand(JoystickButtons.Delete, new RelayCommandBusyCheck(Delete, $"{nameof(ViewModelAutomationEditor)}.{nameof(Delete)}"));
                jbfh.AddOrAdjustProgrammableCommand(JoystickButtons.DoTest, new AsyncRelayCommandBusyCheck(PerformAddTestEntryAsync, $"{nameof(ViewModelAutomationEditor)}.{nameof(PerformAddTestEntryAsync)}"));
                jbfh.AddOrAdjustProgrammableCommand(JoystickButtons.SpecialFunction, new AsyncRelayCommandBusyCheck(PerformAddMoveEntryAsync, $"{nameof(ViewModelAutomationEditor)}.{nameof(PerformAddMoveEntryAsync)}"));
                jbfh.AddOrAdjustProgrammableCommand(JoystickButtons.Grade_1, new AsyncRelayCommandBusyCheck(AddFiducialAsync, $"{nameof(ViewModelAutomationEditor)}.{nameof(AddFiducialAsync)}"));
                jbfh.AddOrAdjustProgrammableCommand(JoystickButtons.Grade_2, new AsyncRelayCommandBusyCheck(PerformRefreshAsync, $"{nameof(ViewModelAutomationEditor)}.{nameof(PerformRefreshAsync)}"));

                jbfh.EnableJoystickButtons(false);
            }
        }

        private Task PerformAddTestEntryAsync()
        {
            TestEntry newTestEntryInstance;
            Automation automation = Automation;

            // The entry type follows the automation's test-button flags in this order: plain test
            // entry, test at position, and otherwise an image-processing test. Without an
            // automation the image-processing test is used. Every new test entry starts with
            // definition number 1 and is added after the selection.
            if (automation != null)
            {
              if (automation.TestJoystickButtonCreatesTestEntry)
                {
                    newTestEntryInstance = new TestEntry();
                }
                else if (automation.TestJoystickButtonCreatesTestAtPositionEntry)
                {
                    newTestEntryInstance = new TestAtPositionEntry(true);
                }   
                else
                {
                    newTestEntryInstance = new TestImageProcessingEntry(true);
                }
            }
            else
            {
                newTestEntryInstance = new TestImageProcessingEntry(true);
            }

            newTestEntryInstance.DefinitionNr = 1;
            return AddItemAsync(newTestEntryInstance, true);
        }

        private Task PerformAddMoveEntryAsync()
        {
            return AddItemAsync(new MoveEntry(), true);
        }

        private Task PerformRefreshAsync()
        {
            // A null selection is passed through; RefreshEntryAsync ignores it.
            return RefreshEntryAsync(SelectedItem);
        }

        private void ShowAutomationMessage(string message, TimeSpan timeSpan)
        {
            // The message is shown and traced at once, and a delayed task registered under the
            // name "AutomationMessage" clears the text after timeSpan.
            AutomationMessage = message;

            Trace.WriteLine(message);

            TaskServices.RunAfter(
                "AutomationMessage",
                () =>
                {
                    AutomationMessage = null;
                },
                timeSpan);
        }

        internal void NoTaskPerformingSaveAutomation()
        {
            // Runs the whole save synchronously on the calling thread, either the autosave timer's
            // thread or the caller of a manual save.
            if (Automation == null)
            {
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction($"{nameof(NoTaskPerformingSaveAutomation)}")}: Automation is null");
                return;
            }

            if (_performingSaveAutomation)
            {
                return;
            }

            // The flag is set before any dispatcher work so that an overlapping tick returns at
            // the check above instead of queueing a second save.
            _performingSaveAutomation = true; //preventing a lock if timer while saving is still active

            TaskServices.PerformInvokeDispatcherAction(
                () =>
                {
                    Keyboard.ClearFocus();
                    Mouse.OverrideCursor = Cursors.Wait;
                },
                nameof(NoTaskPerformingSaveAutomation),
                false);

            try
            {
                IAutomationModelServices automationModelServices = null;
                byte[] savedAutomationBytes = null;
                string automationName = null;

                // Under the lock the entries are checked and serialized into bytes. Each early
                // return here still runs the finally block, which clears the flag and restores the
                // cursor.
                lock (syncObjectAutomationAccess)
                {
                    Automation automation = Automation;
                    if (Utils.IsNullOrEmpty(automation?.AutomationEntries))
                    {
                        ShowAutomationMessage(string.Format(Resources.AutomationMessageAutomationStorageEmpty, Automation.AutomationName), TimeSpan.FromSeconds(2));
                        return;
                    }

                    automationName = automation.AutomationName;
                    automationModelServices = automation.AutomationModelServices;

                    if (automationModelServices == null)
                    {
                        return;
                    }

                    savedAutomationBytes = automation.GetByteArray();

                    if (Utils.IsNullOrEmpty(savedAutomationBytes))
                    {
                        ShowAutomationMessage(string.Format(Resources.AutomationMessage_Empty, Automation.AutomationName), TimeSpan.FromSeconds(2));
                        return;
                    }
                }

                // The service decides from the serialized bytes whether writing is needed. Only
                // then is progress reported and the bytes stored, and the message shows for 5
                // seconds on success or 2 seconds when no save was needed.
                if (automationModelServices.CheckIfStorageIsRequired(savedAutomationBytes))
                {
                    Utils.ReportProgress($"Saving '{automationName}' ...");

                    automationModelServices.SaveAutomation(savedAutomationBytes);
                    ShowAutomationMessage(string.Format(Resources.AutomationMessage_SaveSucessful, Automation.AutomationName), TimeSpan.FromSeconds(5));
                }
                else
                {
                    ShowAutomationMessage(string.Format(Resources.AutomationMessage_SaveNotNeeded, Automation.AutomationName), TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception)
            {
                // A failure shows a message for 5 seconds and is rethrown to the caller; the
                // finally block still clears the flag and the wait cursor.
                ShowAutomationMessage(string.Format(Resources.AutomationMessage_SaveUnSuccessful, Automation.AutomationName), TimeSpan.FromSeconds(5));
                throw;
            }
            finally
            {
                _performingSaveAutomation = false;

                TaskServices.PerformInvokeDispatcherAction(
                   () =>
                   {
                       Mouse.OverrideCursor = null;
                   },
                   nameof(NoTaskPerformingSaveAutomation),
                   false);
            }
        }

        internal void AdjustAdvancedAutomationSettingsForTester(Window w)
        {
            if (Automation != null && Tester != null)
            {
                // The dialog edits Automation directly, so the two flags are captured first. The
                // tester is updated only when one of them changed, while the autosave timer is
                // always reconfigured to pick up any interval or on/off change.
                bool existingUseTableMapping = Automation.UseTableMapping;
                bool existingUseConcentricityCorrection = Automation.UseConcentricityCorrection;
                new ViewWindowTesterSpecificAutomationSettings()
                {
                    DataContext = Automation,
                    Owner = w
                }.ShowDialog();
                if (Automation.UseTableMapping != existingUseTableMapping || Automation.UseConcentricityCorrection != existingUseConcentricityCorrection)
                {
                    TesterServices.SetTesterSpecificAutomationSettings(Tester, Automation.UseTableMapping, Automation.UseConcentricityCorrection);
                }
                SetAutoSaveTimer(Automation);
            }
        }

        internal void ShapeModelModelManagement(Window w)
        {
            if (Automation != null)
            {
                // The active run settings' shape-model dictionary is published to the singleton
                // for the dialog. CloseShapeModelManagement clears it when the dialog's close
                // command runs.
                IDictionary<string, byte[]> shapeModelDictionary = Automation.ActiveRunSettings.ShapeModelDictionary;
                ShapeModelDictionarySingleton.Instance.SetDictionary(shapeModelDictionary);

                new ViewWindowShapeModelManagement()
                {
                    DataContext = this,
                    Owner = w
                }.ShowDialog();
            }
        }

        private Action<object> CloseShapeModelManagement()
        {
            return
                x =>
                {
                    // The command parameter is the window to close; anything other than a window
                    // leaves the window open but the dictionary is still cleared.
                    ShapeModelDictionarySingleton.Instance.ClearDictionary();

                    Window w = x as Window;
                    if (w != null)
                    {
                        w.Close();
                    }
                };
        }

        internal void LiveImageUnchecked()
        {
            try
            {
                // Removes the preview and resets the stored offset position. LiveImage itself is
                // not changed here, and CurrentCameraApi keeps its value, which decides whether
                // camera settings stay visible.
                LoadCameraControl(false);
                ShowCameraSettings = CurrentCameraApi != null; // no setting available for other controls
                _offsetPositionForMicroscope = null;
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        internal void ShowCameraControl()
        {
            // Rebuilds the preview for the current stage position. If no camera serves it,
            // LoadCameraControl switches LiveImage off.
            LoadCameraControl(true);
            ShowCameraSettings = CurrentCameraApi != null; // no setting available for other controls
        }

        internal bool CheckCameraAvailableForCurrentStagePosition()
        {
            return CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition);
        }

        /// <summary>
        /// Determines [by returning true or false respectively] if or if not the given staget position has a camera assigned to it.
        /// </summary>
        /// <param name="stagePosition"></param>
        /// <returns></returns>
        private bool CheckCameraAvailableForStagePosition(StagePosition stagePosition)
        {
            // get camera for current stage position
            try
            {
                // CameraFromStagePosition throws NoCameraAssignedException when the position has
                // no camera; that case is logged as expected and gives false. Any other exception
                // propagates to the caller.
                Tester.CameraFromStagePosition(stagePosition);
                return true;  // camera found - live image allowed
            }
            catch (NoCameraAssignedException noCameraAssignedException)
            {
                Utils.HandleExpectedException(noCameraAssignedException);
            }

            return false;
        }

        internal Task VerifyCamera()
        {
            // Nothing happens when the current stage position already has a camera. Otherwise the
            // position used for pictures after measurement must have one; a null camera there is
            // turned into NoCameraAssignedException, caught below and traced.
            if (!CheckCameraAvailableForCurrentStagePosition())
            {
                Trace.WriteLine($"Current stage position ({Tester.CurrentStagePosition}) does not have a camera assigned.");

                try
                {
                    if (Tester.CameraFromStagePosition(Tester.StagePositionForPicturesAfterMeasurement) == null)
                    {
                        throw new NoCameraAssignedException(string.Empty);
                    }

                    // The question is skipped only when an automation is running and the machine
                    // is busy at the same time. Example: RunningAutomation true with MachineBusy
                    // false still shows the prompt.
                    if (!Tester.RunningAutomation || !Tester.MachineBusy)
                    {
                        SetTokenSource();

                        // Yes moves the stage to the picture position inside the joystick-disabled
                        // wrapper and returns that task; No switches live image off. The default
                        // answer is No.
                        if (Utils.MessageBoxImpl.MessageBoxShow(string.Format(Resources.Change_stage_position_for_live_image, Tester.CurrentStagePosition, Tester.StagePositionForPicturesAfterMeasurement), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this); ;

                            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(
                                Tester,
                                callingFunction,
                                vmtokensource.Token,
                                () =>
                                {
                                    Tester.ToStagePosition(Tester.StagePositionForPicturesAfterMeasurement);
                                }
                            );
                        }
                        else
                        {
                            LiveImage = false;
                        }
                    }
                }
                catch (NoCameraAssignedException noCameraAssignedException)
                {
                    Utils.HandleException(noCameraAssignedException);
                    Trace.WriteLine($"Stage position for pictures ({Tester.StagePositionForPicturesAfterMeasurement}) does not have a camera assigned.");
                }
            }

            return Task.FromResult(0);
        }

        private void LoadCameraControl(bool liveImageChecked)
        {
            try
            {
                // Any existing preview is deinitialized and dropped first, so a call with false
                // only removes the preview.
                if (GraphicalOverlay.CameraPreview is UserControlCameraWithOverlay userControl)
                {
                    userControl.Deinitialize();
                    GraphicalOverlay.CameraPreview = null;
                }

                if (!liveImageChecked)
                {
                    return;
                }

                // The offset position is captured only once per live-image session; later
                // rebuilds, for example after stage changes, keep the first position.
                if (CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition))
                {
                    if (_offsetPositionForMicroscope == null)
                    {
                        WELRORA.MoveApi.Position testerPosition = Tester.GetPosition();
                        _offsetPositionForMicroscope = new WELRORA.MoveApi.Position { x = testerPosition.x, y = testerPosition.y, z = testerPosition.z };
                    }

                    CurrentCameraApi = Tester.CameraFromStagePosition(Tester.CurrentStagePosition);
                }
                else
                {
                    CurrentCameraApi = null;
                }

                // Without a camera, live image is switched off, which also updates the overlay,
                // and the offset is cleared.
                if (CurrentCameraApi == null)
                {
                    LiveImage = false;
                    _offsetPositionForMicroscope = null;
                }
                else
                {
                    // A new preview control is built and initialized with the camera and tester.
                    // It creates WPF elements, so this path belongs on the dispatcher thread,
                    // which is where the stage-position handler sends it.
                    userControl = new UserControlCameraWithOverlay();

                    userControl.Initialize(CurrentCameraApi, Tester);
                    var vmcp = userControl.GetViewModelCameraPreview();
                    if (vmcp != null)
                    {
                        // don't start with a drawing tool selected
                        vmcp.SelectedDrawingTool = WELRORA.CameraService.UI.Helper.DrawingTool.None;
                    }

                    GraphicalOverlay.CameraPreview = userControl;
                }
            }
            catch (NoCameraAssignedException noCameraAssignedException)
            {
                Utils.HandleExpectedException(noCameraAssignedException);
            }
        }

        private void ItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Rebuilds the selection from a list. All flags are cleared, the first entry becomes
            // SelectedItem in single mode, multi mode is switched on so that entry moves into
            // SelectedItems, and each further entry is assigned and thereby added. Example: [A, B,
            // C] gives A selected and A, B, C in the list. Switching multi mode off at the end
            // leaves the list as it is.
            foreach (IndexedAutomationEntry entry in IndexedAutomation.GetAutomationEntries())
            {
                entry.IsSelected = false;
                entry.IsMultiSelection = false;
            }

            SelectedItem = e.NewSelection.FirstOrDefault();
            MultiSelect = true; //can set multi selections again, because SelectedItem has no MultiSelection so far => see also SelectedItem setter

            for (int i = 1; i < e.NewSelection.Count; i++) //set all multi selections beginning at index 1
            {
                SelectedItem = e.NewSelection[i];
            }

            MultiSelect = false; //should trigger the set of the old selected item to multi selection = false
        }

        /// <summary>
        /// Chooses the correct Joystick control model on base of the Edit Mode.
        /// </summary>
        private void SetEditModeDependentJoystickControl()
        {
            // None and FiducialEditor enable every axis, AutomationEditor uses its own setting,
            // and WireRecognition locks the W axis. Any other edit mode leaves the axes as they
            // are.
            if (RunSettings.EditMode == JoystickEditMode.None)
            {
                SetFullJoystickControl();
            }
            else if (RunSettings.EditMode == JoystickEditMode.AutomationEditor)
            {
                SetAutomationEditorJoystickControl();
            }
            else if (RunSettings.EditMode == JoystickEditMode.FiducialEditor)
            {
                SetFullJoystickControl();
            }
            else if (RunSettings.EditMode == JoystickEditMode.WireRecognition)
            {
                 SetWireRecognitionJoystickControl();
            }
        }

        private void SetFullJoystickControl()
        {
            Tester.EnableAxis(LinearAxis.XAxis, true);
            Tester.EnableAxis(LinearAxis.YAxis, true);
            Tester.EnableAxis(LinearAxis.ZAxis, true);
            Tester.EnableAxis(LinearAxis.WAxis, true);
        }

        private void SetAutomationEditorJoystickControl()
        {
            // Enables the same four axes as SetFullJoystickControl.
            Tester.EnableAxis(LinearAxis.XAxis, true);
            Tester.EnableAxis(LinearAxis.YAxis, true);
            Tester.EnableAxis(LinearAxis.ZAxis, true);
            Tester.EnableAxis(LinearAxis.WAxis, true);
        }

        private void SetWireRecognitionJoystickControl()
        {
            // Same as full control except that the W axis is disabled.
            Tester.EnableAxis(LinearAxis.XAxis, true);
            Tester.EnableAxis(LinearAxis.YAxis, true);
            Tester.EnableAxis(LinearAxis.ZAxis, true);
            Tester.EnableAxis(LinearAxis.WAxis, false);
        }

        private void SetTokenSource()
        {
            // The source is created once and reused for every later operation. The token is copied
            // into RunSettings on every call, so the run settings and the wrapped operation share
            // cancellation.
            if (vmtokensource == null)
            {
                vmtokensource = new CancellationTokenSource();
            }

            RunSettings.CancellationToken = vmtokensource.Token;
        }

        private AutomationEntryContainer GetParentForEntryToAdd(bool addAfter)
        {
            // An empty container that is selected while adding after becomes the parent itself, so
            // the new entry goes inside it. Otherwise the selected entry's parent is used, and
            // with no selection or no parent the automation root. Example: nothing selected
            // returns the automation.
            AutomationEntryContainer selectedParentEntry = SelectedItem?.Item as AutomationEntryContainer;

            if (selectedParentEntry?.AutomationEntries.Count == 0 && addAfter)
            {
                //parent is required to be able to add to this entry's parent
                return selectedParentEntry;
            }

            return SelectedItem?.Item.GetParent() ?? Automation;
        }

        #region Add
        public async Task AddItemAsync(AutomationEntry item, bool addAfter)
        {
            // selectedIndex is the index path of the reference entry, selectedIndexInParent its
            // last component, and indexInParent the position AddAutomationEntry returns. A value
            // of -1 means nothing was added, which makes the finally block skip reselection.
            List<int> selectedIndex = null;
            int selectedIndexInParent = 0;
            int indexInParent = -1;

            try
            {
                if (item is TestImageProcessingEntry tipe)
                {
                    // An image-processing test added while a pull sensor is active starts in
                    // wire-detect mode.
                    if (Tester?.CurrentlyActiveSensorAssembly?.Sensor is IPullSensor)
                    {
                        tipe.WireDetectMode = true;
                    }
                }

                if (item is DetectSurfaceEntry detectSurfaceEntry)
                {
                    // A surface-detection entry gets a landing force derived from the active
                    // sensor's force range and whether it is a pull sensor; without a sensor
                    // assembly or force range the entry's default stays.
                    double? maxSensorForce = Tester.CurrentlyActiveSensorAssembly?.GetForceRange();
                    if (maxSensorForce != null)
                    {
                        detectSurfaceEntry.LandingForce = BaseTouchdownParameters.GetOptimalLandingForceForForceRange(maxSensorForce.GetValueOrDefault(), Tester.CurrentlyActiveSensorAssembly.Sensor is IPullSensor);
                    }
                }

                TaskServices.PerformInvokeDispatcherAction(Keyboard.ClearFocus, nameof(AddItemAsync), false);

                IAmContainerReference parentEntry = null;

                // With nothing selected, the last top-level entry may veto the add through
                // PrepareAddorRefreshAsync. The new entry is then appended to the root. Example:
                // with 4 root entries the path starts as [3] and the finally block replaces that 3
                // with the returned position, for example [4].
                if (SelectedItem == null)
                {
                    if (IndexedAutomation != null && IndexedAutomation.ContainerItems?.Count > 0)
                    {
                        if (await (IndexedAutomation.ContainerItems.LastOrDefault().PrepareAddorRefreshAsync(item)
                            .ConfigureAwait(false)) == false)
                        {
                            return;
                        }
                    }

                    selectedIndexInParent = Automation.AutomationEntries.Count - 1;
                    selectedIndex = new List<int>() { selectedIndexInParent };

                    parentEntry = Automation;
                    item.SetParent(parentEntry.GetContainer());
                    indexInParent = parentEntry.AddAutomationEntry(item, null, true);
                }
                else
                {
                    // With a selection, the selected entry may veto the add. The early return
                    // leaves indexInParent at -1, so the finally block only refreshes flags and
                    // rebuilds the tree.
                    if ((await SelectedItem.PrepareAddorRefreshAsync(item).ConfigureAwait(false)) == false)
                    {
                        return;
                    }

                    selectedIndex = SelectedItem.GetIndex();
                    selectedIndexInParent = selectedIndex[selectedIndex.Count - 1];
                    SetSelectedItem(SelectedItem, false);

                    // An empty container that supports adding becomes the parent when adding after
                    // it, instead of its own parent container.
                    if (SelectedItem is IndexedAutomationEntryContainer ixautocontainer && ixautocontainer.ContainerItems.Count == 0 && addAfter)
                    {
                        //try to use the selected entry as parent, instead of its parent container
                        if (ixautocontainer.Item is IAmContainerReference reference)
                        {
                            if (reference.SupportsAdd())
                            {
                                parentEntry = reference;
                            }

                        }
                    }

                    // Otherwise the selected entry's parent container is used, or the root when
                    // the parent is not a container reference.
                    if (parentEntry == null)
                    {
                        parentEntry = SelectedItem.Parent?.Item as IAmContainerReference;
                        if (parentEntry == null)
                        {
                            parentEntry = Automation;
                        }
                    }

                    // Automation reference entries are accepted only at the root; elsewhere an
                    // error is shown and nothing is added.
                    if (item is AutomationReferenceEntry && parentEntry != Automation)
                    {
                        ViewModelAutomationCommands.Instance.HandleAutomationEditorErrorMessage("Automation command can only be added in the root of the automation.", "Add automation entry error");
                        return;
                    }

                    item.SetParent(parentEntry.GetContainer());

                    if (parentEntry != Automation)
                    {
                        //Set the first position in the container to a relative position
                        if (item is IAutomationEntryWithPosition aewp)
                        {
                            aewp.SetIsRelative(true);
                        }
                    }

                    IAmContainerReference SelectedItemIAmContainerReference = SelectedItem.Item as IAmContainerReference;
                    // This repeats the empty-container case for any selected item that is a
                    // container reference that reports add support, except for reference entries,
                    // which stay in the root. The target index gets one more level with 0 for the
                    // first child, for example [3] becomes [3, 0]. The item is then re-parented and
                    // the container is expanded so the new child is visible.
                    if (SelectedItemIAmContainerReference != null && addAfter && SelectedItemIAmContainerReference.AutomationEntries.Count == 0
                        && SelectedItemIAmContainerReference.SupportsAdd() && !(item is AutomationReferenceEntry))
                    {
                        parentEntry = SelectedItemIAmContainerReference;

                        selectedIndex.Add(0);
                        selectedIndexInParent = -1;

                        item.SetParent(parentEntry.GetContainer());
                        SelectedItem.Expanded = true;
                    }

                    // The entry is inserted before or after the selected entry's item depending on
                    // addAfter; the returned position drives reselection in the finally block.
                    indexInParent = parentEntry.AddAutomationEntry(item, SelectedItem.Item, addAfter);

                    // Inserting before shifts the following siblings, so the indexed parent
                    // renumbers from the new position on.
                    if (indexInParent >= 0 && !addAfter)
                    {
                        SelectedItem?.Parent?.Renumber(indexInParent);
                    }
                }

                if (item is TestEntry trigItem)
                {
                    //copy the correlation defined in the attached sample table into the trigger entry
                    trigItem.CorrelationFactor = trigItem.GetAutomation().SampleDefinitions.FirstOrDefault()?.Method?.ForceCorrelation ?? 1.0;
                }

                parentEntry = null;
            }
            finally
            {
                //renumber
                if (selectedIndex != null && selectedIndex.Count > 0 && indexInParent > -1)
                {
                    List<int> newIndex = new List<int>(selectedIndex);
                    newIndex[selectedIndex.Count - 1] = indexInParent;

                    IndexedAutomationEntry iae = IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, newIndex);

                    if (iae != null)
                    {
                        SetSelectedItem(iae, true);
                        SelectedItem = iae;

                        if (await iae.PrepareAsync(true).ConfigureAwait(false))
                        {
                            item.Refresh(iae);

                            //move it up
                            CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(iae);
                            CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(iae.Parent);
                        }
                    }
                }

                // The empty-automation visibility, the fiducial status of all containers and the
                // indexed tree are updated after every call, successful or not.
                OnPropertyChanged(nameof(ShowIfAutomationEntriesAvailable));

                FindFiducialHelpers.UpdateFiducialOKForAllContainers(IndexedAutomation);

                //build a new automation side object
                _indexedAutomation.RebuildIndexedAutomation();
            }
        }

        internal void Delete()
        {
            if (SelectedItems.Count > 0)
            {
                try
                {
                    //prepare index of selected items for deletion in descending order to not change the next index that needs to be deleted
                    List<List<int>> indexDeleteList = new List<List<int>>();
                    // Entries are deleted from the last one in tree order to the first, so earlier
                    // index paths stay valid. Example: with [1] and [4] selected, [4] is removed
                    // first; removing [1] first would move the later entry to [3].
                    IOrderedEnumerable<IndexedAutomationEntry> orderedSelectionList = SelectedItems.OrderByDescending(i => i, new IndexedAutomationEntryItemComparer());

                    //get the earliest index
                    List<int> getsSelected = orderedSelectionList.FirstOrDefault()?.GetIndex();

                    //now get the rest of the indices
                    foreach (IndexedAutomationEntry entry in orderedSelectionList)
                    {
                        indexDeleteList.Add(new List<int>(entry.GetIndex()));
                    }
                    // Index paths are copied out before the list is cleared, because the deletion
                    // works only from the paths.
                    SelectedItems.Clear();

                    //process the deletion on the indices and rebuild the automation
                    foreach (List<int> index in indexDeleteList)
                    {
                        IndexedAutomation.DeleteItemFromIndex(IndexedAutomation, index);
                    }

                    //set the next selected item to the earliest index position successfully deleted
                    if (getsSelected != null && getsSelected.Count > 0)
                    {
                        // After deletion, the entry at the index preceding the remembered path
                        // becomes the new selection, and positions are recalculated for it and its
                        // parent.
                        List<int> previousIndex = IndexedAutomation.PreviousIndex(IndexedAutomation, getsSelected);
                        if (previousIndex != null && previousIndex.Count > 0)
                        {
                            IndexedAutomationEntry item = IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, previousIndex);
                            if (item != null)
                            {
                                SetSelectedItem(item, true);
                                SelectedItem = item;

                                //move it up
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item.Parent);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            }
            else
            {
                //set the selected item to the last automation entry if an empty selection is made
                if (SelectedItem == null)
                {
                    // With an empty selection the last sub-entry of the tree is deleted.
                    SelectedItem = IndexedAutomation.GetSubEntries().LastOrDefault();
                }

                if (SelectedItem != null)
                {
                    // The path is copied before SelectedItem is cleared, since clearing resets the
                    // entry's flags and the path is still needed for deletion and reselection.
                    List<int> getsSelectedIndex = new List<int>(SelectedItem.GetIndex());
                    if (getsSelectedIndex != null && getsSelectedIndex.Count > 0)
                    {
                        //set the selected item to an empty selection to prevent the automation to be sbrouwn in update of iaes
                        SelectedItem = null;

                        IndexedAutomation.DeleteItemFromIndex(IndexedAutomation, getsSelectedIndex);

                        //set the next selected item to the earliest index position successfully deleted
                        List<int> previousIndex = IndexedAutomation.PreviousIndex(IndexedAutomation, getsSelectedIndex);
                        if (previousIndex != null && previousIndex.Count > 0)
                        {
                            IndexedAutomationEntry item = IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, previousIndex);
                            if (item != null)
                            {
                                SetSelectedItem(item, true);
                                SelectedItem = item;

                                //move it up
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item.Parent);
                            }
                        }
                    }
                }
            }

            // Runs for both deletion paths, including when a multi-deletion failed part way.
            OnPropertyChanged(nameof(ShowIfAutomationEntriesAvailable));

            FindFiducialHelpers.UpdateFiducialOKForAllContainers(IndexedAutomation);
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Method is awaited in using process")]
        public async Task AddFiducialAsync()
        {
            SetTokenSource();

            // Only one ExecuteCombinedFiducialsEntry is kept among the root entries; it is added
            // first when missing.
            if (!((AutomationEntryContainer)IndexedAutomation.Item).AutomationEntries.OfType<ExecuteCombinedFiducialsEntry>().Any())
            {
                await AddItemAsync(new ExecuteCombinedFiducialsEntry(), true).ConfigureAwait(false);
            }

            // The set-fiducial entry takes the next free name based on "Fiducial", the current
            // stage position and the current live-image state. Each AddItemAsync selects the entry
            // it added, so the use-fiducial entry with the same name lands right after it.
            SetFiducialEntry setFiducialEntry = new SetFiducialEntry()
            {
                Name = Automation.GetNextAvailableName("Fiducial"),
                ExecuteAtStart = true,
                EnableRotationalCorrection = true,
                FiducialCameraPosition = Tester.CurrentStagePosition,
                UseCamera = LiveImage
            };
            await AddItemAsync(setFiducialEntry, true).ConfigureAwait(false);
            UseFiducialEntry useFiducialEntry = new UseFiducialEntry() { Name = setFiducialEntry.Name };
            await AddItemAsync(useFiducialEntry, true).ConfigureAwait(false);

            IndexedAutomationEntry indexedAutomationItem = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(setFiducialEntry, IndexedAutomation);

            bool isFiducialSettingsConfirmed = false;

            // The editor dialog is shown on the dispatcher, owned by the active window. Only a
            // confirmed dialog runs the new set-fiducial entry's action.
            TaskServices.PerformInvokeDispatcherAction(
                    () =>
                    {
                        Window activeMainWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive == true);
                        ViewModelFiducialEditor fiducialEditor = new ViewModelFiducialEditor(setFiducialEntry, indexedAutomationItem);
                        new ViewWindowFiducialEditor()
                        {
                            DataContext = fiducialEditor,
                            Owner = activeMainWindow
                        }.ShowDialog();

                        isFiducialSettingsConfirmed = fiducialEditor.SettingsConfirmed;
                    }, $"{nameof(ViewModelAutomationEditor)}.{nameof(AddFiducialAsync)}"
            );

            if (isFiducialSettingsConfirmed)
            {
                await ActionAsync(indexedAutomationItem).ConfigureAwait(false);
            }
        }

        internal void RunAutomation(Window parentWindow, string startIndex = null)
        {
            // A second call while the run window is open does nothing.
            if (_runningAutomationScreenLoaded)
            {
                return;
            }

            _runningAutomationScreenLoaded = true;

            try
            {
                // Runs when the run window closes: the editor window becomes the parent window
                // again, and after 250 ms the editor's joystick commands are installed again.
                Action resetParentWindow = () =>
                {
                    GenericRunSettings.ParentWindow = parentWindow;
                    Thread.Sleep(250);
                    SetAutomationEditorSpecificJoystickFunctionality();
                };

                // The editor's joystick commands are cleared so the run window can use the
                // buttons; live image is remembered and switched off.
                Tester.GetJoystickButtonFuctionalityHandler().ClearProgrammableCommands();

                bool origLiveImage = LiveImage;
                //turn off live image - runautomation sets the parent window every-time an entry is being executed.
                LiveImage = false;

                ViewModelWindowRunAutomation vmwra = new ViewModelWindowRunAutomation(
                    Automation,
                    IndexedAutomation,
                    startIndex,
                    true);

                ViewWindowRunAutomation windowrun = new ViewWindowRunAutomation(vmwra)
                {
                    Owner = Window.GetWindow(parentWindow)
                };

                windowrun.Show();
                // The run window is modeless. On closing, live image is restored only when the
                // editor is not disposed and a camera serves the current position, the joystick
                // reset runs as a task, and the guard flag is cleared even if that fails.
                windowrun.Closing += async (s, se) =>
                    {
                        try
                        {
                            if (!_disposed)
                            {
                                SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                            }

                            await TaskServices.RunTask($"{nameof(ViewModelAutomationEditor)}.{nameof(RunAutomation)}, closing run window, wait [{_sleepTimeBeforeJoystickResetMilliseconds}] milliseconds before loading the joysticks", resetParentWindow).ConfigureAwait(false);
                        }
                        finally
                        {
                            _runningAutomationScreenLoaded = false;
                        }
                    };

                if (parentWindow != null)
                {
                    // Closing the editor window also closes an open run window.
                    parentWindow.Closing += (s, e) => { windowrun.Close(); };
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        internal void ConfigureEasyAutomation()
        {
            // Modal dialog for the automation's easy-automation settings, owned by the currently
            // active window.
            ViewWindowConfigureEasyAutomation configureEasyAutomationView = new ViewWindowConfigureEasyAutomation(new ViewModelConfigureEasyAutomation(EasyAutomation, Tester))
            {
                Owner = Window.GetWindow(Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive == true))
            };

            configureEasyAutomationView.ShowDialog();
        }

        /// <summary>
        /// Sets the properties of a camera settings entry.
        /// </summary>
        internal Task CameraSettings(IndexedAutomationEntry entry, Window parentWindow)
        {
            // When the entry holds no CameraSettingsEntry, no task is started and null is
            // returned.
            CameraSettingsEntry item = entry.Item as CameraSettingsEntry;
            if (item == null)
            {
                return null;
            }

            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this);

            SetTokenSource();

            bool origLiveImage = LiveImage;
            LiveImage = false;

            // Live image is off while the settings run. The continuation runs however the settings
            // task ends and restores live image only when a camera serves the current stage
            // position.
            return AutomationServices.CameraSettings(Tester, item, parentWindow, callingFunction, vmtokensource.Token)
                .ContinueWith(
                t =>
                {
                    SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                }
            );
        }

        internal Task Verify()
        {
            if (_runningAutomationScreenLoaded)
            {
                //The run automation screen already started with its own run automation
                //In this case, Verify is not needed
                return Task.CompletedTask;
            }

            // The preview is torn down on the dispatcher before the run starts.
            if (LiveImage)
            {
                LiveImage = false; //turn off to prevent focus buttons
                TaskServices.PerformInvokeDispatcherAction(LiveImageUnchecked, nameof(Verify));
            }

            try
            {
                string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this);

                SetTokenSource();

                // Runs the whole indexed automation with the editor's run settings and shared
                // token. Only exceptions thrown while starting are handled here; failures inside
                // the returned task reach its awaiter.
                return AutomationServices.RunAutomationAsync(
                    Tester,
                    IndexedAutomation,
                    Automation.AutomationName,
                    RunSettings,
                    callingFunction,
                    true,
                    vmtokensource.Token);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }

            return Task.CompletedTask;
        }

        internal void CameraSettings(Window parentWindow)
        {
            try
            {
                // Without a camera nothing opens. The settings control receives the camera
                // preview's view model, which may be null.
                if (CurrentCameraApi != null)
                {
                    UIElement cameraSettingsUserControl = Tester.GetUserControlCombinedCameraTesterTools(CurrentCameraApi, GetViewModelCameraPreview(), null);

                    Window w = Utils.GetSimpleWindowClose("Camera parameters", cameraSettingsUserControl, parentWindow);

                    w.ShowDialog();

                    // refresh camera settings control (settings may have been changed)
                    LoadCameraControl(LiveImage);
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

        private ViewModelCameraWithOverlay GetViewModelCameraWithOverlay()
        {
            // A missing preview gives null through the null-conditional access.
            return (ViewModelCameraWithOverlay)((FrameworkElement)GraphicalOverlay.CameraPreview)?.DataContext;

        }

        private ViewModelCameraPreview GetViewModelCameraPreview()
        {
            // Returns the DataContext of the camera preview control inside the overlay's preview,
            // or null when either level is missing or not a FrameworkElement.
            var viewModelCamera = GetViewModelCameraWithOverlay();
            if (viewModelCamera != null)
            {
                if ((viewModelCamera.CameraPreviewControl as FrameworkElement) is FrameworkElement feCpc)
                {
                    return (ViewModelCameraPreview)feCpc.DataContext;
                }
            }
            return null;
        }

        public Task Stop(string message)
        {
            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this);

            // Stopping delegates to AutomationServices with the given message and a description of
            // the caller.
            return AutomationServices.StopAutomation(Automation, message, callingFunction);
        }

        internal void Resume()
        {
            // Clears the automation's operator-action flag.
            Automation.OperatorActionRequiredToResume = false;
        }

        internal async Task RefreshEntryAsync(IndexedAutomationEntry item)
        {
            try
            {
                // A null entry or a veto from PrepareAddorRefreshAsync skips the refresh.
                // Otherwise the entry is refreshed, positions are recalculated for it and its
                // parent, and fiducial status is updated from the parent down.
                if (item != null && await item.PrepareAddorRefreshAsync(item.Item).ConfigureAwait(false))
                {
                    await item.RefreshAsync().ConfigureAwait(false);

                    CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item);
                    CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item.Parent);

                    FindFiducialHelpers.UpdateFiducialOKForAllContainers(item.Parent);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and shown in a message box and not rethrown, so the joystick
                // refresh and RefreshAsync complete normally.
                Utils.HandleException(e);
                Utils.MessageBoxImpl.MessageBoxShow(e.Message, "Automation refresh error", MessageBoxButton.OK);
            }
        }

        private void SetLiveImageIfCameraAtCurrentStagePosition(bool liveImage)
        {
            // A false request stays false without querying the tester; true survives only when a
            // camera serves the current stage position.
            LiveImage = liveImage && CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition);
        }

        internal AutomationEntry ChooseItem(bool addAfter)
        {
            RunSettings activeRunSettings = Automation.ActiveRunSettings;

            // The dialog offers entry types for the parent that an add with the same addAfter
            // would use. The chosen type is returned but not added; null means cancelled, nothing
            // chosen or no automation.
            ViewWindowChooseAutomationCommand chooseAutomationView = new ViewWindowChooseAutomationCommand(new ViewModelWindowChooseAutomationEntryType(GetParentForEntryToAdd(addAfter), activeRunSettings.ImageProcessingService));

            if (chooseAutomationView.ShowDialog().GetValueOrDefault())
            {
                AutomationEntry newItem = ViewModelWindowChooseAutomationEntryType.GetSelectedEntryType();
                if (newItem != null && Automation != null)
                {
                    return newItem;
                }
            }

            return null;
        }

        internal Task AddChosenItemAsync(AutomationEntry item, bool addAfter)
        {
            SetTokenSource();

            // The add runs with joysticks disabled and the shared cancellation token.
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(
                    Tester,
                    Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this),
                    vmtokensource.Token,
                    async () =>
                    {
                        await AddItemAsync(item, addAfter).ConfigureAwait(false);
                    }
                );
        }

        internal void SelectAll()
        {
            // Selects every entry in the tree by walking it with selection already active and no
            // bounds.
            SelectedItems.Clear();

            RecurseAutomationContainerToSetSelect(IndexedAutomation, true, out _, null, null, true);
        }

        private Task MoveToPosition(IndexedAutomationEntry entry, string callingFunction)
        {
            SetTokenSource();

            // Moving runs inside the joystick-disabled wrapper with the shared cancellation token.
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(
                           Tester,
                           callingFunction,
                           vmtokensource.Token,
                           async () =>
                           {
                               await entry.MoveToAsync().ConfigureAwait(false);
                           }
               );
        }

        internal Task MoveTo(IndexedAutomationEntry entry, Window parentWindow)
        {
            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());

            //in case was called by the hotkey
            SetSelectedItem(entry, true);
            SelectedItem = entry;

            // At the tool position the move asks for confirmation first, with No as the default; a
            // refusal returns a completed task. Elsewhere the move starts without asking.
            if (Tester.IsAtToolPosition)
            {
                if (Utils.MessageBoxImpl.MessageBoxShow(parentWindow, "The stages will move to the programmed tool position. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    return MoveToPosition(entry, callingFunction);
                }
                return Task.FromResult(0);
            }

            return MoveToPosition(entry, callingFunction);
        }

        internal Task ActionAsync(IndexedAutomationEntry entry)
        {
            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());

            //in case was called by the hotkey
            SetSelectedItem(entry, true);
            SelectedItem = entry;

            SetTokenSource();

            // LiveImageUnchecked removes the preview but leaves LiveImage unchanged.
            bool originalLiveImage = LiveImage;
            if (originalLiveImage)
            {
                LiveImageUnchecked();
            }

            Trace.WriteLine($"cancellation from action: {vmtokensource.Token.IsCancellationRequested}");

            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(
                Tester,
                callingFunction,
                vmtokensource.Token,
                async () =>
                {
                    // The finally block recomputes LiveImage from its original value and the
                    // camera at the new position. When it stays on, the camera is verified and the
                    // preview rebuilt on the dispatcher, even if the action failed.
                    try
                    {
                        await entry.ActionAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        SetLiveImageIfCameraAtCurrentStagePosition(originalLiveImage);

                        if (LiveImage)
                        {
                            await VerifyCamera();
                            TaskServices.PerformInvokeDispatcherAction(ShowCameraControl);
                        }
                    }
                }
            );
        }

        internal Task Teach(IndexedAutomationEntry entry, Window parentWindow)
        {
            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());

            // Unlike ActionAsync, the LiveImage flag itself is switched off here, and the preview
            // is removed as well.
            bool originalLiveImage = LiveImage;
            LiveImage = false;
            if (originalLiveImage)
            {
                LiveImageUnchecked();
            }

            SetSelectedItem(entry, true);
            SelectedItem = entry;

            SetTokenSource();

            bool fiducialSettingsConfirmed = false;

            // First the entry is prepared with joysticks disabled, and preparation errors are only
            // logged. ContinueWith without options runs each continuation however the previous
            // task ended.
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(
                Tester,
                callingFunction,
                vmtokensource.Token,
               async () =>
                {
                    try
                    {
                        await entry.PrepareAsync(true).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                }
            ).ContinueWith(
                x =>
                {
                    // On the UI thread a set-fiducial entry opens the fiducial editor and an
                    // image-processing test opens its edit window; other entry types are only
                    // logged. Live image is restored in finally.
                    WpfControlExtensions.Invoke(
                        () =>
                        {
                            try
                            {
                                entry.Item?.SetLogAutomationMessage($"{entry.Index}, Teach {entry.Item}");

                                if (entry.Item is SetFiducialEntry sfe)
                                {
                                    ViewModelFiducialEditor fiducialEditor = new ViewModelFiducialEditor(sfe, entry);

                                    new ViewWindowFiducialEditor()
                                    {
                                        DataContext = fiducialEditor,
                                        Owner = parentWindow
                                    }.WrapAroundShowDialogWindow();

                                    fiducialSettingsConfirmed = fiducialEditor.SettingsConfirmed;
                                }
                                else if (entry.Item is TestImageProcessingEntry tipe)
                                {
                                    tipe.GetTestImageProcessingEditWindow(parentWindow, entry).WrapAroundShowDialogWindow();
                                }

                                entry.Item?.SetLogAutomationMessage($"{entry.Index}, Performed teach {entry.Item}");
                            }
                            catch (Exception e)
                            {
                                Utils.HandleException(e);
                            }
                            finally
                            {
                                SetLiveImageIfCameraAtCurrentStagePosition(originalLiveImage);
                            }

                        }
                    );
                }
            ).ContinueWith(
                x =>
                {
                    // A confirmed fiducial dialog runs the entry's action, blocking this
                    // continuation until it ends. Then, with live image on, the camera is verified
                    // and the preview rebuilt on the dispatcher.
                    if (fiducialSettingsConfirmed)
                    {
                        ActionAsync(entry).ConfigureAwait(false).GetAwaiter().GetResult();
                    }

                    if (LiveImage)
                    {
                        VerifyCamera().ConfigureAwait(false).GetAwaiter().GetResult();
                        TaskServices.PerformInvokeDispatcherAction(ShowCameraControl);
                    }
                }
            );
        }

        internal Task RefreshAsync(IndexedAutomationEntry item)
        {
            string callingFunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());

            // The entry is selected, then refreshed inside the joystick-disabled wrapper with the
            // shared token.
            SetSelectedItem(item, true);
            SelectedItem = item;

            SetTokenSource();

            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabledAsync(
                            Tester,
                            callingFunction,
                            vmtokensource.Token,
                            () =>
                            {
                                return RefreshEntryAsync(item);
                            }
            );
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Checked by the run window's closing handler so live image is not touched after disposal.
        /// </summary>
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The timer is stopped and unhooked first so no autosave starts during
                    // teardown. Storage and tester events are then unhooked and the
                    // tester-specific settings reset.
                    _automationSaveTimer.Stop();
                    _automationSaveTimer.Elapsed -= AutomationSaveTimer_Elapsed;
                    _automationSaveTimer.Dispose();

                    RunAutomationStorage.PropertyChanged -= RunAutomationStorage_PropertyChanged;
                    if (Tester != null)
                    {
                        Tester.StagePositionChanged -= Tester_StagePositionChanged;
                        TesterServices.ResetTesterSpcificAutomationSettings(Tester);
                    }
                    // The overlay is disposed and set to null, and the commands singleton no
                    // longer points at this editor.
                    GraphicalOverlay?.Dispose();
                    GraphicalOverlay = null;

                    ViewModelAutomationCommands.Instance.ClearEditor();

                    // Cancelling the shared source stops any wrapped operation still holding its
                    // token; RunSettings then gets CancellationToken.None.
                    if (vmtokensource != null)
                    {
                        vmtokensource.Cancel();
                        vmtokensource.Dispose();
                        vmtokensource = null;
                    }

                    RunSettings.CancellationToken = CancellationToken.None;
                }
                _disposed = true;
            }
        }

        #endregion
        /// <summary>
        /// Private empty type whose only instance serves as the save lock.
        /// </summary>
        private class LockClass
        {
        };

    }
}
