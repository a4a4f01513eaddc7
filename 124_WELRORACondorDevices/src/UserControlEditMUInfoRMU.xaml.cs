/*
 * Edits an RMU settings object: the constructor binds it as DataContext and binds the list view to
 * its sensor list, and the edit menu item opens the selected sensor's edit window as a modal
 * dialog with the stored machine parameters.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    public partial class UserControlEditMUInfoRMU : UserControl
    {
        private MUInfoRMU muInfo;
        private MachineParameters machineParameters;

        public UserControlEditMUInfoRMU(MUInfoRMU muInfo, MachineParameters machineParameters)
        {
            InitializeComponent();

            if (machineParameters != null)
            {
                this.machineParameters = machineParameters;
                this.userControlEditMUInfo.MachineParameters = machineParameters;

            }

            if (muInfo != null)
            {
                this.DataContext = muInfo;
                this.muInfo = muInfo;
                // Bound to the MUInfoRMU's own list, not a copy, so the view lists the same sensor
                // objects the settings hold.
                this.listViewSensors.DataContext = muInfo.sensorsInfo;
            }
        }


        void MenuItemSensorEdit_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected or the selected item is not a SensorInfo.
            SensorInfo selectedSensorInfo = this.listViewSensors.SelectedItem as SensorInfo;
            if( selectedSensorInfo != null )
            {
                Window wEdit = selectedSensorInfo.GetWindowEdit( WELRORA.UtilsManaged.Utils.GetParentWindow( this ), machineParameters );
                wEdit.ShowDialog();
            }
        }

        private void MenuItemSensorAdd_Click( object sender, RoutedEventArgs e )
        {
        }
        
        private void MenuItemSensorDelete_Click( object sender, RoutedEventArgs e )
        {
        }


    }
}
