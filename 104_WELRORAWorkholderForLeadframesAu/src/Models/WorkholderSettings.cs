namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Models
{
    using WELRORA.MoveApi;

    /// <summary>
    /// Defaults apply whenever the XML leaves a value out or gives an empty element. Timeouts and
    /// wait times are in seconds. The foil offset is the table size minus the strip size and may
    /// not be negative, so the maximum strip length and width should not exceed the table size.
    /// With the defaults the largest allowed strip equals the table, 0.24 x 0.1.
    /// </summary>
    public class WorkholderSettings
    {
        /// <summary>abs_position_foil_home</summary>
        public PositionWithEnabledAxes AbsPositionFoilHome { get; set; } = new PositionWithEnabledAxes
                                                                           {
                                                                                   MoveX = true,
                                                                                   MoveY = true,
                                                                                   ApplyConcentricityCorrection = false, // MUST not be used for relative moves
                                                                                   SwitchOffVirtualPAxis = true
                                                                           };
        
        /// <summary>abs_position_strip_load</summary>
        public PositionWithEnabledAxes AbsPositionStripLoad { get; set; } = new PositionWithEnabledAxes
                                                                            {
                                                                                    MoveX = true,
                                                                                    MoveY = true,
                                                                                    ApplyConcentricityCorrection = false, // MUST not be used for relative moves
                                                                                    SwitchOffVirtualPAxis = true
                                                                            };
        /// <summary>abs_position_strip_unload</summary>
        public PositionWithEnabledAxes AbsPositionStripUnload { get; set; } = new PositionWithEnabledAxes
                                                                              {
                                                                                    MoveX = true,
                                                                                    MoveY = true,
                                                                                    ApplyConcentricityCorrection = false, // MUST not be used for relative moves
                                                                                    SwitchOffVirtualPAxis = true
                                                                              };

        /// <summary>
        /// max_strip_length
        /// </summary>
        public double MaxAllowedStripLength { get; set; } = 0.24;

        /// <summary>min_strip_width</summary>
        public double MinAllowedStripWidth { get; set; } = 0.025;

        /// <summary>min_strip_length</summary>
        public double MinAllowedStripLength { get; set; } = 0.14;

        /// <summary>max_strip_width</summary>
        public double MaxAllowedStripWidth { get; set; } = 0.1;

        /// <summary> vacuum_table_x_length </summary>
        public double VacuumTableLength { get; set; } = 0.24;

        /// <summary> vacuum_table_y_width </summary>
        public double VacuumTableWidth { get; set; } = 0.1;

        /// <summary> strip_detection_timeout </summary>
        public double StripDetectionTimeout { get; set; } = 1.0;

        /// <summary>
        /// Timeout in seconds for the wait on the GripperOpen sensor when opening the grippers.
        /// </summary>
        public double GripperOpenTimeout { get; set; } = 2.5;

        /// <summary> Wait time to let the gripper will settle, after it has arrived. [s] </summary>
        public double GripperOpenWaitTime { get; set; } = 0.5;

        /// <summary> Wait time to let the gripper will settle, after it has arrived. [s] </summary>
        public double GripperCloseWaitTime { get; set; } = 1.5;
        
        /// <summary> adjusting_cylinder_down_timeout </summary>
        public double AdjustingCylinderDownTimeout { get; set; } = 2.5;
        
        /// <summary> adjusting_cylinder_up_timeout </summary>
        public double AdjustingCylinderUpTimeout { get; set; } = 10.0;

        /// <summary> Wait time to let the foil full rest on the vacuum table, after the adjusting cylinder has arrived. [s] </summary>
        public double AdjustingCylinderUpWaitTime { get; set; } = 1.0;

        /// <summary>
        /// Seconds allowed for MaskAdjustingPosOK after the foil home cylinder pushes. Read from
        /// the XML tag of the same name.
        /// </summary>
        public double MaskAdjustingPosOKTimeout { get; set; } = 10.0;

        /// <summary> Wait vcuum foil releasing [s]</summary>
        public double VacuumFoilReleaseWaitTime { get; set; } = 1.0;
        /// <summary> Wait vacuum foil activate [s]</summary>
        public double VacuumFoilOnWaitTime { get; set; } = 1.0;

        /// <summary>Wait foil home cylinder off activate [s]</summary>
        public double FoilHomeCylinderOffWaitTime { get; set; } = 1.0;

        /// <summary>position_cylinder_open_timeout</summary>
        public double PositionCylinderOpenTimeout { get; set; } = 3.0;

        /// <summary>Wait position cylinder close [s]</summary>
        public double PositionCylinderCloseWaitTime { get; set; } = 2.0;

        /// <summary>x_cylinder_load_pos_timeout</summary>
        public double XCylinderLoadPosTimeout { get; set; } = 10;

        /// <summary>Wait x cylinder close [s] </summary>
        public double XCylinderWorkPosWaitTime { get; set; } = 2.0;
    }
}
