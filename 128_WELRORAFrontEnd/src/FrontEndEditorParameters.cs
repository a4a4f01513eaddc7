using WELRORA.UtilsManaged;

namespace WELRORA.FrontEnd {
	/// <summary>
	/// The current settings of the controls, that is,
	/// the values that may be changed by the user at run-time,
	/// and that can be either proposed or eventually taken
	/// over for persistent saving.
	/// </summary>
	public class FrontEndEditorParameters {

        /// <summary>
        /// Target output voltage of the front end at zero load, as set by the user.
        /// </summary>
        public double VzeroLoadSollwert { get; set; }
        public double VfullLoadSollwertPos { get; set; }
        public double XtraGain { get; set; }

        /// <summary>
        /// Default extra gain to use instead of 1.0 when three sensors are attached.
        /// </summary>
        public const double DefaultXtraGain3xSensors = 4.4;

        public FrontEndEditorParameters () {
            // A neutral extra gain of 1.0 leaves the proposed gain split unchanged until the user
            // sets another value.
            XtraGain = 1.0;
        }
    }
}
