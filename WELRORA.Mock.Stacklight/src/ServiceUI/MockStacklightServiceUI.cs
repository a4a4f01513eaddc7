using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.Stacklight.ServiceUI
{
    /// <summary>
    /// The simulated stack light: it keeps the state set on it, which its status bar item shows.
    /// </summary>
    public class MockStacklightServiceUI : IMockStacklightServiceUI
    {
        public IStacklightState State { get; private set; }

        public event EventHandler StateChanged;

        public void Initialize()
        {
            Clear();
        }

        public void SetState(IStacklightState stacklightState)
        {
            State = stacklightState;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            SetState(null);
        }
    }
}
