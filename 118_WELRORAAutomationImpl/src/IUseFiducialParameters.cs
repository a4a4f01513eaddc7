using System.Windows;
using WELRORA.CondorSigma;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// interface for objects which use fiducial parameters
    /// </summary>
    public interface IUseFiducialParameters
    {
        /// <summary>
        /// fiducial parameter set number
        /// </summary>
        int FiducialNr { get; set; }

    }
}
