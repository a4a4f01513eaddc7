/*
 * Collects the field values for a new sample on a form and reports the outcome through the static
 * ValueOk flag. The window builds one list-box control per form field from the shared field items.
 * Values can come from the operator, from the tester's joystick buttons, or from a barcode. A
 * barcode is read either by the tester on a background task or through a manual input dialog.
 * ParseBarcode maps parser output onto field items, inserting new items for editable fields, then
 * rebuilds the controls and confirms on its own once every form field was parsed. Confirmation
 * refuses to close while any field has a negative FITM_ItemNr.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SPCDatabase;
using System.Windows.Input;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.TesterInterface;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowNewSample.xaml
    /// </summary>
    public partial class WindowNewSample : Window
    {
        #region Private variables
        private MachineParameters machineParameters;
        private ITesterRepository repository;
        private FORM_Forms _form;
        private ITester _tester;
        /// <summary>
        /// All known field items, shared by every list control and extended by ParseBarcode when it
        /// inserts a new value.
        /// </summary>
        private ObservableCollection<FITM_FieldItems> _allfielditems;
        /// <summary>
        /// One entry per form field, holding the chosen value and item number; NewSampleConfirmed
        /// treats a negative FITM_ItemNr as unresolved input.
        /// </summary>
        private List<View_FIELD_FITM> _setformfielditems;
        /// <summary>
        /// When true, cancelling first asks for confirmation; the Delete joystick button clears it
        /// so that cancel closes at once.
        /// </summary>
        private bool _measurementwarning;
        private string ScannedCode { get; set; }
        /// <summary>
        /// Set by a failed or empty scan and blocks confirmation until the operator answers Yes to
        /// the warning; an internal scan resets it before it starts.
        /// </summary>
        private bool barcodeScanError;
        #endregion Private variables

        #region Public variables
        public static string HelpText;
        /// <summary>
        /// Static result flag that outlives the window; it is set true only when NewSampleConfirmed
        /// passes every check and closes the window.
        /// </summary>
        public static bool ValueOk;
        #endregion Public variables

        #region Public constructors
        /// <summary>
        /// Fetches the shared machine parameters and repository; the full constructor chains here
        /// so both are set before it uses them.
        /// </summary>
        public WindowNewSample()
        {
            InitializeComponent();
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;
        }
        #endregion Public constructors

        #region Public methods
        public WindowNewSample(Window owner, FORM_Forms form, List<View_FIELD_FITM> setformfielditems, SAMP_Samples latestsample, ITester tester, bool measurementwarning, bool autoBarcodeScan, bool externalScanner)
            : this()
        {
            Owner = owner;
            ValueOk = false;
            _form = form;
            _setformfielditems = setformfielditems;
            _measurementwarning = measurementwarning;
            _tester = tester;
            // components
            this.stackBackCodeScanner.DataContext = this.machineParameters;
            // The tester serial number is used as a filter only when FilterOnTester is on and a
            // tester exists; otherwise null is passed so all field items are loaded.
            string testerFilter = (machineParameters.FilterOnTester && tester != null) ? tester.SerialNumber : null;
            List<FITM_FieldItems> allfielditems = repository.GetAllFieldItems(testerFilter);
            // A null result becomes an empty collection so that the controls and ParseBarcode can
            // always enumerate it.
            if (allfielditems == null)
            {
                _allfielditems = new ObservableCollection<FITM_FieldItems>();
            }
            else
            {
                _allfielditems = new ObservableCollection<FITM_FieldItems>(allfielditems);
            }
            textFromDescription.Text = form.FORM_Description;
            Trace.WriteLine("Latest sample : " + latestsample);
            LoadSelectedItems();
            // Runs once the window is shown: it selects the first field and removes the Tab
            // handler before adding it, so it is never attached twice.
            this.Loaded += (s, e) =>
            {
                this.listFormControls.SelectedIndex = 0;
                this.KeyUp -= new KeyEventHandler(WindowNewSample_KeyUp);
                this.KeyUp += new KeyEventHandler(WindowNewSample_KeyUp);
                // Tester buttons and any automatic scan are set up only when a tester was given.
                if (tester != null)
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed += new EventHandler<BtnPressedEventArgs>(tester_BtnPressed);
                    // With autoBarcodeScan, externalScanner chooses the manual dialog or the
                    // tester scan. Otherwise a form with a barcode uses the configured scanner,
                    // passing true so that OK, Cancel and the list stay locked during the scan,
                    // and falls back to the manual dialog.
                    if (autoBarcodeScan)
                    {
                        if (externalScanner)
                        {
                            ScanBarcodeWithExternalScanner();
                        }
                        else
                        {
                            ScanBarcodeWithInternalScanner(autoBarcodeScan);
                        }
                    }
                    else if (!String.IsNullOrEmpty(form.FORM_Barcode))
                    {
                        if (machineParameters.barcodeScanner != null) //automatic barcode scanner scan
                        {
                            ScanBarcodeWithInternalScanner(true);
                        }
                        else //manual scan
                        {
                            ScanBarcodeWithExternalScanner();
                        }
                    }
                }
            };

            // Detaches the handlers; a new delegate for the same method and target compares equal,
            // so the original subscription is removed.
            this.Unloaded += (s, e) =>
            {
                this.KeyUp -= new KeyEventHandler(WindowNewSample_KeyUp);
                if (tester != null)
                    ((ITesterSupportForEditingMethods)tester).BtnPressed -= new EventHandler<BtnPressedEventArgs>(tester_BtnPressed);
            };
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Clears and rebuilds the list from _setformfielditems, so a call after parsing shows the
        /// new values. A field whose control type matches none of the five cases gets no row.
        /// </summary>
        private void LoadSelectedItems()
        {
            listFormControls.Items.Clear();
            foreach (var item in _setformfielditems)
            {
                ListBoxItem li = new ListBoxItem();
                switch (item.FIELD_Control)
                {
                    // SelectAddText with no input mask gets an editable combo; with a mask it gets
                    // the non-editable combo.
                    case FieldControlTypesMagicNumbers.SelectAddText:
                        if (item.FIELD_InputMask == null || item.FIELD_InputMask == "")
                        {
                            li.Content = new ListControlCombo(item, _allfielditems, li, true);
                            listFormControls.Items.Add(li);
                        }
                        else
                        {
                            li.Content = new ListControlComboNoEdit(item, _allfielditems);
                            listFormControls.Items.Add(li);
                        }
                        break;
                    case FieldControlTypesMagicNumbers.SelectOnlyText:
                        li.Content = new ListControlCombo(item, _allfielditems, li, false);
                        listFormControls.Items.Add(li);
                        break;
                    case FieldControlTypesMagicNumbers.SelectOnlyImagesText:
                        li.Content = new ListControlComboImages(item, _allfielditems);
                        listFormControls.Items.Add(li);
                        break;
                    case FieldControlTypesMagicNumbers.AddOnlyText:
                        li.Content = new ListControlTextBox(item, _allfielditems);
                        listFormControls.Items.Add(li);
                        break;
                    case FieldControlTypesMagicNumbers.CalendarText:
                        li.Content = new ListControlDatePicker(item, _allfielditems);
                        listFormControls.Items.Add(li);
                        break;
                }
            }
        }

        private void WindowNewSample_KeyUp(object sender, KeyEventArgs e)
        {
            // Tab moves to the next field, wrapping to the first.
            if (e.IsUp && e.Key == Key.Tab)
            {
                SelectNext();
            }
        }

        /// <summary>
        /// If a scan failed, the operator may still proceed; a No leaves barcodeScanError set and
        /// nothing is validated or closed.
        /// </summary>
        private void NewSampleConfirmed()
        {
            ValueOk = false;
            if (barcodeScanError)
            {
                MessageBoxResult result = Utils.MessageBoxImpl.MessageBoxShow(this, "Error in barcode scan. Is the form filled out correctly?",
                    MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes) //user wants to proceed
                {
                    barcodeScanError = false; //ignore barcode error
                }
            }

            if (!barcodeScanError)
            {
                // Only controls whose exact runtime type is ListControlCombo get CheckInput,
                // because the GetType comparison does not match subclasses.
                foreach (var listboxitem in listFormControls.Items)
                {
                    ListBoxItem li = listboxitem as ListBoxItem;
                    if (li != null)
                    {
                        object o = li.Content;
                        if (o.GetType() == typeof(ListControlCombo))
                        {
                            ListControlCombo ctrl = o as ListControlCombo;
                            if (ctrl != null)
                            {
                                ctrl.CheckInput();
                            }
                        }
                    }
                }
                // Every field with a negative FITM_ItemNr shows its own message, so two bad fields
                // give two boxes, and the window stays open until all are resolved.
                bool allitemsok = true;
                foreach (var item in _setformfielditems)
                {
                    if (item.FITM_ItemNr < 0)
                    {
                        switch (item.FIELD_Control)
                        {
                            case FieldControlTypesMagicNumbers.SelectOnlyText:
                                Utils.MessageBoxImpl.MessageBoxShow(this, String.Format(CondorSigma.Resources.F2_Input_value_for_field_does_not_exist_Make_sure_to_choose_an_existing_value, item.FITM_Value, item.FIELD_Name),
                                CondorSigma.Resources.Input_error_for_selectonly_control);
                                break;
                            case FieldControlTypesMagicNumbers.AddOnlyText:
                                Utils.MessageBoxImpl.MessageBoxShow(this, String.Format(CondorSigma.Resources.F2_Inputvalue_for_field_already_exists_Make_sure_to_type_a_new_value, item.FITM_Value, item.FIELD_Name),
                                    CondorSigma.Resources.Input_error_for_addonly_control);
                                break;
                            default:
                                Utils.MessageBoxImpl.MessageBoxShow(this, String.Format(CondorSigma.Resources.F2_Inputvalue_for_field_is_not_correct_Make_sure_to_type_or_select_a_new_value, item.FITM_Value, item.FIELD_Name),
                                    String.Format(CondorSigma.Resources.F1_Input_error_for, item.FIELD_Name));
                                break;
                        }
                        allitemsok = false;
                    }
                }
                if (allitemsok)
                {
                    ValueOk = true;
                    Close();
                }
            }
        }

        private void NewSampleCanceled()
        {
            // Without the measurement warning, cancel closes at once; with it, only a Yes answer
            // closes.
            if (_measurementwarning)
            {
                if (MessageBox.Show(CondorSigma.Resources.Are_you_sure_you_wish_to_cancel_creating_a_new_sample_Your_latest_measurement_may_be_lost,
                    CondorSigma.Resources.Cancel_warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ValueOk = false;
                    Close();
                }
            }
            else
            {
                ValueOk = false;
                Close();
            }
        }

        /// <summary>
        /// Steps the selection forward with wraparound: with 3 items, index 1 goes to 2, index 2
        /// goes back to 0, and no selection (-1) goes to 0.
        /// </summary>
        private void SelectNext()
        {
            int selectedindex = listFormControls.SelectedIndex;
            int itemscount = listFormControls.Items.Count;
            if (selectedindex == -1 || (selectedindex + 1) >= itemscount)
            {
                listFormControls.SelectedIndex = 0;
            }
            else
            {
                listFormControls.SelectedIndex = selectedindex + 1;
            }
        }

        private void EnableFormControls(bool autoBarcodeScan)
        {
            this.ButtonScan.IsEnabled = true;
            // With autoBarcodeScan the whole form is locked or unlocked; otherwise only the scan
            // button is affected, so a scan started from the Scan button leaves OK and Cancel
            // usable.
            if (autoBarcodeScan == true)
            {
                this.ButtonOk.IsEnabled = true;
                this.ButtonCancel.IsEnabled = true;
                this.listFormControls.IsEnabled = true;
            }
        }

        private void DisableFormControls(bool autoBarcodeScan)
        {
            this.ButtonScan.IsEnabled = false;
            if (autoBarcodeScan == true)
            {
                this.ButtonOk.IsEnabled = false;
                this.ButtonCancel.IsEnabled = false;
                this.listFormControls.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens a modal input box for a hand-typed or externally scanned code. Nothing changes if
        /// the operator does not confirm it, and a blank code counts as a scan error.
        /// </summary>
        private void ScanBarcodeWithExternalScanner()
        {
            string scanError = null;
            textMessages.Text = CondorSigma.Resources.WindowNewSample_PerformingManualBarcodeScan;

            //input box for manual barcode scans
            WindowManualBarcodeScan window = new WindowManualBarcodeScan(this);
            window.ShowDialog();

            if(window.BarcodeConfirmed == true)
            {
                ScannedCode = window.BarcodeScanned;
                if(String.IsNullOrWhiteSpace(ScannedCode))
                {
                     scanError = CondorSigma.Resources.WindowNewSample_ScannedCodeEmpty;
                }
                if (scanError == null) 
                {
                    textMessages.Text = CondorSigma.Resources.WindowNewSample_BarcodeScannedSuccessfully;
                    ParseBarcode();
                }
                else
                {
                    textMessages.Text = CondorSigma.Resources.WindowNewSample_ErrorWhileScanningBarcode + scanError; 
                    barcodeScanError = true;
                }
            }
        }

        /// <summary>
        /// async void, so the caller continues as soon as the await is reached. The tester scan
        /// runs on the thread pool, and every UI change and ParseBarcode call is queued back to the
        /// UI thread.
        /// </summary>
        private async void ScanBarcodeWithInternalScanner(bool autoBarcodeScan)
        {
            textMessages.Text = CondorSigma.Resources.WindowNewSample_PerformingAutomaticBarcodeScan;
            DisableFormControls(autoBarcodeScan);
            string scanError = null;
            // Cleared before each internal scan so that an earlier failure does not block a
            // successful rescan.
            barcodeScanError = false;
            // Every path re-enables the controls, whether the code was good, empty, or ScanBarcode
            // threw, so the form never stays locked after a scan.
            await Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Scanning barcode.");
                try
                {
                    ScannedCode = _tester.ScanBarcode();
                    if (String.IsNullOrWhiteSpace(ScannedCode))
                        scanError = CondorSigma.Resources.WindowNewSample_ScannedCodeEmpty;
                    WpfControlExtensions.QueueInvoke(() =>
                    {
                        try
                        {
                            if (scanError == null)
                            {
                                textMessages.Text = CondorSigma.Resources.WindowNewSample_BarcodeScannedSuccessfully;
                                ParseBarcode();
                            }
                            else
                            {
                                textMessages.Text = CondorSigma.Resources.WindowNewSample_ErrorWhileScanningBarcode + scanError; 
                                barcodeScanError = true;
                            }
                            EnableFormControls(autoBarcodeScan);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });
                }
                catch (Exception ex2)
                {
                    Utils.HandleException(ex2);
                    // The exception message is appended to the on-screen scan error text.
                    scanError = ex2.Message;
                    WpfControlExtensions.QueueInvoke(() =>
                    {
                        textMessages.Text = CondorSigma.Resources.WindowNewSample_ErrorWhileScanningBarcode + scanError;
                        barcodeScanError = true;
                        EnableFormControls(autoBarcodeScan);
                    });
                }
            });
        }

        private void ParseBarcode()
        {
            try
            {
                // For each form field that has a barcode parser, the parser output is matched to
                // an existing item of that field by exact value.
                if (!String.IsNullOrWhiteSpace(ScannedCode))
                {
                    //Try to fill the parse field values
                    List<FITM_FieldItems> fielditems = _allfielditems.ToList();
                    // Only form fields with a parser whose Parse returns a non-null string count
                    // toward parsingcounter.
                    List<FFLD_FormFields> fieldsinform = repository.GetFormFieldsforForm(_form.FORM_FormNr);
                    int parsingcounter = 0;
                    foreach (FFLD_FormFields ffld in fieldsinform)
                    {
                        FIELD_Fields field = repository.GetField(ffld.FFLD_FieldNr);
                        if (ffld.FFLD_BarcodeParser != null)
                        {
                            BarcodeStringParser parser = repository.GetBarcodeStringParser(ffld.FFLD_BarcodeParser);
                            if (parser != null)
                            {
                                string parsedstring = parser.Parse(ScannedCode);
                                if (parsedstring != null)
                                {
                                    Trace.WriteLine(String.Format("'{0}' = {1}", "parsedstring", parsedstring));
                                    // Counted even if no item is found or created, so an automatic
                                    // confirmation can still fail on an unresolved field.
                                    parsingcounter++;
                                    FITM_FieldItems fitem = fielditems.Find(f => f.FITM_FieldNr == ffld.FFLD_FieldNr && f.FITM_Value == parsedstring);
                                    if (field != null)
                                    {
                                        Trace.WriteLine(String.Format("'{0}' = {1}", "FIELD_Control", field.FIELD_Control));
                                    }
                                    //new fieldvalue:
                                    if (fitem == null)
                                    {
                                        //It is a listcontrolcombo or listcontroltextbox...
                                        if (field.FIELD_Control == FieldControlTypesMagicNumbers.SelectAddText
                                            || field.FIELD_Control == FieldControlTypesMagicNumbers.AddOnlyText)
                                            {
                                            fitem = repository.InsertFieldItem(ffld.FFLD_FieldNr);
                                            fitem.FITM_Value = parsedstring;
                                            _allfielditems.Add(fitem);
                                            repository.SavePendingChanges();
                                            View_FIELD_FITM field_fitm = _setformfielditems.Find(s => s.FIELD_FieldNr == fitem.FITM_FieldNr);
                                            if (field_fitm != null)
                                            {
                                                field_fitm.FITM_Value = fitem.FITM_Value;
                                                field_fitm.FITM_ItemNr = fitem.FITM_ItemNr;
                                            }
                                            continue;
                                        }
                                    }
                                    //fill existing fieldvalue:
                                    if (fitem != null && _setformfielditems != null)
                                    {
                                        //set the fieldvalue in the sample
                                        View_FIELD_FITM field_fitm = _setformfielditems.Find(s => s.FIELD_FieldNr == fitem.FITM_FieldNr);
                                        if (field_fitm != null)
                                        {
                                            field_fitm.FITM_Value = fitem.FITM_Value;
                                            // An AddOnlyText field that matched an existing value
                                            // gets item number -1, which makes confirmation report
                                            // that the value already exists.
                                            if (field.FIELD_Control != FieldControlTypesMagicNumbers.AddOnlyText)
                                                field_fitm.FITM_ItemNr = fitem.FITM_ItemNr;
                                            else
                                                field_fitm.FITM_ItemNr = -1;
                                        }
                                    }
                                    else
                                    {
                                        if (fitem == null)
                                        {
                                            Trace.WriteLine("fitem = null");
                                        }
                                        if (_setformfielditems == null)
                                        {
                                            Trace.WriteLine("_setformfielditems = null");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The controls are rebuilt so that they show the values written into
                    // _setformfielditems.
                    LoadSelectedItems();
                    // Auto-confirms only when every form field was parsed: with 4 form fields and
                    // 3 parser results, 3 is not 4, so the operator must finish and press OK.
                    if (parsingcounter == fieldsinform.Count)
                    {
                        NewSampleConfirmed();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }


        }


        #endregion Implementation

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");
            try
            {
                NewSampleCanceled();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                NewSampleConfirmed();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonScan_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonScan_Click");
            try
            {
                // The scan buttons do nothing without a tester, because both scan paths and the
                // scanner control depend on it.
                if (_tester != null)
                {
                    ScanBarcodeWithInternalScanner(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonManualScan_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonManualScan_Click");
            try
            {
                if (_tester != null)
                {
                    ScanBarcodeWithExternalScanner();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonScannerManualControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonScannerManualControl_Click");
            try
            {
                if (_tester != null)
                {
                    // Shows the tester's own scanner control element in a dialog titled like this
                    // window.
                    WELRORA.Wpf.MVVM.UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(Title, _tester.GetUIElementScannerManualControl(), true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The handler is attached to the tester, so the work is queued to the UI thread before any
        /// control is touched.
        /// </summary>
        void tester_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils.OperatorLogSend(String.Format("{0}.{1}('{2}')",
                GetType().Name, Utils45.GetNameOfCallingFunction(), e.Btn));
            var btn = e.Btn;
            Action action = () =>
            {
                try
                {
                    // DoTest confirms, Delete cancels without the measurement prompt, Grading
                    // moves to the next field; other buttons are ignored.
                    if (btn == JoystickButtons.DoTest)
                        NewSampleConfirmed();
                    else if (btn == JoystickButtons.Delete)
                    {
                        _measurementwarning = false;
                        NewSampleCanceled();
                    }
                    else if (btn == JoystickButtons.Grading)
                    {
                        SelectNext();
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            this.QueueInvoke(action);
        }
    }
}
