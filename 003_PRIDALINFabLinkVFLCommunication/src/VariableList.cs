namespace PRIDALIN.FabLink.VFLCommunication
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Generic List for <see cref="Variable"/>.
	/// </summary>
	[ComVisible(true)]
	[Guid("72F89684-B54D-4FE5-AFE9-A56930CC6F23")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IVariableList))]
	public class VariableList: List<Variable>, IVariableList
	{
        /// <inheritdoc />
        int IVariableList.Count => Count;

        /// <inheritdoc />
        Variable IVariableList.this[int index] => this[index];

        /// <inheritdoc />
        void IVariableList.Add(Variable obj) => this.Add(obj);
   }
}
