using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Raised by the measurement unit when another sensor assembly became active; Position is the
    /// index of its slot.
    /// </summary>
    public class ActiveSensorAssemblyChangedEventArgs : EventArgs
    {
        public ISensorAssembly SensorAssembly { get; }
        public int Position { get; }

        public ActiveSensorAssemblyChangedEventArgs(ISensorAssembly sensorAssembly, int position)
        {
            SensorAssembly = sensorAssembly;
            Position = position;
        }
    }
}
