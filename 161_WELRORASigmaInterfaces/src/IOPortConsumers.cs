namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A module that is wired to digital I/O pins; its pins are matched by its TypeName.
    /// </summary>
    public interface IDigitalIOPortConsumer : IIOPortConsumer
    {
    }

    /// <summary>
    /// A module that is wired to analog I/O pins; its pins are matched by its TypeName.
    /// </summary>
    public interface IAnalogIOPortConsumer : IIOPortConsumer
    {
    }
}
