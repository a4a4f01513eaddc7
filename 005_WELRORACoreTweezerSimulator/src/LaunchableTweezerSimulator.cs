using System;
using System.Threading;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreTweezerSimulator
{
    /// <summary>
    /// The simulator's start: the assembly launcher (054) finds this export in the simulator's
    /// assembly, shows its UserControl and initializes it. The simulated tweezer is made on first
    /// use, which opens the pipe "simTweezer" that the tweezer (173) connects to when no USB tweezer
    /// is attached.
    /// </summary>
    public class LaunchableTweezerSimulator : ILaunchableSimulator, IDisposable
    {
        private readonly Lazy<SimulatedTweezer> simulator = new Lazy<SimulatedTweezer>(() => new SimulatedTweezer());

        public UIElement UserControl => simulator.Value.GetUIElementSimulator();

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
