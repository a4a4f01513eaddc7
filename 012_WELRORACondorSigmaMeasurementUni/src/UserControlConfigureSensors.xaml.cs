/*
 * Provides the sensor configuration dialog content for a measurement unit. The constructor stores
 * the unit, sensor controller, force reader, machine parameters and load provider in properties,
 * some of them dependency properties, and makes the unit the DataContext. Choosing a sensor in the
 * combo box rotates the unit to that position behind a modal wait window. Sensor overload
 * protection is turned off for the move and back on afterwards only for an enabled assembly.
 */
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  //=========================================================================
  /// <summary>
  /// Base UserControl for the BaseAssemblySetup stuff often used
  /// </summary>
  public partial class UserControlConfigureSensors : UserControlNotifyPropertyChanged
  {
    private bool allTasksDone;
    private ISensorController _sensorController;

    /// <summary>
    /// Dependency property so XAML can bind to the force reader. It defaults to null, which is also
    /// what the constructor stores when the controller is not an IForceReader.
    /// </summary>
    public static readonly DependencyProperty ForceReaderProperty = DependencyProperty.Register("ForceReader",
                                                                              typeof(IForceReader),
                                                                              typeof(UserControlConfigureSensors),
                                                                              new FrameworkPropertyMetadata(null));
    public IForceReader ForceReader {
      get {
        return (IForceReader)GetValue(ForceReaderProperty);
      }
      set {
        SetValue(ForceReaderProperty, value);
      }
    }
    //---------------------------------------------------------------------
    public static readonly DependencyProperty ApplyLoadProviderProperty = DependencyProperty.Register("ApplyLoadProvider",
                                                                              typeof(IApplyLoadProvider),
                                                                              typeof(UserControlConfigureSensors),
                                                                              new FrameworkPropertyMetadata(null));

    public IApplyLoadProvider ApplyLoadProvider {
      get {
        return (IApplyLoadProvider)GetValue(ApplyLoadProviderProperty);
      }
      set {
        SetValue(ApplyLoadProviderProperty, value);
      }
    }

    /// <summary>
    /// The constructor assigns an IMachineParameters here, which compiles only because that
    /// interface converts implicitly to IMachineParametersSensorsWithFilters.
    /// </summary>
    public static readonly DependencyProperty MachineParametersSensorsWithFiltersProperty = DependencyProperty.Register("MachineParametersSensorsWithFilters",
                                                                              typeof(SharedClasses.IMachineParametersSensorsWithFilters),
                                                                              typeof(UserControlConfigureSensors),
                                                                              new FrameworkPropertyMetadata(null));
    public SharedClasses.IMachineParametersSensorsWithFilters MachineParametersSensorsWithFilters {
      get {
        return (SharedClasses.IMachineParametersSensorsWithFilters)GetValue(MachineParametersSensorsWithFiltersProperty);
      }
      set {
        SetValue(MachineParametersSensorsWithFiltersProperty, value);
      }
    }
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
                                                                             typeof(bool),
                                                                                typeof(UserControlConfigureSensors),
                                                                             new FrameworkPropertyMetadata(false));
    public bool IsSelected {
      get {
        return (bool)GetValue(IsSelectedProperty);
      }
      set {
        SetValue(IsSelectedProperty, value);
      }
    }

    private MU _mu;
    #region Construction
    public UserControlConfigureSensors()
    {
      InitializeComponent();
    }

    //---------------------------------------------------------------------
    public UserControlConfigureSensors(MU mu, ISensorController sensorController, IForceReader forceReader, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider):
      this()
    {
      // Mu and SensorController go through private setters that raise change notifications.
      // DataContext is set last, once the other properties are in place.
      Mu = mu;
            SensorController = sensorController;
            ForceReader = forceReader;
            MachineParametersSensorsWithFilters = MachineParameters;
            this.ApplyLoadProvider = ApplyLoadProvider;
            DataContext = mu;
    }
    #endregion

    #region Properties

    public MU Mu {
      get { return _mu; }
      private set {
        if (_mu != value) {
          _mu = value;
          OnPropertyChanged("Mu");
        }
      }
    }

    public bool AllTasksDone {
      get { return allTasksDone; }
      private set {
        if (allTasksDone != value) {
          allTasksDone = value;
          OnPropertyChanged("AllTasksDone");
        }
      }
    }

        public ISensorController SensorController {
            // needed for calibration
      get { return _sensorController; }
      private set {
        if (_sensorController !=value) {
          _sensorController = value;
          OnPropertyChanged("SensorController");
        }
      }
    }

    #endregion Properties




    //---------------------------------------------------------------------
    private void cbSelectSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Utils45.OperatorLogSend(this);
      try {
        var cmb = sender as ComboBox;


        // SelectedIndex is -1 when nothing is selected, so there is no position to rotate to.
        var selectedIndex = cmb.SelectedIndex;
        if (selectedIndex==-1) {
          return;
        }

        // Choosing the position that is already active returns without rotating or touching
        // overload protection.
        if (selectedIndex == Mu.PositionIndexActiveSensor) {
          System.Diagnostics.Trace.WriteLine("selectedIndex equals rmu.PositionIndexActiveSensor");
          return;
        }

        // The controller is copied to a local before the action runs, so the action uses the
        // controller that was current at selection time.
        ISensorController localSensorController = SensorController;
        // The index is zero-based while the message is one-based: index 0 shows "Rotating to
        // position 1".
        new WindowModalPleaseWait(Window.GetWindow(this), string.Format("Rotating to position {0}", 1 + selectedIndex)).doAction(() => {
            Utils45.LogStartBackgroundTask(this, "SelectSensorByPosition");
                    // In this mode only the test selection runs, with the index passed as a
                    // string, and overload protection is left unchanged.
                    if (Mu.SelectSensorWithoutRotation) {
                        Mu.TestSelectSensorWithoutRotating(selectedIndex.ToString());
                        return;
                    }
          // The null-conditional calls skip overload protection entirely when there is no sensor
          // controller.
          localSensorController?.DisableSensorOverloadProtection(true);
          try {
            Mu.SelectSensorByPosition(selectedIndex);
          } finally {
            var assy = Mu.SensorAssemblies[selectedIndex];
            if (assy != null && !assy.Disabled) {
              localSensorController?.DisableSensorOverloadProtection(false);
            }
          }
        });


      } catch (Exception exception) {
        // Exceptions thrown here while handling the selection are reported through
        // Utils.HandleException with false rather than escaping the event handler.
        Utils.HandleException(exception, false);
      }
    }
  }
}
