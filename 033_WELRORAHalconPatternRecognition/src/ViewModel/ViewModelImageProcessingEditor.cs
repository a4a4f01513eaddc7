/*
 * Backs the image processing editor: it keeps an editable, ordered list of processing commands,
 * loads and saves it either as a file or as bytes held by a host object, and drives a view area
 * through a draw service. Both constructors bind one view-model/view pair to the draw service, and
 * view-area property changes are routed into MonitorMousePositionAndBrightness, so mouse presses
 * and releases fill in threshold values and ROI corners of the selected command. The bound list is
 * copied into _imageProcessingProgram only by SaveViewModelProperties, so every save path calls it
 * first; SetViewModelProperties copies the other way after loading. Execute and Analysis give the
 * current list, inside a fresh program, to HalconExecuteImageProcessing together with the selected
 * command and the draw service.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Effects;
using WELRORA.BridgeInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Halcon.PatternRecognition.Views;
using System.Globalization;
using System.IO;


namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    public class ViewModelImageProcessingEditor : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Serialization holder for the command list. Its contents match ImageProcessingCommandList
        /// only right after a SetViewModelProperties or SaveViewModelProperties call. The
        /// three-argument constructor replaces it.
        /// </summary>
        private ImageProcessingProgram _imageProcessingProgram = new ImageProcessingProgram();
        private string _processDirectory;
        private string _processFilePath;
        private bool _demoMode;
        private HalconViewAreaDrawService _halconViewAreaDrawService = new HalconViewAreaDrawService();
        private CultureInfo _culture = CultureInfo.InvariantCulture;
        private BindingList<IImageProcessingCommand> _imageProcessingCommandList = new BindingList<IImageProcessingCommand>();
        /// <summary>
        /// Defaults to file mode; when false, Unloaded writes the program back to
        /// ContainsImageProcessingProgram as bytes.
        /// </summary>
        private bool _storeAsFile = true;
        private IImageProcessingCommand _selectedCommand;
        /// <summary>
        /// Created eagerly so the constructor can subscribe to it and bind the draw service before
        /// any setter runs.
        /// </summary>
        private ViewModelUserControlHalconViewArea _halconViewAreaViewModel = new ViewModelUserControlHalconViewArea();
        private ViewUserControlHalconViewArea _halconViewArea = new ViewUserControlHalconViewArea();
        /// <summary>
        /// Reads through to the view-area view model. A null value is ignored, so the analysis
        /// cannot be cleared through this property.
        /// </summary>
        public ICanAnalyseImageProcessing ImageProcessAnalysis
        {
            get
            {
                return HalconViewAreaViewModel?.Analysis;
            }
            set
            {
                if (value != null && HalconViewAreaViewModel != null)
                {
                    HalconViewAreaViewModel.Analysis = value;
                    OnPropertyChanged("ImageProcessAnalysis");
                }
            }
        }

        public IContainsImagingProcessData ContainsImageProcessingProgram { get; set; }
       
        public BindingList<IImageProcessingCommand> ImageProcessingCommandList
        {
            get { return _imageProcessingCommandList; }
            set
            {
                // Null is ignored; a new list replaces the reference, and the notification makes
                // bound views rebind to it.
                if (value != null)
                {
                    _imageProcessingCommandList = value;
                    OnPropertyChanged("ImageProcessingCommandList");
                }
            }
        }

        public bool StoreAsFile
        {
            get { return _storeAsFile; }
            // FileStorageSettingsVisible and AdditionalUISettingsVisible are computed from this
            // flag, so both are notified together with it.
            set
            {
                if (_storeAsFile != value)
                {
                    _storeAsFile = value;
                    OnPropertyChanged("StoreAsFile");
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

        public bool DemoMode
        {
            get { return _demoMode; }
            set
            {
                if (_demoMode != value)
                {
                    _demoMode = value;
                    OnPropertyChanged("DemoMode");
                }
            }
        }

        /// <summary>
        /// Exactly one of this and AdditionalUISettingsVisible is Visible at any time; Collapsed
        /// also removes the hidden panel from layout.
        /// </summary>
        public Visibility FileStorageSettingsVisible
        {
            get
            {
                if (StoreAsFile)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        
        public Visibility AdditionalUISettingsVisible
        {
            get
            {
                if (!StoreAsFile)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public ViewModelCommandsMenu CommandsMenu { get; set; }

        public ViewModelUserControlHalconViewArea HalconViewAreaViewModel
        {
            get
            {
                return _halconViewAreaViewModel;
            }
            set
            {
                // Null is ignored; a new view model is also handed to the draw service so drawing
                // targets it.
                if (value != null)
                {
                    _halconViewAreaViewModel = value;
                    _halconViewAreaDrawService.SetViewModel(value);
                    OnPropertyChanged("HalconViewAreaViewModel");
                }
            }
        }

        public ViewUserControlHalconViewArea HalconViewArea
        {
            get
            {
                return _halconViewArea;
            }
            set
            { 
                // Null is ignored; a new view is rebound to the draw service.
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

        /// <summary>
        /// Optional additional UI when in Program Storage Mode
        /// </summary>
        public UIElement AdditionalUI { get; set; }

        /// <summary>
        /// Order matters here: the analysis is pushed into the default view model, then that view
        /// model is subscribed to, and only then are view and view model given to the draw service.
        /// </summary>
        public ViewModelImageProcessingEditor(ICanAnalyseImageProcessing analysis, CultureInfo culture)
        {
            ImageProcessAnalysis = analysis;
            CommandsMenu = new ViewModelCommandsMenu();
            _culture = culture;
            // Every view-area property change is passed on by name; only TriggerDown and TriggerUp
            // are acted on.
            HalconViewAreaViewModel.PropertyChanged += (s, e) =>
            {
                MonitorMousePositionAndBrightness(e.PropertyName);
            };

            _halconViewAreaDrawService.SetView(HalconViewArea);
            _halconViewAreaDrawService.SetViewModel(HalconViewAreaViewModel);
        }

        /// <summary>
        /// Runs the other constructor first, then replaces the default empty program and publishes
        /// its commands to the bound list.
        /// </summary>
        public ViewModelImageProcessingEditor(ImageProcessingProgram imageProcessingProgram, ICanAnalyseImageProcessing analysis, CultureInfo culture) : this(analysis, culture)
        {
            _imageProcessingProgram = imageProcessingProgram;
            SetViewModelProperties();
        }
       
        /// <summary>
        /// This SHOULD be called in Contains mode.
        /// This parses the byte data in the interface to set the image process program
        /// </summary>
        /// <param name="containsImageProcessingProgram"></param>
        public void SetImagingProgram(IContainsImagingProcessData containsImageProcessingProgram)
        {
            // The reference is kept so Unloaded and Analysis can write back to it. With null byte
            // data the current program stays as it is, and its commands are still republished.
            ContainsImageProcessingProgram = containsImageProcessingProgram;
            if (containsImageProcessingProgram.ImageProcessingProgram != null)
            {
                _imageProcessingProgram.LoadImageProcessingProgramFromByteArray(containsImageProcessingProgram.ImageProcessingProgram);
            }
            SetViewModelProperties();
        }

        /// <summary>
        /// This has to be called on Unload in contains program storage mode.
        /// This causes the image process program to be saved to the ContainsImageProcessingProgram interface
        /// </summary>
        public void Unloaded()
        {
            // Writes back only in non-file mode, and only after a host object was supplied through
            // SetImagingProgram. The list is copied into the program before it is serialized to
            // bytes.
            if (!StoreAsFile && ContainsImageProcessingProgram != null && _imageProcessingProgram != null)
            {
                SaveViewModelProperties();
                ContainsImageProcessingProgram.ImageProcessingProgram = _imageProcessingProgram.SaveImageProcessingProgramToByteArray();
            }
        }

        public void LoadImage(string imageFilePath) 
        {
            // A missing file is ignored and leaves the current image and directory unchanged.
            if (File.Exists(imageFilePath))
            {
                _processDirectory = Path.GetDirectoryName(imageFilePath);
                HalconViewAreaViewModel.ImageFilePath = imageFilePath;
                ShowImage();
            }
        }

        public void SaveImageProcessingProgram(string pathFileName) 
        {
            if (_imageProcessingProgram != null) 
            {
                // Copies the edited list into the program first; without this step the file would
                // hold the commands as last loaded.
                SaveViewModelProperties();
                _imageProcessingProgram.SaveImageProcessingProgram(pathFileName);
            }
        }

        private void MonitorMousePositionAndBrightness(string propName)
        {
            // Each trigger is a flag raised by the view area and reset to false at the end. That
            // reset re-enters this method through the same handler, and the value check turns that
            // pass into a no-op.
            if (propName == "TriggerDown" && HalconViewAreaViewModel.TriggerDown)
            {
                if (SelectedCommand != null)
                {
                    if (SelectedCommand is RegionOfInteresImageProcessingCommand && SelectedCommand is RegionOfInteresImageProcessingCommand)
                    {
                        // A press while an ROI command is selected records the start point in the
                        // draw service, ready for the matching release.
                        _halconViewAreaDrawService.SetMouseStartRecordingPosition();
                    }
                    if (SelectedCommand is ThresholdImageProcessingCommand)
                    {
                        ThresholdImageProcessingCommand command = SelectedCommand as ThresholdImageProcessingCommand;
                        // ListenMode picks which threshold this press samples. The brightness
                        // under the cursor is truncated to int, so 127.8 becomes 127. Any other
                        // mode leaves both thresholds unchanged.
                        if (command.ListenMode == ENListeningModes.Threshold1)
                        {
                            command.Threshold1 = (int)HalconViewAreaViewModel.MouseBrightness;
                        }
                        if (command.ListenMode == ENListeningModes.Threshold2)
                        {
                            command.Threshold2 = (int)HalconViewAreaViewModel.MouseBrightness;

                        }
                    }
                }
                // Reset even when nothing is selected, so the next press raises a fresh change.
                HalconViewAreaViewModel.TriggerDown = false;
            }
            if (propName == "TriggerUp" && HalconViewAreaViewModel.TriggerUp)
            {
                if (SelectedCommand != null)
                {
                    RegionOfInteresImageProcessingCommand roi = SelectedCommand as RegionOfInteresImageProcessingCommand;
                    double startRow, startCol;
                    // The stored start point is used only when both coordinates are numbers. Only
                    // a press with an ROI command selected records one.
                    _halconViewAreaDrawService.GetMouseStartRecordingPosition(out startRow,out startCol);
                    if (roi != null && !double.IsNaN(startRow) && !double.IsNaN(startCol))
                    {
                        // Orders the corners so Row1/Col1 is top-left and Row2/Col2 bottom-right
                        // for any drag direction. For example, a start at (200, 50) and a release
                        // at (80, 150) give Row1 80, Col1 50, Row2 200 and Col2 150.
                        double row = startRow, col = startCol, row1 = HalconViewAreaViewModel.MouseConRow, col1 = HalconViewAreaViewModel.MouseConCol;
                        //for ROI to be properly created start row 1 has to be lesser than end row
                        roi.Row1 = row < row1 ? row : row1;
                        roi.Col1 = col < col1 ? col : col1;
                        roi.Row2 = row > row1 ? row : row1;
                        roi.Col2 = col > col1 ? col : col1;
                        // Clearing the start point stops a later release without a new press from
                        // reusing it.
                        _halconViewAreaDrawService.ClearMouseStartRecordingPosition();
                    }
                }
                HalconViewAreaViewModel.TriggerUp = false;
            }
        }

        private void SetViewModelProperties()
        {
            if (_imageProcessingProgram == null)
            {
                return;
            }
            // Publishes the program's commands as a new BindingList through the property setter,
            // which raises the change notification.
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>(_imageProcessingProgram.ImageProcessingCommandList);
        }

        private void SaveViewModelProperties()
        {
            if (_imageProcessingProgram == null)
            {
                return;
            }
            // The reverse of SetViewModelProperties; every save path calls it before writing.
            _imageProcessingProgram.ImageProcessingCommandList = new BindingList<IImageProcessingCommand>(ImageProcessingCommandList);
        }

        public void AddImageProcessingCommand(ImageProcessingCommandMenuItem item)
        {
            if (item != null)
            {
                // -1 means no usable selection, including a selected command that is no longer in
                // the list; in that case the new command is appended.
                int index = -1;
                if (SelectedCommand != null)
                {
                    index = ImageProcessingCommandList.IndexOf(SelectedCommand);
                }
                // The menu item's command is a prototype. Cloning gives each program step its own
                // settings, so adding the same menu entry twice yields two independent commands.
                IImageProcessingCommand newCommand = item.Command.Clone();
                if (index < 0)
                {
                    ImageProcessingCommandList.Add(newCommand);
                    System.Diagnostics.Trace.WriteLine(string.Format("Added {0} to the end of the image processing commands", newCommand));
                }
                else
                {
                    // Placed right after the selection and then selected. With the selection at
                    // index 2 the new command lands at 3, so repeated adds build a sequence in
                    // click order.
                    ImageProcessingCommandList.Insert(index + 1, newCommand);
                    System.Diagnostics.Trace.WriteLine(string.Format("Added {0} to {1} of the image processing commands", newCommand, index + 1));
                }
                SelectedCommand = newCommand;
            }
        }

        public void DeleteImageProcessingCommand()
        {
            if (SelectedCommand != null)
            {
                int count = ImageProcessingCommandList.Count;
                int currentIndex = ImageProcessingCommandList.IndexOf(SelectedCommand);
                // Only a selection that is found in the list is removed.
                if (currentIndex > -1 && currentIndex < count)
                {
                    ImageProcessingCommandList.RemoveAt(currentIndex);
                    System.Diagnostics.Trace.WriteLine(string.Format("removing {0} from image processing commands", SelectedCommand));
                    // After removal the predecessor is selected, or the new first item when index
                    // 0 was removed; deleting index 3 selects the item now at 2. If the list
                    // becomes empty, SelectedCommand keeps pointing at the removed command.
                    if (ImageProcessingCommandList.Count > 0)
                    {
                        if (currentIndex == 0)
                        {
                            SelectedCommand = ImageProcessingCommandList[0];
                        }
                        else
                        {
                            SelectedCommand = ImageProcessingCommandList[currentIndex - 1];
                        }
                    }
                }
            }
        }

        public void MoveUp()
        {
            if (SelectedCommand != null)
            {
                // The moved step is re-inserted as a clone, so afterwards SelectedCommand is a
                // different object from the one that was selected before.
                IImageProcessingCommand newCommand = SelectedCommand.Clone();
                int count = ImageProcessingCommandList.Count;
                int currentIndex = ImageProcessingCommandList.IndexOf(SelectedCommand);
                if (currentIndex > -1 && currentIndex < count)
                {
                    ImageProcessingCommandList.RemoveAt(currentIndex);
                    currentIndex--;
                    // Moving the first item up gives -1 here, and it is put back at 0, so the
                    // order stays the same but the item is now the clone.
                    if (currentIndex > -1)
                    {
                        ImageProcessingCommandList.Insert(currentIndex, newCommand);
                        SelectedCommand = ImageProcessingCommandList[currentIndex];
                    }
                    else
                    {
                        ImageProcessingCommandList.Insert(0, newCommand);
                        SelectedCommand = ImageProcessingCommandList[0];
                    }
                }
            }
        }

        public void MoveDown()
        {
            if (SelectedCommand != null)
            {
                IImageProcessingCommand newCommand = SelectedCommand.Clone();
                int count = ImageProcessingCommandList.Count;
                int currentIndex = ImageProcessingCommandList.IndexOf(SelectedCommand);
                if (currentIndex > -1 && currentIndex < count)
                {
                    ImageProcessingCommandList.RemoveAt(currentIndex);
                    currentIndex++;
                    // The index is used after removal, so the step moves one place down: item B at
                    // 1 in [A, B, C] is removed, giving [A, C], and inserted at 2, giving [A, C,
                    // B]. When it was already last it is appended, and the order stays the same.
                    if (currentIndex < ImageProcessingCommandList.Count)
                    {
                        ImageProcessingCommandList.Insert(currentIndex, newCommand);
                        SelectedCommand = ImageProcessingCommandList[currentIndex];
                    }
                    else
                    {
                        ImageProcessingCommandList.Add(newCommand);
                        SelectedCommand = ImageProcessingCommandList[ImageProcessingCommandList.Count - 1];
                    }
                }
            }
        }

        public void ImageBrowser()
        {
            // Only PNG files are offered; a null or empty result is treated as cancelled and
            // changes nothing.
            string imageFilePath = Utils.GetFilePathDialog("Images (.png)|*.png", "*.png", true);
            if (!string.IsNullOrEmpty(imageFilePath) && HalconViewAreaViewModel != null)
            {
                _processDirectory = Path.GetDirectoryName(imageFilePath);
                HalconViewAreaViewModel.ImageFilePath = imageFilePath;
                ShowImage();
            }
        }

        public void ProcessFileBrowser()
        {
            // Loads the commands from the file into the program, republishes them, and remembers
            // the path, so SaveImageProcessingToFile later writes back to the same file without a
            // dialog.
            string processFilePath = Utils.GetFilePathDialog("Image Process files (*.aoi.xml)|*.aoi.xml", "*.aoi.xml", true);
            if (!string.IsNullOrEmpty(processFilePath) && _imageProcessingProgram != null)
            {
                _processDirectory = Path.GetDirectoryName(processFilePath);
                _imageProcessingProgram.LoadImageProcessingProgram(processFilePath);
                SetViewModelProperties();
                ProcessFilePath = processFilePath;
            }
        }

        public void SaveImageProcessingToFile()
        {
            // Saves to the remembered path without prompting. Only when none is known does a save
            // dialog open, proposing a name stamped with the current local time.
            string exportFilePath = ProcessFilePath;
            if (string.IsNullOrEmpty(exportFilePath))
            {
                exportFilePath = Utils.GetSaveFilePathDialog("AOIExport_" + DateTimeOffset.Now.ToString("yyyyMMdd_hhmmss") + ".aoi.xml", "Image Process files (*.aoi.xml)|*.aoi.xml", "*.aoi.xml");
            }
            if (_imageProcessingProgram != null)
            {
                SaveViewModelProperties();
                // The list is copied into the program even when the dialog yields no path; only
                // the write is skipped.
                if (!string.IsNullOrEmpty(exportFilePath))
                {
                    _imageProcessingProgram.SaveImageProcessingProgram(exportFilePath);
                }
            }
        }

        public void ShowImage()
        {
            // The redraw runs in the Image state with the processing data set to null.
            _halconViewAreaDrawService.PrepareImage();
            _halconViewAreaDrawService.SetProcessingData(null);
            _halconViewAreaDrawService.Redraw(ENShowStates.Image);
        }

        public void Execute()
        {
            // The show state is set before running so the draw service draws in execute mode. The
            // temporary program is given the live bound list rather than _imageProcessingProgram,
            // so unsaved edits are what runs.
            HalconViewAreaViewModel.ShowState = ENShowStates.ExecuteMode;
            HalconExecuteImageProcessing.Execute(new ImageProcessingProgram() { ImageProcessingCommandList = this.ImageProcessingCommandList }, SelectedCommand, 
                _halconViewAreaDrawService, true);

        }

        public void Analysis()
        {
            HalconViewAreaViewModel.ShowState = ENShowStates.AnalysisMode;
            HalconExecuteImageProcessing.Analysis(new ImageProcessingProgram() { ImageProcessingCommandList = this.ImageProcessingCommandList }, SelectedCommand,
                _halconViewAreaDrawService, HalconViewAreaViewModel.ShowState);
            double resultRow, resultCol, resultAngle;
            // Results are read back from the draw service afterwards. A NaN angle leaves
            // TeachedAngle unchanged, and only a host object set through SetImagingProgram
            // receives the angle.
            _halconViewAreaDrawService.GetResults(out resultRow, out resultCol, out resultAngle);
            if (ContainsImageProcessingProgram != null && !double.IsNaN(resultAngle))
            {
                ContainsImageProcessingProgram.TeachedAngle = resultAngle;
            }
        }
    }
}
