namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Marks a tester that can serve a wafer loader.
    /// </summary>
    public interface ITesterSupportForWaferLoader
    {
    }
}
