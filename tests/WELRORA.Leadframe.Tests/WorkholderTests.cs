using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;
using Xunit;

namespace WELRORA.Leadframe.Tests
{
    // The loading algorithm (082) and the mock leadframe loader (089) need the tester core (009),
    // which is not built yet, and every ILeadframeParameters (it declares a WPF UserControl) fails
    // to load under Mono. The strip hand-over beneath them is tested here: the automatically
    // adjustable workholder (104) taking a strip, its cylinders and sensors on the mock I/O board
    // (087) with a test machine that moves the cylinders as the outputs say.
    public class WorkholderTests
    {
        private readonly IMockDigitalIoServiceUi board = new MockDigitalIoServiceUi();
        private readonly IWorkholderForLeadframesAutoAdjustableServiceUi workholder = new WorkholderForLeadframesAutoAdjustableServiceUi();

        public WorkholderTests()
        {
            board.Initialize(new MockDigitalIoServiceSettings(), new MainLoggerInterceptor());
            workholder.Initialize(null, new AutoAdjustableWorkholderSettings
            {
                StripDetectionTimeout = 1, GripperOpenTimeout = 2, XCylinderLoadPosTimeout = 2, PositionCylinderOpenTimeout = 2,
                GripperOpenWaitTime = 0, GripperCloseWaitTime = 0, XCylinderWorkPosWaitTime = 0, PositionCylinderCloseWaitTime = 0,
            });
            // Inputs 1-4 and outputs 1-6 of the board, connected by function as the I/O rules do.
            var inputs = board.GetDigitalInputProviderPins();
            string[] inputFunctions = { "InputStripPresent", "InputGripperOpen", "InputXCylinderOut", "InputPositionCylinderOpen" };
            for (int i = 0; i < inputFunctions.Length; i++) inputs[i].Function = inputFunctions[i];
            workholder.SetDigitalInputs(inputs.Take(4).Cast<IDigitalInput>().ToList());
            var outputs = board.GetDigitalOutputProviderPins();
            string[] outputFunctions = { "OutputGripperCylinder", "OutputXCylinderIn", "OutputXCylinderOut", "OutputPositionCylinderOpen", "OutputPositionCylinderClose", "OutputVacuumStrip" };
            for (int i = 0; i < outputFunctions.Length; i++) outputs[i].Function = outputFunctions[i];
            workholder.SetDigitalOutputs(outputs.Take(6).Cast<IDigitalOutput>().ToList());
        }

        private bool Output(int pin) => board.GetDigitalOutputProviderPins()[pin - 1].Value;

        /// <summary>
        /// The machine: grippers open while their output is off, the cylinders follow their outputs.
        /// </summary>
        private Task RunMachine(CancellationToken stop) => Task.Run(() =>
        {
            while (!stop.IsCancellationRequested)
            {
                board.WriteDigitalInput(1, !Output(1));
                board.WriteDigitalInput(2, Output(3) && !Output(2));
                if (Output(4)) board.WriteDigitalInput(3, true);
                if (Output(5)) board.WriteDigitalInput(3, false);
                Thread.Sleep(10);
            }
        });

        [Fact]
        public void WorkholderTakesTheStripThatArrives()
        {
            using (var stop = new CancellationTokenSource())
            {
                var machine = RunMachine(stop.Token);
                workholder.PrepareToLoad(CancellationToken.None);
                board.WriteDigitalInput(0, true); // the strip arrives from the loader
                workholder.LoadStrip(CancellationToken.None);
                stop.Cancel();
                machine.Wait();
            }

            Assert.True(workholder.LeadframeDetected);
            // Grippers open, X cylinder out, position cylinder closed, strip held by vacuum.
            Assert.Equal(new[] { false, false, true, false, true, true }, Enumerable.Range(1, 6).Select(Output));
        }

        // The container's exception handler logs a failing step and returns, so a stop shows in
        // the outputs: the sequence goes no further than the step that failed.
        [Fact]
        public void LoadingStopsWhenNoStripArrives()
        {
            workholder.LoadStrip(CancellationToken.None);

            Assert.False(workholder.LeadframeDetected);
            Assert.False(Output(1)); // the grippers were not closed
        }

        [Fact]
        public void SettingsWrittenWithoutWhitespaceAreRead()
        {
            var xml = "<WorkholderForLeadframesAutoAdjustable><MaxAllowedStripLength>0.3</MaxAllowedStripLength>"
                + "<AbsPositionStripLoad><x>0.1</x></AbsPositionStripLoad>"
                + "<MinAllowedStripWidth>0.02</MinAllowedStripWidth></WorkholderForLeadframesAutoAdjustable>";

            var settings = workholder.GetSettings(Encoding.UTF8.GetBytes(xml));

            Assert.Equal(0.3, settings.MaxAllowedStripLength);
            Assert.Equal(0.1, settings.AbsPositionStripLoad.x);
            Assert.Equal(0.02, settings.MinAllowedStripWidth);
        }

        [Fact]
        public void XCylinderDoesNotMoveInUnlessThePositionCylinderIsSeenOpen()
        {
            workholder.XCylinder(false, CancellationToken.None);

            Assert.False(Output(2));
        }
    }
}
