/*
 * Public exception that only passes its message to ExceptionForUI; hidden from COM.
 */
using System.Runtime.InteropServices;
using WELRORA.Lib;

namespace WELRORA.CondorCommunication
{
    [ComVisible(false)]
    public class DeviceNotRespondingException : ExceptionForUI
    {
        public DeviceNotRespondingException(string msg)
            : base(msg)
        { }
    }
}
