namespace WELRORA.Hermes
{
    using System;

    /// <summary>Raised when the machine at the other end of a Hermes connection closes it.</summary>
    [Serializable]
    public class DisconnectedException :
        HermesException
    {
        internal DisconnectedException(string message, ApplicationErrors error)
            : base(message, error)
        {
        }
    }
}
