/*
 * Callback that takes an exception for the implementer to handle.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public interface IExceptionEventHandler
    {
        void HandleException(Exception ex);
    }
}
