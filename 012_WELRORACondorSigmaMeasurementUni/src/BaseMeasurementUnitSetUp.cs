/*
 * Provides the abstract base for measurement-unit setup steps that are shown as production tasks,
 * and the factory that builds the list of those steps. The outer class keeps a done flag that
 * notifies bound views when it changes, and builds its own view with itself as the data context.
 * The nested BaseAssemblySetupMu only stores the unit, sensor controller and tester that its
 * subclasses read and act on. GetInitialSetup fixes the order in which the setup control lists,
 * initializes and runs the tasks: firmware, EEPROM defaults, calibration, then the clamp motor and
 * rotation test.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Markup;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public abstract class BaseMeasurementUnitSetUp : SimpleINotifyPropertyChangedImplementation, IProductionTask
    {
        bool _isDone = false;

        #region IProductionTask Members

        public abstract string Description
        {
            get;
        }

        public bool IsDone
        {
            get
            {
                return _isDone;
            }

            // Assigning the current value is a no-op; a change is notified to the bound view.
            set
            {
                if (_isDone != value)
                {
                    _isDone = value;
                    OnPropertyChanged("IsDone");
                }
            }
        }

        public bool ExecuteAutomatically
        {
            get
            {
                return false;
            }
        }

        public void Execute(Window parentWindow)
        {

        }

        /// <summary>
        /// Each concrete setup step derives from this nested class, so every step created by
        /// GetInitialSetup shares the same three handles for one unit.
        /// </summary>
        public abstract class BaseAssemblySetupMu : BaseAssemblySetup
        {
            protected MU mu;

            protected ISensorController sensorController;

            protected ITester tester;

            public BaseAssemblySetupMu(MU mu,ISensorController sensorController, ITester tester)
            {
                this.mu = mu;
                this.sensorController = sensorController;
                this.tester = tester;
            }

        }

        #endregion

        #region IProductionTask Members


        public UIElement GetUIElement(IBusyIndicator busyIndicator)
        {
            // The view binds to this task object through DataContext, so property changes such as
            // IsDone reach it directly.
            return new UserControlBaseAssemblySetup() { DataContext = this, BusyIndicator=busyIndicator };
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Builds new task instances on every call, so each setup control works on its own set;
        /// list order is also the order of initialization and automatic execution.
        /// </summary>
        public static List<IProductionTask> GetInitialSetup(MU mu, ITouchdownExecution touchdownExecution, ISensorController sensorController, ITester tester)
        {
            return new List<IProductionTask>()
            {
                new SetupMuFirmware(mu, sensorController, tester),
                new SetupMUEEPROMDefaultSettings(mu, sensorController, tester),
                new SetupMuCalibration(mu, sensorController, tester),
                new SetupMUClampMotorRotationTest(mu, sensorController, tester)
            };
        }

        #endregion
    }
}
