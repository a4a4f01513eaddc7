using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    /// <summary>
    /// The delegate that is called when the state is in. 
    /// </summary>
    public delegate void StateDelegate(State state);
}
