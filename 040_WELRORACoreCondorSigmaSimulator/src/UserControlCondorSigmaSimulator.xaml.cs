/*
 * Code-behind for the WPF panel that drives a SimulatePhysicalTester by hand. The constructor that
 * takes the simulator embeds the application and measurement unit UI elements when present, binds
 * the panel to the simulator and the settings control to the stored settings, hooks both
 * joysticks, and saves settings on unload. Most handlers log their call, forward one event or
 * motion command to the simulator and pass any exception to Utils.HandleException, so a failing
 * simulator call does not escape the UI event. Switch states and target positions are held in
 * properties on the control, and every switch change resends the full state.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.EasyJoysticks;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    internal partial class UserControlCondorSigmaSimulator : UserControl
    {
        /// <summary>
        /// Set only by the constructor that takes a simulator; with the parameterless constructor
        /// it stays null, and each handler then throws inside its try block, where the exception is
        /// reported.
        /// </summary>
        private SimulatePhysicalTester simulator;
        /// <summary>
        /// Speed passed with the Go X, Y and Z moves; the demo button passes 5 instead.
        /// </summary>
        private const double speed = 0.005;
        /// <summary>
        /// Channel sent with the sensor overload, overload-revoke and null-value events.
        /// </summary>
        private EnumADCChannels currentChannel;

        /// <summary>
        /// Reference value sent with the sensor-nulled event.
        /// </summary>
        public double NullValue { get; set; }
        /// <summary>
        /// Emergency switch state last chosen with the high or low button and sent with the
        /// emergency event.
        /// </summary>
        public bool EmergencyAlert { get; set; }
        /// <summary>
        /// Three door switch states; each button sets one of them and then sends all three, so the
        /// other two keep their last values.
        /// </summary>
        public bool GPSafetySwitch1 { get; set; }
        public bool GPSafetySwitch2 { get; set; }
        public bool GPSafetySwitch3 { get; set; }
        /// <summary>
        /// Target positions that the Go buttons send for their own axis.
        /// </summary>
        public double NewXPos { get; set; }
        public double NewYPos { get; set; }
        public double NewZPos { get; set; }

        /// <summary>
        /// Builds only the XAML content; no simulator, data context or joystick handlers are set
        /// up.
        /// </summary>
        public UserControlCondorSigmaSimulator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the named XAML elements exist before
        /// they are filled and wired.
        /// </summary>
        public UserControlCondorSigmaSimulator(SimulatePhysicalTester simulator) : this()
        {
            this.simulator = simulator;

            // The application and the measurement unit are optional; a null one leaves its
            // placeholder empty.
            ApplicationUnderTest application = simulator.ApplicationUnderTest;
            if (application != null)
                placeHolderApplication.Content = application.GetUIElementApplication();

            SimulatedRMU measurementUnit = simulator.SimulatedMeasurementUnit;
            if (measurementUnit != null)
                placeHolderElementMeasurementUnit.Content = measurementUnit.GetUIElementSimulatedMU();

            // Bindings in the XAML resolve against the simulator itself.
            DataContext = simulator;

            leftJoystick.BtnPressed += leftJoystick_BtnPressed;
            rightJoystick.BtnPressed += rightJoystick_BtnPressed;

            // The settings control binds to the shared default settings rather than to the
            // simulator.
            ucSettings.DataContext = Settings.Default;

            // Settings are saved when the panel unloads; a failed save is reported, not rethrown,
            // so the unload still completes.
            Unloaded += (s, e) =>
            {
                try
                {
                    Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
        }

        /// <summary>
        /// Handler for the unload-application command; it logs a timestamped trace line instead of
        /// calling LogFunctionCall.
        /// </summary>
        private void executeUnloadApplication(object sender, ExecutedRoutedEventArgs e)
        {
            Trace.WriteLine(Utils.Timestamp + " executeUnloadApplication");
            try
            {
                simulator.SimulateUnloadApplication();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Handler for the load-application command.
        /// </summary>
        private void executeLoadApplication(object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "executeLoadApplication");
            try
            {
                simulator.SimulateLoadApplication();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// CanExecute handler that enables its commands with no condition.
        /// </summary>
        private void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Issues three absolute moves in turn: X to half its work area maximum, Y to half and Z to
        /// a quarter, each at speed 5. Example: an xMaxWorkArea of 200 sends X to 100. If one call
        /// throws, the axes after it are not sent.
        /// </summary>
        private void btnSpecialPositionDemo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSpecialPositionDemo_Click");
            try
            {
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.X, simulator.xMaxWorkArea / 2, 5);
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.Y, simulator.yMaxWorkArea / 2, 5);
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.Z, simulator.zMaxWorkArea / 4, 5);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Asks the simulator to raise its TP error.
        /// </summary>
        private void btnTpError_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnTpError_Clicked");
            try
            {
                simulator.SimulateTPError();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Reports the head as attached; the remove button below sends false through the same call.
        /// </summary>
        private void btnMUAttached_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnMUAttached_Clicked");
            try
            {
                simulator.SimulateChangeHeadAttached(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnMURemoved_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnMURemoved_Clicked");
            try
            {
                simulator.SimulateChangeHeadAttached(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Used by both joysticks: a press sends the buttons as pressed and a release sends them as
        /// released, so the two sticks are not told apart.
        /// </summary>
        private void JoystickBtnPressed(BtnPressedEventArgs e)
        {
            if (e.Pressed)
                simulator.SendJoystickBtnsPressed(e.Btns);
            else
                simulator.SendJoystickBtnsReleased(e.Btns);
        }

        /// <summary>
        /// The right and left handlers differ only in the name they log.
        /// </summary>
        private void rightJoystick_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "rightJoystick_BtnPressed");
            try
            {
                JoystickBtnPressed(e);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void leftJoystick_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "leftJoystick_BtnPressed");
            try
            {
                JoystickBtnPressed(e);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Asks the simulator to raise its generic error.
        /// </summary>
        private void btnSendError_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSendError_Clicked");
            try
            {
                simulator.SimulateError();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Moves X to NewXPos at the fixed speed; the Y and Z buttons below do the same for their
        /// axes.
        /// </summary>
        private void btnGoX_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGoX_Click");
            try
            {
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.X, NewXPos, speed);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnGoY_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGoY_Click");
            try
            {
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.Y, NewYPos, speed);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnGoZ_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGoZ_Click");
            try
            {
                simulator.HandleCommandMotionMoveAbsPositionLinear(MotionAxes.Z, NewZPos, speed);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends a force-limit-revoked event with 0, the tool protection limit and that limit minus
        /// one. Example: a limit of 1000 sends 1000 and 999.
        /// </summary>
        private void btnTPRevoke_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnTPRevoke_Clicked");
            try
            {
                simulator.SendForceMeasurementsEventMeasurementUnitForceLimitExceededRevokedADCCounts(0u,
                    simulator.ToolProtectionForceLimitADCCounts, simulator.ToolProtectionForceLimitADCCounts - 1);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends a force-limit-set event with the temporary limit and 90 percent of it, so a limit
        /// of 1000 gives 1000 and 900.
        /// </summary>
        private void btnSetTemporaryLimit_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSetTemporaryLimit_Clicked");
            try
            {
                simulator.SendForceMeasurementsEventMeasurementUnitForceLimitSetADCCounts(
                    simulator.TemporaryForceLimitADCCounts, simulator.TemporaryForceLimitADCCounts * 0.9);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends an overload-detected event for currentChannel with the simulator's overload limits
        /// and its configured overload value.
        /// </summary>
        private void btnSensorOverloadError_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSensorOverloadError_Clicked");
            try
            {
                simulator.SendADCEventSensorOverloadDetected(currentChannel, 0u,
                    simulator.OverloadLimitMin, simulator.OverloadLimitMax, simulator.SensorOverloadValue);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSensorOverloadRevoke_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSensorOverloadRevoke_Clicked");
            try
            {
                // Chooses a value one below a positive upper limit and keeps a limit of zero or
                // less unchanged. Example: a max of 500 gives 499, and a max of 0 gives 0.
                int value = simulator.OverloadLimitMax > 0 ? simulator.OverloadLimitMax - 1 : simulator.OverloadLimitMax;
                simulator.SendADCEventSensorOverloadRevoked(currentChannel, 0u,
                    simulator.OverloadLimitMin, simulator.OverloadLimitMax, value);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends a sensor-nulled event for currentChannel with NullValue.
        /// </summary>
        private void btnSetNullValue_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSetNullValue_Clicked");
            try
            {
                simulator.SendADCEventSensorNulled(currentChannel, NullValue);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sends the force measurement event that says nothing is left to flush.
        /// </summary>
        private void btnSendNothingToFlush(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnSendNothingToFlush");
            try
            {
                simulator.SendForceMeasurementsEventNothingToFlush();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The port buttons set input 0 to 3 low or high through SimulateInputChange; each pair
        /// differs only in its port number and level.
        /// </summary>
        private void btnPort0Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort0Low_Click");
            try
            {
                simulator.SimulateInputChange(0, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort0High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort0High_Click");
            try
            {
                simulator.SimulateInputChange(0, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort1Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort1Low_Click");
            try
            {
                simulator.SimulateInputChange(1, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort1High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort1High_Click");
            try
            {
                simulator.SimulateInputChange(1, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort2Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort2Low_Click");
            try
            {
                simulator.SimulateInputChange(2, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort2High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort2High_Click");
            try
            {
                simulator.SimulateInputChange(2, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort3Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort3Low_Click");
            try
            {
                simulator.SimulateInputChange(3, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnPort3High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnPort3High_Click");
            try
            {
                simulator.SimulateInputChange(3, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The state is stored before it is sent, so EmergencyAlert keeps the new value even if the
        /// send throws.
        /// </summary>
        private void btnEmergencySwitchLow_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnEmergencySwitchLow_Click");
            try
            {
                EmergencyAlert = false;
                simulator.SendGenericEventSigmaEmergencySwitchApplied(EmergencyAlert);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Same as the low button, but it sets and sends true.
        /// </summary>
        private void btnEmergencySwitchHigh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnEmergencySwitchHigh_Click");
            try
            {
                EmergencyAlert = true;
                simulator.SendGenericEventSigmaEmergencySwitchApplied(EmergencyAlert);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 1 low and resends all three door switch states.
        /// </summary>
        private void btnGPSafetySwitch1Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch1Low_Click");
            try
            {
                GPSafetySwitch1 = false;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 1 high and resends all three states.
        /// </summary>
        private void btnGPSafetySwitch1High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch1High_Click");
            try
            {
                GPSafetySwitch1 = true;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 2 low; switches 1 and 3 keep their last values.
        /// </summary>
        private void btnGPSafetySwitch2Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch2Low_Click");
            try
            {
                GPSafetySwitch2 = false;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 2 high; switches 1 and 3 keep their last values.
        /// </summary>
        private void btnGPSafetySwitch2High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch2High_Click");
            try
            {
                GPSafetySwitch2 = true;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 3 low; switches 1 and 2 keep their last values.
        /// </summary>
        private void btnGPSafetySwitch3Low_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch3Low_Click");
            try
            {
                GPSafetySwitch3 = false;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets switch 3 high; switches 1 and 2 keep their last values.
        /// </summary>
        private void btnGPSafetySwitch3High_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnGPSafetySwitch3High_Click");
            try
            {
                GPSafetySwitch3 = true;
                simulator.SendGenericEventSigmaDoorSwitches(GPSafetySwitch1, GPSafetySwitch2, GPSafetySwitch3);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
