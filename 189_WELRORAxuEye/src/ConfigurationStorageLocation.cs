using System;

namespace WELRORA.xuEye
{
	/// <summary>
	/// Where a camera setting is kept; a setting can be kept in more than one place.
	/// </summary>
	[Flags]
	public enum ConfigurationStorageLocation
	{
		None = 0,
		LimitedDeviceStorage = 1,
		SendWithExposureParameters = 2,
		StoredWithFiducial = 4,
	}
}
