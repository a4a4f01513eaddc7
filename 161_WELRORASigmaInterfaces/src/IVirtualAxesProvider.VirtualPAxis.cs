namespace WELRORA.SigmaInterfaces
{
    public partial interface IVirtualAxesProvider
    {
        /// <summary>
        /// Replaces the P axis of the measurement unit by a virtual one (enable true) or goes back
        /// to the real axis.
        /// </summary>
        void SwitchToVirtualPAxis(bool enable);
    }
}
