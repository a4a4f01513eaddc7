/*
 * Exposes settings of a Technosoft motor driver: standby and homing currents, firmware and
 * configuration versions, homing opto state with its wait handle, spindle pitch, and acceleration
 * limits. It also advises a current for an expected force.
 */
using System.Threading;

namespace WELRORA.CoreCondorSigma
{
    public interface IHasTechnosoftMotorDriver
    {
        double StandbyCurrent { get; }
        double HomingHighCurrent { get; }
        double HomingLowCurrent { get; }
        string MotorDriverFirmareVersion { get; set; }
        string MotorDriverVersionConfiguration { get; set; }
        bool HomingOpto { get; set; }
        double MeterPerSpindleRevolution { get; set; }
        EventWaitHandle WaitReadyHomingOpto { get; }
        double GetAdvisedCurrent(double expectedForce);
        double MaxAcceleration { get; }
        double MaxDeceleration { get; }
    }
}
