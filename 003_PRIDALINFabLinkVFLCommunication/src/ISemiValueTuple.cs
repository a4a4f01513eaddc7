using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// SemiValueTuple as double SemiValue.
    /// </summary>
    [ComVisible(true)]
    [Guid("82E822B6-16E1-48D3-A3D6-89237D325F9B")]
    public interface ISemiValueTuple
    {
        /// <summary>
        /// Contains the first value of the tuple.
        /// </summary>
        SemiValue FirstValue { get; set; }

        /// <summary>
        /// Contains the second value of the tuple.
        /// </summary>
        SemiValue SecondValue { get; set; }

    }
}
