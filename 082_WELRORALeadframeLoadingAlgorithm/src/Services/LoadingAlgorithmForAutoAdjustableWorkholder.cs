/*
 * Drives the leadframe loader and a workholder that adjusts itself to the strip size through one
 * strip cycle: setup for a leadframe type, loading, and unloading, with optional barcode and
 * SECS/GEM substrate reporting along the way. Most steps forward to the workholder through the
 * auto-adjustable interface cached in Initialize, so Initialize must run before any other
 * override. PrepareEquipmentForLeadframe looks up the leadframe and magazine parameters and asks
 * the operator to confirm when the loader or the workholder must be adapted. It then runs both
 * adjustments in parallel under a shared time limit before optionally feeding a carrier. Loading
 * moves the strip from the loader and reads the barcode after the workholder has taken it, while
 * unloading runs the loader's receive transfer on a background task as the workholder pushes the
 * strip out. Right-edge detection and mask positioning always throw with this workholder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    /// <summary>
    /// Template overrides for the auto-adjustable workholder; inherited members such as
    /// LeadframeLoader, BarcodeScanner, SecsGemUsingFablink and DialogService are set by the base
    /// Initialize.
    /// </summary>
    internal class LoadingAlgorithmForAutoAdjustableWorkholder : LoadingAlgorithmTemplate
    {
        /// <summary>
        /// Same object as the workholder passed to Initialize, seen through the auto-adjustable
        /// interface; the as cast leaves it null when the workholder does not implement that
        /// interface.
        /// </summary>
        private IWorkholderForLeadframesAutoAdjustableServiceUi _workholderAutoAdjustable;

        public override void Initialize(
          ILeadframeLoader leadframeLoader,
          IWorkholderForLeadframes workholder,
          IMoveApi moveApi,
          IBarcodeScanner barcodeScanner,
          IBarcodeHost barcodeHost,
          IRemoteHost remoteHost,
          WELRORA.NuGet.MainLogger.Services.IMainLoggerInterceptor logger,
          IHasRightEdgeLeadframePositions positions,
          PositionWithEnabledAxes absPositionRobotLoadUnload,
          List<BaseAxisLinear> linearAxes,
          ISecsGemUsingFablinkServiceUI secsGemUsingFablink,
          IDialogServiceUi dialogService,
          IWrapAroundJoystick wrapAroundJoystick,
          IRemotelyControllableBondTester remotelyControllableBondTester,
          ITester tester)
        {
            // Base setup runs first so the shared members (loader, scanner, SECS/GEM service,
            // dialog and logger) are set before the cast below.
            base.Initialize(leadframeLoader, workholder, moveApi, barcodeScanner, barcodeHost, remoteHost, logger,
                positions, absPositionRobotLoadUnload, linearAxes, secsGemUsingFablink, dialogService,
                wrapAroundJoystick, remotelyControllableBondTester, tester);
            _workholderAutoAdjustable = workholder as IWorkholderForLeadframesAutoAdjustableServiceUi;
        }

        public override void PrepareForLoading(
          ILeadframeParameters leadframeParameters,
          System.Threading.CancellationToken cancellationToken)
        {
            // Vacuum on the strip hold-down means a strip is already present, so sizing or
            // preparing the workholder is refused before any motion starts.
            if (_workholderAutoAdjustable.GetDigitalIo().VacuumStripOn)
                throw new WorkholderForLeadframesAutoAdjustable.Models.WorkholderException("There is already a strip present", WorkholderForLeadframesAutoAdjustable.Models.ApplicationErrors.STRIP_PRESENT_DURING_WORKHOLDER_INITIALIZATION);
            // The workholder is sized to the strip's length and handling width before it is
            // prepared to receive it; both calls take the caller's token, so a cancel can stop
            // either step.
            _workholderAutoAdjustable.AdjustToStripSize(leadframeParameters.LeadframeLength, leadframeParameters.WidthLeadframeHandlingModule, cancellationToken);
            _workholderAutoAdjustable.PrepareToLoad(cancellationToken);
        }

        public override void MoveToLoadPosition(
          ILeadframeParameters leadframeParameters,
          System.Threading.CancellationToken cancellationToken)
        {
            _workholderAutoAdjustable.MoveToLoadPosition(cancellationToken);
        }

        /// <summary>
        /// Moves one strip from the given magazine slot onto the workholder; stripId is written
        /// only when a scanner is connected, and otherwise it keeps the caller's value.
        /// </summary>
        public override void LoadLeadframeToWorkholder(
          ILeadframeParameters leadframeParameters,
          IMagazineParameters magazineParameters,
          IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          int slotNr,
          bool stripIdRequired,
          ref string stripId,
          System.Threading.CancellationToken cancellationToken)
        {
            LogAlgorithmStep("transfer leadframe from loader to workholder", nameof(LoadLeadframeToWorkholder));
            // A strip already on the workholder skips only the loader transfer; the substrate
            // reporting and LoadStrip below still run.
            if (WorkholderForLeadframes.LeadframeDetected)
            {
                Utils.ReportProgress("Leadframe on the workholder detected, skip the transfer");
            }
            else
            {
                IBarcodeScanner barcodeScanner = BarcodeScanner;
                if (barcodeScanner != null && barcodeScanner.Connected)
                    BarcodeScanner.ScanAndWait(5d);
                LeadframeLoader.TransferLeadframeFromLoaderToTester(leadframeParameters, magazineParameters, slotNr, cancellationToken);
            }
            // SECS/GEM substrate events are sent only when a host link exists, an id is required
            // and the tester is in online-remote mode; both async calls are blocked on here with
            // no cancellation, so the method's token cannot interrupt them.
            if (SecsGemUsingFablink != null && stripIdRequired && RemotelyControllableBondTester.OnlineRemote)
            {
                string barcodeResult = BarcodeScanner.ScannedBarcode;
                Utils.ReportProgress("Read substrate id with leadframe loader's barcode scanner. Substrate id : " + barcodeResult + " !");
                // A false result from either host call stops the load with an exception before the
                // workholder's LoadStrip is called.
                if (!SecsGemUsingFablink.SubstrateIdReadAsync(barcodeResult, slotNr, System.Threading.CancellationToken.None).GetAwaiter().GetResult())
                    throw new Exception("Substrate id could not read correctly!");
                if (!SecsGemUsingFablink.SubstrateMovesFromCarrierToEquipmentAsync(System.Threading.CancellationToken.None).GetAwaiter().GetResult())
                    throw new Exception("An error occurred while changing the substrate state !");
            }
            _workholderAutoAdjustable.LoadStrip(cancellationToken);
            IBarcodeScanner barcodeScanner1 = BarcodeScanner;
            if (barcodeScanner1 != null && barcodeScanner1.Connected)
            {
                // The barcode is taken after LoadStrip, and scanning is stopped whether or not an
                // id is required.
                stripId = BarcodeScanner.ScannedBarcode;
                BarcodeScanner.StopScanning();
                if (stripIdRequired && RemotelyControllableBondTester.OnlineRemote)
                {
                    // An empty read is reported to the host as a strip id failure and aborts the
                    // load; a non-empty id is reported to the host as the barcode.
                    if (string.IsNullOrEmpty(stripId))
                    {
                        SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportStripIdFail();
                        throw new CannotGetBarcodeFromSubstrateException(string.Format("stripId required, but failed to read it for strip in slot nr {0}", (object)slotNr), SubstrateLoadingErrors.NO_BARCODE_FOUND_IN_STRIP);
                    }
                    SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportBarcode(stripId);
                }
            }
        }

        public override void PrepareForUnloading(
          ILeadframeParameters leadframeParameters,
          System.Threading.CancellationToken cancellationToken)
        {
            _workholderAutoAdjustable.PrepareToUnload(cancellationToken);
        }

        public override void MoveToUnloadPosition(
          ILeadframeParameters leadframeParameters,
          System.Threading.CancellationToken cancellationToken)
        {
            _workholderAutoAdjustable.MoveToUnloadPosition(cancellationToken);
        }

        /// <summary>
        /// Sets the equipment up for the named leadframe type: loads its parameters into the
        /// loader, decides which parts need adapting, and optionally feeds a carrier afterwards.
        /// </summary>
        public override void PrepareEquipmentForLeadframe(
          string nameLeadFrame,
          bool shouldFeedCarrier,
          bool workHolderNeedsToBeAdjusted = false)
        {
            System.Threading.CancellationToken cancellationToken;
            bool task1FinishedSuccessFully;
            bool task2FinishedSuccessFully;
            ILeadframeParameters leadframeParameters = LeadframeLoader.LookupLeadframeParameters(nameLeadFrame);
            LeadframeLoader.SetLeadframeParameters(leadframeParameters);
            IMagazineParameters magazineParameters = LeadframeLoader.LookupMagazineParameters(leadframeParameters.NameAssociatedMagazineParameters);
            // is_adjust_required comes from the loader's own check; the workholder's size check
            // runs only when the caller has not already forced an adjustment, so a forced true is
            // kept.
            LeadframeLoader.CheckMagazineParameters(leadframeParameters, magazineParameters, out bool is_adjust_required);
            if (!workHolderNeedsToBeAdjusted)
                _workholderAutoAdjustable.CheckStripSize(leadframeParameters.LeadframeLength, leadframeParameters.WidthLeadframeHandlingModule, out workHolderNeedsToBeAdjusted);
            // The material type is sent to the host inside a catch, so a failure here is logged
            // and does not stop the setup.
            try
            {
                SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.SetMaterialDesignType(leadframeParameters.Name);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                Logger.Logger.Information("This happens when Secs/Gem is enabled but the license is not OK. Who would do that?");
            }
            if (is_adjust_required || workHolderNeedsToBeAdjusted)
            {
                string message;
                // Example: the loader needs adapting and the workholder does not, so the text
                // reads "The leadframe loader needs to be adapted to the selected leadframe. Make
                // sure there are no obstructions".
                if (is_adjust_required && workHolderNeedsToBeAdjusted)
                    message = "The leadframe loader and the leadframe handling module need";
                else if (is_adjust_required)
                    message = "The leadframe loader needs";
                else
                    message = "The leadframe handling module needs";
                string text = message + " to be adapted to the selected leadframe. Make sure there are no obstructions";
                // Any answer other than OK returns before any adjustment, recipe setting or
                // carrier feed.
                if (MessageBoxResult.OK != DialogService.ShowMessageBox(null, text, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK))
                    return;
                // This token source is cancelled only on timeout, so the adjustments stop before
                // it is disposed.
                using (System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource())
                {
                    // The flags are set by the worker tasks and read only after WaitAll has
                    // returned, so each shows whether that task's work finished without an
                    // exception.
                    task1FinishedSuccessFully = false;
                    task2FinishedSuccessFully = false;
                    cancellationToken = cancellationTokenSource.Token;
                    Utils.ReportProgress("Adjusting leadframe loader to '" + leadframeParameters.Name + "' ('" + leadframeParameters.Description + "')");
                    // Each task catches and handles its own exceptions, so neither task faults and
                    // WaitAll below never throws on their account; a failure shows only as a false
                    // flag.
                    System.Threading.Tasks.Task task1 = System.Threading.Tasks.Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Adjust leadframe loader");
                        try
                        {
                            LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out bool _, cancellationToken);
                            task1FinishedSuccessFully = true;
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }); 
                    System.Threading.Tasks.Task task2 = System.Threading.Tasks.Task.Run(() =>
                    {
                        // When the workholder needs no adjusting this task succeeds at once, so
                        // the carrier feed then depends only on the loader adjustment.
                        if (!workHolderNeedsToBeAdjusted)
                        {
                            task2FinishedSuccessFully = true;
                            return;
                        }
                        Utils45.LogStartBackgroundTask("Adjust leadframe handling module");
                        try
                        {
                            _workholderAutoAdjustable.AdjustToStripSize(leadframeParameters.LeadframeLength, leadframeParameters.WidthLeadframeHandlingModule, cancellationToken);
                            task2FinishedSuccessFully = true;
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                            // A workholder adjustment failure is also shown to the operator in a
                            // failure message box.
                            Utils.MessageBoxImpl.MessageBoxFail(null, ex.Message);
                        }
                    });
                    // Both adjustments share a 30 s limit, which is 30000 ms. On timeout the tasks
                    // are cancelled and awaited, and an error is reported.
                    if (System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[]
                    {
                    task1,
                    task2
                    }, (int)Math.Round(TimeSpan.FromSeconds(30.0).TotalMilliseconds), cancellationToken))
                    {
                        Logger.Logger.Information(string.Format("SetLeadframeLoaderRecipeParameters: task1.Status = {0}, task2.Status = {1}", (object)task1.Status, (object)task2.Status));
                        // The carrier is fed only when both adjustments succeeded; a failed
                        // adjustment leaves the carrier unfed without throwing.
                        if (shouldFeedCarrier && task1FinishedSuccessFully && task2FinishedSuccessFully)
                            LeadframeLoader.LoadCarrier(cancellationToken);
                    }
                    else
                    {
                        // Cancelling the shared token asks both adjustments to stop; the second
                        // WaitAll has no limit, so the method returns only after both tasks end,
                        // and the timeout is reported rather than thrown.
                        cancellationTokenSource.Cancel();
                        System.Threading.Tasks.Task.WaitAll(task1, task2);
                        Utils.ReportError(new LeadframeLoaderException(string.Format("Timeout while waiting max {0} [s] for adjusting leadframe loader and leadframe handling module", (object)30.0), ApplicationErrors.TimeoutAdjustingLeadframeLoaderAndHandlingModule));
                    }
                }
            }
            else
            {
                // With no adjustment needed, recipe parameters are still applied, synchronously
                // and with no cancel option, and a carrier is then fed if requested.
                LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out bool _, System.Threading.CancellationToken.None);
                if (!shouldFeedCarrier)
                    return;
                LeadframeLoader.LoadCarrier(System.Threading.CancellationToken.None);
            }
        }

        /// <summary>
        /// Returns the strip from the workholder to the loader; the loader's receive step and the
        /// workholder's UnloadStrip run at the same time, one on a background task and one on the
        /// calling thread.
        /// </summary>
        public override void UnloadLeadframeFromWorkholder(
          ILeadframeParameters leadframeParameters,
          IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          System.Threading.CancellationToken cancellationToken)
        {
            LogAlgorithmStep("prepare the loader for receiving the leadframe", nameof(UnloadLeadframeFromWorkholder));
            LeadframeLoader.PrepareTransferLeadframeFromTesterToLoader(leadframeParameters, cancellationToken);
            LogAlgorithmStep("make the loader wait for the leadframe", nameof(UnloadLeadframeFromWorkholder));
            // Holds any exception from the background transfer so it can be raised on the calling
            // thread after the wait.
            Exception unloadFailedException = null;
            // LongRunning gives the transfer its own thread; if the token is already cancelled,
            // the task is cancelled before it starts.
            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask();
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
            }, cancellationToken, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
            _workholderAutoAdjustable.UnloadStrip(cancellationToken);
            // The loader gets 16 s, which is 16000 ms, counted from when UnloadStrip returns; a
            // cancel during the wait throws OperationCanceledException instead.
            if (!task.Wait((int)TimeSpan.FromSeconds(16.0).TotalMilliseconds, cancellationToken))
                throw new Exception(string.Format("Error while waiting for leadframe loader to finish unloading the leadframe. Unloading did not seem to finish within {0:F0}[s]", (object)16.0));
            // A transfer failure is raised only after the task has finished, with the original
            // message wrapped into a new exception.
            if (unloadFailedException != null)
                throw new Exception("Error while unloading leadframe ('" + unloadFailedException.Message + "')");
            LogAlgorithmStep("ready transferring the leadframe to the loader", nameof(UnloadLeadframeFromWorkholder));
            // The host is told the strip was unloaded only in online-remote mode and only after
            // the transfer finished without error.
            if (SecsGemUsingFablink != null && RemotelyControllableBondTester.OnlineRemote)
                SecsGemUsingFablink.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportStripUnloaded();
            Utils.ReportProgress("Moved leadframe back into the carrier");
        }

        /// <summary>
        /// This overload, the other right-edge overload and both mask positioning overloads below
        /// throw on every call with a dedicated error code, so callers get a
        /// LeadframeLoaderException instead of a position.
        /// </summary>
        public override double DetectPositionOfRightEdgeOfLeadframe(
          ILeadframeParameters leadframeParameters,
          IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          System.Threading.CancellationToken cancellationToken,
          bool skipUnclamping = false)
        {
            throw new LeadframeLoaderException("DetectPositionOfRightEdgeOfLeadframe is not supported by the auto adjustable workholder.", ApplicationErrors.RightEdgeDetectionOfLeadframeNotSupported);
        }

        public override double DetectPositionOfRightEdgeOfLeadframe(System.Threading.CancellationToken cancellationToken)
        {
            throw new LeadframeLoaderException("DetectPositionOfRightEdgeOfLeadframe is not supported by the auto adjustable workholder.", ApplicationErrors.RightEdgeDetectionOfLeadframeNotSupported);
        }

        public override void MoveMaskOverElementWithIndex(
          double positionRightEdgeLeadframe,
          int index,
          ILeadframeParameters leadframeParameters,
          IParametersForHandlingLeadframes parametersForHandlingLeadframes,
          System.Threading.CancellationToken cancellationToken)
        {
            throw new LeadframeLoaderException("MoveMaskOverElementWithIndex is not supported by the auto adjustable workholder.", ApplicationErrors.MoveMaskOverElementWithIndexNotSupported);
        }

        public override void MoveMaskOverElementWithIndex(int index, System.Threading.CancellationToken cancellationToken)
        {
            throw new LeadframeLoaderException("MoveMaskOverElementWithIndex is not supported by the auto adjustable workholder.", ApplicationErrors.MoveMaskOverElementWithIndexNotSupported);
        }
    }
}
