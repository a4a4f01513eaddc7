/*
 * Connects the tester object to the rest of the window when it is plugged in, and sets up
 * peripherals, sensors, status tracking and several UI areas around it. On plug-in,
 * TesterPluggInChanged configures the peripherals, initialises authorisation, hands every
 * peripheral and helper held by the window to the tester through InjectInjectablesInTester, then
 * builds the tester's UI parts on the UI thread. The other methods fill in the pieces that depend
 * on that wiring: peripheral initialisation and event subscriptions, sensor calibration checks,
 * the overview tree, the window title, database buttons, unit preferences and the rights of the
 * current user. Many steps catch their own exceptions and report them, so one failing peripheral
 * or service does not stop the steps after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Data.Entity.Core;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MvvmFoundation.Wpf;
using WELRORA.BarCodeDataCodeService;
using WELRORA.CameraManagementService;
using WELRORA.CondorSigma.Services;
using WELRORA.CoreCondorSigma;
using WELRORA.DatabaseFunctionality;
using WELRORA.ImageProcessing;
using WELRORA.OCR;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SharedClasses.Extensions;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma
{
    // ReSharper disable once ClassTooBig
    public sealed partial class MainWindow: IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider,
                                            IKnownModuleEPTStatus, IWindowWithRemoteControlIndication
    {
        /// <summary>
        /// On unplug, only the service screen is disabled and the other placeholders keep their
        /// content. On plug-in, configuration, authorisation and injection run on the calling
        /// thread, and all UI work is queued to the window afterwards.
        /// </summary>
        private void TesterPluggInChanged(bool pluggedIn)
        {
            if (!pluggedIn)
            {
                this.QueueInvoke(() => placeHolderServiceScreen.IsEnabled = false);
            }
            else
            {
                // No token is supplied here, so peripheral configuration started by plug-in cannot
                // be cancelled.
                var cancellationToken = CancellationToken.None;
                // ReSharper disable once PossibleMultipleEnumeration
                if (Peripherals != null)
                // ReSharper disable once PossibleMultipleEnumeration
                {
                    // Distinct drops repeated peripheral references, so a peripheral listed twice
                    // is configured once.
                    var list = Peripherals.Distinct().ToList();

                    if (!list.IsNullOrEmpty())
                    {
                        var configurationPeripherals = Tester.ConfigurationPeripherals;

                        if (configurationPeripherals != null)
                        {
                            // Configuration runs only when there is at least one peripheral and
                            // the tester provides a configuration to apply.
                            IBackupHelper.ConfigurePeripherals(list, configurationPeripherals, cancellationToken);
                        }
                    }
                }

                // Authorisation is set up before injection, and both are wrapped so that a failure
                // in one does not stop the other or the UI setup that follows.
                ExecuteContinueOnException(() => InitializeAuthorization(TesterSerialNumber));
                ExecuteContinueOnException(InjectInjectablesInTester);
                this.QueueInvoke(
                    () =>
                        {
                            try
                            {
                                try
                                {
                                    // The save has its own try so that a repository failure is
                                    // reported without skipping the UI setup below it.
                                    _repository?.TesterSave(Tester);
                                }
                                catch (Exception ex)
                                {
                                    ex.HandleException();
                                }

                                // The manual control and optional feature views are created only
                                // when their placeholders are empty, so repeated plug-ins keep the
                                // existing elements. The state view, in contrast, is rebuilt each
                                // time because it depends on the current authorisations and
                                // machine parameters.
                                if (placeHolderServiceScreen.Content == null)
                                {
                                    placeHolderServiceScreen.Content = Tester?.GetUIElementManualControl(this);
                                }

                                placeHolderServiceScreen.IsEnabled = true;

                                placeHolderTesterState.Content = Tester?.GetUIElementState(SoftwareAuthorisations, this, MachineParameters);

                                if (placeHolderOptionalFeatures.Content == null)
                                {
                                    placeHolderOptionalFeatures.Content = Tester?.GetUIElementOptionalFeatures();
                                }
                            }
                            catch (Exception ex)
                            {
                                ex.HandleException();
                            }
                        });
            }
        }

        /// <summary>
        /// Hands the window's peripherals and services to the tester one by one. Some injections
        /// sit in their own try blocks, so a failure there is reported and the next injections
        /// still run. The others are unguarded, so an exception from them leaves this method and
        /// skips every injection after it.
        /// </summary>
        private void InjectInjectablesInTester()
        {
            IHasUIElementForStatusbar hasUIElementForStatusbar;
            CompositionContainer container;

            try
            {
                // If getting the container fails, the tester gets no container, but the remaining
                // injections still proceed.
                container = Context.GetInstance().CompositionContainer;
                Tester.InjectCompositionContainer(container);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }

            {
                var iasList = Peripherals;
                Tester.Inject(iasList);
            }

            // Injected before the status bar list is built further down; the same manager is also
            // appended to that list when it implements the status bar interface.
            Tester.Inject(_systemStateManager);

            Tester.SetAutomationExecutionEngine(_recipeExecutionService);

            Tester.Inject(_waferTable, _cleanDebris, _heatedCleaner, _waferTableCleaner);
            Tester.Inject(_waferPusher, _airValves);

            {
                // ReSharper disable once RedundantAssignment
                var injectable = Buzzer;
                Tester.InjectBuzzer(injectable);
            }

            Tester.InjectBarcodeScanner(_barcodeScanner);

            Tester.InjectMockLeadframeHandlingModule(_controlMockLeadframeHandlingModule);

            {
                // ReSharper disable once RedundantAssignment
                var tweezerList = _tweezers;
                Tester.InjectTweezers(_tweezerContainer, tweezerList);
            }

            try
            {
                // ReSharper disable once RedundantAssignment
                var dto = _digitalIoExtensions;
                Tester.InjectDigitalIOExtensions(dto);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }

            {
                // ReSharper disable once RedundantAssignment
                var dto = AnalogOutputConsumers;
                Tester.InjectAnalogIOConsumers(dto);
            }

            {
                // The external trigger and the inline machine are optional and are injected only
                // when present, so the tester is never handed a null for them.
                if (ExternalInputTrigger != null)
                {
                    // ReSharper disable once RedundantAssignment
                    var tmpExternalInputTrigger = ExternalInputTrigger;
                    Tester.InjectExternalInputTrigger(tmpExternalInputTrigger);
                }
            }

            {
                if (_simpleInlineMachine != null)
                {
                    try
                    {
                        // ReSharper disable once RedundantAssignment
                        var tmpSimpleInlineMachine = _simpleInlineMachine;

                        Tester.InjectSimpleInlineMachine(tmpSimpleInlineMachine);
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }
            }

            {
                // A real stack light takes precedence; the mock is injected only when no real
                // stack light exists, and neither is injected when both are null.
                if (_stackLight != null)
                {
                    try
                    {
                        // ReSharper disable once RedundantAssignment
                        var stackLight = _stackLight;
                        Tester.InjectStacklight(stackLight);
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }
                else if (_mockStacklight != null)
                {
                    try
                    {
                        Tester.InjectStacklight(_mockStacklight);
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }
            }

            if (_waferLoader != null)
            {
                try
                {
                    // The loader receives the variable-name mapping service before it is handed to
                    // the tester, so the tester gets a loader that already has that service.
                    _waferLoader.InjectMapVariableNamesToFieldNamesService(_mapVariableNameToFieldNameServiceUi);

                    Tester.InjectWaferloader(_waferLoader);
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }

            // This check reads the tester's leadframe loader after the injections above have run.
            // A workholder without a loader is reported as a configuration error, but injection
            // still goes on.
            if (_workholderForLeadframes != null &&
                Tester.LeadframeLoader == null)
            {
                Utils.ReportError(
                    new WELRORA.CoreCondorSigma.ConfigurationException(
                                               "Check your configuration. Have a workholder for leadframes but no leadframe loader is a weird, not supported, configuration. Maybe the leadframe loader software cannot be loaded. Contact support",
                                               WELRORA.CoreCondorSigma.ApplicationErrors.NoLeadframeLoader
                                              ));
            }

            {
                // ReSharper disable once RedundantAssignment
                var doTriggers = _doTriggers;
                Tester.InjectDoTriggers(doTriggers);
            }

            hasUIElementForStatusbar = _systemStateManager as IHasUIElementForStatusbar;

            if (hasUIElementForStatusbar != null)
            {
                // The list is created on first use, and the system state manager is appended to it
                // before the whole list is handed to the tester.
                if (ComponentsWithStatusBar == null)
                {
                    ComponentsWithStatusBar = new List<IHasUIElementForStatusbar>();
                }

                ComponentsWithStatusBar.Add(hasUIElementForStatusbar);
            }

            {
                // ReSharper disable once RedundantAssignment
                var components = ComponentsWithStatusBar;
                Tester.InjectComponentsWithStatusBar(components);
            }

            Tester.InjectExternalMotionPlatform(_externalMotionPlatform);

            // These four injections share one try block. If an earlier one throws, the later ones
            // in the block are skipped, and the error is reported.
            try
            {
                Tester.InjectSafetyControl(_safetyControl);
                Tester.InjectExternalTouchdownProvider(_externalTouchdownProvider);
                Tester.InjectSlowSpeedModeProvider(_slowSpeedModeProvider);
                Tester.InjectExternalProgressIndicator(_externalProgressIndicator);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }

            try
            {
                Tester.InjectRotatingTable(_rotatingTable);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }

            try
            {
                // ReSharper disable once RedundantAssignment
                var knownModuleEptStatus = (IKnownModuleEPTStatus)this;

                Tester.InjectIKnowModuleEPTStatus(knownModuleEptStatus);
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Reacts to a failed light-curtain check according to what the tester is doing. A running
        /// automation is paused rather than aborted. Other busy machine activity is aborted unless
        /// an abort is already under way, and an idle tester is left alone.
        /// </summary>
        private void OnLightCurtainDetectionFailed()
        {
            if (Tester == null)
            {
                return;
            }

            if (Tester.RunningAutomation)
            {
                _automationRunOrEditService.PauseCurrentAutomation();
            }
            else if (Tester.MachineBusy &&
                    !Tester.AbortInProgress)
            {
                Tester.Abort(false);
            }
        }

        /// <summary>
        /// Clears the digital IO connections of any consumer named in the connection rules that
        /// matches no optional MEF assembly. Example: if the rules name consumers "A" and "B" and
        /// only "A" is among the optional assemblies, the connections of "B" are cleared and those
        /// of "A" stay.
        /// </summary>
        private void RemoveIoConnectionRulesOfDisabledModules()
        {
            var mefAssembliesOptional = GetMEFAssembliesOptional();

            foreach (var name in Tester.GetNamesDigitalIOConsumersFromIOConnectionRules().Where(t => !mefAssembliesOptional.Exists(mao => mao.Name == t)))
            {
                Tester.ClearConnectionsOfDigitalIOConsumer(name);
            }
        }

        /// <summary>
        /// Runs two passes over the measurement unit's sensor assemblies. The first creates a
        /// default force-measurement calibration setting for each assembly that has none in the
        /// repository. The second reports, as a resolvable error, each valid shear sensor that
        /// still needs a clamp calibration. A missing measurement unit or sensor list ends the
        /// method through the exception handler.
        /// </summary>
        private void DoSensorSetup()
        {
            try
            {
                var measurementUnit = Tester.MeasurementUnit;

                if (measurementUnit == null)
                {
                    throw new CondorSigmaException("No measurement unit", ApplicationErrors.NoMeasurementUnit);
                }

                var sensorAssemblies = measurementUnit.SensorAssemblies;

                if (sensorAssemblies == null)
                {
                    throw new CondorSigmaException("No sensors", ApplicationErrors.NoValidSensorAvailable);
                }

                foreach (var sensorAssembly in sensorAssemblies)
                {
                    var sensorSetting = _repository.GetSensorSetting(sensorAssembly);
                    if (sensorSetting == null)
                    {
                        // The new setting is built for the current user, and its calibration
                        // target comes from the tester's accuracy in bits; it is then stored so
                        // the next run finds it and skips this step.
                        var calibrationTargetForceMeasurements = new CalibrationMeasurements(MachineParameters.CurrentUser, _repository);
                        calibrationTargetForceMeasurements.InitCalibrationMeasurements(sensorAssembly, CalibrationTypes.ForceMeasurements, MachineParameters.AvailableMethodTypes);
                        calibrationTargetForceMeasurements.SetCalibrationTarget(_tester.AccuracyInBits);

                        _repository.AddSensorSetting(sensorAssembly, calibrationTargetForceMeasurements);
                    }
                }

                foreach (var sensorAssembly in sensorAssemblies)
                {
                    // Only assemblies whose sensor is a shear sensor produce a report here; other
                    // assemblies that need a clamp calibration are passed over without a message.
                    if (sensorAssembly.IsValid() && sensorAssembly.ClampCalibrationRequired)
                    {
                        var shearSensor = sensorAssembly.Sensor as IShearSensor;

                        if (shearSensor != null)
                        {
                            Utils.ReportError(
                                              new ResolvableException(
                                                                      "Shear sensor with serial number " + shearSensor.SerialNumber +
                                                                      " requires a clamp calibration. Perform clamp calibration, otherwise the sensor cannot be used for testing",
                                                                      ResolvableExceptionErrors.ClampCalibrationRequired, window =>
                                                                          {
                                                                              // The resolution callback runs the clamp calibration
                                                                              // and then counts the error as resolved only when
                                                                              // the assembly no longer asks for a clamp
                                                                              // calibration, so a calibration that does not
                                                                              // succeed leaves the error unresolved.
                                                                              measurementUnit.PerformShearHeightClampCurrentCalibration(Tester, shearSensor.SerialNumber, this);

                                                                              return !sensorAssembly.ClampCalibrationRequired;
                                                                          })
                                             );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Subscribes the window's save handler to every peripheral that stores its configuration
        /// externally; peripherals of any other kind are ignored, and a null sequence does nothing.
        /// </summary>
        private void SubscribeToSaveConfigurationRequested(IEnumerable<IPeripheral> peripherals)
        {
            if (peripherals == null)
            {
                return;
            }

            foreach (var peripheral in peripherals)
            {
                var peripheralWithExternallyStoredConfiguration = peripheral as ISavesConfigurationExternally;

                if (peripheralWithExternallyStoredConfiguration != null)
                {
                    peripheralWithExternallyStoredConfiguration.SaveConfigurationRequested += PeripheralWithExternallyStoredConfiguration_SaveConfigurationRequested;
                }
            }
        }

        /// <summary>
        /// Collects equipment status from the system state manager and from each peripheral that
        /// publishes status changes, all into one dictionary. The dictionary is replaced by an
        /// empty one on each call, but only when the peripheral sequence is not null, because of
        /// the early return above.
        /// </summary>
        private void SubscribeToEquipmentStatusChanges(IEnumerable<IPeripheral> peripherals)
        {
            if (peripherals == null)
            {
                return;
            }

            var systemState = _systemStateManager as IPublishesModuleStatusChangedEvents;
            EquipmentStatusses = new ObservableDictionary<IPublishesModuleStatusChangedEvents, ModuleStatus>();

            if (systemState != null)
            {
                // The system state manager is not one of the peripherals, so it is subscribed on
                // its own with the same handler.
                systemState.EquipmentStatusChanged += PeripheralThatPublishesEquipmentStatusChangedEvents_EquipmentStatusChanged;
            }

            foreach (var peripheral in peripherals)
            {
                var peripheralThatPublishesEquipmentStatusChangedEvents = peripheral as IPublishesModuleStatusChangedEvents;

                if (peripheralThatPublishesEquipmentStatusChangedEvents != null)
                {
                    peripheralThatPublishesEquipmentStatusChangedEvents.EquipmentStatusChanged += PeripheralThatPublishesEquipmentStatusChangedEvents_EquipmentStatusChanged;
                    // The state is set to idle only after the handler is attached, so any status
                    // event raised by that call is already captured.
                    peripheralThatPublishesEquipmentStatusChangedEvents.SetStateIdle();
                }
            }
        }

        /// <summary>
        /// Logs the change on the thread that raised it, then updates the dictionary on the
        /// window's dispatcher. The dictionary is keyed by the sender, so each publisher keeps only
        /// its latest status and a new event overwrites the old one.
        /// </summary>
        private void PeripheralThatPublishesEquipmentStatusChangedEvents_EquipmentStatusChanged(object sender, ModuleStatusChangedEventArgs e)
        {
            Utils45.LogFunctionCall(string.Format("{0}: {1}", e.Name, e.EquipmentStatus.State), GetType());
            Dispatcher.BeginInvoke(new Action(() =>
                                       {
                                           var publishesModuleStatusChangedEvents = sender as IPublishesModuleStatusChangedEvents;
                                           Debug.Assert(publishesModuleStatusChangedEvents != null, "publishesModuleStatusChangedEvents != null");
                                           EquipmentStatusses[publishesModuleStatusChangedEvents] = e.EquipmentStatus;
                                       }));
        }

        /// <summary>
        /// Initialises the peripherals in sequence, skipping null entries. After a successful
        /// Initialize, a peripheral that consumes calibration properties gets them from this
        /// window. A peripheral that throws is reported and the loop moves on to the next one.
        /// </summary>
        private void InitializePeripherals(IEnumerable<IPeripheral> peripherals, CancellationToken cancellationToken)
        {
            if (peripherals == null)
            {
                return;
            }

            foreach (var peripheral in peripherals)
            {
                if (peripheral == null)
                {
                    continue;
                }

                // The cancellation check sits outside the try, so a cancellation ends the whole
                // loop and leaves the method instead of being handled as a per-peripheral error.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    Utils.ReportProgress("Initializing '" + peripheral.GetType().Name + "'");

                    peripheral.Initialize(cancellationToken);

                    var consumer = peripheral as ICalibrationPropertiesConsumer;

                    if (consumer != null)
                    {
                        consumer.SetCalibrationProperties(this);
                    }
                }
                catch (DllNotFoundException ex)
                {
                    // A missing native DLL is reported as an installation error, so the user sees
                    // it as a setup problem and not as a generic fault.
                    Utils.ReportError(new CondorSigmaException("Installation error", ApplicationErrors.InstallationError, ex));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        private void ShowRealTimeForceGraph()
        {
            // The graph is built only when the setting allows it; otherwise the placeholder is
            // left as it is.
            if (Properties.Settings.Default.showRealTimeForceGraph)
            {
                try
                {
                    var rtg = new RealTimeGraph(Tester, GraphEngine);

                    // The second argument is true when the window is at least 1450 wide. For
                    // example, a width of 1440 passes false and a width of 1920 passes true.
                    placeHolderRealTimeGraph.Content = rtg.GetRealTimeGraph(54, !(ActualWidth < 1450));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// When the host's last message changes, the real-time graph placeholder is replaced with
        /// that message and a Confirm button. The message text is read on the calling thread, and
        /// the panel is built through the dispatcher action.
        /// </summary>
        private void propChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastMessageFromHost")
            {
                // ReSharper disable PossibleNullReferenceException
                var msg = _secsGemFablinkServiceUi.SecsGemImplUsingFabLink.LastMessageFromHost;
                TaskServices.PerformInvokeDispatcherAction(() =>
                                                               {
                                                                   var stackPanel = new StackPanel();
                                                                   stackPanel.Orientation = Orientation.Vertical;
                                                                   var textBlock = new TextBlock();
                                                                   textBlock.Text = msg;
                                                                   textBlock.FontSize = 20;
                                                                   var okBtn = new Button();
                                                                   okBtn.Content = "Confirm";
                                                                   okBtn.FontSize = 18;
                                                                   okBtn.Width = 100;
                                                                   okBtn.Click += ConfirmTerminalMessageBtn_Click;
                                                                   stackPanel.Children.Add(textBlock);
                                                                   stackPanel.Children.Add(okBtn);

                                                                   var viewBox = placeHolderRealTimeGraph.Parent as Viewbox;
                                                                   // Uniform stretch keeps the message panel in
                                                                   // proportion inside the view box.
                                                                   // ConfirmTerminalMessageBtn_Click sets the stretch
                                                                   // back to Fill when it puts the graph back.
                                                                   viewBox.Stretch = Stretch.Uniform;
                                                                   placeHolderRealTimeGraph.Content = stackPanel;
                                                               }, "propChangedHandler", true);
            }
        }

        /// <summary>
        /// Dismisses a host message by setting the view box back to Fill and rebuilding the graph,
        /// which replaces the message panel only when the graph setting is on.
        /// </summary>
        private void ConfirmTerminalMessageBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewBox = placeHolderRealTimeGraph.Parent as Viewbox;
            viewBox.Stretch = Stretch.Fill;
            ShowRealTimeForceGraph();
        }

        /// <summary>
        /// Returns false without asking the tester in three cases: there is no tester, the tester
        /// keeps message boxes to a minimum, or another instance of the application is running
        /// while killing other instances is enabled. Only otherwise does the tester's own parking
        /// check decide.
        /// </summary>
        private bool MakesSenseToAskForParking()
        {
            if (Tester == null)
            {
                return false;
            }

            if (Tester.MinimizeMessageBoxes)
            {
                return false;
            }

            if (Properties.Settings.Default.KillOtherInstances && UtilsProcesses.IsAnotherInstanceOfThisApplicationRunning())
            {
                return false;
            }

            return Tester.ParkingMakesSense();
        }

        /// <summary>
        /// Each window is closed in its own try, so a window that fails to close is reported and
        /// the remaining windows are still closed.
        /// </summary>
        private void CloseAllChildWindows()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window != this)
                {
                    try
                    {
                        window.Close();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the state for an unreachable database, in which only Create and Connection
        /// settings are visible, and then widens it. A reachable database hides Create and shows
        /// Delete, Backup and Restore. Within that, a current schema shows Populate only if the
        /// database is still empty, while an outdated schema shows Update instead.
        /// </summary>
        private void SetDatabaseButtons()
        {
            buttonCreateDatabase.Visibility = Visibility.Visible;
            buttonPopulateDatabase.Visibility = Visibility.Collapsed;
            buttonDeleteDatabase.Visibility = Visibility.Collapsed;
            buttonUpdateDatabase.Visibility = Visibility.Collapsed;
            buttonBackupDatabase.Visibility = Visibility.Collapsed;
            buttonRestoreDatabase.Visibility = Visibility.Collapsed;
            buttonDatabaseConnectionSettings.Visibility = Visibility.Visible;

            try
            {
                // ReSharper disable once PossibleNullReferenceException
                if (_repository != null && _repository.CheckIfAvailable())
                {
                    buttonCreateDatabase.Visibility = Visibility.Collapsed;
                    buttonDeleteDatabase.Visibility = Visibility.Visible;
                    buttonBackupDatabase.Visibility = Visibility.Visible;
                    buttonRestoreDatabase.Visibility = Visibility.Visible;

                    if (_repository.CheckVersion())
                    {
                        if (!_repository.HasBeenPopulated())
                        {
                            buttonPopulateDatabase.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        buttonUpdateDatabase.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (EntityException ex)
            {
                Utils.ReportError(new CollectedDatabaseFunctionsException("SQL Server may not yet have been installed", ApplicationErrorsDb.DatabaseConnectionFailed, ex));
            }
            catch (System.Data.EntityException ex)
            {
                Utils.ReportError(new CollectedDatabaseFunctionsException("SQL Server may not yet have been installed (2)", ApplicationErrorsDb.DatabaseConnectionFailed, ex));
            }
        }

        private void SetTitle()
        {
            var entryAssembly = Assembly.GetEntryAssembly();

            var sb = new StringBuilder();

            sb.AppendFormat("Condor Sigma {0}", entryAssembly?.GetName().Version);

            if (User != null)
            {
                sb.AppendFormat(" [{0}]", User.Name);
            }

            var selectedMethod = MachineParameters?.CurrentlySelectedMethod;

            if (selectedMethod != null)
            {
                sb.AppendFormat(" - {0}", selectedMethod.Name);
            }

            var lockdown = Tester?.Lockdown;

            // The lockdown message is appended in parentheses only when lockdown is in effect, the
            // due date should be shown in the title, and a message exists.
            if (lockdown != null)
            {
                if (lockdown.LockdownEffective)
                {
                    if (lockdown.IndicateDueDateInTitle)
                    {
                        if (lockdown.LockdownMessage != null)
                        {
                            sb.AppendFormat(" ({0})", lockdown.LockdownMessage);
                        }
                    }
                }
            }

            this.QueueInvoke(() =>
                                 {
                                     try
                                     {
                                         Title = sb.ToString();
                                     }
                                     catch (Exception ex)
                                     {
                                         ex.HandleException();
                                     }
                                 });
        }

        /// <summary>
        /// Builds a tree with a "PC" root that is expanded on return. Under it go the tester's
        /// overview (only when connected), a data export node, the peripheral overviews with
        /// tweezers grouped into their own node, and the repository overview. A failure in one
        /// export, peripheral or the repository is reported without stopping the rest of the tree.
        /// </summary>
        private UIElement GetOverview()
        {
            var oview = new TreeView();

            var pc = new TreeViewItem {Header = "PC"};
            oview.Items.Add(pc);

            if (Tester != null &&
                Tester.IsConnected)
            {
                pc.Items.Add(Tester.GetOverView(this));
            }

            var dep = new TreeViewItem {Header = "Data export possibilities"};

            // The data export node is added to the tree even when empty; the "Advanced automatic
            // exports" child is added only when the export list has entries.
            if (ExportTypesList != null &&
                ExportTypesList.Count > 0)
            {
                var dea = new TreeViewItem {Header = "Advanced automatic exports"};

                foreach (var dataExport in ExportTypesList)
                {
                    try
                    {
                        var useOv = dataExport as ISupportsGetOverView;

                        if (useOv != null)
                        {
                            var e = useOv.GetOverView(this);

                            if (e != null)
                            {
                                dea.Items.Add(e);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(new CondorSigmaException(string.Format("Error retrieving overview of '{0}'", dataExport), ApplicationErrors.FUR_ExportOverViewRetrievalImpossible,
                                                                       ex), false);
                    }
                }

                dep.Items.Add(dea);
            }

            pc.Items.Add(dep);

            var tweezersItem = new TreeViewItem {Header = "Tweezers"};

            var peripherals = Peripherals;

            if (peripherals != null)
            {
                foreach (var peripheral in peripherals)
                {
                    if (peripheral != null)
                    {
                        try
                        {
                            var uiElement = peripheral.GetOverView(this);

                            // Tweezers are collected under a separate node, which is added further
                            // down only when it holds at least one entry.
                            if (peripheral is ITweezer)
                            {
                                tweezersItem.Items.Add(uiElement);
                            }
                            else
                            {
                                pc.Items.Add(uiElement);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }
            }

            if (tweezersItem.Items.Count > 0)
            {
                pc.Items.Add(tweezersItem);
            }

            if (_repository != null)
            {
                try
                {
                    pc.Items.Add(_repository.GetOverView(this));
                }
                catch (System.Data.EntityException ex)
                {
                    Utils.ReportError(new CollectedDatabaseFunctionsException("Database problem", ApplicationErrorsDb.CommandCommunicationFailed, ex));
                }
                catch (Exception ex)
                {
                    Utils.HandleExpectedException(ex, false, false);
                }
            }

            pc.IsExpanded = true;

            return oview;
        }

        /// <summary>
        /// Applies the current user's unit settings to the active sensor assembly and the user's
        /// culture, syncs them to the repository, and asks the tester state view to redraw its
        /// units. Nothing happens when there is no user or the user has no unit settings.
        /// </summary>
        private void SetUserUnits()
        {
            var user = MachineParameters.CurrentUser;

            if (user != null)
            {
                var userUnitSettings = user.UserUnitSettings;

                if (userUnitSettings != null)
                {
                    if (Tester != null)
                    {
                        userUnitSettings.ActivateUnitSettings(Tester.CurrentlyActiveSensorAssembly, user.Culture, true);
                    }

                    if (_repository != null)
                    {
                        try
                        {
                            _repository.SyncUserUnits(user);
                        }
                        catch (DatabaseShouldBeUpgradedException ex)
                        {
                            Utils.HandleExpectedException(ex, false, false);
                        }
                    }

                    this.QueueInvoke(() =>
                                         {
                                             try
                                             {
                                                 // Only a state view that implements the
                                                 // unit-preference interface is told to reapply
                                                 // units; any other content is left alone.
                                                 var areUnitsUserPreferencesDependent = placeHolderTesterState.Content as IHasUnitsThatDependOnUserPreferences;

                                                 if (areUnitsUserPreferencesDependent != null)
                                                 {
                                                     areUnitsUserPreferencesDependent.ApplyUserUnits();
                                                 }
                                             }
                                             catch (Exception ex)
                                             {
                                                 ex.HandleException();
                                             }
                                         });
                }
            }
        }

        /// <summary>
        /// Hides all software authorisations first and applies that state to the UI, so a user who
        /// matches none of the cases below is left with everything hidden. A WELRORA user gets the
        /// default set. Any other user gets the rights of their database group.
        /// </summary>
        private void SetUserAuthorizations()
        {
            var user = MachineParameters.CurrentUser;
            SoftwareAuthorisations.HideSoftwareAuthorisations();
            SetUiElementsWithAuthorizations(SoftwareAuthorisations.Authorisations);

            if (user != null)
            {
                if (user.IsWELRORAUser)
                {
                    // WELRORA users get the default authorisations and keep their own operator
                    // level.
                    SoftwareAuthorisations.ResetSoftwareAuthorisations();
                    SetUiElementsWithAuthorizations(SoftwareAuthorisations.Authorisations);

                    SoftwareAuthorisations.Level = user.OperatorLevel;

                    FirstLoadOfTestScreen();
                }
                else if (_repository?.TryGetUserFromUserName(user.Name) is USER_Users databaseUser) // getting user from name, because user from the repository might be a newer copy (e.g. logged in by remote)
                {
                    if (databaseUser.USER_UserGroupNr.HasValue &&
                        _repository.TryGetUserGroupFromGroupNr(databaseUser.USER_UserGroupNr.Value) is UGRP_UserGroups assignedUserGroup)
                    {
                        var authorization = _repository.GetUserGroupAuthorisations(assignedUserGroup);

                        if (authorization != null)
                        {
                            SoftwareAuthorisations.SyncSoftwareAuthorisationsWithGroupAuthorisations(authorization);
                        }
                        else
                        {
                            // A group with no stored authorisations gets the defaults, which are
                            // also written back to the group, so the next lookup finds them. In
                            // that case the user's operator level is left unchanged, because it is
                            // taken from the group only when stored authorisations exist.
                            SoftwareAuthorisations.ResetSoftwareAuthorisations();
                            _repository.SetUserGroupAuthorisations(assignedUserGroup, SoftwareAuthorisations);
                        }

                        if (authorization != null)
                        {
                            user.OperatorLevel = authorization.Level;
                        }

                        SetUiElementsWithAuthorizations(SoftwareAuthorisations.Authorisations);
                        FirstLoadOfTestScreen();
                    }
                }
                // With a user, sub-info tab index 5 is selected. Without a user, the main menu
                // moves to index 5 and the sub-info tab control has no selection (-1).
                TabcontrolSubInfo.SelectedIndex = 5;
            }
            else
            {
                MainTabControlMenu.SelectedIndex = 5;
                TabcontrolSubInfo.SelectedIndex = -1;
            }
        }
    }
}
