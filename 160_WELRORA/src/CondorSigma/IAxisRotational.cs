using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Rotating axis contract; angles and positions here are in degrees, per the conversion
    /// parameter names.
    /// </summary>
    public interface IAxisRotational : IAngleProvider
    {
        /// <summary>
        /// This setter should reset relative position to 0, rewrite encodervalue(if applicable), and reset pulsecounter if there is a pulse counter (because Set method is supposed to be called after initialisation
        /// **if the concentricity vector has a none zero value and a movement is started with this axis: scale setting on PELVILIAMotioncontrol with value 0 has already been sent before calling movetocircular method**
        /// </summary>
        double EncoderPosition { get; set; }

        double AbsPosition { get; }

        double RelPosition { get; }

        double Speed { get; set; }

        double MaxSpeed { get; }

        /// <summary>
        /// The extra time needed to complete a margine test, respect to the nominal pull height
        /// </summary>
        double RotationTimeMargin { get; }

        bool HasExternalAxisController { get; }

        /// <summary>
        /// If true, then the external axis controller takes care of the angle normalization
        /// ** In this case, the angle normalization should be done before sending to the external 
        /// axis controller **
        /// </summary>
        bool AngleNormalisationDoneByAxisController { get; }


        /// <summary>
        /// The offset compared to the center of rotation, expressed in mm,
        /// that will automatically be corrected when moving in circular mode.
        /// If the rotational axis is not mounted on the platform, this is the position of the movable
        /// part with respect to a part that moves in PELVILIA and with respect to the center of rotation.
        /// It is positive when the movable part of the rotational axis is moved in the positive x direction, with respect to the PELVILIA-part,
        /// by mounting Center of Rotation to left/right direction.
        /// Likewise, it is positive when the movable part is moved by mounting in the positive y and z direction.
        /// </summary>
        BaseXYVector ConcentricityCorrectionVector { get; set; }
        /// <summary>
        /// Applied together with ConcentricityCorrectionVector during circular moves.
        /// </summary>
        double ConcentricityCorrectionRotVelocityFactor { get; set; }

        /// <summary>
        /// Defines if an axis is a virtual axis or not. This property is important
        /// for the correct calculation of the home position
        /// </summary>
        bool IsVirtual { get; set; }
        /// <summary>
        /// Zeroes RelPosition without touching AbsPosition.
        /// </summary>
        void ResetRelativePosition();
        /// <summary>
        /// PositionToEncoderPosition and EncoderPositionToPosition should be inverses, so that a
        /// round trip returns the input angle.
        /// </summary>
        double PositionToEncoderPosition(double positionInDegrees);
        double EncoderPositionToPosition(double encoderPositionInDegrees);

        /// <summary>
        /// When false, callers cannot query whether homing has completed.
        /// </summary>
        bool CanHomingStatusBeRetrieved { get; }
    }

}
