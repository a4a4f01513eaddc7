/*
 * Prepares the loader and an adjustable workholder for a named leadframe type. It looks up the
 * leadframe and magazine parameters, works out whether the loader, the workholder or both need
 * adjustment, and reports the material type to SECS/GEM when that service is present. If an
 * adjustment is needed, the operator must confirm a warning. The loader recipe and the workholder
 * resize then run as two parallel tasks bounded by a 30 s timeout, and a carrier is fed only when
 * both succeed. Otherwise the recipe is set directly on the calling thread and the carrier is fed
 * if requested.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CoreCondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer.Services;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    internal class LoadingAlgorithmForAdjustableWorkholder : LoadingAlgorithmForWorkholder
    {
        /// <summary>
        /// Null when the workholder passed to Initialize does not implement
        /// IWorkholderForLeadframesAdjustable. PrepareEquipmentForLeadframe calls CheckStripSize or
        /// AdjustToStripSize on it, so that method relies on an adjustable workholder.
        /// </summary>
        private IWorkholderForLeadframesAdjustable _workholderAdjustable;
        
        public override void Initialize(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholder, IMoveApi moveApi, 
            IBarcodeScanner barcodeScanner, IBarcodeHost barcodeHost, IRemoteHost remoteHost, 
            IMainLoggerInterceptor logger, IHasRightEdgeLeadframePositions positions, PositionWithEnabledAxes absPositionRobotLoadUnload, List<BaseAxisLinear> linearAxes,
            ISecsGemUsingFablinkServiceUI secsGemUsingFablink, IDialogServiceUi dialogService, IWrapAroundJoystick wrapAroundJoystick, 
            IRemotelyControllableBondTester remotelyControllableBondTester, ITester tester)
        {
            base.Initialize(leadframeLoader, workholder, moveApi, barcodeScanner, barcodeHost, remoteHost,
                logger, positions, absPositionRobotLoadUnload, linearAxes, secsGemUsingFablink, dialogService, wrapAroundJoystick, remotelyControllableBondTester, tester);
            _workholderAdjustable = workholder as IWorkholderForLeadframesAdjustable;
        }
        
        public override void PrepareEquipmentForLeadframe(string nameLeadFrame, bool shouldFeedCarrier, bool workHolderNeedsToBeAdjusted = false)
        {
            // The parameters are applied to the loader before anything else, so they stay in place
            // even if the operator later cancels the adjustment prompt.
            var leadframeParameters = LeadframeLoader.LookupLeadframeParameters(nameLeadFrame);
            LeadframeLoader.SetLeadframeParameters(leadframeParameters);

            var magazineParameters = LeadframeLoader.LookupMagazineParameters(leadframeParameters.NameAssociatedMagazineParameters);


            // Only the out flag from this check is used below. Together with the workholder flag,
            // it decides whether the prompt and parallel adjustment path runs.
            LeadframeLoader.CheckMagazineParameters(leadframeParameters, magazineParameters, out var LeadframeLoaderNeedsToBeAdjusted);


            // A caller passing true forces the workholder adjustment and skips the check.
            // Otherwise the check writes its result into the same parameter that task2 later
            // reads.
            if (!workHolderNeedsToBeAdjusted)
            {
                _workholderAdjustable.CheckStripSize(leadframeParameters.LeadframeLength,
                    leadframeParameters.WidthLeadframeHandlingModule, out workHolderNeedsToBeAdjusted);
            }

            try
            {
                // The null-conditional operators skip the call when SECS/GEM is not set up. Any
                // exception is logged and swallowed, so preparation continues.
                SecsGemUsingFablink?.SecsGemUsingFablinkWaferLoaderRemoteHostService?.SetMaterialDesignType(
                    leadframeParameters.Name);
            }
            catch (Exception e)
            {
                e.HandleException(false);
                Logger.Logger.Information("This happens when Secs/Gem is enabled but the license is not OK. Who would do that?");
            }


            if (LeadframeLoaderNeedsToBeAdjusted || workHolderNeedsToBeAdjusted)
            {
                string message;
                // Builds the subject of the prompt. For example, with only the workholder flag
                // set, the full text becomes "The leadframe handling module needs to be adapted to
                // the selected leadframe. Make sure there are no obstructions".
                if (LeadframeLoaderNeedsToBeAdjusted && workHolderNeedsToBeAdjusted)
                {
                    message = "The leadframe loader and the leadframe handling module need";
                }
                else if (LeadframeLoaderNeedsToBeAdjusted)
                {
                    message = "The leadframe loader needs";
                }
                else
                {
                    message = "The leadframe handling module needs";
                }
                
                message += " to be adapted to the selected leadframe. Make sure there are no obstructions";

                var messageBoxResult = DialogService.ShowMessageBox(null, message,
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK);

                // Any answer other than OK ends the method with no recipe set, no adjustment made
                // and no carrier fed.
                if (MessageBoxResult.OK != messageBoxResult)
                {
                    return;
                }
                
                
                using var tokenSource = new CancellationTokenSource();
                // Each task sets its flag only when its work finishes without an exception.
                // Exceptions are handled inside the task, so the task itself still ends as
                // RanToCompletion and its status alone does not show failure.
                var task1FinishedSuccessFully = false;
                var task2FinishedSuccessFully = false;
                CancellationToken cancellationToken = tokenSource.Token;

                Utils.ReportProgress($"Adjusting leadframe loader to '{leadframeParameters.Name}' ('{leadframeParameters.Description}')");
                
                var task1 = Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask("Adjust leadframe loader", "PrepareEquipmentForLeadframe");
                    try
                    {
                        LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters,
                            out var carrierNeedsToBeFed, cancellationToken);
                        task1FinishedSuccessFully = true;
                    }
                    catch(Exception e)
                    {
                        e.HandleException(false);
                    }
                });
                var task2 = Task.Run(() =>
                {
                    // With no workholder adjustment needed, this task counts as successful at
                    // once, so only the loader adjustment gates feeding the carrier.
                    if (!workHolderNeedsToBeAdjusted)
                    {
                        task2FinishedSuccessFully = true;
                        return;
                    }
                    Utils45.LogStartBackgroundTask("Adjust leadframe handling module", "PrepareEquipmentForLeadframe");
                    try
                    {
                        _workholderAdjustable.AdjustToStripSize(leadframeParameters.LeadframeLength,
                            leadframeParameters.WidthLeadframeHandlingModule, cancellationToken);
                        
                        task2FinishedSuccessFully = true;
                    }
                    catch (Exception e)
                    {
                        e.HandleException(false);
                        Utils.MessageBoxImpl.MessageBoxFail(null, e.Message);
                    }
                });
                var timeoutTimespan = TimeSpan.FromSeconds(30);
                // The token source is cancelled only on timeout, so the wait ends when both tasks
                // finish or the 30000 ms run out.
                if (Task.WaitAll(new[] { task1, task2 },
                        (int)Math.Round(timeoutTimespan.TotalMilliseconds), cancellationToken))
                {
                    Logger.Logger.Information($"SetLeadframeLoaderRecipeParameters: task1.Status = {task1.Status}, task2.Status = {task2.Status}");
                    // Feeding needs both flags. For example, if AdjustToStripSize threw,
                    // task2FinishedSuccessFully stays false and no carrier is loaded even though
                    // the wait succeeded.
                    if (shouldFeedCarrier && task1FinishedSuccessFully && task2FinishedSuccessFully)
                    {
                        LeadframeLoader.LoadCarrier(cancellationToken);
                    }
                }
                else
                {
                    // On timeout the tasks are cancelled and awaited before the token source is
                    // disposed, and no carrier is fed.
                    tokenSource.Cancel();
                    Task.WaitAll(task1, task2);
                    Utils.ReportError(new LeadframeLoaderException(
                        $"Timeout while waiting max {timeoutTimespan.TotalSeconds} [s] for adjusting leadframe loader and leadframe handling module",
                        ApplicationErrors.TimeoutAdjustingLeadframeLoaderAndHandlingModule));
                }
                // Returning here keeps the direct recipe path below from setting the recipe a
                // second time.
                return;
            }
            
            // When no adjustment is needed, the recipe is set synchronously with a token that is
            // never cancelled, and its carrier flag is discarded. Any exception here propagates to
            // the caller instead of being handled.
            LeadframeLoader.SetRecipeParameters(leadframeParameters, magazineParameters, out var _, default);
            if (shouldFeedCarrier)
            {
                LeadframeLoader.LoadCarrier(default);
            }
        }
    }
}
