/*
 * Data holder with a load flag, one location and debug locations.
 */
using System.Collections.Generic;
namespace WELRORA.CondorSigma
{
    internal class MEFExtension
    {
        public bool Load;

        public string Location;

        public List<string> LocationsInDebugEnvironment;
    }
}
