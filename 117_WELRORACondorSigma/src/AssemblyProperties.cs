/*
 * Takes a snapshot of each assembly loaded in the current AppDomain that passes
 * FilterAssemblyByCompanyName for the given name. The list is sorted by full name, and each entry
 * is a read-only record of name, version and file location for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	public class AssemblyProperties
	{
		public static List<AssemblyProperties> GetAssemblies(string companyName)
		{
			var assemblies = AppDomain.CurrentDomain
				.GetAssemblies()
				.FilterAssemblyByCompanyName(companyName)
				.OrderBy(a => a.FullName);

			var assembliesProperties = new List<AssemblyProperties>();
			foreach (Assembly assembly in assemblies.ToList())
			{
				assembliesProperties.Add(
					new AssemblyProperties
					{
						Name = assembly.Name(),
						Version = assembly.Version(),
						Location = assembly.Location
					}
				);
			}

			return assembliesProperties;
		}

		public string Name { get; private set; }

		public string Version { get; private set; }

		public string Location { get; private set; }
	}
}
