using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
	/// Interface to Equipment Constant
	/// </summary>
	[ComVisible(true)]
    [Guid("F62C36ED-96F8-494C-A320-E66C58B20BDC")]
    public interface IEquipmentConstant : ISemiNameValuePair
    {
        #region Properties
        /// <summary>
        /// Name of EquipmentConstant
        /// </summary>
        /// <example> 
        /// <c> ECConstant NameBytePair 
        ///     <b>NamesEchoOnChange</b> Byte Byte
        /// </c>
        /// </example>
        string Name
        {
            // The name identifies the constant; the value is held separately in SemiValue.
            get;
            set;
        }
        /// <summary>
        /// Value of EquipmentConstant as SemiValue
        /// </summary>
        /// <example> 
        /// <c> ECConstant NameBytePair 
        ///     NamesEchoOnChange <b>Byte Byte</b>
        /// </c> 
        /// </example>
        SemiValue SemiValue
        {
            // The value is held as a SemiValue, so the constant's value type is not fixed by this
            // interface.
            get;
            set;
        }
        #endregion

    }
}
