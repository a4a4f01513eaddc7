using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Abstract SEMI variable
    /// </summary>
    [ComVisible(true)]
    [Guid("3DCC2E9C-F3C7-4CA8-A708-BB3133219774")]
    public interface IVariable : ISemiNameValuePair
    {
        /// <summary>
        /// Gets or sets the variable.
        /// </summary>
        /// <value>The variable.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the variable values.
        /// </summary>
        /// <value>The variable.</value>
        SemiValue SemiValue { get; set; }

    }
}
