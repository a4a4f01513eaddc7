using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// This interface must be used when creating a new measurement unit
    /// </summary>
    [ComVisible(false)]
    public interface IBaseMUInfo
    {
        /// <summary>
        /// Get an user control which can be used to edit this instance.
        /// </summary>
        /// <param name="toolHolder">The active toolholder</param>
        /// <param name="machineParameters">The machine parameters</param>
        /// <returns>A user control to edit this instance</returns>
        UserControl GetUserControlEditMUInfo(IToolHolder toolHolder,MachineParameters machineParameters);
    }
}
