/*
 * Gives ParametersForHandlingLeadframes its constructors and the view that edits it. The copy
 * constructor takes each of the twenty stored settings one by one. All of them are doubles or
 * bools, so the copy shares nothing with the original. UserControl builds a new
 * UserControlParametersForHandlingLeadframes bound to this object each time it is read.
 */
using System.Windows.Controls;
using Newtonsoft.Json;

namespace WELRORA.LeadframeDatastructures
{
    public partial class ParametersForHandlingLeadframes
    {
        /// <summary>
        /// Leaves every setting at 0 or false; GetDefault starts from this constructor and the JSON
        /// reader uses it before filling in the values.
        /// </summary>
        public ParametersForHandlingLeadframes()
        {
        }

        /// <summary>
        /// A copy to edit, so the original stays as it is until the edit is accepted.
        /// </summary>
        public ParametersForHandlingLeadframes(ParametersForHandlingLeadframes other)
        {
            // A property added to the class and not listed here would come out as 0 or false in
            // the edited copy.
            WidthBasePlate = other.WidthBasePlate;
            OffsetEncoderToHeartOfMask = other.OffsetEncoderToHeartOfMask;
            XPositionLeftSideLeadframeAfterLoading = other.XPositionLeftSideLeadframeAfterLoading;
            DistanceFromSensorToHeartOfMask = other.DistanceFromSensorToHeartOfMask;
            MaskWidth = other.MaskWidth;
            DistanceToMoveToTheRightBeforePushing = other.DistanceToMoveToTheRightBeforePushing;
            WaitTimeBetweenLoadingLeadframeAndEdgeDetection = other.WaitTimeBetweenLoadingLeadframeAndEdgeDetection;
            MovingSpeedWithLeadframeInGrippers = other.MovingSpeedWithLeadframeInGrippers;
            PushSpeedToBelt = other.PushSpeedToBelt;
            SearchLeadFrameSlowSpeed = other.SearchLeadFrameSlowSpeed;
            SearchLeadFrameFastSpeed = other.SearchLeadFrameFastSpeed;
            MaxDistanceMoveLeft = other.MaxDistanceMoveLeft;
            PushLeadframeBackMargin1 = other.PushLeadframeBackMargin1;
            PushLeadframeBackMargin2 = other.PushLeadframeBackMargin2;
            SensorDetectionWidthMargin = other.SensorDetectionWidthMargin;
            MarginWhenPullingLeadframeIn = other.MarginWhenPullingLeadframeIn;
            MaskBiggerThanStage = other.MaskBiggerThanStage;
            TwoGrippers = other.TwoGrippers;
            PushLeadframeIntoLoaderWithoutGripping = other.PushLeadframeIntoLoaderWithoutGripping;
            ExecuteLeadframeDetectSensorCheck = other.ExecuteLeadframeDetectSensorCheck;
        }

        /// <summary>
        /// The view that edits these parameters.
        /// </summary>
        [JsonIgnore]
        public UserControl UserControl => new UserControlParametersForHandlingLeadframes { DataContext = this };
    }
}
