/*
 * Lets a component be handed the provider of software, user, tester and customer details.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationPropertiesConsumer
    {
        void SetCalibrationProperties(ICalibrationPropertiesProvider calibrationPropertiesProvider);
    }
}
