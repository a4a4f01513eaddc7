/*
 * Lets the operator set a field's value by picking a day in a calendar. The constructor reads the
 * field's stored value as a date and preselects it. Each selection change looks for an item of the
 * field whose value is that day's short date string, and inserts and saves one when none exists.
 * As a result, each distinct day picked becomes its own item. The field then holds that item's
 * number and the short date string as its value.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WELRORA.SPCDatabase;
using System.Collections.ObjectModel;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for ListControlDatePicker.xaml
    /// </summary>
    public partial class ListControlDatePicker : UserControl
    {
        #region ListControlDatePicker StaticFilters
        /// <summary>
        /// Function used to filter the CollectionViewSource results.
        /// </summary>
        void FieldNrFilter(object sender, FilterEventArgs e)
        {
            FITM_FieldItems fitem = e.Item as FITM_FieldItems;
            if (fitem != null)
            {
                if (fitem.FITM_FieldNr == _fitem.FIELD_FieldNr)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }
        #endregion
        #region ListControlDatePicker First Section
        /// <summary>
        /// CollectionViewSource containing the FieldItems.
        /// </summary>
        CollectionViewSource cvs_all_fielditems = new CollectionViewSource();
        #endregion
        #region ListControlDatePicker Fields
        private View_FIELD_FITM _fitem;
        private ObservableCollection<FITM_FieldItems> _all_fielditems;
        private ITesterRepository repository;
        /// <summary>
        /// Starts at today and is replaced in the constructor by the parsed stored value.
        /// </summary>
        private DateTime _date = DateTime.Today;
        #endregion
        #region ListControlDatePicker Constructors
        public ListControlDatePicker()
        {
            InitializeComponent();
        }
        public ListControlDatePicker(View_FIELD_FITM fitem, ObservableCollection<FITM_FieldItems> all_fielditems) : this()
        {
            MachineParameters config = App.MachineParameters;
            repository = config.repository;
            _all_fielditems = all_fielditems;
            _fitem = fitem;
            this.DataContext = fitem;
            // The stored value is parsed in the current culture, the same culture
            // ToShortDateString writes; an unreadable value falls back to today.
            if (!DateTime.TryParse(_fitem.FITM_Value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out _date))
            {
                // On failure, TryParse has written DateTime.MinValue into _date, so today must be
                // set again here.
                _date = DateTime.Today;
            }
            datecalendar.SelectedDate = _date;
        }
        #endregion
        #region ListControlDatePicker SelectedDateChanged
        private void datecalendar_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "datecalendar_SelectedDateChanged");
            try
            {
                // Casting the nullable selection throws when no date is selected.
                // Utils.HandleException then receives the exception, and the field is left as it
                // was.
                _date = (DateTime)datecalendar.SelectedDate;
                // The lookup key is ToShortDateString in the current culture, the same format the
                // constructor parses, so a saved value reads back as the same day.
                Int32? itemnr = repository.GetSPCFieldItemsForSPCField(_fitem.FIELD_FieldNr, null, false).FirstOrDefault(i => i.ItemValue == _date.ToShortDateString())?.ItemNr;
                if (itemnr == null)
                {
                    // The repository creates the new item for this field number. The field takes
                    // the item's number and value before the save.
                    FITM_FieldItems newitem = repository.InsertFieldItem(_fitem.FIELD_FieldNr);
                    if (newitem != null)
                    {
                        _fitem.FITM_ItemNr = newitem.FITM_ItemNr;
                        _fitem.FITM_Value = _date.ToShortDateString();
                        newitem.FITM_Value = _fitem.FITM_Value;
                        repository.SavePendingChanges();
                        // Added to the shared collection so it holds the new date item too.
                        _all_fielditems.Add(newitem);
                    }
                }
                else
                {
                    _fitem.FITM_ItemNr = (Int32)itemnr;
                    _fitem.FITM_Value = _date.ToShortDateString();
                }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
        #endregion
    }
}
