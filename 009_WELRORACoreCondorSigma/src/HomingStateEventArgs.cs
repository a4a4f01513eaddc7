namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Provides data for the HomingStateChanged event.
    /// </summary>
    public class HomingStateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Indicates if the axis is homed.
        /// </summary>
        public readonly bool Homed;

        /// <summary>
        /// Creates an instance of <c>HomingStateEventArg</c>
        /// </summary>
        /// <param name="homed">Indicates if the axis is homed</param>
        public HomingStateEventArgs(bool homed)
        {
            // Immutable after construction: the field is readonly, so a handler cannot change the
            // state reported to other handlers.
            this.Homed = homed;
        }
    }
}
