using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.Stacklight.ServiceUI
{
    /// <summary>
    /// The mock stack light, an application service that stands in for the machine's stack light
    /// (ServiceIds.MockStacklight): it takes the states the system state manager sets.
    /// </summary>
    public interface IMockStacklightServiceUI : IStacklight
    {
        /// <summary>
        /// Called once after the service is resolved, before the first state is set.
        /// </summary>
        void Initialize();

        /// <summary>
        /// The state set last; null while the light is cleared.
        /// </summary>
        IStacklightState State { get; }

        /// <summary>
        /// Raised after each SetState and Clear.
        /// </summary>
        event EventHandler StateChanged;
    }
}
