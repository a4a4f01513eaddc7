namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Marks a device that moves the stage (the tester core lists it among its roles).
    /// </summary>
    public interface IStageMover
    {
    }
}
