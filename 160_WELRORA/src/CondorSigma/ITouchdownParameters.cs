using System.Windows;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Settings for finding the surface: how far to search (m) and how fast to land (m/s). The
    /// older force-limit and overtravel classes implement it too; CompatibilityTouchdownParameters
    /// turns them into TouchdownParameters.
    /// </summary>
    public interface ITouchdownParameters : IXmlSerializable
    {
        double MaxDistanceFindSurface { get; set; }
        double LandingSpeed { get; set; }
        UIElement GetUiElementTouchdownParameters();
    }
}
