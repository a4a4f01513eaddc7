using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;


namespace WELRORA.SigmaTek.ControlHighForceEngine {
    // ========================================================================
    public class Axis {

        /// <summary>
        /// Liefert und setzt die Achsbezeichnung
        /// </summary>
        public ExternalMotionPlatformMotionAxes MotionAxis { get; set; }

        /// <summary>
        /// Liefert true, wenn die Joystick-Steuerung einer Achse über den ControlHighForceEngine.Server erlaubt ist.
        /// False wenn die Joystick-Steuerung durch die Firmware des Joystick-Controller WinIsel/JS20 gesperrt wurde
        /// </summary>
        public bool IsJoystickControlAllowed { get; set; }


        public Axis() {
            // Control is allowed by default. It must be set to false explicitly when the
            // controller firmware has locked the axis.
            IsJoystickControlAllowed = true;
        }
    }
}
