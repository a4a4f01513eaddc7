/*
 * Sets the general-purpose analog output chosen by index to the given double value.
 */
namespace WELRORA.SharedClasses
{
    public interface IAnalogOutputProvider
    {
        void SetGeneralPurposeOutput(int index, double outputValue);
    }
}
