/*
 * One concentricity input: an angle and the names of its start and end images.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IConcentricityInputData
    {
        double Angle { get; }

        string StartImageName { get; }

        string EndImageName { get; }
    }
}
