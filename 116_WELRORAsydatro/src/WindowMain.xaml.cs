/*
 * Main window that shows either a camera view or a media player and also serves as a singleton WCF
 * service over a named pipe, so another process can take pictures, record video, play files, show,
 * hide or close it. The constructor loads the data directory from settings and attaches the
 * Loaded, Closing and Closed handlers: Loaded opens the host, Closing notifies any WCF caller and
 * saves the window placement, and Closed shuts the host down. Remote calls hand their work to
 * userControlCamera or userControlMediaPlayer. The showCameraViewer flag decides which of the two
 * is visible, and ShowStateOfViewer applies it. UI changes are wrapped in actions passed to
 * InvokeIfNeeded.
 */
using System;
using System.IO;
using System.Windows;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;

using System.Windows.Threading;
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.sydatro
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public partial class WindowMain : Window, IControlCamera, IGeneralRemotelyControlledApp
    {
        /// <summary>
        /// Stays null until WindowMain_Loaded creates it; the Closed handler closes it.
        /// </summary>
        private ServiceHost host;

        // camera to display, else mediaPlayer
        private bool showCameraViewer = true;

        public WindowMain ()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it touches named controls, and applies the
            // initial camera view.
            ShowStateOfViewer();

            WELRORA.sydatro.Properties.Settings settings = WELRORA.sydatro.Properties.Settings.Default;

            // ensure user has a directory in which to save data
            // if none then use some default, e.g. current directory;
            if ( string.IsNullOrEmpty ( settings.LastDirectory ) )
            {
                // The default is stored in the settings object here but only written to disk by
                // the Save call in the Closing handler.
                settings.LastDirectory = System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal );
            }

            // this text display shows the last directory on the user's system
            // where data was stored
            tbDataDirectory.Text = settings.LastDirectory;
            // The text box and the camera control start with the same directory, and
            // SelectDirectory keeps them in step.
            userControlCamera.DataDirectory = settings.LastDirectory;

            userControlCamera.ProgressChanged += userControlCamera_ProgressChanged;

            this.Loaded += WindowMain_Loaded;

            // Each step has its own try, so a failed callback still lets the window placement be
            // saved.
            this.Closing += (object s, CancelEventArgs e) =>
            {
                Trace.WriteLine("Closing");
                try
                {
                    // OperationContext.Current is set only while a WCF operation is running, for
                    // example when CloseApplication triggers the close; a close from the UI button
                    // has no caller to notify.
                    if ( OperationContext.Current != null )
                    {
                        IApplicationClosed callback = OperationContext.Current.GetCallbackChannel<IApplicationClosed>();
                        if ( callback != null )
                        {
                            callback.ReportProgress("About to call callback.ApplicationClosed");
                            callback.ApplicationClosed();
                        }
                    }
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }

                try
                {
                    // save state of window so it can be restored next launch
                    WELRORA.sydatro.Properties.Settings.Default.WindowPlacement = Utils.SerializeWindowPlacement(s as Window);
                    WELRORA.sydatro.Properties.Settings.Default.Save();
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            };

            // Closed fires only if Closing was not cancelled; closing the host releases the named
            // pipe.
            this.Closed += (object s, EventArgs e) =>
            {
                Trace.WriteLine("Closed");
                // close down the WCF interface
                try
                {
                    host.Close();
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            };

        }

        void userControlCamera_ProgressChanged (object sender, ProgressChangedEventArgs e)
        {
            // Any UserState that is not a string becomes null before it reaches the status text.
            string s = e.UserState as string;
            SetStatusMsg(s);
        }

        protected override void OnSourceInitialized ( EventArgs e )
        {
            // The native window handle exists at this point but the window is not yet shown, so
            // the saved placement is applied before it first appears.
            base.OnSourceInitialized(e);
            // call helper method from Utils; arguments are window, and a byte[] which contains the window bounds
            Utils.RestoreWindowPlacement(this,WELRORA.sydatro.Properties.Settings.Default.WindowPlacement);
        }

        void WindowMain_Loaded ( object sender, RoutedEventArgs e )
        {
            // A failure here is only reported in the status bar, leaving the window usable without
            // remote control.
            try
            {
                ApplicationPipename pipename = ApplicationPipenames.Camera;

                // start WCF listening
                this.host = new ServiceHost(this, new Uri(pipename.FullName));
                // pipename.Endpoint is an address relative to the base URI pipename.FullName; a
                // named-pipe binding accepts only callers on the same machine.
                this.host.AddServiceEndpoint(typeof(IControlCamera), new NetNamedPipeBinding(), pipename.Endpoint);
                this.host.Open();

                Trace.WriteLine(Utils.Timestamp + string.Format(" listening to endpoint '{0}' of pipe '{1}' ...", pipename.Endpoint, pipename.FullName));
            }
            catch ( Exception ex )
            {
                handleError(ex);
            }
        }

        #region IControlCamera methods
        // IControlCamera

        // WCF service to take photo
        public void TakePicture ( string locationPath )
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(" TakePicture('{0}')", locationPath));
            // Flushing records the call even if the capture that follows fails.
            Trace.Flush();

            // A direct in-process call has no operation context, so no progress is reported;
            // unlike Grab, this neither clears the status nor switches to the camera view.
            if ( OperationContext.Current != null )
            {
                IApplicationClosed callback = OperationContext.Current.GetCallbackChannel<IApplicationClosed>();
                if ( callback != null )
                {
                    callback.ReportProgress("TakePicture");
                }
            }
            
            // pass it off to UserControlCamera
            userControlCamera.TakePicture(locationPath);
        }

        void IControlCamera.Show ()
        {
            Trace.WriteLine(Utils.Timestamp + " Show");

            Action action = (() =>
            {
                try
                {
                    // The try sits inside the action, so an error is shown in the status bar
                    // instead of escaping from InvokeIfNeeded.
                    this.Visibility = Visibility.Visible;
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            });

            this.InvokeIfNeeded(action);
        }

        void IControlCamera.Hide ()
        {
            Trace.WriteLine(Utils.Timestamp + " Hide");

            Action action = (() =>
            {
                try
                {
                    this.Visibility = Visibility.Hidden;
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            });

            this.InvokeIfNeeded(action);
        }
        #endregion

        #region IGeneralRemotelyControlledApp methods
        // IGeneralRemotelyControlledApp

        public void Grab ( string path, string file )
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(" Grab('{0}', '{1}')", path, file));
            // The status is cleared first so an older error message is not mistaken for one from
            // this grab.
            ClearError();

            // The camera control must be visible to capture, so the view is switched back if the
            // media player was showing.
            if ( ! showCameraViewer )
            {
                showCameraViewer = true;
                ShowStateOfViewer();
            }
            // delegate to userControlCamera

            userControlCamera.TakePicture(Path.Combine(path, file));
        }

        public void GrabVideo ( string path, string file )
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(" GrabVideo('{0}', '{1}')", path, file));
            ClearError();

            if ( ! showCameraViewer )
            {
                showCameraViewer = true;
                ShowStateOfViewer();
            }

            // assert a camera is attached to this machine
            var devices = WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices;
            // The view has already been switched when this throws; the exception goes back to the
            // caller rather than to the status bar.
            if ( devices == null || devices.Length < 1 )
                throw new ApplicationException("No camera found");

            userControlCamera.StartRecording(Path.Combine(path, file));
        }

        public void StopGrabVideo ()
        {
            Trace.WriteLine(Utils.Timestamp + " StopGrabVideo");

            // Unlike the other commands, this one leaves the status message untouched.
            userControlCamera.StopRecording();
        }

        public void PlayMediaFile ( string path )
        {
            Trace.WriteLine(Utils.Timestamp + string.Format(" PlayMediaFile('{0}')", path));
            ClearError();

            Action action = (() =>
            {
                try
                {
                    // Raising the button's Click routed event runs whatever handlers are attached
                    // to it, instead of setting showCameraViewer here.
                    btn_switchToMediaPlayer.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            });

            this.InvokeIfNeeded(action);

            // Runs after the switch action is handed to InvokeIfNeeded, outside its try.
            userControlMediaPlayer.PlayMediaFile(path);
        }

        public void TestIsAlive ()
        {
            // Does nothing but trace; a return without a fault tells the caller the service is
            // answering.
            Trace.WriteLine(Utils.Timestamp + " " + this.GetType().Name + ".TestIsAlive()");
        }

        public void CloseApplication ()
        {
            Trace.WriteLine(Utils.Timestamp + " " + this.GetType().Name + ".CloseApplication()");
            // Raises the Closing and Closed handlers set up in the constructor, which notify the
            // caller, save settings and close the host.
            this.Close();
        }
        #endregion

        private void btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ClearError()
        {
            SetStatusMsg(string.Empty);
        }

        private void handleError(Exception ex)
        {
            // The trace gets the full exception description, while the status bar shows only its
            // message.
            Trace.WriteLine(Utils.DescribeException(ex));
            Trace.Flush();

            SetStatusMsg(ex.Message);
        }

        private void SetStatusMsg(string msg)
        {
            Action action = (() =>
            {
                try
                {
                    status.Text = msg;
                }
                catch ( Exception ex )
                {
                    // Errors here are only traced; calling handleError would route back into
                    // SetStatusMsg.
                    Trace.WriteLine(Utils.DescribeException(ex));
                    Trace.Flush();
                }
            });

            this.InvokeIfNeeded(action);
        }


        private void SelectDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the directory currently shown.
            fbd.SelectedPath = tbDataDirectory.Text;

            // A cancelled dialog leaves the text box, the camera control and the settings
            // unchanged.
            if ( fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK )
            {
                var newDir = fbd.SelectedPath;
                tbDataDirectory.Text = newDir;
                userControlCamera.DataDirectory = newDir;

                // store this selection for later use as the default path
                WELRORA.sydatro.Properties.Settings settings = WELRORA.sydatro.Properties.Settings.Default;

                // Like the default in the constructor, this is written to disk only when the
                // Closing handler saves the settings.
                settings.LastDirectory = newDir;
            }
        }

        #region Event handlers
        private void btnSelectDataDirectory_Click(object sender, RoutedEventArgs e)
        {
            SelectDirectory();
        }

        private void btn_switchToMediaPlayer_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the refresh, since ShowStateOfViewer reads it.
            showCameraViewer = false;
            ShowStateOfViewer();
        }

        private void btn_switchToCamera_Click(object sender, RoutedEventArgs e)
        {
            showCameraViewer = true;
            ShowStateOfViewer();
        }

        private void ShowStateOfViewer()
        {
            Action action = (() =>
            {
                try
                {
                    // With showCameraViewer true, the switch-to-camera button is Hidden, the
                    // switch-to-media-player button Visible, the media player Collapsed and the
                    // camera Visible; false gives the reverse. The buttons use Hidden so they keep
                    // their layout space, while the viewers use Collapsed so the visible one takes
                    // the whole area.
                    btn_switchToCamera.Visibility = showCameraViewer ? Visibility.Hidden : Visibility.Visible;
                    btn_switchToMediaPlayer.Visibility = showCameraViewer ? Visibility.Visible : Visibility.Hidden;
                    userControlMediaPlayer.Visibility = showCameraViewer ? Visibility.Collapsed : Visibility.Visible;
                    Trace.WriteLine(string.Format("userControlMediaPlayer.Visibility = {0}", userControlMediaPlayer.Visibility));
                    userControlCamera.Visibility = showCameraViewer ? Visibility.Visible : Visibility.Collapsed;
                    Trace.WriteLine(string.Format("userControlCamera.Visibility = {0}", userControlCamera.Visibility));
                }
                catch ( Exception ex )
                {
                    handleError(ex);
                }
            });

            this.InvokeIfNeeded(action);
        }
        #endregion
    }
}
