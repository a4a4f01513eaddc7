namespace PRIDALIN.Core.Version
{
    /// <summary>
    /// Same class name as in PRIDALIN.Core.Properties, but a different namespace, so references must
    /// name the namespace to tell them apart.
    /// </summary>
    internal static class FileVersion
    {
        internal const string PRIDALINBuildName = "PRIDALINLibs_20200320.1";
        internal const string PRIDALINChangeset = "C59556";
    }
}
