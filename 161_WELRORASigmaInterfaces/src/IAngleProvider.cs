namespace WELRORA.SigmaInterfaces
{
    using System.Linq;

    /// <summary>
    /// Command a "Machine info" Reporter to pick up a drawn angle, presumably from the Scanning EPT.
    /// </summary>
    public interface IAngleProvider
    {
        /// <summary>
        /// Read-only here. This interface fixes neither the unit nor when the value changes.
        /// </summary>
        double Angle { get; }
    }
}
