namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Provides an interface to access the tester specification needed for fiducial recognition via TeachAssist tool.
    /// </summary>
    public interface IMoveToFiducial
    {
        /// <summary>
        /// Move the given coordinates of the tester, relative to the current position.
        /// </summary>
        /// <param name="xPos">relative X-axis position</param>
        /// <param name="yPos">relative Y-axis position</param>
        void MoveXY(double xPos, double yPos);
    }
}
