using System.Configuration;

namespace WELRORA.CondorCommunication
{
    /// <summary>
    /// The settings of the Condor communication (application settings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Whether CommunicationFactory falls back to the Condor simulator when neither the USB
        /// converter nor the parallel port answers.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool fallbackToSimulator
        {
            get { return (bool)this[nameof(fallbackToSimulator)]; }
        }

        /// <summary>
        /// Handshake timeout the USB to digital IO converter is set to.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("15000")]
        public int handshakeTimeOutDefault
        {
            get { return (int)this[nameof(handshakeTimeOutDefault)]; }
        }

        /// <summary>
        /// Handshake timeout of the parallel port nibble protocol, in milliseconds.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("300")]
        public int handshakeTimeOutDefault_msecs
        {
            get { return (int)this[nameof(handshakeTimeOutDefault_msecs)]; }
        }
    }
}
