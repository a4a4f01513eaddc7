/*
 * Builds the rows of a form-entry dialog for one sample. Each field of the form, sorted by line
 * number, becomes a FormFieldsWithFieldItems row whose starting text comes from the stored sample
 * values, then a barcode parse, then the caller's cache. The constructor does all the work and
 * selects the first row at the end. With no form or no data provider the row list stays empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Entry of the form values of a new (or edited) sample. One row per field of the form, in
    /// line order. The value of a row comes, in this order of preference, from the sample being
    /// edited, from the barcode string (through the field's barcode parser) and from the cache of
    /// values given by the caller.
    /// </summary>
    public class ViewModelNewSampleFromForm : SimpleINotifyPropertyChangedImplementation
    {
        private FormFieldsWithFieldItems _selectedFormFieldItem;

        public ISPCForms Form { get; }
        public string Info { get; }
        public bool EditingExistingSample { get; }
        public ObservableCollection<FormFieldsWithFieldItems> AvailableFieldsForFormWithItems { get; } = new ObservableCollection<FormFieldsWithFieldItems>();

        public FormFieldsWithFieldItems SelectedFormFieldItem
        {
            get { return _selectedFormFieldItem; }
            set
            {
                if (_selectedFormFieldItem != value)
                {
                    _selectedFormFieldItem = value;
                    OnPropertyChanged(nameof(SelectedFormFieldItem));
                }
            }
        }

        /// <summary>
        /// stringForParser and cacheForFieldItems may be null or empty; the matching source is then
        /// skipped for every field.
        /// </summary>
        public ViewModelNewSampleFromForm(ISPCForms spcform, bool editingExistingSample, string info, ISPCSample sample, IDictionary<string, string> cacheForFieldItems, string stringForParser)
        {
            Form = spcform;
            Info = info;
            EditingExistingSample = editingExistingSample;

            ISPCDataProviderInterface dataProvider = SPCModel.GetSPCDataProviderInterface();
            if (spcform == null || dataProvider == null)
            {
                return;
            }

            // Stored values are read only when editing and a sample is given. Otherwise
            // sampleValues stays null and the lookup below gives null for every field.
            IList<ISPCFieldItemsForSample> sampleValues = (editingExistingSample && sample != null) ? dataProvider.GetAllFieldItemsForSampleNr(sample.SampleNr) : null;

            foreach (ISPCFormFields formField in dataProvider.GetFormFieldsForForm(spcform.FormNr).OrderBy(f => f.LineNr))
            {
                var row = new FormFieldsWithFieldItems(formField.FieldReference, formField, this);

                // A stored value wins even when it is an empty string, because only null falls
                // through to the next source.
                string value = sampleValues?.FirstOrDefault(v => v.FieldNr == formField.FieldNr)?.ItemValue;
                if (value == null && !string.IsNullOrEmpty(stringForParser) && formField.BarcodeParser != null)
                {
                    // The field keeps its parser as bytes, which are turned back into an object
                    // here. If they do not give a BarcodeStringParser, the cast gives null and no
                    // parse is done.
                    var parser = WELRORA.UtilsManaged.Utils.GetObjectFromByteArray(formField.BarcodeParser, typeof(BarcodeStringParser)) as BarcodeStringParser;
                    value = parser?.Parse(stringForParser);
                }
                if (value == null && cacheForFieldItems != null && formField.FieldReference != null)
                {
                    // The cache is keyed by the field reference's name. A missing key leaves value
                    // null.
                    cacheForFieldItems.TryGetValue(formField.FieldReference.Name, out value);
                }
                if (value != null)
                {
                    // When no source gives a value, the row keeps the text it was built with.
                    row.InputValueText = value;
                }
                AvailableFieldsForFormWithItems.Add(row);
            }
            // This is null when the form has no fields.
            SelectedFormFieldItem = AvailableFieldsForFormWithItems.FirstOrDefault();
        }
    }
}
