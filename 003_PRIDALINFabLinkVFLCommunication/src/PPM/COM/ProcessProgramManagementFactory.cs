namespace PRIDALIN.FabLink.VFLCommunication.PPM.COM
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A class representing the extension for <see cref="IVFLCommunicationClient"/> exposing Process Program Management Services.
    /// </summary>
    [ComVisible(true)]
    [Guid("582BA804-EA1C-4A4D-AC4C-7061C7502873")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("PRIDALIN.FabLink.VFLCommunication.PPM.COM.ProcessProgramManagementFactory")]
    public class ProcessProgramManagementFactory : IProcessProgramManagementFactory
    {
        /// <summary>
        /// The create.
        /// </summary>
        /// <param name="communication">
        /// The communication.
        /// </param>
        /// <returns>
        /// The <see cref="IProcessProgramManagement"/>.
        /// </returns>
        public IProcessProgramManagement Create(IVFLCommunicationClient communication)
        {
            // Each call builds a new instance that subscribes to the client's host requests again.
            return new ProcessProgramManagement(communication);
        }
    }
}
