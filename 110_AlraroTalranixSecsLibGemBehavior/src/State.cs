/*
 * A state of a StateModel, made of an integer Key and a delegate that does the state's work;
 * FirstInvoke tells the delegate whether this is its first run since the state was entered.
 */
namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public class State
    {
        #region Properties
        public int Key
        {
            get;
            protected set;
        }

        public bool FirstInvoke
        {
            get;
            set;
        }

        protected StateDelegate stateDelegate;
        #endregion

        #region Constructors
        public State(int key, StateDelegate stateDelegate)
        {
            this.Key = key;
            this.stateDelegate = stateDelegate;
        }
        #endregion

        #region Public
        public void InvokeStateDelegate()
        {
            // FirstInvoke is cleared only after the delegate returns, so it still reads true
            // during the first call after a transition.
            this.stateDelegate(this);
            this.FirstInvoke = false;
        }
        #endregion
    }
}
