/*
 * MEF-exported part that supplies an element for the status bar.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport]
    public interface IHasUIElementForStatusbar
    {
        UIElement UIElementStatusBar { get; }
    }
}
