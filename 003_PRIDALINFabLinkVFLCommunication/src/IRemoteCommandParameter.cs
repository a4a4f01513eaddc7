using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// COM interface for RemoteCommandParameter.
    /// </summary>
    [ComVisible(true)]
    [Guid("2B178302-7DA2-40A8-A8C7-B06C099AC324")]
    public interface IRemoteCommandParameter
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the name of the parameter type.
        /// </summary>
        /// <value>The name of the parameter type.</value>
        SemiType NameType { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        SemiValue Value { get; set; }

        /// <summary>
        /// Gets or sets the parameter acknowledge code.
        /// </summary>
        /// <value>The acknowledge code.</value>
        byte AcknowledgeCode { get; set; }

        /// <summary>
        /// Returns the list of all
        /// RemoteCommandParameters in this List.
        /// </summary>
        /// <value>The remote command parameter list.</value>
        IRemoteCommandParameterList ParameterList { get; }

    }
}
