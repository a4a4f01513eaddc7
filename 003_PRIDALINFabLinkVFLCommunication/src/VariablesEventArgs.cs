namespace PRIDALIN.FabLink.VFLCommunication
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a variable EventArgs class.
	/// </summary>
	public class VariablesEventArgs: EventArgs
	{
		/// <summary>
		/// Ctor of class
		/// </summary>
		/// <param name="variables">List of material data (variable class)</param>
		public VariablesEventArgs(List<Variable> variables)
		{
			// Stored by reference, so handlers see the caller's list.
			Variables = variables;
		}

		/// <summary>
		/// Gets a list of material data
		/// </summary>
		public List<Variable> Variables { get; private set; }
	}
}
