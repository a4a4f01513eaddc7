namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Provides control over the system focus axis.
    /// </summary>
    public interface IFocusControlProvider
    {
        void StartFindFocusMode();

        void StopFindFocusMode();

        /// <summary>
        /// Takes an axis position, unlike MoveXY in IMoveToFiducial, which moves relative to the
        /// current position.
        /// </summary>
        void MoveZ(double zPos);

        double GetZPosition();
    }
}
