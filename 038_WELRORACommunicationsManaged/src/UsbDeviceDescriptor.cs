/*
 * Holds a vendor and product id pair with a description, and derives the "vid_xxxx" and "pid_xxxx"
 * strings that the native USB calls and device matching use. IsKindOf compares either the numeric
 * ids or those strings. ToString joins the two strings with '|'.
 */
using System;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CommunicationsManaged
{
	[Serializable()]
	public class UsbDeviceDescriptor : SimpleINotifyPropertyChangedImplementation
	{
        /// <summary>
        /// Vendor ID 
        /// </summary>
        public int Vid
        {
            set;
            get;
        }

        public string VidString
        {
            get
            {
                // Formats as lowercase hex padded to four digits; for example, Vid 255 gives
                // "vid_00ff". Values above 0xFFFF produce more than four digits.
                return string.Format("vid_{0:x4}", Vid);
            }
        }

        /// <summary>
        /// Product ID
        /// </summary>
        public int Pid
        {
            set;
            get;
        }

        public string PidString
        {
            get
            {
                // Same format as VidString; for example, Pid 1 gives "pid_0001".
                return string.Format("pid_{0:x4}", Pid);
            }
        }

		#region Description
		/// <summary>
		/// A description of the device
		/// </summary>
		public string Description 
		{
            set;
		    get;
		}
		#endregion
		#region Constructor
		public UsbDeviceDescriptor()
		{
		}
        #endregion
        #region Equality, Equals and Match
        /// <summary>
        /// Sets the three values directly; the parameterless constructor leaves the ids at 0 and
        /// the description null.
        /// </summary>
        public UsbDeviceDescriptor(int vid, int pid, string description)
		{
            Vid = vid;
            Pid = pid;
            Description = description;
        }

        /// <summary>
        /// Check whether this type belongs 
        /// </summary>
        public bool IsKindOf(int vid, int pid)
        {
            // Both ids must be equal; the description plays no part.
            if (Vid != vid) return false;
            if (Pid != pid) return false;
            return true;
        }

        public bool IsKindOf(string vid, string pid)
        {
            // Ignores case, so "VID_00FF" matches Vid 255. The arguments must include the "vid_"
            // and "pid_" prefixes and the four-digit padding.
            if (string.Compare(this.VidString, vid, true) == 0 &&
                string.Compare(this.PidString, pid, true) == 0) return true;
            return false;
        }

        #endregion
        #region ToString()

        public override string ToString()
		{
			// For example, Vid 255 and Pid 1 give "vid_00ff|pid_0001".
			StringBuilder sb = new StringBuilder();
			sb.Append(VidString);
			sb.Append('|');
			sb.Append(PidString);
			return sb.ToString();
		}
		#endregion
    }
}
