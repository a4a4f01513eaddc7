/*
 * Callback that receives the saved exposure, recognition and bitmap bytes together with the
 * fiducial's X and Y offset.
 */
namespace WELRORA.SharedClasses
{
    public interface IMustBeNotifiedWhenFiducialParametersSaved
    {
        void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap, double xOffset, double yOffset);
    }
}
