/*
 * Wraps one measurement record for the grading overview and exposes its result code, percentage,
 * pictures and results to WPF bindings. Getters that depend on the result code first call
 * GradingCheck, which looks up the record's ResultcodeIndex in the parent's Resultcodes and caches
 * the match in _rcod. Picture getters choose what to show from the parent's ViewOption and set the
 * matching visibility properties as a side effect, so reading a binding also updates what is
 * visible. The constructor builds one ViewModelResult per measurement result and subscribes to the
 * parent's ViewOption changes to refresh the view flags and pictures. Setting ResultcodeIndex
 * writes to the record and raises notifications for every property that depends on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using WELRORA.Wpf.MVVM;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.GradingOverview.Models;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.View;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WELRORA.GradingOverview.ViewModels
{
    public class ViewModelGradingInfo : ViewModelBase
    {
        /// <summary>
        /// Record whose grading is shown and edited; when null, most getters fall back to null, 0
        /// or the enabled icon.
        /// </summary>
        private ISPCMeasurementData _measRecordForGrading { get; set; }
        /// <summary>
        /// Optional second record, used only to append its pictures to the list that
        /// MeasurementPicture indexes.
        /// </summary>
        private ISPCMeasurementData _measRecordNoGrading;
        /// <summary>
        /// Result code matching the record's ResultcodeIndex, refreshed by GradingCheck; null when
        /// there is no record, no index or no matching code.
        /// </summary>
        private ISPCResultcode _rcod;
        /// <summary>
        /// Parent view model supplying ViewOption, Resultcodes, ResultcodeGroups, CurrentUser and
        /// the picture directory.
        /// </summary>
        private ViewModelGradingOverview _viewModelGradingOverview;

        /// <summary>
        /// Null when no results were added.
        /// </summary>
        public ViewModelResult FirstMeasurementResult => MeasurementResults.FirstOrDefault();
        /// <summary>
        /// Raises no change notification; the new record's pictures appear the next time
        /// MeasurementPicture is re-read, for example after a ViewOption change.
        /// </summary>
        public void SetMeasRecordNoGrading(ISPCMeasurementData noGradingMeasurement)
        {
            _measRecordNoGrading = noGradingMeasurement;
        }
        public ViewModelResult SecondMeasurementResult
        {
            get
            {
                if (MeasurementResults.Count >= 2 && MeasurementResults[1] != null)
                {
                    return MeasurementResults[1];
                }
                return null;
            }
        }
        public ViewModelResult ThirdMeasurementResult
        {
            get
            {
                if (MeasurementResults.Count >= 3 && MeasurementResults[2] != null)
                {
                    return MeasurementResults[2];
                }
                return null;
            }
        }
        /// <summary>
        /// Needs at least three entries, so with exactly two results this returns null even though
        /// index 0 exists; with five results it returns index 3.
        /// </summary>
        public ViewModelResult SecondToLastMeasurementResult
        {
            get
            {
                if (MeasurementResults.Count >= 3 && MeasurementResults[MeasurementResults.Count - 2] != null)
                {
                    return MeasurementResults[MeasurementResults.Count - 2];
                }
                return null;
            }
        }
        /// <summary>
        /// Also needs three entries; with four results it returns index 3.
        /// </summary>
        public ViewModelResult LastMeasurementResult
        {
            get
            {
                if (MeasurementResults.Count >= 3 && MeasurementResults[MeasurementResults.Count - 1] != null)
                {
                    return MeasurementResults[MeasurementResults.Count - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Filled only in the constructor; the list raises no change notifications.
        /// </summary>
        public List<ViewModelResult> MeasurementResults { get; } = new List<ViewModelResult>();

        private Visibility _percentageVisible = Visibility.Collapsed;


        /// <summary>
        /// Reading this also sets PercentageVisible, so the percentage field is shown only while
        /// the resolved code has UsePercentage true.
        /// </summary>
        public byte? Percentage
        {
            get
            {
                GradingCheck();
                if (_measRecordForGrading is null || _rcod == null || _viewModelGradingOverview == null)
                {
                    PercentageVisible = Visibility.Collapsed;
                    return null;
                }
                else
                {
                    if (_rcod.UsePercentage == true)
                    {
                        PercentageVisible = Visibility.Visible;
                        return _measRecordForGrading.ResultcodePercentage;
                    }
                    else
                    {
                        PercentageVisible = Visibility.Collapsed;
                        return null;
                    }
                }
            }
            set
            {
                if (_measRecordForGrading is not null)
                {
                    // Compares as int? so a change between null and a number is detected; writing
                    // the stored value again, such as 50 over 50, raises nothing. With no record
                    // the setter does nothing.
                    if ((int?)_measRecordForGrading.ResultcodePercentage != (int?)value)
                    {
                        _measRecordForGrading.ResultcodePercentage = value;
                        OnPropertyChanged("Percentage");
                    }
                }
            }
        }
        public Visibility PercentageVisible
        {
            get
            {
                return _percentageVisible;
            }
            set
            {
                if (_percentageVisible != value)
                {
                    _percentageVisible = value;
                    OnPropertyChanged("PercentageVisible");
                }
            }
        }

        private Visibility _measurementImageVisible = Visibility.Collapsed;


        public Visibility MeasurementImageVisible
        {
            get
            {
                return _measurementImageVisible;
            }
            set
            {
                if (_measurementImageVisible != value)
                {
                    _measurementImageVisible = value;
                    OnPropertyChanged("MeasurementImageVisible");
                }
            }
        }

        /// <summary>
        /// The numeric value of ViewOption, when below 8, is an index into a combined list: first
        /// the record's files matching the no-autograding pattern, then the second record's files
        /// matching the normal pattern. For example, ViewOption 2 with one own picture and three
        /// from the second record returns the second record's second file.
        /// </summary>
        public string MeasurementPicture
        {
            get
            {
                if (_measRecordForGrading != null && _viewModelGradingOverview != null)
                {
                    if ((int)_viewModelGradingOverview.ViewOption < 8)
                    {
                        int pictureIndex = (int)_viewModelGradingOverview.ViewOption;
                        var applicationDir = _viewModelGradingOverview.GetApplicationDirectories();

                        // when images available
                        List<string> pictures = new();

                        // Directory.GetFiles throws when PictureDir does not exist; file order is
                        // whatever the file system returns.
                        var res = Directory.GetFiles(applicationDir.PictureDir, BaseMeasurement.MeasurementPicturesPatternNoAutoGrading(_measRecordForGrading.SampleNr, _measRecordForGrading.MeasurementNr));
                        if (res is not null && res.Length > 0)
                        {
                            pictures.AddRange(res);
                        }

                        if (_measRecordNoGrading is not null)
                        {
                            var res2 = Directory.GetFiles(applicationDir.PictureDir, BaseMeasurement.MeasurementPicturesPattern(_measRecordNoGrading.SampleNr, _measRecordNoGrading.MeasurementNr));
                            if (res2 is not null && res2.Length > 0)
                            {
                                pictures.AddRange(res2);
                            }
                        }

                        // An index past the end of the list falls through to the collapsed result
                        // below.
                        if (pictures.Count > pictureIndex)
                        {
                            MeasurementImageVisible = Visibility.Visible;
                            return pictures[pictureIndex];
                        }
                    }
                }
                MeasurementImageVisible = Visibility.Collapsed;
                return null;
            }
        }

        private Visibility _gradingImageVisible = Visibility.Collapsed;

        public Visibility GradingImageVisible
        {
            get
            {
                return _gradingImageVisible;
            }
            set
            {
                if (_gradingImageVisible != value)
                {
                    _gradingImageVisible = value;
                    OnPropertyChanged("GradingImageVisible");
                }
            }
        }

        /// <summary>
        /// Shown only for the GradingPicture option; the image is looked up by the code's group and
        /// code number, and a null image collapses the view.
        /// </summary>
        public BitmapImage GradingPicture
        {
            get
            {
                if (_viewModelGradingOverview != null && _viewModelGradingOverview.ViewOption == ENGradingViewOptions.GradingPicture && _measRecordForGrading != null)
                {
                    GradingCheck();
                    if (_rcod != null)
                    {
                        BitmapImage gradingPicture = ResultCode.GetResultcodeImage(_rcod.GroupNr, _rcod.CodeNr);
                        if (gradingPicture != null)
                        {
                            GradingImageVisible = Visibility.Visible;
                            return gradingPicture;
                        }
                    }
                }
                GradingImageVisible = Visibility.Collapsed;
                return null;
            }
        }

       
        /// <summary>
        /// Visibility flags for the autograding picture, for its no-picture state and for the
        /// operator-assist marker; each setter raises a notification only on change.
        /// </summary>
        private Visibility _autoGradingImageVisible = Visibility.Collapsed;
        private Visibility _autoGradingImageVisibleNoPicture = Visibility.Collapsed;
        private Visibility _opperatorAssistVisible = Visibility.Collapsed;

        public Visibility AutoGradingImageVisible
        {
            get
            {
                return _autoGradingImageVisible;
            }
            set
            {
                if (_autoGradingImageVisible != value)
                {
                    _autoGradingImageVisible = value;
                    OnPropertyChanged("AutoGradingImageVisible");
                }
            }
        }

        public Visibility AutoGradingImageVisibleNoPicture
        {
            get
            {
                return _autoGradingImageVisibleNoPicture;
            }
            set
            {
                if (_autoGradingImageVisibleNoPicture != value)
                {
                    _autoGradingImageVisibleNoPicture = value;
                    OnPropertyChanged("AutoGradingImageVisibleNoPicture");
                }
            }
        }

        public Visibility OpperatorAssistVisible
        {
            get
            {
                return _opperatorAssistVisible;
            }
            set
            {
                if (_opperatorAssistVisible != value)
                {
                    _opperatorAssistVisible = value;
                    OnPropertyChanged("OpperatorAssistVisible");
                }
            }
        }

        /// <summary>
        /// Returns 0 when there is no record.
        /// </summary>
        public int SampleNr
        {
            get
            {
                if (_measRecordForGrading is not null)
                {
                    return _measRecordForGrading.SampleNr;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Taken from the record's MeasurementNr.
        /// </summary>
        public int SequenceNr
        {
            get
            {
                if (_measRecordForGrading is not null)
                {
                    return _measRecordForGrading.MeasurementNr;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Only records that implement ISPCMeasurement expose a sample; any other implementation
        /// gives null.
        /// </summary>
        public ISPCSampleData Sample
        {
            get
            {
                if (_measRecordForGrading is ISPCMeasurement meas)
                {
                    return meas.Sample;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Code number of the resolved result code, not the stored ResultcodeIndex.
        /// </summary>
        public byte? ResultcodeNr
        {
            get
            {
                GradingCheck();
                if (_measRecordForGrading is null || _rcod == null)
                {
                    return null;
                }
                else
                {
                    return _rcod.CodeNr;
                }
            }
        }
        public int? GroupNr
        {
            get
            {
                GradingCheck();
                if (_measRecordForGrading is null || _rcod == null)
                {
                    return null;
                }
                else
                {
                    return _rcod.GroupNr;
                }
            }
        }

        /// <summary>
        /// Relative resource paths; the enabled icon is also used when there is no record.
        /// </summary>
        public string MeasurementDisabledEnabledImageName
        {
            get
            {
                if (_measRecordForGrading != null)
                {
                    if (_measRecordForGrading.Disabled)
                    {
                        return "..\\Resources\\disable.png";
                    }
                    else
                    {
                        return "..\\Resources\\enable.png";
                    }
                }
                return "..\\Resources\\enable.png";
            }
        }

        public IMethod MeasurementMethod { get; private set; }

        /// <summary>
        /// The setter writes the index first, so that GradingCheck resolves the new code before
        /// deciding whether to clear Percentage. If the new index matches no code, _rcod becomes
        /// null and Percentage is left as it is. The notification names are strings and must match
        /// the property names exactly, including ReultcodeGroupName.
        /// </summary>
        public long? ResultcodeIndex
        {
            get => _measRecordForGrading?.ResultcodeIndex;
            set
            {
                if (_measRecordForGrading is not null && _measRecordForGrading.ResultcodeIndex != value)
                {
                    _measRecordForGrading.ResultcodeIndex = value;
                    GradingCheck();
                    if (_rcod != null)
                    {
                        if (_rcod.UsePercentage == false)
                        {
                            Percentage = null; //clear Percentage because Percentage is not used
                        }
                    }
                    OnPropertyChanged("ResultcodeIndex");
                    OnPropertyChanged("ResultcodeNr");
                    OnPropertyChanged("Percentage");
                    OnPropertyChanged("GroupNr");
                    OnPropertyChanged("ReultcodeGroupName");
                    OnPropertyChanged("ResultcodeDescription");
                    OnPropertyChanged("GradingPicture");
                    OnPropertyChanged("MeasurementDisabledEnabledImageName");
                }
            }
        }
        /// <summary>
        /// The Where result assigned in the constructor is deferred, so each enumeration re-reads
        /// the parent's Resultcodes and the current _rcod group.
        /// </summary>
        public IEnumerable<ISPCResultcode> MeasurementGradings { get; private set; }

        public string ResultcodeDescription
        {
            get
            {
                GradingCheck();
                if (_measRecordForGrading is null || _rcod == null)
                {
                    return null;
                }
                else
                {
                    return _rcod.CodeName;
                }
            }
        }

        /// <summary>
        /// True whenever the record has a non-null Remark.
        /// </summary>
        public bool OpperatorAssist
        {
            get
            {
                return _measRecordForGrading.Remark != null;
            }
        }

        public ICommand ViewImageCommand { get; private set; }

        /// <summary>
        /// The fields are assigned before CheckResultsViewOption and GradingCheck run, because both
        /// read them.
        /// </summary>
        public ViewModelGradingInfo(ISPCMeasurementData meas, IMethod method, ViewModelGradingOverview parent)
        {
            _measRecordForGrading = meas;
            _viewModelGradingOverview = parent;
            MeasurementGradings = new List<ISPCResultcode>();
            MeasurementMethod = method;

            CheckResultsViewOption();
            InitCommands();

            // Results, the grading list and the ViewOption subscription are set up only when a
            // parent is given.
            if (_viewModelGradingOverview != null)
            {
                var currentUser = _viewModelGradingOverview.CurrentUser;
                var results = _measRecordForGrading.SPCMeasurementResults;
                if (results is not null && results.Count > 0)
                {
                    foreach (var res in results)
                    {
                        MeasurementResults.Add(new ViewModelResult(res, currentUser, method));
                    }
                }

                GradingCheck();
                if (_rcod != null && _viewModelGradingOverview.Resultcodes != null)
                {
                    MeasurementGradings = _viewModelGradingOverview.Resultcodes.Where(r => r.GroupNr == _rcod.GroupNr);
                }

                this._viewModelGradingOverview.PropertyChanged += (s, e) =>
                {
                    // Only ViewOption changes matter. Raising the picture properties makes their
                    // getters run again, which also updates their visibility flags.
                    if (e.PropertyName == nameof(_viewModelGradingOverview.ViewOption))
                    {
                        CheckResultsViewOption();
                        OnPropertyChanged("MeasurementPicture");
                        OnPropertyChanged("GradingPicture");
                        OnPropertyChanged("AutogradingPicture");
                    }
                };
            }
            // Evaluated once at construction; the flag is not updated if Remark changes later.
            if (OpperatorAssist == true)
            {
                OpperatorAssistVisible = Visibility.Visible;
            }
        }

        public override void InitCommands()
        {
            // ViewImage() runs once here to produce the action the command invokes.
            ViewImageCommand = new DelegateCommand(ViewImage(), $"{nameof(ViewModelGradingInfo)}.{nameof(ViewImage)}", true);
        }

        private Action<object> ViewImage()
        {
            return x =>
            {
                // Only a string command parameter, taken as the image path, opens the viewer; any
                // other parameter is ignored.
                if (x is string imageName)
                {
                    // Tracking the parent window here is essential to open the dialog window in the correct virtual desktop.
                    // Sometimes this is noticable in VMWare where faster redrawing is done when another virtual display opens.
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowImageViewer()
                    {
                        DataContext = imageName
                    });
                }
            };

        }
        /// <summary>
        /// Looks up the group whose GroupNr matches the resolved code in the parent's
        /// ResultcodeGroups; returns null when the record, parent, group list, code or group is
        /// missing.
        /// </summary>
        public string ReultcodeGroupName
        {
            get
            {
                GradingCheck();
                if (_measRecordForGrading is null)
                {
                    return null;
                }
                else
                {
                    if (_viewModelGradingOverview != null)
                    {
                        if (_viewModelGradingOverview.ResultcodeGroups != null)
                        {
                            var cod = _rcod;
                            if (cod != null)
                            {
                                var grp = _viewModelGradingOverview.ResultcodeGroups.FirstOrDefault(g => g.GroupNr == cod.GroupNr);
                                if (grp != null)
                                {
                                    return grp.GroupName;
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }

        private Visibility _resultsViewVisible = Visibility.Collapsed;
        private Visibility _secondAutogradingresultsViewVisible = Visibility.Collapsed;

        /// <summary>
        /// Also raises ResultsViewCollapsed, because that property is derived from this one.
        /// </summary>
        public Visibility ResultsViewVisible
        {
            get
            {
                return _resultsViewVisible;
            }
            set
            {
                if (_resultsViewVisible != value)
                {
                    _resultsViewVisible = value;
                    OnPropertyChanged("ResultsViewVisible");
                    OnPropertyChanged("ResultsViewCollapsed");
                }
            }
        }
        /// <summary>
        /// Visible only when neither the results view nor the second autograding view is shown. For
        /// example, ViewOption Results gives Collapsed, and GradingPicture gives Visible.
        /// </summary>
        public Visibility ResultsViewCollapsed
        {
            get
            {
                if (this.SecondAutogradingResultsViewVisible == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }

                if (this.ResultsViewVisible == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Also raises ResultsViewCollapsed, which depends on this flag.
        /// </summary>
        public Visibility SecondAutogradingResultsViewVisible
        {
            get
            {
                return _secondAutogradingresultsViewVisible;
            }
            set
            {
                if (_secondAutogradingresultsViewVisible != value)
                {
                    _secondAutogradingresultsViewVisible = value;
                    OnPropertyChanged("SecondAutogradingResultsViewVisible");
                    OnPropertyChanged("ResultsViewCollapsed");
                }
            }
        }
        /// <summary>
        /// AutogradingPicture selects the first Halcon file name and AutogradingPicture2 the
        /// second. Any other option leaves the path empty, and File.Exists returns false for it, so
        /// the result is null.
        /// </summary>
        public string AutogradingPicture
        {
            get
            {
                var applicationDir = _viewModelGradingOverview.GetApplicationDirectories();
                var autogradingPicturePath = "";
                if (_measRecordForGrading != null && _viewModelGradingOverview != null && _viewModelGradingOverview.ViewOption == ENGradingViewOptions.AutogradingPicture)
                {
                    autogradingPicturePath = Path.Combine(applicationDir.PictureDir, BaseMeasurement.SuggestFileNameHalconMeasurementPicture(_measRecordForGrading.SampleNr, _measRecordForGrading.MeasurementNr));
                }

                if (_measRecordForGrading != null && _viewModelGradingOverview != null && _viewModelGradingOverview.ViewOption == ENGradingViewOptions.AutogradingPicture2)
                {
                    autogradingPicturePath = Path.Combine(applicationDir.PictureDir, BaseMeasurement.SuggestFileNameSecondHalconMeasurementPicture(_measRecordForGrading.SampleNr, _measRecordForGrading.MeasurementNr));
                }

                if (File.Exists(autogradingPicturePath))
                {
                    AutoGradingImageVisible = Visibility.Visible;
                    return autogradingPicturePath;
                }

                // When the file is missing, both autograding flags end up collapsed.
                AutoGradingImageVisibleNoPicture = Visibility.Visible;
                AutoGradingImageVisible = Visibility.Collapsed;
                AutoGradingImageVisibleNoPicture = Visibility.Collapsed;
                return null;
            }
        }

        private bool _gradingAllowed;
        /// <summary>
        /// Unlike the visibility properties, the setter raises a notification even when the value
        /// is unchanged.
        /// </summary>
        public bool GradingAllowed
        {
            get { return _gradingAllowed; }
            set
            {
                _gradingAllowed = value;
                OnPropertyChanged("GradingAllowed");
            }
        }

        /// <summary>
        /// Results shows the results view and AutogradingPicture2 shows the second autograding
        /// view; any other option collapses both. Runs at construction and on each ViewOption
        /// change.
        /// </summary>
        void CheckResultsViewOption()
        {
            if (_viewModelGradingOverview.ViewOption == ENGradingViewOptions.Results)
            {
                ResultsViewVisible = Visibility.Visible;
            }
            else
            {
                ResultsViewVisible = Visibility.Collapsed;
            }

            if (_viewModelGradingOverview.ViewOption == ENGradingViewOptions.AutogradingPicture2)
            {
                SecondAutogradingResultsViewVisible = Visibility.Visible;
            }
            else
            {
                SecondAutogradingResultsViewVisible = Visibility.Collapsed;
            }
        }

        #region helper methods

        /// <summary>
        /// Re-searches only when nothing is cached or the cached Index differs from the record's.
        /// For example, with a cached Index of 12 and a record index of 12, the cache is kept. If
        /// the record changes to 15 and no code has Index 15, _rcod becomes null, and the search
        /// repeats on every call.
        /// </summary>
        private void GradingCheck()
        {
            var gradings = _viewModelGradingOverview.Resultcodes;
            if (_measRecordForGrading is null || _measRecordForGrading.ResultcodeIndex is null || gradings is null)
            {
                _rcod = null;
                return;
            }

            if (_rcod is null || _rcod.Index != _measRecordForGrading.ResultcodeIndex)
            {
                _rcod = gradings.FirstOrDefault(r => r.Index == _measRecordForGrading.ResultcodeIndex);
            }
        }

        #endregion helper methods
    }
}
