/*
 * Lists the maintenance tasks that the tester offers and lets the operator edit, execute, save or
 * cancel each one from its row button. Execute runs the task on a pool thread inside
 * moveZWithTDDetection.PerformAction. Each run gets a new CancellationTokenSource, published
 * through the CancellationTokenSource property, so the cancel button can reach the current run.
 * Cancelling also aborts Z movement through a registered callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowCleanup.xaml
    /// </summary>
    public partial class WindowCleanup : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region fields
        /// <summary>
        /// The same tester object is held here and in moveZWithTDDetection, seen through two
        /// interfaces; ITester converts implicitly to both.
        /// </summary>
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;

        /// <summary>
        /// Backing field of CancellationTokenSource; it is null until the first execution and again
        /// after the run that set it has finished.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        #endregion fields


        #region properties

        public PCConfig Config
        {
            get => _config;
            set
            {
                // PropertyChanged is raised only when a different reference is assigned, not on
                // every set.
                if (_config != value)
                {
                    _config = value;
                    OnPropertyChanged();
                }
            }
        }
        private PCConfig _config;


        public List<MaintenanceTaskWithDuration> MaintenanceTasksWithDuration
        {
            get => _maintenanceTasksWithDuration;
            set
            {
                if (_maintenanceTasksWithDuration != value)
                {
                    _maintenanceTasksWithDuration = value;
                    OnPropertyChanged();
                }
            }
        }
        private List<MaintenanceTaskWithDuration> _maintenanceTasksWithDuration;


        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set
            {
                if (_cancellationTokenSource != value)
                {
                    _cancellationTokenSource = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion properties

        /// <summary>
        /// Only builds the XAML content; the public constructor chains to it so the controls exist
        /// before fields and properties are set.
        /// </summary>
        protected WindowCleanup()
        {
            InitializeComponent();
        }

        public WindowCleanup(Window owner, PCConfig config, ITester tester) : this() // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {            
            Owner = owner;

            Config = config;
            DataContext = config;

            sensorController = tester;
            moveZWithTDDetection = tester;
            // If the tester does not implement IHasMaintenanceTasks, the list stays null and no
            // tasks are shown.
            MaintenanceTasksWithDuration = (tester as IHasMaintenanceTasks)?.GetMaintenanceTasks();
        }

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // ----------------------------------------------------------------------------
        // CONTROL METHODS
        // ----------------------------------------------------------------------------
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The clicked button's DataContext is the task of its row; if it is not an
                // IMaintenanceTask the cast throws and the catch below handles it. ShowDialog
                // blocks until the edit window closes.
                var window = Utils.GetSimpleWindowClose(((IMaintenanceTask)((Button)sender).DataContext).Description,
                                                        ((IMaintenanceTask)((Button)sender).DataContext).GetUIElement(),
                                                        this, true);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // A new source is made on each click; putting it in the property is what lets
            // btnCancel_Click cancel this run.
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;
            try
            {
                // The callback runs on the thread that calls Cancel, here the UI thread from
                // btnCancel_Click. It aborts Z movement so that a running move stops even while
                // the task itself is inside a call.
                cancellationTokenSource.Token.Register(() =>
                {                  
                    Utils45.LogStartBackgroundTask();
                    try
                    {
                        moveZWithTDDetection.Abort(false);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                });

                var dataContext = ((Button)sender).DataContext;

                // The `as` cast yields null for a non-task DataContext; the null call then throws
                // inside the task, await rethrows it, and the catch handles it.
                var mt = dataContext as IMaintenanceTask;
                // Passing the token to Task.Run means a cancel before the task starts makes await
                // throw a cancellation exception into the catch. With ConfigureAwait(false), the
                // finally may run on a pool thread instead of the UI thread.
                await Task.Run(() => 
                {
                    Utils45.LogStartBackgroundTask();
                    moveZWithTDDetection.PerformAction(() =>
                    {
                        mt.Execute(sensorController, moveZWithTDDetection, cancellationTokenSource.Token);
                    }
                    , cancellationTokenSource.Token);
                }, cancellationTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // The property is cleared only if no later click has replaced it, so a second run
                // started meanwhile keeps its cancel target; this run's own source is always
                // disposed.
                if (CancellationTokenSource == cancellationTokenSource)
                    CancellationTokenSource = null;
                cancellationTokenSource.Dispose();
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var dataContext = ((Button)sender).DataContext;

                var mt = dataContext as IMaintenanceTask;
                // Save runs on a pool thread so the window stays responsive; a null task from the
                // cast above fails there and is handled by the catch.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    mt.Save();
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Only the most recently started execution is cancelled; with none running, the
            // property is null and nothing happens.
            CancellationTokenSource?.Cancel();   
        }
    }
}
