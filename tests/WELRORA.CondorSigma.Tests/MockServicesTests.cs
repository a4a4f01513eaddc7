/*
 * Drives each mock device service through its service-UI interface and checks what it reports: the
 * light curtain's failure callback, the SMEMA hand-off from upline machine through Sigma to
 * downline machine, the scanner's choice of barcode, the workholder's edge positions and the
 * stacklight's text in a status bar view model. Each test builds its own mock and calls Initialize
 * before setting inputs and reading outputs, so no state is shared between tests.
 */
using System.Threading;
using StacklightState;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.BarcodeScanner.ServiceUI;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.Mock.LightCurtain.ServiceUI;
using WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI;
using WELRORA.Mock.Stacklight.ServiceUI;
using WELRORA.Mock.Stacklight.UI;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The mock services the main window starts (MainWindow.SoftwareModules.cs) in place of devices.
    /// </summary>
    public class MockServicesTests
    {
        [Fact]
        public void MockLightCurtainReportsABrokenBeamWhileItIsOn()
        {
            IMockLightCurtainServiceUi curtain = new MockLightCurtainServiceUi();
            int failures = 0;
            // The callback counts failure reports; the curtain starts on and safe.
            curtain.Initialize(() => failures++);
            Assert.True(curtain.IsOn() && curtain.IsSafe());

            // Losing the redundant beam while the curtain is on reports exactly one failure and
            // makes it unsafe.
            curtain.SetRedundantLightDetected(false);
            Assert.Equal(1, failures);
            Assert.False(curtain.IsSafe());

            curtain.SetRedundantLightDetected(true);
            // Once the curtain is off, losing the beam must not report again, so the count stays
            // at 1.
            curtain.TurnOff();
            curtain.SetLightDetected(false);
            Assert.Equal(1, failures);
        }

        [Fact]
        public void MockSmemaHandsABoardFromTheUplineMachineOnToTheDownlineMachine()
        {
            IMockSmemaSimpleInlineMachineServiceUi line = new MockSmemaSimpleInlineMachineServiceUi();
            line.Initialize(new MockSmemaInlineMachineSettings(), null);
            int downlineBoardChanges = 0;
            // Counts changes of the downline board-available signal; only the hand-off below may
            // raise one.
            line.DownlineMachine.AddOnHasBoardAvailableChangedHandler((s, e) => downlineBoardChanges++);

            // With a board offered upline and Sigma ready, the mock takes the board in: the upline
            // offer and Sigma's ready flag are both cleared.
            line.UplineMachine.SetBoardAvailable(true);
            line.SetSigmaIsReady(true);
            Assert.False(line.UplineMachine.IsBoardAvailable());
            Assert.False(line.SigmaIsReady);

            // The downline machine sees the board only once it declares itself ready; that
            // hand-off then clears Sigma's board flag and the downline ready flag.
            line.SetSigmaHasBoardAvailable(true);
            Assert.False(line.DownlineMachine.HasBoardAvailable());
            line.DownlineMachine.SetIsReady(true);
            Assert.True(line.DownlineMachine.HasBoardAvailable());
            Assert.False(line.SigmaHasBoardAvailable);
            Assert.False(line.DownlineMachine.IsReady());
            Assert.Equal(1, downlineBoardChanges);
        }

        [Fact]
        public void MockBarcodeScannerReadsTheSelectedBarcodeElseTheFirst()
        {
            var settings = new MockBarcodeScannerServiceSettings();
            settings.Barcodes.Add("B2");
            IMockBarcodeScannerServiceUi scanner = new MockBarcodeScannerServiceUi();
            scanner.Initialize(settings);
            Assert.True(scanner.Connected);
            // With no barcode selected, a scan returns the first entry of the list.
            Assert.Equal(settings.Barcodes[0], scanner.ScanAndWait(1));

            settings.SelectedBarcode = "B2";
            // Initialize is called again so that the new selection is read from the settings.
            scanner.Initialize(settings);
            var host = new Host();
            // The barcode is read from the host right after this call, so the mock hands it to
            // Scanned before StartScanning returns.
            scanner.StartScanning(host);
            Assert.Equal("B2", host.Barcode);
        }

        [Fact]
        public void MockWorkholderDetectsTheStripTheLoaderPutsOnAndFollowsThePullIn()
        {
            IMockLeadframeWorkholderServiceUi workholder = new MockLeadframeWorkholderServiceUi();
            workholder.Initialize(new MockLeadframeWorkholderSettings());
            int changes = 0;
            workholder.AddOnValueChangedHandler((s, e) => changes++);

            // Loading sets detection and signals the LeadframeDetectedChanged handle, which is
            // checked without waiting.
            workholder.SetLeadframeLoaded(0.2, 0.2);
            Assert.True(workholder.LeadframeDetected);
            Assert.True(workholder.LeadframeDetectedChanged.WaitOne(0));
            // After pulling in by 0.01 the right edge is expected at 0.21 and the left at 0.01,
            // compared to nine decimal places.
            workholder.PullInLeadframe(0.01);
            Assert.Equal(0.21, workholder.PositionRightEdgeLeadframe, 9);
            Assert.Equal(0.01, workholder.PositionLeftEdgeLeadframe, 9);

            workholder.SetLeadframeUnloaded();
            Assert.False(workholder.LeadframeDetected);
            // Three value changes are expected over the load, the pull-in and the unload.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void MockStacklightShowsTheStateSetOnIt()
        {
            IMockStacklightServiceUI stacklight = new MockStacklightServiceUI();
            stacklight.Initialize();
            var statusbarItem = new UserControlStatusbarItemViewModel(stacklight);
            int changes = 0;
            statusbarItem.PropertyChanged += (s, e) => changes++;

            var state = new StacklightState.StacklightState();
            state.Segments.Add(new StacklightSegment { SegmentColor = SegmentColors.Red, Blink = true });
            state.Segments.Add(new StacklightSegment { SegmentColor = SegmentColors.Unused });
            state.Segments.Add(new StacklightSegment { SegmentColor = SegmentColors.Green });
            stacklight.SetState(state);
            // The unused segment is left out and the blinking one is marked, giving "Red
            // (blinking), Green".
            Assert.Equal("Red (blinking), Green", statusbarItem.Lights);

            stacklight.Clear();
            Assert.Equal("", statusbarItem.Lights);
            // One property change for SetState and one for Clear.
            Assert.Equal(2, changes);
        }

        /// <summary>
        /// Keeps the last barcode passed to Scanned so the test can read it.
        /// </summary>
        private class Host : IBarcodeHost
        {
            public string Barcode { get; private set; }

            public void Scanned(string barcode) => Barcode = barcode;
        }
    }
}
