/*
 * Provides the common IProductionTask behaviour for a sensor setup task: a change-notifying IsDone
 * flag, a UI element bound to the task, and Execute and Initialize methods that do nothing. Its
 * static factory builds the ordered list of sensor setup tasks that UserControlAssemblySetupSensor
 * shows and initializes.
 */
using System.Collections.Generic;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  public abstract class BaseSensorSetup : SimpleINotifyPropertyChangedImplementation, IProductionTask
  {
    #region IProductionTask Members

    public abstract string Description { get; }

    private bool _isDone;
    /// <summary>
    /// Raises the change notification only when the value actually changes, so repeated status
    /// checks that set the same result cause no extra UI updates.
    /// </summary>
    public bool IsDone {
        get {
          return _isDone;
        }
        set {
          if (_isDone != value) {
            _isDone = value;
            OnPropertyChanged("IsDone");
          }
        }
    }

    /// <summary>
    /// Always false, so the task is never marked to run by itself.
    /// </summary>
    public bool ExecuteAutomatically {
      get { return false; }
    }

    public void Execute(Window parentWindow) {
            // default empty; not in use
    }

    public UIElement GetUIElement(IBusyIndicator busyIndicator)
    {
        // A new control is made on every call, with this task as its DataContext and the given
        // busy indicator attached.
        return new UserControlBaseAssemblySetup { DataContext = this, BusyIndicator = busyIndicator };
    }

    public void Initialize()
    {
            // default empty; not in use
    }


        //===========================================================================
        /// <summary>
        /// Get back a List of IProductionTask that contain the tasks needed to setup the sub components.
        /// </summary>
        /// <param name="mu"></param>
        /// <param name="sensorDirectory"></param>
        /// <param name="sensorController"></param>
        /// <param name="MachineParameters"></param>
        /// <param name="ApplyLoadProvider"></param>
        /// <returns></returns>
        public static List<IProductionTask> GetInitialSetupSensor(MU mu, string sensorDirectory, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider)
        {
            // The list order is sensor setup, touchdown calibration, then sensor configuration.
            // The caller adds UI elements and calls Initialize in this order. Only SetupSensors
            // receives the sensor directory.
            return new List<IProductionTask>
            {
                new SetupSensors(mu, sensorDirectory, sensorController, MachineParameters, ApplyLoadProvider),
     
                new CalibrateShearSensorTouchdown(mu, sensorController, MachineParameters, ApplyLoadProvider),
                new ConfigureSensors(mu, sensorController, MachineParameters, ApplyLoadProvider),
            };
        }

    #endregion
  }
}
