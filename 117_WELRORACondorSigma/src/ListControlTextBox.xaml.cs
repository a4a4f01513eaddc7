/*
 * Lets the operator type a new value for a field and stores it as a new item. The input is a plain
 * or masked text box, depending on the field's input mask. The constructor shows the current value
 * in whichever box applies. Save accepts only a value not already among the field's items, inserts
 * it through the repository, and puts it on the field and in the shared collection.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using System.Collections.ObjectModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Diagnostics;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for ListControlTextBox.xaml
    /// </summary>
    public partial class ListControlTextBox : UserControl
    {
        #region ListControlTextBox Fields
        private View_FIELD_FITM _fitem;
        private ObservableCollection<FITM_FieldItems> _all_fielditems;
        #endregion
        #region ListControlTextBox Constructors
        public ListControlTextBox()
        {
            InitializeComponent();
        }
        public ListControlTextBox(View_FIELD_FITM fitem, ObservableCollection<FITM_FieldItems> all_fielditems) : this()
        {
            _all_fielditems = all_fielditems;
            _fitem = fitem;
            this.DataContext = fitem;
            // An empty current value marks the field as having no item, with item number -1.
            if (String.IsNullOrEmpty(fitem.FITM_Value))
            {
                _fitem.FITM_ItemNr = -1;
            }
            // A null or empty mask selects the plain text box; otherwise the mask is set before
            // the text is assigned.
            if (String.IsNullOrEmpty(fitem.FIELD_InputMask))
            {
                textInput.Text = fitem.FITM_Value;
                textInput.Visibility = Visibility.Visible;
            }
            else
            {
                maskedtextvalue.Mask = fitem.FIELD_InputMask;
                maskedtextvalue.Text = fitem.FITM_Value;
                maskInput.Visibility = Visibility.Visible;
            }
        }
        #endregion

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                String newvalue = "";
                if (String.IsNullOrEmpty(_fitem.FIELD_InputMask))
                {
                    newvalue = textInput.Text;
                }
                else if (maskedtextvalue.MaskCompleted == true)
                {
                    newvalue = maskedtextvalue.Text;
                }

                Trace.WriteLine("Show input text: " + newvalue);


                if (String.IsNullOrEmpty(newvalue) == false)
                {
                    ITesterRepository repository = App.MachineParameters.repository;
                    // Values already among the field's items, by exact string match, are refused
                    // with an error message, and the field is left unchanged.
                    if (!repository.GetSPCFieldItemsForSPCField(_fitem.FIELD_FieldNr, null, false).Any(i => i.ItemValue == newvalue))
                    {
                        FITM_FieldItems newitem = repository.InsertFieldItem(_fitem.FIELD_FieldNr);
                        if (newitem != null)
                        {
                            newitem.FITM_Value = newvalue;
                            // The field takes the new item's number and value before the save.
                            _fitem.FITM_ItemNr = newitem.FITM_ItemNr;
                            _fitem.FITM_Value = newitem.FITM_Value;
                            repository.SavePendingChanges();
                            _all_fielditems.Add(newitem);
                        }
                    }
                    else
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.The_added_value_already_exists_Please_change_the_text_to_a_new_value_that_is_not_available, CondorSigma.Resources.Title_input_error, MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
    }
}
