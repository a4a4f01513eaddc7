/*
 * Shows and edits the per-service settings of the application configuration, plus the machine-wide
 * paths, report templates and MEF assembly lists. The full constructor first runs the default one,
 * which loads the form and takes MachineParameters and the tester repository from Context. It then
 * gets the configuration model, either from the caller or read from a JSON file, and turns each
 * service's settings into a typed object. Each typed object is wrapped in a view model, and
 * OpenServiceConfiguration shows one of them at a time. Saving writes every view model's settings
 * back into the model, stores the file through the resolver's configuration service, and then runs
 * the callback the caller supplied.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using System.Xml;
using WELRORA.ApplicationService.Models;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MainContainer.Resolver;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;
using WELRORA.CondorSigma.ViewModels.Service_configuration;
using WELRORA.CondorSigma.Views.Service_configuration;
using Test;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ListView = System.Windows.Controls.ListView;
using AutoAdjustableWorkholderConfigurationView = WELRORA.CondorSigma.Views.Service_configuration.AutoAdjustableWorkholderConfigurationView;

namespace WELRORA.CondorSigma
{
    public partial class UserControlSoftwareSettings : UserControlNotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with a null default, so UserRightsEvaluator reads null until the full
        /// constructor or a binding sets it; the CLR wrapper below goes only through GetValue and
        /// SetValue.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator),
            typeof(UserControlSoftwareSettings), new FrameworkPropertyMetadata(null));

        #endregion

        #region Properties

        /// <summary>
        /// Set once in the full constructor by
        /// GetAvailableMethodsForGettingConcentricityCorrection(true, true), so it then holds the
        /// manual, imprint and computer-vision algorithms in that order. It raises no change
        /// notification.
        /// </summary>
        public IEnumerable<IDetermineConcentricityCorrectionParameters>
            AvailableAlgorithmsToDetermineConcentricityCorrectionParameters { get; private set; }

        /// <summary>
        /// This and the view-model properties below are assigned once in the full constructor.
        /// OpenServiceConfiguration uses them as DataContext, and
        /// ApplicationConfigurationSaveConfig reads their Settings, so edits live in these objects
        /// while views come and go.
        /// </summary>
        public BarcodeScannerLeadFrameLoaderConfigurationViewModel BarcodeScannerLeadFrameLoaderConfigurationViewModel { get; set; }

        public BarcodeScannerLoadportConfigurationViewModel BarcodeScannerLoadportConfigurationViewModel { get; set; }

        public LoadportConfigurationViewModel LoadportConfigurationViewModel { get; set; }

        public SecsGemConfigurationViewModel SecsGemConfigurationViewModel { get; set; }

        public TableMapConfigurationViewModel TableMapConfigurationViewModel { get; set; }

        public TouchdownPositionSensorConfigurationViewModel TouchdownPositionSensorConfigurationViewModel { get; set; }

        public ImageProcessingConfigurationViewModel ImageProcessingConfigurationViewModel { get; set; }

        public AutoAdjustableWorkholderConfigurationViewModel AutoAdjustableWorkholderConfigurationViewModel { get; set; }

        public MockBarcodeScannerConfigurationViewModel MockBarcodeScannerConfigurationViewModel { get; set; }

        public MockLeadframeWorkholderConfigurationViewModel MockLeadframeWorkholderConfigurationViewModel { get; set; }

        public MockSmemaConfigurationViewModel MockSmemaConfigurationViewModel { get; set; }

        public MockDigitalIoConfigurationViewModel MockDigitalIoConfigurationViewModel { get; set; }

        public MapVariableNameToFieldNameConfigurationViewModel MapVariableNameToFieldNameConfigurationViewModel { get; set; }

        public AutoClamperConfigurationViewModel AutoClamperConfigurationViewModel { get; set; }

        /// <summary>
        /// Holds the typed settings taken from the model in the constructor and raises a change
        /// only when a different reference is assigned. Saving reads
        /// AutoAdjustableWorkholderConfigurationViewModel.Settings, not this property, and this
        /// setter does not touch the view model.
        /// </summary>
        public AutoAdjustableWorkholderSettings AutoAdjustableWorkholderSettings
        {
            get
            {
                return _autoAdjustableWorkholderSettings;
            }
            set
            {
                if (_autoAdjustableWorkholderSettings != value)
                {
                    _autoAdjustableWorkholderSettings = value;
                    OnPropertyChanged(nameof(AutoAdjustableWorkholderSettings));
                }
            }
        }

        /// <summary>
        /// Filled from the MapVariableNamesToFieldNames entry and passed to
        /// MapVariableNameToFieldNameConfigurationViewModel. As with the other settings properties,
        /// only a new reference raises a change.
        /// </summary>
        public MapVariableNamesToFieldNamesSettings MapVariableNamesToFieldNamesSettings
        {
            get
            {
                return _mapVariableNamesToFieldNamesSettings;
            }
            set
            {
                if (_mapVariableNamesToFieldNamesSettings != value)
                {
                    _mapVariableNamesToFieldNamesSettings = value;
                    OnPropertyChanged(nameof(MapVariableNamesToFieldNamesSettings));
                }
            }
        }

        /// <summary>
        /// Null when the configuration has no BarcodeScannerLeadFrameLoader entry or that entry has
        /// no Settings; the view model is still built with that null.
        /// </summary>
        public BarcodeScannerLeadFrameLoaderServiceSettings BarcodeScannerLeadFrameLoaderServiceSettings
        {
            get
            {
                return _barcodeScannerLeadFrameLoaderServiceSettings;
            }
            set
            {
                if (_barcodeScannerLeadFrameLoaderServiceSettings != value)
                {
                    _barcodeScannerLeadFrameLoaderServiceSettings = value;
                    OnPropertyChanged(nameof(BarcodeScannerLeadFrameLoaderServiceSettings));
                }
            }
        }

        public BarcodeScannerLoadportServiceSettings BarcodeScannerLoadportServiceSettings
        {
            get
            {
                return _barcodeScannerLoadportServiceSettings;
            }
            set
            {
                if (_barcodeScannerLoadportServiceSettings != value)
                {
                    _barcodeScannerLoadportServiceSettings = value;
                    OnPropertyChanged(nameof(BarcodeScannerLoadportServiceSettings));
                }
            }
        }

        /// <summary>
        /// Backed by _barcodeScannerServiceSettings, whose name differs from the property's, so
        /// look for that field when changing it.
        /// </summary>
        public MockBarcodeScannerServiceSettings MockBarcodeScannerServiceSettings
        {
            get
            {
                return _barcodeScannerServiceSettings;
            }
            set
            {
                if (_barcodeScannerServiceSettings != value)
                {
                    _barcodeScannerServiceSettings = value;
                    OnPropertyChanged(nameof(MockBarcodeScannerServiceSettings));
                }
            }
        }

        public MockLeadframeWorkholderSettings MockLeadframeWorkholderSettings
        {
            get
            {
                return _mockLeadframeWorkholderSettings;
            }
            set
            {
                if (_mockLeadframeWorkholderSettings != value)
                {
                    _mockLeadframeWorkholderSettings = value;
                    OnPropertyChanged(nameof(MockLeadframeWorkholderSettings));
                }
            }
        }

        public MockSmemaInlineMachineSettings MockSmemaInlineMachineSettings
        {
            get
            {
                return _mockSmemaInlineMachineSettings;
            }
            set
            {
                if (_mockSmemaInlineMachineSettings != value)
                {
                    _mockSmemaInlineMachineSettings = value;
                    OnPropertyChanged(nameof(MockSmemaInlineMachineSettings));
                }
            }
        }

        public MockDigitalIoServiceSettings MockDigitalIoServiceSettings
        {
            get
            {
                return _mockDigitalIoServiceSettings;
            }
            set
            {
                if (_mockDigitalIoServiceSettings != value)
                {
                    _mockDigitalIoServiceSettings = value;
                    OnPropertyChanged(nameof(MockDigitalIoServiceSettings));
                }
            }
        }

        /// <summary>
        /// Null when the model has no LoadPort entry; LoadportConfigurationViewModel then receives
        /// null.
        /// </summary>
        public LoadportServiceSettings LoadportServiceSettings
        {
            get
            {
                return _loadportServiceSettings;
            }
            set
            {
                if (_loadportServiceSettings != value)
                {
                    _loadportServiceSettings = value;
                    OnPropertyChanged(nameof(LoadportServiceSettings));
                }
            }
        }

        public SecsGemServiceSettings SecsGemServiceSettings
        {
            get
            {
                return _secsGemServiceSettings;
            }
            set
            {
                if (_secsGemServiceSettings != value)
                {
                    _secsGemServiceSettings = value;
                    OnPropertyChanged(nameof(SecsGemServiceSettings));
                }
            }
        }

        /// <summary>
        /// ImageProcessing settings passed to ImageProcessingConfigurationViewModel; a change is
        /// raised only for a new reference.
        /// </summary>
        public ImageProcessingServiceSettings ImageProcessingServiceSettings
        {
            get
            {
                return _imageProcessingServiceSettings;
            }
            set
            {
                if (_imageProcessingServiceSettings != value)
                {
                    _imageProcessingServiceSettings = value;
                    OnPropertyChanged(nameof(ImageProcessingServiceSettings));
                }
            }
        }

        public TableMapServiceSettings TableMapServiceSettings
        {
            get
            {
                return _tableMapServiceSettings;
            }
            set
            {
                if (_tableMapServiceSettings != value)
                {
                    _tableMapServiceSettings = value;
                    OnPropertyChanged(nameof(TableMapServiceSettings));
                }
            }
        }

        /// <summary>
        /// Passed to TouchdownPositionSensorConfigurationViewModel; saving writes that view model's
        /// Settings back under the TouchdownPositionSensor service id.
        /// </summary>
        public TouchdownPositionSensorServiceSettings TouchdownPositionSensorServiceSettings
        {
            get
            {
                return _touchdownPositionSensorServiceSettings;
            }
            set
            {
                if (_touchdownPositionSensorServiceSettings != value)
                {
                    _touchdownPositionSensorServiceSettings = value;
                    OnPropertyChanged(nameof(TouchdownPositionSensorServiceSettings));
                }
            }
        }
        
        public AutoClamperSettings AutoClamperSettings
        {
            get
            {
                return _autoClamperSettings;
            }
            set
            {
                // Same rule as the other settings setters, written as an early return: an equal
                // reference changes nothing and raises no event.
                if (_autoClamperSettings == value)
                {
                    return;
                }
                _autoClamperSettings = value;
                OnPropertyChanged(nameof(AutoClamperSettings));
            }
        }

        /// <summary>
        /// The static SiUnitsBase.AccuracyLengthUnit is the real store, and this string is its text
        /// form.
        /// </summary>
        public string AccuracyLengthUnit
        {
            get
            {
                // Each read refreshes the cached string from the static value. Because of this, a
                // change made elsewhere shows up on the next get, and the setter compares against
                // the latest value. Example: a static 3 reads as "3".
                _accuracyLengthUnit = SiUnitsBase.AccuracyLengthUnit.ToString();
                return _accuracyLengthUnit;
            }
            set
            {
                // Setting the same text that was last read does nothing. Example: after a get
                // returned "3", assigning "4" stores 4 in SiUnitsBase and raises the change, while
                // assigning "3" returns at once.
                if (value != _accuracyLengthUnit)
                {
                    _accuracyLengthUnit = value;
                    // int.Parse throws FormatException for text that is not an integer, and that
                    // happens after the cache has already taken the new text.
                    SiUnitsBase.AccuracyLengthUnit = int.Parse(_accuracyLengthUnit);
                    OnPropertyChanged(nameof(AccuracyLengthUnit));
                }
            }
        }

        /// <summary>
        /// Used by btnMEFComposeGraph_Click to build the MEF graph; null when the default
        /// constructor was used alone.
        /// </summary>
        public IMefCompositionRoot MEFCompositionRoot
        {
            get { return _mefCompositionRoot; }
            set
            {
                if (_mefCompositionRoot != value)
                {
                    _mefCompositionRoot = value;
                    OnPropertyChanged(
                        nameof(MEFCompositionRoot));
                }
            }
        }

        /// <summary>
        /// Passed to the TableMap and AutoAdjustableWorkholder view models in the full constructor;
        /// assigning it later does not reach them.
        /// </summary>
        public ITester Tester
        {
            get { return _tester; }
            set
            {
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged(
                        nameof(Tester));
                }
            }
        }

        /// <summary>
        /// Read in the full constructor and replaced on every save by the model that
        /// SaveConfigurationFile returns, so later saves work on that returned object.
        /// </summary>
        public ApplicationServiceConfigurationModel ApplicationConfigModel
        {
            get { return _applicationConfigModel; }
            set
            {
                if (_applicationConfigModel != value)
                {
                    _applicationConfigModel = value;
                    OnPropertyChanged(
                        nameof(ApplicationConfigModel));
                }
            }
        }

        /// <summary>
        /// Set from Context in the default constructor. It also becomes the control's DataContext,
        /// and the folder, report and MEF handlers write their choices into it.
        /// </summary>
        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            set
            {
                if (_machineParameters != value)
                {
                    _machineParameters = value;
                    OnPropertyChanged(
                        nameof(MachineParameters));
                }
            }
        }

        /// <summary>
        /// CLR wrapper over UserRightsEvaluatorProperty; it holds no value of its own.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty);
            }
            set
            {
                SetValue(UserRightsEvaluatorProperty, value);
            }
        }


        #endregion

        #region Fields

        /// <summary>
        /// Taken from Context once in the default constructor. It supplies SPC field names both at
        /// construction and in btnAdditionalInfo_Click.
        /// </summary>
        private readonly ITesterRepository repository;
        /// <summary>
        /// Supplies ApplicationConfigurationServiceUI, which reads the configuration file in the
        /// constructor and writes it in ApplicationConfigurationSaveConfig.
        /// </summary>
        ISigmaMainResolver _sigmaMainResolver;
        /// <summary>
        /// Run after each save. It may be null, because the save only invokes it through a
        /// null-conditional call.
        /// </summary>
        private readonly Action _resolveAndInitializeServices;
        /// <summary>
        /// The directory, folder name and file name are passed separately to both
        /// ReadConfigurationFile and SaveConfigurationFile, so reading and saving use the same
        /// location under Utils.BaseDir.
        /// </summary>
        private readonly string _configurationDirectoryName = Path.Combine(Utils.BaseDir, "Configuration");
        private readonly string _configurationFolderName = "Application";
        private readonly string _configurationFileName = "ApplicationConfiguration.json";
        /// <summary>
        /// Uses nameof for four service ids, so renaming those settings properties keeps the
        /// strings in step.
        /// </summary>
        private Dictionary<ServiceIds, string> _serviceToSettingsPropertyMap = new Dictionary<ServiceIds, string>
        {
            [ServiceIds.LoadPort] = nameof(LoadportServiceSettings),
            [ServiceIds.SecsGem] = nameof(SecsGemServiceSettings),
            [ServiceIds.TableMap] = nameof(TableMapServiceSettings),
            [ServiceIds.ImageProcessing] = nameof(ImageProcessingServiceSettings)
        };

        AutoAdjustableWorkholderSettings _autoAdjustableWorkholderSettings;
        MapVariableNamesToFieldNamesSettings _mapVariableNamesToFieldNamesSettings;
        BarcodeScannerLeadFrameLoaderServiceSettings _barcodeScannerLeadFrameLoaderServiceSettings;
        BarcodeScannerLoadportServiceSettings _barcodeScannerLoadportServiceSettings;
        /// <summary>
        /// Backing field of MockBarcodeScannerServiceSettings despite its shorter name.
        /// </summary>
        MockBarcodeScannerServiceSettings _barcodeScannerServiceSettings;
        MockLeadframeWorkholderSettings _mockLeadframeWorkholderSettings;
        MockSmemaInlineMachineSettings _mockSmemaInlineMachineSettings;
        MockDigitalIoServiceSettings _mockDigitalIoServiceSettings;
        LoadportServiceSettings _loadportServiceSettings;
        SecsGemServiceSettings _secsGemServiceSettings;
        ImageProcessingServiceSettings _imageProcessingServiceSettings;
        TableMapServiceSettings _tableMapServiceSettings;
        TouchdownPositionSensorServiceSettings _touchdownPositionSensorServiceSettings;
        AutoClamperSettings _autoClamperSettings;



        /// <summary>
        /// Cache for AccuracyLengthUnit; the getter overwrites it on every read.
        /// </summary>
        string _accuracyLengthUnit;
        IMefCompositionRoot _mefCompositionRoot;
        ITester _tester;
        ApplicationServiceConfigurationModel _applicationConfigModel;
        MachineParameters _machineParameters;

        /// <summary>
        /// Shared by the export and import dialogs. Its first pair selects *.mefAssemblies files
        /// and its second pair selects all files.
        /// </summary>
        const string mefAssembliesFilter =
            "Mef Assemblies (*.mefAssemblies)|*.mefAssemblies|All files (*.*)|*.*";
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first so the named elements, such as
        /// ContentControlConfiguration and the MEF list views, exist before anything uses them. The
        /// cast throws InvalidCastException if Context holds another MachineParameters type.
        /// </summary>
        public UserControlSoftwareSettings()
        {
            InitializeComponent();
            var context = Context.GetInstance();
            MachineParameters = (MachineParameters)context.MachineParameters;
            repository = context.TesterRepository;
        }

        /// <summary>
        /// Returns the closure behind OpenServiceConfigurationCommand. It switches on the command
        /// parameter's ToString, so a null parameter throws NullReferenceException. Each call
        /// builds a fresh view bound to the stored view model, so edits survive switching between
        /// services while the view objects do not. Example: a parameter "SecsGem" shows a new
        /// SecsGemConfigurationView whose DataContext is SecsGemConfigurationViewModel.
        /// </summary>
        Action<object> OpenServiceConfiguration()
        {
            return x =>
            {
                switch (x.ToString())
                {
                    case "BarcodeScannerLeadFrameLoader":
                        ContentControlConfiguration.Content = new BarcodeScannerLeadFrameLoaderConfigurationView()
                        {
                            DataContext = BarcodeScannerLeadFrameLoaderConfigurationViewModel
                        };
                        break;
                    case "BarcodeScannerLoadport":
                        ContentControlConfiguration.Content = new BarcodeScannerLoadportConfigurationView()
                        {
                            DataContext = BarcodeScannerLoadportConfigurationViewModel
                        };
                        break;
                    // This key is spelled "LoadPort", unlike LoadportConfigurationView, so a
                    // command parameter must use exactly this case to match.
                    case "LoadPort":
                        ContentControlConfiguration.Content = new LoadportConfigurationView()
                        {
                            DataContext = LoadportConfigurationViewModel
                        };
                        break;
                    case "SecsGem":
                        ContentControlConfiguration.Content = new SecsGemConfigurationView()
                        {
                            DataContext = SecsGemConfigurationViewModel
                        };
                        break;
                    case "TableMap":
                        ContentControlConfiguration.Content = new TableMapConfigurationView()
                        {
                            DataContext = TableMapConfigurationViewModel
                        };
                        break;
                    case "TouchdownPositionSensor":
                        ContentControlConfiguration.Content = new TouchdownSensorConfigurationView()
                        {
                            DataContext = TouchdownPositionSensorConfigurationViewModel
                        };
                        break;
                    case "ImageProcessing":
                        ContentControlConfiguration.Content = new ImageProcessingConfigurationView()
                        {
                            DataContext = ImageProcessingConfigurationViewModel
                        };
                        break;
                    case "AutoAdjustableWorkholder":
                        ContentControlConfiguration.Content = new AutoAdjustableWorkholderConfigurationView()
                        {
                            DataContext = AutoAdjustableWorkholderConfigurationViewModel
                        };
                        break;
                    // The key uses the plural "Names", while the view model's property is named
                    // MapVariableNameToFieldNameConfigurationViewModel.
                    case "MapVariableNamesToFieldNames":
                        ContentControlConfiguration.Content = new MapVariableNameToFieldNamesConfigurationView()
                        {
                            DataContext = MapVariableNameToFieldNameConfigurationViewModel
                        };
                        break;
                    case "MockBarcodeScanner":
                        ContentControlConfiguration.Content = new MockBarcodeScannerConfigurationView()
                        {
                            DataContext = MockBarcodeScannerConfigurationViewModel
                        };
                        break;
                    case "MockLeadframeWorkholder":
                        ContentControlConfiguration.Content = new MockLeadframeWorkholderConfigurationView()
                        {
                            DataContext = MockLeadframeWorkholderConfigurationViewModel
                        };
                        break;
                    case "MockSmemaInlineMachine":
                        ContentControlConfiguration.Content = new MockSmemaConfigurationView()
                        {
                            DataContext = MockSmemaConfigurationViewModel
                        };
                        break;
                    case "MockDigitalIo":
                        ContentControlConfiguration.Content = new MockDigitalIoConfigurationView()
                        {
                            DataContext = MockDigitalIoConfigurationViewModel
                        };
                        break;
                    case "AutoClamper":
                        ContentControlConfiguration.Content = new AutoClamperConfigurationView()
                        {
                            DataContext = AutoClamperConfigurationViewModel
                        };
                        break;
                    default:
                        // An unknown key empties the content area, so the view shown before does
                        // not stay visible.
                        ContentControlConfiguration.Content = null;
                        break;
                }
            };
        }
        /// <summary>
        /// Chains to the default constructor first, which makes MachineParameters and repository
        /// available below. After that the order matters: commands, then the configuration model,
        /// then the typed settings, then the view models built from them, and last the resources,
        /// grouping and algorithm choice.
        /// </summary>
        public UserControlSoftwareSettings(IUserRightsEvaluator userRightsEvaluator,
            IMefCompositionRoot mefCompositionRoot,
            ITester tester,
            ISigmaMainResolver sigmaMainResolver,
            ApplicationServiceConfigurationModel applicationConfigModel,
            Action resolveAndInitializeServices)
            : this()
        {
            // Written through the dependency property, so a value bound later in XAML can replace
            // it.
            this.UserRightsEvaluator = userRightsEvaluator;
            MEFCompositionRoot = mefCompositionRoot;
            Tester = tester;
            // Bindings with no explicit source now resolve against MachineParameters, not against
            // this control's own properties.
            DataContext = MachineParameters;
            this._sigmaMainResolver = sigmaMainResolver;
            _resolveAndInitializeServices = resolveAndInitializeServices;
            // Both commands exist before any view can be opened or the configuration saved.
            ApplicationConfigurationSaveConfigCommand = new RelayCommand(ApplicationConfigurationSaveConfig, "UserControlSoftwareSettings.ApplicationConfigurationSaveConfig");
            OpenServiceConfigurationCommand = new DelegateCommand(OpenServiceConfiguration(), "UserControlSoftwareSettings.OpenServiceConfiguration");
            //Copy
            ApplicationConfigModel = applicationConfigModel;
            // Fill
            if (_sigmaMainResolver.ApplicationConfigurationServiceUI == null)
            {
                // The configuration service is resolved on demand here, because the read below and
                // every later save call members on it.
                _sigmaMainResolver.ResolveApplicationConfigurationModule();
            }
            // When the caller passes no model, the file is read from the
            // Configuration/Application/ApplicationConfiguration.json path built from the fields
            // above. The null model is passed in as the first argument.
            if (ApplicationConfigModel == null)
            {
                ApplicationConfigModel = _sigmaMainResolver.ApplicationConfigurationServiceUI.ReadConfigurationFile(
                    ApplicationConfigModel, _configurationDirectoryName, _configurationFolderName, _configurationFileName);
            }

            //Configuration

            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.LoadPort.ToString(),
                out ApplicationServiceBaseModel loadPortServiceConfigurationSettings);
            // Each lookup keys ApplicationServices by the enum member's name. A missing key leaves
            // its out variable null, and nothing throws.
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.TableMap.ToString(),
                out ApplicationServiceBaseModel tableMapServiceConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.TouchdownPositionSensor.ToString(),
                out ApplicationServiceBaseModel touchDowPositionSensorServiceConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.SecsGem.ToString(),
                out ApplicationServiceBaseModel secsGemServiceConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.ImageProcessing.ToString(),
                out ApplicationServiceBaseModel imageProcessingServiceConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.BarcodeScannerLoadport.ToString(),
                out ApplicationServiceBaseModel barcodeScannerLoadPortServiceConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.BarcodeScannerLeadFrameLoader.ToString(),
                out ApplicationServiceBaseModel barcodeScannerLeadFrameLoaderServiceConfigurationSettings);


            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.AutoAdjustableWorkholder.ToString(),
                out ApplicationServiceBaseModel autoAdjustableWorkholderConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MapVariableNamesToFieldNames.ToString(),
                out ApplicationServiceBaseModel mapVariableNamesToFieldNamesConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MockBarcodeScanner.ToString(),
                out ApplicationServiceBaseModel mockBarcodeScannerConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MockLeadframeWorkholder.ToString(),
                out ApplicationServiceBaseModel mockLeadframeWorkholderConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MockSmemaInlineMachine.ToString(),
                out ApplicationServiceBaseModel mockSmemaInlineMachineConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.MockDigitalIo.ToString(),
                out ApplicationServiceBaseModel mockDigitalIoConfigurationSettings);
            ApplicationConfigModel.ApplicationServices.TryGetValue(ServiceIds.AutoClamper.ToString(),
                out ApplicationServiceBaseModel autoClamperConfigurationSettings);

            // The null-conditional chain turns a missing entry or a null Settings into a null
            // typed object. Otherwise Json.NET's ToObject converts the stored JSON into the
            // settings class. Example: with no "SecsGem" key, SecsGemServiceSettings becomes null.
            LoadportServiceSettings =
                loadPortServiceConfigurationSettings?.Settings?.ToObject<LoadportServiceSettings>();
            SecsGemServiceSettings =
                secsGemServiceConfigurationSettings?.Settings?.ToObject<SecsGemServiceSettings>();
            TableMapServiceSettings =
                tableMapServiceConfigurationSettings?.Settings?.ToObject<TableMapServiceSettings>();
            TouchdownPositionSensorServiceSettings =
                touchDowPositionSensorServiceConfigurationSettings?.Settings?.ToObject<TouchdownPositionSensorServiceSettings>();
            ImageProcessingServiceSettings =
                imageProcessingServiceConfigurationSettings?.Settings?.ToObject<ImageProcessingServiceSettings>();
            BarcodeScannerLoadportServiceSettings =
                barcodeScannerLoadPortServiceConfigurationSettings?.Settings?.ToObject<BarcodeScannerLoadportServiceSettings>();
            BarcodeScannerLeadFrameLoaderServiceSettings =
                barcodeScannerLeadFrameLoaderServiceConfigurationSettings?.Settings?.ToObject<BarcodeScannerLeadFrameLoaderServiceSettings>();

            // The same conversion for the workholder, name-mapping and mock services; each becomes
            // null when its entry or its Settings is absent.
            AutoAdjustableWorkholderSettings =
                autoAdjustableWorkholderConfigurationSettings?.Settings?
                    .ToObject<AutoAdjustableWorkholderSettings>();
            MapVariableNamesToFieldNamesSettings =
                mapVariableNamesToFieldNamesConfigurationSettings?.Settings?
                    .ToObject<MapVariableNamesToFieldNamesSettings>();
            MockBarcodeScannerServiceSettings =
                mockBarcodeScannerConfigurationSettings?.Settings?.ToObject<MockBarcodeScannerServiceSettings>();
            MockLeadframeWorkholderSettings =
                mockLeadframeWorkholderConfigurationSettings?.Settings?.ToObject<MockLeadframeWorkholderSettings>();
            MockSmemaInlineMachineSettings =
                mockSmemaInlineMachineConfigurationSettings?.Settings?.ToObject<MockSmemaInlineMachineSettings>();
            MockDigitalIoServiceSettings =
                mockDigitalIoConfigurationSettings?.Settings?.ToObject<MockDigitalIoServiceSettings>();
            // AutoClamper settings come last; AutoClamperConfigurationViewModel is built from this
            // value further down.
            AutoClamperSettings =
                autoClamperConfigurationSettings?.Settings?.ToObject<AutoClamperSettings>();

            // ViewModels
            LoadportConfigurationViewModel = new LoadportConfigurationViewModel(LoadportServiceSettings);
            // Each view model gets the typed settings object built above. On save,
            // ApplicationConfigurationSaveConfig serializes the view model's Settings, not these
            // properties.
            SecsGemConfigurationViewModel = new SecsGemConfigurationViewModel(SecsGemServiceSettings);

            // Also needs MachineParameters.XYTableMapDataDir and Tester, so MachineParameters must
            // already be set, which the chained default constructor does.
            TableMapConfigurationViewModel = new TableMapConfigurationViewModel(MachineParameters.XYTableMapDataDir, TableMapServiceSettings, Tester);
            TouchdownPositionSensorConfigurationViewModel = new TouchdownPositionSensorConfigurationViewModel(TouchdownPositionSensorServiceSettings);
            ImageProcessingConfigurationViewModel = new ImageProcessingConfigurationViewModel(ImageProcessingServiceSettings);
            BarcodeScannerLoadportConfigurationViewModel = new BarcodeScannerLoadportConfigurationViewModel(BarcodeScannerLoadportServiceSettings);
            BarcodeScannerLeadFrameLoaderConfigurationViewModel = new BarcodeScannerLeadFrameLoaderConfigurationViewModel(BarcodeScannerLeadFrameLoaderServiceSettings);

            // The workholder view model receives Tester as well as its settings.
            AutoAdjustableWorkholderConfigurationViewModel = new AutoAdjustableWorkholderConfigurationViewModel(AutoAdjustableWorkholderSettings, Tester);
            AutoClamperConfigurationViewModel = new AutoClamperConfigurationViewModel(AutoClamperSettings);
            MapVariableNameToFieldNameConfigurationViewModel = new MapVariableNameToFieldNameConfigurationViewModel(MapVariableNamesToFieldNamesSettings);
            // The SPC field names go into the shared ServiceConfigurationCommandSingleton. A null
            // result leaves whatever field names it already held.
            var fieldNames = repository.GetAllSPCFields();
            if (fieldNames != null)
            {
                ServiceConfigurationCommandSingleton.Instance.FieldNames = fieldNames;
            }
            MockBarcodeScannerConfigurationViewModel = new MockBarcodeScannerConfigurationViewModel(MockBarcodeScannerServiceSettings);
            MockLeadframeWorkholderConfigurationViewModel = new MockLeadframeWorkholderConfigurationViewModel(MockLeadframeWorkholderSettings);
            MockSmemaConfigurationViewModel = new MockSmemaConfigurationViewModel(MockSmemaInlineMachineSettings);
            MockDigitalIoConfigurationViewModel = new MockDigitalIoConfigurationViewModel(MockDigitalIoServiceSettings);
            //Filling static resources
            Resources["ApplicationServices"] = ApplicationConfigModel.ApplicationServices;

            // Runs after the resource assignment, once InitializeComponent has created both MEF
            // list views.
            ImplementGrouping();

            #region Computation of the available methods for getting a concentricity correction

            // Any failure while choosing an algorithm goes to Utils.HandleException, so
            // construction still completes, possibly with no algorithm selected.
            try
            {
                // With both flags true the list holds three algorithms, so it is never null here.
                this.AvailableAlgorithmsToDetermineConcentricityCorrectionParameters =
                    GetAvailableMethodsForGettingConcentricityCorrection(true, true);

                // A stored algorithm name, held in the singular-named string property, selects the
                // object whose Name matches, and the result goes into the plural-named property. A
                // name that matches nothing makes FirstOrDefault yield null. Example: a name equal
                // to the imprint algorithm's Name picks that instance.
                if (!string.IsNullOrEmpty(this.MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameter))
                {
                    this.MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameters =
                        this.AvailableAlgorithmsToDetermineConcentricityCorrectionParameters.Where(
                            x =>
                                x.Name ==
                                this.MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameter)?.FirstOrDefault();
                }
                else
                {
                    // With no stored name, the first entry is chosen, which is the manual
                    // algorithm. The null-conditional yields null if the list itself is null.
                    this.MachineParameters.SelectedAlgorithmToDetermineConcentricityCorrectionParameters =
                        this.AvailableAlgorithmsToDetermineConcentricityCorrectionParameters?.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Reported like every other handler's errors; the selected algorithm keeps
                // whatever value it had before the failure.
                Utils.HandleException(ex);
            }

            #endregion
        }


        #endregion

        #region Commands
        /// <summary>
        /// Both commands are assigned only in the full constructor; with the default constructor
        /// alone they stay null.
        /// </summary>
        public ICommand ApplicationConfigurationSaveConfigCommand { get; private set; }
        public ICommand OpenServiceConfigurationCommand { get; private set; }

        /// <summary>
        /// Walks every entry of ApplicationServices and matches each entry's own ServiceId string,
        /// not its dictionary key, against the enum names. A matching entry has its Settings
        /// replaced by a fresh JObject of the view model's current Settings, and entries with other
        /// ids keep their old JSON. The whole model is then saved once, and after that the callback
        /// runs.
        /// </summary>
        protected virtual void ApplicationConfigurationSaveConfig()
        {
            foreach (var item in ApplicationConfigModel.ApplicationServices)
            {
                // Each entry has its own try, so one service failing to serialize is logged and
                // the loop goes on with the rest; the file is still saved with that entry's old
                // Settings.
                try
                {


                    if (item.Value.ServiceId == ServiceIds.LoadPort.ToString())
                    {
                        // JObject.FromObject builds the JSON from the view model's Settings as
                        // they are now, so unsaved edits made in the views are captured here.
                        item.Value.Settings = JObject.FromObject(LoadportConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.SecsGem.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(SecsGemConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.TableMap.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(TableMapConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.TouchdownPositionSensor.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(TouchdownPositionSensorConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.ImageProcessing.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(ImageProcessingConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.BarcodeScannerLoadport.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(BarcodeScannerLoadportConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.BarcodeScannerLeadFrameLoader.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(BarcodeScannerLeadFrameLoaderConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.AutoAdjustableWorkholder.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(AutoAdjustableWorkholderConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.MapVariableNamesToFieldNames.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(MapVariableNameToFieldNameConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.MockBarcodeScanner.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(MockBarcodeScannerConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.MockLeadframeWorkholder.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(MockLeadframeWorkholderConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.MockSmemaInlineMachine.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(MockSmemaConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.MockDigitalIo.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(MockDigitalIoConfigurationViewModel.Settings);
                    }
                    else if (item.Value.ServiceId == ServiceIds.AutoClamper.ToString())
                    {
                        item.Value.Settings = JObject.FromObject(AutoClamperConfigurationViewModel.Settings);
                    }

                }
                catch (Exception ex)
                {
                    // The trace names the failing service id before the exception itself is
                    // handled.
                    Trace.WriteLine($"Could not save the configuration settings for the service with id={item.Value.ServiceId}.");
                    Utils.HandleException(ex);
                }
            }

            // The returned model replaces ApplicationConfigModel, so the next save starts from
            // what the configuration service gave back.
            ApplicationConfigModel = _sigmaMainResolver.ApplicationConfigurationServiceUI.SaveConfigurationFile(
                    ApplicationConfigModel, _configurationDirectoryName, _configurationFolderName, _configurationFileName);

            // Runs only after SaveConfigurationFile has returned; a control built without the
            // callback just saves.
            _resolveAndInitializeServices?.Invoke();
            
        }

        /// <summary>
        /// For both MEF list views that have an ItemsSource, this adds a grouping by GroupName to
        /// the collection's default view. A list view whose ItemsSource is still null is skipped
        /// until a later call. Because GetDefaultView returns the same view for the same
        /// collection, any other control using that collection's default view is grouped too.
        /// </summary>
        protected virtual void ImplementGrouping()
        {
            foreach (var listView in new[] { lvMEFAssembliesOptional, lvMEFAssembliesOptionalDeveloperMachine })
            {
                if (listView.ItemsSource != null)
                {
                    // The cast assumes the default view is a CollectionView, which is what WPF
                    // returns for ordinary collections.
                    CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(listView.ItemsSource);
                    PropertyGroupDescription groupByGroupName = new PropertyGroupDescription("GroupName");
                    view.GroupDescriptions.Add(groupByGroupName);
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Every handler below calls Utils45.OperatorLogSend first, before its try block. Every
        /// handler below also sends its exceptions to Utils.HandleException, so a failing dialog or
        /// write does not escape the click event.
        /// </summary>
        private void btnMeasurementsReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The dialog opens in ReportDir and filters *.mrt templates. A null result means
                // nothing was chosen and leaves the current report name unchanged.
                string result = Utils.GetFileDialog(this.MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (result != null)
                {
                    this.MachineParameters.MeasurementsReportName = result;
                    Trace.WriteLine(string.Format("Measurements report changed to {0}", result));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnGRRReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Same picker as for the measurements report, but here both null and empty results
                // leave GRRReportName unchanged.
                string result = Utils.GetFileDialog(this.MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (!string.IsNullOrEmpty(result))
                {
                    this.MachineParameters.GRRReportName = result;
                    Trace.WriteLine(string.Format("GRR report changed to {0}", result));
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The calibration report uses the same directory and filter; only a non-empty path
                // is stored and traced.
                string result = Utils.GetFileDialog(this.MachineParameters.ReportDir, "Reports (.mrt)|*.mrt", "*.mrt");
                if (!string.IsNullOrEmpty(result))
                {
                    this.MachineParameters.CalibrationReportName = result;
                    Trace.WriteLine(string.Format("Calibration report changed to {0}", result));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnMEFComposeGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The token source is disposed when the using block ends. That happens after
                // doAction returns, because the compose call passes its token into
                // ComposeMEFGraph.
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    // The modal wait window runs the composition and is given cts, so composition
                    // can see cancellation through the token.
                    new WindowModalPleaseWait(Application.Current.MainWindow, "Please wait while locating new optional modules", cts).doAction(
                        () =>
                        {
                            MEFCompositionRoot.ComposeMEFGraph(cts.Token);
                        });
                }
                // Grouping is applied again after composition, so list views that now have an
                // ItemsSource also get grouped by GroupName.
                ImplementGrouping();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnMEFSaveSelectedExtensions_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Storing the configuration runs on a thread pool thread so the UI stays
                // responsive. Nothing after the await needs the UI thread, so
                // ConfigureAwait(false) is harmless here. Because the handler is async void, this
                // try/catch is the only place a Store failure is handled.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    // The null-conditional calls make a missing MachineParameters or Config skip
                    // the store silently.
                    this.MachineParameters?.Config?.Store();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGenerateErrorList_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    // Only assemblies already loaded into the current AppDomain are considered,
                    // and they are filtered by the company name "WELRORA".
                    var sigmaApplicationAssemblies =
                       AppDomain.CurrentDomain.GetAssemblies().FilterAssemblyByCompanyName("WELRORA");
                    // The header carries the current time and the entry assembly's version, and
                    // the full code list follows as a second trace line.
                    Trace.WriteLine(
                       $"Error list WELRORA Sigma as generated {Utils.FormatDateTime(DateTime.Now)} by version {Utils.GetEntryAssemblyVersion()}:");
                    Trace.WriteLine(ApplicationErrorByCategory.GetStringWithAllPossibleErrorCodes(sigmaApplicationAssemblies));

                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnErrorClearingPermissions_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Shown as a modal dialog through UtilsParentWindowTracking; the handler returns
                // only when the window closes.
                UtilsParentWindowTracking.WrapAroundShowDialogWindow(new Views.ViewWindowErrorClearingPermissions());
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnExportMEFGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Only the developer-machine MEF list is exported; when it is null, no dialog
                // appears.
                var mefAssemblies = this.MachineParameters.Config.MEFAssembliesOptionalDeveloperMachine;
                if (mefAssemblies != null)
                {

                    var dlg = new SaveFileDialog();
                    dlg.Filter = mefAssembliesFilter;
                    dlg.FilterIndex = 1;
                    dlg.InitialDirectory = Utils.BaseDir;
                    // The suggested name holds the current date as yyyyMMdd followed by a trailing
                    // " - ", leaving the user to finish the name. FilterIndex 1 selects the
                    // *.mefAssemblies entry of mefAssembliesFilter.
                    dlg.FileName = "Config - " + DateTime.Now.ToString("yyyyMMdd") + " - ";

                    if (dlg.ShowDialog() == true)
                    {
                        // Written only when the dialog returns true; Cancel returns false and
                        // nothing is written.
                        WriteMefAssemblies(dlg.FileName, mefAssemblies);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnImportMEFGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var dlg = new OpenFileDialog
                {
                    Filter = mefAssembliesFilter,
                    InitialDirectory = Utils.BaseDir
                };

                // The dialog runs on the UI thread; only the reading and storing move to the
                // background.
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Reading '" + dlg.FileName + "' and storing new config");
                        // ReadMefAssemblies throws CondorSigmaException for a file with no end
                        // tag. That exception reaches the catch below through the await, and the
                        // current list stays as it was.
                        this.MachineParameters.Config.MEFAssembliesOptionalDeveloperMachine = ReadMefAssemblies(dlg.FileName);
                        this.MachineParameters?.Config?.Store();
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnPicturePath_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The WinForms folder dialog starts at the current PictureDir and lets the user
                // create a folder. The using block disposes it after the choice.
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog()
                { ShowNewFolderButton = true, SelectedPath = this.MachineParameters.PictureDir })
                {
                    // Only OK writes the new path; Cancel keeps the old one.
                    if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.MachineParameters.PictureDir = fb.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnResultsPath_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Same pattern for ResultsDir: the dialog starts at the current value and only OK
                // replaces it.
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog()
                { ShowNewFolderButton = true, SelectedPath = this.MachineParameters.ResultsDir })
                {
                    if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.MachineParameters.ResultsDir = fb.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnResultcodeImagesPath_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Same pattern for ResultcodeImagesDir.
                using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog()
                { ShowNewFolderButton = true, SelectedPath = this.MachineParameters.ResultcodeImagesDir })
                {
                    if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.MachineParameters.ResultcodeImagesDir = fb.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnAdditionalInfo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // With no stored bytes, the editor receives an empty string.
                string xmlString = string.Empty;
                if (this.MachineParameters.Config.AdditionalPathInformation != null)
                {
                    xmlString = Utils.ByteArrayToString(this.MachineParameters.Config.AdditionalPathInformation);
                }
                // Field names are fetched fresh on each click, unlike the constructor's copy in
                // ServiceConfigurationCommandSingleton.
                var fieldNames = repository.GetAllSPCFields();
                // The editor is owned by the window that contains this control. It returns the
                // edited string, built from the stored text and the SPC field names.
                string resultXmlString =
                    MeasurementPictureFileNameAdditionalInfo.AdditionalInfo(Window.GetWindow(this), xmlString, fieldNames);
                // The stored bytes are replaced only when the text actually changed. An unchanged
                // result, such as the same string coming back after Cancel or no edits, leaves
                // AdditionalPathInformation untouched.
                if (resultXmlString != xmlString)
                {
                    this.MachineParameters.Config.AdditionalPathInformation = Utils.StringToByteArray(resultXmlString);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Gets the available concentricity determining algorithms based on hardware installed.
        /// E.g. One can't really expect to be able to determine the concentricity correction parameters automatically 
        /// without the appropriate camera available in the machine.
        /// </summary>
        private IEnumerable<IDetermineConcentricityCorrectionParameters>
            GetAvailableMethodsForGettingConcentricityCorrection(bool camerasAvailable, bool halconLicense)
        {
            // When camerasAvailable is false the method returns null, not an empty list, so
            // callers must use null-conditional access, as the constructor does. Example: (true,
            // false) yields two algorithms, manual then imprint, and (true, true) adds computer
            // vision as the third.
            if (camerasAvailable)
            {
                var availableAlgorithms = new List<IDetermineConcentricityCorrectionParameters>
                {
                    new DetermineConcentricityCorrectionParametersManually()
                };
                availableAlgorithms.Add(new DetermineConcentricityCorrectionParametersWithImprint());
                if (halconLicense)
                {
                    availableAlgorithms.Add(new DetermineConcentricityCorrectionParametersWithComputerVision());
                }
                return availableAlgorithms;
            }
            else { return null; }
        }

        /// <summary>
        /// Writes a mefAssemblies root with one SelectableMefAssemblyNameAndPath element per entry,
        /// whose content comes from the entry's own WriteXml; ReadMefAssemblies expects exactly
        /// these element names. Disposing the writer at the end of the using block closes the file.
        /// </summary>
        private static void WriteMefAssemblies(string path, IEnumerable<SelectableMefAssemblyNameAndPath> mefAssemblies)
        {
            Trace.WriteLine($"Saving '{path}'");
            using (XmlWriter writer = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement("mefAssemblies");
                foreach (var assembly in mefAssemblies)
                {
                    writer.WriteStartElement("SelectableMefAssemblyNameAndPath");
                    assembly.WriteXml(writer);
                    writer.WriteEndElement();
                }
                // With no entries, XmlWriter writes the root as an empty element.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the file node by node until the first end tag. The root element is passed over,
        /// and each SelectableMefAssemblyNameAndPath element is handed to ReadXml, which reads from
        /// the current position. The loop returns at the first EndElement it meets, so each ReadXml
        /// must consume its element through its own end tag. Otherwise the entry's end tag would
        /// stop the loop after the first entry.
        /// </summary>
        private static List<SelectableMefAssemblyNameAndPath> ReadMefAssemblies(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                List<SelectableMefAssemblyNameAndPath> mefAssemblies = new List<SelectableMefAssemblyNameAndPath>();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "mefAssemblies":
                                    break;
                                // The entry is added in file order, so the imported list keeps the
                                // exported order.
                                case "SelectableMefAssemblyNameAndPath":
                                    var mefAssembly = new SelectableMefAssemblyNameAndPath();
                                    mefAssembly.ReadXml(reader);
                                    mefAssemblies.Add(mefAssembly);
                                    break;
                                // Unknown elements are ignored, but their end tags still end the
                                // loop.
                                default:
                                    break;
                            }
                            break;
                        // The first end tag seen is treated as the end of the whole list. It is
                        // consumed, the reader's current node name is traced, and the list
                        // collected so far is returned.
                        case XmlNodeType.EndElement:
                            reader.ReadEndElement();
                            Trace.WriteLine(reader.Name);
                            return mefAssemblies;
                    }
                }
            }
            // Reached when the reader runs out of nodes without any end tag. That includes a root
            // written as an empty element, since such an element produces no EndElement node.
            throw new CondorSigmaException($"Error reading '{path}'", ApplicationErrors.ConfigurationError);
        }

        #endregion

    }
}
