using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.Mock.UplineMachine.Models
{
    /// <summary>
    /// State of the simulated upline machine. T6 is the time in seconds it takes to get a new
    /// board available when this machine is ready and no board is waiting.
    /// </summary>
    public class UplineMachineModel : BindableBase
    {
        public UplineMachineModel()
        {
            T6 = 2.0;
        }

        public bool UplineMachineHasBoardAvailable
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool SigmaReady
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public double T6
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }
    }
}
