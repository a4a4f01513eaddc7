namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Marks a device that can be asked to abort what it is doing (the tester core lists it among
    /// its roles).
    /// </summary>
    public interface IAbortRequestProvider
    {
    }
}
