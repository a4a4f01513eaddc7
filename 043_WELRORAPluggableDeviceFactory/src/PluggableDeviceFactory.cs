/*
 * Keeps a list of registered pluggable devices keyed by USB vendor and product IDs, and reacts to
 * whole-device events raised by a USB watcher created in the constructor. On an arrival, each
 * registered entry whose IDs match is set up; on a removal, each match is reported as a power-loss
 * error and then torn down. Every whole-device event is traced with a label from a small table of
 * known IDs. The list is created on first registration, so events before then are only traced.
 * Dispose releases the watcher once.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// A wrapper around the UsbEventWatcher class that allows detection 
    /// of plugging and unplugging USB devices that are <see cref="IPluggableDevice"/>.
    /// </summary>
    public class PluggableDeviceFactory : IUsbDeviceFactory, IDisposable
    {
        /// <summary>
        /// Created and owned by this instance; released and set to null in Dispose(bool).
        /// </summary>
        private UsbEventWatcher usbEventWatcher;
        /// <summary>
        /// Stays null until the first RegisterUsbDevice call. Entries are not deduplicated, so a
        /// vid/pid pair registered twice gets two Setup or TearDown calls per event.
        /// </summary>
        private List<PluggableUsbDevice> pluggableUsbDevices;

        private bool _disposed = false;

        /// <summary>
        /// Initializes a new instance of the PluggableDeviceFactory class.
        /// </summary>
        public PluggableDeviceFactory()
        {
            usbEventWatcher = new UsbEventWatcher();

            // Subscribed in the constructor, so events can arrive before any device is registered.
            usbEventWatcher.UsbEventOccurred += new EventHandler<UsbEventArgs>(usbEventWatcher_UsbEventOccurred);
        }

        /// <summary>
        /// Returns an empty string for any pid other than BOOTLOADER, so an unknown product of this
        /// vendor becomes just the vendor word and a space.
        /// </summary>
        private static string LookupMicrochipDevices(int pid)
        {
            const int BOOTLOADER = 0x3C;

            switch (pid)
            {
                case BOOTLOADER:
                    return "Bootloader";
                default:
                    return string.Empty;
            }
        }

        private static string LookupIdsDevices(int pid)
        {
            const int CAMERA = 0x3590;

            switch (pid)
            {
                case CAMERA:
                    return "Camera";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Used only to label trace output. The vendor is matched first, then the product: vid IDS
        /// with pid 0x3590 gives "Ids Camera", any other pid gives "Ids ". For the WELRORA vendor,
        /// any pid except CONDOR_SIGMA breaks out of the switch and falls to "?", the same as an
        /// unknown vendor.
        /// </summary>
        private static string LookupKnownDevices(int vid, int pid)
        {
            const int MICROCHIP    = 0x04D8;
            const int IDS          = 0x1409;
            const int WELRORA       = 0x1D70;
            const int CONDOR_SIGMA = 0xE007;
            switch (vid)
            {
                case MICROCHIP:
                    return "Microchip " + LookupMicrochipDevices(pid);
                case IDS:
                    return "Ids " + LookupIdsDevices(pid);
                case WELRORA:
                    if (pid == CONDOR_SIGMA)
                    {
                        return "WELRORA Condor Sigma";
                    }
                    break;
            }
            return "?";
        }

        private void usbEventWatcher_UsbEventOccurred(object sender, UsbEventArgs e)
        {
            // Only whole-device events go further; others return before tracing or touching the
            // list.
            if (e.WholeDevice == false)
            {
                return;
            }
            
            Trace.WriteLine(Utils.Timestamp + String.Format(" {0}({1}) ({2})", 
                                                    Utils45.GetNameOfCallingFunction("usbEventWatcher_UsbEventOccurred"), 
                                                    e,
                                                    LookupKnownDevices(e.Vid, e.Pid)));
            // Null means nothing was registered yet, so the event ends after tracing.
            if (pluggableUsbDevices != null)
            {
                // Every entry is checked, not just the first match. The try is inside the loop, so
                // an exception from one device is passed to Utils.HandleException and the next
                // entry is still processed.
                foreach (PluggableUsbDevice pluggableUsbDevice in pluggableUsbDevices)
                {
                    // obtain the device matching the usb information
                    try
                    {
                        if (e.Removed)
                        {
                            if (pluggableUsbDevice.Vid == e.Vid && 
                                pluggableUsbDevice.Pid == e.Pid)
                            {
                                const int Condor_Sigma = 0xE007;
                                // This pair equals WELRORA and CONDOR_SIGMA in LookupKnownDevices
                                // and gets a fixed message; any other matched pair gets a message
                                // with its IDs in decimal.
                                if (e.Vid == 0x1D70 && e.Pid == Condor_Sigma)
                                {
                                    // The error is reported before TearDown, so it is raised even
                                    // if TearDown then throws.
                                    Utils.ReportError(new PowerLostException(
                                        "The Sigma has been powered down or its USB cable has been removed"));
                                }
                                else
                                {
                                    Utils.ReportError(new PowerLostException(
                                        string.Format("The device with vid = {0} and pid = {1} has been powered down or its USB cable has been removed", e.Vid, e.Pid)));
                                }
                                pluggableUsbDevice.PluggableDevice.TearDown();
                            }
                        }
                        else
                        {
                            if (pluggableUsbDevice.Vid == e.Vid && 
                                pluggableUsbDevice.Pid == e.Pid)
                            {
                                // Called with no way to cancel and with deviceDetected set to
                                // true.
                                pluggableUsbDevice.PluggableDevice.Setup(CancellationToken.None, true);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.HandleException(exc, false);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the IDs from the device's own Vid and Pid. This overload is not part of
        /// IUsbDeviceFactory.
        /// </summary>
        public void RegisterUsbDevice(IPluggableDevice device)
        {
            if (pluggableUsbDevices == null)
            {
                // Create a List for all PluggableUsbDevices.
                pluggableUsbDevices = new List<PluggableUsbDevice>();
            }
            // Add new device to the List.
            pluggableUsbDevices.Add(new PluggableUsbDevice
            {
                Vid = device.Vid,
                Pid = device.Pid,
                PluggableDevice = device
            });
        }


        /// <summary>
        /// The stored vid and pid may differ from device.Vid and device.Pid; the event handler
        /// matches on the stored values.
        /// </summary>
        public void RegisterUsbDevice(int vid, int pid, IPluggableDevice device)
        {
            if (pluggableUsbDevices == null)
            {
                pluggableUsbDevices = new List<PluggableUsbDevice>();
            }

            pluggableUsbDevices.Add(new PluggableUsbDevice
            {
                Vid = vid,
                Pid = pid,
                PluggableDevice = device
            });
        }
        /// <summary>
        /// The _disposed flag makes later calls do nothing. Registered devices are not torn down
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (this.usbEventWatcher != null)
                {
                    this.usbEventWatcher.Dispose();
                    this.usbEventWatcher = null;
                }
                _disposed = true;
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }



        #endregion
    }
}
