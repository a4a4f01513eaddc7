/*
 * Models an equipment constant as a VariableItem classed as EquipmentConstant, with EcId mapped
 * onto the base VId and static helpers that build UInt4Item ids.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// a data variable containing an EcID
	/// </summary>
	[Serializable]
	public class EquipmentConstant : VariableItem
	{
		public static UInt4Item CreateEcId(uint id)
		{
			return new UInt4Item(id);
		}

		/// <summary>
		/// Any text uint.Parse rejects, such as null, empty, negative or "4294967296", yields id 0
		/// instead of an exception.
		/// </summary>
		public static UInt4Item CreateEcId(string id)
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

		public  UInt4Item EcId
		{
			get { return VId; }
            set { VId = value; }
		}
		public uint EcIdWrapper
		{
			get
			{
				return EcId.Value;
			}
		}


		public EquipmentConstant(uint id, string name, string unit, Item value, GemVariableItem qualifier)
		{
            Qualifier = qualifier;
            Classification = VariableType.EquipmentConstant;
            EcId = new UInt4Item(id);
            Name = name;
            Unit = unit;
            Value = value;

		    
		}

        /// <summary>
        /// Builds a placeholder for a GEM qualifier: the name is the qualifier's text and the value
        /// an ASCII "invalid" until a real value is assigned.
        /// </summary>
        internal EquipmentConstant(GemVariableItem v, uint id)
		{
			EcId = new UInt4Item(id);
			Name = v.ToString();
			Unit = "";
            Classification = VariableType.EquipmentConstant;
			Qualifier = v;
			Value = new AsciiItem("invalid");
		}

		public EquipmentConstant()
		{
            Qualifier = GemVariableItem.CustomVariableItem;
            Classification = VariableType.EquipmentConstant;
		}
	}
}
