using System;

namespace Alraro.Talranix.SecsLib.Items
{
	/// <summary>
    /// Base class for floating-point numbers. <see cref="float" /> items<seealso cref="Float4Item"/> and 
    /// <see cref="Float8Item"/> derive from this class.
	/// </summary>
	[Serializable()]
    public abstract class FloatingPointItem : Item, INumericItem
	{
        /// <summary>
        /// Create a new instance.
        /// </summary>
		protected FloatingPointItem() {}
	}
}
