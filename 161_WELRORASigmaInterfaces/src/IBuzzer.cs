namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// Defines a buzzer interface.
    /// </summary>
    [InheritedExport]
    public interface IBuzzer
    {
        /// <summary>
        /// InheritedExport exports every implementer as IBuzzer. This interface fixes no range for
        /// volume.
        /// </summary>
        void Buzz(double volume);
    }
}
