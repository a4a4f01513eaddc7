/*
 * End-of-test detection that can be cloned and that supplies its own WPF element.
 */
using System;
using System.Windows;

namespace WELRORA.CondorSigma
{
    public interface IEndOfTestDetection : ICloneable
    {
        UIElement GetUIElementEndOfTestDetection();
    }


}
