/*
 * Holds the connection settings and unclamp target for the auto clamper as bindable properties,
 * whose initializers are the defaults.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    public class AutoClamperSettings: BindableBase
    {
        
        private string _ipAddress = "10.10.150.3";
        private int _portNumber = 1954;
        /// <summary>
        /// Buffer size defaults to 4096, the same as the loadport input buffer.
        /// </summary>
        private int _bufferSize = 4096;
        /// <summary>
        /// With no initializer this is 0.0 until it is assigned.
        /// </summary>
        private double _unclampTargetPosition;

        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }
        public int PortNumber
        {
            get => _portNumber;
            set => SetProperty(ref _portNumber, value);
        }

        public int BufferSize
        {
            get => _bufferSize;
            set => SetProperty(ref _bufferSize, value);
        }

        public double UnclampTargetPosition
        { 
            get => _unclampTargetPosition;
            set => SetProperty(ref _unclampTargetPosition, value);
        }
    }
}
