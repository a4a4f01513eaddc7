namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    /// <summary>
    /// Event argument to tell FabLink that a <see cref="LoadPort"/> has some changes regarding several sensor states.
    /// </summary>
    public class LoadPortSensorsChangedArguments
    {
        /// <summary>
        /// Vehicle is not a constructor argument and defaults to false unless set.
        /// </summary>
        public LoadPortSensorsChangedArguments(byte portIdentifier, bool present, bool placed, LoadPortAccessMode accessMode)
        {
            this.PortIdentifier = portIdentifier;
            this.Present = present;
            this.Placed = placed;
            this.AccessMode = accessMode;
        }

        /// <summary>
        /// Gets the AccessMode of the <see cref="LoadPort"/>.
        /// </summary>
        public LoadPortAccessMode AccessMode { get; }

        /// <summary>
        /// Gets the unique identifier of the load port.
        /// </summary>
        /// <remarks>Number of the port.</remarks>
        public byte PortIdentifier { get; }

        /// <summary>
        /// Gets a value indicating whether Physical_Presence_Sensor is present.
        /// </summary>
        public bool Present { get; }

        /// <summary>
        /// Gets a value indicating whether Physical_Sensor_Placed is present.
        /// </summary>
        public bool Placed { get; }

        /// <summary>
        /// Gets or sets a value indicating whether Vehicle_Sensor is present.
        /// </summary>
        public bool Vehicle { get; set; }        
    }
}
