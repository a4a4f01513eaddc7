using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the available states of a fatigue measurement.
    /// </summary>
    [Serializable]
    public enum EnFatigueTestState
    {
        /// <summary>
        /// Values follow declaration order, 0 to 3, so reordering changes them.
        /// </summary>
        None, 
        SingleImpactFinished, 
        CompleteTestFinished,    
        Aborted
    }
}
