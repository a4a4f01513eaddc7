namespace WELRORA.Interfaces
{
    /// <summary>
    /// A digital filter already set up for its sample frequency: Apply filters the whole signal
    /// and returns a new array of the same length.
    /// </summary>
    public interface IDigitalFilter0
    {
        double[] Apply(double[] source);
    }
}
