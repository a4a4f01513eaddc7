using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the available rotational axes on the BTQuatro.
    /// </summary>
    [Serializable]
    [ComVisible( true )]
    public enum  EnRotationalAxis
    {
        //Start at the index after the last linear axis
        // Rotation - T; Phi - P
        P = (int)EnLinearAxis.Z + 1, T
    }
}
