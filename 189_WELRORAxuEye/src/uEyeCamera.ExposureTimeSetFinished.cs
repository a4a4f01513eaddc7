using System.Threading;

namespace WELRORA.xuEye
{
    public sealed partial class uEyeCamera
    {
        /// <summary>
        /// Signals that the exposure has been set (ICameraApi).
        /// </summary>
        public AutoResetEvent ExposureTimeSetFinished { get; } = new AutoResetEvent(false);
    }
}
