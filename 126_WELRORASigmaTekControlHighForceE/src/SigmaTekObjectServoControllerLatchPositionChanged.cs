/*
 * Carries a latch flag shared between this client and the PLC. Write sets or clears the flag on
 * the PLC through the gateway. Update receives the PLC's value back, stores it and tells the servo
 * controller handler whether it is set. Write itself leaves Value unchanged; Value follows the PLC
 * only through Update.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaTek.Base;

    /// <summary>
    /// Contains a flag that defines if <see cref="SigmaTekObjectSetTargetPositionAbsolute"/> was updated.
    /// </summary>
    public class SigmaTekObjectServoControllerLatchPositionChanged : SigmaTekObject
    {
        private readonly IServoControllerEventHandler servoControllerEventHandler;

        private ServoControllerLatchPositionChangedFlag _value;

        /// <summary>
        /// Gets or sets the flag that defines if <see cref="SigmaTekObjectSetTargetPositionAbsolute"/> was updated.
        /// Reset by PLC FW at servo command start; set by this client.
        /// </summary>
        public ServoControllerLatchPositionChangedFlag Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public SigmaTekObjectServoControllerLatchPositionChanged(in IServoControllerEventHandler servoControllerEventHandler)
        {
            this.servoControllerEventHandler = servoControllerEventHandler;
            Type = typeof(ServoControllerLatchPositionChangedFlag);
        }

        /// <summary>
        /// Writes one of the two flag values; true writes the set value, false the cleared value.
        /// </summary>
        internal void Write(SigmaTekBase sigmaTekBase, bool setActive)
        {
            if (setActive)
            {
                sigmaTekBase.Write(this, (uint)ServoControllerLatchPositionChangedFlag.ServoControllerCommandLatchPositionSet);
            }
            else
            {
                sigmaTekBase.Write(this, (uint)ServoControllerLatchPositionChangedFlag.ServoControllerCommandLatchPositionCleared);
            }
        }

        public override void Update(uint nData)
        {
            Value = (ServoControllerLatchPositionChangedFlag)nData;

            // Only the exact set value reports true; the cleared value or any other raw value
            // reports false.
            this.servoControllerEventHandler?.OnServoControllerLatchedPositionChanged(Value == ServoControllerLatchPositionChangedFlag.ServoControllerCommandLatchPositionSet);
        }

        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }
}
