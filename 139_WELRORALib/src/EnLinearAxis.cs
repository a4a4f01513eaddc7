using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the Linear axes on the BTQuatro.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum  EnLinearAxis
    {
        //PELVILIA
        X, Y, Z
    }
}
