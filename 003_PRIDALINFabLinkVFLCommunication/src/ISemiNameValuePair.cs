using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Semi name value pair
    /// </summary>
    [ComVisible(true)]
    [Guid("649E0FC5-54BC-4772-A8F6-577B7192D4A1")]
    public interface ISemiNameValuePair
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
