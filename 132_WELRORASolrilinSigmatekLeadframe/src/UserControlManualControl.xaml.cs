/*
 * Code-behind for a manual-control panel that drives a leadframe loader, plus a motor panel and a
 * flag-to-bool converter. The panel's constructor points its DataContext at the loader and takes
 * the start slot from it; its Loaded handler reads the leadframe and magazine parameters from the
 * peripheral, trying a second file name when the first gives nothing. Motion buttons run the
 * loader's blocking operations on long-running background tasks using the selected slot, and
 * recipe buttons save or send the loaded parameters. The motor panel writes command codes and
 * travel durations through the controller object it was given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.LeadframeDatastructures;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Interaction logic for UserControlManualControl.xaml
    /// </summary>
    public partial class UserControlManualControl : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Saving always uses these two names, while loading falls back to "Leadframe.lf" and
        /// "MagazineParameters.mp" only when these cannot be read.
        /// </summary>
        private const string defaultFileNameLf = "Leadframes.lfps";
        private const string defaultFileNameMp = "MagazineParameters.mps";

        /// <summary>
        /// Starts at 1 and keeps that value unless the loader reports a positive actual slot when
        /// the control is constructed.
        /// </summary>
        private int _selectedSlot = 1;

        private SigmaTekBasedLeadframeLoader _sigmaTekBasedLeadframeLoader;
        private LeadframeParameters _leadframeParameters;
        private MagazineParameters _magazineParameters;

        /// <summary>
        /// Always returns false; it has no setter and never raises a change notification.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so setting the same slot again notifies
        /// nobody.
        /// </summary>
        public int SelectedSlot
        {
            get
            {
                return _selectedSlot;
            }

            set
            {
                if (_selectedSlot != value)
                {
                    _selectedSlot = value;
                    OnPropertyChanged(nameof(SelectedSlot));
                }
            }
        }

        public SigmaTekBasedLeadframeLoader SigmaTekBasedLeadframeLoader
        {
            get
            {
                return _sigmaTekBasedLeadframeLoader;
            }

            // Private, so only the constructor assigns the loader.
            private set
            {
                if (_sigmaTekBasedLeadframeLoader != value)
                {
                    _sigmaTekBasedLeadframeLoader = value;
                    OnPropertyChanged(nameof(SigmaTekBasedLeadframeLoader));
                }
            }
        }
        public LeadframeParameters LeadframeParameters
        {
            get
            {
                return _leadframeParameters;
            }

            set
            {
                if (_leadframeParameters != value)
                {
                    _leadframeParameters = value;
                    OnPropertyChanged(nameof(LeadframeParameters));
                }
            }
        }

        public MagazineParameters MagazineParameters
        {
            get
            {
                return _magazineParameters;
            }

            set
            {
                if (_magazineParameters != value)
                {
                    _magazineParameters = value;
                    OnPropertyChanged(nameof(MagazineParameters));
                }
            }
        }

        /// <summary>
        /// Builds the visual tree only; the loader, both parameter objects and the DataContext stay
        /// unset until the overload below is used.
        /// </summary>
        public UserControlManualControl()
        {
            InitializeComponent();
        }

        public UserControlManualControl(SigmaTekBasedLeadframeLoader sigmaTekBasedLeadFrameLoader) : this()
        {
            this.SigmaTekBasedLeadframeLoader = sigmaTekBasedLeadFrameLoader;

            // Bindings in the XAML therefore resolve against the loader's properties, not this
            // control's, unless they name another source.
            this.DataContext = sigmaTekBasedLeadFrameLoader;

            // The null-conditional skips slot setup when no loader was passed; an actual slot of 0
            // or less also leaves SelectedSlot at 1.
            PLCLeadframeLoader plcLeadframeLoader = this.SigmaTekBasedLeadframeLoader?.PlcLeadframeLoader;

            if (plcLeadframeLoader != null &&
                plcLeadframeLoader.ActualSlot.Value > 0)
            {
                this.SelectedSlot = plcLeadframeLoader.ActualSlot.Value;
            }

            // Parameters are read on each Loaded event rather than in the constructor, and every
            // run overwrites the properties that it reads successfully.
            Loaded += (s, e) =>
            {
                try
                {
                    // A missing file is reported as expected and any other failure goes through
                    // the general handler; in both cases no assignment happens, so the property
                    // keeps its previous value (null on the first load).
                    LeadframeParameters = LeadframeParameters.FromPeripheral(sigmaTekBasedLeadFrameLoader, defaultFileNameLf);
                }
                catch (System.IO.FileNotFoundException fnfE)
                {
                    Utils.HandleExpectedException(fnfE, false, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                // The fallback runs only while the property is null, so if an earlier load
                // succeeded and a later one fails, the older value stays and the second name is
                // not tried.
                if (LeadframeParameters == null)
                {
                    try
                    {
                        LeadframeParameters = LeadframeParameters.FromPeripheral(sigmaTekBasedLeadFrameLoader, "Leadframe.lf");
                    }
                    catch (System.IO.FileNotFoundException fnfE)
                    {
                        Utils.HandleExpectedException(fnfE, false, false);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                try
                {
                    // Same two-step lookup as for the leadframe parameters: the default name
                    // first, then "MagazineParameters.mp" only if the property is still null.
                    MagazineParameters = MagazineParameters.FromPeripheral(sigmaTekBasedLeadFrameLoader, defaultFileNameMp);
                }
                catch (System.IO.FileNotFoundException fnfE)
                {
                    Utils.HandleExpectedException(fnfE, false, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                if (MagazineParameters == null)
                {
                    try
                    {
                        MagazineParameters = MagazineParameters.FromPeripheral(sigmaTekBasedLeadFrameLoader, "MagazineParameters.mp");
                    }
                    catch (System.IO.FileNotFoundException fnfE)
                    {
                        Utils.HandleExpectedException(fnfE, false, false);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            };
        }

        /// <summary>
        /// Logs the operator action, then runs the blocking move on a background task so the UI
        /// thread stays responsive; an exception thrown in the task surfaces at the await and is
        /// caught below. CancellationToken.None means the move cannot be cancelled from here.
        /// </summary>
        private async void btnGotoSlot_Click(object sender,
                                                  RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                // LongRunning asks the default scheduler for a dedicated thread rather than a pool
                // thread, since the call blocks for the whole move. SelectedSlot is read on that
                // thread when the task starts.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, String.Format("Goto slot nr {0}",
                                                      this.SelectedSlot));

                    SigmaTekBasedLeadframeLoader.GoToSlot(this.SelectedSlot, cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Passes whatever LeadframeParameters and MagazineParameters hold at that moment, which is
        /// null if neither file name could be read in the Loaded handler.
        /// </summary>
        private async void btnTransferLeadframeFromLoaderToTester_Click(object sender,
                                                                              RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Transferring leadframe from loader to tester");

                    SigmaTekBasedLeadframeLoader.TransferLeadframeFromLoaderToTester(LeadframeParameters,
                                                                                     MagazineParameters,
                                                                                     this.SelectedSlot,
                                                                                     cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Unlike the opposite transfer, only the target slot is passed, not the parameter objects.
        /// </summary>
        private async void btnTransferLeadframeFromTesterToLoader_Click(object sender,
                                                                              RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Transferring leadframe from tester to loader");

                    SigmaTekBasedLeadframeLoader.TransferLeadframeFromTesterToLoader(SelectedSlot, cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Same background-task pattern as the slot move; the infeed, discharge and load handlers
        /// all log the text "Changing magazine".
        /// </summary>
        private async void btnInfeedMagazine_Click(object sender,
                                                     RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Changing magazine");

                    SigmaTekBasedLeadframeLoader.InfeedMagazine(cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Calls DischargeMagazine with the same pattern and log text as the infeed handler.
        /// </summary>
        private async void btnDischargeMagazine_Click(object sender,
                                                     RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Changing magazine");

                    SigmaTekBasedLeadframeLoader.DischargeMagazine(cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// This handler calls ChangeMagazine on the loader.
        /// </summary>
        private async void btnLoadMagazine_Click(object sender,
                                                  RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CancellationToken cancellationToken = CancellationToken.None;

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Changing magazine");

                    SigmaTekBasedLeadframeLoader.ChangeMagazine(cancellationToken);
                },
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The leadframe file is written before the magazine
        /// file, so if the first save throws, the magazine parameters are not saved.
        /// </summary>
        private void btnSaveRecipe_Click(object sender,
                                          RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                LeadframeParameters.SaveToPeripheral(this.SigmaTekBasedLeadframeLoader, defaultFileNameLf);
                MagazineParameters.SaveToPeripheral(this.SigmaTekBasedLeadframeLoader, defaultFileNameMp);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSendRecipeParameters_Click(object sender,
                                                     RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Sends to the loader's RecipeExternal target. The out result is discarded and the
                // last argument is its type's default, and the call blocks the UI thread until it
                // returns.
                this.SigmaTekBasedLeadframeLoader.SendMagazineParameters(
                    this.SigmaTekBasedLeadframeLoader.RecipeExternal,
                    this.LeadframeParameters,
                    this.MagazineParameters,
                   out _,
                    default
                    );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSendRecipeParametersAsTeachInRecipe_Click(object sender,
                                                                     RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Identical to the handler above except that the parameters go to the
                // RecipeTeachIn target.
                this.SigmaTekBasedLeadframeLoader.SendMagazineParameters(
                    this.SigmaTekBasedLeadframeLoader.RecipeTeachIn,
                    this.LeadframeParameters,
                    this.MagazineParameters,
                   out _,
                    default
                    );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSaveConfiguration_Click(object sender,
                                                  RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Only issues the request; no result is read back here.
                SigmaTekBasedLeadframeLoader.RequestSaveConfiguration();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    }

    public partial class UserControlMotor2Q : UserControl
    {
        /// <summary>
        /// Controller object that performs every write; the motor descriptor supplies the variables
        /// that are written to.
        /// </summary>
        private readonly WELRORA.SigmaTek.Base.SigmaTekBase sigmaTek;

        private readonly Motor2Q motor2Q;

        /// <summary>
        /// Private, so code can create the panel only through the overload that supplies a
        /// controller and a motor.
        /// </summary>
        private UserControlMotor2Q()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The in modifiers pass read-only references; both values are stored once and the motor
        /// becomes the DataContext for bindings.
        /// </summary>
        public UserControlMotor2Q(in WELRORA.SigmaTek.Base.SigmaTekBase sigmaTek,
                                   in Motor2Q motor2Q) : this()
        {
            this.sigmaTek = sigmaTek;
            this.motor2Q = motor2Q;
            this.DataContext = motor2Q;
        }

        private void btnMoveCcw_Click(object sender,
                                       RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Writes the command code cast to uint into the motor's Command variable; the
                // move, stop and other command handlers differ only in the enum member used.
                this.sigmaTek.Write(this.motor2Q.Command,
                                     (uint)Motor2Q.tMotor2qCommands.M2Qc_MoveCww);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnMoveCw_Click(object sender,
                                      RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                this.sigmaTek.Write(this.motor2Q.Command,
                                     (uint)Motor2Q.tMotor2qCommands.M2Qc_MoveCw);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnStopMovement_Click(object sender,
                                            RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                this.sigmaTek.Write(this.motor2Q.Command,
                                     (uint)Motor2Q.tMotor2qCommands.M2Qc_StopMovement);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Writes each duration variable's current local Value back to the controller,
        /// counter-clockwise first; if that write throws, the clockwise value is not sent. Task.Run
        /// keeps both writes off the UI thread.
        /// </summary>
        private async void BtnUpdateMaxTravelDuration_Click(object sender,
                                                            RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    this.sigmaTek.Write(this.motor2Q.MaxTravelDurationCcw,
                                         this.motor2Q.MaxTravelDurationCcw.Value);

                    this.sigmaTek.Write(this.motor2Q.MaxTravelDurationCw,
                                         this.motor2Q.MaxTravelDurationCw.Value);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }

    /// <summary>
    /// Maps one flag of a tMotor2QState to a bool for binding and toggles that flag when converted
    /// back. Example: state 0b0101 with parameter 0b0100 gives true; ConvertBack then returns
    /// 0b0001.
    /// </summary>
    public class Motor2QStateFlagValueConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Holds the last state seen by Convert; one converter instance shares this field across
        /// every binding that uses it, so ConvertBack works from whichever value was converted most
        /// recently.
        /// </summary>
        tMotor2QState target = 0;

        public object Convert(object value,
                               Type targetType,
                               object parameter,
                               System.Globalization.CultureInfo culture)
        {
            // Both parameter and value must be boxed tMotor2QState values, otherwise the casts
            // throw InvalidCastException. The result is true if any bit of the parameter mask is
            // set in the state.
            tMotor2QState tt = (tMotor2QState)parameter;

            this.target = (tMotor2QState)value;

            return (tt & this.target) != 0;
        }

        public object ConvertBack(object value,
                                   Type targetType,
                                   object parameter,
                                   System.Globalization.CultureInfo culture)
        {
            // The incoming bool is ignored; XOR flips the mask bits in the stored state, so each
            // call inverts them whatever the target control reports.
            this.target ^= (tMotor2QState)parameter;

            return this.target;
        }
    }
}
