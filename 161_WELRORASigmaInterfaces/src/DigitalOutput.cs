/*
 * Drives one output pin through the provider and caches what was written.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public class DigitalOutput : DigitalInputOrOutput, IDigitalOutput, IOPin
    {
        public DigitalOutput(IDigitalIO digitalIOProvider, int index)
            : base(digitalIOProvider, index)
        {
        }

        public void Write(bool value)
        {
            // The provider is written first, so if it throws, Value keeps its old state.
            digitalIOProvider.WriteDigitalOutput(Index, value);
            Value = value;
        }
    }
}
