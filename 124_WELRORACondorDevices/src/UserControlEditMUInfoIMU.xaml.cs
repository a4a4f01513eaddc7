/*
 * Edit panel for an MUInfoIMU that binds the info as its data context, hands the nested IMU info
 * to the embedded headless-IMU editor and lists the single touchdown sensor, whose context menu
 * opens a modal sensor editor.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WELRORA.Lib;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices
{
    public partial class UserControlEditMUInfoIMU : UserControl
    {
        private MachineParameters machineParameters;
        MUInfoIMU muInfo;
        IToolHolder toolHolder;

        public UserControlEditMUInfoIMU(MUInfoIMU muInfo, IToolHolder toolHolder, MachineParameters machineParameters)
        {
            InitializeComponent();
            // With null machineParameters neither the field nor the child control's property is
            // set, and the field is later passed on to the sensor editor.
            if (machineParameters != null)
            {
                this.machineParameters = machineParameters;
                userControlEditMUInfo.MachineParameters = machineParameters;
            }
            this.toolHolder = toolHolder;
            // With null info nothing is bound and the sensor list stays empty.
            if (muInfo != null)
            {
                this.muInfo = muInfo;
                DataContext = muInfo;
                userControlEditMUInfoHeadlessIMU.PassArguments(muInfo.ImuInfo, toolHolder, machineParameters);
                listViewSensors.DataContext = new List<SensorInfo>() { muInfo.touchdownSensorInfo }; 
            }
        }

        private void MenuItem_EditClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected or the sensor supplies no edit window.
            SensorInfo sensorInfo = listViewSensors.SelectedItem as SensorInfo;
            if (sensorInfo != null)
            {
                WindowSensorInfo window = sensorInfo.GetWindowEdit(Utils.GetParentWindow(this), machineParameters);
                if (window != null)
                {
                    window.ShowDialog();
                }
            }
        }
    }
}
