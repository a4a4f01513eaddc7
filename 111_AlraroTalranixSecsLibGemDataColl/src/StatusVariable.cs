using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// SEMI E87 - 5.3 compliant
	/// A variable item which reports a status value of the equipment.
	/// </summary>
	[Serializable]
    [XmlRoot("StatusVariable")]
    public class StatusVariable : VariableItem
    {
        /// <summary>
        /// Create a SvId Item
        /// </summary>
        /// <param name="id">The id to create a SvId from</param>
        /// <returns></returns>
        public static UInt4Item CreateSvId(uint id)
        {
            return new UInt4Item(id);
        }

        /// <summary>
        /// Create a SvId Item
        /// </summary>
        /// <param name="id">The string representation of
        /// the id to create the returned SvId from</param>
        /// <returns></returns>
        public static UInt4Item CreateSvId(string id)
        {
            try
            {
                // uint.Parse rejects null, negatives, non-numeric text and values above
                // 4294967295; any such input yields id 0 instead of an exception.
                return new UInt4Item(uint.Parse(id));
            }
            catch
            {
                return new UInt4Item(0);
            }
        }

		/// <summary>
		/// Detailed description of the Status Variable
		/// </summary>
		public UInt4Item SvId
		{
			get { return base.VId; }
			set { base.VId = value; }
        }

        /// <summary>
        /// Wrapper member to the SvId item
        /// </summary>
        public uint SvIdWrapper
        {
            // Throws NullReferenceException if SvId was never set.
            get { return this.SvId.Value; }
        }

		/// <summary>
		/// Creates a status variable
		/// </summary>
		/// <param name="id">Variable id</param>
		/// <param name="name">Variable name</param>
		/// <param name="unit">Variable unit</param>
		/// <param name="value">Variable value</param>
		/// <param name="qualifier">Variable qualifier</param>
		public StatusVariable(uint id, string name, string unit, Item value, GemVariableItem qualifier)
		{
			this.Qualifier = qualifier;
			this.Classification = VariableType.StatusVariable;
			// SvId writes through to the base VId, so a status variable and its VId always share
			// one item.
			this.SvId = new UInt4Item(id);
			
			this.Name = name;
			this.Unit = unit;
			this.Value = value;
		}

		/// <summary>
		/// Used to create a missing standard GEM variable: its name is the qualifier's enum name
		/// and it has no unit.
		/// </summary>
		internal StatusVariable(GemVariableItem v, uint id)
		{
			this.SvId = new UInt4Item(id);
			this.Name = v.ToString();
			this.Unit = "";
			this.Classification = VariableType.StatusVariable;
			this.Qualifier = v;
			// A placeholder so Value, Format and DisplayValue have something to return before the
			// real value is set.
			this.Value = new AsciiItem("invalid");// just to get a value
		}

        /// <summary>
        /// Creates a default status variable
        /// </summary>
		public StatusVariable()
		{
			// The parameterless form keeps the base defaults and is what XML loading starts from;
			// ReadXml then overwrites the fields.
			this.Qualifier = GemVariableItem.CustomVariableItem;
			this.Classification = VariableType.StatusVariable;
		}
	}
}
