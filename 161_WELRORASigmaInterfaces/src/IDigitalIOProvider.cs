using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Digital I/O hardware, exported by MEF under this type.
    /// </summary>
    [InheritedExport(typeof(IDigitalIOProvider))]
    public interface IDigitalIOProvider : IIOProvider
    {
        /// <summary>
        /// Raised for a change on any input; per-pin changes come from IDigitalInput.
        /// </summary>
        event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

        // Write a digital output port
        void WriteDigitalOutput(int i, bool set);

        /// <summary>
        /// Reads the current value of a digital input port.
        /// </summary>
        /// <param name="i">The number of the digital input to read. Equals the index of the port as given in the device configurator.</param>
        /// <returns>The current value of the port higher than zero.</returns>
        bool ReadDigitalInput(int i);

        /// <summary>
        /// Gives every input pin, so it can be looked up by description.
        /// </summary>
        List<IDigitalInput> GetAllInputs();
        List<IDigitalOutput> GetAllOutputs();
        /// <summary>
        /// Finds a pin by its description text instead of its index.
        /// </summary>
        IDigitalInput GetInputPortByPinDescription(string pinDescription);
        IDigitalOutput GetOutputPortByPinDescription(string pinDescription);
    }
}
