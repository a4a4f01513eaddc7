using System;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Used to keeep a list of all known devices 
	/// </summary>
  class Devices
  {
    /// <summary>
    /// Static and shared across the process; holds at most 128 IDs, and later ones are silently
    /// dropped.
    /// </summary>
    private static UInt32[] knownDevices = new UInt32[128]; 
    private static int count;

		/// <summary>
		/// Adds a device id to the list
		/// </summary>
		/// <param name="deviceId">device id to add</param>
    public static void Add(UInt32 deviceId)
    {
      // Duplicates are not filtered, so repeated adds use up slots.
      if (count < 128)
      {
        knownDevices[count++] = deviceId;      
      }
    }
		/// <summary>
		/// Checks if a device id is already in the list
		/// </summary>
		/// <param name="deviceID">device id to check</param>
		/// <returns>true or false</returns>
    public static bool IsKnownDevice (UInt32 deviceID)
    {
      int index = 0;

      while (index < count)
      {
        if (knownDevices[index++] == deviceID)
        {
          return true;
        }
      }

      return false;
    }
  }
}
