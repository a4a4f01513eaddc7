/*
 * Lets a caller ask which measurement image is selected, returned as a string.
 */
namespace WELRORA.CondorSigma
{
    public interface ICanSelectMeasurementImage
    {
        string SelectedImage();
    }
}
