namespace WELRORA.SigmaModels
{
    /// <summary>
    /// The vision system an <see cref="WELRORA.SigmaInterfaces.IVisionAreaOfInterestHandler"/> works on.
    /// </summary>
    public interface IVisionSystem
    {
    }

    /// <summary>
    /// A leadframe layout selected for the vision areas of interest.
    /// </summary>
    public class LeadframeConfiguration
    {
    }
}
