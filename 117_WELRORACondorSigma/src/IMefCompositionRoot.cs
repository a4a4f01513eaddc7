/*
 * Describes a root that composes a MEF graph under cancellation and reports a
 * development-environment flag.
 */
using System.Threading;

namespace WELRORA.CondorSigma
{
    public interface IMefCompositionRoot
    {
        bool RunningFromDevelopmentEnvironment { get; }

        void ComposeMEFGraph(CancellationToken cancellationToken);
    }
}
