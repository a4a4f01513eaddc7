/*
 * A digital input pin that can be read and raises an event when it changes.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public interface IDigitalInput : IOPin
    {
        event EventHandler<DigitalInputChangedEventArgs1> DigitalInputChanged;
        bool Read();
    }
}
