/*
 * Holds a process-wide slow-speed switch and caps velocities while it is on: linear speed at 0.005
 * m/s and rotational speed at 36 rotations/s. For example, 0.01 becomes 0.005 when the switch is
 * enabled and stays 0.01 when it is disabled. Lower values, including negative ones, pass through
 * unchanged.
 */
using System;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    static class SlowSpeedModeHF
    {
        static private readonly Double maxSlowSpeedVelocityLinear = 0.005; // m/s
        static private readonly Double maxSlowSpeedVelocityRotational = 36.0; // rotations/s
        static private readonly Double extraRotationTimeMargin = 10; // ms

        static public Boolean SlowSpeedModeEnabled { get; set; } = false;
        static public Double RotationTimeExtraMargin => extraRotationTimeMargin;

        static public Double LimitRotationalVelocityIfSlowSpeedMode(Double rotationalVelocity)
        {
            Double limited = rotationalVelocity;
            if(SlowSpeedModeEnabled)
                limited = Math.Min(rotationalVelocity, maxSlowSpeedVelocityRotational);
            return limited;
        }

        static public Double LimitLinearVelocityIfSlowSpeedMode(Double velocity)
        {
            Double limited = velocity;
            if(SlowSpeedModeEnabled)
                limited = Math.Min(velocity, maxSlowSpeedVelocityLinear);
            return limited;
        }
    }
}
