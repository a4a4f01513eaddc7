/*
 * Tests the wafer table's I/O sequences through WaferTableCore on the mock board. Create wires the
 * table to fixed pins and simulates the hardware behind the outputs: the lifting pins follow the
 * pin output, and optionally the vacuum sensor follows the two vacuum valves. Because of this,
 * holding, lifting and the loader checks can be driven by output changes alone. The Inv inputs
 * read true when their condition is absent; for example, VacuumDetect1Inv true means no vacuum.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.WaferTable;
using Xunit;

namespace WELRORA.WaferHandling.Tests
{
    // WaferTableMarkI carries WPF members and does not load under Mono; its base WaferTableCore
    // holds the I/O, the sequences and the loader checks.
    public class WaferTableTests
    {
        /// <summary>
        /// This gives the tests a concrete type to create and adds no members to WaferTableCore.
        /// </summary>
        private sealed class WaferTableMarkI : WaferTableCore
        {
        }

        /// <summary>
        /// These are input pin numbers; they match I1 to I4 in the wiring rules in Create.
        /// </summary>
        private const int VacuumDetect1Inv = 1, PinsDownInv = 2, PinsUpInv = 3, WaferDetect12Inch = 4;
        /// <summary>
        /// These are output pin numbers; they match O1 to O3 in the wiring rules.
        /// </summary>
        private const int VacuumChuck = 1, VacuumPins = 2, MovePinsUp = 3;

        /// <summary>
        /// The table on the mock I/O, its pins down and no vacuum; withVacuumSensor: the vacuum
        /// sensor follows the two vacuum valves.
        /// </summary>
        private static (WaferTableCore, MockIo) Create(bool withVacuumSensor)
        {
            var io = new MockIo();
            var table = new WaferTableMarkI();
            // At the start there is no vacuum and the pins are down: the vacuum input reads true,
            // and PinsUpInv true means the pins are not up.
            io.Input(VacuumDetect1Inv, true);
            io.Input(PinsUpInv, true);
            // When up is true, PinsUpInv goes false and PinsDownInv goes true; lowering the pins
            // does the reverse.
            io.OnOutput(MovePinsUp, up => { io.Input(PinsUpInv, !up); io.Input(PinsDownInv, up); });
            if (withVacuumSensor)
            {
                // Both handlers read both valves, so either valve open clears the input (vacuum
                // detected), and only both closed sets it again.
                io.OnOutput(VacuumChuck, _ => io.Input(VacuumDetect1Inv, !(io.Output(VacuumChuck) || io.Output(VacuumPins))));
                io.OnOutput(VacuumPins, _ => io.Input(VacuumDetect1Inv, !(io.Output(VacuumChuck) || io.Output(VacuumPins))));
            }
            // The rule names are the functions the table looks for, and the pins follow the
            // constants above.
            io.Wire(table, "VacuumDetect1Inv=I1", "WaferLiftingPinsDownInv=I2", "WaferLiftingPinsUpInv=I3", "WaferDetect12Inch=I4",
                    "VacuumChuck12Inch=O1", "VacuumWaferLiftingPins=O2", "MoveWaferLiftingPinsUp=O3");
            return (table, io);
        }

        [Fact]
        public void WaferIsHeldThenLiftedForTheLoader()
        {
            var (table, io) = Create(withVacuumSensor: true);
            table.HoldWaferToWorkholder(hold: true, check: true);
            Assert.True(table.Vacuum1Detected);

            table.PrepareToReleaseWafer(liftWafer: true);
            // Releasing with lift moves the hold from the chuck to the pins: chuck vacuum off, pin
            // vacuum on, pins up.
            Assert.False(io.Output(VacuumChuck));
            Assert.True(io.Output(VacuumPins));
            Assert.True(io.Output(MovePinsUp));
            Assert.True(table.WaferPinsUp);
            Assert.False(table.WaferPinsDown);
        }

        [Fact]
        public void HoldingStopsWhenTheVacuumSensorNeverComes()
        {
            var (table, io) = Create(withVacuumSensor: false);
            Assert.Throws<TimeoutWaitingForVacuum1Exception>(() => table.HoldWaferToWorkholder(hold: true, check: true));
            // After the timeout the chuck valve is still open.
            Assert.True(io.Output(VacuumChuck));
        }

        [Fact]
        public void LoaderChecksFollowTheSensors()
        {
            var (table, io) = Create(withVacuumSensor: true);
            table.CheckConditionsForAcceptingAWafer();

            io.Input(WaferDetect12Inch, true);
            Assert.True(table.AnyWaferOnWorkholder);
            // A wafer on the 12-inch sensor blocks accepting a wafer, but handing control to the
            // loader passes when told to ignore it.
            var present = Assert.Throws<WaferLoaderRelatedException>(() => table.CheckConditionsForAcceptingAWafer());
            Assert.Equal((int)SubstrateLoadingErrors.DetectedWaferOnTable, present.ErrorNumber);
            table.CheckConditionsForGiveControlToWaferLoader(ignoreWaferPresent: true);
            table.CheckConditionsForExecuteRecipe();

            table.EjectWaferPins(eject: true);
            // With the pins raised, running a recipe is refused with WaferPinsNotDown.
            var pinsUp = Assert.Throws<WaferTableException>(() => table.CheckConditionsForExecuteRecipe());
            Assert.Equal((int)ApplicationErrors.WaferPinsNotDown, pinsUp.ErrorNumber);
        }
    }
}
