namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Represents an error.
    /// </summary>
    public class ReplyError : Error
    {
        /// <summary>
        /// Creates a new instance of a <see cref="ReplyError"/>.
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="text">Human-readable error description</param>
        public ReplyError(ulong code, string text)
            : base(code, text)
        {
        }
    }
}
