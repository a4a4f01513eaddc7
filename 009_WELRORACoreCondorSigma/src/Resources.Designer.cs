//------------------------------------------------------------------------------
// Strongly typed access to the strings of Resources.resx (the texts the tester core shows).
//------------------------------------------------------------------------------

namespace WELRORA.CoreCondorSigma {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("WELRORA.CoreCondorSigma.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string A_landing_force_of_0_is_unrealistic {
            get { return ResourceManager.GetString("A_landing_force_of_0_is_unrealistic", resourceCulture); }
        }

        internal static string Aborting {
            get { return ResourceManager.GetString("Aborting", resourceCulture); }
        }

        internal static string At_load_unload_position_for_robot_wafer_loader {
            get { return ResourceManager.GetString("At_load_unload_position_for_robot_wafer_loader", resourceCulture); }
        }

        internal static string Camera_parameters {
            get { return ResourceManager.GetString("Camera_parameters", resourceCulture); }
        }

        internal static string Cleaning_wafer {
            get { return ResourceManager.GetString("Cleaning_wafer", resourceCulture); }
        }

        internal static string Cleaning_wafer_ready {
            get { return ResourceManager.GetString("Cleaning_wafer_ready", resourceCulture); }
        }

        internal static string Cleaning_wafer_table {
            get { return ResourceManager.GetString("Cleaning_wafer_table", resourceCulture); }
        }

        internal static string Cleaning_wafer_table_ready {
            get { return ResourceManager.GetString("Cleaning_wafer_table_ready", resourceCulture); }
        }

        internal static string Do_not_switch_the_Sigma_off_while_still_updating {
            get { return ResourceManager.GetString("Do_not_switch_the_Sigma_off_while_still_updating", resourceCulture); }
        }

        internal static string DoorSwitch1 {
            get { return ResourceManager.GetString("DoorSwitch1", resourceCulture); }
        }

        internal static string DoorSwitch2 {
            get { return ResourceManager.GetString("DoorSwitch2", resourceCulture); }
        }

        internal static string DoorSwitch3 {
            get { return ResourceManager.GetString("DoorSwitch3", resourceCulture); }
        }

        internal static string EmergencySwitch {
            get { return ResourceManager.GetString("EmergencySwitch", resourceCulture); }
        }

        internal static string F1_Press_the_x_button_to_proceed {
            get { return ResourceManager.GetString("F1_Press_the_x_button_to_proceed", resourceCulture); }
        }

        internal static string F1_Rotation_to__sensor_required_Proceed {
            get { return ResourceManager.GetString("F1_Rotation_to__sensor_required_Proceed", resourceCulture); }
        }

        internal static string F3_Attempt_to_beyond_the_maximum_work_area {
            get { return ResourceManager.GetString("F3_Attempt_to_beyond_the_maximum_work_area", resourceCulture); }
        }

        internal static string F3_Attempt_to_beyond_the_minimum_work_area {
            get { return ResourceManager.GetString("F3_Attempt_to_beyond_the_minimum_work_area", resourceCulture); }
        }

        internal static string F7_Could_not_detect_surface_when_moving {
            get { return ResourceManager.GetString("F7_Could_not_detect_surface_when_moving", resourceCulture); }
        }

        internal static string Head_ToolTip_Ok {
            get { return ResourceManager.GetString("Head_ToolTip_Ok", resourceCulture); }
        }

        internal static string Head_ToolTip_has_no_sensor_selected {
            get { return ResourceManager.GetString("Head_ToolTip_has_no_sensor_selected", resourceCulture); }
        }

        internal static string Head_ToolTip_has_no_sensors_available {
            get { return ResourceManager.GetString("Head_ToolTip_has_no_sensors_available", resourceCulture); }
        }

        internal static string Head_ToolTip_in_bootloader_mode {
            get { return ResourceManager.GetString("Head_ToolTip_in_bootloader_mode", resourceCulture); }
        }

        internal static string Head_ToolTip_in_unknown_state {
            get { return ResourceManager.GetString("Head_ToolTip_in_unknown_state", resourceCulture); }
        }

        internal static string Head_ToolTip_must_be_homed {
            get { return ResourceManager.GetString("Head_ToolTip_must_be_homed", resourceCulture); }
        }

        internal static string Head_ToolTip_not_mounted_or_just_not_detected {
            get { return ResourceManager.GetString("Head_ToolTip_not_mounted_or_just_not_detected", resourceCulture); }
        }

        internal static string Joysticks_ToolTip_disabled {
            get { return ResourceManager.GetString("Joysticks_ToolTip_disabled", resourceCulture); }
        }

        internal static string Joysticks_ToolTip_enabled {
            get { return ResourceManager.GetString("Joysticks_ToolTip_enabled", resourceCulture); }
        }

        internal static string Moving_to_robot_unload_position {
            get { return ResourceManager.GetString("Moving_to_robot_unload_position", resourceCulture); }
        }

        internal static string Ok {
            get { return ResourceManager.GetString("Ok", resourceCulture); }
        }

        internal static string Please_power_cycle_the_Sigma {
            get { return ResourceManager.GetString("Please_power_cycle_the_Sigma", resourceCulture); }
        }

        internal static string Please_wait_until_measurement_unit_has_been_initialized {
            get { return ResourceManager.GetString("Please_wait_until_measurement_unit_has_been_initialized", resourceCulture); }
        }

        internal static string Please_wait_until_the_firmware_has_been_transferred_to_the_Sigma {
            get { return ResourceManager.GetString("Please_wait_until_the_firmware_has_been_transferred_to_the_Sigma", resourceCulture); }
        }

