/*
 * Light curtain that is initialized with a callback for a detected failure, then turned on or off
 * or queried.
 */
using System;
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport]
    public interface ILightCurtain
    {
        void Initialize(System.Action onLightCurtainDetectedFailed);
        void TurnOn();
        void TurnOff();
        bool IsOn();
    }
}
