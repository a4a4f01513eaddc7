/*
 * Presents one measurement's grading as a row of the grading overview. It resolves the
 * measurement's result code index against the parent's code list, formats the first test result,
 * and exposes code details, a percentage and pictures chosen by the parent's view option.
 * GradingCheck caches the resolved code in _rcod and is called from the code-related getters, so
 * each read follows the record's current index. Picture and percentage getters also set their
 * matching visibility property as a side effect, so a view must read them for the visibility to
 * update. Changing the index or the percentage writes through the parent's SaveMeasurement.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using WELRORA.CondorSigma;
using WELRORA.ResultCodesCore;
using WELRORA.GradingOverview.Models;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class VMGradingInfo : SimpleINotifyPropertyChangedImplementation
    {
        #region Fields
        /// <summary>
        /// The measurement this row edits; setters write into it directly before asking the parent
        /// to save, and most members return 0, null or a default when it is null.
        /// </summary>
        private ISPCMeasurement _measRecord { get; set; }
        /// <summary>
        /// Cached result code for _measRecord.ResultcodeIndex; read it only after GradingCheck,
        /// which replaces or clears it.
        /// </summary>
        private ISPCResultcode _rcod;
        private ViewModelGradingOverview _viewModelGradingOverview;
        /// <summary>
        /// The four visibility fields start collapsed and are changed only by the getters of the
        /// matching picture or percentage properties.
        /// </summary>
        private Visibility _percentageVisible = Visibility.Collapsed;
        private Visibility _measurementImageVisible = Visibility.Collapsed;
        private Visibility _gradingImageVisible = Visibility.Collapsed;
        private Visibility _autoGradingImageVisible = Visibility.Collapsed;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Both mres and parent may be null; without a parent only the record is kept, no
        /// subscription is made and MeasurementGradings stays empty.
        /// </summary>
        public VMGradingInfo(ISPCMeasurement meas, ISPCMeasurementResult mres, ViewModelGradingOverview parent)
        {
            _measRecord = meas;
            _viewModelGradingOverview = parent;
            MeasurementGradings = new List<ISPCResultcode>();
            if (_viewModelGradingOverview != null)
            {
                if (mres != null && _viewModelGradingOverview.CurrentUser != null)
                {
                    // Selects the user's unit for this result type first; the unit and culture
                    // read just below then come from UnitCurrentTestResultPreset. FirstTestresult
                    // stays null when there is no result or no current user.
                    TestResultUnitSettings.SetUserUnitforTestResult((TestResultType)mres.ResultNr);
                    FirstTestresultUnit = UnitCurrentTestResultPreset.Unit;
                    FormatterCurrentTestresultUserPreference frmtr = new FormatterCurrentTestresultUserPreference();
                    FirstTestresult = (string)frmtr.Convert(mres.Result, typeof(string), null, UnitCurrentTestResultPreset.Culture);
                }
                GradingCheck();
                if (_rcod != null && _viewModelGradingOverview.Resultcodes != null)
                {
                    // Lists every code in the resolved code's group, for example the choices for
                    // switching the grading within group 3; an index that matches no code leaves
                    // the list empty.
                    MeasurementGradings = _viewModelGradingOverview.Resultcodes.FindAll(r => r.GroupNr == _rcod.GroupNr);
                }
                // This handler keeps the row referenced by the parent. A view option change
                // re-raises the three picture properties so bound views re-read them, which in
                // turn updates their visibility flags.
                _viewModelGradingOverview.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "ViewOption")
                    {
                        OnPropertyChanged("MeasurementPicture");
                        OnPropertyChanged("GradingPicture");
                        OnPropertyChanged("AutogradingPicture");
                    }
                };
            }
        }
        #endregion Constructor

        #region Public Methods
        public int SampleNr
        {
            get
            {
                if (_measRecord != null)
                {
                    return _measRecord.SampleNr;
                }
                return 0;
            }
        }

        /// <summary>
        /// Exposes the record's MeasurementNr, or 0 without a record.
        /// </summary>
        public int SequenceNr
        {
            get
            {
                if (_measRecord != null)
                {
                    return _measRecord.MeasurementNr;
                }
                return 0;
            }
        }

        public byte? ResultcodeNr
        {
            get
            {
                // Resolves the code on each read so the number follows the current index; null
                // when there is no record or the index matches no code.
                GradingCheck();
                if ((_measRecord == null) || (_rcod == null))
                {
                    return null;
                }
                return _rcod.CodeNr;
            }
        }

        public int? GroupNr
        {
            get
            {
                GradingCheck();
                if ((_measRecord == null) || (_rcod == null))
                {
                    return null;
                }
                return _rcod.GroupNr;
            }
        }

        /// <summary>
        /// The disabled image is used only for a record flagged Disabled; a missing record falls
        /// back to the enabled image. The paths are relative.
        /// </summary>
        public string MeasurementDisabledEnabledImageName
        {
            get
            {
                if (_measRecord != null)
                {
                    if (_measRecord.Disabled)
                    {
                        return @"..\Resources\disable.png";
                    }
                    return @"..\Resources\enable.png";
                }
                return @"..\Resources\enable.png";
            }
        }

        public long? ResultcodeIndex
        {
            get
            {
                return _measRecord?.ResultcodeIndex;
            }
            set
            {
                if (_measRecord != null)
                {
                    // An unchanged value does nothing, so re-assigning the same index neither
                    // saves nor opens the percentage dialog.
                    if (_measRecord.ResultcodeIndex != value)
                    {
                        _measRecord.ResultcodeIndex = value;
                        // Re-resolves the code for the new index; saving happens only when the
                        // index matches a code, and SaveMeasurement then sets Disabled from that
                        // code's action.
                        GradingCheck();
                        if (_rcod != null)
                        {
                            _viewModelGradingOverview.SaveMeasurement(_measRecord, _rcod);
                            if (_rcod.UsePercentage)
                            {
                                // The percentage dialog runs modally inside the joystick handler's
                                // wrapper; with no tester the call is skipped and Percentage keeps
                                // its value. After the dialog the value is taken from the machine
                                // parameters, and assigning it saves the record again.
                                SPCModel.GetTester()?.GetJoystickButtonFuctionalityHandler().WrapAroundRememberingProgrammableJoystickCommands
                                    (() =>
                                    {
                                        ViewWindowGradingPercentage dialog = new ViewWindowGradingPercentage(null);
                                        dialog.ShowDialog();
                                        Percentage = SPCModel.GetMachineParameters().ResultcodePercentage;
                                    });
                            }
                            else
                            {
                                // Codes without a percentage clear any stored percentage; the
                                // Percentage setter saves only if one was set.
                                Percentage = null;
                            }
                        }
                        // MeasurementDisabledEnabledImageName is raised because the save may have
                        // changed Disabled.
                        OnPropertyChanged("ResultcodeIndex");
                        OnPropertyChanged("ResultcodeNr");
                        OnPropertyChanged("ResultcodeDescription");
                        OnPropertyChanged("GradingPicture");
                        OnPropertyChanged("MeasurementDisabledEnabledImageName");
                    }
                }
            }
        }

        public string ResultcodeDescription
        {
            get
            {
                GradingCheck();
                if ((_measRecord == null) || (_rcod == null))
                {
                    return null;
                }
                return _rcod.CodeName;
            }
        }

        /// <summary>
        /// Looks up the group by the resolved code's GroupNr; null when the record, parent, group
        /// list or code is missing or no group matches.
        /// </summary>
        public string ReultcodeGroupName
        {
            get
            {
                GradingCheck();
                if ((_measRecord != null) && (_viewModelGradingOverview != null) && (_viewModelGradingOverview.ResultcodeGroups != null) && (_rcod != null))
                {
                    var group = _viewModelGradingOverview.ResultcodeGroups.Find(g => g.GroupNr == _rcod.GroupNr);
                    if (group != null)
                    {
                        return group.GroupName;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Set only in the constructor; neither raises a change notification.
        /// </summary>
        public string FirstTestresult { get; set; }
        public string FirstTestresultUnit { get; set; }

        public byte? Percentage
        {
            get
            {
                // Besides returning the value, this getter drives PercentageVisible, which is
                // Visible only when the resolved code uses a percentage.
                GradingCheck();
                if ((_measRecord == null) || (_rcod == null) || (_viewModelGradingOverview == null))
                {
                    PercentageVisible = Visibility.Collapsed;
                    return null;
                }
                if (_rcod.UsePercentage)
                {
                    PercentageVisible = Visibility.Visible;
                    return _measRecord.ResultcodePercentage;
                }
                else
                {
                    PercentageVisible = Visibility.Collapsed;
                    return null;
                }
            }
            set
            {
                if (_measRecord != null)
                {
                    if (_measRecord.ResultcodePercentage != value)
                    {
                        _measRecord.ResultcodePercentage = value;
                        // Passing no code makes SaveMeasurement leave the Disabled flag as stored.
                        _viewModelGradingOverview.SaveMeasurement(_measRecord, null);
                        OnPropertyChanged("Percentage");
                    }
                }
            }
        }

        public Visibility PercentageVisible 
        {
            get { return _percentageVisible; }
            set
            {
                if (_percentageVisible != value)
                {
                    _percentageVisible = value;
                    OnPropertyChanged("PercentageVisible");
                } 
            } 
        }

        public Visibility MeasurementImageVisible 
        { 
            get { return _measurementImageVisible; }
            set
            {
                if (_measurementImageVisible != value)
                {
                    _measurementImageVisible = value;
                    OnPropertyChanged("MeasurementImageVisible");
                }
            } 
        }

        public string MeasurementPicture
        {
            get
            {
                // Only view options whose numeric value does not exceed GradingPicture select a
                // measurement picture.
                if ((_measRecord != null) && (_viewModelGradingOverview != null) && (_viewModelGradingOverview.ViewOption <= ENGradingViewOptions.GradingPicture))
                {
                    // The option's numeric value indexes the files matching the sample and
                    // measurement pattern; for example value 1 returns the second match and needs
                    // at least two files.
                    int ind = (int)_viewModelGradingOverview.ViewOption;
                    string[] pictures = Directory.GetFiles(SPCModel.GetApplicationDirectories().PictureDir,
                        BaseMeasurement.MeasurementPicturesPattern(_measRecord.SampleNr, _measRecord.MeasurementNr));
                    if ((pictures != null) && (pictures.Length > ind))
                    {
                        MeasurementImageVisible = Visibility.Visible;
                        return pictures[ind];
                    }
                }
                MeasurementImageVisible = Visibility.Collapsed;
                return null;
            }
        }

        public Visibility GradingImageVisible 
        {
            get { return _gradingImageVisible; }
            set
            {
                if (_gradingImageVisible != value)
                {
                    _gradingImageVisible = value;
                    OnPropertyChanged("GradingImageVisible");
                }
            }
        }

        public BitmapImage GradingPicture
        {
            get
            {
                // The image shows only in the GradingPicture view and only when the resolved code
                // has an image; every other path hides it.
                if ((_viewModelGradingOverview != null) && 
                    (_viewModelGradingOverview.ViewOption == ENGradingViewOptions.GradingPicture) && 
                    (_measRecord != null))
                    {
                        GradingCheck();
                        if (_rcod != null)
                        {
                            BitmapImage bmi = ResultCode.GetResultcodeImage(_rcod.GroupNr, _rcod.CodeNr);
                            if (bmi != null)
                            {
                                GradingImageVisible = Visibility.Visible;
                                return bmi;
                            }
                        }
                    }
                GradingImageVisible = Visibility.Collapsed;
                return null;
            }
        }

        public Visibility AutoGradingImageVisible 
        {
            get { return _autoGradingImageVisible; }
            set
            {
                if (_autoGradingImageVisible != value)
                {
                    _autoGradingImageVisible = value;
                    OnPropertyChanged("AutoGradingImageVisible");
                }
            }
        }

        public string AutogradingPicture
        {
            get
            {
                if ((_measRecord != null) && 
                    (_viewModelGradingOverview != null))
                {
                    var viewOption = _viewModelGradingOverview.ViewOption;
                    if (viewOption == ENGradingViewOptions.AutogradingPicture)
                    {
                        // The expected file name is built from the sample and measurement numbers,
                        // and the path is returned only if that file exists.
                        string picture = Path.Combine(SPCModel.GetApplicationDirectories().PictureDir, 
                            BaseMeasurement.SuggestFileNameHalconMeasurementPicture(_measRecord.SampleNr, _measRecord.MeasurementNr));
                        if (File.Exists(picture))
                        {
                            AutoGradingImageVisible = Visibility.Visible;
                            return picture;
                        }
                    }
                }
                AutoGradingImageVisible = Visibility.Collapsed;
                return null;
            }
        }

        /// <summary>
        /// Filled only in the constructor, so it is not refreshed when a later index change moves
        /// to another group.
        /// </summary>
        public List<ISPCResultcode> MeasurementGradings { get; private set; } 
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Keeps _rcod matched to the record's index. The list is searched only when the cache is
        /// empty or its Index differs, for example cached 7 while the record now holds 9; a failed
        /// search leaves _rcod null, so the next call searches again.
        /// </summary>
        private void GradingCheck()
        {
            // A null parent is treated like a missing code list.
            List<ISPCResultcode> grads = _viewModelGradingOverview?.Resultcodes;
            if ((_measRecord == null) || (_measRecord.ResultcodeIndex == null) || (grads == null))
            {
                _rcod = null;
                return;
            }
            if ((_rcod == null) || (_rcod.Index != _measRecord.ResultcodeIndex))
            {
                _rcod = grads.Find(r => r.Index == _measRecord.ResultcodeIndex);
            } 
        }
        #endregion Private Methods
    }
}