        internal static string Save_the_current_offset_to_the_tool_position_as_the_new_offset_from_tool_to_camera {
            get { return ResourceManager.GetString("Save_the_current_offset_to_the_tool_position_as_the_new_offset_from_tool_to_camera", resourceCulture); }
        }

        internal static string SensorOverload {
            get { return ResourceManager.GetString("SensorOverload", resourceCulture); }
        }

        internal static string Tester_ToolTip_Ok {
            get { return ResourceManager.GetString("Tester_ToolTip_Ok", resourceCulture); }
        }

        internal static string Tester_ToolTip_aborted {
            get { return ResourceManager.GetString("Tester_ToolTip_aborted", resourceCulture); }
        }

        internal static string Tester_ToolTip_configuration_invalid {
            get { return ResourceManager.GetString("Tester_ToolTip_configuration_invalid", resourceCulture); }
        }

        internal static string Tester_ToolTip_disconnected {
            get { return ResourceManager.GetString("Tester_ToolTip_disconnected", resourceCulture); }
        }

        internal static string Tester_ToolTip_must_be_homed {
            get { return ResourceManager.GetString("Tester_ToolTip_must_be_homed", resourceCulture); }
        }

        internal static string Tester_ToolTip_not_yet_programmed {
            get { return ResourceManager.GetString("Tester_ToolTip_not_yet_programmed", resourceCulture); }
        }

        internal static string Tester_ToolTip_one_or_more_axes_not_referenced {
            get { return ResourceManager.GetString("Tester_ToolTip_one_or_more_axes_not_referenced", resourceCulture); }
        }

        internal static string TheSigmaShouldBeHomedProceed {
            get { return ResourceManager.GetString("TheSigmaShouldBeHomedProceed", resourceCulture); }
        }

        internal static string The_Sigma_firmware_update_has_been_completed {
            get { return ResourceManager.GetString("The_Sigma_firmware_update_has_been_completed", resourceCulture); }
        }

        internal static string The_force_sensor_detects_tool_protection_violation {
            get { return ResourceManager.GetString("The_force_sensor_detects_tool_protection_violation", resourceCulture); }
        }

        internal static string The_touchdown_sensor_detects_surface {
            get { return ResourceManager.GetString("The_touchdown_sensor_detects_surface", resourceCulture); }
        }

        internal static string The_touchdown_sensor_detects_tool_protection_violation {
            get { return ResourceManager.GetString("The_touchdown_sensor_detects_tool_protection_violation", resourceCulture); }
        }

        internal static string The_touchdown_sensor_is_overloaded_and_cannot_reliably_measure_forces {
            get { return ResourceManager.GetString("The_touchdown_sensor_is_overloaded_and_cannot_reliably_measure_forces", resourceCulture); }
        }

        internal static string There_is_no_sensor_suitable_for_the_method_selected {
            get { return ResourceManager.GetString("There_is_no_sensor_suitable_for_the_method_selected", resourceCulture); }
        }

        internal static string There_is_not_sufficient_vacuum {
            get { return ResourceManager.GetString("There_is_not_sufficient_vacuum", resourceCulture); }
        }

        internal static string This_application_will_now_shutdown_as_well {
            get { return ResourceManager.GetString("This_application_will_now_shutdown_as_well", resourceCulture); }
        }

        internal static string ToolProtection {
            get { return ResourceManager.GetString("ToolProtection", resourceCulture); }
        }

        internal static string ToolProtectionTDsensor {
            get { return ResourceManager.GetString("ToolProtectionTDsensor", resourceCulture); }
        }

        internal static string Tool_touching_test_piece {
            get { return ResourceManager.GetString("Tool_touching_test_piece", resourceCulture); }
        }

        internal static string TouchdownDetected {
            get { return ResourceManager.GetString("TouchdownDetected", resourceCulture); }
        }

        internal static string Touchdown_sensor_reports_touchdown_before_start {
            get { return ResourceManager.GetString("Touchdown_sensor_reports_touchdown_before_start", resourceCulture); }
        }

        internal static string AbsPosZAxisTooltipWhenCloseToWorkArea {
            get { return ResourceManager.GetString("AbsPosZAxisTooltipWhenCloseToWorkArea", resourceCulture); }
        }

        internal static string AbsPosZAxisTooltipWhenWorkAreaOverruled {
            get { return ResourceManager.GetString("AbsPosZAxisTooltipWhenWorkAreaOverruled", resourceCulture); }
        }

        internal static string Cameras {
            get { return ResourceManager.GetString("Cameras", resourceCulture); }
        }

        internal static string ContextMenuClearLowerLimit {
            get { return ResourceManager.GetString("ContextMenuClearLowerLimit", resourceCulture); }
        }

        internal static string Light_sources {
            get { return ResourceManager.GetString("Light_sources", resourceCulture); }
        }

        internal static string Move_the_stage_by_pressing_the_arrow_keys {
            get { return ResourceManager.GetString("Move_the_stage_by_pressing_the_arrow_keys", resourceCulture); }
        }

        internal static string Move_to_relative_positions {
            get { return ResourceManager.GetString("Move_to_relative_positions", resourceCulture); }
        }

        internal static string Please_wait_until_all_axes_have_been_homed {
            get { return ResourceManager.GetString("Please_wait_until_all_axes_have_been_homed", resourceCulture); }
        }

        internal static string Resolving_sensor_overload_requires_super_user_privileges {
            get { return ResourceManager.GetString("Resolving_sensor_overload_requires_super_user_privileges", resourceCulture); }
        }

        internal static string TooltipLowerLimitActive {
            get { return ResourceManager.GetString("TooltipLowerLimitActive", resourceCulture); }
        }
    }
}
