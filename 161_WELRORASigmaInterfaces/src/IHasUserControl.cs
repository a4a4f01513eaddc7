/*
 * Exposes a UI element that the implementer shows.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface IHasUserControl
    {
        UIElement UserControl { get; }
    }
}
