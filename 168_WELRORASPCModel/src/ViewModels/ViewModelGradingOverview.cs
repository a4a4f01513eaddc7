/*
 * Builds the grading overview: one VMGradingInfo per measurement that has results, sorted by
 * sample and then measurement number, plus the result codes and groups those rows resolve against.
 * Rows call SaveMeasurement to persist edits through the SPC data provider and listen to this
 * object's ViewOption changes to refresh their pictures.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.Models;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class ViewModelGradingOverview : SimpleINotifyPropertyChangedImplementation
    {
        #region Fields
        private ISPCDataProviderInterface _spcDataProviderInterface;
        private BindingList<VMGradingInfo> _currentGradingInfos = new BindingList<VMGradingInfo>();
        /// <summary>
        /// Rows format their first test result only when this is non-null at the time they are
        /// built.
        /// </summary>
        public User CurrentUser;
        /// <summary>
        /// Static, so every overview instance shares one view option, yet only the instance whose
        /// setter changes it raises ViewOption.
        /// </summary>
        private static ENGradingViewOptions _viewOption;

        #endregion Fields

        #region Properties
        public List<ISPCResultcodeGroup> ResultcodeGroups { get; private set; }
        public List<ISPCResultcode> Resultcodes { get; private set; }
        public BindingList<VMGradingInfo> CurrentGradingInfos => _currentGradingInfos;

        public ENGradingViewOptions ViewOption
        {
            get
            {
                return _viewOption;
            }
            set
            {
                if (_viewOption != value)
                {
                    _viewOption = value;
                    OnPropertyChanged("ViewOption");
                }
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// The ordering builds a new list, so the caller's list keeps its order. Measurements
        /// without results are skipped, and each row gets only the first result.
        /// </summary>
        public ViewModelGradingOverview(IList<ISPCMeasurement> measurements, IEnumerable<ISPCResultcode> resultcodes, User user)
        {
            _spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
            Resultcodes = resultcodes.ToList();
            ResultcodeGroups = _spcDataProviderInterface.GetAllSPCResultcodeGroupsWithNone().ToList();
            CurrentUser = user;
            _currentGradingInfos.Clear();
            if ((measurements != null) && (measurements.Count > 0))
            {
                measurements = measurements.OrderBy(m => m.SampleNr).ThenBy(m => m.MeasurementNr).ToList();
                foreach (var m in measurements)
                {
                    var mres = _spcDataProviderInterface.GetSPCMeasurementResults(m.SampleNr, m.MeasurementNr);
                    if ((mres != null) && (mres.Count > 0))
                    {
                        _currentGradingInfos.Add(new VMGradingInfo(m, mres.FirstOrDefault(), this));
                    }
                } 
            }
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Nothing is saved when there is no data provider or no stored record for the given sample
        /// and measurement numbers.
        /// </summary>
        public void SaveMeasurement(ISPCMeasurement meas, ISPCResultcode rcod)
        {
            if (_spcDataProviderInterface != null)
            {
                // Copies index and percentage onto a freshly fetched record. The Disabled flag is
                // set on both the fetched and the passed-in record, so it is stored either way.
                ISPCMeasurement dbMeasRec = _spcDataProviderInterface.GetSPCMeasurement(meas.SampleNr, meas.MeasurementNr);
                if (dbMeasRec != null)
                {
                    dbMeasRec.ResultcodeIndex = meas.ResultcodeIndex;
                    dbMeasRec.ResultcodePercentage = meas.ResultcodePercentage;
                    // A null code leaves Disabled as stored; any action other than Disable clears
                    // it.
                    if (rcod != null)
                    {
                        if (rcod.Action == ENResultcodeAction.Disable)
                        {
                            dbMeasRec.Disabled = meas.Disabled = true;
                        }
                        else
                        {
                            dbMeasRec.Disabled = meas.Disabled = false;
                        }
                    }
                    _spcDataProviderInterface.Save();
                }
            }
        }
        #endregion Public Methods
    }
}
