/*
 * Code-behind for a panel that passes joystick button events and light-slider updates to the
 * CoreCondorSigma object held in its DataContext. The DataContextChanged handler casts the context
 * again each time it changes, and if the context is not a CoreCondorSigma the field becomes null.
 * Both joystick handlers pass the buttons and the pressed state through unchanged. The slider and
 * menu handlers apply the master light or open the light-control window, and send any exception to
 * Utils.HandleException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Data;
using System.Windows.Threading;
using WELRORA.EasyJoysticks;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlBasicControls.xaml
    /// </summary>
    internal partial class UserControlBasicControls : UserControl
    {
        CoreCondorSigma coreCondorSigma;
        IGeneralControlApi generalControlApi;

        public UserControlBasicControls()
        {
            InitializeComponent();
            this.Focus();

            leftJoystick.BtnPressed += leftJoystick_BtnPressed;
            rightJoystick.BtnPressed += rightJoystick_BtnPressed;

            // The field is set only here, so every handler below needs DataContext to already hold
            // a CoreCondorSigma when a joystick, slider or menu event arrives.
            DataContextChanged += (s, e) =>
            {
                coreCondorSigma = this.DataContext as CoreCondorSigma;
                generalControlApi = coreCondorSigma;
            };
        }

        private void rightJoystick_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
        }

        private void leftJoystick_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
        }

        /// <summary>
        /// SourceUpdated fires after the binding has written the slider value to its source, so
        /// ApplyMasterLight runs only once the new value has reached that source.
        /// </summary>
        private void SliderLightIntensity_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            try
            {
                coreCondorSigma.ApplyMasterLight();
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }

        private void miDetailedLightControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var control = coreCondorSigma.GetUIElementForControllingLights();
                Window interlockWindow = Utils.GetSimpleWindowClose(WELRORA.CoreCondorSigma.Resources.Light_sources, control, Window.GetWindow(this));
                // ShowDialog blocks this handler until the light-sources window is closed.
                interlockWindow.ShowDialog();
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }

        /// <summary>
        /// A double click on the slider opens the same light-sources window as the menu item.
        /// </summary>
        private void Slider_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var control = coreCondorSigma.GetUIElementForControllingLights();
                Window interlockWindow = Utils.GetSimpleWindowClose(WELRORA.CoreCondorSigma.Resources.Light_sources, control, Window.GetWindow(this));
                interlockWindow.ShowDialog();
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }
}
