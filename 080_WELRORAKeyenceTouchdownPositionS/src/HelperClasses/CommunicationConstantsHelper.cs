namespace WELRORA.Keyence.TouchdownPositionSensor.HelperClasses
{
    /// <summary>
    /// The fixed parts of the sensor's text protocol: the sensor head addressed by SR/SW commands
    /// and the CR LF that ends every command.
    /// </summary>
    internal static class CommunicationConstantsHelper
    {
        /// <summary>
        /// The first (only) sensor head; replies carry it too, e.g. "MS,01,12345".
        /// </summary>
        internal const string KEYENCE_INSTANCE_NUMBER = "01";

        internal const byte KEYENCE_CARRIAGE_RETURN = (byte)'\r';

        internal const byte KEYENCE_LINEFEED = (byte)'\n';
    }
}
