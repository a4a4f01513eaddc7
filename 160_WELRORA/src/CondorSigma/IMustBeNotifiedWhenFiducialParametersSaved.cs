/*
 * Callback that receives saved fiducial parameters, the bitmap and the x/y offset.
 */
namespace WELRORA.CondorSigma
{
  public interface IMustBeNotifiedWhenFiducialParametersSaved
  {
    void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap, double xOffset, double yOffset);
  }
}
