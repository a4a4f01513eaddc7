namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Base class for carrier management response message.
    /// </summary>  
    public class ResultBase
    {
        /// <summary>
        /// Private protected, so only subclasses in this assembly can create results.
        /// </summary>
        private protected ResultBase(bool acknowledge)
        {
            Acknowledge = acknowledge;
        }

        /// <summary>
        /// Returns the success/failure of the request.
        /// </summary>
        public bool Acknowledge { get; }
    }
}
