/*
 * View model for one form line during sample entry. It loads the field's selectable items from the
 * SPC data provider, shows them sorted by value through a collection view, and holds the value the
 * user enters. InputValueText accepts a new value only if ValidateInputText approves it for the
 * field's control type; SetInputValueTextBypassingValidation skips that check. GotFocusCommand
 * tells the parent form view model which line is selected. SaveNewFieldItem stores a typed value
 * as a new field item when the list does not already contain it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Data;
using System.Globalization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    public class FormFieldsWithFieldItems : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// This is the parent form view model. The focus command writes the selected line to it,
        /// and EditingExistingSample reads from it. EditingExistingSample reports false when the
        /// parent is null.
        /// </summary>
        ViewModelNewSampleFromForm _parent;

        public ISPCFormFields FormField { get; private set; }

        public ISPCFields Field { get; private set; }

        public ObservableCollection<FieldItemWithPicture> SPCFieldItems { get; private set; }

        public ICollectionView CVSSPCFieldItems { get; private set; }

        bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        string _inputValueText;
        public string InputValueText
        { 
            get
            {
                return _inputValueText;
            }
            set
            {
                // A value that is unchanged or fails validation is dropped without notice: the
                // previous value stays and no change notification is raised.
                if (_inputValueText != value && ValidateInputText(value))
                {
                    _inputValueText = value;
                    OnPropertyChanged("InputValueText");
                }
            }
        }

        /// <summary>
        /// Indicates if an existing sample in a particular form is currently being edited
        /// </summary>
        public bool EditingExistingSample => _parent != null ? _parent.EditingExistingSample : false;

        public ICommand GotFocusCommand { get; private set; }

        /// <summary>
        /// To set a value WITHOUT validation
        /// </summary>
        /// <param name="value"></param>
        public void SetInputValueTextBypassingValidation(string value)
        {
            if (_inputValueText != value)
            {
                _inputValueText = value;
                OnPropertyChanged("InputValueText");
            }
        }

        /// <summary>
        /// Defaults to the moment this object is created.
        /// </summary>
        private DateTime _inputDateTime = DateTime.Now;
        public DateTime InputDateTime
        {
            get
            {
                return _inputDateTime;
            }
            set
            {
                if (_inputDateTime != value)
                {
                    _inputDateTime = value;
                    OnPropertyChanged("InputDateTime");
                }
            }
        }

        public FormFieldsWithFieldItems(ISPCFields field, ISPCFormFields formfield, ViewModelNewSampleFromForm parent)
        {
            _parent = parent;
            // Commands are created before the null check, so GotFocusCommand exists even when
            // field or formfield is null. In that case Field, FormField, SPCFieldItems and
            // CVSSPCFieldItems all stay null.
            InitCommands();
            if (field == null || formfield == null)
                return;

            Field = field;
            FormField = formfield;

            var datacoll = SPCModel.GetSPCDataProviderInterface();
            var tester = SPCModel.GetTester();
            // Items are requested for this field and the tester's serial number. When the data
            // provider is null, the whole call is skipped, including evaluating
            // tester.SerialNumber in its arguments, and the list stays empty.
            var spcfieldcoll = datacoll?.GetSPCFieldItemsForSPCField(field.FieldNr, tester.SerialNumber, true);


            SPCFieldItems = new ObservableCollection<FieldItemWithPicture>();
            CVSSPCFieldItems = CollectionViewSource.GetDefaultView(SPCFieldItems);
            // The view sorts ascending on the nested ItemValue path, so items are shown in value
            // order. The underlying collection keeps the provider's order.
            CVSSPCFieldItems.SortDescriptions.Add(new System.ComponentModel.SortDescription("SPCFieldItem.ItemValue", System.ComponentModel.ListSortDirection.Ascending));
            CVSSPCFieldItems.Refresh();

            if (spcfieldcoll != null && spcfieldcoll.Count > 0)
            {
                // Pictures are loaded only for control type 2; for other types no image files are
                // read.
                bool loadimage = field.FieldControl == 2;
                foreach (var fieldItem in spcfieldcoll)
                {
                    SPCFieldItems.Add(new FieldItemWithPicture(fieldItem, loadimage));
                }

                if (field.FieldControl == 5)
                {
                    InputValueText = null;
                }
                else
                {
                    // The provider's first item is used, not the first item in sorted order, and
                    // it passes through validation. Field and the items were set before this, so
                    // validation can see them. For types 1 and 2 the value is in the list and is
                    // accepted. For type 3 it already exists and is rejected, leaving null, unless
                    // an existing sample is being edited. For type 4 it is kept only if it parses
                    // as a date.
                    InputValueText = spcfieldcoll.FirstOrDefault().ItemValue;
                }
            }
        }

        private void InitCommands()
        {
            string clsname = "FormFieldsWithFieldItems";
            GotFocusCommand = new DelegateCommand(GotFocus(), $"{clsname}.GotFocus", false);
        }

        private Action<object> GotFocus()
        {
            // The parameter may be any line view model, not necessarily this one. It becomes the
            // parent's selected line only if it is not already selected; any other parameter is
            // ignored.
            return (x) =>
            {
                var item = x as FormFieldsWithFieldItems;
                if (item != null && !item.IsSelected)
                {
                    _parent.SelectedFormFieldItem = item;
                }
            };
        }

        /// <summary>
        /// Rules by FieldControl: 0 and 5 accept anything. 1 and 2 accept only an existing item
        /// value, so an empty list rejects everything. 3 accepts only a value not yet in the list,
        /// unless the list is empty or an existing sample is being edited. 4 accepts text that
        /// parses as a date in the current user's culture, or in the invariant culture when there
        /// is no user. Any other value, or a null Field, is rejected.
        /// </summary>
        bool ValidateInputText(string inputtext)
        {
            //fit string to known control validation rules
            if (Field?.FieldControl == 0 || Field?.FieldControl == 5) //no control/checkbox
                return true;

            if (Field?.FieldControl == 1 || Field?.FieldControl == 2) //Editable/Editlist
            {
                if (SPCFieldItems == null || SPCFieldItems.Count == 0)
                    return false;

                return SPCFieldItems.FirstOrDefault(i => i.SPCFieldItem.ItemValue == inputtext) != null;
            }
            else if (Field?.FieldControl == 3) //Uniqueaddable
            {
                if (SPCFieldItems == null || SPCFieldItems.Count == 0)
                    return true;
                if (EditingExistingSample)
                    return true;
                // This trace is written every time the lookup is reached, whether or not the value
                // then turns out to exist.
                Trace.WriteLine($"Invalidating '{inputtext}' for '{(byte)3}' since it already exists");
                return (SPCFieldItems.FirstOrDefault(i => i.SPCFieldItem.ItemValue == inputtext) == null);
            }
            else if (Field?.FieldControl == 4) //Calendar
            {
                var user = SPCModel.GetMachineParameters()?.CurrentUser;
                if (user == null)
                    return DateTime.TryParse(inputtext, CultureInfo.InvariantCulture, DateTimeStyles.None, out System.DateTime date);
                return DateTime.TryParse(inputtext, user.Culture, DateTimeStyles.None, out System.DateTime userdate);
            }

            return false;
        }

        /// <summary>
        /// Adds the input as a new item only if it is non-null, a data provider exists and no item
        /// already has that value. The provider creates the record for this field, the value is
        /// set, the provider saves, and then the wrapper is appended and the view refreshed so the
        /// item appears in sorted position. The new wrapper loads its picture whatever the control
        /// type.
        /// </summary>
        internal void SaveNewFieldItem()
        {
            var datacoll = SPCModel.GetSPCDataProviderInterface();
            SPCModel.GetSPCDataProviderSettings();

            if (InputValueText != null && datacoll != null && SPCFieldItems.FirstOrDefault(i => i.SPCFieldItem.ItemValue ==    InputValueText) == null)
            {
                var spenwitem = datacoll.InsertSPCFieldItem(Field.FieldNr);
                spenwitem.ItemValue = InputValueText;
                datacoll.Save();
                SPCFieldItems.Add(new FieldItemWithPicture(spenwitem));
                CVSSPCFieldItems.Refresh();
            }
        }
    }
}
