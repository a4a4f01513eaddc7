namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Base class for carrier management response message.
    /// </summary>    
    public class ResponseBase<T> where T : struct
    {
        /// <summary>
        /// Private protected, so only subclasses in this assembly can create responses.
        /// </summary>
        private protected ResponseBase(T acknowledge)
        {
            Acknowledge = acknowledge;
        }

        /// <summary>
        /// Returns the success/failure of the request.
        /// </summary>
        public T Acknowledge { get; }
    }
}
