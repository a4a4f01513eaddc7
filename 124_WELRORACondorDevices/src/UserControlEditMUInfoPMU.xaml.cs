/*
 * Edits a PMU settings object: the constructor binds it as DataContext, shows its single sensor in
 * a list view and passes machine parameters to the embedded editor; the View menu item opens that
 * sensor's edit window as a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    public partial class UserControlEditMUInfoPMU : UserControl
    {
        private MUInfoPMU muInfo;
        private MachineParameters machineParameters;

        public UserControlEditMUInfoPMU(MUInfoPMU muInfo, MachineParameters machineParameters)
        {
            InitializeComponent();

            if (machineParameters != null)
            {
                this.machineParameters = machineParameters;
                this.userControlEditMUInfo.MachineParameters = machineParameters;
            }

            if (muInfo != null)
            {
                this.muInfo = muInfo;
                this.DataContext = muInfo;

                // The list is built once from the current sensor, so replacing muInfo.sensorInfo
                // later does not update the view.
                List< SensorInfo > sl = new List< SensorInfo >();

                sl.Add( muInfo.sensorInfo );

                this.listViewSensors.DataContext = sl;
            }
        }

        private void MenuItem_ViewClick(object sender, RoutedEventArgs e)
        {
            if( this.muInfo != null )
            {
                SensorInfo s = muInfo.sensorInfo;
                if( s != null )
                {
                    // Parented to the enclosing window; ShowDialog blocks until the edit window
                    // closes.
                    Window wEdit = s.GetWindowEdit( WELRORA.UtilsManaged.Utils.GetParentWindow( this ), machineParameters );
                    wEdit.ShowDialog();
                }
            }
        }
    }
}
