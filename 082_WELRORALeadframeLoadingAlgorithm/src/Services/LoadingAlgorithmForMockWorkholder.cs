/*
 * Runs the workholder loading steps against a simulated workholder: real loader and X-axis calls
 * still run, and the mock is told when the loader transfers a strip, when it is pulled in and when
 * it is unloaded, so its state follows the cycle. Initialize caches the mock interface that the
 * pull-in, transfer and unload steps use. Pull-in distances below zero are clamped to zero before
 * use, and the sensor check never raises while a mock is attached.
 */
using System.Collections.Generic;
using WELRORA.CoreCondorSigma;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.LeadframeLoadingAlgorithmService.Services
{
    /// <summary>
    /// Overrides protected steps of the standard workholder algorithm so that each step also
    /// updates the mock.
    /// </summary>
    internal class LoadingAlgorithmForMockWorkholder : LoadingAlgorithmForWorkholder
    {
        /// <summary>
        /// Null when the workholder passed to Initialize is not the mock;
        /// FinishTransferringLeadframeToLoader allows for that, and CheckForSensorErrors throws
        /// only in that case.
        /// </summary>
        private IMockLeadframeWorkholderServiceUi _mockWorkholder;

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
            base.Initialize(leadframeLoader, workholder, moveApi, barcodeScanner, barcodeHost, remoteHost, logger,
                positions, absPositionRobotLoadUnload, linearAxes, secsGemUsingFablink, dialogService,
                wrapAroundJoystick, remotelyControllableBondTester, tester);
            _mockWorkholder = workholder as IMockLeadframeWorkholderServiceUi;
        }

        protected override void CheckPullInData()
        {
            // Negative pull-in distances are clamped to zero: -1.5 becomes 0.0, while 2.0 stays as
            // it is.
            if (PositionsData.pullInDistance >= 0.0)
                return;
            PositionsData.pullInDistance = 0.0;
        }

        protected override void PullInLeadframe(
          double speed,
          System.Threading.CancellationToken cancellationToken)
        {
            Utils.ReportProgress("pulling the leadframe in");
            // The target is the after-loading right edge plus the pull-in distance, so 100.0 + 2.0
            // moves X to 102.0; the mock is then told the same distance.
            MoveApi.LinearAxisMoveAbsolute(LinearAxis.X, Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance, speed);
            _mockWorkholder.PullInLeadframe(PositionsData.pullInDistance);
            cancellationToken.ThrowIfCancellationRequested();
            // The absolute axis target moved to above is stored.
            // Cancellation is checked after the move and the mock update.
            Positions.LastPositionRightEdgeLeadframe = Positions.PositionRightEdgeLeadframeAfterLoading + PositionsData.pullInDistance;
        }

        protected override void TransferLeadframeFromLoaderToWorkholder(
          ILeadframeParameters leadframeParameters,
          IMagazineParameters magazineParameters,
          int slotNr,
          System.Threading.CancellationToken cancellationToken)
        {
            LogAlgorithmStep("transfer leadframe from loader to tester", nameof(TransferLeadframeFromLoaderToWorkholder));
            // With a strip already detected, the transfer is skipped and the mock is not told
            // about a new load.
            if (WorkholderForLeadframes.LeadframeDetected)
            {
                Utils.ReportProgress("Leadframe on the handling module detected, skip the transfer");
            }
            else
            {
                IBarcodeScanner barcodeScanner = BarcodeScanner;
                if (barcodeScanner != null && barcodeScanner.Connected)
                    BarcodeScanner.ScanAndWait(5d);
                LeadframeLoader.TransferLeadframeFromLoaderToTester(leadframeParameters, magazineParameters, slotNr, cancellationToken);
                _mockWorkholder.SetLeadframeLoaded(leadframeParameters.LeadframeLength, leadframeParameters.LeadframeLength);
            }
        }

        protected override void FinishTransferringLeadframeToLoader()
        {
            LogAlgorithmStep("ready transferring the leadframe to the loader", nameof(FinishTransferringLeadframeToLoader));
            // The null-conditional call lets this step run even when no mock is attached.
            _mockWorkholder?.SetLeadframeUnloaded();
            if (SecsGemUsingFablink != null && RemotelyControllableBondTester.OnlineRemote)
                SecsGemUsingFablink.SecsGemUsingFablinkWaferLoaderRemoteHostService?.ReportStripUnloaded();
            Utils.ReportProgress("Moved leadframe back into the magazine");
        }

        protected override void CheckForSensorErrors(BaseAxisLinear linearAxisX)
        {
            // Raises only when the X axis stops more than 2e-6 short of the active work area's
            // maximum and no mock is attached: with a maximum of 50.0 and a position of 49.9, it
            // throws without a mock and passes with one.
            if (linearAxisX.AbsPosition < linearAxisX.CurrentlyActiveWorkAreaMax - 2.0E-06 && _mockWorkholder == null)
                throw new LeadframeLoaderException("The 'leadframe detect sensor' of the leadframe handling module seems to dender, please adjust", ApplicationErrors.LeadframeDetectionSensorFiresTooQuickly);
        }
    }
}
