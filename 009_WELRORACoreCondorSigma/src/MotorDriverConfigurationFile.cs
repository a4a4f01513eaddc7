/*
 * Pairs a motor driver configuration file name with its integer version.
 */
namespace WELRORA.CoreCondorSigma
{
    struct MotorDriverConfigurationFile
    {
        public string Filename;
        public int Version;
    }
}
