/*
 * Declares a contract with one member that returns a list of IMethod objects.
 */
using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    public interface ISPCRepositoryMethods
    {
        List<IMethod> GetAllMethods();
    }
}
