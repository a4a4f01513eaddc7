using System;
using System.Runtime.InteropServices;
using PRIDALIN.Core.ComponentModel;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Generated list abstraction for SemiValueTuple.
    /// </summary>
    [ComVisible(true)]
    [Guid("785255FB-AA87-4A62-9501-855E9581C18D")]
    public interface ISemiValueTupleList
    {
        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <value>The number of items.</value>
        int Count { get; }

        /// <summary>
        /// Gets the <see cref="PRIDALIN.FabLink.VFLCommunication.SemiValueTuple"/> with the
        /// specified index.
        /// </summary>
        /// <value></value>
        SemiValueTuple this[int index] { get; }

        /// <summary>
        /// Adds the new property.
        /// </summary>
        /// <param name="obj">The item.</param>
        void Add(SemiValueTuple obj);
    }
}
