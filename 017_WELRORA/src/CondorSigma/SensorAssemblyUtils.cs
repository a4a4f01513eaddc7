using System;
using System.Collections.Generic;
using WELRORA.SensorAssemblies;

namespace   WELRORA.CondorSigma
{
  public static class SensorAssemblyUtils
  {
    /// <summary>
    /// Returns the first assembly whose sensor serial number matches, or null if none matches. The
    /// comparison is ordinal and case-sensitive.
    /// </summary>
    public static ISensorAssembly FindBySerialNumber(IEnumerable<ISensorAssembly> sensorAssemblies, string serialNumer)
    {
      foreach (var ass in sensorAssemblies)
      {
        // Null assemblies and assemblies without a sensor are skipped rather than causing an
        // exception.
        if(ass!=null)
          if(ass.Sensor!=null)
	          if(ass.Sensor.SerialNumber==serialNumer)
            return ass;
      }
      return null;
    }

		/// <summary>
		/// Ermittelt den Index eines ISensorAssembly Objekts in einer IEnumerable&lt;ISensorAssembly&gt; Aufzaehlung.
		/// Der erste Fund wird zur√ºckgegeben. 
		/// </summary>
		/// <param name="sensorAssemblies">Aufzaehlung von ISensorAssembly Objekten</param>
		/// <param name="lookupValue">The lookup value.</param>
		/// <returns>Index des gefudenen ISensorAssembly Objekts, sonst Ausnahmen LookupvalueNotFoundException bzw. LookupvalueNotFoundException</returns>
		/// <exception cref="LookupvalueNotFoundException">LookupvalueNotFoundException</exception>
    public static int IndexOf(IEnumerable<ISensorAssembly>  sensorAssemblies, ISensorAssembly lookupValue)
    {
	    // A null lookup value is reported as not found instead of being searched for.
	    if (lookupValue == null)
	    {
				throw new LookupvalueNotFoundException("lookupValue = null");
	    }

	    // The index also counts null entries, so it matches the position in the enumeration.
	    var index = 0;
      foreach (var entry in sensorAssemblies)
      {
	      if (entry != null)
	      {
		      // Equality is decided by lookupValue's own Equals override, not by the entry's.
		      if (lookupValue.Equals(entry))
		      {
			      return index;
		      }
	      }

	      index++;
      }
      
      // not found, throw exception
      throw new LookupvalueNotFoundException(lookupValue.ToString());
    }
  }
}
