/*
 * Passed to the handler that runs after each successful connect.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class InitialDataExchangeRequest
    {
        public bool IsInitialDataExchanged { get; set; }

        public InitialDataExchangeRequest()
        { }
    }
}
