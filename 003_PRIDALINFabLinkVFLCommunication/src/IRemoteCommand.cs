using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// COM interface for RemoteCommand
    /// </summary>
    [ComVisible(true)]
    [Guid("7B38B01A-D304-40E9-8AAE-9F5ECCEFF41E")]
    public interface IRemoteCommand
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        SemiValue Value { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        SemiValueTupleList Parameters { get; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        IRemoteCommandParameterList ParametersList { get; }

        /// <summary>
        /// Creates the acknowledge automatic.
        /// If all parameters name and values are valid automatic
        /// a valid message is returned else a reject message is returned.
        /// </summary>
        /// <returns></returns>
        IRemoteCommandACK CreateAcknowledgeAutomatic();

        /// <summary>
        /// Creates the acknowledge custom.
        /// </summary>
        /// <param name="customAcknowledge">The custom acknowledge code.</param>
        /// <returns>A partial initialized acknowledge with the given code and
        /// the given parameters.</returns>
        IRemoteCommandACK CreateAcknowledgeCustom(byte customAcknowledge);
    }
}
