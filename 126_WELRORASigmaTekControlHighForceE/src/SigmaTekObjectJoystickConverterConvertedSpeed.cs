namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System;
    using System.Diagnostics;

    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaTek.Base;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Displays the effective speed-value that is forwarded to the servo loop
    /// of the HighForce Engine: -1 .. 0 .. 1.
    /// For details, see
    /// servo_bedienung.tex, section 3.1"Fehlerbehebung des SigmatecPLC". Get actual joystick input (/speed/velocity).
    /// </summary>
    public class SigmaTekObjectJoystickConverterConvertedSpeed : SigmaTekObjectDouble
    {
        /// <summary>
        /// May be null; each use below is null-checked.
        /// </summary>
        private readonly IJoystickConverterEventHandler joystickConverterEventHandler;
        private readonly ExternalMotionPlatformMotionAxes motionAxis;

        public SigmaTekObjectJoystickConverterConvertedSpeed(in IJoystickConverterEventHandler joystickConverterEventHandler, 
            in ExternalMotionPlatformMotionAxes motionAxis)
        {
            this.joystickConverterEventHandler = joystickConverterEventHandler;
            this.motionAxis = motionAxis;
        }

        public override void Update(uint nData)
        {
            var oldValue = Value;
            // The previous value is captured before the base update so that a change of sign can
            // be detected afterwards.
            base.Update(nData);

            // The converter is notified on every update, even when the value is unchanged.
            this.joystickConverterEventHandler?.HandleEventJoystickInputValue(Value);

            // A change to or from 0 also counts as a change of direction, because Math.Sign
            // returns 0 for zero.
            if (Math.Sign(oldValue) != Math.Sign(Value))
            {
                Trace.WriteLine($@"{Utils.Timestamp} {motionAxis}-axis JoystickInput direction changed to: {Math.Sign(Value)}");
            }
        }
    }
}
