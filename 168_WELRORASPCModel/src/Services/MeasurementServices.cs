/*
 * Shows the modal dialogs and message boxes used to edit, delete and move SPC measurements, and
 * returns whether the user confirmed. Every message box is parented to the window given by
 * UtilsParentWindowTracking, and the YesNo questions default to No. The remark dialog optionally
 * runs inside the tester's joystick handler and can spread one remark over a multi-selection. The
 * transfer dialog reassigns the sample number of the stored results and saves through the data
 * provider.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    public class MeasurementServices
    {
        public static void ShowCannotEnableMeasurementsMessageBox(IList<ISPCMeasurement> selectedMeasurements)
        {
            // Exactly one selection gets a message naming its sample and measurement numbers;
            // every other count, including zero, gets the generic wording.
            if(selectedMeasurements.Count == 1) // One single measurement was selected
            {
                ISPCMeasurement selected = selectedMeasurements.First();
                UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), 
                    string.Format(Resources.F2_The_measurement_with_sample_nr_and_sequence_nr_cannot_be_enabled_because, selected.SampleNr, selected.MeasurementNr),
                    Resources.Enable_measurement,
                            MessageBoxButton.OK, 
                            MessageBoxImage.Warning, 
                            MessageBoxResult.OK,
                            false);

                return;
            }

            UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), 
                Resources.One_or_more_measurements_cannot_be_enabled_because,
                Resources.Enable_measurement,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        false);
        }

        /// <summary>
        /// Returns true when the user confirmed the remark dialog, even if they then declined to
        /// copy the remark to the other selected measurements.
        /// </summary>
        public static bool ShowRemarkDialog(ISPCMeasurement selectedMeasurement, IList<ISPCMeasurement> selectedMeasurements, ITester tester)
        {
            // A non-null tester must implement ITesterSupportForEditingMethods, otherwise this
            // cast throws.
            var joyStickHandler = tester != null ? ((ITesterSupportForEditingMethods)tester).GetJoystickButtonFuctionalityHandler() : null;
            ViewModelRemark viewModelRemark = new ViewModelRemark(selectedMeasurement.Remark, "Measurement remark", null, tester);
            // The handler is null when tester is null; the dialog is then shown without it.
            void ShowDialog()
            {
                var viewWindowRemark = new ViewWindowRemark(viewModelRemark);
                UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewWindowRemark);
                if(viewModelRemark.Confirmed)
                {
                    // The focused measurement receives the new remark before any question is
                    // asked, so declining the follow-up prompt still changes this one measurement.
                    selectedMeasurement.Remark = viewModelRemark.Remark;
                    // A null list, or a list of one, skips the prompt; for example, three selected
                    // measurements trigger the question, and Yes writes the remark to all three.
                    if(selectedMeasurements?.Count > 1)
                    {
                        var result = ShowConfirmApplyRemarkOnMultipleMeasurementsMessageBox();
                        if(result)
                        {
                            foreach(var measurement in selectedMeasurements)
                            {
                                measurement.Remark = viewModelRemark.Remark;
                            }
                        }
                    }
                }
            }
            if(joyStickHandler != null)
            {
                // The dialog runs inside the handler's wrapper, which remembers the programmable
                // joystick commands while it is open.
                joyStickHandler.WrapAroundRememberingProgrammableJoystickCommands(ShowDialog);
            }
            else
            {
                ShowDialog();
            }

            return viewModelRemark.Confirmed;
        }

        /// <summary>
        /// The dialog starts from the incoming correlationFactor, and the ref value is overwritten
        /// only on confirmation, so a cancel leaves the caller's value untouched.
        /// </summary>
        public static bool ShowCorrelationFactorDialog(ISPCMeasurement selectedMeasurement, ref double correlationFactor)
        {
            var viewModelCorrelationFactor = new ViewModelCorrelationFactor(correlationFactor);
            var viewCorrelationFactor = new ViewWindowCorrelationFactor(viewModelCorrelationFactor);
            
            UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewCorrelationFactor);
            if(viewModelCorrelationFactor.Confirmed)
            {
                correlationFactor = viewModelCorrelationFactor.CorrelationFactor;
            }

            return viewModelCorrelationFactor.Confirmed;
        }

        public static bool ShowConfirmApplyRemarkOnMultipleMeasurementsMessageBox()
        {
            // Only an explicit Yes counts as consent; No, or closing the box, returns false.
            return MessageBoxResult.Yes == UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(),
                                                                        Resources.Apply_remark_multiple_measurements,
                                                                        Resources.Change_measurement_remarks,
                                                                        MessageBoxButton.YesNo,
                                                                        MessageBoxImage.Question,
                                                                        MessageBoxResult.No,
                                                                        false);
        }

        public static bool ShowConfirmDeleteMeasurementsMessageBox(IList<ISPCMeasurement> selectedMeasurements)
        {
            // A null list compares as not greater than one, so it gets the single-measurement
            // wording.
            var multipleMeasurementsSelected = selectedMeasurements?.Count > 1;
            return MessageBoxResult.Yes == UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(),
                              multipleMeasurementsSelected ? Resources.Delete_measurement_multiple_measurements_are_selected : Resources.Do_you_wish_to_delete_the_currently_selected_measurement,
                              Resources.Delete_measurements,
                              MessageBoxButton.YesNo,
                              MessageBoxImage.Question,
                              MessageBoxResult.No,
                              false);
        }

        /// <summary>
        /// Returns null when the selection is null or the dialog was not confirmed; otherwise it
        /// returns the dialog's measurement map after the results have been moved.
        /// </summary>
        public static Dictionary<ISPCMeasurement, ISPCMeasurement> ShowTransferMeasurementsDialog(ISPCDataProviderInterface _spcdataproviderinterface, ObservableCollection<ISPCMeasurement> selectedMeasurements)
        {
            if(selectedMeasurements != null)
            {
                IApplicationDirectories applicationDirectories = SPCModel.GetApplicationDirectories();
                var viewModelTransferMeasurement = new ViewModelTransferMeasurement(_spcdataproviderinterface, applicationDirectories, selectedMeasurements);
                UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowTransferMeasurement(viewModelTransferMeasurement));
                if(viewModelTransferMeasurement != null && viewModelTransferMeasurement.Confirmed)
                {
                    foreach(var selectedmeasurement in viewModelTransferMeasurement.ReturnMeasurements)
                    {
                        // Results are looked up by the sample and measurement numbers of each map
                        // entry's Value. Their SampleNr is changed only when the dialog has a
                        // target sample selected.
                        foreach(var smeasurementResult in _spcdataproviderinterface.GetSPCMeasurementResults(selectedmeasurement.Value.SampleNr, selectedmeasurement.Value.MeasurementNr))
                        {
                            if(viewModelTransferMeasurement.SelectedSample != null)
                            {
                                smeasurementResult.SampleNr = viewModelTransferMeasurement.SelectedSample.SampleNr;
                            }
                        }
                        // Save is called once per transferred measurement, after all of that
                        // measurement's results have been updated.
                        _spcdataproviderinterface.Save();
                    }

                    return viewModelTransferMeasurement.ReturnMeasurements;
                }

            }
            return null;
        }
    }
}
