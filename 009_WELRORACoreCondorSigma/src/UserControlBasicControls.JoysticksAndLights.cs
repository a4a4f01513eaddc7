/*
 * Connects this control's two on-screen joysticks and its light controls to the CoreCondorSigma
 * object supplied as DataContext. The constructor subscribes both joysticks' button events and a
 * DataContextChanged handler that caches the context in the two fields. Every handler calls
 * through coreCondorSigma, so a CoreCondorSigma DataContext must be set before the user interacts.
 * Slider updates apply the master light, and the menu item or a slider double-click opens a modal
 * light-sources window. Light-handler exceptions are passed to Utils.HandleException instead of
 * leaving the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlBasicControls.xaml
    /// </summary>
    internal partial class UserControlBasicControls : UserControl
    {
        /// <summary>
        /// Holds the DataContext when it is a CoreCondorSigma, and null for any other type because
        /// of the as cast.
        /// </summary>
        CoreCondorSigma coreCondorSigma;
        IGeneralControlApi generalControlApi;

        public UserControlBasicControls()
        {
            InitializeComponent();

            Focus();

            leftJoystick.BtnPressed += new System.EventHandler<WELRORA.EasyJoysticks.BtnPressedEventArgs>(leftJoystick_BtnPressed);
            rightJoystick.BtnPressed += new System.EventHandler<WELRORA.EasyJoysticks.BtnPressedEventArgs>(rightJoystick_BtnPressed);

            // Runs on every DataContext change, so assigning a new context retargets all handlers
            // without re-subscribing.
            DataContextChanged += (s, e) =>
            {
                coreCondorSigma = DataContext as CoreCondorSigma;
                generalControlApi = coreCondorSigma;
            };
        }


        /// <summary>
        /// Both joysticks forward identically: the button set and the press-or-release flag go
        /// straight to the core, so which joystick raised the event is not passed on.
        /// </summary>
        void rightJoystick_BtnPressed(object sender, WELRORA.EasyJoysticks.BtnPressedEventArgs e)
        {
            coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
        }

        void leftJoystick_BtnPressed(object sender, WELRORA.EasyJoysticks.BtnPressedEventArgs e)
        {
            coreCondorSigma.SimulateJoystickButtonPressOrRelease(e.Btns, e.Pressed);
        }

        /// <summary>
        /// SourceUpdated runs after the binding has written the slider value to its source, so
        /// ApplyMasterLight reads the new intensity.
        /// </summary>
        private void SliderLightIntensity_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            try
            {
                this.coreCondorSigma.ApplyMasterLight();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void miDetailedLightControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miDetailedLightControl_Click");
            try
            {
                var th = this.coreCondorSigma.GetUIElementForControllingLights();

                // ShowDialog blocks until the window closes, and it is owned by the window that
                // contains this control.
                Utils.GetSimpleWindowClose(
                    WELRORA.CoreCondorSigma.Resources.Light_sources, th,
                    Window.GetWindow(this), true).ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Offers the same dialog as the menu item, as a shortcut on the slider itself.
        /// </summary>
        private void Slider_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this, "Slider_MouseDoubleClick");
            try
            {
                var th = this.coreCondorSigma.GetUIElementForControllingLights();

                Utils.GetSimpleWindowClose(
                    WELRORA.CoreCondorSigma.Resources.Light_sources, th,
                    Window.GetWindow(this), true).ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
