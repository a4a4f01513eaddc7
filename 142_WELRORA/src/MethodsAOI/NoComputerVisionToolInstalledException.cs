/*
 * Exception for a missing or unlicensed computer vision tool, carrying a fixed message and the
 * NoComputerVisionToolsInstalled code.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.MethodsAOI
{
    [Serializable]
    public class NoComputerVisionToolInstalledException : MethodAOIException
    {
        public NoComputerVisionToolInstalledException() : base("Configuration error: Did you install and configure a suitable computer vision tool (like Halcon) with a valid license?", MethodAOIErrors.NoComputerVisionToolsInstalled) {
            // Sets the inherited ShowInMessageBox flag on every instance of this exception.
            ShowInMessageBox = true;
        }
    }
}
