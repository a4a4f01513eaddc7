namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Front-end registers, sensor temperature and test pin.
    /// </summary>
    public interface IFrontEndCommunicator
    {
        double RetrieveSensorTemperatureInCelsius();
        /// <summary>
        /// Converts the given ADC count instead of reading the sensor.
        /// </summary>
        double RetrieveSensorTemperatureInCelsius(ushort temperatureInADCounts);
        /// <summary>
        /// Registers are 16-bit.
        /// </summary>
        ushort RetrieveRegisterValue(int registerIndex);
        void SetRegisterValue(int registerIndex, ushort value);

        bool TestPin { get; }

        bool GetTestPin();
        /// <summary>
        /// description tells why the test pin was changed.
        /// </summary>
        void SetTestPin(bool enable, string description);
        /// <summary>
        /// This object can be used to synchronize communication between different hardware components using this object.
        /// </summary>
        /// <remarks>
        /// In case of the normal Sigma device, this object is also referenced by the communication of the digital IO and by the communcation of the Touchdowndetecturcom.
        /// </remarks>
        object syncObjectFECommunication { get; }
    }
}
