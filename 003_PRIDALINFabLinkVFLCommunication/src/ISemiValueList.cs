using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Generated list abstraction for SemiValue.
    /// </summary>
    [ComVisible(true)]
    [Guid("8403B705-9282-46C6-A13F-14B9619020B1")]
    public interface ISemiValueList
    {
        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <value>The number of items.</value>
        int Count { get; }

        /// <summary>
        /// Gets the <see cref="PRIDALIN.FabLink.VFLCommunication.SemiValue"/> with the
        /// specified index.
        /// </summary>
        /// <value></value>
        SemiValue this[int index] { get; }

        /// <summary>
        /// Adds the new value.
        /// </summary>
        /// <param name="semiitem">The item.</param>
        void Add(SemiValue semiitem);

    }
}
