/*
 * A defect with an integer System.Drawing grid index and a double-based WPF relative location.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface IDefect
    {
        System.Drawing.Point Index { get; }
        Point RelativeLocation { get; }
    }
}
