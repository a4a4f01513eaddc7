/*
 * Sets up the tester and the SPC database for the main window, and collects the user-rights
 * catalogue that decides which screens and controls each user may use. InitializeTester creates
 * the tester through the object factory, injects the factory and the machine parameters into it,
 * and hooks its setup-changed event. ReconnectDatabaseAndResetApplication repeats those
 * injections, rebuilds the SPC model around a fresh repository and then clears and refreshes the
 * window's screens. VerifyDatabaseConnection produces an error text that EditConnectionString can
 * show in its dialog, and saving that dialog restarts the application.
 * QueryUserControlsforUserRights merges the window's own authorisations with those of other user
 * controls and replaces the contents of SoftwareAuthorisations with the result. Most failures go
 * to Utils.HandleException and are not rethrown, so callers carry on with whatever was set up
 * before the failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Configuration.Internal;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DialogServiceProvider;
using WELRORA.ApplicationService.Models;
using WELRORA.AutomationDataService;
using WELRORA.AutoFocusService;
using WELRORA.Autograding;
using WELRORA.BarCodeDataCodeService;
using WELRORA.BaseClasses;
using WELRORA.CameraManagementService;
using WELRORA.CondorSigma.Properties;
using WELRORA.PluggableDeviceFactory;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using WELRORA.CondorSigma.Services;
using WELRORA.CondorSigma.Views;
using WELRORA.CoreCondorSigma;
using WELRORA.Keyence.TouchdownPositionSensor;
using WELRORA.LeadframeLoadingAlgorithmService;
using WELRORA.MapToFieldNamesService;
using WELRORA.MoveApi;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MainExceptionHandler;
using WELRORA.NuGet.MainLogger;
using WELRORA.NuGet.SerializationService;
using WELRORA.QueryModel;
using WELRORA.RecipeExecutionEngine;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService;
using WELRORA.ToolInspection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Timer = System.Threading.Timer;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using WELRORA.Mock.DigitalIo;
using WELRORA.Mock.BarcodeScanner;
using WELRORA.Mock.Stacklight;
using WELRORA.Mock.Camera;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.SPCDatabase.Views;

#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
#pragma warning restore CS1573 // Parameter has no matching param tag in the XML comment (but other parameters do)

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : IDisposable, IUserRightsEvaluator, IMefCompositionRoot,
                                                IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication
    {
        /// <summary>
        /// Returns true only when ApplicationServices has an entry keyed by the enum member's name
        /// and that entry is both enabled and running. When the key is missing, configModel is
        /// null. When the entry exists but is disabled or stopped, configModel is still filled in
        /// even though the result is false.
        /// </summary>
        private bool IsServiceSelected(ServiceIds serviceId, out ApplicationServiceBaseModel configModel)
        {
            return ApplicationConfigModel.ApplicationServices.TryGetValue(serviceId.ToString(), out configModel) && configModel.IsEnabled && configModel.IsRunning;
        }

        /// <summary>
        /// Provides a list of cameras/stage positions which are used for Fiducial recognition Or 
        /// for MetalBarrier.
        /// </summary>
        private IList<IStagePositionWithCamera> GetAvailableUsedComputerVisionCameraList()
        {
            // never call this method too aggressively, because it presumes an interaction with the tester,
            // which might or might not be successful.
            Utils45.LogFunctionCall(this);

            // The list is created outside the try, so entries added before a failure are still
            // returned. If the tester call itself throws, the result is an empty list rather than
            // null.
            List<IStagePositionWithCamera> availableElements = new List<IStagePositionWithCamera>();

            try
            {
                // Entries that are null or have no camera are skipped, so every mapping built
                // below can call Camera.GetSerialNumber without a null check on the camera.
                var cachedUsedComputerVisionCameras = Tester.GetAllCamerasUsedForComputerVision()
                                                            .Where(c => c != null && c.Camera != null);
                foreach (var cachedUsedComputerVisionCamera in cachedUsedComputerVisionCameras)
                {
                    // Each mapping reads the serial number from the live camera at this point and
                    // is flagged UsedForComputerVision. If that read throws, the loop stops, and
                    // only the cameras mapped before it are returned.
                    availableElements.Add(new CameraToStagePositionMapping
                    {
                        Camera = cachedUsedComputerVisionCamera.Camera,
                        CameraSerialNumber = cachedUsedComputerVisionCamera.Camera.GetSerialNumber(),
                        StagePosition = cachedUsedComputerVisionCamera.stagePosition,
                        UsedForComputerVision = true
                    });
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }

            return availableElements;
        }

        /// <summary>
        /// Must run before AddPeripheralsWithMultipleInstances: Add does not check for entries
        /// already present, so re-adding without this removal would list every tweezer twice.
        /// </summary>
        private void RemovePeripheralsWithMultipleInstances()
        {
            if (Peripherals != null)
                Peripherals.RemoveAll(p => p is ITweezer);
        }

        /// <summary>
        /// Only tweezers that also implement IPeripheral are added. Any other entry in _tweezers is
        /// passed over without a message.
        /// </summary>
        private void AddPeripheralsWithMultipleInstances()
        {
            if (_tweezers != null)
                foreach (var peripheral in _tweezers)
                {
                    var asPeripheral = peripheral as IPeripheral;

                    if (asPeripheral != null)
                        Peripherals.Add(asPeripheral);
                }
        }

        /// <summary>
        /// Hands each service to MachineParameters through its Inject overloads. Evaluator is
        /// injected before the export types below receive it through InjectEvaluator, and
        /// MethodTypesList is deduplicated before the cached list is built from it.
        /// </summary>
        private void InjectInjectablesInMachineParameters()
        {
            MachineParameters.Inject(_lookupRecipeNameService);
            MachineParameters.Inject(_barcodeScanner);

            MachineParameters.Inject(DynamicCalibrationEvaluator);

            MachineParameters.Inject(LookupMethodNameService);

            MachineParameters.Inject(Evaluator);
            MachineParameters.Inject(ExternalInputTrigger);
            MachineParameters.Inject(PostMeasurementAction);

            if (MethodTypesList != null)
            {
                // Distinct uses the default equality of the method types, so repeated
                // registrations of the same instance collapse to one. Reassigning the property
                // means later readers, including GetCachedMethodTypesPlusAll below, see the
                // deduplicated list.
                MethodTypesList = MethodTypesList.Distinct().ToList();

                MachineParameters.Inject(MethodTypesList);
            }

            try
            {
                if (ExportTypesList != null)
                {
                    MachineParameters.Inject(ExportTypesList);

                    // Each export type is initialised and then given the evaluator. A failure in
                    // one is handled inside the loop, so the remaining export types are still set
                    // up.
                    foreach (ISPCDataExport spcDataExportType in ExportTypesList)
                    {
                        try
                        {
                            spcDataExportType.Init();
                            spcDataExportType.InjectEvaluator(Evaluator);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            MachineParameters.Inject(MethodTypesCache.GetCachedMethodTypesPlusAll(MethodTypesList));
            MachineParameters.Inject(_waferLoader);

            MachineParameters.Inject(GraphEngine);
        }

#pragma warning disable CA1502
        /// <summary>
        /// Every exception other than ApplicationAlreadyRunningException escapes this method to the
        /// caller.
        /// </summary>
        private void InitializeTester()
        {
            Trace.WriteLine("@@@ InitializeTester");
            try
            {
                // A ManagementException here leaves _pluggableDeviceFactory unassigned while
                // tester creation below still goes ahead, without registering the tester with
                // the factory.
                _pluggableDeviceFactory = new PluggableDeviceFactory.PluggableDeviceFactory();
            }
            catch (ManagementException ex)
            {
                // The WMI failure is wrapped with the WMIMightBeCorrupt error code, keeping the
                // original as inner exception. It is reported without rethrowing, so tester
                // creation still runs.
                Utils.HandleException(new CondorSigmaException("WMI might be corrupt (See https://stackoverflow.com/questions/6918265/c-sharp-invalid-class-in-a-simple-wmi-query)",
                    ApplicationErrors.WMIMightBeCorrupt, ex), false);
            }

            try
            {
                var objectFactory = _objectFactory;
                if (objectFactory != null)
                {
                    // The tester is created from its fully qualified type name. TestAlreadyRunning
                    // is called before anything is injected: when it throws, the injections, the
                    // event hook and the USB registration are all skipped, while Tester stays
                    // assigned.
                    Tester = objectFactory.CreateTester("WELRORA.CoreCondorSigma.CoreCondorSigma");
                    Tester.TestAlreadyRunning();
                    // Declaring the local with the interface type makes the compiler pick the
                    // Inject(IObjectFactory) overload. The machine parameters line below does the
                    // same for IMachineParameters.
                    IObjectFactory objectFactoryToInject = objectFactory;
                    Tester.Inject(objectFactoryToInject);
                    IMachineParameters machineParameters = this.MachineParameters;
                    Tester.Inject(machineParameters);
                    var asPluggableTester = Tester as IPluggableDevice;

                    if (asPluggableTester != null)
                    {
                        // Unsubscribing first keeps a single handler attached if the tester is
                        // initialised more than once, so PluggableTester_SetupChanged does not run
                        // twice per event.
                        asPluggableTester.SetupChanged -= PluggableTester_SetupChanged;
                        asPluggableTester.SetupChanged += PluggableTester_SetupChanged;
                    }

                    if (_pluggableDeviceFactory != null)
                        _pluggableDeviceFactory.RegisterUsbDevice(asPluggableTester);
                }
                else
                {
                    Trace.WriteLine("@@@ objectFactory == null");
                }
            }
            catch (ApplicationAlreadyRunningException e)
            {
                // The already-running case is treated as expected: it is logged, the user sees a
                // message box, and the method returns normally.
                Utils.HandleExpectedException(e, true, false);
                Utils.MessageBoxImpl.MessageBoxShow(null, WELRORA.CondorSigma.Resources.The_application_is_already_running, 
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
            }
        }
        /// <summary>
        /// Verifies <see cref="Repository"/> is connected to the current database used by the Condor machineDatabase
        /// </summary>
        private bool VerifyDatabaseConnection(out string errorMessage)
        {
            // Any query serves as a connectivity probe. Reading the database version needs a
            // working connection, and a successful call returns true with a null message.
            try
            {
                _repository.GetDatabaseVersionNumber();
                errorMessage = null;
                return true;
            }
            catch (EntityException ex)
            {
                // When Entity Framework wraps a SqlException, the inner message is used instead,
                // because it carries the text produced on the server side.
                SqlException sqlException = ex.InnerException as SqlException;
                if (sqlException != null)
                {
                    // use the underlying SQL exception message, which contains the info we need and which is generated by our own sp.
                    errorMessage = sqlException.Message;
                }
                else
                {
                    errorMessage = ex.Message;
                }

                return false;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Shows graphical window allowing for a database's connection string to be modified
        /// </summary>
        private void EditConnectionString(string errorMessage = null)
        {
            // Reads the SPCDatabaseEntities entry of the application's own config file. If that
            // entry is missing, the indexer yields null, the ConnectionString read throws, and the
            // catch below handles it without opening the dialog.
            try
            {
                // open the config of the application, and look for the entityFramework configuration node, using the only connection string name we know
                var exeConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConnectionStringsSection connectionStringSection = (ConnectionStringsSection)exeConfiguration.GetSection("connectionStrings");
                string oldConnectionString = connectionStringSection.ConnectionStrings["SPCDatabaseEntities"].ConnectionString;
      

                // show the window
                Window connectionStringEditor = new ViewWindowEditConnectionString(new ViewModelEditConnectionString(errorMessage));
                // Setting Owner ties the modal dialog to the main window, so it stays in front of
                // it while open.
                connectionStringEditor.Owner = this;
                bool? result = connectionStringEditor.ShowDialog();
                // Only an explicit true result restarts the application. Cancelling or closing the
                // dialog (false or null) leaves the running application as it was.
                if (result == true)
                    RestartApplication();
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }

        }

        /// <summary>
        /// Connects to a database, but doesn't do anything yet with the received data (e.g. load the received data into controls), this is still done in <see cref="Init"/>
        /// </summary>
        private void ReconnectDatabaseAndResetApplication()
        {
            // The factory is read once into a local. When it is null, nothing is reconnected or
            // reset.
            IObjectFactory objectFactory = _objectFactory;
            if (objectFactory != null)
            {
                Tester.Inject(objectFactory);
                IMachineParameters machineParameters = this.MachineParameters;
                Tester.Inject(machineParameters);
                // GetRepository runs before SPCModel.Set because the SPC model receives
                // _repository, and the machine parameters object is passed for several of its
                // roles.
                GetRepository();
                WELRORA.SPCModel.SPCModel.Set(Tester, this.MachineParameters, this.MachineParameters, MachineParameters, _repository, this.MachineParameters, new GradingWindowServices(), new SPCWarningWindowServices());

                // The screen resets run inside a single try. If one step throws, the steps after
                // it are skipped, but the exception does not escape the invoked delegate.
                this.Invoke(() =>
                {
                    Utils45.LogStartBackgroundTask(this);

                    try
                    {
                        // Placeholders are emptied before the title, overview and database buttons
                        // are refreshed, so no screen bound to the previous database remains
                        // hosted.
                        ResetPlaceholders();
                        SetTitle();
                        RefreshOverView();
                        SetDatabaseButtons();
                        placeHolderSoftwareSettings.BringIntoView();
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                });
            }
        }

        /// <summary>
        /// Every placeholder's Content is set to null, detaching the screen it hosted. Whatever
        /// shows a screen again has to fill the placeholder afresh.
        /// </summary>
        private void ResetPlaceholders()
        {
            //settings screens
            groupSoftwareSettings.Content = null;
            placeHolderUsersScreen.Content = null;
            placeHolderUserGroupsScreen.Content = null;

            //setup screens (they will be collapsed when user has no rights on the machine and software)
            placeHolderTesterSetup.Content = null;
            placeHolderMUSetup.Content = null;
            placeHolderCalibration.Content = null;
            placeHolderGRRscreen.Content = null;
            //SPC setup screens (they will we collapsed when user has no rights on SPC Setup panel)
            placeHolderResultcodeGroup.Content = null;
            placeHolderMethodGroups.Content = null;
            placeholderMethods.Content = null;
            placeholderForms.Content = null;
            placeholderSPCDataExport.Content = null;
            //SPC screens (they will be collapsed when user has no rights on SPC panel)
            placeHolderTestScreen.Content = null;
            placeholderQueryScreen.Content = null;
            //Automation tab control ( will be collapsed when user has no rights to view the tab)
            placeHolderAutomation.Content = null;
            placeHolderAutomationUnderRemoteControl.Content = null;
            //multiple instances screens
            placeHolderInfoTester.Content = null;

            placeHolderOptionalFeatures.Content = null;

            //services
            placeHolderServiceScreen.Content = null;
        }

        /// <summary>
        /// Example: nrOfNewErrors = 3 with isWelroraUser = true gives true. A count of 0 gives
        /// false whatever the flag. Any non-zero count, even a negative one, counts as new errors.
        /// </summary>
        private static bool EvaluateShowErrorInfoIcon(int nrOfNewErrors, bool isWelroraUser)
        {
            // Non-short-circuit '&' evaluates both operands, but with bools the result matches
            // '&&': true only for a Welrora user with at least one new error.
            if (nrOfNewErrors != 0 & isWelroraUser)
            {
                return true;
            }
            return false;

        }


#pragma warning restore CA1502

        /// <summary>
        /// StoreConfiguration runs on a long-running task on the default scheduler, so the thread
        /// raising the event is not blocked. Exceptions are handled inside the task, so the task
        /// itself does not end faulted, and it cannot be cancelled.
        /// </summary>
        private void PeripheralWithExternallyStoredConfiguration_SaveConfigurationRequested(object sender, SaveConfigurationRequestEventArgs a)
        {
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask((string)null, "PeripheralWithExternallyStoredConfiguration_SaveConfigurationRequested");
                try
                {
                    Tester.StoreConfiguration();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Builds a text dump of the current settings, one per line. Each name is left-aligned and
        /// padded to 51 characters: "ExportSPC" has 9 characters, so 42 spaces follow it before ":
        /// True".
        /// </summary>
        private static string GetAppConfig()
        {
            Settings settings = Settings.Default;

            // When this startup option is on, a resolvable error is reported. Its resolve action
            // switches the option off in Settings.Default and returns true to mark it resolved.
            // The dump below still shows the value read into settings.
            if (settings.StartupAsWelroraUser)
            {
                Utils.ReportError(new ResolvableException("The 'startup as welrora user' option is enabled",
                    ResolvableExceptionErrors.StartupAsWelroraUser, _ =>
                    {
                        Settings.Default.StartupAsWelroraUser = false;
                        return true;
                    }));
            }

            // String-valued settings are wrapped in single quotes, so an empty value shows as ''
            // rather than as nothing after the colon.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ExportSPC", settings.ExportSPC));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "AutomationTestTimeout", settings.AutomationTestTimeout));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ForceLogin", settings.ForceLogin));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "showRealTimeForceGraph", settings.showRealTimeForceGraph));
            // An empty line separates the first group of settings from the rest of the dump.
            strBuilder.AppendLine("");
            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "LastBackupDirectory", settings.LastBackupDirectory));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "LogThreadStates", settings.LogThreadStates));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "StartupAsWelroraUser", settings.StartupAsWelroraUser));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "EnableMethodGroups", settings.EnableMethodGroups));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "Nrofrecords", settings.Nrofrecords));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "LimitNrofrecords", settings.LimitNrofrecords));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "TakePictureOfAllMeasurements", settings.TakePictureOfAllMeasurements));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "TakePictureOfFailedMeasurements", settings.TakePictureOfFailedMeasurements));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "RecordVideoOfEachTest", settings.RecordVideoOfEachTest));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "CompressMeasurementFiles", settings.CompressMeasurementFiles));

            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "LastAutomationSelected", settings.LastAutomationSelected));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "DisableFilterMethodsOnSensor", settings.DisableFilterMethodsOnSensor));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "FormSelectsMethod", settings.FormSelectsMethod));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ActivateUnitTest", settings.ActivateUnitTest));

            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "MeasurementsReportName", settings.MeasurementsReportName));
            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "CalibrationReportName", settings.CalibrationReportName));
            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "GRRReportName", settings.GRRReportName));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "BreakValueExternalTrigger", settings.BreakValueExternalTrigger));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "EnableExternalTrigger", settings.EnableExternalTrigger));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ResetErrorMessagesOnStatusBar", settings.ResetErrorMessagesOnStatusBar));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "KillOtherInstances", settings.KillOtherInstances));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ShowAxisChoiceForHysteresisGraph", settings.ShowAxisChoiceForHysteresisGraph));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "PressingTestButtonWhileTestingImpliesAbort", settings.showRealTimeForceGraph));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "LimitNrSamples", settings.LimitNrSamples));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "NrSamples", settings.NrSamples));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "IsPictureFormatPng", settings.IsPictureFormatPng));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "JpegQuality", settings.JpegQuality));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ReverseXForRelativeMoves", settings.ReverseXForRelativeMoves));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ReverseYForRelativeMoves", settings.ReverseYForRelativeMoves));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "QuickGrading", settings.QuickGrading));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "AlwaysRetainLatestFormEntries", settings.AlwaysRetainLatestFormEntries));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "WhileRunningAutomationUpdateGraphs", settings.WhileRunningAutomationUpdateGraphs));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "WhileRunningAutomationMonitorFiducialRecognition", settings.WhileRunningAutomationMonitorFiducialRecognition));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "ContinueRepetitionTestWhenAborted", settings.ContinueRepetitionTestWhenAborted));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "FilterOnUserGroup", settings.FilterOnUserGroup));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "QueryMaxRecords", settings.QueryMaxRecords));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "JpegQuality", settings.JpegQuality));
            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "IsPictureFormatPng", settings.IsPictureFormatPng));

            strBuilder.AppendLine(string.Format("{0,-51}: '{1}'", "SelectedAlgorithmToDetermineConcentricityCorrectionParameter", settings.SelectedAlgorithmToDetermineConcentricityCorrectionParameter));

            strBuilder.AppendLine(string.Format("{0,-51}: {1}", "WarningPixelClockReductionHasBeenDisplayed", settings.WarningPixelClockReductionHasBeenDisplayed));

            // The returned text ends with a line break, because every entry is written with
            // AppendLine.
            return strBuilder.ToString();
        }

        /// <summary>
        /// The full list is gathered before ClearAuthorisations runs. If gathering throws, the
        /// previous authorisations stay in place instead of being left empty.
        /// </summary>
        private void QueryUserControlsforUserRights()
        {
            Utils45.LogFunctionCall(this);
            List<UIAuthorisation> uiAuthorisations = GetAllUiElementsWithAthorizations();
            SoftwareAuthorisations.ClearAuthorisations();
            SoftwareAuthorisations.AddUserControlAuthorisations(uiAuthorisations);
        }

        /// <summary>
        /// Starts from the window's own authorisations and appends those of each user control. A
        /// control that throws is handled and skipped, and no duplicates are removed.
        /// </summary>
        private List<UIAuthorisation> GetAllUiElementsWithAthorizations()
        {
            List<UIAuthorisation> uiElementAuthorisations = GetUIElementsWithAuthorizations();
            
            foreach (var userControlWithAuthorisations in GetUserControlsWithAuthorisations())
            {
                try
                {
                    uiElementAuthorisations.AddRange(userControlWithAuthorisations.GetUIElementsWithAuthorizations());
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            }

            return uiElementAuthorisations;
        }
        
        /// <summary>
        /// Returns all <see cref="IUserControlWithAuthorisations"/> found in placeholders, as well as one off <see cref="IUserControlWithAuthorisations"/>.
        /// </summary>
        private List<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations()
        {
            // New instances of the automation control and the grading window are created on each
            // call, only to ask them for their authorisations.
            var userControlsWithAuthorisations = new List<IUserControlWithAuthorisations>();

            // Add all userControlsWithAuthorisations
            userControlsWithAuthorisations.AddRange(new IUserControlWithAuthorisations[]
            {
                new UserControlAutomation(), //the automation flow tab
                new WindowGrading()
            });

            // Add userControlsWithAuthorisations in PlaceHolders
            if (Tester != null)
                userControlsWithAuthorisations.AddRange(Tester.GetUserControlsWithAuthorisations());

            return userControlsWithAuthorisations;
        }

        /// <summary>
        /// Each entry pairs the control name, the element name, a group caption, the element's type
        /// name and a description. Entries for tabs also pass the tab item that the rights apply
        /// to.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {

            // all uiauthorisations that CondorSigma exposes
            var ui = new List<UIAuthorisation>
            {
                new UIAuthorisation(ControlName, mainmenuSettings.Name, WELRORA.CondorSigma.Resources.MainMenuControlName, mainmenuSettings.GetType().Name, WELRORA.CondorSigma.Resources.Software_and_User_settings, MainTabitemSoftware),
                new UIAuthorisation(ControlName, mainmenuTestSettings.Name, WELRORA.CondorSigma.Resources.MainMenuControlName, mainmenuTestSettings.GetType().Name, WELRORA.CondorSigma.Resources.Tester_and_measurement_unit_settings, MainTabitemTester),
                new UIAuthorisation(ControlName, mainmenuSPCSettings.Name, WELRORA.CondorSigma.Resources.MainMenuControlName, mainmenuSPCSettings.GetType().Name, WELRORA.CondorSigma.Resources.SPC_settings, MainTabitemPreparetest),
                new UIAuthorisation(ControlName, mainMenuAutomation.Name, WELRORA.CondorSigma.Resources.MainMenuControlName, mainMenuAutomation.GetType().Name, WELRORA.CondorSigma.Resources.Automation, MainTabitemAutomation),
                
                new UIAuthorisation(ControlName, placeHolderSoftwareSettings.Name,WELRORA.CondorSigma.Resources.SubMenuSettingsControlName, placeHolderSoftwareSettings.GetType().Name, WELRORA.CondorSigma.Resources.Software_settings, SubTabitemSoftware),
                new UIAuthorisation(ControlName, placeHolderUsersScreen.Name,WELRORA.CondorSigma.Resources.SubMenuSettingsControlName, placeHolderUsersScreen.GetType().Name, WELRORA.CondorSigma.Resources.User_settings, SubTabitemUsers),
                new UIAuthorisation(ControlName, placeHolderUserGroupsScreen.Name,WELRORA.CondorSigma.Resources.SubMenuSettingsControlName, placeHolderUserGroupsScreen.GetType().Name, WELRORA.CondorSigma.Resources.User_group_settings, SubTabitemUserGroups),

                new UIAuthorisation(ControlName, placeHolderTesterSetup.Name,WELRORA.CondorSigma.Resources.SubMenuMachineControlName, placeHolderTesterSetup.GetType().Name, WELRORA.CondorSigma.Resources.Tester_settings, SubTabitemTesters),
                new UIAuthorisation(ControlName, placeHolderMUSetup.Name,WELRORA.CondorSigma.Resources.SubMenuMachineControlName, placeHolderMUSetup.GetType().Name, WELRORA.CondorSigma.Resources.Measurement_unit_settings, SubTabitemMU),
                new UIAuthorisation(ControlName, placeHolderCalibration.Name,WELRORA.CondorSigma.Resources.SubMenuMachineControlName, placeHolderCalibration.GetType().Name, WELRORA.CondorSigma.Resources.Sensor_calibration, SubTabitemCalibration),

                new UIAuthorisation(ControlName, placeHolderGRRscreen.Name,WELRORA.CondorSigma.Resources.SubMenuMachineControlName, placeHolderGRRscreen.GetType().Name, WELRORA.CondorSigma.Resources.Test_GRR_and_query_screen_with_SPC, SubTabitemGRR),

                new UIAuthorisation(ControlName, placeHolderResultcodeGroup.Name,WELRORA.CondorSigma.Resources.SubMenuSPCSettingsControlName, placeHolderResultcodeGroup.GetType().Name, WELRORA.CondorSigma.Resources.Resultcode_groups_and_resultcodes, SubTabitemResultcodes),
                new UIAuthorisation(ControlName, placeHolderMethodGroups.Name,WELRORA.CondorSigma.Resources.SubMenuSPCSettingsControlName, placeHolderMethodGroups.GetType().Name, WELRORA.CondorSigma.Resources.Method_groups, SubTabMethodGroups),
                new UIAuthorisation(ControlName, placeholderMethods.Name,WELRORA.CondorSigma.Resources.SubMenuSPCSettingsControlName, placeholderMethods.GetType().Name, WELRORA.CondorSigma.Resources.Methods_and_method_settings, SubTabitemMethods),
                new UIAuthorisation(ControlName, placeholderForms.Name,WELRORA.CondorSigma.Resources.SubMenuSPCSettingsControlName, placeholderForms.GetType().Name, WELRORA.CondorSigma.Resources.Forms_and_fields, SubTabitemForms),

                new UIAuthorisation(ControlName, placeholderSPCDataExport.Name,WELRORA.CondorSigma.Resources.SubMenuSPCSettingsControlName, placeholderSPCDataExport.GetType().Name, WELRORA.CondorSigma.Resources.Automatic_SPC_export_settings, SubTabitemsSPCExport),

                new UIAuthorisation("UserControlTesterStatus","toolCleaner",WELRORA.CondorSigma.Resources.TesterIO, typeof(Button).Name,WELRORA.CondorSigma.Resources.ToolClean),
                new UIAuthorisation("UserControlTesterStatus","vacuumWaferTable",WELRORA.CondorSigma.Resources.TesterIO, typeof(Button).Name, WELRORA.CondorSigma.Resources.VacuumWaferTable),
                new UIAuthorisation("UserControlTesterStatus","valve1",WELRORA.CondorSigma.Resources.TesterIO, typeof(Button).Name,WELRORA.CondorSigma.Resources.Vacuum1),
                new UIAuthorisation("UserControlTesterStatus","valve2",WELRORA.CondorSigma.Resources.TesterIO, typeof(Button).Name,WELRORA.CondorSigma.Resources.Vacuum2),
                new UIAuthorisation(nameof(UserControlStagePositionStatusbarCamera),"rbSetDefaultCameraForTakingPictures",WELRORA.CondorSigma.Resources.Camera_Selection, typeof(RadioButton).Name,WELRORA.CondorSigma.Resources.Camera_Authorisation),
                
                new UIAuthorisation(ControlName, placeHolderTestScreen.Name,WELRORA.CondorSigma.Resources.SubmenuSPCControlName, placeHolderTestScreen.GetType().Name, WELRORA.CondorSigma.Resources.Test_and_SPC, SubTabitemSPCTest),
                new UIAuthorisation(ControlName, placeholderQueryScreen.Name,WELRORA.CondorSigma.Resources.SubmenuSPCControlName, placeholderQueryScreen.GetType().Name, WELRORA.CondorSigma.Resources.Queries, SubTabitemQuery)
            };

            // Query-screen rights are added only when the query service exists, while the
            // test-screen and method-screen rights from SPCModel are added on every call.
            if (SpcQueryModelService != null)
                ui.AddRange(SpcQueryModelService.GetQueryScreenAuthorisations());

            ui.AddRange(global::WELRORA.SPCModel.SPCModel.GetTestScreenAuthorisations());

            ui.AddRange(global::WELRORA.SPCModel.SPCModel.GetMethodScreenAuthorisations());

            // The method-groups entry is matched by UAName against the placeholder's name. Find
            // returns the first match only, so a single entry is removed.
            if (!MachineParameters.EnableMethodGroups)
            {
                // If method groups are disabled remove them from the user rights tab
                var methodGroupsAuthorisation = ui.Find(a => a.UAName == placeHolderMethodGroups.Name);
                if (methodGroupsAuthorisation != null)
                {
                    ui.Remove(methodGroupsAuthorisation);
                }
            }
            return ui;
        }

        /// <summary>
        /// Selects elements according to <see cref="UIAuthorisation"/>
        /// </summary>
        private void SetUiElementsWithAuthorizations(IEnumerable<UIAuthorisation> uiAuthorizations)
        {
            UIAuthorisation.SetUiElementsWithAuthorizations(this, uiAuthorizations);
        }
    }
}
