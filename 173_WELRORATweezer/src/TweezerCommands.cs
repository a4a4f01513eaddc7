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
        /// <summary>
        /// Answer: position [counts], force, supply voltage, motor current [AD counts], velocity and
        /// encoder (six big-endian 16-bit values, signed).
        /// </summary>
        ReadCurrent = 0x13,
        /// <summary>
        /// Answer: the target of <see cref="SetTarget"/> (three big-endian 16-bit values).
        /// </summary>
        ReadTarget = 0x14,
        /// <summary>
        /// [cmd][state] (WELRORA.SigmaInterfaces.front_end.TypeDeviceState); <see cref="ReadStatus"/>
        /// answers the state in one byte.
        /// </summary>
        SetStatus = 0x15,
        ReadVersion = 0x16,
        /// <summary>
        /// Answer: [channel][velocity (signed)][encoder][time hi][lo][idle minutes hi][lo], then the
        /// times of the four encoder states (big-endian 16 bits each).
        /// </summary>
        ReadCache = 0x17,
        /// <summary>
        /// Answer: ports A to E, one byte each; <see cref="SetPortIO"/> sends them in that order.
        /// </summary>
        ReadPortIO = 0x18,
        SetPortIO = 0x19,
        /// <summary>
        /// Answer: [kP hi][lo][window]: kP in 1/256, the window in AD counts; the Set commands send
        /// the same three bytes.
        /// </summary>
        ReadPidPos = 0x1A,
        SetPidPos = 0x1B,
        ReadPidFrc = 0x1C,
        SetPidFrc = 0x1D,
        /// <summary>
        /// [cmd][value]: raw output of the motor voltage, velocity (signed) and position encoder.
        /// </summary>
        SetVoltage = 0x1E,
        SetVelocity = 0x1F,
        SetEncoder = 0x20,
        /// <summary>
        /// [cmd][register]; answer: the 16-bit register of the force front end (big-endian).
        /// </summary>
        ReadFrontEndRegister = 0x21,
        /// <summary>
        /// [cmd][register][value hi][lo].
        /// </summary>
        WriteFrontEndRegister = 0x22,
        /// <summary>
        /// Answer: one byte, 1 when the front end's test pin is high; SetTestPin sends [cmd][0|1].
        /// </summary>
        ReadTestPin = 0x23,
        SetTestPin = 0x24,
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
