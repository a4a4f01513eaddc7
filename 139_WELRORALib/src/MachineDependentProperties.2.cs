namespace WELRORA.Lib
{
    /// <summary>
    /// Positions that differ between machines, kept out of the shared settings.
    /// </summary>
    public class MachineDependentProperties
    {
        /// <summary>
        /// Machine-dependent Unload-Position in world co-ordinates
        /// </summary>
        public Positions UnloadPosition;

        /// <summary>
        /// Machine-dependent Initial-Position in world co-ordinates
        /// </summary>
        public Positions InitialPosition; 
    }
}
