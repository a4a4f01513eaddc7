namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Marks a component (camera plug-in) made by the machine's maker.
    /// </summary>
    public interface IXYZTECComponent
    {
    }
}
