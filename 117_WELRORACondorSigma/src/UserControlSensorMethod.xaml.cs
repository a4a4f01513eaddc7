/*
 * Shows a sensor assembly: the assembly becomes the DataContext, and the sensor and the tool each
 * build their own info element for a group box, using the given rights evaluator at display level
 * 0.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

using WELRORA.UtilsManaged;
using WELRORA.DatabaseFunctionality.TesterRepository;
namespace WELRORA.CondorSigma
{
    public partial class UserControlSensorMethod : UserControl
    {
        private MachineParameters machineParameters;
        private ITesterRepository repository;

        public UserControlSensorMethod()
        {
            InitializeComponent();

            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;
        }

        public UserControlSensorMethod(ISensorAssembly sensorAssembly, WELRORA.SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // Set before the null check, so XAML bindings receive null when no assembly is given.
            this.DataContext = sensorAssembly;

            if (sensorAssembly != null)
            {

                ISensor sensor = sensorAssembly.Sensor;
                // Each group is filled only when its part exists; otherwise it keeps its XAML
                // content.
                if (sensor != null)
                    groupSensorInfo.Content = sensor.GetUIElementSensorInfo(userRightsEvaluator, (int)WELRORA.SensorAssemblies.SigmaPelviliaGlobals.DisplayLevel.DisplayLevel0);

                WELRORA.SigmaInterfaces.ITool tool = sensorAssembly.Tool;
                if (tool != null)
                    groupToolInfo.Content = tool.GetUIElementToolInfo(userRightsEvaluator, (int)WELRORA.SensorAssemblies.SigmaPelviliaGlobals.DisplayLevel.DisplayLevel0);
            }

        }
    }
}
