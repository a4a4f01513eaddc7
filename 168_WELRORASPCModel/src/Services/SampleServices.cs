using System.Windows;
using WELRORA.SharedClasses;
using System.Collections.Generic;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// For calling Forms for Samples
    /// </summary>
    public static class SampleServices
    {
        /// <summary>
        /// Shows a modal dialog to edit/create a new sample and returns the form values for the selected form
        /// </summary>
        /// <param name="spcform">The form that is selected</param>
        /// <param name="sample">The entered information</param>
        /// <param name="editingExistingSample"></param>
        /// <param name="info"></param>
        /// <param name="formValues">The form values of the selected form. The keys are the field numbers and the values the chosen item numbers, as CreateSPCSampleWithForm and EditSPCSampleWithForm take them</param>
        /// <param name="cacheForFieldItems"></param>
        /// <returns>User has hit OK or Cancel</returns>
        public static bool ShowEditSampleDialog(ISPCForms spcform, ISPCSample sample, bool editingExistingSample, string info, out Dictionary<int, int> formValues, string stringForParser, IDictionary<string, string> cacheForFieldItems = null)
        {
            // The sample dialog is shown modally. formValues is null unless OK is pressed.
            var viewmodel = new ViewModelNewSampleFromForm(spcform, editingExistingSample, info, sample, cacheForFieldItems, stringForParser);
            if (viewmodel != null)
            {
                var wrp = new ViewNewSampleFromForm
                {
                    DataContext = viewmodel
                };
                if (wrp.WrapAroundShowDialogWindow().GetValueOrDefault())
                {
                    formValues = new Dictionary<int, int>();
                    foreach (var availableField in viewmodel.AvailableFieldsForFormWithItems)
                    {
                        // Item number 0 is used when no item text matches the entered value. When
                        // several items match, the last one wins.
                        int itemnr = 0;
                        foreach (var item in availableField.SPCFieldItems)
                        {
                            if (item.SPCFieldItem.ItemValue == availableField.InputValueText)
                                itemnr = item.SPCFieldItem.ItemNr;
                        }
                        // Keyed by field number, so each field has exactly one entry.
                        formValues[availableField.Field.FieldNr] = itemnr;
                    }
                    return true;
                }
            }
            formValues = null;
            return false;
        }


        /// <summary>
        /// Show a messagebox with the question if the sample should be closed
        /// </summary>
        /// <param name="sample">The sample to close</param>
        /// <returns>if the user answered the message box with yes</returns>
        public static bool ShowConfirmCloseSampleMessageBox(ISPCSample sample)
        {
            // Yes is the default button, so pressing Enter confirms the close.
            return MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), string.Format(Resources.F1_Should_the_sample_with_sample_number_be_closed, sample.SampleNr), Resources.Close_sample, MessageBoxButton.YesNo,
                                                    MessageBoxImage.Question, MessageBoxResult.Yes, false);
        }

        /// <summary>
        /// Shows a DIalog for editing the Remark of a Sample
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="tester"></param>
        /// <returns>true if ok was pressed else false.</returns>
        public static bool ShowRemarkDialog(ISPCSample sample, ITester tester)
        {
            var joyStickButtonFunctionalityHandler = tester?.GetJoystickButtonFuctionalityHandler();

            var viewModel = new ViewModelRemark(sample.Remark, "Sample remark", null, tester);
            // The dialog runs inside the joystick wrapper, so the programmable joystick commands
            // in place before the dialog are kept across it; without a tester it runs alone.
            System.Action showDialog = delegate
            {
                var window = new ViewWindowRemark(viewModel);
                window.WrapAroundShowDialogWindow();
                if (viewModel.Confirmed)
                {
                    // The remark is changed only on confirm, so Cancel leaves the sample as it
                    // was.
                    sample.Remark = viewModel.Remark;
                }
            };
            if (joyStickButtonFunctionalityHandler != null)
            {
                joyStickButtonFunctionalityHandler.WrapAroundRememberingProgrammableJoystickCommands(showDialog);
            }
            else
            {
                showDialog();
            }

            return viewModel.Confirmed;
        }
    }
}
