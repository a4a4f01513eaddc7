/*
 * Builds and wires the main window of the application. The constructor loads the machine
 * parameters and the object factory; a failure in either of these two goes through
 * ExecuteCloseAppOnException. Every other setup step goes through ExecuteContinueOnException, so a
 * failing step does not stop the ones after it. Most tab screens are built lazily: a placeholder's
 * RequestBringIntoView handler creates its content once when it is visible and enabled, and drops
 * it otherwise. The steps share state through MachineParameters, Tester, _repository,
 * SoftwareAuthorisations and SideBarText, so the order of the initialization calls matters.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;

using AutomationModel.Entries;
using AutomationModel.Helpers;

using DialogServiceProvider;

using Microsoft.Win32;


using WELRORA.ApplicationService.Models;
using WELRORA.AutoClamper;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService;
using WELRORA.Autograding;
using WELRORA.AutomationDataService.Services;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.BarCodeDataCodeService;
using WELRORA.BaseClasses;
using WELRORA.CameraManagementService;

using WELRORA.CoreCondorSigma;
using WELRORA.DatabaseFunctionality;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.ImageProcessing;
using WELRORA.LeadframeLoadingAlgorithmService.Services;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.SerializationService;
using WELRORA.OCR;
using WELRORA.PluggableDeviceFactory;
using WELRORA.RecipeExecutionEngine;
using WELRORA.ResultCodesCore;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.SPCModel.Services;
using WELRORA.SubstrateMapService;
using WELRORA.ToolInspection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WorkholderForLeadframesAutoAdjustable;


using Path = System.IO.Path;

#endregion

namespace WELRORA.CondorSigma
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public sealed partial class MainWindow : IDisposable, IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication, INotifyPropertyChanged
  {
    /// <summary>
    /// Each lock is a separate instance, so code holding one of them does not block code that holds
    /// another.
    /// </summary>
    readonly object _syncObjectErrors = new LockClass();
    readonly object _syncObjectResolvableErrors = new LockClass();
    readonly object _syncObjectErrorFile = new LockClass();
    
    /// <summary>
    /// Folder paths are fixed at construction and resolved under Utils.BaseDir, so they follow
    /// wherever that base directory points.
    /// </summary>
    private readonly string _camerasFolderName = Path.Combine(Utils.BaseDir, "Cameras");
    private readonly string _autoFocusFolderName = Path.Combine(Utils.BaseDir, "AutoFocus");

    /// <summary>
    /// The authorization configuration and its signature file sit side by side under the base
    /// directory.
    /// </summary>
    private readonly string _authorizationConfigurationFile = Path.Combine(Utils.BaseDir, "configuration.pelvilia");
    private readonly string _authorizationSignatureFile = Path.Combine(Utils.BaseDir, "configuration.sig");
    private readonly string _configurationDirectoryName = Path.Combine(Utils.BaseDir, "Configuration");

    /// <summary>
    /// Maps each ServiceIds value to a freshly constructed configuration model of the matching
    /// type. Collection initializers call Add, so a repeated key would throw ArgumentException
    /// while the window is being constructed. The field is public and mutable, so callers can
    /// replace entries.
    /// </summary>
    public Dictionary<ServiceIds, ApplicationServiceBaseModel> ServiceConfigurations = new Dictionary<ServiceIds, ApplicationServiceBaseModel>()
    {
      { ServiceIds.AutoAdjustableWorkholder, new AutoAdjustableWorkholderServiceConfigurationModel() },        
      { ServiceIds.AutoGrader, new AutoGradingServiceConfigurationModel() },
      { ServiceIds.BarcodeScannerLeadframeLoader, new BarcodeScannerLeadFrameLoaderServiceConfigurationModel() },
      { ServiceIds.BarcodeScannerLoadport, new BarcodeScannerLoadportServiceConfigurationModel() },
      { ServiceIds.ImageProcessor, new ImageProcessingServiceConfigurationModel() },
      { ServiceIds.LightCurtain, new LightCurtainConfigurationModel() },
      { ServiceIds.Loadport, new LoadportServiceConfigurationModel() },
      { ServiceIds.MapVariablesToFieldNames, new MapVariableNamesToFieldNamesConfigurationModel() },
      { ServiceIds.OCR, new OCRServiceConfigurationModel()},
      { ServiceIds.SecsGem, new SecsGemServiceConfigurationModel() },
      { ServiceIds.TableMap, new TableMapServiceConfigurationModel() },
      { ServiceIds.TouchdownPositionSensor, new TouchdownPositionSensorServiceConfigurationModel() },
      { ServiceIds.MockBarcodeScanner, new MockBarcodeScannerConfigurationModel() },
      { ServiceIds.MockCamera, new MockCameraConfigurationModel() },
      { ServiceIds.MockLeadframeWorkholder, new MockLeadframeWorkholderConfigurationModel() },
      { ServiceIds.MockLightCurtain, new MockLightCurtainConfigurationModel() },
      { ServiceIds.MockLeadframeLoader, new MockLeadframeLoaderConfigurationModel() },
      { ServiceIds.MockPtiRequestRecipeName, new MockPtiRequestRecipeNameConfigurationModel() },
      { ServiceIds.MockStacklight, new MockStacklightConfigurationModel() },
      { ServiceIds.MockSmemaInlineMachine, new MockSmemaInlineMachineConfigurationModel() },
      { ServiceIds.MockDigitalIo, new MockDigitalIoConfigurationModel() },
      { ServiceIds.BarCodeOrDataCode, new BarCodeOrDataCodeConfigurationModel() },
      { ServiceIds.ToolInspector, new ToolInspectionServiceConfigurationModel() },
      { ServiceIds.AutoClamper, new AutoClamperConfigurationModel() },
    };

    private ObservableCollection<BaseError> _errors = new ObservableCollection<BaseError>();
    /// <summary>
    /// The setter only swaps the backing field and raises no PropertyChanged. Bindings react to
    /// item changes through the ObservableCollection's own events, not to a replaced collection.
    /// </summary>
    public ObservableCollection<BaseError> Errors
    {
      get { return _errors; }
      set
      {
        _errors = value;
      }
    }
    private ObservableCollection<BaseError> _resolvableErrors = new ObservableCollection<BaseError>();
    /// <summary>
    /// Follows the same pattern as Errors: the setter replaces the collection without any change
    /// notification.
    /// </summary>
    public ObservableCollection<BaseError> ResolvableErrors
    {
      get { return _resolvableErrors; }
      set
      {
        _resolvableErrors = value;
      }
    }


    public MainWindow()
    {
      InitializeComponent();
      // Binds the window to itself, so XAML bindings resolve against the properties of this class.
      DataContext = this;
      // The dialog service is created with this window before any step that may show a dialog,
      // such as InitializeStackLight, which passes _dialogService on.
      _dialogService = new DialogServiceProviderImpl(this);

      // Context menu's are weird attached to a context and not to the window,
      // which make names to be out of scope. So move the names to the right scope.
      foreach (var obj in new[] { contextMenuWafermapWindow, contextMenuAutomationTab })
          NameScope.SetNameScope(obj, NameScope.GetNameScope(this));

      // These handlers attach to static events, so the Utils class keeps a reference to this
      // window for as long as the handlers stay attached.
      WELRORA.UtilsManaged.Utils.ApplicationExceptionOccurred                           += Utils_ApplicationExceptionOccurred;
      WELRORA.UtilsManaged.Utils.ProgressChanged              += Utils_ProgressChanged;

      var settings = Properties.Settings.Default;
      // Writes the settings type and the full app.config content to the trace output at every
      // start.
      Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
      Trace.WriteLine(GetAppConfig());

      SetTitle();

      ExecuteCloseAppOnException(() =>
      {
        // The cast requires Context's MachineParameters to be this project's MachineParameters
        // type. Any exception, including an InvalidCastException, goes to
        // ExecuteCloseAppOnException with the message below.
        MachineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
      }, true, "Failed to create an instance of the machine parameters.");
      ExecuteContinueOnException(InitializeMEF);

      ExecuteCloseAppOnException(() =>
      {
        // The factory is built on Context's composition container after the first InitializeMEF
        // call, and before GetRepository runs.
        _objectFactory = new CondorSigmaObjectFactory4MEFWithDeserializationSupport(Context.GetInstance().CompositionContainer);
      }, true, "Failed to create an instance of the object factory.");
      ExecuteContinueOnException(GetRepository);

      // From here on MachineParameters is dereferenced without a null check, so these lines depend
      // on the assignment above having succeeded.
      menuOptions.DataContext = MachineParameters;

      placeHolderMethodGroups.DataContext = MachineParameters;

      // Must run after MachineParameters is assigned, because the directories come from its
      // configuration.
      MachineParameters.CreateDirectories();

      // SystemEvents.SessionEnding is static, so this subscription also keeps a reference to the
      // window.
      SystemEvents.SessionEnding += SystemEvents_SessionEnding;

      // FindResource throws when the key is missing, and the as-cast yields null for a resource of
      // another type. Either way the brush stays unset and startup goes on.
      ExecuteContinueOnException(() => { WELRORA_Red_Color = FindResource("PELVILIA_Red") as SolidColorBrush; });

      ExecuteContinueOnException(InitializeMEF);
      // The order matters: InitializeStackLight reads _stackLight and _mockStacklight, and the
      // peripherals are removed before they are added again. Injection into MachineParameters
      // comes last.
      ExecuteContinueOnException(LoadTweezers);
      ExecuteContinueOnException(InitializeStackLight);
      ExecuteContinueOnException(RemovePeripheralsWithMultipleInstances);
      ExecuteContinueOnException(AddPeripheralsWithMultipleInstances);
      ExecuteContinueOnException(InjectInjectablesInMachineParameters);

      // These handlers are attached only after the injection step, so changes made during setup do
      // not reach them.
      MachineParameters.PropertyChanged += MachineParameters_PropertyChanged;
      MachineParameters.UserChanged += MachineParameters_UserChanged;

      // On a UI culture change, the handler updates the flow direction and the top-to-bottom flag
      // when a culture is given. It sets the reload flag in every case, including a null culture,
      // which makes the user groups screen rebuild on its next visit.
      WELRORA.UtilsManaged.CultureInfoHelper.UICultureChanged +=
        (_, e) =>
        {
          var newUICulture = e.NewUICulture;
          if (newUICulture != null)
          {
            var textInfo = newUICulture.TextInfo;
            FlowDirection = textInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            IsTopToBottomLanguage = WELRORA.UtilsManaged.CultureInfoHelper.IsTopToBottomLanguage(newUICulture);
          }
          _softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = true;
        };
        
      // Both image paths are static, so they apply to every ResultCode and FieldItem in the
      // process.
      WELRORA.ResultCodesCore.ResultCode.ImageDirectory = MachineParameters.ResultcodeImagesDir;
      FieldItem.FieldItemImagesPath = MachineParameters.FieldItemImagesDir;

      this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
      Closing += MainWindow_Closing;
      // IoC setup runs before the placeholder handlers are registered, and InitializeTester runs
      // before the automation data service and user rights. Both of those read Tester.
      ExecuteContinueOnException(InitializeIoCContainer);
      ExecuteContinueOnException(InitializeBringIntoViewsForPlaceHolders);

      ExecuteContinueOnException(InitializeTester);
      ExecuteContinueOnException(InitializeHalconScriptRunner);
      
      ExecuteContinueOnException(InitializeSpc);

      ExecuteContinueOnException(InitializeCameraServices);
      ExecuteContinueOnException(InitializeAutomationDataService);
      ExecuteContinueOnException(InitializeUserRights);

      // Thread state logging is started only when the LogThreadStates setting is true; otherwise
      // _threadStatsLogger stays unassigned.
      if (WELRORA.CondorSigma.Properties.Settings.Default.LogThreadStates)
        _threadStatsLogger = new WELRORA.UtilsManaged.ThreadStatsLogger();
    }

    /// <summary>
    /// Creates the system state manager with the real stacklight when one was found, and otherwise
    /// with the mock stacklight. The mapper comes from a null-conditional chain, so it is passed on
    /// as null when MachineParameters or Config is missing.
    /// </summary>
    private void InitializeStackLight()
    {
      var stacklightStateMapper = MachineParameters?.Config?.SemiE10ToStacklightStateMapper;
      if (_stackLight != null)
      {
        var stackLight = _stackLight;
        _systemStateManager = new SystemStateManager(stackLight, stacklightStateMapper, _dialogService);
      }
      else
        _systemStateManager = new SystemStateManager(_mockStacklight, stacklightStateMapper, _dialogService);
    }

    private void InitializeAutomationDataService()
    {
      // Stores the resolved service in the static Automation.AutomationDataService, so it is
      // shared beyond this window.
      Automation.AutomationDataService = SigmaApplicationResolver.SigmaMainResolver.ResolveService<IAutomationDataServiceUI>();
      // MachineParameters itself serves as the SPC data provider settings.
      ISPCDataProviderSettings dataProviderSettings = MachineParameters;

      // Needs _repository from GetRepository and Tester from InitializeTester, which is why this
      // step runs after both.
      Automation.AutomationDataService.Initialize(_repository, dataProviderSettings, Tester);
    }
    private void InitializeBringIntoViewsForPlaceHolders()
      // PlaceHolder For SoftwareSettings
    {
      // Each handler follows one pattern. When the placeholder is visible and enabled, it sets the
      // side bar text and builds the screen only if no content exists yet. Otherwise it sets the
      // content to null, so the screen is built fresh on the next visit. Exceptions go to
      // Utils.HandleException.
      placeHolderSoftwareSettings.RequestBringIntoView += (_, __) =>
      {
        try
        {          
          if (placeHolderSoftwareSettings.Visibility == Visibility.Visible && placeHolderSoftwareSettings.IsEnabled)
          {
            if (MainTabControlMenu.SelectedIndex == 0) //only display the settings text if we are on the main software settings tab, not the 'Supporting Software Settings' tab
              SideBarText = WELRORA.CondorSigma.Resources.Software_settings;
            if (groupSoftwareSettings.Content == null)
            {
              // Passes ResolveAndInitializeServices as a callback, so the settings screen can
              // trigger service setup in this window.
              groupSoftwareSettings.Content = new UserControlSoftwareSettings(this, this, Tester, SigmaApplicationResolver?.SigmaMainResolver, ApplicationConfigModel, ResolveAndInitializeServices);
            }
          }
          else
            groupSoftwareSettings.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderResultcodeGroup.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderResultcodeGroup.Visibility == Visibility.Visible && placeHolderResultcodeGroup.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Resultcode_groups;
            if (placeHolderResultcodeGroup.Content == null)
            {
              placeHolderResultcodeGroup.Content = SPCModel.SPCModel.GetResultcodegroupsEditor();
            }
          }
          else
            placeHolderResultcodeGroup.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeholderQueryScreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          // Unlike the other handlers, this one returns early when the screen is hidden and never
          // clears its content, so the query overview survives being hidden.
          if (placeholderQueryScreen.Visibility != Visibility.Visible || !placeholderQueryScreen.IsEnabled) return;
          SideBarText = WELRORA.CondorSigma.Resources.Query;

          // Authorisations are applied on every visit, and only when both the authorisations and a
          // current user exist.
          if (SoftwareAuthorisations != null && MachineParameters.CurrentUser != null)
          {
            // The cast requires SoftwareAuthorisations to be a UserInterfaceAuthorisations. Any
            // other type throws InvalidCastException, which the catch below handles.
            SpcQueryModelService.SetQueryScreenAuthorisations(((UserInterfaceAuthorisations)SoftwareAuthorisations).Authorisations, MachineParameters.CurrentUser.IsWELRORAUser);
          }

          if (placeholderQueryScreen.Content == null)
          {
            placeholderQueryScreen.Content = SpcQueryModelService.GetQueriesOverview(SPCServicesForQuery.Instance);
          }
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeholderForms.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeholderForms.Visibility == Visibility.Visible && placeholderForms.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Form_editor;
            if (placeholderForms.Content == null)
            {
              placeholderForms.Content = SPCModel.SPCModel.GetSPCFormsEditor();
            }
          }
          else
            placeholderForms.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };


      placeHolderMethodGroups.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderMethodGroups.Visibility == Visibility.Visible && placeHolderMethodGroups.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Method_groups;
            if (placeHolderMethodGroups.Content == null)
            {
              placeHolderMethodGroups.Content = new UserControlMethodGroups(Tester);
            }
          }
          else
            placeHolderMethodGroups.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeholderMethods.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeholderMethods.Visibility == Visibility.Visible && placeholderMethods.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Methods;
              
            if (placeholderMethods.Content == null)
            {              
              placeholderMethods.Content = SPCModel.SPCModel.GetMethodsOverview();       
            }
            // Screen authorisations are reapplied on every visit, even when the overview already
            // exists, so rights changes show up without a rebuild.
            SPCModel.SPCModel.SetMethodsScreenAuthorisations(((UserInterfaceAuthorisations)SoftwareAuthorisations).Authorisations);    
          }
          else
            placeholderMethods.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderUsersScreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderUsersScreen.Visibility == Visibility.Visible && placeHolderUsersScreen.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Users;
            // An existing users screen is kept as it is; a new one is created only when the
            // placeholder is empty.
            if (placeHolderUsersScreen.Content != null) return;
            var userScreen = new UserControlUsers();
            placeHolderUsersScreen.Content = userScreen;
          }
          else
            placeHolderUsersScreen.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderUserGroupsScreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderUserGroupsScreen.Visibility == Visibility.Visible && placeHolderUserGroupsScreen.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.User_authorisation_groups;
            // The screen is rebuilt when it is missing, and also after a UI culture change. This
            // refreshes its texts even though content already exists.
            if (placeHolderUserGroupsScreen.Content != null && !_softwareAuthorizationShouldBeReloadedBecauseOfCultureChange) return;
            //Gets an up to date copy of all user control lists for user rights (incase they have changed)
            QueryUserControlsforUserRights();
            //Ui Screen to edit user groups
            placeHolderUserGroupsScreen.Content = new UserControlUserGroups(SoftwareAuthorisations);
            // The flag is cleared only after a successful rebuild. If the rebuild throws, the flag
            // stays set and the next visit tries again.
            _softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = false;
          }
          else
            placeHolderUserGroupsScreen.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderTestScreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderTestScreen.Visibility == Visibility.Visible && placeHolderTestScreen.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Test;
            if (placeHolderTestScreen.Content == null)
            {
              BringTestScreenIntoView();
            }
          }
          else
            placeHolderTestScreen.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };
      // Exposes the test screen builder through a static delegate, so other code can rebuild this
      // window's test screen. The delegate keeps a reference to the window.
      AutomationModel.Helpers.WindowHelper.ReloadMainTesterScreen = BringTestScreenIntoView;

      //Placeholder for the GRR screen.
      placeHolderGRRscreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderGRRscreen.Visibility == Visibility.Visible && placeHolderGRRscreen.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.GRR;
            if (placeHolderGRRscreen.Content == null)
              BringGrrScreenIntoView();
          }
          else
            placeHolderGRRscreen.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderAutomation.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderAutomation.Visibility == Visibility.Visible && placeHolderAutomation.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Automation;
            if (placeHolderAutomation.Content == null)
              BringAutomationIntoView();
          }
          else
            placeHolderAutomation.Content = null;
        }
        catch (System.Data.EntityCommandExecutionException ex)
        {
          Utils.ReportError(new CollectedDatabaseFunctionsException(@"Database error (may have to be updated)", ApplicationErrorsDb.CollectedException, ex));
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      // Selecting a tab shows its placeholder, which is then brought into view: that builds its screen.
      foreach (var placeHolder in new[] { placeHolderSoftwareSettings, placeHolderResultcodeGroup, placeholderQueryScreen, placeholderForms, placeHolderMethodGroups, placeholderMethods,
        placeHolderUsersScreen, placeHolderUserGroupsScreen, placeHolderTestScreen, placeHolderGRRscreen, placeHolderAutomation,
        placeHolderTesterSetup, placeHolderMUSetup, placeHolderCalibration, placeholderSPCDataExport })
        placeHolder.IsVisibleChanged += (_, e) => { if ((bool)e.NewValue) placeHolder.BringIntoView(); };

      // Handlers registered after the visibility loop above still run, because the loop only calls
      // BringIntoView and the event fires when it is raised.
      placeHolderTesterSetup.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderTesterSetup.Visibility == Visibility.Visible && placeHolderTesterSetup.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Tester_setup;
            if (placeHolderTesterSetup.Content == null)
              placeHolderTesterSetup.Content = new UserControlTesterSetup(Tester, this);
          }
          else
            placeHolderTesterSetup.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };


      placeHolderMUSetup.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderMUSetup.Visibility == Visibility.Visible && placeHolderMUSetup.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.MU_setup;
            if (placeHolderMUSetup.Content != null) return;
            Trace.WriteLine("Load the MU setup");
            // The MU setup control receives the tester and this window; the trace line marks when
            // it is first created.
            placeHolderMUSetup.Content = new UserControlMUSetup(Tester, this);
          }
          else
            placeHolderMUSetup.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      placeHolderCalibration.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeHolderCalibration.Visibility == Visibility.Visible && placeHolderCalibration.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.Calibration;
            if (placeHolderCalibration.Content == null)
              placeHolderCalibration.Content = new UserControlCalibration(Tester, _repository, this);
          }
          else
            placeHolderCalibration.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };


      placeholderSPCDataExport.RequestBringIntoView += (_, __) =>
      {
        try
        {
          if (placeholderSPCDataExport.Visibility == Visibility.Visible && placeholderSPCDataExport.IsEnabled)
          {
            SideBarText = WELRORA.CondorSigma.Resources.SPCExport;
            // The export screen is built only once export types are available. While
            // AvailableExportTypes is null, the placeholder stays empty and the check repeats on
            // each visit.
            if (placeholderSPCDataExport.Content == null && MachineParameters.AvailableExportTypes != null)
            {
              placeholderSPCDataExport.Content = new UserControlSPCDataExport();
            }
          }
          else
            placeholderSPCDataExport.Content = null;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      // There is no visibility check here and the content is never cleared. The info control is
      // built once from the GetOverview result at first view and then stays as it is.
      TabItemInfoTester.RequestBringIntoView += (_, __) =>
      {
        try
        {
          SideBarText = WELRORA.CondorSigma.Resources.Tester_information;
          if (placeHolderInfoTester.Content == null)
            placeHolderInfoTester.Content = new UserControlInfo(GetOverview());
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      uiElementInfoMessages.RequestBringIntoView += (_, __) =>
      {
        try
        {
          SideBarText = WELRORA.CondorSigma.Resources.Software_information;

          // Don't clear the errors in the list, because sometimes
          // the screen is in the background and is not being viewed.
          // This can have the problem that a red spot shows it
          // has errors but is already visited. Clear will be
          // done in unloaded event.
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };

      // The first Unloaded event is ignored. For example, the first event raises the counter to 1
      // and does nothing; the second raises it to 2, which is above 1, so the current error count
      // is recorded as viewed.
      uiElementInfoMessages.Unloaded += (_, __) => { if (++_nrOfTimesInUnloaded > 1) NrOfErrorsLastViewed = NrOfErrors; };

      // The service screen tab only updates the side bar text; it has no lazily built content.
      TabItemServiceScreen.RequestBringIntoView += (_, __) =>
      {
        try
        {
          SideBarText = WELRORA.CondorSigma.Resources.Service_screen;
        }
        catch (Exception ex)
        {
          Utils.HandleException(ex);
        }
      };
    }

    /// <summary>
    /// A null tweezer container leaves _tweezers null without an error.
    /// </summary>
    private void LoadTweezers()
    {
      try
      {
        _tweezers = _tweezerContainer?.GetAll();
      }
      //this line is a bit hacky, but without it, it is known to produce:
      //System.DllNotFoundException: Exception from HRESULT: 0x8000FFFF (C000013A)
      //I found this to be the simplest way to catch this exception
      catch (System.DllNotFoundException dllNotFoundException)
      when (dllNotFoundException.Message.Contains("WELRORA.Communications.dll"))
      {
        // The exception is rethrown with a dedicated error code and an install hint, and the
        // original exception is kept as the inner exception.
        throw new CondorSigmaException("Cannot control the tweezer. Try installing 'vcredist_x64.exe' from Resources\\Install\\Microsoft", ApplicationErrors.MicrosoftVCRedistributables64NotInstalled, dllNotFoundException);
      }
    }

    /// <summary>
    /// User controls are queried before authorizations are set, so the authorizations cover the
    /// current controls. When a user is already set, nothing else happens. Without a user, the
    /// method needs a connected tester and disables its joysticks. Without a tester, it throws
    /// NotConnected, which ExecuteContinueOnException receives.
    /// </summary>
    private void InitializeUserRights()
    {
      QueryUserControlsforUserRights();
      SetUserAuthorizations();
      if (User != null)
      {
        return;
      }
      if (Tester == null)
      {
        throw new CondorSigmaException("Tester not connected",
          ApplicationErrors.NotConnected);
      }

      ((IGeneralControlApi)Tester).EnableJoysticks(false, false);
    }
  }
}
