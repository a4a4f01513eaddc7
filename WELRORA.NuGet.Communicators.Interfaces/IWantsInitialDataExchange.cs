using System.Threading;

namespace WELRORA.NuGet.Communicators.Interfaces
{
    /// <summary>
    /// A receiver that exchanges data with the peer right after each connect, before any other use.
    /// </summary>
    public interface IWantsInitialDataExchange
    {
        void InitialDataExchange(CancellationToken cancellationToken);
    }
}
