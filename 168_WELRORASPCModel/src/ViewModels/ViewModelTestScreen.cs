using ImageMeasurementTool.ViewModels;
using ImageMeasurementTool.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WELRORA.AutoFocus.Models;
using WELRORA.Autograding.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.Methods;
using WELRORA.MoveApi;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AOIOverView;
using WELRORA.SharedClasses.AutogradingSettings;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.SPCModel.Properties;
using WELRORA.SPCModel.Services;
using WELRORA.SPCModel.ViewModels.Converters;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.XceedDatagridExtensions;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;
using DelegateCommand = WELRORA.NuGet.MVVM.Commands.DelegateCommand;
using AsyncRelayCommand = WELRORA.NuGet.MVVM.Commands.AsyncRelayCommand;
using DataGridLayoutSettings = WELRORA.SPCModel.Services.DataGridServices;
using MeasurementServices = WELRORA.SPCModel.Services.MeasurementServices;
using IMethodAOI = WELRORA.CondorSigma.IMethodAOI;
using IMethodCalibration = WELRORA.CondorSigma.IMethodCalibration;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Viewmodel of the testscreen view
    /// </summary>
    public class ViewModelTestScreen : ViewModelBaseTestScreenFilterBuilder, IViewModelTestScreen, IUpdateTestScreenOrStatistics, ICanSaveCameraPictures
    {

        #region ViewModel setup

        /// <summary>
        /// Counter to keep track of the amount of testscreen view models
        /// </summary>
        private static int InstanceCounter;

        public Visibility ShowDynamicCalibrationVisibility
        {
            get 
            {
                // The dynamic calibration area is only shown when an evaluator is configured.
                return (this._spcdataprovidersettings?.DynamicCalibrationEvaluator != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string TesterSerialNr 
        {
            get
            {
                // The tester serial number is only returned, and so only used as a filter, when
                // tester filtering is on; otherwise null.
                return (this._spcdataprovidersettings?.FilterOnTester ?? false) ? Tester?.SerialNumber : null;
            }
        }

        /// <summary>
        /// Constructor of the testscreen view model
        /// </summary>
        public ViewModelTestScreen(IAutogradingServiceUI autogradingServiceUI=null,
                                   bool automationMode = false, 
                                   IAutomationModelServices automationModelServices = null,
                                   bool grrMode = false) :
           base(automationMode:automationMode,
                 automationModelServices:automationModelServices, 
                 grrMode:grrMode) 
        {
            this._autogradingServiceUI = autogradingServiceUI; 

            // increment the amount of testscreen view models
            InstanceCounter++;

            VMMeasurementGraph.SetUpdaterForMeasurementStatistics(this);

            InitCommands();

            try
            {
                // Creating the method selector would otherwise generate the filter during
                // construction.
                WrapAroundSkipGenerateFilter(()=> 
                {
                    this.VMSensorMethodForm = new ViewModelSensorMethodFormSelector(this);
                    this.VMSensorMethodForm.PropertyChanged += (s, e) =>
                    {
                        // The selector's method choice is mirrored into this view model.
                        if (e.PropertyName == "CurrentMethodSetting")
                        {
                            this.CurrentMethodSetting = this.VMSensorMethodForm.CurrentMethodSetting;
                        }
                    };
                }
                );
                
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }

            // handler for property changed
            this.PropertyChanged +=
                (s, e) =>
                {
                    // if the number of repeats changes for a method, store this change in the database
                    if (e.PropertyName == nameof(this.NrOfRepeats))
                    {
                        this.VMSensorMethodForm?.StoreAllSamplesAndNrRepeats();
                    }
                    if (e.PropertyName == nameof(this.SelectedTestResultType))
                    {
                        // A custom result type needs the custom unit and decimals of the current
                        // method.
                        if (this.SelectedTestResultType == TestResultType.Custom)
                        {
                            //Upadte decimals and custom units
                            this.SetCustomUnit(this.VMSensorMethodForm.CurrentMethodSetting);
                        }
                    }


                };
        }

        /// <summary>
        /// Initialize the viewmodel commands
        /// </summary>
        public override void InitCommands()
        {
            string classAndVoidName = "ViewModelTestScreen";


            this.SelectRowCommand = new DelegateCommand(this.SelectRow(), $"{classAndVoidName}.{nameof(this.SelectRow)}", isBusyCheckCommand: true);

            this.SyncSelectionWithScrollbarPositionCommand = new DelegateCommand(this.SyncSelectionWithScrollbarPosition(), $"{classAndVoidName}.{nameof(this.SyncSelectionWithScrollbarPosition)}", isBusyCheckCommand: false);

            this.GroupingChangedCommand = new DelegateCommand(this.GroupingChanged(), $"{classAndVoidName}.{nameof(this.GroupingChanged)}", isBusyCheckCommand: true);

            this.MeasurementContextMenuOpenedCommand = new RelayCommand(this.MeasurementContextMenuOpened, $"{classAndVoidName}.{nameof(this.MeasurementContextMenuOpened)}", isBusyCheckCommand: true);

            this.SelectMeasurementOrSampleViewCommand = new RelayCommand(this.SelectMeasurementOrSampleView, $"{classAndVoidName}.{nameof(this.SelectMeasurementOrSampleView)}", isBusyCheckCommand: true);

            this.LoadedCommand = new AsyncDelegateCommand(this.LoadTestScreen, $"{classAndVoidName}.{nameof(this.LoadTestScreen)}");

            this.UnloadedCommand = new AsyncDelegateCommand(this.PerformUnloadTestScreen(), $"{classAndVoidName}.{nameof(this.PerformUnloadTestScreen)}");

            this.GradingOverviewCommand = new RelayCommand(this.PerformGradingOverView, $"{classAndVoidName}.{nameof(this.PerformGradingOverView)}", isBusyCheckCommand: true);

            this.ClearMeasurementSelectionCommand = new RelayCommand(this.ClearMeasurementSelection, $"{classAndVoidName}.{nameof(this.ClearMeasurementSelection)}", isBusyCheckCommand: true);

            this.ClipboardCopyCommand = new RelayCommand(this.ClipboardCopy, $"{classAndVoidName}.{nameof(this.ClipboardCopy)}", isBusyCheckCommand: true);
            this.ExportCommand = new RelayCommand(this.Export, $"{classAndVoidName}.{nameof(this.Export)}", isBusyCheckCommand: true);
            this.PrintCommand = new RelayCommand(this.Print, $"{classAndVoidName}.{nameof(this.Print)}", isBusyCheckCommand: true);
            this.EditCommand = new RelayCommand(this.Edit, $"{classAndVoidName}.{nameof(this.Edit)}", isBusyCheckCommand: true);

            this.SaveFormsLayoutCommand = new DelegateCommand(this.SaveFormsLayout, $"{classAndVoidName}.{nameof(this.SaveFormsLayout)}", isBusyCheckCommand: true);

            this.OpenSampleCommand = new RelayCommand(this.OpenSample, $"{classAndVoidName}.{nameof(this.OpenSample)}", isBusyCheckCommand: true);
            this.OpenSelectedSampleCommand = new RelayCommand(this.OpenSelectedSample, $"{classAndVoidName}.{nameof(this.OpenSelectedSample)}", isBusyCheckCommand: true);
            this.CloseSampleCommand = new RelayCommand(this.CloseSample, $"{classAndVoidName}.{nameof(this.CloseSample)}", isBusyCheckCommand: true);
            this.CloseSelectedSampleCommand = new RelayCommand(this.CloseSelectedSample, $"{classAndVoidName}.{nameof(this.CloseSelectedSample)}", isBusyCheckCommand: true);
            this.ChangeSampleSettingsCommand = new RelayCommand(this.ChangeSampleSettings, $"{classAndVoidName}.{nameof(this.ChangeSampleSettings)}", isBusyCheckCommand: true);

            this.GradingRunCommand = new AsyncRelayCommand(this.GradingRun, $"{classAndVoidName}.{nameof(this.GradingRun)}");
            this.PictureRunCommand = new AsyncTaskRelayCommand(this.PictureRunAsync, null);
            this.SampleRemarkCommand = new RelayCommand(this.SampleRemark, $"{classAndVoidName}.{nameof(this.SampleRemark)}", isBusyCheckCommand: true);
            this.TriggerExportSampleCommand = new RelayCommand(this.TriggerExportSample, $"{classAndVoidName}.{nameof(this.TriggerExportSample)}", isBusyCheckCommand: true);

            this.ShowAOIOverviewForSelectedSampleCommand = new RelayCommand(this.ShowAOIOverviewForSelectedSample, $"{classAndVoidName}.{nameof(this.ShowAOIOverviewForSelectedSample)}", isBusyCheckCommand: true);
            this.ShowAOIOverviewForSelectedMeasurementCommand = new RelayCommand(this.ShowAOIOverviewForSelectedMeasurement, $"{classAndVoidName}.{nameof(this.ShowAOIOverviewForSelectedMeasurement)}", isBusyCheckCommand: true);

            this.EnableMeasurementsCommand = new RelayCommand(this.EnableMeasurements, $"{classAndVoidName}.{nameof(this.EnableMeasurements)}", isBusyCheckCommand: true);
            this.DisableMeasurementsCommand = new RelayCommand(this.DisableMeasurements, $"{classAndVoidName}.{nameof(this.DisableMeasurements)}", isBusyCheckCommand: true);
            this.RegradeMeasurementsCommand = new RelayCommand(this.RegradeMeasurements, $"{classAndVoidName}.{nameof(this.RegradeMeasurements)}", isBusyCheckCommand: true);
            this.DeleteMeasurementsCommand = new RelayCommand(this.DeleteMeasurements, $"{classAndVoidName}.{nameof(this.DeleteMeasurements)}", isBusyCheckCommand: true);
            this.TransferMeasurementsCommand = new RelayCommand(this.TransferMeasurements, $"{classAndVoidName}.{nameof(this.TransferMeasurements)}", isBusyCheckCommand: true);
            this.ExportToCsvCommand = new RelayCommand(this.ExportToCsv, $"{classAndVoidName}.{nameof(this.ExportToCsv)}", isBusyCheckCommand: true);
            this.ExportToXmlCommand = new RelayCommand(this.ExportToXml, $"{classAndVoidName}.{nameof(this.ExportToXml)}", isBusyCheckCommand: true);

            this.MakePictureCommand = new AsyncTaskRelayCommand(this.MakePictureAsync, null);
            this.MeasurementRemarkCommand = new RelayCommand(this.MeasurementRemark, $"{classAndVoidName}.{nameof(this.MeasurementRemark)}", isBusyCheckCommand: true);
            this.TriggerExportMeasurementCommand = new RelayCommand(this.TriggerExportMeasurement, $"{classAndVoidName}.{nameof(this.TriggerExportMeasurement)}", isBusyCheckCommand: true);
            this.SetCorrelationFactorCommand = new RelayCommand(this.SetCorrelationFactor, $"{classAndVoidName}.{nameof(this.SetCorrelationFactor)}", isBusyCheckCommand: true);

            this.AddMeasurementImageCommand = new RelayCommand(this.AddMeasurementImage, $"{classAndVoidName}.{nameof(this.AddMeasurementImage)}", isBusyCheckCommand: true);
            this.DeleteMeasurementImageCommand = new RelayCommand(this.DeleteMeasurementImage, $"{classAndVoidName}.{nameof(this.DeleteMeasurementImage)}", isBusyCheckCommand: true);
            this.PrintMeasurementImageCommand = new RelayCommand(this.PrintMeasurementImage, $"{classAndVoidName}.{nameof(this.PrintMeasurementImage)}", isBusyCheckCommand: true);
            this.ViewMeasurementImageCommand = new DelegateCommand(this.ViewSelectedMeasurementImage(), $"{classAndVoidName}.{nameof(this.ViewSelectedMeasurementImage)}", isBusyCheckCommand: true);

            this.KeyUpCommand = new AsyncDelegateCommand(this.KeyUp(), $"{classAndVoidName}.{nameof(this.KeyUp)}");
        }

        #region Specific testscreen joystick actions

        /// <summary>
        /// Configure the actions that need to be linked to joystick buttons on the testscreen
        /// </summary>
        private void SetTestscreenSpecificJoystickFunctionality()
        {
            IJoystickButtonFunctionalityHandler joystickButtonFunctionalityHandler = (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler();

            if (joystickButtonFunctionalityHandler != null)
            {
                //Capture if all joystick buttons are enabled, so these settings may be restored on unload of the testscreen
                this._allJoystickButtonsEnabled = joystickButtonFunctionalityHandler.AllJoystickButtonsEnabled;

                //Clear programmable commands
                joystickButtonFunctionalityHandler.ClearProgrammableCommands();

                //Add/adjust the actions to the buttons
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Delete, new RelayCommandBusyCheck(this.PerformDeleteMeasurement, $"{nameof(ViewModelTestScreen)}.{nameof(PerformDeleteMeasurement)}"));
                // DoTest (ENTER) starts a test without a busy check. PerformTest handles a busy machine
                // itself.
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.DoTest, new RelayCommand(this.PerformTest, $"{nameof(ViewModelTestScreen)}.{nameof(PerformTest)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.SpecialFunction, new RelayCommandBusyCheck(this.PerformSpecialFunction, $"{nameof(ViewModelTestScreen)}.{nameof(PerformSpecialFunction)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.NewSample, new RelayCommandBusyCheck(this.PerformNewSample, $"{nameof(ViewModelTestScreen)}.{nameof(PerformNewSample)}"));
                // The Grading (EVENT), letter and arrow buttons all share PerformGrading, which receives the
                // pressed button as its parameter. DoGrading maps that button to a grade.
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Grading, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Grade_1, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Grade_2, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Grade_3, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                // The joystick of WELRORA.TesterInterface.JoystickButtons has no D, E, arrow and
                // reset buttons; these stay out until a joystick that has them is known.
#if JOYSTICK_WITH_LETTER_AND_ARROW_BUTTONS
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.D, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.E, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.LeftArrow, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.UpArrow, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.RightArrow, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.DownArrow, new DelegateCommandBusyCheck(this.PerformGrading(), $"{nameof(ViewModelTestScreen)}.{nameof(PerformGrading)}"));
                joystickButtonFunctionalityHandler.AddOrAdjustProgrammableCommand(JoystickButtons.Arrow, new RelayCommandBusyCheck(this.PerformResetMethod, $"{nameof(ViewModelTestScreen)}.{nameof(PerformResetMethod)}"));
#endif

                //Enable joystick buttons
                joystickButtonFunctionalityHandler.EnableJoystickButtons(false);
            }
        }

        /// <summary>
        /// Delete a selected measurement
        /// </summary>
        private void PerformDeleteMeasurement()
        {
            if(!TestScreenAuthorisations.Instance.CheckIfAutorized(TestScreenAuthorisations.Instance.DeleteMeasurement))
            {
                return;
            }

            // Deletion from the joystick is refused while the machine is busy or an automation
            // runs, so that measurements of a running test are not removed.
            if (Tester.MachineBusy == false && Tester.RunningAutomation == false)
            {
                TaskServices.PerformInvokeDispatcherAction(() => { this.DeleteMeasurements(); }, $"{nameof(ViewModelTestScreen)}.{nameof(PerformDeleteMeasurement)}", isBusyCheck: true);
            }
        }

        private Action<object> KeyUp()
        {
            return (x) =>
            {
                // The foot pedal is ignored in automation and GRR runs, so that a press cannot
                // start a manual test during them.
                if (this.AutomationMode || this.GrrMode) { return; } //Never perform when in automation mode or GRR mode

                // Only key release of F20 fires, so holding the pedal triggers one test, not
                // repeated ones.
                if (x is KeyEventArgs keyEventArgs && keyEventArgs.Key == Key.F20 /*F20 is mapped on a pedal*/ && keyEventArgs.IsUp)
                {
                    this.PerformTest();
                }
            };
        }


            /// <summary>
            /// Perform a test
            /// </summary>
            private void PerformTest()
        {
            //If the machine is busy show a message to the user
            if (this.Tester.MachineBusy && !this.AutomationMode)
            {
                TesterServices.Instance.DoTestMachineBusy(this.Tester);
                return;
            }

            //Wrap around joystick handling
            if (!AutomationMode)
            {
                // The test runs through Tester.PerformAction with the view model's token, which is
                // cancelled on dispose.
                this.Tester.PerformAction(() => this.DoTest(), this._cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Reset the method
        /// </summary>
        private void PerformResetMethod()
        {
            if (this.Tester.MachineBusy == false && Tester.RunningAutomation == false)
            {
                this.CurrentMethodSetting?.ResetParameters();
            }
        }

        /// <summary>
        /// Perform an action
        /// </summary>
        private void PerformSpecialFunction()
        {
            if (this.Tester.MachineBusy == false && Tester.RunningAutomation == false)
            {
                if (this.CurrentMethodSetting is IMethodWithPinchParameters condorMethodWithPinchParameters)
                {
                    PinchParameters pinchParameters = condorMethodWithPinchParameters.PinchParameters;
                    if (pinchParameters != null)
                    {
                        (Tester as ITesterSupportForEditingMethods).ToggleTweezer(pinchParameters);
                    }
                }
            }
        }

        /// <summary>
        /// Perform new sample
        /// </summary>
        private void PerformNewSample()
        {
            if (this.Tester.MachineBusy == false && Tester.RunningAutomation == false)
            {
                (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                    async () =>
                    {
                        await this
                        .NewSample()
                        .ConfigureAwait(continueOnCapturedContext: false);
                    }
                );
            }
        }

        /// <summary>
        /// Perform a grading
        /// </summary>
        /// <returns></returns>
        private Action<object> PerformGrading()
        {
            return x =>
            {
                if(!TestScreenAuthorisations.Instance.CheckIfAutorized(TestScreenAuthorisations.Instance.GradingAllowed))
                {
                    return;
                }

                if (this.Tester.MachineBusy == false && Tester.RunningAutomation == false)
                {
                    if (x is JoystickButtons btn)
                    {
                        (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                            () => { this.DoGrading(btn); }
                        );
                        // Bindings are set again after grading, since the grading action may have
                        // replaced the programmable commands of the test screen.
                        this.SetTestscreenSpecificJoystickFunctionality();
                    }
                }
            };
        }

        #endregion

        /// <summary>
        /// Occurs when the unit is changed (to use in the title of the datagrid table)
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The unit change event args</param>
        protected override void MeasurementUnit_Changed(object sender, MuChangedEventArgs e)
        {
            base.MeasurementUnit_Changed(sender, e);

            //When no mu attached then when swapping sensors the method selector needs updating
            //This only happens when running without a tester attached

            if (this.MUAttached == false)
            {
                TaskServices.PerformInvokeDispatcherAction(() => { this.VMSensorMethodForm.MeasurementUnitChanged(); }, $"{nameof(ViewModelTestScreen)}.{nameof(MeasurementUnit_Changed)}", isBusyCheck: true);
            }


        }

        /// <summary>
        /// The active sensor assembly for the MU has changed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The sensor assembly changed event args</param>
        protected override void Tester_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            //When no mu attached then when swapping sensors the method selector needs updating
            //This only happens when running without a tester attached

            if (this.MUAttached == false)
            {
                TaskServices.PerformInvokeDispatcherAction(() => { this.VMSensorMethodForm.MeasurementUnitChanged(); }, $"{nameof(ViewModelTestScreen)}.{nameof(Tester_ActiveSensorAssemblyChanged)}", isBusyCheck: true);

                base.Tester_ActiveSensorAssemblyChanged(sender, e);
            }

            string sensorSN = this.Tester?.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();

            // With a measurement unit attached, methods are reloaded only when the sensor serial
            // number differs or none is known.
            if (this.MUAttached)
            {
                //Update methods selection when the sensor applied is different
                if (string.IsNullOrEmpty(this.SensorSerialNr) || this.SensorSerialNr != sensorSN)
                {
                    TaskServices.PerformInvokeDispatcherAction(() => { this.VMSensorMethodForm.LoadSensorMethodFormSelector(); }, $"{nameof(ViewModelTestScreen)}.{nameof(Tester_ActiveSensorAssemblyChanged)}", isBusyCheck: true);
                }
            }
        }

        /// <summary>
        /// Load the testscreen
        /// </summary>
        private void PerformLoadTestScreen(object viewTestScreen)
        {
            // load the testscreen in the viewmodelbase
            base.LoadTestScreen(viewTestScreen);

            //Load methods for selected sensor
            string sensorSN = null;

            try
            {
                sensorSN = this.Tester.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();
            }
            catch (Exception e)
            {
                Utils.HandleExpectedException(e, log: false);
            }


            if (this.VMSensorMethodForm != null)
            {
                // The method selector is only reloaded when the sensor changed; the filter is
                // reset so it is built again.
                if (this.VMSensorMethodForm.SelectedSensor?.SensorSerialNr != sensorSN)
                {
                    this.VMSensorMethodForm.LoadSensorMethodFormSelector();
                    this.FilterString = null;
                }

                //Make the method clean initial and unload teags are extent on a 'per method' basis
                //See ST-2082
                this.VMSensorMethodForm.VerifyCleanInitialAndUnloadForSelectedSensor();
            }
            this.OnPropertyChanged(nameof(ShowDynamicCalibrationVisibility)); //ensure this visibility is updated correctly


            // The pedal key handler is only registered for manual testing with the foot switch
            // enabled.
            if (this._spcdataprovidersettings.EnableFootSwitch && this.AutomationMode == false && this.GrrMode == false)
            {
                KeyUpHelper.RegisterKeyUp(viewTestScreen, this.KeyUpCommand);
            }

        }

        /// <summary>
        /// All strings that were displayed on the screen are stored in a resource file. Set the correct CultureInfo for the appropriate language.
        /// The location of the resource file is the ResourceMamagerLocation property of PropertyChangedBase
        /// </summary>
        private void SetResourceCulture()
        {
            // first get the currently selected user culture
            // If this is not initialized use the invariant culture as default
            CultureInfo cultureInfo;
            cultureInfo = SPCModel.GetMachineParameters()?.CurrentUser?.Culture;
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.InvariantCulture;
            }

            // set the resource manager culture to the specific users language
            Resources.Culture = cultureInfo;
        }

        /// <summary>
        /// Remember the correlation factors for all sensors and set the factors to 1.0
        /// </summary>
        private void RememberCorrelationFactorsAndSetFactorToOne()
        {
            // first clear the remembered correlation factors
            this._rememberedCorrelationFactors.Clear();

            if (this.Tester == null)
            {
                return;
            }

            IMeasurementUnit mu = this.Tester.MeasurementUnit;
            if (mu == null)
            {
                return;
            }

            ISensorAssembly[] sensorAssemblies = mu.SensorAssemblies;

            if (sensorAssemblies == null)
            {
                return;
            }


            for (int i = 0; i < sensorAssemblies.Length; i++)
            {
                ISensorAssembly sensorAssembly = sensorAssemblies[i];
                if (sensorAssembly != null && sensorAssembly.IsValid())
                {
                    // store the correlation factor into the dictionary
                    this._rememberedCorrelationFactors.Add(i, sensorAssembly.Sensor.CorrelationFactor);

                    // set the correlation factor to 1.0
                    sensorAssembly.Sensor.CorrelationFactor = 1.0;
                }
            }
        }

        /// <summary>
        /// Restorethe correlation factors
        /// </summary>
        private void RestoreCorrelationFactors()
        {
            // first check if valid instances are available
            if (this.Tester == null)
            {
                return;
            }

            IMeasurementUnit mu = this.Tester.MeasurementUnit;
            if (mu == null)
            {
                return;
            }

            ISensorAssembly[] sensorAssemblies = mu.SensorAssemblies;

            if (sensorAssemblies == null)
            {
                return;
            }

            // restore the correlation factors from the remembered correlation factors
            foreach (KeyValuePair<int, double?> kvp in this._rememberedCorrelationFactors)
            {
                int sensorNr = kvp.Key;
                ISensorAssembly sensorAssembly = sensorAssemblies[sensorNr];

                // A null stored factor leaves the current factor unchanged.
                if (kvp.Value != null)
                {
                    sensorAssembly.Sensor.CorrelationFactor = (double)kvp.Value;
                }
            }
        }

        /// <summary>
        /// Implementation of loading the testscreen vm
        /// </summary>
        /// <param name="viewTestScreen">The testscreen view</param>
        protected override void LoadTestScreen(object viewTestScreen)
        {
            SetResourceCulture();

            //UI concerns
            TestScreenAuthorisations.Instance.DragColumnHere = Resources.Drag_column_here;
            TestScreenAuthorisations.Instance.DragColumnHereTooltip = Resources.Drag_column_here_tooltip;
            ResultTypeSelectorSingleton.Instance.GrrMode = GrrMode;

            if (this.GrrMode)
            {
                this.ResultCodes = new List<ISPCResultcode>();
                // Factors are remembered per sensor index and reset to 1.0 so that GRR results are
                // unscaled. Unload in GRR mode restores them from the same dictionary.
                RememberCorrelationFactorsAndSetFactorToOne(); //To avoid the correlation factor to spoil the grr results
            }
            else
            {
                // In GRR mode result codes stay empty; otherwise a missing provider or result
                // leads to an empty list, never null.
                TaskServices.PerformInvokeDispatcherAction(() => { this.ResultCodes = this._spcdataproviderinterface?.GetAllSPCResultCodes()?.ToList() ?? new List<ISPCResultcode>(); }, $"{nameof(IViewModelTestScreen)}.{nameof(LoadTestScreen)}, get all resultcodes for the test screen", isBusyCheck: true);
            }
            
            // MaxMeasurements is only set when record limiting is on; otherwise null means no
            // limit.
            this.MaxMeasurements = this._spcdataprovidersettings?.LimitNrofrecords == true ? this._spcdataprovidersettings?.Nrofrecords : null;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // The filter generation is suppressed while loading, so that setting method and
                // sensor does not trigger several queries.
                WrapAroundSkipGenerateFilter(()=> 
                {
                    this.PerformLoadTestScreen(viewTestScreen);
                }
                );
                this._groupdataprovider = MeasurementDataViewColumnTemplatesService.GetGroupDataProvider(viewTestScreen as System.Windows.Controls.UserControl);
                MeasurementDataViewColumnTemplatesService.SetColumnTemplates();
            }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadTestScreen)}, load test screen and set grouping changed event handler", isBusyCheck: true);
            
            
            
            this.SetTestscreenSpecificJoystickFunctionality();

            ExportServices.LoadAvailableExports();

            // set automation mode to the tester
            if (this.Tester != null)
            {
                this.Tester.CameraPicturesControl = this as ICanSaveCameraPictures;

                this.Tester.EnableGRRMode(this.GrrMode);

                // The lower limit is set for this session only, and only for manual testing.
                if (AutomationMode == false && GrrMode == false)
                {
                    //Mind that this is a setting per session, its not stored in the tester's settings 
                    double? lowerlimit = this.Tester.GetLowerLimit();
                    if(lowerlimit.HasValue)
                    {
                        this.Tester.SetLowerlimit(lowerlimit.Value);
                    }
                }
            }

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // as the view is loaded lets generate the filters
                // but do not search for the information yet

                // generate filter for the first time after the testscreen has been loaded
                if (this._firstload || FilterString == null)
                {
                    if (this.GrrMode)
                    {
                        WrapAroundSkipGenerateFilter(() => { this.VMSensorMethodForm.Reload(); });
                        this.CurrentMethodSetting = this.VMSensorMethodForm.CurrentMethodSetting;
                        this.LoadMeasurementsFromFilter();
                    }
                    else
                    {
                        this.GenerateFilter();

                        this.LoadMeasurementsFromFilter();
                    }

                    this._firstload = false;
                }
                //Thereafter refresh the results and methods if switching to another method and/or another sensor that uses the same method
                else if (this.VMSensorMethodForm != null)
                {
                    bool reloaded = false;

                    WrapAroundSkipGenerateFilter(() => { reloaded = this.VMSensorMethodForm.Reload(); });

                    if (reloaded)
                    {
                        this.LoadMeasurementsFromFilter();
                    }
                    else
                    {
                        // Without a reload, only the unit, columns and statistics are refreshed.
                        this.SetUnit();
                        this.SetResultColumns();
                        this.UpdateAnyActiveStatisticsOrGraphAreas();
                    }
                }
            }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadTestScreen)}, generate query filter", isBusyCheck: true);
            

            OnPropertyChanged(nameof(this.IsWELRORAUser));

            //Ensure that the runstats work properly and the menu items are disabled/enabled correctly.
            //Other future updates happen in lockstep with measurement selection level
            //Both areas are updated separately, because ShowAxisChoiceForHysteresisGraph changes from visible to hidden and reverse on the run
            OnPropertyChanged(nameof(this.ShowAxisChoiceForHysteresisGraph));

            //Remove any earlier entered report progress
            Utils.ClearReportProgress();
        }

        /// <summary>
        /// Do an unloading of the testscreen vm
        /// </summary>
        protected Action<object> PerformUnloadTestScreen()
        {
            return
                    (x) =>
                    {

                        // if the unload button is clicked perform the unload of the testscreen
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            base.UnloadTestScreen();
                            this.VMSensorMethodForm?.StoreSensorSelection();
                        }, $"{nameof(ViewModelTestScreen)}.{nameof(UnloadTestScreen)}", isBusyCheck: true);

                        (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.EnableJoystickButtons(!this._allJoystickButtonsEnabled);

                        Tester?.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Undefined); //ST-3255
                        Tester?.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Undefined);

                        //See the deregistring once SetupGRRViewModel of the tester causes problems
                        this.Tester.CameraPicturesControl = null;

                        // Only a GRR screen turned GRR mode on, so only it turns it off and
                        // restores the factors.
                        if (this.GrrMode)
                        {
                            this.Tester.EnableGRRMode(false);
                            this.RestoreCorrelationFactors();
                        }

                        // The key handler is removed under the same condition under which
                        // LoadTestScreen registered it.
                        if (this._spcdataprovidersettings.EnableFootSwitch && this.AutomationMode == false && this.GrrMode == false)
                        {
                            KeyUpHelper.UnRegisterKeyUp(x);
                        }

                    };
        }
        #endregion

        #region Set commands

        /// <summary>
        /// Handle cell selection when selecting in any of the views: testscreen, methodform or results form
        /// </summary>
        /// <returns>A method that requires an object parameter</returns>
        protected Action<object> SelectRow()
        {
            return
                (x) =>
                {
                    if (x is MouseButtonEventArgs mouseButtonEventArgs)
                    {
                        mouseButtonEventArgs.XceedSelectItemFromMouseButtonEventArgs();
                    }
                };
        }

        /// <summary>
        /// Handle changes in scrollbar position for multi-selection
        /// </summary>
        /// <returns>A method that requires an object parameter</returns>
        protected Action<object> SyncSelectionWithScrollbarPosition()
        {
            return
                (x) =>
                {
                    x.XceedSyncSelectionWithScrollbarPosition();
                };
        }

        /// <summary>
        /// Retrieve the position in the grouping drag area from the dragged column
        /// </summary>
        private Action<object> GroupingChanged()
        {
            return
                (x) =>
                {
                    // A grouping change rebuilds the statistics, because they are calculated per
                    // group.
                    this.InitMeasurementResultStatistics();
                    
                    this.CalculateStatisticsAndVerifySPCWarnings();

                    //and update the histoghram as it can be used to template results

                    this.VMMeasurementStatistics.SetMeasurementResultStatistics(this.MeasurementResultStatistics);
                    
                    this.OnPropertyChanged(nameof(GroupingStatsHistogram));

                };
        }

        /// <summary>
        /// Perform the actual grading overview view. Called by the GRADING button.
        /// </summary>
        public void PerformGradingOverView()
        {
            this.ShowGradingOverview(null, null);
        }

        /// <summary>
        /// Show the grading overview view
        /// </summary>
        /// <param name="automationNr">The automation number</param>
        /// <param name="runNumber">The run number</param>
        internal void ShowGradingOverview(int? automationNr, int? runNumber)
        {
            bool gradingallowed = TestScreenAuthorisations.Instance.CheckIfAutorized(TestScreenAuthorisations.Instance.GradingAllowed);

            if (automationNr.HasValue && runNumber.HasValue)
            {
                int auto = automationNr.Value;
                int run = runNumber.Value;

                this._spcdataproviderinterface.GetSPCMeasurementsForAutomationRun(auto, run, out IList<ISPCMeasurement> availablemeasurements);
                // An automation run without stored measurements shows no window.
                if (availablemeasurements != null)
                {
                    GradingServices.ShowGradingOverviewWindow(availablemeasurements, this.ResultCodes, this.CurrentMethodSetting, this._spcdataprovidersettings.CurrentUser, gradingallowed);
                }
            }
            else
            {
                GradingServices.ShowGradingOverviewWindow(this.AvailableMeasurements, this.ResultCodes, this.CurrentMethodSetting, this._spcdataprovidersettings.CurrentUser, gradingallowed);
            }
        }

        /// <summary>
        /// Get the positions for the measurements of the current sample
        /// </summary>
        /// <returns>the list of positions of the current sample</returns>
        public List<Position> GetStartMeasurementPositionsCurrentSample()
        {
            // Returns null when there is no selected sample, no measurements, or no conversion
            // result.
            if (SelectedSPCSample == null)
            {
                return null;
            }

            List<ISPCMeasurement> spcMeasurements = this.AvailableMeasurements?.Where(m => m.SampleNr == this.SelectedSPCSample.SampleNr).ToList();
            if (spcMeasurements == null || spcMeasurements.Count == 0)
            {
                return null;
            }

            var measurementDict = this._spcdataproviderinterface.SPCMeasurements2Measurements(spcMeasurements);

            if (measurementDict == null || measurementDict.Count == 0)
            {
                return null;
            }

            List<Position> result = new List<Position>();

            foreach (KeyValuePair<ISPCMeasurement, IMeasurement> kvp in measurementDict)
            {
                result.Add(kvp.Value.StartPosition);
            }

            return result;
        }

        /// <summary>
        /// Export automation data
        /// </summary>
        public async Task ExportAutomationDataAsync(int automationNr, int runNr, string filter, bool filterWithExactMatch, bool filterDesignation)
        {
            await ExportServices.PerformAutomationExportAsync(automationNr, runNr, filter, filterWithExactMatch, filterDesignation);
        }

        /// <summary>
        /// Update the available picture on the screen
        /// </summary>
        private void UpdateMeasurementPictures()
        {
            foreach (ISPCMeasurement currentMeasurement in this.SelectedSPCMeasurements)
            {
                // Add the read measurement files to the Measurements
                currentMeasurement.UpdateAfterPictureChanged();
            }
        }

        /// <summary>
        /// Copy the picture from the browser location to the picture location with the proper name
        /// </summary>
        private void AddMeasurementImage()
        {
            // The copy goes to the name of the single selected measurement. The image lists are
            // reset to that one file.
            if (this.SelectedSPCMeasurements?.Count > 0)
            {
                string picExtension = _spcdataprovidersettings.GetPictureExtension();
                string filenameOriginal = UtilsImageConversion.GetImageDialog(this._spcdataprovidersettings.PictureDir, picExtension);
                if (!string.IsNullOrEmpty(filenameOriginal))
                {
                    string filenameMeasurement = GetMeasurementFileNameWithAdditionalInfo(this.SelectedSPCMeasurement.SampleNr, this.SelectedSPCMeasurement.MeasurementNr);
                    if (!string.IsNullOrEmpty(filenameMeasurement))
                    {
                        this.SelectedViewMeasurementImageFiles.Clear();
                        File.Copy(filenameOriginal, filenameMeasurement);
                        this.SelectedSPCMeasurementImageFiles.Add(filenameMeasurement);
                        this.SelectedViewMeasurementImageFiles.Add(filenameMeasurement);
                        this.UpdateMeasurementPictures();

                        Utils.ReportProgress($"Added '{filenameMeasurement}' to measurement with sample nr {this.SelectedSPCMeasurement.SampleNr} and measurement nr {this.SelectedSPCMeasurement.MeasurementNr}");
                    }

                }
            }
        }

        /// <summary>
        /// Delete the selected measurement images
        /// </summary>
        private void DeleteMeasurementImage()
        {
            // Files are deleted before the lists are updated; an error stops the rest.
            if (this.SelectedViewMeasurementImageFiles.Count > 0)
            {
                foreach (string selecteditem in this.SelectedViewMeasurementImageFiles)
                {
                    File.Delete(selecteditem);
                    Utils.ReportProgress($"Removed '{selecteditem}' from a selected measurement");
                }

                this.SelectedSPCMeasurementImageFiles.RemoveRange(this.SelectedViewMeasurementImageFiles);

                this.SelectedViewMeasurementImageFiles.Clear();

                this.UpdateMeasurementPictures();
            }
        }

        /// <summary>
        /// Print the selected measurement images
        /// </summary>
        private void PrintMeasurementImage()
        {
            if (SelectedSPCMeasurementImageFiles?.Count > 0)
            {
                CultureInfo ci = _spcdataprovidersettings?.CurrentUser?.UICulture ?? CultureInfo.InvariantCulture;
                PrintMeasurementsReport resultsreport = new PrintMeasurementsReport(UtilsParentWindowTracking.GetCurrentParent(), this._spcdataproviderinterface, SPCModel.GetApplicationDirectories(), SPCModel.GetReportNameProvider(), ci, SelectedSPCMeasurement, SelectedSPCMeasurementImageFiles.ToArray(), this.MeasurementResultStatistics);
                resultsreport?.LoadPrinterPreview();
            }
            else
            {
                Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), "No images to print.", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// View the selected measurement image
        /// </summary>
        private Action<object> ViewSelectedMeasurementImage()
        {
            return
                (x) =>
                {
                    string sourcefile = x as string;
                    if (sourcefile != null && File.Exists(sourcefile))
                    {
                        var imageMeasurementToolViewModel = new ViewModelImageMeasurementTool(sourcefile);

                        var viewWindowImageMeasurementTool = new ViewWindowImageMeasurementTool(imageMeasurementToolViewModel)
                        {
                            WindowState = WindowState.Maximized
                        };

                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewWindowImageMeasurementTool);
                    }
                };
        }

        /// <summary>
        /// Copy the selected measurement to the clipboard
        /// </summary>
        protected void ClipboardCopy()
        {
            // Only the measurements of the selected measurement's sample are copied.
            if (this.SelectedSPCMeasurement == null)
            {
                Utils.ReportProgress("No measurement selected to export");
                return;
            }
            List<ISPCMeasurement> retrieved = this.AvailableMeasurements.Where(m => m.SampleNr == this.SelectedSPCMeasurement.SampleNr).ToList();
            if (retrieved == null)
            {
                // some error occurred tell the user
                Utils.ReportProgress($"No measurements in selected sample {this.SelectedSPCMeasurement.SampleNr}");
                return;
            }

            ExportServices.PerformClipboardCopy(retrieved);
        }

        /// <summary>
        /// Export the data from the current sample (e.g. temp file)
        /// </summary>
        protected void Export()
        {
            this.ReportData(ENReportModes.Export);
        }

        /// <summary>
        /// Print the data from the current sample
        /// </summary>
        protected void Print()
        {
            this.ReportData(ENReportModes.Print);
        }

        /// <summary>
        /// Open the current data in the report generator
        /// </summary>
        protected void Edit()
        {
            this.ReportData(ENReportModes.Edit);
        }

        /// <summary>
        /// Save all column layouts for current methodform combination
        /// </summary>
        protected void SaveFormsLayout(object viewTestScreen)
        {
            // The layout is stored per method number (0 without a method), form and GRR mode.
            TestScreenLayoutSettings layout = MeasurementDataViewColumnTemplatesService.PrepareSaveFormsLayout(viewTestScreen, this._groupdataprovider, DataGridAreaWidth.Value, ChartGridAreaWidth.Value, MeasurementViewSelected);
            if (layout != null)
            {
                DataGridLayoutSettings.SaveFormsLayout(VMSensorMethodForm?.CurrentMethodSetting?.Nr ?? 0, FormNr, GrrMode, layout);
            }
        }

        /// <summary>
        /// Implementation of the saving of changes to the already added spc measurements after grading in the AOI overview
        /// </summary>
        /// <param name="spcmeasurements">the original measurements to alter</param>
        /// <param name="changedaoimeasurements">the changed measurements from the overview</param>
        private void SaveAOIChanges(List<ISPCMeasurement> spcmeasurements, List<IMeasurementAOI> changedaoimeasurements)
        {
            IApplicationDirectories appdirs = SPCModel.GetApplicationDirectories();

            foreach (IMeasurementAOI changedaoimeas in changedaoimeasurements)
            {
                // Changed AOI measurements are matched by sequence number to measurement number.
                ISPCMeasurement measurement = spcmeasurements.Find(s => s.MeasurementNr == changedaoimeas.SequenceNr);
                if (measurement != null)
                {
                    //First update the ISPCMeasurement
                    measurement.SPCMeasurementResults.FirstOrDefault(r => r.ResultNr == (int)TestResultType.Percentage).Result = changedaoimeas.TestResults.FirstOrDefault(t => t.TestResultType == TestResultType.Percentage).Value;

                    //Save
                    this._spcdataproviderinterface.MeasurementSaveDetails(changedaoimeas as IMeasurement, appdirs.ResultsDir, measurement.SampleNr, measurement.MeasurementNr);
                }
            }

            //And reload
            LoadMeasurementsFromFilter();
        }

        private void ShowAOIOverviewForSelectedSample()
        {
            if (this.SelectedSPCMeasurement?.Sample != null)
            {
                List<ISPCMeasurement> spcmeasuementsOfCurrentSample = this.AvailableMeasurements.Where(m => m.SampleNr == this.SelectedSPCMeasurement.SampleNr).ToList();
                if (spcmeasuementsOfCurrentSample?.Count > 0)
                {
                    //Collect all measurements of this current sample
                    List<IMeasurementAOI> aoimeasurmentsOfCurrentSample = new List<IMeasurementAOI>();
                    foreach (ISPCMeasurement spcmeasurement in spcmeasuementsOfCurrentSample)
                    {
                        if (this._spcdataproviderinterface.MeasurementReadDetails(spcmeasurement) is IMeasurementAOI aoimeasurement)
                        {
                            aoimeasurmentsOfCurrentSample.Add(aoimeasurement);
                        }
                    }

                    //Show the AOI overview
                    if (aoimeasurmentsOfCurrentSample.Count > 0)
                    {

                        // The overview shows the measurements in sequence order.
                        List<IMeasurementAOI> orderedaoimeasurmentsOfCurrentSample = aoimeasurmentsOfCurrentSample.OrderBy(a => a.SequenceNr).ToList();

                        string currentpicture = GetPicturePath();

                        AOIOverViewDialog.Show(orderedaoimeasurmentsOfCurrentSample, this.CurrentMethodSetting as IMethodAOI, this._spcdataprovidersettings.CurrentUser, currentpicture, UtilsParentWindowTracking.GetCurrentParent(), out List<IMeasurementAOI> changedaoimeasurments);
                        if (changedaoimeasurments?.Count > 0)
                        {
                            SaveAOIChanges(spcmeasuementsOfCurrentSample, changedaoimeasurments);
                        }
                    }
                }
            }
        }

        private void ShowAOIOverviewForSelectedMeasurement()
        {

            if (this.SelectedSPCMeasurement != null)
            {
                if (this._spcdataproviderinterface.MeasurementReadDetails(this.SelectedSPCMeasurement) is IMeasurementAOI aoimeasurement)
                {
                    string currentpicture = GetPicturePath();

                    AOIOverViewDialog.Show(new List<IMeasurementAOI>(1) { aoimeasurement }, this.CurrentMethodSetting as IMethodAOI, this._spcdataprovidersettings.CurrentUser, currentpicture, UtilsParentWindowTracking.GetCurrentParent(), out List<IMeasurementAOI> changedaoimeasurments);
                    if (changedaoimeasurments?.Count > 0)
                    {
                        SaveAOIChanges(new List<ISPCMeasurement>(1) { this.SelectedSPCMeasurement }, changedaoimeasurments);
                    }
                }
            }
        }

        /// <summary>
        /// Get the picture path for a selected measurement
        /// </summary>
        /// <returns></returns>
        private string GetPicturePath()
        {
            if (this._spcdataproviderinterface.GetMethodSetting(this.SelectedSPCMeasurement.MethodHistory) is IMethodAOI settings)
            {
                // A single-object AOI method uses the measurement picture; other methods use the
                // sample picture.
                if (settings.MultipleObjects == false)
                {
                    return Path.Combine(this._spcdataprovidersettings.PictureDir, BaseMeasurement.SuggestFileNameHalconMeasurementPicture(this.SelectedSPCMeasurement.SampleNr, this.SelectedSPCMeasurement.MeasurementNr));
                }
            }
            return BaseMeasurement.SuggestPictureFileNameForSamplePicture(this._spcdataprovidersettings.PictureDir, this.SelectedSPCMeasurement.SampleNr);
        }

        /// <summary>
        /// Perform a test, after having changed a method, command is sent by testing machine or by doubleclicking the testscreen strip
        /// </summary>
        protected void DoTest(IMeasurement failedMeasurement = null)
        {
            try
            {
                TesterServices.Instance.DoTest(this.Tester, this.VMSensorMethodForm.CurrentMethodSetting, this, failedMeasurement:failedMeasurement);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        /// <summary>
        /// Perform grading
        /// </summary>
        /// <param name="button">The button that has been pressed</param>
        protected void DoGrading(JoystickButtons button)
        {
            // select the correct result code by joy pad button and also set the correct action
            byte? selectedGrading;

            bool gradingChanged = false;
            // oldGrading starts at 0 and is only overwritten when a measurement is selected.
            // gradingChanged stays false unless PerformGrading really changed ResultcodeIndex, so
            // statistics are only recalculated on an actual change.
            long? oldGrading = 0;
            try
            {
                // Buttons Grade_1 to Grade_3 (A to C) map to gradings 1 to 3 (D, E and the four
                // arrows to 4 to 9). Grading (EVENT) and any other button give null, which PerformGrading receives as "no fixed grade";
                // RegradeMeasurements relies on this.
                switch (button)
                {
                    case JoystickButtons.Grade_1:
                        selectedGrading = 1;
                        break;

                    case JoystickButtons.Grade_2:
                        selectedGrading = 2;
                        break;

                    case JoystickButtons.Grade_3:
                        selectedGrading = 3;
                        break;

#if JOYSTICK_WITH_LETTER_AND_ARROW_BUTTONS
                    case JoystickButtons.D:
                        selectedGrading = 4;
                        break;

                    case JoystickButtons.E:
                        selectedGrading = 5;
                        break;

                    case JoystickButtons.LeftArrow:
                        selectedGrading = 6;
                        break;

                    case JoystickButtons.UpArrow:
                        selectedGrading = 7;
                        break;

                    case JoystickButtons.RightArrow:
                        selectedGrading = 8;
                        break;

                    case JoystickButtons.DownArrow:
                        selectedGrading = 9;
                        break;

#endif
                    case JoystickButtons.Grading:
                    default:
                        selectedGrading = null;
                        break;
                }

                //To ensure that the original joystickbutton actions for grading are restored after the user selects this method
                //See ST-2185
                // wrap around remembering programmable commands
                (Tester as ITesterSupportForEditingMethods).GetJoystickButtonFuctionalityHandler()
                    .WrapAroundRememberingProgrammableJoystickCommands(() =>
                    {
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            // perform the grading on the currently selected spc measurement
                            ISPCMeasurement editedSPCMeasurement = this.SelectedSPCMeasurement;

                            IMeasurement measurement = null;
                            if (editedSPCMeasurement != null)
                            {
                                oldGrading =  editedSPCMeasurement.ResultcodeIndex;

                                measurement = this._spcdataproviderinterface.MeasurementReadDetails(editedSPCMeasurement);
                                if (measurement != null)
                                {
                                    if (this.GradingAllowed)
                                    {
                                        GradingServices.PerformGrading(selectedGrading, editedSPCMeasurement, measurement, this, false, SelectedTestResultType);

                                        if (oldGrading != editedSPCMeasurement.ResultcodeIndex)
                                        {
                                            gradingChanged = true;

                                            ResultcodeAction remarkresultcodeaction = ResultcodeActions.AvailableResultcodeActions.Find(a => a.ActionName == Resources.ResultcodeActionRemark);
                                            var action = (int?)editedSPCMeasurement.SPCResultcode?.Action;
                                            // The remark is only rewritten when the new result
                                            // code's action equals the action named by the remark
                                            // resource. The remark then records which grading
                                            // caused it.
                                            if (action == remarkresultcodeaction.ActionNr)
                                            {
                                                //Adjust remark to indicate the grading that resulted in this remark
                                                editedSPCMeasurement.Remark = TesterServices.Instance.PerformGetRemark(editedSPCMeasurement.Remark, Resources.TestServices_Measurement_Remark, string.Format(Resources.TestServices_Measurement_Remark_Grading, editedSPCMeasurement.SPCResultcode.CodeName));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        GradingServices.ShowGradingNotAllowedMessageBox();
                                    }
                                }
                            }
                        }, $"{nameof(ViewModelTestScreen)}.{nameof(DoGrading)}", isBusyCheck: true);
                    });

            }
            finally
            {
                if (gradingChanged)
                {
                    this.CalculateStatisticsAndVerifySPCWarnings();

                    this.InitialiseRunStatistics();
                    this.VMMeasurementStatistics.SetMeasurementResultStatistics(this.MeasurementResultStatistics);
                }
            }
        }

        #endregion

        /// <summary>
        /// Method to force an update of the measurement graph when the axis has been changed
        /// </summary>
        public void UpdateMeasurementGraphAfterAxisChange()
        {
            // The graph is emptied and refilled with each selected measurement's force
            // correlation, or 0.0 without a force result.
            TaskServices.PerformInvokeDispatcherAction(() => { this.VMMeasurementGraph.GraphDataCollection.Clear(); }, "UpdateMeasurementGraphAfterAxisChange", isBusyCheck: true);

            if (this.VMMeasurementGraph != null && this.SelectedSPCMeasurements.Count > 0)
            {
                foreach (ISPCMeasurement item in this.SelectedSPCMeasurements)
                {
                    double correlation = item.SPCMeasurementResults.FirstOrDefault(m => m.ResultNr == (int)TestResultType.ForcePeakValue)?.Correlation ?? 0.0;
                    this.VMMeasurementGraph.AddMeasurement(BaseMeasurement.SuggestFileNameMeasurement(item.SampleNr, item.MeasurementNr), item, System.Threading.CancellationToken.None, correlation);
                }
            }
        }

        /// <summary>
        /// Create a new sample
        /// </summary>
        /// <returns>The result of the sample creation process</returns>
        public async Task NewSample()
        {
            try
            {
                ISPCSample currentOpenSample = null;
                // The open sample is looked up by sensor in GRR mode and by method and form
                // otherwise.
                TaskServices.PerformInvokeDispatcherAction(() => 
                { 
                    if (this.GrrMode)
                    {
                        currentOpenSample = this._spcdataproviderinterface.GetLatestSPCSampleforGRR(this.SensorSerialNr, this.TesterSerialNr);
                    }
                    else
                    {
                        currentOpenSample = this._spcdataproviderinterface.GetLatestOpenSPCSampleforMethodandForm(this.MethodNr.Value, this.FormNr, this.TesterSerialNr);
                    }
                }, $"{nameof(NewSample)}", isBusyCheck: true);

                //Checking if there is any sample open and close that one
                if (currentOpenSample != null)
                {
                    // Only a sample without an end time still needs closing. If the user declines
                    // to close it, no new sample is created.
                    if (!currentOpenSample.EndDateTime.HasValue)
                    {
                        bool confirmCloseSample = false;

                        await TaskServices.PerformQueueInvokeDispatcherAction(() => { confirmCloseSample = SampleServices.ShowConfirmCloseSampleMessageBox(currentOpenSample); }, $"{nameof(ViewModelTestScreen)}.{nameof(NewSample)}, show confirm close sample dialog", isBusyCheck: true);

                        if (!confirmCloseSample)
                        {
                            return;
                        }

                        TaskServices.PerformInvokeDispatcherAction(() => { TesterServices.Instance.CloseSample(currentOpenSample, this); }, $"{nameof(NewSample)}", isBusyCheck: true);
                    }
                }


                ISPCSample newSample = null;
                // form number 0 means no form is used
                if (this.FormNr == 0)
                {
                    
                    TaskServices.PerformInvokeDispatcherAction(() => 
                    { 
                        if (this.GrrMode == false)
                        {
                            newSample = this._spcdataproviderinterface.CreateSPCSampleWithoutForm(this.VMSensorMethodForm.CurrentMethodSetting, this.TesterSerialNr);
                        }
                        else
                        {
                            if (VMSensorMethodForm.CurrentMethodSetting is IMethodCalibration grrmethod)
                            {
                                grrmethod.SetParentWindow(UtilsParentWindowTracking.GetCurrentParent());

                                newSample = this._spcdataproviderinterface.CreateSPCSampleGrr(grrmethod, this.Tester.CurrentlyActiveSensorAssembly, this.Tester);
                            }
                        }
                    }, $"{nameof(NewSample)}", isBusyCheck: true);
                    
                }
                else
                {
                    ISPCForms form = null;
                    TaskServices.PerformInvokeDispatcherAction(() => 
                    {
                        form = this._spcdataproviderinterface.TryGetSPCFormNr(this.FormNr);

                        if (form != null)
                        {
                            // With AlwaysRetainLatestFormEntries, the latest sample of the form
                            // replaces the open sample as the source of the prefilled dialog
                            // values.
                            if (this._spcdataprovidersettings.AlwaysRetainLatestFormEntries)
                            {
                                currentOpenSample = this._spcdataproviderinterface.GetLatestSPCSampleforFormNr(form.FormNr, this.TesterSerialNr);
                            }
                        }
                    }, $"{nameof(NewSample)}", isBusyCheck: true);
                    
                    bool confirmNewSampleWithForm = false;
                    Dictionary<int, int> formValues = null;

                    await TaskServices.PerformQueueInvokeDispatcherAction(() => { confirmNewSampleWithForm = SampleServices.ShowEditSampleDialog(form, currentOpenSample, false, null, out formValues, null, null); }, $"{nameof(ViewModelTestScreen)}.{nameof(NewSample)}, show formdialog for new sample", isBusyCheck: true);

                    // A sample is only created when the form exists and the dialog was confirmed.
                    // The dialog is still shown for a missing form.
                    if (form != null && confirmNewSampleWithForm)
                    {
                        TaskServices.PerformInvokeDispatcherAction(() => { newSample = this._spcdataproviderinterface.CreateSPCSampleWithForm(this.VMSensorMethodForm.CurrentMethodSetting, this.TesterSerialNr, form, formValues); }, $"{nameof(NewSample)}", isBusyCheck: true);
                    }
                }

                if(newSample != null)
                {
                    TaskServices.PerformInvokeDispatcherAction(() => { this.SaveNewSampleAndUpdate(newSample); }, $"{nameof(NewSample)}", isBusyCheck: true);

                    await TaskServices.PerformQueueInvokeDispatcherAction(() => { this.UpdateSelectedSamples(newSample); }, $"{nameof(ViewModelTestScreen)}.{nameof(NewSample)}, clear selected samples and add the new sample, then refresh", isBusyCheck: true);
                }

                // When only the current sample is shown, the old measurements are cleared so the
                // grid starts empty for the new sample.
                if (!this.AllSamples)
                {
                    await TaskServices.PerformQueueInvokeDispatcherAction(() => { this.ClearMeasurements(); }, $"{nameof(ViewModelTestScreen)}.{nameof(NewSample)}, Clear available measurements and measurement selections", isBusyCheck: true);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        /// <summary>
        /// Create a new 'current sample'
        /// </summary>
        /// <param name="method">The method used when testing this sample</param>
        /// <param name="formNr">Optional number of the form that is used to provide metadata for the sample</param>
        /// <param name="info">Optional info being provided</param>
        /// <param name="formItems">Optional dictionary of form items being provided</param>
        /// <param name="prefilledFormValues">Optional dictionary of prefilled form values being provided</param>
        /// <returns>The number of the created sample</returns>
        /// <exception cref="SpcModelException">No method number provided or user cancelled the metadata dialog</exception>
        public int? NewCurrentSample(IMethod method, int? formNr, string info, IDictionary<string, string> formItems, Dictionary<int, int> prefilledFormValues, IDictionary<string, string> cacheForFieldItems, string stringForParser)
        {
            // Returns null, not an exception, for a missing method. The documented
            // SpcModelException only covers a cancelled form dialog.
            if (method == null)
            {
                return null;
            }

            ISPCSample newSample = null;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                //Closing a running sample or measurement parameters of a running sample can't be locked because of a running automation 
                //See ST-453 for more 

                Trace.WriteLine($"{nameof(ViewModelTestScreen)}.{nameof(NewCurrentSample)} => Create a new sample for method '{method.Name}' and optional form with number '{formNr}'");

                bool sampleCreatedWithForm = false;

                if (formNr.HasValue)
                {
                    int formNrToUse = formNr.Value;

                    ISPCForms formToUse = this._spcdataproviderinterface.TryGetSPCFormNr(formNrToUse);
                    if (formToUse != null)
                    {
                        //Determine to ask the user to provide meta data or not
                        if (Utils.IsNullOrEmpty(formItems))
                        {
                            Trace.WriteLine($"{nameof(ViewModelTestScreen)}.{nameof(NewCurrentSample)} => No form items available");
                            if (prefilledFormValues == null || prefilledFormValues.Count == 0)
                            {
                                Trace.WriteLine($"{nameof(ViewModelTestScreen)}.{nameof(NewCurrentSample)} => No pre-filled values available");

                                bool confirmNewSampleWithForm = false;

                                Dictionary<int, int> newprefilledFormValues;

                                confirmNewSampleWithForm = SampleServices.ShowEditSampleDialog(formToUse, this.SelectedSPCSample, false, info, out newprefilledFormValues, stringForParser, cacheForFieldItems);

                                //Set prefilled form values that may have been entered
                                if (prefilledFormValues == null)
                                {
                                    prefilledFormValues = newprefilledFormValues;
                                }
                                else if (newprefilledFormValues != null)
                                {
                                    // Values entered in the dialog override the caller's prefilled
                                    // values field by field. Fields the dialog did not return keep
                                    // the caller's value.
                                    foreach(int fieldNr in newprefilledFormValues.Keys)
                                    {
                                        prefilledFormValues[fieldNr] = newprefilledFormValues[fieldNr];
                                    }
                                }

                                //Must have been confirmed by the user
                                if (confirmNewSampleWithForm == false)
                                {
                                    // Throwing here leaves the dispatcher action before any sample
                                    // is created or selected.
                                    throw new SpcModelException($"User cancelled filling in form", SpcModelErrors.FillingOutFormHasBeenCancelledByUser);
                                }
                            }
                        }
                        else
                        {
                            //Convert to form values
                            Dictionary<int, int> currentprefilledformvalues = this._spcdataproviderinterface.StoreMetadataToFormValues(formItems); //Convert boxfield contents to truncated stringfieldvalue entries and then to form values, so the next step can 'convert it back' to string values

                            //Ensure that the prefilled values only apply when they are set
                            if(currentprefilledformvalues != null)
                            {
                                Trace.WriteLine($"{nameof(ViewModelTestScreen)}.{nameof(NewCurrentSample)} => Pre-filled values are set to the supplied form items");
                                // A copy is taken so that later changes to the converted
                                // dictionary do not affect the values passed to sample creation.
                                prefilledFormValues = new Dictionary<int, int>(currentprefilledformvalues); //Make a copy of it
                            }
                        }

                        newSample = this._spcdataproviderinterface.CreateSPCSampleWithForm(method, this.TesterSerialNr, formToUse, prefilledFormValues);
                        sampleCreatedWithForm = true;
                    }
                }

                //By default: create a sample without any form
                if (!sampleCreatedWithForm)
                {
                    newSample = this._spcdataproviderinterface.CreateSPCSampleWithoutForm(method, this.TesterSerialNr);
                }

                if (newSample != null)
                {
                    // Both branches save and select the sample. Only the current-sample view also
                    // clears the measurements of the previous sample.
                    if (!this.AllSamples)
                    {
                        this.SaveNewSampleAndUpdate(newSample);

                        this.UpdateSelectedSamples(newSample);
                        this.ClearMeasurements();
                    }
                    else
                    {
                        this.SaveNewSampleAndUpdate(newSample);

                        this.UpdateSelectedSamples(newSample);
                    }
                }

            }, $"{nameof(ViewModelTestScreen)}.{nameof(NewCurrentSample)}", isBusyCheck: true);

            return newSample?.SampleNr;
        }

        /// <summary>
        /// Save new sample to the database and do an update on the vm
        /// </summary>
        /// <param name="newSample">The new sample</param>
        private void SaveNewSampleAndUpdate(ISPCSample newSample)
        {
            // save changes
            this._spcdataproviderinterface.Save();

            // If no method is selected yet, the new sample's method is adopted, so that
            // NewSampleStarted below has a method to act on.
            if (this.VMSensorMethodForm.CurrentMethodSetting == null)
            {
                int? methodnr = newSample?.MethodHistory?.MethodNr;
                if (methodnr.HasValue)
                {
                    int methodnrtoUse = methodnr.Value;
                    this.VMSensorMethodForm.CurrentMethodSetting = this._spcdataproviderinterface.GetMethodSettingFromMethodNr(methodnrtoUse);
                }
            }

            this.VMSensorMethodForm.CurrentMethodSetting?.NewSampleStarted();

            // clear available sample
            if (!this.AllSamples)
            {
                this.AvailableSamples.Clear();
            }

            // do an autoprint if needed
            if (this.VMSensorMethodForm != null)
            {
                // The auto print runs before the new sample is added, so it covers the samples
                // that reached the maximum. The second save persists their AutoPrint flag.
                if (this.VMSensorMethodForm.SelectedForm?.AutoPrint == true && this.AutoPrintRequired())
                {
                    TaskServices.PerformInvokeDispatcherAction(() => { this.PerformAutoPrint(); }, $"{nameof(ViewModelTestScreen)}.{nameof(SaveNewSampleAndUpdate)}, perform auto print report", isBusyCheck: true);

                    this._spcdataproviderinterface.Save();
                }
            }

            // add a new sample to the current samples
            this.AvailableSamples.Add(newSample);

            // remove the surplus
            if (this.AllSamples)
            {
                int? maximumSamples = this.MaxSamples;
                if (maximumSamples != null)
                {
                    if (this.AvailableSamples.Count > maximumSamples.Value)
                    {
                        if (this.AvailableSamples.Any())
                        {
                            // OrderByDescending(...).Last() picks the sample with the lowest
                            // sample number, which is the oldest sample. Samples 7, 8, 9 and 10
                            // with a maximum of 3 drop sample 7. Its measurements are removed with
                            // it so that no rows stay behind without their sample.
                            ISPCSample surplusSample = this.AvailableSamples.OrderByDescending(m => m.SampleNr).Last();
                            this.AvailableSamples.Remove(surplusSample);

                            List<ISPCMeasurement> surplusMeasurements = this.AvailableMeasurements.Where(m => m.SampleNr == surplusSample.SampleNr).OrderByDescending(m => m.SampleNr).ThenByDescending(m => m.MeasurementNr).ToList();
                            this.AvailableMeasurements.RemoveRange(surplusMeasurements);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check whether an AutoPrint is required
        /// </summary>
        /// <returns>result of the check</returns>
        private bool AutoPrintRequired()
        {
            List<ISPCSample> nonAutoPrintedSamples = this.AvailableSamples.Where(s => s.AutoPrint == false).ToList();

            if (this.AllSamples)
            {
                if (this.MaxSamples != null && nonAutoPrintedSamples.Any())
                {
                    // number of samples has reached the defined maximum
                    if (nonAutoPrintedSamples.Count == this.MaxSamples.Value)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Perform an auto print
        /// </summary>
        private void PerformAutoPrint()
        {
            this.ReportData(ENReportModes.DirectExport);

            foreach (ISPCSample newAvailableSample in this.AvailableSamples)
            {
                newAvailableSample.AutoPrint = true;
            }
        }

        /// <summary>
        /// Update the selected samples
        /// </summary>
        /// <param name="newSample">The new sample</param>
        private void UpdateSelectedSamples(ISPCSample newSample)
        {
            // The selection list must be complete before SelectedSPCSample is set, because setting
            // it updates the view from that list.
            this.SelectedSPCSamples.Clear();
            this.SelectedSPCSamples.Add(newSample);

            //Mind that this set call also triggers an update in the view, so must happen after the SelectedSPCSamples have been set correctly (see OnChange in view class)
            this.SelectedSPCSample = newSample;

            this.ViewAvailableSamples.Refresh();
        }

        /// <summary>
        /// Clear measurements on testscreen
        /// </summary>
        private void ClearMeasurements()
        {
            this.AvailableMeasurements.Clear();
            this.SelectedSPCMeasurements.Clear();
            this.SelectedSPCMeasurement = null;
        }

        /// <summary>
        /// Logic to open the selected sample
        /// </summary>
        private void OpenSelectedSample()
        {
            if (this.SelectedSPCSample != null)
            {
                // Only closed samples are reopened. EndDate null means the sample is already open.
                if (this.SelectedSPCSample.EndDate != null)
                {
                    this._spcdataproviderinterface.OpenSPCSample(this.SelectedSPCSample);
                }
            }
        }

        /// <summary>
        /// Logic to open a sample from measurement selection
        /// </summary>
        protected void OpenSample()
        {
            if (this.SelectedSPCMeasurements.Count > 0)
            {
                // make a temp sample for comparison
                ISPCSample tempSample = null;
                foreach (ISPCMeasurement measurement in this.SelectedSPCMeasurements)
                {
                    if (measurement != null)
                    {
                        // if the current measurement is not in the list of already handled samples proceed
                        if (tempSample == null || tempSample.SampleNr != measurement.SampleNr)
                        {
                            tempSample = measurement.Sample;
                            if (tempSample != null)
                            {
                                // if the end_date_time is not null it means the sample is already closed
                                // this means it can be opened
                                if (tempSample.EndDateTime != null)
                                {
                                    this._spcdataproviderinterface.OpenSPCSample(tempSample);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logic to close the selected sample
        /// </summary>
        private void CloseSelectedSample()
        {
            if (this.SelectedSPCSample != null)
            {
                if (this.SelectedSPCSample.EndDate == null)
                {
                    TesterServices.Instance.CloseSample(this.SelectedSPCSample, this);
                }
            }
        }

        /// <summary>
        /// Execute optional autograding
        /// </summary>
        public void ExecuteAutoGrading(int sampleNr)
        {
            // Autograding only applies to a method that supports it, has it enabled, and is not
            // set to offline grading. Offline grading is handled when the sample is closed
            // instead.
            int? methodnr = this._spcdataproviderinterface.TryGetSPCSampleFromNr(sampleNr).MethodHistory?.MethodNr;

            if (methodnr.HasValue == false)
            {
                return;
            }

            //First check that an autograding is required that is not done offline
            if (this._spcdataproviderinterface.GetMethodSettingFromMethodNr(methodnr.Value) is IMethodWithAutoGrading machinesettings)
            {
                AutogradingSettings autograding = machinesettings.AutoGradingSettings;
                if (autograding != null && autograding.EnableAutograding &&
                    !autograding.OfflineGrading)
                {
                    if (this._autogradingServiceUI != null)
                    {
                        IApplicationDirectories appdirs = SPCModel.GetApplicationDirectories();
                        List<ISPCMeasurement> spcmeasurements = this._spcdataproviderinterface.GetAllSPCMeasurementsForSample(sampleNr);
                        foreach (ISPCMeasurement spcmeasurement in spcmeasurements)
                        {
                            //Now execute the grading
                            this._autogradingServiceUI.ExecuteAutograding(spcmeasurement, machinesettings, appdirs, false);
                            this._spcdataproviderinterface.UpdateSPCMeasurementResults(spcmeasurements.ToList());
                            this._spcdataproviderinterface.SavePendingChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logic to close a sample from the data view
        /// </summary>
        protected void CloseSample()
        {
            if (this.SelectedSPCMeasurements.Count > 0)
            {
                // make a temp sample for comparison
                ISPCSample tempSample = null;
                foreach (ISPCMeasurement measurement in this.SelectedSPCMeasurements)
                {
                    if (measurement != null)
                    {
                        // if the current measurement is not in the list of already handled samples proceed
                        if (tempSample == null || tempSample.SampleNr != measurement.SampleNr)
                        {
                            tempSample = measurement.Sample;

                            // Take appropriate autograding action
                            this.ExecuteAutoGrading(tempSample.SampleNr);

                            //Close the sample
                            TesterServices.Instance.CloseSample(tempSample, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Change the number of measurement per sample
        /// </summary>
        protected void ChangeSampleSettings()
        {
            (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                () => 
                { 
                    if (this.GrrMode == false)
                    {
                        // Sample settings only exist for form samples, and never in GRR mode. The
                        // grid is reloaded even after Cancel.
                        if (this.FormNr > 0)
                        {
                            ISPCSample currentsample = this.SelectedSPCMeasurement?.Sample;
                            if (currentsample != null)
                            {
                                ISPCForms form = this._spcdataproviderinterface.TryGetSPCFormNr(this.FormNr);
                                if (form != null)
                                {
                                    bool confirmEditSampleWithForm = false;
                                    Dictionary<int, int> formValues;

                                    confirmEditSampleWithForm = SampleServices.ShowEditSampleDialog(form, currentsample, true, null, out formValues, null, null);

                                    //If the user pressed the OK button, the entered settings are stored
                                    if (confirmEditSampleWithForm)
                                    {
                                        this._spcdataproviderinterface.EditSPCSampleWithForm(currentsample, form, formValues);
                                    }

                                    // refresh the testscreen grid
                                    this.LoadMeasurementsFromFilter();
                                }
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Perform grading tests on measurements
        /// </summary>
        protected void GradingRun()
        {
            (Tester as ITesterSupportForEditingMethods).GetJoystickButtonFuctionalityHandler()
                    .WrapAroundRememberingProgrammableJoystickCommands(() =>
                {
                    // wrap around joysticks disabled
                    (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                        () =>
                        {
                            // collect the settings for grading run
                            GradingRunSettings gradingRunSettings = GradingServices.GetGradingRunSettings();

                            if (gradingRunSettings != null)
                            {
                                // A manual run from the screen always clears the automation flag.
                                // PerformGradingRunFromAutomation sets it to true.
                                gradingRunSettings.AutomationMode = false;

                                // confirm the grading run through the gradingrunsettingswindow
                                bool gradingRunSettingsWindowConfirmed = false;

                                TaskServices.PerformInvokeDispatcherAction(() => { gradingRunSettingsWindowConfirmed = GradingServices.ShowGradingRunSettingsWindow(gradingRunSettings, this.Tester); }, $"{nameof(ViewModelTestScreen)}.{nameof(GradingRun)}, show grading run settings", isBusyCheck: true);

                                if (gradingRunSettingsWindowConfirmed)
                                {
                                    // remember the values in the grading run settings
                                    if (this.SelectedSPCMeasurement != null)
                                    {
                                        GradingServices.SaveGradingRunSettings(gradingRunSettings);

                                        List<ISPCMeasurement> measurements = this.AvailableMeasurements.Where(m => m.SampleNr == this.SelectedSPCMeasurement.SampleNr)?.ToList();

                                        if (measurements?.Count > 0)
                                        {
                                            // perform the grading run
                                            GradingServices.PerformGradingRun(this.SelectedSPCMeasurement, gradingRunSettings, this.VMSensorMethodForm.CurrentMethodSetting, this.ResultCodes, this.SelectedTestResultType, measurements);

                                            // update the pictures on the screen
                                            TaskServices.PerformInvokeDispatcherAction(() =>
                                            {
                                                this.UpdatePicturesAndSampleForGradingRun(measurements);

                                                this.InitMeasurementResultStatistics();
                                                
                                            }, $"{nameof(ViewModelTestScreen)}.{nameof(GradingRun)}, update pictures, initialize measurement result statistics", isBusyCheck: true);
                                        }
                                    }
                                }
                            }
                        }
                    );
                    // Run statistics are reinitialised after the joystick wrapper, even when the
                    // run was cancelled.
                    this.InitialiseRunStatistics(); 
                }
            );
        }

        /// <summary>
        /// Update the pictures and sample for the grading run
        /// </summary>
        /// <param name="measurements">The measurements list</param>
        private void UpdatePicturesAndSampleForGradingRun(IList<ISPCMeasurement> measurements)
        {
            int measurementCounter = 0;

            // perform all necessary updates. mind that the top element is the newest and should represent the current sample
            foreach (ISPCMeasurement current in measurements)
            {
                // measurementCounter is never increased, so the sample update runs for every
                // measurement, not only the first.
                if (measurementCounter == 0)
                {
                    current.Sample.UpdateAfterOpenOrCloseSample();
                }

                current.UpdateAfterPictureChanged();

                this.UpdatePicturesForSPCMeasurementAfterAdd(current);
            }
        }

        /// <summary>
        /// Take a picture of all 'available measurements' (usually the samples that are visible in the testscreen)
        /// </summary>
        protected async Task PictureRunAsync()
        {
            // The picture run is moved off the UI thread, and exceptions are handled here so that
            // a failed stage move does not block the UI.
            await Task.Run(async () =>
            {
                try
                {
                    await this.Tester.WrapAroundJoyStickAsync(async () =>
                    {
                        ISPCSample sample = this.SelectedSPCMeasurements?.FirstOrDefault()?.Sample;

                        if (sample != null)
                        {
                            //Use the available measurements here to ensure ALL measurements are retrieved (it could be wrongly filtered out in the selected measurements)
                            List<ISPCMeasurement> spcMeasurements = this.AvailableMeasurements.Where(m => m.SampleNr == sample.SampleNr).ToList();

                            await this.MakeMeasurementPicturesAsync(spcMeasurements).ConfigureAwait(continueOnCapturedContext: false);

                            //Update the ui when finished
                            TaskServices.PerformInvokeDispatcherAction(() =>
                            {
                                foreach (ISPCMeasurement currentMeasurement in spcMeasurements)
                                {
                                    // Add the read measurement files to the Measurements
                                    currentMeasurement.UpdateAfterPictureChanged();

                                    // Add data to store
                                    this.UpdatePicturesForSPCMeasurementAfterAdd(currentMeasurement);
                                }
                            }, $"{nameof(ViewModelTestScreen)}.{nameof(PictureRunAsync)}", isBusyCheck: true);
                        }
                    }, true, true, false); //ST-3047
                } //Best effort, otherwise the UI might get blocked
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            }).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Ensure that the remarks are filled in, when needed
        /// </summary>
        protected void SampleRemark()
        {
            ISPCSample sample = this.SelectedSPCMeasurements?.FirstOrDefault()?.Sample;
            if (sample != null)
            {
                if (SampleServices.ShowRemarkDialog(sample, this.Tester))
                {
                    //The trigger export is not yet saved with the sample
                    this._spcdataproviderinterface.Save();
                }
            }
        }

        /// <summary>
        /// Trigger export of all measurements of the selected sample
        /// </summary>
        protected void TriggerExportSample()
        {
            // GRR samples are never exported. The Export flag is cleared before the export is
            // triggered, so the export is requested again for the sample.
            if (!this.GrrMode && this.SelectedSPCMeasurements != null && this.SelectedSPCMeasurements.Count > 0)
            {
                IEnumerable<ISPCMeasurement> samples = this.SelectedSPCMeasurements.Distinct(new DistinctSamplesFromMeasurementsComparer());

                if (samples != null && samples.Count() > 0)
                {
                    foreach (ISPCMeasurement sample in samples)
                    {
                        ISPCSample ispcsample = sample.Sample;

                        if (ispcsample != null)
                        {
                            if (ispcsample.Export)
                            {
                                ispcsample.Export = false;
                            }

                            ExportServices.PerformSampleExport(ispcsample, this.AvailableMeasurements.Where(m => m.SampleNr == ispcsample.SampleNr).ToList(), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ability to enable measurements
        /// </summary>
        protected void EnableMeasurements()
        {
            // mark disabling in ispcmeasurement and database
            bool changesMade = false;

            bool showed = true;

            foreach (ISPCMeasurement measurement in this.SelectedSPCMeasurements)
            {
                // Only measurements of open samples can be enabled. A result code with action 4
                // blocks enabling, and the message is shown once per call, not once per
                // measurement.
                if (measurement.Sample.EndDateTime == null && measurement.Disabled)
                {
                    if (measurement.SPCResultcode?.Action == 4)
                    {
                        if (showed)
                        {
                            MeasurementServices.ShowCannotEnableMeasurementsMessageBox(this.SelectedSPCMeasurements);
                            showed = false;
                        }
                    }
                    else
                    {
                        measurement.Disabled = false;
                        this.MeasurementResultStatistics.EnableMeasurement(measurement);
                        changesMade = true;
                    }
                }
            }

            // only save if database is altered
            if (changesMade)
            {
                this._spcdataproviderinterface.Save();
                this.CalculateStatisticsAndVerifySPCWarnings();
            }
        }

        /// <summary>
        /// Disable the measurement from graph when the correlation factor is changed
        /// </summary>
        /// <param name="measurementwithsavestate">The disabled measurement with its save state</param>
        internal void DisableMeasurement(Tuple<ISPCMeasurement, ENMeasurementSavedStates> measurementwithsavestate)
        {                
            if(measurementwithsavestate != null)
            {
                ISPCMeasurement measurement = measurementwithsavestate.Item1;
                ENMeasurementSavedStates state = measurementwithsavestate.Item2;
                // Only a save that continues the workflow disables the measurement. Skipped or
                // undefined saves are left as they are.
                if (measurement != null && state == ENMeasurementSavedStates.Saved)
                {
                    measurement.Disabled = true;
                    this.MeasurementResultStatistics.DisableMeasurement(measurement);
                    this._spcdataproviderinterface.Save();

                    this.CalculateStatisticsAndVerifySPCWarnings();
                }
            }
        }

        /// <summary>
        /// Disable the measurements
        /// </summary>
        protected void DisableMeasurements()
        {
            // mark disabling in ispcmeasurement and database

            bool changesMade = false;

            foreach (ISPCMeasurement measurement in this.SelectedSPCMeasurements)
            {
                // Measurements of closed samples cannot be disabled. Already disabled ones are
                // skipped, so the statistics are not decremented twice.
                if (measurement.Sample.EndDateTime == null && !measurement.Disabled)
                {
                    measurement.Disabled = true;
                    changesMade = true;
                    this.MeasurementResultStatistics.DisableMeasurement(measurement);
                }
            }

            // only save if database is altered
            if (changesMade)
            {
                this._spcdataproviderinterface.Save();
                this.CalculateStatisticsAndVerifySPCWarnings();

            }
        }

        /// <summary>
        /// Re-grade the measurements
        /// </summary>
        private void RegradeMeasurements()
        {
            // regrade

            (Tester as ITesterSupportForEditingMethods).GetJoystickButtonFuctionalityHandler()
                .WrapAroundRememberingProgrammableJoystickCommands(() =>
                {
                    this.DoGrading(JoystickButtons.Grading);
                }
            );
        }

        /// <summary>
        /// Ability to delete measurements
        /// </summary>
        protected void DeleteMeasurements()
        {
            //Filter out any measurements of already closed samples
            List<ISPCMeasurement> measurements = this.SelectedSPCMeasurements.Where(m => m.Sample != null).Where(m => !m.Sample.EndDateTime.HasValue).ToList();

            if (measurements?.Count > 0)
            {
                if (MeasurementServices.ShowConfirmDeleteMeasurementsMessageBox(measurements))
                {
                    ISPCSample currentsample = this.SelectedSPCSample;

                    foreach (ISPCMeasurement measurement in measurements)
                    {
                        // Each measurement is removed from the screen and selection before it is
                        // deleted from the database. The last argument tells the provider whether
                        // it belongs to the selected sample.
                        RemoveMeasurement(measurement);         //Bootstick concerns
                        SelectedSPCMeasurements.Remove(measurement);
                        this._spcdataproviderinterface.DeleteSPCMeasurement(measurement, measurement.SampleNr == currentsample.SampleNr);
                    }

                    //To support automatic selection of another measurement and display of its results after deletion
                    //See ST-2081
                    if (this.SelectedSPCMeasurements.Count == 0 && this.AvailableMeasurements.Count > 0)
                    {
                        this.SelectedSPCMeasurements.Add(this.AvailableMeasurements.First());
                    }
                }
            }

            // Statistics are recalculated even when nothing was deleted or the user declined.
            this.InitialiseRunStatistics();
            this.CalculateStatisticsAndVerifySPCWarnings();
        }

        /// <summary>
        /// Transfer the measurements from sample(s) to a measurements added to another sample
        /// </summary>
        protected void TransferMeasurements()
        {
            (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                () =>
                {
                    DispatchedObservableCollection<ISPCMeasurement> oldmeasurements = this.SelectedSPCMeasurements;

                    Dictionary<ISPCMeasurement, ISPCMeasurement> transferred = MeasurementServices.ShowTransferMeasurementsDialog(this._spcdataproviderinterface, oldmeasurements); //ST-1307
                    if (transferred != null && transferred.Count > 0)
                    {
                        //Remove the old entries
                        using (this.ViewAvailableMeasurements.DeferRefresh())
                        {
                            foreach (ISPCMeasurement olditem in transferred.Keys)
                            {
                                this.AvailableMeasurements.Remove(olditem);
                            }
                        } //Ensure update is triggered

                        this.ViewAvailableMeasurements.Refresh(); //ST-9

                        //Ensure that there will not be an exception or something wrong when opening and closing samples, becausse invalid measurements refer to the new parent
                        this.SelectedSPCMeasurements.Clear();

                        //Add the new entries
                        foreach (ISPCMeasurement transferredMeasurement in transferred.Values)
                        {
                            // Transferred measurements are only shown when their new sample is
                            // among the available samples. Otherwise the first available
                            // measurement is selected instead.
                            if (this.AvailableSamples.Any(s => s.SampleNr == transferredMeasurement.SampleNr))
                            {
                                this.AvailableMeasurements.Add(transferredMeasurement);

                                //Ensure that the SelectedSPCMeasurements are adjusted accordingly, where there should be a measurement selected
                                this.SelectedSPCMeasurements.Add(transferredMeasurement);
                            }
                            else if (this.AvailableMeasurements.Count > 0) //Selected an available measurement
                            {
                                this.SelectedSPCMeasurements.Add(this.AvailableMeasurements.First());
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Retrieve the measurement keys from the selected measurements
        /// </summary>
        /// <returns>A list of sample number - measurement number combinations</returns>
        private List<Tuple<int, int>> GetMeasurementsKeyDataFromSelection()
        {
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();

            if (this.SelectedSPCMeasurements.Count > 0)
            {
                foreach (ISPCMeasurement spcmeasurement in this.SelectedSPCMeasurements)
                {
                    Tuple<int, int> currentKeyData = new Tuple<int, int>(spcmeasurement.SampleNr, spcmeasurement.MeasurementNr);
                    // The same sample and measurement pair is listed once, even if it was selected
                    // twice.
                    if (!result.Contains(currentKeyData))
                    {
                        result.Add(currentKeyData);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Export selected measurement(s) to csv
        /// </summary>
        protected void ExportToCsv()
        {
            try
            {
                List<Tuple<int, int>> keyData = GetMeasurementsKeyDataFromSelection();
                if (keyData != null && keyData.Count > 0)
                {
                    SPCServicesForQuery.Instance.ExportMeasurementsToCsv(keyData);
                }
            }
            catch (IOException e)
            {
                Utils.HandleExpectedException(e, log: true);
                Utils.MessageBoxImpl.MessageBoxFail(UtilsParentWindowTracking.GetCurrentParent(), e.Message);
            }
        }

        /// <summary>
        /// Export selected measurement(s) to xml
        /// </summary>
        protected void ExportToXml()
        {
            try
            {
                List<Tuple<int, int>> keyData = GetMeasurementsKeyDataFromSelection();
                if (keyData != null && keyData.Count > 0)
                {
                    SPCServicesForQuery.Instance.ExportMeasurementsToXML(keyData);

                }
            }
            catch (IOException e)
            {
                Utils.HandleExpectedException(e, log: true);
                Utils.MessageBoxImpl.MessageBoxFail(UtilsParentWindowTracking.GetCurrentParent(), e.Message);
            }

        }

        /// <summary>
        /// Make a picture of the surface of the current selection
        /// </summary>
        protected async Task<bool> MakePictureAsync()
        {
            //Best effort, abandon on exception, otherwise the UI might get blocked
            try
            {
                await Tester.WrapAroundJoyStickAsync(
                    async () =>
                    {
                        await this
                            .MakeMeasurementPicturesAsync(this.SelectedSPCMeasurements)
                            .ConfigureAwait(false);
                    },
                    true, true, false)
                .ConfigureAwait(false);

                // The picture list update runs on the UI thread at background priority after the
                // pictures are taken.
                Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Background, new Action(() => {
                    foreach (ISPCMeasurement currentMeasurement in this.SelectedSPCMeasurements)
                    {
                        // Add the read measurement files to the Measurements
                        currentMeasurement.UpdateAfterPictureChanged();

                        // Add data to store
                        this.UpdatePicturesForSPCMeasurementAfterAdd(currentMeasurement);
                    }
                }) );
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Make Measurement Pictures async
        /// </summary>
        /// <param name="spcMeasurements">The spcmeasurements</param>
        /// <returns>the task</returns>
        private async Task MakeMeasurementPicturesAsync(IEnumerable<ISPCMeasurement> spcMeasurements)
        {
            //ST-7382 for diagnosis
            Utils45.LogFunctionCall(this, nameof(MakeMeasurementPicturesAsync));
            await this.MakeMeasurementPicturesAsync(spcMeasurements, this.Tester.StagePositionForPicturesAfterMeasurement, null, null);
        }

        /// <summary>
        /// Make Measurement Pictures for autograding async
        /// </summary>
        /// <param name="spcMeasurements">The spcmeasurements</param>
        /// <param name="stagePos">The required stageposition</param>
        /// <param name="autofocus">The autofocus flag</param>
        /// <param name="relativestartheights">A list of relative start heights</param>
        /// <param name="relativeendheights">A list of relative end heights</param>
        /// <returns>the task</returns>
        private async Task MakeAutogradingMeasurementPicturesAsync(IEnumerable<ISPCMeasurement> spcMeasurements, StagePosition stagePos, bool autofocus, List<double> relativestartheights, List<double> relativeendheights)
        {
            if (spcMeasurements != null)
            {
                await PictureService.TakeAutogradingPictureAsync(this._spcdataproviderinterface.SPCMeasurements2Measurements(spcMeasurements), this.Tester, stagePos, autofocus, relativestartheights, relativeendheights, this._cancellationTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Make Measurement Pictures async
        /// </summary>
        /// <param name="spcMeasurements">The spcmeasurements</param>
        /// <param name="stagePos">The custom stagepos</param>
        /// <param name="focusFindingModel">The custom focusfinding model</param>
        /// <param name="safezheight">The custom safe z height</param>
        /// <returns>the task</returns>
        private async Task MakeMeasurementPicturesAsync(IEnumerable<ISPCMeasurement> spcMeasurements, StagePosition stagePos, FocusFindingModel focusFindingModel, double? safezheight)
        {
            if (spcMeasurements != null)
            {
                await PictureService.TakePictureAsync(this._spcdataproviderinterface.SPCMeasurements2Measurements(spcMeasurements), this.Tester, this.VMSensorMethodForm.CurrentMethodSetting, stagePos, focusFindingModel, safezheight).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Ability to add a comment to a measurement
        /// </summary>
        protected void MeasurementRemark()
        {
            if (this.SelectedSPCMeasurement != null)
            {
                // The selection is verified before the remark dialog applies to it.
                this.VerifySelectedMeasurements();
                if (MeasurementServices.ShowRemarkDialog(this.SelectedSPCMeasurement, this.SelectedSPCMeasurements, this.Tester))
                {
                    this._spcdataproviderinterface.Save();
                }
            }
        }

        /// <summary>
        /// Trigger export of all measurements
        /// </summary>
        protected void TriggerExportMeasurement()
        {
            foreach (ISPCMeasurement spcmeasurement in this.SelectedSPCMeasurements)
            {
                // Update all spc results from the measurements
                if (spcmeasurement.SPCMeasurementResults != null)
                {
                    foreach (ISPCMeasurementResult spcmeasurementresult in spcmeasurement.SPCMeasurementResults)
                    {
                        if (spcmeasurementresult.Export)
                        {
                            spcmeasurementresult.Export = false;
                        }
                    }
                }
            }

            // GRR measurements are never exported, but the cleared flags are still saved.
            if (!this.GrrMode)
            {
                ExportServices.PerformMeasurementExport(this.SelectedSPCMeasurements.ToList());
            }

            this._spcdataproviderinterface.Save();
        }

        /// <summary>
        /// Set correlation factor (only for certain measurements)
        /// </summary>
        protected void SetCorrelationFactor()
        {
            bool changesMade = false;
            try
            {
                ISPCMeasurement firstSelection = this.SelectedSPCMeasurement;
                if (firstSelection != null)
                {
                    double currentCorrelation = this._spcdataproviderinterface.GetSPCCorrelationFactor(firstSelection);
                    if (MeasurementServices.ShowCorrelationFactorDialog(firstSelection, ref currentCorrelation))
                    {
                        foreach (ISPCMeasurement meas in this.SelectedSPCMeasurements)
                        {
                            // The stored results are taken from the available list, not from the
                            // selection, so the change lands on the objects the grid shows.
                            IList<ISPCMeasurementResult> measurementResults = this.AvailableMeasurements.First(m => m.SampleNr == meas.SampleNr && m.MeasurementNr == meas.MeasurementNr)?.SPCMeasurementResults;
                            if (measurementResults != null && measurementResults.Count() > 0)
                            {
                                foreach (ISPCMeasurementResult spcMeasurementResult in measurementResults)
                                {
                                    // Time, distance and deformation results never get a
                                    // correlation factor; every other result type takes the new
                                    // value.
                                    switch ((TestResultType)spcMeasurementResult.ResultNr)
                                    {
                                        case TestResultType.Time:
                                        case TestResultType.Distance:
                                        case TestResultType.Deformation:
                                            //intentionally left blank;
                                            break;
                                        default:
                                            if (spcMeasurementResult.Correlation != currentCorrelation)
                                            {
                                                spcMeasurementResult.Correlation = currentCorrelation;
                                                changesMade = true;
                                            }
                                            break;
                                    }
                                }

                                if (changesMade)
                                {
                                    this._spcdataproviderinterface.Save();
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // A full reload shows the new factors. If nothing changed, the user is told which
                // results support the factor.
                if (changesMade)
                {
                    // update the complete screen
                    this.LoadMeasurementsFromFilter();
                }
                else
                {
                    // inform the user that no results was changed
                    Utils.ReportProgress("Only measurements with force, energy or tensile strength results support the positional correction factor.");
                }
            }

        }

        /// <summary>
        /// Add a new single measurement
        /// </summary>
        /// <param name="measurement">the measurement to add</param>
        public void AddNewMeasurement(ISPCMeasurement measurement)
        {
            // A measurement already on screen with the same sample and measurement number is
            // ignored.
            if (!this.AvailableMeasurements.Any(m => m.SampleNr == measurement.SampleNr && m.MeasurementNr == measurement.MeasurementNr))
            {
                this.AddNewMeasurements(new List<ISPCMeasurement>() { measurement });
            }
        }

        /// <summary>
        /// Add the new measurement(s)
        /// </summary>
        /// <param name="measurements">The measurements to add</param>
        public void AddNewMeasurements(IList<ISPCMeasurement> measurements)
        {
            if (measurements == null || measurements.Count == 0)
            {
                return;
            }

            // A batch whose method differs from the selected method is not added directly.
            // Selecting that method triggers a reload, and LoadMeasurementsFromFilter then adds
            // this parked batch in place of the database result. Only the first item's method is
            // checked, so a batch must belong to one method.
            if (measurements.First().MethodHistory?.MethodNr != this.VMSensorMethodForm.SelectedMethod?.MethodNr)
            {
                // LoadMeasurementsFromFilter consumes and clears this list. If no reload follows,
                // it stays pending until the next load.
                this._measurementsToBeAddedAfterLoad = measurements;

                TaskServices.PerformInvokeDispatcherAction(() => 
                { 
                    this.VMSensorMethodForm.SelectedMethod = this.VMSensorMethodForm.AvailableMethodsFiltered.FirstOrDefault(m => m.MethodNr == measurements.First().MethodHistory?.MethodNr);
                }, $"{nameof(ViewModelTestScreen)}.{nameof(AddNewMeasurements)}, set selected method", isBusyCheck: true);

                return;
            }

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                // no items are selected anymore
                this.SelectedSPCMeasurements.Clear();

                // remove all the added measurements from available measurements.
                // if the measurement does not exist in the available measurements then the remove does nothing

                using (this.ViewAvailableMeasurements.DeferRefresh())
                {
                    foreach (ISPCMeasurement singleMeasurement in measurements)
                    {
                        ISPCMeasurement availableMeasurement = this.AvailableMeasurements.FirstOrDefault(m => m.SampleNr == singleMeasurement.SampleNr && m.MeasurementNr == singleMeasurement.MeasurementNr);
                        if (availableMeasurement != null)
                        {
                            this.AvailableMeasurements.Remove(availableMeasurement);
                        }
                    }
                }

                // add the measurements to the observable collection
                this.AvailableMeasurements.AddRange(measurements);

                // select the last measurement
                this.SelectedSPCMeasurements.Add(measurements.LastOrDefault());


                // make the newest measurement the selected measurement
                this.SelectedSPCMeasurement = measurements.LastOrDefault();

                // if there is a maximum number of measurements and the amount of current measurements
                // exceed this number remove the surplus
                if (this.MaxMeasurements != null)
                {
                    if (this.AvailableMeasurements.Count > this.MaxMeasurements.Value)
                    {
                        // filter and sort 
                        List<ISPCMeasurement> surplusSamples = this.AvailableMeasurements.OrderByDescending(m => m.SampleNr).ThenByDescending(m => m.MeasurementNr).ToList();

                        // the first X samples will do the job 
                        surplusSamples.RemoveRange(0, this.MaxMeasurements.Value);

                        // remove
                        this.AvailableMeasurements.RemoveRange(surplusSamples);
                    }
                }
            }, $"{nameof(ViewModelTestScreen)}.{nameof(AddNewMeasurements)}, update userinterface for new measurement(s)", isBusyCheck: true);
        }
        #region Overrides to ViewModelBaseTestScreenFilterBuilder
        /// <summary>
        /// Method to generate the filter string for the testscreen
        /// </summary>
        public override void GenerateFilter()
        {
            //ST-2402 Need to stop injecting a sample number, which should be processed as part of the contract of the set etters

            if (this.GrrMode)
            {
                // The filter string only records the filter inputs. In GRR mode the sensor
                // replaces method and form, because GRR measurements are selected by sensor.
                this.FilterString = $"sensor={this.VMSensorMethodForm?.SelectedSensor?.SensorSerialNr},all={this.AllSamples},max snr={this.MaxSamples},max seq={this.MaxMeasurements}";
            }
            else
            {
                this.FilterString = $"method={this.MethodNr},form={this.FormNr},all={this.AllSamples},max snr={this.MaxSamples},max seq={this.MaxMeasurements}";
            }
        }

        private void SetCustomUnit(IMethod iMethod)
        {
            //Use the template method for this once a method with custom measurement parameters is available
            if (iMethod is IMethodWithCustomMeasurementParameters method)
            {
                //Set the custom unit ( preset ) to the method
                UnitCustomPreset.Init(method.CustomDescription, method.CustomUnit, method.CustomDecimals);
            }
         }

        #endregion
        #region SetUnit and SetResultColumns
        /// <summary>
        /// Method to set the appropriate resultcolumns
        /// </summary>
        public void SetResultColumns()
        {
            // Columns cannot be built before a method is known, except in GRR mode. A current
            // method setting that differs from MethodNr is left until the reload aligns them.
            if (this.MethodNr == null && GrrMode == false)
            {
                // measurements where not yet initialized so cannot set columns
                return;
            }

            IMethod currentMethod = this.VMSensorMethodForm.CurrentMethodSetting;

            if (this.VMSensorMethodForm.CurrentMethodSetting?.Nr != this.MethodNr && GrrMode == false)
            {
                return;
            }

            this.ColumnMeasurementDataCollection.Clear();
            this.ColumnSampleDataCollection.Clear();

            List<XceedColumnData> currentXceedMeasurementColumnsData = new List<XceedColumnData>();
            List<XceedColumnData> currentXceedSampleColumnsData = new List<XceedColumnData>();

            if (currentMethod != null)
            {
                //First set the measurement unit
                this.SetCustomUnit(currentMethod);

                //Then update the units and ensure that columns are refreshed with new descriptions
                TestScreenMeasurementsColumnDataFlyWeights.UpdateColumnTitlesAndConverters();

                //And update the colours of the cells on that basis
                ISPCMeasurementResultToBackGroundColor.SetSPCWarnings(currentMethod);

                // get result types for the method and add these columns
                List<TestResultDefinition> resultDefinitions = currentMethod.TestResultDefinitions;
                if (resultDefinitions?.Count > 0)
                {
                    foreach (TestResultDefinition definition in resultDefinitions)
                    {
                        //Show correlation factor if a force unit is being gathered
                        if((byte)definition.TestResultType == (byte)TestResultType.ForcePeakValue)
                        {
                            currentXceedMeasurementColumnsData.Add(TestScreenMeasurementsColumnDataFlyWeights.MeasurementCorrelationFactor);
                        }

                        XceedColumnData columnData = TestScreenMeasurementsColumnDataFlyWeights.GetColumnForTestType(definition.TestResultType);
                        if (!String.IsNullOrEmpty(definition.Description))
                        {
                            columnData.Title = definition.Description;
                        }

                        currentXceedMeasurementColumnsData.Add(TestScreenMeasurementsColumnDataFlyWeights.GetColumnForTestType(definition.TestResultType));
                    }
                }

                // get resultcode columns if needed
                if (this.VMSensorMethodForm?.SelectedMethod?.ResultcodeGroupNr != null)
                {
                    ISPCResultcodeGroup resultcodeGroup = this._spcdataproviderinterface.GetResultcodeGroupFromNr(this.VMSensorMethodForm.SelectedMethod.ResultcodeGroupNr);
                    currentXceedMeasurementColumnsData.Add(TestScreenMeasurementsColumnDataFlyWeights.GetResultcodeNameColumn(resultcodeGroup?.GroupName));
                    currentXceedMeasurementColumnsData.Add(TestScreenMeasurementsColumnDataFlyWeights.GetResultcodePercentageColumn(resultcodeGroup?.GroupName));
                }

                if (this.GrrMode)
                {
                    currentXceedMeasurementColumnsData.Add(TestScreenMeasurementsColumnDataFlyWeights.MeasurementGRRComparer);
                }
            }

            //Append columns for each field of an existing form
            if (this.FormNr > 0)
            {
                // get the formfields and their values
                var formFields = this._spcdataproviderinterface.GetFormFieldsForForm(this.FormNr);
                if (formFields != null && formFields.Count > 0)
                {
                    ISPCForms form = this._spcdataproviderinterface.TryGetSPCFormNr(this.FormNr);
                    foreach (ISPCFormFields formfield in formFields)
                    {
                        currentXceedMeasurementColumnsData.Add(TestScreenFormColumnData.GetMeasurementColumnForFormField(formfield, form?.Name));
                        currentXceedSampleColumnsData.Add(TestScreenFormColumnData.GetSampleColumnForFormField(formfield, form?.Name));
                    }
                }
            }

            //Append measurement column data for normal testscreen experience
            this.ColumnMeasurementDataCollection.AddRange(currentXceedMeasurementColumnsData, refresh: false); //mt-7816
            this.ColumnSampleDataCollection.AddRange(currentXceedSampleColumnsData, refresh: false); //mt-7816
        }
        #endregion

        /// <summary>
        /// Load the measurements from a filter
        /// </summary>
        public override void LoadMeasurementsFromFilter()
        {      
            
            // Nothing is loaded without a method, except in GRR mode.
            if (!this.MethodNr.HasValue && this.GrrMode== false)
            {
                // do not load in this case
                return;
            }
            if(this._spcdataproviderinterface==null) { return; }
            

            try
            {
                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    //See ST-2185, otherwise an exception may rise when a dialog window is opened and the users enter anything or not)
                    this.SelectedSPCMeasurements.Clear();
                    this.SelectedSPCSamples.Clear();
                }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, clear selected measurements and samples", isBusyCheck: true);

                // When AllSamples is off, only one sample (the latest) is requested. Otherwise
                // MaxSamples applies, where null means no limit.
                int? maxSamples = this.AllSamples ? this.MaxSamples : 1;

                IList<ISPCMeasurement> measurements = null;
                IList<ISPCSample> samples = null;

                if (this.VMSensorMethodForm != null)
                {
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        //See ST-1683
                        this.VMSensorMethodForm.StoreSensorSelection(); //Once data is loaded, ensure that the sensor/method selection is remembered for the next session, but sensor-specific

                        // update the current method setting for the machine
                        //this may happen, if a AddNewMeasurement was used when the method selection has changed, e.g. when tensile test was added
                        if (this.VMSensorMethodForm.CurrentMethodSetting?.Nr != this.MethodNr && GrrMode == false)
                        {
                            this.VMSensorMethodForm.CurrentMethodSetting = this._spcdataproviderinterface.GetMethodSettingFromMethodNr(this.MethodNr.Value);
                        }

                        if (this.GrrMode)
                        {
                            //Currently the ISensorAssembly is wrapped along with a IMuDataStoreInterface in a ISensorMethodModel object.
                            this._spcdataproviderinterface.GetSPCMeasurementsForGrr(this.TesterSerialNr, this.SensorSerialNr, maxSamples, out measurements, out samples);
                        }
                        else
                        {
                            this._spcdataproviderinterface.GetSPCMeasurementsForMethodForm(this.MethodNr.Value, this.FormNr, this.TesterFilter, maxSamples, this.MatrixPostfix, out measurements, out samples);
                        }
                    }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, get measurements from database", isBusyCheck: true);

                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        //Load the column width after the sensor selection and correlation factor
                        //The above are retrieved explicitly above to ensure that things go right
                        this.DataGridLoadTestScreenSettings();


                        List<TestResultDefinition> testResultDefinitions = this.VMSensorMethodForm.CurrentMethodSetting?.TestResultDefinitions;
                        if (testResultDefinitions != null && testResultDefinitions.Count > 0)
                        {
                            // ensure that all selection-comboboxes can have valid selections based on the TestResultDefinitions
                            this.UpdateTestResultDefinitions(testResultDefinitions);
                            
                            // and make sure that the selected item is somehow still part of the new selection strip
                            if(!testResultDefinitions.Exists(t => t.TestResultType == this.SelectedTestResultType))
                            {
                                if(this.GrrMode)
                                {
                                    this.SelectedTestResultType = testResultDefinitions.Find(r=>r.TestResultType==TestResultType.GRR).TestResultType;
                                }
                                else
                                {
                                    this.SelectedTestResultType = testResultDefinitions.FirstOrDefault().TestResultType;
                                }
                            }
                        }

                    }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, set sensor, method form and add test definitions and results", isBusyCheck: true);


                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        this.SetUnit();
                        this.SetResultColumns();
                    }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, set units and result columns", isBusyCheck: true);


                    this.AvailableSamples.Clear();
                    
                    if(samples!=null)
                    {
                        this.AvailableSamples.AddRange(samples);

                        TaskServices.PerformInvokeDispatcherAction(() => 
                        {
                            // The list is cleared and refilled on the dispatcher; the first sample
                            // in the view is selected.
                            this.AvailableSamples.Clear(); //Must happen on dispactcher otherwise corruption
                            this.AvailableSamples.AddRange(samples);

                            if (Utils45.SelectFirst(this.ViewAvailableSamples) is ISPCSample selectFirst)
                            {
                                this.SelectedSPCSamples.Add(selectFirst);
                            }
                        }, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, add samples and select a sample", isBusyCheck: true);
                    }

                    this.AvailableMeasurements.Clear(); //Must happen on dispactcher otherwise NotSupportedExceptions and others

                    // if this add results history add should happen so show it if not make sure everything is updated.
                    if (this._measurementsToBeAddedAfterLoad.Count > 0)
                    {
                        // add these first
                        this.AvailableMeasurements.AddRange(this._measurementsToBeAddedAfterLoad);
                        //and then empty them again
                        this._measurementsToBeAddedAfterLoad.Clear();
                    }
                    else
                    {
                        // add the measurements
                        this.AvailableMeasurements.AddRange(measurements);

                    }

                    //Done on Dipatcher  thread
                    TaskServices.PerformInvokeDispatcherAction(()=>
                    {
                        // set data context of view to only the selected sample measurements
                        this.ViewAvailableMeasurements.Refresh();
                        // On the first load only, the first measurement is selected when it
                        // belongs to the selected sample.
                        if (this._firstload && this.SelectedSPCSample != null)
                        {
                            //See ST-2185
                            if ((Utils45.SelectFirst(this.ViewAvailableMeasurements) is ISPCMeasurement selectFirst) && (selectFirst.SampleNr == this.SelectedSPCSample.SampleNr)) //always select the first available measurement from the first sample
                            {
                                try
                                {
                                    this.SelectedSPCMeasurements.Add(selectFirst);
                                }
                                catch (InvalidOperationException e)
                                {
                                    //See ST-2552
                                    Utils.HandleExpectedException(e, log: true);
                                }
                            }
                        }
                    }, $"{nameof(LoadMeasurementsFromFilter)}", isBusyCheck: true);


                    TaskServices.PerformInvokeDispatcherAction(InitMeasurementResultStatistics, $"{nameof(ViewModelTestScreen)}.{nameof(LoadMeasurementsFromFilter)}, initialize statistics", isBusyCheck: true);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }

            // With both views visible, the selected view is applied so only one stays visible.
            if (this.MeasurementViewVisible == Visibility.Visible && this.SampleViewVisible == Visibility.Visible)
            {
                this.SelectMeasurementOrSampleView();
            }

            this.InitialiseRunStatisticsIfFirstTime();

            UpdateAnyActiveStatisticsOrGraphAreas();

            OnPropertyChanged(nameof(this.MeasurementViewSelected));
            
        }

        /// <summary>
        /// Update the method
        /// </summary>
        public override void UpdateMethod()
        {
            this.LoadMeasurementsFromFilter();
        }

        /// <summary>
        /// Is needed to temporary store the selection when the grading is changed
        /// </summary>
        private void MeasurementContextMenuOpened()
        {            
            this.OnPropertyChanged(nameof(this.GradingAllowedForSelectedMeasurement));
            this.OnPropertyChanged(nameof(this.CanChangeSampleSettingsForSelectedMeasurement));
        }

        #region Visibility property setters

        /// <summary>
        /// Visibility of the measurement view
        /// </summary>
        public Visibility MeasurementViewVisible
        {
            get
            {
                return this._measurementViewVisible;
            }
            set
            {
                if (this._measurementViewVisible != value)
                {
                    this._measurementViewVisible = value;
                    this.OnPropertyChanged(nameof(this.MeasurementViewVisible));
                }
            }
        }

        /// <summary>
        /// Visibility of the sample view
        /// </summary>
        public Visibility SampleViewVisible
        {
            get
            {
                return this._sampleViewVisible;
            }
            set
            {
                if (this._sampleViewVisible != value)
                {
                    this._sampleViewVisible = value;
                    this.OnPropertyChanged(nameof(this.SampleViewVisible));
                }
            }
        }

        /// <summary>
        /// Width of the data grid area
        /// </summary>
        public GridLength DataGridAreaWidth
        {
            get
            {
                return this._dataGridAreaWidth;
            }
            set
            {
                this._dataGridAreaWidth = value;
                this.OnPropertyChanged(nameof(this.DataGridAreaWidth));
            }
        }

        /// <summary>
        /// Width of the chart area
        /// </summary>
        public GridLength ChartGridAreaWidth
        {
            get
            {
                return this._chartGridAreaWidth;
            }
            set
            {
                this._chartGridAreaWidth = value;
                this.OnPropertyChanged(nameof(this.ChartGridAreaWidth));
            }
        }

        /// <summary>
        /// True when the measurement view is selected; false when the sample view is selected
        /// </summary>
        public bool MeasurementViewSelected
        {
            get
            {
                return this._measurementViewSelected;
            }
            set
            {
                if (this._measurementViewSelected != value)
                {
                    this._measurementViewSelected = value;
                    this.OnPropertyChanged(nameof(this.MeasurementViewSelected));
                }
            }
        }

        /// <summary>
        /// Selector for either measurement view or sample view
        /// </summary>
        public void SelectMeasurementOrSampleView()
        {
            // set the right visibilities
            if (this.MeasurementViewSelected)
            {
                this.MeasurementViewVisible = Visibility.Visible;
                this.SampleViewVisible = Visibility.Collapsed;
            }
            else
            {
                this.MeasurementViewVisible = Visibility.Collapsed;
                this.SampleViewVisible = Visibility.Visible;
            }
        }
        #endregion
        /// <summary>
        /// Create Report data
        /// </summary>
        /// <param name="reportMode">The report mode</param>
        private void ReportData(ENReportModes reportMode)
        {
            // wrap around joysticks disabled
            (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler().WrapAroundJoysticksButtonsDisabledForTestScreen(
                () =>
                {
                    try
                    {
                        if (this.AvailableMeasurements == null || this.AvailableMeasurements.Count == 0)
                        {
                            // cannot print
                            Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), Resources.No_data_available_to_print, Resources.Print_error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            return;
                        }

                        Mouse.OverrideCursor = Cursors.Wait;

                        PrintMeasurementsReport measurementReportSetup = null;

                        User user = this._spcdataprovidersettings.CurrentUser;

                        IMethod machinesetting = this.VMSensorMethodForm.CurrentMethodSetting;

                        IApplicationDirectories appDirs = SPCModel.GetApplicationDirectories();

                        IReportNameProvider reportProvider = SPCModel.GetReportNameProvider();
                     
                        CultureInfo ci = user != null ? user.UICulture : CultureInfo.InvariantCulture;

                        if (GrrMode)
                        {
                            ISensorAssembly condorsensorAssembly = this.Tester.CurrentlyActiveSensorAssembly;

                            if (condorsensorAssembly != null)
                            {

                                if (this.AllSamples)
                                {
                                    measurementReportSetup = new PrintMeasurementsReport(UtilsParentWindowTracking.GetCurrentParent(), _spcdataproviderinterface, appDirs, reportProvider, ci, condorsensorAssembly, this.MeasurementResultStatistics);
                                }
                                else
                                {
                                    // Without AllSamples, the sample is taken from the selected
                                    // measurement, then the selected sample, then the first
                                    // available measurement.
                                    int sampleNr = this.SelectedSPCMeasurement == null ? (this.SelectedSPCSample == null ? this.AvailableMeasurements.FirstOrDefault().SampleNr : this.SelectedSPCSample.SampleNr) : this.SelectedSPCMeasurement.SampleNr;

                                    measurementReportSetup = new PrintMeasurementsReport(UtilsParentWindowTracking.GetCurrentParent(), _spcdataproviderinterface, appDirs, reportProvider, ci, condorsensorAssembly, sampleNr, this.MeasurementResultStatistics);
                                }
                            }
                        }
                        else
                        {
                            var parametersForStatistics = new SPCParametersForStatistics(machinesetting);

                            int? activeautomationNr = this.AutomationModelServices?.GetAutomationNr();

                            bool automationWithMultipleMethods = false;

                            if (activeautomationNr.HasValue)
                            {
                                int automationNr = activeautomationNr.Value;

                                // With several methods in one automation, statistics are compiled
                                // per sample across the whole run, instead of from the screen's
                                // statistics.
                                if (AutomationMode && _spcdataproviderinterface.AutomationHasMultipleMethods(automationNr))
                                {
                                    automationWithMultipleMethods = true;

                                    int? runnr = (this.AvailableMeasurements.FirstOrDefault() as ISPCMeasurement)?.AutomationRunNr;

                                    if (runnr.HasValue)
                                    {
                                        int automationRunNr = runnr.Value;

                                        //Get the measurements of the run
                                        this._spcdataproviderinterface.GetSPCMeasurementsForAutomationRun(automationNr, automationRunNr, out IList<ISPCMeasurement> spcMeasurementsOfRun);
                                        if (spcMeasurementsOfRun != null && spcMeasurementsOfRun.Count > 0)
                                        {
                                            IEnumerable<ISPCMeasurement> spcmeasurementswithausamplenrs = spcMeasurementsOfRun.Distinct(new DistinctSamplesFromMeasurementsComparer());
                                            if(spcmeasurementswithausamplenrs != null)
                                            {
                                                MeasurementResultStatistics mrs = new MeasurementResultStatistics(this._spcdataproviderinterface, this._spcdataprovidersettings.CurrentUser.UserUnitSettings);

                                                int count = 0;
                                                foreach (ISPCMeasurement distinctsamplemeasurement in spcmeasurementswithausamplenrs)
                                                {
                                                    int? methodnr = distinctsamplemeasurement.MethodNr;

                                                    if (methodnr.HasValue)
                                                    {
                                                        int methodtousenr = methodnr.Value;

                                                        IMethod method = this._spcdataproviderinterface.GetMethodSettingFromMethodNr(methodtousenr);

                                                        IEnumerable<ISPCMeasurement> measurementsofsample = spcMeasurementsOfRun.Where(m => m.SampleNr == distinctsamplemeasurement.SampleNr);

                                                        List<ISPCMeasurementResult> resultsofsample = new List<ISPCMeasurementResult>();
                                                        foreach (ISPCMeasurement oneMeasurement in measurementsofsample)
                                                        {
                                                            resultsofsample.AddRange(oneMeasurement.SPCMeasurementResults);
                                                        }

                                                        // The first sample initialises the statistics; later
                                                        // samples are added to them.
                                                        if (count == 0)
                                                        {
                                                            ISensorAssembly sensor = this.VMSensorMethodForm?.SelectedSensor?.GetSensorAssembly();
                                                            bool measurementsityped = this.ViewAvailableMeasurements != null && this.ViewAvailableMeasurements.GroupDescriptions != null && this.ViewAvailableMeasurements.GroupDescriptions.Count > 0;
                                                            SPCWarnings warnings = method.SPCWarnings;

                                                            mrs.InitResultStatistics(this.ResultCodes, resultsofsample, this._groupdataprovider, method, sensor, measurementsityped, GrrMode);
                                                        }
                                                        else
                                                        {
                                                            SPCWarnings warnings = method.SPCWarnings;

                                                            mrs.AddSampleMeasurements(method, resultsofsample);
                                                        }
                                                    }
                                                    // The counter also increases for samples without a
                                                    // method, so the first sample with a method may be
                                                    // added instead of initialising.
                                                    count++;
                                                }

                                                //Now print the compound statistics instead of the ones for the measurements
                                                measurementReportSetup = new PrintMeasurementsReport(UtilsParentWindowTracking.GetCurrentParent(), _spcdataproviderinterface, appDirs, reportProvider, ci, spcMeasurementsOfRun, mrs, parametersForStatistics);
                                            }
                                        }
                                    }
                                }
                            }

                            // In every other case the report uses the measurements and statistics
                            // shown on screen.
                            if(!automationWithMultipleMethods)
                            {
                                //Otherwise the regular statistics will be used for the selected samples only
                                measurementReportSetup = new PrintMeasurementsReport(UtilsParentWindowTracking.GetCurrentParent(), _spcdataproviderinterface, appDirs, reportProvider, ci, this.AvailableMeasurements, this.MeasurementResultStatistics, parametersForStatistics);
                            }
                        }

                        if(measurementReportSetup != null)
                        {
                            // The editor clears the wait cursor first, because it stays open for
                            // user input.
                            if (reportMode == ENReportModes.Edit)
                            {
                                Mouse.OverrideCursor = null;
                                
                                measurementReportSetup.LoadReportEditor();
                            }
                            else if (reportMode == ENReportModes.Print)
                            {
                                measurementReportSetup.LoadPrinterPreview();
                            }
                            else if(reportMode == ENReportModes.Export)
                            {
                                measurementReportSetup.Export();
                            }
                            else
                            {
                                measurementReportSetup.DirectExport();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            );
        }

        /// <summary>
        /// Set the stored scrollamount, so it appears to be as normal
        /// </summary>
        private void DataGridLoadTestScreenSettings()
        {
            TestScreenLayoutSettings layoutsettings;
            DataGridLayoutSettings.LoadFormsLayout(this.VMSensorMethodForm?.CurrentMethodSetting?.Nr ?? 0, this.FormNr, this.GrrMode, out layoutsettings);

            if (layoutsettings != null)
            {
                MeasurementDataViewColumnTemplatesService.RestoreFormsLayout(this._groupdataprovider, layoutsettings);

                // Widths of 1 or less come from stored settings that were never filled. Both areas
                // then get equal star widths.
                if (layoutsettings.DataGridAreaWidth > 1 && layoutsettings.ChartGridAreaWidth > 1)
                {
                    this.DataGridAreaWidth = new GridLength(layoutsettings.DataGridAreaWidth, GridUnitType.Star);
                    this.ChartGridAreaWidth = new GridLength(layoutsettings.ChartGridAreaWidth, GridUnitType.Star);
                }
                else
                {
                    //Exception for upgrade situation where all settings are still 0
                    this.DataGridAreaWidth = new GridLength(1.0, GridUnitType.Star);
                    this.ChartGridAreaWidth = new GridLength(1.0, GridUnitType.Star);
                }

                this.MeasurementViewSelected = layoutsettings.MeasurementViewSelected;
            }
        }
        internal Tuple<ISPCMeasurement, ENMeasurementSavedStates> AutomationMeasurementSave(IMeasurement measurement, double corrFactor, int automationNr, int runNr, bool export, string matrixLocationsIdentifier)
        {
            if (AutomationMode)
            {
                //If the measurement requires a method that is not yet available, call out to the measurement unit and select it there as well
                if (((measurement as IMeasurementRequiringBondTester)?.Method != null) &&
                    (this.VMSensorMethodForm.AvailableMethodsFiltered.FirstOrDefault(m => m.MethodNr == (measurement as IMeasurementRequiringBondTester).Method.Nr) == null))
                {
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        this.VMSensorMethodForm.LoadMethodsAndFormsAutomation(automationNr); //Add the methods for the ongoing run
                        this.InitialiseRunStatistics(); //To ensure that the statistics will be valid even if multiple measurements are now stored.
                    }, $"{nameof(AutomationMeasurementSave)}", isBusyCheck: true);
                }

                //Save the measurement according to contact of global SPCServices method
                //There's no way to execute this asynchronously with TestBase's requirements, so it's done syncing.
                Task<ISPCMeasurement> saveMeasurementTask = TesterServices.Instance.SaveMeasurement(measurement, this, corrFactor, automationNr, runNr, export, matrixLocationsIdentifier);
                // The save is awaited synchronously because the caller needs the result before
                // continuing the run. This blocks the calling thread until the task completes.
                saveMeasurementTask.Wait();
                ISPCMeasurement spcMeasurement = saveMeasurementTask.Result;

                //Skipped?
                if (TesterServices.Instance.MeasurementSkipped == true)
                {
                    return new Tuple<ISPCMeasurement, ENMeasurementSavedStates>(null, ENMeasurementSavedStates.Skipped);
                }

                //Did  things ok
                if (TesterServices.Instance.MeasurementAccepted == true)
                {
                    List<ISPCMeasurement> spcMeasurements = new List<ISPCMeasurement>() { spcMeasurement }; 

                    //Add to the available measurements
                    this.AddMeasurementsToRunStatistics(spcMeasurements);

                    //Export automatically at test completion
                    ExportServices.PerformMeasurementExport(spcMeasurements);

                    //Return to work
                    return new Tuple<ISPCMeasurement, ENMeasurementSavedStates>(spcMeasurement, ENMeasurementSavedStates.Saved);
                }
            }

            // This is returned when not in automation mode or when the measurement was neither
            // skipped nor accepted. Callers can tell this apart from Saved.
            return new Tuple<ISPCMeasurement, ENMeasurementSavedStates>(null, ENMeasurementSavedStates.NotSaved);
        }

        /// <summary>
        /// Save a list of measurements taken during the autorun, provided that the end user accepted it during the measurements
        /// </summary>
        /// <param name="measurements">The measurements</param>
        /// <param name="corrFactor">The correlation factor</param>
        /// <param name="automationNr">The automation number</param>
        /// <param name="runNr">The run number</param>
        /// <param name="matrixLocationsIdentifier">The matrix locations identifier</param>
        /// <param name="export">true when export is required; false otherwise</param>
        internal void AutomationMeasurementSave(List<IMeasurement> measurements, double corrFactor, int automationNr, int runNr, bool export, string matrixLocationsIdentifier)
        {
            if (AutomationMode)
            {
                //Save the measurement according to contact of global SPCServices method
                //There's no way to execute this asynchronously with TestBase's requirements, so it's done syncing.
                Task<List<ISPCMeasurement>> saveMeasurementsTask = TesterServices.Instance.SaveMeasurements(measurements, this, corrFactor, automationNr, runNr, export, matrixLocationsIdentifier);
                saveMeasurementsTask.Wait();
                List<ISPCMeasurement> spcMeasurements = saveMeasurementsTask.Result;

                // Statistics and export only happen when every measurement was saved. A partial
                // result, such as 3 of 4 saved, adds nothing to the run statistics.
                if (spcMeasurements?.Count == measurements.Count)
                {
                    //Add to the available measurements
                    this.AddMeasurementsToRunStatistics(spcMeasurements);


                    //Export automatically at test completion
                    ExportServices.PerformMeasurementExport(spcMeasurements);
                }
            }
        }

        public void CloseCurrentSample(int sampleNr)
        {
            ISPCSample sample = this._spcdataproviderinterface.TryGetSPCSampleFromNr(sampleNr);

            //Write out offline grading if needed
            if (this.CurrentMethodSetting is IMethodWithAutoGrading machinesettings)
            {
                // With offline grading the sample is not closed here. Only pending changes are
                // saved, so the sample stays open for the offline grading.
                if (machinesettings.AutoGradingSettings?.OfflineGrading == true)
                {
                    this._spcdataproviderinterface.SavePendingChanges();
                    return;
                }
            }
            TesterServices.Instance.CloseSample(sample, this);
        }

        /// <summary>
        /// Verify that the run number is the latest run number. This check is required after a measurement has been repeated.
        /// </summary>
        /// <param name="automationNr">the automation number</param>
        /// <param name="runnr">the run number in the automationmodel</param>
        /// <returns>the latest run number</returns>
        public int VerifyRunNumber(int automationNr, int runnr)
        {
            if (this._spcdataproviderinterface != null)
            {
                int databaseRunNr = this._spcdataproviderinterface.GetLatestRunNrForAutomation(automationNr);
                // Only a newer run number from the database wins. An equal or lower database value
                // leaves the caller's run number in use.
                if (databaseRunNr > runnr) //Not sure if it is also exactly the same, not 1 or more down really. For now left exactly as it was.
                {
                    return databaseRunNr;
                }
            }
            return runnr;
        }

        public void OpenCurrentSample(int sampleNr)
        {
            ISPCSample sample = this._spcdataproviderinterface.TryGetSPCSampleFromNr(sampleNr);
            this._spcdataproviderinterface.OpenSPCSample(sample);
        }

        public void FilterMatrixSelection(List<string> postfix)
        {
            this.MatrixPostfix = postfix;
        }

        /// <summary>
        /// Try to get the matrix postfix of the selected items
        /// </summary>
        /// <returns>A string if the selected item(s) have a postfix; NULL otherwise</returns>
        public string GetSelectedItemsMatrixPostFix()
        {
            ISPCMeasurement selectedItemToUse = null;

            //First try the listing on the measurements
            if (this.MeasurementViewSelected)
            {
                selectedItemToUse = this.SelectedSPCMeasurement;
            }

            //After that, try the listing on the samples
            else if (this.SelectedSPCSample != null)
            {
                selectedItemToUse = this.AvailableMeasurements.FirstOrDefault(m => m.SampleNr == this.SelectedSPCSample.SampleNr);
            }

            //Only return a result if it could be determined first
            if (selectedItemToUse == null)
            {
                return null;
            }

            //ST-24: Done this way, because the measurement's testmethod may have changed by the approach used in the AOI testscreen
            if(string.IsNullOrEmpty(selectedItemToUse.MatrixLocation))
            {
                 // With no matrix location on the screen copy, the measurement is read again from
                 // the database.
                 selectedItemToUse = this._spcdataproviderinterface.GetSPCMeasurement(selectedItemToUse.SampleNr, selectedItemToUse.MeasurementNr);
            }
            return selectedItemToUse.MatrixLocation;
        }

        /// <summary>
        /// Take picture of all measurements of a specific automationrun / samplenr
        /// </summary>
        /// <param name="sampleNr">the sample number of the measurements</param>
        /// <param name="stagePos">The required stageposition</param>
        /// <param name="focusFindingModel">The custom focusfinding model</param>
        /// <param name="safezheight">The custom safe z height</param>
        public async Task PictureRunAsync(int sampleNr, StagePosition stagePos, FocusFindingModel focusFindingModel, double? safezheight)
        {
            //Ensure that without hiccups no exception retiurns
            await this.Tester.WrapAroundJoyStickAsync(async () =>
            {
                // The sample is only checked for existence; the measurements are read by sample
                // number.
                ISPCSample sample = this._spcdataproviderinterface.TryGetSPCSampleFromNr(sampleNr); //mt-7612: 2nd instance of sampleNr - kept in sight for validation, but the measurements will control the workflow

                if (sample != null)
                {
                    List<ISPCMeasurement> spcMeasurements = this._spcdataproviderinterface.GetSPCMeasurementsForSampleNr(sampleNr, null)?.ToList();
                    await this.MakeMeasurementPicturesAsync(spcMeasurements, stagePos, focusFindingModel, safezheight).ConfigureAwait(continueOnCapturedContext: false);
                }
            }, true, true, false).ConfigureAwait(continueOnCapturedContext: false);
        }

        internal Task PerformAutoGradingPictureRunAsync(int samplenr, StagePosition stageposition, bool autofocus, List<double> relativestartheights, List<double> relativeendheights)
        {
            return this.Tester.WrapAroundJoyStickAsync(async () =>
                {
                    //mt-7612 It is assumed that the requested sample  (that is grading-ready) contains at least one measurement
                    {
                        // get the measurements
                        IList<ISPCMeasurement> spcMeasurements = this._spcdataproviderinterface.GetSPCMeasurementsForSampleNr(samplenr, null);
                        // Pictures are only taken when the sample has at least one measurement.
                        if (spcMeasurements != null && spcMeasurements.Count() > 0)
                        {
                            await this.MakeAutogradingMeasurementPicturesAsync(spcMeasurements, stageposition, autofocus, relativestartheights, relativeendheights).ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                }, true, true, false);
        }

        public void UpdatePicturesOnScreen(int sampleNr)
        {
            IEnumerable<ISPCMeasurement> spcMeasurements = this.AvailableMeasurements.Where(m => m.SampleNr == sampleNr);
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                foreach (ISPCMeasurement currentMeasurement in spcMeasurements)
                {
                    currentMeasurement.UpdateAfterPictureChanged();

                    this.UpdatePicturesForSPCMeasurementAfterAdd(currentMeasurement);
                }
            }, $"{nameof(ViewModelTestScreen)}.{nameof(PictureRunAsync)}", isBusyCheck: true);
        }

        public async Task PictureRunBeforeTestingAsync(List<Tuple<Position, string>> positionsandfilenames, StagePosition stageposition, double safezheight)
        {
            // Null or empty input returns without moving the stage.
            if(positionsandfilenames == null || positionsandfilenames.Count == 0)
            {
                return;
            }

            List<PositionAndFilename> posandfilename = new List<PositionAndFilename>();
            foreach(Tuple<Position,string> onePositionAndFilename in positionsandfilenames)
            {
                posandfilename.Add(new PositionAndFilename() { Position = onePositionAndFilename.Item1, Filename = onePositionAndFilename.Item2 });
            }

            //Ensure that without hiccups no exception returns
            await this.Tester.WrapAroundJoyStickAsync(async () =>
            {
                await this.Tester.TakePictureAtToolPositionAsync(stageposition, posandfilename, null, safezheight).ConfigureAwait(continueOnCapturedContext: false);
            }, true, true, false).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Perform grading from an automation
        /// </summary>
        /// <param name="sampleNr">The sample to be graded</param>
        /// <param name="gradingRunSettings">The grading settings</param>
        public void PerformGradingRunFromAutomation(int sampleNr, GradingRunSettings gradingRunSettings)
        {
            // wrap around joysticks disabled
            (Tester as ITesterSupportForEditingMethods)?.GetJoystickButtonFuctionalityHandler()?.WrapAroundJoysticksButtonsDisabledForTestScreen(
                () =>
                {
                    if (gradingRunSettings != null)
                    {
                        gradingRunSettings.AutomationMode = true;

                        IList<ISPCMeasurement> measurements = this._spcdataproviderinterface.GetSPCMeasurementsForSampleNr(sampleNr, null);
                        // The last measurement of the sample is passed as the reference for the
                        // grading run.
                        if (measurements.Any())
                        {
                            // perform the grading run
                            GradingServices.PerformGradingRun(measurements.Last(), gradingRunSettings, this.VMSensorMethodForm.CurrentMethodSetting, this.ResultCodes, this.SelectedTestResultType, measurements);

                            // update the pictures on the screen
                            TaskServices.PerformInvokeDispatcherAction(() =>
                            {
                                this.UpdatePicturesAndSampleForGradingRun(measurements);

                                this.InitMeasurementResultStatistics();
                            }, $"{nameof(ViewModelTestScreen)}.{nameof(PerformGradingRunFromAutomation)}", isBusyCheck: true);
                        }
                    }
                }
            );
        }

        public void SaveCameraPicture(string pictureFileName)
        {
            try
            {
                if (this.SelectedSPCMeasurement != null)
                {
                    if (File.Exists(pictureFileName))
                    {
                        string filenameMeasurement = GetMeasurementFileNameWithAdditionalInfo(this.SelectedSPCMeasurement.SampleNr, this.SelectedSPCMeasurement.MeasurementNr);
                        if (!String.IsNullOrEmpty(filenameMeasurement))
                        {
                            // The picture file is moved, not copied, so the source file no longer
                            // exists afterwards. The measurement picture name is built first, and
                            // nothing moves if it is empty.
                            File.Move(pictureFileName, filenameMeasurement);
                            Utils.ReportProgress($"Saving picture from '{pictureFileName}' to '{filenameMeasurement}'");

                            TaskServices.PerformInvokeDispatcherAction(() =>
                            {
                                // Add the read measurement files to the Measurements
                                this.SelectedSPCMeasurement.UpdateAfterPictureChanged();

                                // Add pictures
                                this.UpdatePicturesForSPCMeasurementAfterAdd(this.SelectedSPCMeasurement);

                                Utils.ReportProgress($"Saved '{filenameMeasurement}'");
                            }, $"{nameof(ViewModelTestScreen)}.{nameof(SaveCameraPicture)}", isBusyCheck: true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        #region Dispose viewmodel
        /// <summary>
        /// Make sure camera resources are unlocked (for space and time efficiency):
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // Cleanup managed objects by calling their dispose methods.
            if (disposing)
            {
                // Base disposal runs here and again below.
                base.Dispose(disposing);


                this._measurementsToBeAddedAfterLoad?.Clear();

                // Only an actual dispose lowers the counter.
                InstanceCounter--;

                // Dispose the managed resources
                this._cancellationTokenSource?.Dispose();
            }

            // Note disposing has been done.
            this._disposed = true;

            // Call the DisposeCore method in the base  class to possibly fix multiple Disposes 
            base.Dispose(disposing);
        }

        #endregion
        #region Private fields and properties

        /// <summary>
        /// Collection for remembered correlation factors
        /// </summary>
        private Dictionary<int, double?> _rememberedCorrelationFactors = new Dictionary<int, double?>();

        /// <summary>
        /// The capability to enable/disable all joystick buttons on the testscreen
        /// </summary>
        private bool _allJoystickButtonsEnabled;

        /// <summary>
        /// The cancellation token source
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The autograding service user interface, a call out
        /// </summary>
        private readonly IAutogradingServiceUI _autogradingServiceUI;

        /// <summary>
        /// Remembers if the first load is being done.
        /// </summary>
        private bool _firstload = true;

        /// <summary>
        /// the measurements to be added after load
        /// </summary>
        private IList<ISPCMeasurement> _measurementsToBeAddedAfterLoad = new List<ISPCMeasurement>();

        /// <summary>
        /// Visibility member of measurement step
        /// </summary>
        private Visibility _measurementViewVisible = Visibility.Visible;

        /// <summary>
        /// Width of View data grid part (either measurements or samples)
        /// </summary>
        private GridLength _dataGridAreaWidth = new GridLength(1.0, GridUnitType.Star);

        /// <summary>
        /// Width of Graph data grid part (either measurements or samples)
        /// </summary>
        private GridLength _chartGridAreaWidth = new GridLength(1.0, GridUnitType.Star);

        /// <summary>
        /// Visibility member of samples step
        /// </summary>
        private Visibility _sampleViewVisible = Visibility.Visible;

        /// <summary>
        /// Visibility member of grid grouping
        /// </summary>
        private bool _measurementViewSelected = true;

        /// <summary>
        /// A boolean member for the dispose option
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// and the context menu item is enabled only when grading is allowed
        /// </summary>
        private bool GradingAllowed
        {
            get
            {
                // Grading requires the selected method to have a result code group.
                return this.VMSensorMethodForm?.SelectedMethod?.ResultcodeGroupNr != null;
            }
        }

        /// <summary>
        /// and the context menu item is enabled only when this measurement is still unsaved (zone the context menu remark target correctly)
        /// </summary>
        public bool GradingAllowedForSelectedMeasurement
        {
            get
            {
                // Grading is only offered for measurements of open samples.
                return this.GradingAllowed && this.SelectedSPCMeasurement?.Sample != null && (!this.SelectedSPCMeasurement.Sample.EndDateTime.HasValue);
            }
        }

        /// <summary>
        /// and the context menu item is enabled only when this measurement is still unsaved
        /// </summary>
        public bool CanChangeSampleSettingsForSelectedMeasurement
        {
            get
            {
                return (this.FormNr > 0 && this.SelectedSPCMeasurement != null && (!this.SelectedSPCMeasurement.Sample.EndDateTime.HasValue));
            }
        }

        #endregion

        #region IViewModelTestScreen interface
        /// <summary>
        /// Jpeg quality setting for current user
        /// </summary>
        public int JpegQuality
        {
            get
            {
                // default set to 100
                return this._spcdataprovidersettings != null ? this._spcdataprovidersettings.JpegQuality : 100;
            }
        }

        /// <summary>
        /// Property to decide visibility of add, delete and save programm buttons,
        /// </summary>
        public Visibility AddDeletePrintButtonsVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }
        #region Commands

        /// <summary>
        /// Property to get/set the measurement context menu opened command
        /// </summary>
        public ICommand MeasurementContextMenuOpenedCommand { get; private set; }

        /// <summary>
        /// Property to get/set the selecting measurement or sample view command
        /// </summary>
        public ICommand SelectMeasurementOrSampleViewCommand { get; private set; }

        /// <summary>
        /// Property to set loaded command
        /// </summary>
        public ICommand LoadedCommand { get; private set;}

        /// <summary>
        /// Property to set unloaded command
        /// </summary>
        public ICommand UnloadedCommand { get; private set;}

        /// <summary>
        /// Property to set the grading overview command
        /// </summary>
        public ICommand GradingOverviewCommand { get; private set; }

        /// <summary>
        /// Property to set the clear measurement selection command
        /// </summary>
        public ICommand ClearMeasurementSelectionCommand { get; private set; }

        /// <summary>
        /// Property to get/set the export command
        /// </summary>
        public ICommand ExportCommand { get; private set; }

        /// <summary>
        /// Property to get/set clipboard copy command
        /// </summary>
        public ICommand ClipboardCopyCommand { get; private set; }

        /// <summary>
        /// Property to get/set the print command
        /// </summary>
        public ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Property to get/set the edit command
        /// </summary>
        public ICommand EditCommand { get; private set; }

        /// <summary>
        /// Property to get/set the save forms layout command
        /// </summary>
        public ICommand SaveFormsLayoutCommand { get; private set; }

        /// <summary>
        /// Property to get/set the open selected sample command
        /// </summary>
        public ICommand OpenSelectedSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the close selected sample command
        /// </summary>
        public ICommand CloseSelectedSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the open sample command
        /// </summary>
        public ICommand OpenSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the close sample command
        /// </summary>
        public ICommand CloseSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the change sample measurements command
        /// </summary>
        public ICommand ChangeSampleSettingsCommand { get; private set; }

        /// <summary>
        /// Property to get/set the adapt grading command
        /// </summary>
        public ICommand GradingRunCommand { get; private set; }

        /// <summary>
        /// Property to get/set the picture run command
        /// </summary>
        public ICommand PictureRunCommand { get; private set; }

        /// <summary>
        /// Property to set the sample remark command
        /// </summary>
        public ICommand SampleRemarkCommand { get; private set; }

        /// <summary>
        /// Property to set the trigger export sample command
        /// </summary>
        public ICommand TriggerExportSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the add command
        /// </summary>
        public ICommand EnableMeasurementsCommand { get; private set; }

        /// <summary>
        /// Property to get/set the save command
        /// </summary>
        public ICommand DisableMeasurementsCommand { get; private set; }

        /// <summary>
        /// Property to get/set the regrading command
        /// </summary>
        public ICommand RegradeMeasurementsCommand { get; private set; }

        /// <summary>
        /// Property to set the delete measuremends command
        /// </summary>
        public ICommand DeleteMeasurementsCommand { get; private set; }

        /// <summary>
        /// Property to set the transfer measurements command
        /// </summary>
        public ICommand TransferMeasurementsCommand { get; private set; }

        /// <summary>
        /// Property to get/set the export to csv command
        /// </summary>
        public ICommand ExportToCsvCommand { get; private set; }

        /// <summary>
        /// Property to get/set the export to xml command
        /// </summary>
        public ICommand ExportToXmlCommand { get; private set; }

        /// <summary>
        /// Property to set the make picture command
        /// </summary>
        public ICommand MakePictureCommand { get; private set; }

        /// <summary>
        /// Property to set the remark command
        /// </summary>
        public ICommand MeasurementRemarkCommand { get; private set; }

        /// <summary>
        /// Trigger export of all measurements of the sample
        /// </summary>
        public ICommand TriggerExportMeasurementCommand { get; private set; }

        /// <summary>
        /// Property to get/set the set correlation factor command
        /// </summary>
        public ICommand SetCorrelationFactorCommand { get; private set; }

        /// <summary>
        /// Property to get/set the show AOI overview for selected sample command
        /// </summary>
        public ICommand ShowAOIOverviewForSelectedSampleCommand { get; private set; }

        /// <summary>
        /// Property to get/set the show AOI overview for selected measurement command
        /// </summary>
        public ICommand ShowAOIOverviewForSelectedMeasurementCommand { get; private set; }

        /// <summary>
        /// Property to get/set the add measurement image command
        /// </summary>
        public ICommand AddMeasurementImageCommand { get; private set; }

        /// <summary>
        /// Property to delete the measurement image command
        /// </summary>
        public ICommand DeleteMeasurementImageCommand { get; private set; }

        /// <summary>
        /// Property to get/set the print measurement image command
        /// </summary>
        public ICommand PrintMeasurementImageCommand { get; private set; }

        /// <summary>
        /// Property to get/set the view measurement image command
        /// </summary>
        public ICommand ViewMeasurementImageCommand { get; private set; }

        /// <summary>
        /// Property to get/set the grouping changed command
        /// </summary>
        public ICommand GroupingChangedCommand { get; private set; }

        /// <summary>
        /// Property to get/set the key up command
        /// </summary>
        public ICommand KeyUpCommand { get; private set; }

        #endregion

        #endregion
    }
}
