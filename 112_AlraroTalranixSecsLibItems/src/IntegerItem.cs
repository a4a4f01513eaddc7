using System;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
	/// Base class for integer numbers. <see cref="sbyte" />, <see cref="short" /> <see cref="int" />, and
    /// <see cref="long" /> items derive from this class.
	/// </summary>
	[Serializable()]
    public abstract class IntegerItem : Item, INumericItem
	{
        /// <summary>
        /// Create a new instance.
        /// </summary>
		protected IntegerItem() {}
	}
}
