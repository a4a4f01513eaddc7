/*
 * Holds one sensor's assembly, state and image store together in public fields.
 */
using WELRORA.MeasurementUnitInterface;
using WELRORA.CondorSigma;

namespace WELRORA.SensorAssemblies
{
	public class SensorSpecificInfo
	{
        public SensorAssembly SensorAssembly;
		public SensorState SensorState;
		public ImageStoreForSensorAssembly ImageStoreForSensorAssembly;
	}
}
