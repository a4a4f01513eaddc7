/*
 * Wraps a USB command with a settable Selected flag, constructible empty or from an existing
 * command.
 */
using WELRORA.CommunicationsManaged;

namespace WELRORA.UsbDeviceProgrammerAndTester
{
    public class SelectableUsbCommand : UsbCommand
    {
        public SelectableUsbCommand() : base() { }
        public SelectableUsbCommand(UsbCommand c) : base(c) { }
        public bool Selected { get; set; }
    }
}
