using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Generated list abstraction for Variable.
    /// </summary>
    [ComVisible(true)]
    [Guid("F1E0E2AF-73E9-4BF2-BAC0-9D8A7C1FF9D8")]
    public interface IVariableList
    {
        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <value>The number of items.</value>
        int Count { get; }

        /// <summary>
        /// Gets the <see cref="PRIDALIN.FabLink.VFLCommunication.Variable"/> with the
        /// specified index.
        /// </summary>
        /// <value></value>
        Variable this[int index] { get; }

        /// <summary>
        /// Adds the specified new property.
        /// </summary>
        /// <param name="obj">The item.</param>
        void Add(Variable obj);
    }
}
