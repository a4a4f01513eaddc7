using System;
using System.Threading;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// The simulator's start: the assembly launcher (054) finds this export in the simulator's
    /// assembly, shows its UserControl and initializes it. The simulated tester is made on first
    /// use, which opens the pipes "simDsp" and "simDspForSimWaferLoader" that the tester core
    /// attaches to with useSimulator set.
    /// </summary>
    public class LaunchableCondorSigmaSimulator : ILaunchableSimulator, IDisposable
    {
        private readonly Lazy<SimulatePhysicalTester> simulator = new Lazy<SimulatePhysicalTester>(() => new SimulatePhysicalTester(false));

        public UIElement UserControl => (UIElement)simulator.Value.GetUIElementSimulator();

        public string Name => GetType().Name;

        public void Initialize(CancellationToken cancellationToken)
        {
            _ = simulator.Value;
        }

        public void Dispose()
        {
            if (simulator.IsValueCreated)
            {
                simulator.Value.Dispose();
            }
        }
    }
}
