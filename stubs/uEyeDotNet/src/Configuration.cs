// Stand-in for uEye.Configuration of the IDS uEye .NET SDK (uEyeDotNet.dll): driver-wide settings.
// No uEye driver is installed here, so every setting reports NO_SUCCESS and "not supported".
using uEye.Defines;

namespace uEye.Configuration
{
    /// <summary>
    /// Every getter in this file reports unsupported or off and every setter does nothing, while
    /// the SDK queries and sets the installed driver.
    /// </summary>
    public static class CPUIdleState
    {
        public static Status GetSupported(out bool supported) { supported = false; return Status.NO_SUCCESS; }
        public static Status GetEnable(out IdleState state) { state = IdleState.None; return Status.NO_SUCCESS; }
        public static Status GetDisableOnOpen(out IdleState state) { state = IdleState.None; return Status.NO_SUCCESS; }
        public static Status SetDisableOnOpen(IdleState state) => Status.NO_SUCCESS;
    }

    public static class InitialParameterset
    {
        public static Status GetSupported(out bool supported) { supported = false; return Status.NO_SUCCESS; }
        public static Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
    }

    public static class Ipo
    {
        public static Status GetSupported(out bool supported) { supported = false; return Status.NO_SUCCESS; }
        public static Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
    }

    public static class OpenMP
    {
        public static Status GetSupported(out bool supported) { supported = false; return Status.NO_SUCCESS; }
        public static Status GetEnable(out bool enable) { enable = false; return Status.NO_SUCCESS; }
        public static Status GetEnableDefault(out bool enable) { enable = false; return Status.NO_SUCCESS; }
    }
}
