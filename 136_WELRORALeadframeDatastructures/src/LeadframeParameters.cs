using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using Newtonsoft.Json;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Recipe of one leadframe (strip) type, lengths in metres: its size, where its elements lie
    /// in a row (measured from the left edge), and the magazine it comes in.
    /// </summary>
    public partial class LeadframeParameters : ILeadframeParameters
    {
        public LeadframeParameters()
        {
            PositionsOfElementsInARow = new List<double>();
        }

        /// <summary>
        /// A copy to edit, so the original stays as it is until the edit is accepted.
        /// </summary>
        public LeadframeParameters(LeadframeParameters other)
        {
            Name = other.Name;
            Description = other.Description;
            LeadframeWidth = other.LeadframeWidth;
            OffsetYAxis = other.OffsetYAxis;
            LeadframeLength = other.LeadframeLength;
            WidthLeadframeHandlingModule = other.WidthLeadframeHandlingModule;
            WidthSingleElement = other.WidthSingleElement;
            UseRollersUp = other.UseRollersUp;
            PositionsOfElementsInARow = new List<double>(other.PositionsOfElementsInARow ?? new List<double>());
            GripperOffset = other.GripperOffset;
            NameAssociatedMagazineParameters = other.NameAssociatedMagazineParameters;
        }

        /// <summary>
        /// The parameters are edited in the tester's own view (it needs the magazine list too), so
        /// they bring no view of their own.
        /// </summary>
        [JsonIgnore]
        public UserControl UserControl => null;

        public string Name { get; set; }
        public string Description { get; set; }
        public double LeadframeWidth { get; set; }
        public double OffsetYAxis { get; set; }
        public double LeadframeLength { get; set; }
        public double WidthLeadframeHandlingModule { get; set; }
        public double WidthSingleElement { get; set; }
        public bool UseRollersUp { get; set; }
        public List<double> PositionsOfElementsInARow { get; set; }
        public double GripperOffset { get; set; }
        public string NameAssociatedMagazineParameters { get; set; }

        /// <summary>
        /// Distance of element index from the leftmost element of the row.
        /// </summary>
        public double CalculateOffsetToLeftMostElementInARow(int index)
        {
            CheckIndex(index);
            return PositionsOfElementsInARow[index] - PositionsOfElementsInARow[0];
        }

        /// <summary>
        /// Stage position to pull the leadframe in to: the mask over the leftmost element.
        /// </summary>
        public double CalculatePullInPosition(double positionRightEdgeLeadframe, double distanceFromSensorToHeartOfMask, bool maskBiggerThanStage, double maskWidth)
        {
            return CalculateStagePositionMiddleOfMaskOverMiddleOfElement(0, positionRightEdgeLeadframe, distanceFromSensorToHeartOfMask, maskBiggerThanStage, maskWidth);
        }

        /// <summary>
        /// Stage position at which the heart of the mask is over the middle of element index, given
        /// the stage position at which the sensor saw the right edge. A point at distance d left
        /// of the right edge comes under the mask when the stage moves d less the distance from
        /// sensor to mask. A mask bigger than the stage is put with its left side on the element's
        /// left side.
        /// </summary>
        public double CalculateStagePositionMiddleOfMaskOverMiddleOfElement(int index, double positionRightEdgeLeadframe, double distanceFromSensorToHeartOfMask, bool maskBiggerThanStage, double maskWidth, bool log = false)
        {
            CheckIndex(index);
            double distanceToRightEdge = maskBiggerThanStage
                ? LeadframeLength - PositionsOfElementsInARow[index] - maskWidth / 2
                : LeadframeLength - PositionsOfElementsInARow[index] - WidthSingleElement / 2;
            double position = positionRightEdgeLeadframe + distanceToRightEdge - distanceFromSensorToHeartOfMask;
            if (log)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "{0}: element {1}: {2:F1} [µm] + {3:F1} [µm] - {4:F1} [µm] = {5:F1} [µm]", Name, index,
                    1e6 * positionRightEdgeLeadframe, 1e6 * distanceToRightEdge, 1e6 * distanceFromSensorToHeartOfMask, 1e6 * position));
            }
            return position;
        }

        private void CheckIndex(int index)
        {
            if (PositionsOfElementsInARow == null || index < 0 || index >= PositionsOfElementsInARow.Count)
            {
                throw new LeadframeParametersException($"Leadframe '{Name}' has no element {index + 1} in a row",
                    ApplicationErrorsLeadframeDataStructureRelated.ElementIndexOutOfRange);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
