namespace WELRORA.Tweezer
{
    /// <summary>
    /// First byte of every command to a TW2 tweezer, over USB (038 UsbCommunicator) and over the pipe of
    /// its simulator (005 SimulatedTweezer), which takes its command names from here. The generic
    /// commands have the values all the company's USB devices share (038 UsbDeviceCommands); the
    /// firmware's own header is not in the code base, so the others take free values of this enum.
    /// </summary>
    public enum TweezerCommands : byte
    {
        Reply = 0x01,
        Ack = 0x02,
        ErrorFormat = 0x03,
        Stop = 0x04,
        Invalidate = 0x05,
        SpiSetConfig = 0x06,
        PwmSetConfig = 0x07,
        TxSetup = 0x08,
        TxTransmit = 0x09,
        /// <summary>
        /// Answer: supply voltage and motor current in AD counts, temperature in 0.1 [°C] (three
        /// big-endian 16-bit values, the temperature signed).
        /// </summary>
        ReadHwParameters = 0x0A,
        ReadFwParameters = 0x0B,
        ReadFifo = 0x0C,
        GetFifoCount = 0x0D,
        ReadStatus = 0x0E,
        ReadImageEeprom = 0x0F,
        WriteConstEeprom = 0x10,
        /// <summary>
        /// [cmd][position hi][lo][force threshold hi][lo][force hi][lo], all in counts (see
        /// <see cref="TweezerInterface"/>): the tweezer moves to the position, unless the force reaches the
        /// threshold first; from then on it holds the force. It also wakes the tweezer from power save.
        /// </summary>
        SetTarget = 0x11,
        /// <summary>
        /// [cmd][intensity hi][lo], 0x2000 being 100 %.
        /// </summary>
        SetLight = 0x12,
        /// <summary>
        /// Answer: 3 characters revision identifier ("TW2"), then the version (big-endian 16 bits).
        /// </summary>
        ReadVersion = 0x16,
        Reset = 0xC9,
        /// <summary>
        /// [cmd][device][address hi][lo][length hi][lo]; answer: length bytes.
        /// </summary>
        ReadEeprom = 0xCB,
        /// <summary>
        /// [cmd][device][address hi][lo][length hi][lo][length bytes].
        /// </summary>
        WriteImageEeprom = 0xCC,
    }

    /// <summary>
    /// Ranges of the tweezer's counts.
    /// </summary>
    public static class TweezerInterface
    {
        /// <summary>
        /// Position of the closed tweezer; 0 is fully open.
        /// </summary>
        public const short PARM_SET_ENCODER_MAX = 4000;

        /// <summary>
        /// Largest force (and force threshold) in AD counts (10 bits); as a threshold it is never
        /// reached.
        /// </summary>
        public const short PARM_SET_FORCE_MAX = 1023;

        /// <summary>
        /// Light intensity of 100 %.
        /// </summary>
        public const int LIGHT_MAX = 0x2000;
    }
}
