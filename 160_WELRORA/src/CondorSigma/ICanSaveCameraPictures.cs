/*
 * Declares one call that saves a camera picture to a given file name.
 */
namespace WELRORA.CondorSigma
{
  public interface ICanSaveCameraPictures
  {
    void SaveCameraPicture(string pictureFileName);
  }
}
