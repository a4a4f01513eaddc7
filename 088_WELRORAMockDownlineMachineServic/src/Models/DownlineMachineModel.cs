using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.Mock.DownlineMachine.Models
{
    /// <summary>
    /// State of the simulated downline machine. Times in seconds: T2 to get ready for a board this
    /// machine offers, T8 to start processing after the board has left, T9 to finish processing.
    /// </summary>
    public class DownlineMachineModel : BindableBase
    {
        public DownlineMachineModel()
        {
            T2 = 1.0;
            T8 = 1.0;
            T9 = 2.0;
        }

        public bool DownlineMachineIsReady
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool SigmaHasBoardAvailable
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool SigmaHasFailedBoardAvailable
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public double T2
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public double T8
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public double T9
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }
    }
}
