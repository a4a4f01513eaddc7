/*
 * Edits a form: its header data, its ordered list of form fields, drag and drop of fields, a
 * preview and a barcode dialog. The constructor takes the repository from the shared machine
 * parameters, nests a UserControlFormData for the header, binds the list to the given form-field
 * collection and selects its last entry. Dropping "field" data inserts a form field through the
 * repository and appends it. Dragging an entry out sends its FIELD_Fields under the format
 * "drag_item". Selecting an entry pushes its field to the front of the caller's curr_field
 * collection. Pending repository changes are saved when the control unloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlForm.xaml
    /// </summary>
    public partial class UserControlForm : UserControl
    {
        /// <summary>
        /// This switch only gates the function-call log in UserControlForm_Unloaded.
        /// </summary>
        private static TraceSwitch tsBuildingUpUI = new TraceSwitch("logBuildingUpUI", "");

        private ObservableCollection<FFLD_FormFields> _formfieldlist;
        private ObservableCollection<FIELD_Fields> _curr_field;
        private FORM_Forms _form;
        /// <summary>
        /// The mouse position in window coordinates at left-button down. MouseMove measures drag
        /// distance from this point.
        /// </summary>
        private Point _startPoint;
        private ITesterRepository repository;
        private ITester _tester;

        public UserControlForm()
        {
            InitializeComponent();
        }

        public UserControlForm(FORM_Forms form, 
                               ObservableCollection<FIELD_Fields> fieldlist, 
                               ObservableCollection<FFLD_FormFields> formfields,
                               ObservableCollection<FIELD_Fields> curr_field,
                               ITester tester
                              ) :
            this()
        {
            var machineParameters = App.MachineParameters;
            repository = machineParameters.repository;
            
            _form = form;
            _curr_field = curr_field;
            _formfieldlist = formfields;
            _tester = tester;

            if (_form != null)
            {
                // The grid's DataContext is only the form number, not the form object. A null form
                // leaves it unset.
                this.gridForm.DataContext = _form.FORM_FormNr;
            }

            // The header editor shares this control's repository, form and tester.
            groupPlaceholderFormData.Content = new UserControlFormData(this.repository, form, tester);
            listFormFields.DataContext = _formfieldlist;
            // For an empty list this selects index -1, which means nothing is selected. For three
            // fields it selects index 2.
            listFormFields.SelectedIndex = _formfieldlist.Count() - 1;
        }

        private void listFormFields_DragEnter(object sender,
                                              DragEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            { 
                // item is not a drag source OR sender equals source   
                if (!e.Data.GetDataPresent("field") ||
                    sender == e.Source)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void listFormFields_Drop(object sender,
                                         DragEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (e.Data.GetDataPresent("field"))
                {
                    FIELD_Fields f = e.Data.GetData("field")as FIELD_Fields;
                    // The form field is added to the list and selected only when the repository
                    // returns a new row. A null result leaves the list unchanged.
                    FFLD_FormFields newitem = repository.InsertFormField(_form.FORM_FormNr, f.FIELD_FieldNr, false);
                    if (newitem != null)
                    {
                        _formfieldlist.Add(newitem);
                        listFormFields.SelectedItem = newitem;
                        System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " executeFormFieldInsert " + newitem.FFLD_FormNr + ", " + newitem.FFLD_FieldNr);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void listFormFields_PreviewMouseLeftButtonDown(object sender,
                                                               MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            { 
                _startPoint = e.GetPosition(null);
            }
            catch ( Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void listFormFields_MouseMove(object sender, 
                                              MouseEventArgs e)
        {
            // Either axis must pass the system minimum. With a minimum of 4 px, moving 10 px right
            // and 2 px down starts a drag.
            Point mousePos = e.GetPosition(null);
            // The vector runs from the current position to the start point. Only its absolute
            // components are compared.
            Vector diff = _startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed &&
                ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)))
            {
                // Get the dragged ListViewItem
                ListBox l = sender as ListBox;
                if (l.SelectedIndex >= 0)
                {
                    // This reads _formfieldlist by the selected index, so it relies on the list
                    // box showing that collection in the same order.
                    FFLD_FormFields formfield = _formfieldlist.ElementAt(l.SelectedIndex);
                    if (formfield != null)
                    {
                        FIELD_Fields field = repository.GetField(formfield.FFLD_FieldNr);
                        if (field != null)
                        {
                            // The drag data format is "drag_item", while this list's Drop handler
                            // only accepts "field".
                            DataObject dragData = new DataObject("drag_item", field);

                            DragDrop.DoDragDrop(l, dragData, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        private void UserControlForm_Unloaded(object sender,
                                              RoutedEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }
            try
            {
                // Form-field inserts made by Drop are saved when the control unloads.
                repository.SavePendingChanges();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void listFormFields_SelectionChanged(object sender,
                                                     SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            { 
                FFLD_FormFields f = listFormFields.SelectedItem as FFLD_FormFields;
                if (f != null)
                {
                    FIELD_Fields _f = repository.GetField(f.FFLD_FieldNr);
                    if (_f != null)
                    {
                        // The newest selection goes to index 0 of the caller's collection, and
                        // earlier entries stay after it.
                        _curr_field.Insert(0, _f);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonPreview_Click(object sender,
                                         RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            { 
                // One preview row is built for each form field whose field still exists. Its value
                // is empty, and its item number is the field's first item, or 0 when the field has
                // no items.
                List<View_FIELD_FITM> filledData = new List<View_FIELD_FITM>();
                foreach (FFLD_FormFields field in _formfieldlist)
                {
                    FIELD_Fields fi = repository.GetField(field.FFLD_FieldNr);
                    if (fi != null)
                    {
                        View_FIELD_FITM item = new View_FIELD_FITM();
                        item.FIELD_FieldNr = fi.FIELD_FieldNr;
                        item.FIELD_Control = fi.FIELD_Control;
                        item.FIELD_Name = fi.FIELD_Name;
                        item.FIELD_InputMask = fi.FIELD_InputMask;
                        var sitem = repository.GetFirstFieldItem(fi.FIELD_FieldNr);
                        if (sitem != null)
                        {
                            item.FITM_ItemNr = sitem.FITM_ItemNr;
                        } else
                        {
                            item.FITM_ItemNr = 0;
                        }
                        item.FITM_Value = "";
                        filledData.Add(item);
                    }
                }
                // The sample is passed as null, so the window opens on the empty preview rows.
                var newformwindow = new WindowNewSample(Window.GetWindow(this), _form, filledData, (SAMP_Samples)null, _tester, false, false, false);
                newformwindow.ShowInTaskbar = false;
                // The title is the form name followed by the localized preview label in angle
                // brackets.
                newformwindow.Title = _form.FORM_Name + " <" +  WELRORA.CondorSigma.Resources.Preview + ">";
                newformwindow.ShowDialog();
                // After the dialog closes, the rows are written to the trace, one line per row:
                // field number, name and item number.
                Trace.WriteLine("Fields in this form:");
                foreach (var item in filledData)
                {
                    Trace.WriteLine(item.FIELD_FieldNr + " " + item.FIELD_Name + " " + item.FITM_ItemNr);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        // user can scan barcode to get form data
        private void ButtonBarcode_Click(object sender,
                                         RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The barcode dialog is opened modally for this form and tester.
                var scanbarcode = new WindowBarcodeParser(Window.GetWindow(this), _tester, _form);
                scanbarcode.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

    }
}
