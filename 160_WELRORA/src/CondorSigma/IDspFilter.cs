/*
 * Gives a DSP filter a user control for display as a WPF element.
 */
using System.Windows;

namespace WELRORA.CondorSigma
{
    public interface IDspFilter
    {
        UIElement GetUserControlFilter();
    }
}
