using System;
using System.Threading;
using WELRORA.SigmaInterfaces;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// Carries the new setup state to SetupChanged subscribers.
    /// </summary>
    public class PluggableDeviceSetupChanged : EventArgs
    {
        public readonly bool Setup;

        public PluggableDeviceSetupChanged(bool setup)
        {
            Setup = setup;
        }
    }

    /// <summary>
    /// Interface to operate a device that would be inserted into a free slot in our HW.
    /// </summary>
    public interface IPluggableDevice : IBasicPluggableDeviceClass
    {
        /// <summary>
        /// The Vendor ID for the USB device
        /// </summary>
        int Vid { get; }

        /// <summary>
        /// The Product ID for the USB device
        /// </summary>
        int Pid { get; }

        event EventHandler<PluggableDeviceSetupChanged> SetupChanged;

        /// <summary>
        /// The factory calls this on each plug event with CancellationToken.None and deviceDetected
        /// true.
        /// </summary>
        void Setup(CancellationToken cancellationToken, bool deviceDetected);

        /// <summary>
        /// On unplug the factory calls this after the power-loss error is reported.
        /// </summary>
        void TearDown();
    }
}
