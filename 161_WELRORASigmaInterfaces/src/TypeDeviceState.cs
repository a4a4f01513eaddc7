namespace WELRORA.SigmaInterfaces.front_end
{
    /// <summary>
    /// States the firmware of a front-end device (the TW2 tweezer) can be set to, one byte on the wire.
    /// </summary>
    public enum TypeDeviceState : byte
    {
        DEVICE_INIT,
        DEVICE_LOAD,
        DEVICE_CONTINUE,
        DEVICE_IDLE,
        /// <summary>
        /// Sets up the programmable gain amplifier of the force ADC.
        /// </summary>
        PGA_INIT,
        PWR_INIT,
        /// <summary>
        /// Motor and light off until the next target wakes it up.
        /// </summary>
        PWR_SAVE,
        REF_INIT,
        /// <summary>
        /// Sets up the position and force controllers.
        /// </summary>
        CON_INIT,
        CON_TIME,
    }

    /// <summary>
    /// The AD channel a front-end device samples.
    /// </summary>
    public enum TypeADChannel : byte
    {
        Force,
        Position,
        Voltage,
        Current,
        Temperature,
    }
}
