/*
 * Tests the USB communicator on a machine with no company device attached. Enumeration returns
 * nothing, and the opening constructor throws CannotFindRequestedDeviceException as a
 * communication error. A communicator whose identity was never verified refuses commands, and the
 * device descriptors give their ids and version in the forms checked.
 */
using WELRORA.CommunicationsManaged;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.HardwareLinks.Tests
{
    public class UsbCommunicatorTests
    {
        // Job: find the company's USB devices and open one by its identity. No such device is
        // attached here: the list is empty and opening one fails the way 123 and 173 expect.
        [Fact]
        public void FindingDevicesWithNoneAttachedGivesNoneAndOpeningOneFails()
        {
            Assert.Empty(UsbCommunicator.GetAllAttachedWelroraUsbDevices(MicrochipUsbDeviceDescriptor.DescriptorForWelroraDevices));

            // The constructor's out parameters need variables even though the call is expected to
            // throw.
            string serial; byte[] revision; int version;
            var ex = Assert.Throws<CannotFindRequestedDeviceException>(() =>
                new UsbCommunicator("vid_04d8", "pid_ff13", MicrochipUsbDeviceDescriptor.PipeMicrochip, "INT", null, out serial, out revision, out version));
            Assert.Equal(ErrorCategory.Communication, ex.ErrorCategory);
            Assert.Equal((int)ApplicationErrors.CannotFindRequestedDeviceException, ex.ErrorNumber);
        }

        [Fact]
        public void CommandsAreRefusedUntilTheDeviceIdentityIsVerified()
        {
            using (var usb = new UsbCommunicator())
            {
                // An empty buffer gives null without an exception, while the one-byte reset
                // command below is refused.
                Assert.Null(usb.WriteFile(new byte[0], true));
                Assert.Throws<IdentityOfWELRORAUsbDeviceNotYetVerifiedException>(() => usb.WriteFile(new byte[] { (byte)UsbDeviceCommands.CMD_GENERIC_RESET }, false));
                Assert.Throws<IdentityOfWELRORAUsbDeviceNotYetVerifiedException>(() => usb.RunBootLoader());
                Assert.Throws<IdentityOfWELRORAUsbDeviceNotYetVerifiedException>(() => usb.SetSerialNumber("123"));
            }
        }

        [Fact]
        public void DescriptorsNameDevicesAsTheNativeLibraryAndTheFirmwareDo()
        {
            var boot = MicrochipUsbDeviceDescriptor.DescriptorForBootLoader;
            Assert.Equal("vid_04d8", boot.VidString);
            Assert.Equal("pid_003c", boot.PidString);
            // IsKindOf matches the upper-case forms of the lower-case id strings.
            Assert.True(boot.IsKindOf("VID_04D8", "PID_003C"));
            Assert.True(MicrochipUsbDeviceDescriptor.IsMicroChipBootLoader(0x04D8, 0x3C));
            // Only the boot loader's product id counts; the same vendor with pid ff13 does not.
            Assert.False(MicrochipUsbDeviceDescriptor.IsMicroChipBootLoader(0x04D8, 0xFF13));

            // A device descriptor made from any template is a company device (pid ff13).
            var d = new WelroraUsbDeviceDescriptor(boot) { RevisionIdentifier = "TW2", SerialNumber = "00000123", Version = 0x0105 };
            // The version 0x0105 appears as 261, its decimal value, in the pipe-separated form,
            // and VersionToString shows the same value as 1.005.
            Assert.Equal("vid_04d8|pid_ff13|TW2|00000123|261", d.ToString());
            Assert.Equal("1.005", UsbCommunicator.VersionToString(d.Version));
        }
    }
}
