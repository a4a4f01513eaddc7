namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaTek.Base;

    /// <summary>
    /// Contains a flag that defines if any servo line command, such as <see cref="SigmaTekObjectSetTargetPositionAbsolute"/>,
    /// is being processed.
    /// </summary>
    public class SigmaTekObjectServoControllerCommandBusy : SigmaTekObject
    {
        private readonly IServoControllerEventHandler servoControllerEventHandler;

        private ServoControllerCommandBusyFlag _value;

        /// <summary>
        /// Gets or sets the flag that defines if any servo line command is still being processed in the servo
        /// controller.
        /// </summary>
        public ServoControllerCommandBusyFlag Value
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

        public SigmaTekObjectServoControllerCommandBusy(in IServoControllerEventHandler servoControllerEventHandler)
        {
            this.servoControllerEventHandler = servoControllerEventHandler;
            Type = typeof(ServoControllerCommandBusyFlag);
        }

        internal void Write(SigmaTekBase sigmaTekBase, bool setActive)
        {
            if (setActive)
            {
                // The client can set the flag itself, and PLC updates later overwrite the cached
                // Value through Update.
                sigmaTekBase.Write(this, (uint)ServoControllerCommandBusyFlag.ServoControllerCommandBusyFlagActive);
            }
            else
            {
                sigmaTekBase.Write(this, (uint)ServoControllerCommandBusyFlag.ServoControllerCommandBusyFlagInActive);
            }
        }

        public override void Update(uint nData)
        {
            Value = (ServoControllerCommandBusyFlag)nData;
            // The handler is called on every update, with true only for the active value. Any
            // other raw value counts as not busy.
            this.servoControllerEventHandler?.OnServoControllerBusyFlag(Value == ServoControllerCommandBusyFlag.ServoControllerCommandBusyFlagActive);
        }

        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }
}
