using System;

namespace WELRORA.CommunicationsManaged
{
    [Serializable()]
    public class MicrochipUsbDeviceDescriptor : UsbDeviceDescriptor
    {
        /// <summary>
        /// vendor id as integer value: vid = 0x04D8
        /// </summary>
        public const int VidMicrochipAsInt = 1240;

        /// <summary>
        /// vendor id: vid = 0x04D8
        /// </summary>
        public const string VidStringMicrochip = "vid_04d8";

        /// <summary>
        /// Shared template for discovery; the Welrora descriptors built from it copy its values,
        /// so changing its fields changes every later copy.
        /// </summary>
        public static MicrochipUsbDeviceDescriptor
            DescriptorForWelroraDevices = new MicrochipUsbDeviceDescriptor {
                Vid = VidMicrochipAsInt,
                Pid = WelroraUsbDeviceDescriptor.PidWelroraAsInt,
                PipeName = PipeMicrochip,
                Description = "WELRORA device"
            };

        /// <summary>
        /// product id INT(PIC) HID bootloader: pid = 3C
        /// </summary>
        public const int PidMicrochipHidBootloader = 60;

        /// <summary>
        /// product id INT(PIC) HID bootloader: pid = 3C
        /// </summary>
        public const string PidStringMicrochipHidBootloader = "pid_003c";

        public static MicrochipUsbDeviceDescriptor
            DescriptorForBootLoader = new MicrochipUsbDeviceDescriptor {
                Vid = VidMicrochipAsInt,
                Pid = PidMicrochipHidBootloader,
                PipeName = PipeMicrochip,
                Description = "Microchip device running HID bootloader"
            };

        /// <summary>
        /// Endpoint pipe name passed to UsbInit together with the vid&amp;pid string.
        /// </summary>
        public const string PipeMicrochip = @"\MCHP_EP1";

        public string PipeName
        {
            get;
            set;
        }

        public static bool IsMicroChipBootLoader(int vid, int pid)
        {
            return DescriptorForBootLoader.IsKindOf(vid, pid);
        }

        #region Constructors
        /// <summary>
		/// Constructor.
		/// </summary>
		public MicrochipUsbDeviceDescriptor() {}
        /// <summary>
        /// Uses the default Microchip pipe and leaves the description null.
        /// </summary>
        public MicrochipUsbDeviceDescriptor(int vid, int pid)
            :this(vid, pid, PipeMicrochip, null) {
        }
        public MicrochipUsbDeviceDescriptor(int vid, int pid, string pipeName, string description)
            : base(vid, pid, description)
        {
            PipeName = pipeName;
        }
        /// <summary>
        /// Copy constructor; the static templates are passed to it so callers do not alter the
        /// shared instances.
        /// </summary>
        public MicrochipUsbDeviceDescriptor(MicrochipUsbDeviceDescriptor microchipUsbDeviceDescriptor)
            : this(
            microchipUsbDeviceDescriptor.Vid,
            microchipUsbDeviceDescriptor.Pid,
            microchipUsbDeviceDescriptor.PipeName,
            microchipUsbDeviceDescriptor.Description)
        {
        }
        #endregion
    }
}
