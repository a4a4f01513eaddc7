/*
 * Drives the light curtain plug-in against the mock I/O board. Two inputs serve as the main and
 * the redundant light-detected beams, a failure handler is given at Initialize, and TurnOff is
 * awaited through LightCurtainTask. The first test breaks one beam and expects the handler to be
 * called within two seconds. The second checks that TurnOn can be called twice without Initialize
 * and that the curtain still stops.
 */
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.WaferHandling.Tests
{
    public class LightCurtainTests
    {
        [Fact]
        public void BrokenBeamCallsTheFailureHandler()
        {
            // Found through MEF the way the main window finds plug-ins ([InheritedExport] ILightCurtain).
            var container = new CompositionContainer(new AssemblyCatalog(typeof(LightCurtain.LightCurtain).Assembly));
            var curtain = (LightCurtain.LightCurtain)container.GetExportedValue<ILightCurtain>();
            var io = new MockIo();
            io.Input(1, true);
            io.Input(2, true);
            // The ports are wired by hand here: the two pins get their functions before they are
            // handed to the curtain.
            var inputs = new[] { io.Board.GetInputPortByPinDescription("I1"), io.Board.GetInputPortByPinDescription("I2") };
            inputs[0].Function = "InputLightDetected";
            inputs[1].Function = "InputLightDetectedRedundant";
            curtain.SetDigitalInputs(inputs);

            using (var failed = new ManualResetEventSlim())
            {
                curtain.Initialize(() => failed.Set());
                Assert.True(curtain.IsSafe());
                // With both beams lit, no failure may be reported within 300 ms.
                Assert.False(failed.Wait(300));

                // Breaking the redundant beam alone is enough to trigger the failure handler.
                io.Input(2, false);
                Assert.True(failed.Wait(2000));
                Assert.False(curtain.IsSafe());

                curtain.TurnOff();
                // Waiting for the background task to end makes the IsOn check that follows
                // reliable.
                Assert.True(curtain.LightCurtainTask.Wait(2000));
                Assert.False(curtain.IsOn());
            }
        }

        [Fact]
        public void TurnOnWithoutInitializeCanBeTurnedOnAgainAndOff()
        {
            // No inputs and no failure handler: both beams read as broken from the start.
            var curtain = new LightCurtain.LightCurtain();
            curtain.TurnOn();
            curtain.TurnOn();
            curtain.TurnOff();
            Assert.True(curtain.LightCurtainTask.Wait(2000));
            Assert.False(curtain.IsOn());
        }
    }
}
