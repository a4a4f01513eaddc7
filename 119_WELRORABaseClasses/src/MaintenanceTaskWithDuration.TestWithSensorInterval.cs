using System.ComponentModel;

namespace WELRORA.BaseClasses
{
    public abstract partial class MaintenanceTaskWithDuration
    {
        private int _testWithSensorInterval;

        /// <summary>
        /// The tester runs the task when the sensor's test count is a multiple of this interval; 0 disables it.
        /// </summary>
        public int TestWithSensorInterval
        {
            get { return _testWithSensorInterval; }
            set
            {
                _testWithSensorInterval = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TestWithSensorInterval)));
            }
        }
    }
}
