/*
 * Holds one sensor's connection settings and its last known state: the network and timeout values
 * the communicator is created from, the last command, response and error, and the positions in
 * meters that the service reads and writes.
 */
namespace WELRORA.Keyence.TouchdownPositionSensor.Models
{
    public class GT2PositionSensor
    {
        public string ModuleName { get; set; }
				
        public KeyenceCommandErrorCode LastErrorCode { get; set; }

        public string LastError { get; set; }

        public string LastResponse { get; set; }

        public string UnitType { get; set; }

        public string UnitVersion { get; set; }

        public bool Connected { get; set; }

        public int CommandPort { get; set; }
                
        public int InBufferSize { get; set; }

        public int MaxResponseTimeLimitInSeconds { get; set; } = 5;

        public int ConnectTimeoutInSeconds { get; set; } = 30;

        public string IPAddressAsString { get; set; }
        
        public KeyenceCommandEnum LastKeyenceCommand { get; set; }
        
        public double CurrentPosition { get; set; }
        
        public double CurrentTouchdownPosition { get; set; }

        public double MaxTouchdownPosition { get; set; }

        /// <summary>
        /// Level re-sent when detection is enabled again; disabling writes MaxTouchdownPosition and
        /// leaves this value as it was.
        /// </summary>
        internal double LastRequestedTouchdownPosition { get; set; }

        internal bool ModelDataChanged { get; set; }
    }
}
