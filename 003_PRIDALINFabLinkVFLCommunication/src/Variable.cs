namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

	/// <summary>
	/// Variable class
	/// </summary>
	[DataContract]
	[ComVisible(true)]
	[Guid("84A255D9-2801-4F09-8A64-AC6546A996A5")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IVariable))]
	public class Variable : SemiNameValuePair, IVariable, ISemiNameValuePair
	{
        #region IVariable interface

        /// <inheritdoc />
        string IVariable.Name { get => Name; set => Name = value; }

        /// <inheritdoc />
        SemiValue IVariable.SemiValue { get => SemiValue; set => SemiValue = value; }

        #endregion
    }
}
