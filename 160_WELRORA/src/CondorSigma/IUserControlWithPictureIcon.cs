/*
 * User control told when its pictures are all removed or the first picture is added.
 */
namespace WELRORA.CondorSigma
{
    public interface IUserControlWithPictureIcon
    {
        void AllPicturesRemovedOrFirstPictureAdded();
    }
}
