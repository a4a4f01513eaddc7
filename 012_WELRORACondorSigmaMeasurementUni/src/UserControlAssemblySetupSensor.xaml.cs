/*
 * Hosts the sensor setup tasks. The constructor builds the task list from BaseSensorSetup's
 * factory and places each task's UI element in the placeholder panel in list order. When the
 * control is loaded, a background task calls Initialize on every task in that same order, so
 * status checks such as SetupSensors' run off the UI thread.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using System.Windows.Controls;


using System.Threading.Tasks;
using WELRORA.BaseClasses;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
	//=========================================================================
	/// <summary>
	/// Interaction logic for UserControlAssemblySetupSensor.xaml
	/// </summary>
	public partial class UserControlAssemblySetupSensor : UserControlNotifyPropertyChanged
	{
        #region Construction

        public UserControlAssemblySetupSensor()
		{
			InitializeComponent();
		}

		//---------------------------------------------------------------------
		public UserControlAssemblySetupSensor(MU mu, IBusyIndicator busyIndicator, string sensorDirectory, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) :
			this()
		{
			Mu = mu;
            AssemblySetupSensor = BaseSensorSetup.GetInitialSetupSensor( mu, sensorDirectory, sensorController, MachineParameters, ApplyLoadProvider);
			// Clearing first leaves the panel holding only the elements for this task list.
			placeHolderAssemblySetupSensor.Children.Clear();
			foreach (var productionTask in AssemblySetupSensor) {
                    placeHolderAssemblySetupSensor.Children.Add(productionTask.GetUIElement(busyIndicator));
			}


      // WPF can raise Loaded more than once, for example when the control is added to the visual
      // tree again, and each time every task is initialized again.
      Loaded += (s, e) => Task.Run(() => {
          Utils45.LogStartBackgroundTask();
        foreach (var productionTask in AssemblySetupSensor) {
          try {
            productionTask.Initialize();
          } catch (Exception exception) {
            // Each task's exception is handled on its own, so one failing Initialize does not stop
            // the tasks after it.
            UtilsManaged.Utils.HandleException(exception, false);
          }
        }
      });
		}

        #endregion

        #region Properties

        //---------------------------------------------------------------------
        public MU Mu {
			get { return _mu; }
			set {
				if (!Equals(_mu, value)) {
					_mu = value;
					OnPropertyChanged("Mu");
				}
			}
		}

        public List<IProductionTask> AssemblySetupSensor {
			get {
				return _assemblysetupSensor;
			}
			// Unlike Mu, replacing the list raises no change notification and does not rebuild the
			// placeholder UI.
			set {
				if (!Equals(_assemblysetupSensor, value)) {
					_assemblysetupSensor = value;
				}
			}
		}

        #endregion Properties

        #region Private Implementation
        //-----------------------------------------------------------------------
        private MU _mu;
        private List<IProductionTask> _assemblysetupSensor;
		#endregion

	}
}
