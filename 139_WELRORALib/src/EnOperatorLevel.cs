using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator with the different operator levels. This enumerator must match the operatorlevel enumerator in the DataBase project.
    /// </summary>
    [Serializable, ComVisible(false)]
    public enum EnOperatorLevel
    {
        /// <summary>
        /// Values follow declaration order, 0 to 3. Reordering breaks the match with the database
        /// enumerator.
        /// </summary>
        None, 
        Operator, 
        SuperVisor, 
        WelroraService
    }
}
