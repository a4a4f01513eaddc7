/*
 * A named leadframe setup: sizes, Y offset, gripper offset, element positions in a row, roller
 * choice and the linked magazine parameters name. It also calculates stage positions for placing
 * the mask over elements.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace WELRORA.SigmaInterfaces
{
    public interface ILeadframeParameters
    {
        UserControl UserControl { get; }
        string Name { get; }
        string Description { get; }
        double LeadframeWidth { get; }
        double OffsetYAxis { get; }
        double LeadframeLength { get; }
        double WidthLeadframeHandlingModule { get; }
        double WidthSingleElement { get; }
        bool UseRollersUp { get; }
        List<double> PositionsOfElementsInARow { get; }
        double CalculateOffsetToLeftMostElementInARow(int index);
        /// <summary>
        /// Both position calculations take the current right-edge position, the distance from the
        /// sensor to HeartOfMask, whether the mask is bigger than the stage, and the mask width.
        /// </summary>
        double CalculatePullInPosition(double positionRightEdgeLeadframe, double distanceFromSensorToHeartOfMask, bool maskBiggerThanStage, double maskWidth);
        /// <summary>
        /// The index selects the element, and log defaults to false.
        /// </summary>
        double CalculateStagePositionMiddleOfMaskOverMiddleOfElement(int index, double positionRightEdgeLeadframe, double distanceFromSensorToHeartOfMask, bool maskBiggerThanStage, double maskWidth, bool log = false);
        double GripperOffset { get; }
        string NameAssociatedMagazineParameters { get; }
    }
}
