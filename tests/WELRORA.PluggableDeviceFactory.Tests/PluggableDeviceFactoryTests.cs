/*
 * Tests of the pluggable device factory that drive its USB event handler directly, on a factory
 * made without its constructor, with a recording Device registered in it. Device writes each Setup
 * and TearDown call into its Calls list, and the first test's error handler writes "Reported" into
 * the same list, so one list shows the order of setup, error report and teardown. The second test
 * checks which events reach a device, and that a device throwing in Setup is followed by the next
 * device registered under the same IDs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using WELRORA.PluggableDeviceFactory;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.PluggableDeviceFactory.Tests
{
    public class PluggableDeviceFactoryTests
    {
        /// <summary>
        /// Its Vid 0x1D70 and Pid 0xE007 are the hex digits the first test raises as "VID_1D70" and
        /// "PID_E007", where the device is registered without explicit IDs.
        /// </summary>
        private class Device : IPluggableDevice
        {
            public readonly List<string> Calls = new List<string>();
            public int Vid => 0x1D70;
            public int Pid => 0xE007;
            public event EventHandler<PluggableDeviceSetupChanged> SetupChanged;
            /// <summary>
            /// Records "Setup True" or "Setup False", so the tests also see which value of
            /// deviceDetected the factory passed.
            /// </summary>
            public void Setup(CancellationToken cancellationToken, bool deviceDetected) => Calls.Add("Setup " + deviceDetected);
            public void TearDown() => Calls.Add("TearDown");
        }

        // The constructor starts WMI watchers, which Mono lacks (NotImplementedException), so the
        // factory is made without it and the watcher's event is delivered as WMI would deliver it.
        private static void Raise(PluggableDeviceFactory factory, string vid, string pid, bool removed, bool wholeDevice)
        {
            // The sender is null and UsbEventArgs carries vid, pid, removed and wholeDevice. If
            // the private handler is renamed, GetMethod returns null and Invoke throws. An
            // exception escaping the handler would come back wrapped in a
            // TargetInvocationException and fail the test.
            typeof(PluggableDeviceFactory)
                .GetMethod("usbEventWatcher_UsbEventOccurred", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(factory, new object[] { null, new UsbEventArgs(vid, pid, removed, wholeDevice) });
        }

        /// <summary>
        /// GetUninitializedObject runs no constructor and no field initializers, so every field of
        /// the factory starts at its default value.
        /// </summary>
        private static PluggableDeviceFactory NewFactory() =>
            (PluggableDeviceFactory)FormatterServices.GetUninitializedObject(typeof(PluggableDeviceFactory));

        [Fact]
        public void PluggingTheSigmaSetsItUpAndUnpluggingReportsPowerLossThenTearsItDown()
        {
            var factory = NewFactory();
            var device = new Device();
            factory.RegisterUsbDevice(device);
            var reported = new List<Exception>();
            // Besides keeping the exception, the handler adds "Reported" to the device's own list,
            // which places the report between the setup and teardown entries.
            EventHandler<ApplicationExceptionEventArgs> onError = (s, e) => { reported.Add(e.ex); device.Calls.Add("Reported"); };
            // The event is static, so the handler is removed in finally; otherwise it would stay
            // attached for every later test in the process.
            Utils.ApplicationExceptionOccurred += onError;
            try
            {
                // A plug event (removed false) and then an unplug event (removed true), both for
                // the whole device.
                Raise(factory, "VID_1D70", "PID_E007", false, true);
                Raise(factory, "VID_1D70", "PID_E007", true, true);
            }
            finally
            {
                Utils.ApplicationExceptionOccurred -= onError;
            }

            // Expected order: setup on plugging, the power-loss report on unplugging, and only
            // then the teardown.
            Assert.Equal(new[] { "Setup True", "Reported", "TearDown" }, device.Calls);
            // Assert.Single requires exactly one reported exception, and IsType requires its exact
            // type to be PowerLostException.
            var powerLost = Assert.IsType<PowerLostException>(Assert.Single(reported));
            Assert.Equal((int)TesterApplicationErrors.powerLoss, powerLost.ErrorNumber);
            Assert.Contains("Sigma", powerLost.Message);
        }

        [Fact]
        public void OtherDevicesAndPartialDeviceEventsAreIgnoredAndAFailingDeviceDoesNotStopTheNext()
        {
            var factory = NewFactory();
            var device = new Device();
            // Explicit IDs 0x04D8 and 0x003C, so events for the Device class's own Vid and Pid
            // must not reach it.
            factory.RegisterUsbDevice(0x04D8, 0x003C, device);
            Raise(factory, "VID_1D70", "PID_E007", false, true);   // not registered
            Raise(factory, "VID_04D8", "PID_003C", false, false);  // not the whole device
            Assert.Empty(device.Calls);

            // FailingDevice is registered before next under the same IDs, so its failure comes
            // first.
            var failing = new FailingDevice();
            var next = new Device();
            factory.RegisterUsbDevice(0x1409, 0x3590, failing);
            factory.RegisterUsbDevice(0x1409, 0x3590, next);
            Raise(factory, "VID_1409", "PID_3590", false, true);
            // next is still set up with deviceDetected true. Because Raise returned normally, the
            // failing device's exception did not escape the handler.
            Assert.Equal(new[] { "Setup True" }, next.Calls);
        }

        /// <summary>
        /// Naming IPluggableDevice again re-implements the interface, so interface calls to Setup
        /// reach the throwing explicit method, not Device's public one.
        /// </summary>
        private class FailingDevice : Device, IPluggableDevice
        {
            void IPluggableDevice.Setup(CancellationToken cancellationToken, bool deviceDetected) => throw new InvalidOperationException("no device");
        }
    }
}
