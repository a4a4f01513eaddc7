using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// a data variable containing an ID
	/// </summary>
	[Serializable]
	public class DataVariable : VariableItem
	{
		
		#region DataVariable

		public static UInt4Item CreateDvId(uint id)
		{
			return new UInt4Item(id);
		}

		/// <summary>
		/// Parses a decimal ID. Any text that uint.Parse rejects yields ID 0 instead of throwing.
		/// That covers null, empty, negative values and values above uint.MaxValue.
		/// </summary>
		public static UInt4Item CreateDvId(string id)
		{
			try
			{
				return new UInt4Item(uint.Parse(id));
			}
			catch ( Exception )
			{
				return new UInt4Item(0);
			}
		}

		/// <summary>
		/// Shares storage with the base VId, so DvId and VId are always the same ID.
		/// </summary>
		public  UInt4Item DvId
		{
			get { return VId; }
            set { VId = value; }
		}
		public uint DvIdWrapper
		{
			get
			{
				return DvId.Value;
			}
		}
		#endregion

		/// <summary>
		/// Create a new Variable 
		/// </summary>
		/// <param name="id">DataVariable ID</param>
		/// <param name="name">DataVariable name</param>
		/// <param name="unit">unit of the variable</param>
		/// <param name="value">value of the variable</param>
		/// <param name="qualifier">GEM qualifier of the variable</param>
		public DataVariable(uint id, string name, string unit, Item value, GemVariableItem qualifier)
		{
		    Classification = VariableType.DynamicVariable;
		    Qualifier = qualifier;
            DvId = new UInt4Item(id);
            Name = name;
            Unit = unit;
		    Value = value;
		}

		/// <summary>
		/// Placeholder for a standard GEM variable. The name comes from the qualifier, and the
		/// value reads "invalid" until it is set.
		/// </summary>
		internal DataVariable(GemVariableItem v, uint id)
		{
			DvId = new UInt4Item(id);
			Name = v.ToString();
			Unit = "";
            Classification = VariableType.DynamicVariable;
			Qualifier = v;
			Value = new AsciiItem("invalid");
		}
		public DataVariable()
		{
			Classification = VariableType.DynamicVariable;
			Qualifier = GemVariableItem.CustomVariableItem;
		}
	}
}
