namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaTek.Base;

    /// <summary>
    /// Displays the effective max-speed of the servo-loop.
    /// For details, see
    /// servo_bedienung.tex, section 3.1"Fehlerbehebung des SigmatecPLC". Get maximum velocity of joystick.
    /// </summary>
    public class SigmaTekObjectJoystickConverterConvertedSpeedMax : SigmaTekObjectDouble
    {
        private readonly IJoystickConverterEventHandler joystickConverterEventHandler;

        public SigmaTekObjectJoystickConverterConvertedSpeedMax(in IJoystickConverterEventHandler eventHandler)
        {
            this.joystickConverterEventHandler = eventHandler;
        }

        public override void Update(uint nData)
        {
            // The base value is updated first so that the handler receives the new maximum. The
            // handler throws if the value is negative.
            base.Update(nData);

            this.joystickConverterEventHandler?.HandleEventJoystickMaxConvertedSpeed(Value);
        }
    }
}
