/*
 * A WPF control that shows one sensor assembly's sensor and tool details and lets supervisors
 * store it. The constructor binds the assembly as DataContext, asks the sensor and the tool to
 * build their own info elements for two placeholders, and sets the force unit label. The store
 * button is shown only for supervisors at display level 2 or higher. Clicking it logs the operator
 * action and runs the store inside a modal please-wait window, sending any exception to the shared
 * handler instead of letting it escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SensorAssemblies
{
    public partial class UserControlSensorAssemblyInfoOperator : UserControl
    {
        /// <summary>
        /// Kept so the store button persists the same assembly that was passed in; it stays null
        /// when only the parameterless constructor runs.
        /// </summary>
        private readonly SensorAssembly sensorAssembly;

        public UserControlSensorAssemblyInfoOperator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// displayLevel and allowEditing are passed unchanged to the sensor and tool builders. A
        /// null sensorAssembly leaves both placeholders and the unit label untouched.
        /// </summary>
        public UserControlSensorAssemblyInfoOperator(SensorAssembly sensorAssembly, IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
            : this()
        {
            this.sensorAssembly = sensorAssembly;

            DataContext = sensorAssembly;

            if (sensorAssembly != null)
            {
                // A missing sensor or tool leaves its placeholder empty, and the other one is
                // still filled.
                if (sensorAssembly.Sensor != null)
                {
                    placeHolderSensorInfo.Content = sensorAssembly.Sensor.GetUIElementSensorInfo(userRightsEvaluator,
                        displayLevel, allowEditing);
                }
                
                if (sensorAssembly.Tool != null) 
                {
                    placeHolderToolInfo.Content = sensorAssembly.Tool.GetUIElementToolInfo(userRightsEvaluator,
                        displayLevel, allowEditing);
                }

                tbUnitForce.Text = UnitForcePreset.Unit;
            }

            // Both conditions must hold: a supervisor at level 1 gets a collapsed button, and a
            // non-supervisor at level 3 does too.
            if (displayLevel >= 2 && userRightsEvaluator.IsSupervisor)
            {
                storeButton.Visibility = Visibility.Visible;
            }
            else
            {
                storeButton.Visibility = Visibility.Collapsed;
            }
        }

        private void StoreSensorAssembly()
        {
            // Store errors are caught inside the action, so the user sees them through the shared
            // handler while the wait window is up.
            new WindowModalPleaseWait(Window.GetWindow(this), Properties.Resources.Please_wait_while_sensor_data_is_stored, null).doAction(() =>
            {
                try
                {
                    sensorAssembly.Store();
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            });
        }

        private void btnStoreSensorAssembly_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnStoreSensorAssembly_Click");

            // Failures inside Store are already handled in StoreSensorAssembly, so this catch only
            // sees errors from creating or running the wait window.
            try
            {
                StoreSensorAssembly();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
