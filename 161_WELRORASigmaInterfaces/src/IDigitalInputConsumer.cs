/*
 * Exported through MEF as IDigitalInputConsumer; it is given the digital inputs it uses and can
 * have them cleared.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IDigitalInputConsumer))]
    public interface IDigitalInputConsumer : IDigitalIOPortConsumer
    {
        void ClearDigitalInputs();
        void SetDigitalInputs(IList<IDigitalInput> input);
    }
}
