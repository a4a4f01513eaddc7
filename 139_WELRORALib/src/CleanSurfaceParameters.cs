/*
 * Serializable settings object holding one velocity value, with a generic text representation.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[Serializable]
	public class CleanSurfaceParameters
	{
	    // Properties
        public double Velocity { get; set; }

	    // Methods
	    public override string ToString()
		{
		    return Utils.AnyClassToString (this);
		}
	}
}
