using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Name, version and path of an assembly file on disk, read from its file version information
	/// without loading it, for display.
	/// </summary>
	public class AssemblyPropertiesEx
	{
		public static List<AssemblyPropertiesEx> FromFiles(IEnumerable<string> fileNames)
		{
			var assembliesProperties = new List<AssemblyPropertiesEx>();
			foreach (string fileName in fileNames)
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileName);
				assembliesProperties.Add(
					new AssemblyPropertiesEx
					{
						Name = Path.GetFileNameWithoutExtension(fileName),
						Version = versionInfo.FileVersion,
						Location = fileName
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
