using WELRORA.ImageProcessing;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// These are NOT tracked via <see cref="LastPropertyChangedString"/>
    /// nor shared via <see cref="AutomationWindowViewCopiesToSharedPropertyMappingConfiguration"/>
    /// </summary>
    public static class LatestSettingsForTestAtPosition
    {
        /// <summary>
        /// Copies the settings of the last edited step into static fields so Restore can preset the
        /// next new step. A null entry is ignored.
        /// </summary>
        public static void Remember(Entries.TestAtPositionEntry testAtPositionEntry)
        {
            if (testAtPositionEntry != null)
            {
                LatestSettingsForTestAtPosition.latestClockWise = testAtPositionEntry.ClockWise;
                LatestSettingsForTestAtPosition.latestWireDetectMode = testAtPositionEntry.WireDetectMode;

                LatestSettingsForTestAtPosition.latestSafeZHeight = testAtPositionEntry.SafeZheight;

                LatestSettingsForTestAtPosition.latestDistanceFrom = testAtPositionEntry.DistanceFrom;
                LatestSettingsForTestAtPosition.latestDistanceFromStartPointAsPercentage = testAtPositionEntry.DistanceFromStartPointAsPercentage;

                LatestSettingsForTestAtPosition.latestUseZHeightCorrection = testAtPositionEntry.UseZHeightCorrection;
                LatestSettingsForTestAtPosition.latestRelativZHeightCorrection = testAtPositionEntry.RelativZHeightCorrection;

                LatestSettingsForTestAtPosition.latestPictureMode = testAtPositionEntry.PictureMode;

                //Der Endpunkt hat immer Vorrang zu dem EndpointParent
                //Times.Offset ist im Automaten in "TimedOffsetEntry" und nicht im "TestAtPositionEntry" und deshalb an dieser Stelle nicht vorhanden.
                //Sobald ein evtl. localer Endpunkt im Automaten gesetzt wird, ist der EndpointParent immer null / leer.
                if (testAtPositionEntry.EndPointParentName == null)
                {
                    // Only an endpoint with no parent name is remembered. The same Position object
                    // is stored, so later edits to it also change what Restore hands out.
                    LatestSettingsForTestAtPosition.latestEndPoint = testAtPositionEntry.EndPoint;
                }
                //Wenn Endpunkt Local/Lokal
                else
                {
                    //Leeren Endpunkt "lokal" an Automaten weitergeben
                    LatestSettingsForTestAtPosition.latestEndPoint = new Position();
                }
            }
        }

        /// <summary>
        /// Writes the remembered values onto a new step; a null entry is ignored. Before any
        /// Remember call, the field defaults below are applied.
        /// </summary>
        public static void Restore(Entries.TestAtPositionEntry testAtPositionEntry)
        {
            if (testAtPositionEntry != null)
            {
                testAtPositionEntry.ClockWise = LatestSettingsForTestAtPosition.latestClockWise;
                testAtPositionEntry.WireDetectMode = LatestSettingsForTestAtPosition.latestWireDetectMode;

                testAtPositionEntry.SafeZheight = LatestSettingsForTestAtPosition.latestSafeZHeight;
                testAtPositionEntry.UseZHeightCorrection = LatestSettingsForTestAtPosition.latestUseZHeightCorrection;
                testAtPositionEntry.RelativZHeightCorrection = LatestSettingsForTestAtPosition.latestRelativZHeightCorrection;

                testAtPositionEntry.DistanceFrom = LatestSettingsForTestAtPosition.latestDistanceFrom;
                testAtPositionEntry.DistanceFromStartPointAsPercentage = LatestSettingsForTestAtPosition.latestDistanceFromStartPointAsPercentage;

                testAtPositionEntry.PictureMode = LatestSettingsForTestAtPosition.latestPictureMode;

                //Der Endpunkt hat immer Vorrang zu dem EndpointParent
                //Times.Offset ist im Automaten in "TimedOffsetEntry" und nicht im "TestAtPositionEntry" und deshalb an dieser Stelle nicht vorhanden.
                //Sobald ein evtl. localer Endpunkt im Automaten gesetzt wird, ist der EndpointParent immer null / leer.
                if (testAtPositionEntry.EndPointParentName == null)
                {
                    // The entry receives the stored Position instance itself, shared with every
                    // other step restored from it. With a parent name set, the entry's endpoint is
                    // left alone and the remembered endpoint is replaced by an empty Position.
                    testAtPositionEntry.EndPoint = LatestSettingsForTestAtPosition.latestEndPoint;
                }
                //Wenn Endpunkt Local/Lokal
                else
                {
                    //Leeren Endpunkt "lokal" an View weitergeben
                    LatestSettingsForTestAtPosition.latestEndPoint = new Position();
                }                   
            }
        }

        #region Fields

        #region Wire Check
        /// <summary>
        /// Defaults until the first Remember: clockwise on, all other switches off, all distances
        /// and heights zero. These fields are process-wide and shared by every automation.
        /// </summary>
        private static bool latestClockWise = true;
        private static bool latestWireDetectMode = false;
        /// <summary>
        /// Null until remembered, so an early Restore on a step without a parent name sets its
        /// EndPoint to null.
        /// </summary>
        private static Position latestEndPoint = null;
        private static double latestDistanceFromStartPointAsPercentage = 0.0;
        private static double latestDistanceFrom = 0.0;
        private static double latestSafeZHeight = 0.0;
        private static bool latestUseZHeightCorrection = false;
        private static double latestRelativZHeightCorrection = 0.0;
        #endregion Wire Check

        #region Grab Image
        /// <summary>
        /// With None remembered, Restore sets PictureMode to None on the new step.
        /// </summary>
        private static ENPictureModes latestPictureMode = ENPictureModes.None;
        #endregion Grab Image

        #endregion Fields
    }
}
