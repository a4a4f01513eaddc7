/*
 * Holds the settings objects for the image processing steps: each class derives from
 * BaseImageProcessingCommand (Threshold from SimpleINotifyPropertyChangedImplementation) and has
 * only fields, properties and a ToString summary, with no processing of its own. Every setter
 * follows one pattern: it stores the value and calls OnPropertyChanged with the property's name
 * only when the value differs. Some setters also drop out-of-range values silently, so the old
 * value stays and no error is raised. ThresholdImageProcessingCommand is the one class with linked
 * state: the length of its Threshold list follows UseColorChannel, and its two flags Subtract and
 * UseCurrentlyRememberedRegion clear each other.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.Models
{
    // The settings of the image processing commands that a service runs, saves and clones. The class
    // names are the XML element names of saved programs and the keys of the command services.

    /// <summary>Selects one channel of a colour space (0 = all channels), optionally shown black and white.</summary>
    public class AccessChannelImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// The default colour space name; the setter accepts any string, including null, without
        /// checking it against known spaces.
        /// </summary>
        private string _colorSpace = "rgb";
        public string ColorSpace
        {
            get { return _colorSpace; }
            set { if (_colorSpace != value) { _colorSpace = value; OnPropertyChanged(nameof(ColorSpace)); } }
        }

        /// <summary>
        /// Stored without a range check, so a negative or too-large channel number is kept as
        /// given.
        /// </summary>
        private int _channelNr;
        public int ChannelNr
        {
            get { return _channelNr; }
            set { if (_channelNr != value) { _channelNr = value; OnPropertyChanged(nameof(ChannelNr)); } }
        }

        private bool _bwMode;
        public bool BWMode
        {
            get { return _bwMode; }
            set { if (_bwMode != value) { _bwMode = value; OnPropertyChanged(nameof(BWMode)); } }
        }

        /// <summary>
        /// A new instance prints "Color space=rgb, channel=0, black and white=False".
        /// </summary>
        public override string ToString() => string.Format("Color space={0}, channel={1}, black and white={2}", ColorSpace, ChannelNr, BWMode);
    }

    /// <summary>Edge-preserving smoothing of the image (anisotropic diffusion).</summary>
    public class AnisotropicDiffusionImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// These defaults apply until an edit or a saved program replaces them: weickert mode,
        /// contrast 5.0, theta 1.0 and ten iterations.
        /// </summary>
        private ENAnisotropicMode _mode = ENAnisotropicMode.weickert;
        public ENAnisotropicMode Mode
        {
            get { return _mode; }
            set { if (_mode != value) { _mode = value; OnPropertyChanged(nameof(Mode)); } }
        }

        private double _contrast = 5.0;
        public double Contrast
        {
            get { return _contrast; }
            // The strict check rejects zero, negatives and NaN (NaN > 0 is false). Setting
            // Contrast to 0 leaves 5.0 in place and raises no notification, and Theta below
            // follows the same rule.
            set { if (_contrast != value && value > 0) { _contrast = value; OnPropertyChanged(nameof(Contrast)); } }
        }

        private double _theta = 1.0;
        public double Theta
        {
            get { return _theta; }
            set { if (_theta != value && value > 0) { _theta = value; OnPropertyChanged(nameof(Theta)); } }
        }

        private int _iterations = 10;
        public int Iterations
        {
            get { return _iterations; }
            // Must be at least 1; a value of 0 is ignored silently and the previous count stays.
            set { if (_iterations != value && value >= 1) { _iterations = value; OnPropertyChanged(nameof(Iterations)); } }
        }

        /// <summary>
        /// Invariant culture keeps the decimal point on any machine. The defaults print
        /// "Mode=weickert, contrast=5, theta=1, iterations=10".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Mode={0}, contrast={1}, theta={2}, iterations={3}", Mode, Contrast, Theta, Iterations);
    }

    /// <summary>Reads a bar code (CodeType) or, with IsDataCode, a 2D data code (DataCodeType) in the current region.</summary>
    public class BarCodeOrDataCodeCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// Chooses which of the two type strings below is used; neither is cleared on a switch, so
        /// switching back finds the other value still set.
        /// </summary>
        private bool _isDataCode;
        public bool IsDataCode
        {
            get { return _isDataCode; }
            set { if (_isDataCode != value) { _isDataCode = value; OnPropertyChanged(nameof(IsDataCode)); } }
        }

        /// <summary>
        /// Has no default and stays null until set.
        /// </summary>
        private string _codeType;
        public string CodeType
        {
            get { return _codeType; }
            set { if (_codeType != value) { _codeType = value; OnPropertyChanged(nameof(CodeType)); } }
        }

        private string _dataCodeType;
        public string DataCodeType
        {
            get { return _dataCodeType; }
            set { if (_dataCodeType != value) { _dataCodeType = value; OnPropertyChanged(nameof(DataCodeType)); } }
        }

        /// <summary>Result of the last run; not saved.</summary>
        private string _scannedResultString;
        public string ScannedResultString
        {
            get { return _scannedResultString; }
            set { if (_scannedResultString != value) { _scannedResultString = value; OnPropertyChanged(nameof(ScannedResultString)); } }
        }

        /// <summary>
        /// Only the type of the active mode is shown. A null type prints as an empty value, for
        /// example "Bar code=", because string.Format writes null as an empty string.
        /// </summary>
        public override string ToString() => IsDataCode ? string.Format("Data code={0}", DataCodeType) : string.Format("Bar code={0}", CodeType);
    }

    /// <summary>Keeps the regions whose circularity (or rectangularity) is at least FromValue (0..1).</summary>
    public class CircularityorRectangularityImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// False selects rectangularity, as the ToString text shows.
        /// </summary>
        private bool _circularity;
        public bool Circularity
        {
            get { return _circularity; }
            set { if (_circularity != value) { _circularity = value; OnPropertyChanged(nameof(Circularity)); } }
        }

        private double _fromValue;
        public double FromValue
        {
            get { return _fromValue; }
            // The range 0..1 is inclusive; 1.5, -0.1 or NaN is dropped without error and the
            // previous value stays.
            set { if (_fromValue != value && value >= 0 && value <= 1) { _fromValue = value; OnPropertyChanged(nameof(FromValue)); } }
        }

        /// <summary>
        /// A new instance prints "Rectangularity from 0".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} from {1}", Circularity ? "Circularity" : "Rectangularity", FromValue);
    }

    /// <summary>Keeps the regions within the given distances of a point (Row, Col), or of the image centre; with Nearest only the closest one.</summary>
    public class ClosestRegionsToRowColumn : BaseImageProcessingCommand
    {
        /// <summary>
        /// When true, the image centre replaces Row/Col as the reference point, and ToString leaves
        /// Row and Col out.
        /// </summary>
        private bool _center;
        public bool Center
        {
            get { return _center; }
            set { if (_center != value) { _center = value; OnPropertyChanged(nameof(Center)); } }
        }

        /// <summary>
        /// Not part of ToString, so its state does not show in the summary text.
        /// </summary>
        private bool _centerRegion;
        public bool CenterRegion
        {
            get { return _centerRegion; }
            set { if (_centerRegion != value) { _centerRegion = value; OnPropertyChanged(nameof(CenterRegion)); } }
        }

        private bool _nearest;
        public bool Nearest
        {
            get { return _nearest; }
            set { if (_nearest != value) { _nearest = value; OnPropertyChanged(nameof(Nearest)); } }
        }

        /// <summary>
        /// The four distances have no range check. RowNegDist and RowPosDist print as -N/+N around
        /// the reference row, and ColNegDist and ColPosDist around the reference column.
        /// </summary>
        private int _rowNegDist;
        public int RowNegDist
        {
            get { return _rowNegDist; }
            set { if (_rowNegDist != value) { _rowNegDist = value; OnPropertyChanged(nameof(RowNegDist)); } }
        }

        private int _rowPosDist;
        public int RowPosDist
        {
            get { return _rowPosDist; }
            set { if (_rowPosDist != value) { _rowPosDist = value; OnPropertyChanged(nameof(RowPosDist)); } }
        }

        private int _colNegDist;
        public int ColNegDist
        {
            get { return _colNegDist; }
            set { if (_colNegDist != value) { _colNegDist = value; OnPropertyChanged(nameof(ColNegDist)); } }
        }

        private int _colPosDist;
        public int ColPosDist
        {
            get { return _colPosDist; }
            set { if (_colPosDist != value) { _colPosDist = value; OnPropertyChanged(nameof(ColPosDist)); } }
        }

        /// <summary>
        /// Row prints as Y and Col as X in the summary text.
        /// </summary>
        private int _row;
        public int Row
        {
            get { return _row; }
            set { if (_row != value) { _row = value; OnPropertyChanged(nameof(Row)); } }
        }

        private int _col;
        public int Col
        {
            get { return _col; }
            set { if (_col != value) { _col = value; OnPropertyChanged(nameof(Col)); } }
        }

        /// <summary>
        /// Row=100, Col=200, all distances 5 and Nearest false print "Closest to X=200, Y=100, rows
        /// -5/+5, columns -5/+5, nearest=False".
        /// </summary>
        public override string ToString() => Center
            ? string.Format("Closest to the image center, rows -{0}/+{1}, columns -{2}/+{3}, nearest={4}", RowNegDist, RowPosDist, ColNegDist, ColPosDist, Nearest)
            : string.Format("Closest to X={0}, Y={1}, rows -{2}/+{3}, columns -{4}/+{5}, nearest={6}", Col, Row, RowNegDist, RowPosDist, ColNegDist, ColPosDist, Nearest);
    }

    /// <summary>Reads text in the current region with deep-learning OCR.</summary>
    public class DeepOcrCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// Defaults to true, so a newly created step is on.
        /// </summary>
        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; OnPropertyChanged(nameof(Enabled)); } }
        }

        /// <summary>Text read by the last run.</summary>
        private string _ocrResult;
        public string OCRResult
        {
            get { return _ocrResult; }
            set { if (_ocrResult != value) { _ocrResult = value; OnPropertyChanged(nameof(OCRResult)); } }
        }

        /// <summary>
        /// Only Enabled is summarized; OCRResult does not appear in the text.
        /// </summary>
        public override string ToString() => string.Format("Deep OCR enabled={0}", Enabled);
    }

    /// <summary>Grows regions with a rectangle Width by Height or a circle of Diameter (StructElement).</summary>
    public class DilationImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// Starts at the enum's value 0. Only Rectangle uses Width and Height, and any other
        /// element uses Diameter, which is the choice the ToString below makes.
        /// </summary>
        private ENStructuringElements _structElement;
        public ENStructuringElements StructElement
        {
            get { return _structElement; }
            set { if (_structElement != value) { _structElement = value; OnPropertyChanged(nameof(StructElement)); } }
        }

        private double _width = 11.0;
        public double Width
        {
            get { return _width; }
            // Width, Height and Diameter share the inclusive range 0.5..511. A value of 0.4, 512
            // or NaN is ignored and the old value stays.
            set { if (_width != value && value >= 0.5 && value <= 511) { _width = value; OnPropertyChanged(nameof(Width)); } }
        }

        private double _height = 11.0;
        public double Height
        {
            get { return _height; }
            set { if (_height != value && value >= 0.5 && value <= 511) { _height = value; OnPropertyChanged(nameof(Height)); } }
        }

        private double _diameter = 3.5;
        public double Diameter
        {
            get { return _diameter; }
            set { if (_diameter != value && value >= 0.5 && value <= 511) { _diameter = value; OnPropertyChanged(nameof(Diameter)); } }
        }

        /// <summary>
        /// Off by default; it is printed first in the summary.
        /// </summary>
        private bool _useCurrentlyRememberedRegion;
        public bool UseCurrentlyRememberedRegion
        {
            get { return _useCurrentlyRememberedRegion; }
            set { if (_useCurrentlyRememberedRegion != value) { _useCurrentlyRememberedRegion = value; OnPropertyChanged(nameof(UseCurrentlyRememberedRegion)); } }
        }

        /// <summary>
        /// With Rectangle the defaults end in "width=11, height=11"; with any other element the
        /// text ends in "diameter=3.5".
        /// </summary>
        public override string ToString() => StructElement == ENStructuringElements.Rectangle
            ? string.Format(CultureInfo.InvariantCulture, "Use currently remembered region={0}, structuring element={1}, width={2}, height={3}", UseCurrentlyRememberedRegion, StructElement, Width, Height)
            : string.Format(CultureInfo.InvariantCulture, "Use currently remembered region={0}, structuring element={1}, diameter={2}", UseCurrentlyRememberedRegion, StructElement, Diameter);
    }

    /// <summary>Shrinks regions with a rectangle Width by Height or a circle of Diameter (StructElement).</summary>
    public class ErosionImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// Has the same defaults and the same 0.5..511 limits as the dilation step, without the
        /// remembered-region option.
        /// </summary>
        private ENStructuringElements _structElement;
        public ENStructuringElements StructElement
        {
            get { return _structElement; }
            set { if (_structElement != value) { _structElement = value; OnPropertyChanged(nameof(StructElement)); } }
        }

        private double _width = 11.0;
        public double Width
        {
            get { return _width; }
            set { if (_width != value && value >= 0.5 && value <= 511) { _width = value; OnPropertyChanged(nameof(Width)); } }
        }

        private double _height = 11.0;
        public double Height
        {
            get { return _height; }
            set { if (_height != value && value >= 0.5 && value <= 511) { _height = value; OnPropertyChanged(nameof(Height)); } }
        }

        private double _diameter = 3.5;
        public double Diameter
        {
            get { return _diameter; }
            set { if (_diameter != value && value >= 0.5 && value <= 511) { _diameter = value; OnPropertyChanged(nameof(Diameter)); } }
        }

        /// <summary>
        /// Invariant culture keeps values such as 3.5 printed with a point whatever the machine's
        /// language.
        /// </summary>
        public override string ToString() => StructElement == ENStructuringElements.Rectangle
            ? string.Format(CultureInfo.InvariantCulture, "Structuring element={0}, width={1}, height={2}", StructElement, Width, Height)
            : string.Format(CultureInfo.InvariantCulture, "Structuring element={0}, diameter={1}", StructElement, Diameter);
    }

    /// <summary>Finds edges by contrast with a shape model made from the current region and keeps the matches.</summary>
    public class EdgeFinderBasedonContrast : BaseImageProcessingCommand
    {
        /// <summary>
        /// No edge finder setting is range-checked; any value, including a negative one, is stored
        /// as given.
        /// </summary>
        private double _angleStart;
        public double AngleStart
        {
            get { return _angleStart; }
            set { if (_angleStart != value) { _angleStart = value; OnPropertyChanged(nameof(AngleStart)); } }
        }

        /// <summary>
        /// The default extent is 360, with a start of 0.
        /// </summary>
        private double _angleExtend = 360;
        public double AngleExtend
        {
            get { return _angleExtend; }
            set { if (_angleExtend != value) { _angleExtend = value; OnPropertyChanged(nameof(AngleExtend)); } }
        }

        /// <summary>
        /// The default scale range is 0.9 to 1.01.
        /// </summary>
        private double _scaleMin = 0.9;
        public double ScaleMin
        {
            get { return _scaleMin; }
            set { if (_scaleMin != value) { _scaleMin = value; OnPropertyChanged(nameof(ScaleMin)); } }
        }

        private double _scaleMax = 1.01;
        public double ScaleMax
        {
            get { return _scaleMax; }
            set { if (_scaleMax != value) { _scaleMax = value; OnPropertyChanged(nameof(ScaleMax)); } }
        }

        private double _contrast = 30;
        public double Contrast
        {
            get { return _contrast; }
            set { if (_contrast != value) { _contrast = value; OnPropertyChanged(nameof(Contrast)); } }
        }

        /// <summary>
        /// Defaults to one match.
        /// </summary>
        private int _nrMatches = 1;
        public int NrMatches
        {
            get { return _nrMatches; }
            set { if (_nrMatches != value) { _nrMatches = value; OnPropertyChanged(nameof(NrMatches)); } }
        }

        private double _maxOverlap = 0.5;
        public double MaxOverlap
        {
            get { return _maxOverlap; }
            set { if (_maxOverlap != value) { _maxOverlap = value; OnPropertyChanged(nameof(MaxOverlap)); } }
        }

        private ENSubPixel _subPixel = ENSubPixel.least_squares;
        public ENSubPixel SubPixel
        {
            get { return _subPixel; }
            set { if (_subPixel != value) { _subPixel = value; OnPropertyChanged(nameof(SubPixel)); } }
        }

        private double _greediness = 0.9;
        public double Greediness
        {
            get { return _greediness; }
            set { if (_greediness != value) { _greediness = value; OnPropertyChanged(nameof(Greediness)); } }
        }

        /// <summary>
        /// Subtract, ScaleMin, ScaleMax and Greediness are left out of the ToString summary.
        /// </summary>
        private bool _subtract;
        public bool Subtract
        {
            get { return _subtract; }
            set { if (_subtract != value) { _subtract = value; OnPropertyChanged(nameof(Subtract)); } }
        }

        /// <summary>
        /// The defaults print "Angle start=0, angle extend=360, contrast=30, matches=1, max
        /// overlap=0.5, subpixel=least_squares".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Angle start={0}, angle extend={1}, contrast={2}, matches={3}, max overlap={4}, subpixel={5}",
            AngleStart, AngleExtend, Contrast, NrMatches, MaxOverlap, SubPixel);
    }

    /// <summary>Fills the holes of regions whose Feature lies between Min and Max; with FillWithShape the holes' shape is filled.</summary>
    public class FillUpShapeImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// When false, ToString prints only "Fill up", and Feature, Min and Max are not shown.
        /// </summary>
        private bool _fillWithShape;
        public bool FillWithShape
        {
            get { return _fillWithShape; }
            set { if (_fillWithShape != value) { _fillWithShape = value; OnPropertyChanged(nameof(FillWithShape)); } }
        }

        private ENFeatures _feature = ENFeatures.area;
        public ENFeatures Feature
        {
            get { return _feature; }
            set { if (_feature != value) { _feature = value; OnPropertyChanged(nameof(Feature)); } }
        }

        /// <summary>
        /// Min and Max are not checked against each other, so Min may be set above Max. The
        /// defaults cover 1 to 100.
        /// </summary>
        private double _min = 1;
        public double Min
        {
            get { return _min; }
            set { if (_min != value) { _min = value; OnPropertyChanged(nameof(Min)); } }
        }

        private double _max = 100;
        public double Max
        {
            get { return _max; }
            set { if (_max != value) { _max = value; OnPropertyChanged(nameof(Max)); } }
        }

        /// <summary>
        /// With FillWithShape on, the defaults print "Fill up shape, area from 1 to 100".
        /// </summary>
        public override string ToString() => FillWithShape
            ? string.Format(CultureInfo.InvariantCulture, "Fill up shape, {0} from {1} to {2}", Feature, Min, Max)
            : "Fill up";
    }

    /// <summary>Smooths the image with Filter and strength Alpha (0.01..50).</summary>
    public class SmoothenImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// These bounds are used by the Alpha setter; values outside them are ignored.
        /// </summary>
        private const double MinimumAlpha = 0.01;
        private const double MaximumAlpha = 50.0;

        private ENSmoothFilters _filter = ENSmoothFilters.deriche2;
        public ENSmoothFilters Filter
        {
            get { return _filter; }
            set { if (_filter != value) { _filter = value; OnPropertyChanged(nameof(Filter)); } }
        }

        /// <summary>
        /// Setting 0.005 or 60 leaves 0.5 in place, while 50 is accepted because the bounds are
        /// inclusive.
        /// </summary>
        private double _alpha = 0.5;
        public double Alpha
        {
            get { return _alpha; }
            set { if (_alpha != value && value >= MinimumAlpha && value <= MaximumAlpha) { _alpha = value; OnPropertyChanged(nameof(Alpha)); } }
        }

        /// <summary>
        /// The defaults print "Filter=deriche2, alpha=0.5".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Filter={0}, alpha={1}", Filter, Alpha);
    }

    /// <summary>One grey-value threshold: fixed (Threshold1..Threshold2) or automatic.</summary>
    public class Threshold : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// When true, ToString shows ThresholdMode and leaves out Threshold1, Threshold2 and
        /// ThresholdRange.
        /// </summary>
        private bool _autoThreshold;
        public bool AutoThreshold
        {
            get { return _autoThreshold; }
            set { if (_autoThreshold != value) { _autoThreshold = value; OnPropertyChanged(nameof(AutoThreshold)); } }
        }

        private ENThresholdMode _thresholdMode;
        public ENThresholdMode ThresholdMode
        {
            get { return _thresholdMode; }
            set { if (_thresholdMode != value) { _thresholdMode = value; OnPropertyChanged(nameof(ThresholdMode)); } }
        }

        private ENThresholdRange _thresholdRange;
        public ENThresholdRange ThresholdRange
        {
            get { return _thresholdRange; }
            set { if (_thresholdRange != value) { _thresholdRange = value; OnPropertyChanged(nameof(ThresholdRange)); } }
        }

        /// <summary>
        /// Threshold1 and Threshold2 have no range check and no order check; both start at 0.
        /// </summary>
        private int _threshold1;
        public int Threshold1
        {
            get { return _threshold1; }
            set { if (_threshold1 != value) { _threshold1 = value; OnPropertyChanged(nameof(Threshold1)); } }
        }

        private int _threshold2;
        public int Threshold2
        {
            get { return _threshold2; }
            set { if (_threshold2 != value) { _threshold2 = value; OnPropertyChanged(nameof(Threshold2)); } }
        }

        public override string ToString() => AutoThreshold
            ? string.Format("Auto threshold, mode={0}", ThresholdMode)
            : string.Format("Threshold from {0} to {1}, range={2}", Threshold1, Threshold2, ThresholdRange);
    }

    /// <summary>
    /// Thresholds the grey image, or with UseColorChannel the three channels of ColorSpace (one
    /// threshold each). Subtract and UseCurrentlyRememberedRegion exclude each other.
    /// </summary>
    public class ThresholdImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// The backing list; only the setter replaces it, and every other change is made to the
        /// list in place.
        /// </summary>
        private ObservableCollection<Threshold> _thresholds = new ObservableCollection<Threshold>();

        /// <summary>Never empty: a default threshold is added when the list is read empty.</summary>
        public ObservableCollection<Threshold> Thresholds
        {
            // Reading the property can change state: an empty list first gets one default
            // Threshold. Callers, including ToString and the UseColorChannel setter, therefore
            // always see at least one entry, even after an outside Clear.
            get
            {
                if (_thresholds.Count == 0)
                    _thresholds.Add(new Threshold());
                return _thresholds;
            }
            // A null or empty list is ignored and the current one is kept. A non-empty list is
            // taken as is, whatever its count; the count is only adjusted when UseColorChannel
            // changes.
            set { if (value != null && value.Count > 0) { _thresholds = value; OnPropertyChanged(nameof(Thresholds)); } }
        }

        /// <summary>
        /// Starts true, so a new step has Subtract on and UseCurrentlyRememberedRegion off.
        /// </summary>
        private bool _subtract = true;
        public bool Subtract
        {
            get { return _subtract; }
            set
            {
                if (_subtract != value)
                {
                    // Setting true clears UseCurrentlyRememberedRegion through its setter. That
                    // setter clears Subtract only when it is given true, so the calls stop after
                    // one step. Both flags may still be false at the same time.
                    _subtract = value;
                    if (value)
                        UseCurrentlyRememberedRegion = false;
                    OnPropertyChanged(nameof(Subtract));
                }
            }
        }

        private bool _useCurrentlyRememberedRegion;
        public bool UseCurrentlyRememberedRegion
        {
            get { return _useCurrentlyRememberedRegion; }
            set
            {
                if (_useCurrentlyRememberedRegion != value)
                {
                    // This is the mirror case: turning this flag on clears Subtract through its
                    // setter, which touches this flag only when given true, so the calls do not
                    // loop.
                    _useCurrentlyRememberedRegion = value;
                    if (value)
                        Subtract = false;
                    OnPropertyChanged(nameof(UseCurrentlyRememberedRegion));
                }
            }
        }

        private bool _useColorChannel;
        public bool UseColorChannel
        {
            get { return _useColorChannel; }
            set
            {
                if (_useColorChannel != value)
                {
                    // Thresholds is read through its getter, so an empty list gains a default
                    // entry first. Going from 1 entry to colour mode, the remove loop does nothing
                    // and the add loop appends two new Thresholds; going back, entries are removed
                    // from the end, so the first threshold survives both ways.
                    _useColorChannel = value;
                    // Grey mode keeps one threshold, colour mode one per channel (three).
                    while (Thresholds.Count > (value ? 3 : 1))
                        Thresholds.RemoveAt(Thresholds.Count - 1);
                    while (Thresholds.Count < (value ? 3 : 1))
                        Thresholds.Add(new Threshold());
                    // Only UseColorChannel is notified here; the ObservableCollection raises its
                    // own CollectionChanged event for each add and remove above.
                    OnPropertyChanged(nameof(UseColorChannel));
                }
            }
        }

        private string _colorSpace = "rgb";
        public string ColorSpace
        {
            get { return _colorSpace; }
            set { if (_colorSpace != value) { _colorSpace = value; OnPropertyChanged(nameof(ColorSpace)); } }
        }

        /// <summary>
        /// This calls the Thresholds getter, so printing a step with an empty list adds a default
        /// threshold. Each threshold is formatted by its own ToString, and the results are joined
        /// with "; ".
        /// </summary>
        public override string ToString() => string.Format("Thresholds: {0}, subtract={1}, color channels={2} ({3})",
            string.Join("; ", System.Linq.Enumerable.Select(Thresholds, t => t.ToString())), Subtract, UseColorChannel, ColorSpace);
    }

    /// <summary>Replaces regions by a shape (Shape); with FullSelection the union of all regions is transformed.</summary>
    public class TransformRegionImageProcessingCommand : BaseImageProcessingCommand
    {
        /// <summary>
        /// By default the outer_circle shape is applied to the full selection.
        /// </summary>
        private ENShapeTypes _shape = ENShapeTypes.outer_circle;
        public ENShapeTypes Shape
        {
            get { return _shape; }
            set { if (_shape != value) { _shape = value; OnPropertyChanged(nameof(Shape)); } }
        }

        private bool _fullSelection = true;
        public bool FullSelection
        {
            get { return _fullSelection; }
            set { if (_fullSelection != value) { _fullSelection = value; OnPropertyChanged(nameof(FullSelection)); } }
        }

        /// <summary>
        /// The defaults print "Shape=outer_circle, full selection=True".
        /// </summary>
        public override string ToString() => string.Format("Shape={0}, full selection={1}", Shape, FullSelection);
    }
}
