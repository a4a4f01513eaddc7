/*
 * Lists the names of the inputs the implementer consumes.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface IInputConsumer
    {
        IList<string> GetNamesOfInputs();
    }
}
