/*
 * Serializable holder for the clean-surface velocity, whose ToString output comes from the shared
 * Utils helper.
 */
using System;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable()]
    public class CleanSurfaceParameters
    {
        public double Velocity { get; set; }

        public override String ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
