/*
 * Heated cleaner with heater and air switched separately, an applied flag and a manual control
 * element.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport]
    public interface IHeatedCleaner
    {
        UIElement UIElementManualControl { get; }
        bool IsApplied { get; }
        void ApplyHeater(bool enable);
        void ApplyAir(bool enable);
    }
}
