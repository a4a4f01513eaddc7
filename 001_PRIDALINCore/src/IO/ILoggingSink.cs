using System.Security.Cryptography.X509Certificates;

namespace PRIDALIN.Core.IO
{
    /// <summary>
    /// Integrate these interfaces with xml adapter frameworks
    /// </summary>
    public interface ILoggingSink : ILoggingHandler
    {
        /// <summary>
        /// Returns whether the sink could start with this configuration, for example whether a file
        /// could be opened.
        /// </summary>
        bool SetConfiguration(string configuration);
        /// <summary>
        /// Should give back a string that SetConfiguration accepts, so settings can be saved and
        /// restored.
        /// </summary>
        string GetConfiguration();
    }



}
