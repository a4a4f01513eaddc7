/*
 * Keeps one static snapshot of a test-image-processing entry's settings so they can be carried to
 * another entry: Remember copies an entry's values into private static fields, and Restore writes
 * them back onto a target entry. Before any Remember, Restore applies the field start values
 * below. Most values are copied back unconditionally, but the exposure parameters, image
 * processing program, focus model and stage position are restored only when the snapshot holds a
 * usable value, and otherwise the entry keeps its own. The tool colour and thickness are moved
 * inside TaskServices dispatcher actions rather than inline.
 */
using System.Windows.Media;
using WELRORA.AutoFocus.Models;
using WELRORA.ImageProcessing;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// These are NOT tracked via <see cref="LastPropertyChangedString"/>
    /// nor shared via <see cref="AutomationWindowViewCopiesToSharedPropertyMappingConfiguration"/>
    /// </summary>
    public static class LatestSettingsForTestImageProcessing
    {
        /// <summary>
        /// A null entry is ignored and the snapshot stays as it was. Otherwise every field is
        /// overwritten, the tool fields through the dispatcher action, so only the most recent
        /// entry is kept.
        /// </summary>
        public static void Remember(Entries.TestImageProcessingEntry testImageProcessingEntry)
        {
            if (testImageProcessingEntry != null)
            {
                LatestSettingsForTestImageProcessing._latestClockWise = testImageProcessingEntry.ClockWise;
                LatestSettingsForTestImageProcessing._latestWireDetectMode = testImageProcessingEntry.WireDetectMode;

                //Der Endpunkt hat immer Vorrang zu dem EndpointParent
                //Times.Offset ist im Automaten in "TimedOffsetEntry" und nicht im "TestAtPositionEntry" und deshalb an dieser Stelle nicht vorhanden.
                //Sobald ein evtl. localer Endpunkt im Automaten gesetzt wird, ist der EndpointParent immer null / leer.
                if (testImageProcessingEntry.EndPointParentName == null)
                {
                    LatestSettingsForTestImageProcessing._latestEndPoint = testImageProcessingEntry.EndPoint;
                }
                else
                {
                    //Leeren Endpunkt "lokal" an Automaten weitergeben
                    LatestSettingsForTestImageProcessing._latestEndPoint = new Position();
                }

                LatestSettingsForTestImageProcessing._latestDistanceFromStartPointAsPercentage = testImageProcessingEntry.DistanceFromStartPointAsPercentage;
                LatestSettingsForTestImageProcessing._latestDistanceFrom = testImageProcessingEntry.DistanceFrom;
                // Null values are stored as they are here, and Restore then skips them, so a null
                // never overwrites an entry's exposure parameters, program or focus model.
                LatestSettingsForTestImageProcessing._latestExposureParameters = testImageProcessingEntry.ExposureParameters;
                // StagePosition.Undefined is stored as well, and Restore then leaves the target
                // entry's stage position unchanged.
                LatestSettingsForTestImageProcessing._latestStagePosition = testImageProcessingEntry.StagePosition;
                LatestSettingsForTestImageProcessing._latestSafeZHeight = testImageProcessingEntry.SafeZheight;
                LatestSettingsForTestImageProcessing._latestUseZHeightCorrection = testImageProcessingEntry.UseZHeightCorrection;
                LatestSettingsForTestImageProcessing._latestIgnoreRotation = testImageProcessingEntry.IgnoreRotation;
                LatestSettingsForTestImageProcessing._latestRelativZHeightCorrection = testImageProcessingEntry.RelativZHeightCorrection;
                LatestSettingsForTestImageProcessing._latestWireLength = testImageProcessingEntry.WireLength;
                LatestSettingsForTestImageProcessing._latestImagingProcessing = testImageProcessingEntry.ImageProcessingProgram;
                LatestSettingsForTestImageProcessing._latestAutoFocus = testImageProcessingEntry.AutoFocus;
                LatestSettingsForTestImageProcessing._latestTestQuadrant = testImageProcessingEntry.TestQuadrant;

                LatestSettingsForTestImageProcessing._latestEnableManualCorrection = testImageProcessingEntry.EnableManualCorrection;
                LatestSettingsForTestImageProcessing._latestWaitForExposure = testImageProcessingEntry.WaitForExposure;

                LatestSettingsForTestImageProcessing._latestOffsetX = testImageProcessingEntry.OffsetX;
                LatestSettingsForTestImageProcessing._latestOffsetY = testImageProcessingEntry.OffsetY;
                LatestSettingsForTestImageProcessing._latestOffsetAngle = testImageProcessingEntry.OffsetAngle;
                LatestSettingsForTestImageProcessing._latestFocusFindingModel = testImageProcessingEntry.FocusFindingModel;

                // Taken from ZHeightFromTestPoint and written back to the same property by
                // Restore.
                LatestSettingsForTestImageProcessing._latestZHeight = testImageProcessingEntry.ZHeightFromTestPoint;

                // The tool colour is a WPF brush, which is a DispatcherObject, so both tool values
                // are moved through a TaskServices dispatcher action. Remember uses the queued
                // variant and Restore uses the other one.
                TaskServices.PerformQueueInvokeDispatcherAction(() =>
                {
                    LatestSettingsForTestImageProcessing._latestToolColor = testImageProcessingEntry.ToolColor;
                    LatestSettingsForTestImageProcessing._latestToolThickness = testImageProcessingEntry.ToolThickness;
                });
            }
        }

        /// <summary>
        /// A null entry is ignored. Apart from the end point case below, Restore leaves the
        /// snapshot unchanged, so repeated calls apply the same values to each entry.
        /// </summary>
        public static void Restore(Entries.TestImageProcessingEntry testImageProcessingEntry)
        {
            if (testImageProcessingEntry != null)
            {
                testImageProcessingEntry.ClockWise = LatestSettingsForTestImageProcessing._latestClockWise;
                testImageProcessingEntry.WireDetectMode = LatestSettingsForTestImageProcessing._latestWireDetectMode;

                //Der Endpunkt hat immer Vorrang zu dem EndpointParent
                //Times.Offset ist im Automaten in "TimedOffsetEntry" und nicht im "TestAtPositionEntry" und deshalb an dieser Stelle nicht vorhanden.
                //Sobald ein evtl. localer Endpunkt im Automaten gesetzt wird, ist der EndpointParent immer null / leer.
                if (testImageProcessingEntry.EndPointParentName == null)
                {
                    // Only an entry without a parent name receives the stored end point. For an
                    // entry with a parent name, its EndPoint is not touched and the snapshot's end
                    // point is replaced by an empty Position, which later Restore calls then hand
                    // out.
                    testImageProcessingEntry.EndPoint = LatestSettingsForTestImageProcessing._latestEndPoint;
                }
                else
                {
                    //Leeren Endpunkt "lokal" an View weitergeben
                    LatestSettingsForTestImageProcessing._latestEndPoint = new Position();
                }
                
                // The distances, Z-height settings, rotation flag and wire length below are copied
                // back without any guard, including their 0.0 or false start values.
                testImageProcessingEntry.DistanceFromStartPointAsPercentage = LatestSettingsForTestImageProcessing._latestDistanceFromStartPointAsPercentage;
                testImageProcessingEntry.DistanceFrom = LatestSettingsForTestImageProcessing._latestDistanceFrom;

                // Null, which is also the start value, leaves the entry's own exposure parameters
                // in place.
                if (LatestSettingsForTestImageProcessing._latestExposureParameters != null)
                {
                    testImageProcessingEntry.ExposureParameters = LatestSettingsForTestImageProcessing._latestExposureParameters;
                }

                // Front is the start value, so this guard matters only after Remember has stored
                // Undefined. For example, remembering an entry at Undefined and then restoring
                // onto an entry at Front keeps Front.
                if (LatestSettingsForTestImageProcessing._latestStagePosition != StagePosition.Undefined)
                {
                    testImageProcessingEntry.StagePosition = LatestSettingsForTestImageProcessing._latestStagePosition;
                }

                testImageProcessingEntry.SafeZheight = LatestSettingsForTestImageProcessing._latestSafeZHeight;
                testImageProcessingEntry.UseZHeightCorrection = LatestSettingsForTestImageProcessing._latestUseZHeightCorrection;
                testImageProcessingEntry.IgnoreRotation = LatestSettingsForTestImageProcessing._latestIgnoreRotation;
                testImageProcessingEntry.RelativZHeightCorrection = LatestSettingsForTestImageProcessing._latestRelativZHeightCorrection;
                testImageProcessingEntry.WireLength = LatestSettingsForTestImageProcessing._latestWireLength;

                // The same null guard applies to the image processing program bytes.
                if (LatestSettingsForTestImageProcessing._latestImagingProcessing != null)
                {
                    testImageProcessingEntry.ImageProcessingProgram = LatestSettingsForTestImageProcessing._latestImagingProcessing;
                }
                testImageProcessingEntry.AutoFocus = LatestSettingsForTestImageProcessing._latestAutoFocus;
                testImageProcessingEntry.TestQuadrant = LatestSettingsForTestImageProcessing._latestTestQuadrant;

                testImageProcessingEntry.EnableManualCorrection = LatestSettingsForTestImageProcessing._latestEnableManualCorrection;
                testImageProcessingEntry.WaitForExposure = LatestSettingsForTestImageProcessing._latestWaitForExposure;

                testImageProcessingEntry.OffsetX = LatestSettingsForTestImageProcessing._latestOffsetX;
                testImageProcessingEntry.OffsetY = LatestSettingsForTestImageProcessing._latestOffsetY;
                testImageProcessingEntry.OffsetAngle = LatestSettingsForTestImageProcessing._latestOffsetAngle;
                // The same null guard applies to the focus finding model, whose start value is
                // null.
                if (LatestSettingsForTestImageProcessing._latestFocusFindingModel != null)
                    testImageProcessingEntry.FocusFindingModel =  LatestSettingsForTestImageProcessing._latestFocusFindingModel;
               
                // Restored unconditionally, so a snapshot taken with a zero height sets the entry
                // to 0.0.
                testImageProcessingEntry.ZHeightFromTestPoint = LatestSettingsForTestImageProcessing._latestZHeight;

                TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    testImageProcessingEntry.ToolColor = LatestSettingsForTestImageProcessing._latestToolColor;
                    testImageProcessingEntry.ToolThickness = LatestSettingsForTestImageProcessing._latestToolThickness;
                });
            }
        }

        #region Fields

        #region Wire Check
        /// <summary>
        /// These are the start values Restore uses until the first Remember, for example clockwise
        /// true, quadrant A, manual correction enabled, and an orange tool line of thickness 2.
        /// </summary>
        private static bool _latestClockWise = true;
        private static bool _latestWireDetectMode = false;
        /// <summary>
        /// Null until Remember runs, so a Restore onto an entry without a parent name before then
        /// assigns a null end point.
        /// </summary>
        private static Position _latestEndPoint = null;
        private static double _latestDistanceFromStartPointAsPercentage = 0.0;
        private static double _latestDistanceFrom = 0.0;
        private static byte[] _latestExposureParameters = null;
        private static StagePosition _latestStagePosition = StagePosition.Front;
        private static double _latestSafeZHeight = 0.0;
        private static bool _latestUseZHeightCorrection = false;
        private static bool _latestIgnoreRotation = false;
        private static double _latestRelativZHeightCorrection = 0.0;
        private static double _latestWireLength = 0.0;
        private static byte[] _latestImagingProcessing = null;
        private static bool _latestAutoFocus = false;
        private static ENTestQuadrant _latestTestQuadrant = ENTestQuadrant.A;
        private static bool _latestEnableManualCorrection = true;
        private static int _latestWaitForExposure = 0;
        private static double _latestOffsetX = 0.0;
        private static double _latestOffsetY = 0.0;
        private static double _latestOffsetAngle = 0.0;
        private static FocusFindingModel _latestFocusFindingModel = null;
        private static double _latestZHeight = 0.0;
        private static SolidColorBrush _latestToolColor = Brushes.Orange;
        private static int _latestToolThickness = 2;


        #endregion Wire Check
        #endregion Fields
    }
}
