using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the checkmarks that can be set during a measurement.
    /// </summary>
    [Serializable]
    public enum Checkmark { None=0, ExternalTriggerIncrement, ExternalTriggerDecrement, TestStart, TestEnd, StepbackStart, StepbackEnd }
}
