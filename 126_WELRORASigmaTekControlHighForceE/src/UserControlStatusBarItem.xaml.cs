/*
 * Code-behind for a status-bar item whose one button asks the motion platform to clear its alarm
 * and enable the axes. The click is logged first, and an exception is passed to
 * HandleException(false). The platform is set only through the parameterized constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Interaction logic for UserControlStatusBarItem.xaml
    /// </summary>
    public partial class UserControlStatusBarItem : UserControl
    {
        private readonly ExternalMotionPlatformGen2 motionPlatformEventHandler;

        public UserControlStatusBarItem() => InitializeComponent();
        public UserControlStatusBarItem(in ExternalMotionPlatformGen2 motionPlatformEventHandler) 
            : this() => this.motionPlatformEventHandler = motionPlatformEventHandler;

        private void btnClearHFAlarm_Click(object sender, RoutedEventArgs e)
        {
            this.OperatorLogSend("btnClearHFAlarm_Click");

            try
            {
                this.motionPlatformEventHandler.ClearAlarmAndEnableAxes();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
