/*
 * Lets the user pick one of a sensor assembly's earlier calibrations and hands its calibration
 * bytes back through a static property. The constructor loads the history from the repository and
 * drops the last entry. It then lists the rest with the highest SHIS_SensorHistoryNr first and
 * selects the top one. OK looks up the assembly for the chosen entry and, when one is found,
 * stores its calibration data and sets DialogResult. Users flagged by IsWELRORAUser can also
 * delete an entry from the list and the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowPreviousCalibrationForSensor.xaml
    /// </summary>
    public partial class WindowPreviousCalibrationForSensor : Window
    {
        MachineParameters machineParameters;
        ITesterRepository repository;
        ObservableCollection<SHIS_SensorSettingHistory> sensorhistories;

        /// <summary>
        /// Static result that the caller reads after the dialog returns true. Each new instance
        /// resets it to null, so a value from an earlier dialog is not carried into a new one.
        /// </summary>
        public static byte[] CalibrationData { get; set; }

        public WindowPreviousCalibrationForSensor()
        {
            this.InitializeComponent();
            CalibrationData = null;

            // Machine parameters and repository both come from the shared Context instance.
            Context context = Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
            repository = context.TesterRepository;

            // The context menu, which holds the delete item, is shown only to WELRORA users.
            if (machineParameters.CurrentUser.IsWELRORAUser)
            {
                contextMenuItems.Visibility = Visibility.Visible;
            }
            else
            {
                contextMenuItems.Visibility = Visibility.Collapsed;
            }
        }

        public WindowPreviousCalibrationForSensor(Window owner, ISensorAssembly assembly)
            : this()
        {
            this.Owner = owner;
            // With a null assembly the title stays at its default and no history is loaded,
            // leaving the list empty.
            if (assembly != null)
            {
                ISensor sensor = assembly.Sensor;
                if (sensor != null)
                {
                    this.Title = String.Format(CondorSigma.Resources.WindowPreviousCalibrationForSensor_F2_PreviousCalibrations, assembly.Name, sensor.SerialNumber);
                }

                // If the list is null or empty, sensorhistories stays null and the delete menu
                // item does nothing.
                List<SHIS_SensorSettingHistory> list = repository.GetCalibrationHistory(assembly);
                if (list != null && list.Count > 0)
                {
                    //the one we get from sensor is a manually added one for the displaying purpose. Remove it.
                    list.RemoveAt(list.Count - 1);
                    // Example: numbers 4, 9, 7 plus the appended entry become 9, 7, 4 after
                    // removal and sorting, and index 0 selects 9. A list with one entry ends up
                    // empty.
                    sensorhistories = new ObservableCollection<SHIS_SensorSettingHistory>(list.OrderByDescending(s => s.SHIS_SensorHistoryNr));

                    listSensorCalibrations.DataContext = sensorhistories;
                    listSensorCalibrations.SelectedIndex = 0;
                }

            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOK_Click");
            // DialogResult is set to true only once calibration data has been read.
            try
            {
                SHIS_SensorSettingHistory sensor = listSensorCalibrations.SelectedItem as SHIS_SensorSettingHistory;
                if (sensor != null)
                {
                    // The lookup uses the entry's HistoryNr. If no assembly comes back, the window
                    // still closes, but DialogResult stays unset and CalibrationData stays null.
                    ISensorAssembly assembly = repository.GetSensorAssemblyFromHistory(sensor.HistoryNr);
                    if (assembly != null)
                    {
                        CalibrationData = assembly.Sensor.CalibrationData.GetByteArrayFromCalibrationData();
                        this.DialogResult = true;
                    }
                    this.Close();

                }
                else
                {
                    Utils.MessageBoxImpl.MessageBoxShow(this, CondorSigma.Resources.WindowPreviousCalibrationForSensor_MakeDureToSelectASensorHistory, MessageBoxButton.OK);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }

        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuDeleteItem_Click");
            try
            {
                SHIS_SensorSettingHistory sensor = listSensorCalibrations.SelectedItem as SHIS_SensorSettingHistory;
                // The index is read before removal so the selection can move to the entry that was
                // above the deleted one.
                int selected_index = listSensorCalibrations.SelectedIndex;
                if (sensorhistories != null && sensor != null)
                {
                    sensorhistories.Remove(sensor);
                    // The entry leaves the displayed collection first; then the repository is
                    // called with false for it.
                    repository.SetCalibrationValueForSensorHistory(sensor, false);
                    // Example: deleting index 2 selects index 1. Deleting index 0 leaves the
                    // selection to the list itself.
                    if (selected_index > 0)
                        listSensorCalibrations.SelectedIndex = selected_index - 1;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }
    }
}
