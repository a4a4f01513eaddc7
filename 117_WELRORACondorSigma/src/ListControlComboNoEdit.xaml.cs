/*
 * Lets the operator pick one of a field's existing items from a combo box and, for the
 * select-or-add control type, add a new item through a separate entry box. The constructor filters
 * and sorts the shared collection as the other list controls do, and decides whether the Add
 * button is offered. Add, Cancel and Save switch between picking mode and entry mode by toggling
 * the buttons, the input boxes and the combo's enabled state. Save inserts a value only when it is
 * non-empty and not yet among the field's items. It then puts the new item in the shared
 * collection and on the field.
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
    /// Interaction logic for ListControlComboNoEdit.xaml
    /// </summary>
    public partial class ListControlComboNoEdit : UserControl
    {
        #region ListControlComboNoEdit StaticFilters
        /// <summary>
        /// Function used to filter the CollectionViewSource results.
        /// </summary>
        void FieldNrFilter(object sender, FilterEventArgs e)
        {
            // Only items of this control's field pass; other objects keep the default Accepted
            // value.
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
        #region ListControlComboNoEdit First Section
        /// <summary>
        /// CollectionViewSource containing the FieldItems.
        /// </summary>
        CollectionViewSource cvs_all_fielditems = new CollectionViewSource();
        #endregion
        #region ListControlComboNoEdit Fields
        private View_FIELD_FITM _fitem;
        private ObservableCollection<FITM_FieldItems> _all_fielditems;
        private ITesterRepository repository;
        #endregion
        #region ListControlComboNoEdit Constructors
        public ListControlComboNoEdit()
        {
            InitializeComponent();
        }
        public ListControlComboNoEdit(View_FIELD_FITM fitem, ObservableCollection<FITM_FieldItems> all_fielditems) : this()
        {
            MachineParameters config = App.MachineParameters;
            repository = config.repository;
            _all_fielditems = all_fielditems;
            _fitem = fitem;
            // 0 is the number the control type list gives the select-or-add type, so only that
            // type gets the Add button.
            if (fitem.FIELD_Control == 0)
            {
                ButtonAdd.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonAdd.Visibility = Visibility.Collapsed;
            }
            // _fitem is assigned before Source so the filter can read it.
            cvs_all_fielditems.Filter += FieldNrFilter;
            cvs_all_fielditems.Source = all_fielditems;
            cvs_all_fielditems.SortDescriptions.Add(new SortDescription("FITM_Value", ListSortDirection.Ascending));
            this.DataContext = fitem;
            comboFieldItems.ItemsSource = cvs_all_fielditems.View;
        }
        #endregion
        #region ListControlComboNoEdit ButtonMethods
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonAdd_Click");
            try
            {
                // Enters entry mode. The combo is disabled so the picked item cannot change while
                // a new value is typed.
                ButtonAdd.Visibility = Visibility.Collapsed;
                ButtonCancel.Visibility = Visibility.Visible;
                ButtonSave.Visibility = Visibility.Visible;
                comboFieldItems.IsEnabled = false;
                // An empty mask string uses the plain text box; any other mask is set on the
                // masked box, which then becomes visible.
                if (_fitem.FIELD_InputMask == "")
                {
                    textInput.Visibility = Visibility.Visible;
                    textInput.Focus();
                }
                else
                {
                    maskedtextvalue.Mask = _fitem.FIELD_InputMask;
                    maskInput.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");
            try
            {
                // Restores picking mode and clears both inputs so the next Add starts empty. The
                // field's item is not changed.
                ButtonCancel.Visibility = Visibility.Collapsed;
                ButtonSave.Visibility = Visibility.Collapsed;
                ButtonAdd.Visibility = Visibility.Visible;
                textInput.Visibility = Visibility.Collapsed;
                maskInput.Visibility = Visibility.Collapsed;
                maskedtextvalue.Text = "";
                textInput.Text = "";
                comboFieldItems.IsEnabled = true;
                comboFieldItems.Focus();
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                String newvalue = "";
                // With a mask, the text counts only when the mask is complete. An incomplete entry
                // leaves newvalue empty, so Save does nothing and entry mode stays open.
                if (_fitem.FIELD_InputMask == "")
                {
                    newvalue = textInput.Text;
                }
                else if (maskedtextvalue.MaskCompleted == true)
                {
                    newvalue = maskedtextvalue.Text;
                }

                if (!(String.IsNullOrEmpty(newvalue)))
                {
                    // Checks for an exact string match against the field's items from the
                    // repository. A duplicate shows an error message and keeps entry mode open
                    // with the typed text.
                    if (!repository.GetSPCFieldItemsForSPCField(_fitem.FIELD_FieldNr, null, false).Any(i => i.ItemValue == newvalue))
                    {
                        // Picking mode is restored before the insert, so it is back even if the
                        // repository returns no item.
                        ButtonCancel.Visibility = Visibility.Collapsed;
                        ButtonSave.Visibility = Visibility.Collapsed;
                        ButtonAdd.Visibility = Visibility.Visible;
                        textInput.Visibility = Visibility.Collapsed;
                        maskInput.Visibility = Visibility.Collapsed;
                        maskedtextvalue.Text = "";
                        textInput.Text = "";
                        comboFieldItems.IsEnabled = true;

                        FITM_FieldItems newitem = repository.InsertFieldItem(_fitem.FIELD_FieldNr);
                        if (newitem != null)
                        {
                            newitem.FITM_Value = newvalue;
                            repository.SavePendingChanges();
                            // Adding to the shared collection makes the new item appear in the
                            // filtered, sorted combo list.
                            _all_fielditems.Add(newitem);
                            _fitem.FITM_ItemNr = newitem.FITM_ItemNr;
                            _fitem.FITM_Value = newitem.FITM_Value;
                        }
                        comboFieldItems.Focus();
                    }
                    else
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.The_added_value_already_exists_Please_change_the_text_to_a_new_value_that_is_not_available, CondorSigma.Resources.Title_input_error, MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
        #endregion
    }
}
