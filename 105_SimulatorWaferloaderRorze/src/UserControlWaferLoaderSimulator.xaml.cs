/*
 * A WPF panel that lets an operator drive a Rorze wafer-loader simulator by hand. Each button
 * handler logs the click and forwards a command, recipe or wafer request to the
 * WaferLoaderRorzeSimulator given to the constructor. Any exception goes to Utils.HandleException.
 * Slow requests run through Task.Run and are awaited, so the window stays responsive and failures
 * come back to the handler's catch. Wafer id, lot id and wafer-size values live in application
 * settings and are saved on each change. The selected recipe and the check-box flags are held in
 * fields and raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using WELRORA.ControlWaferTableSimulator;
using WELRORA.Rorze.WaferLoader;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace SimulatorWaferloaderRorze
{

    /// <summary>
    /// Interaction logic for UserControlWaferLoaderSimulator.xaml
    /// </summary>
    public partial class UserControlWaferLoaderSimulator : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the second constructor and used by every handler below to reach the
        /// simulator.
        /// </summary>
        private WaferLoaderRorzeSimulator waferLoaderRorzeSimulator;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// All callers here pass the property name explicitly, so the CallerMemberName default is
        /// not relied on. Nothing is raised when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private Recipe _selectedRecipe;

        /// <summary>
        /// Null assignments are ignored. Once a recipe is chosen, the selection can be changed but
        /// not cleared through this setter. The handlers still test for null because the field
        /// starts out null.
        /// </summary>
        public Recipe SelectedRecipe
        {
            get { return _selectedRecipe; }
            set
            {
                if (_selectedRecipe != value && value != null)
                {
                    _selectedRecipe = value;
                    this.OnPropertyChanged("SelectedRecipe");
                }
            }
        }

        /// <summary>
        /// Reads and writes the user setting instead of a field, so the value survives restarts.
        /// Save runs only when the value actually changes. btnTestCompleteSequence_Click increments
        /// this after every sequence, so each increment is saved too.
        /// </summary>
        public int WaferId
        {
            get => SimulatorWaferloaderRorze.Properties.Settings.Default.WaferID;
            set
            {
                if (SimulatorWaferloaderRorze.Properties.Settings.Default.WaferID != value)
                {
                    SimulatorWaferloaderRorze.Properties.Settings.Default.WaferID = value;
                    SimulatorWaferloaderRorze.Properties.Settings.Default.Save();

                    this.OnPropertyChanged("WaferId");
                }
            }
        }

        /// <summary>
        /// Same settings-backed pattern as WaferId: a changed lot id is stored and saved at once,
        /// and an equal value is a no-op.
        /// </summary>
        public string LotId
        {
            get => SimulatorWaferloaderRorze.Properties.Settings.Default.LotID;
            set
            {
                if (SimulatorWaferloaderRorze.Properties.Settings.Default.LotID != value)
                {
                    SimulatorWaferloaderRorze.Properties.Settings.Default.LotID = value;
                    SimulatorWaferloaderRorze.Properties.Settings.Default.Save();

                    this.OnPropertyChanged("LotId");
                }
            }
        }

        /// <summary>
        /// Settings-backed like WaferId. It is passed alongside WaferSize to SendProcessWafer and
        /// SendCompleteSequence.
        /// </summary>
        public bool PassWaferSize
        {
            get => SimulatorWaferloaderRorze.Properties.Settings.Default.PassWaferSize;
            set
            {
                if (SimulatorWaferloaderRorze.Properties.Settings.Default.PassWaferSize != value)
                {
                    SimulatorWaferloaderRorze.Properties.Settings.Default.PassWaferSize = value;
                    SimulatorWaferloaderRorze.Properties.Settings.Default.Save();

                    this.OnPropertyChanged("PassWaferSize");
                }
            }
        }

        /// <summary>
        /// Settings-backed like WaferId. Any int the binding supplies is stored here without a
        /// range check.
        /// </summary>
        public int WaferSize
        {
            get => SimulatorWaferloaderRorze.Properties.Settings.Default.WaferSize;
            set
            {
                if (SimulatorWaferloaderRorze.Properties.Settings.Default.WaferSize != value)
                {
                    SimulatorWaferloaderRorze.Properties.Settings.Default.WaferSize = value;
                    SimulatorWaferloaderRorze.Properties.Settings.Default.Save();

                    this.OnPropertyChanged("WaferSize");
                }
            }
        }

        /// <summary>
        /// Plain backing fields, not persisted, so they start as false each time the control is
        /// created. Each action flag has a paired ...Check flag, which is passed as the second
        /// argument of the matching Send call.
        /// </summary>
        private bool _processWaferManually;
        private bool _processWafersContinuously;
        private bool _holdWaferToWorkHolder;
        private bool _holdWaferToWorkHolderCheck;
        private bool _holdWaferToLiftingPins;
        private bool _holdWaferToLiftingPinsCheck;
        private bool _ejectWaferLiftingPins;
        private bool _ejectWaferLiftingPinsCheck;
        private bool _newModelockState;

        /// <summary>
        /// When true, the process-wafer and complete-sequence handlers skip their recipe check.
        /// </summary>
        public bool ProcessWaferManually
        {
            get { return this._processWaferManually; }
            set
            {
                if (this._processWaferManually != value)
                {
                    this._processWaferManually = value;
                    this.OnPropertyChanged("ProcessWaferManually");
                }
            }
        }

        /// <summary>
        /// Read on every pass of the loop in btnTestCompleteSequence_Click. Clearing it while a
        /// sequence runs stops the loop after the current sequence.
        /// </summary>
        public bool ProcessWafersContinuously
        {
            get { return this._processWafersContinuously; }
            set
            {
                if (this._processWafersContinuously != value)
                {
                    this._processWafersContinuously = value;
                    this.OnPropertyChanged("ProcessWafersContinuously");
                }
            }
        }
        public bool HoldWaferToWorkHolder
        {
            get { return _holdWaferToWorkHolder; }
            set
            {
                if (_holdWaferToWorkHolder != value)
                {
                    _holdWaferToWorkHolder = value;
                    OnPropertyChanged("HoldWaferToWorkHolder");
                }
            }
        }

        public bool HoldWaferToWorkHolderCheck
        {
            get { return _holdWaferToWorkHolderCheck; }
            set
            {
                if (_holdWaferToWorkHolderCheck != value)
                {
                    _holdWaferToWorkHolderCheck = value;
                    OnPropertyChanged("HoldWaferToWorkHolderCheck");
                }
            }
        }


        public bool HoldWaferToLiftingPins
        {
            get { return _holdWaferToLiftingPins; }
            set
            {
                if (_holdWaferToLiftingPins != value)
                {
                    _holdWaferToLiftingPins = value;
                    OnPropertyChanged("HoldWaferToLiftingPins");
                }
            }
        }

        public bool HoldWaferToLiftingPinsCheck
        {
            get { return _holdWaferToLiftingPinsCheck; }
            set
            {
                if (_holdWaferToLiftingPinsCheck != value)
                {
                    _holdWaferToLiftingPinsCheck = value;
                    OnPropertyChanged("HoldWaferToLiftingPinsCheck");
                }
            }
        }


        public bool EjectWaferLiftingPins
        {
            get { return _ejectWaferLiftingPins; }
            set
            {
                if (_ejectWaferLiftingPins != value)
                {
                    _ejectWaferLiftingPins = value;
                    OnPropertyChanged("EjectWaferLiftingPins");
                }
            }
        }

        public bool EjectWaferLiftingPinsCheck
        {
            get { return _ejectWaferLiftingPinsCheck; }
            set
            {
                if (_ejectWaferLiftingPinsCheck != value)
                {
                    _ejectWaferLiftingPinsCheck = value;
                    OnPropertyChanged("EjectWaferLiftingPinsCheck");
                }
            }
        }

        /// <summary>
        /// Converted with WaferLoader.BoolToRorze and sent by btnSendModelockCommand_Click.
        /// </summary>
        public bool NewModelockState
        {
            get { return _newModelockState; }
            set
            {
                if (_newModelockState != value)
                {
                    _newModelockState = value;
                    OnPropertyChanged("NewModelockState");
                }
            }
        }

        /// <summary>
        /// Only builds the visual tree; the simulator reference stays null.
        /// </summary>
        public UserControlWaferLoaderSimulator()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before
        /// placeHolderControlWaferTableSimulator is touched.
        /// </summary>
        public UserControlWaferLoaderSimulator(WaferLoaderRorzeSimulator waferLoaderRorzeSimulator)
          : this()
        {
            this.waferLoaderRorzeSimulator = waferLoaderRorzeSimulator;
            // The simulator, not this control, becomes the DataContext. XAML bindings without an
            // explicit source therefore resolve against the simulator's members.
            this.DataContext = (object)waferLoaderRorzeSimulator;
            ControlWaferTableSimulator controlWaferTableSimulator = waferLoaderRorzeSimulator.controlWaferTableSimulator;
            // Without a table simulator, the placeholder keeps whatever content the XAML gave it.
            if (controlWaferTableSimulator == null)
                return;
            // Here the table control is given the simulator as its IWaferLoaderSimulator, unlike
            // in cbUserControlWaferTableSimulator_Click, which passes null.
            this.placeHolderControlWaferTableSimulator.Content = (object)controlWaferTableSimulator.GetUserControl((IWaferLoaderSimulator)waferLoaderRorzeSimulator);
        }

        /// <summary>
        /// Shared by several buttons: the clicked button's Content text is the command name, parsed
        /// case-sensitively into CommandFromWaferLoader. A caption that is not a member name makes
        /// Enum.Parse throw; the exception is caught below and no command is sent.
        /// </summary>
        private void btnSendCommand_Click(object sender, RoutedEventArgs e)
        {
            // Every handler logs the operator action before any validation, so rejected clicks are
            // recorded as well.
            Utils45.OperatorLogSend(this);
            try
            {
                string commandFromWaferLoader = (sender as System.Windows.Controls.Button).Content as string;
                CommandFromWaferLoader commandFromWaferLoader1 = (CommandFromWaferLoader)Enum.Parse(typeof(CommandFromWaferLoader), commandFromWaferLoader);
                // Sent synchronously on the UI thread, unlike the Task.Run handlers.
                this.waferLoaderRorzeSimulator.SendCommand(commandFromWaferLoader1);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnSendCommandPutWaferFinish_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Marks a 12-inch wafer as present before reusing btnSendCommand_Click, so the
                // wafer is in place when the command goes out. This button's Content must
                // therefore also be a command name.
                this.waferLoaderRorzeSimulator.controlWaferTableSimulator.Simulate12InchWaferInSystem(true);
                btnSendCommand_Click(sender, e);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnSendWeirdStuff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.waferLoaderRorzeSimulator.Connect();
            }
            catch (SocketException ex)
            {
                // The SocketException is wrapped with an operator-readable hint and kept as the
                // inner exception. Any other failure is reported as is.
                Utils.HandleException((Exception)new RorzeSimulatorException("Cannot connect to Sigma software. Please check whether it is up and running or whether a firewall is preventing the Sigma software to listen for inbound connections", (Exception)ex));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGetParametersAssumeOneMethod_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs the request on a pool thread. Exceptions from inside the task are rethrown
                // at the await and caught here.
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendGetParameters(this.SelectedRecipe.Name)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGetParametersAllMethods_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Same pattern as the single-method request, but calls GetParametersAllMethods
                // with the selected recipe's name.
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.GetParametersAllMethods(this.SelectedRecipe.Name)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnSendCommandProcessWafer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A recipe is required only in automatic mode. In manual mode a missing recipe
                // sends a null name through the ?. below.
                if (this.ProcessWaferManually == false)
                {
                    if (this.SelectedRecipe == null || string.IsNullOrEmpty(this.SelectedRecipe.Name))
                    {
                        // Thrown inside the try so the message reaches the operator through
                        // HandleException.
                        throw new RorzeSimulatorException("Please select a recipe first");
                    }
                }

                // All values are read on the pool thread when the task runs. WaferId is sent as
                // text, so 42 becomes "42".
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendProcessWafer(this.ProcessWaferManually, this.SelectedRecipe?.Name, this.WaferId.ToString(), this.LotId, this.PassWaferSize, this.WaferSize)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnTestCompleteSequence_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (this.ProcessWaferManually == false)
                {
                    if (this.SelectedRecipe == null || string.IsNullOrEmpty(this.SelectedRecipe.Name))
                    {
                        throw new RorzeSimulatorException("Please select a recipe first");
                    }
                }

                // The do-while always sends at least one complete sequence. Example: with WaferId
                // 7 and ProcessWafersContinuously false, "7" is sent once and WaferId ends at 8,
                // saved to settings. With the flag true, it continues with 8, 9 and so on until
                // the flag is cleared or a call throws, which ends the loop and reaches the catch.
                await Task.Run(() =>
                {
                    do
                    {
                        // The whole Recipe object is passed, not just its name; in manual mode it
                        // may be null.
                        this.waferLoaderRorzeSimulator.SendCompleteSequence(this.ProcessWaferManually, this.SelectedRecipe, this.WaferId.ToString(), this.LotId, this.PassWaferSize, this.WaferSize);
                        {
                            this.WaferId++;
                        }
                    } while (this.ProcessWafersContinuously == true);
                }
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnFileSaveAs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The check runs first so the dialog's default file name below is never null or
                // empty.
                if (this.SelectedRecipe == null || string.IsNullOrEmpty(this.SelectedRecipe.Name))
                {
                    throw new RorzeSimulatorException("Please select a recipe first");
                }

                // FilterIndex is 1-based, so the .autom entry is preselected.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "autom (*.autom)|.autom|All files (*.*)|*.*",
                    FilterIndex = 1,
                    FileName = this.SelectedRecipe.Name,
                };

                // ShowDialog returns a nullable bool. Only an explicit true saves; cancelling or
                // closing the dialog does nothing.
                if (saveFileDialog.ShowDialog() == true)
                {
                    this.waferLoaderRorzeSimulator.SendStoreRecipe(saveFileDialog.FileName, this.SelectedRecipe);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnHoldWaferToWorkHolder_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Passes the hold flag and its paired check flag, read when the task runs. The
                // lifting-pin and eject handlers below follow the same pattern.
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendHoldWaferToWorkHolder(this.HoldWaferToWorkHolder, this.HoldWaferToWorkHolderCheck)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnHoldWaferToLiftingPins_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendHoldWaferToLiftingPins(this.HoldWaferToLiftingPins, this.HoldWaferToLiftingPinsCheck)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnEjectLiftingPins_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendEjectWaferLiftingPins(this.EjectWaferLiftingPins, this.EjectWaferLiftingPinsCheck)
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnRequestIOStatus_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendRequestIOStatus()
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void cbUserControlWaferTableSimulator_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs on every click, whether the box is being checked or unchecked.
                this.waferLoaderRorzeSimulator.InitializeControlWaferTableSimulator();

                // Only a checked box replaces the placeholder content; unchecking leaves the
                // current control shown.
                if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
                {
                    ControlWaferTableSimulator controlWaferTableSimulator = this.waferLoaderRorzeSimulator.controlWaferTableSimulator;
                    if (controlWaferTableSimulator != null)
                        this.placeHolderControlWaferTableSimulator.Content = (object)controlWaferTableSimulator.GetUserControl((IWaferLoaderSimulator)null);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnDownloadRecipe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A missing selection shows a failure box and returns instead of throwing, so
                // nothing is written to the progress output.
                if (this.SelectedRecipe == null)
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Please first select the recipe to download");
                    return;
                }

                await Task.Run(() =>
                {
                    // Progress is reported before the request, so the operator sees which recipe
                    // was asked for even if the call then fails.
                    Utils.ReportProgress(String.Format("Requesting equipment to send '{0}' to the host", this.SelectedRecipe.Name));
                    this.waferLoaderRorzeSimulator.DownloadRecipeToHost(this.SelectedRecipe.Name);
                }
                );
            }
            catch (Exception ex)
            {
                // The error text also goes to the progress output, so it ends with the failure
                // rather than the request message.
                Utils.ReportProgress(ex.Message);
                Utils.HandleException(ex);
            }
        }

        private async void btnUploadRecipe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The dialog starts in the DownloadDirectory setting. Both format placeholders
                // receive the same .autom extension.
                var dlg = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = string.Format("Condor Sigma automation recipes (*{0})|*{1}|All files (*.*)|*.*", ".autom", ".autom"),
                    InitialDirectory = Properties.Settings.Default.DownloadDirectory,
                };

                // Cancelling the dialog skips the upload without any message.
                if (dlg.ShowDialog() == true)
                {
                    await Task.Run(() =>
                    {
                        Utils.ReportProgress(String.Format("Uploading '{0}' to the host", dlg.FileName));

                        // The file is read inside the task, so a large file does not block the
                        // window. A read failure surfaces at the await like any other error.
                        byte[] recipeData = File.ReadAllBytes(dlg.FileName);

                        // The full chosen path is passed together with the file's bytes.
                        this.waferLoaderRorzeSimulator.UploadRecipeToTool(dlg.FileName, recipeData);

                        Utils.ReportProgress(String.Format("'{0}' has been uploaded", dlg.FileName));
                    }
                    );
                }

            }
            catch (Exception ex)
            {
                Utils.ReportProgress(ex.Message);
                Utils.HandleException(ex);
            }
        }

        private async void btnDeleteSelectedRecipe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Same guard as the download handler: a failure box and an early return, with no
                // progress message.
                if (this.SelectedRecipe == null)
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Please first select the recipe to delete");
                    return;
                }

                await Task.Run(() =>
                {
                    Utils.ReportProgress(String.Format("Requesting equipment to delete '{0}'", this.SelectedRecipe.Name));
                    this.waferLoaderRorzeSimulator.DeleteRecipe(this.SelectedRecipe.Name);
                }
                );
            }
            catch (Exception ex)
            {
                Utils.ReportProgress(ex.Message);
                Utils.HandleException(ex);
            }
        }

        private async void btnDeleteAllRecipes_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // No confirmation is asked; the request starts as soon as the button is clicked.
                await Task.Run(() =>
                {
                    Utils.ReportProgress("Requesting equipment to delete all recipes");
                    this.waferLoaderRorzeSimulator.DeleteAllRecipes();
                }
                );
            }
            catch (Exception ex)
            {
                Utils.ReportProgress(ex.Message);
                Utils.HandleException(ex);
            }
        }

        private async void btnEnableMoveToUnloadAutomatically_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Sends the unload-mode command with the Rorze encoding of true as its single text
                // argument. The disable handler below sends the same command with false.
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendCommand(CommandFromWaferLoader.AskForWaferMovedToUnloadAutomatedOrSemiAutomated, String.Format("{0}", WaferLoader.BoolToRorze(true)))
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnDisableMoveToUnloadAutomatically_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    this.waferLoaderRorzeSimulator.SendCommand(CommandFromWaferLoader.AskForWaferMovedToUnloadAutomatedOrSemiAutomated, String.Format("{0}", WaferLoader.BoolToRorze(false)))
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSendModelockCommand_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs synchronously on the UI thread and sends the current NewModelockState,
                // encoded by BoolToRorze.
                this.waferLoaderRorzeSimulator.SendCommand(CommandFromWaferLoader.AskForModelockSwitched, String.Format("{0}", WaferLoader.BoolToRorze(this.NewModelockState)));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
