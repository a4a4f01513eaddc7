namespace WELRORA.Lib
{
    /// <summary>
    /// Overrides ExceptionForUI (in WELRORA.Wpf.ControlLibrary)
    /// </summary>
    public class WrongFormatException : ExceptionForUI
    {
        /// <summary>
        /// Passes the message unchanged to ExceptionForUI.
        /// </summary>
        public WrongFormatException(string msg) : base(msg) { }
    }
}
