/*
 * Shows one form field's items in a combo box and turns the operator's typed or picked text into
 * the field's item number and value. The constructor wraps the shared item collection in a
 * filtered, sorted view that holds only this field's items, and it preselects the field's stored
 * item. CheckInput, called from outside, reads the combo text. It either inserts a new item, when
 * editing is allowed and the text is new, or looks up an existing one. New items go into the
 * shared collection, so the view shows them without being rebuilt.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WELRORA.SPCDatabase;
using System.Collections.ObjectModel;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for ListControlCombo.xaml
    /// </summary>
    public partial class ListControlCombo : UserControl
    {
        #region ListControlCombo StaticFilters
        /// <summary>
        /// Function used to filter the CollectionViewSource results.
        /// </summary>
        void FieldNrFilter(object sender, FilterEventArgs e)
        {
            // Keeps only items of the field this control edits; other objects keep the default
            // Accepted value. The filter reads _fitem, so _fitem must be set before the filter
            // first runs.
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
        #region ListControlCombo First Section
        /// <summary>
        /// CollectionViewSource containing the FieldItems.
        /// </summary>
        CollectionViewSource cvs_all_fielditems = new CollectionViewSource();
        #endregion
        #region ListControlCombo Fields
        private View_FIELD_FITM _fitem;
        /// <summary>
        /// When true, CheckInput may add typed text as a new item.
        /// </summary>
        private Boolean _isEditable;
        private ObservableCollection<FITM_FieldItems> _all_fielditems;
        private ITesterRepository repository;
        #endregion
        #region ListControlCombo Constructors
        /// <summary>
        /// Initialize ListControlCombo
        /// Includes Filter and Populating FieldItem Combo.
        /// </summary>
        /// <param name="fitem">View_FIELD_FITM for the specific field.</param>
        /// <param name="all_fielditems">ObservableCollection of FITM_FieldItems</param>
        /// <param name="item">ListBoxItem used to search for TextBox element when updating combo</param>
        /// <param name="isEditable">Whether the control should support editing or not.</param>
        public ListControlCombo(View_FIELD_FITM fitem, ObservableCollection<FITM_FieldItems> all_fielditems, ListBoxItem item, Boolean isEditable)
        {
            InitializeComponent();
            MachineParameters config = App.MachineParameters;
            repository = config.repository;
            _all_fielditems = all_fielditems;
            _fitem = fitem;
            _isEditable = isEditable;
            // _fitem is assigned above because setting Source runs FieldNrFilter, which reads it.
            // Sorting is by FITM_Value, ascending.
            cvs_all_fielditems.Filter += FieldNrFilter;
            cvs_all_fielditems.Source = all_fielditems;
            cvs_all_fielditems.SortDescriptions.Add(new SortDescription("FITM_Value", ListSortDirection.Ascending));
            // The stored item is fetched from the repository and, when found, becomes the view's
            // current item. When it is null, the view keeps its default current item.
            FITM_FieldItems fitemselected = repository.GetFieldItem(_fitem.FIELD_FieldNr, _fitem.FITM_ItemNr);
            if (fitemselected != null)
            {
                cvs_all_fielditems.View.MoveCurrentTo(fitemselected);
            }
            this.DataContext = fitem;
            comboFieldItems.DataContext = cvs_all_fielditems.View;
            // Each time the hosting list box item is selected, the editable text part of the combo
            // template gets focus so the operator can type at once. A missing part is skipped, and
            // any exception goes to Utils.HandleException.
            item.Selected += (s, e) =>
                {
                    try
                    {
                        TextBox textbox = (TextBox)comboFieldItems.Template.FindName("PART_EditableTextBox", comboFieldItems);
                        if (textbox != null)
                        {
                            textbox.Focus();
                        }
                    }
                    catch (Exception ex) { Utils.HandleException(ex); }
                };
        }
        #endregion
        #region ListControlCombo StaticMethods
        /// <summary>
        /// Function used to gather a users input.
        /// </summary>
        public void CheckInput()
        {
            Utils45.LogFunctionCall(this, "CheckInput");
            try
            {
                String newvalue = comboFieldItems.Text;
                // Empty text changes nothing, so the field keeps its previous item.
                if (!(String.IsNullOrEmpty(newvalue)))
                {
                    // Text is compared by exact string equality against this field's items from
                    // the repository. On an editable control, a new value is inserted, saved and
                    // added to the shared collection before the field takes its number.
                    if ((_isEditable == true) && (!repository.GetSPCFieldItemsForSPCField(_fitem.FIELD_FieldNr, null, false).Any(i => i.ItemValue == newvalue)))
                    {
                        FITM_FieldItems newitem = repository.InsertFieldItem(_fitem.FIELD_FieldNr);
                        // If the repository returns no new item, the field is left unchanged.
                        if (newitem != null)
                        {
                            newitem.FITM_Value = newvalue;
                            repository.SavePendingChanges();
                            _all_fielditems.Add(newitem);
                            _fitem.FITM_ItemNr = newitem.FITM_ItemNr;
                            _fitem.FITM_Value = newitem.FITM_Value;
                            comboFieldItems.Focus();
                        }
                    }
                    else
                    {
                        Int32? itemnr = repository.GetSPCFieldItemsForSPCField(_fitem.FIELD_FieldNr, null, false).FirstOrDefault(i => i.ItemValue == newvalue)?.ItemNr;
                        if (itemnr != null)
                        {
                            _fitem.FITM_ItemNr = (Int32)itemnr;
                            _fitem.FITM_Value = newvalue;
                            comboFieldItems.Focus();
                        }
                        else
                        {
                            // Text that matches no item, possible when editing is off, is kept as
                            // the value with item number -1.
                            _fitem.FITM_ItemNr = -1;
                            _fitem.FITM_Value = newvalue;
                        }
                    }
                }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
        #endregion
    }
}
