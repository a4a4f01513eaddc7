using System;
namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// Represents text items.
    /// </summary>
    [Serializable]
    public abstract class TextItem : Item
    {
        /// <summary>
        /// Protected, so only derived text item types can construct it.
        /// </summary>
        protected TextItem()
        {
        }
    }
}
