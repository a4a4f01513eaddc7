/*
 * Adds the revision identifier, serial number and version that discovery reads from each device to
 * the device descriptor, and always sets the product id to the Welrora value. It also builds a
 * timestamped backup file path in a folder under the temp directory, creating the folder when
 * needed. ToString appends the three device values to the vid and pid text, separated by '|'.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// A description of an WELRORA Usb device.
    /// In practice the type and version returned by the GenericReadRevision ensure a unique and uniform identification.
    /// </summary>
	public class WelroraUsbDeviceDescriptor : MicrochipUsbDeviceDescriptor
	{
        /// <summary>
        /// product id: pid = FF13
        /// </summary>
        public const int PidWelroraAsInt = 0xFF13;
        /// <summary>
        /// product id: pid = FF13
        /// </summary>
		public const string PidWelrora = "pid_ff13";

        public const string RevUsbExtender = "INT";

        /// <summary>
        /// Always forces the Welrora product id, even when the template is a bootloader
        /// descriptor.
        /// </summary>
        public WelroraUsbDeviceDescriptor(MicrochipUsbDeviceDescriptor microchipUsbDeviceDescriptor)
            : base(microchipUsbDeviceDescriptor)
        {
            Pid = PidWelroraAsInt;
        }

        /// <summary>
        /// The base copy takes the ids, pipe name and description; this constructor then resets the
        /// product id and copies the three device values as well.
        /// </summary>
        public WelroraUsbDeviceDescriptor(WelroraUsbDeviceDescriptor d)
            : base(d)
        {
            Pid = PidWelroraAsInt;
            RevisionIdentifier = d.RevisionIdentifier;
            SerialNumber = d.SerialNumber;
            Version = d.Version;
            Description = d.Description;
        }

        public string RevisionIdentifier
        {
            set;
            get;
        }

        public string SerialNumber
        {
            set;
            get;
        }

        public int Version
        {
            set;
            get;
        }

        /// <summary>
        /// Splits a device path on backslashes, needs at least three parts, and checks the first
        /// two after converting them to lower case. For example, "USB\VID_04D8&amp;PID_FF13\123"
        /// matches, but "USB\VID_04D8&amp;PID_FF13&amp;MI_00\1" does not, because the second part
        /// must equal the pair exactly.
        /// </summary>
        private static bool IsWelroraUsbDevice(string deviceId)
        {
			System.Diagnostics.Trace.WriteLine("deviceID = '"+deviceId+"'");
            string[] split = deviceId.Split(new char[]{'\\'});
            if (split!=null && split.Length > 2 &&
                (split[0].ToLower()==("usb")) &&
                (split[1].ToLower()==("vid_04d8&pid_ff13")))
            {
				System.Diagnostics.Trace.WriteLine("WELRORA Usb device");
                return true;
            }
			return false;
        }

        #region SuggestFilePath and SuggestFileName

        private static string SuggestFileName(WelroraUsbDeviceDescriptor d)
        {
            // Uses the raw version number, not VersionToString, and an invariant-culture
            // timestamp; for example, "ABC" and version 261 give
            // "ABC_v261_yyyy_MM_dd_HH_mm_ss.hex" with the current time filled in.
            return Path.ChangeExtension(string.Format("{0}_v{1}_{2}", d.RevisionIdentifier, d.Version, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss",CultureInfo.InvariantCulture)), ".hex");
        }

        private static string SuggestFilePath(WelroraUsbDeviceDescriptor d)
        {
            string dir = Path.Combine(Utils.GetTempDirectory(), "WELRORA backup firmware");
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // fine.
            Directory.CreateDirectory(dir);
            string file = SuggestFileName(d);
            return Path.Combine(dir, file);
        }

        public string SuggestFilePath()
        {
            return SuggestFilePath(this);
        }
        #endregion
        public override string ToString()
		{
			// For example, this gives "vid_00ff|pid_ff13|ABC|00001234|261"; a null identifier or
			// serial leaves an empty field between the separators.
			StringBuilder sb = new StringBuilder();
			sb.Append(base.ToString());
			sb.Append('|');
			sb.Append(RevisionIdentifier);
			sb.Append('|');
			sb.Append(SerialNumber);
			sb.Append('|');
			sb.Append(Version);
			return sb.ToString();
		}

    }

}
