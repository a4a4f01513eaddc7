/*
 * Backs an image processing editor window built on HALCON. It keeps an ordered, editable list of
 * processing commands and loads or saves that list as an .aoi.xml program through the program
 * service. Test images come from a file, from a folder of PNGs stepped through as a batch, or from
 * a live camera chosen by the current stage position. Execute and Analysis hand a snapshot of the
 * list to the program service on the UI dispatcher, either once or in a loop. The command list,
 * drawing items and services are also pushed into ImageProcessingEditorSingleton. IsAnalyzed is
 * cleared by every edit and gates re-analysis when test offsets change.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.ViewModels
{
    /// <summary>
    /// Dispose only releases DrawingItems; the rest of the cleanup (HALCON memory cache, shape
    /// models, test offset subscription, continuous loops) happens in UnLoaded, so a view must
    /// trigger UnLoaded as well as disposal.
    /// </summary>
    public class ViewModelImageProcessingEditor
        : ViewModelBase, IDisposable
    {
        #region locals
        /// <summary>
        /// The two constructors without a program keep this default instance, and the two with a
        /// program replace it. ProcessFileBrowser deserializes into this object, and
        /// SaveViewModelProperties copies the displayed list back into it before saving or
        /// unloading.
        /// </summary>
        private readonly ImageProcessingProgram _imageProcessingProgram = new ImageProcessingProgram();
        /// <summary>
        /// Static, so one semaphore with capacity one is shared by every editor instance. Within
        /// this class it is only touched by the guarded release in
        /// SetSelectedLiveCameraStagePositionWithImageAsync.
        /// </summary>
        private readonly static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by a command's runtime type name (GetType().Name, with no namespace). Add, MoveUp
        /// and MoveDown use it to clone commands, and it is handed to the program service for
        /// execute, analyse and XML serialization.
        /// </summary>
        private readonly IDictionary<string, IImageProcessingCommandService> _imageprocessservicedictionary;
        private readonly IImageProcessingProgramService _imageprocessingprogramservice;
        /// <summary>
        /// Each entry pairs a string (Item1) with the service (Item2). AnalysisServices exposes the
        /// tuples, and the constructor picks the initial SelectedAnalysisService from this
        /// dictionary.
        /// </summary>
        private readonly IDictionary<ENAnalysisServices, Tuple<string, IAnalysisService>> _analysisservices;
        /// <summary>
        /// Holds the Rx subscription made in SetTestOffsets. UnLoaded disposes it so offset changes
        /// stop triggering analysis after the view closes.
        /// </summary>
        private IDisposable _propertychangedtestoffsethandler;
        /// <summary>
        /// Only the constructor that takes test offsets sets this. In every other case it stays
        /// null and the null-conditional call in IsAnalyzed skips it.
        /// </summary>
        private readonly Action<bool> _onIsAnalyzedChanged;

        /// <summary>
        /// TestOffsetPropertyHasChanged re-runs analysis only while this is true, so edits that
        /// clear it also stop automatic re-analysis until the next explicit run.
        /// </summary>
        private bool _isAnalyzed = false;
        private bool _enableCrossHair = true;

        private bool _storeAsFile = true;
        private bool _document = false;
        private string _processFilePath = null;
        private bool _continuous = false;

        private BaseImageProcessingCommand _selectedCommand = null;

        private IEnumerable<CameraStagePositionPair> _stagePositions = null;
        private CameraStagePositionPair _selectedLiveCameraStagePosition = null;

        private bool _isLiveCameraImageChecked = false;
        private bool _isLiveCameraImageEnabled = true;
        private bool _isSelectBatchChecked = false;
        private bool _isSelectBatchEnabled = true;
        private bool _isSelectLiveCameraImageCameraSettingsVisible = false;

        private bool _isNextBatchImageEnabled = false;
        private bool _isPreviousBatchImageEnabled = false;
        /// <summary>
        /// Static, so the last batch folder is remembered across editor instances and BatchBrowser
        /// opens there the next time.
        /// </summary>
        private static string _batchDirectory = null;
        private string _selectedBatchImagePath = null;

        /// <summary>
        /// Static and shared by all instances. The value is milliseconds passed to Thread.Sleep
        /// between iterations of the continuous Analysis and Execute loops; zero or less skips the
        /// pause.
        /// </summary>
        private static int _waitTime = 1000;

        private ObservableCollection<UIElement> _panelCameraControls = null;

        private bool _confirmed = false;

        private IAnalysisService _selectedAnalysisService;

        /// <summary>
        /// Re-entrancy guard for TestOffsetPropertyHasChanged while a triggered analysis is
        /// running.
        /// </summary>
        private bool _busy = false;
        #endregion

        #region properties
        public ViewModelDrawingItems DrawingItems { get; } = new ViewModelDrawingItems();

        public bool IsAnalyzed
        {
            get { return _isAnalyzed; }
            set
            {
                if (_isAnalyzed != value)
                {
                    _isAnalyzed = value;

                    // The owner's callback sees the new value before bound views are notified.
                    _onIsAnalyzedChanged?.Invoke(value);
                    OnPropertyChanged("IsAnalyzed");
                }
            }
        }

        public bool EnableCrossHair
        {
            get { return _enableCrossHair; }
            set
            {
                if (_enableCrossHair != value)
                {
                    _enableCrossHair = value;
                    OnPropertyChanged("EnableCrossHair");
                }
            }
        }

        /// <summary>
        /// Assign through SetTestOffsets when change tracking is wanted; setting this property
        /// directly does not subscribe to its PropertyChanged.
        /// </summary>
        public IImageProsessingTestOffsets TestOffsets { get; set; }

        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        public bool StoreAsFile
        {
            get { return _storeAsFile; }
            set
            {
                if (_storeAsFile != value)
                {
                    _storeAsFile = value;
                    OnPropertyChanged("StoreAsFile");
                    // FileStorageSettingsVisible is computed from StoreAsFile, so its notification
                    // is raised here.
                    OnPropertyChanged("FileStorageSettingsVisible");
                }
            }
        }

        public bool Document
        {
            get { return _document; }
            set
            {
                if (_document != value)
                {
                    _document = value;
                    OnPropertyChanged("Document");
                }
            }
        }

        public string ProcessFilePath
        {
            get { return _processFilePath; }
            set
            {
                if (_processFilePath != value)
                {
                    _processFilePath = value;
                    OnPropertyChanged("ProcessFilePath");
                }
            }
        }

        public bool Continuous
        {
            get { return _continuous; }
            set
            {
                if (_continuous != value)
                {
                    _continuous = value;
                    OnPropertyChanged("Continuous");
                }
            }
        }

        /// <summary>
        /// Visible only while the editor stores the program as a file (StoreAsFile true).
        /// </summary>
        public Visibility FileStorageSettingsVisible
        {
            get
            {
                if (!StoreAsFile)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Exact inverse of FileStorageSettingsVisible: visible only when the editor edits a
        /// program handed in by the caller.
        /// </summary>
        public Visibility AdditionalUISettingsVisible
        {
            get
            {
                if (StoreAsFile)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public ViewModelCommandsMenu CommandsMenu { get; set; }

        public string Title
        {
            get
            {
                // The resource string receives the HALCON version as its first format argument.
                return string.Format(Resources.ImageProcessingEditor_Title, HOperatorSetHelpers.ThisHalconVersion);
            }
        }

        /// <summary>
        /// Filled in bulk by SetViewModelProperties with notifications suppressed. After each
        /// structural change this instance is passed to
        /// ImageProcessingEditorSingleton.SetProgramList.
        /// </summary>
        public AsyncObservableCollection<BaseImageProcessingCommand> ImageProcessingCommandList { get; }
            = new AsyncObservableCollection<BaseImageProcessingCommand>();

        public BaseImageProcessingCommand SelectedCommand
        {
            get
            {
                return _selectedCommand;
            }
            set
            {
                if (_selectedCommand != value)
                {
                    _selectedCommand = value;
                    OnPropertyChanged("SelectedCommand");
                }

                // Runs on every assignment, even when the value is unchanged, so reselecting a
                // threshold command re-applies its colour space to the singleton.
                UpdateThresholdListener(value);
            }
        }

        public UIElement AdditionalUI { get; set; }

        public IEnumerable<CameraStagePositionPair> StagePositions
        {
            get
            {
                return _stagePositions;
            }
            set
            {
                if (_stagePositions != value)
                {
                    _stagePositions = value;
                    OnPropertyChanged("StagePositions");
                }
            }
        }

        public CameraStagePositionPair SelectedLiveCameraStagePosition
        {
            get
            {
                return _selectedLiveCameraStagePosition;
            }
            set
            {
                if (_selectedLiveCameraStagePosition != value)
                {
                    // Each new selection clears the flag; the
                    // SelectedLiveCameraStagePositionChanged command sets it back to true.
                    IsSelectedLiveCameraStagePositionChanged = false;
                    _selectedLiveCameraStagePosition = value;
                    OnPropertyChanged("SelectedLiveCameraStagePosition");
                }
            }
        }

        public bool IsLiveCameraImageChecked
        {
            get
            {
                return _isLiveCameraImageChecked;
            }
            set
            {
                if (_isLiveCameraImageChecked != value)
                {
                    _isLiveCameraImageChecked = value;
                    OnPropertyChanged("IsLiveCameraImageChecked");
                }
            }
        }

        public bool IsLiveCameraImageEnabled
        {
            get
            {
                return _isLiveCameraImageEnabled;
            }
            set
            {
                if (_isLiveCameraImageEnabled != value)
                {
                    _isLiveCameraImageEnabled = value;
                    OnPropertyChanged("IsLiveCameraImageEnabled");
                }
            }
        }

        public bool IsSelectBatchChecked
        {
            get
            {
                return _isSelectBatchChecked;
            }
            set
            {
                if (_isSelectBatchChecked != value)
                {
                    _isSelectBatchChecked = value;
                    OnPropertyChanged("IsSelectBatchChecked");
                }
            }
        }

        public bool IsSelectBatchEnabled
        {
            get
            {
                return _isSelectBatchEnabled;
            }
            set
            {
                if (_isSelectBatchEnabled != value)
                {
                    _isSelectBatchEnabled = value;
                    OnPropertyChanged("IsSelectBatchEnabled");
                }
            }
        }

        public bool IsSelectLiveCameraImageCameraSettingsVisible
        {
            get
            {
                return _isSelectLiveCameraImageCameraSettingsVisible;
            }
            set
            {
                if (_isSelectLiveCameraImageCameraSettingsVisible != value)
                {
                    _isSelectLiveCameraImageCameraSettingsVisible = value;
                    OnPropertyChanged("IsSelectLiveCameraImageCameraSettingsVisible");
                }
            }
        }

        public bool IsNextBatchImageEnabled
        {
            get
            {
                return _isNextBatchImageEnabled;
            }
            set
            {
                if (_isNextBatchImageEnabled != value)
                {
                    _isNextBatchImageEnabled = value;
                    OnPropertyChanged("IsNextBatchImageEnabled");
                }
            }
        }

        public bool IsPreviousBatchImageEnabled
        {
            get
            {
                return _isPreviousBatchImageEnabled;
            }
            set
            {
                if (_isPreviousBatchImageEnabled != value)
                {
                    _isPreviousBatchImageEnabled = value;
                    OnPropertyChanged("IsPreviousBatchImageEnabled");
                }
            }
        }

        public string SelectedBatchImagePath
        {
            get
            {
                return _selectedBatchImagePath;
            }
            set
            {
                if (_selectedBatchImagePath != value)
                {
                    _selectedBatchImagePath = value;
                    OnPropertyChanged("SelectedBatchImagePath");
                }
            }
        }

        /// <summary>
        /// The value lives in a static field, but PropertyChanged is raised only on the instance
        /// that changed it.
        /// </summary>
        public string BatchDirectory
        {
            get
            {
                return _batchDirectory;
            }
            set
            {
                if (_batchDirectory != value)
                {
                    _batchDirectory = value;
                    OnPropertyChanged("BatchDirectory");
                }
            }
        }

        /// <summary>
        /// Backed by the static _waitTime, so a change here affects every editor's loop; only this
        /// instance raises the notification.
        /// </summary>
        public int WaitTime
        {
            get
            {
                return _waitTime;
            }
            set
            {
                if (_waitTime != value)
                {
                    _waitTime = value;
                    OnPropertyChanged("WaitTime");
                }
            }
        }

        public ICameraServiceUi SelectedCamera { get; set; }

        public ObservableCollection<UIElement> PanelCameraControls
        {
            get
            {
                return _panelCameraControls;
            }
            set
            {
                if (_panelCameraControls != value)
                {
                    _panelCameraControls = value;
                    OnPropertyChanged("PanelCameraControls");
                }
            }
        }

        public bool Confirmed
        {
            get
            {
                return _confirmed;
            }
            set
            {
                if (_confirmed != value)
                {
                    _confirmed = value;
                    OnPropertyChanged("Confirmed");
                }
            }
        }

        /// <summary>
        /// Full paths of every *.png in BatchDirectory, as listed by BatchBrowser. Stays null until
        /// a batch file is picked.
        /// </summary>
        public List<string> BatchFileImageList { get; set; }

        /// <summary>
        /// BatchBrowser sets this to 0 for a non-empty list, since it finds the index of the list's
        /// first element.
        /// </summary>
        public int BatchFileImageListFirstIndex { get; set; }

        /// <summary>
        /// BatchBrowser sets this to Count - 1. Before any batch is chosen it is 0, which makes
        /// BatchNextImage do nothing.
        /// </summary>
        public int BatchFileImageListLastIndex { get; set; }

        public bool IsSelectedLiveCameraStagePositionChanged { get; set; }

        /// <summary>
        /// Position of SelectedBatchImagePath in BatchFileImageList. LoopNextBatchImage sets it to
        /// -1 so the next step lands on index 0.
        /// </summary>
        public int SelectedBatchImageIndex { get; set; }

        public IGetStagePosition GetStagePosition { get; set; }

        /// <summary>
        /// Null when the services object carried no analysis dictionary.
        /// </summary>
        public ICollection<Tuple<string, IAnalysisService>> AnalysisServices
        {
            get
            {
                return _analysisservices?.Values;
            }
        }

        public IAnalysisService SelectedAnalysisService
        {
            get
            {
                return _selectedAnalysisService;
            }
            set
            {
                if (_selectedAnalysisService != value)
                {
                    _selectedAnalysisService = value;
                    OnPropertyChanged("SelectedAnalysisService");
                }
            }
        }
        #endregion

        #region construction
        /// <summary>
        /// Base constructor that every other constructor chains to. InitCommands runs first so
        /// bound commands exist, then DrawingItems and the services are registered with the
        /// singleton.
        /// </summary>
        public ViewModelImageProcessingEditor(AvailableServices availableServices)
        {
            InitCommands();
            ImageProcessingEditorSingleton.Instance.SetDrawingItems(DrawingItems);
            ImageProcessingEditorSingleton.Instance.SetServices(availableServices);

            _imageprocessservicedictionary = availableServices.ImageProcessCommandServiceDictionary;
            _imageprocessingprogramservice = availableServices.ImageprocessingProgramService;

            _analysisservices = availableServices.AnalysisServices;
            if (_analysisservices != null)
            {
                // With two or more services the wiredetection entry is preferred. For example,
                // with {wiredetection, other} it is selected, but with two services and no
                // wiredetection entry nothing is selected.
                if (_analysisservices.Count > 1)
                {
                    if (_analysisservices.TryGetValue(ENAnalysisServices.wiredetection, out Tuple<string, IAnalysisService> analysisservice))
                    {
                        SelectedAnalysisService = analysisservice?.Item2;
                    }
                }
                else
                {
                    // With exactly one service it is taken directly. An empty dictionary makes
                    // FirstOrDefault return a default pair whose Value is null, so no service is selected.
                    SelectedAnalysisService = _analysisservices.FirstOrDefault().Value?.Item2;
                }
            }

            this.PanelCameraControls = new ObservableCollection<UIElement>();

            this.CommandsMenu = new ViewModelCommandsMenu();

            // A new drawing selection clears IsAnalyzed and, for a region of interest command,
            // copies the selected region into it (see UpdateSelectedCommand).
            DrawingItems.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DrawingItems.Selection))
                {
                    UpdateSelectedCommand();
                }
            };
        }

        /// <summary>
        /// Standalone editor with cameras. StoreAsFile is true, so UnLoaded does not copy the list
        /// back into the program object.
        /// </summary>
        public ViewModelImageProcessingEditor(AvailableServices availableServices, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
            : this(availableServices)
        {
            this.GetStagePosition = getStagePosition;

            SetCameras(cameraUIs, GetStagePosition);

            StoreAsFile = true;
        }

        /// <summary>
        /// Edits a program supplied by the caller. StoreAsFile false makes UnLoaded write the
        /// edited command list back into that same program object.
        /// </summary>
        public ViewModelImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath,
            IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
            : this(availableServices)
        {
            this.GetStagePosition = getStagePosition;

            SetCameras(cameraUIs, GetStagePosition);

            _imageProcessingProgram = program;
            StoreAsFile = false;
            // Only the path is stored here; Loaded reads the image once the view is shown.
            DrawingItems.ImageFilePath = imagepath;

            // Copies the program's commands into the displayed list and publishes it to the
            // singleton.
            SetViewModelProperties();
        }

        /// <summary>
        /// No camera UIs and no stage source are given, so GetStagePosition stays null and live
        /// camera grabs cannot pick a camera from the stage. Offset changes are tracked through
        /// SetTestOffsets.
        /// </summary>
        public ViewModelImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath, IImageProsessingTestOffsets testoffsets,
            UIElement additionalui, Action<bool> onIsAnalyzedChanged)
            : this(availableServices)
        {
            SetTestOffsets(testoffsets);
            this.AdditionalUI = additionalui;

            _imageProcessingProgram = program;
            StoreAsFile = false;
            DrawingItems.ImageFilePath = imagepath;

            _onIsAnalyzedChanged = onIsAnalyzedChanged;

            SetViewModelProperties();
        }
        #endregion

        #region initialise commands
        /// <summary>
        /// RelayCommand and AsyncRelayCommand wrap parameterless methods. DelegateCommand receives
        /// an Action&lt;object&gt; built by a factory method such as Add() or KeyDown(), which gets
        /// the command parameter. Each command also gets a "ViewModelImageProcessingEditor.Member"
        /// name string.
        /// </summary>
        public override void InitCommands()
        {
            this.AddCommand = new DelegateCommand(Add(), $"{nameof(ViewModelImageProcessingEditor)}.{nameof(Add)}");
            this.AnalysisCommand = new RelayCommand(Analysis, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(Analysis)}");
            this.BatchBrowserCommand = new RelayCommand(BatchBrowser, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(BatchBrowser)}");
            this.BatchNextImageAnalyseCommand = new AsyncRelayCommand(AnalyseNext, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(AnalyseNext)}");
            this.BatchNextImageCommand = new RelayCommand(BatchNextImage, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(BatchNextImage)}");
            this.BatchNextImageExecuteCommand = new AsyncRelayCommand(ExecuteNext, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(ExecuteNext)}");
            this.BatchPreviousImageCommand = new RelayCommand(BatchPreviousImage, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(BatchPreviousImage)}");
            this.DeleteImageProcessingCommand = new RelayCommand(DeleteImageProcessing, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(DeleteImageProcessing)}");
            this.ExecuteCommand = new AsyncRelayCommand(Execute, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(Execute)}");
            this.ImageBrowserCommand = new RelayCommand(ImageBrowser, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(ImageBrowser)}");
            this.KeyDownCommand = new DelegateCommand(KeyDown(), $"{nameof(ViewModelImageProcessingEditor)}.{nameof(KeyDown)}");
            this.LiveCameraImageCheckedCommand = new AsyncRelayCommand(LiveCameraImageChecked, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(LiveCameraImageChecked)}");
            this.LiveCameraImageUncheckedCommand = new AsyncRelayCommand(LiveCameraImageUnchecked, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(LiveCameraImageUnchecked)}");
            this.LoadedCommand = new AsyncRelayCommand(Loaded, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(Loaded)}");
            this.MoveDownCommand = new RelayCommand(MoveDown, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(MoveDown)}");
            this.MoveUpCommand = new RelayCommand(MoveUp, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(MoveUp)}");
            this.ProcessFileBrowserCommand = new RelayCommand(ProcessFileBrowser, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(ProcessFileBrowser)}");
            this.SaveImageProcessingToFileCommand = new RelayCommand(SaveImageProcessingToFile, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(SaveImageProcessingToFile)}");
            this.SelectBatchCheckedCommand = new RelayCommand(SelectBatchChecked, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(SelectBatchChecked)}");
            this.SelectBatchUncheckedCommand = new RelayCommand(SelectBatchUnchecked, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(SelectBatchUnchecked)}");
            this.SelectedLiveCameraStagePositionChangedCommand = new RelayCommand(SelectedLiveCameraStagePositionChanged, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(SelectedLiveCameraStagePositionChanged)}");
            this.SelectLiveCameraImageCameraSettingsCommand = new RelayCommand(SelectLiveCameraImageCameraSettings, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(SelectLiveCameraImageCameraSettings)}");
            this.RefreshCameraImageCommand = new RelayCommand(RefreshCameraImage, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(RefreshCameraImageCommand)}");
            this.ShowImageCommand = new RelayCommand(ShowImage, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(ShowImage)}");
            this.UnLoadedCommand = new RelayCommand(UnLoaded, $"{nameof(ViewModelImageProcessingEditor)}.{nameof(UnLoaded)}");
            this.ConfirmedClickedCommand = new DelegateCommand(ConfirmedClicked(), $"{nameof(ViewModelImageProcessingEditor)}.{nameof(ConfirmedClicked)}");
            this.CancelClickedCommand = new DelegateCommand(CancelClicked(), $"{nameof(ViewModelImageProcessingEditor)}.{nameof(CancelClicked)}");
        }

        public ICommand AddCommand { get; private set; }
        public ICommand AnalysisCommand { get; private set; }
        public ICommand BatchBrowserCommand { get; private set; }
        public ICommand BatchNextImageCommand { get; private set; }
        public ICommand BatchNextImageAnalyseCommand { get; private set; }
        public ICommand BatchNextImageExecuteCommand { get; private set; }
        public ICommand BatchPreviousImageCommand { get; private set; }
        public ICommand DeleteImageProcessingCommand { get; private set; }
        public ICommand ExecuteCommand { get; private set; }
        public ICommand ImageBrowserCommand { get; private set; }
        public ICommand KeyDownCommand { get; private set; }
        public ICommand LiveCameraImageCheckedCommand { get; private set; }
        public ICommand LiveCameraImageUncheckedCommand { get; private set; }
        public ICommand LoadedCommand { get; private set; }
        public ICommand MoveDownCommand { get; private set; }
        public ICommand MoveUpCommand { get; private set; }
        public ICommand OffsetModeClickedCommand { get; private set; }
        public ICommand ProcessFileBrowserCommand { get; private set; }
        public ICommand SaveImageProcessingToFileCommand { get; private set; }
        public ICommand SelectBatchCheckedCommand { get; private set; }
        public ICommand SelectBatchUncheckedCommand { get; private set; }
        public ICommand SelectLiveCameraImageCameraSettingsCommand { get; private set; }
        public ICommand ShowImageCommand { get; private set; }
        public ICommand SelectedLiveCameraStagePositionChangedCommand { get; private set; }
        public ICommand UnLoadedCommand { get; private set; }
        public ICommand RefreshCameraImageCommand { get; private set; }
        public ICommand ConfirmedClickedCommand { get; private set; }
        public ICommand CancelClickedCommand { get; private set; }
        #endregion

        #region command methods
        /// <summary>
        /// Confirmed is set before closing so the code that opened the window can read it after the
        /// dialog returns. Loaded resets it to false on the next show.
        /// </summary>
        private Action<object> ConfirmedClicked()
        {
            return new Action<object>((x) =>
            {
                Confirmed = true;

                if (x is Window w)
                {
                    w.Close();
                }
            });
        }

        /// <summary>
        /// Closes without touching Confirmed, which stays false from Loaded unless confirm was
        /// clicked earlier.
        /// </summary>
        private Action<object> CancelClicked()
        {
            return new Action<object>((x) =>
            {
                if (x is Window w)
                {
                    w.Close();
                }
            });
        }

        /// <summary>
        /// Adds camera UIs in the given order, unlike the public overload, which reverses them. If
        /// looking up the camera for the current stage position throws, the error goes to
        /// Utils.HandleExpectedException and SelectedCamera keeps its previous value.
        /// </summary>
        private void SetCameras(IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
        {
            if (cameraUIs != null)
            {
                foreach (UserControl ui in cameraUIs)
                {
                    PanelCameraControls.Add(ui);
                }
            }

            if (getStagePosition != null)
            {
                StagePosition sp = getStagePosition.CurrentStagePosition;

                try
                {
                    ICameraServiceUi cameraserviceui = getStagePosition.CameraFromStagePosition(sp);
                    SelectedCamera = cameraserviceui;
                }
                catch (Exception ex)
                {
                    Utils.HandleExpectedException(ex, false);
                }
            }
        }

        /// <summary>
        /// The parameter must be an ImageProcessingCommandMenuItem. Its command is cloned through
        /// the service registered under its type name and placed right after the current selection.
        /// For example, with the selection at index 2 the clone goes to index 3; with no selection,
        /// or a selection not in the list, it is appended.
        /// </summary>
        private Action<object> Add()
        {
            return new Action<object>((x) =>
            {
                if (x is ImageProcessingCommandMenuItem icmi)
                {
                    BaseImageProcessingCommand basecommand = icmi.Command;
                    if (basecommand != null)
                    {
                        int selectedindex = -1;
                        BaseImageProcessingCommand selectedcommand = SelectedCommand;
                        if (selectedcommand != null)
                        {
                            selectedindex = ImageProcessingCommandList.IndexOf(selectedcommand);
                        }

                        BaseImageProcessingCommand newcommand = _imageprocessservicedictionary[basecommand.GetType().Name].Clone(basecommand);

                        if (selectedindex < 0)
                        {
                            ImageProcessingCommandList.Add(newcommand);

                            Trace.WriteLine($"Added {newcommand} to the end of the image processing commands");
                        }
                        else
                        {
                            ImageProcessingCommandList.Insert(selectedindex + 1, newcommand);

                            Trace.WriteLine($"Added {newcommand} to {selectedindex + 1} of the image processing commands");
                        }

                        // Any change to the command list invalidates a previous analysis result.
                        IsAnalyzed = false;

                        // Selecting the new command also runs UpdateThresholdListener for it.
                        SelectedCommand = newcommand;
                        ImageProcessingEditorSingleton.Instance.SetProgramList(ImageProcessingCommandList);

                        if (newcommand is RememberNewCurrentRegionImageProcessingCommand rncr)
                        {
                            // Registered on ImageProcessingProgram itself rather than on an
                            // instance; DeleteImageProcessing removes the registration again.
                            ImageProcessingProgram.AddRememberRegionCommand(rncr);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Outside batch mode LoopNextBatchImage does nothing, so this is then the same as
        /// Analysis.
        /// </summary>
        private void AnalyseNext()
        {
            LoopNextBatchImage();

            Analysis();           
        }

        /// <summary>
        /// Runs on a thread pool thread and returns at once. In continuous mode each pass analyses,
        /// sleeps WaitTime ms, advances the batch image (wrapping at the end) and grabs a new live
        /// image if that mode is on. The loop re-reads Continuous every pass, so clearing it (as
        /// UnLoaded does) ends it after the current pass.
        /// </summary>
        private void Analysis()
        {
            Task.Run(async () =>
            {
                //for now just implement continuous here
                if (Continuous)
                {
                    while (Continuous)
                    {
                        IsAnalyzed = false;

                        PerformAnalysis();

                        if (WaitTime > 0)
                        {
                            // Blocks only the pool thread; the analysis itself is marshalled to
                            // the dispatcher inside PerformAnalysis.
                            Thread.Sleep(WaitTime);
                        }

                        LoopNextBatchImage();
                        // Grabs and loads a new camera image only when the live camera toggle is
                        // checked; otherwise the next pass reuses the current image.
                        await MakeImageAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    IsAnalyzed = false;

                    PerformAnalysis();
                }
            });
        }

        /// <summary>
        /// Resets the singleton's selected colour space to the picture's own. For a threshold
        /// command that uses a colour channel, the command's ColorSpace is used instead and kept in
        /// sync through a PropertyChanged handler attached to that command.
        /// </summary>
        private void UpdateThresholdListener(BaseImageProcessingCommand command)
        {
            ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName = ImageProcessingEditorSingleton.Instance.PictureColorSpaceName;

            if (command is ThresholdImageProcessingCommand threshold)
            {
                if (threshold.UseColorChannel)
                {
                    ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName = threshold.ColorSpace;
                }

                threshold.PropertyChanged += (s, e) =>
                {
                    if (s is ThresholdImageProcessingCommand thresh)
                    {
                        if (e.PropertyName == nameof(thresh.UseColorChannel))
                        {
                            if (thresh.UseColorChannel)
                            {
                                ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName = thresh.ColorSpace;
                            }
                            else
                            {
                                ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName = ImageProcessingEditorSingleton.Instance.PictureColorSpaceName;
                            }
                        }
                        else if (e.PropertyName == nameof(thresh.ColorSpace))
                        {
                            ImageProcessingEditorSingleton.Instance.SelectedColorSpaceName = thresh.ColorSpace;
                        }
                    }
                };

                // Only selecting a threshold command clears IsAnalyzed here; other commands leave
                // it unchanged.
                IsAnalyzed = false;
            }
        }

        /// <summary>
        /// Creates the remembered folder if it is gone so the dialog can open in it. The user then
        /// picks one PNG, every PNG in that folder becomes the batch, and the navigation state is
        /// set. For example, with a.png, b.png and c.png and b picked, index is 1, first is 0, last
        /// is 2, and both Previous and Next are enabled.
        /// </summary>
        private void BatchBrowser()
        {
            if (BatchDirectory != null && !Directory.Exists(BatchDirectory))
            {
                Directory.CreateDirectory(BatchDirectory);
            }

            string filepath = Utils.GetFilePathDialog(BatchDirectory, "Images (.png)|*.png", "*.png", true);
            if (!string.IsNullOrEmpty(filepath))
            {
                BatchDirectory = Path.GetDirectoryName(filepath);
                string filename = Path.GetFileName(filepath);

                SelectedBatchImagePath = Path.Combine(BatchDirectory, filename);

                string[] files = Directory.GetFiles(BatchDirectory, "*.png");
                BatchFileImageList = files?.ToList();

                // The picked path must appear exactly as listed by Directory.GetFiles; if it does
                // not, the path is stored but no image is loaded and no indices change.
                if (BatchFileImageList?.Count > 0 && BatchFileImageList.Contains(filepath))
                {
                    SelectedBatchImagePath = filepath;

                    LoadImage(SelectedBatchImagePath);

                    SelectedBatchImageIndex = BatchFileImageList.FindIndex(c => c == SelectedBatchImagePath);
                    BatchFileImageListFirstIndex = BatchFileImageList.FindIndex(c => c == BatchFileImageList.FirstOrDefault());
                    BatchFileImageListLastIndex = BatchFileImageList.FindIndex(c => c == BatchFileImageList.LastOrDefault());

                    IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                    IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
                }
            }
        }

        /// <summary>
        /// Moves forward only while a next index exists. The path is read by position, and the
        /// enable flags are recomputed after the step, so on the last image Next turns off.
        /// </summary>
        private void BatchNextImage()
        {
            if (SelectedBatchImageIndex + 1 <= BatchFileImageListLastIndex)
            {
                SelectedBatchImagePath = BatchFileImageList.ElementAtOrDefault(SelectedBatchImageIndex + 1);

                LoadImage(SelectedBatchImagePath);

                SelectedBatchImageIndex += 1;

                IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
            }
        }

        /// <summary>
        /// Steps back while the index is at least 1, then recomputes both flags. For example, going
        /// from index 1 to 0 turns Previous off and Next on.
        /// </summary>
        private void BatchPreviousImage()
        {
            if (SelectedBatchImageIndex >= 1)
            {
                SelectedBatchImagePath = BatchFileImageList.ElementAtOrDefault(SelectedBatchImageIndex - 1);

                LoadImage(SelectedBatchImagePath);

                SelectedBatchImageIndex -= 1;

                IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
            }
        }

        /// <summary>
        /// Selection after deletion moves to the previous command, or to the new first command when
        /// the first was deleted. For example, deleting index 3 selects index 2, and deleting index
        /// 0 selects the new index 0. When the list becomes empty the selection and IsAnalyzed are
        /// left as they are.
        /// </summary>
        private void DeleteImageProcessing()
        {
            if (SelectedCommand != null)
            {
                int commandscount = ImageProcessingCommandList.Count;
                int selectedindex = ImageProcessingCommandList.IndexOf(SelectedCommand);

                if (SelectedCommand is RememberNewCurrentRegionImageProcessingCommand rncr)
                {
                    ImageProcessingProgram.RemoveRememberRegionCommand(rncr);
                }

                if (selectedindex > -1 && selectedindex < commandscount)
                {
                    ImageProcessingCommandList.RemoveAt(selectedindex);

                    // SelectedCommand still refers to the removed command at this point, so the
                    // trace names the command just deleted.
                    Trace.WriteLine($"removing {SelectedCommand} from image processing commands");

                    if (ImageProcessingCommandList.Count>0)
                    {
                        if (selectedindex == 0)
                        {
                            SelectedCommand = ImageProcessingCommandList[0];
                        }
                        else
                        {
                            SelectedCommand = ImageProcessingCommandList[selectedindex - 1];
                        }

                        IsAnalyzed = false;
                    }

                    // Publishes the shortened list whenever a removal happened, including when it
                    // is now empty.
                    ImageProcessingEditorSingleton.Instance.SetProgramList(ImageProcessingCommandList);
                }
            }
        }

        /// <summary>
        /// Same threading and continuous loop as Analysis, but calls PerformExecute and never
        /// touches IsAnalyzed.
        /// </summary>
        private void Execute()
        {
            Task.Run(async () =>
            {
                //for now just implement continuous here
                if (Continuous)
                {
                    while (Continuous)
                    {
                        PerformExecute();

                        if (WaitTime > 0)
                        {
                            Thread.Sleep(WaitTime);
                        }

                        LoopNextBatchImage();
                        await MakeImageAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    PerformExecute();
                }
            });
        }

        private void ShowImage()
        {
            // Switches the drawing view back to the grabbed image without reloading it.
            DrawingItems.ViewGrabbedImage = true;
        }

        /// <summary>
        /// Outside batch mode this is the same as Execute.
        /// </summary>
        private void ExecuteNext()
        {
            LoopNextBatchImage();

            Execute();
        }

        /// <summary>
        /// Puts the source toggles back to file mode before opening the dialog, which accepts PNG
        /// or JPG. LoadImage skips any path that is not an existing file, so an empty result keeps
        /// the current image.
        /// </summary>
        private void ImageBrowser()
        {
            IsLiveCameraImageChecked = false;
            IsLiveCameraImageEnabled = true;
            IsSelectBatchChecked = false;
            IsSelectBatchEnabled = true;

            DrawingItems.ImageFilePath = Utils.GetFilePathDialog("Images (.png)|*.png|Images (.jpg)|*.jpg", "*.png|*.jpg", true);

            LoadImage(DrawingItems.ImageFilePath);
        }

        /// <summary>
        /// The parameter must be KeyEventArgs. With Control as the only modifier in
        /// KeyboardDevice.Modifiers, Left and Right step backwards and forwards through the batch.
        /// </summary>
        private Action<object> KeyDown()
        {
            return new Action<object>((x) =>
            {
                if (x is KeyEventArgs e)
                {
                    // Shift is read from the static Keyboard state rather than from the event
                    // arguments.
                    bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;

                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key==Key.Left)
                        {
                            BatchPreviousImage();
                        }
                        else if (e.Key == Key.Right)
                        {
                            BatchNextImage();
                        }
                        else if (e.Key == Key.A && shift)
                        {
                            AnalyseNext();
                        }
                        else if (e.Key == Key.E && shift)
                        {
                            ExecuteNext();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Disables the batch toggle while the live camera is the image source. The settings button
        /// appears only when live is checked and batch is not. A first image is grabbed on the
        /// thread pool.
        /// </summary>
        private void LiveCameraImageChecked()
        {
            IsSelectBatchEnabled = false;
            IsSelectLiveCameraImageCameraSettingsVisible =
                (IsLiveCameraImageChecked && !IsSelectBatchChecked);

            // The returned task is not awaited, so any exception from the grab is not observed
            // here.
            Task.Run(MakeImageAsync);
        }

        /// <summary>
        /// Re-enables batch selection and hides the camera settings button, since
        /// IsLiveCameraImageChecked is now false.
        /// </summary>
        private void LiveCameraImageUnchecked()
        {
            IsSelectBatchEnabled = true;
            IsSelectLiveCameraImageCameraSettingsVisible =
                IsLiveCameraImageChecked;

            Task.Run(async () =>
            {
                // With the name "halcon" the inner MakeImageAsync takes no picture and returns
                // null, so no image is loaded. The call only refreshes SelectedCamera from the
                // stage and releases the semaphore if it is held.
                await SetSelectedLiveCameraStagePositionWithImageAsync(imageName: "halcon").ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Runs each time the view loads. It clears Confirmed so a reopened dialog starts
        /// unconfirmed, then on the dispatcher enables the HALCON memory cache (UnLoaded clears it)
        /// and loads the image path given at construction.
        /// </summary>
        public void Loaded()
        {
            Confirmed = false;

            Thread.Sleep(50);

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                HOperatorSetHelpers.SetMemoryCache();

                if (!string.IsNullOrEmpty(DrawingItems.ImageFilePath))
                {
                    LoadImage(DrawingItems.ImageFilePath);
                }
            }, nameof(Loaded));
        }

        /// <summary>
        /// Moves the selected command one step down by removing it and inserting a clone made
        /// beforehand, so the list and the selection end up holding a new object. For example,
        /// [A,B,C] with A selected gives [B,A',C]; with C selected the index passes the end and
        /// A,B,C' keeps C' last.
        /// </summary>
        private void MoveDown()
        {
            if (SelectedCommand != null)
            {
                BaseImageProcessingCommand clonedbaseimageprocessingcommand = _imageprocessservicedictionary[SelectedCommand.GetType().Name]?.Clone(SelectedCommand);

                int commandscount = ImageProcessingCommandList.Count;
                int selectedindex = ImageProcessingCommandList.IndexOf(SelectedCommand);

                if (selectedindex > -1 && selectedindex < commandscount)
                {
                    IsAnalyzed = false;

                    ImageProcessingCommandList.RemoveAt(selectedindex);
                    selectedindex++;

                    if (selectedindex < ImageProcessingCommandList.Count)
                    {
                        ImageProcessingCommandList.Insert(selectedindex, clonedbaseimageprocessingcommand);

                        SelectedCommand = ImageProcessingCommandList[selectedindex];
                    }
                    else
                    {
                        ImageProcessingCommandList.Add(clonedbaseimageprocessingcommand);
                        SelectedCommand = ImageProcessingCommandList[ImageProcessingCommandList.Count - 1];
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MoveDown. For example, [A,B,C] with C selected gives [A,C',B]; with A selected
        /// the index becomes -1 and the clone goes back to position 0.
        /// </summary>
        private void MoveUp()
        {
            if (SelectedCommand != null)
            {
                BaseImageProcessingCommand clonedbaseimageprocessingcommand = _imageprocessservicedictionary[SelectedCommand.GetType().Name]?.Clone(SelectedCommand);

                int commandscount = ImageProcessingCommandList.Count;
                int selectedindex = ImageProcessingCommandList.IndexOf(SelectedCommand);

                if (selectedindex > -1 && selectedindex < commandscount)
                {
                    IsAnalyzed = false;

                    ImageProcessingCommandList.RemoveAt(selectedindex);
                    selectedindex--;

                    if (selectedindex > -1)
                    {
                        ImageProcessingCommandList.Insert(selectedindex, clonedbaseimageprocessingcommand);

                        SelectedCommand = ImageProcessingCommandList[selectedindex];
                    }
                    else
                    {
                        ImageProcessingCommandList.Insert(0, clonedbaseimageprocessingcommand);
                        SelectedCommand = ImageProcessingCommandList[0];
                    }
                }
            }
        }

        /// <summary>
        /// Loads an .aoi.xml file into the current program object, then shows its steps in place
        /// of the displayed list.
        /// </summary>
        private void ProcessFileBrowser()
        {
            string filepath = Utils.GetFilePathDialog("Image Process files (*.aoi.xml)|*.aoi.xml", "*.aoi.xml", true);

            if (!string.IsNullOrEmpty(filepath))
            {
                if (_imageProcessingProgram != null)
                {
                    // Deserializes into the existing program object. The displayed list is cleared
                    // first because SetViewModelProperties appends rather than replaces.
                    _imageprocessingprogramservice.SerializeFromXmlFile(filepath, _imageProcessingProgram, _imageprocessservicedictionary);

                    ImageProcessingCommandList.Clear();
                    SetViewModelProperties();

                    // Set only after a successful load, so a later save writes back to the same
                    // file without asking.
                    ProcessFilePath = filepath;
                }
            }
        }

        /// <summary>
        /// Saves to the last loaded or saved path; only when there is none is the user asked. The
        /// dialog's default name carries the current time and starts in the singleton's HalconPath.
        /// If the dialog yields nothing, the program object is still updated from the list but no
        /// file is written.
        /// </summary>
        private void SaveImageProcessingToFile()
        {
            string filepath = ProcessFilePath;

            if (string.IsNullOrEmpty(filepath))
            {
                filepath = Utils.GetSaveFilePathDialogWithInitialDirectory("AOIExport_" + DateTimeOffset.Now.ToString("yyyyMMdd_hhmmss") + ".aoi.xml",
                    ImageProcessingEditorSingleton.Instance.HalconPath, "Image Process files (*.aoi.xml)|*.aoi.xml",
                    "*.aoi.xml");

                ProcessFilePath = filepath;
            }

            if (_imageProcessingProgram != null)
            {
                SaveViewModelProperties();

                if (!string.IsNullOrEmpty(filepath))
                {
                    _imageprocessingprogramservice.SerializeToXmlFile(filepath, _imageProcessingProgram, _imageprocessservicedictionary);
                }
            }
        }

        private void SelectBatchChecked()
        {
            //when enabling the batch selection UI for getting an image
            //just disable the live camera UI
            IsLiveCameraImageEnabled = false;
        }

        /// <summary>
        /// Besides re-enabling the live camera toggle, this turns off batch navigation and clears
        /// the selected batch path. It then refreshes SelectedCamera from the stage through the
        /// "halcon" path, which loads no image.
        /// </summary>
        private void SelectBatchUnchecked()
        {
            //when disabling the batch selection UI for getting an image
            //just enable the live camera UI
            IsLiveCameraImageEnabled = true;

            IsPreviousBatchImageEnabled = false;
            IsNextBatchImageEnabled = false;

            SelectedBatchImagePath = null;

            Task.Run(async () =>
            {
                await SetSelectedLiveCameraStagePositionWithImageAsync(imageName: "halcon").ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Opens the selected camera's exposure, light and resolution UI in a modal window titled
        /// "Options"; does nothing without a camera.
        /// </summary>
        private void SelectLiveCameraImageCameraSettings()
        {
            if (SelectedCamera == null)
            {
                return;
            }

            UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement("Options", SelectedCamera.GetUiElementExposureLightsResolution(), true);
        }

        private void RefreshCameraImage()
        {
            // Grabs and loads an image only when the live camera toggle is checked.
            Task.Run(async () =>
            {
                await MakeImageAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Marks the stage selection as changed, then grabs a fresh picture named
        /// "halconlivecameraimage" from the camera that belongs to the current stage position and
        /// loads it.
        /// </summary>
        private void SelectedLiveCameraStagePositionChanged()
        {
            IsSelectedLiveCameraStagePositionChanged = true;

            Task.Run(async () =>
            {
                await SetSelectedLiveCameraStagePositionWithImageAsync(imageName: "halconlivecameraimage").ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Steps run in this order: drop the offset subscription so later changes cannot start
        /// analysis, stop continuous loops, write the list back when editing a caller's program,
        /// free the HALCON cache and shape model data, then collect garbage and uncheck the live
        /// camera.
        /// </summary>
        public void UnLoaded()
        {
            _propertychangedtestoffsethandler?.Dispose();  //unsubscribe from this event
            _propertychangedtestoffsethandler = null;

            Continuous = false;

            if (!StoreAsFile)
            {
                if (_imageProcessingProgram != null)
                {
                    SaveViewModelProperties();
                }
            }

            HOperatorSetHelpers.ClearMemoryCache();

            ShapeModelDictionarySingleton.Instance.ClearDictionary();
            ShapeModelDictionarySingleton.Instance.EmptyShapeModelValues(true);

            Utils.CollectGarbage();

            IsLiveCameraImageChecked = false;
        }
        #endregion

        #region methods
        /// <summary>
        /// Rx FromEventPattern turns the offsets' PropertyChanged event into a stream, and the
        /// subscription is kept in _propertychangedtestoffsethandler so UnLoaded can dispose it. A
        /// null argument stores null and subscribes to nothing.
        /// </summary>
        public void SetTestOffsets(IImageProsessingTestOffsets testoffsets)
        {
            this.TestOffsets = testoffsets;

            if (TestOffsets != null)
            {
                _propertychangedtestoffsethandler = Observable.FromEventPattern(TestOffsets, nameof(INotifyPropertyChanged.PropertyChanged))
                    .Subscribe((evt) =>
                    {
                        if (evt.EventArgs is PropertyChangedEventArgs pcea)
                        {
                            TestOffsetPropertyHasChanged(pcea.PropertyName);
                        }
                    });
            }
        }

        /// <summary>
        /// Offset X, offset Y, angle and DistanceFrom changes re-run analysis, but only after a
        /// successful analysis and outside set-offsets mode. _busy makes offset changes that arrive
        /// during that run get ignored instead of starting a nested run.
        /// </summary>
        private void TestOffsetPropertyHasChanged(string propertyname)
        {
            if (IsAnalyzed && !_busy && !TestOffsets.SetOffsetsMode)
            {
                if (propertyname == nameof(TestOffsets.OffsetXInPixels) ||
                    propertyname == nameof(TestOffsets.OffsetYInPixels) ||
                    propertyname == nameof(TestOffsets.OffsetAngleInRadials) ||
                    propertyname == nameof(TestOffsets.DistanceFrom))
                {
                    _busy = true;
                    try
                    {
                        // Clears IsAnalyzed first, so a run that throws leaves the editor in the
                        // not-analysed state.
                        PerformFullAnalysis();
                    }
                    finally
                    {
                        _busy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Null or missing paths are ignored. The pixel size is read from the file first. The
        /// HObject read here is disposed at the end of the using block, right after it is assigned
        /// to GrabbedImage.
        /// </summary>
        public void LoadImage(string imageFilePath)
        {
            if (File.Exists(imageFilePath))
            {
                DrawingItems.PixelSize = ImageConversionHelpers.GetPixelSize(imageFilePath);
                using (HObject image = HOperatorSetHelpers.ReadImage(imageFilePath))
                {
                    DrawingItems.ViewGrabbedImage = true;
                    DrawingItems.GrabbedImage = image;
                }
            }
        }

        /// <summary>
        /// Appends the program's commands to whatever is already displayed, with notifications
        /// suppressed while adding, then publishes the list to the singleton. A null program or a
        /// null command list adds nothing.
        /// </summary>
        private void SetViewModelProperties()
        {
            if (_imageProcessingProgram != null)
            {
                if (_imageProcessingProgram.ImageProcessingCommandList != null)
                {
                    ImageProcessingCommandList.AddRange(_imageProcessingProgram.ImageProcessingCommandList, disableNotificationWhileAdding: true);
                    ImageProcessingEditorSingleton.Instance.SetProgramList(ImageProcessingCommandList);
                }
            }
        }

        private void SaveViewModelProperties()
        {
            if (_imageProcessingProgram == null)
            {
                return;
            }

            // Stores a snapshot copy, so later edits in the editor do not change the program until
            // this runs again.
            _imageProcessingProgram.ImageProcessingCommandList = ImageProcessingCommandList.ToList();
        }

        /// <summary>
        /// Does nothing when the list is empty. Otherwise, on the dispatcher with a wait cursor, a
        /// fresh program is built from a snapshot of the list and executed. The stored program
        /// object is left untouched, and the finally block restores the cursor even if execution
        /// throws.
        /// </summary>
        private void PerformExecute()
        {
            if (ImageProcessingCommandList?.Count > 0)
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        ImageProcessingProgram imageprocessingprogram = new ImageProcessingProgram()
                        {
                            ImageProcessingCommandList = ImageProcessingCommandList.ToList()
                        };

                        _imageprocessingprogramservice.ImageProcessingProgramExecute(imageprocessingprogram, _imageprocessservicedictionary,
                            this.DrawingItems, TestOffsets, SelectedCommand: SelectedCommand);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }, nameof(PerformExecute));
            }
        }

        public void PerformFullAnalysis()
        {
            IsAnalyzed = false;
            PerformAnalysis();
        }

        /// <summary>
        /// Runs on the dispatcher with a wait cursor. In set-offsets mode the offsets are first set
        /// from pixel value zero, then a snapshot program is analysed with the selected analysis
        /// service and the Document flag. IsAnalyzed becomes true only when the list was non-empty
        /// and the service returned without throwing.
        /// </summary>
        private void PerformAnalysis()
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    if (TestOffsets?.SetOffsetsMode ?? false)
                    {
                        TestOffsets.SetOffsetsFromPixelValue(0.0, 0.0);
                    }

                    ImageProcessingProgram imageprocessingprogram = new ImageProcessingProgram()
                    {
                        ImageProcessingCommandList = ImageProcessingCommandList.ToList()
                    };
                    
                    if (imageprocessingprogram.ImageProcessingCommandList.Count > 0)
                    {
                        _imageprocessingprogramservice.ImageProcessingProgramAnalyse(imageprocessingprogram, _imageprocessservicedictionary, SelectedAnalysisService,
                            this.DrawingItems, TestOffsets,
                            Document, SelectedCommand: SelectedCommand);

                        // Reaching this line re-arms TestOffsetPropertyHasChanged, so later offset
                        // edits trigger re-analysis.
                        IsAnalyzed = true;
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }, nameof(PerformAnalysis));
        }

        /// <summary>
        /// In batch mode, moves to the next image and wraps to the first after the last. Example:
        /// with 3 files it goes 0, 1, 2, 0, 1.
        /// </summary>
        private void LoopNextBatchImage()
        {
            //for now just implement continuous here
            if (IsSelectBatchChecked)
            {
                // Marshalled to the dispatcher because stepping updates bound properties and loads
                // an image, while the callers run on thread pool threads.
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    if (IsNextBatchImageEnabled)
                    {
                        BatchNextImage();
                    }
                    else if (BatchFileImageList != null)
                    {
                        // Wraps around. BatchNextImage adds one, so -1 becomes index 0; with three
                        // files the order goes 0, 1, 2, 0.
                        SelectedBatchImageIndex = -1;
                        BatchNextImage();
                    }
                }, nameof(LoopNextBatchImage));
            }
        }

        /// <summary>
        /// Does nothing unless the live camera toggle is checked. The capture is saved to a file
        /// off the UI thread, and the result is loaded back on the dispatcher.
        /// </summary>
        private async Task MakeImageAsync()
        {
            if (IsLiveCameraImageChecked)
            {
                string loadedimage = await MakeImageAsync(pictureName: "halconlivecameraimage").ConfigureAwait(false);

                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    LoadImage(loadedimage);
                }, nameof(MakeImageAsync));
            }
        }

        /// <summary>
        /// Callers start this through Task.Run without observing the task, so exceptions are passed
        /// to Utils.HandleException instead of propagating. The continuation after
        /// ConfigureAwait(false) loads the image on whatever thread it resumes on.
        /// </summary>
        private async Task SetSelectedLiveCameraStagePositionWithImageAsync(string imageName)
        {
            try
            {
                string imagepath = await MakeImageAsync(pictureName: imageName).ConfigureAwait(false);

                LoadImage(imagepath);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // Releases only when the count is zero, so the semaphore is never released past
                // its maximum of one, which would throw SemaphoreFullException.
                if (_semaphoreSlim.CurrentCount == 0)
                {
                    _semaphoreSlim?.Release();
                }
            }
        }

        /// <summary>
        /// Re-resolves SelectedCamera from the current stage position when a stage source exists.
        /// It then builds HalconPath\&lt;pictureName&gt;.png and, for any name other than "halcon",
        /// deletes the old file and saves a new picture there. The path is returned only when a
        /// camera took the picture; otherwise the result is null.
        /// </summary>
        private async Task<string> MakeImageAsync(string pictureName)
        {
            if (GetStagePosition != null)
            {
                StagePosition sp = GetStagePosition.CurrentStagePosition;
                SelectedCamera = GetStagePosition.CameraFromStagePosition(sp);
            }

            string halconpath = ImageProcessingEditorSingleton.Instance.HalconPath;

            string liveCameraImageFilePath = Path.Combine(halconpath, $"{pictureName}.png");
            if (pictureName != "halcon")
            {
                // Deleting the old file first means a stale picture from an earlier grab is never
                // returned as a new one.
                if (File.Exists(liveCameraImageFilePath))
                {
                    File.Delete(liveCameraImageFilePath);
                }

                if (SelectedCamera != null)
                {
                    await SelectedCamera.SaveCameraPictureAsync(this, liveCameraImageFilePath, SelectedCamera.GetDefaultImageFormat()).ConfigureAwait(false);

                    return liveCameraImageFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends the given UIs and then replaces PanelCameraControls with a reversed copy of the
        /// whole collection, which raises a change notification. For example, an empty panel plus
        /// [A,B] becomes [B,A]. The camera is resolved from the GetStagePosition property, not from
        /// a parameter.
        /// </summary>
        public void SetCameras(IList<UserControl> cameraUIs)
        {
            if (cameraUIs != null)
            {
                foreach (UserControl ui in cameraUIs)
                {
                    PanelCameraControls.Add(ui);
                }

                //reverse order of camera ui's so camera 1 tab is selected first
                PanelCameraControls = new ObservableCollection<UIElement>(PanelCameraControls.Reverse());
            }

            if (GetStagePosition != null)
            {
                StagePosition sp = GetStagePosition.CurrentStagePosition;

                try
                {
                    SelectedCamera = GetStagePosition.CameraFromStagePosition(sp);
                }
                catch (Exception ex)
                {
                    Utils.HandleExpectedException(ex, false);
                }
            }
        }

        /// <summary>
        /// Called when the drawing selection changes. A new selection always invalidates the
        /// analysis, and a selected region of interest command receives the drawn region through
        /// HalconHelperMethods.
        /// </summary>
        private void UpdateSelectedCommand()
        {
            IsAnalyzed = false;
            if (SelectedCommand is RegionOfInteresImageProcessingCommand roic)
            {
                HalconHelperMethods.SetRegionOfInterestCommandFromSelectedRegion(this.DrawingItems.Selection, roic);
            }
        }

        public void Dispose()
        {
            // Only the drawing items are released here; UnLoaded handles the HALCON cache, the
            // shape models and the test offset subscription.
            DrawingItems?.Dispose();
        }
        #endregion
    }
}
