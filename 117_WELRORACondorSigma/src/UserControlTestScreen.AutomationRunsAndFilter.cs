/*
 * Lets automation and the test screen itself create samples, start picture and grading runs, and
 * decide which measurements the screen loads. The automation entry points NewCurrentSample,
 * PictureRun and PerformGradingRun read from the repository and pass their UI work to
 * WpfControlExtensions.Invoke, which keeps the screen's method and form in step with the sample
 * they act on. PrepareFilter builds the Filter string from the selected method, form, tester
 * serial, GRR sensor and the AllSamples setting, after LoadMaxRecordsAndMaxSamples has set the
 * record and sample limits. OnFilterPropertyChanged clears and reloads measurements and graph
 * views, guarded by the shared loadingmeasurements flag that LoadMeasurementGraphs and
 * PrepareFilter also read. Tester event subscriptions come in load/unload pairs, one pair for the
 * normal test screen and one for automation runs.
 */
using AutomationModel;
using Stimulsoft.Report;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.CondorSigma.Properties;
using WELRORA.Tweezer;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.SPCDatabase;
using System.Diagnostics;
using System.Windows.Forms.Integration;
using System.Linq;
using Xceed.Wpf.DataGrid;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using SigmaResources = WELRORA.CondorSigma.Resources;
using System.Windows.Interop;
using System.ServiceProcess;
using System.Collections.Generic;
using WELRORA.UtilsManaged45;
using System.Windows.Threading;
using System.ComponentModel.Composition;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>
    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {

        # region ICanSaveCameraPictures Members

        /// <summary>
        /// Runs a picture run over every measurement of a sample, first switching the screen's
        /// method and form to that sample when a different sample is current. Only a null
        /// measurement list stops it, so an empty list still reaches the list overload and the
        /// reload. When CurrentSample is null no switch is made. Both UI steps catch their
        /// exceptions and pass them to Utils.HandleException, so a failed sync does not stop the
        /// picture run.
        /// </summary>
        public void PictureRun(int sampleNr, StagePosition stagePos)
        {
            List<MEAS_Measurements> measList = repository.GetMeasurementsForSampleNr(sampleNr);
            if (measList == null)
                return;
            if (CurrentSample != null)
            {
                if (CurrentSample.SAMP_SampNr != sampleNr)
                {
                    WpfControlExtensions.Invoke((Action)
                    (() =>
                    {
                        try
                        {
                            this.SyncMethodAndFormForAutomation(sampleNr);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }));



                }
            }

            // The list overload runs outside the Invoke calls, after the sync and before the
            // reload.
            PictureRun(measList, stagePos);

            WpfControlExtensions.Invoke((Action)
            (() =>
            {
                try
                {
                    // Reloads the screen data once the run has finished, with the same argument
                    // that MachineParameters_UserChanged uses.
                    this.UnloadandReloadData(true);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }));



            return;

        }

        /// <summary>
        /// Starts a grading run on the last measurement of a sample. It returns without doing
        /// anything when the repository gives no list or an empty one, because LastOrDefault then
        /// yields null. Unlike PictureRun, the method/form sync and the run sit inside one Invoke
        /// delegate. An exception in the sync therefore skips the run and goes to
        /// Utils.HandleException.
        /// </summary>
        public void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings)
        {
            List<MEAS_Measurements> measList = repository.GetMeasurementsForSampleNr(sampleNr);
            if (measList == null)
                return;
            // Only the final entry of the repository's list is graded. For a sample whose list
            // holds measurements 1, 2 and 3, that is measurement 3.
            MEAS_Measurements lastmeas = measList.LastOrDefault();
            if (lastmeas == null)
                return;


            WpfControlExtensions.Invoke((Action)
            (() =>
            {
                try
                {
                    if (CurrentSample != null)
                    {
                        if (CurrentSample.SAMP_SampNr != sampleNr)
                        {
                            this.SyncMethodAndFormForAutomation(sampleNr);
                        }
                    }
                    PerformGradingRun(lastmeas, gradingRunSettings);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

            }));

           
            return;
        }

        /// <summary>
        /// Finds or creates the form named formName. For each key/value pair in formItems it also
        /// finds or creates a field named by the key, the link between form and field, and a field
        /// item holding the value. A null formName returns null and touches nothing. A null
        /// formItems returns just the form.
        /// </summary>
        public FORM_Forms CreateOrGetFormAndFormItems(string formName, IDictionary<string, string> formItems)
        {
            if (formName == null)
                return null;

            FORM_Forms form = repository.GetOrInsertForm(formName);
            if (formItems != null)
            {
                foreach (var formItem in formItems)
                {
                    FIELD_Fields field = repository.GetOrInsertField(formItem.Key);
                    // The form and field are linked before the value is stored, using the numbers
                    // of the rows just fetched or inserted.
                    repository.GetOrInsertFormField(form.FORM_FormNr, field.FIELD_FieldNr);
                    repository.GetOrInsertFieldItem(field.FIELD_FieldNr, formItem.Value);
                }
            }
            return form;

        }


        /// <summary>
        /// Starts a new work sample for the given method. The form is chosen in this order: a
        /// non-null formName wins, and its form and items are created or fetched. Otherwise a given
        /// formNr is looked up. Otherwise a sample without a form is created and FormNr becomes 0.
        /// The new sample number is returned only if the sample's tester setting number equals the
        /// one found for the current tester's serial; in every other case the result is null. A
        /// null method returns null at once.
        /// </summary>
        public int? NewCurrentSample(IMethod method,
            int? formNr,
            bool autoscanBarcode,
            bool externalScanner,
            string formName,
            IDictionary<string, string> formItems,
            string remark = null)
        {
        
            if (method == null)
                return null;
            int? testerSettingNr = null;
            FORM_Forms form = null;

            // All state changes happen inside this delegate. The checks after it read WorkSample
            // and testerSettingNr, which only the delegate assigns, so the return value depends on
            // the delegate having run by the time Invoke returns.
            WpfControlExtensions.Invoke((Action)delegate()
           {
               try
               {


                   // WorkSample is cleared first, so any path below that creates no sample, or
                   // throws, leaves it null and the method returns null.
                   WorkSample = null;

                   machineParameters.CurrentlySelectedMethod = method;

                   // A null tester gives a null serial, which is passed unchanged to the tester
                   // setting lookup and to sample creation.
                   string serial_nr = _tester?.SerialNumber;
                   testerSettingNr = repository.TryGetTesterSettingNrFromSerialNr(serial_nr);

                   form = this.CreateOrGetFormAndFormItems(formName, formItems);
                   if (form != null)
                       this.FormNr = form.FORM_FormNr;

                   if (form == null)
                   {
                       if (!formNr.HasValue)
                       {
                           this.FormNr = 0;
                           WorkSample = repository.CreateSamplewithnoForm(machineParameters.CurrentlySelectedMethod, serial_nr);

                       }
                       else
                       {
                           // If formNr names no form, TryGetFormNr returns null, no sample is
                           // created below and groupSampleData is cleared.
                           this.FormNr = formNr.Value;
                           form = repository.TryGetFormNr(this.FormNr);
                       }
                   }

                   // This branch is reached both for a form that came from formName and for one
                   // found by formNr.
                   if (form != null)
                   {
                       WorkSample = repository.CreateSamplewithForm(method, _tester, form, null, string.Empty, formItems, false, autoscanBarcode, externalScanner);

                   }
                   if (WorkSample == null)
                   {
                       groupSampleData.Content = null;
                   }
                   else
                   {
                       // The remark is set on the new sample before the sample data control is
                       // built from it. PrepareFilter(false) then recomputes the filter. It
                       // re-reads the method/form settings only if loadingmeasurements is already
                       // set.
                       WorkSample.SAMP_Remark = remark;
                       this.GetSampleDateTime(WorkSample);
                       groupSampleData.Content = new UserControlSampleData(WorkSample, _grrmode, this);
                       PrepareFilter(false);

                   }

                   
               }
               catch (Exception ex)
               {
                   Utils.HandleException(ex);
               }




           });

            if (WorkSample != null)
            {
                // Example: the tester serial resolves to setting 4. A sample stored with setting 4
                // returns its SAMP_SampNr; a sample stored with any other setting gives null.
                if (WorkSample.SAMP_TesterSettingNr == testerSettingNr)
                    return WorkSample.SAMP_SampNr;
            }

            return null;

        }

        public System.Windows.UIElement GetBaseControl()
        {
            return this;
        }


        /// <summary>
        /// Reads and writes the application setting directly. PropertyChanged fires only when the
        /// value really changes, so assigning the same value twice raises one notification.
        /// </summary>
        public bool EnableExternalTrigger
        {
            get { return Settings.Default.EnableExternalTrigger; }
            set
            {
                if (Settings.Default.EnableExternalTrigger != value)
                {
                    Settings.Default.EnableExternalTrigger = value;
                    OnPropertyChanged("EnableExternalTrigger");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as EnableExternalTrigger, backed by its own application
        /// setting.
        /// </summary>
        public bool BreakValueExternalTrigger
        {
            get { return Settings.Default.BreakValueExternalTrigger; }
            set
            {
                if (Settings.Default.BreakValueExternalTrigger != value)
                {
                    Settings.Default.BreakValueExternalTrigger = value;
                    OnPropertyChanged("BreakValueExternalTrigger");
                }
            }
        }




        /// <summary>
        /// Sets MaxNrRecords and MaxNrSamples, which PrepareFilter and AddAutomationMeasurement
        /// read. Records are limited only by the machine parameters. For samples, a form that
        /// limits samples overrides the machine limit. With FORM_NrSamples 10 and a machine limit
        /// of 50 the limit is 10. Without the form limit it is 50, or null if the machine limits
        /// nothing.
        /// </summary>
        private void LoadMaxRecordsAndMaxSamples()
        {
            MaxNrRecords = null;

            if (machineParameters.LimitNrofrecords)
                MaxNrRecords = machineParameters.Nrofrecords;


            //MaxNrSamples limited by form.nrsamples  or machineparameters.
            MaxNrSamples = null;

            // When FormNr is positive but no form is found, both the form limit and the machine
            // limit are skipped, and MaxNrSamples stays null.
            if (FormNr > 0)
            {
                FORM_Forms form = repository.TryGetFormNr(FormNr);
                if (form != null)
                {
                    if (form.FORM_LimitSamples)
                        MaxNrSamples = form.FORM_NrSamples;
                    else
                    {
                        if (machineParameters.LimitNrSamples)
                            MaxNrSamples = machineParameters.NrSamples;
                    }

                    // maxprintNrSamplesReached is set only for auto-print forms and is not reset
                    // here, so otherwise it keeps any earlier value.
                    if (form.FORM_AutoPrint)
                        maxprintNrSamplesReached = form.FORM_NrSamples;
                       
                }
            }
            else
            {
                if (machineParameters.LimitNrSamples)
                    MaxNrSamples = machineParameters.NrSamples;
            }

        }


        /// <summary>
        /// Brings machineParameters.CurrentlySelectedMethod in line with the screen's mode. In GRR
        /// mode it becomes the calibration method of the active sensor's setting. In automation
        /// mode it becomes the method picked in comboAutomationMethods, and otherwise the one in
        /// comboMethods. nrofprelifts is reset to 0 first and set only in GRR mode, so an early
        /// return leaves it at 0. The current method is replaced only when it differs, compared
        /// with Equals in GRR mode and by Nr elsewhere. When nothing resolves, the previous method
        /// stays.
        /// </summary>
        private void SyncCurrentlySelectedMethod()
        {
            nrofprelifts = 0;

            IMethod method = null;
            if (_grrmode)
            {
                // Each missing link in the chain of sensor assembly, sensor setting and
                // calibration measurements ends the method and keeps the previous method.
                ISensorAssembly activeSensor = _tester.CurrentlyActiveSensorAssembly;
                if (activeSensor == null)
                    return;
                SSET_SensorSetting sensorSetting = repository.GetSensorSetting(activeSensor);
                
                if (sensorSetting == null)
                    return;
                CalibrationMeasurements calibDbVM = repository.GetCalibrationMeasurementsFromSensorSetting(sensorSetting);
                if (calibDbVM == null)
                    return;

                nrofprelifts = calibDbVM.nrofprelifts;

                method = calibDbVM.calibrationmethod;
                if (machineParameters.CurrentlySelectedMethod == null || (!machineParameters.CurrentlySelectedMethod.Equals(method)))
                {
                    machineParameters.CurrentlySelectedMethod = method;
                }
            }
            else if (_automationmode)
            {
                //test for none selection

                METH_Methods methodSettings = comboAutomationMethods.SelectedItem as METH_Methods;
                if (methodSettings != null )
                {
                    IMethod m = repository.GetMethodSetting(methodSettings);
                    if (m != null) 
                    {
                        method = m;

                        if ((machineParameters.CurrentlySelectedMethod == null) || (machineParameters.CurrentlySelectedMethod.Nr != method.Nr))
                        {
                            machineParameters.CurrentlySelectedMethod = method;
                        }
                    }
                                       

                }
            }
            else
            {
                METH_Methods methodSettings = comboMethods.SelectedItem as METH_Methods;
                if (methodSettings != null)
                {
                    IMethod m = repository.GetMethodSetting(methodSettings);
                    if (m != null)
                    {
                        method = m;

                        if ((machineParameters.CurrentlySelectedMethod == null) || (machineParameters.CurrentlySelectedMethod.Nr != method.Nr))
                        {
                            machineParameters.CurrentlySelectedMethod = method;
                        }
                    }

                    // With methodselectingsensor set, choosing a method also stores its number in
                    // the active sensor's setting and saves it. This happens even when
                    // GetMethodSetting returned null for that choice.
                    if (methodselectingsensor)
                    {
                      ISensorAssembly sensorAssembly = _tester.CurrentlyActiveSensorAssembly;
                        if ((sensorAssembly != null))
                        {

                            SSET_SensorSetting sensorSetting = repository.GetSensorSetting(sensorAssembly);
                            if (sensorSetting != null)
                            {                                
                                sensorSetting.SSET_MethodNr = methodSettings.METH_MethodNr;
                                repository.SavePendingChanges();
                            }
                        }
                    }


                }
            }
        }

 
        /// <summary>
        /// Sets FormNr from comboForms when that combo is not collapsed: the selected form's
        /// number, or 0 when nothing is selected. In automation mode it then checks FormNr against
        /// the repository and shows the form name in textAutomationForm. An unknown number shows
        /// the name of the repository's none form and resets FormNr to 0.
        /// </summary>
        private void SyncCurrentlySelectedForm()
        {
            FORM_Forms formSettings = null;

            if (comboForms.Visibility != Visibility.Collapsed)
            {
                formSettings = comboForms.SelectedItem as FORM_Forms;

                if (formSettings != null)
                {
                    if (this.FormNr != formSettings.FORM_FormNr)
                    {
                        this.FormNr = formSettings.FORM_FormNr;
                    }
                }
                else
                {
                    this.FormNr = 0;
                }
            }

            if (_automationmode)
            {
                FORM_Forms form = repository.TryGetFormNr(this.FormNr);
                if (form != null)
                {
                    textAutomationForm.Text = form.FORM_Name;
                    this.FormNr = form.FORM_FormNr;
                }
                else
                {
                    textAutomationForm.Text = repository.GetNoneForm().FORM_Name;
                    this.FormNr = 0;
                }
            }
        }



        /// <summary>
        /// On a user change, reapplies the new user's authorisations to this control and reloads
        /// its data, queued through WpfControlExtensions.QueueInvoke. A null SoftwareAuthorisations
        /// skips the authorisation step but still reloads.
        /// </summary>
        private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
        {
            WpfControlExtensions.QueueInvoke(this, (Action)(() =>
                  {
                      try
                      {
                          SoftwareUserInterfaceAuthorisations authorisations = MainWindow.SoftwareAuthorisations;
                          if (authorisations != null)
                          {
                              SetUIElementsWithAuthorisations(authorisations.GetUserControlAuthorisations(this.Name));
                          }

                          UnloadandReloadData(true);
                      }
                      catch (Exception ex)
                      {
                          WELRORA.UtilsManaged.Utils.HandleException(ex);
                      }

                  }));
        }

        /// <summary>
        /// CallerMemberName fills name with the calling member, so a property setter can call this
        /// without arguments. The handler is copied to a local before the null check, so a handler
        /// removed in between is not invoked as null.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises PropertyChanged for a filter property and then reloads the measurements; nothing
        /// is reloaded when no handler is subscribed. Only the call that switches
        /// loadingmeasurements from false to true (hadbinding) resets the flag and afterwards
        /// rebuilds the graphs and the grid selection. A call made while a load is already running
        /// still reloads measurements but leaves that final refresh to the outer call.
        /// </summary>
        protected void OnFilterPropertyChanged([CallerMemberName] string name = "", bool selectLastRecord = true)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));

                bool hadbinding = false;

                try
                {
                    // While loadingmeasurements is true, LoadMeasurementGraphs returns at once and
                    // PrepareFilter re-reads the method/form settings. The graphs are therefore
                    // built once after the load rather than once per change.
                    if (!loadingmeasurements)
                    {
                        loadingmeasurements = true;
                        hadbinding = true;
                    }
                    // The views are cleared before loading so that rows from the previous filter
                    // do not remain. The last measurement is then selected unless selectLastRecord
                    // is false.
                    ClearViews();
                    LoadMeasurements();

                    if (selectLastRecord)
                    {
                        LoadLastMeasurement();
                    }


                }
                catch (Exception ex)
                {
                  
                    WELRORA.UtilsManaged.Utils.HandleException(ex);
                }
                finally
                {
                    if (hadbinding)
                    {
                        // The flag is reset before the graph reloads, because
                        // LoadMeasurementGraphs skips its work while the flag is set.
                        loadingmeasurements = false;

                        try
                        {
                            ReloadGraphViews();
                            MeasurementBasedReloadGraphViews();
                            ShowSelectedMeasurementInDataGrid();
                        }
                        catch (Exception ex)
                        {
                            WELRORA.UtilsManaged.Utils.HandleException(ex);
                        }


                    }
                    // These two calls sit in the finally block, so they run for nested calls and
                    // after failed loads as well.
                    EmulateButtonPress(radioButtonMeasView, true);
                    EmulateButtonPress(radioButtonSampView, false);
                }
            }
        }




        #region IUserControlWithAuthorisations

 

        /// <summary>
        /// Lists the controls on this screen that the authorisation system can restrict. Each entry
        /// carries this control's name, the target control's name and type, the Test_screen group
        /// and a resource text naming the action. Entries with a sixth argument also hand a further
        /// element to the UIAuthorisation.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            string group = SigmaResources.Test_screen;

            return new List<UIAuthorisation>
            {
                new UIAuthorisation(this.Name, comboMethods.Name, group, comboMethods.GetType().Name, SigmaResources.Method_selection),
                new UIAuthorisation(this.Name, comboForms.Name, group, comboForms.GetType().Name, SigmaResources.Form_selection),
                new UIAuthorisation(this.Name, gridMethodSettings.Name, group, gridMethodSettings.GetType().Name,
                    SigmaResources.Change_method_settings, SensorMethodSettings),
                new UIAuthorisation(this.Name, gridFormSettings.Name, group, gridFormSettings.GetType().Name,
                    SigmaResources.Change_form_settings_and_fields, SensorFormsSettings),
                new UIAuthorisation(this.Name, gridSensorAdjustment.Name, group, gridSensorAdjustment.GetType().Name,
                    SigmaResources.Change_sensor_settings, SensorAdjustment),
                new UIAuthorisation(this.Name, menuitemMeasDelete.Name, group, menuitemMeasDelete.GetType().Name, SigmaResources.Delete_measurement),
                    new UIAuthorisation(this.Name, menuitemGrading.Name, group, menuitemGrading.GetType().Name, SigmaResources.Regrade_measurement),
                    new UIAuthorisation(this.Name, menuitemDisable.Name, group, menuitemDisable.GetType().Name, SigmaResources.Disable_measurement),
                new UIAuthorisation(this.Name, menuitemTransferMeasurement.Name, group, menuitemTransferMeasurement.GetType().Name, SigmaResources.Transfer_measurement),
                new UIAuthorisation(this.Name, ButtonPrint.Name, group, ButtonPrint.GetType().Name, SigmaResources.Print_measurements, imagePrint),
                new UIAuthorisation(this.Name, ButtonExport.Name, group, ButtonExport.GetType().Name, SigmaResources.Export_measurements, imageExport),
                new UIAuthorisation(this.Name, ButtonSaveSettings.Name, group, ButtonSaveSettings.GetType().Name, SigmaResources.Save_settings, imageSaveSettings),
                    new UIAuthorisation(this.Name, menuitemTriggerExportSample.Name, group, menuitemTriggerExportSample.GetType().Name, SigmaResources.Trigger_automatic_export_for_selected_samples),
                    new UIAuthorisation(this.Name, menuitemTriggerExportMeasurement.Name, group, menuitemTriggerExportMeasurement.GetType().Name, SigmaResources.Trigger_automatic_export_for_selected_measurements),
                    new UIAuthorisation(this.Name, menuitemCorrelationFactor.Name, group, menuitemCorrelationFactor.GetType().Name, SigmaResources.Set_the_correlation_factor_for_selected_measurement),
                    new UIAuthorisation(this.Name, menuitemGradingRun.Name, group, menuitemGradingRun.GetType().Name, SigmaResources.Grading_run ),
                    new UIAuthorisation(this.Name, menuitemMakePicture.Name, group, menuitemMakePicture.GetType().Name, SigmaResources.Make_picture ),
                        new UIAuthorisation(this.Name, comboSensorList.Name, group, comboSensorList.GetType().Name, SigmaResources.Sensor_selection),
            };
        }

        internal void SetUIElementsWithAuthorisations(IEnumerable<UIAuthorisation> uiAuthorizations)
        {
            // The generic visibility from the authorisation list is applied first, and the GRR
            // rule below runs after it so it overrides whatever the list allowed.
            // LoadMeasurementGraphs reads the resulting ButtonMethodSettings visibility to choose
            // the diagram buttons.
            UIAuthorisation.SetUIElementsWithAuthorisations(this, uiAuthorizations);

            // method settings are not available in GRR mode
            if (_grrmode)
            {
                ButtonMethodSettings.Visibility = Visibility.Collapsed;
            }

        }


        #endregion IUserControlWithAuthorisations


        /// <summary>
        /// Method to set the filter, which is used to filter and load measurement data from the
        /// database in the Condor Apps
        /// </summary>
        private void PrepareFilter(bool methodorformchanged)
        {

            // The limits are recomputed first because MaxNrSamples feeds GetMethodFormFilter
            // below. When FilterOnTester is false, every repository filter call below gets null
            // instead of the tester serial. Any exception goes to Utils.HandleException, and
            // Filter keeps whatever value was last assigned.
            LoadMaxRecordsAndMaxSamples();
            bool filterontestersettings = machineParameters.FilterOnTester;
            try
            {
                // Hidden by default. Only the all-samples path with a filtered form makes the form
                // item filter visible again.
                borderFormFilter.Visibility = Visibility.Collapsed;

                string testerNr = _tester?.SerialNumber;
              


                // In GRR mode the filter follows the active sensor's serial number rather than a
                // method or form.
                if (_grrmode)
                {
                        string selsenserial = null;

                        ISensorAssembly selassembly = _tester.CurrentlyActiveSensorAssembly;
                        if (selassembly != null)
                        {
                            ISensor selsen = selassembly.Sensor;
                            if (selsen != null)
                            {

                                selsenserial = selsen.SerialNumber;

                            }

                        }

                        if (selsenserial == null)

                            {
                            // With no active sensor or no sensor serial, a fixed filter string is
                            // used instead of a repository query.
                            Filter = "=''";
                        }
                        else
                        if (AllSamples)
                        {
                            Filter = repository.GetGRRFilter(selsenserial, (filterontestersettings) ? testerNr : null);
                        }
                        else
                        {
                            // Without AllSamples, only the newest GRR sample for this sensor is
                            // shown. If there is none, the fixed "=0" filter is used.
                            SAMP_Samples latestSample = repository.GetLatestSampleforGRR(selsenserial, (filterontestersettings) ? testerNr : null);
                            if (latestSample == null)
                            {
                                Trace.WriteLine("GRR mode. Latest sample not available.");
                                Filter = "=0";
                            }
                            else
                            {
                                Filter = repository.GetSampleNumberFilter(latestSample.SAMP_SampNr);
                            }
                        }
                   
                }
                else
                {
                    IMethod method = machineParameters.CurrentlySelectedMethod;
                    // A missing method triggers one sync attempt through
                    // SyncCurrentlySelectedMethod. If that still yields nothing, the filter
                    // becomes "=0" and the rest of the method is skipped.
                    if (method==null)
                    {
                        Trace.WriteLine("Currently selected method is empty, trying to sync with the methods");
                        SyncCurrentlySelectedMethod();
                        method = machineParameters.CurrentlySelectedMethod;
                        if (method == null)
                        {
                            Trace.WriteLine("Currently selected method is empty");
                            Filter = "=0";
                        }
                        else
                        {
                            Trace.WriteLine(String.Format("Selected method Nr {0}, selected form {1}", method.Nr, FormNr));
                        }

                    }
                        

                    if (method != null)
                    {
                        // The non-short-circuit | evaluates both flags. The method/form settings
                        // are re-read only during a measurement load or after a method or form
                        // change; otherwise AllSamples and NrOfRepeats keep their current values.
                        // Without a stored MEFO row they fall back to false and 1.
                        if (loadingmeasurements | methodorformchanged)
                        {
                            MEFO_MethodFormSettings mefoDb =
                                repository.GetMethodFormSettings(method.Nr, FormNr);

                            if (mefoDb == null)
                            {
                                AllSamples = false;
                                NrOfRepeats = 1;
                            }
                            else
                            {
                                AllSamples = mefoDb.MEFO_ShowAllSamples;
                                NrOfRepeats = mefoDb.MEFO_NrOfRepeats;
                            }
                        }

                        // In automation mode, showing all samples uses the automation filter,
                        // which is given only the method number and the tester serial. Otherwise
                        // only the newest sample for the method and form is shown.
                        if (_automationmode)
                        {
                            if (AllSamples)
                            {
                                Filter = repository.GetAutomationFilter(method.Nr, (filterontestersettings) ? testerNr : null);
                            }
                            else
                            {
                                SAMP_Samples latestautomationsample =
                                    repository.GetLatestSampleforMethodandForm(method.Nr, FormNr, (filterontestersettings) ? testerNr : null);
                                if (latestautomationsample == null)
                                {
                                    Trace.WriteLine("Automation mode. Latest sample not available.");
                                    Filter = "=0";
                                }
                                else
                                {
                                    Filter = repository.GetSampleNumberFilter(latestautomationsample.SAMP_SampNr);
                                }
                            }
                        }
                        else
                        {
                            // The latest sample is fetched before the AllSamples test because both
                            // branches need it.
                            SAMP_Samples latestsample =
                                repository.GetLatestSampleforMethodandForm(method.Nr, FormNr, (filterontestersettings) ? testerNr : null);


                            if (AllSamples)
                            {

                                if (latestsample != null)
                                {

                                    // With a latest sample, the method/form filter also receives
                                    // that sample's number along with MaxNrSamples.
                                    Filter = repository.GetMethodFormFilter(method.Nr, FormNr,
                                                                      latestsample.SAMP_SampNr,
                                                                      MaxNrSamples, (filterontestersettings) ? testerNr : null);

                                    // The form item filter appears only for a real form (FormNr
                                    // above 0) that the repository reports as filtered, and it is
                                    // built for the latest sample.
                                    if (FormNr > 0)
                                    {
                                        if (repository.CheckIfFiltered(FormNr))
                                        {

                                            borderFormFilter.Child =
                                                new UserControlFormItemFilter(FormNr,
                                                                              latestsample.SAMP_SampNr);

                                            borderFormFilter.Visibility = Visibility.Visible;
                                        }
                                    }


                                }
                                else
                                {
                                    // With no sample yet, the overload without a sample number is
                                    // used, still receiving MaxNrSamples.
                                    Filter = repository.GetMethodFormFilter(method.Nr, FormNr,
                                                                      MaxNrSamples, (filterontestersettings) ? testerNr : null);
                                }

                            }
                            else
                            {
                                if (latestsample == null)
                                {
                                    // In the latest-sample-only view with no stored sample, the
                                    // fixed "=0" filter is used.
                                    Filter = "=0";
                                }
                                else
                                {
                                    Filter = repository.GetSampleNumberFilter(latestsample.SAMP_SampNr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #region Tester Event Handlers

        /// <summary>
        /// Subscribes the test screen to tester button presses, measurement unit changes and active
        /// sensor changes; UnloadTestScreenEventHandlers removes the same three. The explicit cast
        /// requires the tester to implement ITesterSupportForEditingMethods, or it throws
        /// InvalidCastException. Calling this twice without unloading subscribes each handler
        /// twice.
        /// </summary>
        private void LoadTestScreenEventHandlers()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());

            if (_tester != null)
            {
                ((ITesterSupportForEditingMethods)_tester).BtnPressed += tester_BtnPressed;
                _tester.MuChanged += MeasurementUnit_Changed;
                _tester.ActiveSensorAssemblyChanged += ActiveSensor_Changed;
            }
        }


        private void UnloadTestScreenEventHandlers()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());

            if (_tester != null)
            {
                _tester.ActiveSensorAssemblyChanged -= ActiveSensor_Changed;
                _tester.MuChanged -= MeasurementUnit_Changed;
                ((ITesterSupportForEditingMethods)_tester).BtnPressed -= tester_BtnPressed;
            }
            
        }

        /// <summary>
        /// The automation counterpart keeps the measurement unit handler, sends sensor changes to
        /// AutomationActiveSensorChanged and does not listen for button presses.
        /// UnloadRunAutomationEventHandlers removes exactly these two handlers.
        /// </summary>
        private void LoadAutomationEventHandlers()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());

            if (_tester != null)
            {
                _tester.MuChanged += MeasurementUnit_Changed;
                _tester.ActiveSensorAssemblyChanged += AutomationActiveSensorChanged;
            }
           
        }

        private void UnloadRunAutomationEventHandlers()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());
            if (_tester != null)
            {
                _tester.ActiveSensorAssemblyChanged -= AutomationActiveSensorChanged;
                _tester.MuChanged -= MeasurementUnit_Changed;
            }
            
        }

        #endregion
        /// <summary>
        /// Adds a measurement produced by an automation run. All follow-up work happens only when
        /// AddToBindingListMeasurements returns true. Results and statistics are processed, the
        /// measurement becomes the selected one, the sample and record limits are applied when set,
        /// the grid selection follows, and the latest automation sample number is updated from it.
        /// </summary>
        private void AddAutomationMeasurement(MEAS_Measurements meas, IMeasurement measurement)
        {
            if (AddToBindingListMeasurements(meas))
            {
                ProcessAllResults(measurement, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

                PerformStatistics(meas);

                SetSelectedMeasurement(meas);  
                // Samples are trimmed before records, each only when its limit from
                // LoadMaxRecordsAndMaxSamples is not null.
                if (MaxNrSamples != null)
                {
                    LimitNrOfSamples();
                }

                if (MaxNrRecords != null)
                {
                    LimitNrOfMeasurements();
                }

                SelectMeasurementInDataGrid(meas);

                GetLatestAutomationSampleNr(meas);
            }
 
        }





        /// <summary>
        /// Shows the image control for the measurement selected in dbSamples, or empties the graph
        /// area when the selection is not a measurement.
        /// </summary>
        private void LoadMeasurementImages()
        {

            MEAS_Measurements meas = dbSamples.SelectedItem as MEAS_Measurements;
            if (meas != null)
            {

                groupGraphView.Content = new UserControlMeasurementImages(meas, measresultstats, 
                                                                this, false);

            }
            else
            {
                groupGraphView.Content = null;
            }
        }




        /// <summary>
        /// Builds the graph area for the selected measurement: two hysteresis diagrams stacked in a
        /// grid with a splitter between them. It returns at once while loadingmeasurements is set,
        /// and OnFilterPropertyChanged redraws once the load ends. It syncs the current method
        /// first. If there is no selected measurement or no method, the graph area is left empty.
        /// </summary>
        private void LoadMeasurementGraphs()
        {
            if (loadingmeasurements)
                return;

            // Clear container
            groupGraphView.Content = null;


            

             // The rows are .6 star, 5 pixels and .4 star. In a 505 pixel high area the splitter
             // takes 5 pixels, and the remaining 500 split into 300 for the upper diagram and 200
             // for the lower one.
             RowDefinition gridRow1 = new RowDefinition { Height = new GridLength(.6, GridUnitType.Star) };
             RowDefinition gridRow2 = new RowDefinition { Height = new GridLength(5, GridUnitType.Pixel) };
             RowDefinition gridRow3 = new RowDefinition { Height = new GridLength(.4, GridUnitType.Star) };

      
       
                // The splitter takes ButtonPrint's background.
                GridSplitter splitter = new GridSplitter
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Background = this.ButtonPrint.Background
                };
                Grid grid = new Grid();
                grid.RowDefinitions.Add(gridRow1);
                grid.RowDefinitions.Add(gridRow2);
                grid.RowDefinitions.Add(gridRow3);

                MEAS_Measurements meas = dbSamples.SelectedItem as MEAS_Measurements;

                SyncCurrentlySelectedMethod();
                IMethod method = machineParameters.CurrentlySelectedMethod;
                METH_Methods methodDB = null;
                ISensorAssembly activeSensor = _tester.CurrentlyActiveSensorAssembly;
                // In GRR mode methodDB stays null, so both diagrams get no method row.
                if ((method != null) && (_grrmode == false))
                {
                    methodDB = repository.TryGetMethodByNumber(method.Nr);
                }

                if ((meas != null) && (method != null))
                {                  

                    // The shared selectedmeas cache is refreshed only when it holds a different
                    // sample or measurement number, so redrawing the same selection reuses the
                    // data already loaded.
                    if ((selectedmeas.sampnr != meas.MEAS_SampleNr) || (selectedmeas.measnr != meas.MEAS_MeasurementNr))
                    {
                        SetSelectedMeasurement(meas);
                    }


                    // The upper and lower diagrams get the same data and differ only in the last
                    // bool and the owner. The owner is this control for the upper diagram and null
                    // for the lower one.
                    UserControlHysteresisGraph measdiagram = 
                     new UserControlHysteresisGraph(
                         selectedmeas.measurements,
                         meas,
                         methodDB, 
                         TestResultType.Hardness,
                          MeasurementGraphOutput.LoadMeasurements,
                         false, true, this);



                    UserControlHysteresisGraph sensordiagram =
                   new UserControlHysteresisGraph(
                        selectedmeas.measurements,
                        meas,
                        methodDB,
                        TestResultType.Hardness,
                        MeasurementGraphOutput.LoadMeasurements,
                        false, false, null);

                    // ButtonMethodSettings is collapsed in GRR mode and may also be hidden by
                    // authorisations. In either case the upper diagram shows its default buttons.
                    if (ButtonMethodSettings.Visibility == Visibility.Visible)
                    {
                        measdiagram.ShowExtendedButtons();
                    }
                    else
                    {
                        measdiagram.ShowDefaultButtons();
                    }
                
                    grid.Children.Add(measdiagram);
                    Grid.SetRow(measdiagram, 0);


                    grid.Children.Add(splitter);
                    Grid.SetRow(splitter, 1);

 
                    grid.Children.Add(sensordiagram);
                    Grid.SetRow(sensordiagram, 2);

                  
                    
                    // The grid is attached only after both diagrams and the splitter are placed in
                    // their rows.
                    groupGraphView.Content = grid;


                }
           
        }
        #endregion
    }
        
}
