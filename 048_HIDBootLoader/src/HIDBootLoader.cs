/*
 * Finds a HID bootloader by vendor and product ID and wraps it in a BootLoader object that tracks
 * up to six unmanaged memory-region buffers. Update drives one firmware update: query the device,
 * set up memory regions, optionally read the current image to a backup hex file, then load the new
 * hex, program, verify and optionally reset. Each failing stage has its own ApplicationException
 * subclass. Region buffers are freed with CrtHeap.free when the object is disposed, so callers
 * should dispose it after use. A helper turns hex digit strings into unsigned integers.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HIDBootLoader
{
	public partial class UsbStuff
	{
		public unsafe static _SP_DEVICE_INTERFACE_DETAIL_DATA_W* TryToFindHIDDeviceFromVIDPID(string Vid, string Pid)
		{
			// Joins the two IDs with "&" and passes them to the single-string overload, so "04D8"
			// and "003C" become "04D8&003C".
			return TryToFindHIDDeviceFromVIDPID(checked(Vid + "&" + Pid));
		}
	}
	/// <summary>
	/// Thrown by both FromVidPid overloads when the device lookup returns a null pointer.
	/// </summary>
	public class BootLoaderNotFoundException : ApplicationException
{
    public BootLoaderNotFoundException()
    {
    }
 }
	public class QueryWriteFailedException : ApplicationException
{
    public QueryWriteFailedException()
    {
    }
 }
	public class QueryReadFailedException : ApplicationException
{
    public QueryReadFailedException()
    {
    }
 }
	/// <summary>
	/// The only exception here with message, inner-exception and serialization constructors.
	/// </summary>
	public class ProgramWriteFailedException : ApplicationException
	{
		protected ProgramWriteFailedException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		public ProgramWriteFailedException(string message, global::System.Exception inner)
			: base(message, inner)
		{
		}

		public ProgramWriteFailedException(string message)
			: base(message)
		{
		}

		public ProgramWriteFailedException()
		{
		}
	}
	public class ProgramReadFailedException : ApplicationException
{
    public ProgramReadFailedException()
    {
    }
 }
	public class EraseWriteFailedException : ApplicationException
{
    public EraseWriteFailedException()
    {
    }
 }
	public class VerifyWriteFailedException : ApplicationException
{
    public VerifyWriteFailedException()
    {
    }
 }
	public class VerifyReadFailedException : ApplicationException
{
    public VerifyReadFailedException()
    {
    }
 }
	public class VerifyMismatchFailedException : ApplicationException
{
    public VerifyMismatchFailedException()
    {
    }
 }
	public class ReadWriteFileFailedException : ApplicationException
{
    public ReadWriteFileFailedException()
    {
    }
 }
	public class ReadReadFileFailedException : ApplicationException
{
    public ReadReadFileFailedException()
    {
    }
 }
	public class UnlockConfigFailedException : ApplicationException
{
    public UnlockConfigFailedException()
    {
    }
 }
	public class ResetWriteFailedException : ApplicationException
{
    public ResetWriteFailedException(string message)
        : base(message)
    {
    }
    public ResetWriteFailedException()
    {
    }
 }
	public partial class BootLoader : IDisposable
{
    /// <summary>
    /// Static, so it is shared by all BootLoader instances, and each constructor replaces it with a
    /// fresh 54-byte block.
    /// </summary>
    private static unsafe _MEMORY_REGION* memoryRegions;
    private byte bytesPerAddress;
    private byte bytesPerPacket;
    private byte memoryRegionsDetected;
    /// <summary>
    /// Scratch pointer used by ReleaseMemoryRegions while it walks the region slots.
    /// </summary>
    private unsafe byte* pData;
    /// <summary>
    /// pData0 to pData5 hold the buffer for region indexes 0 to 5 and are reached through
    /// getMemoryRegion and setMemoryRegion.
    /// </summary>
    private unsafe byte* pData0;
    private unsafe byte* pData1;
    private unsafe byte* pData2;
    private unsafe byte* pData3;
    private unsafe byte* pData4;
    private unsafe byte* pData5;
    private unsafe _SP_DEVICE_INTERFACE_DETAIL_DATA_W* myStructureWithDetailedInterfaceDataInIt;
    /// <summary>
    /// Private, so instances come only from FromVidPid, which throws rather than pass a null device
    /// pointer.
    /// </summary>
    private unsafe BootLoader(_SP_DEVICE_INTERFACE_DETAIL_DATA_W* myStructureWithDetailedInterfaceDataInIt)
    {
        Debug.WriteLine("BootLoader::ctor");
        this.myStructureWithDetailedInterfaceDataInIt = myStructureWithDetailedInterfaceDataInIt;
        memoryRegions = (_MEMORY_REGION*)(void*)CrtHeap.@new(54uL);
        memoryRegionsDetected = 0;
        // Clears all six slots, so that ReleaseMemoryRegions later frees only buffers that were
        // actually assigned.
        for (int i = 0; i < 6; i = checked(i + 1))
        {
            setMemoryRegion((byte)i, null);
        }
        bytesPerAddress = 0;
        GC.KeepAlive(this);
    }

    private unsafe void ReleaseMemoryRegions()
    {
        Debug.WriteLine("BootLoader::dtor");
        for (int i = 0; i < 6; i = checked(i + 1))
        {
            byte* ptr = getMemoryRegion((byte)i);
            pData = ptr;
            // Empty slots are skipped, and freed slots are reset to null, so a second call does
            // not free the same buffer again.
            if (ptr != null)
            {
                CrtHeap.free(pData);
                setMemoryRegion((byte)i, null);
            }
        }
        GC.KeepAlive(this);
    }

    public unsafe static BootLoader FromVidPid(string VidPid)
    {
        Debug.WriteLine("BootLoader::FromVidPid(" + VidPid + ")");
        _SP_DEVICE_INTERFACE_DETAIL_DATA_W* ptr = UsbStuff.TryToFindHIDDeviceFromVIDPID(VidPid);
        if (ptr != null)
        {
            return new BootLoader(ptr);
        }
        throw new BootLoaderNotFoundException();
    }

    public unsafe static BootLoader FromVidPid(string Vid, string Pid)
    {
        Debug.WriteLine("BootLoader::FromVidPid(" + Vid + ", " + Pid + ")");
        _SP_DEVICE_INTERFACE_DETAIL_DATA_W* ptr = UsbStuff.TryToFindHIDDeviceFromVIDPID(Vid, Pid);
        if (ptr != null)
        {
            return new BootLoader(ptr);
        }
        throw new BootLoaderNotFoundException();
    }

    /// <summary>
    /// If InitializeMemoryRegions returns false, the method returns without touching the device
    /// further and without raising an exception. The query result is not checked here. The backup
    /// is read and written before ReadHex and Program, so the old image is saved before it is
    /// overwritten.
    /// </summary>
    public void Update(StreamReader sr, string bkFilelocation, [MarshalAs(UnmanagedType.U1)] bool resetAfterUpdate)
    {
        Trace.WriteLine(string.Format("{0}(bkFilelocation = '{1}', resetAfterUpdate = {2})", MethodInfo.GetCurrentMethod().Name, bkFilelocation, resetAfterUpdate));
        checked
        {
            bool queryResult = false;
            Query(ref queryResult);
            if (InitializeMemoryRegions())
            {
                if (!string.IsNullOrEmpty(bkFilelocation))
                {
                    string directoryName = global::System.IO.Path.GetDirectoryName(bkFilelocation);
                    // GetDirectoryName gives an empty or null result for a bare file name, and in
                    // that case no directory is created.
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    Read();
                    WriteHex(bkFilelocation);
                }
                ReadHex(sr);
                Program(false);
                Verify(false);
                if (resetAfterUpdate)
                {
                    Reset();
                }
            }
        }
    }

    public void ReadHex(string fileName)
    {
        WELRORA.UtilsManaged.Utils.ReportProgress(0, string.Format("Reading '{0}'", fileName));
        global::System.IO.StreamReader streamReader = null;
        try
        {
            streamReader = new global::System.IO.StreamReader(fileName);
            // Any exception from opening or parsing is passed on to the caller, after the reader
            // is closed.
            ReadHex(streamReader);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (streamReader != null)
            {
                streamReader.Close();
            }
        }
    }

    private unsafe byte* getMemoryRegion(byte region)
    {
        // Indexes above 5 return null, which ReleaseMemoryRegions treats as an empty slot.
        return region switch
        {
            0 => pData0, 
            1 => pData1, 
            2 => pData2, 
            3 => pData3, 
            4 => pData4, 
            5 => pData5, 
            _ => null, 
        };
    }

    private unsafe void setMemoryRegion(byte region, byte* p)
    {
        // Indexes above 5 match no case and are ignored.
        switch (region)
        {
            case 0:
                pData0 = p;
                break;
            case 1:
                pData1 = p;
                break;
            case 2:
                pData2 = p;
                break;
            case 3:
                pData3 = p;
                break;
            case 4:
                pData4 = p;
                break;
            case 5:
                pData5 = p;
                break;
        }
    }

    /// <summary>
    /// Buffers are released only on the disposing path; a call with false frees nothing.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseMemoryRegions();
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
	public class BootLoaderUtils
	{
		/// <summary>
		/// Reads the string from its last character to its first. Each digit value is multiplied by
		/// num2, which grows by a factor of 16 per position. For example, "1A" gives 10*1 plus
		/// 1*16, which is 26.
		/// </summary>
		public static uint StringToHex(string s)
		{
			uint num = 0u;
			uint num2 = 1u;
			byte b = 0;
			if (0 < s.Length)
			{
				do
				{
					char c = s[s.Length - b - 1];
					if (c >= 'A' && c <= 'F')
					{
						// Maps 'A' (65) to 10 through 'F' to 15.
						c = (char)(c - 55);
					}
					else if (c >= 'a' && c <= 'f')
					{
						// Maps 'a' (97) to 10 through 'f' to 15.
						c = (char)(c - 87);
					}
					else
					{
						// Any other character is treated as a decimal digit by subtracting '0'
						// (48).
						c = (char)(c - 48);
					}
					num += c * num2;
					num2 <<= 4;
					b = (byte)(b + 1);
				}
				while (b < s.Length);
			}
			return num;
		}
	}
}
