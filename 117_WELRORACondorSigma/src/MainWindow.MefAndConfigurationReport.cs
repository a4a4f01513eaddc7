/*
 * Manages the main window's start-up composition of optional modules, its tab and screen
 * switching, device teardown and the XML/HTML configuration report. InitializeMEF reads the fixed
 * and optional assembly lists from the machine configuration. When either list is missing or the
 * application was just updated, it first runs ComposeMEFGraph under a modal wait window; that call
 * writes fresh lists back to the configuration, which are then re-read. The lists feed an
 * aggregate catalog whose container satisfies the imports of this window and of MachineParameters,
 * and the container is then published through Context. GenerateReportFile has ReportConfiguration
 * write the device and error configuration as XML, copies the stylesheet beside the target and
 * applies an XSLT to produce HTML.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using WELRORA.ApplicationService.Models;
using WELRORA.BaseClasses;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma
{
    public sealed partial class MainWindow : Window, IDisposable, IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication, INotifyPropertyChanged
    {
        /// <summary>
        /// With a connected tester, selects sub-tab index 2 and main tab index 3, then shows the
        /// test screen. With no tester, or one that is not connected, it only switches the main tab
        /// to index 5.
        /// </summary>
        private void FirstLoadOfTestScreen()
        {
            if (Tester != null && Tester.IsConnected)
            {
                TabcontrolSubSPC.SelectedIndex = 2;
                MainTabControlMenu.SelectedIndex = 3;
                SideBarText = WELRORA.CondorSigma.Resources.Test;

                BringTestScreenIntoView();
            }
            else
            {
                MainTabControlMenu.SelectedIndex = 5;
            }
        }

        /// <summary>
        /// GetOverview runs before the assignment, so if it throws, the placeholder keeps its
        /// previous content and the exception goes to HandleException instead of propagating.
        /// </summary>
        private void RefreshOverView()
        {
            try
            {
                placeHolderInfoTester.Content = new UserControlInfo(GetOverview());
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Authorisations are pushed to the model first, so a screen that is created or re-shown
        /// here reflects the current user rights.
        /// </summary>
        private void BringTestScreenIntoView()
        {
            SPCModel.SPCModel.SetTestScreenAuthorisations(SoftwareAuthorisations.Authorisations);
            // The screen is created only when the placeholder is empty and visible. A hidden,
            // empty placeholder stays empty and is filled on a later call once it is visible.
            if (placeHolderTestScreen.Content == null)
            {
                if (placeHolderTestScreen.Visibility == Visibility.Visible)
                {
                    placeHolderTestScreen.Content = SPCModel.SPCModel.GetTestScreen();
                }
            }
            else
            {
                // Clearing and then restoring the same content takes the existing screen out of
                // the visual tree and puts it back, without building a new one.
                var screen = placeHolderTestScreen.Content;
                placeHolderTestScreen.Content = null;
                placeHolderTestScreen.Content = screen;
            }
        }

        /// <summary>
        /// Unlike the test screen, the GRR screen is always dropped and, when the placeholder is
        /// visible, rebuilt from the model on every call. When the placeholder is hidden, it is
        /// left empty.
        /// </summary>
        private void BringGrrScreenIntoView()
        {
            placeHolderGRRscreen.Content = null;
            if (placeHolderGRRscreen.Visibility == Visibility.Visible)
            {
                placeHolderGRRscreen.Content = SPCModel.SPCModel.GetGrrScreen();
            }
        }

        /// <summary>
        /// Builds the automation control once, while the placeholder is visible, and afterwards
        /// only re-applies authorisations. Hiding the placeholder discards the control, so the next
        /// visible call builds a new one with the current tester and services.
        /// </summary>
        private void BringAutomationIntoView()
        {
            if (placeHolderAutomation.Visibility == Visibility.Visible)
            {
                if (placeHolderAutomation.Content == null)
                {
                    // GetImageProcessingService may return null here when image processing is not
                    // running or its licence check fails. The control is then built without that
                    // service.
                    var userControlAutomation = new UserControlAutomation(Tester, this, _automationRunOrEditService, _remoteHost, GetImageProcessingService(), SigmaApplicationResolver.SecsGemUsingFablinkServiceUI, _automationDataService, this);
                    userControlAutomation.SetUIElementsWithAuthorisations(SoftwareAuthorisations.Authorisations);
                    placeHolderAutomation.Content = userControlAutomation;
                }
                else if (placeHolderAutomation.Content is UserControlAutomation existingUserControlAutomation)
                {
                    // The pattern match also guards against the placeholder holding some other
                    // content. In that case nothing is changed.
                    existingUserControlAutomation.SetUIElementsWithAuthorisations(SoftwareAuthorisations.Authorisations);
                }
            }
            else
            {
                placeHolderAutomation.Content = null;
            }
        }

        private void LogErrorList()
        {
            // Logs the count, then one line per error with its index right-aligned to width 2, for
            // example " 3: <error>".
            System.Diagnostics.Trace.WriteLine($"# of errors: {Errors.Count}");
            for (var i = 0; i < Errors.Count; i++)
            {
                System.Diagnostics.Trace.WriteLine($"{i,2}: {Errors[i]}");
            }
        }

        /// <summary>
        /// peak.Library.Close runs before any device is disposed.
        /// </summary>
        private void DisposeDevices()
        {
            peak.Library.Close();

            // Collects the IDisposable implementers among the tester, the device factory, the
            // peripherals and the DO triggers, then hands them all to SafeDispose in a single
            // call.
            var list = new System.Collections.Generic.List<IDisposable>();
            list.AddRange(Utils.GetInterfaceImplementers<IDisposable>(new object[] { Tester, _pluggableDeviceFactory }));
            list.AddRange(Utils.GetInterfaceImplementers<IDisposable>(Peripherals));
            list.AddRange(Utils.GetInterfaceImplementers<IDisposable>(_doTriggers));
            Utils.SafeDispose(list);

            // Every device field is set to null after disposal, so later null checks, such as
            // those in SanityCheck, ReportConfiguration and the report helpers, skip these
            // devices.
            Tester = null;
            _pluggableDeviceFactory = null;
            _barcodeScanner = null;
            _controlMockLeadframeHandlingModule = null;
            _simpleInlineMachine = null;
            _waferLoader = null;
            _remoteHost = null;
            LookupMethodNameService = null;
            _lookupRecipeNameService = null;
            _rotatingTable = null;
            _leadframeLoader = null;
            _workholderForLeadframes = null;
            _loadport = null;
            _externalMotionPlatform = null;
            _stackLight = null;
            _mockStacklight = null;
            _safetyControl = null;
            _externalTouchdownProvider = null;
            _slowSpeedModeProvider = null;
            _externalProgressIndicator = null;
            _digitalIoExtensions = null;
            _doTriggers = null;
        }

        /// <summary>
        /// Arms a one-shot timer that clears TextualState after dueTime. Every call restarts the
        /// countdown. Example: a call with 5 s, followed 2 s later by another call with 5 s, clears
        /// the text 7 s after the first call.
        /// </summary>
        private void ResetTextualStateTimer(TimeSpan dueTime)
        {
            if (_textualStateTimer == null)
            {
                // The timer is created lazily on the first call and reused afterwards. Its
                // callback runs on a thread-pool thread, so any exception is passed to
                // HandleException rather than left unhandled on that thread.
                _textualStateTimer = new System.Threading.Timer((_) =>
                {
                    try
                    {
                        TextualState = string.Empty;
                    }
                    catch (Exception exException)
                    {
                        exException.HandleException();
                    }
                });
            }

            // An infinite period means the callback fires only once per arming.
            _textualStateTimer.Change(dueTime, System.Threading.Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Rebuilds both assembly lists and persists them. The current optional list is passed by
        /// ref so the composer can update it, while the fixed list is produced entirely by the
        /// call.
        /// </summary>
        void IMefCompositionRoot.ComposeMEFGraph(CancellationToken cancellationToken)
        {
            // Each environment has its own pair of lists, so composing on a developer machine
            // leaves the production lists unchanged, and the reverse.
            var pcConfig = MachineParameters.Config;
            var mefAssembliesOptional = this.GetMEFAssembliesOptional();
            LocalMefUtils.ComposeMEFGraph(RunningFromDevelopmentEnvironment, out var mefAssembliesFixed, ref mefAssembliesOptional, cancellationToken);
            // Stored in the lists that InitializeMEF reads.
            if (RunningFromDevelopmentEnvironment)
            {
                pcConfig.MEFAssembliesFixedDeveloperMachine = mefAssembliesFixed;
                pcConfig.MEFAssembliesOptionalDeveloperMachine = mefAssembliesOptional;
            }
            else
            {
                pcConfig.MEFAssembliesFixed = mefAssembliesFixed;
                pcConfig.MEFAssembliesOptional = mefAssembliesOptional;
            }
            // Store persists the configuration, so later starts find non-null lists and skip
            // composition unless the application was just updated.
            pcConfig.Store();
        }

        /// <summary>
        /// Returns the optional list for the current environment. The list may be null before the
        /// first composition, and InitializeMEF treats that as a reason to compose.
        /// </summary>
        private System.Collections.Generic.List<SelectableMefAssemblyNameAndPath> GetMEFAssembliesOptional()
        {
            return RunningFromDevelopmentEnvironment ? MachineParameters.Config.MEFAssembliesOptionalDeveloperMachine : MachineParameters.Config.MEFAssembliesOptional;
        }

        /// <summary>
        /// Loads the persisted assembly lists, composes them if needed, builds the catalog and
        /// container, and satisfies imports. Composition and import failures are handled, not
        /// thrown, so start-up continues with whatever imports were filled.
        /// </summary>
        private void InitializeMEF()
        {
            Utils45.LogFunctionCall(this, nameof(InitializeMEF));
            var sw = new System.Diagnostics.Stopwatch();
            var pcConfig = MachineParameters.Config;
            System.Diagnostics.Trace.WriteLine($"{nameof(RunningFromDevelopmentEnvironment)} = {RunningFromDevelopmentEnvironment}");

            System.Collections.Generic.List<MefAssemblyNameAndPath> mefAssembliesFixed;
            System.Collections.Generic.List<SelectableMefAssemblyNameAndPath> mefAssembliesOptional;
            if (RunningFromDevelopmentEnvironment)
            {
                mefAssembliesOptional = pcConfig.MEFAssembliesOptionalDeveloperMachine;
                mefAssembliesFixed = pcConfig.MEFAssembliesFixedDeveloperMachine;
            }
            else
            {
                mefAssembliesOptional = pcConfig.MEFAssembliesOptional;
                mefAssembliesFixed = pcConfig.MEFAssembliesFixed;
            }

            // Composition runs when either list is null or right after an update. Example: a fresh
            // install with a null optional list composes once, and the next start uses the stored
            // lists directly.
            if (mefAssembliesFixed == null || mefAssembliesOptional == null || App.JustBeenUpdated)
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // The modal wait window runs the action and receives the cancellation source,
                    // whose token is passed on to ComposeMEFGraph.
                    var windowModalPleaseWait = new WindowModalPleaseWait(owner: null, "Composing optional modules", cancellationTokenSource, closeEventProvider: null);
                    windowModalPleaseWait.doAction(() =>
                    {
                        Utils.ReportProgress("Composing optional modules ...");
                        sw.Start();
                        ((IMefCompositionRoot)this).ComposeMEFGraph(cancellationTokenSource.Token);
                        sw.Stop();
                        System.Diagnostics.Trace.WriteLine($"Duration ComposeGraph : {sw.ElapsedMilliseconds} [ms]");
                    });
                }

                // The lists are read again because ComposeMEFGraph stored its results in the
                // configuration, not in these locals.
                if (RunningFromDevelopmentEnvironment)
                {
                    mefAssembliesOptional = pcConfig.MEFAssembliesOptionalDeveloperMachine;
                    mefAssembliesFixed = pcConfig.MEFAssembliesFixedDeveloperMachine;
                }
                else
                {
                    mefAssembliesOptional = pcConfig.MEFAssembliesOptional;
                    mefAssembliesFixed = pcConfig.MEFAssembliesFixed;
                }
            }

            // The executing assembly is always in the catalog, so its own exports are available
            // even when both lists are empty.
            var aggregateCatalog = new AggregateCatalog
            {
                Catalogs = { new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly()) }
            };
            // Every fixed assembly is added, but only the selected entries of the optional list.
            aggregateCatalog.Catalogs.AddAssemblies(MefAssemblyNameAndPath.GetAllRelativePaths(mefAssembliesFixed));
            aggregateCatalog.Catalogs.AddAssemblies(SelectableMefAssemblyNameAndPath.GetSelectedRelativePaths(mefAssembliesOptional));

            // The container is also exported into itself just below, so parts can import the
            // CompositionContainer.
            var compositionContainer = new CompositionContainer(aggregateCatalog);

            // Make the CompositionContainer available in the Dependency Injection.
            AttributedModelServices.ComposeExportedValue(compositionContainer, compositionContainer);


            // A CompositionException is wrapped in a CondorSigmaException with the MEF composition
            // error code. Any other exception is handled directly. Either way, execution continues
            // to the steps below.
            try
            {
                sw.Start();
                compositionContainer.SatisfyImportsOnce(this);
                compositionContainer.SatisfyImportsOnce(MachineParameters);
                sw.Stop();
                System.Diagnostics.Trace.WriteLine($"Duration SatisfyImportsOnce : {sw.ElapsedMilliseconds} [ms]");
            }
            catch (CompositionException cEx)
            {
                new CondorSigmaException("We could not initialize add-ons. Send a logfile to support@vendor.example",
                    ApplicationErrors.MEFCompositionException, cEx).HandleException();
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }

            // Picks the first imported workholder, or null when none were imported.
            _workholderForLeadframes = Workholders.FirstOrDefault();
            // Logging of the import summary is guarded separately, so a failure while formatting
            // it cannot stop the container from being published.
            try
            {
                System.Diagnostics.Trace.WriteLine($"MEF results ({GetType().Name})");
                System.Diagnostics.Trace.WriteLine(MEFREsults2String());
            }
            catch (Exception exception)
            {
                exception.HandleException();
            }

            // The container is published only after imports were attempted, so code that reads it
            // from Context sees a container already used on this window.
            Context.GetInstance().CompositionContainer = compositionContainer;
        }

        /// <summary>
        /// Builds a text table of what composition supplied. Each single import gives one line: the
        /// name padded to 33 characters, then 1 or 0 for present or null in width 2, then the type
        /// name or "null". Example: a null _waferLoader yields "  _waferLoader" padded to 33
        /// characters, then ":  0 (null)".
        /// </summary>
        private string MEFREsults2String()
        {
            var stringBuilder = new StringBuilder();

            // Collections are formatted by Types2a with the same column format string as the
            // single imports.
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "Peripherals", Peripherals));

            var namedInstances = new[]
            {
                new {InstanceName = "_barcodeScanner", Instance = (object)_barcodeScanner },
                new {InstanceName = "_simpleInlineMachine", Instance = (object)_simpleInlineMachine },
                new {InstanceName = "_waferLoader", Instance = (object)_waferLoader },
                new {InstanceName = "_remoteHost", Instance = (object)_remoteHost },
                new {InstanceName = "_leadframeLoader", Instance = (object)_leadframeLoader },
                new {InstanceName = "_loadport", Instance = (object)_loadport },
                new {InstanceName = "_workholderForLeadframes", Instance = (object)_workholderForLeadframes },
                new {InstanceName = "_externalMotionPlatform", Instance = (object)_externalMotionPlatform },
                new {InstanceName = "_stackLight", Instance = (object)_stackLight },
                new {InstanceName = "_safetyControl", Instance = (object)_safetyControl },
                new {InstanceName = "_externalTouchdownProvider", Instance = (object)_externalTouchdownProvider },
                new {InstanceName = "_slowSpeedModeProvider", Instance = (object)_slowSpeedModeProvider },
                new {InstanceName = "_externalProgressIndicator", Instance = (object)_externalProgressIndicator },
                new {InstanceName = "_waferTable", Instance = (object)_waferTable },
                new {InstanceName = "_cleanDebris", Instance = (object)_cleanDebris },
                new {InstanceName = "_heatedCleaner", Instance = (object)_heatedCleaner },
                new {InstanceName = "_waferTableCleaner", Instance = (object)_waferTableCleaner },
                new {InstanceName = "_waferPusher", Instance = (object)_waferPusher },
                new {InstanceName = "_externalProgressIndicator", Instance = (object)_externalProgressIndicator },

                new {InstanceName = "Buzzer", Instance = (object)Buzzer },
                new {InstanceName = "DynamicCalibrationEvaluator", Instance = (object)DynamicCalibrationEvaluator },
                new {InstanceName = "LookupMethodNameService", Instance = (object)LookupMethodNameService },
                new {InstanceName = "_lookupRecipeNameService", Instance = (object)_lookupRecipeNameService },
                new {InstanceName = "_rotatingTable", Instance = (object)_rotatingTable },
                new {InstanceName = "PostMeasurementAction", Instance = (object)PostMeasurementAction },
                new {InstanceName = "ExternalInputTrigger", Instance = (object)ExternalInputTrigger },
                new {InstanceName = "_tweezerContainer", Instance = (object)_tweezerContainer },
                new {InstanceName = "_reportGenerator", Instance = (object)_reportGenerator },
                new {InstanceName = "GraphEngine", Instance = (object)GraphEngine },
                new {InstanceName = "FocusAlgorithmTester", Instance = (object)FocusAlgorithmTester },

                new {InstanceName = "Evaluator", Instance = (object)Evaluator },
            };

            foreach (var namedInstance in namedInstances)
            {
                stringBuilder.AppendLine($"  {namedInstance.InstanceName,-33}: {(namedInstance.Instance != null ? 1 : 0),2} ({(namedInstance.Instance?.GetType().Name ?? "null")})");
            }
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "Workholders", Workholders));

            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "_digitalIoExtensions", _digitalIoExtensions));
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "_doTriggers", _doTriggers));

            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "ExportTypesList", ExportTypesList));
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "MethodTypesList", MethodTypesList));
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "ComponentsWithStatusBar", ComponentsWithStatusBar));
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "LaunchableAssemblies", LaunchableAssemblies));
            stringBuilder.AppendLine(Utils.Types2a("  {0,-33}: {1,2} ({2})", "AnalogOutputConsumers", AnalogOutputConsumers));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Does nothing when there are no tweezers. Otherwise every tweezer is checked against
        /// FirmwareDir.
        /// </summary>
        private void SanityCheckOfAllTweezers()
        {
            if (_tweezers != null && !_tweezers.IsNullOrEmpty())
            {
                foreach (var tweezer in _tweezers)
                {
                    tweezer.SanityCheck(FirmwareDir);
                }
            }
        }

        /// <summary>
        /// Writes a Tweezers element only when at least one tweezer exists. Tweezers that are not
        /// IPeripheral are skipped, so the element can end up empty.
        /// </summary>
        private void ReportConfigurationOfAllTweezers(XmlWriter writer)
        {
            if (_tweezers != null && !_tweezers.IsNullOrEmpty())
            {
                writer.WriteStartElement("Tweezers");
                foreach (var tweezer in _tweezers)
                {
                    // A tweezer that is an IPeripheral must also implement
                    // ISupportsReportConfiguration, or the cast throws InvalidCastException.
                    if (tweezer is IPeripheral peripheral)
                    {
                        ((ISupportsReportConfiguration)peripheral).ReportConfiguration(writer);
                    }
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns null when image processing is not running or the licence check fails. Otherwise
        /// it resolves the service once, caches it, and initialises it on every call with the
        /// optional sub-services.
        /// </summary>
        private IImageProcessingServiceUI GetImageProcessingService()
        {
            if (!ImageProcessingConfiguration.IsRunning)
            {
                return null;
            }

            // The cached service is reused across calls, and so is the licence check below, which
            // runs against that same instance each time.
            if (_imageProcessingServiceUi == null)
            {
                _imageProcessingServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IImageProcessingServiceUI>();
            }

            if (!_imageProcessingServiceUi.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                return null;
            }
            
            // Each optional sub-service is resolved only when its entry exists and is both enabled
            // and running. Otherwise null is passed to Initialize for it.
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.OcrService.ToString(), out var ocrConfiguration);

            WELRORA.OCR.ServiceUI.IOCRServiceUI ocrServiceUi = null;

            if (ocrConfiguration != null
                && ocrConfiguration.IsEnabled
                && ocrConfiguration.IsRunning)
            {
                ocrServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.OCR.ServiceUI.IOCRServiceUI>();
            }

            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.DataCodeService.ToString(), out var dataCodeConfiguration);

            WELRORA.BarCodeDataCodeService.IBarCodeDataCodeServiceUI barCodeDataCodeServiceUi = null;
            
            if (dataCodeConfiguration != null
                && dataCodeConfiguration.IsEnabled
                && dataCodeConfiguration.IsRunning)
            {
                barCodeDataCodeServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.BarCodeDataCodeService.IBarCodeDataCodeServiceUI>();
            }

            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.ToolInspection.ToString(), out var toolInspectionConfiguration);

            WELRORA.ToolInspection.ServiceUI.IToolInspectionServiceUI toolInspectionServiceUi = null;

            if (toolInspectionConfiguration != null
                && toolInspectionConfiguration.IsEnabled
                && toolInspectionConfiguration.IsRunning)
            {
                toolInspectionServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.ToolInspection.ServiceUI.IToolInspectionServiceUI>();
            }

            // The path argument is null when Settings is null or does not convert to
            // ImageProcessingServiceSettings.
            _imageProcessingServiceUi.Initialize(ImageProcessingConfiguration.Settings?.ToObject<ImageProcessingServiceSettings>()?.HalconPath, ocrServiceUi, barCodeDataCodeServiceUi, toolInspectionServiceUi);

            return _imageProcessingServiceUi;
        }

        /// <summary>
        /// The element is written only when the scanner implements IBarcodeScannerMef, so a null
        /// scanner or one of another kind adds nothing.
        /// </summary>
        private void ReportConfigurationOfBarcodeScanner(XmlWriter writer)
        {
            if (_barcodeScanner is IBarcodeScannerMef bs)
            {
                writer.WriteStartElement("BarcodeScanners");

                ((ISupportsReportConfiguration)bs).ReportConfiguration(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The cast requires the wafer loader to implement ISupportsReportConfiguration.
        /// </summary>
        private void ReportConfigurationOfWaferLoaders(XmlWriter writer)
        {
            if (_waferLoader != null)
            {
                writer.WriteStartElement("WaferLoaders");

                ((ISupportsReportConfiguration)_waferLoader).ReportConfiguration(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Checks run in a fixed order: machine parameters, tester, tweezers, then the MEF barcode
        /// scanner. Devices that are null are skipped.
        /// </summary>
        private void SanityCheck()
        {
            MachineParameters.SanityCheck();

            if (Tester != null) ((ISupportsSanityCheck)Tester).SanityCheck();
            SanityCheckOfAllTweezers();
            if (_barcodeScanner is IBarcodeScannerMef bs) ((ISupportsSanityCheck)bs).SanityCheck();
        }

        /// <summary>
        /// Writes the Configuration root element. The PC element opened below also encloses the
        /// tester, tweezers, camera service, barcode scanner, wafer loader and database entries. It
        /// is closed before SanityExceptions, which is a sibling of PC.
        /// </summary>
        private void ReportConfiguration(XmlWriter writer)
        {
            Trace.WriteLine($"{GetType().Name}.{Utils45.GetNameOfCallingFunction(nameof(ReportConfiguration))}");
            Trace.WriteLine(Utils.Separator2);
            writer.WriteStartElement("Configuration");

            writer.WriteStartElement("PC");
            writer.WriteElementString("SerialNumber", Utils.GetSerialNumber());
            writer.WriteElementString("SoftwareVersion", System.Reflection.Assembly.GetAssembly(GetType()).GetName().Version.ToString());
            writer.WriteElementString("WindowsVersion", Utils.GetSoftwareVersionEx());

            // MachineParameters writes its own elements inside PC, before any device entry.
            MachineParameters.ReportConfiguration(writer);

            if (Tester != null)
            {
                writer.WriteStartElement("Tester");
                writer.WriteAttributeString("type", Tester.GetType().FullName ?? string.Empty);
                Trace.WriteLine("Sanity check of tester");
                ((ISupportsReportConfiguration)Tester).ReportConfiguration(writer);
                writer.WriteEndElement();
            }

            ReportConfigurationOfAllTweezers(writer);
            
            ((ISupportsReportConfiguration)_cameraManagementService)?.ReportConfiguration(writer);
            
            ReportConfigurationOfBarcodeScanner(writer);
            ReportConfigurationOfWaferLoaders(writer);

            // Both database elements are written only when a repository exists.
            if (_repository != null)
            {
                writer.WriteStartElement("SQLServer");
                writer.WriteElementString("SoftwareVersion", _repository.GetDatabaseManagerVersion());
                writer.WriteEndElement();

                writer.WriteStartElement("SPCDatabase");
                // DatabaseVersion is read after GetDatabaseVersionNumber has been called. The
                // return value of that call is not used here.
                _repository.GetDatabaseVersionNumber();
                writer.WriteElementString("SoftwareVersion", _repository.DatabaseVersion.ToString());
                writer.WriteEndElement();
            }

            // This closes the PC element, which was opened after Configuration.
            writer.WriteEndElement();

            Trace.WriteLine(Utils.Separator2);

            // Copies Errors and appends ResolvableErrors, so both kinds appear in the report
            // without changing either source list.
            var errors = new System.Collections.Generic.List<BaseError>(Errors);
            errors.AddRange(ResolvableErrors);

            writer.WriteStartElement("SanityExceptions");
            foreach (var e in errors)
            {
                writer.WriteStartElement("SanityException");
                // Each message is formatted two exception levels deep by ExceptionToString2Levels.
                writer.WriteElementString("Message", e.Ex.ExceptionToString2Levels());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Produces the HTML report at htmlOutputFile. The XML goes to a temporary file first.
        /// </summary>
        private void GenerateReportFile(string htmlOutputFile)
        {
            var xmlFile = Utils.GetTempFileName(".xml");
            string xsltFile;
            // The writer is disposed before the transform, so the XML file is complete and closed
            // when the XSLT reads it.
            using (var writer = XmlWriter.Create(xmlFile, Utils.MyXmlWriterSettings))
            {
                ReportConfiguration(writer);
            }
            var resourceDir = MachineParameters.ResourceDir;
            xsltFile = System.IO.Path.Combine(resourceDir, @"Reports\ConfigurationReport2Html.xslt");
            var cssFile = System.IO.Path.Combine(resourceDir, @"Reports\ConfigurationReport.css");

            var source = System.IO.Path.GetDirectoryName(htmlOutputFile);
            // The CSS file is copied beside the HTML output and overwrites any existing copy, so
            // the file name that the generated HTML references can be found next to it.
            if (source != null)
            {
                System.IO.File.Copy(cssFile, System.IO.Path.Combine(source, System.IO.Path.GetFileName(cssFile)), true);
            }
            XsltTransform.ApplyTransform(xsltFile, xmlFile, htmlOutputFile);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Commands
        /// <summary>
        /// Shared CanExecute handler for commands that are always enabled.
        /// </summary>
        private void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        /// <summary>
        /// The repository is disposed before Restore is called on it.
        /// </summary>
        private void RestoreDatabase(string sourceDirectory)
        {
            (_repository as IDisposable)?.Dispose();

            // The finally block runs whether or not Restore throws.
            try
            {
                _repository.Restore(sourceDirectory, MachineParameters.AutomaticBackupsDir);
            }
            finally
            {
                // The autograding UI is resolved only if it was not resolved before and its
                // service entry is enabled and running. Failures here are handled, so they do not
                // replace an exception thrown by Restore.
                try
                {
                    if (_autogradingServiceUi == null)
                    {
                        ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.AutogradingService.ToString(), out var autogradingConfiguration);
                        if (autogradingConfiguration != null
                            && autogradingConfiguration.IsEnabled
                            && autogradingConfiguration.IsRunning)
                        {
                            _autogradingServiceUi = SigmaApplicationResolver.SigmaMainResolver.ResolveService<WELRORA.Autograding.ServiceUI.IAutogradingServiceUI>();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
        }

        /// <summary>
        /// Forwards to the repository. Exceptions from Backup propagate to the caller.
        /// </summary>
        private void BackupDatabase(string destinationDirectory)
        {
            _repository.Backup(destinationDirectory);
        }
    }
}
