using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.Helpers;
using WELRORA.Wpf.MVVM;
using WELRORA.Halcon.VersionIndependent.ViewModels;

namespace WELRORA.Halcon.VersionIndependent.ViewModel
{
    /// <summary>
    /// Teach model editor view model
    /// </summary>
    public class ViewModelShapeModel : ViewModelBase
    {
        private static readonly List<ENAutoContrasts> _encontrastvalues = EnumUtils.EnumToList<ENAutoContrasts>().ToList();
        /// <summary>
        /// Static initializers run in the order they appear, and GetContrastDescriptions reads
        /// _encontrastvalues. This line must stay below the one that fills that list, or the list
        /// is still null when it is read.
        /// </summary>
        private static readonly List<string> _encontrastdescriptions = GetContrastDescriptions();
        /// <summary>
        /// Static, so the live-view state is shared by every instance and carries over to the next
        /// time this screen is opened. Loaded switches it off again when there is no teached model
        /// yet.
        /// </summary>
        private static bool _liveView = false;

        private string _message;
        private bool _basicTab;
        private bool _advancedTab;
        private bool _expertTab;
        private double _findMinScore;
        private double _minScore;
        private double _findMaxOverlap;

        /// <summary>
        /// Whether the shapemodel is teached from the whole image instead of the selected region.
        /// </summary>
        public bool EnableTeachFromImage
        {
            get
            {
                // Without a model this reports false and the setter does nothing.
                return ShapeModelCommand != null && ShapeModelCommand.EnableTeachFromImage;
            }
            set
            {
                if ((ShapeModelCommand != null) && (ShapeModelCommand.EnableTeachFromImage != value))
                {
                    ShapeModelCommand.EnableTeachFromImage = value;
                    OnPropertyChanged("EnableTeachFromImage");
                }
            }
        }

        /// <summary>
        /// Boolean to trigger the livemode
        /// In this mode the shapemodel will be teached direct with the value updated through the PropertyChanged event
        /// </summary>
        public bool LiveView
        {
            get
            {
                return _liveView;
            }

            set
            {
                if (_liveView != value)
                {
                    _liveView = value;
                    OnPropertyChanged("LiveView");
                }
            }
        }

        /// <summary>
        /// Is used to keep track of the state shapemodel that is beeing edited.
        /// </summary>
        public ShapeModel ShapeModelCommand { get; set; }

        /// <summary>
        /// Is used for showing errors and warning messages in the GUI
        /// </summary>
        public SolidColorBrush MessageColor
        {
            get
            {
                return _messageColor;
            }

            set
            {
                if (_messageColor != value)
                {
                    _messageColor = value;

                    OnPropertyChanged("MessageColor");
                }
            }
        }

