/*
 * Adds the affected carrier to the old and new states of StateChangedEventArgs. The service raises
 * it after each accepted carrier status transition.
 */
using Alraro.Talranix.SecsLib.Common;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public class CarrierStateChangedEventArgs<T> : StateChangedEventArgs<T>
    {
        public CarrierObject Carrier { get; private set; }

        public CarrierStateChangedEventArgs(T oldState, T newState, CarrierObject carrier)
            : base(oldState, newState)
        {
            Carrier = carrier;
        }
    }
}
