using System.Threading;

namespace WELRORA.vEye_v1_1
{
	public partial class CameraApiImplWithvEye
	{
		/// <summary>
		/// Signals that the exposure has been set (ICameraApi).
		/// </summary>
		public AutoResetEvent ExposureTimeSetFinished { get; } = new AutoResetEvent(false);
	}
}
