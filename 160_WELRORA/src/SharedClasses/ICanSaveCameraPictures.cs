/*
 * Saves a camera picture to the given file name.
 */
namespace WELRORA.SharedClasses
{
    public interface ICanSaveCameraPictures
    {
        void SaveCameraPicture(string pictureFileName);
    }
}
