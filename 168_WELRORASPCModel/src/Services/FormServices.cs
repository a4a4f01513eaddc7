/*
 * Static helpers that open the SPC form dialogs (form data, tester selection, barcode parser and
 * form editor), build a text signature of a form and its fields, and pick .form or .forms files.
 * Each dialog receives its view model as DataContext. The tester and barcode helpers persist
 * changes only when their dialog reports true, and the file pickers return null on cancel or
 * error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using WELRORA.Autograding;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    public static class FormServices
    {
        /// <summary>
        /// Shows the dialog modally and ignores its result, so nothing is saved here.
        /// </summary>
        public static void ShowFormDataDialog(ViewModelFormsEditor viewFormEditor)
        {
            var dialog = new ViewWindowFormData
            {
                DataContext = viewFormEditor
            };

            dialog.WrapAroundShowDialogWindow();
        }

        /// <summary>
        /// The tester selection is written back to the form only when the dialog returns true;
        /// false or null discards the changes.
        /// </summary>
        public static void ShowFormTestersDialog(ISPCForms spcform)
        {
            ViewModelTesterSelection tvm = new ViewModelTesterSelection(spcform);
            if (tvm != null)
            {
                ViewTestersSelection testerSelectionView = new ViewTestersSelection
                {
                    DataContext = tvm
                };
                if (testerSelectionView.WrapAroundShowDialogWindow()==true)
                {
                    tvm.SaveTesterSelection(spcform);
                }
            }
        }

        /// <summary>
        /// PrepareBarcodeServices must run before ShowBarcodeParser to supply the current tester,
        /// the settings and the form. The provider saves only when the parser returns true and a
        /// provider exists.
        /// </summary>
        public static void ShowBarcodeParser(ISPCForms spcform, IEnumerable<IStringParserData> availablebarcodedata)
        {
            var settings = SPCModel.GetSPCDataProviderSettings();
            BarcodeServices.PrepareBarcodeServices(SPCModel.GetTester(), settings, spcform);

            if (BarcodeServices.ShowBarcodeParser(availablebarcodedata) == true && SPCModel.GetSPCDataProviderInterface() != null)
            {
                SPCModel.GetSPCDataProviderInterface().Save();
            }
        }

        /// <summary>
        /// Returns the editor view without a window so that the caller can host it. With a null
        /// form, the editor opens with nothing selected.
        /// </summary>
        public static UIElement GetFormEditorUI(ISPCForms selectedspcform)
        {
            ViewModelFormsEditor vm = new ViewModelFormsEditor();
            if (selectedspcform != null)
            {
                vm.SelectForm(selectedspcform);
            }

            var dialog = new ViewFormsEditor { DataContext = vm };
            return dialog;
        }

        /// <summary>
        /// Shows the form editor, for the selected form. An window environment will be created.
        /// 
        /// When the result is 'true' meaning OK, all data is saved to the database in a single action using 
        /// the SPCDataProvider.Save() method. When the result is 'false' close event has been triggered using 
        /// the Cancel action and all data has been discarded.
        /// 
        /// When this event is received, actions have been taken.
        /// </summary>
        /// <param name="selectedspcform">the form to edit</param>
        /// <returns>if OK, data is saved to the database, if not, data has be discarded</returns>
        public static bool? ShowFormEditor(ISPCForms selectedspcform)
        {
            // A null form fails here, before any view model or window is created.
            if (selectedspcform == null)
            {
                throw new ArgumentException(@"Argument exception, parameter 'selectedspcform' is empty.");
            }

            string title = string.Format(Resources.ViewFormsEditor_WindowTitle, selectedspcform.Description);
            var ui = GetFormEditorUI(selectedspcform);
            var result = UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(title, ui);

            return result;
        }

        /// <summary>
        /// Builds a plain descriptive string rather than a computed hash: the form name and number,
        /// followed by the name, number and control of each field in provider order. Form A number
        /// 3 with field X number 1 gives "Form (A, 3), Field (X, 1, " followed by the control value
        /// and ")". Fields without a FieldReference are skipped, and a null form returns null
        /// before the provider is used.
        /// </summary>
        public static string GetFormHash(ISPCDataProviderInterface spcDataProviderInterface, ISPCForms form)
        {
            if (form == null)
            {
                return null;
            }

            var fields = spcDataProviderInterface.GetFormFieldsForForm(form.FormNr);

            string hashstring = string.Format("Form ({0}, {1})", form.Name, form.FormNr);

            foreach (ISPCFormFields field in fields)
            {
                var univeralfield = field.FieldReference;
                if (univeralfield != null)
                {
                    hashstring = String.Format("{0}, Field ({1}, {2}, {3})", hashstring, univeralfield.Name, univeralfield.FieldNr, univeralfield.FieldControl);
                }
            }

            return hashstring;
        }

        /// <summary>
        /// The dialog is created and shown inside WpfControlExtensions.Invoke. filename is set in
        /// that action and read after Invoke returns, so it stays null on cancel or on an
        /// exception, which is passed to Utils.HandleException. A given formName pre-fills the
        /// dialog with the .form extension added.
        /// </summary>
        public static string GetFormFilename(string formName=null, bool saveDialog = false)
        {
            string filename = null;
            WELRORA.UtilsManaged.WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    FileDialog dialog;

                    if (saveDialog == false)
                    {
                        dialog = new OpenFileDialog();
                    }
                    else
                    {
                        dialog = new SaveFileDialog();
                    }

                    dialog.Filter = @"Condor Sigma forms (*.form)|*.form|All files (*.*)|*.*";
                    if (formName != null) dialog.FileName = formName + ".form";
                    if (dialog.ShowDialog() == true)
                    {
                        filename = dialog.FileName;
                    }
                }
                catch (Exception e) 
                { 
                    Utils.HandleException(e); 
                }
            });

            return filename;
        }


        /// <summary>
        /// Works like GetFormFilename, but for the multi-form .forms extension and without a
        /// pre-filled file name.
        /// </summary>
        public static string GetMultipleFormsFilename(bool saveDialog = false)
        {
            string filename = null;
            WELRORA.UtilsManaged.WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    FileDialog dialog;

                    if (saveDialog == false)
                    {
                        dialog = new OpenFileDialog();
                    }
                    else
                    {
                        dialog = new SaveFileDialog();
                    }

                    dialog.Filter = @"Condor Sigma forms (*.forms)|*.forms|All files (*.*)|*.*";

                    if (dialog.ShowDialog() == true)
                    {
                        filename = dialog.FileName;
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            });

            return filename;
        }

    }
}
