using System.Collections.Generic;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The test screen as the tester and grading services see it while they run a test: the
    /// repeat counters, the open sample and the measurements, and the steps they call back.
    /// </summary>
    public interface IViewModelTestScreen
    {
        bool AutomationMode { get; }
        bool GrrMode { get; }
        int FormNr { get; }
        int NrOfRepeats { get; }
        int NrOfPreLifts { get; }
        /// <summary>
        /// Number of the test in the current run, pre-lifts included; set by the tester services.
        /// </summary>
        int TestNr { get; set; }
        bool EnableStopMultipleMeasurementsAfterExternalTrigger { get; }
        bool EnableTakePictureAfterMeasurement { get; }
        ISPCSample SelectedSPCSample { get; set; }
        DispatchedObservableCollection<ISPCMeasurement> SelectedSPCMeasurements { get; }
        TestResultType SelectedTestResultType { get; }
        List<ISPCResultcode> ResultCodes { get; }
        MeasurementResultStatistics MeasurementResultStatistics { get; }

        Task NewSample();
        Task ProcessMeasurement(IMeasurement measurement);
        void AddNewMeasurement(ISPCMeasurement measurement);
        void AddNewMeasurements(IList<ISPCMeasurement> measurements);
        void UpdatePicturesForSPCMeasurementAfterAdd(ISPCMeasurement measurement);
        void VerifySelectedMeasurements();
        string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr);
    }

    /// <summary>
    /// What the measurement graph asks of the screen that shows it.
    /// </summary>
    public interface IUpdateTestScreenOrStatistics
    {
        IMethod CurrentMethodSetting { get; }
        void RefreshMeasurements();
        void UpdateMeasurementGraphAfterAxisChange();
    }
}
