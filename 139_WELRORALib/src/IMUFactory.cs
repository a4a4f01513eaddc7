using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Factory interface to get a specific IMeasurementUnit from a IBaseMUInfo
    /// </summary>
    /// <remarks>
    /// A class of this interface could be a static method of the MachineManager or a singleton implementation.
    /// This interface will also make it possible to 'load a new measurement unit type' dynamically.
    /// But since strongly typing, methoddefinded measurement units the "magic string" correspondence must remain limited. After loading of a measurement unit 
    /// only the IBaseMUInfo instance will be passed around!
    /// Implement this interface or a singleton from a factory for the specific measurement unit.
    /// </remarks>
    [ComVisible(false)]
    public interface IMUFactory
    {
        /// <summary>
        /// Takes the loaded BaseMUInfo and returns the matching measurement unit. As the remarks
        /// state, after loading only the info object is passed around, and the unit is obtained
        /// through this call.
        /// </summary>
        IMeasurementUnit GetMeasurementUnit(BaseMUInfo muInfo);
    }
}
