/*
 * A named wizard, shown as a UI element, that yields concentricity correction parameters.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface IDetermineConcentricityCorrectionParameters
    {
        string Name { get; }
        UIElement Wizard { get; }
        ConcentricityCorrectionParameters DetermineParameters();
    }
}
