namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    #region CommunicationState
    /// <summary>
    /// Represents a state within the communication state model
    /// </summary>
    public class CommunicationState : State
    {
        /// <summary>
        /// The same enum value is passed to the base class as the state key. This lets
        /// CurrentState.Key be compared directly with (int)CommStates values.
        /// </summary>
        public CommStates State { get; private set; }

        /// <summary>
        /// Creates a new communicaion state
        /// </summary>
        /// <param name="state">the COMMSTATE</param>
        /// <param name="stateDelegate">the state handler function</param>
        public CommunicationState(CommStates state, StateDelegate stateDelegate)
            : base((int)state, stateDelegate)
        {
            State = state;
        }

        /// <summary>
        /// Returns the name of the communication state
        /// </summary>
        /// <returns>the name</returns>
        public override string ToString()
        {
            return State.ToString();
        }
    }
    #endregion
}
