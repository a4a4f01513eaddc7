/*
 * An input pin subscribes to its provider's AnyDigitalInputChanged event and takes the new value
 * only when the event's index equals its own.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace WELRORA.SigmaInterfaces.Tests
{
    public class DigitalInputPinTests
    {
        /// <summary>
        /// A minimal provider whose Change raises the change event. All other members return
        /// defaults.
        /// </summary>
        private sealed class Provider : IDigitalIOProvider
        {
            public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;
            public string TypeName => nameof(Provider);
            public void Change(int index, bool value) => AnyDigitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(index, value));
            public void WriteDigitalOutput(int i, bool set) { }
            public bool ReadDigitalInput(int i) => false;
            public List<IDigitalInput> GetAllInputs() => null;
            public List<IDigitalOutput> GetAllOutputs() => null;
            public IDigitalInput GetInputPortByPinDescription(string pinDescription) => null;
            public IDigitalOutput GetOutputPortByPinDescription(string pinDescription) => null;
        }

        [Fact]
        public void InputPinTakesTheChangedStateOfItsOwnIndex()
        {
            var provider = new Provider();
            // The pin watches index 2.
            var pin = new DigitalInputProviderPin(provider, 2);

            // A change on index 1 must leave the pin false; only the change on index 2 sets it to
            // true.
            provider.Change(1, true);
            Assert.False(pin.Value);
            provider.Change(2, true);
            Assert.True(pin.Value);
        }
    }
}
