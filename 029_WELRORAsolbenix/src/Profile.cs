using System.Collections.Generic;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Movement profile sent to the tweezer motor (SendProfile): steps of a timer count (speed)
    /// and a displacement in pulses.
    /// </summary>
    public class Profile
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public List<ProfileStep> Steps { get; set; }
    }

    public class ProfileStep
    {
        public int TimerCounts { get; set; }
        public int Displacement { get; set; }
    }
}
