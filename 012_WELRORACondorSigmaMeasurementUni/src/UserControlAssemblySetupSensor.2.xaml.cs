/*
 * Hosts the sensor setup sequence: the full constructor builds the task list with
 * BaseSensorSetup.GetInitialSetupSensor, puts each task's UI element into
 * placeHolderAssemblySetupSensor in list order, and on Loaded runs every task's Initialize on a
 * thread-pool task. Each Initialize is wrapped separately, so a failing task is handled and the
 * remaining ones still initialize.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// UserControl for assembling all systems.
    /// </summary>
    public partial class UserControlAssemblySetupSensor : UserControlNotifyPropertyChanged
    {
        private MU _mu;
        private List<IProductionTask> _assemblysetupSensor;

        public MU Mu 
        { 
            get { return _mu; }
            set 
            {
                if (_mu != value)
                {
                    _mu = value;
                    OnPropertyChanged("Mu");
                }
            }
        }

        /// <summary>
        /// Unlike Mu, this setter raises no property change, so bindings do not see a replacement
        /// list.
        /// </summary>
        public List<IProductionTask> AssemblySetupSensor 
        { 
            get { return _assemblysetupSensor; }
            set 
            {
                if (_assemblysetupSensor != value)
                {
                    _assemblysetupSensor = value;
                }
            }
        }

        public UserControlAssemblySetupSensor()
        {
            InitializeComponent();
        }

        public UserControlAssemblySetupSensor(MU mu, IBusyIndicator busyIndicator, string sensorDirectory, ISensorController sensorController, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) : this()
        {
            Mu = mu;

            AssemblySetupSensor = BaseSensorSetup.GetInitialSetupSensor(mu, sensorDirectory, sensorController, MachineParameters, ApplyLoadProvider);

            // Clearing first leaves the placeholder with exactly one element per task.
            placeHolderAssemblySetupSensor.Children.Clear();

            foreach (var task in AssemblySetupSensor)
            {
                placeHolderAssemblySetupSensor.Children.Add(task.GetUIElement(busyIndicator));
            }

            // Loaded can fire again when the control is reattached to the visual tree, and each
            // time every Initialize runs again; because they run off the UI thread, any change
            // notifications they raise also come from that background thread.
            this.Loaded += (s, e) =>
            {
                Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    foreach (var task in AssemblySetupSensor)
                    {
                        try
                        {
                            task.Initialize();
                        }
                        catch (Exception ex)
                        {
                            ex.HandleException(false);
                        }
                    }
                });
            };
        }
    }
}