        /// <summary>
        /// Store the selected color.
        /// </summary>
        public ENColors SelectedColor
        {
            get
            {
                return _selectedColor;
            }

            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;

                    OnPropertyChanged("SelectedColor");
                }
            }
        }

        /// <summary>
        /// Is used for showing messages in the GUI
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                if (_message != value)
                {
                    _message = value;

                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Formatted teach angle begin doe de gui
        /// </summary>
        public string FormattedTeachAngleStart
        {
            get
            {
                // When there is no model, null is passed on to the converter.
                return (string)(new FormatterAngleToUserPreference().Convert(ShapeModelCommand?.TeachAngleStart, typeof(string), null, UnitAnglePreset.Culture));
            }

            set
            {
                FormatterAngleToUserPreference formatter = new FormatterAngleToUserPreference();
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachAngleStart = (double)formatter.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
                }
            }
        }

        /// <summary>
        /// Teach angel extend for GUI
        /// </summary>
        public string FormattedTeachAngleExtend
        {
            get
            {
                return (string)(new FormatterAngleToUserPreference().Convert(ShapeModelCommand?.TeachAngleExtend, typeof(string), null, UnitAnglePreset.Culture));
            }

            set
            {
                FormatterAngleToUserPreference formatter = new FormatterAngleToUserPreference();
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachAngleExtend = (double)formatter.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
                }
            }
        }


        /// <summary>
        /// Teach min scale for gui
        /// </summary>
        public string FormattedMinScale
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    // Shown with three decimals in the user's culture.
                    return FormattingConverterHelper.Convert(ShapeModelCommand.TeachMinScale, typeof(string), "{0:N3}", UnitAnglePreset.Culture, 1);
                }
                return null;
            }

            set
            {
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachMinScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture, 1);
                }
            }
        }

        /// <summary>
        /// Teach max scale for GUI
        /// </summary>
        public string FormattedMaxScale
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    return FormattingConverterHelper.Convert(ShapeModelCommand.TeachMaxScale, typeof(string), "{0:N3}", UnitAnglePreset.Culture, 1);
                }
                return null;
            }

            set
            {
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachMaxScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture, 1);
                }
            }
        }

        /// <summary>
        /// Angle unit for use im the GUI.
        /// This value is set based on the USP setting FORMAT_ANGGLE_USER_UNIT_PANEL.
        /// </summary>
        public string AngleUnit
        {
            get
            {
                return UnitAnglePreset.Unit;
            }
        }

        /// <summary>
        /// Angle unit between brackets for use im the GUI.
        /// This value is set based on the USP setting FORMAT_ANGGLE_USER_UNIT_PANEL.
        /// </summary>
        public string AngleUnitInBrackets
        {
            get
            {
                return UnitAnglePreset.UnitInBrackets;
            }
        }
        /// <summary>
        /// Used to fill the gui with all the choices of Metrics.
        /// </summary>
        public Array MetricChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENMetric));
            }
        }

        /// <summary>
        /// Used to fill the gui with all the choices of Contrasts.
        /// </summary>
        public Array ContrastChoices
        {
            get
            {
                Array enarray = Enum.GetValues(typeof(ENContrasts));
                string[] stringarr = new string[enarray.Length];
                for (int i = 0; i < enarray.Length; i++)
                {
                    object contrast = enarray.GetValue(i);
                    stringarr[i] = EnumUtils.stringValueOf((ENContrasts)contrast);
                }
                return stringarr;

            }
        }

        /// <summary>
        /// Used to fill the gui with all the choices of ENColors.
        /// </summary>
        public Array ColorChoices
        {
            get
            {

                return Enum.GetValues(typeof(ENColors));

            }
        }

        /// <summary>
        /// Show if certain gui elements if the shapemodel is present
        /// </summary>
        public Visibility VisibleIfShapeModelAvailable
        {
            get
            {
                return ((ShapeModelCommand != null) && ShapeModelCommand.TeachedShapeModel != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Is used for setting the Halcon image area viewmodel.
        /// </summary> 
        public IViewAreaDrawViewModel HalconViewAreaViewModel
        {
            get
            {
                return _halconViewAreaViewModel;
            }

            set
            {
                // Null values are ignored, so the draw service always keeps a view model to draw
                // into.
                if (value != null)
                {
                    _halconViewAreaViewModel = value;
                    _halconViewAreaDrawService.SetViewModel(value);
                    OnPropertyChanged("HalconViewAreaViewModel");
                }
            }
        }
        /// <summary>
        /// Is used for setting the Halcon image area.
        /// </summary>
        public UIElement HalconViewArea
        {
            get
            {
                return _halconViewArea;
            }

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

        /// <summary>
        /// Boolean for indicating the visibility for the basic tab in the gui.
        /// </summary>
        public bool BasicTab
        {
            get
            {
                return _basicTab;
            }

            set
            {
                if (_basicTab != value)
                {
                    _basicTab = value;
                    OnPropertyChanged("BasicTab");
                }
            }
        }

        /// <summary>
        /// Boolean for indicating the visibility for the Advanced tab in the gui.
        /// </summary>
        public bool AdvancedTab
        {
            get
            {
                return _advancedTab;
            }

            set
            {
                if (_advancedTab != value)
                {
                    _advancedTab = value;
                    OnPropertyChanged("AdvancedTab");
                }
            }
        }

        /// <summary>
        /// Boolean for indicating the visibility for the expert tab in the gui.
        /// </summary>
        public bool ExpertTab
        {
            get
            {
                return _expertTab;
            }

            set
            {
                if (_expertTab != value)
                {
                    _expertTab = value;
                    OnPropertyChanged("ExpertTab");
                }
            }
        }

        /// <summary>
        /// GET AND SET PERCENTAGE VALUES FOR THE GUI
        /// </summary>
        private CalculatePercentageToUserPreference percentageconverter = new CalculatePercentageToUserPreference();

        /// <summary>
        /// Minimum scale expressed in %
        /// </summary>
        public double ScaleMinimum
        {
            get
            {
                // Needs ShapeModelCommand to be set. The model keeps scale as a factor, the GUI as
                // a percentage: 0.9 is shown as 90.
                return ValueToPercentage(ShapeModelCommand.TeachMinScale);
            }
            set
            {
                if (ValueToPercentage(ShapeModelCommand.TeachMinScale) != value)
                {
                    ShapeModelCommand.TeachMinScale = PercentageToValue(value);
                    OnPropertyChanged("ScaleMinimum");
                }

            }
        }

        /// <summary>
        /// Maximum scale expressed in %
        /// </summary>
        public double ScaleMaximum
        {
            get
            {
                return ValueToPercentage(ShapeModelCommand.TeachMaxScale);
            }
            set
            {
                if (ValueToPercentage(ShapeModelCommand.TeachMaxScale) != value)
                {
                    ShapeModelCommand.TeachMaxScale = PercentageToValue(value);
                    OnPropertyChanged("ScaleMaximum");
                }
            }
        }

        /// <summary>
        /// Contrast level variable
        /// </summary>
        public double ContrastLevel
        {
            get
            {
                return ShapeModelCommand.ContrastLevel;
            }

            set
            {
                if (ShapeModelCommand.ContrastLevel != value)
                {
                    // A new contrast level resets the manual thresholds to zero. Zero values do
                    // not switch off ContrastAuto, because those setters only react to non-zero
                    // values.
                    ContrastHigh = 0;
                    ContrastLow = 0;
                    ContrastMinSize = 0;
                    ShapeModelCommand.ContrastLevel = value;
                    OnPropertyChanged("ContrastLevel");
                }
            }
        }

        /// <summary>
        /// Contrast hight variable
        /// </summary>
        public int ContrastHigh
        {
            get
            {
                return ShapeModelCommand.ContrastHigh;
            }

            set
            {
                if (ShapeModelCommand.ContrastHigh != value)
                {
                    ShapeModelCommand.ContrastHigh = value;
                    // Entering a non-zero manual threshold means the user takes over, so automatic
                    // contrast is switched off. Setting it to zero keeps auto mode as it is.
                    if (ContrastAuto & (value != 0))
                    {
                        ContrastAuto = false;
                    }
                    OnPropertyChanged("ContrastHigh");
                }
            }
        }

        /// <summary>
        /// Contrast low variable
        /// </summary>
        public int ContrastLow
        {
            get
            {
                return ShapeModelCommand.ContrastLow;
            }

            set
            {
                if (ShapeModelCommand.ContrastLow != value)
                {
                    ShapeModelCommand.ContrastLow = value;
                    if (ContrastAuto & (value != 0))
                    {
                        ContrastAuto = false;
                    }
                    OnPropertyChanged("ContrastLow");
                }
            }
        }

        /// <summary>
        /// Contrast min size variable
        /// </summary>
        public int ContrastMinSize
        {
            get
            {
                return ShapeModelCommand.ContrastMinSize;
            }

            set
            {
                if (ShapeModelCommand.ContrastMinSize != value)
                {
                    ShapeModelCommand.ContrastMinSize = value;
                    if (ContrastAuto & (value != 0))
                    {
                        ContrastAuto = false;
                    }
                    OnPropertyChanged("ContrastMinSize");
                }
            }
        }

        /// <summary>
        /// Is used for setting the Contrast conversion to use.
        /// </summary>
        public ENAutoContrasts AutoContrast
        {
            get
            {
                return ShapeModelCommand.ENAutoContrasts;
            }
            set
            {
                if (ShapeModelCommand.ENAutoContrasts != value)
                {
                    ShapeModelCommand.ENAutoContrasts = value;
                }
                // Raised on every set, even when the value is unchanged, so the bound control
                // always refreshes.
                OnPropertyChanged("AutoContrast");
            }
        }

        public bool ContrastAuto
        {
            get
            {
                return ShapeModelCommand.ContrastAuto;
            }
            set
            {
                if (ShapeModelCommand.ContrastAuto != value)
                {
                    // The manual values are zeroed before ShapeModelCommand.ContrastAuto is set to
                    // true. While they are cleared, the ContrastHigh/Low/MinSize setters still
                    // read auto as false, so they do not switch it back off.
                    if (value)
                    {
                        ContrastHigh = 0;
                        ContrastLow = 0;
                        ContrastMinSize = 0;
                    }
                    ShapeModelCommand.ContrastAuto = value;
                    OnPropertyChanged("ContrastAuto");
                }
            }
        }

        /// <summary>
        /// Array of option strings for the autocontrast dropdown in the GUI.
        /// </summary>
        public Array AutoContrastChoices
        {
            get
            {
                Array enarray = Enum.GetValues(typeof(ENAutoContrasts));
                string[] stringarr = new string[enarray.Length];
                for (int i = 0; i < enarray.Length; i++)
                {
                    object autoContrast = enarray.GetValue(i);
                    stringarr[i] = EnumUtils.stringValueOf((ENAutoContrasts)autoContrast);
                }
                return stringarr;
            }
        }

        /// <summary>
        /// Is used to store and retrieve the contrastdescription.
        /// </summary>
        public string AutoContrastDescription
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    return EnumUtils.stringValueOf(AutoContrast);
                }
                return "auto";
            }
            set
            {
                if (ShapeModelCommand != null && EnumUtils.stringValueOf(AutoContrast) != value)
                {
                    // _encontrastdescriptions is built from _encontrastvalues entry by entry, so
                    // the two lists share indexes. The position of a matching description is
                    // therefore the position of its enum value. An unknown description gives -1
                    // and is ignored.
                    int index = _encontrastdescriptions.FindIndex(f => f == value);
                    if (index > -1)
                    {
                        AutoContrast = _encontrastvalues[index];
                        OnPropertyChanged("AutoContrastDescription");
                    }
                }
            }
        }

        /// <summary>
        /// Min contrats variable
        /// </summary>
        public int MinContrast
        {
            get
            {
                return ShapeModelCommand.TeachedMinContrast;
            }
            set
            {
                if (ShapeModelCommand.TeachedMinContrast != value)
                {
                    ShapeModelCommand.TeachedMinContrast = value;
                    OnPropertyChanged("MinContrast");
                }
            }
        }

        /// <summary>
        /// Number of levels variable
        /// </summary>
        public int NumberOfLevels
        {
            get
            {
                return ShapeModelCommand.TeachMaxNumberOfLevels;
            }
            set
            {
                if (ShapeModelCommand.TeachMaxNumberOfLevels != value)
                {
                    ShapeModelCommand.TeachMaxNumberOfLevels = value;
                    OnPropertyChanged("NumberOfLevels");
                }
            }
        }

        /// <summary>
        /// Find amount of shape models the teach model allows to find
        /// </summary>
        public int FindNrMatches
        {
            get
            {
                return ShapeModelCommand.FindNrMatches;
            }
            set
            {
                if (ShapeModelCommand.FindNrMatches != value)
                {
                    ShapeModelCommand.FindNrMatches = value;
                    OnPropertyChanged("FindNrMatches");
                }
            }
        }

        /// <summary>
        /// Find number of pyramid levels the FIND can use to minimize the searchspace
        /// </summary>
        public int FindNrLevels
        {
            get
            {
                return ShapeModelCommand.FindNrLevels;
            }
            set
            {
                if (ShapeModelCommand.FindNrLevels != value)
                {
                    // Two or fewer pyramid levels must be confirmed in a warning dialog. On Cancel
                    // the model keeps its old value and no change is raised, so the bound control
                    // reads the old value again.
                    if (value <= 2)
                    {
                        if (Utils.MessageBoxImpl.MessageBoxShow(_owner, string.Format(Resources.ShapeModel_FindLevelsWarning, 2), Resources.Shapemodel_DangerousValueWarningTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel, false) == MessageBoxResult.OK)
                        {
                            ShapeModelCommand.FindNrLevels = value;
                            OnPropertyChanged("FindNrLevels");
                        }
                    }
                    else
                    {
                        ShapeModelCommand.FindNrLevels = value;
                        OnPropertyChanged("FindNrLevels");
                    }
                }

            }
        }

        /// <summary>
        /// Find lowest match score the model allows
        /// </summary>
        public double FindMinScore
        {
            get
            {
                return _findMinScore;
            }
            set
            {
                if (_findMinScore != value)
                {
                    // The GUI shows the score in tenths of the model value, so the threshold 2
                    // here matches the 0.2 in the message. For example, 5 in the GUI is stored as
                    // 0.5. Values at or below 2 need confirmation; on Cancel both the field and
                    // the model keep their old values.
                    if (value <= 2)
                    {
                        if (Utils.MessageBoxImpl.MessageBoxShow(_owner, string.Format(Resources.Shapemodel_MinScoreWarning, (0.2)), Resources.Shapemodel_DangerousValueWarningTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel, false) == MessageBoxResult.OK)
                        {
                            // The model value is written first and then the GUI copy, so both stay
                            // in step: GUI value = model value × 10.
                            ShapeModelCommand.FindMinScore = value / 10;
                            _findMinScore = value;
                            OnPropertyChanged("FindMinScore");
                        }
                    }
                    else
                    {
                        ShapeModelCommand.FindMinScore = value / 10;
                        _findMinScore = value;
                        OnPropertyChanged("FindMinScore");
                    }
                }
            }
        }

        /// <summary>
        /// Pin score score only applicable to teach model
        /// </summary>
        public double MinScore
        {
            get
            {
                return _minScore;
            }
            set
            {
                // Same tenths scaling as FindMinScore (7 becomes 0.7). This setter shows no dialog
                // and raises no change notification.
                ShapeModelCommand.MinScore = value / 10;
                _minScore = value;
            }
        }

        /// <summary>
        /// Find max overlap variable
        /// </summary>
        public double FindMaxOverlap
        {
            get
            {
                return _findMaxOverlap;
            }
            set
            {
                if (_findMaxOverlap != value)
                {
                    // Same tenths scaling: 3 in the GUI becomes 0.3 in the model.
                    ShapeModelCommand.FindMaxOverlap = value / 10;
                    _findMaxOverlap = value;
                    OnPropertyChanged("FindMaxOverlap");
                }
            }
        }

        /// <summary>
        /// Find greediness variable : determines the greediness of the search heuristic (0:safe but slow; 1: fast but matches may be missed).
        /// </summary>
        public double FindGreediniss
        {
            get
            {
                return ShapeModelCommand.FindGreediniss;
            }
            set
            {
                if (ShapeModelCommand.FindGreediniss != value)
                {
                    ShapeModelCommand.FindGreediniss = value;
                    OnPropertyChanged("FindGreediniss");
                }
            }
        }

        /// <summary>
        /// Find result variable
        /// </summary>
        public ENFindResult FindResult
        {
            get
            {
                return ShapeModelCommand.FindResult;
            }
            set
            {
                if (ShapeModelCommand.FindResult != value)
                {
                    ShapeModelCommand.FindResult = value;
                    OnPropertyChanged("FindResult");
                }
            }
        }

        /// <summary>
        /// Find subpixel refinement of the extracted contours.
        /// </summary>
        public ENSubPixel FindSubPixel
        {
            get
            {
                return ShapeModelCommand.FindSubPixel;
            }
            set
            {
                if (ShapeModelCommand.FindSubPixel != value)
                {
                    ShapeModelCommand.FindSubPixel = value;
                    OnPropertyChanged("FindSubPixel");
                }
            }
        }

        /// <summary>
        /// Find maximum deformation variable
        /// </summary>
        public int FindMaxDeformation
        {
            get
            {
                return ShapeModelCommand.FindMaxDeformation;
            }
            set
            {
                if (ShapeModelCommand.FindMaxDeformation != value)
                {
                    ShapeModelCommand.FindMaxDeformation = value;
                    OnPropertyChanged("FindMaxDeformation");
                }
            }
        }

        /// <summary>
        /// Used to fill the GUI with all the choices(ENFindResult) for findResult.
        /// </summary>
        public Array FindResultChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENFindResult));
            }
        }

        /// <summary>
        /// Used to fill the GUI with all the choices(ENSubpixel) for SubPixels.
        /// </summary>
        public Array SubPixelChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENSubPixel));
            }
        }

        /// <summary>
        /// Angle wizard instance
        /// </summary>
        public ViewModelAngleWizard VMAngleWizard { get; set; }

        /// <summary>
        /// PELVILIA verification result for visual appearance
        /// </summary>
        public string ShapeModelFindAngleVerification
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    // The result compares the find angle range with the teach angle range and is
                    // shown as text. With no model it is empty.
                    return VerifyAnglesHelper.VerifyAngle(ShapeModelCommand.FindAngleStart, ShapeModelCommand.FindAngleExtend, ShapeModelCommand.TeachAngleStart, ShapeModelCommand.TeachAngleExtend);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Command that is used to clear the selection and redraw the image.
        /// </summary>
        public ICommand ClearSelectionAndRedrawCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the close button is pressed.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the browse button is pressed.
        /// </summary>
        public ICommand ImageBrowserCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the import button is pressed.
        /// </summary>
        public ICommand ImportCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the liveview is clicked.
        /// </summary>
        public ICommand LiveViewClickedCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the content is loaded.
        /// </summary>
        public ICommand LoadedCommand { get; private set; }

        /// <summary>
        /// Command that is invoked when the teach model button is pressed.
        /// </summary>
        public ICommand TeachShapeModelCommand { get; private set; }

        private readonly IViewAreaDrawService _halconViewAreaDrawService = HalconVersionIndependent.GetHalconExecuteImageProcessing().GetDrawService();
        private Window _owner;
        private const double constantpercentage = 100;
        private SolidColorBrush _messageColor = Brushes.DarkGreen;
        private ENColors _selectedColor = ENColors.red;
        private IDisposable _teachparamatereventhandler = null;
        private IViewAreaDrawViewModel _halconViewAreaViewModel = HalconVersionIndependent.GetHalconExecuteImageProcessing().GetDrawViewModel(true);
        private UIElement _halconViewArea = HalconVersionIndependent.GetHalconExecuteImageProcessing().GetDrawView();
        public ViewModelShapeModel(ShapeModel shapemodel, bool findMode)
        {
            InitCommands();
            BasicTab = true;
            AdvancedTab = false;
            ExpertTab = false;
            ShapeModelCommand = shapemodel;
            // A linked model whose name is in the shared dictionary picks up the teached model
            // stored there before the view is set up.
            if (ShapeModelDictionarySingleton.Instance.ShapeModelDictionary != null && ShapeModelCommand.Name != null &&
                ShapeModelCommand.ShapeModelLinked &&
                ShapeModelDictionarySingleton.Instance.ShapeModelDictionary
                    .ContainsKey(ShapeModelCommand.Name)) { ShapeModelCommand.ChangeTeachedShapemodel(); }

            // The draw view's property changes carry the mouse triggers that
            // MonitorMousePositionAndBrightness turns into selections.
            HalconViewAreaViewModel.AddMode = true;
            HalconViewAreaViewModel.PropertyChanged += (s, e) => MonitorMousePositionAndBrightness(e.PropertyName);
            _halconViewAreaDrawService.SetView(HalconViewArea);
            _halconViewAreaDrawService.SetViewModel(HalconViewAreaViewModel);
            if (ShapeModelCommand != null)
            {
                ShapeModelCommand.FindMode = findMode;
                // A model with no image gets the default image, so ShowImage always has something
                // to load.
                if (string.IsNullOrEmpty(ShapeModelCommand.TeachedImagePath))
                {
                    ShapeModelCommand.TeachedImagePath = @"C:\Users\Public\Documents\WELRORA\CondorSigma\Halcon\halcon.png";
                }

                HalconViewAreaViewModel.ImageFilePath = ShapeModelCommand.TeachedImagePath;
                ShowImage();
            }
            VMAngleWizard = new ViewModelAngleWizard(shapemodel);
            // Changing the angle sliders in the wizard re-checks the find angles against the teach
            // angles.
            VMAngleWizard.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "AngleStartSlider" || e.PropertyName == "AngleExtendSlider")
                {
                    OnPropertyChanged("ShapeModelFindAngleVerification");
                }
            };
            Init();
        }

        public override void InitCommands()
        {
            const string viewmodelName = "ViewModelShapeModel";
            ClearSelectionAndRedrawCommand = new RelayCommand(ClearSelectionAndRedraw, viewmodelName + ".ClearSelectionAndRedraw");
            // Close() returns the action itself; the window to close comes in as the command
            // parameter.
            CloseCommand = new DelegateCommand(Close(), viewmodelName + ".Close");
            ImageBrowserCommand = new RelayCommand(ImageBrowser, viewmodelName + ".ImageBrowser");
            LiveViewClickedCommand = new RelayCommand(LiveViewClicked, viewmodelName + ".Import");
            LoadedCommand = new AsyncRelayCommand(Loaded, viewmodelName + ".Loaded");
            TeachShapeModelCommand = new RelayCommand(TeachShapeModel, viewmodelName + ".TeachShapeModel");
        }

        /// <summary>
        /// Set owner
        /// </summary>
        /// <param name="w">Window</param>
        public void SetOwner(Window w)
        {
            _owner = w;
        }

        /// <summary>
        /// Clear owner
        /// </summary>
        public void ClearOwner()
        {
            _owner = null;
        }

        /// <summary>
        /// helper functions to convert value <=> percentage 
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private double ValueToPercentage(double val)
        {
            // Factor to percent: 1.05 × 100 = 105.
            return constantpercentage * val;
        }

        /// <summary>
        /// Percentage to value function
        /// </summary>
        /// <param name="per"></param>
        /// <returns></returns>
        private double PercentageToValue(double per)
        {
            // Percent to factor: 95 / 100 = 0.95.
            return per / constantpercentage;
        }

        /// <summary>
        /// Loaded function
        /// </summary>
        private void Loaded()
        {
            // The dispatcher restores the saved region and turns off live view when there is no
            // model to show. The LiveView check below then sees the corrected value.
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                if (ShapeModelCommand != null)
                {
                    HalconViewAreaViewModel.Selection = HalconVersionIndependent.GetHalconExecuteImageProcessing().DeSerializeRegion(ShapeModelCommand.TeachedRegion);
                    if (LiveView && ShapeModelCommand.TeachedShapeModel == null)
                    {
                        LiveView = false;
                    }
                }
            }, "ViewModelShapeModel.Loaded => Checking if live view stay enabled during load");
            if (LiveView)
            {
                // Runs off the UI thread, which this command does asynchronously. After a short
                // wait the live reteach is sent back to the dispatcher, so it starts once the view
                // has had time to show.
                System.Threading.Thread.Sleep(200);
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    LiveViewClicked();
                }, "ViewModelShapeModel.Loaded => Live view enabled, showing the teached model");
            }
        }

        //Unsusbscrube the subscriber.
        /// <summary>
        /// Close function
        /// </summary>
        /// <returns></returns>
        private Action<object> Close()
        {
            return (x) =>
            {
                // The property subscription is dropped first, so parameter changes no longer start
                // a reteach once the window closes.
                Unsubscriber();
                HalconViewAreaViewModel.AddMode = true;

                // Find the window in the visual tree
                Window window = x as Window;

                // If the window exists, run its Close method
                if (window != null)
                {
                    window.Close();
                }
            };
        }

        /// <summary>
        /// Import Command
        /// </summary>
        private void Import()
        {

        }

        /// <summary>
        /// Builds the description list in the same order as _encontrastvalues, so
        /// AutoContrastDescription can map a description back to its enum value by index.
        /// </summary>
        private static List<string> GetContrastDescriptions()
        {
            var list = new List<string>();
            for (int i = 0; i < _encontrastvalues.Count; i++)
            {
                var item = _encontrastvalues[i];
                list.Add(EnumUtils.stringValueOf(item));
            }
            return list;
        }

        /// <summary>
        /// Shorthand method to bind the public property values to the gui form.
        /// </summary>
        private void Init()
        {
            // The model keeps scores and overlap as fractions, while the GUI shows them × 10. A
            // stored 0.5 appears as 5. FindMinScore is set on its field directly, so a stored
            // value of 0.2 or less (2 or less in the GUI) is shown as stored without the warning
            // dialog while the view model is being built.
            _findMinScore = ShapeModelCommand.FindMinScore * 10;
            MinScore = ShapeModelCommand.MinScore * 10;
            FindNrMatches = ShapeModelCommand.FindNrMatches;
            FindMaxOverlap = ShapeModelCommand.FindMaxOverlap * 10;
            FindGreediniss = ShapeModelCommand.FindGreediniss;
            FindSubPixel = ShapeModelCommand.FindSubPixel;
        }

        /// <summary>
        /// Subscriber function
        /// </summary>
        private void Subscriber()
        {
            // Any earlier subscription is dropped first, so one property change never starts two
            // reteaches.
            Unsubscriber();

            // The event is looked up by name by Rx, so it must match the model's PropertyChanged
            // event exactly.
            IObservable<EventPattern<object>> observable = Observable.FromEventPattern(ShapeModelCommand, "PropertyChanged");
            _teachparamatereventhandler = observable.Subscribe(evt =>
            {
                var property = evt.EventArgs as PropertyChangedEventArgs;
                // Only changes made while live view is on lead to a reteach. The property name is
                // passed on so ShowTeachedModel can skip properties that do not affect teaching.
                if (LiveView && property != null) { ShowTeachedModel(property.PropertyName); }
            });
        }

        /// <summary>
        /// Live mode being clicked function
        /// </summary>
        private void LiveViewClicked()
        {
            if (LiveView)
            {
                ShowTeachedModel();
                // There is only one subscription, however often live view is clicked. Close
                // removes it.
                if (_teachparamatereventhandler == null)
                {
                    Subscriber();
                }
            }
        }

        /// <summary>
        /// Shows the shapemodel when the livemode is enabled 
        /// </summary>
        /// <param name="propertyName">string that describes the parameter that changed</param>
        private void ShowTeachedModel(string propertyname = null)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            _halconViewAreaDrawService.Redraw(ENShowStates.PictureMode);
            // With no name (a direct call) it always reteaches. Otherwise it reteaches only for
            // names in ShapeModel.TeachProperties. Other changes just redraw the picture.
            if ((propertyname == null) || (ShapeModel.TeachProperties.Contains(propertyname)))
            {
                try
                {
                    if (EnableTeachFromImage)
                    {
                        TeachFromImage();
                    }
                    else
                    {
                        TeachFromRegion();
                    }
                    HalconVersionIndependent.GetHalconExecuteImageProcessing().ShowShapeModel(_halconViewAreaDrawService, ShapeModelCommand);
                }
                catch (Exception e)
                {
                    Utils.HandleExpectedException(e, false, false);
                    MessageColor = Brushes.DarkRed;
                    Message = "Teach parameters not correct. Please adjust the parameters until a model is shown.";
                    Mouse.OverrideCursor = null;
                }
                finally
                {
                    // HALCON's memory cache is cleared after every teach attempt, whether it
                    // succeeded or failed.
                    HalconVersionIndependent.GetHalconExecuteImageProcessing().ClearMemoryCache();
                }
            }

            // The wait cursor is always reset, even when nothing was reteached.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Unsubscriber function
        /// </summary>
        private void Unsubscriber()
        {
            if (_teachparamatereventhandler != null)
            {
                _teachparamatereventhandler.Dispose();
                _teachparamatereventhandler = null;
            }
        }

        /// <summary>
        /// Function that is run when the import browse button gets pressed. This function browses the file system in order to be able to lookup and then import a shapemodel file (extension .aoi.xml)
        /// </summary>
        public void ImportShapeModelFileBrowser()
        {
            string fileToTeach = Utils.GetFilePathDialog("Image Process files (*.aoi.xml)", "*.aoi.xml", true);
            if (!string.IsNullOrEmpty(fileToTeach))
            {
                // This only looks at the model's current TeachedShapeModel to choose the message;
                // either way the panels shown for an available model are refreshed.
                if (ShapeModelCommand.TeachedShapeModel != null)
                {
                    MessageColor = Brushes.DarkGreen;
                    Message = "Shapemodel has been imported.";
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
                else
                {
                    MessageColor = Brushes.DarkRed;
                    Message = "Shapemodel could not be imported. No shape model found in the file.";
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
            }
        }

        /// <summary>
        /// Function that is run when the image browse button gets pressed. This function browses the file system in order to be able to lookup and then import a file.
        /// </summary>
        public void ImageBrowser()
        {
            string fileToTeach = Utils.GetFilePathDialog("Images (.png)|*.png", "*.png", true);
            if (!string.IsNullOrEmpty(fileToTeach) && HalconViewAreaViewModel != null)
            {
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachedImagePath = fileToTeach;
                    // Clearing the stored bytes makes ShowImage load the new file instead of
                    // showing the old image.
                    ShapeModelCommand.TeachImage = null;
                }
                HalconViewAreaViewModel.ImageFilePath = fileToTeach;
                ShowImage();
            }
        }

        /// <summary>
        /// Function that is run when the teach-from-image jump button gets pressed.
        /// </summary>
        public void TeachFromImage()
        {
            if (ShapeModelCommand != null)
            {
                // The draw service teaches from the whole image; the message and its color come
                // back from that call and are shown as they are.
                string teachMessage;
                SolidColorBrush teachColor;
                HalconVersionIndependent.GetHalconExecuteImageProcessing().TeachFromImage(_halconViewAreaDrawService, ShapeModelCommand, HalconViewAreaViewModel.Selection, out teachMessage, out teachColor);
                Message = teachMessage;
                MessageColor = teachColor;
                OnPropertyChanged("VisibleIfShapeModelAvailable");
            }
        }

        /// <summary>
        /// Function that is run when the teach-from-region button gets pressed.
        /// </summary>
        public void TeachFromRegion()
        {
            // Without a selection nothing is taught, and the previous message stays.
            if (ShapeModelCommand != null && HalconViewAreaViewModel.Selection != null)
            {
                string teachMessage;
                SolidColorBrush teachColor;
                HalconVersionIndependent.GetHalconExecuteImageProcessing().TeachFromRegion(ShapeModelCommand, HalconViewAreaViewModel.Selection, out teachMessage, out teachColor);
                Message = teachMessage;
                MessageColor = teachColor;
                OnPropertyChanged("VisibleIfShapeModelAvailable");
            }
        }

        /// <summary>
        /// Function that is run when the cleartion and redraw button gets pressed.
        /// </summary>
        public void ClearSelectionAndRedraw()
        {
            // Removing the selection and redrawing in picture mode leaves only the image.
            HalconViewAreaViewModel.Selection = null;
            _halconViewAreaDrawService.Redraw(ENShowStates.PictureMode);
        }

        /// <summary>
        /// Function used to trigger the re teach of the shapemodel.
        /// </summary>
        private void TeachShapeModel()
        {
            // The picture is redrawn first, so the old model outline is gone before the new one is
            // drawn.
            _halconViewAreaDrawService.Redraw(ENShowStates.PictureMode);
            if (ShapeModelCommand != null)
            {
                if (EnableTeachFromImage)
                {
                    TeachFromImage();
                }
                else
                {
                    TeachFromRegion();
                }
                HalconVersionIndependent.GetHalconExecuteImageProcessing().ShowShapeModel(_halconViewAreaDrawService, ShapeModelCommand);
            }
        }

        /// <summary>
        /// Function that is run to display an image in the image veiwport.
        /// </summary>
        public void ShowImage()
        {
            // With no stored bytes, the file is loaded and its bytes are kept on the model. The
            // bytes are then written to a temporary HALCON file and the path is switched to it, so
            // the model always points at a copy of its own bytes. The second PrepareImage loads
            // that copy.
            if (ShapeModelCommand.TeachImage == null)
            {
                if (ShapeModelCommand.TeachedImagePath != null)
                {
                    _halconViewAreaDrawService.SetImageFilePath(ShapeModelCommand.TeachedImagePath);
                }

                _halconViewAreaDrawService.PrepareImage();
                ShapeModelCommand.TeachImage = _halconViewAreaDrawService.GetByteArrayFromLoadedImage();
                ShapeModelCommand.TeachedImagePath = _halconViewAreaDrawService.StoreByteArrayToTemporaryHalconFileAndReturnPath(ShapeModelCommand.TeachImage);
                if (ShapeModelCommand.TeachedImagePath != null)
                {
                    _halconViewAreaDrawService.SetImageFilePath(ShapeModelCommand.TeachedImagePath);
                }
                _halconViewAreaDrawService.PrepareImage();
            }
            else
            {
                // With stored bytes, they are written out to a temporary file again and that file
                // is shown. The original file path is not used.
                ShapeModelCommand.TeachedImagePath = _halconViewAreaDrawService.StoreByteArrayToTemporaryHalconFileAndReturnPath(ShapeModelCommand.TeachImage);
                if (ShapeModelCommand.TeachedImagePath != null)
                {
                    _halconViewAreaDrawService.SetImageFilePath(ShapeModelCommand.TeachedImagePath);
                }
                _halconViewAreaDrawService.PrepareImage();
            }
            // Processing data is cleared so the redraw shows the plain image without earlier
            // results.
            _halconViewAreaDrawService.SetProcessingData(null);
            _halconViewAreaDrawService.Redraw(ENShowStates.PictureMode);
        }

        /// <summary>
        /// Function that is run when the mouse moves in the image viewer. It keeps track of the mouse position and gets the correct color.
        /// </summary>
        /// <param name="propName"> property name </param>
        private void MonitorMousePositionAndBrightness(string propName)
        {
            if (propName == "TriggerDown")
            {
                // The pen color is set on mouse down, so the rectangle is drawn in the currently
                // chosen color.
                _halconViewAreaDrawService.SetColor(SelectedColor);
                if (HalconViewAreaViewModel.TriggerDown)
                {
                    _halconViewAreaDrawService.SetMouseStartRecordingPosition();
                    // The trigger is reset to false, so the next mouse press raises a change
                    // again.
                    HalconViewAreaViewModel.TriggerDown = false;
                }
            }
            else if (propName == "TriggerUp")
            {
                if (HalconViewAreaViewModel.TriggerUp)
                {
                    _halconViewAreaDrawService.SetColor(SelectedColor);
                    //Get start position from mousedown
                    double mouseDownRow;
                    double mouseDownCol;
                    _halconViewAreaDrawService.GetMouseStartRecordingPosition(out mouseDownRow, out mouseDownCol);

                    //Get end position from mouseup / current mouse position
                    double mouseUpRow;
                    double mouseUpColumn;
                    HalconViewAreaViewModel.GetMouseRowCol(out mouseUpRow, out mouseUpColumn);

                    //Clear mouse recording
                    _halconViewAreaDrawService.ClearMouseStartRecordingPosition();

                    // Reset for the same reason, so the next mouse release is seen as a change.
                    HalconViewAreaViewModel.TriggerUp = false;

                    //Draw inspectionbox based on mouse position, and add it to the image
                    if (!double.IsNaN(mouseDownRow) && !double.IsNaN(mouseDownCol) && !double.IsNaN(mouseUpRow) && !double.IsNaN(mouseUpColumn))
                    {
                        // The corners are sorted so the rectangle runs from top-left to
                        // bottom-right, whichever way it was dragged. Dragging from (50, 80) to
                        // (10, 20) gives row1 = 10, column1 = 20, row2 = 50, column2 = 80.
                        double row1 = mouseDownRow <= mouseUpRow ? mouseDownRow : mouseUpRow;
                        double column1 = mouseDownCol <= mouseUpColumn ? mouseDownCol : mouseUpColumn;
                        double row2 = mouseDownRow > mouseUpRow ? mouseDownRow : mouseUpRow;
                        double column2 = mouseDownCol > mouseUpColumn ? mouseDownCol : mouseUpColumn;
                        // The current selection is passed in and the result replaces it, so each
                        // drawn rectangle is combined with the existing selection.
                        HalconViewAreaViewModel.Selection = HalconVersionIndependent.GetHalconExecuteImageProcessing().ShowDrawnRectangleAndSelection(_halconViewAreaDrawService, row1, column1, row2, column2, true, HalconViewAreaViewModel.Selection, SelectedColor);
                    }
                }
            }
        }
    }
}
