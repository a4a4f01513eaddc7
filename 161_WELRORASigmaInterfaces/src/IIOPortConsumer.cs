/*
 * I/O consumer with a type name that lists the functions associated with it.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface IIOPortConsumer
    {
        string TypeName { get; }
        IEnumerable<string> GetAssociatedFunctions();
    }
}
