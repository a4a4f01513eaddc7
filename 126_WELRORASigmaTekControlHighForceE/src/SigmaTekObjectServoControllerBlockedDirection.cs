/*
 * Casts the PLC's blocked-direction word to ExternalMotionPlatformMotionDirection and reports it
 * to the servo controller handler. PropertyChanged fires only when the value changes.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaTek.Base;

    public class SigmaTekObjectServoControllerBlockedDirection : SigmaTekObject
    {
        private readonly IServoControllerEventHandler servoControllerEventHandler;

        private ExternalMotionPlatformMotionDirection _value;

        public ExternalMotionPlatformMotionDirection Value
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

        public SigmaTekObjectServoControllerBlockedDirection(in IServoControllerEventHandler servoControllerEventHandler)
        {
            this.servoControllerEventHandler = servoControllerEventHandler;
            Type = typeof(SigmaTekObjectServoControllerBlockedDirection);
        }

        public override void Update(uint nData)
        {
            Value = (ExternalMotionPlatformMotionDirection)nData;
            // The handler is called even when the direction is unchanged, so it receives repeated
            // notifications.
            this.servoControllerEventHandler?.OnServoControllerAxisBlockedInDirection(Value);
        }

        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }
}
