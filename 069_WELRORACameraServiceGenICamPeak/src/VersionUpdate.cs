/*
 * Holds fixed version strings for the common and GenICam Peak parts, exposed through a shared
 * instance.
 */
namespace WELRORA.CameraService.GenICam.Peak
{
    internal class VersionUpdate
    {
        #region Singleton

        private static VersionUpdate _instance = null;

        /// <summary>
        /// Created on first read, then reused.
        /// </summary>
        public static VersionUpdate Instance => _instance ?? (_instance = new VersionUpdate());

        #endregion

        public VersionUpdate()
        {
            this.CommonVersion = "5.17.26194.1";
            this.GenICamPeakVersion = "5.17.26194.1";
        }
        public string CommonVersion { get; }
        public string GenICamPeakVersion { get; }
    }
}
