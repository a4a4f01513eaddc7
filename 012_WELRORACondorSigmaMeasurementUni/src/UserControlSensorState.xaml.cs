/*
 * Offers two buttons that move data between one sensor chip of an MU and its cache, one for each
 * direction. The MU and the chip are fixed by the constructor. Both handlers log the operator
 * action, run the blocking MU call on a long-running background task, and pass exceptions to the
 * shared handler after the await.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;
using WELRORA.MeasurementUnitInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits {
    /// <summary>
    /// Interaction logic for UserControlSensorState.xaml
    /// </summary>
    public partial class UserControlSensorState : UserControl
    {
        private MU mu;
        /// <summary>
        /// Какая сторона?
        /// </summary>
        private MuChip muChip;

        /// <summary>
        /// Loads the XAML only; mu and muChip remain unset with this form.
        /// </summary>
        public UserControlSensorState()
        {
            this.InitializeComponent();
        }

        public UserControlSensorState(MU mu, MuChip muChip) : this()
        {
            this.mu = mu;
            this.muChip = muChip;
        }

        /// <summary>
        /// Rebuilds the cache from the selected chip. LongRunning asks the scheduler for a
        /// dedicated thread, so a long blocking call does not hold a pool thread. DenyChildAttach
        /// keeps tasks created inside the body from attaching to this one.
        /// </summary>
        private async void btnSensor2Cache_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Rebuild cache");
                    this.mu.SendCommandMURebuildCacheSync(this.muChip);
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Reverse direction: copies the cache into the selected chip, with the same task options.
        /// </summary>
        private async void btnCache2Sensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Copy cache to sensor");
                    this.mu.Cache2Sensor(this.muChip);
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }
    }
}
