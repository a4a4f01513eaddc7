namespace WELRORA.ImageProcessing.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Reactive.Linq;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using HalconDotNet;
  using WELRORA.ImageProcessing.Helpers;
  using WELRORA.ImageProcessing.Models;
  using WELRORA.UtilsManaged;
  using WELRORA.Wpf.MVVM;

  public class ViewModelShapeModel : ViewModelBase, IDisposable
  {
    #region Fields

    private Window _owner;
    private CalculatePercentageToUserPreference percentageconverter = new CalculatePercentageToUserPreference();
    private const double constantpercentage = 100.0;
    private readonly List<ENAutoContrasts> _encontrastvalues = EnumUtils.EnumToList<ENAutoContrasts>().ToList();
    private readonly List<string> _encontrastdescriptions;
    private IDisposable _teachparamatereventhandler;
    private string _imageFilePath;
    /// <summary>
    /// Static, so the live view state is shared by every instance of this dialog and survives after
    /// one is closed.
    /// </summary>
    private static bool _liveView = false;
    private string _message;
    private SolidColorBrush _messageColor = Brushes.DarkGreen;
    private ENColors _selectedColor = ENColors.red;
    private bool _basicTab;
    private bool _advancedTab;
    private bool _expertTab;
    private double _findMinScore;
    private double _minScore;
    private double _findMaxOverlap;

    #endregion    

    #region Constructors

    public ViewModelShapeModel(ShapeModel shapemodel, bool findMode)
    {
      _encontrastdescriptions = GetContrastDescriptions();

      InitCommands();

      // initialize tabs
      BasicTab = true;
      AdvancedTab = false;
      ExpertTab = false;

      this.ShapeModelCommand = shapemodel;
      if (this.ShapeModelCommand != null)
      {
        this.ShapeModelCommand.FindMode = findMode;
        if (string.IsNullOrEmpty(this.ShapeModelCommand.TeachedImagePath))
          this.ShapeModelCommand.TeachedImagePath = ImageProcessingEditorSingleton.Instance.HalconImagePath;
      }

      VMAngleWizard = new ViewModelAngleWizard(shapemodel, findMode);

      VMAngleWizard.PropertyChanged += (s, e) =>
      {
        // A change to either wizard slider can change the angle verification text, so that derived
        // property is refreshed here.
        if (e.PropertyName == nameof(VMAngleWizard.AngleStartSlider) || e.PropertyName == nameof(VMAngleWizard.AngleExtendSlider))
          this.OnPropertyChanged(nameof(ShapeModelFindAngleVerification));
      };

      Init();
    }

    #endregion

    #region Properties   

    /// <summary>
    /// Gets or sets the AutoContrastDescription and notifies the model of the change to its value.
    /// </summary>
    public string AutoContrastDescription
    {
      get
      {
        if (this.ShapeModelCommand != null)
          return EnumUtils.stringValueOf(this.AutoContrast);

        return "auto";
      }
      set
      {
        // The description list and _encontrastvalues are built in the same order, so a found index
        // maps straight to its enum value. A text not in the list, giving index -1, is ignored.
        if (this.ShapeModelCommand != null && EnumUtils.stringValueOf(this.AutoContrast) != value)
        {
          int index = _encontrastdescriptions.FindIndex(f => f == value);
          if (index > -1)
          {
            this.AutoContrast = _encontrastvalues[index];
            this.OnPropertyChanged(nameof(this.AutoContrastDescription));
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the ImageFilePath and notifies the model of the change to its value.
    /// </summary>
    public string ImageFilePath
    {
      get
      {
        return _imageFilePath;
      }
      set
      {
        if (_imageFilePath != value)
        {
          _imageFilePath = value;
          this.OnPropertyChanged(nameof(this.ImageFilePath));
        }
      }
    }

    /// <summary>
    /// Gets or sets the property that checks if the image or the drawing should be taught.
    /// </summary>
    public bool EnableTeachFromImage
    {
      get { return this.ShapeModelCommand != null && this.ShapeModelCommand.EnableTeachFromImage; }
      set
      {
        if (this.ShapeModelCommand != null && this.ShapeModelCommand.EnableTeachFromImage != value)
        {
          this.ShapeModelCommand.EnableTeachFromImage = value;
          this.OnPropertyChanged(nameof(this.EnableTeachFromImage));
        }
      }
    }

    /// <summary>
    /// Gets or sets the property to check if live view is enabled in the dialog.
    /// </summary>
    public bool LiveView
    {
      get { return _liveView; }
      set
      {
        if (_liveView != value)
        {
          _liveView = value;
          this.OnPropertyChanged(nameof(this.LiveView));
        }
      }
    }

    /// <summary>
    /// Gets the ShapeModel command.
    /// </summary>
    public ShapeModel ShapeModelCommand
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the Message Color and notifies the model of the change to its value.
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
          this.OnPropertyChanged(nameof(this.MessageColor));
        }
      }
    }

    /// <summary>
    /// Gets or sets the drawable region color and notifies the model of the change to its value.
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
          this.OnPropertyChanged(nameof(this.SelectedColor));
        }
      }
    }

    /// <summary>
    /// Gets or sets the Message and notifies the model of the change to its value.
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
          this.OnPropertyChanged(nameof(this.Message));
        }
      }
    }

    /// <summary>
    /// Gets or sets the formatted TeachAngleStart and notifies the model of the change to its value.
    /// </summary>
    public string FormattedTeachAngleStart
    {
      get
      {
        return (string)new FormatterAngleToUserPreference().Convert(this.ShapeModelCommand?.TeachAngleStart, typeof(string), null, UnitAnglePreset.Culture);
      }
      set
      {
        FormatterAngleToUserPreference formatter = new FormatterAngleToUserPreference();
        if(this.ShapeModelCommand != null)
          this.ShapeModelCommand.TeachAngleStart = (double)formatter.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);        
      }
    }

    /// <summary>
    /// Gets or sets the formatted TeachAngleExtend and notifies the model of the change to its value.
    /// </summary>
    public string FormattedTeachAngleExtend
    {
      get
      {
        return (string)new FormatterAngleToUserPreference().Convert(this.ShapeModelCommand?.TeachAngleExtend, typeof(string), null, UnitAnglePreset.Culture);
      }
      set
      {
        FormatterAngleToUserPreference formatter = new FormatterAngleToUserPreference();
        if (this.ShapeModelCommand != null)
          this.ShapeModelCommand.TeachAngleExtend = (double)formatter.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
      }
    }

    /// <summary>
    /// Gets or sets the formatted teach minimal scale and notifies the model of the change to its value.
    /// </summary>
    public string FormattedMinScale
    {
      get
      {
        if (this.ShapeModelCommand != null)
          return FormattingConverterHelper.Convert(this.ShapeModelCommand.TeachMinScale, typeof(string), "{0:N3}", UnitAnglePreset.Culture, 1.0);
        return null;
      }
      set
      {
        if (this.ShapeModelCommand != null)
          this.ShapeModelCommand.TeachMinScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture, 1.0);
      }
    }

    /// <summary>
    /// Gets or sets the formatted teach maximal scale and notifies the model of the change to its value.
    /// </summary>
    public string FormattedMaxScale
    {
      get
      {
        if (this.ShapeModelCommand != null)
          return FormattingConverterHelper.Convert(this.ShapeModelCommand.TeachMaxScale, typeof(string), "{0:N3}", UnitAnglePreset.Culture, 1.0);
        return null;
      }
      set
      {
        if (this.ShapeModelCommand != null)
          this.ShapeModelCommand.TeachMaxScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture, 1.0);
      }
    }

    /// <summary>
    /// Gets the unit.
    /// </summary>
    public string AngleUnit
    {
      get
      {
        return UnitAnglePreset.Unit;
      }
    }

    /// <summary>
    /// Gets the unit in brackets.
    /// </summary>
    public string AngleUnitInBrackets
    {
      get
      {
        return UnitAnglePreset.UnitInBrackets;
      }
    }

    /// <summary>
    /// Gets the match Metric choices.
    /// </summary>
    public Array MetricChoices
    {
      get { return Enum.GetValues(typeof(ENMetric)); }
    }

    /// <summary>
    /// Gets the contrast choices.
    /// </summary>
    public Array ContrastChoices
    {
      get
      {
        var values = Enum.GetValues(typeof(ENContrasts));
        var descriptions = new string[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
          var value = values.GetValue(i);
          descriptions[i] = EnumUtils.stringValueOf((ENContrasts)value);
        }

        return descriptions;
      }
    }

    /// <summary>
    /// Gets the color choices.
    /// </summary>
    public Array ColorChoices
    {
      get
      {
        return Enum.GetValues(typeof(ENColors));
      }
    }

    /// <summary>
    /// Gets a value indicating whether a teached shapemodel is available or not.
    /// </summary>
    public Visibility VisibleIfShapeModelAvailable
    {
      get
      {
        if (this.ShapeModelCommand != null && this.ShapeModelCommand.TeachedShapeModel != null)
          return Visibility.Visible;
        else
          return Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Gets or sets the flag to show or hide basic tab.
    /// </summary>    
    public bool BasicTab
    {
      get { return _basicTab; }
      set
      {
        if (_basicTab != value)
        {
          _basicTab = value;
          this.OnPropertyChanged(nameof(this.BasicTab));
        }
      }
    }

    /// <summary>
    /// Gets or sets the flag to show or hide Advanced tab.
    /// </summary>    
    public bool AdvancedTab
    {
      get { return _advancedTab; }
      set
      {
        if (_advancedTab != value)
        {
          _advancedTab = value;
          this.OnPropertyChanged(nameof(this.AdvancedTab));
        }
      }
    }

    /// <summary>
    /// Gets or sets the flag to show or hide Expert tab.
    /// </summary>    
    public bool ExpertTab
    {
      get { return _expertTab; }
      set
      {
        if (_expertTab != value)
        {
          _expertTab = value;
          this.OnPropertyChanged(nameof(this.ExpertTab));
        }
      }
    }

    /// <summary>
    /// Gets or sets the min scale teach and notifies the model of the change to its value,
    /// </summary>
    public double ScaleMinimum
    {
      get
      {
        // This and the following model-backed properties read ShapeModelCommand without a null
        // check, so they expect a model to be present. The constructor's Init already relies on
        // that.
        return ValueToPercentage(this.ShapeModelCommand.TeachMinScale);
      }

      set
      {
        // A percentage of 100 stands for scale 1.0, so 80 is stored as 0.8 and shown as 80 again.
        if (ValueToPercentage(this.ShapeModelCommand.TeachMinScale) != value)
        {
          this.ShapeModelCommand.TeachMinScale = PercentageToValue(value);
          this.OnPropertyChanged(nameof(this.ScaleMinimum));
        }
      }
    }

    /// <summary>
    /// Gets or sets the max scale teach and notifies the model of the change to its value,
    /// </summary>
    public double ScaleMaximum
    {
      get
      {
        return ValueToPercentage(this.ShapeModelCommand.TeachMaxScale);
      }
      set
      {
        if (ValueToPercentage(this.ShapeModelCommand.TeachMaxScale) != value)
        {
          this.ShapeModelCommand.TeachMaxScale = PercentageToValue(value);
          this.OnPropertyChanged(nameof(this.ScaleMaximum));
        }
      }
    }

    /// <summary>
    /// Gets or sets the ContrastLevel and notifies the model of the change to its value.
    /// </summary>
    public double ContrastLevel
    {
      get
      {
        return this.ShapeModelCommand.ContrastLevel;
      }
      set
      {
        if (this.ShapeModelCommand.ContrastLevel != value)
        {
          // Changing the level resets the manual thresholds to 0. Setting them to 0 never clears
          // ContrastAuto, because those setters clear it only for nonzero values.
          this.ContrastHigh = 0;
          this.ContrastLow = 0;
          this.ContrastMinSize = 0;

          this.ShapeModelCommand.ContrastLevel = value;
          this.OnPropertyChanged(nameof(this.ContrastLevel));
        }
      }
    }

    /// <summary>
    /// Gets or sets the ContrastHigh and notifies the model of the change to its value.
    /// </summary>
    public int ContrastHigh
    {
      get
      {
        return this.ShapeModelCommand.ContrastHigh;
      }
      set
      {
        if (this.ShapeModelCommand.ContrastHigh != value)
        {
          this.ShapeModelCommand.ContrastHigh = value;

          // Any nonzero manual threshold switches automatic contrast off. A value of 0 means unset
          // and keeps auto mode on.
          if (this.ContrastAuto && value != 0)
            this.ContrastAuto = false;

          this.OnPropertyChanged(nameof(this.ContrastHigh));
        }
      }
    }

    /// <summary>
    /// Gets or sets the ContrastLow and notifies the model of the change to its value.
    /// </summary>
    public int ContrastLow
    {
      get
      {
        return this.ShapeModelCommand.ContrastLow;
      }
      set
      {
        if (this.ShapeModelCommand.ContrastLow != value)
        {
          this.ShapeModelCommand.ContrastLow = value;

          if (this.ContrastAuto && value != 0)
            this.ContrastAuto = false;

          this.OnPropertyChanged(nameof(this.ContrastLow));
        }
      }
    }

    /// <summary>
    /// Gets or sets the ContrastMinSize and notifies the model of the change to its value.
    /// </summary>
    public int ContrastMinSize
    {
      get
      {
        return this.ShapeModelCommand.ContrastMinSize;
      }
      set
      {
        if (this.ShapeModelCommand.ContrastMinSize != value)
        {
          this.ShapeModelCommand.ContrastMinSize = value;

          if (this.ContrastAuto && value != 0)
            this.ContrastAuto = false;

          this.OnPropertyChanged(nameof(this.ContrastMinSize));
        }
      }
    }

    /// <summary>
    /// Gets or sets the AutoContrast and notifies the model of the change to its value.
    /// </summary>
    public ENAutoContrasts AutoContrast
    {
      get
      {
        return this.ShapeModelCommand.ENAutoContrasts;
      }
      set
      {
        if (this.ShapeModelCommand.ENAutoContrasts != value)
        {
          this.ShapeModelCommand.ENAutoContrasts = value;
        }

        // The notification is raised even when the value is unchanged, so bindings always refresh
        // after a set.
        this.OnPropertyChanged(nameof(this.AutoContrast));
      }
    }

    /// <summary>
    /// Gets or sets the ContrastAuto and notifies the model of the change to its value.
    /// </summary>
    public bool ContrastAuto
    {
      get
      {
        return this.ShapeModelCommand.ContrastAuto;
      }
      set
      {
        if (this.ShapeModelCommand.ContrastAuto != value)
        {
          if (value)
          {
            // Manual thresholds are zeroed before the flag is stored. While the flag is still
            // false, the zero values cannot trigger the switch-off rule in those setters.
            this.ContrastHigh = 0;
            this.ContrastLow = 0;
            this.ContrastMinSize = 0;
          }

          this.ShapeModelCommand.ContrastAuto = value;
          this.OnPropertyChanged(nameof(this.ContrastAuto));
        }
      }
    }

    /// <summary>
    /// Gets the AutoContrast choices.
    /// </summary>
    public Array AutoContrastChoices
    {
      get
      {
        var values = Enum.GetValues(typeof(ENAutoContrasts));
        var descriptions = new string[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
          var value = values.GetValue(i);
          descriptions[i] = EnumUtils.stringValueOf((ENAutoContrasts)value);
        }
        return descriptions;
      }
    }

    /// <summary>
    /// Gets or sets the MinContrast and notifies the model of the change to its value.
    /// </summary>
    public int MinContrast
    {
      get { return this.ShapeModelCommand.TeachedMinContrast; }
      set
      {
        if (this.ShapeModelCommand.TeachedMinContrast != value)
        {
          this.ShapeModelCommand.TeachedMinContrast = value;

          this.OnPropertyChanged(nameof(this.MinContrast));
        }
      }
    }

    /// <summary>
    /// Gets or sets the NumberOfLevels and notifies the model of the change to its value.
    /// </summary>
    public int NumberOfLevels
    {
      get { return this.ShapeModelCommand.TeachMaxNumberOfLevels; }
      set
      {
        if (this.ShapeModelCommand.TeachMaxNumberOfLevels != value)
        {
          this.ShapeModelCommand.TeachMaxNumberOfLevels = value;

          this.OnPropertyChanged(nameof(this.NumberOfLevels));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindNrMatches and notifies the model of the change to its value.
    /// </summary>
    public int FindNrMatches
    {
      get
      {
        return this.ShapeModelCommand.FindNrMatches;
      }
      set
      {
        if (this.ShapeModelCommand.FindNrMatches != value)
        {
          // The model is updated before the notification is raised, so a listener that reads back
          // FindNrMatches during the event sees the new value.
          this.ShapeModelCommand.FindNrMatches = value;
          this.OnPropertyChanged(nameof(this.FindNrMatches));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindNrLevels and notifies the model of the change to its value.
    /// </summary>
    public int FindNrLevels
    {
      get { return this.ShapeModelCommand.FindNrLevels; }
      set
      {
        if (this.ShapeModelCommand.FindNrLevels != value)
        {
          // Two pyramid levels or fewer need confirmation. Cancel, the default, leaves the model
          // value unchanged, and no change notification is raised, so a bound control may keep
          // showing the rejected value.
          if (value <= 2) // under or equal to 2 levels are extremely CPU expensive
          {
            if (Utils.MessageBoxImpl.MessageBoxShow(
              this._owner,
              string.Format(Resources.ShapeModel_FindLevelsWarning, 2),
              Resources.Shapemodel_DangerousValueWarningTitle,
              MessageBoxButton.OKCancel,
              MessageBoxImage.Warning,
              MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
              this.ShapeModelCommand.FindNrLevels = value;
              this.OnPropertyChanged(nameof(this.FindNrLevels));
            }
          }
          else
          {
            this.ShapeModelCommand.FindNrLevels = value;
            this.OnPropertyChanged(nameof(this.FindNrLevels));
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindMinScore and notifies the model of the change to its value.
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
          // The threshold 2 is on the tenths scale, so it stands for a stored score of 0.2. The
          // value is written to the model only when it is above 2 or the user confirms with OK;
          // Cancel is the default button and leaves both the model and the field unchanged.
          if (value <= 2) //under or equal to 0.2 is dangerous value (data overload and lot of noise)
          {
            if (Utils.MessageBoxImpl.MessageBoxShow(
              this._owner,
              string.Format(Resources.Shapemodel_MinScoreWarning, 0.2),
              Resources.Shapemodel_DangerousValueWarningTitle,
              MessageBoxButton.OKCancel,
              MessageBoxImage.Warning,
              MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
              // The model keeps the fraction and the field keeps the slider value, e.g. a slider
              // value of 5 is stored as 0.5. Both must change together or the getter and the model
              // disagree.
              this.ShapeModelCommand.FindMinScore = value / 10.0;
              _findMinScore = value;
              this.OnPropertyChanged(nameof(this.FindMinScore));
            }
          }
          else
          {
            this.ShapeModelCommand.FindMinScore = value / 10.0;
            _findMinScore = value;
            this.OnPropertyChanged(nameof(this.FindMinScore));
          }
        }
      }
    }

    /// <summary>
    ///  Gets or sets the MinScore and notifies the model of the change to its value.
    /// </summary>
    public double MinScore
    {
      get
      {
        return _minScore;
      }
      set
      {
        // This setter has no change check and raises no notification. It only keeps the model
        // fraction, value divided by 10, in step with the shown slider value.
        this.ShapeModelCommand.MinScore = value / 10.0;
        _minScore = value;
      }
    }

    /// <summary>
    /// Gets or sets the FindMaxOverlap and notifies the model of the change to its value.
    /// </summary>
    public double FindMaxOverlap
    {
      get { return _findMaxOverlap; }
      set
      {
        if (_findMaxOverlap != value)
        {
          // Same tenths scale as the scores: a slider value of 3 is stored as an overlap of 0.3.
          this.ShapeModelCommand.FindMaxOverlap = value / 10.0;
          _findMaxOverlap = value;
          this.OnPropertyChanged(nameof(this.FindMaxOverlap));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindGreediniss and notifies the model of the change to its value.
    /// </summary>
    public double FindGreediniss
    {
      get { return this.ShapeModelCommand.FindGreediniss; }
      set
      {
        if (this.ShapeModelCommand.FindGreediniss != value)
        {
          this.ShapeModelCommand.FindGreediniss = value;
          this.OnPropertyChanged(nameof(this.FindGreediniss));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindResult and notifies the model of the change to its value.
    /// </summary>
    public ENFindResult FindResult
    {
      get { return this.ShapeModelCommand.FindResult; }
      set
      {
        if (this.ShapeModelCommand.FindResult != value)
        {
          this.ShapeModelCommand.FindResult = value;
          this.OnPropertyChanged(nameof(this.FindResult));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindSubPixel and notifies the model of the change to its value.
    /// </summary>
    public ENSubPixel FindSubPixel
    {
      get { return this.ShapeModelCommand.FindSubPixel; }
      set
      {
        if (this.ShapeModelCommand.FindSubPixel != value)
        {
          this.ShapeModelCommand.FindSubPixel = value;
          this.OnPropertyChanged(nameof(this.FindSubPixel));
        }
      }
    }

    /// <summary>
    /// Gets or sets the FindMaxDeformation and notifies the model of the change to its value.
    /// </summary>
    public int FindMaxDeformation
    {
      get { return this.ShapeModelCommand.FindMaxDeformation; }
      set
      {
        if (this.ShapeModelCommand.FindMaxDeformation != value)
        {
          this.ShapeModelCommand.FindMaxDeformation = value;
          this.OnPropertyChanged(nameof(this.FindMaxDeformation));
        }
      }
    }

    /// <summary>
    /// Gets Find Result choices.
    /// </summary>
    public Array FindResultChoices
    {
      get { return Enum.GetValues(typeof(ENFindResult)); }
    }

    /// <summary>
    /// Gets SubPixel choices.
    /// </summary>
    public Array SubPixelChoices
    {
      get { return Enum.GetValues(typeof(ENSubPixel)); }
    }

    /// <summary>
    /// Gets and sets the ViewModel for angle wizard dialog.
    /// </summary>
    public ViewModelAngleWizard VMAngleWizard
    {
      get;
      set;
    }

    /// <summary>
    /// Gets verification of alignment coordinate system angle with the ShapeModel coordinate system angle. 
    /// </summary>
    public string ShapeModelFindAngleVerification
    {
      get
      {
        if (this.ShapeModelCommand != null)
          return VerifyAnglesHelper.VerifyAngle(this.ShapeModelCommand.FindAngleStart, this.ShapeModelCommand.FindAngleExtend, this.ShapeModelCommand.TeachAngleStart, this.ShapeModelCommand.TeachAngleExtend);
        return string.Empty;
      }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Gets the Close command.
    /// </summary>
    public ICommand CloseCommand { get; private set; }

    /// <summary>
    /// Gets the ImageBrowser command.
    /// </summary>
    public ICommand ImageBrowserCommand { get; private set; }

    /// <summary>
    /// Gets the LiveViewClicked command.
    /// </summary>
    public ICommand LiveViewClickedCommand { get; private set; }

    /// <summary>
    /// Gets the Loaded command.
    /// </summary>
    public ICommand LoadedCommand { get; private set; }

    /// <summary>
    /// Gets the TeachShapeModel command.
    /// </summary>
    public ICommand TeachShapeModelCommand { get; private set; }

    #endregion

    #region Helper collections

    private ViewModelDrawingItems _drawingItems = new ViewModelDrawingItems { AddMultiple = true };

    public ViewModelDrawingItems DrawingItems
    {
      get
      {
        return _drawingItems;
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Initialize the commands.
    /// </summary>
    public override void InitCommands()
    {
      const string context = "ViewModelShapeModel";
      this.CloseCommand = new DelegateCommand(this.Close(), context + ".Close");
      this.ImageBrowserCommand = new RelayCommand(() => this.ImageBrowser(), context + ".ImageBrowser");
      this.LiveViewClickedCommand = new RelayCommand(() => this.LiveViewClicked(), context + ".LiveViewClicked");
      this.LoadedCommand = new AsyncRelayCommand(() => this.Loaded(), context + ".Loaded");
      this.TeachShapeModelCommand = new RelayCommand(() => this.TeachShapeModel(), context + ".TeachShapeModel");
    }

    #endregion

    #region Commands Logic

    /// <summary>
    /// Close dialog if escape or cancel button pressed.
    /// </summary>
    /// <returns>returns the close action.</returns>
    private Action<object> Close()
    {
      return x =>
      {
        // The live subscription ends before the save, so saving cannot start another teach. The
        // model is saved even when the window argument is not a Window.
        this.Unsubscriber();

        ShapeModelDictionarySingleton.Instance.SaveShapeModelToDictionary(this.ShapeModelCommand);

        Window cw = x as Window;
        if (cw != null)
          cw.Close();
      };
    }

    /// <summary>
    /// Browse an image file and save to teached image path.
    /// </summary>
    private void ImageBrowser()
    {
      // When the dialog is cancelled the path is set from whatever the dialog returns; the load
      // that follows does nothing unless that path names an existing file.
      this.ImageFilePath = Utils.GetFilePathDialog("Images (.png)|*.png|Images (.jpg)|*.jpg", "*.png|*.jpg");
      this.LoadImageFromFilePath(this.ImageFilePath);
    }

    /// <summary>
    /// Set property as true or false If live view checkbox is checked or uncheked. 
    /// </summary>
    private void LiveViewClicked()
    {
      if (this.LiveView)
      {
        this.ShowTeachedModel();
        if (this._teachparamatereventhandler == null)
          this.Subscriber();
      }
    }

    /// <summary>
    /// Loads dialog with teach parameters and images.
    /// </summary>
    private void Loaded()
    {
      TaskServices.PerformInvokeDispatcherAction(() =>
      {
        if (this.ShapeModelCommand != null)
        {
          this.ShowImage();
          // Live view without a taught model has nothing to show, so the restored setting is
          // switched off.
          if (this.LiveView && this.ShapeModelCommand.TeachedShapeModel == null) // If there is no shapemodel but liveview is enabled (by settings) disable the Liveview 
            this.LiveView = false;
        }
      }, "ViewModelShapeModel.Loaded => Checking if live view stay enabled during load");

      if (this.LiveView) // If Liveview is enabled trigger teach model
      {
        // The short delay comes before the live teach is dispatched, so the image shown in the
        // previous dispatcher step is in place when teaching starts.
        System.Threading.Thread.Sleep(200);
        TaskServices.PerformInvokeDispatcherAction(() => this.LiveViewClicked(), "ViewModelShapeModel.Loaded => Live view enabled, showing the teached model");
      }
    }

    /// <summary>
    /// Teach shape model form Image or Region as per the selection user made.
    /// </summary>
    private void TeachShapeModel()
    {
      if (this.ShapeModelCommand != null)
      {
        if (EnableTeachFromImage)
          this.TeachFromImage();
        else
          this.TeachFromRegion();
      }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Loads teach image from given filepath.
    /// </summary>
    /// <param name="imageFilePath">file path from where the image is to be loaded</param>
    private void LoadImageFromFilePath(string imageFilePath)
    {
      if (File.Exists(imageFilePath))
      {
        this.ShapeModelCommand.TeachedImagePath = imageFilePath;
        // The image is disposed when the block ends, after both its bytes and the display have
        // taken it; the drawing items are expected to keep their own copy.
        using (var hImage = HOperatorSetHelpers.ReadImage(imageFilePath))
        {
          this.ShapeModelCommand.TeachImage = HOperatorSetHelpers.HObjectToByteArray(hImage);
          this.DrawingItems.ViewGrabbedImage = true;
          this.DrawingItems.GrabbedImage = hImage;
        }
      }
    }

    /// <summary>
    /// Show the image and selection region.
    /// </summary>
    private void ShowImage()
    {
      if (this.ShapeModelCommand.TeachImage != null)
      {
        // A stored image has priority over the path; the file is read only when no image bytes are
        // stored.
        using (var hImage = HOperatorSetHelpers.ByteArrayToHObject(this.ShapeModelCommand.TeachImage))
        {
          this.DrawingItems.ViewGrabbedImage = true;
          this.DrawingItems.GrabbedImage = hImage;
        }
      }
      else if (this.ShapeModelCommand.TeachedImagePath != null)
        this.LoadImageFromFilePath(this.ShapeModelCommand.TeachedImagePath);

      if (this.ShapeModelCommand.TeachedRegion != null)
      {
        using (var hRegion = HOperatorSetHelpers.ByteArrayToHObject(this.ShapeModelCommand.TeachedRegion))
        {
          this.DrawingItems.Selection = hRegion;
        }
      }
    }

    /// <summary>
    /// Gets the autocontrast description as list.
    /// </summary>
    /// <returns>Collections of <see cref="ENAutoContrasts"/>.</returns>
    private List<string> GetContrastDescriptions()
    {
      List<string> encontrastdescriptions = new List<string>();

      for (int l = 0; l < _encontrastvalues.Count; l++)
      {
        ENAutoContrasts metric = _encontrastvalues[l];
        // Each value's own text is used, matching the texts of AutoContrastChoices.
        encontrastdescriptions.Add(EnumUtils.stringValueOf(metric));
      }
      return encontrastdescriptions;
    }

    /// <summary>
    /// Initialize the scaled values.
    /// </summary>
    private void Init()
    {
      // Converts stored fractions to the tenths scale the dialog shows, e.g. a stored score of 0.7
      // is shown as 7. FindMinScore is set on its field directly, so a stored value of 0.2 or
      // lower is shown as stored without a warning box while the dialog is being built.
      _findMinScore = this.ShapeModelCommand.FindMinScore * 10.0;
      this.MinScore = this.ShapeModelCommand.MinScore * 10.0;
      this.FindNrMatches = this.ShapeModelCommand.FindNrMatches;
      this.FindMaxOverlap = this.ShapeModelCommand.FindMaxOverlap * 10.0;
      this.FindGreediniss = this.ShapeModelCommand.FindGreediniss;
      this.FindSubPixel = this.ShapeModelCommand.FindSubPixel;
    }

    /// <summary>
    /// Subscription for show teached model on each change from view.
    /// </summary>
    private void Subscriber()
    {
      // Any earlier subscription is dropped first, so repeated calls never stack handlers that
      // would teach twice for each change.
      this.Unsubscriber();

      IObservable<System.Reactive.EventPattern<object>> result = Observable.FromEventPattern(this.ShapeModelCommand, "PropertyChanged");
      this._teachparamatereventhandler = result.Subscribe(evt =>
        {
          // Each model property change retriggers teaching while live view is on. ShowTeachedModel
          // filters out properties that are not teach parameters.
          if (this.LiveView)
            if (evt.EventArgs is PropertyChangedEventArgs a)
              this.ShowTeachedModel(a.PropertyName);
        });
    }

    /// <summary>
    /// Unsubscribe the subscribed event during dispose.
    /// </summary>
    private void Unsubscriber()
    {
      this._teachparamatereventhandler?.Dispose();
      this._teachparamatereventhandler = null;
    }

    /// <summary>
    /// Show or refresh the teached model in live view.
    /// </summary>
    /// <param name="propertyname">represents name of ShapeModel property.</param>
    private void ShowTeachedModel(string propertyname = null)
    {
      Mouse.OverrideCursor = Cursors.Wait;

      // With no property name, as on the first live view call, the model is always taught;
      // otherwise only for teach parameters.
      if (propertyname == null || ShapeModel.TeachProperties.Contains(propertyname))
      {
        try
        {
            if (EnableTeachFromImage)
              this.TeachFromImage();
            else
              this.TeachFromRegion();
        }
        catch (Exception value)
        {
          Utils.HandleExpectedException(value, false, false);
          this.MessageColor = Brushes.DarkRed;
          this.Message = Resources.ShapeModel_TeachParametersNotCorrect;
          Mouse.OverrideCursor = null;
        }
        finally
        {
          // The cache is cleared on success and on failure, since every live teach can allocate
          // new image data.
          HOperatorSetHelpers.ClearMemoryCache();
        }
      }
      // The wait cursor is reset on every path, including when the property was skipped.
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Teach Shape Model for from Image.
    /// </summary>
    private void TeachFromImage()
    {
      // Teaching needs a model, an image and a selection that is not empty. Otherwise nothing,
      // including the message, changes.
      if (this.ShapeModelCommand != null && this.DrawingItems.GrabbedImage != null && !HalconHelperMethods.IsRegionEmptyCheck(this.DrawingItems.Selection))
      {
        using (var region = HOperatorSetHelpers.ReduceDomain(this.DrawingItems.GrabbedImage, this.DrawingItems.Selection))
        {
          HalconHelperMethods.TeachShapeModel(region, this.ShapeModelCommand, this.DrawingItems);

          // A null model after teaching means it failed. The stored region is cleared, so a later
          // load does not restore a selection that has no model.
          if (this.ShapeModelCommand.TeachedShapeModel == null)
          {
            this.ShapeModelCommand.TeachedRegion = null;
            this.Message = Resources.ShapeModel_TeachFromImageError;
            this.MessageColor = Brushes.Red;
          }
          else
          {
            this.ShapeModelCommand.TeachedRegion = HOperatorSetHelpers.HObjectToByteArray(this.DrawingItems.Selection);
            this.Message = Resources.ShapeModel_TeachFromImageSuccess;
            this.MessageColor = Brushes.Green;
          }
        }
        // Raised on both outcomes, because a failure can hide a model that was shown before.
        this.OnPropertyChanged(nameof(this.VisibleIfShapeModelAvailable));
      }
    }

    /// <summary>
    /// Teach Shape Model from Region
    /// </summary>
    private void TeachFromRegion()
    {
      if (this.ShapeModelCommand != null && this.DrawingItems.GrabbedImage != null && !HalconHelperMethods.IsRegionEmptyCheck(this.DrawingItems.Selection))
      {
        HalconHelperMethods.TeachShapeModelfromRegion(this.DrawingItems.Selection, this.ShapeModelCommand, this.DrawingItems);

        if (this.ShapeModelCommand.TeachedShapeModel == null)
        {
          this.ShapeModelCommand.TeachedRegion = null;
          this.Message = Resources.ShapeModel_TeachFromRegionError;
          this.MessageColor = Brushes.Red;
        }
        else
        {
          this.ShapeModelCommand.TeachedRegion = HOperatorSetHelpers.HObjectToByteArray(this.DrawingItems.Selection);
          this.Message = Resources.ShapeModel_TeachFromRegionSuccess;
          this.MessageColor = Brushes.Green;
        }
        this.OnPropertyChanged(nameof(this.VisibleIfShapeModelAvailable));
      }
    }

    public void SetOwner(Window w) => this._owner = w;

    public void ClearOwner() => this._owner = null;

    /// <summary>
    /// To Convert from slider value to percentage value.
    /// </summary>
    /// <param name="val">represents slider value.</param>
    /// <returns>return percentage value.</returns>
    private double ValueToPercentage(double val)
    {
      // Scale 1.25 becomes 125 percent.
      return ViewModelShapeModel.constantpercentage * val;
    }

    /// <summary>
    /// To Convert from percentage value to slider value.
    /// </summary>
    /// <param name="per">represents percentage value.</param>
    /// <returns>return slider value.</returns>
    private double PercentageToValue(double per)
    {
      return per / ViewModelShapeModel.constantpercentage;
    }

    #endregion

    #region IDisposable method implementation

    /// <summary>
    /// IDisposable method implementation to unsubscribe if event exist during dispose.
    /// </summary>
    public void Dispose()
    {
      // Only the subscription is released here; the model is not saved, unlike on Close.
      this._teachparamatereventhandler?.Dispose();
    }

    #endregion
  }
}
