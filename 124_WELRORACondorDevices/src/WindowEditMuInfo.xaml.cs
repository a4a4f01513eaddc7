/*
 * Dialog for editing a unit's info: the constructor gives the info, unit type, saver, tool holder
 * and machine parameters to the embedded flash control, copies the owner window's style and builds
 * the title. Activation and deactivation tell Utils whether a dialog is showing, and OK closes the
 * dialog with a true result.
 */
#define TRACE

using System.Windows;
using WELRORA.UtilsManaged;
using System.Text;
using System;
using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Interaction logic for WindowEditMuInfo.xaml
    /// </summary>
    public partial class WindowEditMuInfo : Window
    {
        public WindowEditMuInfo(BaseMUInfo muInfo, Type muType, IMuInfoSaver muInfoSaver, IToolHolder toolHolder, Window ownerWindow, MachineParameters machineParameters)
        {
            InitializeComponent();

            Utils.CopyWindowStyle(this, ownerWindow);

            userControlFlashEeprom.muInfo = muInfo;
            userControlFlashEeprom.muType = muType;
            userControlFlashEeprom.muInfoSaver = muInfoSaver;
            userControlFlashEeprom.toolHolder = toolHolder;
            userControlFlashEeprom.machineParameters = machineParameters;
            Title = getWindowTitle(muInfo, muType);

            // The flag is passed as false while this window is active and as true once another
            // window takes focus.
            Activated += (s, e) => { Utils.IndicateShowingDialog(this, false); };
            Deactivated += (s, e) => { Utils.IndicateShowingDialog(this, true); };
        }

        /// <summary>
        /// For type IMU with name "Head A" and serial "X12" this gives "IMU, 'Head A' s.no 'X12'";
        /// with only the serial it gives "IMU, s.no 'X12'", and with neither just "IMU".
        /// </summary>
        string getWindowTitle(BaseMUInfo muInfo, Type muType)
        {
            StringBuilder sb = new StringBuilder();
            if (muType != null)
            {
                sb.Append(muType.Name);
            }
            if (muInfo != null)
            {
                if (!string.IsNullOrEmpty(muInfo.Name))
                {
                    sb.AppendFormat(", '{0}'", muInfo.Name);
                    if (!string.IsNullOrEmpty(muInfo.SerialNumber))
                        sb.AppendFormat(" s.no '{0}'", muInfo.SerialNumber);
                }
                else if (!string.IsNullOrEmpty(muInfo.SerialNumber))
                {
                    sb.AppendFormat(", s.no '{0}'", muInfo.SerialNumber);
                }
            }
            return sb.ToString();
        }

        void btnOkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes a window shown with ShowDialog.
            this.DialogResult = true;
        }
    }
}
