/*
 * Two WPF user controls edit an automation's configuration. The first lists the sample definitions
 * of one automation number: it fetches a forms list once the control is loaded and builds one
 * child control per definition. Insert and delete keep the caller's list, the data service and the
 * list box items in step. The second binds an automation record and loads its maximum and low axis
 * speeds, deriving and storing them if absent, then saves both speeds whenever either changes. It
 * also lets the user copy the current Z height or a scanned barcode into the record. Both read
 * machine parameters from the shared context in their parameterless constructors, which the other
 * constructors chain to.
 */
namespace WELRORA.CondorSigma
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.AutomationDataService.ServiceUI;
    using WELRORA.SharedClasses;
    using WELRORA.SPCDatabase;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Interaction logic for UserControlAutomationSampleDefinitions.xaml
    /// </summary>
    public partial class UserControlAutomationSampleDefinitions : UserControl
    {
        /// <summary>
        /// Taken with an `as` cast, so it is null if the context holds a different type;
        /// LoadFormsList dereferences it.
        /// </summary>
        private MachineParameters machineParameters;
        private ITester _tester;
        /// <summary>
        /// Filled in the Loaded handler and handed to every child UserControlSampleDefinition, so
        /// each child sees the same list instance.
        /// </summary>
        private List<FORM_Forms> forms_list;
        private IAutomationDataServiceUI _automationDataService;

        public UserControlAutomationSampleDefinitions()
        {
            this.InitializeComponent();
            var context = Context.GetInstance();
            this.machineParameters = context.MachineParameters as MachineParameters;
        }

        /// <summary>
        /// listSampleDefinitions is the caller's list and is changed in place by insert and delete,
        /// so the caller sees the edits.
        /// </summary>
        public UserControlAutomationSampleDefinitions(int automationNr, List<MACR_SampleDefinitions> listSampleDefinitions,
            ITester tester,
            IAutomationDataServiceUI automationDataService) : this()
        {
            this.InitializeComponent();
            _tester = tester;
            _automationDataService = automationDataService;

            // LoadFormsList runs before LoadSampleDefinitions because each child control is
            // constructed with forms_list.
            this.Loaded += (s, e) =>
           {
               LoadFormsList();
               this.LoadSampleDefinitions(automationNr, listSampleDefinitions);
           };

            // 1. Definitions

            this.ButtonInsertDefinition.Click += (s, e) =>
            {
                this.InsertSampleDefinition(automationNr, listSampleDefinitions);
            };

            this.ButtonDeleteDefinition.Click += (s, e) =>
            {
                this.DeleteSampleDefinition(automationNr, listSampleDefinitions);
            };
        }

        private void LoadFormsList()
        {
            // Null is passed both when filtering is off and when no tester was supplied.
            var testerSn = this.machineParameters.FilterOnTester ? this._tester?.SerialNumber : null;
            forms_list = _automationDataService.GetAllForms(testerSn, true);
        }

        private void InsertSampleDefinition(
            int automationNr,
            List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this, "InsertSampleDefinition");
            try
            {
                // The service creates the record; a null result leaves the list and the view
                // untouched.
                var sampleDefination = _automationDataService.InsertSampleDefinition(automationNr);
                if (sampleDefination != null)
                {
                    listSampleDefinitions.Add(sampleDefination);
                    this.listDefinitions.Items.Add(
                        new UserControlSampleDefinition(sampleDefination, this.forms_list,
                        this._tester,
                        _automationDataService));
                    // Selects the newly added definition, which is always appended last.
                    this.listDefinitions.SelectedIndex = this.listDefinitions.Items.Count - 1;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DeleteSampleDefinition(
            int automationNr,
            List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this, "DeleteSampleDefinition");
            try
            {
                // With no selection, or an item of another type, the click does nothing.
                if (this.listDefinitions.SelectedItem is UserControlSampleDefinition ucSampleDefinition)
                {
                    if (ucSampleDefinition.DataContext is MACR_SampleDefinitions sampleDefinition)
                    {
                        // Pending edits are written before the record is removed.
                        this._automationDataService.SavePendingChanges();
                        // If the caller passed no list, nothing is deleted, not even through the
                        // service.
                        if (listSampleDefinitions != null)
                        {
                            var iPos = this.listDefinitions.SelectedIndex;
                            listSampleDefinitions.Remove(sampleDefinition);
                            _automationDataService.DeleteSampleDefinition(sampleDefinition);
                            this.listDefinitions.Items.Remove(ucSampleDefinition);
                            // Moves the selection to the previous item: deleting index 3 selects
                            // 2, while deleting index 0 sets -1 and clears the selection.
                            this.listDefinitions.SelectedIndex = iPos - 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadSampleDefinitions(
            int automationNr,
            List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this, "LoadSampleDefinitions");
            try
            {
                // Loaded can fire more than once in WPF, so the items are cleared first to avoid
                // duplicating children.
                this.listDefinitions.Items.Clear();
                if (listSampleDefinitions != null &&
                    listSampleDefinitions.Count() > 0)
                {
                    foreach (MACR_SampleDefinitions sampleDefinition in listSampleDefinitions)
                    {
                        listDefinitions.Items.Add(new UserControlSampleDefinition(sampleDefinition, this.forms_list,
                            this._tester,
                            _automationDataService));
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }

    public partial class UserControlAutomationSettings : UserControl
    {
        private MachineParameters machineParameters;
        /// <summary>
        /// Supplies the automation speed storage and the barcode parser.
        /// </summary>
        private WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository repository;

        /// <summary>
        /// Filled by SetTesterSpeeds, which must run before the PropertyChanged subscriptions below
        /// or they would hit null.
        /// </summary>
        private WELRORA.MoveApi.Velocity maxSpeed;
        private WELRORA.MoveApi.Velocity lowSpeed;

        public UserControlAutomationSettings()
        {
            this.InitializeComponent();
            var context = Context.GetInstance();
            this.machineParameters = context.MachineParameters as MachineParameters;
            this.repository = context.TesterRepository;
        }

        public UserControlAutomationSettings(
            SharedClasses.ITester tester,
            SPCDatabase.MACR_Automations automationRecord)
             : this()
        {
            this.DataContext = automationRecord;
            this.textLengthUnit.Text = WELRORA.UtilsManaged.UnitLengthPreset.Unit;

            // Must precede the DataContext assignments and event hookups that read maxSpeed and
            // lowSpeed.
            this.SetTesterSpeeds(automationRecord, tester);

            // Each velocity host gets its own Velocity as DataContext, which its new child control
            // inherits.
            this.velocityMaxSettings.DataContext = this.maxSpeed;
            this.velocityMaxSettings.Child = new WELRORA.SharedClasses.UserControlVelocityXYZPUserUnits();
            this.velocityLowSettings.DataContext = this.lowSpeed;
            this.velocityLowSettings.Child = new WELRORA.SharedClasses.UserControlVelocityXYZPUserUnits();

            this.buttonCurrentZHeight.Click += (s, e) =>
            {
                Utils.LogFunctionCall(this, "buttonCurrentZHeight.Click");

                // A null position leaves the stored Z height unchanged.
                var pos = tester.GetPosition(false, true);
                if (pos != null)
                {
                    automationRecord.MACR_SaveZHeight = pos.z;
                }
            };

            this.maxSpeed.PropertyChanged += (s, e) =>
                {
                    Utils.LogFunctionCall(this, "maxSpeed.PropertyChanged");
                    // Both speeds are saved together on a change to either one.
                    this.repository.SaveAutomationSpeeds(automationRecord, this.maxSpeed, this.lowSpeed);
                };

            this.lowSpeed.PropertyChanged += (s, e) =>
            {
                Utils.LogFunctionCall(this, "lowSpeed.PropertyChanged");
                this.repository.SaveAutomationSpeeds(automationRecord, this.maxSpeed, this.lowSpeed);
            };

            this.buttonScanBarcode.Click += (s, e) =>
            {
                Utils.LogFunctionCall(this, "buttonScanBarcode.Click");
                try
                {
                    // The dialog is owned by the window containing this control.
                    var frmMessage = new WindowManualBarcodeScan(Window.GetWindow(this));
                    if (frmMessage.ShowDialog() == true)
                    {
                        var text = frmMessage.BarcodeScanned;
                        if (!string.IsNullOrEmpty(text))
                        {
                            var barcode = text;
                            // The parser setting is stored as Base64 and decoded to bytes for the
                            // repository; an invalid string throws FormatException, which the
                            // handler below catches.
                            string parserString = machineParameters.AutomationBarcodeParser;
                            if (!string.IsNullOrEmpty(parserString))
                            {
                                var parser = this.repository.GetBarcodeStringParser(Convert.FromBase64String(parserString));
                                if (parser != null)
                                {
                                    // Without a parser, or if none is returned, the raw scanned
                                    // text is used as is.
                                    barcode = parser.Parse(text);
                                }
                            }
                            // An empty parse result leaves the existing barcode in the record.
                            if (!string.IsNullOrEmpty(barcode))
                            {
                                automationRecord.MACR_BarCode = barcode;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        private void SetTesterSpeeds(
            MACR_Automations automation,
            SharedClasses.ITester tester)
        {
            // The out arguments overwrite both fields; either may come back null when no speeds
            // are stored.
            this.repository.GetAutomationSpeeds(automation, out this.maxSpeed, out this.lowSpeed);

            // if the max speed are not set then use defaults
            // use the high speed by default, and for the low speed use the 20%
            if (this.maxSpeed == null || this.lowSpeed == null)
            {
                if (this.maxSpeed == null)
                {
                    // Missing maximum speeds are taken from the tester's own axis limits.
                    tester.GetMaxSpeeds(out var xSpeed, out var ySpeed, out var zSpeed);
                    this.maxSpeed = new MoveApi.Velocity()
                    {
                        x = xSpeed,
                        y = ySpeed,
                        z = zSpeed,
                        p = 924,
                    };

                    // The verified speed replaces the candidate built just above.
                    this.maxSpeed = tester.GetVerifiedSpeed(this.maxSpeed);
                }

                if (this.lowSpeed == null)
                {
                    // Low speed is 20% of each maximum axis, for example a maximum x of 100 gives
                    // 20. This also applies when only the low speed was missing and the maximum
                    // came from storage.
                    this.lowSpeed = new MoveApi.Velocity()
                    {
                        x = 0.2 * this.maxSpeed.x,
                        y = 0.2 * this.maxSpeed.y,
                        z = 0.2 * this.maxSpeed.z,
                        p = 0.2 * this.maxSpeed.p,
                    };
                }

                // Saved only when something was derived, so the next load reads these values from
                // the repository instead of recomputing them.
                this.repository.SaveAutomationSpeeds(automation, this.maxSpeed, this.lowSpeed);
            }
        }
    }
}
