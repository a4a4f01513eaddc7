/*
 * Wraps a native USB library to find and talk to attached devices that match a vendor/product
 * pair. Static GetAllAttachedWelroraUsbDevices opens each matching device index in turn, reads its
 * revision and serial number, closes it and returns descriptors for the devices that answered. The
 * full constructor instead runs Find, which keeps the open handle of the first device whose
 * revision identifier, and if one was requested its serial number, matches, and marks the identity
 * as verified. After that, WriteFile, SetSerialNumber and RunBootLoader send commands over that
 * stored handle, and Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using WELRORA.UtilsManaged;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// Event to raise when a new welrora usb device has been found
    /// </summary>
    [ComVisible(false)]
	public class NewWelroraUsbDeviceEventArgs : EventArgs
	{
		/// <summary>
		/// Carries only the revision identifier and version of the device; the serial number is not
		/// included.
		/// </summary>
		public readonly WelroraUsbDevice NewDevice;
		public NewWelroraUsbDeviceEventArgs(WelroraUsbDevice newDevice)
		{
			NewDevice = newDevice;
		}
	}
	
    /// <summary>
    /// One instance works with one native handle field: Find overwrites it for every index it
    /// tries, WriteFile and GetSerialNumber use it, and Dispose closes it. The parameterless
    /// constructor leaves it IntPtr.Zero.
    /// </summary>
    [ComVisible(false)]
	public class UsbCommunicator : ICommunicator, IDisposable
	{
        #region Fields
	    private IntPtr handle;
        /// <summary>
        /// Serializes WriteFile's write-then-read on this instance so replies from concurrent
        /// callers cannot interleave.
        /// </summary>
        private readonly object syncObject = new LockClass();
        /// <summary>
        /// Serializes the static WriteRead across all instances. It is a different lock from
        /// syncObject, so WriteRead and WriteFile do not exclude each other.
        /// </summary>
        private static readonly object staticSyncObject = new LockClass();
        class LockClass {}
        /// <summary>
        /// Set to true by Find as soon as a device's revision identifier matches the requested
        /// device. WriteFile checks it before passing any command other than the revision and
        /// EEPROM-read commands.
        /// </summary>
        private bool identityVerified;
        /// <summary>
        /// Used only to build the text of WriteFile's exception messages.
        /// </summary>
        private string revisionIdentifier;
        /// <summary>
        /// Holds the serial number read from the device in Find, not the requested one; like
        /// revisionIdentifier it only appears in messages.
        /// </summary>
        private string serialNumber;
        #endregion Fields
        #region Imports from WELRORA.Communications.dll
        /// <summary>
        /// Takes the combined "vid_xxxx&amp;pid_xxxx" string built by the callers and returns the
        /// number of matching devices, which the scans use to stop early.
        /// </summary>
        [DllImport("WELRORA.Communications.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int UsbGetNumberOfDevicesWithMatchingVidPid(
			[In, MarshalAs(UnmanagedType.LPWStr)] string vid_pid);
        /// <summary>
        /// Opens one device index; callers treat IntPtr.Zero as "no device at this index" and move
        /// on to the next index.
        /// </summary>
        [DllImport("WELRORA.Communications.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr UsbInit(
			[In, MarshalAs(UnmanagedType.LPWStr)] string vid_pid,
			[In] int deviceId,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pipeName
			);

        [DllImport("WELRORA.Communications.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool UsbClose([In] IntPtr handle);
        /// <summary>
        /// Callers ignore the bool result and rely on the byte count returned through read.
        /// </summary>
        [DllImport("WELRORA.Communications.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool UsbReadFile([In] IntPtr handle,
                                               [MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
                                               int n, out int read);

        /// <summary>
        /// Callers ignore the bool result and instead compare written with the command length to
        /// detect a failed write.
        /// </summary>
        [DllImport("WELRORA.Communications.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool UsbWriteFile([In] IntPtr handle,
                                                [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
                                                int n, out int written);
        #endregion Imports from WELRORA.Communications.dll

        /// <summary>
        /// Event that is raised by function <see cref="GetAllAttachedWelroraUsbDevices"/>
        /// </summary>
        public static event EventHandler<NewWelroraUsbDeviceEventArgs> NewWelroraUsbDevice;

        /// <summary>
        /// Size of every read buffer; a reply is cut to this many bytes.
        /// </summary>
        public const int USBGEN_EP_SIZE = 64;
        /// <summary>
        /// Upper bound on device indices, so the scans try indices 0 through 126 at most.
        /// </summary>
        public const int MAX_NUM_MPUSB_DEV = 127;
        #region Constructors
        public UsbCommunicator()
        {
        }

        /// <summary>
        /// Throws CannotFindRequestedDeviceException when Find returns IntPtr.Zero. On success the
        /// open handle stays in the handle field for later commands, and the revision identifier
        /// that Find reports is discarded.
        /// </summary>
        public UsbCommunicator(string vendorId, string productId, string pipeName, string device, string serialNumber,
            out string replyingSerialNumber, out byte[] revisionReply, out int versionFirmware)
        {
            // Find the device which returns the required verification
            string s; int v;
            if (Find(vendorId, productId, pipeName, device, serialNumber, out replyingSerialNumber,out s, out v,
                     out revisionReply) == IntPtr.Zero)
            {
                throw new CannotFindRequestedDeviceException(string.Format("Cannot find USB device '{0}' with serialNumber '{1}'", device, serialNumber));
            }
            // Version packs the major number in the high byte and the minor number in the low
            // byte; see VersionToString.
            versionFirmware = v;
        }
        #endregion Constructors

        #region Serial number
        /// <summary>
        /// Address serial number, valid from within PIC applications.
        /// </summary>
        private const int DEVICE_ID_ADDR = 0x10;
        private const int DEVICE_ID_LEN = 3;
        private const int DEVICE_ID_BANK = 0;
        /// <summary>
        /// The serial number is eight bytes starting at EEPROM address 0x20, and both the read and
        /// the write use this address and length.
        /// </summary>
        private const int DEVICE_SERIAL_ADDR = 0x20;
        private const int DEVICE_SERIAL_LEN = 8;
        private const int DEVICE_SERIAL_BANK = 0;
        /// <summary>
        /// Returned instead of a serial number when the first serial byte reads 0xFF.
        /// </summary>
        public const string SerialNumberNone = "<None>";



        /// <summary>
        /// Sends cmd and returns whatever single reply follows. A partial write throws
        /// UsbCommunicationException before any read, and the result is trimmed to the byte count
        /// actually read, so a silent device gives an empty array, not null.
        /// </summary>
        private static byte[] WriteRead(IntPtr handle, byte[] cmd)
        {
            lock (staticSyncObject)
            {
                int n;
                // The bool result is not checked; n alone decides whether the write succeeded.
                UsbWriteFile(handle, cmd, cmd.Length, out n);
                if (n != cmd.Length)
                {
                    throw new UsbCommunicationException(string.Format("Cannot write to USB device, {0} bytes were accepted, attempted to write {1} byte(s) to device with handle {2}", n, cmd.Length, handle));
                }
                // The reply cannot exceed one endpoint packet of 64 bytes.
                byte[] buffer = new byte[USBGEN_EP_SIZE];
                int read;
                UsbReadFile(handle, buffer, buffer.Length, out read);
                byte[] reply = new byte[read];
// ReSharper disable once ForCanBeConvertedToForeach
                for (int i = 0; i < read; i++)
                {
                    reply[i] = buffer[i];
                }
                return reply;
            }
        }

        private static string GetSerialNumber(IntPtr handle)
        {
            int addr = DEVICE_SERIAL_ADDR;
            int len = DEVICE_SERIAL_LEN;
            // Builds the EEPROM read request: command byte, 0, address high and low, length high
            // and low. With addr 0x20 and len 8 it is {READ_EEPROM, 0, 0x00, 0x20, 0x00, 0x08}.
            byte[] buffer = new byte[] { (byte)UsbDeviceCommands.CMD_GENERIC_READ_EEPROM, 0, (byte)(addr >> 8), (byte)(addr & 0xFF), (byte)(len >> 8), (byte)(len & 0xFF) };
            byte[] reply = WriteRead(handle, buffer);
            // An empty reply raises the bank-0 exception, which discovery turns into a "<?>"
            // serial number and Find reports and then continues.
            if (reply == null || reply.Length == 0)
            {
                throw new UsbCommunicationCannotReadFromBank0Exception("The WELRORA USB device does not respond to a request for serial number");
            }
            // A first byte of 0xFF is taken to mean the serial number was never programmed, so
            // "<None>" is returned instead of converting the bytes.
            if (reply[0]==0xFF)
            {
                Trace.WriteLine("Serial number cannot be read over USB. It has not been programmed. Use pelvilia_flash to flash a serial number.");
                return SerialNumberNone;
            }

            StringBuilder sbSerial = new StringBuilder();
// ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < Math.Min(len, reply.Length); i++)
                sbSerial.Append((char)reply[i]);
            string serial = sbSerial.ToString();
            System.Diagnostics.Trace.WriteLine(string.Format("UsbCommunicator.GetSerialNumber: serial number = '{0}'", serial));
            return serial;
        }

        /// <summary>
        /// Sends the one-byte revision command and needs more than five reply bytes. Bytes 0 to 2
        /// form the identifier and bytes 3 and 4 a big-endian version. The raw reply is always
        /// returned through answer, even when the reply is too short.
        /// </summary>
        private static bool ReadRevision(IntPtr handle, out string id, out int version, out byte[] answer)
        {
            byte[] buffer = new byte[] { (byte)UsbDeviceCommands.CMD_GENERIC_READREVISION };
            answer = WriteRead(handle, buffer);
            if (answer.Length > 5)
            {
                // The capacity argument only presizes the builder; the identifier always has
                // exactly three characters.
                StringBuilder sb = new StringBuilder(DEVICE_SERIAL_LEN);
				sb.Append((char)answer[0]);
				sb.Append((char)answer[1]);
				sb.Append((char)answer[2]);
				id = sb.ToString();
                // For example, bytes 3 and 4 equal to 1 and 5 give (1 << 8) + 5 = 261, which
                // VersionToString shows as "1.005".
                version = (answer[3] << 8) + answer[4];
                return true;
            }
			else
			{
	            // On a short reply id is null, so Find's identifier comparison cannot match.
	            id = null;
	            version = 0;
            	return false;
			}
        }

        public string GetSerialNumber()
        {
            // Reads through the handle that Find left open; it goes through WriteRead directly, so
            // identity verification is not checked.
            return GetSerialNumber(handle);
        }

        /// <summary>
        /// Left-pads the serial number with '0' to eight bytes and writes it to EEPROM. For
        /// example, "1234" is sent as "00001234". A longer string is cut to its first eight
        /// characters because the padding loop does not run and the copy loop stops at eight. Each
        /// char is cast to a single byte.
        /// </summary>
        public void SetSerialNumber(string serialNumber)
        {
            Trace.WriteLine(string.Format("SetSerialNumber('{0}')", serialNumber));
            int addr = DEVICE_SERIAL_ADDR;
            int len = DEVICE_SERIAL_LEN;
            List<byte> cmd = new List<byte>{ (byte)UsbDeviceCommands.CMD_GENERIC_WRITE_EEPROM, 0, (byte)(addr >> 8), (byte)(addr & 0xFF), (byte)(len >> 8), (byte)(len & 0xFF) };
            var chars = serialNumber.ToCharArray();
            int i;
            for (i = 0; i < len - serialNumber.Length; i++)
            {
                cmd.Add((byte)'0'/*leading 0's*/);
            }
            int j = 0;
            while (i < len)
            {
                cmd.Add((byte)chars[j]);
                i++;
                j++;
            }
            // Goes through WriteFile with the WRITE_EEPROM command, so it throws unless Find has
            // verified the identity; no reply is awaited.
            WriteFile(cmd.ToArray(), false);
        }


        public void RunBootLoader()
        {
            // A single command byte with no reply awaited; like SetSerialNumber it needs a
            // verified identity.
            WriteFile(new byte[] { (byte)UsbDeviceCommands.CMD_GENERIC_RUNBOOTLOADER }, false);
        }

        /// <summary>
        /// Raises NewWelroraUsbDevice only when the revision read succeeds.
        /// </summary>
        private bool ReadRevision(out string id, out int version, out byte[] answer)
        {
            // Uses the stored handle, so this overload only makes sense inside Find after UsbInit.
            // Each event gets a new WelroraUsbDevice with just the identifier and version.
            if (ReadRevision(handle, out id, out version, out answer))
            {
                 // The event is static, so handlers subscribed anywhere run synchronously on
                 // Find's thread with this instance as sender; Find calls this once for every
                 // device it opens.
                 if (NewWelroraUsbDevice != null)
                	NewWelroraUsbDevice(this, new NewWelroraUsbDeviceEventArgs(new WelroraUsbDevice
					{
						Id = id,
						Version = version
					}));
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// List all Welrora USB devices that are attached.
        /// The result is a list of <see cref="WelroraUsbDeviceDescriptor"/>.
        /// The tuple S/N and <see cref="WelroraUsbDevice"/> (which in turn consists of the firmware revision identifier and a
        /// version number) uniquely identify an WELRORA USB device.
        /// <see cref="UsbCommunicator.NewWelroraUsbDevice"/> will be raised for each device that is found.
        /// </summary>
        /// <param name="microchipUsbDeviceDescriptor">A suitable device descriptor e.g.<see cref="MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices"/></param>
        /// <returns>a list of <see cref="WelroraUsbDeviceDescriptor"/></returns>
        public static List<WelroraUsbDeviceDescriptor> GetAllAttachedWelroraUsbDevices(MicrochipUsbDeviceDescriptor microchipUsbDeviceDescriptor)
	    {
			// Devices are added only after a revision reply longer than five bytes, so devices
			// that fail or give short replies are left out.
			List<WelroraUsbDeviceDescriptor> list = new List<WelroraUsbDeviceDescriptor>();
            // VidString and PidString give lowercase, four-digit hex; for example, Vid 0x1234 and
            // Pid 0xABCD produce "vid_1234&pid_abcd".
            var vidPid = microchipUsbDeviceDescriptor.VidString + "&"+microchipUsbDeviceDescriptor.PidString;

            try
			{
				int n = UsbGetNumberOfDevicesWithMatchingVidPid(vidPid);
                Trace.WriteLine(String.Format("{0} UsbCommunicator: Found {1} {2} '{3}'",
					Utils.Timestamp, n, n == 1 ? "device that matches" : "devices that match", vidPid));
				// Counts the handles opened so far, and the scan stops once it reaches n.
				int nMinusOne = 0;
				if (n > 0)
				{
					// Indices that fail to open are skipped without being counted, so the scan
					// ends after n opened devices or after 127 indices, whichever comes first.
					for (int deviceId = 0; deviceId < MAX_NUM_MPUSB_DEV; deviceId++)
					{
						IntPtr h = UsbInit(vidPid, deviceId, microchipUsbDeviceDescriptor.PipeName);
						if (!h.Equals(IntPtr.Zero))
						{
                            try
                            {
                                string revisionIdentifier;int version;byte[] revisionReply;
                                if (ReadRevision(h, out revisionIdentifier, out version, out revisionReply))
                                {
                                    // The copy constructor takes the pipe name and description
                                    // from the template, but it always sets the Welrora product
                                    // id.
                                    WelroraUsbDeviceDescriptor d = new WelroraUsbDeviceDescriptor(microchipUsbDeviceDescriptor);
                                    d.RevisionIdentifier = revisionIdentifier;
                                    d.Version = version;
                                    try
                                    {
                                        // Can return "<None>" for a device whose serial number was
                                        // never programmed.
                                        d.SerialNumber = GetSerialNumber(h);
                                    }
                                    catch (UsbCommunicationCannotReadFromBank0Exception ex)
                                    {
                                        // Serial numbers can not be programmed directly to the Microchip because the PIC supports
                                        // Read/Write of bank#0 only through an welrora firmware
                                        // By convention a read procedure in bank#0 that returns nothing, informs the USB software that the device pid points
                                        // to a bareboat Microchip device
                                        Utils.HandleException(ex, false);
                                        // Marks a device that answered the revision query but
                                        // returned nothing for the serial read; it is still added
                                        // to the list.
                                        d.SerialNumber = "<?>";
                                    }
                                    list.Add(d);
                                }
                            }
                            catch (UsbCommunicationException ex)
                            {
                                // A communication failure on one device is reported and dropped,
                                // and the scan goes on to the next index.
                                Utils.HandleException(ex, false);
                            }
                            // Every opened handle is closed here, so the returned descriptors
                            // refer to no open connection.
                            UsbClose(h);
							// Uses >= where Find uses ==; both stop after the n-th opened device.
							if (++nMinusOne >= n) break;
						}
					}
				}
			}
			catch (BadImageFormatException bad)
			{
				// The list is returned with whatever it held when the exception was thrown.
				Utils.HandleException(bad, false);
				// no device present will cause this exception because the imported dll will not load properly
			}
			return list;
		}

		#region Private functions
		/// <summary>
		/// Find a device with specific device id (vendor id and product id), pipename, device and serial number.
		/// </summary>
		private IntPtr Find(string vendorId, string productId, string pipeName,
			string device, string serialNumber,
			out string replyingSerialNumber, out string replyingDevice,
            out int version, out byte[] revisionReply)
		{
			Trace.WriteLine(string.Format("Find(vendorId='{0}', productId='{1}', pipeName='{2}', device='{3}', serialNumber='{4}')", vendorId, productId, pipeName, device, serialNumber));
            // Counts devices whose revision identifier matched the requested device; after the
            // loop it decides whether the diagnostic hint is traced.
            int count = 0;
			replyingDevice = null;
			replyingSerialNumber = null;
			revisionReply = null;
            version = 0;

            var vidPid = vendorId + "&" + productId;
            int n = UsbGetNumberOfDevicesWithMatchingVidPid(vidPid);
            if (n > 0)
            {
                int nMinusOne = 0;
                for (int deviceId = 0; deviceId < MAX_NUM_MPUSB_DEV; deviceId++)
                {
                    // Writes straight into the handle field, so when a device is accepted the
                    // field already holds its open handle for WriteFile and Dispose.
                    handle = UsbInit(vidPid, deviceId, pipeName);
                    if (handle.Equals(IntPtr.Zero))
                    {
                        continue;
                    }
                    try
                    {
                        // The instance overload also raises NewWelroraUsbDevice. Its bool result
                        // is ignored; a short reply leaves replyingDevice null, which fails the
                        // comparison below.
                        ReadRevision(out replyingDevice, out version, out revisionReply);
                        Trace.WriteLine(string.Format("  Device no {0} of {1} is '{2}' (v'{3}')",
                            1 + nMinusOne, n, replyingDevice, VersionToString(version)));
                        // The identifier comparison ignores case, so "imu" matches a requested
                        // "IMU".
                        if (string.Compare(replyingDevice, device, true) == 0)
                        {
                            // identityVerified stays true even if this device is then rejected on
                            // serial number and closed.
                            ++count; identityVerified = true; revisionIdentifier = replyingDevice;
                            try
                            {
                                // If the bank-0 read fails, the error is reported and
                                // replyingSerialNumber keeps whatever value it held before.
                                replyingSerialNumber = GetSerialNumber(handle);
                            }
                            catch (UsbCommunicationCannotReadFromBank0Exception ex)
                            {
                                Utils.ReportError(ex);
                            }
                            // this.serialNumber is the field, while the unqualified serialNumber
                            // below is the requested parameter.
                            this.serialNumber = replyingSerialNumber;
                            // Checks run in this order: no requested serial, then no serial on the
                            // device, then a case-insensitive match, then an all-0xFF serial, and
                            // any of these accepts the device and keeps its handle. The
                            // unprogrammed marker "<None>" is not empty and contains no 0xFF, so
                            // it fails every check when a serial was requested.
                            if (string.IsNullOrEmpty(serialNumber))
                            {
                                // No S/N was requested, we leave now
                                return handle;
                            }
                            if (string.IsNullOrEmpty(replyingSerialNumber))
                            {
                                Trace.WriteLine("  Device will be accepted although it does not have a SerialNumber");
                                return handle;
                            }
                            Trace.WriteLine(string.Format("  SerialNumber = '{0}'", replyingSerialNumber));

                            if (string.Compare(replyingSerialNumber, serialNumber, true) == 0)
                            {
                                return handle;
                            }
                            if (IsUnInitialized(replyingSerialNumber))
                            {
                                Trace.WriteLine("  Device will be accepted although its serial number has not yet been set");
                                return handle;
                            }
                            Trace.WriteLine("SerialNumber does not match");
                        }
                    }
                    catch (UsbCommunicationException ex)
                    {
                        // Wraps the failure with the vendor and product ids and reports it, then
                        // the handle is closed below and the scan continues.
                        Utils.HandleException(
                            new UsbCommunicationException(string.Format("Cannot determine type of this instance with vendorId='{0}', productId='{1}'. There seems to be a USB communication problem.",
                            vendorId, productId), ex), false);
                    }
                    // Any device not accepted above, whether it did not match or failed, is closed
                    // here.
                    UsbClose(handle);
                    if (++nMinusOne == n)
                    {
                        break;
                    }
                }
            }
			// Because any accepted match returns early, count == 1 here means the one device with
			// the right identifier was rejected on its serial number. For "IMU" or "TW2" a hint
			// about programming serials in both places is traced as well. A count of 0 or more
			// than 1 traces nothing.
			if (count == 1)
			{
				Trace.WriteLine(string.Format("A '{0}' device with requested S/N '{1}' could not be found.",device, serialNumber));
				if (device == "IMU")
				{
					Trace.WriteLine("The IMU is controlled directly by the PC (over USB). " + Environment.NewLine +
						"Parameters are stored in the measurement unit, which is accessed via the Condor's interface." + Environment.NewLine +
						"To be able to match the 2, the serialnumber must be programmed in the USB accessible part (using pelvilia_flash) as well the Condor accessible part (using this software)" );
				}
				else
					if (device == "TW2")
				{
					Trace.WriteLine(
						"The Tweezer is controlled directly by the PC (over USB). " + Environment.NewLine +
						"Parameters are stored in the sensor, which is accessed via the Sigma's interface." + Environment.NewLine +
						"To be able to match the 2, the serialnumber must be programmed in the USB accessible part (using pelvilia_flash) as well the Sigma accessible part (using this software)" );
				}
			}
			// IntPtr.Zero signals that no device was accepted; the constructor turns it into
			// CannotFindRequestedDeviceException.
			return IntPtr.Zero;
		}


        /// <summary>
        /// True when every character is 0xFF; an empty string also gives true, but Find handles
        /// empty serials before it calls this.
        /// </summary>
        private static bool IsUnInitialized(string s)
        {
            foreach (char c in s.ToCharArray()) 
            {
                if (c != (char)0xFF) return false;
            }
            return true;
        }

        #endregion	

        #region static functions
        public static string VersionToString(int version)
        {
            // Major is the high byte and minor the low byte padded to three digits; for example,
            // 261 (0x0105) gives "1.005" and 0x020A gives "2.010".
            return string.Format("{0}.{1:D3}", version >> 8, version & 0xFF);
        }

        #endregion

        #region ICommunication implementation
        /// <summary>
		/// Writes.
		/// </summary>
		public byte[] WriteFile(byte[] cmd, bool getAnswer)
		{
			// An empty command returns null without touching the device or the identity check.
			if (cmd.Length == 0) return null; // empty buffer ignored

            // Before Find verifies the identity, only the revision and EEPROM-read commands pass;
            // anything else, including EEPROM writes and the bootloader command, throws.
            if (!identityVerified && 
                cmd[0] != (byte)UsbDeviceCommands.CMD_GENERIC_READREVISION &&
                cmd[0] != (byte)UsbDeviceCommands.CMD_GENERIC_READ_EEPROM)
			{
				throw new IdentityOfWELRORAUsbDeviceNotYetVerifiedException("For safety reasons commands will only be passed after the device class has been verified with a call to InitCommunication");
			}
			// The lock covers both the write and the read, so a reply is always read by the thread
			// that sent the command.
			lock (syncObject)
			{
				int written;
				UsbWriteFile(handle, cmd, cmd.Length, out written);

				// A partial write is traced with the command byte and both lengths, then raised
				// with the device identifier and serial number in the message.
				if (written != cmd.Length)
				{
					Trace.WriteLine(string.Format("When writing cmd '0x{0:X2}' with length {1}, {2} bytes where written", cmd[0],cmd.Length,written));
					throw new UsbCommunicationException("'"+revisionIdentifier+"' with S/N '"+serialNumber+"' not connected? Try to reset or re-insert the USB device");
				}
			
				// With getAnswer true the result is the reply trimmed to its length, and an empty
				// reply throws. With getAnswer false the result is always null.
				if (getAnswer)
				{
                    byte[] buffer = new byte[USBGEN_EP_SIZE];
					int answerLength;
					UsbReadFile(handle, buffer, buffer.Length, out answerLength);

					if (answerLength > 0)
					{
						byte[] answer = new byte[answerLength];
						for (int i = 0; i < answerLength; i++) answer[i] = buffer[i];
                        Trace.Flush();
						return answer;
					}
					else // no answer
						throw new UsbCommunicationException(
							"'" + revisionIdentifier + "' Expected answer was not received. " + Environment.NewLine +
							"Cmd = " + Utils.byteArray2a(cmd));
				}
			}
            Trace.Flush();
			return null;
		}
		#endregion

        #region IDisposable implementation
        /// <summary>
        /// Closes the native handle through Dispose(true).
        /// </summary>
        public void Dispose()
		{
            Trace.Flush();
            Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The handle field is not reset after closing, and closing only happens on the disposing
		/// path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) 
				UsbClose(handle);
		}
		#endregion
	}
}
