/*
 * Empty result type of initial-data-exchange handlers; its value goes unused.
 */
namespace WELRORA.NuGet.Communication.Models
{
    public class InitialDataExchangeResponse
    { }
}
