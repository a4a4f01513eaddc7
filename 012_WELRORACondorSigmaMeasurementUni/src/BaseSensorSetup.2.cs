/*
 * Abstract sensor setup task: IsDone carries change notification for bindings, Initialize and
 * Execute do nothing, and GetUIElement shows the task through a UserControlBaseAssemblySetup bound
 * to the task itself. The static GetInitialSetupSensor builds the sensor setup sequence that
 * UserControlAssemblySetupSensor displays and initializes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{    
    public abstract class BaseSensorSetup : SimpleINotifyPropertyChangedImplementation, IProductionTask
    {
        private bool _isDone = false;

        public abstract string Description { get; }
        public bool IsDone
        {
            get { return _isDone; }
            set 
            {

                // Raises the IsDone change notification only on an actual change, so setting the
                // same value twice notifies once.
                if (_isDone != value)
                {
                    _isDone = value;
                    OnPropertyChanged("IsDone");
                }
            }
        }
        public bool ExecuteAutomatically => false;

        public void Execute(Window parentWindow)
        {
        }


        /// <summary>
        /// Each call makes a new control whose DataContext is this task, so its bindings read
        /// Description and IsDone from here.
        /// </summary>
        public UIElement GetUIElement(IBusyIndicator busyIndicator)
        {
            var control = new UserControlBaseAssemblySetup
            {
                DataContext = this,
                BusyIndicator = busyIndicator
            };
            return control;
        }

        public void Initialize()
        {

        }


        /// <summary>
        /// Returns the steps in a fixed order: sensor setup first, then shear sensor touchdown
        /// calibration, then sensor configuration; UserControlAssemblySetupSensor shows them in
        /// this order.
        /// </summary>
        public static List<IProductionTask> GetInitialSetupSensor(MU mu, string sensorDirectory,  ISensorController sensorController, IMachineParameters machineParameters, IApplyLoadProvider applyLoadProvider)
        {
            return new List<IProductionTask>
            {
                new SetupSensors(mu, sensorDirectory, sensorController, machineParameters, applyLoadProvider),
                new CalibrateShearSensorTouchdown(mu, sensorController, machineParameters, applyLoadProvider),
                new ConfigureSensors(mu, sensorController, machineParameters, applyLoadProvider)
            };
        }
    }
}
