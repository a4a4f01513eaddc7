/*
 * Moves the stage between the tool position and the camera stage positions, and takes series of
 * pictures through the camera mapped to a stage position. A picture run looks up the camera, moves
 * to the first entry, and then for each entry adds a camera offset to the tool position, moves
 * there with a fly height, focuses and saves the image, before returning to where it started.
 * Every stage change goes through SetStagePosition, which keeps CurrentStagePosition, the XY table
 * map selection, the IsCurrent flags on the machine-specific list and IsAtToolPosition in step.
 * cameraOnMuPositionAssumed picks either the stored Mu-camera offsets or the sensor-specific
 * tool-to-camera offsets, and LastKnownToolOrMuCameraPosition is the shared reference that camera
 * targets are derived from.
 */
using WELRORA.SigmaInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.Calibration;
using WELRORA.CameraService;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.EasyJoysticks;
using WELRORA.LeadframeDatastructures;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : IEquatable<CoreCondorSigma>
    {
        /// <summary>
        /// Runs a picture series through the camera mapped to stagePosition. With a null or empty
        /// list, maxIndex becomes -1 and no picture is taken, but the moves before and after the
        /// loop still run. Pictures cannot be cancelled because every call passes
        /// CancellationToken.None.
        /// </summary>
        public async Task TakePictureAtToolPositionAsync(
            StagePosition stagePosition,
            IList<PositionAndFilename> positionsAndFileNames,
            AutoFocus.Models.FocusFindingModel focusFindingModel,
            double? safezheight = null)
        {
            var camera = CameraFromStagePosition(stagePosition);
            if (camera == null)
            {
                // Throws before any axis moves, so a missing camera mapping leaves the machine
                // where it was.
                throw new NoCameraAssignedException(
                    $"No camera at {stagePosition}");
            }

            // The start position and stage position are captured before the first move so that the
            // cleanup at the end can return to them.
            var startPosition = GetPosition(false, true);
            var rememberCurrentStagePosition = CurrentStagePosition;
            Position firstPosition = positionsAndFileNames?.FirstOrDefault()?.Position;
            // For example, with three entries maxIndex is 2 and the loop visits indices 0, 1 and
            // 2.
            var maxIndex = (positionsAndFileNames?.Count ?? 0) - 1;

            var key = CameraToStagePositionMapping.GetByCamera(
               _cameraToStagePositionMappings,
               camera);
            // When the mapping entry for this camera has ImageMovesWithPAxis set, the P axis is
            // driven to the offset's p instead of keeping the tool's p. If there is no mapping
            // entry, the flag is false.
            var movePToOffset = key != null && key.ImageMovesWithPAxis;

            // Without an explicit safe height, AbsPositionRmuRotationZ is used. The same value
            // serves as the fly height inside the loop and for the Z lift during cleanup.
            var safeZHeightDuringTakePicture = safezheight ?? AbsPositionRmuRotationZ;
            // The stage is only moved to the first entry beforehand if the stage position differs
            // or MoveRequired reports that the first entry is away from the start.
            if (CurrentStagePosition != stagePosition || MoveRequired(firstPosition, startPosition))
            {
                ToStagePosition(firstPosition, stagePosition, safeZHeightDuringTakePicture);
            }

            for (var i = 0; i <= maxIndex; ++i)
            {
                var positionAndFilename =
                  positionsAndFileNames[i];

                Utils.ReportProgress(
                  $"Making picture {1 + i} of {positionsAndFileNames.Count}");

                // The offset is recomputed for every entry because the accurate variant takes the
                // entry's position as input.
                var offsetVector = GetSensorSpecificOffsetFromToolToCameraAccurate(
                  stagePosition,
                  positionAndFilename.Position,
                  true);

                // The first picture passes the entry's own z as the fly height, while later
                // pictures pass the safe Z height, so only moves between pictures go through the
                // safe height.
                if (i == 0)
                {
                    await TakePictureAtGivenToolPositionAsync(
                        positionAndFilename.Filename,
                        camera,
                        positionAndFilename.Position,
                        offsetVector,
                        CancellationToken.None,
                        movePToOffset,
                        positionAndFilename.Position.z,
                        focusFindingModel).ConfigureAwait(false);
                }
                else
                {
                    await TakePictureAtGivenToolPositionAsync(
                        positionAndFilename.Filename,
                        camera,
                        positionAndFilename.Position,
                        offsetVector,
                        CancellationToken.None,
                        movePToOffset,
                        safeZHeightDuringTakePicture,
                        focusFindingModel).ConfigureAwait(false);
                }
            }

            // If the stage position is still the one recorded before the run, the code only lifts
            // Z and returns to the start when the initial move was needed. Otherwise
            // ToStagePosition restores both the recorded stage position and the start position.
            if (CurrentStagePosition == rememberCurrentStagePosition)
            {
                if (MoveRequired(firstPosition, startPosition))
                {
                    // cleanup

                    LinearAxisMoveAbsolute(
                        LinearAxis.Z,
                        safeZHeightDuringTakePicture,
                        maxVelocityUser.z);

                    GotoPosition(
                        startPosition,
                        maxVelocityUser);
                }
            }
            else
            {
                ToStagePosition(
                    startPosition,
                    rememberCurrentStagePosition,
                    safeZHeightDuringTakePicture);
            }

            Utils.ReportProgress("Picture run finished");
        }

        /// <summary>
        /// out parameters are not allowed on async methods, so this overload reads the pixel sizes
        /// synchronously and then returns the main overload's task, which uses the default safe
        /// height. The camera is looked up again inside that call.
        /// </summary>
        public Task TakePictureAtToolPositionAsync(
            StagePosition stagePosition,
            IList<PositionAndFilename> positionsAndFileNames,
            out double pixelWidth,
            out double pixelHeight,
            AutoFocus.Models.FocusFindingModel focusFindingModel)
        {
            var camera = CameraFromStagePosition(stagePosition);
            if (camera == null)
            {
                throw new NoCameraAssignedException(
                    $"No camera at {stagePosition}");
            }

            camera.GetPixelSizes(out pixelWidth, out pixelHeight);
            return TakePictureAtToolPositionAsync(stagePosition, positionsAndFileNames, focusFindingModel);
        }

        /// <summary>
        /// Takes a single picture: it builds the camera target as the tool position plus the
        /// offset, flies there at savezheight, focuses and saves the image to pathName.
        /// </summary>
        private async Task TakePictureAtGivenToolPositionAsync(
          string pathName,
          ICameraServiceUi camera,
          Position toolPosition,
          BaseXYZPVector offsetVector,
          CancellationToken cancellationToken,
          bool movePToOffset,
          double savezheight,
          AutoFocus.Models.FocusFindingModel focusFindingModel)
        {
            // Autofocus is forced when the model carries a focus area or the camera asks for it.
            // Otherwise FindFocusIfConfiguredAsync decides whether to focus.
            var shouldUseAutoFocus = focusFindingModel?.FocusArea != null || camera.GetShouldAutoFocusWhenTakingPictures();

            // For example, a tool x of 10 with an offset x of 2 gives a target x of 12. p is
            // either the offset's p or the tool's p, depending on movePToOffset.
            var position = PositionWithEnabledAxes.CreatePositionWithEnabledAxesForStagePosition(new Position
            {
                x = toolPosition.x + offsetVector.x,
                y = toolPosition.y + offsetVector.y,
                z = toolPosition.z + offsetVector.z,
                p = movePToOffset ? offsetVector.p : toolPosition.p
            });

            // MoveP is only switched on here when P follows the offset. Otherwise it stays as the
            // factory method created it.
            if (movePToOffset)
            {
                position.MoveP = true;
            }

            // The current position is read just before the move and serves as the start reference
            // for the fly-height move.
            var currentPosition = GetPosition(false, true);
            GotoPositionWithFlyHeight(position, currentPosition, savezheight, OptimizeMuWhenMovingToCameraPosition, true, CameraMovesControlXYSimultanously);

            if (shouldUseAutoFocus)
            {
                await FindFocusUnconditionallyAsync(camera, focusFindingModel).ConfigureAwait(false);
            }
            else
            {
                await FindFocusIfConfiguredAsync(camera, focusFindingModel).ConfigureAwait(false);
            }

            // The picture is saved only after focusing has finished, in the camera's default image
            // format.
            await camera.SaveCameraPictureAsync(
                this,
                pathName,
                camera.GetDefaultImageFormat()).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses AbsPositionRmuRotationZ as the fly height.
        /// </summary>
        public void ToStagePosition(StagePosition stagePosition)
        {
            ToStagePosition(stagePosition, AbsPositionRmuRotationZ);
        }

        /// <summary>
        /// Returns the stored offset for each of the four camera stage positions. Any other stage
        /// position gets a newly constructed vector.
        /// </summary>
        private BaseXYZPVector GetOffsetFromMuCameraToCamera(StagePosition stagePositionTo)
        {
            switch (stagePositionTo)
            {
                case StagePosition.CameraLeftLeft:
                    {
                        return OffsetFromMuCameraToCameraLeftLeft;
                    }
                case StagePosition.CameraLeft:
                    {
                        return OffsetFromMuCameraToCameraLeft;
                    }
                case StagePosition.CameraRight:
                    {
                        return OffsetFromMuCameraToCameraRight;
                    }
                case StagePosition.CameraRightRight:
                    {
                        return OffsetFromMuCameraToCameraRightRight;
                    }
                default:
                    {
                        return new BaseXYZPVector();
                    }
            }
        }

        /// <summary>
        /// Setter counterpart of GetOffsetFromMuCameraToCamera. For any stage position other than
        /// the four cameras it throws GenericTesterException without storing anything, and progress
        /// is reported only after a successful store.
        /// </summary>
        private void SetOffsetFromMuCameraToCamera(StagePosition stagePosition, BaseXYZPVector offset)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({stagePosition}, {offset})");
            switch (stagePosition)
            {
                case StagePosition.CameraLeftLeft:
                    {
                        OffsetFromMuCameraToCameraLeftLeft = offset;
                        break;
                    }
                case StagePosition.CameraLeft:
                    {
                        OffsetFromMuCameraToCameraLeft = offset;
                        break;
                    }
                case StagePosition.CameraRight:
                    {
                        OffsetFromMuCameraToCameraRight = offset;
                        break;
                    }
                case StagePosition.CameraRightRight:
                    {
                        OffsetFromMuCameraToCameraRightRight = offset;
                        break;
                    }
                default:
                    {
                        throw new GenericTesterException(
                            $"Sensor offset from Mu camera position to '{CustomEnumTypeConverter<StagePosition>.GetDescription(stagePosition)}' could not be stored. Invalid StagePosition.",
                            TesterApplicationErrors.UnableToChangeStagePosition);
                    }
            }

            Utils.ReportProgress($"Offset from Mu camera position to '{CustomEnumTypeConverter<StagePosition>.GetDescription(stagePosition)}' has been stored");
        }

        /// <summary>
        /// Camera-to-camera move used when multiple XY table map values are in use. The new XYZ is
        /// current + to − from; for example, a current x of 100 with a from x of 5 and a to x of -5
        /// gives 90. The new p is taken directly from the target offset rather than being shifted.
        /// </summary>
        private void ToStagePositionCameraFromOtherStagePositionCamera(
            StagePosition stagePositionFrom,
            StagePosition stagePositionTo,
            double flyHeight)
        {
            var offsetVectorApplicableToFrom =
              cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(stagePositionFrom) : GetSensorSpecificOffsetFromToolToCamera(stagePositionFrom);

            var offsetVectorApplicableToTo =
              cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(stagePositionTo) : GetSensorSpecificOffsetFromToolToCamera(stagePositionTo);

            // The position is read before the table map is switched, and the target is computed
            // from that reading.
            var currentPosition = GetPosition(true, false);
            var newPosition = new PositionWithEnabledAxes
            {
                x = currentPosition.x + offsetVectorApplicableToTo.x - offsetVectorApplicableToFrom.x,
                y = currentPosition.y + offsetVectorApplicableToTo.y - offsetVectorApplicableToFrom.y,
                z = currentPosition.z + offsetVectorApplicableToTo.z - offsetVectorApplicableToFrom.z,
                p = offsetVectorApplicableToTo.p,
                MoveX = true,
                MoveY = true,
                MoveZ = true,
                MoveP = true
            };

            // After switching the table map to the target stage position, currentPosition is
            // replaced by the position this call returns and serves as the start of the fly-height
            // move. newPosition is not recomputed.
            currentPosition = SendCommandMotionEnableXYTableMapExGetNewPosition(
                true,
                stagePositionTo);

            // All IsCurrent flags are cleared first; SetStagePosition inside the next call then
            // marks the new stage position.
            ClearCurrentCameraPosition(MachineSpecificStagePositionsWithCamera);
            SetStagePositionRestoreOnError(
                stagePositionTo,
                () => GotoPositionWithFlyHeight(newPosition, currentPosition, flyHeight, OptimizeMuWhenMovingToCameraPosition, true, CameraMovesControlXYSimultanously));

            Utils.ReportProgress($"Current stage position = '{CustomEnumTypeConverter<StagePosition>.GetDescription(CurrentStagePosition)}'");
        }

        /// <summary>
        /// Camera-to-camera move without multiple table map values. The from offset is evaluated at
        /// the current camera position, the tool position is rebuilt by subtracting it, and the to
        /// offset is evaluated at that tool position because the accurate offsets depend on
        /// position.
        /// </summary>
        private void ToStagePositionCameraFromOtherStagePositionCameraWithoutMultipleXYTableMapValues(
            StagePosition stagePositionFrom,
            StagePosition stagePositionTo,
            double flyHeight)
        {
            var currentPosition = GetPosition(true, true);
            var offsetVectorApplicableToFrom =
               cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(stagePositionFrom)
                                        : GetSensorSpecificOffsetFromToolToCameraAccurate(
                                              stagePositionFrom,
                                              currentPosition,
                                              false);
            // The tool position is the current position minus the from offset on all four axes, p
            // included.
            var toolPosition = new Position
            {
                x = currentPosition.x - offsetVectorApplicableToFrom.x,
                y = currentPosition.y - offsetVectorApplicableToFrom.y,
                z = currentPosition.z - offsetVectorApplicableToFrom.z,
                p = currentPosition.p - offsetVectorApplicableToFrom.p
            };
            var offsetVectorApplicableToTo =
                cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(stagePositionTo)
                                          : GetSensorSpecificOffsetFromToolToCameraAccurate(
                                              stagePositionTo,
                                              toolPosition,
                                              true);
            var newPosition = new PositionWithEnabledAxes
            {
                x = currentPosition.x + offsetVectorApplicableToTo.x - offsetVectorApplicableToFrom.x,
                y = currentPosition.y + offsetVectorApplicableToTo.y - offsetVectorApplicableToFrom.y,
                z = currentPosition.z + offsetVectorApplicableToTo.z - offsetVectorApplicableToFrom.z,
                p = offsetVectorApplicableToTo.p,
                MoveX = true,
                MoveY = true,
                MoveZ = true,
                MoveP = true
            };

            ClearCurrentCameraPosition(MachineSpecificStagePositionsWithCamera);
            // If the move throws, SetStagePositionRestoreOnError puts the previous stage position
            // back before rethrowing.
            SetStagePositionRestoreOnError(
                stagePositionTo,
                () => GotoPositionWithFlyHeight(newPosition, currentPosition, flyHeight, OptimizeMuWhenMovingToCameraPosition, true,
                    CameraMovesControlXYSimultanously));

            Utils.ReportProgress(
              "Current stage position = '" +
              CustomEnumTypeConverter<StagePosition>.GetDescription(CurrentStagePosition) +
              "'");
        }

        /// <summary>
        /// Re-aligns only the four camera positions, and only once a last known tool or Mu-camera
        /// position exists. X and Y are left out of the move. z becomes the last known z plus the
        /// offset z (for example, 0.01 + 0.002 = 0.012), and p becomes the offset p.
        /// </summary>
        private void TryReAligningStagePosition(StagePosition stagePositionTo, double flyHeight)
        {
            if (stagePositionTo == StagePosition.CameraLeft || stagePositionTo == StagePosition.CameraLeftLeft || stagePositionTo == StagePosition.CameraRight || stagePositionTo == StagePosition.CameraRightRight)
            {
                if (!(LastKnownToolOrMuCameraPosition is null))
                {
                    var currentPosition = GetPosition(true, true);

                    var offsetVectorApplicableToTo = cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(stagePositionTo) : GetSensorSpecificOffsetFromToolToCameraAccurate(
                                      stagePositionTo,
                                      LastKnownToolOrMuCameraPosition,
                                      true);

                    var newPosition = new PositionWithEnabledAxes(currentPosition)
                    {
                        z = LastKnownToolOrMuCameraPosition.z + offsetVectorApplicableToTo.z,
                        p = offsetVectorApplicableToTo.p,
                        MoveX = false,
                        MoveY = false
                    };

                    GotoPositionWithFlyHeight(newPosition, currentPosition, flyHeight, OptimizeMuWhenMovingToCameraPosition, true, CameraMovesControlXYSimultanously);
                    Utils.ReportProgress(
                        $"re-allign current stage position: '{CustomEnumTypeConverter<StagePosition>.GetDescription(CurrentStagePosition)}' to '{newPosition.ToString()}'");
                }

            }
        }

        /// <summary>
        /// Main stage-change dispatcher. The trace shows flyHeight multiplied by 1,000,000 and
        /// labelled µm, so 0.005 prints as 5000.
        /// </summary>
        public void ToStagePosition(StagePosition stagePosition, double flyHeight)
        {
            Trace.WriteLine(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}({1}, {2}: {3:F0} [µm])",
                    Utils45.GetNameOfCallingFunction(),
                    stagePosition,
                    "flyHeight",
                    1000000 * flyHeight));

            // Requesting the current stage position again does not change stage; it only re-aligns
            // Z and P.
            if (CurrentStagePosition == stagePosition)
            {
                Trace.WriteLine("Already there");
                TryReAligningStagePosition(stagePosition, flyHeight);
                return;
            }

            Trace.WriteLine($"Moving from '{CurrentStagePosition}' to '{stagePosition}'");
            // When both the current and the target position pass ToolToCameraOffsetApplicable, the
            // move goes camera to camera directly. Which variant is used depends on
            // UseMultipleXYTableMapValues.
            if (ToolToCameraOffsetApplicable(CurrentStagePosition) && ToolToCameraOffsetApplicable(stagePosition))
            {
                if (UseMultipleXYTableMapValues)
                {
                    ToStagePositionCameraFromOtherStagePositionCamera(CurrentStagePosition, stagePosition, flyHeight);
                }
                else
                {
                    ToStagePositionCameraFromOtherStagePositionCameraWithoutMultipleXYTableMapValues(CurrentStagePosition, stagePosition,
                        flyHeight);
                }

                return;
            }

            // With sensor-specific offsets, a current position that fails
            // ToolToCameraOffsetApplicable is first recorded as ToolPosition. The actual position
            // is then stored as the last known tool position and becomes the base for the move.
            if (!cameraOnMuPositionAssumed)
            {
                if (!ToolToCameraOffsetApplicable(CurrentStagePosition))
                {
                    SetStagePosition(StagePosition.ToolPosition);
                }

                if (CurrentStagePosition == StagePosition.ToolPosition)
                {
                    LastKnownToolOrMuCameraPosition = GetPosition(true, true);
                }

                ToStagePosition(LastKnownToolOrMuCameraPosition, stagePosition, flyHeight);
                return;
            }

            // With Mu offsets, the current position replaces LastKnownToolOrMuCameraPosition only
            // at ToolPosition or ReferenceFiducial. From any other stage position, the previously
            // stored value is used.
            var currentPosition = GetPosition(true, true);
            if (CurrentStagePosition == StagePosition.ToolPosition || CurrentStagePosition == StagePosition.ReferenceFiducial)
            {
                LastKnownToolOrMuCameraPosition = currentPosition;
            }

            ToStagePosition(LastKnownToolOrMuCameraPosition, stagePosition, flyHeight);
        }


        /// <summary>
        /// Returns from a camera stage position to the matching tool position by subtracting that
        /// camera's offset. applyReverseOfset decides whether p is shifted back too or kept as it
        /// is.
        /// </summary>
        public void MoveFromCameraToRelativeToolPosition(bool applyReverseOfset)
        {
            var currentStagePosition = CurrentStagePosition;
            Utils.ReportProgress($"Move from stage position = {currentStagePosition} to relative tool position");

            bool optimizeForCameraPosition;
            // Camera-position optimisation is turned off exactly when
            // ExplicitMoveToStagePositionRequiredWhenInToolPosition holds for the current stage
            // position.
            if (ExplicitMoveToStagePositionRequiredWhenInToolPosition(currentStagePosition))
            {
                optimizeForCameraPosition = false;
            }
            else
            {
                optimizeForCameraPosition = true;
            }

            // At ReferenceFiducial, MeasurementToolPosition or ToolPosition there is nothing to
            // undo, so the method returns without moving.
            switch (currentStagePosition)
            {
                case StagePosition.ReferenceFiducial:
                case StagePosition.MeasurementToolPosition:
                case StagePosition.ToolPosition:
                    return;
                default:
                    break;
            }

            var currentPosition = GetPosition(true, true);
            var offsetVectorApplicableToCurrentStagePosition =
                cameraOnMuPositionAssumed ? GetOffsetFromMuCameraToCamera(currentStagePosition)
                                          : GetSensorSpecificOffsetFromToolToCameraAccurate(
                                              currentStagePosition,
                                              currentPosition,
                                              false);


            // The tool position starts with x, y and z shifted back; p is filled in afterwards
            // depending on applyReverseOfset.
            var toolPosition = new PositionWithEnabledAxes(new Position()
            {
                x = currentPosition.x - offsetVectorApplicableToCurrentStagePosition.x,
                y = currentPosition.y - offsetVectorApplicableToCurrentStagePosition.y,
                z = currentPosition.z - offsetVectorApplicableToCurrentStagePosition.z
            }) { };

            if (applyReverseOfset)
            {
                toolPosition.p = currentPosition.p - offsetVectorApplicableToCurrentStagePosition.p;
            }
            else
            {
                toolPosition.p = currentPosition.p;
            }

            var toStagePositionAfterwards = StagePosition.ToolPosition;
            // The table map is switched only when both EnableXYTableMap and
            // UseMultipleXYTableMapValues are set. In that case the position this call returns
            // becomes the start of the move.
            if (EnableXYTableMap && UseMultipleXYTableMapValues)
            {
                currentPosition = SendCommandMotionEnableXYTableMapExGetNewPosition(
                    true,
                    toStagePositionAfterwards);
            }

            ClearCurrentCameraPosition(MachineSpecificStagePositionsWithCamera);
            // The stage is marked as ToolPosition before the move and restored if the move throws.
            // The fly height is AbsPositionRmuRotationZ.
            SetStagePositionRestoreOnError(
                toStagePositionAfterwards,
                () => GotoPositionWithFlyHeight(
                    toolPosition, currentPosition, AbsPositionRmuRotationZ, OptimizeMuWhenMovingToCameraPosition, optimizeForCameraPosition, CameraMovesControlXYSimultanously));

            Utils.ReportProgress($"Current stage position = '{CustomEnumTypeConverter<StagePosition>.GetDescription(CurrentStagePosition)}'");
        }

        /// <summary>
        /// Resolves the camera in two steps: the mapping yields a serial number, and the camera is
        /// then selected by that serial number. Callers in this file treat a null result as no
        /// camera assigned.
        /// </summary>
        public ICameraServiceUi CameraFromStagePosition(StagePosition stagePosition)
        {
            var serialNumber = CameraToStagePositionMapping.CameraSerialNumberFromStagePosition(
              _cameraToStagePositionMappings,
              stagePosition);

            return SelectCameraBySerialNumber(serialNumber);
        }

        /// <summary>
        /// CurrentStagePosition must be set first because EvaluateCurrentCameraPosition reads it.
        /// IsAtToolPosition is true only for MeasurementToolPosition and ToolPosition, and only in
        /// that case is SwitchToVirtualPAxis(false) called.
        /// </summary>
        public void SetStagePosition(StagePosition stagePosition)
        {
            CurrentStagePosition = stagePosition;

            if (EnableXYTableMap && UseMultipleXYTableMapValues)
            {
                SendCommandMotionEnableXYTableMapEx(
                  true,
                  stagePosition);
            }

            EvaluateCurrentCameraPosition();

            IsAtToolPosition =
              CurrentStagePosition == StagePosition.MeasurementToolPosition ||
              CurrentStagePosition == StagePosition.ToolPosition;

            if (IsAtToolPosition)
            {
                SwitchToVirtualPAxis(false);
            }
        }

        /// <summary>
        /// The new stage position is in place while the action runs. If the action throws, the old
        /// position is set again through SetStagePosition, which also updates the table map and
        /// flags, and `throw;` rethrows the exception with its original stack trace.
        /// </summary>
        public void SetStagePositionRestoreOnError(StagePosition stagePosition, Action action)
        {
            var oldPosition = CurrentStagePosition;
            SetStagePosition(stagePosition);

            try
            {
                action();
            }
            catch (Exception)
            {
                Trace.WriteLine(
                    $"{Utils45.GetNameOfCallingFunction()}; exception occured. Restoring stage position {oldPosition}.");

                SetStagePosition(oldPosition);
                throw;
            }
        }

        /// <summary>
        /// Stores the choice and updates the ThisStagePositionDefaultForMakingPictures flags in the
        /// machine-specific list.
        /// </summary>
        public void SetStagePositionForPicturesAfterMeasurement(StagePosition stagePosition)
        {
            StagePositionForPicturesAfterMeasurement = stagePosition;
            EvaluateStagePositionForPicturesAfterMeasurement(
                MachineSpecificStagePositionsWithCamera,
                stagePosition);
        }

        private bool CameraFocusableWithWithZAxis(ICameraServiceUi camera)
        {
            return CameraToStagePositionMapping.CameraFocusableWithWithZAxis(
              _cameraToStagePositionMappings,
              camera);
        }



        /// <summary>
        /// If no entry matches the current stage position, the ToolPosition entry is marked
        /// instead. If that does not match either, all IsCurrent flags remain cleared.
        /// </summary>
        private void EvaluateCurrentCameraPosition()
        {
            if (!EvaluateCurrentCameraPosition(
                MachineSpecificStagePositionsWithCamera,
                CurrentStagePosition))
            {
                EvaluateCurrentCameraPosition(
                    MachineSpecificStagePositionsWithCamera,
                    StagePosition.ToolPosition);
            }
        }

        /// <summary>
        /// Clears every flag and then marks only the first entry that matches, so with duplicates
        /// just one is marked. Returns false for a null list or when there is no match.
        /// </summary>
        private static bool EvaluateCurrentCameraPosition(
            IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera,
            StagePosition stagePosition)
        {
            if (machineSpecificStagePositionsWithCamera == null) return false;

            ClearCurrentCameraPosition(machineSpecificStagePositionsWithCamera);
            foreach (var machineSpecificStagePositionWithCamera
                in machineSpecificStagePositionsWithCamera)
            {
                if (machineSpecificStagePositionWithCamera.StagePosition == stagePosition)
                {
                    machineSpecificStagePositionWithCamera.ThisStagePositionIsCurrent = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null list is ignored.
        /// </summary>
        private static void ClearCurrentCameraPosition(
            IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera)
        {
            if (machineSpecificStagePositionsWithCamera == null) return;

            foreach (var machineSpecificStagePositionWithCamera
                in machineSpecificStagePositionsWithCamera)
            {
                machineSpecificStagePositionWithCamera.ThisStagePositionIsCurrent = false;
            }
        }

        private void EvaluateStagePositionForPicturesAfterMeasurement()
        {
            EvaluateStagePositionForPicturesAfterMeasurement(
                MachineSpecificStagePositionsWithCamera,
                StagePositionForPicturesAfterMeasurement);
        }

        /// <summary>
        /// Unlike the current-position flag, every entry that matches is marked as the picture
        /// default and all others are reset, so duplicate entries are all marked.
        /// </summary>
        private static void EvaluateStagePositionForPicturesAfterMeasurement(
            IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera,
            StagePosition stagePosition)
        {
            if (machineSpecificStagePositionsWithCamera == null) return;

            foreach (var machineSpecificStagePositionWithCamera
                in machineSpecificStagePositionsWithCamera)
            {
                if (machineSpecificStagePositionWithCamera.StagePosition == stagePosition)
                {
                    machineSpecificStagePositionWithCamera.ThisStagePositionDefaultForMakingPictures = true;
                }
                else
                {
                    machineSpecificStagePositionWithCamera.ThisStagePositionDefaultForMakingPictures = false;
                }
            }
        }

        /// <summary>
        /// Passes true as the second argument to the three-argument overload.
        /// </summary>
        public Task FindFocusIfConfiguredAsync(ICameraServiceUi camera, AutoFocus.Models.FocusFindingModel focusFindingModel)
        {
            return FindFocusIfConfiguredAsync(camera, true, focusFindingModel);
        }
    }
}
