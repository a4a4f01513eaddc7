/*
 * Provides a WPF view model for building an ordered list of image-processing commands and trying
 * it on an image shown in a drawing view area. Images come from a single chosen file, from a PNG
 * batch directory stepped through by index, or from a live camera picture that is saved to disk
 * and reloaded. Analysis and execute run on the dispatcher: each wraps the current command list in
 * a new program, hands it to the engine with the drawing service, and reads results back from that
 * service. Continuous mode repeats a run, then pauses, moves to the next batch image and grabs a
 * new camera picture, until Continuous becomes false. The command list is loaded from and saved to
 * an .aoi.xml file, or to a byte array on a host object. Loaded and UnLoaded register and release
 * this editor, its drawing objects and caches in several process-wide singletons, so the view must
 * raise both.
 */
using Microsoft.Win32;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    /// <summary>
    /// ShapeModelDictionary fulfils IContainShapeModelDictionary; SetImagingProgram fills it from
    /// the host object and passes the same dictionary to ShapeModelDictionarySingleton, and
    /// UnLoaded clears that singleton.
    /// </summary>
    public class ViewModelImageProcessingEditor : ViewModelBase, IContainShapeModelDictionary
    {
        #region Instance fields

        /// <summary>
        /// The selected command decides which brightness readout the mouse handler shows and
        /// whether a mouse drag edits a region of interest. It is also the item that delete and
        /// move act on, and the command passed to the engine on execute and on a partial analysis.
        /// </summary>
        private IImageProcessingCommand                                            _selectedCommand           ;
        /// <summary>
        /// Holds the subscription made in SetTestOffsets; UnLoaded disposes it and nulls it so that
        /// no further offset change can start an analysis.
        /// </summary>
        private IDisposable                                                        _propertychangedtestoffsethandler ;
        /// <summary>
        /// True only after an analysis that returned a non-NaN angle while a host object was set;
        /// TestOffsetPropertyHasChanged re-analyses only while this is true.
        /// </summary>
        private bool                                                               _isAnalyzed                ;
        private string                                                             _processFilePath           ;
        /// <summary>
        /// The continuous loops in Analysis and Execute test this before every round, so clearing
        /// it stops them after the current round and its pause; UnLoaded clears it.
        /// </summary>
        private bool                                                               _continuous                ;
        private string                                                             _mouseBrightnessStr        ;
        private IEnumerable<CameraStagePositionPair>                               _stagePositions            ;
        private CameraStagePositionPair                                            _selectedLiveCameraStagePosition;
        private bool                                                               _isLiveCameraImageChecked  ;
        private bool                                                               _isSelectBatchChecked      ;
        private bool                                                               _isSelectLiveCameraImageCameraSettingsVisible;
        private bool                                                               _isNextBatchImageEnabled   ;
        private bool                                                               _isPreviousBatchImageEnabled;
        private string                                                             _selectedBatchImagePath    ;
        private System.Collections.ObjectModel.ObservableCollection<UIElement>     _panelCameraControls       ;

        //Additional settings
        private readonly ImageProcessingProgram _imageProcessingProgram =         new ImageProcessingProgram();
        /// <summary>
        /// Fetched once per editor; the HalconViewAreaViewModel and HalconViewArea setters forward
        /// new values to it, so it always draws on the current view and view model.
        /// </summary>
        private readonly IViewAreaDrawService _halconViewAreaDrawService =        HalconVersionIndependent
                                                                                      .GetHalconExecuteImageProcessing()
                                                                                      .GetDrawService();

        /// <summary>
        /// The list's order is the order in which the commands are handed to the engine; MoveUp and
        /// MoveDown change that order.
        /// </summary>
        private BindingList<IImageProcessingCommand> _imageProcessingCommandList = new BindingList<IImageProcessingCommand>();
        /// <summary>
        /// True keeps the program in an .aoi.xml file; false makes UnLoaded serialize it into
        /// ContainsImageProcessingProgram, and it switches which of the two settings panels is
        /// visible.
        /// </summary>
        private bool                                _storeAsFile = true          ;
        /// <summary>
        /// Created without being passed to the draw service; the constructor makes that link, and
        /// the HalconViewAreaViewModel setter repeats it for any later replacement.
        /// </summary>
        private IViewAreaDrawViewModel              _halconViewAreaViewModel = HalconVersionIndependent
                                                                                      .GetHalconExecuteImageProcessing()
                                                                                      .GetDrawViewModel(false)    ;
        private UIElement                           _halconViewArea =     HalconVersionIndependent
                                                                              .GetHalconExecuteImageProcessing()
                                                                              .GetDrawView()                      ;
        /// <summary>
        /// Both image-source choices start enabled; checking one disables the other until it is
        /// unchecked again or ImageBrowser resets both.
        /// </summary>
        private bool       _isLiveCameraImageEnabled          =     true  ;
        private bool       _isSelectBatchEnabled               =    true  ;
        #endregion // Instance fields

        #region Implementation of INotifyPropertyChanged

        public bool IsAnalyzed
        {
            get { return _isAnalyzed; }
            set
            {
                if (_isAnalyzed != value)
                {
                    _isAnalyzed = value;
                    OnPropertyChanged("IsAnalyzed");
                }
            }
        }
        public IImageProsessingTestOffsets TestOffsets { get; set; }
        /// <summary>
        /// Not backed by a field: the analysis object lives in the draw view model. The getter
        /// gives null when there is no view model, and the setter ignores null, so the analysis
        /// cannot be cleared through this property.
        /// </summary>
        public IIndependentCanAnalyze ImageProcessAnalysis
        {
            get
            {
                return HalconViewAreaViewModel?.GetAnalysis();
            }
            set
            {
                if (value != null && HalconViewAreaViewModel != null)
                {
                    HalconViewAreaViewModel.SetAnalysis(value);
                    OnPropertyChanged("ImageProcessAnalysis");
                }
            }
        }
        public IContainsImagingProcessData ContainsImageProcessingProgram { get; set; }
        /// <summary>
        /// Null is ignored, so bindings never see a null list; assigning a new list raises a change
        /// so the grid rebinds to it.
        /// </summary>
        public BindingList<IImageProcessingCommand> ImageProcessingCommandList
        {
            get { return _imageProcessingCommandList; }
            set
            {
                if (value != null)
                {
                    _imageProcessingCommandList = value;
                    OnPropertyChanged("ImageProcessingCommandList");
                }
            }
        }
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
                    // This dependency property is defined to be able to define the conditional virisibility at the xaml view
                    OnPropertyChanged("FileStorageSettingsVisible");
                    OnPropertyChanged("AdditionalUISettingsVisible");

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
        public string MouseBrightnessStr
        {
            get { return _mouseBrightnessStr; }
            set
            {
                if (_mouseBrightnessStr != value)
                {
                    _mouseBrightnessStr = value;
                    OnPropertyChanged("MouseBrightnessStr");
                }
            }
        }

        /// <summary>
        /// Derived from StoreAsFile and has no field of its own; the StoreAsFile setter raises this
        /// change so the view re-reads it, and AdditionalUISettingsVisible is always its opposite.
        /// </summary>
        public Visibility FileStorageSettingsVisible
        {
            get
            {
                if (StoreAsFile)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility AdditionalUISettingsVisible
        {
            get
            {
                if (!StoreAsFile)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public ViewModelCommandsMenu CommandsMenu { get; set; }
        /// <summary>
        /// A non-null value is also pushed to the draw service, so drawing and the bound view model
        /// stay the same object; null is ignored.
        /// </summary>
        public IViewAreaDrawViewModel HalconViewAreaViewModel
        {
            get { return _halconViewAreaViewModel; }
            set
            {
                if (value != null)
                {
                    _halconViewAreaViewModel = value;
                    _halconViewAreaDrawService.SetViewModel(value);
                    OnPropertyChanged("HalconViewAreaViewModel");
                }
            }
        }
        public UIElement HalconViewArea
        {
            get { return _halconViewArea; }
            set
            {
                if (value != null)
                {
                    _halconViewArea = value;
                    _halconViewAreaDrawService.SetView(value);
                    OnPropertyChanged("HalconViewArea");
                }
            }
        }

        public IImageProcessingCommand SelectedCommand
        {
            get { return _selectedCommand; }
            set
            {
                if (_selectedCommand != value)
                {
                    _selectedCommand = value;
                    OnPropertyChanged("SelectedCommand");
                }
            }
        }
        public UIElement AdditionalUI { get; set; }
        public IEnumerable<CameraStagePositionPair> StagePositions
        {
            get { return _stagePositions; }
            set
            {
                if (_stagePositions != value)
                {
                    _stagePositions = value;
                    OnPropertyChanged("StagePositions");
                }
            }
        }

        /// <summary>
        /// A new selection clears IsSelectedLiveCameraStagePositionChanged;
        /// SelectedLiveCameraStagePositionChanged sets it to true again when that command runs.
        /// </summary>
        public CameraStagePositionPair SelectedLiveCameraStagePosition
        {
            get { return _selectedLiveCameraStagePosition; }
            set
            {
                if (_selectedLiveCameraStagePosition != value)
                {
                    IsSelectedLiveCameraStagePositionChanged = false;
                    _selectedLiveCameraStagePosition = value;
                    OnPropertyChanged("SelectedLiveCameraStagePosition");
                }
            }
        }
        public bool IsLiveCameraImageChecked
        {
            get { return _isLiveCameraImageChecked; }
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
            get { return _isLiveCameraImageEnabled; }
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
            get { return _isSelectBatchChecked; }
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
            get { return _isSelectBatchEnabled; }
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
            get { return _isSelectLiveCameraImageCameraSettingsVisible; }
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
            get { return _isNextBatchImageEnabled; }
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
            get { return _isPreviousBatchImageEnabled; }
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
            get { return _selectedBatchImagePath; }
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
        /// Backed by a static field, so every editor instance shares the last browsed batch
        /// directory, and it stays set after this editor is closed.
        /// </summary>
        public string BatchDirectory
        {
            get { return _batchDirectory; }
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
        /// Also static and shared. It is the pause in milliseconds between continuous rounds, 1000
        /// by default; zero or a negative value skips the pause.
        /// </summary>
        public int WaitTime
        {
            get { return _waitTime; }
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
        public System.Collections.ObjectModel.ObservableCollection<UIElement> PanelCameraControls
        {
            get { return _panelCameraControls; }
            set
            {
                if (_panelCameraControls != value)
                {
                    _panelCameraControls = value;
                    OnPropertyChanged("PanelCameraControls");
                }
            }
        }

        /// <summary>
        /// Holds the PNG paths found by BatchBrowser, in the order Directory.GetFiles returned
        /// them; BatchNextImage and BatchPreviousImage index into it.
        /// </summary>
        public List<string> BatchFileImageList { get; set; }
        /// <summary>
        /// Found by searching the list for its own first and last element; paths from one directory
        /// listing are distinct, so for 5 files these are 0 and 4.
        /// </summary>
        public int BatchFileImageListFirstIndex { get; set; }
        public int BatchFileImageListLastIndex { get; set; }
        public bool IsSelectedLiveCameraStagePositionChanged { get; set; }
        /// <summary>
        /// Position of the shown batch image; LoopNextBatchImage sets it to -1 so that the next
        /// step lands on position 0.
        /// </summary>
        public int SelectedBatchImageIndex { get; set; }
        /// <summary>
        /// When set, MakeImage and SetCameras use it to pick the camera that matches the current
        /// stage position.
        /// </summary>
        public IGetStagePosition getStagePosition { get; set; }


        #endregion Implementation of INotifyPropertyChanged

        #region Implementation of ICommand

        public ICommand AnalysisCommand                            { get; private set; }
        public ICommand BatchBrowserCommand                        { get; private set; }
        public ICommand BatchNextImageCommand                      { get; private set; }
        public ICommand BatchNextImageAnalyseCommand               { get; private set; }
        public ICommand BatchNextImageExecuteCommand               { get; private set; }
        public ICommand BatchPreviousImageCommand                  { get; private set; }
        public ICommand DeleteImageProcessingCommand               { get; private set; }
        public ICommand ExecuteCommand                             { get; private set; }
        public ICommand ImageBrowserCommand                        { get; private set; }
        public ICommand KeyDownCommand                             { get; private set; }
        public ICommand LiveCameraImageCheckedCommand              { get; private set; }
        public ICommand LiveCameraImageUncheckedCommand            { get; private set; }
        public ICommand LoadedCommand                              { get; private set; }
        public ICommand MoveDownCommand                            { get; private set; }
        public ICommand MoveUpCommand                              { get; private set; }
        public ICommand OffsetModeClickedCommand                   { get; private set; }
        public ICommand ProcessFileBrowserCommand                  { get; private set; }
        public ICommand SaveImageProcessingToFileCommand           { get; private set; }
        public ICommand SelectBatchCheckedCommand                  { get; private set; }
        public ICommand SelectBatchUncheckedCommand                { get; private set; }
        public ICommand SelectLiveCameraImageCameraSettingsCommand { get; private set; }
        public ICommand ShowImageCommand                           { get; private set; }
        public ICommand SelectedLiveCameraStagePositionChangedCommand { get; private set; }
        public ICommand UnLoadedCommand                            { get; private set; }
        /// <summary>
        /// Unlike the other commands this one has a public setter, so outside code may replace it
        /// after InitCommands.
        /// </summary>
        public ICommand RefreshCameraImageCommand                  { get; set; }

        #endregion Implementation of ICommand



        /// <summary>
        /// Static, with initial and maximum count 1; SetSelectedLiveCameraStagePositionWithImage
        /// releases it only when the count is 0, because releasing past the maximum throws
        /// SemaphoreFullException.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private static string _batchDirectory = null;

        static int _waitTime = 1000;

        /// <summary>
        /// InitCommands runs first so every command property is set before the view binds to it.
        /// </summary>
        public ViewModelImageProcessingEditor(IIndependentCanAnalyze analysis, System.Globalization.CultureInfo culture)
        {
            InitCommands();
            PanelCameraControls = new System.Collections.ObjectModel.ObservableCollection<UIElement>();
            // The analysis used here is the one already held by the view model from the field
            // initializer, since the argument has not been applied yet.
            BatchDirectory = Path.Combine(ImageProcessAnalysis.HalconPath, "BatchFiles");

            // With a null analysis the editor stops here: CommandsMenu stays null, no mouse
            // handler is attached and the editor is not registered in
            // ImageProcessingEditorSingleton.
            if (analysis == null)
                return;

            ImageProcessAnalysis = analysis;
            CommandsMenu = new ViewModelCommandsMenu();

            // Every view-model property change goes first to the drag and region handling; a
            // MouseArea change also recomputes the brightness text under the mouse.
            HalconViewAreaViewModel.PropertyChanged +=
                (s, e) =>
                {
                    MonitorMousePositionAndBrightness(e.PropertyName);
                    if (e.PropertyName == "MouseArea")
                    {

                        try
                        {
                            // Copied to a local once, so a selection change while the handler runs
                            // cannot swap the command between the null test and the call.
                            var cmditem = SelectedCommand;
                            // With no command selected, the brightness comes from the plain image;
                            // otherwise the selected command computes it for the area under the
                            // mouse.
                            if (cmditem == null)
                            {
                                MouseBrightnessStr= HalconVersionIndependent.GetHalconExecuteImageProcessing()
                                    .GetBaseBrightnessInformation(HalconViewAreaViewModel.MouseArea, HalconViewAreaViewModel.MouseRegion);
                            }
                            else
                            {
                                MouseBrightnessStr = cmditem.GetBrightnessInformation(HalconViewAreaViewModel.MouseArea,
                                    HalconViewAreaViewModel.MouseRegion);
                            }
                        }
                        catch (Exception exception)
                        {
                            // The error is handled and reported as a progress message instead of
                            // being rethrown, so moving the mouse over an image that cannot be
                            // read does not break the event handler.
                            Utils.HandleExpectedException(exception, false, false);
                            Utils.ReportProgress("Unsupported image format. Only RGB images are supported! Halcon Error message: '"+ exception.Message +"'" );
                        }

                    }
                };
            // The field initializers create the view and the view model but never pass them to the
            // draw service; these two calls connect them.
            _halconViewAreaDrawService.SetView(HalconViewArea);
            _halconViewAreaDrawService.SetViewModel(HalconViewAreaViewModel);

            // Lets other code reach this editor through the singleton; UnLoaded sets it back to
            // null.
            ImageProcessingEditorSingleton.Instance.SetImageProcessingEditor(this);
        }

        /// <summary>
        /// Analyse, execute and live-camera actions use AsyncRelayCommand, and the rest use
        /// RelayCommand. KeyDown and Loaded instead return delegates that receive the event
        /// argument or the control.
        /// </summary>
        public override void InitCommands()
        {
            AnalysisCommand = new RelayCommand(Analysis, "ViewModelImageProcessingEditor.Analysis");
            BatchBrowserCommand = new RelayCommand(BatchBrowser, "ViewModelImageProcessingEditor.BatchBrowser");
            BatchNextImageAnalyseCommand = new AsyncRelayCommand(AnalyseNext, "ViewModelImageProcessingEditor.AnalyseNext");
            BatchNextImageCommand = new RelayCommand(BatchNextImage, "ViewModelImageProcessingEditor.BatchNextImage");
            BatchNextImageExecuteCommand = new AsyncRelayCommand(ExecuteNext, "ViewModelImageProcessingEditor.ExecuteNext");
            BatchPreviousImageCommand = new RelayCommand(BatchPreviousImage, "ViewModelImageProcessingEditor.BatchPreviousImage");
            DeleteImageProcessingCommand = new RelayCommand(DeleteImageProcessing, "ViewModelImageProcessingEditor.DeleteImageProcessing");
            ExecuteCommand = new AsyncRelayCommand(Execute, "ViewModelImageProcessingEditor.Execute");
            ImageBrowserCommand = new RelayCommand(ImageBrowser, "ViewModelImageProcessingEditor.ImageBrowser");
            KeyDownCommand = new DelegateCommand(KeyDown(), "ViewModelImageProcessingEditor.KeyDown");
            LiveCameraImageCheckedCommand = new AsyncRelayCommand(LiveCameraImageChecked, "ViewModelImageProcessingEditor.LiveCameraImageChecked");
            LiveCameraImageUncheckedCommand = new AsyncRelayCommand(LiveCameraImageUnchecked, "ViewModelImageProcessingEditor.LiveCameraImageUnchecked");
            LoadedCommand = new DelegateCommand(Loaded(), "ViewModelImageProcessingEditor.Loaded");
            MoveDownCommand = new RelayCommand(MoveDown, "ViewModelImageProcessingEditor.MoveDown");
            MoveUpCommand = new RelayCommand(MoveUp, "ViewModelImageProcessingEditor.MoveUp");
            ProcessFileBrowserCommand = new RelayCommand(ProcessFileBrowser, "ViewModelImageProcessingEditor.ProcessFileBrowser");
            SaveImageProcessingToFileCommand = new RelayCommand(SaveImageProcessingToFile, "ViewModelImageProcessingEditor.SaveImageProcessingToFile");
            SelectBatchCheckedCommand = new RelayCommand(SelectBatchChecked, "ViewModelImageProcessingEditor.SelectBatchChecked");
            SelectBatchUncheckedCommand = new RelayCommand(SelectBatchUnchecked, "ViewModelImageProcessingEditor.SelectBatchUnchecked");
            SelectedLiveCameraStagePositionChangedCommand = new RelayCommand(SelectedLiveCameraStagePositionChanged, "ViewModelImageProcessingEditor.SelectedLiveCameraStagePositionChanged");
            SelectLiveCameraImageCameraSettingsCommand = new RelayCommand(SelectLiveCameraImageCameraSettings, "ViewModelImageProcessingEditor.SelectLiveCameraImageCameraSettings");
            RefreshCameraImageCommand = new RelayCommand(RefreshCameraImage, "ViewModelImageProcessingEditor.RefreshCameraImageCommand");
            ShowImageCommand = new RelayCommand(ShowImage, "ViewModelImageProcessingEditor.ShowImage");
            UnLoadedCommand = new RelayCommand(UnLoaded, "ViewModelImageProcessingEditor.UnLoaded");
        }

        /// <summary>
        /// Used by the Ctrl+A shortcut: it moves to the next batch image (wrapping at the end)
        /// before analysing, so the image shown is the one that gets analysed.
        /// </summary>
        private void AnalyseNext()
        {
            LoopNextBatchImage();
            Analysis();

        }

        /// <summary>
        /// Each continuous round clears IsAnalyzed, analyses the current image, pauses, then moves
        /// to the next batch image and grabs a new live picture. The next round therefore works on
        /// fresh input; the single-shot path skips the pause and the image change.
        /// </summary>
        private void Analysis()
        {
            if (Continuous)
            {
                while (Continuous)
                {
                    IsAnalyzed = false;
                    PerformAnalysis();
                    if (WaitTime > 0)
                    {
                        Thread.Sleep(WaitTime);
                    }
                    LoopNextBatchImage();
                    MakeImage();
                }
            }
            else
            {
                IsAnalyzed = false;
                PerformAnalysis();
            }
        }

        /// <summary>
        /// The directory is created if missing so the dialog can open in it. The selected file's
        /// directory becomes the batch, and every PNG in it becomes the list. Example: files a, b
        /// and c with b picked gives index 1, first 0 and last 2, so both Next and Previous are
        /// enabled.
        /// </summary>
        private void BatchBrowser()
        {
            var dir = BatchDirectory;
            if (!Directory.Exists(BatchDirectory))
                Directory.CreateDirectory(BatchDirectory);
            string path = Utils.GetFilePathDialog(dir, "Images (.png)|*.png", "*.png", true);
            if (!String.IsNullOrEmpty(path) && HalconViewAreaViewModel != null)
            {
                // This is stored even when the later check fails, so the next dialog opens in the
                // directory that was chosen.
                BatchDirectory = System.IO.Path.GetDirectoryName(path);
                var file = System.IO.Path.GetFileName(path);
                SelectedBatchImagePath = System.IO.Path.Combine(BatchDirectory, file);
                BatchFileImageList = Directory.GetFiles(BatchDirectory, "*.png")?.ToList();
                Directory.GetFiles(BatchDirectory, "*.png");
                // The image is shown only when the picked path matches one of the listed paths
                // exactly; an empty list or a different path form leaves the previous image and
                // indices in place.
                if (BatchFileImageList != null && BatchFileImageList.Count > 0 && BatchFileImageList.Contains(path))
                {
                    SelectedBatchImagePath = path;
                    HalconViewAreaViewModel.ImageFilePath = SelectedBatchImagePath;
                    ShowImage();
                    SelectedBatchImageIndex = BatchFileImageList.FindIndex(c => c == SelectedBatchImagePath);
                    BatchFileImageListFirstIndex = BatchFileImageList.FindIndex(c => c == BatchFileImageList.FirstOrDefault());
                    BatchFileImageListLastIndex = BatchFileImageList.FindIndex(c => c == BatchFileImageList.LastOrDefault());
                    IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                    IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
                }
            }
        }

        /// <summary>
        /// The index moves only after the image has been loaded and shown. Example: index 3 with
        /// last index 4 loads element 4, the index becomes 4 and Next is disabled; at index 4 the
        /// guard fails and nothing happens.
        /// </summary>
        private void BatchNextImage()
        {
            if ((SelectedBatchImageIndex + 1) <= BatchFileImageListLastIndex)
            {
                SelectedBatchImagePath = BatchFileImageList.ElementAtOrDefault(SelectedBatchImageIndex + 1);
                HalconViewAreaViewModel.ImageFilePath = SelectedBatchImagePath;
                ShowImage();
                SelectedBatchImageIndex ++;
                IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
            }
        }

        /// <summary>
        /// The lower bound is 0, which equals BatchFileImageListFirstIndex for a listed batch.
        /// Example: from index 1 it loads element 0, the index becomes 0 and Previous is disabled.
        /// </summary>
        private void BatchPreviousImage()
        {
            if ((SelectedBatchImageIndex - 1) >= 0)
            {
                SelectedBatchImagePath = BatchFileImageList.ElementAtOrDefault(SelectedBatchImageIndex - 1);
                HalconViewAreaViewModel.ImageFilePath = SelectedBatchImagePath;
                ShowImage();
                SelectedBatchImageIndex --;
                IsNextBatchImageEnabled = SelectedBatchImageIndex < BatchFileImageListLastIndex;
                IsPreviousBatchImageEnabled = SelectedBatchImageIndex > BatchFileImageListFirstIndex;
            }
        }

        /// <summary>
        /// A selected remember-region command is also removed through
        /// ImageProcessingProgram.RemoveRememberRegionCommand before it leaves the list.
        /// </summary>
        private void DeleteImageProcessing()
        {
            if (SelectedCommand != null)
            {
                int commands = ImageProcessingCommandList.Count;
                int index = ImageProcessingCommandList.IndexOf(SelectedCommand);
                if (SelectedCommand is RememberNewCurrentRegionImageProcessingCommand cmd)
                {
                    ImageProcessingProgram.RemoveRememberRegionCommand(cmd);
                }

                if (index > -1  && index < commands)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    ImageProcessingCommandList.RemoveAt(index);
                    System.Diagnostics.Trace.WriteLine($"removing {SelectedCommand} from image processing commands");
                    // Selection moves to the item before the removed one, or to the new first item
                    // when the first was removed. Example: removing index 2 of 4 selects the new
                    // index 1. When the list becomes empty, SelectedCommand is left as it was.
                    if (ImageProcessingCommandList.Count > 0)
                    {
                        if (index == 0)
                        {
                            SelectedCommand = ImageProcessingCommandList[0];
                        }
                        else
                        {
                            SelectedCommand = ImageProcessingCommandList[index-1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same loop as Analysis, but it runs the commands in execute mode and does not touch
        /// IsAnalyzed.
        /// </summary>
        private void Execute()
        {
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
                    MakeImage();
                }
            }
            else
            {
                PerformExecute();
            }
        }

        /// <summary>
        /// Used by the Ctrl+E shortcut: it moves to the next batch image (wrapping at the end) and
        /// then executes on it.
        /// </summary>
        private void ExecuteNext()
        {
            LoopNextBatchImage();
            Execute();
        }

        /// <summary>
        /// Picking a single file leaves both live-camera and batch modes, so both are unchecked and
        /// made available again before the dialog opens; PNG and JPG files are offered.
        /// </summary>
        private void ImageBrowser()
        {
            IsLiveCameraImageChecked = false;
            IsLiveCameraImageEnabled = true;

            IsSelectBatchChecked = false;
            IsSelectBatchEnabled = true;

            string path = Utils.GetFilePathDialog("Images (.png)|*.png|Images (.jpg)|*.jpg", "*.png|*.jpg", true);
            if (!string.IsNullOrEmpty(path) && HalconViewAreaViewModel != null)
            {
                HalconViewAreaViewModel.ImageFilePath = path;
                ShowImage();
            }
        }

        /// <summary>
        /// The shortcuts act only when Control is the only modifier held. Ctrl+Left and Ctrl+Right
        /// step through the batch, and Ctrl+A and Ctrl+E run the next-image analyse and execute
        /// commands; other keys and non-key arguments are ignored.
        /// </summary>
        private Action<object> KeyDown()
        {
            return (x =>
            {
                KeyEventArgs args = x as KeyEventArgs;
                if (args != null)
                {
                    bool Key_ShiftUp = ((Keyboard.Modifiers & ModifierKeys.Control) > 0);
                    if (args.KeyboardDevice.Modifiers == ModifierKeys.Control)

                    {
                        if (args.Key == Key.Left)
                        {
                            BatchPreviousImage();
                        }
                        else if (args.Key == Key.Right)
                        {
                            BatchNextImage();
                        }
                        else if (args.Key == Key.A & Key_ShiftUp)
                        {
                            BatchNextImageAnalyseCommand.Execute(null);
                        }
                        else if (args.Key == Key.E & Key_ShiftUp)
                        {
                            BatchNextImageExecuteCommand.Execute(null);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// While the live camera is on, batch selection is disabled. The camera settings button
        /// shows only when live mode is checked and batch mode is not; a picture is then grabbed
        /// and loaded.
        /// </summary>
        private void LiveCameraImageChecked()
        {
            IsSelectBatchEnabled = false;
            IsSelectLiveCameraImageCameraSettingsVisible = IsLiveCameraImageChecked && !(IsSelectBatchChecked) ? true : false;
            MakeImage();
        }

        /// <summary>
        /// Loads the stored "halcon" image from the engine path; MakeImage(string) does not capture
        /// for that name, so no camera is used.
        /// </summary>
        private void LiveCameraImageUnchecked()
        {
            IsSelectBatchEnabled = true;
            IsSelectLiveCameraImageCameraSettingsVisible = IsLiveCameraImageChecked;
            SetSelectedLiveCameraStagePositionWithImage("halcon");
        }

        /// <summary>
        /// Only a UserControl argument is handled: its window becomes the owner, and the drawing
        /// objects, test offsets and this editor are registered in their singletons. The engine's
        /// memory cache is switched on here and cleared again in UnLoaded.
        /// </summary>
        public Action<object> Loaded()
        {
            return (x =>
            {
                UserControl uc = x as UserControl;
                if (uc != null)
                {
                    ImageProcessingEditorSingleton.Instance.SetOwner(Window.GetWindow(uc));
                    ImageProcessingEditorSingleton.Instance.SetIViewAreaDrawViewModel(_halconViewAreaViewModel, _halconViewAreaDrawService);
                    SetOffsetsSingleton.Instance.PrepareTestOffsets(TestOffsets, this);
                    ViewModelImageProcessingEditorSingleton.Instance.SetEditor(this);
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.SetMemoryCache();
                }
            });
        }

        /// <summary>
        /// The command is removed and a clone is inserted one place lower, so the list then holds
        /// the clone rather than the original, and the selection follows the clone. Example: index
        /// 1 of 3 is removed, leaving 2, and the clone goes in at index 2, which is the end.
        /// </summary>
        private void MoveDown()
        {
            if (SelectedCommand != null)
            {
                var previouscmd = SelectedCommand.Clone();
                int commands = ImageProcessingCommandList.Count;
                int index = ImageProcessingCommandList.IndexOf(SelectedCommand);
                if (index > -1 && index < commands)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    ImageProcessingCommandList.RemoveAt(index);
                    index ++ ;
                    // Index 0 of 3 is removed, leaving 2, and the clone is inserted at index 1. A
                    // command already last is re-added at the end and stays last.
                    if (index < ImageProcessingCommandList.Count)
                    {
                        ImageProcessingCommandList.Insert(index, previouscmd);
                        SelectedCommand = ImageProcessingCommandList[index];
                    }
                    else
                    {
                        ImageProcessingCommandList.Add(previouscmd);
                        SelectedCommand = ImageProcessingCommandList[ImageProcessingCommandList.Count-1];
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MoveDown with a clone inserted one place higher. Example: index 2 of 3 goes to
        /// index 1, while a command at index 0 is put back at 0 and stays first.
        /// </summary>
        private void MoveUp()
        {
            if (SelectedCommand != null)
            {
                var previouscmd = SelectedCommand.Clone();
                int commands = ImageProcessingCommandList.Count;
                int index = ImageProcessingCommandList.IndexOf(SelectedCommand);
                if (index > -1 && index < commands)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    ImageProcessingCommandList.RemoveAt(index);
                    index -- ;
                    if (index > -1)
                    {
                        ImageProcessingCommandList.Insert(index, previouscmd);
                        SelectedCommand = ImageProcessingCommandList[index];
                    }
                    else
                    {
                        ImageProcessingCommandList.Insert(0, previouscmd);
                        SelectedCommand = ImageProcessingCommandList[0];
                    }
                }
            }
        }

        /// <summary>
        /// Loading replaces the bound list with the file's commands. The path is stored so that
        /// SaveImageProcessingToFile later writes back to the same file without asking.
        /// </summary>
        private void ProcessFileBrowser()
        {
            string path = Utils.GetFilePathDialog("Image Process files (*.aoi.xml)|*.aoi.xml", "*.aoi.xml", true);
            if (!string.IsNullOrEmpty(path) && _imageProcessingProgram != null)
            {
                _imageProcessingProgram.LoadImageProcessingProgram(path);
                SetViewModelProperties();
                ProcessFilePath = path;
            }
        }

        /// <summary>
        /// Without a stored path a save dialog is shown, offering a timestamped .aoi.xml name in
        /// the engine path. The UI list is copied into the program before writing, and if the
        /// dialog yields no path, nothing is written.
        /// </summary>
        private void SaveImageProcessingToFile()
        {
            string path = ProcessFilePath;;
            if (String.IsNullOrEmpty(path))
            {
                path = Utils.GetSaveFilePathDialogWithInitialDirectory(
                    "AOIExport_" + DateTimeOffset.Now.ToString("yyyyMMdd_hhmmss") + ".aoi.xml",
                    ImageProcessAnalysis?.HalconPath,
                    "Image Process files (*.aoi.xml)|*.aoi.xml", "*.aoi.xml");
                ProcessFilePath = path;
            }
            if (_imageProcessingProgram != null)
            {
                SaveViewModelProperties();
                if (!String.IsNullOrEmpty(path))
                    _imageProcessingProgram.SaveImageProcessingProgram(path);
            }
        }

        private void SelectBatchChecked()
        {
            IsLiveCameraImageEnabled = false;
        }
        /// <summary>
        /// Leaving batch mode disables both navigation buttons, clears the shown path and reloads
        /// the stored "halcon" image; the batch list and index stay as they were.
        /// </summary>
        private void SelectBatchUnchecked()
        {
            IsLiveCameraImageEnabled = true;
            IsPreviousBatchImageEnabled = false;
            IsNextBatchImageEnabled = false;
            SelectedBatchImagePath = null;
            SetSelectedLiveCameraStagePositionWithImage("halcon");
        }

        /// <summary>
        /// Shows the selected camera's exposure, lights and resolution element in a modal "Options"
        /// window; nothing happens without a camera.
        /// </summary>
        private void SelectLiveCameraImageCameraSettings()
        {
            if (SelectedCamera != null)
            {
                UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement("Options", SelectedCamera.GetUiElementExposureLightsResolution());
            }
        }
        private void RefreshCameraImage()
        {
            MakeImage();
        }
        /// <summary>
        /// The flag is raised before the grab, so it is still true while the new live picture is
        /// captured and loaded.
        /// </summary>
        private void SelectedLiveCameraStagePositionChanged()
        {
            IsSelectedLiveCameraStagePositionChanged = true;
            SetSelectedLiveCameraStagePositionWithImage("halconlivecameraimage");
        }

        /// <summary>
        /// The old processing overlay is cleared first so earlier results are not drawn over the
        /// new image. The image is then prepared from the view model's ImageFilePath and redrawn in
        /// picture mode.
        /// </summary>
        private void ShowImage()
        {
            _halconViewAreaDrawService.ClearProcessingData();
            _halconViewAreaDrawService.PrepareImage();
            _halconViewAreaDrawService.Redraw(ENShowStates.PictureMode);
        }

        /// <summary>
        /// Continuous is cleared before anything is released, so a running loop stops after its
        /// round. When the program is not kept as a file, it is serialized into the host object
        /// before images, caches and the shape model dictionary are dropped.
        /// </summary>
        public void UnLoaded()
        {
            ImageProcessingEditorSingleton.Instance.SetOwner(null);
            _propertychangedtestoffsethandler?.Dispose();
            _propertychangedtestoffsethandler = null;
            Continuous = false;
            if (!StoreAsFile && ContainsImageProcessingProgram != null && _imageProcessingProgram != null)
            {
                SaveViewModelProperties();
                ContainsImageProcessingProgram.ImageProcessingProgram = _imageProcessingProgram.SaveImageProcessingProgramToByteArray();
            }
            _halconViewAreaDrawService?.ReleaseImages();  
            HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
            ShapeModelDictionarySingleton.Instance.ClearDictionary();
            Utils.CollectGarbage();
            ViewModelImageProcessingEditorSingleton.Instance.ClearEditor();
            IsLiveCameraImageChecked = false;
            ImageProcessingEditorSingleton.Instance.SetImageProcessingEditor(null);
        }

        /// <summary>
        /// The host's shape models are shared with the singleton. A null program byte array keeps
        /// the current program, but SetViewModelProperties always runs so the list shows whatever
        /// program is loaded.
        /// </summary>
        public void SetImagingProgram(IContainsImagingProcessData containsImageProcessingProgram)
        {
            ContainsImageProcessingProgram = containsImageProcessingProgram;
            ShapeModelDictionary = ContainsImageProcessingProgram.ShapeModelDictionary;
            ShapeModelDictionarySingleton.Instance.SetDictionary(ShapeModelDictionary);

            byte[] imageprocessingprogram = containsImageProcessingProgram.ImageProcessingProgram;
            if (imageprocessingprogram != null)
            {
                _imageProcessingProgram.LoadImageProcessingProgramFromByteArray(imageprocessingprogram);
            }
            SetViewModelProperties();
        }

        /// <summary>
        /// The PropertyChanged event is attached by name through Rx FromEventPattern; only
        /// PropertyChangedEventArgs are passed on, as property names, to
        /// TestOffsetPropertyHasChanged.
        /// </summary>
        public void SetTestOffsets(IImageProsessingTestOffsets testoffsets)
        {
            TestOffsets = testoffsets;
            if (TestOffsets != null)
            {
                var listener = Observable.FromEventPattern<object>(TestOffsets, "PropertyChanged");
                _propertychangedtestoffsethandler = listener.Subscribe(
                    (evt =>
                    {
                        var e = evt.EventArgs as PropertyChangedEventArgs;
                        if (e != null)
                            TestOffsetPropertyHasChanged(e.PropertyName);
                    }));
            }
        }

        /// <summary>
        /// Re-analysis over the full list happens only after a successful analysis, outside
        /// set-offsets mode, and for the four position and distance properties. _busy blocks a
        /// nested run if the analysis itself changes an offset, and finally clears it even when the
        /// analysis throws.
        /// </summary>
        private void TestOffsetPropertyHasChanged(string propertyname)
        {
            if (IsAnalyzed && !_busy && !TestOffsets.SetOffsetsMode)
            {
                if (propertyname == "OffsetXInPixels" || propertyname == "OffsetYInPixels" ||
                    propertyname == "OffsetAngleInRadials" || propertyname == "DistanceFrom")
                {
                    _busy = true;
                    try
                    {
                        PerformFullAnalysis();
                    }
                    finally
                    {
                        _busy = false;
                    }
                }
            }
        }
        private bool _busy;

        /// <summary>
        /// A missing file is ignored, so the previous image stays; MakeImage(string) deletes the
        /// old capture first, so a failed capture leaves the earlier image in view.
        /// </summary>
        public void LoadImage(string imageFilePath)
        {
            if (File.Exists(imageFilePath))
            {
                HalconViewAreaViewModel.ImageFilePath = imageFilePath;
                ShowImage();
            }
        }

        /// <summary>
        /// A press records the drag start, but only when a region-of-interest command is selected.
        /// On release the recorded start and the mouse position become a rectangle for that
        /// command. Each trigger flag is reset here so that the next press or release raises a
        /// change again.
        /// </summary>
        private void MonitorMousePositionAndBrightness(string propName)
        {
            if (propName == "TriggerDown")
            {
                if (HalconViewAreaViewModel.TriggerDown)
                {
                    if (SelectedCommand != null && SelectedCommand is RegionOfInteresImageProcessingCommand && SelectedCommand is RegionOfInteresImageProcessingCommand)
                    {
                        _halconViewAreaDrawService.SetMouseStartRecordingPosition();
                    }
                    HalconViewAreaViewModel.TriggerDown = false;
                }
            }
            else if (propName == "TriggerUp")
            {
                if (HalconViewAreaViewModel.TriggerUp)
                {
                    if (SelectedCommand != null)
                    {
                        double startRow, startColumn;
                        _halconViewAreaDrawService.GetMouseStartRecordingPosition(out startRow, out startColumn);
                        double mouseRow, mouseColumn;
                        HalconViewAreaViewModel.GetMouseRowCol(out mouseRow, out mouseColumn);
                        RegionOfInteresImageProcessingCommand roi = SelectedCommand as RegionOfInteresImageProcessingCommand;
                        if (roi != null && !(double.IsNaN(startRow) || double.IsNaN(startColumn)))
                        {
                            // Corners are sorted so Row1 and Col1 hold the smaller values whatever
                            // the drag direction. Example: start (100, 50) and release (40, 80)
                            // give Row1 40, Col1 50, Row2 100 and Col2 80; a NaN start means
                            // nothing was recorded, and the region is kept.
                            roi.Row1 = startRow < mouseRow ? startRow : mouseRow;
                            roi.Col1 = startColumn < mouseColumn ? startColumn : mouseColumn;
                            roi.Row2 = startRow > mouseRow ? startRow : mouseRow;
                            roi.Col2 = startColumn > mouseColumn ? startColumn : mouseColumn;
                            _halconViewAreaDrawService.ClearMouseStartRecordingPosition();
                        }
                    }
                    HalconViewAreaViewModel.TriggerUp = false;
                }
            }
        }

        /// <summary>
        /// The BindingList(IList) constructor wraps the program's list rather than copying it, so
        /// edits in the UI go straight into that list.
        /// </summary>
        private void SetViewModelProperties()
        {
            if (_imageProcessingProgram == null)
                return;
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>(
                _imageProcessingProgram.ImageProcessingCommandList
                                           );
        }

        /// <summary>
        /// Wraps the UI list in the same way, so the program and the UI share one underlying list
        /// until either is replaced.
        /// </summary>
        private void SaveViewModelProperties()
        {
            if (_imageProcessingProgram == null)
                return;
            _imageProcessingProgram.ImageProcessingCommandList = new BindingList<IImageProcessingCommand>(ImageProcessingCommandList);
        }

        /// <summary>
        /// Runs on the dispatcher with a wait cursor that the finally block always restores. The
        /// new program gets the same list instance the UI is bound to, and the selected command is
        /// passed with it. The object returned by the engine is disposed after the processing data
        /// has been cleared.
        /// </summary>
        private void PerformExecute()
        {
            TaskServices.PerformInvokeDispatcherAction( () => 
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    try
                    {
                        HalconViewAreaViewModel.ShowState = ENShowStates.ExecuteMode;
                        IHalconCommandExecuteSupport halcon = HalconVersionIndependent.GetHalconExecuteImageProcessing();

                        var imageprocessingprogram = new ImageProcessingProgram();
                        imageprocessingprogram.ImageProcessingCommandList = ImageProcessingCommandList;

                        using (var dispobj = halcon.Execute(imageprocessingprogram,
                                                            SelectedCommand,
                                                            _halconViewAreaDrawService
                                                           ))
                        {
                            _halconViewAreaDrawService.ClearProcessingData();
                        }
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                },
                "PerformExecute");
        }

        /// <summary>
        /// Passes null instead of the selected command and clears IsAnalyzed first, so IsAnalyzed
        /// is true afterwards only if the run produces a usable angle.
        /// </summary>
        public void PerformFullAnalysis()
        {
            IsAnalyzed = false;
            PerformAnalysis(true);
        }
        
        private void PerformAnalysis(bool full = false)
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    try
                    {
                        HalconViewAreaViewModel.ShowState = ENShowStates.AnalysisMode;
                        // In set-offsets mode the offsets are first reset from pixel value (0, 0),
                        // so the run does not start from the previous offsets.
                        if (TestOffsets != null && TestOffsets.SetOffsetsMode)
                        {
                            TestOffsets.SetOffsetsFromPixelValue(0D, 0D);
                        }

                        IHalconCommandExecuteSupport halcon = HalconVersionIndependent.GetHalconExecuteImageProcessing();

                        var imageprocessingprogram = new ImageProcessingProgram();
                        imageprocessingprogram.ImageProcessingCommandList = ImageProcessingCommandList;

                        using (var dispobj = halcon.Analysis(imageprocessingprogram,
                                                             full?null:SelectedCommand,
                                                             _halconViewAreaDrawService,
                                                             HalconViewAreaViewModel.ShowState,
                                                             TestOffsets
                                                            ))
                        {
                            double col, row, angle;
                            _halconViewAreaDrawService.GetResults(out col, out row, out angle);
                            // In set-offsets mode the result position and the mouse position
                            // measured from the centre are handed to SetOffsetsSingleton to become
                            // the new offsets.
                            if (TestOffsets != null && TestOffsets.SetOffsetsMode)
                            {
                                double mrow, mcol;
                                _halconViewAreaDrawService.MouseRowAndColumnFromCenter(out mrow, out mcol);
                                SetOffsetsSingleton.Instance.SetOffsets(col, row, mrow, mcol);
                            }
                            // A NaN angle, or no host object, leaves TeachedAngle unchanged and
                            // IsAnalyzed false, which also stops automatic re-analysis on offset
                            // changes.
                            if (ContainsImageProcessingProgram != null && !(double.IsNaN(angle)))
                            {
                                ContainsImageProcessingProgram.TeachedAngle = angle;
                                IsAnalyzed = true;
                            }
                            _halconViewAreaDrawService.ClearProcessingData();
                        }
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                },
                "PerformAnalysis");
        }

        /// <summary>
        /// At the end of the batch the index is set back before the first image and moved on
        /// once, so the loop continues at the first image.
        /// </summary>
        private void LoopNextBatchImage()
        {
            // Does nothing outside batch mode. The step runs on the dispatcher. Example: with 3
            // files at index 2, Next is disabled, so the index becomes -1 and BatchNextImage loads
            // element 0; with no list, nothing happens.
            if (IsSelectBatchChecked)
            {
                TaskServices.PerformInvokeDispatcherAction( ()=>
                    {
                        if (IsNextBatchImageEnabled)
                        {
                            BatchNextImage();
                        }
                        else if (BatchFileImageList != null)
                        {
                            SelectedBatchImageIndex = -1;
                            BatchNextImage();
                        }
                    },
                    "LoopNextBatchImage"
                );
            }
        }
        /// <summary>
        /// Only in live-camera mode: the capture is saved as "halconlivecameraimage.png", and
        /// loading it is dispatched because it updates the view.
        /// </summary>
        private void MakeImage()
        {
            if (IsLiveCameraImageChecked)
            {
                string loadedimage = MakeImage("halconlivecameraimage");
                TaskServices.PerformInvokeDispatcherAction(() => LoadImage(loadedimage), "MakeImage");
            }
        }

        /// <summary>
        /// Errors from capturing or loading are handled without being rethrown. The shared
        /// semaphore is released only if it is currently held, so this method never pushes its
        /// count above 1.
        /// </summary>
        private void SetSelectedLiveCameraStagePositionWithImage(string imageName)
        {
            try
            {
                string loadedimage = MakeImage(imageName);
                LoadImage(loadedimage);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            finally
            {
                if (_semaphoreSlim.CurrentCount == 0)
                {
                    _semaphoreSlim?.Release();
                }
            }
        }

        /// <summary>
        /// The camera is re-chosen from the current stage position when a provider is set. The name
        /// "halcon" reuses the file already in the engine path; any other name deletes the old file
        /// and captures a new one into it. The path is returned even when no camera was available
        /// to write it.
        /// </summary>
        private string MakeImage(string pictureName)
        {
            if (getStagePosition != null)
            {
                StagePosition stagePos = getStagePosition.CurrentStagePosition;
                SelectedCamera = getStagePosition.CameraFromStagePosition(stagePos);
            }
            string path = System.IO.Path.Combine(ImageProcessAnalysis.HalconPath, pictureName + ".png");

            if (pictureName != "halcon")
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                ICameraServiceUi camera = SelectedCamera;
                if (camera != null)
                {
                    // Taken off the calling thread, so waiting here on the UI thread cannot block
                    // the camera service's own continuations.
                    System.Threading.Tasks.Task.Run(() => camera.SaveCameraPictureAsync(this, path, camera.GetDefaultImageFormat())).GetAwaiter().GetResult();
                }
            }

            return path;
        }

        /// <summary>
        /// New camera controls are appended and the whole collection is then rebuilt in reverse
        /// order, raising a change for the panel. Example: an empty panel given A and B shows B, A.
        /// </summary>
        public void SetCameras(IList<UserControl> cameraUIs)
        {
            if (cameraUIs != null)
            { 
                foreach (UserControl cameraUI in cameraUIs)
                {
                    PanelCameraControls.Add(cameraUI);
                }
                PanelCameraControls = new System.Collections.ObjectModel.ObservableCollection<UIElement>(PanelCameraControls.Reverse());
            }
            if (getStagePosition != null)
            {
                StagePosition stagePos = getStagePosition.CurrentStagePosition;
                // A failure while choosing the camera for the stage position is swallowed, leaving
                // SelectedCamera as it was.
                try
                {
                    SelectedCamera = getStagePosition.CameraFromStagePosition(stagePos);
                }
                catch { }
            }
        }
    }
}
