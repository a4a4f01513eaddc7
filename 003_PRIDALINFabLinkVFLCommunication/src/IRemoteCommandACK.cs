using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// COM interface for RemoteCommandACK
    /// </summary>
    [ComVisible(true)]
    [Guid("7FFD19DB-7421-4034-90A4-2E15F6203998")]
    public interface IRemoteCommandACK
    {
        /// <summary>
        /// Gets or sets the command name.
        /// </summary>
        /// <value>The name.</value>
        SemiValue Value { get; set; }

        /// <summary>
        /// Gets the parameters name acknowledge.
        /// </summary>
        /// <value>The parameters ack.</value>
        SemiValueTupleList ParametersACK { get; }

    }
}
