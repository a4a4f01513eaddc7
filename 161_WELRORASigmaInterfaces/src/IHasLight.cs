namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Interface to establish a connection of a light device..
    /// </summary>
    public interface IHasLight
    {
        /// <summary>
        /// Set the light (brightness) device.
        /// </summary>
        /// <param name="brightness">The brightness for this light instance.</param>
        void SetLight(double brightness);
    }
}
