/*
 * Dialog that moves one measurement to another sample. It lists every sample from the machine's
 * repository and preselects the measurement's current sample. On OK it transfers the database
 * record, copies the detail data in the results directory to the new numbers, and deletes the old
 * measurement. The static TranferConfirmed flag reports to the caller whether a new record was
 * created.
 */
using System;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SPCExportFormatter;
using System.Collections.Generic;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    public partial class WindowTransferMeasurement : Window
    {

        public static bool TranferConfirmed;

        public WindowTransferMeasurement()
        {
            InitializeComponent();
        }
        public WindowTransferMeasurement(Window owner, MEAS_Measurements meas, SAMP_Samples sample)
            : this()
        {
            this.Owner = owner;
            TranferConfirmed = false;

            Title = String.Format(CondorSigma.Resources.F2_Transfer_sample_nr_0_measurement_nr_1, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

            var mp = App.MachineParameters;

            ITesterRepository repo = mp.repository;
            List<SAMP_Samples> allSampleEntities = repo.GetAllSamples();
            if (allSampleEntities != null)
            {
                comboSampleNr.DataContext = allSampleEntities;
                // IndexOf needs the list to hold this object or an equal one; if it is not found,
                // -1 leaves the combo box with no selection.
                comboSampleNr.SelectedIndex = allSampleEntities.IndexOf(sample);
            }

            ButtonOk.Click += (s, e) =>
                {
                    try
                    {
                        var SAMPsample = comboSampleNr.SelectedItem as SAMP_Samples;
                        // Choosing no sample, or the measurement's own sample, skips the transfer
                        // and just closes the window.
                        if ((SAMPsample != null) && (SAMPsample.SAMP_SampNr != sample.SAMP_SampNr))
                        {
                            // A null result means no new record was made, so nothing else is
                            // touched and TranferConfirmed stays false.
                            var newMeasurementEntity = repo.TransferMeasurement(meas, SAMPsample.SAMP_SampNr);
                            if (newMeasurementEntity != null)
                            {
                                TranferConfirmed = true;

                                IMeasurement fullmeas = repo.MeasurementReadDetails(mp.ResultsDir,meas);

                                // Missing details are not treated as an error, and the old
                                // measurement is still deleted.
                                if (fullmeas != null)
                                {
                                    repo.MeasurementSaveDetails(fullmeas, mp.ResultsDir, newMeasurementEntity.MEAS_SampleNr, newMeasurementEntity.MEAS_MeasurementNr);
                                }
                                // The old record is removed only after the details are saved under
                                // the new sample and measurement numbers.
                                repo.DeleteMeasurement(meas, true);

                            }
                        }

                        Close();

                    }
                    catch (Exception exc)
                    {
                        // An exception from any step skips Close, so the window stays open after
                        // HandleException reports it.
                        Utils.HandleException(exc);
                    }
                };
        }

    }

}
