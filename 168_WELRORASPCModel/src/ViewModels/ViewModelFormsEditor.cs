/*
 * Lists the SPC forms for the current tester's serial number, keeps one form selected and shows
 * that form's lines, ordered by line number and wrapped as FormFields. Picking a different form
 * reloads its lines, and new or copied forms are added to the list and then selected, which loads
 * their lines as well. Deleting a line asks for confirmation, then removes the record through the
 * data provider and the wrapper from the list. Save has every shown line save its parser first and
 * then lets the data provider write all changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The forms editor: the forms in the database, the selected form and its lines. Changes are
    /// made on the records of the data provider and written by Save.
    /// </summary>
    public class ViewModelFormsEditor : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Fetched once in the constructor and may be null, so every use checks it; with no
        /// provider the lists stay empty and the editing commands change nothing.
        /// </summary>
        private readonly ISPCDataProviderInterface _dataProvider;
        private ISPCForms _selectedForm;
        private FormFields _selectedFormField;

        public ObservableCollection<ISPCForms> AvailableForms { get; } = new ObservableCollection<ISPCForms>();
        public ObservableCollection<FormFields> SelectedFormFields { get; } = new ObservableCollection<FormFields>();

        public ISPCForms SelectedForm
        {
            get { return _selectedForm; }
            set
            {
                // The equality check keeps a re-set of the same form from clearing and reloading
                // its lines.
                if (_selectedForm != value)
                {
                    _selectedForm = value;
                    OnPropertyChanged(nameof(SelectedForm));
                    // Runs after the assignment because LoadFormFields reads SelectedForm.
                    LoadFormFields();
                }
            }
        }

        public FormFields SelectedFormField
        {
            get { return _selectedFormField; }
            set
            {
                if (_selectedFormField != value)
                {
                    _selectedFormField = value;
                    OnPropertyChanged(nameof(SelectedFormField));
                }
            }
        }

        public ICommand NewFormCommand { get; }
        public ICommand CopyFormCommand { get; }
        public ICommand DeleteFieldFromFormCommand { get; }
        public ICommand FormDataCommand { get; }
        public ICommand FormTestersCommand { get; }
        public ICommand BarcodeParserCommand { get; }
        public ICommand SaveCommand { get; }

        public ViewModelFormsEditor()
        {
            _dataProvider = SPCModel.GetSPCDataProviderInterface();
            string name = nameof(ViewModelFormsEditor);
            NewFormCommand = new RelayCommand(NewForm, $"{name}.{nameof(NewForm)}");
            CopyFormCommand = new RelayCommand(CopyForm, $"{name}.{nameof(CopyForm)}");
            DeleteFieldFromFormCommand = new RelayCommand(DeleteFieldFromForm, $"{name}.{nameof(DeleteFieldFromForm)}");
            FormDataCommand = new RelayCommand(() => FormServices.ShowFormDataDialog(this), $"{name}.FormData");
            // FormTesters and BarcodeParser do nothing without a selected form, while FormData
            // receives the whole view model.
            FormTestersCommand = new RelayCommand(() => { if (SelectedForm != null) FormServices.ShowFormTestersDialog(SelectedForm); }, $"{name}.FormTesters");
            BarcodeParserCommand = new RelayCommand(() => { if (SelectedForm != null) FormServices.ShowBarcodeParser(SelectedForm, SelectedFormFields); }, $"{name}.BarcodeParser");
            SaveCommand = new RelayCommand(Save, $"{name}.{nameof(Save)}");
            // Runs last, after the provider and commands are set.
            LoadForms();
        }

        public void LoadForms()
        {
            // Cleared first so a reload replaces the list; a null result from the provider leaves
            // it empty.
            AvailableForms.Clear();
            // Without a tester a null serial number is passed on.
            var forms = _dataProvider?.GetAllSPCForms(SPCModel.GetTester()?.SerialNumber, false);
            if (forms != null)
            {
                foreach (ISPCForms form in forms)
                {
                    AvailableForms.Add(form);
                }
            }
        }

        /// <summary>
        /// Selects the form with the number of <paramref name="spcform"/> in the list.
        /// </summary>
        public void SelectForm(ISPCForms spcform)
        {
            // Matching by FormNr makes the selection the instance held in AvailableForms; if no
            // form matches, spcform itself is selected, and a null spcform clears the selection.
            SelectedForm = AvailableForms.FirstOrDefault(f => f.FormNr == spcform?.FormNr) ?? spcform;
        }

        private void LoadFormFields()
        {
            // Cleared even when no form is selected, so deselecting empties the lines.
            SelectedFormFields.Clear();
            if (SelectedForm == null || _dataProvider == null)
            {
                return;
            }
            // Sorted by LineNr so the list follows line numbers whatever order the provider
            // returns.
            foreach (ISPCFormFields formField in _dataProvider.GetFormFieldsForForm(SelectedForm.FormNr).OrderBy(f => f.LineNr))
            {
                SelectedFormFields.Add(new FormFields(formField, formField.FieldReference));
            }
        }

        private void NewForm()
        {
            ISPCForms form = _dataProvider?.InsertSPCForm();
            if (form != null)
            {
                AvailableForms.Add(form);
                // Added before selecting so the new form is in the list; the setter then loads its
                // lines.
                SelectedForm = form;
            }
        }

        private void CopyForm()
        {
            if (SelectedForm == null) return;
            ISPCForms form = _dataProvider?.CopySPCForm(SelectedForm);
            if (form != null)
            {
                AvailableForms.Add(form);
                SelectedForm = form;
            }
        }

        private void DeleteFieldFromForm()
        {
            if (SelectedFormField == null || _dataProvider == null) return;
            // The dialog defaults to No and any answer but Yes aborts; a missing resource text
            // falls back to "{0}", showing only the line info, with the form name as title.
            if (Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), string.Format(Resources.ViewModelFormsEditor_DeleteFieldFromFormMessage ?? "{0}", SelectedFormField.LineInfo), SelectedForm?.Name, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false) != MessageBoxResult.Yes)
            {
                return;
            }
            // The record is deleted through the provider before its wrapper leaves the list.
            _dataProvider.DeleteObject(SelectedFormField.FormField);
            SelectedFormFields.Remove(SelectedFormField);
        }

        private void Save()
        {
            // Parsers are saved first so whatever SaveParser changes is part of the provider's
            // Save.
            foreach (FormFields formField in SelectedFormFields)
            {
                formField.SaveParser();
            }
            _dataProvider?.Save();
        }
    }
}
