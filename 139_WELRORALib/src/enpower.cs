using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the different states of the mains.
    /// </summary>
    [Serializable, ComVisible(false)]
    public enum EnPower : byte { On, Off }
}
