/*
 * Exported through MEF as IDigitalOutputConsumer; it is given its digital outputs and can set a
 * named output function to true or false.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IDigitalOutputConsumer))]
    public interface IDigitalOutputConsumer : IDigitalIOPortConsumer
    {
        void SetDigitalOutputs(IList<IDigitalOutput> output);
        void ExecuteOutputFunction(string function, bool value);
    }
}
