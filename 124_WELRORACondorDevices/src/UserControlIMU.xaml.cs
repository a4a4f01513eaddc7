/*
 * Manual-control panel for an IMU: it binds the unit as DataContext, feeds its ADC and head into
 * child controls, embeds a headless-IMU manual control, and re-initializes the unit for
 * measurement whenever the base control reports changed properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using WELRORA.Lib;
using WELRORA.UtilsManaged;
using WELRORA.HeadlessIMU;

namespace WELRORA.CondorDevices
{
    public partial class UserControlIMU : UserControl
    {
        private IMU imu;
        private MachineParameters machineParameters;

        public UserControlIMU(IMU mu, MachineParameters machineParameters )
        {
            InitializeComponent();

            // Stored and forwarded even when null, unlike the edit controls that skip null
            // parameters.
            this.machineParameters = machineParameters;
            userControlBaseMU.MachineParameters = machineParameters;

            // Subscribed even when mu is null; the handler then only traces.
            userControlBaseMU.MUPropertiesChanged += userControlBasicMeasurementUnit_MUPropertiesChanged;

            if( mu != null )
            {
                this.imu = mu;

                this.DataContext = mu;

                this.userControlAdc.Adc = mu.iAdc;
                this.userControlAdc.MachineParameters = machineParameters;

                UserControlManualControlHeadlessIMU umanualControloHeadlessIMU = new UserControlManualControlHeadlessIMU( mu, machineParameters );
                this.placeHolderHeadlessIMU.Children.Add( umanualControloHeadlessIMU );

                userControlBaseMU.Mu = mu;
                userControlBaseMU.Head = mu.iHead;
            }
        }

        private void userControlBasicMeasurementUnit_MUPropertiesChanged(object sender, EventArgs e)
        {
            Trace.WriteLine( Utils.Timestamp + " userControlBasicMeasurementUnit_MUPropertiesChanged" );

            // Only when a unit was given to the constructor.
            if( this.imu != null )
            {
                imu.InitializeForMeasurement();
            }
        }


    }
}
