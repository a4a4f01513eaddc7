using System;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Contains the values that can be used for the global Sigma state
    /// </summary>
    [Flags]
    public enum TesterState
    {
        /// <summary>
        /// Zero means no flag is set; test the other states bitwise, because several can apply at
        /// once.
        /// </summary>
        Ok = 0,
        MustBeHomed = 0x01,
        CommunicationErrorNoChannel = 0x02,
        NotProgrammed = 0x04,
        Aborted = 0x08,
        ConfigurationInvalid = 0x10,
        OneOrMoreAxesNotReferenced = 0x20,
        CommunicationErrorNoDataFromDsp = 0x40
    }
}
