/*
 * Gives the serial number of the tweezer that belongs to the object.
 */
namespace WELRORA.CondorSigma
{
    public interface IHasTweezer
    {
        string SerialNoCorrespondingTweezer { get; }
    }
}
