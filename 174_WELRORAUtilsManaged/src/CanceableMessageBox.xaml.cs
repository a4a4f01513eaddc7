using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// WPF modal wait window.
    /// </summary>
    public partial class WindowModalPleaseWait : Window, INotifyPropertyChanged
    {
        #region Static

        /// <summary>
        /// Make progress messages visible in a modal wait message .
        /// </summary>
        static bool showProgressMessagesInModalDialog = false;
        /// <summary>
        /// Indicates if the settings have already been read.
        /// </summary>
        static bool init = false;

        /// <summary>
        /// Indicates if the dialog is actually displayed
        /// </summary>
        public static bool Displaying { get; set; }

        #endregion

        #region Properties

        #region Canceable

        /// <summary>
        /// Backing store for <see cref="Canceable"/>.
        /// </summary>
        private bool _canceable = false;

        /// <summary>
        /// Indicatest if the operation can be canceled.
        /// </summary>
        public bool Canceable
        {
            get { return _canceable; }
            set
            {
                // Raises PropertyChanged only on a real change, so bindings are not refreshed for
                // repeated equal values.
                if (_canceable != value)
                {
                    _canceable = value;
                    OnPropertyChanged("Canceable");
                }
            }
        }
        #endregion

        #region CancellationInProgress

        /// <summary>
        /// Backing store for <see cref="CancellationInProgress"/>.
        /// </summary>
        private bool _cancellationInProgress;

        /// <summary>
        /// Indicatest if the cancel button was pressed.
        /// </summary>
        public bool CancellationInProgress
        {
            get { return _cancellationInProgress; }
            // Only this class or a subclass may set this. The cancel button sets it true, and the
            // XAML trigger then disables the button so it cannot be pressed twice.
            protected set
            {
                if (_cancellationInProgress != value)
                {
                    _cancellationInProgress = value;
                    OnPropertyChanged("CancellationInProgress");
                }
            }
        }
        #endregion

        #region WindowSubTitle

        /// <summary>
        /// Backing store for <see cref="WindowSubTitle"/>.
        /// </summary>
        private string _windowSubTitle;

        /// <summary>
        /// Secod title
        /// </summary>
        public string WindowSubTitle
        {
            get { return _windowSubTitle; }
            set
            {
                if (_windowSubTitle != value)
                {
                    _windowSubTitle = value;
                    OnPropertyChanged("WindowSubTitle");
                }
            }
        }
        #endregion

        #region ProgressText

        /// <summary>
        /// Backing store for <see cref="ProgressText"/>.
        /// </summary>
        private string _progressText;

        /// <summary>
        /// Progress text.
        /// </summary>
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    OnPropertyChanged("ProgressText");
                }
            }
        }
        #endregion

        #region ProgressPercentage

        /// <summary>
        /// Backing store for <see cref="ProgressPercentage"/>.
        /// </summary>
        private int _progressPercentage;

        /// <summary>
        /// Progress percent value.
        /// </summary>
        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set
            {
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    OnPropertyChanged("ProgressPercentage");
                }
            }
        }
        #endregion
        #endregion

        #region Fields

        /// <summary>
        /// Action to handle
        /// </summary>
        private Action action;
        /// <summary>
        /// Task to handle
        /// </summary>
        private Task task;
        /// <summary>
        /// Any thread waiting for this cancellation token is aware of being canceled.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// If the dialog is closed by cancellation.
        /// </summary>
        private bool cancelled;

        #endregion



        /// <summary>
        /// Invoked if 'Cancel' button is presses.
        /// </summary>
        public event EventHandler Cancel = (a, b) => { };

        /// <summary>
        /// Creates a new please wait dialog.
        /// </summary>
        public WindowModalPleaseWait()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a simple dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="action">The action to be performed bound via <see cref="UtilsManaged.WindowModalPleaseWait.doAction(Action)" /></param>
        public WindowModalPleaseWait(Window owner, string title = null, Action action = null) :
            this(owner, title, (CancellationTokenSource)null, null, action)
        { }

        /// <summary>
        /// Creates a please wait dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="title">Dialog title.</param>
        /// <param name="cancellationTokenSource">The cancellation token maybe collaborative.</param>
        /// <param name="closeEventProvider">An event provider for automatically closing the dialog.</param>
        /// <param name="action">The action to be performed bound via <see cref="UtilsManaged.WindowModalPleaseWait.doAction(Action)" /></param>
        /// <exception cref="System.ObjectDisposedException">The cancellation token provided has already been disposed.</exception>
        /// <exception cref="System.AggregateException">An aggregate exception containing all the exceptions thrown by the registered callbacks on the associated storage.</exception>
        public WindowModalPleaseWait(Window owner, string title, CancellationTokenSource cancellationTokenSource, ICloseEventProvider closeEventProvider = null, Action action = null) :
            this()
        {
            // This static flag is set during construction, before the window is shown, and cleared
            // on Unloaded. All instances share it.
            Displaying = true;

            // Owner is assigned only when a window is passed in. Centering on the owner depends on
            // it.
            if (owner != null)
            {
                Owner = owner;
            }
            else
            {
                owner = Application.Current.MainWindow;
            }

            this.cancellationTokenSource = cancellationTokenSource;
            // Cancelling is enabled only by passing a token source. The simple constructor passes
            // null, so its dialogs stay non-cancellable unless Canceable is set before Loaded.
            if (cancellationTokenSource != null)
            {
                Canceable = true;
            }

            if (closeEventProvider != null)
            {
                // The dialog closes itself when the provider raises its event, on whatever thread
                // raises it.
                closeEventProvider.CloseEventOccurred += CloseEventProvider_CloseEventOccurred;
            }

            if (title != null)
            {
                Title = title;
            }

            this.action = action;
            bool actionStarted = false;

            // The setting is read once per process through a static flag. Later changes to it do
            // not reach new dialogs.
            if (!init)
            {
                showProgressMessagesInModalDialog = Settings.Default.ShowProgressMessagesInModalDialog;
                init = true;
            }

            // The lambdas below capture this flag. It becomes true only when the action or task
            // finished without an exception, so Closing does not raise Cancel after normal
            // completion.
            bool closedGracefully = false;
            Loaded += (s, e) =>
                {
                    // Subscribed on Loaded and removed again in both Closing and Unloaded.
                    Utils.ProgressChanged += Utils_ProgressChanged;

                    // Hide cancel button and close button, if not canceable
                    if (!Canceable)
                    {
                        // Without a cancel path the close button is hidden too, so the user has no
                        // visible way to close the window.
                        btnCancel.Visibility = Visibility.Collapsed;
                        UtilsLegacy.HideCloseButton(this);
                    }

                    // Loaded can fire more than once. This flag keeps the action from starting
                    // twice.
                    if (!actionStarted && this.action != null)
                    {
                        // The action runs on a pool thread while ShowDialog keeps the UI thread in
                        // its modal loop. The finally block closes the window whether or not the
                        // action throws.
                        Task.Factory.StartNew(() =>
                        {
                            Utils.LogStartBackgroundTask("WindowModalPleaseWait.Loaded", "Perform action");
                            try
                            {
                                this.action?.Invoke();
                                closedGracefully = true;
                            }
                            catch (Exception exception)
                            {
                                Utils.HandleException(exception, false);
                            }
                            finally
                            {
                                // Close must run on the UI thread, so it is queued at Background
                                // priority without waiting for it.
                                WpfControlExtensions.QueueInvoke(() =>
                                    {
                                        try
                                        {
                                            Close();
                                        }
                                        catch (Exception exception)
                                        {
                                            Utils.HandleException(exception, false);
                                        }
                                    }
                                );
                            }
                        });
                        actionStarted = true;
                    }

                    var t = task;
                    // Any assigned task is awaited here, whatever its status, so the dialog always
                    // closes once the task has finished.
                    if (t != null)
                    {
                        // StartNew with an async lambda returns a nested task that is not
                        // observed. All exceptions are therefore caught inside the lambda.
                        Task.Factory.StartNew(async () =>
                        {
                            Utils.LogStartBackgroundTask("WindowModalPleaseWait.Loaded", "Perform Task");
                            try
                            {
                                // wait for finishing the task
                                await task.ConfigureAwait(false);
                                closedGracefully = true;
                            }
                            catch (Exception exception)
                            {
                                Utils.HandleException(exception, false);
                            }
                            finally
                            {
                                // Awaiting the queued operation keeps the inner task alive until
                                // Close has run.
                                await WpfControlExtensions.QueueInvoke(() =>
                                {
                                    try
                                    {
                                        Close();
                                    }
                                    catch (Exception exception)
                                    {
                                        Utils.HandleException(exception, false);
                                    }
                                });
                            }
                        });
                    }
                };

            // Unloaded also covers closes that did not go through the paths above, so Displaying
            // is reset here.
            Unloaded += (s, e) =>
            {
                Utils.ProgressChanged -= Utils_ProgressChanged;
                Displaying = false;
            };

            // Runs for every close, including the dialog's own Close calls after completion.
            Closing += (s, e) =>
                {
                    Utils.ProgressChanged -= Utils_ProgressChanged;
                    // Cancel is raised here only for a close that was neither a button cancel
                    // (already raised) nor a normal completion, for example the close button.
                    if (Canceable && !cancelled && !closedGracefully)
                    {
                        try
                        {
                            Cancel.Invoke(s, e);
                            cancellationTokenSource?.Cancel();
                        }
                        catch (Exception exception)
                        {
                            Utils.HandleException(exception, false);
                        }
                    }
                };
        }

        /// <summary>
        /// Event Handler if the referenced Event provider has signalized a close event .
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">unused.</param>
        private void CloseEventProvider_CloseEventOccurred(object sender, EventArgs e)
        {
            Utils.LogStartBackgroundTask(this, MethodBase.GetCurrentMethod().Name, "");

            // The provider may raise its event on any thread, so Close is marshalled to the
            // dispatcher.
            WpfControlExtensions.QueueInvoke(() =>
                    {
                        try
                        {
                            Close();
                        }
                        catch (Exception exception)
                        {
                            Utils.HandleException(exception, false);
                        }
                    }
                );
        }

        /// <summary>
        /// Notifies a property changed.
        /// </summary>
        /// <param name="name">physical property name</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Property changed event interface.
        /// </summary>
        // ReSharper disable once EventNeverSubscribedTo.Global
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event Handler for Cancel button.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Description for event. (unused)</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The order matters: the flag disables the button, the event informs subscribers, then
            // the token stops cooperating work. If the event handler throws, the token is not
            // cancelled and cancelled stays false.
            Utils.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            if (Canceable)
            {
                try
                {
                    // Showing we are in cancelation work.
                    CancellationInProgress = true;
                    // Event signal cancelation request.
                    Cancel.Invoke(sender, e);
                    // Hard cancelation for collaborative cancellation tasks.
                    cancellationTokenSource?.Cancel();
                    // Set last, so Closing does not raise Cancel a second time.
                    cancelled = true;
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
            }
        }

        /// <summary>
        /// Run action with a wait window.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <returns>Dialog result.</returns>
        public bool? doAction(Action action)
        {
            try
            {
                // This must be set before ShowDialog because the Loaded handler reads it.
                // ShowDialog blocks until the window closes, and null is returned if it throws.
                this.action = action;
                return ShowDialog();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            return null;
        }

        /// <summary>
        /// Run a task with a wait window.
        /// </summary>
        /// <param name="task">The task to run.</param>
        /// <returns>Dialog result.</returns>
        public bool? doTask(Task task)
        {
            try
            {
                // Set before ShowDialog, because Loaded decides on this task's status whether to
                // await it.
                this.task = task;
                return ShowDialog();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            return null;
        }

        /// <summary>
        /// EventHandler if a progress event occurres.
        /// Maps the signal to interface.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">The progress event args.</param>
        private void Utils_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With the setting off, progress events are ignored and the text and bar stay at their
            // defaults.
            if (showProgressMessagesInModalDialog)
            {
                // A UserState that is not a string clears the text to null.
                ProgressText = e.UserState as string;
                ProgressPercentage = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Updates the subTitle.
        /// </summary>
        /// <param name="subTitle">The new sub title.</param>
        public void UpdateSubTitle(string subTitle)
        {
            // The subtitle is gated by the same setting as the progress text.
            if (showProgressMessagesInModalDialog)
            {
                WindowSubTitle = subTitle;
            }
        }
    }

}
