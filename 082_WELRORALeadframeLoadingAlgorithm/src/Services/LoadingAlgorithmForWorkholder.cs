using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.CoreCondorSigma;
using WELRORA.LeadframeLoadingAlgorithmService.Services;
using WELRORA.MoveApi;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    internal class LoadingAlgorithmForWorkholder : LoadingAlgorithmTemplate
    {
        /// <summary>
        /// For some types of leadframe loaders preparing for loading could require some additional steps.
        /// After calling this function the query commands for magazine and leadframe positioning can be used (like 
        /// <see cref="LeadframeLoaderUtility.GetTransferPositionFLM"/> and <see cref="LeadframeLoaderUtility.GetSlotInFrontOfTransferPositionFLM"/>
        /// This method already attaches the leadframe loader.
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="cancellationToken"></param>
        public override void PrepareForLoading(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            // Checks the loader state for loading. A cancellation after that check still aborts
            // before any motion.
            LeadframeLoader.CheckStateForLoadingOrUnloading(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();           
        }

        /// <summary>
        /// Move the carrier below the transfer height, if needed.
        /// This method already attaches the LeadframeLoader
        /// This method may throw <see cref="OperationCanceledException"/>
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="cancellationToken"></param>
        public override void MoveToLoadPosition(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            MoveToLoadUnloadPosition(leadframeParameters.OffsetYAxis, cancellationToken);
        }

        /// <summary>
        /// This method should bring the leadframe from the slot at the provided transfer height in workholder at which is is ready to be pulled.
        /// This method should also <see cref="LeadframeLoaderUtility.ScanStripId"/> and <see cref="LeadframeLoaderUtility.ReportStripLoadedToERP"/>.
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="magazineParameters"></param>
        /// <param name="parametersForHandlingLeadframes"></param>
        /// <param name="slotNr"></param>
        /// <param name="stripIdRequired"></param>
        /// <param name="stripId"></param>
        /// <param name="cancellationToken"></param>
        public override void LoadLeadframeToWorkholder(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters,
            IParametersForHandlingLeadframes parametersForHandlingLeadframes,int slotNr, bool stripIdRequired, ref string stripId, CancellationToken cancellationToken)
        {
            UnclampLeadframeFromWorkholder(cancellationToken);

            TransferLeadframeFromLoaderToWorkholder(leadframeParameters, magazineParameters, slotNr, cancellationToken);

            LogAlgorithmStep("detect right edge of leadframe", nameof(LoadLeadframeToWorkholder));
            // skipUnclamping is true because the workholder was already unclamped at the start of
            // this method, so the fixed unclamp delay is not paid twice.
            Positions.PositionRightEdgeLeadframeAfterLoading = DetectPositionOfRightEdgeOfLeadframe(leadframeParameters, parametersForHandlingLeadframes, cancellationToken, skipUnclamping: true);
            // Seeds the last known edge so that CalculatePositionData works from the edge found
            // right after loading.
            Positions.LastPositionRightEdgeLeadframe = Positions.PositionRightEdgeLeadframeAfterLoading;

            CalculatePositionData(leadframeParameters, parametersForHandlingLeadframes);
            LogPositions(leadframeParameters);

            // Runs before the pull-in and reads ScannedBarcode left by the scan started during the
            // transfer. ScanBarcode later stops the scanner, so this call must stay before it.
            CheckSubstrateIdValidation(slotNr, stripIdRequired);

            CheckPullInData();

            PerformLeadframePullInProcedure(leadframeParameters, parametersForHandlingLeadframes, cancellationToken);

            ScanBarcode(slotNr, stripIdRequired, ref stripId);

            WaitForStabilization(parametersForHandlingLeadframes, cancellationToken);

            LogAlgorithmStep("detect right edge of leadframe again, to check whether it has really moved", nameof(LoadLeadframeToWorkholder));
            // This second detection overwrites the last edge position. CheckIfPullInSuccessful
            // compares it against the position after loading.
            Positions.LastPositionRightEdgeLeadframe = DetectPositionOfRightEdgeOfLeadframe(leadframeParameters, parametersForHandlingLeadframes, cancellationToken, skipUnclamping: false);

            CheckIfPullInSuccessful();

            Utils.ReportProgress($"Leadframe from slot {slotNr} loaded");

            // Index 0 is the leftmost element, shown to the operator as nr 1.
            MoveMaskOverElementWithIndex(Positions.LastPositionRightEdgeLeadframe, 0, leadframeParameters, parametersForHandlingLeadframes, cancellationToken);
        }

        protected virtual void CheckIfPullInSuccessful()
        {
            // The leadframe counts as pulled in only if the newly detected edge is nearer the
            // expected end position than the start position. For example, with an edge after
            // loading of 100.0 mm and a pull-in of 20.0 mm the target is 120.0 mm. A measured edge
            // at 105.0 mm gives 5.0 < 15.0, which throws. A measured edge at 118.0 mm gives 18.0
            // vs 2.0, which passes.
            if (Math.Abs(Positions.LastPositionRightEdgeLeadframe - Positions.PositionRightEdgeLeadframeAfterLoading) <
                Math.Abs(Positions.LastPositionRightEdgeLeadframe - (Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance)))
            {
                // the leadframe does not seem to have moved
                throw new FailedToPullInLeadframeException();
            }
            else if (!WorkholderForLeadframes.LeadframeDetected)
            {
                new LeadframeLoaderException("No lead frame detected. Cannot continue moving the mask over the left most index.", ApplicationErrors.LeadframeExpected);
            }
        }

        protected virtual void CheckSubstrateIdValidation(int slotNr, bool stripIdRequired)
        {
            if (SecsGemUsingFablink != null && stripIdRequired && RemotelyControllableBondTester.OnlineRemote)
            {
                string substrateId = BarcodeScanner.ScannedBarcode;
                Utils.ReportProgress("Read substrate id with leadframe loader's barcode scanner. Substrate id : " + substrateId + " !");

                // Blocks this thread until the host answers. CancellationToken.None means the
                // caller's token cannot abort the exchange. An invalid id stops loading before the
                // leadframe is moved any further.
                bool isValid = SecsGemUsingFablink.SubstrateIdReadAsync(substrateId, slotNr, CancellationToken.None).GetAwaiter().GetResult();
                if (!isValid)
                {
                    throw new Exception("Substrate id could not read correctly!");
                }

                // The host is told the substrate leaves the carrier only after its id was
                // accepted.
                bool isCompleted = SecsGemUsingFablink.SubstrateMovesFromCarrierToEquipmentAsync(CancellationToken.None).GetAwaiter().GetResult();
                if (!isCompleted)
                {
                    throw new Exception("An error occurred while changing the substrate state !");
                }
            }
        }

        protected virtual void WaitForStabilization(IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            // A zero or negative wait time skips the wait, but a cancellation is still honoured
            // below.
            if (parametersForHandlingLeadframes.WaitTimeBetweenLoadingLeadframeAndEdgeDetection > 0)
            {
                Utils.Wait("Wait for stabilization of warped leadframes", TimeSpan.FromSeconds(parametersForHandlingLeadframes.WaitTimeBetweenLoadingLeadframeAndEdgeDetection), cancellationToken);
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        protected virtual void ScanBarcode(int slotNr, bool stripIdRequired, ref string stripId)
        {
            // scan barcode of leadframe (using leadframe loader scanner)
            if (BarcodeScanner?.Connected == true)
            {
                //Read Barcode from Barcode Instrument onto Leadframe
                stripId = BarcodeScanner.ScannedBarcode;
                BarcodeScanner.StopScanning();
                // When online remote and a strip id is required, an empty read reports a failure
                // to the host and aborts. Otherwise an empty id is passed back unchanged and
                // nothing is reported.
                if (stripIdRequired && RemotelyControllableBondTester.OnlineRemote)
                {
                    if (string.IsNullOrEmpty(stripId))
                    {
                        SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportStripIdFail();
                        throw new CannotGetBarcodeFromSubstrateException(
                            $"stripId required, but failed to read it for strip in slot nr {slotNr}",
                            SubstrateLoadingErrors.WaferIdVerificationOrRetrievalError);
                    }
                    SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportBarcode(stripId);
                }
            }
        }

        protected virtual void CheckPullInData()
        {
            // A negative distance would push the leadframe back toward the loader. The exception
            // carries the logged calculation so the wrong input can be traced.
            if (PositionsData.pullInDistance < 0)
            {
                throw new FailedToPullInLeadframeException($"The pull-in distance should not be negative{Environment.NewLine}This is how it is calculated:{Environment.NewLine}{PositionsData.pullInCalculation}");
            }
        }

        protected virtual void PerformLeadframePullInProcedure(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            LogAlgorithmStep(string.Format(CultureInfo.InvariantCulture, "pulling the leadframe in over {0,7:F1} [µm] (to {1,7:F1} [µm]) (at low speed)",
                1e6 * PositionsData.pullInDistance, 1e6 * (Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance)), nameof(PerformLeadframePullInProcedure));

            ReportProgress("Pulling the leadframe further onto the handling module");

            // A nonzero offset shifts X relative to the current position at slow search speed
            // before the grippers close. This changes where the leadframe is gripped.
            if (leadframeParameters.GripperOffset != 0)
            {
                ReportProgress("Adjusting clamp with lead frame gripper offset");
                MoveApi.LinearAxisMoveRelative(LinearAxis.X, leadframeParameters.GripperOffset, parametersForHandlingLeadframes.SearchLeadFrameSlowSpeed);
            }

            ClampLeadframe(cancellationToken);

            // The move target is absolute: the edge after loading plus the pull-in distance.
            PullInLeadframe(parametersForHandlingLeadframes.MovingSpeedWithLeadframeInGrippers, cancellationToken);

            // release it, just to be sure leadframe is not damaged
            UnclampLeadframe(cancellationToken);
        }

        protected virtual void TransferLeadframeFromLoaderToWorkholder(ILeadframeParameters leadframeParameters, IMagazineParameters magazineParameters, int slotNr, CancellationToken cancellationToken)
        {
            LogAlgorithmStep("transfer leadframe from loader to tester", nameof(TransferLeadframeFromLoaderToWorkholder));

            // A leadframe already on the handling module means the loader transfer and the carrier
            // barcode scan are both skipped.
            if (WorkholderForLeadframes.LeadframeDetected)
            {
                ReportProgress("Leadframe on the handling module detected, skip the transfer");
            }
            else
            {
                // scan barcode on the bottom of the carrier, to know which leadframe is on it
                if (BarcodeScanner?.Connected == true)
                {
                    // The scan happens before the transfer so the id belongs to the carrier in
                    // front of the scanner at this moment.
                    BarcodeScanner.ScanAndWait(5d);
                }

                // from the loader to the tester
                LeadframeLoader.TransferLeadframeFromLoaderToTester(leadframeParameters, magazineParameters, slotNr, cancellationToken);
            }
        }

        protected virtual void CalculatePositionData(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes)
        {
            var linearAxisX = LinearAxes[0];

            PositionsData.expectedPositionRightEdgeLeadframe = parametersForHandlingLeadframes.CalculateExpectedPositionRightEdgeLeadframe(leadframeParameters.LeadframeLength);
            PositionsData.offsetSensorToCurrentPosition = parametersForHandlingLeadframes.CalculateOffsetSensorToCurrentPosition();
            // This is only a logged suggestion and is not used for any move. For example, an edge
            // at 150 mm, length 200 mm and sensor offset 6 mm give 150 - 200 + 6 = -44 mm.
            PositionsData.suggestedXPositionLeftSideLeadframeAfterLoading = Positions.LastPositionRightEdgeLeadframe - leadframeParameters.LeadframeLength + PositionsData.offsetSensorToCurrentPosition;

            // Distance from the middle of the first element to the right edge. For example, 200 -
            // 10 - 8/2 = 186 mm.
            PositionsData.distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe =
              leadframeParameters.LeadframeLength - leadframeParameters.PositionsOfElementsInARow[0] - leadframeParameters.WidthSingleElement / 2;
            PositionsData.distanceCenterOfFirstIndexToCurrentPosition = PositionsData.distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe - PositionsData.offsetSensorToCurrentPosition;

            PositionsData.maxPositionCenterLeft = parametersForHandlingLeadframes.OffsetEncoderToHeartOfMask + linearAxisX.WorkAreaSetMin;
            // Absolute X travel needed to bring the centre of the first element under the mask.
            // For example, length 200 mm, first element at 10 mm and element width 8 mm give 200 -
            // 10 - 4 = 186 mm. Subtracting a sensor offset of 6 mm gives 180 mm. Work area min 5
            // mm plus encoder-to-mask offset 30 mm gives maxPositionCenterLeft = 35 mm. With an
            // edge after loading of 150 mm and a margin of 1 mm, the pull-in is 180 + 35 - 150 + 1
            // = 66 mm.
            PositionsData.pullInDistance =
              PositionsData.distanceCenterOfFirstIndexToCurrentPosition + PositionsData.maxPositionCenterLeft
              - Positions.PositionRightEdgeLeadframeAfterLoading + parametersForHandlingLeadframes.MarginWhenPullingLeadframeIn;

            // describe calculation for logging:
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("pullInDistance");
            sb.AppendLine($"  = distanceCenterOfFirstIndexToCurrentPosition + maxPositionCenterLeft - PositionRightEdgeLeadframeAfterLoading + MarginWhenPullingLeadframeIn");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  = {0,7:F0} [µm] + {1,7:F0} [µm] - {2,7:F0} [µm] + {3,7:F0} [µm]",
                1e6 * PositionsData.distanceCenterOfFirstIndexToCurrentPosition,
                1e6 * PositionsData.maxPositionCenterLeft,
                1e6 * Positions.PositionRightEdgeLeadframeAfterLoading,
                1e6 * parametersForHandlingLeadframes.MarginWhenPullingLeadframeIn));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  = {0,7:F0} [µm]", 1e6 * PositionsData.pullInDistance));
            PositionsData.pullInCalculation = sb.ToString();
        }

        protected virtual void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            // the unclamp method might take a couple of seconds, because we do not have a sensor that tells us whether the 
            // clamps open or not. Counting on the fact that the loader is an automated device, which is itself fully responsible
            // for only sending instructions that can be completed we only start moving after a couple of seconds
            LogAlgorithmStep("unclamping the leadframe (this may cause a delay before we really start moving)", nameof(UnclampLeadframeFromWorkholder));
            // do NOT release clamps, we want to grab the leadframe again
            WorkholderForLeadframes.UnclampLeadframeFromWorkholder(cancellationToken);
        }

        protected virtual void ClampLeadframe(CancellationToken cancellationToken)
        {
            LogAlgorithmStep($"clamp the leadframe with the grippers", nameof(ClampLeadframe));
            WorkholderForLeadframes.ClampGrippers(true, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        protected virtual void PullInLeadframe(double speed, CancellationToken cancellationToken)
        {
            ReportProgress("pulling the leadframe in");
            MoveApi.LinearAxisMoveAbsolute(LinearAxis.X, Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance, speed);
            cancellationToken.ThrowIfCancellationRequested();
            Positions.LastPositionRightEdgeLeadframe = Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance;
        }

        protected virtual void UnclampLeadframe(CancellationToken cancellationToken)
        {
            LogAlgorithmStep($"unclamping the leadframe (Automation may want to start moving)", nameof(UnclampLeadframe));
            WorkholderForLeadframes.ClampGrippers(false, cancellationToken);
        }

        /// <summary>
        /// For some types of leadframe loaders preparing for unloading could require additional steps.
        /// After calling this function the query commands for magazine and leadframe positioning can be used (like 
        /// <see cref="LeadframeLoaderUtility.GetTransferPositionFLM"/> and <see cref="LeadframeLoaderUtility.GetSlotInFrontOfTransferPositionFLM"/>)
        /// This method already attaches the leadframe loader.
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="cancellationToken"></param>
        public override void PrepareForUnloading(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            LeadframeLoader.CheckStateForLoadingOrUnloading(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// This method should move the carrier below the transfer height, if needed.
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="cancellationToken"></param>
        public override void MoveToUnloadPosition(ILeadframeParameters leadframeParameters, CancellationToken cancellationToken)
        {
            MoveToLoadUnloadPosition(leadframeParameters.OffsetYAxis, cancellationToken);
        }

        /// <summary>
        /// This method should bring the leadframe from the handling module to the transfer height in the slot, ready to be picked up by the leadframe loader.
        /// </summary>
        /// <param name="leadframeParameters"></param>
        /// <param name="parametersForHandlingLeadframes"></param>
        /// <param name="cancellationToken"></param>
        /// <exception cref="OperationCanceledException"></exception>
        public override void UnloadLeadframeFromWorkholder(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            LogAlgorithmStep("unclamp the leadframe before looking for the edge", nameof(UnloadLeadframeFromWorkholder));

            // do NOT attach the leadframe in the workholder: we want to detect the edge of the leadframe
            WorkholderForLeadframes.UnclampLeadframeFromWorkholder(cancellationToken);

            // detect the edge of the leadframe
            LogAlgorithmStep("detect right edge of leadframe", nameof(UnloadLeadframeFromWorkholder));
            var positionRightEdgeLeadframe = DetectPositionOfRightEdgeOfLeadframe(leadframeParameters, parametersForHandlingLeadframes, cancellationToken, skipUnclamping: false);

            cancellationToken.ThrowIfCancellationRequested();

            LogAlgorithmStep("prepare the loader for receiving the leadframe", nameof(UnloadLeadframeFromWorkholder));

            // prepare the loader (and fixture) for transfer of the leadframe, may take a while because the loader and or actions may need to step out the way
            LeadframeLoader.PrepareTransferLeadframeFromTesterToLoader(leadframeParameters, cancellationToken);

            // Written by the background transfer task and read only after task.Wait returns. It is
            // how a loader failure reaches this thread.
            Exception unloadFailedException = null;

            // the 'task' belows wait for the loader/wafer in to finish transferring the leadframe
            Task task = null;

            // In push mode the loader task starts before the grippers close. Otherwise it starts
            // only after the leadframe has been brought in front of the belt.
            if (parametersForHandlingLeadframes.PushLeadframeIntoLoaderWithoutGripping)
            {
                // easy to push because we may bring the grippers to an open position, which is a state where we do not try to grip it
                // move to the right, so there is room to push it into the belt
                LogAlgorithmStep(
                    string.Format(CultureInfo.InvariantCulture, "move {0:F1} [mm] to the right so we can start pushing", 1000 * parametersForHandlingLeadframes.DistanceToMoveToTheRightBeforePushing),
                    nameof(UnloadLeadframeFromWorkholder));

                // Moves to the detected edge plus a set distance so there is travel room for
                // pushing toward the belt.
                MoveApi.LinearAxisMoveAbsolute(LinearAxis.X, positionRightEdgeLeadframe + parametersForHandlingLeadframes.DistanceToMoveToTheRightBeforePushing,
                    parametersForHandlingLeadframes.SearchLeadFrameFastSpeed);

                LogAlgorithmStep("make the loader wait for the leadframe", nameof(UnloadLeadframeFromWorkholder));

                task = Task.Factory.StartNew(() =>
                {
                    WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(null, nameof(UnloadLeadframeFromWorkholder));
                    try
                    {
                        LeadframeLoader.TransferLeadframeFromTesterToLoader(cancellationToken);
                        LogAlgorithmStep("the leadframe should have been transferred", nameof(UnloadLeadframeFromWorkholder));
                    }
                    catch (Exception ex)
                    {
                        unloadFailedException = ex;
                        Utils.HandleException(ex);
                    }
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                LogAlgorithmStep("close the grippers so we can push the leadframe in the loader with the grippers closed", nameof(UnloadLeadframeFromWorkholder));

                // The grippers close here only to push, not to hold, since this mode pushes
                // without gripping.
                WorkholderForLeadframes.ClampGrippers(true, cancellationToken);
            }

            LogAlgorithmStep(string.Format(CultureInfo.InvariantCulture, "move the leadframe {0:F1} [mm] before the belt", 1000 * parametersForHandlingLeadframes.PushLeadframeBackMargin1), nameof(UnloadLeadframeFromWorkholder));

            var calculatedBringBackPositionRightEdgeLeadframe = parametersForHandlingLeadframes.CalculateExpectedPositionRightEdgeLeadframe(leadframeParameters.LeadframeLength);

            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture, "{0,-32}: {1,7:F0} [µm]", nameof(calculatedBringBackPositionRightEdgeLeadframe), 1e6 * calculatedBringBackPositionRightEdgeLeadframe));

            // Stops PushLeadframeBackMargin1 before the expected transfer edge, still clamped
            // (unclampWhenReady is false), so the slow push below starts from a known place.
            MoveLeadframeToTheLeft(parametersForHandlingLeadframes, LinearAxis.X, calculatedBringBackPositionRightEdgeLeadframe + parametersForHandlingLeadframes.PushLeadframeBackMargin1,
                unclampWhenReady: false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (!parametersForHandlingLeadframes.PushLeadframeIntoLoaderWithoutGripping)
            {
                LogAlgorithmStep("make the loader wait for the leadframe", nameof(UnloadLeadframeFromWorkholder));

                // the 'task' belows wait for the loader/wafer in to finish transferring the leadframe
                task = Task.Factory.StartNew(() =>
                {
                    WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(null, nameof(UnloadLeadframeFromWorkholder));
                    try
                    {
                        LeadframeLoader.TransferLeadframeFromTesterToLoader(cancellationToken);
                        LogAlgorithmStep("the leadframe should have been transferred", nameof(UnloadLeadframeFromWorkholder));
                    }
                    catch (Exception ex)
                    {
                        unloadFailedException = ex;
                        Utils.HandleException(ex);
                    }
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            LogAlgorithmStep(string.Format(CultureInfo.InvariantCulture, "transfer the leadframe slowly into the loader over {0:F1} [mm], at {1:F1} [mm/s]",
                1000 * parametersForHandlingLeadframes.PushLeadframeBackMargin2, 1000 * parametersForHandlingLeadframes.PushSpeedToBelt), nameof(UnloadLeadframeFromWorkholder));

            // push the leadframe away from the clamp, slowly into the loader/wafer in
            MoveApi.LinearAxisMoveAbsolute(LinearAxis.X, calculatedBringBackPositionRightEdgeLeadframe - parametersForHandlingLeadframes.PushLeadframeBackMargin2, parametersForHandlingLeadframes.PushSpeedToBelt);

            LogAlgorithmStep("unclamp the leadframe", nameof(UnloadLeadframeFromWorkholder));

            // The grippers open only after the push, leaving the leadframe free for the loader to
            // take.
            WorkholderForLeadframes.ClampGrippers(false, cancellationToken);

            LogAlgorithmStep("the leadframe has been moved all the way in and has been unclamped. Now wait for the loader to get it", nameof(UnloadLeadframeFromWorkholder));

            if (task != null)
            {
                // Waits up to 16 s (16000 ms) for the loader task. A cancelled token throws
                // OperationCanceledException instead of returning false.
                if (!task.Wait((int)TimeSpan.FromSeconds(16).TotalMilliseconds, cancellationToken))
                {
                    throw new LeadframeLoaderException($"Error while waiting for leadframe loader to finish unloading the leadframe. Unloading did not seem to finish within {16:F0}[s]",
                      ApplicationErrors.UnloadingLeadframeError);
                }
            }

            // Checked after the wait so a loader error is raised even when the task ended in time.
            if (unloadFailedException != null)
            {
                throw new LeadframeLoaderException($"Error while unloading leadframe ('{unloadFailedException.Message}')",
                  ApplicationErrors.UnloadingLeadframeError);
            }

            FinishTransferringLeadframeToLoader();
        }

        protected virtual void FinishTransferringLeadframeToLoader()
        {
            LogAlgorithmStep($"ready transferring the leadframe to the loader", nameof(FinishTransferringLeadframeToLoader));

            // The host is told of the unload only when a host link exists and the tester is online
            // remote.
            if (SecsGemUsingFablink != null)
            {
                if (RemotelyControllableBondTester.OnlineRemote)
                {
                    SecsGemUsingFablink.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportStripUnloaded();
                }
            }

            ReportProgress("Moved leadframe back into the magazine");
        }

        private void MoveToLoadUnloadPosition(double leadframeParametersOffsetYAxis, CancellationToken cancellationToken)
        {
            LogMoveToLoadPositionMessage("move z to load/unload position (high enough)");
            // Z moves first, to the load/unload height, and only then Y. Each axis move can be
            // cancelled before the next one starts.
            MoveApi.LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.Z, AbsPositionRobotLoadUnload.z);
            cancellationToken.ThrowIfCancellationRequested();

            LogMoveToLoadPositionMessage("move y to load/unload position");
            // The Y target includes the per-leadframe offset, so different leadframe types use
            // different Y positions.
            MoveApi.LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.Y, AbsPositionRobotLoadUnload.y + leadframeParametersOffsetYAxis);
            cancellationToken.ThrowIfCancellationRequested();
        }

        private void ThrowExceptionIfInvalidDependencies()
        {
            if (LeadframeLoader == null)
            {
                throw new NoLeadframeLoaderAvailableException();
            }
            if (WorkholderForLeadframes == null)
            {
                throw new LeadframeLoaderException("No leadframe handling module, check configuration", ApplicationErrors.NoLeadframeHandlingModule);
            }
            if (AbsPositionRobotLoadUnload == null)
            {
                throw new LeadframeLoaderException("No Load/unload position defined for leadframe loader (or wafer)", ApplicationErrors.NoLeadframeLoader);
            }
        }

        /// <summary>
        /// This method will try to detect the edge of the leadframe (usually the right-side edge, unless it is disabled via a config key...)
        /// This method <b>attaches</b> the current leadframe in the workholder.
        /// This method <b>may</b> throw a <see cref="LeadframeLoaderException"/> and <see cref="OperationCanceledException"/>
        /// </summary>
        /// <param name="parametersForHandlingLeadframes">parameters for handling leadframes</param>
        /// <param name="leadframeParameters">parameters for leadframe - these are used to determine whether we could have missed the leadframe because it has moved too far to the left</param>
        /// <param name="skipUnclamping">Set this to true is something else took care of unclamping the leadframe already (and this method should just stick to checking whether there is a leadframe present)</param>
        /// <exception cref="LeadframeLoaderException"/>
        /// <exception cref="OperationCanceledException"></exception>
        /// <param name="cancellationToken"></param>
        /// <returns>The position of the right edge of the leadframe</returns>
        public override double DetectPositionOfRightEdgeOfLeadframe(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          CancellationToken cancellationToken, bool skipUnclamping = false)
        {
            WELRORA.UtilsManaged45.Utils45.LogFunctionCall(this, nameof(DetectPositionOfRightEdgeOfLeadframe));
            LogSendLeadframeLoaderPositioning("- " + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(DetectPositionOfRightEdgeOfLeadframe)));

            Utils.ReportProgress("Looking for right edge of the leadframe");

            // The loader, handling module and load/unload position must all exist before any axis
            // moves.
            ThrowExceptionIfInvalidDependencies();

            int stepIndex = 0;

            if (!skipUnclamping)
            {
                // The unclamp has no feedback sensor and waits a fixed time, so this step can take
                // seconds.
                LogRightEdgeDetectionMessage($"Detect start of leadframe " + $"step {++stepIndex}: Unclamp the leadframe (may take a while without sensors, because we will wait a fixed time)");

                // do NOT attach the leadframe in the workholder: we want to detect the edge of the leadframe
                WorkholderForLeadframes.UnclampLeadframeFromWorkholder(cancellationToken);
            }

            var linearAxisX = LinearAxes[0];
            var linearAxisY = LinearAxes[1];

            SearchForLeadframe(leadframeParameters, parametersForHandlingLeadframes, linearAxisX, ref stepIndex, "Detect start of leadframe ", cancellationToken);

            // The loop runs at most twice. If the second pass again ends with a leadframe still
            // detected, the method throws instead of moving it left once more.
            bool gotoStartFromLeftEdge = false; // prevent endless loop
            while (true)
            {
                // Target is the current X plus the leadframe length plus the sensor margin, capped
                // at the active work area max. For example, 50 + 200 + 5 = 255 mm stays 255 mm
                // when max is 300 mm, but becomes 240 mm when max is 240 mm.
                double targetPosition = Math.Min(linearAxisX.AbsPosition + leadframeParameters.LeadframeLength + parametersForHandlingLeadframes.SensorDetectionWidthMargin, linearAxisX.CurrentlyActiveWorkAreaMax);

                MoveToRightUntilLeadrameNoLongerDetected(parametersForHandlingLeadframes, targetPosition, linearAxisX, linearAxisY, ref stepIndex, "Detect start of leadframe ", cancellationToken);

                bool leadframeDetected = WorkholderForLeadframes.LeadframeDetected;
                LogRightEdgeDetectionMessage($"{nameof(leadframeDetected)} = {leadframeDetected}");
                // The sensor went off while moving right, so the edge lies just left of here. A
                // slow leftward search pins it before the loop ends.
                if (!leadframeDetected)
                {
                    // go back to the point where we detected the leadframe
                    MoveToLeftLowSpeedUntilLeadframeDetected(parametersForHandlingLeadframes, linearAxisX, linearAxisY, ref stepIndex, "Detect start of leadframe ", cancellationToken);
                    break; // done !
                }

                // Reached only when the leadframe is still detected at the end of the rightward
                // move. This step decides whether that is a length or sensor fault, or just a lack
                // of travel.
                CheckForMaxWorkAreaErrors(leadframeParameters, parametersForHandlingLeadframes, targetPosition, linearAxisX);

                // Shifts the leadframe left by gripping it, so the next pass can run past its
                // right edge within the work area.
                MoveLeadframeToPositionWhereSensorMayDetectRightEdge(leadframeParameters, parametersForHandlingLeadframes, cancellationToken);

                if (gotoStartFromLeftEdge)
                {
                    // protect from never ending loop
                    throw new LeadframeLoaderException("Endless loop while looking for right edge of leadframe", ApplicationErrors.EndlessLoop);
                }
                Logger.Logger.Debug("goto StartFromLeftEdge");
                gotoStartFromLeftEdge = true;
            }

            LogRightEdgeDetectionMessage($"{nameof(WorkholderForLeadframes.LeadframeDetected)} = {WorkholderForLeadframes.LeadframeDetected}");

            // This is only logged through HandleExpectedException without waiting for a prompt.
            // The current X is still taken as the edge.
            if (!WorkholderForLeadframes.LeadframeDetected)
            {
                // Let's be tolerant and continue anyway. That is expected with relatively low search speeds (sensor may jitter a bit)
                Utils.HandleExpectedException(new LeadframeLoaderException("We would expect to detect a leadframe here (with relatively low search speeds the sensor may jitter a bit). Continue anyway)",
                  ApplicationErrors.LeadframeExpected));
            }

            // remember position of right edge of leadframe, that we will bring back
            Positions.LastPositionRightEdgeLeadframe = linearAxisX.AbsPosition;

            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture, "Right edge of leadframe detected at x = {0,7:F0} [µm]", 1e6 * Positions.LastPositionRightEdgeLeadframe));

            return Positions.LastPositionRightEdgeLeadframe;

        }
        public override double DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken)
        {
            // Uses the leadframe type the machine is currently set up for.
            return DetectPositionOfRightEdgeOfLeadframe(LeadframeLoader.LeadframeParametersMachineIsSetupFor,
                                                                      LeadframeLoader.LeadframeParametersForHandling,
                                                                      cancellationToken, skipUnclamping: false);
        }
        /// <summary>
        /// Called when configuring the loader. This method can:
        /// 1) raise a message box telling the user that the user must be sure that the loader can move without hitting anything!
        /// 2) teach the loader the required movement sequences giving leadframeTypeName given in config file
        /// 3) load a carrier into the loader, if loaderVariableName is given and loadCarrier==true
        /// </summary>
        public override void PrepareEquipmentForLeadframe(string nameLeadFrame, bool shouldFeedCarrier, bool workHolderNeedsToBeAdjusted = false)
        {
            Utils.ClearReportProgress();
            var leadframeParameters = LeadframeLoader.LookupLeadframeParameters(nameLeadFrame);
            // The parameters are stored before the operator dialog, so they stay set even when the
            // operator cancels below.
            LeadframeLoader.SetLeadframeParameters( leadframeParameters);

            var magazineParameters = LeadframeLoader.LookupMagazineParameters(leadframeParameters.NameAssociatedMagazineParameters);
            LeadframeLoader.CheckMagazineParameters(leadframeParameters, magazineParameters, out var _);
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink = SecsGemUsingFablink;
            if (secsGemUsingFablink != null)
            {
                secsGemUsingFablink.SecsGemUsingFablinkWaferLoaderRemoteHostService?.SetMaterialDesignType(leadframeParameters.Name);
            }

            // when the magazine is (or will be) mounted in the tester, any required movements of the 'handling modules' are checked in advance
            if (LeadframeLoader.LeadframeParametersMachineIsSetupFor == null || LeadframeLoader.LeadframeParametersMachineIsSetupFor.Name != leadframeParameters.Name)
            {
                // Warn User
                if (System.Windows.MessageBoxResult.OK != DialogService.ShowMessageBox(null,
                    "The leadframe loader needs to be adapted to the selected leadframe. Make sure there are no obstructions", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation))
                    return;

                bool adjustLeadframeLoaderTaskFinishedSuccessFully = false;

                // For some leadframe loaders this takes a while, and we show progress on the RC icon.
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
                {
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    //Adjust Loaders Workholder
                    Utils.ReportProgress($"Adjusting leadframe loader to '{leadframeParameters.Name}' ('{leadframeParameters.Description}')");
                    // The recipe is set on a background task. Any exception is handled inside the
                    // task, and the success flag stays false.
                    var adjustLeadframeLoaderTask = Task.Run(() =>
                    {
                        WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask("Adjust leadframe loader", nameof(PrepareEquipmentForLeadframe));
                        try
                        {
                            LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out _, cancellationToken);
                            adjustLeadframeLoaderTaskFinishedSuccessFully = true;
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });

                    // Waits at most 30000 ms. On timeout an error is reported and no carrier is
                    // loaded.
                    if (Task.WaitAll(new[] { adjustLeadframeLoaderTask }, 30000, cancellationToken))
                    {
                        Logger.Logger.Information($"SetLeadframeLoaderRecipeParameters: adjustLeadframeLoaderTask.Status = {adjustLeadframeLoaderTask.Status}");

                        // A carrier is loaded only when requested and the adjustment finished
                        // without an exception.
                        if (shouldFeedCarrier && adjustLeadframeLoaderTaskFinishedSuccessFully)
                        {
                            LeadframeLoader.LoadCarrier(cancellationToken);
                        }
                    }
                    else
                    {
                        Utils.ReportError(new LeadframeLoaderException($"Timeout while waiting max {30000} [s] for adjusting leadframe loader and leadframe handling module", ApplicationErrors.TimeoutAdjustingLeadframeLoaderAndHandlingModule));
                    }
                }
            }
            else
            {
                // If leadframe is already adjusted, no need to adjust, instead teach indexes
                LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out _, CancellationToken.None);
                if (shouldFeedCarrier)
                {
                    LeadframeLoader.LoadCarrier(CancellationToken.None);
                }
            }
        }
        protected virtual void CheckForSensorErrors(BaseAxisLinear linearAxisX)
        {
            // With the target capped at max, X must have stopped within 2 µm of max. Stopping
            // earlier while still detecting is treated as a chattering sensor.
            if (linearAxisX.AbsPosition < linearAxisX.CurrentlyActiveWorkAreaMax - FromMicroMeter(2))
            {
                throw new LeadframeLoaderException("The 'leadframe detect sensor' of the leadframe handling module seems to dender, please adjust", ApplicationErrors.LeadframeDetectionSensorFiresTooQuickly);
            }
        }

        private void CheckForMaxWorkAreaErrors(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, double targetPosition, BaseAxisLinear linearAxisX)
        {
            // When the target was not capped by the work area max, a still-detected leadframe is a
            // fault in every case. Arriving at the target points to a wrong length; stopping short
            // of it points to the sensor switching on again.
            if (targetPosition != linearAxisX.CurrentlyActiveWorkAreaMax)
            {
                // A 2 µm tolerance is used because the axis stops near, not exactly at, the
                // target.
                if (AlmostEquals(targetPosition, linearAxisX.AbsPosition, FromMicroMeter(2)))
                {

                    // this cannot be nice, unless:
                    // - maybe the wrong leadframe is selected and is has (really) shorter leadframe than assumed (which cannot be detected by the right edge sensor?)
                    // - The mask and grippers on the leadframe handling module (too much) contribute to its length, but the algorithm does not know (decrease the length)
                    throw new LeadframeLoaderException(
                      string.Format(CultureInfo.InvariantCulture, "We have moved the leadframe's length ({0:F1} [mm]) + a 'SensorDetectionWidthMargin' ({1:F1} [mm]) and still detect a leadframe. Select the right leadframe type or consider increasing the 'Sensor detection width' margin for the leadframe detection sensor on the leadframe handling module (see parameters for leadframe handler module)",
                        1000 * leadframeParameters.LeadframeLength, 1000 * parametersForHandlingLeadframes.SensorDetectionWidthMargin),
                      ApplicationErrors.WrongLeadframeSelected);
                }
                else
                {
                    throw new LeadframeLoaderException("The 'leadframe detect sensor' of the leadframe handling module may detect gaps in the leadframe (The end of the leadframe had been detected, but the sensor is active again)",
                      ApplicationErrors.LeadFrameSensorError);
                }
            }

            // In any case: Check whether the x-axis is not moving further, but has reached its max position, yet is still detecting a leadframe (controller broken, mechanical damage?)
            CheckForSensorErrors(linearAxisX);

            if (targetPosition != linearAxisX.CurrentlyActiveWorkAreaMax)
            {
                LogRightEdgeDetectionMessage($"We have exceeded the x-axis' max work area and still detect a leadframe. Grab it, move it to the left, and try again");
            }
        }

        private void MoveToLeftLowSpeedUntilLeadframeDetected(IParametersForHandlingLeadframes parametersForHandlingLeadframes, BaseAxisLinear linearAxisX, BaseAxisLinear linearAxisY,
          ref int stepIndex, string prefix, CancellationToken cancellationToken)
        {
            // go left at low speed until detected again (hysteresis. May find the leadframe a bit further to the left, but that is ok)
            LogRightEdgeDetectionMessage(string.Format(CultureInfo.InvariantCulture,
              "Leadframe no longer detected at x = {0:F1} [µm]", 1e6 * linearAxisX.AbsPosition));

            LogRightEdgeDetectionMessage(prefix + $"step {++stepIndex}: move from right to left at low speed until detected again. Current position " +
              string.Format("x = {0:F1}, ", 1e6 * linearAxisX.AbsPosition) +
              string.Format("y = {0:F1}", 1e6 * linearAxisY.AbsPosition));

            // The search left is bounded by MaxDistanceMoveLeft, so a missing sensor edge cannot
            // drive X without limit.
            MoveApi.GoToPositionUntilEvent(LinearAxis.X, linearAxisX.AbsPosition - parametersForHandlingLeadframes.MaxDistanceMoveLeft, parametersForHandlingLeadframes.SearchLeadFrameSlowSpeed,
              WorkholderForLeadframes.LeadframeDetectedChanged, cancellationToken);

            LogRightEdgeDetectionMessage(prefix + $"move from right to left at low speed completed. Current position " +
              string.Format("x = {0:F1}, ", 1e6 * linearAxisX.AbsPosition) +
              string.Format("y = {0:F1}", 1e6 * linearAxisY.AbsPosition));
        }

        private void MoveToRightUntilLeadrameNoLongerDetected(IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          double targetPosition, BaseAxisLinear linearAxisX, BaseAxisLinear linearAxisY, ref int stepIndex, string prefix, CancellationToken cancellationToken)
        {
            LogRightEdgeDetectionMessage(prefix + $"step {++stepIndex}: move from left to right at high speed until no longer detected " +
              string.Format("target position = {0:F1}, ", 1e6 * targetPosition) +
              string.Format("x = {0:F1}, ", 1e6 * linearAxisX.AbsPosition) +
              string.Format("y = {0:F1}", 1e6 * linearAxisY.AbsPosition));

            MoveApi.GoToPositionUntilEvent(LinearAxis.X, targetPosition, parametersForHandlingLeadframes.SearchLeadFrameFastSpeed,
              WorkholderForLeadframes.LeadframeDetectedChanged, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            LogRightEdgeDetectionMessage(prefix + $"move from left to right at high speed until no longer detected completed. Current position " +
              string.Format("x = {0:F1}, ", 1e6 * linearAxisX.AbsPosition) +
              string.Format("y = {0:F1}", 1e6 * linearAxisY.AbsPosition));
        }

        private void SearchForLeadframe(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, BaseAxisLinear linearAxisX,
            ref int stepIndex, string prefix, CancellationToken cancellationToken)
        {
            LogRightEdgeDetectionMessage($"{nameof(WorkholderForLeadframes.LeadframeDetected)} = {WorkholderForLeadframes.LeadframeDetected}");
            if (!WorkholderForLeadframes.LeadframeDetected)
            {
                LogRightEdgeDetectionMessage(prefix + $"step {++stepIndex}: move x to min workarea, expecting a leadframe if it had just been loaded from a loader mounted at the left side");
                // First the search goes to min work area, where a leadframe just fed from a loader
                // on the left is expected. It stops as soon as the sensor changes.
                MoveApi.GoToPositionUntilEvent(LinearAxis.X, linearAxisX.WorkAreaSetMin, parametersForHandlingLeadframes.SearchLeadFrameFastSpeed,
                               WorkholderForLeadframes.LeadframeDetectedChanged, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                LogRightEdgeDetectionMessage($"{nameof(WorkholderForLeadframes.LeadframeDetected)} = {WorkholderForLeadframes.LeadframeDetected}");
                if (!WorkholderForLeadframes.LeadframeDetected)
                {
                    LogRightEdgeDetectionMessage(prefix + $"step {++stepIndex}: No leadframe encountered while moving to min workarea position. Now move to the right at high speed until leadframe detected");
                    // move the whole range from left to right to detect it
                    MoveApi.GoToPositionUntilEvent(LinearAxis.X, linearAxisX.CurrentlyActiveWorkAreaMax, parametersForHandlingLeadframes.SearchLeadFrameFastSpeed,
                         WorkholderForLeadframes.LeadframeDetectedChanged, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    LogRightEdgeDetectionMessage($"{nameof(WorkholderForLeadframes.LeadframeDetected)} = {WorkholderForLeadframes.LeadframeDetected}");
                    if (!WorkholderForLeadframes.LeadframeDetected)
                    {
                        // not expected to reach this position without detecting a leadframe
                        throw new LeadframeLoaderException("We would expect to detect a leadframe somewhere on the handling module", ApplicationErrors.LeadframeExpectedSomewhereOnLeadframeHandler);
                    }

                    // THIS will only work IF the left side of the leadframe is BETWEEN the minimum and maximum work area of its left-most chuck!
                    // Furthermore the entire leadframe, no matter how far apart index 1 and the right end of the leadframe are, MUST NOT EXCEED
                    // the workarea determined by the min workarea position and the distance from the min workarea position to the max workarea of the most left bond stage.
                    if (linearAxisX.AbsPosition + leadframeParameters.LeadframeLength > linearAxisX.CurrentlyActiveWorkAreaMax)
                    {
                        MoveLeadframeToPositionWhereSensorMayDetectRightEdge(leadframeParameters, parametersForHandlingLeadframes, cancellationToken);
                    }
                }
            }
        }

        private void MoveLeadframeToPositionWhereSensorMayDetectRightEdge(ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            var linearAxisX = LinearAxes[0];

            cancellationToken.ThrowIfCancellationRequested();

            LogRightEdgeDetectionMessage("Leadframe too far to the right to be able to detect its right edge. Move it to the left");

            // With a gripper on the left only, X first goes to max at full speed. The following
            // grip-and-move-left then works from the far end.
            if (!parametersForHandlingLeadframes.TwoGrippers)
            {
                LogRightEdgeDetectionMessage("Move to max work area first since we only have one gripper, at the left");
                // move the maximum workarea to the right, to make it "unclamp" the leadframe from the left grippers. 
                // then, the standard sequence to bring the leadframe back slightly continues to bring it to the left, 
                // after which it should "unclamp" it from the right, which - this time - is
                // the gripper's unclamp position. This is what happens when processing the following two steps:
                MoveApi.LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.X, linearAxisX.CurrentlyActiveWorkAreaMax);
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Target places the left end one leadframe length before the work area max. The
            // grippers are opened afterwards so the edge search can run freely.
            MoveLeadframeToTheLeft(parametersForHandlingLeadframes, LinearAxis.X, linearAxisX.CurrentlyActiveWorkAreaMax - leadframeParameters.LeadframeLength,
                unclampWhenReady: true, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
        }


        private void MoveLeadframeToTheLeft(IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          LinearAxis linearAxis, double targetPosition, bool unclampWhenReady, CancellationToken cancellationToken)
        {
            // LinearAxes is indexed relative to LinearAxis.X, so X maps to index 0.
            var linearAxisX = LinearAxes[(int)linearAxis - (int)LinearAxis.X];

            int i = 0;
            string p = $"{WELRORA.UtilsManaged.Utils.Timestamp} Leadrame loading algorithm => Move leadframe ";

            Logger.Logger.Information(p + $"step {++i}, clamp the leadframe with the grippers");
            // The leadframe is clamped before moving so it travels with the axis. It moves at
            // MovingSpeedWithLeadframeInGrippers.
            WorkholderForLeadframes.ClampGrippers(true, cancellationToken);

            Logger.Logger.Information(p + string.Format(CultureInfo.InvariantCulture,
              "step {0}, move the leadframe {1:F1} [mm] to the left", ++i, 1000 * (linearAxisX.AbsPosition - targetPosition)));
            MoveApi.LinearAxisMoveAbsolute(linearAxis, targetPosition, parametersForHandlingLeadframes.MovingSpeedWithLeadframeInGrippers);

            // When false, the grippers stay closed and the caller goes on pushing the clamped
            // leadframe.
            if (unclampWhenReady)
            {
                Logger.Logger.Information(p + $"step {++i}, unclamp the leadframe");
                WorkholderForLeadframes.ClampGrippers(false, cancellationToken);
            }
        }


        public override void MoveMaskOverElementWithIndex(double positionRightEdgeLeadframe, int index, ILeadframeParameters leadframeParameters, IParametersForHandlingLeadframes parametersForHandlingLeadframes, CancellationToken cancellationToken)
        {
            LogSendLeadframeLoaderPositioning("-- " + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(MoveMaskOverElementWithIndex)));
            Utils.ReportProgress($"Move mask over index nr {index + 1} (leftmost is nr. 1) on the leadframe");
            // The workholder clamps are opened before X moves to the mask position.
            WorkholderForLeadframes.UnclampLeadframeFromWorkholder(cancellationToken);

            double positionMiddleOfMask = leadframeParameters.CalculateStagePositionMiddleOfMaskOverMiddleOfElement(
                    index,
                    positionRightEdgeLeadframe,
                    parametersForHandlingLeadframes.DistanceFromSensorToHeartOfMask,
                    parametersForHandlingLeadframes.MaskBiggerThanStage,
                    parametersForHandlingLeadframes.MaskWidth,
                    false);

            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  About to move to {0,7:F0} [µm]", 1e6 * positionMiddleOfMask));

            MoveApi.LinearAxisMoveAbsoluteMaxSpeed(LinearAxis.X, positionMiddleOfMask);

            // The sensor check runs only when enabled. After the mask move the leadframe must no
            // longer be under the sensor.
            if (parametersForHandlingLeadframes.ExecuteLeadframeDetectSensorCheck && WorkholderForLeadframes.LeadframeDetected)
            {
                // we have moved the leadframe back, but it still seems to be detected
                throw new LeadframeLoaderException("The leadframe is still detected afeter masking. Maybe the leadframe is warped?", ApplicationErrors.StillDetectLeadframe);
            }

            ReportProgress($"At frame nr {index + 1}");
        }

        public override void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken)
        {
            // Uses the last detected right edge and the parameters the machine is set up for.
            MoveMaskOverElementWithIndex(Positions.LastPositionRightEdgeLeadframe, index, LeadframeLoader.LeadframeParametersMachineIsSetupFor, LeadframeLoader.LeadframeParametersForHandling, cancellationToken);
        }

        protected void LogPositions(ILeadframeParameters leadframeParameters)
        {
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "{0,-32}: {1,7:F0} [µm]", nameof(Positions.PositionRightEdgeLeadframeAfterLoading), 1e6 * Positions.PositionRightEdgeLeadframeAfterLoading));

            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "{0,-32}: {1,7:F0} [µm]", nameof(PositionsData.expectedPositionRightEdgeLeadframe), 1e6 * PositionsData.expectedPositionRightEdgeLeadframe));

            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "{0,-32}: {1,7:F0} [µm]", nameof(Positions.LastPositionRightEdgeLeadframe), 1e6 * Positions.LastPositionRightEdgeLeadframe));

            LogSendLeadframeLoaderPositioning($"suggested XPositionLeftSideLeadframeAfterLoading (only reliable with low belt speed!)");
            LogSendLeadframeLoaderPositioning($"  = LastPositionRightEdgeLeadframe - leadframeParameters.LeadframeLength + offsetSensorToCurrentPosition");
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm] - {1,7:F0} [µm] + {2,7:F0} [µm]", 1e6 * Positions.LastPositionRightEdgeLeadframe, 1e6 * leadframeParameters.LeadframeLength, 1e6 * PositionsData.offsetSensorToCurrentPosition));
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm]", 1e6 * PositionsData.suggestedXPositionLeftSideLeadframeAfterLoading));
            Logger.Logger.Information(string.Format(CultureInfo.InvariantCulture,
              "{0} = {1,7:F0} [µm]", nameof(PositionsData.suggestedXPositionLeftSideLeadframeAfterLoading), 1e6 * PositionsData.suggestedXPositionLeftSideLeadframeAfterLoading));

            LogSendLeadframeLoaderPositioning($"distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe");
            LogSendLeadframeLoaderPositioning($"  = leadframeParameters.LeadframeLength - leadframeParameters.PositionsOfElementsInARow[0] - leadframeParameters.WidthSingleElement / 2");
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm] - {1,7:F0} [µm] - {2,7:F0} [µm]", 1e6 * leadframeParameters.LeadframeLength, 1e6 * leadframeParameters.PositionsOfElementsInARow[0],
              1e6 * leadframeParameters.WidthSingleElement / 2));
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm]", 1e6 * PositionsData.distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe));

            LogSendLeadframeLoaderPositioning($"distanceCenterOfFirstIndexToCurrentPosition");
            LogSendLeadframeLoaderPositioning($"  = distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe - offsetSensorToCurrentPosition");
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm] - {1,7:F0} [µm]", 1e6 * PositionsData.distanceBetweenMiddleOfFirstIndexAndRightEdgeOfLeadframe, 1e6 * PositionsData.offsetSensorToCurrentPosition));
            LogSendLeadframeLoaderPositioning(string.Format(CultureInfo.InvariantCulture,
              "  = {0,7:F0} [µm]", 1e6 * PositionsData.distanceCenterOfFirstIndexToCurrentPosition));


            // Reuses the text built in CalculatePositionData, so that method must run before this
            // one.
            LogSendLeadframeLoaderPositioning(PositionsData.pullInCalculation);
        }
    }
}
