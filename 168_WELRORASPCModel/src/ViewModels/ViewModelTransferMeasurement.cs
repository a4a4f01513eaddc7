/*
 * Lets the user pick a target sample and moves each measurement of the given collection that
 * belongs to a different, still open sample into it. The constructor loads all samples with the
 * highest SampleNr first, keeps a query of those without an EndDate as the open ones, and
 * preselects the first sample. Ok asks the data provider to transfer each qualifying measurement.
 * It then copies its picture files under the new numbers, saves its details again under the new
 * numbers and deletes the old measurement. ReturnMeasurements maps each moved original to its new
 * measurement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class ViewModelTransferMeasurement : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Supplies samples and performs the transfer, read, save and delete calls in Ok.
        /// </summary>
        private readonly ISPCDataProviderInterface _spcDataProviderInterface;
        private readonly IApplicationDirectories _applicationDirectories;
        /// <summary>
        /// Caller's collection; Ok only reads it and never adds or removes items.
        /// </summary>
        private readonly ObservableCollection<ISPCMeasurement> _measurements;
        /// <summary>
        /// Deferred query over the list assigned at construction, so setting Samples later does not
        /// change which samples count as open.
        /// </summary>
        private readonly IEnumerable<ISPCSample> _openSamples;

        private string _title;
        private string _titleContent;
        private IList<ISPCSample> _samples;
        private ISPCSample _selectedSample;

        public ViewModelTransferMeasurement(ISPCDataProviderInterface spcDataProviderInterface, IApplicationDirectories applicationDirectories, ObservableCollection<ISPCMeasurement> measurements)
        {
            _spcDataProviderInterface = spcDataProviderInterface;
            _applicationDirectories = applicationDirectories;
            _measurements = measurements;

            Title = Resources.ViewWindowTransferMeasurement_Title;
            Samples = _spcDataProviderInterface.GetAllSPCSamples().OrderByDescending(s => s.SampleNr).ToList();
            _openSamples = Samples?.Where(s => !s.EndDate.HasValue);
            SelectedSample = Samples?.FirstOrDefault();
        }

        /// <summary>
        /// Set true as soon as one measurement qualifies for transfer, even if the provider then
        /// returns null for it.
        /// </summary>
        public bool Confirmed { get; set; }

        
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string TitleContent
        {
            get { return _titleContent; }
            set
            {
                _titleContent = value;
                OnPropertyChanged("TitleContent");
            }
        }

        public IList<ISPCSample> Samples
        {
            get { return _samples; }
            set
            {
                _samples = value;
                OnPropertyChanged("Samples");
            }
        }

        public ISPCSample SelectedSample
        {
            get { return _selectedSample; }
            set
            {
                _selectedSample = value;
                OnPropertyChanged("SelectedSample");
            }
        }

        /// <summary>
        /// Stays null if Ok returns early, and is empty if nothing was moved.
        /// </summary>
        public Dictionary<ISPCMeasurement, ISPCMeasurement> ReturnMeasurements { get; private set; }

        public void Ok()
        {
            if (SelectedSample == null) return;
            if (_openSamples == null) return;

            ReturnMeasurements = new Dictionary<ISPCMeasurement, ISPCMeasurement>();

            foreach (ISPCMeasurement measurement in _measurements)
            {
                // Skips measurements already in the target sample and those whose own sample is
                // closed or not among the loaded samples.
                if (SelectedSample.SampleNr != measurement.SampleNr && _openSamples.Any(s => s.SampleNr == measurement.SampleNr))
                {
                    Confirmed = true;

                    ISPCMeasurement m = _spcDataProviderInterface.TransferSPCMeasurement(measurement,
                        SelectedSample.SampleNr);

                    // A null result means no transfer: the measurement is neither deleted nor
                    // mapped.
                    if (m != null)
                    {
                        // The pattern uses the old numbers, so it finds the pictures of the
                        // original measurement.
                        var pattern = CondorSigma.BaseMeasurement.MeasurementPicturesPattern(measurement.SampleNr, measurement.MeasurementNr);
                        var samplePicFiles = System.IO.Directory.GetFiles(_applicationDirectories.PictureDir, pattern);
                        if (samplePicFiles != null && samplePicFiles.Length > 0)
                        {
                            foreach (var samplePicFullpath in samplePicFiles)
                            {
                                // The target path is the source path with the old
                                // sample/measurement text replaced by the new one, leaving the
                                // directory and the rest of the name unchanged.
                                var samplePicFile = samplePicFullpath.Replace(CondorSigma.BaseMeasurement.SampleMeasurementString(measurement.SampleNr, measurement.MeasurementNr), CondorSigma.BaseMeasurement.SampleMeasurementString(m.SampleNr, m.MeasurementNr));
                                System.IO.File.Copy(samplePicFullpath, samplePicFile);
                            }
                            // Called only when at least one picture was copied.
                            m.UpdateAfterPictureChanged();
                        }

                        // Details are read and saved again under the new sample and measurement
                        // numbers before the old measurement is deleted.
                        var imeasurement = _spcDataProviderInterface.MeasurementReadDetails(measurement);

                        if (imeasurement != null)
                            _spcDataProviderInterface.MeasurementSaveDetails(imeasurement, _applicationDirectories.ResultsDir, m.SampleNr, m.MeasurementNr);
                        // The delete runs even when no details could be read.
                        _spcDataProviderInterface.DeleteSPCMeasurement(measurement, true);

                        ReturnMeasurements.Add(measurement, m);
                    }
                }
            }
        }

        
    }
}
