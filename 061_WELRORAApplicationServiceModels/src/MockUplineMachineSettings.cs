using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Timing of the mock upline machine (087 mock digital I/O in SMEMA mode), in seconds: T3 to
    /// put a waiting board onto the machine, T7 to put a board on after it became available.
    /// Property names become JSON keys.
    /// </summary>
    public class MockUplineMachineSettings : BindableBase
    {
        private double _t3 = 1.0;
        private double _t7 = 1.0;

        public double T3
        {
            get => _t3;
            set => SetProperty(ref _t3, value);
        }

        public double T7
        {
            get => _t7;
            set => SetProperty(ref _t7, value);
        }
    }
}
