/*
 * Wraps one AOI measurement as an overlay rectangle on the sample picture. The constructor copies
 * the position, size and angle from the measurement and builds one result view model per test
 * result. The measurement counts as failed if any of those results fails. The size is scaled by
 * the shared overview's SizeFactor, and a handler on the overview's PropertyChanged rescales the
 * rectangle and refreshes the border brush when the overview's settings change. The overview calls
 * ChangedPercentage and GetMeasurementAOI to find edited percentages and write them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.AOIOverView.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AOIOverView.ViewModels
{
    public class ViewModelAOIMeasurement : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Stays null when any constructor argument is null; in that case every property keeps its
        /// default and AOIMeasurementResults stays empty.
        /// </summary>
        private readonly IMeasurementAOI _measurementAOI;
        private readonly IContainAOIOverviewInformation _aoiOverviewInformation;

        private int _sequenceNr;
        public int SequenceNr
        {
            get { return _sequenceNr; }
            set
            {
                // Raising PropertyChanged only on an actual change keeps bindings from refreshing
                // when the same value is assigned again.
                if (_sequenceNr != value)
                {
                    _sequenceNr = value;
                    OnPropertyChanged("SequenceNr");
                }
            }
        }

        private int _sampleNr;
        public int SampleNr
        {
            get { return _sampleNr; }
            set
            {
                if (_sampleNr != value)
                {
                    _sampleNr = value;
                    OnPropertyChanged("SampleNr");
                }
            }
        }

        private double _pixelRow;
        public double PixelRow
        {
            get { return _pixelRow; }
            set
            {
                if (_pixelRow != value)
                {
                    _pixelRow = value;
                    OnPropertyChanged("PixelRow");
                }
            }
        }

        private double _pixelCol;
        public double PixelCol
        {
            get { return _pixelCol; }
            set
            {
                if (_pixelCol != value)
                {
                    _pixelCol = value;
                    OnPropertyChanged("PixelCol");
                }
            }
        }

        /// <summary>
        /// Set in SetMeasurement as the row times the measurement's PixelSizeY, e.g. row 200 with a
        /// pixel size of 0.5 gives 100.
        /// </summary>
        private double _distanceRow;
        public double DistanceRow
        {
            get { return _distanceRow; }
            set
            {
                if (_distanceRow != value)
                {
                    _distanceRow = value;
                    OnPropertyChanged("DistanceRow");
                }
            }
        }

        private double _distanceCol;
        public double DistanceCol
        {
            get { return _distanceCol; }
            set
            {
                if (_distanceCol != value)
                {
                    _distanceCol = value;
                    OnPropertyChanged("DistanceCol");
                }
            }
        }

        public double CenterX
        {
            get
            {
                return Width / 2.0;
            }
        }

        public double CenterY
        {
            get
            {
                return Height / 2.0;
            }
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");

                    // taking the center of the rectangle, so the rectangle is centered around the middle
                    OnPropertyChanged("CenterX");
                    // Thickness is computed from Width, so bindings on it must be told to re-read
                    // it when Width changes.
                    OnPropertyChanged("Thickness");
                }
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");

                    // taking the center of the rectangle, so the rectangle is centered around the middle
                    OnPropertyChanged("CenterY");
                    OnPropertyChanged("Thickness");
                }
            }
        }

        private double _angle;
        public double Angle
        {
            get { return _angle; }
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// The left edge is PixelCol minus half the width and the top edge is PixelRow minus half
        /// the height. For example, PixelCol 100 and Width 40 give Left 80, which puts the
        /// rectangle's center on the measured pixel. Each component passes through
        /// ValidateThicknessComponent before use.
        /// </summary>
        public Thickness Thickness
        {
            get
            {

                Thickness thickness = new Thickness
                {
                    Left = WpfControlExtensions.ValidateThicknessComponent(PixelCol - 0.5 * Width),
                    Top = WpfControlExtensions.ValidateThicknessComponent(PixelRow - 0.5 * Height)
                };

                return thickness;
            }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }
        
        /// <summary>
        /// This is a plain List, so adding items raises no collection-change notification; it is
        /// filled only in SetMeasurement.
        /// </summary>
        public List<ViewModelAOIMeasurementResult> AOIMeasurementResults { get; } = new List<ViewModelAOIMeasurementResult>();

        public string PixelColString
        {
            // A new formatter is created on each read, and the value is formatted with whatever
            // culture UnitCurrentTestResultPreset holds at that moment.
            get { return new FormatterADCToUserPreference().Convert(PixelCol, typeof(string), null, UnitCurrentTestResultPreset.Culture).ToString(); }
        }

        public string PixelRowString
        {
            get { return new FormatterADCToUserPreference().Convert(PixelRow, typeof(string), null, UnitCurrentTestResultPreset.Culture).ToString(); }
        }

        private bool _fail;
        public bool Fail
        {
            get { return _fail; }
            set
            {
                if (_fail != value)
                {
                    _fail = value;
                    OnPropertyChanged("Fail");
                    // The border brush is derived from Fail, so it must be re-read whenever Fail
                    // changes.
                    OnPropertyChanged("PassFailBorderBrush");
                }
            }
        }

        public System.Windows.Media.Brush PassFailBorderBrush
        {
            get
            {
                // Picks the pass or fail brush from the shared overview, so a colour changed there
                // applies to every measurement.
                return (!Fail) ? _aoiOverviewInformation.BorderBrushPassColor : _aoiOverviewInformation.BorderBrushFailColor;
            }
        }

        /// <summary>
        /// The overview reference is stored before the null check. If any argument is null, the
        /// instance is left with no measurement and no results.
        /// </summary>
        public ViewModelAOIMeasurement(IContainAOIOverviewInformation aoiOverviewInformation, IMeasurementAOI measurement, IMethodAOI method, User user)
        {
            _aoiOverviewInformation = aoiOverviewInformation;
            if (aoiOverviewInformation == null || measurement == null || method == null || user == null) return;

            _measurementAOI = measurement;
            SetMeasurement(aoiOverviewInformation, method, user);
        }

        private void SetMeasurement(IContainAOIOverviewInformation aoiOverviewInformation, IMethodAOI method, User user)
        {
            if (_measurementAOI == null || aoiOverviewInformation == null) return;

            SequenceNr = _measurementAOI.SequenceNr;
            SampleNr = _measurementAOI.SampleNr;
            PixelCol = _measurementAOI.Col;
            PixelRow = _measurementAOI.Row;
            DistanceCol = _measurementAOI.Col * _measurementAOI.PixelSizeX;
            DistanceRow = _measurementAOI.Row * _measurementAOI.PixelSizeY;

            // This must run after the position fields are set, because it reads the stored
            // measurement's width, height and angle.
            SetAreaSizes(aoiOverviewInformation, method);

            // If TestResults holds two results of the same type, both view models show the first
            // one's value, because the result view model looks up its value by type.
            AOIMeasurementResults.Clear();

            // Fail starts out false, and any single failing result sets it to true; a passing
            // result never clears it again.
            Fail = false;
            foreach (ITestResult tr in _measurementAOI.TestResults)
            {
                ViewModelAOIMeasurementResult vmaoimr = new ViewModelAOIMeasurementResult(user, tr.TestResultType, _measurementAOI, aoiOverviewInformation, method);
                if (vmaoimr.Fail) Fail = true;
                AOIMeasurementResults.Add(vmaoimr);
            }

            // The anonymous handler keeps this instance reachable from the overview for as long as
            // the overview lives; nothing in this class removes it.
            aoiOverviewInformation.PropertyChanged += delegate (object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "SizeFactor") SetAreaSizes(aoiOverviewInformation, method);
                if (e.PropertyName == "BorderBrushPassColor") OnPropertyChanged("PassFailBorderBrush");
                if (e.PropertyName == "BorderBrushFailColor") OnPropertyChanged("PassFailBorderBrush");
            };
        }

        /// <summary>
        /// Width and height are the measurement's size times SizeFactor; for example, a factor of
        /// 1.5 turns 20 into 30. Percentage methods are drawn unrotated, and other methods are
        /// drawn at the negated measurement angle.
        /// </summary>
        private void SetAreaSizes(IContainAOIOverviewInformation aoiOverviewInformation, IMethodAOI method)
        {
            Width = aoiOverviewInformation.SizeFactor * _measurementAOI.Width;
            Height = aoiOverviewInformation.SizeFactor * _measurementAOI.Height;
            if (method.Percentage)
            {
                Angle = 0.0;
            }
            else
            {
                Angle = -1.0 * _measurementAOI.Angle;
            }

            // A zero side takes the other side's value, so a width of 0 with a height of 30
            // becomes a 30 by 30 square. Width is checked first, so if both sides are zero, both
            // stay zero.
            if (Width == 0)
            {
                Width = Height;

            }

            if (Height == 0)
            {
                Height = Width;
            }
        }

        /// <summary>
        /// Returns true only when both a Percentage result view model and a Percentage test result
        /// exist and their values differ. The comparison is exact on doubles, so 12.5 edited to
        /// 12.50001 counts as changed.
        /// </summary>
        public bool ChangedPercentage()
        {
            ViewModelAOIMeasurementResult vmmr = AOIMeasurementResults.FirstOrDefault(a => a.ResultType == TestResultType.Percentage);
            ITestResult tr = _measurementAOI.TestResults.FirstOrDefault(t => t.TestResultType == TestResultType.Percentage);
            if (vmmr != null && tr != null && tr.Value != vmmr.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the constructor returned early because of a null argument.
        /// </summary>
        public IMeasurementAOI GetMeasurementAOI()
        {
            return _measurementAOI;
        }
    }
}
