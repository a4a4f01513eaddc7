/*
 * Builds an extended descriptor for each attached device by finding the firmware descriptors that
 * match it, taking the newest one, recording its version and flagging an update when the device's
 * version is lower. The firmware list it works from can be built from resource names that follow a
 * "firmware/<revision>_v<version>.hex" pattern, which yields resource-located descriptors with
 * their version scaled by 100.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using WELRORA.CommunicationsManaged;
using WELRORA.HIDBootLoaderExtension;

namespace WELRORA.UsbDeviceProgrammerAndTester
{
    internal static class Helper
    {
        public static List<WelroraUsbDeviceDescriptorExtended> GetDevicesFoundExtended(IEnumerable<WelroraUsbDeviceDescriptor> welroraUsbDevicesAttached, ICollection<FirmwareDescriptor> firmwareDescriptors)
        {
            var WelroraUsbDevicesFoundExtended = new List<WelroraUsbDeviceDescriptorExtended>();

            foreach (var d in welroraUsbDevicesAttached)
            {
                // Results keep the order of the attached-device sequence, one entry per device,
                // duplicates included.
                var welroraUsbDeviceDescriptorExtended = ConvertToWelroraUsbDeviceDescriptorExtended(firmwareDescriptors, d);

                WelroraUsbDevicesFoundExtended.Add(welroraUsbDeviceDescriptorExtended);
            }
            return WelroraUsbDevicesFoundExtended;
        }

        private static WelroraUsbDeviceDescriptorExtended ConvertToWelroraUsbDeviceDescriptorExtended(ICollection<FirmwareDescriptor> _firmwareDescriptors, WelroraUsbDeviceDescriptor d)
        {
            var welroraUsbDeviceDescriptorExtended = new WelroraUsbDeviceDescriptorExtended(d);
            // If no match list comes back, or it has no newest entry, NewestVersion and
            // UpdateRecommended are not set here.
            var matchingFirmwareDescriptors = HIDBootLoaderExtensionClass.GetMatchingFirmwareDescriptors(_firmwareDescriptors, d);
            if (matchingFirmwareDescriptors != null)
            {
                var newestMatchingFirmwareDescriptor = FirmwareDescriptor.GetNewest(matchingFirmwareDescriptors);
                if (newestMatchingFirmwareDescriptor is object)
                {
                    welroraUsbDeviceDescriptorExtended.NewestVersion = newestMatchingFirmwareDescriptor.Version100;
                    // The device's Version and Version100 are compared directly, so for example
                    // device 150 against newest 152 sets UpdateRecommended, while 152 or higher
                    // leaves it unset.
                    if (welroraUsbDeviceDescriptorExtended.Version < newestMatchingFirmwareDescriptor.Version100)
                        welroraUsbDeviceDescriptorExtended.UpdateRecommended = true;
                }
            }

            return welroraUsbDeviceDescriptorExtended;
        }

        public static List<FirmwareDescriptor> RetrieveFirmwareListFromResources(ICollection<string> resourceList)
        {
            var firmwareDescriptors = new List<FirmwareDescriptor>();
            foreach (var resourceName in resourceList)
            {
                // The greedy groups split, for example, "firmware/ab_v1.25.hex" into revision "ab"
                // and version "1.25".
                var m = Regex.Match(resourceName, @"firmware/(.*)_v(.*).hex", RegexOptions.IgnoreCase);
                if (m.Groups.Count >= 3)
                {
                    var revisionString = m.Groups[1].Value;
                    // The version is parsed with the invariant culture so a dot is always the
                    // decimal separator, and names whose version does not parse are skipped.
                    if (double.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var revisionDouble))
                    {
                        var f = new FirmwareDescriptor
                        {
                            RevisionIdentifier = revisionString.ToUpper(),
                            FirmwareLocation = resourceName,
                            Version100 = (int)Math.Round(100 * revisionDouble),
                            LocationIsResource = true
                        };
                        firmwareDescriptors.Add(f);
                    }
                }
            }

            return firmwareDescriptors;
        }
    }
}
