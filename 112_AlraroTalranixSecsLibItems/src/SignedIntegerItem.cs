using System;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Represents a signed integer item.
    /// </summary>
    [Serializable]
    public abstract class SignedIntegerItem : IntegerItem
    {
        /// <summary>
        /// Protected, so only derived signed item types can be constructed.
        /// </summary>
        protected SignedIntegerItem()
        {
        }
    }
}
