/*
 * Identifies a device model by its firmware revision identifier and version number. Find builds
 * one for each NewWelroraUsbDevice event, and equality and hashing are both based on these two
 * values.
 */
using System;
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// A minimal set of information to identify a specific WELRORA USB device
    /// </summary>
    [ComVisible(false)]
    public class WelroraUsbDevice
    {
        #region Properties Id and Version
        public string Id
        {
            set;
            get;
        }

        public int Version
        {
            set;
            get;
        }
        #endregion

        #region Equals and GetHashCode

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var d = obj as WelroraUsbDevice;
            if (d == null) return false;
            // The identifier comparison is ordinal and case-sensitive, so "imu" and "IMU" count as
            // different, unlike Find's case-insensitive match.
            if (this.Id != d.Id) return false;
            if (this.Version != d.Version) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Combines the two hashes with XOR, so objects that are equal under Equals get the
            // same hash.
            return Id.GetHashCode() ^ Version.GetHashCode();
        }
        #endregion
    }
}
