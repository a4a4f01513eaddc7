/*
 * MEF-exported focus algorithm tester that is handed a Z mover.
 */
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport]
    public interface IFocusAlgoritmTester
    {
        void InjectDependencies(IMoveZ moveZ);
    }
}
