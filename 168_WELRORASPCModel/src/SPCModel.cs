/*
 * Holds the services the host hands in and builds the SPC WPF screens, dialogs and graph windows
 * from them. The host calls Set, SetUserRightsEvaluator and SetAutoGradingService; after that the
 * getters return those references and the view builders read them. The graph builders use the
 * stored data provider and settings, so Set must run before any graph is requested. The
 * authorisation methods pick the entries for one screen out of a shared list and pass them to that
 * screen's singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.Autograding.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCModel.Services;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCModel	
{
  public static class SPCModel
  {
    /// <summary>
    /// Assigned only through SetUserRightsEvaluator, so Set leaves it unchanged.
    /// </summary>
    private static IUserRightsEvaluator _userRightsEvaluator;
    /// <summary>
    /// This and the following service fields stay null until Set runs, and each later call to Set
    /// overwrites all eight of them.
    /// </summary>
    private static ITester _tester = null;
    private static IMachineParameters _machineParameters = null;
    private static IApplicationDirectories _applicationDirectories = null;
    private static IAutogradingServiceUI _autogradingService = null;
    private static IReportNameProvider _reportNameProvider = null;
    private static ISPCDataProviderInterface _spcDataProviderInterface = null;
    private static ISPCDataProviderSettings _spcDataProviderSettings = null;
    private static IGradingWindowServices _gradingWindowServices = null;
    private static ISPCWarningWindowServices _spcWarningWindowServices = null;
    private static ViewModelResultcodeGroupEditor _viewResultcodeGroupsEditor = null;

    public static ITester GetTester()
    {
      return _tester;
    }

    public static IMachineParameters GetMachineParameters()
    {
      return _machineParameters;
    }
    
    public static IUserRightsEvaluator GetUserRightsEvaluator()
    {
      return _userRightsEvaluator;
    }

    /// <summary>
    /// The argument must not be null, because its ParentWindow is read straight away.
    /// </summary>
    public static void SetUserRightsEvaluator(IUserRightsEvaluator userRightsEvaluator)
    {
      _userRightsEvaluator = userRightsEvaluator;
      // A null ParentWindow leaves whatever parent UtilsParentWindowTracking already holds.
      if (_userRightsEvaluator.ParentWindow != null)
      {
        UtilsParentWindowTracking.SetCurrentParent(_userRightsEvaluator.ParentWindow);
      }
    }

    public static IApplicationDirectories GetApplicationDirectories()
    {
      return _applicationDirectories;
    }

    public static IReportNameProvider GetReportNameProvider()
    {
      return _reportNameProvider;
    }

    public static ISPCDataProviderInterface GetSPCDataProviderInterface()
    {
      return _spcDataProviderInterface;
    }

    public static ISPCDataProviderSettings GetSPCDataProviderSettings()
    {
      return _spcDataProviderSettings;
    }

    public static IGradingWindowServices GetGradingWindowServices()
    {
      return _gradingWindowServices;
    }

    public static ISPCWarningWindowServices GetSPCWarningWindowServices()
    {
      return _spcWarningWindowServices;
    }

    /// <summary>
    /// Stores each argument exactly as given, nulls included, with no checks; the auto-grading
    /// service and the rights evaluator are set by their own methods.
    /// </summary>
    public static void Set(ITester tester, IMachineParameters machineParameters, IApplicationDirectories applicationDirectories, IReportNameProvider reportNameProvider, ISPCDataProviderInterface spcdataproviderInterface, ISPCDataProviderSettings spcdataproviderSettings, IGradingWindowServices gradingWindowServices, ISPCWarningWindowServices spcWarningWindowServices)
    {
      _tester = tester;
      _machineParameters = machineParameters;
      _applicationDirectories = applicationDirectories;
      _reportNameProvider = reportNameProvider;
      _spcDataProviderInterface = spcdataproviderInterface;
      _spcDataProviderSettings = spcdataproviderSettings;
      _gradingWindowServices = gradingWindowServices;
      _spcWarningWindowServices = spcWarningWindowServices;
    }

    public static void SetAutoGradingService(IAutogradingServiceUI autogradingService)
    {
      _autogradingService = autogradingService;
    }

    public static IAutogradingServiceUI GetAutoGradingService()
    {
      return _autogradingService;
    }

    public static UIElement GetSPCFormsEditor(ISPCForms selectedForm = null)
    {
      return FormServices.GetFormEditorUI(selectedForm);
    }

    public static UIElement GetMethodsOverview()
    {
      return new ViewMethods {DataContext = new ViewModelMethods()};
    }

    /// <summary>
    /// A null method returns null without opening anything; otherwise the nullable result of the
    /// settings service is passed back.
    /// </summary>
    public static bool? ShowMethodSettingsControl(IMethod methodsetting)
    {
      if (methodsetting == null)
      {
        return null;
      }
      return MethodSettingsProviderService.MethodSettings(methodsetting);
    }

    /// <summary>
    /// Works like ShowMethodSettingsControl but takes an SPC method and passes on whether sensor
    /// selection is shown.
    /// </summary>
    public static bool? ShowMethodSettingsControlForMethod(ISPCMethods spcmethod, bool showsensorselection = false)
    {
      if (spcmethod == null)
      {
        return null;
      }
      return MethodSettingsProviderService.MethodSettings(spcmethod, showsensorselection);
    }

    /// <summary>
    /// The view model is created on the first call and kept in a static field, so every editor view
    /// returned later shares that one instance and its state, while each call still makes a new
    /// view.
    /// </summary>
    public static UIElement GetResultcodegroupsEditor()
    {
      if (_viewResultcodeGroupsEditor == null)
      {
        _viewResultcodeGroupsEditor = new ViewModelResultcodeGroupEditor();
      }
      return new ViewResultcodeGroupEditor {DataContext = _viewResultcodeGroupsEditor};
    }

    /// <summary>
    /// Returns a method type only when the dialog result is true; false or null returns null.
    /// </summary>
    public static IMethod ShowMethodTypeSelectionView()
    {
      ViewModelMethodTypes vm = new ViewModelMethodTypes();
      if (new ViewWindowMethodType {DataContext = vm}.WrapAroundShowDialogWindow() == true)
      {
        return vm.GetSelectedMethodType();
      }
      return null;
    }

    /// <summary>
    /// Builds a graph for one measurement, naming its file from SampleNr and SequenceNr with the
    /// caller's correlation value. GraphEngine is read from the stored settings, so Set must have
    /// run.
    /// </summary>
    public static UIElement GetMeasurementFTGraph(IMeasurement measurement, double correlation)
    {
      if (measurement == null)
      {
        return null;
      }
      ViewModelMeasurementGraph viewModel = new ViewModelMeasurementGraph(true);
      
      viewModel.AddMeasurement(BaseMeasurement.SuggestFileNameMeasurement(measurement.SampleNr, measurement.SequenceNr), 
        null, System.Threading.CancellationToken.None, correlation);
      return _spcDataProviderSettings.GraphEngine.ViewFTGraphElement(viewModel);
    }

    /// <summary>
    /// A null or empty list returns null. Measurements are added one at a time in list order, each
    /// with the correlation factor the data provider gives for it.
    /// </summary>
    public static async System.Threading.Tasks.Task<Window> GetMeasurementFTGraph(IList<ISPCMeasurement> measurements, System.Threading.CancellationToken cancelation)
    {
      if (measurements == null || measurements.Count < 1)
      {
        return null;
      }
      ViewModelMeasurementGraph viewModel = new ViewModelMeasurementGraph(true);
      foreach (var measurement in measurements)
      {
        // ConfigureAwait(false) lets the loop resume off the UI thread, which is why the window is
        // created inside a dispatcher action below.
        await viewModel.AddMeasurement(BaseMeasurement.SuggestFileNameMeasurement(measurement.SampleNr, measurement.MeasurementNr), null, cancelation, _spcDataProviderInterface.GetSPCCorrelationFactor(measurement)).ConfigureAwait(false);
      }
      Window view = null;
      // The window is assigned inside the lambda and returned after the call.
      TaskServices.PerformInvokeDispatcherAction(() => view = _spcDataProviderSettings.GraphEngine.ViewFTGraph(viewModel));
      return view;
    }

    /// <summary>
    /// Same steps as the FT overload, but the graph engine is asked for the FD view.
    /// </summary>
    public static async System.Threading.Tasks.Task<Window> GetMeasurementFDGraph(IList<ISPCMeasurement> measurements, System.Threading.CancellationToken cancelation)
    {
      if (measurements == null || measurements.Count < 1)
      {
        return null;
      }
      ViewModelMeasurementGraph viewModel = new ViewModelMeasurementGraph(true);
      foreach (var measurement in measurements)
      {
        var corr = _spcDataProviderInterface.GetSPCCorrelationFactor(measurement);
        await viewModel.AddMeasurement(BaseMeasurement.SuggestFileNameMeasurement(measurement.SampleNr, measurement.MeasurementNr), 
          null, cancelation, _spcDataProviderInterface.GetSPCCorrelationFactor(measurement)).ConfigureAwait(false);
      }
      Window view = null;
      TaskServices.PerformInvokeDispatcherAction(() => view = _spcDataProviderSettings.GraphEngine.ViewFDGraph(viewModel));
      return view;
    }

    /// <summary>
    /// Only a non-null empty list returns null; a null list is passed to the view model as it is.
    /// </summary>
    public static Window ShowMeasurementPictures(IList<ISPCMeasurement> measurements)
    {
      if (measurements != null && measurements.Count < 1)
      {
        return null;
      }
      ViewModelMeasurementPictures viewModel = new ViewModelMeasurementPictures(measurements);
      return new ViewMeasurementImages { DataContext = viewModel };
    }

    /// <summary>
    /// The gradings handed to the view model come from the statistics object itself. The window is
    /// returned without being shown.
    /// </summary>
    public static Window ShowTrendStatistics(MeasurementResultStats.MeasurementResultStatistics resultstatistics, IMethod method,
      TestResultType resulttype, UnitSettings unitsettings)
    {
      if (resultstatistics == null)
      {
        return null;
      }
      ViewModelTrendStatistics viewModel = new ViewModelTrendStatistics(resultstatistics, method, resulttype,
        unitsettings, resultstatistics.GetMeasurementGradings());
      ViewTrendStatistics trendstatisticsWindow = new ViewTrendStatistics();
      trendstatisticsWindow.DataContext = viewModel;
      // Setting the override cursor to null removes any busy cursor a caller may have set before
      // building the window.
      Mouse.OverrideCursor = null;
      return trendstatisticsWindow;
    }

    /// <summary>
    /// Asks GradingServices to show a grading overview window, then builds a second overview window
    /// and returns it without showing it.
    /// </summary>
    public static Window ShowGradingOverview(IList<ISPCMeasurement> measurements, IEnumerable<ISPCResultcode> resultcodes,
      IMethod method, User user, bool gradingAllowed )
    {
      if (measurements == null)
      {
        return null;
      }
      GradingServices.ShowGradingOverviewWindow(measurements, resultcodes?.ToList(), method, user, gradingAllowed);
      // Null resultcodes stay null, and if there is no data provider the group list is null as
      // well; the measurements are copied into a new list typed as ISPCMeasurementData.
      var viewModel = new GradingOverview.ViewModels.ViewModelGradingOverview(measurements.ToList<ISPCMeasurementData>(), resultcodes?.ToList(), _spcDataProviderInterface?.GetAllSPCResultcodeGroupsWithNone(), method, user, _applicationDirectories, gradingAllowed);
      var gradingOverviewWindow = new GradingOverview.View.ViewWindowGradingOverview();
      gradingOverviewWindow.DataContext = viewModel;
      Mouse.OverrideCursor = null;
      return gradingOverviewWindow;
    }

    public static List<UIAuthorisation> GetTestScreenAuthorisations()
    {
      return TestScreenAuthorisations.Instance.GetAllAuthorisations();
    }

    public static List<UIAuthorisation> GetMethodScreenAuthorisations() 
    {
      return MethodScreenAuthorisations.Instance.GetAllAuthorisations();
    }

    /// <summary>
    /// The list must not be null. Only entries whose UCName is "ViewTestScreen" are passed on, and
    /// an empty match is still forwarded.
    /// </summary>
    public static void SetTestScreenAuthorisations(List<UIAuthorisation> authorisations)
    {
      List<UIAuthorisation> testscreenObjects = authorisations.FindAll(a => a.UCName == "ViewTestScreen");
      TestScreenAuthorisations.Instance.SetAuthorisationsFromList(testscreenObjects);
    }

    /// <summary>
    /// Same filtering as for the test screen, but it keeps "ViewMethods" entries and goes to the
    /// method screen authorisations.
    /// </summary>
    public static void SetMethodsScreenAuthorisations(List<UIAuthorisation> authorisations)
    {
      List<UIAuthorisation> ViewMethodsObjects = authorisations.FindAll(a => a.UCName == "ViewMethods");
      MethodScreenAuthorisations.Instance.SetAuthorisationsFromList(ViewMethodsObjects);
    }

    /// <summary>
    /// The test screen and the GRR screen use the same view; they differ only in the last
    /// constructor flag.
    /// </summary>
    public static UIElement GetTestScreen()
    {
      return new ViewTestScreen(new ViewModelTestScreen(null, false, null, false));
    }
    public static UIElement GetGrrScreen()
    {
      return new ViewTestScreen(new ViewModelTestScreen(null, false, null, true));
    }

    /// <summary>
    /// The automation variant passes the given services and sets the automation flag, and the view
    /// is returned through its automation container interface.
    /// </summary>
    public static IAutomationContainerControl GetTestScreenInAutomationMode(IAutogradingServiceUI autogradingServiceUI, IAutomationModelServices automationModelServices)
    {
      return new ViewTestScreen(new ViewModelTestScreen(autogradingServiceUI, true, automationModelServices, false));
    }
  }

  #region Exception Handling
  /// <summary>
  /// Every instance carries the SPCModel category, and the error enum value is passed on as its
  /// integer code.
  /// </summary>
  [Serializable]
  public class SpcModelException : WELRORAApplicationException
  {
    private const ErrorCategory errorCategory = ErrorCategory.SPCModel;
    public SpcModelException(string message, SpcModelErrors applicationError)
      : base(message, errorCategory, (int)applicationError)
    { }

    public SpcModelException(string message, SpcModelErrors applicationError, Exception inner)
      : base(message, errorCategory, (int)applicationError, inner)
    { }
  }
  #endregion
}
