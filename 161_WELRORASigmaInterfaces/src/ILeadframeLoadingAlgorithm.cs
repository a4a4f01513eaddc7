/*
 * Steps for handling a leadframe: load from a magazine slot, unload, detect the leadframe's right
 * edge, and move the mask over an element by index. It also moves an index to a target position
 * and prepares the equipment for a named leadframe. Several methods have a full overload that
 * takes parameter sets and a short one that takes only an index or a token.
 */
using System.Threading;
using WELRORA.NuGet.MainExceptionHandler.Helper;

namespace WELRORA.SigmaInterfaces
{
    public interface ILeadframeLoadingAlgorithm
    {
        bool LeadframeLoaded { get; }

        /// <summary>
        /// Returns a string and is marked to skip exception-handling interception; stripIdRequired
        /// and the slot number are passed in with all three parameter sets.
        /// </summary>
        [SkipExceptionHandlingInterception]
        string Load(int slotNr, ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes,
            bool stripIdRequired, CancellationToken cancellationToken);
        /// <summary>
        /// Reports its outcome as a bool.
        /// </summary>
        bool Unload(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken);
        void MoveMaskOverElementWithIndex(double positionRightEdgeLeadframe, int index, ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken);
        /// <summary>
        /// Short overload with no right-edge position and no parameter sets, only the element
        /// index.
        /// </summary>
        void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the detected right-edge position; skipUnclamping defaults to false.
        /// </summary>
        double DetectPositionOfRightEdgeOfLeadframe(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken, bool skipUnclamping = false);
        double DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken);
        /// <summary>
        /// shouldFeedCarrier is required, and workHolderNeedsToBeAdjusted defaults to false.
        /// </summary>
        void PrepareEquipmentForLeadframe(string nameLeadFrame, bool shouldFeedCarrier, bool workHolderNeedsToBeAdjusted = false);

        /// <summary>
        /// Takes the target X position for index 0 and the element index to move.
        /// </summary>
        void MoveIndexToTargetPosition(double targetXPosForIndex0, int index, CancellationToken cancellationToken);
    }
}
