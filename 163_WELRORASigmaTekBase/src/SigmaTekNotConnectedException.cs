using System;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// The PLC cannot be reached: switched off, not cabled, or no network adapter in its range.
    /// </summary>
    [Serializable]
    public class SigmaTekNotConnectedException : SigmaTekException
    {
        public SigmaTekNotConnectedException(string message) : base(message, ApplicationErrors.PLCNotConnected)
        {
        }

        public SigmaTekNotConnectedException(string message, ApplicationErrors error, Exception inner) : base(message, error, inner)
        {
        }
    }
}
