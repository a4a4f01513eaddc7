namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// These flags indicate which functionality is enabled in the program.
    /// </summary>
    public interface IFunctionality
    {
        /// <summary>
        /// Continous automation.
        /// </summary>
        bool Automation { get; }
        /// <summary>
        /// Continous automation for devices supporting fiducial mark recognition.
        /// </summary>
        bool AutomationWithFiducialMarkRecognition { get; }
        /// <summary>
        /// Continous automation for devices supporting pattern matching.
        /// </summary>
        bool AutomationWithPatterns { get; }
        /// <summary>
        /// Continous automation for devices supporting nested fiducial marks.
        /// </summary>
        bool AutomationWithNestedFiducials { get; }
    }
}
