/*
 * Contract for named, cloneable filters that each turn an input array of doubles into a new array.
 */
namespace WELRORA.Interfaces
{
    public interface IDigitalFilter
    {
        string Name { get; set; }
        double[] ApplyByFk(double[] source, double fk);
        double[] Apply(double[] source, double sampleFrequency);
        object Clone();
    }
}
