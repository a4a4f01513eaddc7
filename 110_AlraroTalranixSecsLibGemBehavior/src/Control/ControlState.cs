//
// ControlState.cs
//

using Alraro.Talranix.SecsLib.Common;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Control
{
    /// <summary>
    /// Wraps a GemControlState as a state of the model: the enum's integer value becomes the base
    /// State key, and ToString returns the enum name.
    /// </summary>
    public class ControlState : State
    {
        public GemControlState State { get; private set; }
        public ControlState(GemControlState state, StateDelegate stateDelegate)
            : base((int)state, stateDelegate)
        {
            this.State = state;
        }
        public override string ToString()
        {
            return State.ToString();
        }
    }
}
