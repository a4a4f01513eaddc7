/*
 * Lets the operator adjust the work area limits and user speed of one linear axis from a settings
 * panel. The full constructor binds the axis as data context, shows the preset length and speed
 * units, and attaches the click handlers. Each handler logs the click, writes one axis property
 * and then starts axis re-initialization on the tester in the background.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    internal partial class UserControlAxisSettings : UserControl
    {
        /// <summary>
        /// De-Serialization constructor.
        /// </summary>
        internal UserControlAxisSettings()
        {
            // Loads the XAML so the named buttons and text blocks exist before the chaining
            // constructor uses them.
            InitializeComponent();
        }

        private void updateWorkAreaAsync(CoreCondorSigma tester)
        {
            UtilsManaged45.Utils45.LogFunctionCall(this, nameof(updateWorkAreaAsync));

            // The task is discarded, so the click returns at once. Nothing waits for or serializes
            // these tasks, so quick repeated clicks each start their own InitializeAxes run, and
            // its exceptions go to Utils.HandleException rather than to the UI thread.
            _ = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                UtilsManaged45.Utils45.LogStartBackgroundTask(this, "Initialize axes", nameof(updateWorkAreaAsync));

                try
                {
                    tester.InitializeAxes();
                }
                catch (System.Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        internal UserControlAxisSettings(BaseAxisLinear axis, CoreCondorSigma tester) : this()
        {
            DataContext = axis;

            textUnit.Text = UnitLengthPreset.Unit;
            textSpeedUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;

            btnAxisMinToCurr.Click += delegate
            {
                Utils.OperatorLogSend($"{nameof(btnAxisMinToCurr)}.Click");
                // The property is set on the UI thread before the task is started, so
                // InitializeAxes sees the new value.
                axis.WorkAreaSetMin = axis.AbsPosition;
                updateWorkAreaAsync(tester);
            };

            btnAxisMaxToCurr.Click += delegate
            {
                Utils.OperatorLogSend($"{nameof(btnAxisMaxToCurr)}.Click");
                axis.WorkAreaSetMax = axis.AbsPosition;
                updateWorkAreaAsync(tester);
            };

            btnAxisMinToTester.Click += delegate
            {
                Utils.OperatorLogSend($"{nameof(btnAxisMinToTester)}.Click");
                // Resets the set minimum to the axis's WorkAreaMin instead of to the current
                // position.
                axis.WorkAreaSetMin = axis.WorkAreaMin;
                updateWorkAreaAsync(tester);
            };

            btnAxisMaxToTester.Click += delegate
            {
                Utils.OperatorLogSend($"{nameof(btnAxisMaxToTester)}.Click");
                axis.WorkAreaSetMax = axis.WorkAreaMax;
                updateWorkAreaAsync(tester);
            };

            btnAxisMaxTesterSpeed.Click += delegate
            {
                Utils.OperatorLogSend($"{nameof(btnAxisMaxTesterSpeed)}.Click");
                axis.MaxSpeedUser = axis.MaxSpeedMachine;
                updateWorkAreaAsync(tester);
            };
        }
    }
}
