namespace WELRORA.xuEye
{
	/// <summary>
	/// Register access to a device on an I²C bus (the camera's bus for uEyeCamera).
	/// </summary>
	public interface II2CService
	{
		byte[] Read(int s32DeviceAddr, int s32RegisterAddr);
		void Write(int s32DeviceAddr, int s32RegisterAddr, byte[] data);
	}
}
