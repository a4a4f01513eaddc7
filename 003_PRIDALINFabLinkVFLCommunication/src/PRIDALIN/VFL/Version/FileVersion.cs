/*
 * Keeps build and version identifiers as string constants; the combined ones repeat their parts.
 */
namespace PRIDALIN.VFL.Version
{
	internal static class FileVersion
	{
		internal const string BuildName = "FL 6.1_20221104.2";
		internal const string Changeset = "70971";
		internal const string ProductName = "FabLink® 6.1.024.0";
		internal const string Major = "6.1";
		internal const string Minor = "024";
		internal const string HotFix = "0";
		/// <summary>
		/// Major, Minor and HotFix joined by dots; ProductVersionString likewise is BuildName and
		/// Changeset, so edit parts together.
		/// </summary>
		internal const string FullSemanticVersionNumber = "6.1.024.0";
		internal const string ProductVersionString = "FL 6.1_20221104.2 70971";
		internal const string RuntimeInfo = "";
	}
}
