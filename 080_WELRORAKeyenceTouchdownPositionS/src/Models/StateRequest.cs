/*
 * Carries the sensor model to a registered state handler and the handler's reply.
 */
namespace WELRORA.Keyence.TouchdownPositionSensor.Models
{
    public class StateRequest
    {
        public GT2PositionSensor GT2PositionSensor { get; set; }
    }

    public class StateResponse
    {
        public bool IsHandled { get; set; }
    }
}
