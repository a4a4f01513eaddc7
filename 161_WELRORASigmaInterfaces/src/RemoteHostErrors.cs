using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Error codes reported by the remote (SECS/GEM) host connection.
    /// </summary>
    [ErrorCategory(ErrorCategory.RemoteHostError)]
    public enum RemoteHostErrors
    {
        UnknownHostError = 1,
    }
}
