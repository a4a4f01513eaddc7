/*
 * Shows a failed automation step to the operator and records what to do next. It displays the
 * error message, the step's command indexes, its type and its parameters. Retry, Skip and Stop
 * write the static ErrorDialogChoice and close the window; the caller reads that field afterwards.
 * The other buttons act on the tester while the dialog stays open: they move the stage, resolve an
 * overload, null the sensor, show the camera or clear the abort flag. Any joystick control enabled
 * here is switched off again when the window closes.
 */
using System;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for WindowAutomationErrorDialog.xaml
    /// </summary>
    public partial class WindowAutomationErrorDialog
    {
        /// <summary>
        /// The field is static, so all instances share it and every construction resets it. The
        /// caller must read it after this dialog closes and before another one is built.
        /// </summary>
        public static ENAutomationErrorResult ErrorDialogChoice;
        private ITester tester;
        const string logCategoryName = "Automation";

        /// <summary>
        /// constructor
        /// </summary>
        public WindowAutomationErrorDialog()
            : base()
        {
            InitializeComponent();
            // Retry is the default, so closing the window from its title bar counts as Retry.
            ErrorDialogChoice = ENAutomationErrorResult.Retry;

            // The overload button starts hidden, and nothing in this class makes it visible again.
            this.ButtonOverload.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public WindowAutomationErrorDialog(ITester tester, Window owner, string currentIndex, AutomationEntry entry, string message, bool skip)
            : this()
        {
            Utils45.LogCategoryNameAndMessage(logCategoryName, string.Format("{0}.ctor(currentIndex={1}, '{2}')", "WindowAutomationErrorDialog", currentIndex, message));

            this.textErrorMessage.Text = message;
            this.Owner = owner;

            // keep a local reference as well, in case it will not be shown here
            this.tester = tester;

            // The Skip button appears only when the caller allows this step to be skipped.
            if (skip)
            {
                this.ButtonSkip.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ButtonSkip.Visibility = System.Windows.Visibility.Collapsed;
            }
            string cmdInfo = null;
            // The indexes are joined with commas, with no comma before the first one because
            // cmdInfo starts as null. For example, {3, 7} gives "3,7". An empty list leaves
            // cmdInfo null, which is formatted as an empty string: "Index , <type>".
            foreach (int cmdIndex in entry.IndexList)
            {
                cmdInfo = (cmdInfo == null ? "" : cmdInfo + ",") + cmdIndex;
            }
            this.textCommand.Text = string.Format("Index {0}, {1}", cmdInfo, entry.CommandType.ToString());
            // When the entry has no parameters, the text block keeps whatever it held before.
            if (entry.CommandParameters != null)
            {
                this.textCommandParameters.Text = entry.CommandParameters.ToString();
            }
            // This handler undoes any joystick enabling done by the buttons below, however the
            // dialog is closed.
            this.Closed += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "WindowAutomationErrorDialog.Closed");
                tester.EnableJoysticks(false, false);
            };
            this.ButtonEnableJoysticks.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonEnableJoysticks.Click");
                // RunningAutomation is saved and cleared while the joysticks are enabled, then
                // restored in finally even if enabling throws. If reading the flag throws,
                // tempFlag stays false and false is written back.
                bool tempFlag = false;
                try
                {
                    tempFlag = tester.RunningAutomation;
                    tester.RunningAutomation = false;
                    tester.EnableJoysticks(true, false);
                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }
                finally
                {
                    tester.RunningAutomation = tempFlag;
                }
            };
            this.ButtonOverload.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonOverload.Click");
                bool tempFlag = false;
                try
                {
                    tempFlag = tester.RunningAutomation;
                    tester.RunningAutomation = false;
                    tester.EnableJoysticks(true, false);
                    // ShowDialog blocks until the overload window closes. Unlike the joystick
                    // button, this handler then disables the joysticks again straight away.
                    tester.GetResolveSensorOverloadWindow(this).ShowDialog();
                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }
                finally
                {
                    tester.EnableJoysticks(false, false);
                    tester.RunningAutomation = tempFlag;
                }
            };
            this.ButtonClearAbort.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonClearAbort.Click");
                // This only clears the abort flag; the dialog stays open.
                tester.AbortInProgress = false;
            };
            this.ButtonNullSensor.Click += async (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonNullSensor.Click");
                try
                {
                    // NullSensor runs on a thread-pool task so the dialog stays responsive. The
                    // await rethrows any failure on the UI context, where it is handled.
                    await System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            Utils45.LogStartBackgroundTask("Null sensor");
                            tester.NullSensor();
                        });
                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }
            };
            this.ButtonRetry.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonRetry.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Retry;
                this.Close();
            };
            this.ButtonSkip.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonSkip.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Skip;
                this.Close();
            };
            this.ButtonStop.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonStop.Click");
                ErrorDialogChoice = ENAutomationErrorResult.Stop;
                this.Close();
            };
            this.ButtonShowCamera.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonShowCamera.Click");
                try
                {
                    // The camera window is modeless and owned by this dialog, so the operator can
                    // still pick Retry, Skip or Stop.
                    var cam = tester.GetUserControlCameraAndFiducialRecognitionParameters(null, null, true, true, false);
                    Utils.GetSimpleWindowClose(Resources.Parameters_for_camera_and_fiducial_recognition, cam, this, false).Show();
                }
                catch (Exception x)
                {
                    Utils.HandleException(x);
                }

            };
        }

        /// <summary>
        /// handle button click for joystick control 
        /// </summary>
        private void btnShowJoystickControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowJoystickControl_Click");
            try
            {
                // This uses the tester field, which only the full constructor sets. After the
                // parameterless constructor the field is null, and the exception that results goes
                // to HandleException.
                Window window = Utils.GetSimpleWindowClose(Resources.Move_stage_by_pressing_arrow_keys, tester.GetUserControlJoySticks(), this, true);
                window.Show();
            }
            catch (Exception x)
            {
                Utils.HandleException(x);
            }
        }
    }
}
